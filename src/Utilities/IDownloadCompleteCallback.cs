/*
 * Declares a single no-argument callback for being told that downloads have finished.
 */
namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    public interface IDownloadCompleteCallback
    {
        void OnDownloadsCompleted();
    }
}
