// Stands in for Play Services Cast's media framework (Android.Gms.Cast.Framework.Media, .UI, .Widget).
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Cast.Framework.Media.UI;
using Android.Gms.Common.Apis;
using Android.Gms.Common.Images;
using Android.Runtime;
using Android.Widget;

namespace Android.Gms.Cast.Framework.Media
{
    /// <summary>
    /// The app's media options for casting.
    /// </summary>
    public class CastMediaOptions : Java.Lang.Object
    {
        private CastMediaOptions(Builder builder)
        {
            ExpandedControllerActivityClassName = builder.ExpandedControllerActivityClassName;
            ImagePicker = builder.ImagePicker;
            NotificationOptions = builder.NotificationOptions;
        }

        internal string ExpandedControllerActivityClassName { get; }

        internal ImagePicker ImagePicker { get; }

        internal NotificationOptions NotificationOptions { get; }

        /// <summary>
        /// Collects the media options.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            /// <summary>Starts empty options.</summary>
            public Builder()
            {
            }

            internal string ExpandedControllerActivityClassName { get; private set; }

            internal ImagePicker ImagePicker { get; private set; }

            internal NotificationOptions NotificationOptions { get; private set; }

            /// <summary>Sets the activity opened as the expanded controller.</summary>
            public Builder SetExpandedControllerActivityClassName(string className)
            {
                ExpandedControllerActivityClassName = className;
                return this;
            }

            /// <summary>Sets the picker of media artwork.</summary>
            public Builder SetImagePicker(ImagePicker imagePicker)
            {
                ImagePicker = imagePicker;
                return this;
            }

            /// <summary>Sets the media notification's options.</summary>
            public Builder SetNotificationOptions(NotificationOptions notificationOptions)
            {
                NotificationOptions = notificationOptions;
                return this;
            }

