/*
 * AudioFile is a MediaFile created with the type tag "AUDIO" by every constructor. Update(JObject)
 * parses into a fresh AudioFile and passes it to the entity overload.
 */
using Android.Runtime;
using Newtonsoft.Json.Linq;
using Put.Io.Client.Android.Code.Classes.Utilities;

namespace Put.Io.Client.Android.Code.Classes.Entities
{
    [Register("putio.client.android.code.classes.entities.AudioFile")]
    internal class AudioFile : MediaFile
    {
        public AudioFile() : base("AUDIO")
        {
        }

        public AudioFile(long id) : base(id, "AUDIO")
        {
        }

        public AudioFile(JObject jsonObject) : base(jsonObject, "AUDIO")
        {
        }

        public override bool Update(JObject jsonObject)
        {
            AudioFile entity = new AudioFile();
            entity.Deserialize(jsonObject);

            return Update(entity);
        }

        public override string GetStreamLink()
        {
            // For Id 42 this gives .../files/42/stream.mp3 with the user token as oauth_token; a
            // null Id becomes 0.
            return string.Format("https://api.put.io/v2/files/{0}/stream.mp3?oauth_token={1}", Id.GetValueOrDefault(), Utilities.Utilities.GetUserToken());
        }
    }
}
