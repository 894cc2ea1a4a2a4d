/*
 * Holds the id and name of a file, read from or written to JSON under the keys "id" and "name".
 * The id is nullable, so an absent value stays null.
 */
using Android.Runtime;
using Newtonsoft.Json;
using Put.Io.Client.Android.Code.Classes.Entities.Helpers;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;

namespace Put.Io.Client.Android.Code.Classes.Entities
{
    [Preserve]
    [Register("putio.client.android.code.classes.entities.NextFileDetails")]
    public class NextFileDetails : JsonSerializable
    {
        [JsonSerializableField(JsonFieldName = "id")]
        public long? Id { get; set; }

        [JsonSerializableField(JsonFieldName = "name")]
        public string Name { get; set; }
    }
}
