using System;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Console = System.Console;

namespace Put.Io.Client.Android.Code.Classes.UI.Dialogs
{
    /// <summary>
    /// One request for a direct download link, keyed by DownloadRequestId so several requests can
    /// share one Bundle.
    /// </summary>
    public class DownloadLinkRequest
    {
        #region Constructor(s)....
        /// <summary>
        /// Takes a new id from the shared counter; use the other constructor to rebuild a request
        /// with a known id after restore.
        /// </summary>
        public DownloadLinkRequest()
        {
            DownloadRequestId = Utilities.Utilities.GetNextRequestId();
        }

        public DownloadLinkRequest(long requestId)
        {
            DownloadRequestId = requestId;
        }
        #endregion

        #region Field(s)....

        /// <summary>
        /// Part of every bundle key, so a restored request must be built with the same id it was
        /// saved with.
        /// </summary>
        public readonly long DownloadRequestId = -1;

        /// <summary>
        /// Filename of the selected file collection item
        /// </summary>
        public string FileName;

        /// <summary>
        /// Zip download id of the selected collections only if they are archived, otherwise null
        /// </summary>
        public long? ZipId;

        /// <summary>
        /// The direct download link for a specific file collection, and of a zip download as well
        /// </summary>
        public string DownloadLink;

        /// <summary>
        /// Contains the Row Object representation of this row (note: could be null)
        /// </summary>
        public DownloadLinkStatusRow RowObj;

        #endregion

        #region Function(s) - Serialization....

        /// <summary>
        /// Serializes the current download link request to a bundle object to be used for storing or restoring the state of the object
        /// </summary>
        /// <param name="bundle">Container for bundle values</param>
        public void PutToBundle(Bundle bundle)
        {
            // save the file name
            if (FileName != null && bundle != null)
                bundle.PutString(string.Format("{0}.{1}", "DownloadLinkDialog.FileNamePerFileCollection", DownloadRequestId), FileName);

            // save the zip download's id
            if (ZipId.HasValue && bundle != null)
                bundle.PutLong(string.Format("{0}.{1}", "DownloadLinkDialog.DownloadZipIdPerRequestId", DownloadRequestId), ZipId ?? long.MaxValue);

            // The key spelling must stay identical to the one read in RestoreFromBundle.
            if (DownloadLink != null && bundle != null)
                bundle.PutString(string.Format("{0}.{1}", "DownloadLinkDialog.DownloadLinkPerFileColletion", DownloadRequestId), DownloadLink);
        }

        /// <summary>
        /// Restores the current download link request's state from a Bundle object
        /// </summary>
        /// <param name="bundle">Container for bundle values (can't be null)</param>
        public void RestoreFromBundle(Bundle bundle)
        {
            // restore the file name
            if (bundle.ContainsKey(string.Format("{0}.{1}", "DownloadLinkDialog.FileNamePerFileCollection", DownloadRequestId)))
                FileName = bundle.GetString(string.Format("{0}.{1}", "DownloadLinkDialog.FileNamePerFileCollection", DownloadRequestId));

            // restore the zip download's id
            if (bundle.ContainsKey(string.Format("{0}.{1}", "DownloadLinkDialog.DownloadZipIdPerRequestId", DownloadRequestId)))
                ZipId = bundle.GetLong(string.Format("{0}.{1}", "DownloadLinkDialog.DownloadZipIdPerRequestId", DownloadRequestId));

            // Same key text as in PutToBundle; changing either side loses the link on restore.
            if (bundle.ContainsKey(string.Format("{0}.{1}", "DownloadLinkDialog.DownloadLinkPerFileColletion", DownloadRequestId)))
                DownloadLink = bundle.GetString(string.Format("{0}.{1}", "DownloadLinkDialog.DownloadLinkPerFileColletion", DownloadRequestId));

        }

        #endregion

    }

    /// <summary>
    /// Contains a UI row with the file information and its download status
    /// </summary>
    public class DownloadLinkStatusRow
    {
        #region Constructor(s)....

        /// <summary>
        /// The row must contain all five child views; the ids are looked up once here.
        /// </summary>
        public DownloadLinkStatusRow(TableRow containerRow)
        {
            ContainerRow = containerRow;

            // create the UI control objects
            ImgFileTypeIcon = ContainerRow.FindViewById<ImageView>(Resource.Id.imgFileTypeIcon);
            LblDownloadName = ContainerRow.FindViewById<TextView>(Resource.Id.lblDownloadName);
            LblDownloadLink = ContainerRow.FindViewById<TextView>(Resource.Id.lblDownloadLink);
            PrgDownloadStatus = ContainerRow.FindViewById<ProgressBar>(Resource.Id.prgDownloadStatus);
            ImgCopyToClipboard = ContainerRow.FindViewById<ImageView>(Resource.Id.imgCopyLink);

            // The link to copy is read from the image's Tag, so the Tag must hold the link string
            // once it is known.
            ImgCopyToClipboard.Click += delegate(object sender, EventArgs e)
            {
                // determine if the link is loaded
                ImageView senderImg = sender as ImageView;
                // A null Tag means the link has not arrived yet, so the user is asked to wait.
                if ((senderImg?.Tag ?? null) == null)
                {
                    Utilities.Utilities.ShowToast(senderImg.Context, "Please wait while we find out the download link.", ToastLength.Long);
                    return;
                }

                // place the link into the clipboard
                var clipboard = (ClipboardManager)senderImg.Context.GetSystemService(Context.ClipboardService);
                // The label is shown by the system only as a description of the clip.
                var clip = ClipData.NewPlainText("Put.io Download Links", (string)senderImg.Tag);
                clipboard.PrimaryClip = clip;

                // inform the user about the link's state
                Utilities.Utilities.ShowToast(senderImg.Context, "The download link was copied to the clipboard successfully !", ToastLength.Long);
            };

        }
        #endregion

        #region Field(s)....

        /// <summary>
        /// The table row that holds the controls of this row
        /// </summary>
        public readonly TableRow ContainerRow = null;

        /// <summary>
        /// Display the file type's icon
        /// </summary>
        public ImageView ImgFileTypeIcon = null;
        /// <summary>
        /// The text for the name of the file
        /// </summary>
        public TextView LblDownloadName = null;

        /// <summary>
        /// Contains the all direct-download link for this download collection item.
        /// </summary>
        public readonly TextView LblDownloadLink = null;

        /// <summary>
        /// The progress status for the download of the file
        /// </summary>
        public readonly ProgressBar PrgDownloadStatus = null;

        /// <summary>
        /// Copy the link into the clipboard so that it can be used by other applications
        /// </summary>
        public readonly ImageView ImgCopyToClipboard = null;

        #endregion

    }
}
