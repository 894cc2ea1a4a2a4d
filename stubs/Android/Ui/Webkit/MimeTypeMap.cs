// Stand-in for Android.Webkit.MimeTypeMap (Mono.Android): maps file extensions to MIME types.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Android.Webkit
{
    /// <summary>
    /// Maps file extensions to MIME types.
    /// </summary>
    public class MimeTypeMap : Java.Lang.Object
    {
        /// <summary>
        /// A small fixed table, matched exactly and case-sensitively: an extension not listed here
        /// gives null in this stub, while Android's own map knows many more extensions.
        /// </summary>
        private static readonly Dictionary<string, string> _types = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["3gp"] = "video/3gpp",
            ["aac"] = "audio/aac",
            ["apk"] = "application/vnd.android.package-archive",
            ["avi"] = "video/avi",
            ["bmp"] = "image/x-ms-bmp",
            ["flac"] = "audio/flac",
            ["gif"] = "image/gif",
            ["htm"] = "text/html",
            ["html"] = "text/html",
            ["jpeg"] = "image/jpeg",
            ["jpg"] = "image/jpeg",
            ["json"] = "application/json",
            ["m4a"] = "audio/mpeg",
            ["mkv"] = "video/x-matroska",
            ["mov"] = "video/quicktime",
            ["mp3"] = "audio/mpeg",
            ["mp4"] = "video/mp4",
            ["ogg"] = "audio/ogg",
            ["pdf"] = "application/pdf",
            ["png"] = "image/png",
            ["rar"] = "application/rar",
            ["srt"] = "application/x-subrip",
            ["torrent"] = "application/x-bittorrent",
            ["txt"] = "text/plain",
            ["wav"] = "audio/x-wav",
            ["webm"] = "video/webm",
            ["webp"] = "image/webp",
            ["xml"] = "text/xml",
            ["zip"] = "application/zip",
        };

        private static readonly Regex _fileNamePattern = new Regex("^[a-zA-Z_0-9\\.\\-\\(\\)\\%]+$");

        private MimeTypeMap()
        {
        }

        /// <summary>The one map.</summary>
        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        /// <summary>Returns the extension of the file an address names, or "" when there is none.</summary>
        public static string GetFileExtensionFromUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return string.Empty;
            }

            var end = url.IndexOf('#');
            if (end > 0)
            {
                url = url.Substring(0, end);
            }

            end = url.IndexOf('?');
            if (end > 0)
            {
                url = url.Substring(0, end);
            }

            var fileName = url.Substring(url.LastIndexOf('/') + 1);
            var dot = fileName.LastIndexOf('.');

            if (fileName.Length > 0 && _fileNamePattern.IsMatch(fileName) && dot >= 0)
            {
                return fileName.Substring(dot + 1);
            }

            return string.Empty;
        }

        /// <summary>Returns the MIME type for the extension, or null when it is unknown.</summary>
        public string GetMimeTypeFromExtension(string extension)
        {
            return extension != null && _types.TryGetValue(extension, out var type) ? type : null;
        }
    }
}
