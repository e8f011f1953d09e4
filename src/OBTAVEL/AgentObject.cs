using UnityEngine;

namespace OBTAVEL
{
    /// <summary>
    /// A UI component of which one instance at a time is the agent, made from a Resources prefab
    /// on an overlay canvas of its own kind.
    /// </summary>
    public abstract class AgentObject<T> : MonoBehaviour where T : AgentObject<T>
    {
        protected static T agent;

        static Canvas scene_canvas;
        static Canvas top_canvas;

        /// <summary>
        /// Makes the agent from the prefab at resourcesPath when there is none. With in_scene it
        /// goes on a canvas of the current scene, which a scene load takes away; otherwise on a
        /// canvas above the loading screen that survives scene loads. False if the prefab can't be
        /// loaded.
        /// </summary>
        protected static bool CheckUIAgent(string resourcesPath, bool in_scene)
        {
            if (agent)
                return true;

            GameObject prefab = Resources.Load<GameObject>(resourcesPath);
            T original = prefab ? prefab.GetComponent<T>() : null;
            if (original == null)
                return false;

            agent = Instantiate(original, GetCanvas(in_scene), false);
            return true;
        }

        /// <summary>
        /// Makes a bare agent on an object of its own when there is none.
        /// </summary>
        protected static void CheckAgent()
        {
            if (!agent)
                agent = new GameObject(typeof(T).Name).AddComponent<T>();
        }

        static Transform GetCanvas(bool in_scene)
        {
            Canvas canvas = in_scene ? scene_canvas : top_canvas;
            if (canvas == null)
            {
                GameObject holder = new GameObject("[" + typeof(T).Name + (in_scene ? " Canvas]" : " Top Canvas]"), typeof(RectTransform));
                canvas = holder.AddComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                // The loading screen is drawn at short.MaxValue; the top canvas comes after it.
                canvas.sortingOrder = in_scene ? 1000 : short.MaxValue;
                if (in_scene)
                    scene_canvas = canvas;
                else
                {
                    DontDestroyOnLoad(holder);
                    top_canvas = canvas;
                }
            }
            return canvas.transform;
        }
    }
}
