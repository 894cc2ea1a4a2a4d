// Stands in for Mono.Android's Android.OS.Handler (on the main thread's looper).
using System;

namespace Android.OS
{
    /// <summary>
    /// Posts work to the main thread.
    /// </summary>
    public class Handler : Java.Lang.Object
    {
        /// <summary>
        /// A handler for the main thread.
        /// </summary>
        public Handler()
        {
        }

        /// <summary>
        /// Queues the action on the main thread; it runs after what is already queued.
        /// </summary>
        public bool Post(Action action)
        {
            if (action == null)
            {
                return false;
            }

            Android.App.Host.Post(action);
            return true;
        }
    }
}
