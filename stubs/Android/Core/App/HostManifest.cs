// Stand-in for the package manager's view of the app's AndroidManifest.xml: its activities and their intent filters.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Android.Content;

namespace Android.App
{
    /// <summary>
    /// The app's manifest as the host reads it: the package, the activities (tied to the app's
    /// classes) with their intent filters, and the launcher activity.
    /// </summary>
    internal sealed class HostManifest
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        private HostManifest(string package, List<ActivityInfo> activities)
        {
            Package = package;
            Activities = activities;
        }

        /// <summary>The package name.</summary>
        public string Package { get; }

        /// <summary>The declared activities whose class the app has.</summary>
        public List<ActivityInfo> Activities { get; }

        /// <summary>The activity with the MAIN action and the LAUNCHER category, or null.</summary>
        public ActivityInfo Launcher => Activities.FirstOrDefault(a => a.Filters.Any(f => f.Actions.Contains(Intent.ActionMain) && f.Categories.Contains(Intent.CategoryLauncher)));

        /// <summary>Reads the manifest at <paramref name="path"/> and ties its activities to the classes of <paramref name="app"/>.</summary>
        public static HostManifest Load(string path, Assembly app)
        {
            var root = XDocument.Load(path).Root;
            var package = (string)root.Attribute("package");
            var appTypes = app.GetTypes();
            var types = appTypes.Where(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract).ToList();
            var activities = new List<ActivityInfo>();

            foreach (var element in root.Descendants("activity"))
            {
                var name = (string)element.Attribute(AndroidNs + "name") ?? string.Empty;

                if (name.StartsWith(".", StringComparison.Ordinal))
                {
                    name = package + name;
                }

                var type = types.FirstOrDefault(t => t.FullName == name)
                    ?? types.FirstOrDefault(t => string.Equals(Java.Lang.Class.FromType(t).Name, name, StringComparison.Ordinal));

                // An activity whose class the app lacks is left out here, so lookups and launches
                // of it give null. Android keeps the declared activity and fails only when
                // something tries to start it.
                if (type == null)
                {
                    continue;
                }

                var filters = element.Elements("intent-filter").Select(ReadFilter).ToList();
                activities.Add(new ActivityInfo(name, type, (string)element.Attribute(AndroidNs + "noHistory") == "true", filters));
            }

            var receiverTypes = appTypes.Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract).ToList();
            var receivers = new List<(Type, List<IntentFilterInfo>)>();
            foreach (var element in root.Descendants("receiver"))
            {
                var name = (string)element.Attribute(AndroidNs + "name") ?? string.Empty;
                // Receiver names are matched only on the exact C# full name. A name starting with
                // "." is not expanded with the package, and the Java class name is not tried as it
                // is for activities above. Android resolves relative names for every component, so
                // such a receiver is dropped here.
                var type = receiverTypes.FirstOrDefault(t => t.FullName == name);
                if (type != null)
                {
                    receivers.Add((type, element.Elements("intent-filter").Select(ReadFilter).ToList()));
                }
            }

