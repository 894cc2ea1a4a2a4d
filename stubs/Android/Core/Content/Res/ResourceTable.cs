// Stands in for the Android resource table (the compiled resources.arsc): resource ids, names, files and values at run time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Content.Res
{
    /// <summary>
    /// The app's resources at run time: ids and names from the app's generated <c>Resource</c> class,
    /// files from the resource folders copied beside the program, and values from their values/*.xml.
    /// </summary>
    public static class ResourceTable
    {
        /// <summary>Full name of the class the resource step generates in the app.</summary>
        private const string ResourceClassName = "Put.Io.Client.Android.Resource";

        private static readonly object _lock = new object();
        private static readonly Dictionary<int, Entry> _byId = new Dictionary<int, Entry>();
        private static readonly Dictionary<string, int> _byName = new Dictionary<string, int>(StringComparer.Ordinal);
        private static readonly Dictionary<string, int> _byNameIgnoringCase = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<int, string> _files = new Dictionary<int, string>();
        private static readonly Dictionary<string, XElement> _values = new Dictionary<string, XElement>(StringComparer.Ordinal);
        private static readonly Dictionary<string, XElement> _valuesIgnoringCase = new Dictionary<string, XElement>(StringComparer.OrdinalIgnoreCase);
        private static Assembly _app;
        private static bool _valuesRead;

        /// <summary>Maps the class names of the generated Resource class to resource type names.</summary>
        private static readonly Dictionary<string, string> _typeNames = new Dictionary<string, string>
        {
            { "Animation", "anim" }, { "Animator", "animator" }, { "Array", "array" }, { "Attribute", "attr" },
            { "Boolean", "bool" }, { "Color", "color" }, { "Dimension", "dimen" }, { "Drawable", "drawable" },
            { "Font", "font" }, { "Id", "id" }, { "Integer", "integer" }, { "Interpolator", "interpolator" },
            { "Layout", "layout" }, { "Menu", "menu" }, { "Mipmap", "mipmap" }, { "Plurals", "plurals" },
            { "Raw", "raw" }, { "String", "string" }, { "Style", "style" }, { "Styleable", "styleable" },
            { "Transition", "transition" }, { "Xml", "xml" },
        };

        static ResourceTable()
        {
            // The framework's own ids (android.R.id) that the stand-in's windows and dialogs use.
            AddEntry(Android.Resource.Id.Content, "content", "id");
            AddEntry(0x0102000b, "message", "id");
            AddEntry(0x01020016, "title", "id");
            AddEntry(0x01020019, "button1", "id");
            AddEntry(0x0102001a, "button2", "id");
            AddEntry(0x0102001b, "button3", "id");
        }

        /// <summary>The app's resource folder (layout/, values/, drawable/, …) beside the program.</summary>
        public static string ResourcesDirectory => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>The app's manifest beside the program.</summary>
        public static string ManifestPath => Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");

        /// <summary>The stand-in's own resource folder (the libraries' resources) beside the program.</summary>
        internal static string StandInResourcesDirectory => Path.Combine(AppContext.BaseDirectory, "StandInRes");

        /// <summary>The app's assembly (the one holding the generated Resource class), or null when none is loaded.</summary>
        internal static Assembly App
        {
            get
            {
                EnsureLoaded();
                return _app;
            }
        }

        /// <summary>Reads the ids of the app's generated Resource class in <paramref name="app"/>.</summary>
        public static void Register(Assembly app)
        {
            var resource = app?.GetType(ResourceClassName);

            if (resource == null)
            {
                return;
            }

            lock (_lock)
            {
                if (_app == app)
                {
                    return;
                }

                _app = app;

                foreach (var nested in resource.GetNestedTypes())
                {
                    if (!_typeNames.TryGetValue(nested.Name, out var type))
                    {
                        type = nested.Name.ToLowerInvariant();
                    }

                    foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                    {
                        if (field.FieldType == typeof(int))
                        {
                            AddEntry((int)field.GetValue(null), field.Name, type);
                        }
                    }
                }
            }
        }

        /// <summary>The resource's entry name in the code's casing ("lblTitle"), or null.</summary>
        public static string GetName(int id)
        {
            EnsureLoaded();

            lock (_lock)
            {
                return _byId.TryGetValue(id, out var entry) ? entry.Name : null;
            }
        }

        /// <summary>The resource's type name ("id", "layout", "string", …), or null.</summary>
        public static string GetTypeName(int id)
        {
            EnsureLoaded();

            lock (_lock)
            {
                return _byId.TryGetValue(id, out var entry) ? entry.Type : null;
            }
        }

        /// <summary>The id of the resource with the name and type; the name's case only matters when two differ by it; 0 when unknown.</summary>
        public static int GetIdentifier(string name, string type)
        {
            EnsureLoaded();

            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(type))
            {
                return 0;
            }

            lock (_lock)
            {
                if (_byName.TryGetValue(type + "/" + name, out var id) || _byNameIgnoringCase.TryGetValue(type + "/" + name, out id))
                {
                    return id;
                }

                return 0;
            }
        }

        /// <summary>
        /// Resolves a reference as written in resource XML ("@+id/x", "@string/x", "@android:id/x") to an id; 0 when it is not a known reference.
        /// </summary>
        internal static int Resolve(string reference)
        {
            if (string.IsNullOrEmpty(reference) || (reference[0] != '@' && reference[0] != '?'))
            {
                return 0;
            }

            var text = reference.Substring(1).TrimStart('+');
            var slash = text.IndexOf('/');

            if (slash < 0)
            {
                return 0;
            }

            var type = text.Substring(0, slash);
            var colon = type.IndexOf(':');

            if (colon >= 0)
            {
                type = type.Substring(colon + 1);
            }

            return GetIdentifier(text.Substring(slash + 1), type);
        }

        /// <summary>The file of a file resource (layout, drawable, anim, menu, xml, mipmap), or null.</summary>
        internal static string FindFile(int id)
        {
            var name = GetName(id);
            var type = GetTypeName(id);

            if (name == null)
            {
                return null;
            }

            lock (_lock)
            {
                if (_files.TryGetValue(id, out var known))
                {
                    return known;
                }
            }

            var found = FindFile(name, type);

            lock (_lock)
            {
                _files[id] = found;
            }

            return found;
        }

        /// <summary>The file named <paramref name="name"/> (any case, any extension) in the <paramref name="type"/> folders, or null.</summary>
        private static string FindFile(string name, string type)
        {
            foreach (var root in new[] { ResourcesDirectory, StandInResourcesDirectory })
            {
                var folder = Path.Combine(root, type);

                if (!Directory.Exists(folder))
                {
                    continue;
                }

                var file = Directory.GetFiles(folder)
                    .FirstOrDefault(f => string.Equals(Path.GetFileName(f).Split('.')[0], name, StringComparison.OrdinalIgnoreCase));

                if (file != null)
                {
                    return file;
                }
            }

            return null;
        }

        /// <summary>The element of a value resource (string, color, bool, string-array, …) in values/*.xml, or null.</summary>
        internal static XElement FindValue(int id)
        {
            var name = GetName(id);
            var type = GetTypeName(id);

            if (name == null)
            {
                return null;
            }

            EnsureValuesRead();

            lock (_lock)
            {
                var key = type + "/" + name;
                return _values.TryGetValue(key, out var element) || _valuesIgnoringCase.TryGetValue(key, out element) ? element : null;
            }
        }

        /// <summary>Finds the app's assembly among the loaded ones when the host has not registered it.</summary>
        private static void EnsureLoaded()
        {
            if (_app != null)
            {
                return;
            }

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assembly.IsDynamic && assembly.GetType(ResourceClassName) != null)
                {
                    Register(assembly);
                    return;
                }
            }
        }

        /// <summary>Reads every values/*.xml of the stand-in's and the app's resources (the app's win).</summary>
        private static void EnsureValuesRead()
        {
            lock (_lock)
            {
                if (_valuesRead)
                {
                    return;
                }

                _valuesRead = true;

                foreach (var root in new[] { StandInResourcesDirectory, ResourcesDirectory })
                {
                    var folder = Path.Combine(root, "values");

                    if (!Directory.Exists(folder))
                    {
                        continue;
                    }

                    foreach (var file in Directory.GetFiles(folder, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
                    {
                        foreach (var element in XDocument.Load(file).Root.Elements())
                        {
                            var name = (string)element.Attribute("name");

                            if (name == null)
                            {
                                continue;
                            }

                            var type = ValueType(element);
                            _values[type + "/" + name] = element;
                            _valuesIgnoringCase[type + "/" + name] = element;
                        }
                    }
                }
            }
        }

        /// <summary>The resource type of an element of a values file.</summary>
        private static string ValueType(XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "item":
                    return (string)element.Attribute("type") ?? "item";
                case "string-array":
                case "integer-array":
                    return "array";
                case "declare-styleable":
                    return "styleable";
                default:
                    return element.Name.LocalName;
            }
        }

        private static void AddEntry(int id, string name, string type)
        {
            _byId[id] = new Entry(name, type);
            _byName[type + "/" + name] = id;
            _byNameIgnoringCase[type + "/" + name] = id;
        }

        /// <summary>The name and type of one resource id.</summary>
        private sealed class Entry
        {
            public Entry(string name, string type)
            {
                Name = name;
                Type = type;
            }

            public string Name { get; }

            public string Type { get; }
        }
    }
}
