/*
 * Holds the MP4 conversion state read from the server's mp4 object and maps its status strings to
 * the Status enum. JsonSerializable fills the three nullable properties from the named fields,
 * reading status through VideoConversionStatusEnumConverter, which supports only that direction.
 */
using Newtonsoft.Json.Linq;
using Put.Io.Client.Android.Code.Classes.Entities.Helpers;

namespace Put.Io.Client.Android.Code.Classes.Entities
{
    public class VideoConversion : JsonSerializable
    {
        public VideoConversion()
        {
        }

        public VideoConversion(JObject jsonObj)
        {
            Deserialize(jsonObj);
        }

        /// <summary>
        /// The raw string is turned into a Status through the converter below.
        /// </summary>
        [JsonSerializableField(JsonFieldName = "status", EnumConverter = typeof(VideoConversionStatusEnumConverter))]
        public Status? ProgressStatus { get; set; }

        [JsonSerializableField(JsonFieldName = "percent_done")]
        public int? ProgressPercent { get; set; }

        [JsonSerializableField(JsonFieldName = "size")]
        public long? VideoFileSize { get; set; }

        public enum Status
        {
            NotAvailable,
            InQueue,
            Preparing,
            Converting,
            Finishing,
            Completed
        }

    }

    class VideoConversionStatusEnumConverter : IEnumConverter
    {
        public int ToEnumValue(object obj)
        {
            // Matching is exact and case-sensitive; a value that is not a string throws on the
            // cast.
            switch ((string)obj)
            {
                case "NOT_AVAILABLE":
                    return (int)VideoConversion.Status.NotAvailable;

                case "IN_QUEUE":
                    return (int)VideoConversion.Status.InQueue;

                case "PREPARING":
                    return (int)VideoConversion.Status.Preparing;

                case "CONVERTING":
                    return (int)VideoConversion.Status.Converting;

                case "FINISHING":
                    return (int)VideoConversion.Status.Finishing;

                case "COMPLETED":
                    return (int)VideoConversion.Status.Completed;
            }

            // Null or unknown strings fall back to NotAvailable.
            return (int)VideoConversion.Status.NotAvailable;
        }

        public object ToValue(int enumValue)
        {
            // Writing a status back to JSON is not supported and throws.
            throw new System.NotSupportedException();
        }
    }
}
