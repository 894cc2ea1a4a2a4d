/*
 * Holds metadata for a movie or series, read from JSON through the JsonSerializableField names,
 * together with the in-memory list of Video files that belong to it. Each file link is also
 * persisted as a MediaFilesWithinMediaDetailsRecord row, keyed by file id and metadata id. After a
 * restart, Restore rebuilds the list from those rows and the FileCache. AddVideo and RemoveVideo
 * keep the list, the database rows, each video's back-reference and the watched flag in step, and
 * announce changes through static events shared by all instances. FileNameToMediaDetailsRecords
 * stores a separate mapping from file name to metadata id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Graphics;
using Android.Runtime;

using Newtonsoft.Json.Linq;

using Put.Io.Client.Android.Code.Classes.Entities.Helpers;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;

using SQLite;

namespace Put.Io.Client.Android.Code.Classes.Entities
{
    /// <summary>
    /// Register gives the type a fixed Java class name for the Android runtime.
    /// </summary>
    [Register("putio.client.android.code.classes.entities.MediaDetails")]
    public class MediaDetails : JsonSerializable
    {
        #region Static Events

        /// <summary>
        /// Static, so one subscription hears adds and removes on every MediaDetails; the sender is
        /// the instance, and the list holds just the affected video.
        /// </summary>
        public static event EventHandler<List<Video>> OnVideosAdded;

        public static event EventHandler<List<Video>> OnVideosRemoved;
        #endregion

        #region Watched Status Events

        /// <summary>
        /// Raised only when UpdateWatchedStatus changes the flag, and it carries the new value.
        /// </summary>
        public static event EventHandler<bool> OnWatchedStatusUpdated;
        #endregion

        #region Local Variables

        /// <summary>
        /// These are fields rather than properties, so the reflective Update in this class leaves
        /// them alone.
        /// </summary>
        public Bitmap PosterImage;

        public List<Video> MediaFiles = new List<Video>();

        public bool WatchedStatus;
        #endregion

        #region Public Properties

        /// <summary>
        /// OMDB: IMDB-ID of Movie (e.g. "tt1285016")
        /// or an empty string if not found
        /// </summary>
        [PrimaryKey, JsonSerializableField(JsonFieldName = "imdbid")]
        public string ImdbId { get; set; }

        /// <summary>
        /// OMDB: Title of the movie (e.g. "The Social Network")
        /// </summary>
        [JsonSerializableField(JsonFieldName = "title")]
        public string Title { get; set; }


        /// <summary>
        /// OMDB: movie; series; episode
        /// </summary>
        [JsonSerializableField(JsonFieldName = "type")]
        public string Type { get; set; }

        /// <summary>
        /// OMDB: Year of the movie release in the format
        /// year  - e.g. "1985"
        /// or in the format 
        /// start_year - "2000"
        /// end_year - "2005".
        /// 
        /// The present "year" value will check for an item in the OMDB named "year" and if not found, then it will
        /// search for an item named start_year
        /// </summary>
        [JsonSerializableField(JsonFieldNames=new string[]{"year","start_year"})]
        public int? Year { get; set; }

        /// <summary>
        /// OMDB: (if any) "Full" length summary of the movie
        /// </summary>
        [JsonSerializableField(JsonFieldName = "plot")]
        public string Description { get; set; }

        /// <summary>
        /// OMDB: (if any) URL to a web hosted image of a movie/video poster image of the movie.
        /// 
        /// else "N/A" if no movie poster exists
        /// </summary>
        [JsonSerializableField(JsonFieldName = "poster")]
        public string PosterLocation { get; set; }

        /// <summary>
        /// OMDB: (if any) IMBD rating (e.g. 7.7)
        /// </summary>
        [JsonSerializableField(JsonFieldName = "rating")]
        public double? Rating { get; set; }

        /// <summary>
        /// OMDB: (if any) IMBD votes (counted) (e.g. "681,916")
        /// </summary>
        [JsonSerializableField(JsonFieldName = "votes")]
        public string Votes { get; set; }
        #endregion

        #region Constructor

        public MediaDetails() { }

        public MediaDetails(JObject jsonObj)
        {
            Update(jsonObj);
            if (string.IsNullOrWhiteSpace(PosterLocation) || PosterLocation == "N/A")
            {
                // The fallback is applied only here, after Update, so it replaces an empty or
                // "N/A" poster from the JSON. Instances refreshed later through Update(JObject)
                // keep the raw value.
                PosterLocation = "https://media.example/images/ImgMissingPoster.jpg";
            }
        }
        #endregion

        #region Internal Methods

        /// <returns><c>true</c>if this instance has different attributes; <c>false</c> otherwise.</returns>
        /// <param name="jsonObject">Json object.</param>
        public bool Update(JObject jsonObject)
        {
            // Deserializes into a throwaway instance, which skips the poster fallback of the JSON
            // constructor, then merges it through the property-by-property Update below.
            var newObj = new MediaDetails();
            newObj.Deserialize(jsonObject);
            return Update(newObj);
        }

        /// <returns><c>true</c>if this instance has different attributes; <c>false</c> otherwise.</returns>
        /// <param name="obj">Object.</param>
        public bool Update(MediaDetails obj)
        {
            bool result = false;
            // Reflection copies every public read-write property; MediaFiles and PosterImage are
            // fields it does not touch, so videos a scan thread adds meanwhile stay.
            var previousPoster = PosterImage;

            foreach (var propertyInfo in GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
                                                   .Where(i => i.CanWrite && i.CanRead))
            {
                var oldVal = propertyInfo.GetValue(this);
                var newVal = propertyInfo.GetValue(obj);
                // object.Equals compares boxed values, so two nulls, or equal numbers such as 7.7
                // and 7.7, count as unchanged. Only differing properties are written, and only
                // they make the result true. ImdbId, the primary key, is copied the same way.
                if (!Equals(oldVal, newVal))
                {
                    result = true;
                    propertyInfo.SetValue(this, newVal);
                }
            }

            PosterImage = previousPoster;

            return result;
        }

        public void Restore(List<MediaFilesWithinMediaDetailsRecord> allFileRecords, ConnectionWrapper sentConnectionWrapper=null)
        {
            // A caller that passes its own wrapper keeps ownership of it; only a wrapper fetched
            // here is released at the end.
            bool shouldRelease = sentConnectionWrapper == null;
            ConnectionWrapper connectionWrapper = null;
            try
            {
                // The list is cleared before anything can fail, so an exception leaves it holding
                // just the records added before the failure.
                MediaFiles.Clear();
                connectionWrapper = sentConnectionWrapper ?? DatabaseConnectionManager.GetConnection();
                var connection = connectionWrapper.Connection;

                // SQLite-net creates the table if it does not exist yet, so the Delete below has a
                // table to act on.
                connection.CreateTable<MediaFilesWithinMediaDetailsRecord>();

                // Only records for this metadata's ImdbId are used, so the same full list can be
                // passed to every MediaDetails being restored.
                var mediaFilesRecords = new List<MediaFilesWithinMediaDetailsRecord>(from i in allFileRecords
                                                                                        where i.MediaDetailId == ImdbId
                                                                                        select i).ToArray();
                foreach (var record in mediaFilesRecords)
                {
                    var fileFromCache = FileCache.GetInstance().Find(record.FileId) as Video;
                    if (fileFromCache == null)
                    {
                        // The file is no longer in FileCache, so its link row is deleted from the
                        // database instead of producing a video.
                        connection.Delete(record);
                    }
                    else
                    {
                        // persist and triggerEvent are off because the link row already exists and
                        // restoring is not a new addition; AddVideo still recomputes the watched
                        // flag.
                        AddVideo(fileFromCache, false, false, sentConnectionWrapper);
                    }
                }
            }
            catch { }

            // Runs after the empty catch, so a wrapper this method acquired is released even when
            // restoring failed.
            if(shouldRelease)
            {
                connectionWrapper?.Release();
            }
        }

        public override int GetHashCode()
        {
            // Combines title and year, e.g. "The Social Network:2010"; a missing year counts as 0.
            return (Title + ":" + Year.GetValueOrDefault().ToString()).GetHashCode();
        }

        public void AddVideo(Video video, bool persist=true, bool triggerEvent = true, ConnectionWrapper sentConnectionWrapper=null)
        {
            // The file-name mapping is recorded before the duplicate check, so it is written even
            // when the video is already in the list.
            FileNameToMediaDetailsRecordsCache.GetInstance().Record(video, this, sentConnectionWrapper);
            // Duplicates are detected by Id, not by reference; adding the same id a second time
            // returns without persisting anything or raising events.
            if (MediaFiles.Any(i=>i.Id == video.Id))
            {
                return;
            }

            MediaFiles.Add(video);
            // Back-reference from the video to this metadata.
            video.MediaDetails = this;

            if(persist)
            {
                // The link row uses FileId 0 when the video has no Id.
                Utilities.Utilities.AddOrUpdateDatabaseEntry(
                    new MediaFilesWithinMediaDetailsRecord
                    {
                        MediaDetailId = ImdbId,
                        FileId = video.Id.GetValueOrDefault()
                    }, sentConnectionWrapper);
            }

            if(triggerEvent)
            {
                OnVideosAdded?.Invoke(this, new List<Video> { video });
            }
            // Called last, after the event, so OnVideosAdded listeners still see the old watched
            // flag.
            UpdateWatchedStatus();
        }

        public void RemoveVideo(Video video, bool record = true, ConnectionWrapper sentConnectionWrapper=null)
        {
            // Removing a video that is not in the list does nothing, and no event is raised.
            if (!MediaFiles.Any(i=>i.Id == video.Id))
            {
                return;
            }

            // Removes the entry with the same Id; the duplicate check in AddVideo keeps that Id
            // unique in the list.
            MediaFiles.RemoveAt(MediaFiles.FindIndex(i=>i.Id == video.Id));

            if(record)
            {
                // With record set to false the database row stays in place, while the event and
                // the watched update below still run.
                Utilities.Utilities.DeleteDatabaseEntry(
                    new MediaFilesWithinMediaDetailsRecord
                    {
                        MediaDetailId = ImdbId,
                        FileId = video.Id.GetValueOrDefault()
                    },sentConnectionWrapper);
            }
            
            OnVideosRemoved?.Invoke(this, new List<Video> { video });
            UpdateWatchedStatus();
        }

        public void UpdateWatchedStatus()
        {
            var currentStatus = WatchedStatus;
            // All is true for an empty list, so a MediaDetails whose videos were all removed
            // counts as watched. Otherwise every video must have a FirstAccessedAt.
            WatchedStatus = MediaFiles.All((i) => i.FirstAccessedAt != null);
            if (WatchedStatus != currentStatus)
            {
                OnWatchedStatusUpdated?.Invoke(this, WatchedStatus);
            }
        }
        #endregion
    }

    /// <summary>
    /// Link row between one file and one metadata entry.
    /// </summary>
    [Register("putio.client.android.code.classes.entities.MediaFilesWithinMediaDetailsRecord")]
    public class MediaFilesWithinMediaDetailsRecord : Java.Lang.Object
    {
        /// <summary>
        /// Rebuilt by each FileId or MediaDetailId setter, e.g. FileId 42 and MediaDetailId
        /// "tt1285016" give "42:tt1285016", so records for the same pair share one primary key.
        /// </summary>
        [PrimaryKey]
        public string EntryId { get; set; }

        long _fileId;

        public long FileId
        {
            get { return _fileId; }
            set
            {
                _fileId = value;
                PopulateEntryId();
            }
        }

        string _mediaDetailId;

        public string MediaDetailId
        {
            get { return _mediaDetailId; }
            set
            {
                _mediaDetailId = value;
                PopulateEntryId();
            }
        }

        /// <summary>
        /// Assigning both properties rebuilds EntryId twice; the second build, which has both new
        /// values, is the one that stays.
        /// </summary>
        public bool Update(MediaFilesWithinMediaDetailsRecord record)
        {
            if(FileId == record.FileId && MediaDetailId == record.MediaDetailId)
            {
                return false;
            }

            FileId = record.FileId;
            MediaDetailId = record.MediaDetailId;
            return true;
        }

        void PopulateEntryId()
        {
            // A null metadata id is replaced by a fixed run of dashes, so the key is still
            // formatted.
            EntryId = string.Format("{0}:{1}", _fileId, _mediaDetailId ?? "--------------");
        }
    }

    [Register("putio.client.android.code.classes.entities.FileNameToMediaDetailsRecords")]
    public class FileNameToMediaDetailsRecords : Java.Lang.Object
    {
        /// <summary>
        /// The file name is the primary key, so each name maps to at most one MediaDetailId.
        /// </summary>
        [PrimaryKey]
        public string FileName { get; set; }

        public string MediaDetailId { get; set; }


        /// <summary>
        /// Returns false when both values already match; otherwise it copies both, including the
        /// key.
        /// </summary>
        public bool Update(FileNameToMediaDetailsRecords mediaDetails)
        {
            if (FileName == mediaDetails.FileName && MediaDetailId == mediaDetails.MediaDetailId)
            {
                return false;
            }

            FileName = mediaDetails.FileName;
            MediaDetailId = mediaDetails.MediaDetailId;
            return true;
        }
    }
}
