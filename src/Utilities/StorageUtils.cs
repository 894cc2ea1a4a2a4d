using System.Linq;

namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    public class StorageUtils
    {
        /// <summary>
        /// The first storage location is taken as the built-in one, and every later location as
        /// removable. The match is a case-insensitive prefix check, so a null path gives false.
        /// </summary>
        public static bool IsInRemovableStorage(string path)
        {
            if (path == null)
                return false;

            var storageLocations = Utilities.GetAllStorageLocations(Utilities.GetContext());

            // if there are no removable storages return

            if (storageLocations.Count == 1)
                return false;

            path = path.ToLower();
            var removableStorages =
                storageLocations.Skip(1).Select(i => i.ToLower());

            return removableStorages
                .Any(i => path.StartsWith(i));
        }

        /// <summary>
        /// This checks whether the lower-cased path starts with a lower-cased location; a null
        /// path gives false.
        /// </summary>
        public static bool IsInAnyStorageDevices(string path)
        {
            if (path == null)
                return false;

            var storageLocations = Utilities.GetAllStorageLocations(Utilities.GetContext());

            return storageLocations.Any(i => path.ToLower().StartsWith(i.ToLower()));
        }
    }
}
