/*
 * Keeps the screen awake while one of the scenes in ScenesList is entered and sets a 60-second
 * sleep timeout otherwise, acting as a priority-80 scene offer that supplies no scene of its own.
 * TryShow changes the timeout only when the target differs from the current scene and always lets
 * the load go ahead.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OBTAVEL.SceneManagement{
	public abstract class SleeplessSceneBaseOffer : ISceneOffer {
		public int priority { get { return 80; } }

		public abstract HashSet<string> ScenesList();
		public virtual bool IsNeverSleepScreen(){ return false; }

		public bool IsValid(){
			if(ScenesList() == null || ScenesList().Count == 0){
				SetSleepTimeout(false);
				return false;}
			return true;
		}

		public bool IsEmpty(){
			// A never-sleep screen is set at once, and the offer reports itself empty.
			if(IsNeverSleepScreen()){
				SetSleepTimeout(true);
				return true;
			}
			return false;
		}

		public OfferReply TryShow(string current_scene, string target_scene){
			if (target_scene != current_scene) {
				SetSleepTimeout(IsNotSleep(target_scene));
			}
			return OfferReply.goHead;
		}

		public virtual bool IsNotSleep(string target_scene){
			return ScenesList().Contains(target_scene);
		}

		public static void SetSleepTimeout(bool neverSleep){
			Screen.sleepTimeout = neverSleep ? SleepTimeout.NeverSleep : 60;
		}

		ICollection<string> ISceneOffer.ScenesList() { return ScenesList(); }
		public string OfferScene() { return null; }
	}
}
