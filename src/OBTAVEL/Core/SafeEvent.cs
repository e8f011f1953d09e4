using System;
using System.Collections.Generic;

namespace OBTAVEL
{
    /// <summary>
    /// An event whose handlers are each called even if another throws; the exception is logged.
    /// Adding to a null SafeEvent creates one, so a field can start null.
    /// </summary>
    public sealed class SafeEvent<T> where T : Delegate
    {
        readonly List<T> handlers = new List<T>();

        public static SafeEvent<T> operator +(SafeEvent<T> safe_event, T handler)
        {
            if (safe_event == null)
                safe_event = new SafeEvent<T>();
            if (handler != null)
                safe_event.handlers.Add(handler);
            return safe_event;
        }

        public static SafeEvent<T> operator -(SafeEvent<T> safe_event, T handler)
        {
            if (safe_event != null && handler != null)
            {
                int index = safe_event.handlers.LastIndexOf(handler);
                if (index >= 0)
                    safe_event.handlers.RemoveAt(index);
            }
            return safe_event;
        }

        /// <summary>
        /// A new SafeEvent holding the handler; null for a null handler.
        /// </summary>
        public static explicit operator SafeEvent<T>(T handler)
        {
            return handler == null ? null : new SafeEvent<T>() + handler;
        }

        public void Invoke(params object[] args)
        {
            Call(handlers.ToArray(), args);
        }

        /// <summary>
        /// Removes every handler, then calls them once.
        /// </summary>
        public void InvokeAndClear(params object[] args)
        {
            T[] list = handlers.ToArray();
            handlers.Clear();
            Call(list, args);
        }

        static void Call(T[] list, object[] args)
        {
            foreach (T handler in list)
            {
                try { handler.DynamicInvoke(args); }
                catch (Exception e) { (e.InnerException ?? e).LogException("SafeEvent<" + typeof(T).Name + ">"); }
            }
        }
    }
}
