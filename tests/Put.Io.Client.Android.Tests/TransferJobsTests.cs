/*
 * Drives a LauncherSession through the app's screens to check adding transfers (typed links, links
 * and .torrent files handed over by other apps), the Transfers list, and uploading local files
 * with the Uploads list. Each test opens its own session, usually signs in, then sends text
 * commands and waits for expected screen text, reading results through the returned screen dumps.
 * After the UI steps, the tests check what the server now holds through the session's Get, GetJson
 * and Post calls, and in one case through the app's SQLite file under the device folder. The
 * private helpers share no state.
 */
using System;
using System.IO;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using SQLite;
using Xunit;

namespace Put.Io.Client.Android.Tests
{
    /// <summary>
    /// Transfers and uploads as a user does them at the launcher: adding a transfer, uploading a .torrent,
    /// the Transfers list and uploading a local file with the Uploads list.
    /// </summary>
    public class TransferJobsTests
    {
        /// <summary>
        /// Magnet link typed or handed over in several tests; the server names the resulting
        /// transfer "Cosmos Laundromat", which the tests then look for on screen and in the
        /// transfer list.
        /// </summary>
        private const string Magnet = "magnet:?xt=urn:btih:c9e15763f722f23e98a29decdfae341b98d53056&dn=Cosmos+Laundromat&tr=udp%3A%2F%2Ftracker.example%3A6969";
        /// <summary>
        /// Content written to .torrent files through Store; the tests expect the server to name the
        /// transfer it creates "Elephants Dream.webm".
        /// </summary>
        private const string Torrent = "d8:announce23:udp://tracker.example:804:infod6:lengthi4096e4:name20:Elephants Dream.webm12:piece lengthi16384eee";

        [Fact]
        public void AddsAMagnetLinkFromTheFilesScreenIntoTheChosenFolder()
        {
            using var phone = new LauncherSession();
            phone.SignIn();

            phone.Send("tap fabMain");
            phone.Send("tap Upload Torrent");
            phone.Send("type txtMagnetUrl " + Magnet);
            var screen = phone.SendUntil("tap btnSaveLocation", "Select a Folder");
            // The folder dialog's row 2 is "Movies", the row picked next; the test later expects
            // save_parent_id 20 for it.
            Assert.Contains("[2] RFTNameText TextView \"Movies\"", screen);
            phone.Send("row lstRemoteFolderBrowserDialogFolderList 2");
            screen = phone.SendUntil("tap btnRemoteFolderBrowserDialogOk", "btnSaveLocation Button \"Movies\"");
            // The "\r" characters are stripped so the "\n" in the expected text matches whether
            // the screen dump uses CRLF or LF line ends.
            Assert.Contains("btnOk Button \"OKAY\"\n", screen.Replace("\r", ""));

            phone.SendUntil("tap btnOk", "toast: The transfer was added successfully.");
            // Drawer row 1 opens the Transfers screen, as the title check below confirms.
            screen = phone.SendUntil("row lstDrawerOptions 1", "transferName TextView \"Cosmos Laundromat\"");
            Assert.Contains("lblViewTitle TextView \"Transfers\"", screen);

            // The seeded server already holds one transfer at index 0, so the newly added one is
            // expected at index 1.
            var transfer = Transfers(phone)["transfers"].AsArray()[1];
            Assert.Equal("Cosmos Laundromat", (string)transfer["name"]);
            Assert.Equal(Magnet, (string)transfer["source"]);
            // 20 is the id of the "Movies" folder chosen in the dialog.
            Assert.Equal(20, (int)transfer["save_parent_id"]);
        }

        [Fact]
        public void AddTransferTakesALinkSharedByAnotherApp()
        {
            using var phone = new LauncherSession();
            phone.SignIn();

            // Sending a text/plain SEND intent opens AddTransfer with the link already filled in.
            var screen = phone.SendUntil("intent SEND text/plain text=https://downloads.example/iso/debian-12.iso", "== Activity: AddTransfer");
            Assert.Contains("txt_magnetUrl_add_transfer EditText \"https://downloads.example/iso/debian-12.iso\"", screen);
            phone.SendUntil("tap btn_saveLocation_add_transfer", "Select a Folder");
            phone.Send("row lstRemoteFolderBrowserDialogFolderList 1");
            phone.SendUntil("tap btnRemoteFolderBrowserDialogOk", "btn_saveLocation_add_transfer Button \"Documents\"");

            screen = phone.SendUntil("tap btn_ok_add_transfer", "toast: The transfer was added successfully.");
            Assert.Contains("== Activity: MainActivity", screen);

            var transfer = Transfers(phone)["transfers"].AsArray()[1];
            Assert.Equal("debian-12.iso", (string)transfer["name"]);
            Assert.Equal("URL", (string)transfer["type"]);
            // Row 1 of the folder dialog is "Documents", whose id the server reports as 10.
            Assert.Equal(10, (int)transfer["save_parent_id"]);
        }

