// Stands in for Mono.Android's Android.Content.PM: PackageManager, package information and the related enums.
using System;
using Android.OS;

namespace Android.Content.PM
{
    /// <summary>
    /// Result of a permission check.
    /// </summary>
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    /// <summary>
    /// Enabled state of an app or component.
    /// </summary>
    public enum ComponentEnabledState
    {
        Default = 0,
        Enabled = 1,
        Disabled = 2,
        DisabledUser = 3,
        DisabledUntilUsed = 4
    }

    /// <summary>
    /// Configuration changes an activity handles itself.
    /// </summary>
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    /// <summary>
    /// How an activity is launched into a task.
    /// </summary>
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    /// <summary>
    /// Flags for package queries.
    /// </summary>
    [Flags]
    public enum PackageInfoFlags
    {
        MatchDefaultOnly = 0x10000
    }

    /// <summary>
    /// Information about an installed app.
    /// </summary>
    public class ApplicationInfo : Java.Lang.Object
    {
        /// <summary>
        /// The app's private data folder.
        /// </summary>
        public string DataDir = StandInDevice.DataDir;

        /// <summary>
        /// The SDK level the app targets.
        /// </summary>
        public BuildVersionCodes TargetSdkVersion = StandInDevice.SdkInt;
    }

    /// <summary>
    /// Information about an installed package.
    /// </summary>
    public class PackageInfo : Java.Lang.Object
    {
        /// <summary>
        /// The package's application.
        /// </summary>
        public ApplicationInfo ApplicationInfo;

        /// <summary>
        /// The version code.
        /// </summary>
        public int VersionCode;

        /// <summary>
        /// The version name.
        /// </summary>
        public string VersionName;
    }

    /// <summary>
    /// Information about an activity.
    /// </summary>
    public class ActivityInfo : Java.Lang.Object
    {
        /// <summary>
        /// The package holding the activity.
        /// </summary>
        public string PackageName;
    }

    /// <summary>
    /// The result of resolving an intent.
    /// </summary>
    public class ResolveInfo : Java.Lang.Object
    {
        /// <summary>
        /// The activity that handles the intent.
        /// </summary>
        public ActivityInfo ActivityInfo;
    }

    /// <summary>
    /// Information about installed packages. Only the app itself is installed on the stand-in device.
    /// </summary>
    public abstract class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// The package manager of the stand-in device.
        /// </summary>
        internal static readonly PackageManager Device = new StandInPackageManager();

        private protected PackageManager()
        {
        }

        /// <summary>
        /// The enabled state of a package (every system package is enabled).
        /// </summary>
        public virtual ComponentEnabledState GetApplicationEnabledSetting(string packageName)
        {
            return ComponentEnabledState.Enabled;
        }

        /// <summary>
        /// Information about an installed package; only the app's own package is known.
        /// </summary>
        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != StandInDevice.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }

            return new PackageInfo
            {
                ApplicationInfo = new ApplicationInfo(),
                VersionCode = StandInDevice.VersionCode,
                VersionName = StandInDevice.VersionName
            };
        }

        /// <summary>
        /// The activity that would handle an intent: the default player chosen on the device for a video or audio
        /// to view (<see cref="Android.App.Host.DefaultPlayer"/>), else null (no other apps are installed).
        /// </summary>
        public virtual ResolveInfo ResolveActivity(Intent intent, PackageInfoFlags flags)
        {
            var type = intent?.Type ?? string.Empty;
            if (Android.App.Host.DefaultPlayer == null || intent.Action != Intent.ActionView || !(type.StartsWith("video/") || type.StartsWith("audio/")))
            {
                return null;
            }

            return new ResolveInfo { ActivityInfo = new ActivityInfo { PackageName = Android.App.Host.DefaultPlayer } };
        }

        /// <summary>
        /// A package or component was not found.
        /// </summary>
        public class NameNotFoundException : Android.Util.AndroidRuntimeException
        {
            /// <summary>
            /// Creates an exception naming what was not found.
            /// </summary>
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }

    /// <summary>
    /// The package manager of the stand-in device.
    /// </summary>
    internal sealed class StandInPackageManager : PackageManager
    {
    }
}
