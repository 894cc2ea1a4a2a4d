// Stands in for Mono.Android's Android.OS.BaseBundle, Bundle and IParcelable: a working typed dictionary.
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;

namespace Android.OS
{
    /// <summary>
    /// Something that can be written to a parcel (kept as a live object by the stand-in).
    /// </summary>
    public interface IParcelable : IJavaObject
    {
    }

    /// <summary>
    /// A remote object reference.
    /// </summary>
    public interface IBinder : IJavaObject
    {
    }

    /// <summary>
    /// Key-value store shared by Bundle and PersistableBundle.
    /// </summary>
    public class BaseBundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>
        /// Creates an empty store.
        /// </summary>
        internal BaseBundle()
        {
        }

        /// <summary>
        /// Whether a value is stored under the key.
        /// </summary>
        public bool ContainsKey(string key)
        {
            lock (_values)
            {
                return key != null && _values.ContainsKey(key);
            }
        }

        /// <summary>
        /// The keys.
        /// </summary>
        public ICollection<string> KeySet()
        {
            lock (_values)
            {
                return _values.Keys.ToList();
            }
        }

        /// <summary>
        /// The value under the key as a Java object, or null.
        /// </summary>
        public Java.Lang.Object Get(string key)
        {
            return Java.Lang.Object.Wrap(GetValue(key));
        }

        /// <summary>
        /// The bool under the key, or false.
        /// </summary>
        public bool GetBoolean(string key)
        {
            return GetValue(key) is bool value && value;
        }

        /// <summary>
        /// The int under the key, or 0.
        /// </summary>
        public int GetInt(string key)
        {
            return GetValue(key) is int value ? value : 0;
        }

        /// <summary>
        /// The long under the key, or 0.
        /// </summary>
        public long GetLong(string key)
        {
            return GetValue(key) is long value ? value : 0L;
        }

        /// <summary>
        /// The long array under the key, or null.
        /// </summary>
        public long[] GetLongArray(string key)
        {
            return GetValue(key) as long[];
        }

        /// <summary>
        /// The string under the key, or null.
        /// </summary>
        public string GetString(string key)
        {
            return GetValue(key) as string;
        }

        /// <summary>
        /// The string array under the key, or null.
        /// </summary>
        public string[] GetStringArray(string key)
        {
            return GetValue(key) as string[];
        }

        /// <summary>
        /// Stores a bool.
        /// </summary>
        public void PutBoolean(string key, bool value)
        {
            PutValue(key, value);
        }

        /// <summary>
        /// Stores an int.
        /// </summary>
        public void PutInt(string key, int value)
        {
            PutValue(key, value);
        }

        /// <summary>
        /// Stores a long.
        /// </summary>
        public void PutLong(string key, long value)
        {
            PutValue(key, value);
        }

        /// <summary>
        /// Stores a long array.
        /// </summary>
        public void PutLongArray(string key, long[] value)
        {
            PutValue(key, value);
        }

        /// <summary>
        /// Stores a string.
        /// </summary>
        public void PutString(string key, string value)
        {
            PutValue(key, value);
        }

        /// <summary>
        /// Stores a string array.
        /// </summary>
        public void PutStringArray(string key, string[] value)
        {
            PutValue(key, value);
        }

        /// <summary>
        /// The raw stored value, or null.
        /// </summary>
        internal object GetValue(string key)
        {
            lock (_values)
            {
                return key != null && _values.TryGetValue(key, out object value) ? value : null;
            }
        }

        /// <summary>
        /// Stores a raw value (null included, as Android does).
        /// </summary>
        internal void PutValue(string key, object value)
        {
            lock (_values)
            {
                _values[key] = value;
            }
        }

        /// <summary>
        /// Copies every value of another store into this one.
        /// </summary>
        internal void PutAllValues(BaseBundle other)
        {
            if (other == null)
            {
                return;
            }

            foreach (string key in other.KeySet())
            {
                PutValue(key, other.GetValue(key));
            }
        }
    }

    /// <summary>
    /// A key-value store for saved state and intent extras.
    /// </summary>
    public sealed class Bundle : BaseBundle, IParcelable
    {
        /// <summary>
        /// Creates an empty bundle.
        /// </summary>
        public Bundle()
        {
        }

        /// <summary>
        /// The parcelable under the key, or null.
        /// </summary>
        public IParcelable GetParcelable(string key)
        {
            return GetValue(key) as IParcelable;
        }

        /// <summary>
        /// Stores a parcelable.
        /// </summary>
        public void PutParcelable(string key, IParcelable value)
        {
            PutValue(key, value);
        }
    }
}