            /// <summary>Builds the options.</summary>
            public CastMediaOptions Build()
            {
                return new CastMediaOptions(this);
            }
        }
    }

    /// <summary>
    /// Options of the media notification shown while casting.
    /// </summary>
    public class NotificationOptions : Java.Lang.Object
    {
        private NotificationOptions(Builder builder)
        {
            Actions = builder.Actions;
            CompatActionIndices = builder.CompatActionIndices;
            SkipStepMs = builder.SkipStepMs;
            TargetActivityClassName = builder.TargetActivityClassName;
        }

        internal IList<string> Actions { get; }

        internal int[] CompatActionIndices { get; }

        internal long SkipStepMs { get; }

        internal string TargetActivityClassName { get; }

        /// <summary>
        /// Collects the notification options.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            /// <summary>Starts with the default options.</summary>
            public Builder()
            {
            }

            internal IList<string> Actions { get; private set; } = new List<string> { MediaIntentReceiver.ActionTogglePlayback, MediaIntentReceiver.ActionStopCasting };

            internal int[] CompatActionIndices { get; private set; } = { 0, 1 };

            internal long SkipStepMs { get; private set; } = 30000;

            internal string TargetActivityClassName { get; private set; }

            /// <summary>Sets the notification's buttons and which of them the compact view shows.</summary>
            public Builder SetActions(IList<string> actions, int[] compatActionIndices)
            {
                Actions = new List<string>(actions);
                CompatActionIndices = compatActionIndices;
                return this;
            }

            /// <summary>Sets how far rewind and forward jump, in milliseconds.</summary>
            public Builder SetSkipStepMs(long skipStepMs)
            {
                SkipStepMs = skipStepMs;
                return this;
            }

            /// <summary>Sets the activity opened by tapping the notification.</summary>
            public Builder SetTargetActivityClassName(string className)
            {
                TargetActivityClassName = className;
                return this;
            }

            /// <summary>Builds the options.</summary>
            public NotificationOptions Build()
            {
                return new NotificationOptions(this);
            }
        }
    }

    /// <summary>
    /// Receives the media notification's button presses.
    /// </summary>
    public class MediaIntentReceiver : BroadcastReceiver
    {
        /// <summary>Play or pause.</summary>
        public const string ActionTogglePlayback = "com.google.android.gms.cast.framework.action.TOGGLE_PLAYBACK";

        /// <summary>Jump back.</summary>
        public const string ActionRewind = "com.google.android.gms.cast.framework.action.REWIND";

        /// <summary>Jump forward.</summary>
        public const string ActionForward = "com.google.android.gms.cast.framework.action.FORWARD";

        /// <summary>Stop casting.</summary>
        public const string ActionStopCasting = "com.google.android.gms.cast.framework.action.STOP_CASTING";

        /// <summary>Handles a button press (nothing to control without a device).</summary>
        public override void OnReceive(Context context, Intent intent)
        {
        }
    }

    /// <summary>
    /// Hints about where a picked image is shown.
    /// </summary>
    public class ImageHints : Java.Lang.Object
    {
        /// <summary>Creates hints for an image of the given use and size.</summary>
        internal ImageHints(int type, int widthInPixels, int heightInPixels)
        {
            Type = type;
            WidthInPixels = widthInPixels;
            HeightInPixels = heightInPixels;
        }

        /// <summary>Where the image is used (a type constant of the picker).</summary>
        public int Type { get; }

        internal int WidthInPixels { get; }

        internal int HeightInPixels { get; }
    }

    /// <summary>
    /// Picks the image of media to show in a given place.
    /// </summary>
    public class ImagePicker : Java.Lang.Object
    {
        /// <summary>
        /// Returns the image to show (the first one by default), or null.
        /// </summary>
        public virtual WebImage OnPickImage(MediaMetadata mediaMetadata, ImageHints hints)
        {
            return mediaMetadata != null && mediaMetadata.Images.Count > 0 ? mediaMetadata.Images[0] : null;
        }
    }

    /// <summary>
    /// The receiver's play queue.
    /// </summary>
    public class MediaQueue : Java.Lang.Object
    {
        private readonly List<Callback> _callbacks = new List<Callback>();

        internal MediaQueue()
        {
        }

        /// <summary>The callbacks registered with <see cref="RegisterCallback"/>.</summary>
        internal IReadOnlyList<Callback> Callbacks => _callbacks;

        /// <summary>Registers a callback told about queue changes.</summary>
        public void RegisterCallback(Callback callback)
        {
            if (callback != null && !_callbacks.Contains(callback))
            {
                _callbacks.Add(callback);
            }
        }

        /// <summary>Unregisters a callback.</summary>
        public void UnregisterCallback(Callback callback)
        {
            _callbacks.Remove(callback);
        }

        /// <summary>
        /// Told about queue changes.
        /// </summary>
        public abstract class Callback : Java.Lang.Object
        {
            /// <summary>Creates the callback.</summary>
            protected Callback()
            {
            }

            /// <summary>Items were inserted.</summary>
            public virtual void ItemsInsertedInRange(int insertIndex, int insertCount)
            {
            }

            /// <summary>The whole queue was reloaded.</summary>
            public virtual void ItemsReloaded()
            {
            }

            /// <summary>Items were removed.</summary>
            public virtual void ItemsRemovedAtIndexes(int[] indexes)
            {
            }

            /// <summary>Items were updated.</summary>
            public virtual void ItemsUpdatedAtIndexes(int[] indexes)
            {
            }

            /// <summary>The queue has changed.</summary>
            public virtual void MediaQueueChanged()
            {
            }

            /// <summary>The queue is about to change.</summary>
            public virtual void MediaQueueWillChange()
            {
            }
        }
    }

    /// <summary>
    /// Controls media on the connected device; the stand-in's receiver plays what it is asked to load from the
    /// start position on (the clock's time), tells the callbacks and progress listeners on the main thread, and
    /// goes idle when the launcher plays it to its end.
    /// </summary>
    public class RemoteMediaClient : Java.Lang.Object
    {
        private readonly List<Callback> _callbacks = new List<Callback>();
        private readonly Dictionary<IProgressListener, long> _progressListeners = new Dictionary<IProgressListener, long>();
        private readonly System.Diagnostics.Stopwatch _playing = new System.Diagnostics.Stopwatch();
        private int _loads;

        internal RemoteMediaClient()
        {
        }

        /// <summary>The loaded media, or null.</summary>
        public MediaInfo MediaInfo { get; private set; }

        /// <summary>The queue entry being played, or null.</summary>
        public MediaQueueItem CurrentItem { get; private set; }

        /// <summary>The receiver's last reported status, or null.</summary>
        public MediaStatus MediaStatus { get; internal set; }

        /// <summary>The receiver's play queue.</summary>
        public MediaQueue MediaQueue { get; } = new MediaQueue();

        /// <summary>The options of the last load.</summary>
        internal MediaLoadOptions LoadOptions { get; private set; }

        /// <summary>The callbacks registered with <see cref="RegisterCallback"/>.</summary>
        internal IReadOnlyList<Callback> Callbacks => _callbacks;

        /// <summary>The progress listeners with their update intervals in milliseconds.</summary>
        internal IReadOnlyDictionary<IProgressListener, long> ProgressListeners => _progressListeners;

        /// <summary>
        /// Loads <paramref name="mediaInfo"/> on the receiver.
        /// </summary>
        public PendingResult Load(MediaInfo mediaInfo, MediaLoadOptions loadOptions)
        {
            MediaInfo = mediaInfo;
            LoadOptions = loadOptions;
            CurrentItem = mediaInfo == null ? null : new MediaQueueItem(mediaInfo);
            var load = ++_loads;
            CastReceiver.Report("load " + Describe(mediaInfo, loadOptions));
            Android.App.Host.Post(() =>
            {
                if (load != _loads)
                {
                    return;
                }

                _playing.Restart();
                MediaStatus = new MediaStatus(MediaStatus.PlayerStatePlaying, MediaStatus.IdleReasonNone);
                foreach (var controller in CastReceiver.MiniControllers.ToList())
                {
                    controller.ShowMedia(mediaInfo);
                }

                TellStatus();
                foreach (var listener in _progressListeners.Keys.ToList())
                {
                    ScheduleProgress(listener, load);
                }
            });
            return new CompletedPendingResult();
        }

        /// <summary>The play position in milliseconds: the load's start position and the time played since.</summary>
        internal long ApproximateStreamPosition => (LoadOptions?.PlayPosition ?? 0) + _playing.ElapsedMilliseconds;

        /// <summary>
        /// The media played to its end: the receiver goes idle (finished) and tells the callbacks.
        /// </summary>
        internal void Finish()
        {
            _loads++;
            _playing.Stop();
            CastReceiver.Report("ended " + MediaInfo?.Metadata?.GetString(MediaMetadata.KeyTitle));
            MediaStatus = new MediaStatus(MediaStatus.PlayerStateIdle, MediaStatus.IdleReasonFinished);
            TellStatus();
        }

        private void TellStatus()
        {
            foreach (var callback in _callbacks.ToList())
            {
                callback.OnStatusUpdated();
            }
        }

        /// <summary>Tells the listener the position every period while the same load plays.</summary>
        private void ScheduleProgress(IProgressListener listener, int load)
        {
            if (!_progressListeners.TryGetValue(listener, out var period))
            {
                return;
            }

            Android.App.Host.PostDelayed(() =>
            {
                if (load == _loads && _progressListeners.ContainsKey(listener))
                {
                    listener.OnProgressUpdated(ApproximateStreamPosition, 0);
                    ScheduleProgress(listener, load);
                }
            }, System.TimeSpan.FromMilliseconds(period));
        }

        private static string Describe(MediaInfo media, MediaLoadOptions options)
        {
            var tracks = (media?.MediaTracks ?? new List<MediaTrack>()).Select(t => t.Id + " " + t.ContentType + " " + t.Language + " " + t.Name + " " + t.ContentId);
            var images = (media?.Metadata?.Images ?? new List<Android.Gms.Common.Images.WebImage>()).Select(i => i.Url?.ToString());
            return media?.ContentId + " type=" + media?.ContentType + " title=" + media?.Metadata?.GetString(MediaMetadata.KeyTitle)
                + " images=[" + string.Join(", ", images) + "] tracks=[" + string.Join(", ", tracks) + "] active=["
                + string.Join(", ", options?.ActiveTrackIds ?? new long[0]) + "] from=" + (options?.PlayPosition ?? 0);
        }

        /// <summary>
        /// Asks the receiver for its status.
        /// </summary>
        public PendingResult RequestStatus()
        {
            return new CompletedPendingResult();
        }

        /// <summary>
        /// Asks the receiver for its status; completes at once with no result.
        /// </summary>
        public Task<Java.Lang.Object> RequestStatusAsync()
        {
            return Task.FromResult<Java.Lang.Object>(null);
        }

        /// <summary>Registers a callback told about status changes.</summary>
        public void RegisterCallback(Callback callback)
        {
            if (callback != null && !_callbacks.Contains(callback))
            {
                _callbacks.Add(callback);
            }
        }

        /// <summary>Unregisters a callback.</summary>
        public void UnregisterCallback(Callback callback)
        {
            _callbacks.Remove(callback);
        }

        /// <summary>
        /// Adds a listener told about playback progress every <paramref name="periodMs"/> milliseconds.
        /// </summary>
        public bool AddProgressListener(IProgressListener listener, long periodMs)
        {
            if (listener == null || _progressListeners.ContainsKey(listener))
            {
                return false;
            }

            _progressListeners[listener] = periodMs;
            if (MediaStatus?.PlayerState == MediaStatus.PlayerStatePlaying)
            {
                ScheduleProgress(listener, _loads);
            }

            return true;
        }

        /// <summary>Removes a progress listener.</summary>
        public void RemoveProgressListener(IProgressListener listener)
        {
            if (listener != null)
            {
                _progressListeners.Remove(listener);
            }
        }

        /// <summary>
        /// Told about the receiver's status changes.
        /// </summary>
        public abstract class Callback : Java.Lang.Object
        {
            /// <summary>The ad break status changed.</summary>
            public virtual void OnAdBreakStatusUpdated()
            {
            }

            /// <summary>The media metadata changed.</summary>
            public virtual void OnMetadataUpdated()
            {
            }

            /// <summary>The preload status changed.</summary>
            public virtual void OnPreloadStatusUpdated()
            {
            }

            /// <summary>The queue changed.</summary>
            public virtual void OnQueueStatusUpdated()
            {
            }

            /// <summary>A request is being sent to the receiver.</summary>
            public virtual void OnSendingRemoteMediaRequest()
            {
            }

            /// <summary>The player status changed.</summary>
            public virtual void OnStatusUpdated()
            {
            }
        }

        /// <summary>
        /// Told about playback progress.
        /// </summary>
        public interface IProgressListener : IJavaObject
        {
            /// <summary>Playback is at <paramref name="progressMs"/> of <paramref name="durationMs"/>.</summary>
            void OnProgressUpdated(long progressMs, long durationMs);
        }

        /// <summary>
        /// A request result that is already complete.
        /// </summary>
        private sealed class CompletedPendingResult : PendingResult
        {
        }
    }
}

