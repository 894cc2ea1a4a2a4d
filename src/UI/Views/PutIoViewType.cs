/*
 * Lists the kinds of view, from File to Settings, plus Unknown.
 */
namespace Put.Io.Client.Android.Code.Classes.UI.Views
{
    public enum PutIoViewType
    {
        File,
        Transfers,
        Uploads,
        Downloads,
        Shares,
        Trash,
        Media,
        Settings,

        Unknown
    }
}
