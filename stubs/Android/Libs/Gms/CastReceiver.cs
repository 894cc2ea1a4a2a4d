// Stands in for the one Cast receiver (a TV) near the stand-in phone: the launcher connects it; it plays what the app loads, reports progress and the end.
using System.Collections.Generic;
using System.Linq;
using Android.Gms.Cast.Framework.Media;
using Android.Gms.Cast.Framework.Media.Widget;
using Android.Runtime;
using Android.Views;

namespace Android.Gms.Cast.Framework
{
    /// <summary>
    /// The receiver the host offers (video and audio), connected and played to the end by the launcher's commands.
    /// What it is asked to do is kept as lines for the host's screen.
    /// </summary>
    internal static class CastReceiver
    {
        /// <summary>The receiver's name.</summary>
        public const string Name = "Living Room TV";

        private static readonly List<string> _events = new List<string>();

        /// <summary>The mini controllers on screen, shown once media is loaded.</summary>
        internal static List<MiniControllerFragment> MiniControllers { get; } = new List<MiniControllerFragment>();

        /// <summary>
        /// Connects the receiver (main thread): a session starts and the app's cast state listeners hear Connected;
        /// returns an error, or null.
        /// </summary>
        public static string Connect()
        {
            var context = CastContext.Shared;
            if (context == null)
            {
                return "the app has not set up Cast";
            }

            if (context.SessionManager.CurrentCastSession != null)
            {
                return Name + " is already connected";
            }

            context.SessionManager.CurrentCastSession = new CastSession(new CastDevice(CastDevice.CapabilityVideoOut | CastDevice.CapabilityAudioOut));
            Report("connected to " + Name);
            foreach (var listener in context.CastStateListeners.ToList())
            {
                listener.OnCastStateChanged(CastState.Connected);
            }

            return null;
        }

        /// <summary>
        /// Plays the loaded media to its end (main thread); returns an error, or null.
        /// </summary>
        public static string End()
        {
            var client = CastContext.Shared?.SessionManager.CurrentCastSession?.RemoteMediaClient;
            if (client?.MediaInfo == null || client.MediaStatus?.PlayerState == MediaStatus.PlayerStateIdle)
            {
                return "nothing is playing on " + Name;
            }

            client.Finish();
            return null;
        }

        /// <summary>Adds a line for the screen.</summary>
        internal static void Report(string line)
        {
            lock (_events)
            {
                _events.Add(line);
            }
        }

        /// <summary>The lines reported since the last call.</summary>
        public static List<string> TakeEvents()
        {
            lock (_events)
            {
                var lines = _events.ToList();
                _events.Clear();
                return lines;
            }
        }
    }

    /// <summary>
    /// The cast button's menu item (the stand-in's menus hold no action views).
    /// </summary>
    internal sealed class CastMenuItem : Java.Lang.Object, IMenuItem
    {
        public View ActionView => null;

        public bool IsVisible => true;
    }
}
