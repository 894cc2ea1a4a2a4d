/*
 * Drives the app end to end through a LauncherSession, which takes text commands (tap, row,
 * longrow, back) and returns the screen, toasts, notifications and intents as text that the tests
 * search. Each download test signs in, picks rows in the file list and checks the file that lands
 * under the session's device folder against the bytes the server serves. Other tests break the
 * path on purpose: a garbled response, a removed card, files deleted on the server. The last test
 * calls the static DownloadCompleteListener directly, so it empties the listener first and removes
 * its callback afterwards.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Xunit;

namespace Put.Io.Client.Android.Tests
{
    /// <summary>
    /// The download jobs as a user runs them: a file, a zip, the download links and the Downloads
    /// list, then the failures and refusals they rest on.
    /// </summary>
    public class DownloadJobsTests
    {
        /// <summary>
        /// The tree URI handed back when the app asks for the 1A2B-3C4D volume, so the grant
        /// matches the card folder that the SD card test creates.
        /// </summary>
        private const string SdCardTree = "content://com.android.externalstorage.documents/tree/1A2B-3C4D%3A";
        /// <summary>
        /// A single shared client fetches the archive link; it is static so the tests do not each
        /// make a new one.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();

        [Fact]
        public void DownloadsAFileWithTheSystemDownloadManagerAndOpensIt()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            phone.Send("row recyclerViewFiles 3");
            // Row 3 is the file with id 40, welcome.txt; the download goes through the system
            // download manager, so completion shows as a system notification.
            var screen = phone.Send("tap btn_downloadAndOpen");
            screen += phone.Until("Would you like to open this file ?");
            // The screens from the tap and from the wait are joined, since the notification may
            // show up in either one.
            Assert.Contains("notification: welcome.txt: Download complete.", screen);

            var file = Path.Combine(phone.Device, "storage/emulated/0/Download/Client for Put.io/welcome.txt");
            // The saved file must match the server's bytes for file 40 exactly, which proves the
            // whole file was written to the default public folder.
            Assert.Equal(phone.GetBytes("files/40/download"), File.ReadAllBytes(file));

            screen = phone.Send("tap YES");
            Assert.Contains("intent: action=android.intent.action.VIEW data=" + global::Android.Net.Uri.FromFile(new Java.IO.File(file)) + " type=text/plain", screen);
        }

        [Fact]
        public void ZipsAFolderOnTheServerAndDownloadsTheArchive()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            // A long press selects row 2, the Documents folder, so the action button offers
            // actions on the selection instead of opening it.
            phone.Send("longrow recyclerViewFiles 2");
            phone.Send("tap fabMain");
            var screen = phone.Send("tap Download File");
            Assert.Contains("toast: We asked Put.io to create an archive for you.", screen);
            phone.Until("notification: Documents.zip: Download complete.");

            using var zip = ZipFile.OpenRead(Path.Combine(phone.Device, "storage/emulated/0/Download/Client for Put.io/Documents.zip"));
            // Entries are sorted before the comparison because the archive's entry order is not
            // fixed.
            Assert.Equal(new[] { "Documents/notes.txt", "Documents/photos-and-notes.zip" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));

            // Once more, with the folder still selected: a network's sign-in page comes back instead of the new archive's id.
            phone.Garbled = "/v2/zips/create";
            phone.Send("tap fabMain");
            // The app cannot read an archive id from the garbled reply, so it shows the archive
            // failure toast and starts no download.
            Assert.Contains("toast: Oops... something happened while we were trying to create an archive.", phone.Send("tap Download File"));
        }

        [Fact]
        public void ShowsTheLinkOfASingleArchiveOnceTheServerHasZippedIt()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            phone.Send("longrow recyclerViewFiles 3");
            phone.Send("longrow recyclerViewFiles 1");
            phone.Send("tap fabMain");
            phone.Send("tap Download Link(s)");
            var screen = phone.Send("tap OKAY");
            Assert.Contains("== Dialog: DownloadLinksDialog", screen);
            // Selecting two items makes the server build one archive whose name joins both names.
            Assert.Contains("lblDownloadName TextView \"Movies,welcome.txt.zip\"", screen);

            // The link row appears only once the server has finished the archive, so the test
            // waits for it.
            screen = phone.Until("lblDownloadLink TextView");
            var link = Regex.Match(screen, "lblDownloadLink TextView \"([^\"]+)\"").Groups[1].Value;
            // The link is fetched over HTTP and unpacked in memory; the folder shows up as a
            // Movies/ path inside it.
            using (var zip = new ZipArchive(new MemoryStream(Http.GetByteArrayAsync(link).GetAwaiter().GetResult())))
            {
                Assert.Contains("welcome.txt", zip.Entries.Select(e => e.FullName));
                Assert.Contains("Movies/Sintel (2010).mp4", zip.Entries.Select(e => e.FullName));
            }

            screen = phone.Send("tap btnCopyAllDownloadLinksToClipboard");
            Assert.Contains("toast: The download links were copied to the clipboard successfully !", screen);
            // With only one link, the clipboard holds that link and one newline.
            Assert.Contains("clipboard: " + link + "\n", screen);
        }

        [Fact]
        public void ListsAnSdCardDownloadThatIsStoppedResumedOpenedAndCleared()
        {
            using var phone = new LauncherSession();
            // Making this folder adds a second storage volume, which the folder browser then lists
            // as row 1.
            Directory.CreateDirectory(Path.Combine(phone.Device, "storage/1A2B-3C4D"));
            phone.SignIn();
            phone.Send("row lstDrawerOptions 7");
            phone.Send("tap btnSetDownloadLocation");
            phone.Send("row lstLocalFolderBrowserFolderList 1");
            phone.Send("tap OKAY");
            phone.Send("row lstDrawerOptions 0");
            phone.Send("longrow recyclerViewFiles 3");
            phone.Send("tap fabMain");
            var screen = phone.Send("tap Download File");
            // The card folder has no access yet, so the app sends the user outside the app for a
            // directory grant and queues the download while it waits.
            Assert.Contains("== Outside app: action=android.os.storage.action.OPEN_EXTERNAL_DIRECTORY", screen);
            Assert.Contains("toast: We queued the download requests.", screen);

            phone.Send("back");
            screen = phone.Send("row lstDrawerOptions 3");
            Assert.Contains("[0] itemName TextView \"welcome.txt\"", screen);
            // No answer has come back yet, so the queued row has no known status.
            Assert.Contains("[0] statusMessage TextView \"Status unknown. Start or resume to continue.\"", screen);

            phone.Send("longrow recyclerViewFiles 0");
            phone.Send("tap fabMain");
            phone.Send("tap Resume Download");
            phone.Send("tap Yes");
            // Holding the network before the grant lets only part of the file arrive, leaving a
            // download that can be stopped part way.
            phone.Network.Reset();
            // The row counts the bytes as they come (0 or the first half of 66) once the download has started.
            phone.SendUntil("result ok " + SdCardTree, " B / 66.00 B\"");

            // Half of the file has come when the user stops it; it goes on from there once resumed.
            phone.Send("longrow recyclerViewFiles 0");
            phone.Send("tap fabMain");
            phone.Send("tap Stop Download");
            screen = phone.Send("tap Yes");
            Assert.Contains("[0] statusMessage TextView \"Paused\"", screen);
            // 50 is 33 of the 66 bytes, the half that came before the stop.
            Assert.Contains("[0] progress ProgressBar progress=50", screen);

            // Letting the network run again before resuming lets the rest of the file arrive, and
            // it continues from byte 33.
            phone.Network.Set();
            phone.Send("longrow recyclerViewFiles 0");
            phone.Send("tap fabMain");
            phone.Send("tap Resume Download");
            screen = phone.Send("tap Yes");
            Assert.Contains("[0] statusMessage TextView \"Downloaded\"", screen);
            Assert.Contains("notification: Download Completed: The file 'welcome.txt' was downloaded.", screen);
            var file = Path.Combine(phone.Device, "storage/1A2B-3C4D/Client for Put.io/welcome.txt");
            // The file lands in the app folder on the card, and its bytes match the server's, so
            // the resumed part joined the first half correctly.
            Assert.Equal(phone.GetBytes("files/40/download"), File.ReadAllBytes(file));

            screen = phone.Send("row recyclerViewFiles 0 openFile");
            Assert.Contains("intent: action=android.intent.action.VIEW data=" + global::Android.Net.Uri.FromFile(new Java.IO.File(file)) + " type=text/plain", screen);

            phone.Send("back");
            phone.Send("tap fabMain");
            phone.Send("tap Clear All Downloads");
            screen = phone.Send("tap Yes");
            // Clearing takes every row off the list, including ones already downloaded.
            Assert.Contains("recyclerViewFiles StatefulRecyclerView rows=0", screen);
        }

        [Fact]
        public void ADownloadFolderOnARemovedCardFallsBackToThePublicDownloadsFolder()
        {
            using var phone = new LauncherSession();
            Directory.CreateDirectory(Path.Combine(phone.Device, "storage/1A2B-3C4D/Music"));
            phone.SignIn();
            phone.Send("row lstDrawerOptions 7");
            phone.Send("tap btnSetDownloadLocation");
            // Expanding the card row lists its subfolders; Music then shows as row 3.
            phone.SendUntil("row lstLocalFolderBrowserFolderList 1 ExpandButtonContainer", "[3] FileName TextView \"Music\"");
            phone.Send("row lstLocalFolderBrowserFolderList 3");
            phone.SendUntil("tap OKAY", "btnSetDownloadLocation Button \"Music\"");

            // Deleting the whole card folder stands for a removed card, so the saved location no
            // longer exists.
            Directory.Delete(Path.Combine(phone.Device, "storage/1A2B-3C4D"), true);
            phone.Send("row lstDrawerOptions 0");
            phone.Send("longrow recyclerViewFiles 3");
            phone.Send("tap fabMain");
            var screen = phone.Send("tap Download File");
            // The app warns about the missing folder and still downloads, writing to the public
            // Downloads folder.
            Assert.Contains("toast: The download directory you have chosen either doesn't exist or the app doesn't have access to it.", screen);
            phone.Until("notification: welcome.txt: Download complete.");
            var file = Path.Combine(phone.Device, "storage/emulated/0/Download/Client for Put.io/welcome.txt");
            Assert.Equal(phone.GetBytes("files/40/download"), File.ReadAllBytes(file));
        }

        [Fact]
        public void FilesGoneFromTheServerAndAnEmptyDownloadsListGetTheCodesMessages()
        {
            using var phone = new LauncherSession();
            phone.SignIn();

            // The file's details are open when another device deletes it.
            phone.Send("row recyclerViewFiles 3");
            // The server deletes file 40 while its detail screen is still open, so the download
            // asks for a file that is gone.
            phone.Post("files/delete", "file_ids=40");
            var screen = phone.Send("tap btn_downloadFile");
            Assert.Contains("toast: Oops... Something happened while we were trying to download the file.", screen);

            // Opening a folder and coming back lists the root again, so no refresh drops the selection before the
            // download is asked for.
            phone.Send("back");
            Relist(phone);
            phone.Send("longrow recyclerViewFiles 2");
            // Folder 10 is deleted after it is selected, so creating its archive fails on the
            // server.
            phone.Post("files/delete", "file_ids=10");
            phone.Send("tap fabMain");
            screen = phone.Send("tap Download File");
            Assert.Contains("toast: Oops... something happened while we were trying to create an archive.", screen);

            Relist(phone);
            phone.Send("longrow recyclerViewFiles 0");
            phone.Send("longrow recyclerViewFiles 1");
            // One of the two selected files is deleted; each selected item then gets its own link,
            // and only the missing one fails.
            phone.Post("files/delete", "file_ids=30");
            phone.Send("tap fabMain");
            phone.Send("tap Download Link(s)");
            phone.Send("tap As individual downloads");
            screen = phone.Send("tap OKAY");
            // The wait ends once the link that survived shows up.
            screen += phone.Until("lblDownloadLink TextView \"http");
            Assert.Contains("toast: Due to an issue, we failed to collect one of the download links.", screen);
            // The failed item's row shows the server's Not Found instead of a link.
            Assert.Contains("lblDownloadLink TextView \"Not Found\"", screen);
            phone.Send("tap CLOSE");

            phone.Send("row lstDrawerOptions 3");
            phone.Send("tap fabMain");
            screen = phone.Send("tap Clear All Downloads");
            // Nothing was queued in this session's Downloads list, so clearing shows the
            // empty-list message.
            Assert.Contains("There aren't any downloads to remove.", screen);
        }

        [Fact]
        public void OnlyExpectedSystemDownloadsAreCollectedEachOnce()
        {
            var callback = new CountingCallback();
            // The listener is static, so details left over from other tests are taken off first
            // and cannot change the counts below.
            DownloadCompleteListener.ConsumeDownloadDetails();
            DownloadCompleteListener.SetCallback(callback);
            try
            {
                var uri = global::Android.Net.Uri.Parse("file:///storage/emulated/0/Download/a.txt");
                DownloadCompleteListener.ExpectDownload(7001);
                DownloadCompleteListener.OnSystemDownloadCompleted(7002, uri, "text/plain");
                // 7002 was never expected, so its completion is dropped and nothing is stored.
                Assert.Equal(0, DownloadCompleteListener.GetUnconsumedDownloadDetailCount());

                DownloadCompleteListener.OnSystemDownloadCompleted(7001, uri, "text/plain");
                DownloadCompleteListener.OnSystemDownloadCompleted(7001, uri, "text/plain");
                // The second completion for 7001 is ignored, so the callback runs once.
                Assert.Equal(1, callback.Calls);

                // Consuming returns the single stored completion and empties the store; the system
                // download carries the URI and type but no app download details.
                var completed = Assert.Single(DownloadCompleteListener.ConsumeDownloadDetails());
                Assert.Same(uri, completed.DownloadedContentUri);
                Assert.Equal("text/plain", completed.DownloadedFileMimeType);
                Assert.Null(completed.DownloadDetails);
                Assert.Equal(0, DownloadCompleteListener.GetUnconsumedDownloadDetailCount());
            }
            finally
            {
                // Removing the callback in finally keeps this counter out of later tests even when
                // an assertion fails.
                DownloadCompleteListener.UninstallCallback();
            }
        }

        /// <summary>
        /// Counts how many times the listener reports finished downloads.
        /// </summary>
        private sealed class CountingCallback : IDownloadCompleteCallback
        {
            public int Calls;

            public void OnDownloadsCompleted()
            {
                Calls++;
            }
        }

        /// <summary>
        /// Row 1 is a folder in the root list; opening it and going back returns to a root listing
        /// that is freshly loaded.
        /// </summary>
        private static void Relist(LauncherSession phone)
        {
            phone.Send("row recyclerViewFiles 1");
            phone.Send("back");
        }
    }
}
