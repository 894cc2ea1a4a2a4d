/*
 * Bundles several File entities into one JSON-serializable item. Its summary fields (joined names,
 * summed size and count) are computed once at construction, and their attributes show them in the
 * item information dialog.
 */
using Android.Runtime;
using Newtonsoft.Json;
using Put.Io.Client.Android.Code.Classes.Entities.Helpers;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using System.Linq;

namespace Put.Io.Client.Android.Code.Classes.Entities
{
    [Preserve]
    [Register("putio.client.android.code.classes.entities.CollectionOfFiles")]
    public class CollectionOfFiles : JsonSerializable
    {
        [JsonSerializableField(JsonFieldName = "files")]
        public File[] Files { get; set; }

        [ItemInformationDialogVisibleField(DisplayName = "File Names")]
        [JsonSerializableField(JsonFieldName = "file_names")]
        public string FileNames { get; set; }

        [ItemInformationDialogVisibleField(DisplayName = "Total Size")]
        [JsonSerializableField(JsonFieldName = "total_size")]
        public long? TotalSize { get; set; }

        [ItemInformationDialogVisibleField(DisplayName = "File Count")]
        [JsonSerializableField(JsonFieldName = "file_count")]
        public int? FileCount { get; set; }

        public CollectionOfFiles(File[] files)
        {
            Files = files;
            // Joins names with commas, so "a.mkv" and "b.srt" give "a.mkv,b.srt". Aggregate has no
            // seed here, so an empty array throws InvalidOperationException.
            FileNames = files.Select(i => i.FileName).Aggregate((a, b) => a + "," + b);
            // Files with no known size count as zero toward the total.
            TotalSize = files.Sum(i => i.FileSize ?? 0);
            FileCount = files.Length;
        }
    }
}
