// Stands in for Mono.Android's Android.Net.Uri (parsed from its text, as android.net.Uri does).
using System;
using Android.OS;

namespace Android.Net
{
    /// <summary>
    /// An immutable URI reference: scheme, authority, path, query and fragment.
    /// </summary>
    public abstract class Uri : Java.Lang.Object, IParcelable
    {
        private readonly string _text;

        private protected Uri(string text)
        {
            _text = text;
        }

        /// <summary>
        /// The scheme ("http", "file", "content", "magnet"…), or null for a relative URI.
        /// </summary>
        public string Scheme
        {
            get
            {
                int colon = _text.IndexOf(':');
                int end = _text.IndexOfAny(new[] { '/', '?', '#' });
                return colon > 0 && (end < 0 || colon < end) ? _text.Substring(0, colon) : null;
            }
        }

        /// <summary>
        /// The decoded path, or null for an opaque URI such as mailto: or magnet:.
        /// </summary>
        public string Path
        {
            get
            {
                string part = SchemeSpecificPartRaw;
                if (Scheme != null && !part.StartsWith("/", StringComparison.Ordinal))
                {
                    return null;
                }

                int end = part.IndexOfAny(new[] { '?', '#' });
                string path = end < 0 ? part : part.Substring(0, end);
                if (path.StartsWith("//", StringComparison.Ordinal))
                {
                    int slash = path.IndexOf('/', 2);
                    path = slash < 0 ? string.Empty : path.Substring(slash);
                }

                return System.Uri.UnescapeDataString(path);
            }
        }

        /// <summary>
        /// The last segment of the decoded path, or null.
        /// </summary>
        public string LastPathSegment
        {
            get
            {
                string[] segments = (Path ?? string.Empty).Split('/', StringSplitOptions.RemoveEmptyEntries);
                return segments.Length == 0 ? null : segments[segments.Length - 1];
            }
        }

        /// <summary>
        /// Parses a URI from its text.
        /// </summary>
        public static Uri Parse(string uriString)
        {
            if (uriString == null)
            {
                throw new Java.Lang.NullPointerException();
            }

            return new StringUri(uriString);
        }

        /// <summary>
        /// A file: URI for a file.
        /// </summary>
        public static Uri FromFile(Java.IO.File file)
        {
            if (file == null)
            {
                throw new Java.Lang.NullPointerException();
            }

            return new StringUri("file://" + Encode(file.Path, "/"));
        }

        /// <summary>
        /// A URI from a scheme, an opaque part and a fragment (e.g. mailto:someone@example.org).
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment)
        {
            string text = scheme + ":" + Encode(ssp ?? string.Empty, "@:/");
            if (fragment != null)
            {
                text += "#" + Encode(fragment, string.Empty);
            }

            return new StringUri(text);
        }

        /// <summary>
        /// The URI text.
        /// </summary>
        public override string ToString()
        {
            return _text;
        }

        /// <summary>
        /// Equal when the texts are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Uri other && other._text == _text;
        }

        /// <summary>
        /// Hash of the text.
        /// </summary>
        public override int GetHashCode()
        {
            return _text.GetHashCode();
        }

        private string SchemeSpecificPartRaw => Scheme == null ? _text : _text.Substring(Scheme.Length + 1);

        private static string Encode(string text, string allowed)
        {
            var builder = new System.Text.StringBuilder();
            foreach (System.Text.Rune rune in text.EnumerateRunes())
            {
                char c = rune.IsAscii ? (char)rune.Value : '\0';
                if (rune.IsAscii && (char.IsAsciiLetterOrDigit(c) || "_-!.~'()*".IndexOf(c) >= 0 || allowed.IndexOf(c) >= 0))
                {
                    builder.Append(c);
                }
                else
                {
                    builder.Append(System.Uri.EscapeDataString(rune.ToString()));
                }
            }

            return builder.ToString();
        }
    }

    /// <summary>
    /// The Uri that Parse and the factories hand out.
    /// </summary>
    internal sealed class StringUri : Uri
    {
        public StringUri(string text) : base(text)
        {
        }
    }

    /// <summary>
    /// The connectivity service.
    /// </summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        internal ConnectivityManager()
        {
        }

        /// <summary>
        /// The active network (the stand-in device is always connected).
        /// </summary>
        public NetworkInfo ActiveNetworkInfo => new NetworkInfo();
    }

    /// <summary>
    /// State of a network.
    /// </summary>
    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo()
        {
        }

        /// <summary>
        /// Whether the network is connected.
        /// </summary>
        public bool IsConnected => true;
    }
}
