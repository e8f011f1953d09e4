using System;
using System.Collections;

namespace OBTAVEL.ADS.TargetAd
{
    /// <summary>
    /// Something loaded from a URL by a coroutine of its own. It counts as done once disposed, which
    /// a subclass does when its load ends; disposing it from outside stops the load.
    /// </summary>
    public abstract class LoadableObject : IDisposable
    {
        public readonly string url;

        private bool disposed;

        protected LoadableObject(string url)
        {
            this.url = url;
        }

        public bool isDone
        {
            get { return disposed; }
        }

        public virtual float progress
        {
            get { return isDone ? 1 : 0; }
        }

        public virtual void Dispose()
        {
            disposed = true;
        }

        /// <summary>
        /// The coroutine that loads, started by LoadAsync.
        /// </summary>
        protected abstract IEnumerator GetInstruction();

        public void LoadAsync()
        {
            CoroutineHandler.Start(GetInstruction());
        }
    }
}
