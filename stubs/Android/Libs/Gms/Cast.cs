// Stands in for Play Services Cast's media model (Android.Gms.Cast): devices, media info, metadata, tracks, status.
using System.Collections.Generic;
using Android.Gms.Common.Images;
using Android.Runtime;
using Org.Json;

namespace Android.Gms.Cast
{
    /// <summary>
    /// Entry point of the Cast API; holds its nested listener types.
    /// </summary>
    public sealed class CastClass : Java.Lang.Object
    {
        private CastClass()
        {
        }

        /// <summary>
        /// Receives messages a receiver app sends on a namespace.
        /// </summary>
        public interface IMessageReceivedCallback : IJavaObject
        {
            /// <summary>A message arrived from <paramref name="castDevice"/>.</summary>
            void OnMessageReceived(CastDevice castDevice, string @namespace, string message);
        }

        /// <summary>
        /// Receives changes of the connected receiver app.
        /// </summary>
        public class Listener : Java.Lang.Object
        {
            /// <summary>The receiver app's status text changed.</summary>
            public virtual void OnApplicationStatusChanged()
            {
            }
        }
    }

    /// <summary>
    /// A cast receiver device.
    /// </summary>
    public class CastDevice : Java.Lang.Object
    {
        /// <summary>The device can show video.</summary>
        public const int CapabilityVideoOut = 1;

        /// <summary>The device can play audio.</summary>
        public const int CapabilityAudioOut = 4;

        /// <summary>Creates a device with the given capability bits.</summary>
        internal CastDevice(int capabilities)
        {
            Capabilities = capabilities;
        }

        internal int Capabilities { get; }

        /// <summary>
        /// Whether the device has <paramref name="capability"/>.
        /// </summary>
        public bool HasCapability(int capability)
        {
            return (Capabilities & capability) == capability;
        }
    }

    /// <summary>
    /// A piece of media to play on a receiver.
    /// </summary>
    public sealed class MediaInfo : Java.Lang.Object
    {
        /// <summary>No stream type.</summary>
        public const int StreamTypeNone = 0;

        /// <summary>A buffered (on-demand) stream.</summary>
        public const int StreamTypeBuffered = 1;

        private MediaInfo(Builder builder)
        {
            ContentId = builder.ContentId;
            ContentType = builder.ContentType;
            StreamType = builder.StreamType;
            Metadata = builder.Metadata;
            MediaTracks = builder.MediaTracks;
            TextTrackStyle = builder.TextTrackStyle;
        }

        /// <summary>The media's descriptive metadata, or null.</summary>
        public MediaMetadata Metadata { get; }

        internal string ContentId { get; }

        internal string ContentType { get; }

        internal int StreamType { get; }

        internal IList<MediaTrack> MediaTracks { get; }

        internal TextTrackStyle TextTrackStyle { get; }

        /// <summary>
        /// Collects the fields of a <see cref="MediaInfo"/>.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            /// <summary>Starts media with the given content id (its URL).</summary>
            public Builder(string contentId)
            {
                ContentId = contentId;
            }

            internal string ContentId { get; }

            internal string ContentType { get; private set; }

            internal int StreamType { get; private set; } = StreamTypeNone;

            internal MediaMetadata Metadata { get; private set; }

            internal IList<MediaTrack> MediaTracks { get; private set; }

            internal TextTrackStyle TextTrackStyle { get; private set; }

            /// <summary>Sets the MIME type.</summary>
            public Builder SetContentType(string contentType)
            {
                ContentType = contentType;
                return this;
            }

            /// <summary>Sets the stream type (a StreamType constant).</summary>
            public Builder SetStreamType(int streamType)
            {
                StreamType = streamType;
                return this;
            }

            /// <summary>Sets the metadata.</summary>
            public Builder SetMetadata(MediaMetadata metadata)
            {
                Metadata = metadata;
                return this;
            }

            /// <summary>Sets the tracks (e.g. subtitles).</summary>
            public Builder SetMediaTracks(IList<MediaTrack> mediaTracks)
            {
                MediaTracks = mediaTracks == null ? null : new List<MediaTrack>(mediaTracks);
                return this;
            }

            /// <summary>Sets the style of text tracks.</summary>
            public Builder SetTextTrackStyle(TextTrackStyle textTrackStyle)
            {
                TextTrackStyle = textTrackStyle;
                return this;
            }