        [Fact]
        public void AddingAsksForALoginFirstAndReportsALinkTheServerRefuses()
        {
            using var phone = new LauncherSession();

            // Another app hands over a magnet link before the app has ever signed in.
            phone.Start("intent", "VIEW", Magnet);
            // Before any sign-in, the VIEW intent still opens AddTransfer, but only to show the
            // login prompt.
            var screen = phone.WaitFor("You need to login via the app first.");
            Assert.Contains("== Activity: AddTransfer", screen);
            Assert.Contains("btnButton2 Button \"LOGIN\"", screen);
            phone.Send("tap CLOSE");

            phone.SignIn();
            // The server refuses this link, and both the AddTransfer screen and the launcher's
            // Upload Torrent dialog must report the refusal with their own toast.
            const string refused = "magnet:?xt=urn:sha1:0123456789abcdef&dn=Nothing";
            phone.SendUntil("intent VIEW " + refused, "== Activity: AddTransfer");
            phone.SendUntil("tap btn_ok_add_transfer", "toast: We tried to add the transfer, but Put.io could not find anything to download there.");

            phone.Send("tap fabMain");
            phone.Send("tap Upload Torrent");
            phone.Send("type txtMagnetUrl " + refused);
            phone.SendUntil("tap btnOk", "toast: We tried to add the torrent, but Put.io could not find anything to download there.");
            // Neither refused attempt may add a transfer, so only the seeded one remains.
            Assert.Single(Transfers(phone)["transfers"].AsArray());
        }

        [Fact]
        public void UploadsATorrentFromTheDocumentPickerAsATransfer()
        {
            using var phone = new LauncherSession();
            // The file is stored before sign-in so it is already in the Download folder when the
            // picker result points at it.
            Store(phone, "elephants.torrent", Torrent);
            phone.SignIn();

            phone.Send("tap fabMain");
            phone.Send("tap Upload Torrent");
            phone.Send("tap rbtnTorrentFile");
            // Tapping the select button must launch an OPEN_DOCUMENT picker filtered to
            // application/x-bittorrent; the test then answers it with the "result ok" command.
            phone.SendUntil("tap btnSelectTorrentFile", "intent: action=android.intent.action.OPEN_DOCUMENT data=- type=application/x-bittorrent");
            // The content URI names the stored file, and the button caption must change to its
            // name.
            phone.SendUntil("result ok content://com.android.externalstorage.documents/document/primary%3ADownload%2Felephants.torrent",
                "btnSelectTorrentFile Button \"elephants.torrent\"");
            phone.SendUntil("tap btnOk", "toast: The transfer was added successfully. You can visit the 'Transfer' view");

            var transfer = Transfers(phone)["transfers"].AsArray()[1];
            Assert.Equal("Elephants Dream.webm", (string)transfer["name"]);
            Assert.Equal("TORRENT", (string)transfer["type"]);
        }

