/*
 * Exercises the Trash screen on drawer row 5 and archive extraction through LauncherSession, and
 * checks the screen text against the server's trash, file and extraction records read with
 * GetJson. The trash tests put files in the trash on the server before sign-in, then restore,
 * delete and empty from the app and confirm each step on both sides. The failure tests remove or
 * break on the server what the app is about to act on. OpenDocumentsAndSelectTheZip leaves the zip
 * selected with its action menu shown, and TrashIds returns the trash's ids in ascending order for
 * exact comparison.
 */
using System.Linq;
using Xunit;

namespace Put.Io.Client.Android.Tests
{
    /// <summary>The trash and archive extraction, driven from the launcher as a user would.</summary>
    public class TrashJobsTests
    {
        [Fact]
        public void TrashListsSortsRestoresDeletesAndEmpties()
        {
            using var phone = new LauncherSession();
            // Two more files go to the trash beside the seeded "old draft.txt" (13).
            phone.Post("files/delete", "file_ids=40,11");
            phone.SignIn();

            phone.Send("row lstDrawerOptions 5");
            var screen = phone.WaitFor("old draft.txt");
            Assert.Contains("lblViewTitle TextView \"Trash\"", screen);

            // Sorted by name, descending first.
            screen = phone.Send("row spnSortBy 2");
            // In descending name order the three files are welcome.txt (40), old draft.txt (13)
            // and notes.txt (11).
            Assert.Equal(new[] { "welcome.txt", "old draft.txt", "notes.txt" }, LauncherSession.Names(screen));

            // Row 0 is welcome.txt, and restoring it puts file 40 back in the root listing.
            phone.Send("longrow recyclerViewFiles 0");
            phone.Send("tap fabMain");
            phone.Send("tap Restore Files");
            phone.WaitFor("toast: Restore started!");
            // The list updates after the toast, so the test waits until the row count falls to
            // two.
            screen = phone.Until(s => LauncherSession.Names(s).Count == 2);
            Assert.Equal(new[] { "old draft.txt", "notes.txt" }, LauncherSession.Names(screen));
            Assert.Contains(phone.GetJson("files/list?parent_id=0")["files"].AsArray(), f => (long)f["id"] == 40);

            // After the restore, row 1 is notes.txt. Deleting it for good leaves only id 13 in the
            // trash and keeps 11 out of folder 10.
            phone.Send("longrow recyclerViewFiles 1");
            phone.Send("tap fabMain");
            phone.Send("tap Delete Files");
            phone.WaitFor("Are you sure you want to remove these files?");
            phone.Send("tap OKAY");
            Assert.Equal(new[] { "old draft.txt" }, LauncherSession.Names(phone.Until(s => LauncherSession.Names(s).Count == 1)));
            Assert.Equal(new long[] { 13 }, TrashIds(phone));
            Assert.DoesNotContain(phone.GetJson("files/list?parent_id=10")["files"].AsArray(), f => (long)f["id"] == 11);

            // Empty Trash needs no selection and asks for confirmation with the same dialog as
            // Delete.
            phone.Send("tap fabMain");
            phone.Send("tap Empty Trash");
            phone.WaitFor("Are you sure you want to remove these files?");
            phone.Send("tap OKAY");
            screen = phone.WaitFor("Your Trash Folder is Empty");
            Assert.Empty(LauncherSession.Names(screen));
            Assert.Empty(TrashIds(phone));
        }

        [Fact]
        public void TrashRefusesAnEmptyTrashAndTheTrashTurnedOff()
        {
            using var phone = new LauncherSession();
            // The trash is emptied on the server beforehand, so the app's own Empty Trash request
            // is refused with a notice.
            phone.Post("trash/empty", "");
            phone.SignIn();

            phone.Send("row lstDrawerOptions 5");
            phone.WaitFor("Your Trash Folder is Empty");
            phone.Send("tap fabMain");
            phone.Send("tap Empty Trash");
            phone.WaitFor("There aren't any trash files to empty.");
            phone.Send("tap OKAY");

            // Turned off on the website while the Trash is shown: the next account poll (10 s) moves the user back.
            phone.Post("account/settings", "{\"trash_enabled\":false}");
            // Until waits through the next poll, which is what notices the changed setting.
            var screen = phone.Until(s => s.Contains("toast: Oops"));
            Assert.Contains("toast: Oops... looks like the setting 'Move deleted files to trash' was disabled.", screen);
            Assert.Contains("lblViewTitle TextView \"Your Files\"", screen);
            // The Trash entry in the drawer is shown as disabled.
            Assert.Contains("OptionText TextView \"Trash\" disabled", screen);

            phone.Send("row lstDrawerOptions 5");
            // Choosing the disabled entry shows the notice and leaves the user on Your Files.
            screen = phone.WaitFor("Please enable the 'Move deleted files to trash' option");
            Assert.Contains("lblViewTitle TextView \"Your Files\"", screen);
        }

