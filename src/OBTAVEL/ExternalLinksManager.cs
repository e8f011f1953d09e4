using System.Collections.Generic;

namespace OBTAVEL
{
    /// <summary>
    /// A view that leads out of the app (store pages, links).
    /// </summary>
    public interface IExternalLinkView
    {
        /// <summary>
        /// A static view stays as it is: it hides no other view and is not hidden.
        /// </summary>
        bool IsStatic { get; }
        void Show(bool param);
    }

    /// <summary>
    /// One view with external links on screen at a time: a new one hides the one before it, and
    /// when the newest goes the one before it is shown again.
    /// </summary>
    public static class ExternalLinksManager
    {
        static readonly List<IExternalLinkView> links = new List<IExternalLinkView>();

        public static void AddLink(IExternalLinkView view)
        {
            if (view == null || links.Contains(view))
                return;

            IExternalLinkView top = Top();
            links.Add(view);
            if (top != null && !view.IsStatic)
                top.Show(false);
        }

        public static void DeleteLink(IExternalLinkView view)
        {
            bool was_top = view != null && Top() == view;
            links.Remove(view);

            IExternalLinkView top = Top();
            if (was_top && top != null)
                top.Show(true);
        }

        /// <summary>
        /// The newest view that is not static; destroyed views are dropped.
        /// </summary>
        static IExternalLinkView Top()
        {
            links.RemoveAll(link => link is UnityEngine.Object && !(UnityEngine.Object)link);
            return links.FindLast(link => !link.IsStatic);
        }
    }
}
