using System;
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Widget;

using Java.IO;

using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;

using xdm;

namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    /// <summary>
    /// Class that helps in asking for permission and have the downloading work done.
    /// </summary>
    class DownloadHelper
    {
        #region Variables & Constants

        /// <summary>
        /// Request codes start at 1 and rise by one per queued download, so each pending permission
        /// request maps to exactly one entry; the counter is not thread-safe and resets when the
        /// process restarts.
        /// </summary>
        static private int _requestCode = 1;
        /// <summary>
        /// Holds download details only between asking for storage permission and receiving the
        /// result; an entry is removed as soon as its result arrives.
        /// </summary>
        static readonly Dictionary<int, DownloadInformation> DownloadInformationPerRequestId = new Dictionary<int, DownloadInformation>();

        #region Inner Classes

        /// <summary>
        /// Class that stores all the information needed to successfuly (and if asked for permissions, only temporarily because we MUST be killed) move the download of a file forward.
        /// </summary>
        class DownloadInformation
        {
            public string[] DownloadLinks;
            public string[] DownloadFileNames;
            public string[] MimeTypes;
            public InformDialog InformationDialog;
            /// <summary>
            /// A fragment, despite the field name; its Activity is looked up again when the
            /// download is resumed.
            /// </summary>
            public Fragment Activity;
            public string ParentDirectory;
            public bool ShouldOpenAfterDownloading;
        }

        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets us a new request code.
        /// </summary>
        /// <returns></returns>
        private static int GetRequestCode()
        {
            // Returns the current value and then advances, so the first caller gets 1, the next 2,
            // and so on.
            var requestCode = _requestCode;
            _requestCode += 1;

            return requestCode;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds the specified download information to the information queue, returns a request code usable with the "OnRequestPermissionsResult" method.
        /// </summary>
        /// <param name="fragment">The fragment.</param>
        /// <param name="infoDialog">The information dialog.</param>
        /// <param name="downloadLink">The download link.</param>
        /// <param name="downloadFileName">Name of the download.</param>
        /// <param name="mimeType">Type of the MIME.</param>
        /// <param name="parentDirectory">The parent directory.</param>
        /// <param name="shouldOpenAfterDownload">Should we open after download?</param>
        public static int AddDownloadInformation(Fragment fragment, InformDialog infoDialog, string downloadLink, string downloadFileName, string mimeType, string parentDirectory = null, bool shouldOpenAfterDownload = false)
        {
            // Wraps the single download in one-element arrays so both overloads share one queue
            // entry format.
            return AddDownloadInformation(fragment, infoDialog, new[] { downloadLink }, new[] { downloadFileName }, new[] { mimeType }, parentDirectory, shouldOpenAfterDownload);
        }

        /// <summary>
        /// Adds the specified download information to the information queue, returns a request code usable with the "OnRequestPermissionsResult" method.
        /// </summary>
        /// <param name="fragment">The fragment.</param>
        /// <param name="infoDialog">The information dialog.</param>
        /// <param name="downloadLinks">The download links.</param>
        /// <param name="downloadFileNames">The download file names.</param>
        /// <param name="mimeTypes">The type of the MIME.</param>
        /// <param name="parentDirectory">The parent directory.</param>
        /// <param name="shouldOpenAfterDownload">Should we open after download?</param>
        public static int AddDownloadInformation(Fragment fragment, InformDialog infoDialog, string[] downloadLinks, string[] downloadFileNames, string[] mimeTypes, string parentDirectory = null, bool shouldOpenAfterDownload = false)
        {
            // Codes come from the shared counter, so Add never meets a duplicate key unless the
            // counter wraps past int.MaxValue.
            var requestCode = GetRequestCode();
            var info = new DownloadInformation()
            {
                Activity = fragment,
                InformationDialog = infoDialog,
                DownloadLinks = downloadLinks,
                DownloadFileNames = downloadFileNames,
                MimeTypes = mimeTypes,
                ParentDirectory = parentDirectory,
                ShouldOpenAfterDownloading = shouldOpenAfterDownload
            };

            // The caller must pass the returned code to RequestPermissions, otherwise
            // OnRequestPermissionsResult can never find this entry.
            DownloadInformationPerRequestId.Add(requestCode, info);
            return requestCode;
        }

        /// <summary>
        /// Checks whether or not we have access to the given folder, creating it if it doesn't exist yet.
        /// </summary>
        /// <param name="directoryPath">The directory path.</param>
        /// <returns></returns>
        private static bool HasAccessToDirectory(string directoryPath)
        {

            // A missing folder is created here, and the result of that creation is returned
            // without the mount-state check below.
            var directory = new Java.IO.File(directoryPath);
            if (!directory.Exists())
            {
                try
                {
                    // Mkdir creates only the last path segment, so this fails when a parent folder
                    // is also missing.
                    return directory.Mkdir();
                }
                catch (System.Exception)
                {
                    return false;
                }
            }

            try
            {
                // Any storage state other than mounted read-write counts as no access; errors from
                // this query are ignored and access is assumed.
                var state = global::Android.OS.Environment.GetExternalStorageState(directory);

                if (state != global::Android.OS.Environment.MediaMounted || state == global::Android.OS.Environment.MediaMountedReadOnly)
                {
                    return false;
                }
            }
            catch (System.Exception)
            {
                //weird stuff, ignore it
            }

            return true;
        }

        /// <summary>
        /// Triggers the actual download intent legacy requesting if necessary.
        /// </summary>
        /// <param name="fragment">The activity.</param>
        /// <param name="infoDialog">The information dialog.</param>
        /// <param name="downloadLink">The download link.</param>
        /// <param name="fileNameWithExtension">The filename.</param>
        /// <param name="mimeType">Type of the MIME.</param>
        /// <param name="innerParentDirectory">The parent directory.</param>
        /// <param name="shouldOpenAfterDownload">Should we open after download?</param>
        public static void TriggerDownloadIntent(Fragment fragment, InformDialog infoDialog, string downloadLink, string fileNameWithExtension, string mimeType, string innerParentDirectory = null, bool shouldOpenAfterDownload = false)
        {
            // Wraps the single download in one-element arrays and hands it to the array overload.
            TriggerDownloadIntent(fragment, infoDialog, new[] { downloadLink }, new[] { fileNameWithExtension }, new[] { mimeType }, innerParentDirectory, shouldOpenAfterDownload);
        }

        /// <summary>
        /// Triggers the actual download intent legacy requesting if necessary.
        /// </summary>
        /// <param name="fragment">The activity.</param>
        /// <param name="infoDialog">The information dialog.</param>
        /// <param name="downloadLinks">The download links.</param>
        /// <param name="fileNameWithExtensions">The filenames.</param>
        /// <param name="mimeTypes">Type of the MIMEs.</param>
        /// <param name="innerParentDirectory">The parent directory.</param>
        /// <param name="shouldOpenAfterDownload">Should we open after download?</param>
        public static void TriggerDownloadIntent(Fragment fragment, InformDialog infoDialog, string[] downloadLinks, string[] fileNameWithExtensions, string[] mimeTypes, string innerParentDirectory = null, bool shouldOpenAfterDownload = false)
        {
            // Read before the try block so every catch branch can show the dialog through this
            // activity.
            var activity = fragment.Activity;

            try
            {
                // Only links and names are compared; mimeTypes is indexed by the same position in
                // the loop, so a shorter mimeTypes array throws there and lands in the general
                // catch.
                if (downloadLinks.Length != fileNameWithExtensions.Length)
                {
                    throw new Java.Lang.IllegalArgumentException("The list of download links and the list of file names should be equal.");
                }
                var baseDownloadDirectory = ApplicationSettings.GetInstance().DownloadLocation;
                // Removable storage bypasses the system download manager and the permission check,
                // and queues each file on the built-in download manager instead.
                if (StorageUtils.IsInRemovableStorage(baseDownloadDirectory))
                {
                    // Makes sure a separator comes before the app folder name, e.g. "/storage/X"
                    // becomes "/storage/X/Client for Put.io".
                    if (!baseDownloadDirectory.EndsWith("/"))
                    {
                        baseDownloadDirectory += "/";
                    }

                    baseDownloadDirectory += "Client for Put.io";

                    if (!string.IsNullOrWhiteSpace(innerParentDirectory))
                    {
                        baseDownloadDirectory += "/" + innerParentDirectory;
                    }

                    for (var index = 0; index < downloadLinks.Length; index++)
                    {
                        var downloadLink = downloadLinks[index];
                        var fileNameWithExtension = fileNameWithExtensions[index];
                        var mimeType = mimeTypes[index];
                        var taskId = xdm.DownloadManager.Instance.Download(downloadLink, baseDownloadDirectory, fileNameWithExtension, mimeType);
                        if (shouldOpenAfterDownload)
                        {
                            // Task ids from the built-in manager are registered separately from
                            // system download ids, so the two kinds of id are never mixed.
                            DownloadCompleteListener.ExpectDownloadViaTheInternalDownloadManager(taskId);
                        }
                    }
                    Utilities.ShowToast(activity.ApplicationContext, "We queued the download requests. Please visit the downloads tab to check the progress.", ToastLength.Long);
                }
                else
                {
                    var packageManager = activity.PackageManager;
                    var downloadProviderStatus = packageManager.GetApplicationEnabledSetting("com.android.providers.downloads");
                    // The download provider package can be disabled by the user; enqueuing would
                    // then fail, so the user is told before any request is made.
                    if (downloadProviderStatus == ComponentEnabledState.Disabled || downloadProviderStatus == ComponentEnabledState.DisabledUntilUsed || downloadProviderStatus == ComponentEnabledState.DisabledUser)
                    {
                        infoDialog.SetMessage("Looks like the android download manager is disabled on this device. Please enable it and try again.");
                        infoDialog.Show(activity.SupportFragmentManager, "ShowInfoDialog");
                        return;
                    }
                    var context = activity.ApplicationContext;
                    // Without write permission the download is parked under a new request code and
                    // resumed by OnRequestPermissionsResult once the permission is granted.
                    if (Utilities.CheckAndGrantPermission(context, global::Android.Manifest.Permission.WriteExternalStorage))
                    {
                        var downloadManager = (global::Android.App.DownloadManager)activity.GetSystemService(Context.DownloadService);

                        // Either helper can return null, and a null directory here makes the File
                        // constructor below fall back to a path made of the file name only.
                        var downloadDirectory = string.IsNullOrWhiteSpace(innerParentDirectory) ? GetApplicationDownloadDirectory(context) : GetInnerDirectoryWithinApplicationDownloadDirectory(context, innerParentDirectory);

                        for (var index = 0; index < downloadLinks.Length; index++)
                        {
                            var downloadLink = downloadLinks[index];
                            var fileNameWithExtension = fileNameWithExtensions[index];

                            var uri = global::Android.Net.Uri.Parse(downloadLink);
                            var downloadRequest = new global::Android.App.DownloadManager.Request(uri);

                            var downloadFile = new Java.IO.File(downloadDirectory, fileNameWithExtension);
                            // The system manager writes to this file URI, which is why write
                            // permission is needed first.
                            var downloadUri = global::Android.Net.Uri.FromFile(downloadFile);

                            downloadRequest.SetDestinationUri(downloadUri);
                            downloadRequest.SetNotificationVisibility(global::Android.App.DownloadVisibility.VisibleNotifyCompleted);

                            //this allows us to open the files once they are permitted by this device for their respective media content.
                            if ((int)Build.VERSION.SdkInt < 29)
                            {
                                // AllowScanningByMediaScanner is deprecated from API 29, so it is
                                // only called below that level.
                                downloadRequest.AllowScanningByMediaScanner();
                            }

                            var downloadId = downloadManager.Enqueue(downloadRequest);
                            if (shouldOpenAfterDownload)
                            {
                                DownloadCompleteListener.ExpectDownload(downloadId);
                            }
                        }
                    }
                    else
                    {
                        Utilities.ShowToast(activity.ApplicationContext, "The application needs write permission for this file to be downloaded.", ToastLength.Long);

                        var requestCode = AddDownloadInformation(fragment, infoDialog, downloadLinks, fileNameWithExtensions, mimeTypes, innerParentDirectory, shouldOpenAfterDownload);
                        // The fragment, not the activity, makes the request, so the result arrives
                        // in the fragment's OnRequestPermissionsResult.
                        fragment.RequestPermissions(new[] { global::Android.Manifest.Permission.WriteExternalStorage }, requestCode);
                    }
                }
            }
            catch (ActivityNotFoundException)
            {
                infoDialog.SetMessage("Strange... it looks like you do not have a download manager installed.");
                infoDialog.Show(activity.SupportFragmentManager, "ShowInfoDialog");
            }
            catch (Java.Lang.SecurityException)
            {
                // The message names the configured location even when the failing path was the
                // default fallback.
                infoDialog.SetMessage("Looks like we don't have access to the '" + ApplicationSettings.GetInstance().DownloadLocation + "' directory. Please select a different directory instead.");
                infoDialog.Show(activity.SupportFragmentManager, "ShowInfoDialog");
            }
            catch (System.Exception)
            {
                infoDialog.SetMessage("Due to some reason we were not able to queue your download request.");
                infoDialog.Show(activity.SupportFragmentManager, "ShowInfoDialog");
            }
        }

        /// <summary>
        /// Gets the application download directory.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        public static Java.IO.File GetApplicationDownloadDirectory(Context context)
        {
            try
            {
                var basePath = ApplicationSettings.GetInstance().DownloadLocation;

                if (string.IsNullOrWhiteSpace(basePath))
                {
                    // Falls back to the absolute path of the public downloads folder.
                    basePath = global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryDownloads).AbsolutePath;
                }
                else if (!HasAccessToDirectory(basePath))
                {
                    Utilities.ShowToast(context, "The download directory you have chosen either doesn't exist or the app doesn't have access to it. Using the default download directory.", ToastLength.Long);
                    basePath = global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryDownloads).AbsolutePath;
                }

                var downloadDir = new Java.IO.File(basePath, "Client for Put.io");

                if (!downloadDir.Exists())
                {
                    // The result of Mkdir is not checked; a failed creation still returns the File
                    // object.
                    downloadDir.Mkdir();
                }
                else if (!downloadDir.IsDirectory)
                {
                    // A plain file with the folder's name is deleted so the folder can take its
                    // place.
                    downloadDir.Delete();
                    downloadDir.Mkdir();
                }

                return downloadDir;
            }
            catch
            {
                //das ist strange, yo! ignore
            }
            // Null means the folder could not be prepared; callers have to handle it.
            return null;
        }

        /// <summary>
        /// Gets the inner directory within application download directory.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="innerDirectoryRelativePath">The inner directory relative path.</param>
        /// <returns></returns>
        public static Java.IO.File GetInnerDirectoryWithinApplicationDownloadDirectory(Context context, string innerDirectoryRelativePath)
        {
            try
            {
                // Null from the outer lookup is passed on, so there is no inner folder without the
                // app folder.
                var outerDownloadDirectory = GetApplicationDownloadDirectory(context);
                if (outerDownloadDirectory == null)
                {
                    return null;
                }

                var innerDownloadDir = new Java.IO.File(outerDownloadDirectory, innerDirectoryRelativePath);

                if (!innerDownloadDir.Exists())
                {
                    // Mkdirs creates every missing level, so a relative path such as "a/b" works
                    // here.
                    innerDownloadDir.Mkdirs();
                }
                else if (!innerDownloadDir.IsDirectory)
                {
                    innerDownloadDir.Delete();
                    innerDownloadDir.Mkdirs();
                }

                return innerDownloadDir;
            }
            catch
            {
                //das ist strange, yo! ignore
            }

            return null;
        }

        /// <summary>
        /// Processes the results of the permission request.
        /// </summary>
        /// <param name="requestCode">The request code.</param>
        /// <param name="permissions">The permissions.</param>
        /// <param name="grantResults">The grant results.</param>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            DownloadInformation info;
            if (!DownloadInformationPerRequestId.TryGetValue(requestCode, out info) || info == null)
            {
                return; //no download process info with the request code.
            }

            // Removed before any check so a denied or malformed result never leaves a stale entry
            // behind.
            DownloadInformationPerRequestId.Remove(requestCode);

            var permissionsList = permissions?.ToList();
            var resultsList = grantResults?.ToList();
            // Checks only that write permission was among the requested ones; whether it was
            // granted is read from grantResults below.
            var hasDownloadPermission = permissionsList != null && resultsList != null && resultsList.Any() && permissionsList.Any(i => i == global::Android.Manifest.Permission.WriteExternalStorage);

            if (!hasDownloadPermission)
            {
                return;
            }

            // Finds the index so the matching grant result is read, because permissions and
            // grantResults are parallel arrays.
            var permissionIndex = Array.FindIndex(permissions, i => i == global::Android.Manifest.Permission.WriteExternalStorage);
            if (permissionIndex == -1)
            {
                return; //strange...
            }

            var permissionResult = grantResults[permissionIndex];
            if (permissionResult != Permission.Granted)
            {
                return;
            }

            // Runs the whole flow again, and if permission is still missing it queues another
            // request under a new code.
            TriggerDownloadIntent(info.Activity, info.InformationDialog, info.DownloadLinks, info.DownloadFileNames, info.MimeTypes, info.ParentDirectory, info.ShouldOpenAfterDownloading);
        }

        #endregion
    }
}
