namespace Put.Io.Client.Android
{
    /// <summary>
    /// The drawer states define what items will be displayed in the navigation drawer
    /// when invoked by the user under a situation where the state is persisted.
    /// </summary>
    public enum DrawerState
    {
        NormalFileView,
        NormalTransferView,
        NormalUploadView,
        NormalDownloadsView,
        NormalTrashView,

        /// <summary>
        /// This is the file view while a search is active; it is kept separate from NormalFileView
        /// so the drawer can show search-specific items.
        /// </summary>
        NormalFileViewSearching,

        /// <summary>
        /// The ForOne states apply when exactly one item is selected, and the plain Selection
        /// states below apply to a multi-item selection; the values are persisted, so reordering
        /// them changes the meaning of stored states.
        /// </summary>
        FileSelectionForOne,
        FileSelectionForArchive,
        TransferSelectionForOne,
        UploadSelectionForOne,
        DownloadSelectionForOne,
        OngoingDownloadSelectionForOne,
        StoppedDownloadSelectionForOne,
        TrashSelectionForOne,

        FileSelection,
        TransferSelection,
        UploadSelection,
        DownloadSelection,
        OngoingDownloadSelection,
        StoppedDownloadSelection,
        TrashSelection,

        Unknown
    }
}
