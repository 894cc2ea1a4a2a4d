/*
 * Holds an account's storage figures (available, used and total size, each a nullable long) and
 * copies them in from a JSON object or from another Storage. Both Update overloads write all three
 * values and raise the static OnStorageDetailsUpdated event only when at least one figure differs
 * from the current one. A fresh instance starts with all three null, so its first update with data
 * always raises the event. Because the event is static, each subscriber hears changes from every
 * Storage instance.
 */
namespace Put.Io.Client.Android.Code.Classes.Entities
{
    using Helpers;
    using Newtonsoft.Json.Linq;
    using System;

    [global::Android.Runtime.Register("putio.client.android.code.classes.entities.Storage")]
    internal class Storage : JsonSerializable
    {
        public delegate void StorageDetailsUpdatedEventHandler(Storage sender);

        [JsonSerializableField(JsonFieldName = "avail")]
        public long? AvailableSize { get; set; }

        [JsonSerializableField(JsonFieldName = "used")]
        public long? UsedSize { get; set; }

        [JsonSerializableField(JsonFieldName = "size")]
        public long? TotalSize { get; set; }

        public static event StorageDetailsUpdatedEventHandler OnStorageDetailsUpdated;

        public Storage()
        { }

        public Storage(JObject jsonObj)
        {
            Update(jsonObj);
        }

        public bool Update(JObject jsonObj)
        {
            // A null source leaves the object unchanged and raises no event. The method still
            // returns true, as it does on every path.
            if (jsonObj != null)
            {
                var usedSize = jsonObj.Value<Int64>("used");
                var availableSize = jsonObj.Value<Int64>("avail");
                var totalSize = jsonObj.Value<Int64>("size");

                // Each nullable property is compared with a plain long. While a property is still
                // null the comparison is false, so the values are written and the event fires. For
                // example, used 10, avail 90 and size 100 against an existing 10/90/100 is skipped
                // entirely.
                if (!(UsedSize == usedSize && AvailableSize == availableSize && TotalSize == totalSize))
                {
                    UsedSize = usedSize;
                    AvailableSize = availableSize;
                    TotalSize = totalSize;
                    OnStorageDetailsUpdated?.Invoke(this);
                }
            }
            return true;
        }

        public bool Update(Storage obj)
        {
            if (obj != null)
            {
                // Comparing two nullables treats null as equal to null, so copying an all-null
                // Storage onto another all-null one raises nothing.
                if (!(UsedSize == obj.UsedSize && obj.AvailableSize == AvailableSize && obj.TotalSize == TotalSize))
                {
                    UsedSize = obj.UsedSize;
                    AvailableSize = obj.AvailableSize;
                    TotalSize = obj.TotalSize;
                    OnStorageDetailsUpdated?.Invoke(this);
                }
            }
            return true;
        }

        public override bool Equals(Object obj)
        {
            // The runtime type must match exactly, so a subclass instance never equals a plain
            // Storage even when all three sizes match.
            if (obj == null || obj.GetType() != GetType()) return false;
            var p = (Storage)obj;
            return TotalSize == p.TotalSize && AvailableSize == p.AvailableSize && UsedSize == p.UsedSize;
        }
    }
}
