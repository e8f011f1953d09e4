/*
 * Registers a sleepless-scene offer with an empty scene list and IsNeverSleepScreen fixed to true;
 * the base class decides what both mean.
 */
using System.Collections.Generic;
using OBTAVEL;
using OBTAVEL.SceneManagement;

namespace OBTAVEL.SceneManagement {
    [InitializeSceneOffer]
    public class SleeplessSceneOffer : SleeplessSceneBaseOffer {
        private readonly HashSet<string> slepless_scenes = new HashSet<string> () {
        };

        public override HashSet<string> ScenesList () {
            return slepless_scenes;
        }

        public override bool IsNeverSleepScreen () {
            return true;
        }
    }
}
