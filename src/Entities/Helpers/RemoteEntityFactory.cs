using System;
using System.IO;
using Java.Util;
using Newtonsoft.Json.Linq;
using Put.Io.Client.Android.Code.Classes.Entities.Helpers;

namespace Put.Io.Client.Android.Code.Classes.Entities.Helpers
{
    /// <summary>
    /// Creates the remote entities that the user may access (files, transfers, video conversions,
    /// friends, shares, extractions and media details) from JSON objects, recording some of them
    /// in the local caches.
    ///
    /// ALL of these models inherit the serialization attributes required for deserializing the
    /// entities from the remote endpoint, Put.io.
    /// </summary>
    internal static class RemoteEntityFactory
    {
        /// <summary>
        /// Converts the JSON object file entity into type that is either derived or the actual concrete type of 'File',
        /// basing on the value associated with the 'file_type' key.
        ///
        /// An unknown file type results in an exception being thrown.
        /// </summary>
        /// <param name="jsonObj">A valid JSON object wrapper serializable</param>
        /// <param name="doNotRecord">Do not record the file to the databse. Ignores related JSON values.</param>
        /// <param name="doNotUpdateAnything">Do not update database or cache related JSON parameters as per the object.</param>
        public static File ParseFileEntity(JObject jsonObj, bool doNotRecord = false, bool doNotUpdateAnything = false, Utilities.ConnectionWrapper connectionWrapper = null)
        {
            // Retrieves the enum converter for 'FileType' for converting the 'file_type' into an enum.
            var enumConverter = JsonSerializable.GetEnumConverter(typeof(FileTypeEnumConverter));

            // Retrieves the 'FileType' to retrieve from the JSON wrapper and stores it within an instance so that it can be determined how to store the JSON within a C# friendly object.
            var fileType = (FileType)enumConverter.ToEnumValue(jsonObj.GetValue("file_type").Value<string>());

            // Only Unknown is rejected; Image, Pdf, Text and File all become a plain File below.
            if (fileType == FileType.Unknown) throw new Exception("Unsupported File Type !");

            // Creates a File instance based on the file entity type.
            File entity = fileType switch
            {
                FileType.Folder => new Directory(),
                FileType.Video => new Video(),
                FileType.Audio => new AudioFile(),
                FileType.Archive => new Archive(),
                _ => new File()
            };

            // The entity is filled before recording, because the cache stores the populated
            // object.
            entity.Update(jsonObj);

            Utilities.Logger.Instance.Log($"Converting the JSON object to an entity of type, '{fileType}'.");

            // Recording is skipped entirely when doNotUpdateAnything is set; doNotRecord is only
            // passed on to the cache, which decides what it means.
            if (!doNotUpdateAnything)
            {
                Utilities.Logger.Instance.Log($"Recording the converted '{fileType}' in the local database.");

                try
                {
                    // The cache returns the entity that callers must use, which may be a different
                    // instance from the one parsed here.
                    entity = Utilities.Caches.FileCache.GetInstance().Record(entity, doNotRecord, connectionWrapper);
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception);
                    // Rethrown, so file parsing failures reach the caller, unlike the other
                    // parsers, which return null.
                    throw;
                }
            }

            return entity;
        }

        /// <summary>
        /// Converts the JSON object transfer as type, 'Transfer' entity.
        /// </summary>
        public static Transfer ParseTransferEntity(JObject jsonObj)
        {
            Utilities.Logger.Instance.Log("Converting the JSON object to an entity of type, 'Transfer' and recording that entity int the local database.");

            // Transfers are always recorded; there is no option to skip the cache here.
            var entity = new Transfer(jsonObj);

            // Records the transfer in the local cache.
            Utilities.Caches.TransferCache.GetInstance().Record(entity);

            return entity;
        }

        /// <summary>
        /// Converts the JSON object as a possible video conversion entity.
        /// </summary>
        public static VideoConversion ParseVideoConversionEntity(JObject jsonObj)
        {
            try
            {
                Utilities.Logger.Instance.Log("Converting the JSON object to an entity of type, 'VideoConversion'.");

                return new VideoConversion(jsonObj);
            }
            catch
            {
                // Any parse failure becomes null, so callers must check the result for null.
                return null;
            }
        }

        /// <summary>
        /// Converts the JSON object as a possible friend entity.
        /// </summary>
        public static Friend ParseFriendEntity(JObject jsonObj)
        {
            try
            {
                Utilities.Logger.Instance.Log("Converting the JSON object to an entity of type, 'Friend'.");

                return new Friend(jsonObj);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Converts the JSON object as a possible shared file entity.
        /// </summary>
        public static SharedFile ParseSharedFile(JObject jsonObj)
        {
            try
            {
                Utilities.Logger.Instance.Log("Converting the JSON object to an entity of type, 'SharedFile'.");

                return new SharedFile(jsonObj);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Converts the JSON object as a possible shared link entity.
        /// </summary>
        public static SharedLink ParseSharedLink(JObject jsonObj)
        {
            try
            {
                Utilities.Logger.Instance.Log("Converting the JSON object to an entity of type, 'SharedLink'.");

                return new SharedLink(jsonObj);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Converts the JSON object as a possible archive entity.
        /// </summary>
        public static Utilities.Caches.Extraction ParseArchiveRequest(JObject jsonObj)
        {
            try
            {
                Utilities.Logger.Instance.Log("Converting the JSON object to an entity of type, 'Extraction'.");

                return new Utilities.Caches.Extraction(jsonObj);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Converts the JSON object as a possible media details entity.
        /// </summary>
        public static MediaDetails ParseMediaDetails(JObject jsonObj, Utilities.ConnectionWrapper sentConnectionWrapper = null)
        {
            try
            {
                Utilities.Logger.Instance.Log("Converting the JSON object to an entity of type, 'MediaDetails'.");

                var details = new MediaDetails(jsonObj);

                // Exceptions from the cache are swallowed as well, so a recording failure also
                // returns null.
                return Utilities.Caches.MediaDetailsCache.GetInstance().Record(details, sentConnectionWrapper);
            }
            catch
            {
                return null;
            }
        }
    }
}
