using System;
using System.Collections.Generic;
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
    /// The download jobs as a user runs them: a file (J10), a zip (J11), the download links (J12) and the Downloads
    /// list (J17), then the failures and refusals they rest on.
    /// </summary>
    public class DownloadJobsTests
    {
        private const string Token = "demo-token-7f3a9c";
        private const string SdCardTree = "content://com.android.externalstorage.documents/tree/1A2B-3C4D%3A";
        private static readonly HttpClient Http = new HttpClient();

        [Fact]
        public void DownloadsAFileWithTheSystemDownloadManagerAndOpensIt()
        {
            using var phone = SignedIn();
            Do(phone, "row recyclerViewFiles 3");
            var screen = Do(phone, "tap btn_downloadAndOpen");
            screen += Until(phone, "Would you like to open this file ?");
            Assert.Contains("notification: welcome.txt: Download complete.", screen);

            var file = Path.Combine(phone.Device, "storage/emulated/0/Download/Client for Put.io/welcome.txt");
            Assert.Equal(ServerBytes(phone, "/v2/files/40/download"), File.ReadAllBytes(file));

            screen = Do(phone, "tap YES");
            Assert.Contains("intent: action=android.intent.action.VIEW data=" + global::Android.Net.Uri.FromFile(new Java.IO.File(file)) + " type=text/plain", screen);
        }

        [Fact]
        public void ZipsAFolderOnTheServerAndDownloadsTheArchive()
        {
            using var phone = SignedIn();
            Do(phone, "longrow recyclerViewFiles 2");
            Do(phone, "tap fabMain");
            var screen = Do(phone, "tap Download File");
            Assert.Contains("toast: We asked Put.io to create an archive for you.", screen);
            Until(phone, "notification: Documents.zip: Download complete.");

            using var zip = ZipFile.OpenRead(Path.Combine(phone.Device, "storage/emulated/0/Download/Client for Put.io/Documents.zip"));
            Assert.Equal(new[] { "Documents/notes.txt", "Documents/photos-and-notes.zip" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
        }

        [Fact]
        public void ShowsTheLinkOfASingleArchiveOnceTheServerHasZippedIt()
        {
            using var phone = SignedIn();
            Do(phone, "longrow recyclerViewFiles 3");
            Do(phone, "longrow recyclerViewFiles 1");
            Do(phone, "tap fabMain");
            Do(phone, "tap Download Link(s)");
            var screen = Do(phone, "tap OKAY");
            Assert.Contains("== Dialog: DownloadLinksDialog", screen);
            Assert.Contains("lblDownloadName TextView \"Movies,welcome.txt.zip\"", screen);

            screen = Until(phone, "lblDownloadLink TextView");
            var link = Regex.Match(screen, "lblDownloadLink TextView \"([^\"]+)\"").Groups[1].Value;
            using (var zip = new ZipArchive(new MemoryStream(Http.GetByteArrayAsync(link).GetAwaiter().GetResult())))
            {
                Assert.Contains("welcome.txt", zip.Entries.Select(e => e.FullName));
                Assert.Contains("Movies/Sintel (2010).mp4", zip.Entries.Select(e => e.FullName));
            }

            screen = Do(phone, "tap btnCopyAllDownloadLinksToClipboard");
            Assert.Contains("toast: The download links were copied to the clipboard successfully !", screen);
        }

        [Fact]
        public void ListsAnSdCardDownloadThatIsResumedOpenedAndCleared()
        {
            using var phone = new LauncherSession();
            Directory.CreateDirectory(Path.Combine(phone.Device, "storage/1A2B-3C4D"));
            SignIn(phone);
            Do(phone, "row lstDrawerOptions 7");
            Do(phone, "tap btnSetDownloadLocation");
            Do(phone, "row lstLocalFolderBrowserFolderList 1");
            Do(phone, "tap OKAY");
            Do(phone, "row lstDrawerOptions 0");
            Do(phone, "longrow recyclerViewFiles 3");
            Do(phone, "tap fabMain");
            var screen = Do(phone, "tap Download File");
            Assert.Contains("== Outside app: action=android.os.storage.action.OPEN_EXTERNAL_DIRECTORY", screen);
            Assert.Contains("toast: We queued the download requests.", screen);

            Do(phone, "back");
            screen = Do(phone, "row lstDrawerOptions 3");
            Assert.Contains("[0] itemName TextView \"welcome.txt\"", screen);
            Assert.Contains("[0] statusMessage TextView \"Status unknown. Start or resume to continue.\"", screen);

            Do(phone, "longrow recyclerViewFiles 0");
            Do(phone, "tap fabMain");
            Do(phone, "tap Resume Download");
            Do(phone, "tap Yes");
            screen = Do(phone, "result ok " + SdCardTree);
            Assert.Contains("[0] statusMessage TextView \"Downloaded\"", screen);
            Assert.Contains("notification: Download Completed: The file 'welcome.txt' was downloaded.", screen);
            var file = Path.Combine(phone.Device, "storage/1A2B-3C4D/Client for Put.io/welcome.txt");
            Assert.Equal(ServerBytes(phone, "/v2/files/40/download"), File.ReadAllBytes(file));

            screen = Do(phone, "row recyclerViewFiles 0 openFile");
            Assert.Contains("intent: action=android.intent.action.VIEW data=" + global::Android.Net.Uri.FromFile(new Java.IO.File(file)) + " type=text/plain", screen);

            Do(phone, "back");
            Do(phone, "tap fabMain");
            Do(phone, "tap Clear All Downloads");
            screen = Do(phone, "tap Yes");
            Assert.Contains("recyclerViewFiles StatefulRecyclerView rows=0", screen);
        }

        [Fact]
        public void FilesGoneFromTheServerAndAnEmptyDownloadsListGetTheCodesMessages()
        {
            using var phone = SignedIn();

            // The file's details are open when another device deletes it.
            Do(phone, "row recyclerViewFiles 3");
            Delete(phone, 40);
            var screen = Do(phone, "tap btn_downloadFile");
            Assert.Contains("toast: Oops... Something happened while we were trying to download the file.", screen);

            // Opening a folder and coming back lists the root again, so no refresh drops the selection before the
            // download is asked for.
            Do(phone, "back");
            Relist(phone);
            Do(phone, "longrow recyclerViewFiles 2");
            Delete(phone, 10);
            Do(phone, "tap fabMain");
            screen = Do(phone, "tap Download File");
            Assert.Contains("toast: Oops... something happened while we were trying to create an archive.", screen);

            Relist(phone);
            Do(phone, "longrow recyclerViewFiles 0");
            Do(phone, "longrow recyclerViewFiles 1");
            Delete(phone, 30);
            Do(phone, "tap fabMain");
            Do(phone, "tap Download Link(s)");
            Do(phone, "tap As individual downloads");
            screen = Do(phone, "tap OKAY");
            screen += Until(phone, "lblDownloadLink TextView \"http");
            Assert.Contains("toast: Due to an issue, we failed to collect one of the download links.", screen);
            Assert.Contains("lblDownloadLink TextView \"Not Found\"", screen);
            Do(phone, "tap CLOSE");

            Do(phone, "row lstDrawerOptions 3");
            Do(phone, "tap fabMain");
            screen = Do(phone, "tap Clear All Downloads");
            Assert.Contains("There aren't any downloads to remove.", screen);
        }

        [Fact]
        public void OnlyExpectedSystemDownloadsAreCollectedEachOnce()
        {
            var callback = new CountingCallback();
            DownloadCompleteListener.ConsumeDownloadDetails();
            DownloadCompleteListener.SetCallback(callback);
            try
            {
                var uri = global::Android.Net.Uri.Parse("file:///storage/emulated/0/Download/a.txt");
                DownloadCompleteListener.ExpectDownload(7001);
                DownloadCompleteListener.OnSystemDownloadCompleted(7002, uri, "text/plain");
                Assert.Equal(0, DownloadCompleteListener.GetUnconsumedDownloadDetailCount());

                DownloadCompleteListener.OnSystemDownloadCompleted(7001, uri, "text/plain");
                DownloadCompleteListener.OnSystemDownloadCompleted(7001, uri, "text/plain");
                Assert.Equal(1, callback.Calls);

                var completed = Assert.Single(DownloadCompleteListener.ConsumeDownloadDetails());
                Assert.Same(uri, completed.DownloadedContentUri);
                Assert.Equal("text/plain", completed.DownloadedFileMimeType);
                Assert.Null(completed.DownloadDetails);
                Assert.Equal(0, DownloadCompleteListener.GetUnconsumedDownloadDetailCount());
            }
            finally
            {
                DownloadCompleteListener.UninstallCallback();
            }
        }

        private sealed class CountingCallback : IDownloadCompleteCallback
        {
            public int Calls;

            public void OnDownloadsCompleted()
            {
                Calls++;
            }
        }

        private static LauncherSession SignedIn()
        {
            var phone = new LauncherSession();
            SignIn(phone);
            return phone;
        }

        private static void SignIn(LauncherSession phone)
        {
            phone.Start();
            phone.Send("tap btnNext");
            phone.WaitFor("Movies");
            Until(phone, "ConfirmDialog");
            Do(phone, "tap No");
        }

        /// <summary>Types a command; returns what the launcher printed after it.</summary>
        private static string Do(LauncherSession phone, string command)
        {
            phone.Send(command);
            return phone.WaitFor("== end");
        }

        /// <summary>Lets the app run a second at a time until a screen shows <paramref name="text"/>; returns that screen.</summary>
        private static string Until(LauncherSession phone, string text, int seconds = 30)
        {
            for (var second = 0; second < seconds; second++)
            {
                var screen = Do(phone, "wait 1");
                if (screen.Contains(text))
                {
                    return screen;
                }
            }

            throw new TimeoutException("'" + text + "' was not shown within " + seconds + " s.");
        }

        private static void Relist(LauncherSession phone)
        {
            Do(phone, "row recyclerViewFiles 1");
            Do(phone, "back");
        }

        private static byte[] ServerBytes(LauncherSession phone, string path)
        {
            return Http.GetByteArrayAsync(phone.Address + path + "?oauth_token=" + Token).GetAwaiter().GetResult();
        }

        /// <summary>Deletes a file on the server, as another device of the user would.</summary>
        private static void Delete(LauncherSession phone, long id)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["file_ids"] = id.ToString() });
            Http.PostAsync(phone.Address + "/v2/files/delete?oauth_token=" + Token, form).GetAwaiter().GetResult().EnsureSuccessStatusCode();
        }
    }
}