        [Fact]
        public void AddTransferUploadsATorrentFileButTellsAPlainFileAndRefusesTheAppsOwnFiles()
        {
            using var phone = new LauncherSession();
            var notes = Store(phone, "notes.txt", "just some notes\n");
            var torrent = Store(phone, "elephants.torrent", Torrent);
            phone.SignIn();

            var screen = phone.SendUntil($"intent VIEW file://{torrent} application/x-bittorrent", "== Activity: AddTransfer");
            Assert.Contains("btn_selectTorrent_add_transfer Button \"elephants.torrent\"", screen);
            phone.SendUntil("tap btn_ok_add_transfer", "toast: The transfer was added successfully.");
            Assert.Equal("Elephants Dream.webm", (string)Transfers(phone)["transfers"].AsArray()[1]["name"]);

            // A plain text file sent as a torrent stream is uploaded anyway; the toast says it
            // does not look like a torrent, and it shows up in the root folder's listing
            // (parent_id=0) instead of in the transfer list.
            phone.SendUntil($"intent SEND application/x-bittorrent stream=file://{notes}", "btn_selectTorrent_add_transfer Button \"notes.txt\"");
            phone.SendUntil("tap btn_ok_add_transfer", "toast: We managed to upload the file you wanted. But the file does not look like a torrent file");
            Assert.Contains("\"name\":\"notes.txt\"", phone.Get("files/list?parent_id=0"));

            // A torrent copied into the app's own private files folder must be refused, leaving
            // AddTransfer open.
            var own = Path.Combine(phone.Device, "data/data/putio.client.android/files/elephants.torrent");
            File.Copy(torrent, own);
            phone.SendUntil($"intent VIEW file://{own} application/x-bittorrent", "== Activity: AddTransfer");
            screen = phone.SendUntil("tap btn_ok_add_transfer", "toast: This file cannot be added as a transfer.");
            Assert.Contains("== Activity: AddTransfer", screen);
            // Two transfers: the seeded one and the torrent added first; the text file and the
            // refused file add none.
            Assert.Equal(2, Transfers(phone)["transfers"].AsArray().Count);
        }

        [Fact]
        public void TransfersListSortsShowsDetailsAndGoesToTheFile()
        {
            using var phone = new LauncherSession();
            phone.SignIn();

            var screen = phone.SendUntil("row lstDrawerOptions 1", "transferName TextView \"Sintel (2010).mp4\"");
            // The drawer's Transfers entry shows a count of 1, the seeded transfer, before
            // anything is added.
            Assert.Matches("OptionText TextView \"Transfers\"\\s+\\[1\\] OptionCount TextView \"1\"", screen);
            Assert.Contains("statusMessage TextView \"Completed\"", screen);
            Assert.Contains("progress ProgressBar progress=100", screen);

            phone.Send("tap fabMain");
            phone.Send("tap Upload Torrent");
            phone.Send("type txtMagnetUrl " + Magnet);
            screen = phone.SendUntil("tap btnOk", "transferName TextView \"Cosmos Laundromat\"");
            Assert.Contains("statusMessage TextView \"In queue\"", screen);
            // The new transfer's remaining-time estimate is expected to show "08" under the
            // session's default seed timings.
            Assert.Contains("estimatedTime TextView \"08\"", screen);

            // Choosing sort row 2 once puts Sintel above Cosmos Laundromat (marker "N ^");
            // choosing it again flips the order (marker "N v").
            screen = phone.SendUntil("row spnSortBy 2", "OrderOption TextView \"N ^\"");
            Assert.True(screen.IndexOf("Sintel (2010).mp4", StringComparison.Ordinal) < screen.IndexOf("Cosmos Laundromat", StringComparison.Ordinal));
            screen = phone.SendUntil("row spnSortBy 2", "OrderOption TextView \"N v\"");
            Assert.True(screen.IndexOf("Cosmos Laundromat", StringComparison.Ordinal) < screen.IndexOf("Sintel (2010).mp4", StringComparison.Ordinal));

            // After the second sort, row 1 is Sintel, whose details dialog shows its magnet
            // source.
            screen = phone.SendUntil("row recyclerViewFiles 1", "== Dialog: ItemInformationDialog");
            Assert.Contains("\"Transfer Details\"", screen);
            Assert.Contains("\"magnet:?xt=urn:btih:08ada5a7a6183aae1e09d831df6748d566095a10&dn=Sintel\"", screen);
            phone.Send("tap dialogItemInformation_btnClose");

            // The row's goToFile action opens the finished file; the key-value label shows its id,
            // 23.
            screen = phone.SendUntil("row recyclerViewFiles 1 goToFile", "lblTitle TextView \"Sintel (2010).mp4\"");
            Assert.Contains("lbl_keyValue TextView \"23\"", screen);
        }

        [Fact]
        public void AnEstimateOfMoreThanADayShowsItsDays()
        {
            using var phone = LauncherSession.WithSeed(text =>
            {
                var seed = JsonNode.Parse(text);
                // 2 days and 3 hours: 2*86400 + 3*3600 = 183600 seconds.
                seed["timings"]["transfer_seconds"] = 2 * 86400 + 3 * 3600;
                return seed.ToJsonString();
            });
            phone.SignIn();
            phone.Send("row lstDrawerOptions 1");
            phone.Send("tap fabMain");
            phone.Send("tap Upload Torrent");
            phone.Send("type txtMagnetUrl " + Magnet);
            var screen = phone.SendUntil("tap btnOk", "transferName TextView \"Cosmos Laundromat\"");
            // The estimate is laid out as days:hours:minutes:seconds; the hours may read 02
            // instead of 03 if a few seconds pass before the screen is read (183600 minus 5 s
            // shows 02:02:59:55).
            Assert.Matches("estimatedTime TextView \"02:0[23]:\\d\\d:\\d\\d\"", screen);
        }

