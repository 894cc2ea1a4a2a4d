using System.Text.RegularExpressions;

namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    /// <summary>
    /// Class that provides shared instances of regular expressions in this application.
    /// </summary>
    static class RegularExpressions
    {
        #region Variables & Constants

        /// <summary>
        /// Matches a magnet link up to the first character outside the allowed set, e.g. a space.
        /// </summary>
        public static readonly Regex MagnetUrls = new Regex("(magnet:[\\?xt\\=\\w\\:\\&\\;\\+\\%.]+)");
        public static readonly Regex OtherUrls = new Regex("[-a-zA-Z0-9@:%._\\+~#=]{2,256}\\.[a-z]{2,6}\\b([-a-zA-Z0-9@:%_\\+.~#?&//=]*)");

        #endregion
    }
}
