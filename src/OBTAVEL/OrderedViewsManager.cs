using System.Collections.Generic;

namespace OBTAVEL
{
    public interface IOrderedView
    {
        void OnVisibilityChanged(bool visible);
    }

    /// <summary>
    /// Views that are not to be seen together: only the one of highest order is visible, the
    /// newest among equal orders. The others are hidden until the views above them go.
    /// </summary>
    public static class OrderedViewsManager
    {
        class Entry
        {
            public IOrderedView view;
            public int order;
            public bool visible = true;
        }

        static readonly List<Entry> views = new List<Entry>();

        /// <summary>
        /// A view added again takes its new order.
        /// </summary>
        public static void AddView(IOrderedView view, int order)
        {
            views.RemoveAll(entry => entry.view == view);
            int index = views.FindIndex(entry => entry.order > order);
            views.Insert(index < 0 ? views.Count : index, new Entry { view = view, order = order });
            Refresh();
        }

        public static void RemoveView(IOrderedView view)
        {
            if (views.RemoveAll(entry => entry.view == view) > 0)
                Refresh();
        }

        /// <summary>
        /// Tells each view whose visibility changes; destroyed views are dropped.
        /// </summary>
        static void Refresh()
        {
            views.RemoveAll(entry => entry.view is UnityEngine.Object && !(UnityEngine.Object)entry.view);
            Entry top = views.Count > 0 ? views[views.Count - 1] : null;
            foreach (Entry entry in views.ToArray())
            {
                bool visible = entry == top;
                if (entry.visible != visible)
                {
                    entry.visible = visible;
                    entry.view.OnVisibilityChanged(visible);
                }
            }
        }
    }
}
