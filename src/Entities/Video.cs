/*
 * Models a video file and runs its remote operations: stream and download links, MP4 conversion
 * start and progress, subtitles, media details and watched status. Most asynchronous methods
 * follow one pattern. They return at once when the request-id container is null, draw a new
 * request id and hand it to the container, then do the HTTP work on a thread pool thread. The
 * outcome is reported through a static event carrying that id, so listeners can match answers to
 * their own requests. Subtitles, media details and the rating live in instance state that Update
 * keeps across refreshes of the inherited file fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Put.Io.Client.Android.Code.Classes.Entities.Helpers;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using SQLite;
using HttpStatus = Java.Net.HttpStatus;
using HttpURLConnection = Java.Net.HttpURLConnection;

namespace Put.Io.Client.Android.Code.Classes.Entities
{
    /// <summary>
    /// Registers the class with the Android runtime under this Java name so Java-side code can
    /// refer to it.
    /// </summary>
    [global::Android.Runtime.Register("putio.client.android.code.classes.entities.Video")]
    public class Video : MediaFile
    {
        /// <summary>
        /// Each callback ends with the request id handed out when the call was made, and the status
        /// is either Success or what GetActionStatus derives from the connection.
        /// </summary>
        public delegate void VideoToMp4CoversionStartedEventHandler(Video sender, RemoteActionStatus actionStatus, long requestId);

        public delegate void VideoToMp4ConversionStatusReceivedEventHandler(Video sender, VideoConversion conversionStatus, RemoteActionStatus actionStatus, long requestId);

        public delegate void VideoStreamLinkReceivedEventHandler(Video sender, string streamingLink, RemoteActionStatus actionStatus, long requestId);

        public delegate void VideoSubtitleDownloadedEventHandler(Video sender, File subtitleLocation, RemoteActionStatus actionStatus, long requestId);

        public delegate void VideoSubtitlesReceivedEventHandler(Video sender, List<Subtitle> subtitles, Subtitle defaultSubtitle, RemoteActionStatus actionStauts, long requestId);

        /// <summary>
        /// Carries no sender or status; a null MediaDetails stands for a lookup that found nothing
        /// or failed.
        /// </summary>
        public delegate void RatingDetailsReceivedEventHandler(long requestId, MediaDetails mediaDetails);

        public delegate void WatchedStatusReceivedEventHandler(Video sender, bool watchedStatus, RemoteActionStatus actionStatus, long requestId);

        /// <summary>
        /// The events are static, so every subscriber hears about every Video instance and must
        /// filter by request id.
        /// </summary>
        public static event VideoToMp4CoversionStartedEventHandler OnVideoToMp4ConversionStarted;

        public static event VideoToMp4ConversionStatusReceivedEventHandler OnVideoToMp4ConversionStatusReceived;

        public static event VideoStreamLinkReceivedEventHandler OnVideoStreamingLinkReceived;

        /// <summary>
        /// Shares the stream-link signature but is raised only by GetConvertedVideoStreamingLink,
        /// for the MP4 stream.
        /// </summary>
        public static event VideoStreamLinkReceivedEventHandler OnConvertedVideoStreamingLinkReceived;

        public static event FileDownloadLinkReceivedEventHandler OnConvertedVideoDownloadLinkReceived;

        public static event VideoSubtitleDownloadedEventHandler OnSubtitleDownloaded;

        public static event VideoSubtitlesReceivedEventHandler OnSubtitleDetailsReceived;

        public static event RatingDetailsReceivedEventHandler OnMediaDetailsReceived;

        /// <summary>
        /// Raised from Update when FirstAccessedAt switches between null and set, not by
        /// UpdateWatchedStatus.
        /// </summary>
        public static event EventHandler<bool> OnWatchedStatusUpdated;

        /// <summary>
        /// Raised after the remote watch-status request in UpdateWatchedStatus completes.
        /// </summary>
        public static event WatchedStatusReceivedEventHandler OnWatchedStatusReceived;

        /// <summary>
        /// When set, GetMediaDetails answers from it without a request, and MarkAsPlayed does
        /// nothing while it is null.
        /// </summary>
        public MediaDetails MediaDetails;

        /// <summary>
        /// Set only by GetSubtitlesSync, from the entry whose key matches the response's default
        /// id; null when none matched.
        /// </summary>
        private Subtitle _defaultSubtitle;
        /// <summary>
        /// Null means subtitles were never fetched successfully; an empty list means a fetch
        /// succeeded with no entries.
        /// </summary>
        private List<Subtitle> _listOfSubtitles;

        /// <summary>
        /// Shown in the information dialog only when it has a value; the SQLite Ignore attribute
        /// keeps it out of the stored table.
        /// </summary>
        [ItemInformationDialogVisibleField(DisplayName = "IMDB Rating", ShowOnNull = false)]
        [IgnoreAttribute]
        public double? RatingDetails { get; set; }

        public List<Subtitle> GetSubtitles()
        {
            // Before any fetch a new empty list is returned, so changes made to it are not kept.
            return _listOfSubtitles ?? new List<Subtitle>();
        }

        public Subtitle GetDefaultSubtitle()
        {
            return _defaultSubtitle;
        }

        /// <summary>
        /// Becomes true after the first successful fetch even if that fetch returned no subtitles.
        /// </summary>
        public bool DidCheckForSubtitles => _listOfSubtitles != null;

        public Video() : base("VIDEO")
        {
        }

        public Video(long id) : base(id, "VIDEO")
        {
        }

        public Video(JObject jsonObject) : base(jsonObject, "VIDEO")
        {
        }

        /// <summary>
        /// Deserializes into a throwaway Video and goes through Update(File), so the subtitle and
        /// detail state here survives.
        /// </summary>
        public override bool Update(JObject jsonObject)
        {
            var newVideo = new Video();
            newVideo.Deserialize(jsonObject);

            return Update(newVideo);
        }

        public override bool Update(File fileDetails)
        {
            // These values are saved before base.Update and written back after it, so a refresh of
            // the file fields never loses subtitles, rating or media details already loaded.
            var currentDefaultSubtitle = _defaultSubtitle;

            var currentListOfSubtitles = _listOfSubtitles;
            var currentRatingDetails = RatingDetails;
            var currentMediaDetails = MediaDetails;

            // A video counts as watched when FirstAccessedAt has a value.
            var wasWatched = FirstAccessedAt != null;

            var toReturn = base.Update(fileDetails);

            _defaultSubtitle = currentDefaultSubtitle;

            _listOfSubtitles = currentListOfSubtitles;
            RatingDetails = currentRatingDetails;
            MediaDetails = currentMediaDetails;

            var isWatched = FirstAccessedAt != null;

            // Fires only on a change, e.g. FirstAccessedAt going from null to a time raises the
            // event with true.
            if (isWatched != wasWatched)
            {
                OnWatchedStatusUpdated?.Invoke(this, isWatched);
            }

            return toReturn;
        }

        public void MarkAsPlayed()
        {
            if (MediaDetails == null) return;
            RecentlyPlayedMediaCache.GetInstance().Record(this, MediaDetails);
        }

        public override string GetStreamLink()
        {
            // Comparing with true lets a null availability fall through to the original stream,
            // the same as false.
            if (IsMp4Available == true)
                return "https://api.put.io/v2/files/" + Id + "/mp4/stream?oauth_token=" + Utilities.Utilities.GetUserToken();
            return "https://api.put.io/v2/files/" + Id + "/stream?oauth_token=" + Utilities.Utilities.GetUserToken();
        }

        public void GetVideoStreamingLink(IRequestIdContainer requestIdContainer)
        {
            // With no container there is nowhere to store the request id, so nothing runs and no
            // event fires.
            if (requestIdContainer == null) return;

            // The id is stored on the container before work is queued, so the caller knows it
            // before the callback arrives on another thread.
            var requestId = Utilities.Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(requestId);

            // The request id travels as the work item's state object and is cast back to long
            // inside.
            ThreadPool.QueueUserWorkItem(rId =>
            {
                try
                {
                    var url = "https://api.put.io/v2/files/" + Id + "/stream?oauth_token=" + Utilities.Utilities.GetUserToken();

                    var connection = Utilities.Utilities.OpenUrlConnection(url, "GET");
                    connection.Connect();

                    var response = connection.ResponseCode;
                    connection.Disconnect();

                    // Recorded as played as soon as a response code arrives, before that code is
                    // checked.
                    MarkAsPlayed();

                    // A temporary redirect counts as success; any other code is turned into a
                    // status by GetActionStatus.
                    if (response == HttpStatus.MovedTemp)
                    {
                        var moveDownload = connection.HeaderFields["Location"].First();
                        // Listeners receive the API stream URL built above as the link.
                        OnVideoStreamingLinkReceived?.Invoke(this, url, RemoteActionStatus.Success, (long) rId);
                    }
                    else
                        OnVideoStreamingLinkReceived?.Invoke(this, null, Utilities.Utilities.GetActionStatus(connection), (long) rId);
                }
                catch (Exception ex)
                {
                    // Any exception, from the connection or from reading the Location header,
                    // reports Failed with a null link.
                    OnVideoStreamingLinkReceived?.Invoke(this, null, RemoteActionStatus.Failed, (long) rId);
                }
            }, requestId);
        }

        /// <summary>
        /// Same flow as GetVideoStreamingLink, but against the MP4 stream path and its own event.
        /// </summary>
        public void GetConvertedVideoStreamingLink(IRequestIdContainer requestIdContainer)
        {
            if (requestIdContainer == null) return;

            var requestId = Utilities.Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(requestId);

            ThreadPool.QueueUserWorkItem(rId =>
            {
                try
                {
                    var url = "https://api.put.io/v2/files/" + Id + "/mp4/stream?oauth_token=" + Utilities.Utilities.GetUserToken();

                    var connection = Utilities.Utilities.OpenUrlConnection(url, "GET");
                    connection.Connect();

                    var response = connection.ResponseCode;
                    connection.Disconnect();

                    MarkAsPlayed();

                    if (response == HttpStatus.MovedTemp)
                    {
                        var moveDownload = connection.HeaderFields["Location"].First();
                        OnConvertedVideoStreamingLinkReceived?.Invoke(this, url, RemoteActionStatus.Success, (long) rId);
                    }
                    else
                        OnConvertedVideoStreamingLinkReceived?.Invoke(this, null, Utilities.Utilities.GetActionStatus(connection), (long) rId);
                }
                catch (Exception ex)
                {
                    OnConvertedVideoStreamingLinkReceived?.Invoke(this, null, RemoteActionStatus.Failed, (long) rId);
                }
            }, requestId);
        }

        /// <summary>
        /// Same flow again, except the link reported is the Location header of the redirect rather
        /// than the request URL.
        /// </summary>
        public void GetDownloadLinkForConvertedVideo(IRequestIdContainer requestIdContainer)
        {
            if (requestIdContainer == null) return;

            var requestId = Utilities.Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(requestId);

            ThreadPool.QueueUserWorkItem(rId =>
            {
                try
                {
                    var url = "https://api.put.io/v2/files/" + Id + "/mp4/download?oauth_token=" + Utilities.Utilities.GetUserToken();

                    var connection = Utilities.Utilities.OpenUrlConnection(url, "GET");
                    connection.Connect();

                    var response = connection.ResponseCode;
                    connection.Disconnect();

                    MarkAsPlayed();

                    if (response == HttpStatus.MovedTemp)
                    {
                        var moveDownload = connection.HeaderFields["Location"].First();
                        OnConvertedVideoDownloadLinkReceived?.Invoke(this, moveDownload, RemoteActionStatus.Success, (long) rId);
                    }
                    else
                        OnConvertedVideoDownloadLinkReceived?.Invoke(this, null, Utilities.Utilities.GetActionStatus(connection), (long) rId);
                }
                catch (Exception ex)
                {
                    OnConvertedVideoDownloadLinkReceived?.Invoke(this, null, RemoteActionStatus.Failed, (long) rId);
                }
            }, requestId);
        }

        /// <summary>
        /// Success needs all three checks: HTTP 200, a true ActionStatus from DoGet, and a JSON
        /// status of "ok".
        /// </summary>
        public void GetVideoConversionProgress(IRequestIdContainer requestIdContainer)
        {
            if (requestIdContainer == null) return;

            var requestId = Utilities.Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(requestId);

            ThreadPool.QueueUserWorkItem(rId =>
            {
                try
                {
                    var url = "https://api.put.io/v2/files/" + Id + "/mp4?oauth_token=" + Utilities.Utilities.GetUserToken();
                    var actionResult = Utilities.Utilities.DoGet(url);

                    if (actionResult.ConnectionObject.ResponseCode == HttpStatus.Ok && actionResult.ActionStatus)
                    {
                        var parsedObject = JObject.Parse(actionResult.DataRead);

                        // Whitespace and case are ignored, so " OK " compares equal to "ok".
                        var didParse = parsedObject.GetValue("status").Value<string>().Trim().ToLower() == "ok";

                        var parsedVideoConversion = didParse ? RemoteEntityFactory.ParseVideoConversionEntity(parsedObject.GetValue("mp4").Value<JObject>()) : null;

                        // When the status is not "ok" the conversion is null and the status comes
                        // from the connection.
                        OnVideoToMp4ConversionStatusReceived?.Invoke(this, parsedVideoConversion, didParse ? RemoteActionStatus.Success : Utilities.Utilities.GetActionStatus(actionResult.ConnectionObject), (long) rId);
                    }
                    else
                        OnVideoToMp4ConversionStatusReceived?.Invoke(this, null, Utilities.Utilities.GetActionStatus(actionResult.ConnectionObject), (long) rId);
                }
                catch (Exception ex)
                {
                    OnVideoToMp4ConversionStatusReceived?.Invoke(this, null, RemoteActionStatus.Failed, (long) rId);
                }
            }, requestId);
        }

        /// <summary>
        /// Posts with no body to the same mp4 path that GetVideoConversionProgress reads, which
        /// starts the conversion.
        /// </summary>
        public void ConvertToMp4(IRequestIdContainer requestIdContainer)
        {
            if (requestIdContainer == null) return;

            var requestId = Utilities.Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(requestId);

            ThreadPool.QueueUserWorkItem(rId =>
            {
                try
                {
                    var url = "https://api.put.io/v2/files/" + Id + "/mp4?oauth_token=" + Utilities.Utilities.GetUserToken();
                    var actionResult = Utilities.Utilities.DoPost(url, null, PostType.FormUrlEncoded);

                    if (actionResult.ConnectionObject.ResponseCode == HttpStatus.Ok && actionResult.ActionStatus)
                    {
                        var parsedObject = JObject.Parse(actionResult.DataRead);

                        var didParse = parsedObject.GetValue("status").Value<string>().Trim().ToLower() == "ok";

                        OnVideoToMp4ConversionStarted?.Invoke(this, didParse ? RemoteActionStatus.Success : Utilities.Utilities.GetActionStatus(actionResult.ConnectionObject), (long) rId);
                    }
                    else
                        OnVideoToMp4ConversionStarted?.Invoke(this, Utilities.Utilities.GetActionStatus(actionResult.ConnectionObject), (long) rId);
                }
                catch (Exception ex)
                {
                    OnVideoToMp4ConversionStarted?.Invoke(this, RemoteActionStatus.Failed, (long) rId);
                }
            }, requestId);
        }

        public void GetSubtitles(IRequestIdContainer requestIdContainer, bool forceReload = false)
        {
            if (requestIdContainer == null) return;

            var requestId = Utilities.Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(requestId);

            // Loads when never fetched, when the last fetch was empty, or when forced; an empty
            // result is therefore refetched on every call.
            var shouldLoadSubtitles = _listOfSubtitles == null || !_listOfSubtitles.Any() || forceReload;

            if (!shouldLoadSubtitles)
            {
                // The cached answer is raised synchronously on the caller's thread, before this
                // method returns.
                OnSubtitleDetailsReceived?.Invoke(this, _listOfSubtitles, _defaultSubtitle, RemoteActionStatus.Success, requestId);
                return;
            }

            ThreadPool.QueueUserWorkItem(rId =>
            {
                var actionStatus = RemoteActionStatus.Success;

                // If the fetch fails the fields are left as they were and the event still carries
                // them with the failure status.
                if (forceReload || (_listOfSubtitles == null || !_listOfSubtitles.Any()))
                    actionStatus = GetSubtitlesSync().ActionStatus;

                OnSubtitleDetailsReceived?.Invoke(this, _listOfSubtitles, _defaultSubtitle, actionStatus, (long) rId);
            }, requestId);
        }

        /// <summary>
        /// Runs on the calling thread and replaces both subtitle fields only when the response
        /// parses with status "ok".
        /// </summary>
        public RemoteActionResult GetSubtitlesSync()
        {
            var url = "https://api.put.io/v2/files/" + Id + "/subtitles?oauth_token=" + Utilities.Utilities.GetUserToken();
            var actionResult = Utilities.Utilities.DoGet(url);

            // A transport failure is reported as Failed without looking at the HTTP code.
            if (!actionResult.ActionStatus) return new RemoteActionResult(null, RemoteActionStatus.Failed);

            JObject parsedObject;
            bool didParse;
            try
            {
                parsedObject = JObject.Parse(actionResult.DataRead);
                didParse = parsedObject.GetValue("status").Value<string>().Trim().ToLower() == "ok";
            }
            catch (Exception)
            {
                // An unparsable body or a missing status value also ends as Failed.
                return new RemoteActionResult(null, RemoteActionStatus.Failed);
            }

            var connection = actionResult.ConnectionObject;

            // A well-formed reply whose status is not "ok" maps its status from the connection.
            if (!didParse) return new RemoteActionResult(null, Utilities.Utilities.GetActionStatus(connection));

            var availableSubtitles = parsedObject.GetValue("subtitles").ToArray();
            // A missing default entry is replaced by an empty token so ToString below does not
            // fail on null.
            var defaultSubtitleId = (parsedObject.GetValue("default") ?? "").ToString();

            // Each entry is resolved through SubtitleCache instead of being built directly.
            _listOfSubtitles = availableSubtitles.Select(i => SubtitleCache.GetInstance().GetSubtitle(i.Value<JObject>())).ToList();

            // Keys are trimmed before comparing; the first match wins.
            _defaultSubtitle = _listOfSubtitles.FirstOrDefault(i => i.Key.Trim() == defaultSubtitleId);

            var subtitleSettings = new SubtitleSettings(_listOfSubtitles, _defaultSubtitle);

            return new RemoteActionResult(subtitleSettings, RemoteActionStatus.Success);
        }

        /// <summary>
        /// Subtitles are fetched only after the base step succeeds, and the result always wraps
        /// this video with the subtitle fetch status.
        /// </summary>
        public override RemoteActionResult GetNextMediaFileWithCompleteDetailsSync()
        {
            var parentResult = base.GetNextMediaFileWithCompleteDetailsSync();

            if (parentResult.ActionStatus != RemoteActionStatus.Success) return new RemoteActionResult(this, parentResult.ActionStatus);

            parentResult = GetSubtitlesSync();
            return new RemoteActionResult(this, parentResult.ActionStatus);
        }

        public void GetMediaDetails(IRequestIdContainer requestIdContainer)
        {
            if (requestIdContainer == null) return;

            var requestId = Utilities.Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(requestId);

            // The cached path raises the event synchronously and refreshes RatingDetails from the
            // stored details.
            if (MediaDetails != null)
            {
                RatingDetails = MediaDetails?.Rating;
                OnMediaDetailsReceived?.Invoke(requestId, MediaDetails);
                return;
            }

            ThreadPool.QueueUserWorkItem(rId =>
            {
                var foundRequestId = (long) rId;

                // Only RatingDetails is assigned here; the details themselves reach listeners
                // through the event, and a null result clears the rating.
                var mediaDetails = GetMediaDetailsSync();

                RatingDetails = mediaDetails?.Rating;

                OnMediaDetailsReceived?.Invoke(foundRequestId, mediaDetails);
            }, requestId);
        }

        /// <summary>
        /// Tries the local caches first, going from file name to record to details, then asks the
        /// media-details service by file name; any exception yields null.
        /// </summary>
        public MediaDetails GetMediaDetailsSync(ConnectionWrapper sentConnectionWrapper = null)
        {
            try
            {
                var existingMediaDetailsRecord = FileNameToMediaDetailsRecordsCache.GetInstance().Find(FileName);

                if (existingMediaDetailsRecord != null)
                {
					var existingMediaDetails = MediaDetailsCache.GetInstance().Find(existingMediaDetailsRecord.MediaDetailId);

					if (existingMediaDetails != null)
                    {
                        // A cache hit is still linked to this video, the same as a fresh lookup.
                        existingMediaDetails.AddVideo(this, true, true, sentConnectionWrapper);
                        return existingMediaDetails;
                    }
                }


				var fileName = FileName;
				// A null file name is sent as an empty value, and the name is URL-escaped.
				var url = "http://203.0.113.10:3000/get-media-details?fileName=" + Uri.EscapeDataString(fileName ?? string.Empty);
				var actionResult = Utilities.Utilities.DoGet(url);

				// Any code other than 200 ends the lookup with null.
				if (actionResult.ConnectionObject.ResponseCode != HttpStatus.Ok) return null;

				var parsedObject = JObject.Parse(actionResult.DataRead);

				var mediaDetails = RemoteEntityFactory.ParseMediaDetails(parsedObject, sentConnectionWrapper);
                // ParseMediaDetails may return null, in which case nothing is linked and null is
                // returned.
                mediaDetails?.AddVideo(this, true, true, sentConnectionWrapper);

                return mediaDetails;
            }
            catch
            {
                //even if exceptions occur, we don't to propagate them
            }

            return null;
        }

        public void UpdateWatchedStatus(IRequestIdContainer requestIdContainer, bool watchedStatus)
        {
            if (requestIdContainer == null) return;

            var requestId = Utilities.Utilities.GetNextRequestId();
            requestIdContainer.SetRequestId(requestId);

            // Logged on the caller's thread, before the request is queued.
            Utilities.Utilities.LogEntityUpdateOperation(GetType());

            ThreadPool.QueueUserWorkItem(rId =>
            {
                var foundRequestId = (long) rId;

                // For Id 42 and true this gives "file_ids=42&watched=true".
                var postData = $"file_ids={Id}&watched={(watchedStatus ? "true" : "false")}";
                var url = "https://api.put.io/v2/files/watch-status?oauth_token=" + Utilities.Utilities.GetUserToken();
                var result = Utilities.Utilities.DoPost(url, postData, PostType.FormUrlEncoded);

                // The body is parsed only when ActionStatus is true, because && short-circuits.
                var didSucceed = result.ActionStatus && JObject.Parse(result.DataRead).GetValue("status").Value<string>().Trim().ToLower() == "ok";

                var foundActionStatus = didSucceed ? RemoteActionStatus.Success : Utilities.Utilities.GetActionStatus(result.ConnectionObject);

                // FirstAccessedAt is not changed here, so OnWatchedStatusUpdated waits for a later
                // Update.
                OnWatchedStatusReceived?.Invoke(this, watchedStatus, foundActionStatus, foundRequestId);
            }, requestId);
        }
    }
}
