// Stands in for Mono.Android's Android.Content.Context and ContextWrapper.
using System.Collections.Generic;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;

namespace Android.Content
{
    /// <summary>
    /// Access to the app's environment: resources, storage, services and activity starts.
    /// Every member is virtual and answers for the one stand-in device and app.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        /// <summary>
        /// Name of the alarm service.
        /// </summary>
        public const string AlarmService = "alarm";

        /// <summary>
        /// Name of the clipboard service.
        /// </summary>
        public const string ClipboardService = "clipboard";

        /// <summary>
        /// Name of the connectivity service.
        /// </summary>
        public const string ConnectivityService = "connectivity";

        /// <summary>
        /// Name of the download service.
        /// </summary>
        public const string DownloadService = "download";

        /// <summary>
        /// Name of the input method service.
        /// </summary>
        public const string InputMethodService = "input_method";

        /// <summary>
        /// Name of the notification service.
        /// </summary>
        public const string NotificationService = "notification";

        /// <summary>
        /// Name of the storage service.
        /// </summary>
        public const string StorageService = "storage";

        /// <summary>
        /// Name of the window service.
        /// </summary>
        public const string WindowService = "window";

        private static readonly Dictionary<string, Java.Lang.Object> Services = new Dictionary<string, Java.Lang.Object>();

        /// <summary>
        /// Creates a context.
        /// </summary>
        protected Context()
        {
        }

        /// <summary>
        /// The app's resources.
        /// </summary>
        public virtual Resources Resources => Resources.Device;

        /// <summary>
        /// The app's assets.
        /// </summary>
        public virtual AssetManager Assets => AssetManager.Device;

        /// <summary>
        /// The content resolver.
        /// </summary>
        public virtual ContentResolver ContentResolver => ContentResolver.Device;

        /// <summary>
        /// The application's context.
        /// </summary>
        public virtual Context ApplicationContext => Android.App.Application.Instance;

        /// <summary>
        /// Information about the app.
        /// </summary>
        public virtual ApplicationInfo ApplicationInfo => new ApplicationInfo();

        /// <summary>
        /// The package manager.
        /// </summary>
        public virtual PackageManager PackageManager => PackageManager.Device;

        /// <summary>
        /// The app's package name.
        /// </summary>
        public virtual string PackageName => StandInDevice.PackageName;

        /// <summary>
        /// The context's theme.
        /// </summary>
        public virtual Resources.Theme Theme => Resources.Device.DeviceTheme;

        /// <summary>
        /// The app's cache folder.
        /// </summary>
        public virtual Java.IO.File CacheDir => new Java.IO.File(StandInDevice.CacheDir);

        /// <summary>
        /// A system service by name, or null for a service the stand-in does not provide.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            lock (Services)
            {
                if (name != null && !Services.ContainsKey(name))
                {
                    Java.Lang.Object service = CreateService(name);
                    if (service != null)
                    {
                        Services[name] = service;
                    }
                }

                return name != null && Services.TryGetValue(name, out Java.Lang.Object found) ? found : null;
            }
        }

        /// <summary>
        /// Starts an activity: one of the app's, or (recorded by the host) another app's.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            Android.App.Host.StartActivity(null, intent, -1);
        }

        /// <summary>
        /// A string resource.
        /// </summary>
        public virtual string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        /// <summary>
        /// A colour state list resource.
        /// </summary>
        public virtual ColorStateList GetColorStateList(int id)
        {
            return Resources.GetColorStateList(id);
        }

        /// <summary>
        /// A drawable resource.
        /// </summary>
        public virtual Drawable GetDrawable(int id)
        {
            return Resources.GetDrawable(id);
        }

        /// <summary>
        /// Styled attribute values for a view or style.
        /// </summary>
        public virtual TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes)
        {
            return new TypedArray();
        }

        /// <summary>
        /// Whether a permission is granted (the stand-in grants every permission).
        /// </summary>
        public virtual Permission CheckSelfPermission(string permission)
        {
            return Permission.Granted;
        }

        private static Java.Lang.Object CreateService(string name)
        {
            switch (name)
            {
                case AlarmService:
                    return new Android.App.AlarmManager();
                case ClipboardService:
                    return new ClipboardManager();
                case ConnectivityService:
                    return new Android.Net.ConnectivityManager();
                case DownloadService:
                    return new Android.App.DownloadManager();
                case NotificationService:
                    return new Android.App.NotificationManager();
                case StorageService:
                    return new Android.OS.Storage.StorageManager();
                case InputMethodService:
                    return new Android.Views.InputMethods.InputMethodManager();
                case WindowService:
                    return new Android.Views.WindowManagerImpl(DisplayMetrics.ForDevice());
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// A context that passes everything on to a base context.
    /// </summary>
    public class ContextWrapper : Context
    {
        /// <summary>
        /// A wrapper whose base context is set later.
        /// </summary>
        protected ContextWrapper()
        {
        }

        /// <summary>
        /// A wrapper around <paramref name="base"/>.
        /// </summary>
        public ContextWrapper(Context @base)
        {
            BaseContext = @base;
        }

        /// <summary>
        /// The wrapped context.
        /// </summary>
        public Context BaseContext { get; private set; }
    }
}