namespace Android.Gms.Cast.Framework.Media.UI
{
    /// <summary>
    /// Ties views to the remote media's controls.
    /// </summary>
    public class UIMediaController : Java.Lang.Object
    {
        private readonly Dictionary<Android.Views.View, long> _rewindViews = new Dictionary<Android.Views.View, long>();
        private readonly Dictionary<Android.Views.View, long> _forwardViews = new Dictionary<Android.Views.View, long>();

        /// <summary>Creates the controller of <paramref name="activity"/>'s views.</summary>
        internal UIMediaController(Android.App.Activity activity)
        {
            Activity = activity;
        }

        internal Android.App.Activity Activity { get; }

        /// <summary>The views bound to rewind, with their jump in milliseconds.</summary>
        internal IReadOnlyDictionary<Android.Views.View, long> RewindViews => _rewindViews;

        /// <summary>The views bound to forward, with their jump in milliseconds.</summary>
        internal IReadOnlyDictionary<Android.Views.View, long> ForwardViews => _forwardViews;

        /// <summary>Makes <paramref name="view"/> jump back by <paramref name="skipStepMs"/> when tapped.</summary>
        public void BindViewToRewind(Android.Views.View view, long skipStepMs)
        {
            _rewindViews[view] = skipStepMs;
        }

