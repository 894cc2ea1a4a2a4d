using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

using Java.Net;

namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    /// <summary>
    /// Compares the installed version of the app with the latest one on its app store page, and tells when a newer
    /// one is out.
    /// </summary>
    public class ApplicationUpdaterService
    {
        /// <summary>
        /// Handles a newer version found on the store page.
        /// </summary>
        public delegate void ApplicationUpdateFoundHandler(ApplicationUpdaterService sender, Version currentVersion, Version latestVersion);

        /// <summary>
        /// The store page of a package, in English; <c>{0}</c> is the package name.
        /// </summary>
        private const string StorePageUrl = "https://play.google.com/store/apps/details?id={0}&hl=en";

        /// <summary>
        /// The tag that marks the latest version on the store page: the first element with
        /// <c>itemprop="softwareVersion"</c>. The version is its <c>content</c> attribute when it has one
        /// (<c>&lt;meta itemprop="softwareVersion" content="1.2.3"&gt;</c>), else the text after the tag
        /// (<c>&lt;div itemprop="softwareVersion"&gt; 1.2.3 &lt;/div&gt;</c>).
        /// </summary>
        private static readonly Regex VersionTag = new Regex(
            "<[^>]*\\bitemprop\\s*=\\s*[\"']softwareVersion[\"'][^>]*>(?<text>[^<]*)", RegexOptions.IgnoreCase);

        private static readonly Regex ContentAttribute = new Regex(
            "\\bcontent\\s*=\\s*[\"'](?<value>[^\"']*)[\"']", RegexOptions.IgnoreCase);

        private static readonly Regex VersionNumber = new Regex("\\d+(\\.\\d+){0,3}");

        private int _isChecking;

        private ApplicationUpdaterService()
        {
        }

        /// <summary>The one update service of the app.</summary>
        public static ApplicationUpdaterService Instance { get; } = new ApplicationUpdaterService();

        /// <summary>
        /// Raised (on a background thread) when the store page shows a version greater than the installed one.
        /// </summary>
        public event ApplicationUpdateFoundHandler OnApplicationUpdateFound;

        /// <summary>
        /// Reads the latest version of <paramref name="packageName"/> from its store page on a background task, and
        /// raises <see cref="OnApplicationUpdateFound"/> when it is greater than the installed version. A call made
        /// while a check runs is ignored; any failure means no update found.
        /// </summary>
        public void CheckForUpdates(string packageName)
        {
            if (Interlocked.CompareExchange(ref _isChecking, 1, 0) != 0)
            {
                return;
            }

            Task.Run(() =>
            {
                try
                {
                    var currentVersion = ParseVersion(Utilities.GetApplicationPackageInformation().VersionName);
                    var latestVersion = GetLatestVersion(packageName);
                    if (currentVersion != null && latestVersion != null && Normalize(latestVersion) > Normalize(currentVersion))
                    {
                        OnApplicationUpdateFound?.Invoke(this, currentVersion, latestVersion);
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.Log("The update check failed.", e);
                }
                finally
                {
                    Interlocked.Exchange(ref _isChecking, 0);
                }
            });
        }

        /// <summary>
        /// The version shown on the store page of the package, or null when the page can't be read or shows none.
        /// </summary>
        private static Version GetLatestVersion(string packageName)
        {
            var url = string.Format(StorePageUrl, Uri.EscapeDataString(packageName));
            var result = Utilities.DoGet(url);
            if (result == null || !result.ActionStatus || result.ConnectionObject.ResponseCode != HttpStatus.Ok || result.DataRead == null)
            {
                return null;
            }

            var tag = VersionTag.Match(result.DataRead);
            if (!tag.Success)
            {
                return null;
            }

            var content = ContentAttribute.Match(tag.Value);
            return ParseVersion(content.Success ? content.Groups["value"].Value : tag.Groups["text"].Value);
        }

        /// <summary>
        /// The first dotted number in <paramref name="text"/> ("1.2.3", "v2.0 beta" → 2.0, "7" → 7.0), or null.
        /// </summary>
        private static Version ParseVersion(string text)
        {
            var match = VersionNumber.Match(text ?? "");
            if (!match.Success)
            {
                return null;
            }

            return Version.TryParse(match.Value.Contains('.') ? match.Value : match.Value + ".0", out var version) ? version : null;
        }

        /// <summary>
        /// The version with missing parts as 0, so that 1.2 and 1.2.0.0 compare equal.
        /// </summary>
        private static Version Normalize(Version version)
        {
            return new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
        }
    }
}
