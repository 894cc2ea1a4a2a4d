/*
 * Collects the app's shared string and integer constants in one place: tags for dialogs and
 * fragments, URI schemes, saved-state and preference keys, request codes, a cast namespace,
 * user-facing messages and a folder name. Because these are const fields, each value is copied
 * into every use at compile time, so a change takes effect only in code rebuilt against it. Where
 * these strings act as keys, the string value matters and the constant name does not. Two
 * constants used in the same store must never share a value, and a value must stay the same once
 * data has been saved under it.
 */
namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    /// <summary>
    /// This class is static, so it cannot be instantiated, and internal, so it is visible only
    /// inside this assembly; callers read the fields as Constants plus the field name.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// The tag strings from here on are identifiers, not display text. Every value is different
        /// from the others, so one tagged dialog or fragment cannot be confused with another.
        /// </summary>
        public const string TAG_RemoveFiles = "RemoveFiles";
        public const string TAG_ClearRecentMedia = "ClearRecentMedia";
        public const string TAG_RemoveTransfers = "RemoveTransfers";
        public const string TAG_RemoveUploads = "RemoveUploads";
        public const string TAG_RemoveDownloads = "RemoveDownloads";
        public const string TAG_PauseDownloads = "PauseDownloads";
        public const string TAG_ResumeDownloads = "ResumeDownloads";
        public const string TAG_MoveFiles = "MoveFiles";
        public const string TAG_CleanAllTransfers = "CleanAllTransfers";
        public const string TAG_CleanAllUploads = "CleanAllUploads";
        public const string TAG_CleanAllDownloads = "CleanAllDownloads";
        public const string TAG_RemoveCancelledFile = "RemoveCancelledFile";
        /// <summary>
        /// The value begins with Confirm but the name does not; anything that finds this tag by its
        /// string must use the value.
        /// </summary>
        public const string TAG_ConvertToMp4 = "ConfirmConvertToMp4";
        /// <summary>
        /// The name says File but the value says Folder. Only the value counts at runtime, and it
        /// differs from the next tag's value, so the two rename inputs stay apart.
        /// </summary>
        public const string TAG_FileRenameNameInput = "FolderRenameNameInput";
        public const string TAG_FolderNameAsTitleRenameNameInput = "FolderTitleRenameNameInput";
        public const string TAG_FolderNameForNewFolder = "FolderNameForNewFolder";
        public const string TAG_DownloadBetweenOriginalOrMp4 = "DownloadBetweenOriginalOrMp4";
        public const string TAG_StreamBetweenOriginalOrMp4 = "StreamBetweenOriginalOrMp4";
        public const string TAG_FilesSelectDownloadMode = "SelectMultipleFileDownloadMode";
        public const string TAG_FilesSelectDownloadLinkMode = "SelectMultipleDownloadLinkMode";
        public const string TAG_SelectRemoteFolder = "SelectRemoteFolder";
        public const string TAG_SelectTorrentFileToUpload = "SelectTorrentFileToUpload";
        public const string TAG_RenameFileFromFileView = "RenameFileFromFileView";
        public const string TAG_LogoutFromAppConfirmation = "LogoutFromAppConfirmation";
        public const string TAG_ExitFromApplication = "ExitApplicationConfirmDialog";
        public const string TAG_ConfirmOpenCompleteDownloads = "ConfirmOpenCompleteDownloads";
        public const string TAG_NeedReloginToApp = "NeedsToReloginToApp";
        public const string TAG_ClearTrash = "ConfirmClearTrash";
        public const string TAG_RemoveSelectedTrash = "ConfirmRemoveSelectedTrash";
        public const string TAG_RestoreSelectedTrash = "ConfirmRestoreSelectedTrash";
        /// <summary>
        /// From here on, values carry a screen prefix such as ItemsFragmentView. or
        /// VideoFragmentView. This lets the same action have one tag per screen; for example, the
        /// receiver-type selection appears once for items and once for video.
        /// </summary>
        public const string TAG_ShareFilesRcvTypeSelectFromItems = "ItemsFragmentView.ShareFilesSelectReceiverType";
        public const string TAG_ShareFilesRcvTypeSelectFromVideo = "VideoFragmentView.ShareFilesSelectReceiverType";

        public const string TAG_ShareFilesRcvSelectFromItems = "ItemsFragmentView.ShareFilesSelectReceivers";
        public const string TAG_ShareFilesRcvSelectFromFiles = "FileFragmentView.ShareFilesSelectReceivers";
        public const string TAG_ShareFilesRcvSelectFromVideos = "VideoFragmentView.ShareFilesSelectReceivers";

        /// <summary>
        /// These values follow a Class.Action pattern, which keeps dialog tags from different
        /// screens distinct even when the actions are alike.
        /// </summary>
        public const string TAG_ShowInformDialogTorrentDialog = "TorrentUploadMethodsDialog.ShowInformDialog";
        public const string TAG_VideoFragmentViewDefaultShowInfo = "VideoFragmentView.ShowDefaultInformationDialog";
        public const string TAG_VideoFragmentViewShowUnsupportedPlayer = "VideoFragmentView.ShowUnsupportedPlayerMessage";
        public const string TAG_VideoFragmentViewDownloadSubtitles = "VideoFragmentView.DownloadSubtitles";
        public const string TAG_ConfirmGetUpdate = "MainActivity.ConfirmGetUpdate";

        /// <summary>
        /// Every fragment tag shares the MainActivity. prefix, and each differs only in its final
        /// segment, so one activity can hold them side by side.
        /// </summary>
        public const string TAG_Fragment_FileDetail = "MainActivity.FileDetail";
        public const string TAG_Fragment_VideoDetail = "MainActivity.VideoDetail";
        public const string TAG_Fragment_ItemsView = "MainActivity.ItemsView";
        public const string TAG_Fragment_SettingsView = "MainActivity.SettingView";
        public const string TAG_Fragment_SharingsView = "MainActivity.SharingView";
        public const string TAG_Fragment_MediaDetailItemsView = "MainActivity.MediaDetailItems";
        public const string TAG_Fragment_MediaDetailVideoList = "MainActivity.MediaDetailVideoList";

        /// <summary>
        /// File protocol
        /// </summary>
        public const string URI_SCHEME_File = "file";

        /// <summary>
        /// Web address scheme for non encrypted websites
        /// </summary>
        public const string URI_SCHEME_Http = "http";

        /// <summary>
        /// Web address scheme for encrypted websites
        /// </summary>
        public const string URI_SCHEME_Https = "https";

        /// <summary>
        /// Ftp address. This is the first part of the address before the actual IP.
        /// </summary>
        public const string URI_SCHEME_Ftp = "ftp";

        /// <summary>
        /// A scheme where the content that is being requested is supposedly on a device and another application
        /// can use this scheme to access it.
        /// </summary>
        public const string URI_SCHEME_Content = "content";

        /// <summary>
        /// Address used to show the magnet string
        /// </summary>
        public const string URI_SCHEME_Magnet = "magnet";

        /// <summary>
        /// MIME type for the torrent
        /// </summary>
        public const string MIME_Torrent = "application/x-bittorrent";

        /// <summary>
        /// Request code for Torrent file selection dialog
        /// </summary>
        public const int REQUEST_CODE_OpenTorrentDocument = 1500;

        /// <summary>
        /// Request code for Torrent file selection dialog when the user selection custom
        /// instead of the native one
        /// </summary>
        public const int REQUEST_CODE_OpenTorrentDocumentCustom = 1501;

        /// <summary>
        /// This pair of keys differs only by the Type suffix: one names an item information object,
        /// and the other names its type.
        /// </summary>
        public const string PARCELLABLE_KEY_ItemInfoObj = "ParcelledItemInformationObject";
        public const string PARCELLABLE_KEY_ItemInfoObjType = "ParcelledItemInformationObjectType";

        /// <summary>
        /// These saved-state keys are all distinct. Entries written by different screens can
        /// therefore share one Bundle without overwriting each other.
        /// </summary>
        public const string PARCELLABLE_KEY_MainActivitySelectedFragment = "MainActivity.SelectedFragment";
        public const string PARCELLABLE_KEY_ItemsViewFragmentCurrentDirectory = "ItemsViewFragment.CurrentDirectory";
        public const string PARCELLABLE_KEY_FileViewFragmentCurrentFile = "FileDetailViewFragment.CurrentFile";
        public const string PARCELLABLE_KEY_VideoViewFragmentCurrentFile = "VideoDetailViewFragment.CurrentFile";
        /// <summary>
        /// The value's spelling differs from the name's; a lookup matches the string exactly, so
        /// data stored under it is found only with this exact value.
        /// </summary>
        public const string PARCELLABLE_KEY_MediaDetailsVideoListFragmentCurrentMedia = "MediaDetailsVideoListFragment.CurrnetMediaDetail";
        public const string PARCELLABLE_KEY_ItemsViewFragmentFileSortOption = "ItemsViewFragment.FileSortOption";
        /// <summary>
        /// This value starts with ItemViewFragment rather than ItemsViewFragment like its
        /// neighbours; it is still unique, and it must stay as written to match anything stored
        /// under it.
        /// </summary>
        public const string PARCELLABLE_KEY_ItemsViewFragmentTransferSortOption = "ItemViewFragment.TransferSortOption";
        public const string PARCELLABLE_KEY_ItemsViewFragmentUploadSortOption = "ItemsViewFragment.UploadSortOption";
        public const string PARCELLABLE_KEY_ItemsViewFragmentTrashSortOption = "ItemsViewFragment.TrashSortOption";
        public const string PARCELLABLE_KEY_ItemsViewFragmentCurrentViewType = "ItemsViewFragment.CurrentViewType";
        public const string PARCELLABLE_KEY_ItemsViewFragmentAccountDetails = "ItemsViewFragment.AccountDetails";
        /// <summary>
        /// The Storage and Settings keys extend the AccountDetails key with one more segment, so
        /// the three remain separate entries.
        /// </summary>
        public const string PARCELLABLE_KEY_ItemsViewFragmentAccountDetailsStorage = "ItemsViewFragment.AccountDetails.Storage";
        public const string PARCELLABLE_KEY_ItemsViewFragmentAccountDetailsSettings = "ItemsViewFragment.AccountDetails.Settings";
        public const string PARCELLABLE_KEY_MediaItemsViewFragmentMediaItemSortOption = "MediaItemsViewFragment.MediaSortOption";
        public const string PARCELLABLE_KEY_MediaItemsViewFragmentSelectedMediaTypeTags = "MediaItemsViewFragment.SelectedMediaRTypeTags";
        public const string PARCELLABLE_KEY_MediaItemsViewFragmentRecentsListShown = "MediaItemsViewFragment.RecentsListShown";
        public const string PARCELLABLE_KEY_MediaItemsViewFragmentAllAvailableMediaTypeTags = "MediaItemsViewFragment.AllAvailableMediaTypeTags";
        public const string PARCELLABLE_KEY_MediaItemsViewFragmentWereMediaTypeTagsEverUsed = "MediaItemsViewFragment.WereMediaTypeTagsEverUsed";

        /// <summary>
        /// These MainActivity keys share a prefix with the fragment tags above. Their final
        /// segments differ, so none of them equals a fragment tag.
        /// </summary>
        public const string PARCELLABLE_KEY_MainActivitySearchText = "MainActivity.SearchFilterText";
        public const string PARCELLABLE_KEY_MainActivityCurrentViewType = "MainActivity.CurrentViewType";
        public const string PARCELLABLE_KEY_MainActivityIsSearchEnabled = "MainActivity.IsSearchEnabled";
        public const string PARCELLABLE_KEY_MainActivityIsDrawerOptionsOpen = "MainActivity.IsDrawerOptionsOpen";
        public const string PARCELLABLE_KEY_MainActivityDrawerOptionsState = "MainActivity.DrawerOptionsState";
        public const string PARCELLABLE_KEY_MainActivityStorageDetails = "MainActivity.StorageDetails";
        public const string PARCELLABLE_KEY_MainActivityLoggedInDetails = "MainActivity.LoggedInDetails";
        public const string PARCELLABLE_KEY_MainActivityIsShowingStorageDetails = "MainActivity.IsShowingStorageDetails";

        /// <summary>
        /// Prefix key for the saved file list state.
        /// </summary>
        public const string PARCELLABLE_KEY_MainActivityFileListStatePrefix = "MainActivity.FileListStatePrefix.";

        /// <summary>
        /// These keys belong to the download link dialog. The three PerRequestId values hold
        /// per-request collections, and their values use different wording from their names.
        /// </summary>
        public const string PARCELLABLE_KEY_DownloadLinkDialogTitle = "DownloadLinkDialog.Title";
        public const string PARCELLABLE_KEY_DownloadLinkDialogFilesToDownload = "DownloadLinkDialog.FilesToDownload";
        public const string PARCELLABLE_KEY_DownloadLinkDialogFileDownloadMethod = "DownloadLinkDialog.FileDownloadMethod";
        public const string PARCELLABLE_KEY_DownloadLinkDialogHasStartedRequesting = "DownloadLinkDialog.HasStartedRequesting";
        public const string PARCELLABLE_KEY_DownloadLinkDialogFileNamePerRequestId = "DownloadLinkDialog.FileNamePerFileCollection";
        public const string PARCELLABLE_KEY_DownloadLinkDialogDownloadLinkPerRequestId = "DownloadLinkDialog.DownloadLinkPerFileColletion";
        public const string PARCELLABLE_KEY_DownloadLinkDialogDownloadZipIdPerRequestId = "DownloadLinkDialog.DownloadZipIdPerRequestId";
        
        /// <summary>
        /// This key is kept apart from the other DownloadLinkDialog keys, but it uses the same
        /// prefix and is distinct from them.
        /// </summary>
        public const string PARCELLABLE_KEY_DownloadLinkDialogHasTimerStarted = "DownloadLinkDialog.HasTimerStarted";

        /// <summary>
        /// These keys use the AppLifetimeStaticValues. prefix. The skip-duration key's name gives
        /// the unit as milliseconds.
        /// </summary>
        public const string PARCELLABLE_KEY_AppLifetimeStaticValuesUseTabletLayout = "AppLifetimeStaticValues.UseTabletLayout";
        public const string PARCELLABLE_KEY_AppLifetimeStaticValuesChromecastSkipDurationInMs = "AppLifetimeStaticValues.ChromecastSkipDurationInMs";

        /// <summary>
        /// This preference key names where the OAuth token is kept. If the value changes, a token
        /// saved under the old key is no longer reachable.
        /// </summary>
        public const string PREF_KEY_OAuthToken = "Client.for.Put.Io.OAuth.Token";

        /// <summary>
        /// Google Cast custom message namespaces must begin with urn:x-cast:, as this one does.
        /// Sender and receiver must use the identical string, or messages will not match.
        /// </summary>
        public const string CAST_Namespace = "urn:x-cast:putio.client.android";

        /// <summary>
        /// The user-facing messages below are plain English constants rather than localized
        /// resources, so they appear in English whatever the device language.
        /// </summary>
        public const string STRING_MoveToTrashDisabledMessage = "Please enable the 'Move deleted files to trash' option (Put.io Website > Settings) to access this page.";
        /// <summary>
        /// These two messages share their first sentence. The first covers a default player set to
        /// some other app, and the second covers no default player at all.
        /// </summary>
        public const string STRING_SubtitleUnsupportedPlayerMessage = "Currently the only player that lets us embed subtitle data and the video position, is the 'MX Player'. The default player you have set is something else. You can choose to continue with this player, but you will not see any subtitles or continue where you left off.";
        public const string STRING_SubtitleNoPlayerSetMessage = "Currently the only player that lets us embed subtitle data and the video position, is the 'MX Player'. Please be aware that if you continue with any other player, you won't see any subtitles or continue where you left off.";

        /// <summary>
        /// This message explains that without the storage permission the app can neither upload nor
        /// download files.
        /// </summary>
        public const string STRING_NoStoragePermissionMessage = "Looks like the app doesn't have access to your internal storage. Without this permission, the app cannot upload or download files.";
        /// <summary>
        /// This message covers an empty friend list and points to one-at-a-time sharing of videos
        /// instead.
        /// </summary>
        public const string STRING_NoFriendsToShare = "Looks like you don't have any friends on Put.io yet. You can share videos, one at a time with anyone, though.";
        
        /// <summary>
        /// The three codes are consecutive and distinct from each other and from 1500 and 1501, so
        /// no two request codes in this class share a value.
        /// </summary>
        public const int CODE_GrantStoragePermissionsRequestCode = 45601;
        public const int CODE_PlayUsingVideoPlayer = 45602;
        public const int CODE_RequestStorageAccessPermission = 45603;

        /// <summary>
        /// Each of these preference keys holds a version name for one schema part. Some values use
        /// a database_schema. prefix and others use database.schema.; lookups compare exact
        /// strings, so each must stay as written.
        /// </summary>
        public const string TAG_Preferences_database_schema_file_version_name = "database_schema.file.version_name";
        public const string TAG_Preferences_database_schema_video_version_name = "database_schema.video.version_name";
        public const string TAG_Preferences_database_schema_audio_version_name = "database_schema.audio_file.version_name";
        public const string TAG_Preferences_database_schema_archive_version_name = "database_schema.archive.version_name";
        public const string TAG_Preferences_database_schema_directory_version_name = "database_schema.directory.version_name";
        public const string TAG_Preferences_database_schema_media_details_version_name = "database_schema.media_details.version_name";
        public const string TAG_Preferences_database_schema_file_name_to_media_details_version_name = "database.schema.file_name_to_media_details.version_name";
        public const string TAG_Preferences_database_schema_file_ids_in_media_details_version_name = "database.schema.file_ids_in_media_details.version_name";
        public const string TAG_Preferences_database_schema_recent_media_items_version_name = "database.schema.recent_media_items.version_name";
        public const string TAG_Preferences_database_schema_downloads_version_name = "database.schema.downloads.version_name";
        /// <summary>
        /// This preference key holds the last time an update was reported.
        /// </summary>
        public const string TAG_Preferences_last_update_informed_time = "application.update_service.last_update_informed_time";

        /// <summary>
        /// This key is used for a custom media item id inside movie metadata.
        /// </summary>
        public const string TAG_MovieMetaData_CustomMediaItemId = "movie_meta_data.custom_media_item_id";

        /// <summary>
        /// Each list type (files, transfers, uploads, trash and media details) has its own
        /// sort-option key, so a choice made for one list never replaces another's.
        /// </summary>
        public const string TAG_SortOptionFile = "SelectedSortOption.FileSort";
        public const string TAG_SortOptionTransfer = "SelectedSortOption.TransferSort";
        public const string TAG_SortOptionUploads = "SelectedSortOption.UploadSort";
        public const string TAG_SortOptionTrash = "SelectedSortOption.TrashSort";
        public const string TAG_SortOptionMediaDetails = "SelectedSortOption.MediaDetails";
        /// <summary>
        /// This value uses the SearchResults. prefix rather than SelectedSortOption., so it cannot
        /// collide with the sort keys above it.
        /// </summary>
        public const string TAG_SearchResultsFiles = "SearchResults.Files";

        /// <summary>
        /// This folder name contains spaces and a period. Code that builds a path from it must keep
        /// it as one path segment.
        /// </summary>
        public const string AppDownloadsFolderName = "Client for Put.io";
    }
}
