/*
 * Drives one window of a burning house. Init marks the window empty, burning or holding an animal.
 * A burning window takes a fire effect from the mission controller's pool and starts at fire state
 * 1. An animal window takes a character that turns upright to face the camera position. Tapping an
 * animal window while the controller waits for a tap hands the window to the controller, and
 * OnLadderPlaced walks the character down. Water hits lower the fire state until the effect is
 * deactivated and both house and controller are notified.
 */
using Game;
using UnityEngine;

public class FireWindow : MonoBehaviour
{
	public enum WindowType
	{
		Empty,
		Animal,
		Fire
	}

	private WindowType currentWindowType;
	private FireMissionCharacter fireCharacterRef;
	private FireParticleController fireParticleController;

	private float fireState;
	private float fireExtinguishTime = 5.0f;

	public void Init( WindowType type )
	{
		currentWindowType = type;

		if ( currentWindowType == WindowType.Fire )
		{
			fireParticleController = FireMissionController.instance.fireParticlePool
				.GetPooledObject( transform.position + Vector3.zero.SetY( 0.7f ).SetX( 0.1f ), pickupWithRespawn: true )
				.GetComponent<FireParticleController>();
			fireState = 1.0f;
		}
		else if ( currentWindowType == WindowType.Animal )
		{
			// Only an animal's window gets a character from the pool; an empty window holds nothing.
			fireCharacterRef = FireMissionController.instance.fireMissionCharacterPool
				.GetPooledObject( transform.position, pickupWithRespawn: true )
				.GetComponent<FireMissionCharacter>();
			fireCharacterRef.transform.LookAt( FireMissionController.instance.CurrentHouseWithFire.cameraPosition );
			fireCharacterRef.transform.eulerAngles = fireCharacterRef.transform.eulerAngles
				.SetX( 0 ).SetZ( 0 );
			fireCharacterRef.Initialize();
		}
	}

	public void OnMouseDown()
	{ 
		if ( FireMissionController.instance.waitingForTap && currentWindowType == WindowType.Animal )
		{
			// Switching to Empty first stops a later tap from reporting the same animal again.
			currentWindowType = WindowType.Empty;
			FireMissionController.instance.OnAnimalWindowTapped( this );
		}
	}

	public void OnLadderPlaced()
	{
		// Relies on Init having run with Animal; fireCharacterRef is not set for other window
		// types.
		fireCharacterRef.WalkDownTheStairs();
	}

	public bool OnWaterHit()
	{
		if ( currentWindowType == WindowType.Fire )
		{
			ExtiguishFire();
			return true;
		}

		return false;
	}

	private void ExtiguishFire()
	{
		// Each hit removes waterHitUpdateTime / 5 from the state. For example, a step of 0.1 s
		// removes 0.02 per hit, so 50 hits put the fire out.
		fireState -= FireHose.waterHitUpdateTime / fireExtinguishTime;
		fireParticleController.SetState( fireState );

		if ( fireState <= 0)
		{
			OnFireGone();
		}
	}

	private void OnFireGone()
	{
		currentWindowType = WindowType.Empty;
		fireParticleController.Deactivate();
		FireMissionController.instance.CurrentHouseWithFire.OnFireExtinguished();
		FireMissionController.instance.OnFireExtinguished( transform.position );
	}

	public void ResetWindow()
	{
		if ( currentWindowType == WindowType.Fire )
		{
			fireParticleController.Deactivate();
		}
		currentWindowType = WindowType.Empty;
	}
}
