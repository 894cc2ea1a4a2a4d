/*
 * Lists the outcomes of a remote action: success, or one of four failure kinds.
 */
namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    public enum RemoteActionStatus
    {
        PermissionDenied = 0,
        ResourceNotFound = 1,
        Success = 2,
        BadRequest = 3,
        Failed = 4,
    }
}
