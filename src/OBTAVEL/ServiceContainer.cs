using UnityEngine;
using UnityEngine.UI;

namespace OBTAVEL
{
    /// <summary>
    /// The framework's own objects, kept across scene loads: a holder made on first use, with a
    /// screen canvas over the game's UI (below the banner and the fade) that full-screen views
    /// are built on.
    /// </summary>
    public static class ServiceContainer
    {
        const int canvas_sorting_order = 32760;

        static GameObject holder;
        static RectTransform canvas_rect;

        public static GameObject gameObject
        {
            get
            {
                if (holder == null)
                {
                    holder = new GameObject("[ServiceContainer]");
                    Object.DontDestroyOnLoad(holder);
                }
                return holder;
            }
        }

        public static RectTransform canvas
        {
            get
            {
                if (canvas_rect == null)
                {
                    GameObject canvas_object = new GameObject("ServiceCanvas", typeof(RectTransform));
                    canvas_rect = (RectTransform)canvas_object.transform;
                    canvas_rect.SetParent(gameObject.transform, false);
                    Canvas screen_canvas = canvas_object.AddComponent<Canvas>();
                    screen_canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                    screen_canvas.sortingOrder = canvas_sorting_order;
                    canvas_object.AddComponent<GraphicRaycaster>();
                }
                return canvas_rect;
            }
        }
    }
}
