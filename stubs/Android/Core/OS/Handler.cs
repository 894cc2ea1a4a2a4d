// Stands in for Mono.Android's Android.OS.Handler and Looper (the main thread).
using System;

namespace Android.OS
{
    /// <summary>
    /// A thread's message loop; the stand-in has only the main one, whose queue the host runs.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        private Looper()
        {
        }

        /// <summary>
        /// The main (UI) thread's looper.
        /// </summary>
        public static Looper MainLooper { get; } = new Looper();

        /// <summary>
        /// Runs the action at once when called on the main thread, else queues it there.
        /// </summary>
        internal static void RunOnMainThread(Action action)
        {
            Android.App.Host.RunOnMainThread(action);
        }
    }

    /// <summary>
    /// Posts work to a looper's thread.
    /// </summary>
    public class Handler : Java.Lang.Object
    {
        /// <summary>
        /// A handler for the main looper.
        /// </summary>
        public Handler() : this(Looper.MainLooper)
        {
        }

        /// <summary>
        /// A handler for the given looper.
        /// </summary>
        public Handler(Looper looper)
        {
            Looper = looper;
        }

        /// <summary>
        /// The looper the handler posts to.
        /// </summary>
        public Looper Looper { get; }

        /// <summary>
        /// Queues the action on the looper's thread; it runs after what is already queued.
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
