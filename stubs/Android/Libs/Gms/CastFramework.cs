// Stands in for Play Services Cast's framework (Android.Gms.Cast.Framework): context, sessions, options, button, overlay.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Gms.Cast.Framework.Media;
using Android.Runtime;
using Android.Views;

namespace Android.Gms.Cast.Framework
{
    /// <summary>
    /// The states of cast device discovery and connection.
    /// </summary>
    public static class CastState
    {
        /// <summary>No cast device is around.</summary>
        public const int NoDevicesAvailable = 1;

        /// <summary>A device is connected.</summary>
        public const int Connected = 4;
    }

    /// <summary>
    /// The process-wide cast context; its one receiver is <see cref="CastReceiver"/>.
    /// </summary>
    public sealed class CastContext : Java.Lang.Object
    {
        private static readonly object _lock = new object();
        private static CastContext _sharedInstance;
        private readonly List<ICastStateListener> _castStateListeners = new List<ICastStateListener>();

        private CastContext(Context context)
        {
            Context = context;
        }

        internal Context Context { get; }

        /// <summary>The shared instance, or null before the app first asks for it.</summary>
        internal static CastContext Shared
        {
            get
            {
                lock (_lock)
                {
                    return _sharedInstance;
                }
            }
        }

        /// <summary>The manager of cast sessions.</summary>
        public SessionManager SessionManager { get; } = new SessionManager();

        /// <summary>The listeners added with <see cref="AddCastStateListener"/>.</summary>
        internal IReadOnlyList<ICastStateListener> CastStateListeners => _castStateListeners;

        /// <summary>
        /// Returns the process-wide cast context, creating it on first use.
        /// </summary>
        public static CastContext GetSharedInstance(Context context)
        {
            lock (_lock)
            {
                return _sharedInstance ??= new CastContext(context?.ApplicationContext ?? context);
            }
        }

        /// <summary>
        /// Adds a listener told about cast state changes.
        /// </summary>
        public void AddCastStateListener(ICastStateListener listener)
        {
            if (listener != null && !_castStateListeners.Contains(listener))
            {
                _castStateListeners.Add(listener);
            }
        }

        /// <summary>
        /// Removes a listener added earlier.
        /// </summary>
        public void RemoveCastStateListener(ICastStateListener listener)
        {
            _castStateListeners.Remove(listener);
        }
    }

    /// <summary>
    /// Listener of cast state changes.
    /// </summary>
    public interface ICastStateListener : IJavaObject
    {
        /// <summary>The cast state changed to <paramref name="newState"/>.</summary>
        void OnCastStateChanged(int newState);
    }

    /// <summary>
    /// A connection to a receiver app.
    /// </summary>
    public abstract class Session : Java.Lang.Object
    {
    }

    /// <summary>
    /// A session with a cast device.
    /// </summary>
    public class CastSession : Session
    {
        /// <summary>Creates the session with <paramref name="castDevice"/>.</summary>
        internal CastSession(CastDevice castDevice)
        {
            CastDevice = castDevice;
            RemoteMediaClient = new RemoteMediaClient();
        }

        /// <summary>The connected device.</summary>
        public CastDevice CastDevice { get; }

        /// <summary>The client controlling media on the device.</summary>
        public RemoteMediaClient RemoteMediaClient { get; }
    }

    /// <summary>
    /// Keeps the current cast session (none while no device is connected).
    /// </summary>
    public class SessionManager : Java.Lang.Object
    {
        internal SessionManager()
        {
        }

        /// <summary>The current cast session, or null.</summary>
        public CastSession CurrentCastSession { get; internal set; }
    }

    /// <summary>
    /// Listener of session changes.
    /// </summary>
    public interface ISessionManagerListener : IJavaObject
    {
        /// <summary>A session ended.</summary>
        void OnSessionEnded(Java.Lang.Object session, int error);

        /// <summary>A session is ending.</summary>
        void OnSessionEnding(Java.Lang.Object session);

        /// <summary>Resuming a session failed.</summary>
        void OnSessionResumeFailed(Java.Lang.Object session, int error);

        /// <summary>A session was resumed.</summary>
        void OnSessionResumed(Java.Lang.Object session, bool wasSuspended);

        /// <summary>A session is being resumed.</summary>
        void OnSessionResuming(Java.Lang.Object session, string sessionId);

        /// <summary>Starting a session failed.</summary>
        void OnSessionStartFailed(Java.Lang.Object session, int error);

        /// <summary>A session started.</summary>
        void OnSessionStarted(Java.Lang.Object session, string sessionId);

        /// <summary>A session is starting.</summary>
        void OnSessionStarting(Java.Lang.Object session);

        /// <summary>A session was suspended.</summary>
        void OnSessionSuspended(Java.Lang.Object session, int reason);
    }

    /// <summary>
    /// Provides sessions of other kinds than cast.
    /// </summary>
    public abstract class SessionProvider : Java.Lang.Object
    {
    }

    /// <summary>
    /// Supplies the app's cast options; named in the manifest.
    /// </summary>
    public interface IOptionsProvider : IJavaObject
    {
        /// <summary>Returns the cast options.</summary>
        CastOptions GetCastOptions(Context appContext);

        /// <summary>Returns extra session providers, or null.</summary>
        IList<SessionProvider> GetAdditionalSessionProviders(Context appContext);
    }

