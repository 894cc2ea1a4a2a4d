// Stand-in device's network setting: routes the app's server origins to loopback (STANDIN_HOSTS).
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;

namespace Java.Net
{
    /// <summary>
    /// Reads STANDIN_HOSTS ("origin=base;origin=base") and maps request URLs to loopback bases.
    /// Loopback URLs go as they are; any other origin is unreachable, as with no network.
    /// </summary>
    internal static class StandInHosts
    {
        private static readonly Lazy<Dictionary<string, Uri>> Routes = new Lazy<Dictionary<string, Uri>>(ReadRoutes);

        /// <summary>
        /// Routes the app's .NET <see cref="WebRequest"/>s (the upload) the same way, from the stand-in's start: the
        /// "http://" and "https://" prefixes outrank the default "http:" and "https:" ones.
        /// </summary>
        [ModuleInitializer]
        internal static void RouteWebRequests()
        {
            WebRequest.RegisterPrefix("http://", MappedWebRequests.Instance);
            WebRequest.RegisterPrefix("https://", MappedWebRequests.Instance);
        }

        /// <summary>
        /// The URL to send a request for <paramref name="url"/> to, or null when it can't be reached.
        /// </summary>
        public static string Map(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                return null;
            }

            if (Routes.Value.TryGetValue(Origin(uri), out Uri target))
            {
                string basePath = target.AbsolutePath.TrimEnd('/');
                return target.GetLeftPart(UriPartial.Authority) + basePath + uri.PathAndQuery + uri.Fragment;
            }

            return IsLoopback(uri) ? uri.ToString() : null;
        }

        private static bool IsLoopback(Uri uri)
        {
            return uri.IsLoopback || (IPAddress.TryParse(uri.Host.Trim('[', ']'), out IPAddress address) && IPAddress.IsLoopback(address));
        }

        private static string Origin(Uri uri)
        {
            return uri.Scheme.ToLowerInvariant() + "://" + uri.Host.ToLowerInvariant() + ":" + uri.Port;
        }

        private static Dictionary<string, Uri> ReadRoutes()
        {
            var routes = new Dictionary<string, Uri>(StringComparer.Ordinal);
            string setting = Environment.GetEnvironmentVariable("STANDIN_HOSTS") ?? string.Empty;
            foreach (string entry in setting.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                int separator = entry.IndexOf('=');
                if (separator <= 0)
                {
                    continue;
                }

                if (Uri.TryCreate(entry.Substring(0, separator).Trim(), UriKind.Absolute, out Uri origin)
                    && Uri.TryCreate(entry.Substring(separator + 1).Trim(), UriKind.Absolute, out Uri target))
                {
                    routes[Origin(origin)] = target;
                }
            }

            return routes;
        }
    }

    /// <summary>
    /// Creates the request for the mapped URL; an unmapped origin gets a request to a loopback port that refuses
    /// connections, so that it fails when sent, as with no network.
    /// </summary>
    internal sealed class MappedWebRequests : IWebRequestCreate
    {
        public static readonly MappedWebRequests Instance = new MappedWebRequests();

        public WebRequest Create(Uri uri)
        {
            string mapped = StandInHosts.Map(uri.ToString()) ?? "http://127.0.0.1:1" + uri.PathAndQuery;
#pragma warning disable SYSLIB0014
            return WebRequest.CreateDefault(new Uri(mapped));
#pragma warning restore SYSLIB0014
        }
    }
}