        [Fact]
        public void RemovingAndClearingTransfersAskFirstAndTouchOnlyWhatTheySay()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            phone.Send("row lstDrawerOptions 1");
            phone.Send("tap fabMain");
            phone.Send("tap Upload Torrent");
            phone.Send("type txtMagnetUrl " + Magnet);
            phone.SendUntil("tap btnOk", "transferName TextView \"Cosmos Laundromat\"");

            phone.Send("tap fabMain");
            // Answering No must leave both transfers; only Yes clears the completed Sintel
            // transfer and leaves Cosmos Laundromat.
            phone.SendUntil("tap Clear Completed Transfers", "You sure, you want to clear all the completed transfers ?");
            phone.SendUntil("tap No", "transferName TextView \"Sintel (2010).mp4\"");
            Assert.Equal(2, Transfers(phone)["transfers"].AsArray().Count);

            phone.Send("tap fabMain");
            phone.Send("tap Clear Completed Transfers");
            var screen = phone.SendUntil("tap Yes", "recyclerViewFiles StatefulRecyclerView rows=1");
            Assert.DoesNotContain("Sintel (2010).mp4", screen);
            Assert.Equal("Cosmos Laundromat", (string)Transfers(phone)["transfers"].AsArray()[0]["name"]);

            // A long press selects the row; Remove Transfer acts only on the selection and asks
            // before deleting.
            phone.SendUntil("longrow recyclerViewFiles 0", "selectTransfer AppCompatCheckBox \"\" checked");
            phone.Send("tap fabMain");
            phone.SendUntil("tap Remove Transfer", "You sure, you want to terminate/delete these transfers ?");
            phone.SendUntil("tap Yes", "lblEmptyStatus TextView \"No transfers whatsoever!\"");
            Assert.Empty(Transfers(phone)["transfers"].AsArray());
        }

        [Fact]
        public void AFinishedTransferIsLookedUpForTheMoviesCategory()
        {
            using var phone = LauncherSession.WithSeed(text =>
            {
                var seed = JsonNode.Parse(text);
                // A one-second transfer lets the added transfer finish during the test.
                seed["timings"]["transfer_seconds"] = 1;
                return seed.ToJsonString();
            });
            phone.SignIn();
            phone.Send("row lstDrawerOptions 7");
            // While Garbled holds this path, the file listing the media scan asks for comes back
            // as something other than the expected answer.
            phone.Garbled = "/v2/files/list";
            phone.SendUntil("tap swEnableMoviesAndTvShows", "swEnableMoviesAndTvShows Switch \"Movies and TV shows category\" checked");

            // The first scan gets a network's sign-in page for the listing and ends; a scan started later finds the videos.
            phone.Send("row lstDrawerOptions 6");
            // Garbled is cleared only once the scan screen is showing, so the first, automatic
            // scan fails and the manually started one succeeds.
            phone.Until("imgStartMediaScan LinearLayout");
            phone.Garbled = null;
            phone.SendUntil("tap imgStartMediaScan", "MediaListItemTitle TextView \"Big Buck Bunny\"");
            phone.Send("row lstDrawerOptions 0");
            phone.Send("tap fabMain");
            phone.Send("tap Upload Torrent");
            phone.Send("type txtMagnetUrl magnet:?xt=urn:btih:209c8226b299b308beaf2b9cd3fb49212dbd13ec&dn=Tears+of+Steel+(2012).mkv");
            phone.SendUntil("tap btnOk", "toast: The transfer was added successfully.");
            // 1.5 seconds exceeds the one-second transfer time set in the seed.
            phone.Send("wait 1.5");

            // The added transfer must show as Completed within 10.
            phone.SendUntil("row lstDrawerOptions 1", "\"Tears of Steel (2012).mkv\"\n    [0] statusMessage TextView \"Completed\"", 10);
            var database = Path.Combine(phone.Device, "data/data/putio.client.android/files/applicationdb.sqlite");
            // MediaRecords returns 0 while the database file does not exist yet, so the poll keeps
            // waiting rather than throwing.
            phone.Until(_ => MediaRecords(database, "Tears of Steel (2012).mkv") != 0, 10);

            // Exactly one record is required, so the finished file must be looked up once, not
            // twice.
            Assert.Equal(1, MediaRecords(database, "Tears of Steel (2012).mkv"));
        }

