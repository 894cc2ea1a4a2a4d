// Working replacement of the xdm library: sends each request to where the device's network setting says.
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace xdm
{
    /// <summary>
    /// The device's network setting, the environment variable STANDIN_HOSTS (<c>origin=base;origin=base</c>): a URL
    /// of a mapped origin goes to its base (with the same path and query), a loopback URL goes as it is, and any
    /// other URL fails as with no network. Same rule as the Android stand-in's Java.Net.StandInHosts.
    /// </summary>
    internal static class HostMapping
    {
        /// <summary>
        /// The URL to really request for <paramref name="url"/>; throws <see cref="HttpRequestException"/> when the
        /// device has no route to its origin.
        /// </summary>
        internal static Uri Map(Uri url)
        {
            var origin = OriginOf(url);
            foreach (var pair in ReadSetting())
            {
                if (string.Equals(OriginOf(pair.Key), origin, StringComparison.OrdinalIgnoreCase))
                {
                    return new Uri(pair.Value.GetLeftPart(UriPartial.Authority) + pair.Value.AbsolutePath.TrimEnd('/') + url.PathAndQuery);
                }
            }

            if (url.IsLoopback)
            {
                return url;
            }

            throw new HttpRequestException($"No network: the device can't reach {origin}.");
        }

        private static List<KeyValuePair<Uri, Uri>> ReadSetting()
        {
            var pairs = new List<KeyValuePair<Uri, Uri>>();
            var setting = Environment.GetEnvironmentVariable("STANDIN_HOSTS") ?? "";
            foreach (var entry in setting.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var separator = entry.IndexOf('=');
                if (separator > 0
                    && Uri.TryCreate(entry.Substring(0, separator).Trim(), UriKind.Absolute, out var origin)
                    && Uri.TryCreate(entry.Substring(separator + 1).Trim(), UriKind.Absolute, out var target))
                {
                    pairs.Add(new KeyValuePair<Uri, Uri>(origin, target));
                }
            }

            return pairs;
        }

        private static string OriginOf(Uri url)
        {
            return url.GetLeftPart(UriPartial.Authority);
        }
    }
}