        /// <summary>Makes <paramref name="view"/> jump forward by <paramref name="skipStepMs"/> when tapped.</summary>
        public void BindViewToForward(Android.Views.View view, long skipStepMs)
        {
            _forwardViews[view] = skipStepMs;
        }
    }
}

namespace Android.Gms.Cast.Framework.Media.Widget
{
    /// <summary>
    /// The full-screen controller of the cast media.
    /// </summary>
    public class ExpandedControllerActivity : Android.Support.V7.App.AppCompatActivity
    {
        private const int ButtonSlotCount = 4;

        private readonly ImageView[] _buttons = new ImageView[ButtonSlotCount];
        private UIMediaController _uiMediaController;

        /// <summary>
        /// The controller tying this activity's views to the remote media.
        /// </summary>
        public UIMediaController UIMediaController => _uiMediaController ??= new UIMediaController(this);

        /// <summary>
        /// Builds the controller's own view: the title and subtitle of the media the receiver plays, and the button slots.
        /// </summary>
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var metadata = CastContext.Shared?.SessionManager.CurrentCastSession?.RemoteMediaClient.MediaInfo?.Metadata;
            var layout = new LinearLayout(this) { Id = Android.Content.Res.ResourceTable.GetIdentifier("cast_controller_root_layout", "id") };
            layout.AddView(new TextView(this) { Text = metadata?.GetString(MediaMetadata.KeyTitle) });
            layout.AddView(new TextView(this) { Text = metadata?.GetString(MediaMetadata.KeySubtitle) });
            for (var i = 0; i < ButtonSlotCount; i++)
            {
                layout.AddView(GetButtonImageViewAt(i));
            }