        [Fact]
        public void UploadsALocalFileIntoTheOpenFolderAndListsIt()
        {
            using var phone = new LauncherSession();
            // 400 copies of a 26-character line give 10400 characters, all ASCII, so the byte size
            // the server reports equals content.Length.
            var content = string.Concat(System.Linq.Enumerable.Repeat("holiday notes, day by day\n", 400));
            Store(phone, "holiday-notes.txt", content);
            phone.SignIn();
            // Row 1 of the root listing opens Movies, id 20, which is where Upload puts the file.
            phone.SendUntil("row recyclerViewFiles 1", "lblViewTitle TextView \"Movies\"");
            Upload(phone, "holiday-notes.txt");

            var listing = phone.Get("files/list?parent_id=20");
            // The capture assumes the listing writes "id" directly before "name"; an empty group
            // fails the NotEmpty check.
            var id = Regex.Match(listing, "\"id\":(\\d+),\"name\":\"holiday-notes.txt\"").Groups[1].Value;
            Assert.NotEmpty(id);
            Assert.Contains($"\"size\":{content.Length}", listing);

            var screen = phone.SendUntil("row lstDrawerOptions 2", "TextViewUploadName TextView \"holiday-notes.txt\"");
            Assert.Contains("| Successfully Uploaded\"", screen);
            Assert.Contains("ProgressBarUploadProgress ProgressBar progress=100", screen);
            // The upload row's ButtonGoToFile must open the same file the server listed, matched
            // by its id.
            screen = phone.SendUntil("row recyclerViewFiles 0 ButtonGoToFile", "lbl_title TextView \"holiday-notes.txt\"");
            Assert.Contains($"lbl_keyValue TextView \"{id}\"", screen);

            // Cancelled while the server's answer is on its way: the file is already stored, and Yes removes it.
            Store(phone, "late-notes.txt", content);
            // Resetting Network holds back the server's answer to the next upload, so the
            // cancellation lands while the upload is still in progress; CancelAfterItWasSent lets
            // the answer through afterwards.
            phone.Network.Reset();
            phone.Send("back");
            Upload(phone, "late-notes.txt");
            Assert.Contains("the uploaded file from Put.io", CancelAfterItWasSent(phone, "late-notes.txt"));
            phone.Send("tap Yes");
            // Waits until the "Deleting Files" progress has gone before checking the server.
            phone.Until(s => !s.Contains("Deleting Files"));
            Assert.DoesNotContain("late-notes.txt", phone.Get("files/list?parent_id=20"));

            // A .torrent becomes a transfer: Yes cancels it.
            Store(phone, "late.torrent", Torrent);
            phone.Network.Reset();
            // Switching to the Files screen first so the .torrent upload starts from there.
            phone.Send("row lstDrawerOptions 0");
            Upload(phone, "late.torrent");
            Assert.Contains("the uploaded transfer from Put.io", CancelAfterItWasSent(phone, "late.torrent"));
            // The .torrent has already become a second transfer before Yes is tapped; Yes must
            // remove it again.
            Assert.Equal(2, Transfers(phone)["transfers"].AsArray().Count);
            phone.Send("tap Yes");
            phone.Until(s => !s.Contains("Deleting Files"));
            Assert.Single(Transfers(phone)["transfers"].AsArray());
        }