        [Fact]
        public void RestoreAndDeleteOfFilesGoneFromTheServerShowTheFailureToast()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            // The first load fails; opening the Trash again loads the list, not an empty trash.
            phone.Failing = "/v2/trash/list";
            phone.Send("row lstDrawerOptions 5");
            phone.WaitFor("toast: Something happened while we were trying to fetch your trash files.");
            // Clearing the failure and switching to row 0 and back makes the app fetch the trash
            // list again.
            phone.Failing = null;
            phone.Send("row lstDrawerOptions 0");
            phone.Send("row lstDrawerOptions 5");
            phone.WaitFor("old draft.txt");

            // Deleted for good elsewhere after the list was shown.
            phone.Post("trash/delete", "file_ids=13");
            phone.Send("longrow recyclerViewFiles 0");
            phone.Send("tap fabMain");
            phone.Send("tap Restore Files");
            // The failed restore leaves the list as it was.
            var screen = phone.WaitFor("toast: There was an issue and we were not able to restore the files you selected.");
            Assert.Equal(new[] { "old draft.txt" }, LauncherSession.Names(screen));

            phone.Send("longrow recyclerViewFiles 0");
            phone.Send("tap fabMain");
            phone.Send("tap Delete Files");
            phone.Send("tap OKAY");
            phone.WaitFor("toast: There was an issue and we were not able to delete the files you selected.");

            // The app still lists old draft.txt and so sends the empty request; forcing that path
            // to fail produces the empty-trash failure toast.
            phone.Failing = "/v2/trash/empty";
            phone.Send("tap fabMain");
            phone.Send("tap Empty Trash");
            phone.Send("tap OKAY");
            phone.WaitFor("toast: There was an issue and we were not able to empty the trash.");
        }

        [Fact]
        public void ExtractsTheSelectedArchiveAndThePollReportsItDone()
        {
            using var phone = new LauncherSession();
            OpenDocumentsAndSelectTheZip(phone);

            phone.Send("tap Extract File");
            phone.WaitFor("We asked Put.io to extract the file. We'll inform you once the file is extracted.");
            var screen = phone.Until(s => s.Contains("The following file has been extracted!"));
            // The screen text writes the newlines as \n and the backslash in the location path
            // doubled.
            Assert.Contains("The following file has been extracted!\\n\\nLocation:Documents\\\\photos-and-notes.zip", screen);
            phone.Send("tap OKAY");

            // The folder's 10-s refresh lists the unpacked folder; it holds the archive's files.
            screen = phone.Until(s => LauncherSession.Names(s).Contains("photos-and-notes"));
            // Row looks up the row index by name, so the test does not depend on the listing
            // order.
            phone.Send($"row recyclerViewFiles {LauncherSession.Row(screen, "optionName", "photos-and-notes")}");
            screen = phone.WaitFor("readme.txt");
            // Both sides are sorted so that the comparison ignores order.
            Assert.Equal(new[] { "readme.txt", "lists" }.OrderBy(n => n), LauncherSession.Names(screen).OrderBy(n => n));
            Assert.Equal("EXTRACTED", (string)phone.GetJson("files/extract")["extractions"][0]["status"]);
        }

        [Fact]
        public void ExtractOfAnArchiveGoneFromTheServerIsRejected()
        {
            using var phone = new LauncherSession();
            OpenDocumentsAndSelectTheZip(phone);
            // The archive is deleted on the server after it was selected, so the extract request
            // is rejected and no extraction is recorded.
            phone.Post("files/delete", "file_ids=12");

            phone.Send("tap Extract File");
            phone.WaitFor("Due to some reason, Put.io rejected the request to extract the file you selected.");
            Assert.Empty(phone.GetJson("files/extract")["extractions"].AsArray());
        }

        private static void OpenDocumentsAndSelectTheZip(LauncherSession phone)
        {
            var screen = phone.SignIn();
            phone.Send($"row recyclerViewFiles {LauncherSession.Row(screen, "optionName", "Documents")}");
            screen = phone.WaitFor("photos-and-notes.zip");
            phone.Send($"longrow recyclerViewFiles {LauncherSession.Row(screen, "optionName", "photos-and-notes.zip")}");
            phone.Send("tap fabMain");
            phone.WaitFor("Extract File");
        }

        /// <summary>
        /// The ids are sorted so that they can be compared with an expected array exactly.
        /// </summary>
        private static long[] TrashIds(LauncherSession phone) =>
            phone.GetJson("trash/list")["files"].AsArray().Select(f => (long)f["id"]).OrderBy(id => id).ToArray();
    }
}
