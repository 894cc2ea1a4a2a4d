/*
 * Enumerations for file kinds, folder kinds, invitation replies and share results used by the
 * entities.
 */
namespace Put.Io.Client.Android.Code.Classes.Entities
{
    public enum FileType
    {
        File,
        Folder,
        Audio,
        Video,
        Archive,
        Image,
        Pdf,
        Text,
        /// <summary>
        /// File parsing throws an exception when file_type converts to this value.
        /// </summary>
        Unknown
    }

    public enum FolderType
    {
        Regular,
        SharedRoot,
        Unknown
    }

    public enum InvitationReplyType
    {
        Accepted,
        Denied
    }

    public enum FileShareActionStatus
    {
        Success,
        Failed,
        MaxSharingLimitReached
    }
}