            /// <summary>Builds the media info.</summary>
            public MediaInfo Build()
            {
                return new MediaInfo(this);
            }
        }
    }

    /// <summary>
    /// Options of a load request.
    /// </summary>
    public class MediaLoadOptions : Java.Lang.Object
    {
        private MediaLoadOptions(Builder builder)
        {
            Autoplay = builder.Autoplay;
            PlayPosition = builder.PlayPosition;
            ActiveTrackIds = builder.ActiveTrackIds;
            CustomData = builder.CustomData;
        }

        internal bool Autoplay { get; }

        internal long PlayPosition { get; }

        internal long[] ActiveTrackIds { get; }

        internal JSONObject CustomData { get; }

        /// <summary>
        /// Collects the options of a load request.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            /// <summary>Starts with autoplay on and position 0.</summary>
            public Builder()
            {
            }

            internal bool Autoplay { get; private set; } = true;

            internal long PlayPosition { get; private set; }

            internal long[] ActiveTrackIds { get; private set; }

            internal JSONObject CustomData { get; private set; }

            /// <summary>Sets whether playback starts at once.</summary>
            public Builder SetAutoplay(bool autoplay)
            {
                Autoplay = autoplay;
                return this;
            }

            /// <summary>Sets the start position in milliseconds.</summary>
            public Builder SetPlayPosition(long playPosition)
            {
                PlayPosition = playPosition;
                return this;
            }

            /// <summary>Sets the ids of the tracks to turn on.</summary>
            public Builder SetActiveTrackIds(long[] activeTrackIds)
            {
                ActiveTrackIds = activeTrackIds;
                return this;
            }

            /// <summary>Sets app data sent with the request.</summary>
            public Builder SetCustomData(JSONObject customData)
            {
                CustomData = customData;
                return this;
            }

            /// <summary>Builds the options.</summary>
            public MediaLoadOptions Build()
            {
                return new MediaLoadOptions(this);
            }
        }
    }

    /// <summary>
    /// Descriptive metadata of media: string fields by key, and images.
    /// </summary>
    public class MediaMetadata : Java.Lang.Object
    {
        /// <summary>A movie.</summary>
        public const int MediaTypeMovie = 1;

        /// <summary>A music track.</summary>
        public const int MediaTypeMusicTrack = 3;

        /// <summary>Key of the title.</summary>
        public const string KeyTitle = "com.google.android.gms.cast.metadata.TITLE";

        /// <summary>Key of the subtitle.</summary>
        public const string KeySubtitle = "com.google.android.gms.cast.metadata.SUBTITLE";

        /// <summary>Key of the series title.</summary>
        public const string KeySeriesTitle = "com.google.android.gms.cast.metadata.SERIES_TITLE";

        /// <summary>Key of the album title.</summary>
        public const string KeyAlbumTitle = "com.google.android.gms.cast.metadata.ALBUM_TITLE";

        /// <summary>Key of the album artist.</summary>
        public const string KeyAlbumArtist = "com.google.android.gms.cast.metadata.ALBUM_ARTIST";

        private readonly Dictionary<string, string> _strings = new Dictionary<string, string>();
        private readonly List<WebImage> _images = new List<WebImage>();

        /// <summary>Creates empty metadata of the given media type.</summary>
        public MediaMetadata(int mediaType)
        {
            MediaType = mediaType;
        }

        internal int MediaType { get; }

        /// <summary>The images, in the order added.</summary>
        public IList<WebImage> Images => _images;

        /// <summary>Stores a string field.</summary>
        public void PutString(string key, string value)
        {
            _strings[key] = value;
        }

        /// <summary>Returns a string field, or null.</summary>
        public string GetString(string key)
        {
            return _strings.TryGetValue(key, out var value) ? value : null;
        }

        /// <summary>Adds an image.</summary>
        public void AddImage(WebImage image)
        {
            _images.Add(image);
        }
    }

    /// <summary>
    /// An entry of the receiver's play queue.
    /// </summary>
    public sealed class MediaQueueItem : Java.Lang.Object
    {
        /// <summary>Creates the entry for <paramref name="media"/>.</summary>
        internal MediaQueueItem(MediaInfo media)
        {
            Media = media;
        }

        /// <summary>The media of the entry.</summary>
        public MediaInfo Media { get; }
    }

    /// <summary>
    /// The receiver's player state.
    /// </summary>
    public sealed class MediaStatus : Java.Lang.Object
    {
        /// <summary>The player is idle.</summary>
        public const int PlayerStateIdle = 1;

        /// <summary>The player is playing.</summary>
        public const int PlayerStatePlaying = 2;

        /// <summary>The player is paused.</summary>
        public const int PlayerStatePaused = 3;

        /// <summary>The player is buffering.</summary>
        public const int PlayerStateBuffering = 4;

        /// <summary>No idle reason.</summary>
        public const int IdleReasonNone = 0;

        /// <summary>The player went idle because the media finished.</summary>
        public const int IdleReasonFinished = 1;

        /// <summary>Creates a status.</summary>
        internal MediaStatus(int playerState, int idleReason)
        {
            PlayerState = playerState;
            IdleReason = idleReason;
        }

        /// <summary>The player state (a PlayerState constant).</summary>
        public int PlayerState { get; }

        /// <summary>Why the player is idle (an IdleReason constant).</summary>
        public int IdleReason { get; }
    }

    /// <summary>
    /// A track of media (e.g. a subtitle).
    /// </summary>
    public sealed class MediaTrack : Java.Lang.Object
    {
        /// <summary>A text track.</summary>
        public const int TypeText = 1;

        /// <summary>Closed captions.</summary>
        public const int SubtypeCaptions = 2;

        private MediaTrack(Builder builder)
        {
            Id = builder.Id;
            Type = builder.Type;
            ContentId = builder.ContentId;
            ContentType = builder.ContentType;
            Language = builder.Language;
            Name = builder.Name;
            Subtype = builder.Subtype;
        }

        internal long Id { get; }

        internal int Type { get; }

        internal string ContentId { get; }

        internal string ContentType { get; }

        internal string Language { get; }

        internal string Name { get; }

        internal int Subtype { get; }

        /// <summary>
        /// Collects the fields of a <see cref="MediaTrack"/>.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            /// <summary>Starts a track with an id and a type.</summary>
            public Builder(long trackId, int trackType)
            {
                Id = trackId;
                Type = trackType;
            }

            internal long Id { get; }

            internal int Type { get; }

            internal string ContentId { get; private set; }

            internal string ContentType { get; private set; }

            internal string Language { get; private set; }

            internal string Name { get; private set; }

            internal int Subtype { get; private set; }

            /// <summary>Sets the content id (its URL).</summary>
            public Builder SetContentId(string contentId)
            {
                ContentId = contentId;
                return this;
            }

            /// <summary>Sets the MIME type.</summary>
            public Builder SetContentType(string contentType)
            {
                ContentType = contentType;
                return this;
            }

            /// <summary>Sets the language.</summary>
            public Builder SetLanguage(string language)
            {
                Language = language;
                return this;
            }

            /// <summary>Sets the name.</summary>
            public Builder SetName(string name)
            {
                Name = name;
                return this;
            }

            /// <summary>Sets the subtype (a Subtype constant).</summary>
            public Builder SetSubtype(int subtype)
            {
                Subtype = subtype;
                return this;
            }

            /// <summary>Builds the track.</summary>
            public MediaTrack Build()
            {
                return new MediaTrack(this);
            }
        }
    }

    /// <summary>
    /// How text tracks are drawn on the receiver.
    /// </summary>
    public sealed class TextTrackStyle : Java.Lang.Object
    {
        /// <summary>No edge around the text.</summary>
        public const int EdgeTypeNone = 0;

        /// <summary>A sans-serif font.</summary>
        public const int FontFamilySansSerif = 0;

        /// <summary>A normal font style.</summary>
        public const int FontStyleNormal = 0;

        /// <summary>A rounded window behind the text.</summary>
        public const int WindowTypeRounded = 2;

        /// <summary>Creates a style with default values.</summary>
        public TextTrackStyle()
        {
        }

        /// <summary>The font scale (1 is normal).</summary>
        public float FontScale { get; set; } = 1f;

        /// <summary>The background colour (ARGB).</summary>
        public int BackgroundColor { get; set; }

        /// <summary>The edge type (an EdgeType constant).</summary>
        public int EdgeType { get; set; }

        /// <summary>The font family (a FontFamily constant).</summary>
        public int FontGenericFamily { get; set; }

        /// <summary>The font style (a FontStyle constant).</summary>
        public int FontStyle { get; set; }

        /// <summary>The text colour (ARGB).</summary>
        public int ForegroundColor { get; set; }

        /// <summary>The corner radius of the window.</summary>
        public int WindowCornerRadius { get; set; }

        /// <summary>The window type (a WindowType constant).</summary>
        public int WindowType { get; set; }
    }
}
