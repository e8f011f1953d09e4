using System;
using OBTAVEL.SceneManagement;

namespace OBTAVEL
{
    /// <summary>
    /// SceneLoaderBase by the Scenes enum, for code that imports only OBTAVEL.
    /// </summary>
    public static class SceneLoader
    {
        public static void SwitchToScene(Scenes scene, TransitionMethod method = TransitionMethod.Fade)
        {
            SceneLoaderBase.SwitchToScene(scene.ToString(), method);
        }

        public static void SimulateTransition(Action on_obscured)
        {
            SceneLoaderBase.SimulateTransition(on_obscured);
        }
    }
}
