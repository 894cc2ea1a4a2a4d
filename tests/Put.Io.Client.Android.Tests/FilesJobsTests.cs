/*
 * Tests that drive the Files screen through a launcher session the way a user would, and check
 * both the printed screens and what the API replacement holds. Each test builds its own
 * LauncherSession, signs in first, then types commands and reads back the screen each one prints.
 * Rows are reached through Tap, which reads the current screen to find a row's index by its
 * visible name, so a test does not depend on row order. Server state is changed or read directly
 * over HTTP (Post, GetJson, ServerNames) to act as another device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Put.Io.Client.Android.Tests
{
    /// <summary>
    /// The jobs of the Files screen, typed at the launcher as a user would: browse, details and item information, create
    /// a folder, rename, delete, move and search; each checks the screen and what the API replacement now holds.
    /// </summary>
    public class FilesJobsTests
    {
        [Fact]
        public void BrowsesIntoAFolderBackByArrowAndKeyAndPullsInWhatTheServerGained()
        {
            // Disposing the session at the end of the test stops the launcher and the server and
            // deletes the device folder, so no state leaks between tests.
            using var phone = new LauncherSession();
            phone.SignIn();
            var screen = Tap(phone, "row recyclerViewFiles", "Movies");
            Assert.Contains("lblViewTitle TextView \"Movies\"", screen);
            Assert.Contains("imgBackButton ImageView", screen);
            Assert.Contains("optionName TextView \"Sintel (2010).mp4\"", screen);

            // The on-screen arrow leaves Movies for the root list, and the test can then enter
            // Music from there.
            phone.Send("tap imgBackButton");
            screen = Tap(phone, "row recyclerViewFiles", "Music");
            Assert.Contains("optionName TextView \"Morning Song.mp3\"", screen);

            // The hardware back key from Music also returns to the root, where no back arrow is
            // drawn.
            screen = phone.Send("back");
            Assert.Contains("lblViewTitle TextView \"Your Files\"", screen);
            Assert.DoesNotContain("imgBackButton", screen);

            // The folder is created behind the app's back; only the pull-to-refresh makes the list
            // fetch it again.
            phone.Post("files/create-folder", "parent_id=0&name=From+the+web");
            Assert.Contains("optionName TextView \"From the web\"", phone.Send("pull recyclerViewFiles"));
        }

        [Fact]
        public void SortsBothWaysKeepsTheSortAcrossStartsAndSelectsByLongPressAndSelectAll()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            // Each selection of spinner row 2 flips the direction. The first gives descending
            // names and the second gives ascending names; Names reads the rows of the last printed
            // screen in order.
            Assert.Equal(new[] { "welcome.txt", "Music", "Movies", "Documents" }, LauncherSession.Names(phone.Send("row spnSortBy 2")));
            Assert.Equal(new[] { "Documents", "Movies", "Music", "welcome.txt" }, LauncherSession.Names(phone.Send("row spnSortBy 2")));

            // Start restarts the launcher with the same device folder, so the ascending sort must
            // come from what the app stored there.
            phone.Start();
            var screen = phone.WaitFor("Movies");
            Assert.Contains("OrderOption TextView \"N v\"", screen);
            Assert.Equal(new[] { "Documents", "Movies", "Music", "welcome.txt" }, LauncherSession.Names(screen));

            // A long press on row 1 (Movies in the ascending order) selects only that row.
            screen = phone.Send("longrow recyclerViewFiles 1");
            Assert.Contains("[1] selectFile AppCompatCheckBox \"\" checked", screen);
            Assert.Contains("[0] selectFile AppCompatCheckBox \"\" unchecked", screen);

            screen = phone.Send("tap chkSelectAll");
            // Select all checks every one of the four root rows.
            Assert.Equal(4, Regex.Matches(screen, "selectFile AppCompatCheckBox \"\" checked").Count);
        }

        [Fact]
        public void AFolderTheServerNoLongerHasGivesTheCouldNotFindToast()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            Tap(phone, "row recyclerViewFiles", "Music");
            // Id 30 is the Music folder (the move test finds welcome.txt under parent 30).
            // Deleting it leaves the app showing a folder the server no longer has.
            phone.Post("files/delete", "file_ids=30");

            Assert.Contains("toast: We couldn't find the file you wanted. Perhaps the file was deleted ?!", phone.Send("pull recyclerViewFiles"));
        }

        [Fact]
        public void OpensAFileAndAVideoOnTheirDetailScreensAndBackReturnsToTheList()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            var screen = Tap(phone, "row recyclerViewFiles", "welcome.txt");
            Assert.Contains("lbl_title TextView \"welcome.txt\"", screen);
            Assert.Contains("lbl_keyName TextView \"Content Type \"", screen);
            // This is the detail screen of a plain file; the video further down has its own
            // layout, with lblTitle and a video details table.
            Assert.Contains("lbl_keyValue TextView \"66.00 B\"", screen);

            phone.Send("back");
            Tap(phone, "row recyclerViewFiles", "Movies");
            screen = Tap(phone, "row recyclerViewFiles", "Sintel (2010).mp4");
            Assert.Contains("lblTitle TextView \"Sintel (2010).mp4\"", screen);
            Assert.Contains("tblVideoFileDetails TableLayout", screen);
            Assert.Contains("lbl_keyValue TextView \"video/mp4\"", screen);

            // Back from a file's details returns to the folder it was opened from, not to the
            // root.
            Assert.Contains("lblViewTitle TextView \"Movies\"", phone.Send("back"));
        }

        [Fact]
        public void ItemInformationCopiesALinkValueAndALongPressedTableValueIsToasted()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            // Drawer row 1 lists items whose first row opens the Transfer Details dialog.
            phone.Send("row lstDrawerOptions 1");
            var screen = phone.Send("row recyclerViewFiles 0");
            Assert.Contains("== Dialog: ItemInformationDialog", screen);
            Assert.Contains("dialogItemInformation_lblDialogTitle TextView \"Transfer Details\"", screen);

            Assert.Contains("toast: The value was copied to the clipboard successfully.", phone.Send("tap tableItemInformationParameterRow_btnAction"));

            phone.Send("tap dialogItemInformation_btnClose");
            phone.Send("row lstDrawerOptions 0");
            Tap(phone, "row recyclerViewFiles", "welcome.txt");
            // A long press on the first value of welcome.txt's details toasts 40, the id the
            // rename test deletes to make welcome.txt vanish from the server.
            Assert.Contains("toast: 40", phone.Send("longtap lbl_keyValue"));
        }

        [Fact]
        public void CreatesAFolderThatTheListAndTheServerShow()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            phone.Send("tap fabMain");
            Assert.Contains("lblMessage TextView \"Enter the folder name\"", phone.Send("tap Create Folder"));
            // The '&' and '+' must survive form encoding: the server is asked for the exact same
            // name afterwards.
            phone.Send("type txtInput R&D + C++");

            Assert.Contains("optionName TextView \"R&D + C++\"", phone.Send("tap btnOk"));
            Assert.Contains("R&D + C++", ServerNames(phone, 0));
        }

        [Fact]
        public void CreatingAFolderRefusesABlankNameAndToastsWhenTheFolderIsGone()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            phone.Send("tap fabMain");
            phone.Send("tap Create Folder");
            // A name of only spaces counts as blank, so OK stays disabled and the launcher reports
            // the tap as an error.
            phone.Send("type txtInput    ");
            var screen = phone.Send("tap btnOk");
            Assert.Contains("error: 'btnOk' is disabled", screen);
            phone.Send("tap btnCancel");

            // A network's sign-in page comes back instead of the server's answer.
            phone.Garbled = "/v2/files/create-folder";
            phone.Send("tap fabMain");
            phone.Send("tap Create Folder");
            phone.Send("type txtInput Live");
            Assert.Contains("toast: There was an issue and we were not able to create the directory you want.", phone.Send("tap btnOk"));
            // Cleared so that later requests reach the real handlers again.
            phone.Garbled = null;

            Tap(phone, "row recyclerViewFiles", "Music");
            // With the open folder deleted, creating a folder inside it fails, and the app shows
            // the same toast as for the garbled answer.
            phone.Post("files/delete", "file_ids=30");
            phone.Send("tap fabMain");
            phone.Send("tap Create Folder");
            phone.Send("type txtInput Live");
            Assert.Contains("toast: There was an issue and we were not able to create the directory you want.", phone.Send("tap btnOk"));
        }

        [Fact]
        public void RenamesFromTheListOptionsAndFromTheDetailScreen()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            // A long press selects welcome.txt, so the fab menu offers a rename for that one item.
            Tap(phone, "longrow recyclerViewFiles", "welcome.txt");
            phone.Send("tap fabMain");
            phone.Send("tap Rename File");
            phone.Send("type txtInput hello.txt");
            Assert.Contains("optionName TextView \"hello.txt\"", phone.Send("tap btnOk"));
            Assert.Contains("hello.txt", ServerNames(phone, 0));

            Tap(phone, "row recyclerViewFiles", "hello.txt");
            // On the detail screen, a long tap on the title opens the same name input.
            phone.Send("longtap lbl_title");
            phone.Send("type txtInput Papers & Forms");
            Assert.Contains("lbl_title TextView \"Papers & Forms\"", phone.Send("tap btnOk"));
            // Going back shows that the list took the new name from the detail screen.
            Assert.Contains("optionName TextView \"Papers & Forms\"", phone.Send("back"));
            Assert.Contains("Papers & Forms", ServerNames(phone, 0));
        }

        [Fact]
        public void RenamingAFileTheServerNoLongerHasToastsTheFailure()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            Tap(phone, "row recyclerViewFiles", "welcome.txt");
            phone.Post("files/delete", "file_ids=40");
            phone.Send("longtap lbl_title");
            phone.Send("type txtInput hello.txt");
            var screen = phone.Send("tap btnOk");
            Assert.Contains("toast: Oops... Something happened while we were trying to rename the file.", screen);
            // After the failed rename the title keeps the old name.
            Assert.Contains("lbl_title TextView \"welcome.txt\"", screen);
        }

        [Fact]
        public void DeletesSelectedItemsAfterTheConfirmationIntoTheTrash()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            Tap(phone, "longrow recyclerViewFiles", "welcome.txt");
            Tap(phone, "longrow recyclerViewFiles", "Documents");
            phone.Send("tap fabMain");
            Assert.Contains("lblMessage TextView \"You sure, you want to delete these files ? \"", phone.Send("tap Delete Files"));

            // Only the two unselected folders remain; the server puts deleted items in the trash
            // rather than removing them.
            Assert.Equal(new[] { "Music", "Movies" }, LauncherSession.Names(phone.Send("tap Yes")));
            var trash = phone.GetJson("trash/list")["files"].AsArray().Select(f => (string)f["name"]).ToList();
            Assert.Contains("welcome.txt", trash);
            Assert.Contains("Documents", trash);
        }

        [Fact]
        public void MovesASelectedFileIntoAFolderChosenInTheFolderBrowser()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            Tap(phone, "longrow recyclerViewFiles", "welcome.txt");
            phone.Send("tap fabMain");
            var screen = phone.Send("tap Move File");
            Assert.Contains("== Dialog: RemoteFolderBrowserDialog", screen);
            // The folder browser has its own row view, RFTNameText, so Music's index is looked up
            // in the dialog's screen.
            phone.Send("row lstRemoteFolderBrowserDialogFolderList " + LauncherSession.Row(screen, "RFTNameText", "Music"));

            Assert.DoesNotContain("welcome.txt", LauncherSession.Names(phone.Send("tap btnRemoteFolderBrowserDialogOk")));
            Assert.Contains("welcome.txt", ServerNames(phone, 30));
        }

        [Fact]
        public void MovingAFolderIntoItselfToastsTheFailure()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            Tap(phone, "longrow recyclerViewFiles", "Documents");
            phone.Send("tap fabMain");
            phone.Send("row lstRemoteFolderBrowserDialogFolderList " + LauncherSession.Row(phone.Send("tap Move File"), "RFTNameText", "Documents"));

            Assert.Contains("toast: There was an issue and we were not able to move the files you selected.", phone.Send("tap btnRemoteFolderBrowserDialogOk"));
            // The move is refused, and Documents stays in the root on the server.
            Assert.Contains("Documents", ServerNames(phone, 0));
        }

        [Fact]
        public void SearchesShowsTheCountOrNoResultAndLeavingReloadsTheFolder()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            phone.Send("tap imgSearch");
            var screen = phone.Send("type txtSearch song");
            Assert.Contains("lblViewTitle TextView \"Search Results (2 Items)\"", screen);
            // Sorted here because only which items are found is asserted, not the order they come
            // in.
            Assert.Equal(new[] { "Evening Song.mp3", "Morning Song.mp3" }, LauncherSession.Names(screen).OrderBy(n => n));

            Assert.Contains("lblEmptyStatus TextView \"No search result\"", phone.Send("type txtSearch nothing-like-it"));

            // Tapping the search icon again leaves search and reloads the root folder.
            screen = phone.Send("tap imgSearch");
            Assert.Contains("lblViewTitle TextView \"Your Files\"", screen);
            Assert.Contains("optionName TextView \"Movies\"", screen);
        }

        [Fact]
        public void TheInAppSearchProviderOfSettingsSearchesTheFullListing()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            // Drawer row 7 is the settings screen, where the search provider is switched to the
            // app's own search over the full listing.
            phone.Send("row lstDrawerOptions 7");
            Assert.Contains("\"App's Own Search Functionality\"", phone.Send("row spinnerSearchProvider 1"));
            phone.Send("row lstDrawerOptions 0");
            phone.Send("tap imgSearch");

            // The full listing comes back as a network's sign-in page: nothing is found, and the next search asks again.
            phone.Garbled = "/v2/files/list";
            phone.Send("type txtSearch bunny");
            // The search runs off the UI thread, so the test lets the app run until the empty
            // state appears.
            phone.Until("lblEmptyStatus TextView \"No search result\"");
            phone.Garbled = null;

            var screen = phone.SendUntil("type txtSearch bunny ", "Search Results (2 Items)");
            Assert.Contains("lblViewTitle TextView \"Search Results (2 Items)\"", screen);
            Assert.Contains("optionName TextView \"Big Buck Bunny (2008).mkv\"", screen);
        }

        /// <summary>Taps (with <paramref name="command"/>, e.g. "row recyclerViewFiles") the row named <paramref name="name"/>; the screen after.</summary>
        private static string Tap(LauncherSession phone, string command, string name)
        {
            // The current screen is read first, and Row asserts a row with that name exists. For
            // example, if it shows "[1] optionName TextView "Movies"", then Tap(phone, "row
            // recyclerViewFiles", "Movies") sends "row recyclerViewFiles 1".
            return phone.Send(command + " " + LauncherSession.Row(phone.Send("screen"), "optionName", name));
        }

        /// <summary>The names the server now holds in folder <paramref name="parent"/>.</summary>
        private static List<string> ServerNames(LauncherSession phone, long parent)
        {
            // Parent 0 is the root folder. Because the path already has a '?', Call appends the
            // token with '&'. A failed answer throws instead of returning names.
            return phone.GetJson("files/list?parent_id=" + parent)["files"].AsArray().Select(f => (string)f["name"]).ToList();
        }
    }
}
