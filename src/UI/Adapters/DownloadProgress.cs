/*
 * Pairs a DownloadDetails with a selection flag for list rows. Progress and the hash code come
 * from the details, while Equals is true only for the same instance, since no == operator is
 * declared here.
 */
using xdm;

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{
    public class DownloadProgress
    {
        public          bool             IsSelected;
        public readonly DownloadDetails Details;

        public DownloadProgress(DownloadDetails details)
        {
            Details      = details;
            IsSelected = false;
        }

        public DownloadProgress(DownloadDetails details, long downloadSize, long totalSize)
        {
            Details      = details;
            IsSelected = false;
        }

        /// <summary>
        /// Merges the other item's details into this item's Details object; IsSelected is left
        /// unchanged.
        /// </summary>
        public void Update(DownloadProgress progress)
        {
            Details.Update(progress.Details);
        }

        public int GetProgress()
        {
            return (int) Details.CurrentProgress.GetProgress();
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return Details.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is DownloadProgress item  && (this == item);
        }
    }
}
