/*
 * Keeps a process-wide copy of two display settings, the tablet-layout flag and the Chromecast
 * skip length in milliseconds, so they can be read without going back to ApplicationSettings and
 * can be carried through an Android Bundle. GetInstance creates the single instance under a lock.
 * Its constructor calls Init, which copies both values from ApplicationSettings.GetInstance.
 * SaveInBundle and RecoverFromBundle use the same two fixed keys, and a null bundle does nothing.
 */
using Android.OS;
using Android.Runtime;
using Put.Io.Client.Android.Code.Classes.Utilities;

namespace Put.Io.Client.Android.Code.Classes.Entities
{
    internal class AppLifetimeStaticValues
    {
        private static readonly object _lockSettings = new object();
        private static AppLifetimeStaticValues _instance;

        public bool UseTabletLayout { get; internal set; }

        public long ChromecastSkipDurationInMs { get; internal set; }

        public static AppLifetimeStaticValues GetInstance()
        {
            lock (_lockSettings)
            {
                return _instance ?? (_instance = new AppLifetimeStaticValues());
            }
        }

        private AppLifetimeStaticValues()
        {
            Init();
        }

        public void SaveInBundle(Bundle bundle)
        {
            if (bundle == null)
                return;

            bundle.PutBoolean("AppLifetimeStaticValues.UseTabletLayout", UseTabletLayout);
            bundle.PutLong("AppLifetimeStaticValues.ChromecastSkipDurationInMs", ChromecastSkipDurationInMs);
        }

        public void RecoverFromBundle(Bundle bundle)
        {
            if (bundle == null)
                return;

            // Each key is restored only if it is present, so a bundle saved without it keeps the
            // value Init copied.
            if (bundle.ContainsKey("AppLifetimeStaticValues.UseTabletLayout"))
            {
                UseTabletLayout = bundle.GetBoolean("AppLifetimeStaticValues.UseTabletLayout");
            }

            if (bundle.ContainsKey("AppLifetimeStaticValues.ChromecastSkipDurationInMs"))
            {
                ChromecastSkipDurationInMs = bundle.GetLong("AppLifetimeStaticValues.ChromecastSkipDurationInMs");
            }
        }

        public void Init()
        {
            UseTabletLayout = ApplicationSettings.GetInstance().UseTabletLayout;
            ChromecastSkipDurationInMs = ApplicationSettings.GetInstance().ChromecastSkipDurationInMs;
        }
    }
}