            SetContentView(layout);
        }

        /// <summary>
        /// Returns the image view of button slot <paramref name="slotIndex"/> (0 to 3).
        /// </summary>
        public ImageView GetButtonImageViewAt(int slotIndex)
        {
            if (slotIndex < 0 || slotIndex >= ButtonSlotCount)
            {
                throw new System.ArgumentOutOfRangeException(nameof(slotIndex));
            }

            return _buttons[slotIndex] ??= new ImageView(this);
        }
    }

    /// <summary>
    /// The small controller bar of the cast media shown at the bottom of a screen.
    /// </summary>
    public class MiniControllerFragment : Android.Support.V4.App.Fragment
    {
        private const int ButtonSlotCount = 3;

        private readonly ImageView[] _buttons = new ImageView[ButtonSlotCount];
        private UIMediaController _uiMediaController;

        /// <summary>
        /// The controller tying this fragment's views to the remote media (null until attached).
        /// </summary>
        public UIMediaController UIMediaController =>
            _uiMediaController ??= Activity == null ? null : new UIMediaController(Activity);

        /// <summary>
        /// Builds the controller's own view: the title (text1), the subtitle (textView), the progress bar and the three
        /// button slots; hidden, as the controller is while nothing is cast.
        /// </summary>
        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var context = inflater.Context;
            var layout = new LinearLayout(context) { Visibility = Android.Views.ViewStates.Gone };
            CastReceiver.MiniControllers.Add(this);
            layout.AddView(new TextView(context) { Id = Android.Content.Res.ResourceTable.GetIdentifier("text1", "id") });
            layout.AddView(new TextView(context) { Id = Android.Content.Res.ResourceTable.GetIdentifier("textView", "id") });
            layout.AddView(new ProgressBar(context) { Id = Android.Content.Res.ResourceTable.GetIdentifier("progressBar", "id") });

            for (var i = 0; i < ButtonSlotCount; i++)
            {
                var button = GetButtonImageViewAt(i) ?? new ImageView(context);
                (button.Parent as Android.Views.ViewGroup)?.RemoveView(button);
                layout.AddView(button);
            }

            return layout;
        }

        /// <summary>
        /// The view goes: the controller leaves <see cref="CastReceiver.MiniControllers"/>.
        /// </summary>
        internal override void PerformDestroyView()
        {
            CastReceiver.MiniControllers.Remove(this);
            base.PerformDestroyView();
        }

        /// <summary>
        /// Shows the controller with the title and subtitle of the media the receiver plays.
        /// </summary>
        internal void ShowMedia(MediaInfo media)
        {
            if (View == null)
            {
                return;
            }

            View.Visibility = Android.Views.ViewStates.Visible;
            View.FindViewById<TextView>(Android.Content.Res.ResourceTable.GetIdentifier("text1", "id")).Text = media?.Metadata?.GetString(MediaMetadata.KeyTitle);
            View.FindViewById<TextView>(Android.Content.Res.ResourceTable.GetIdentifier("textView", "id")).Text = media?.Metadata?.GetString(MediaMetadata.KeySubtitle);
        }

        /// <summary>
        /// Returns the image view of button slot <paramref name="slotIndex"/> (0 to 2), or null
        /// until the fragment is attached.
        /// </summary>
        public ImageView GetButtonImageViewAt(int slotIndex)
        {
            if (slotIndex < 0 || slotIndex >= ButtonSlotCount)
            {
                throw new System.ArgumentOutOfRangeException(nameof(slotIndex));
            }

            if (_buttons[slotIndex] == null && Activity != null)
            {
                _buttons[slotIndex] = new ImageView(Activity);
            }

            return _buttons[slotIndex];
        }
    }
}