            return new HostManifest(package, activities) { Receivers = receivers };
        }

        /// <summary>The declared broadcast receivers whose class the app has, with their intent filters.</summary>
        public List<(Type Type, List<IntentFilterInfo> Filters)> Receivers { get; private set; }

        /// <summary>The declared activity of the class, or null.</summary>
        public ActivityInfo Find(Type type)
        {
            return type == null ? null : Activities.FirstOrDefault(a => a.Type == type);
        }

        /// <summary>The declared activity of the class name (C# or Java name), or null.</summary>
        public ActivityInfo Find(string className)
        {
            return Activities.FirstOrDefault(a => a.Name == className || a.Type.FullName == className);
        }

        /// <summary>The first activity with a filter that takes the implicit intent, or null.</summary>
        public ActivityInfo Resolve(Intent intent)
        {
            return Activities.FirstOrDefault(a => a.Filters.Any(f => f.Matches(intent)));
        }

        private static IntentFilterInfo ReadFilter(XElement element)
        {
            var filter = new IntentFilterInfo();

            foreach (var child in element.Elements())
            {
                var name = (string)child.Attribute(AndroidNs + "name");

                switch (child.Name.LocalName)
                {
                    case "action":
                        filter.Actions.Add(name);
                        break;
                    case "category":
                        filter.Categories.Add(name);
                        break;
                    case "data":
                        AddIfSet(filter.Schemes, (string)child.Attribute(AndroidNs + "scheme"));
                        // The android:port attribute of a data element is not read, so a filter's
                        // port never limits a match here. In Android, a port declared with a host
                        // must also match the intent's URI.
                        AddIfSet(filter.Hosts, (string)child.Attribute(AndroidNs + "host"));
                        AddIfSet(filter.Types, (string)child.Attribute(AndroidNs + "mimeType"));
                        AddIfSet(filter.Paths, Prefixed("literal:", (string)child.Attribute(AndroidNs + "path")));
                        AddIfSet(filter.Paths, Prefixed("prefix:", (string)child.Attribute(AndroidNs + "pathPrefix")));
                        AddIfSet(filter.Paths, Prefixed("glob:", (string)child.Attribute(AndroidNs + "pathPattern")));
                        break;
                }
            }

            return filter;
        }

        private static string Prefixed(string kind, string value)
        {
            return value == null ? null : kind + value;
        }

        private static void AddIfSet(List<string> list, string value)
        {
            if (!string.IsNullOrEmpty(value) && !list.Contains(value))
            {
                list.Add(value);
            }
        }

        /// <summary>One declared activity.</summary>
        internal sealed class ActivityInfo
        {
            public ActivityInfo(string name, Type type, bool noHistory, List<IntentFilterInfo> filters)
            {
                Name = name;
                Type = type;
                NoHistory = noHistory;
                Filters = filters;
            }

            /// <summary>The name the manifest gives.</summary>
            public string Name { get; }

            /// <summary>The app's class.</summary>
            public Type Type { get; }

            /// <summary>Whether the activity leaves the back stack once another covers it.</summary>
            public bool NoHistory { get; }

            /// <summary>The intent filters.</summary>
            public List<IntentFilterInfo> Filters { get; }
        }

        /// <summary>
        /// One intent filter, matched the way Android's IntentFilter does: action, categories, then data (scheme, host, path) and MIME type.
        /// </summary>
        internal sealed class IntentFilterInfo
        {
            /// <summary>The actions taken.</summary>
            public List<string> Actions { get; } = new List<string>();

            /// <summary>The categories taken.</summary>
            public List<string> Categories { get; } = new List<string>();

            /// <summary>The data schemes.</summary>
            public List<string> Schemes { get; } = new List<string>();

            /// <summary>The data hosts ("*" for any, "*.x" for a suffix).</summary>
            public List<string> Hosts { get; } = new List<string>();

            /// <summary>Paths as "literal:…", "prefix:…" or "glob:…".</summary>
            public List<string> Paths { get; } = new List<string>();

            /// <summary>The MIME types ("main/*" for any subtype).</summary>
            public List<string> Types { get; } = new List<string>();

            /// <summary>Whether an implicit intent (which always carries the DEFAULT category) is taken by this filter.</summary>
            public bool Matches(Intent intent)
            {
                if (intent.Action != null && !Actions.Contains(intent.Action))
                {
                    return false;
                }

                if (intent.Action == null && Actions.Count == 0)
                {
                    return false;
                }

                if (!Categories.Contains(Intent.CategoryDefault))
                {
                    return false;
                }

                if (intent.Categories != null && intent.Categories.Any(c => !Categories.Contains(c)))
                {
                    return false;
                }

                return MatchesData(intent.Data?.ToString(), intent.Type);
            }

            private bool MatchesData(string data, string type)
            {
                string scheme = data == null ? string.Empty : (Android.Net.Uri.Parse(data).Scheme ?? string.Empty);

                if (Types.Count == 0 && Schemes.Count == 0)
                {
                    return data == null && type == null;
                }

                if (Schemes.Count > 0)
                {
                    if (!Schemes.Contains(scheme))
                    {
                        return false;
                    }

                    if (Hosts.Count > 0)
                    {
                        System.Uri.TryCreate(data, UriKind.Absolute, out var uri);
                        var host = uri?.Host ?? string.Empty;

                        if (!Hosts.Any(h => h == "*" || string.Equals(h, host, StringComparison.OrdinalIgnoreCase)
                            || (h.StartsWith("*", StringComparison.Ordinal) && host.EndsWith(h.Substring(1), StringComparison.OrdinalIgnoreCase))))
                        {
                            return false;
                        }

                        if (Paths.Count > 0)
                        {
                            var path = Android.Net.Uri.Parse(data).Path ?? string.Empty;

                            if (!Paths.Any(p => MatchesPath(p, path)))
                            {
                                return false;
                            }
                        }
                    }
                }
                else if (scheme != string.Empty && scheme != "content" && scheme != "file")
                {
                    return false;
                }

                if (Types.Count > 0)
                {
                    return type != null && Types.Any(t => MatchesType(t, type));
                }

                return type == null;
            }

            private static bool MatchesType(string filterType, string type)
            {
                if (filterType == type || filterType == "*" || filterType == "*/*" || type == "*/*")
                {
                    return true;
                }

                var filterMain = filterType.Split('/')[0];
                var main = type.Split('/')[0];
                return filterMain == main && (filterType.EndsWith("/*", StringComparison.Ordinal) || type.EndsWith("/*", StringComparison.Ordinal));
            }

            private static bool MatchesPath(string pattern, string path)
            {
                if (pattern.StartsWith("literal:", StringComparison.Ordinal))
                {
                    return path == pattern.Substring(8);
                }

                if (pattern.StartsWith("prefix:", StringComparison.Ordinal))
                {
                    return path.StartsWith(pattern.Substring(7), StringComparison.Ordinal);
                }

                return MatchesGlob(pattern.Substring(5), path);
            }

            /// <summary>Android's simple glob: '.' is any character, 'x*' is any number of x, '\' escapes the next character.</summary>
            private static bool MatchesGlob(string glob, string text)
            {
                var regex = new StringBuilder("^");

                for (var i = 0; i < glob.Length; i++)
                {
                    var c = glob[i];

                    if (c == '\\' && i + 1 < glob.Length)
                    {
                        regex.Append(System.Text.RegularExpressions.Regex.Escape(glob[++i].ToString()));
                    }
                    else if (c == '.')
                    {
                        regex.Append("(?s:.)");
                    }
                    else if (c == '*')
                    {
                        regex.Append('*');
                    }
                    else
                    {
                        regex.Append(System.Text.RegularExpressions.Regex.Escape(c.ToString()));
                    }
                }

                try
                {
                    return System.Text.RegularExpressions.Regex.IsMatch(text, regex.Append('$').ToString());
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }
        }
    }
}
