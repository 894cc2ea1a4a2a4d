// Stand-in for Android.Widget Toast and RemoteViews (Mono.Android): short messages and views shown in notifications.
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.Widget
{
    /// <summary>How long a toast stays up.</summary>
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    /// <summary>
    /// A short message shown over the app for a moment.
    /// </summary>
    public class Toast : Java.Lang.Object
    {
        private readonly ToastLength _duration;
        private readonly string _text;

        private Toast(Context context, string text, ToastLength duration)
        {
            _duration = duration;
            _text = text;

            // Android's default toast view: a container holding one text view with the message.
            var layout = new LinearLayout(context);
            layout.AddView(new TextView(context) { Text = text });
            View = layout;
        }

        /// <summary>The texts of the toasts shown so far, oldest first (the host prints and clears them).</summary>
        public static List<string> Shown { get; } = new List<string>();

        /// <summary>The toast's view.</summary>
        public View View { get; set; }

        /// <summary>Makes a toast with the text in the default view.</summary>
        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(context, text, duration);
        }

        /// <summary>Shows the toast.</summary>
        public void Show()
        {
            lock (Shown)
            {
                Shown.Add(_text ?? string.Empty);
            }
        }
    }

    /// <summary>
    /// A view hierarchy described for another process, such as a notification.
    /// </summary>
    public class RemoteViews : Java.Lang.Object, IParcelable
    {
        private readonly Dictionary<int, string> _texts = new Dictionary<int, string>();
        private readonly Dictionary<int, int[]> _progress = new Dictionary<int, int[]>();

        /// <summary>Creates the description from a layout of a package.</summary>
        public RemoteViews(string packageName, int layoutId)
        {
            PackageName = packageName;
            LayoutId = layoutId;
        }

        internal string PackageName { get; }

        internal int LayoutId { get; }

        /// <summary>Sets the state of a progress bar in the layout.</summary>
        public void SetProgressBar(int viewId, int max, int progress, bool indeterminate)
        {
            _progress[viewId] = new[] { max, progress, indeterminate ? 1 : 0 };
        }

        /// <summary>Sets the text of a text view in the layout.</summary>
        public void SetTextViewText(int viewId, string text)
        {
            _texts[viewId] = text;
        }
    }
}
