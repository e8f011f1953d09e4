/*
 * Polls the device orientation once per frame and raises a static event when the device reaches a
 * new portrait or landscape state. StartMonitor runs automatically after the first scene loads. It
 * starts the polling coroutine only if autorotation allows both landscape and portrait; otherwise
 * listeners are never called. Face-up, face-down and unrecognised readings map to Unknown and are
 * ignored, so the saved orientation keeps its last real value. AddListener and RemoveListener act
 * on one shared event, so every subscriber gets the same notifications.
 */
using System;
using UnityEngine;

namespace OBTAVEL.ADS.Core.Mediation.Common {

public class DeviceOrientationMonitor
{
	private enum Orientation
	{
		Portrait = 0,
		Landscape = 1,
		Unknown = 2,
	}


	private static Coroutine orientation_monitor;
	private static Orientation saved_orientation = Orientation.Portrait;

	/// <summary>
	/// Cached tri-state: 0 means not yet checked, 1 means autorotation can switch between portrait
	/// and landscape, and -1 means it cannot.
	/// </summary>
	private static int is_autorotate_screen = 0;

	private const string tag = "DeviceOrientationMonitor :: ";

	public static event Action OnOrientationChanged;

	private static bool CanChangeOrientation()
	{
		if (is_autorotate_screen == 0)
		{
			is_autorotate_screen = (Screen.autorotateToLandscapeLeft || Screen.autorotateToLandscapeRight) 
				&& (Screen.autorotateToPortrait || Screen.autorotateToPortraitUpsideDown) ? 1 : -1;
		}

		return is_autorotate_screen > 0;
	}


	private static Orientation GetCurrentOrientation()
	{
		DeviceOrientation device_orientation = Input.deviceOrientation;
		Orientation orientation = Orientation.Unknown;

		switch(device_orientation) {
			case DeviceOrientation.LandscapeLeft:
			case DeviceOrientation.LandscapeRight:
				orientation = Orientation.Landscape;
				break;
			case DeviceOrientation.Portrait:
			case DeviceOrientation.PortraitUpsideDown:
				orientation = Orientation.Portrait;
				break;
			default:
				break;
		}

		return orientation;
	}

	private static bool DidOrientationChange()
	{
		bool changed = false;

		Orientation curr = GetCurrentOrientation();

		if (curr != Orientation.Unknown && curr != saved_orientation)
		{
			saved_orientation = curr;
			changed = true;
		}

		return changed;
	}

	static System.Collections.IEnumerator OrientationMonitor()
	{
		while(true)
		{
			if (DidOrientationChange())
			{
				Debug.Log(tag + "orientation changed");
				if (OnOrientationChanged != null) {
					OnOrientationChanged();
				}
			}
			
			yield return new WaitForEndOfFrame();
		}
	}


	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
	static void StartMonitor()
	{
		if (CanChangeOrientation() && orientation_monitor == null) {

			Debug.Log(tag + "starting");
			// Seeded from the current reading so the first frame reports no change; if this reads
			// Unknown, the first real orientation counts as a change.
			saved_orientation = GetCurrentOrientation();
			orientation_monitor = CoroutineHandler.Start(OrientationMonitor(), false);
		} else {
			Debug.Log(tag + "autorotation is not enabled, monitor will not start");
		}
	}


	public static void AddListener(Action callback)
	{
		OnOrientationChanged += callback;
	}

	public static void RemoveListener(Action callback)
	{
		OnOrientationChanged -= callback;
	}
}

}
