// Stands in for Mono.Android's Android.OS.Handler and Looper (the main thread).
using System;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// A thread's message loop; the stand-in has only the main one.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        private static readonly object MainGate = new object();

        private Looper()
        {
        }

        /// <summary>
        /// The main (UI) thread's looper.
        /// </summary>
        public static Looper MainLooper { get; } = new Looper();

        /// <summary>
        /// Runs work on the main thread. For now it runs at once on the caller's thread, one piece
        /// of work at a time; the queue driven by the host replaces this later.
        /// </summary>
        internal static void RunOnMainThread(Action action)
        {
            if (action == null)
            {
                return;
            }

            lock (MainGate)
            {
                action();
            }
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
        /// Runs the action on the looper's thread.
        /// </summary>
        public bool Post(Action action)
        {
            Looper.RunOnMainThread(action);
            return true;
        }
    }
}