        [Fact]
        public void AnUploadIntoAFolderThatIsGoneIsListedAsFailedAndCleaningEmptiesTheList()
        {
            using var phone = new LauncherSession();
            Store(phone, "notes.txt", "just some notes\n");
            phone.SignIn();
            // Row 0 of the root listing opens Music; later uploads target this open folder.
            phone.SendUntil("row recyclerViewFiles 0", "lblViewTitle TextView \"Music\"");

            // Stored, but the new file's details (the next id the server gives) cannot be fetched.
            Store(phone, "draft.txt", "a draft\n");
            // Storing succeeds, but fetching the new file's details fails, and the Uploads list
            // must mark the entry as failed.
            phone.Failing = "/v2/files/702";
            Upload(phone, "draft.txt");
            Assert.Contains("| Upload Failed\"", phone.SendUntil("row lstDrawerOptions 2", "TextViewUploadName TextView \"draft.txt\""));
            phone.Failing = null;
            phone.SendUntil("row lstDrawerOptions 0", "lblViewTitle TextView \"Music\"");

            // The folder goes away elsewhere (the website) while the phone still shows it.
            phone.Post("files/delete", "file_ids=30");

            // The deleted folder, id 30, is Music, which the phone still shows as open, so this
            // upload has nowhere to go.
            Upload(phone, "notes.txt");

            var screen = phone.SendUntil("row lstDrawerOptions 2", "TextViewUploadName TextView \"notes.txt\"");
            Assert.Contains("| Upload Failed\"", screen);
            // A failed upload offers no go-to-file button.
            Assert.DoesNotContain("ButtonGoToFile", screen);

            phone.Send("longrow recyclerViewFiles 0");
            phone.Send("tap fabMain");
            phone.SendUntil("tap Clean All Uploads", "You sure, you want to clean all the uploads ?");
            phone.SendUntil("tap Yes", "lblEmptyStatus TextView \"No uploads whatsoever!\"");
        }

        /// <summary>Uploads the Download folder's file <paramref name="name"/> into the open folder.</summary>
        private static void Upload(LauncherSession phone, string name)
        {
            // Picks the file through the local folder dialog: the first row lookup finds and
            // expands the Download folder, the second finds the file's row in the expanded
            // listing.
            phone.Send("tap fabMain");
            var screen = phone.SendUntil("tap Upload File", "lblLocalFolderBrowserDialogTitle TextView \"Select a File\"");
            // The new screen returned here is searched for the file's row, because expanding
            // shifts the row numbers.
            screen = phone.SendUntil($"row lstLocalFolderBrowserDialogFolderList {LauncherSession.Row(screen, "fileName", "Download")} expandButton", $"\"{name}\"");
            phone.Send($"row lstLocalFolderBrowserDialogFolderList {LauncherSession.Row(screen, "fileName", name)}");
            phone.SendUntil("tap btnLocalFolderBrowserDialogOk", "toast: We added the file to the upload queue.");
        }

        /// <summary>
        /// Cancels the upload <paramref name="name"/> in the Uploads list while the network holds its answer back, then
        /// lets the answer through; returns the screen that asks whether to remove what was already uploaded.
        /// </summary>
        private static string CancelAfterItWasSent(LauncherSession phone, string name)
        {
            // Opens the Uploads list and selects the named upload by long-pressing the row where
            // its name appears.
            var screen = phone.SendUntil("row lstDrawerOptions 2", $"TextViewUploadName TextView \"{name}\"");
            phone.Send($"longrow recyclerViewFiles {LauncherSession.Row(screen, "TextViewUploadName", name)}");
            phone.Send("tap fabMain");
            phone.Send("tap Remove Upload");
            phone.SendUntil("tap Yes", "The uploads you requested are queued for cancellation.");
            phone.Send("tap OKAY");
            // Setting Network releases the held server answer, so the app learns the upload
            // completed after it was marked for cancellation.
            phone.Network.Set();
            return phone.Until("Would you like us to remove this file ?");
        }

        /// <summary>Puts a file into the phone's Download folder; returns its path.</summary>
        private static string Store(LauncherSession phone, string name, string content)
        {
            // Device is a host folder that stands for the phone's file system; the Download folder
            // is created if it does not exist yet.
            var folder = Path.Combine(phone.Device, "storage/emulated/0/Download");
            System.IO.Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Fetches the server's transfer list as JSON; callers read its "transfers" array.
        /// </summary>
        private static JsonNode Transfers(LauncherSession phone) => phone.GetJson("transfers/list");

        /// <summary>
        /// Counts the app's media lookup records for a file name, reading the app's SQLite database
        /// straight from the device folder.
        /// </summary>
        private static int MediaRecords(string database, string fileName)
        {
            if (!File.Exists(database))
            {
                return 0;
            }

            // Opened read-only so the test never writes to the app's database while the app may be
            // using it.
            using var connection = new SQLiteConnection(database, SQLiteOpenFlags.ReadOnly);
            return connection.ExecuteScalar<int>("SELECT COUNT(*) FROM FileNameToMediaDetailsRecords WHERE FileName = ?", fileName);
        }
    }
}
