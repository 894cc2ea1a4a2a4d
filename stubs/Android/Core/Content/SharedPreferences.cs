// Stands in for Mono.Android's Android.Content.ISharedPreferences and its editor, persisted in the device folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
    /// <summary>
    /// A named store of preference values.
    /// </summary>
    public interface ISharedPreferences : IJavaObject
    {
        /// <summary>
        /// Whether a value is stored under the key.
        /// </summary>
        bool Contains(string key);

        /// <summary>
        /// An editor for changing values.
        /// </summary>
        ISharedPreferencesEditor Edit();

        /// <summary>
        /// The long under the key, or <paramref name="defValue"/>.
        /// </summary>
        long GetLong(string key, long defValue);

        /// <summary>
        /// The string under the key, or <paramref name="defValue"/>.
        /// </summary>
        string GetString(string key, string defValue);
    }

    /// <summary>
    /// Collects changes to preferences until Commit.
    /// </summary>
    public interface ISharedPreferencesEditor : IJavaObject
    {
        /// <summary>
        /// Sets a long.
        /// </summary>
        ISharedPreferencesEditor PutLong(string key, long value);

        /// <summary>
        /// Sets a string.
        /// </summary>
        ISharedPreferencesEditor PutString(string key, string value);

        /// <summary>
        /// Removes a value.
        /// </summary>
        ISharedPreferencesEditor Remove(string key);

        /// <summary>
        /// Applies the changes and writes them to storage.
        /// </summary>
        bool Commit();
    }

    /// <summary>
    /// Preferences kept in memory and written to shared_prefs/NAME.xml in the app's data folder,
    /// in Android's own file format.
    /// </summary>
    internal sealed class StandInSharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, StandInSharedPreferences> Opened = new Dictionary<string, StandInSharedPreferences>();

        private readonly string _file;
        private readonly Dictionary<string, object> _values;

        private StandInSharedPreferences(string file)
        {
            _file = file;
            _values = Load(file);
        }

        /// <summary>
        /// The preferences of the given name (one instance per file).
        /// </summary>
        public static StandInSharedPreferences Get(string name)
        {
            string file = Path.Combine(StandInDevice.DataDir, "shared_prefs", name + ".xml");
            lock (Opened)
            {
                if (!Opened.TryGetValue(file, out StandInSharedPreferences preferences))
                {
                    preferences = new StandInSharedPreferences(file);
                    Opened[file] = preferences;
                }

                return preferences;
            }
        }

        public bool Contains(string key)
        {
            lock (_values)
            {
                return key != null && _values.ContainsKey(key);
            }
        }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        public long GetLong(string key, long defValue)
        {
            lock (_values)
            {
                // A value stored under the key as a type other than long gives defValue in this
                // stub, whereas Android's getLong throws ClassCastException.
                return key != null && _values.TryGetValue(key, out object value) && value is long number ? number : defValue;
            }
        }

        public string GetString(string key, string defValue)
        {
            lock (_values)
            {
                // A value stored under the key as a type other than string gives defValue in this
                // stub, whereas Android's getString throws ClassCastException.
                return key != null && _values.TryGetValue(key, out object value) && value is string text ? text : defValue;
            }
        }

        private bool Apply(Dictionary<string, object> changes, HashSet<string> removals)
        {
            lock (_values)
            {
                foreach (string key in removals)
                {
                    _values.Remove(key);
                }

                foreach (KeyValuePair<string, object> change in changes)
                {
                    _values[change.Key] = change.Value;
                }

                try
                {
                    Save();
                    return true;
                }
                catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
                {
                    return false;
                }
            }
        }

        private void Save()
        {
            var map = new XElement("map");
            foreach (KeyValuePair<string, object> pair in _values.OrderBy(i => i.Key, StringComparer.Ordinal))
            {
                switch (pair.Value)
                {
                    case string text:
                        map.Add(new XElement("string", new XAttribute("name", pair.Key), text));
                        break;
                    case long number:
                        map.Add(new XElement("long", new XAttribute("name", pair.Key), new XAttribute("value", number.ToString(CultureInfo.InvariantCulture))));
                        break;
                }
            }

            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            string temporary = _file + ".tmp";
            new XDocument(new XDeclaration("1.0", "utf-8", "yes"), map).Save(temporary);
            File.Move(temporary, _file, true);
        }

        private static Dictionary<string, object> Load(string file)
        {
            var values = new Dictionary<string, object>();
            if (!File.Exists(file))
            {
                return values;
            }

            try
            {
                foreach (XElement element in XDocument.Load(file).Root?.Elements() ?? Enumerable.Empty<XElement>())
                {
                    string name = (string)element.Attribute("name");
                    if (name == null)
                    {
                        continue;
                    }

                    // This stub reads only string and long entries, while Android also keeps int,
                    // boolean, float and string-set preferences. Any other entries in an existing
                    // file are dropped here, so the next Save rewrites the file without them.
                    if (element.Name == "string")
                    {
                        values[name] = element.Value;
                    }
                    else if (element.Name == "long" && long.TryParse((string)element.Attribute("value"), NumberStyles.Integer, CultureInfo.InvariantCulture, out long number))
                    {
                        values[name] = number;
                    }
                }
            }
            catch (System.Xml.XmlException)
            {
                values.Clear();
            }

            return values;
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly StandInSharedPreferences _owner;
            private readonly Dictionary<string, object> _changes = new Dictionary<string, object>();
            private readonly HashSet<string> _removals = new HashSet<string>();

            public Editor(StandInSharedPreferences owner)
            {
                _owner = owner;
            }

            public ISharedPreferencesEditor PutLong(string key, long value)
            {
                _changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                if (value == null)
                {
                    return Remove(key);
                }

                _changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor Remove(string key)
            {
                _changes.Remove(key);
                _removals.Add(key);
                return this;
            }

            public bool Commit()
            {
                bool saved = _owner.Apply(_changes, _removals);
                _changes.Clear();
                _removals.Clear();
                return saved;
            }
        }
    }
}
