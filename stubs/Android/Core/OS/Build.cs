// Stands in for Mono.Android's Android.OS.Build and BuildVersionCodes.
namespace Android.OS
{
    /// <summary>
    /// Android API levels.
    /// </summary>
    public enum BuildVersionCodes
    {
        Kitkat = 19,
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28
    }

    /// <summary>
    /// Information about the device build.
    /// </summary>
    public static class Build
    {
        /// <summary>
        /// Version information.
        /// </summary>
        public static class VERSION
        {
            /// <summary>
            /// The API level of the device.
            /// </summary>
            public static BuildVersionCodes SdkInt => StandInDevice.SdkInt;
        }
    }
}
