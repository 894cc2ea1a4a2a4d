// Stands in for Mono.Android's Org.Json JSONObject and JSONArray (written with System.Text.Json).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace Org.Json
{
    /// <summary>
    /// org.json.JSONException.
    /// </summary>
    public class JSONException : Java.Lang.Exception
    {
        /// <summary>
        /// Creates an exception with a message.
        /// </summary>
        public JSONException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A JSON object: named values in insertion order.
    /// </summary>
    public class JSONObject : Java.Lang.Object
    {
        private readonly List<KeyValuePair<string, object>> _values = new List<KeyValuePair<string, object>>();

        /// <summary>
        /// An empty object.
        /// </summary>
        public JSONObject()
        {
        }

        /// <summary>
        /// Adds a value under a name; a second value under the same name turns it into an array.
        /// </summary>
        public JSONObject Accumulate(string name, Java.Lang.Object value)
        {
            object item = JsonValues.FromJava(value);
            int index = IndexOf(name);
            if (index < 0)
            {
                Set(name, item);
            }
            else if (_values[index].Value is JSONArray array)
            {
                array.Add(item);
            }
            else
            {
                var newArray = new JSONArray();
                newArray.Add(_values[index].Value);
                newArray.Add(item);
                _values[index] = new KeyValuePair<string, object>(name, newArray);
            }

            return this;
        }

        /// <summary>
        /// The object as compact JSON text.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder("{");
            bool first = true;
            foreach (KeyValuePair<string, object> pair in _values)
            {
                if (!first)
                {
                    builder.Append(',');
                }

                first = false;
                builder.Append(JsonSerializer.Serialize(pair.Key)).Append(':').Append(JsonValues.Write(pair.Value));
            }

            return builder.Append('}').ToString();
        }

        private int IndexOf(string name)
        {
            return _values.FindIndex(i => i.Key == name);
        }

        private void Set(string name, object value)
        {
            int index = IndexOf(name);
            var pair = new KeyValuePair<string, object>(name, value);
            if (index < 0)
            {
                _values.Add(pair);
            }
            else
            {
                _values[index] = pair;
            }
        }
    }

    /// <summary>
    /// A JSON array.
    /// </summary>
    public class JSONArray : Java.Lang.Object
    {
        private readonly List<object> _values = new List<object>();

        /// <summary>
        /// An empty array.
        /// </summary>
        public JSONArray()
        {
        }

        /// <summary>
        /// The number of values.
        /// </summary>
        public int Length()
        {
            return _values.Count;
        }

        /// <summary>
        /// The object at an index.
        /// </summary>
        public JSONObject GetJSONObject(int index)
        {
            return At(index) as JSONObject ?? throw new JSONException("Value at " + index + " is not a JSONObject");
        }

        /// <summary>
        /// The string form of the value at an index.
        /// </summary>
        public string GetString(int index)
        {
            object value = At(index);
            return value is string text ? text : JsonValues.Write(value).Trim('"');
        }

        /// <summary>
        /// The value at an index as an int.
        /// </summary>
        public int GetInt(int index)
        {
            object value = At(index);
            try
            {
                return value is string text
                    ? (int)double.Parse(text, CultureInfo.InvariantCulture)
                    : System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            catch (System.Exception exception) when (exception is System.FormatException || exception is System.InvalidCastException || exception is System.OverflowException)
            {
                throw new JSONException("Value at " + index + " is not an int");
            }
        }

        /// <summary>
        /// The array as compact JSON text.
        /// </summary>
        public override string ToString()
        {
            return "[" + string.Join(",", _values.Select(JsonValues.Write)) + "]";
        }

        internal void Add(object value)
        {
            _values.Add(value);
        }

        private object At(int index)
        {
            if (index < 0 || index >= _values.Count)
            {
                throw new JSONException("Index " + index + " out of range [0.." + _values.Count + ")");
            }

            return _values[index];
        }
    }

    /// <summary>
    /// Conversions between JSON text, Java objects and the stored values
    /// (string, bool, long, double, JSONObject, JSONArray, or null).
    /// </summary>
    internal static class JsonValues
    {
        public static object FromJava(Java.Lang.Object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case JSONObject _:
                case JSONArray _:
                    return value;
                case Java.Lang.JavaBox _:
                    return Java.Lang.Object.Unwrap(value);
                default:
                    return value.ToString();
            }
        }

        public static string Write(object value)
        {
            switch (value)
            {
                case null:
                    return "null";
                case JSONObject _:
                case JSONArray _:
                    return value.ToString();
                case string text:
                    return JsonSerializer.Serialize(text);
                case bool flag:
                    return flag ? "true" : "false";
                default:
                    return System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
