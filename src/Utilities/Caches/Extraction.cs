/*
 * Holds an extraction record read from the JSON fields files, id, message, name, num_parts and
 * status through JsonSerializable attributes. The JObject constructor deserializes into a fresh
 * instance and then copies that instance's readable and writable public properties onto this one
 * through reflection.
 */
using Android.Runtime;
using Newtonsoft.Json.Linq;
using Put.Io.Client.Android.Code.Classes.Entities.Helpers;
using System.Linq;
using System.Net.Http;
using System.Reflection;

namespace Put.Io.Client.Android.Code.Classes.Utilities.Caches
{
    [Register("putio.client.android.code.classes.entities.Extraction")]
    class Extraction : JsonSerializable
    {
        public Extraction() { }
        public Extraction(JObject jsonObject)
        {
            Update(jsonObject);
        }
        [JsonSerializableField(JsonFieldName = "files")]
        public long[] Files { get; set; }

        [JsonSerializableField(JsonFieldName = "id")]
        public long? Id { get; set; }

        [JsonSerializableField(JsonFieldName = "message")]
        public string Message { get; set; }

        [JsonSerializableField(JsonFieldName = "name")]
        public string Name { get; set; }

        [JsonSerializableField(JsonFieldName = "num_parts")]
        public string NumberOfParts { get; set; }

        [JsonSerializableField(JsonFieldName = "status")]
        public string StatusString { get; set; }

        protected void Update(JObject jsonObject)
        {
            // Deserializing into a temporary object and copying afterwards lets both entry points
            // share the property-copy loop.
            Extraction transferDetails = new Extraction();
            transferDetails.Deserialize(jsonObject);
            Update(transferDetails);
        }

        public void Update(Extraction details)
        {
            // GetType() returns the runtime type, so properties that a derived type adds are
            // copied as well.
            foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(i => i.CanWrite && i.CanRead))
            {
                object currentValue = property.GetValue(this);
                object newValue = property.GetValue(details);
                // After the loop each such property holds the value from details, nulls included,
                // so Update replaces values rather than merging them.
                if (currentValue != newValue)
                {
                    property.SetValue(this, newValue);
                }
            }
        }
    }
}