    /// <summary>
    /// The app's cast options.
    /// </summary>
    public class CastOptions : Java.Lang.Object
    {
        private CastOptions(Builder builder)
        {
            ReceiverApplicationId = builder.ReceiverApplicationId;
            CastMediaOptions = builder.CastMediaOptions;
            EnableReconnectionService = builder.EnableReconnectionService;
        }

        internal string ReceiverApplicationId { get; }

        internal CastMediaOptions CastMediaOptions { get; }

        internal bool EnableReconnectionService { get; }

        /// <summary>
        /// Collects the cast options.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            /// <summary>Starts empty options.</summary>
            public Builder()
            {
            }

            internal string ReceiverApplicationId { get; private set; }

            internal CastMediaOptions CastMediaOptions { get; private set; }

            internal bool EnableReconnectionService { get; private set; }

            /// <summary>Sets the receiver app's id.</summary>
            public Builder SetReceiverApplicationId(string receiverApplicationId)
            {
                ReceiverApplicationId = receiverApplicationId;
                return this;
            }

            /// <summary>Sets the media options.</summary>
            public Builder SetCastMediaOptions(CastMediaOptions castMediaOptions)
            {
                CastMediaOptions = castMediaOptions;
                return this;
            }

            /// <summary>Sets whether dropped sessions are rejoined.</summary>
            public Builder SetEnableReconnectionService(bool enabled)
            {
                EnableReconnectionService = enabled;
                return this;
            }

            /// <summary>Builds the options.</summary>
            public CastOptions Build()
            {
                return new CastOptions(this);
            }
        }
    }

    /// <summary>
    /// Sets up the cast button of a menu.
    /// </summary>
    public static class CastButtonFactory
    {
        /// <summary>
        /// Makes the menu item <paramref name="menuResourceId"/> a cast button and returns it.
        /// </summary>
        public static IMenuItem SetUpMediaRouteButton(Context context, IMenu menu, int menuResourceId)
        {
            return new CastMenuItem();
        }
    }

    /// <summary>
    /// An overlay that points the user at the cast button once.
    /// </summary>
    public interface IIntroductoryOverlay : IJavaObject
    {
        /// <summary>Removes the overlay.</summary>
        void Remove();

        /// <summary>Shows the overlay.</summary>
        void Show();
    }

    /// <summary>
    /// Listener of the overlay's dismissal.
    /// </summary>
    public interface IIntroductoryOverlayOnOverlayDismissedListener : IJavaObject
    {
        /// <summary>The overlay was dismissed.</summary>
        void OnOverlayDismissed();
    }

    /// <summary>
    /// Builds an <see cref="IIntroductoryOverlay"/>.
    /// </summary>
    public class IntroductoryOverlayBuilder : Java.Lang.Object
    {
        private readonly Activity _activity;
        private readonly IMenuItem _menuItem;
        private string _titleText;
        private int _overlayColor;
        private bool _singleTime;
        private IIntroductoryOverlayOnOverlayDismissedListener _listener;

        /// <summary>Starts an overlay over <paramref name="menuItem"/> in <paramref name="activity"/>.</summary>
        public IntroductoryOverlayBuilder(Activity activity, IMenuItem menuItem)
        {
            _activity = activity;
            _menuItem = menuItem;
        }

        /// <summary>Sets the text shown.</summary>
        public IntroductoryOverlayBuilder SetTitleText(string titleText)
        {
            _titleText = titleText;
            return this;
        }

        /// <summary>Sets the overlay's colour resource.</summary>
        public IntroductoryOverlayBuilder SetOverlayColor(int colorRes)
        {
            _overlayColor = colorRes;
            return this;
        }

        /// <summary>Shows the overlay only once ever.</summary>
        public IntroductoryOverlayBuilder SetSingleTime()
        {
            _singleTime = true;
            return this;
        }

        /// <summary>Sets the listener of the overlay's dismissal.</summary>
        public IntroductoryOverlayBuilder SetOnOverlayDismissedListener(IIntroductoryOverlayOnOverlayDismissedListener listener)
        {
            _listener = listener;
            return this;
        }

        /// <summary>Builds the overlay.</summary>
        public IIntroductoryOverlay Build()
        {
            return new IntroductoryOverlay(_activity, _menuItem, _titleText, _overlayColor, _singleTime, _listener);
        }

        /// <summary>
        /// The built overlay; it keeps its values and draws nothing.
        /// </summary>
        private sealed class IntroductoryOverlay : Java.Lang.Object, IIntroductoryOverlay
        {
            public IntroductoryOverlay(Activity activity, IMenuItem menuItem, string titleText, int overlayColor, bool singleTime, IIntroductoryOverlayOnOverlayDismissedListener listener)
            {
                Activity = activity;
                MenuItem = menuItem;
                TitleText = titleText;
                OverlayColor = overlayColor;
                SingleTime = singleTime;
                Listener = listener;
            }

            public Activity Activity { get; }

            public IMenuItem MenuItem { get; }

            public string TitleText { get; }

            public int OverlayColor { get; }

            public bool SingleTime { get; }

            public IIntroductoryOverlayOnOverlayDismissedListener Listener { get; }

            public bool IsShown { get; private set; }

            public void Show()
            {
                IsShown = true;
            }

            public void Remove()
            {
                IsShown = false;
            }
        }
    }
}
