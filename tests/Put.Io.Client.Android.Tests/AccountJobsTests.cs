/*
 * Each test builds its own LauncherSession, so every phone gets a fresh API replacement seeded
 * from the seed file and a fresh device folder, and both are thrown away on disposal. Most tests
 * sign in first through SignIn, which also answers No to the update prompt. The launcher is driven
 * with typed commands such as "tap", "row", "type", "back" and "wait", and the tests assert on the
 * screen text that Send, WaitFor and Until return. Start relaunches on the same device folder, so
 * a restart keeps whatever the app saved there, while calls such as Post change the server without
 * the app's knowledge.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Put.Io.Client.Android.Tests
{
    /// <summary>
    /// The account and app jobs as a user does them at the launcher: storage summary, log out and re-login, settings,
    /// Movies &amp; TV Shows, recently played, feedback, about and the update prompt.
    /// </summary>
    public class AccountJobsTests
    {
        /// <summary>
        /// Prefix of "row lstDrawerOptions N", which picks the drawer's row N. The tests use row 4
        /// for sharing, 5 for Trash, 6 for Movies &amp; TV Shows, 7 for settings and 8 for
        /// feedback.
        /// </summary>
        private const string Drawer = "row lstDrawerOptions ";
        /// <summary>
        /// Text of the update dialog; the update tests check whether it appears.
        /// </summary>
        private const string UpdatePrompt = "visit the PlayStore";
        /// <summary>
        /// Refusal shown when the drawer's Trash is picked while the account has trash turned off.
        /// </summary>
        private const string TrashOff = "Please enable the 'Move deleted files to trash' option";

        [Fact]
        public void StorageBarTogglesToTheUserAndSettingsShowTheAccount()
        {
            using var phone = new LauncherSession();
            var screen = phone.SignIn();
            // The free-space text is worked out from the seeded account's storage figures.
            Assert.Contains("lblStorage TextView \"9 GB of 10 GB free\"", screen);

            // Tapping the progress bar switches the same label from free space to the signed-in
            // user.
            Assert.Contains("lblStorage TextView \"Logged in as, demo\"", phone.Send("tap prgStorage"));

            // Drawer row 7 opens settings, and its account section is filled from the server's
            // account data.
            screen = phone.Send(Drawer + "7");
            Assert.Contains("txtUsername TextView \"demo\"", screen);
            Assert.Contains("txtEmail TextView \"demo@mail.example\"", screen);
            Assert.Contains("active until the 31st of December, 2027", screen);
            Assert.Contains("20 download(s) at a time", screen);
            Assert.Contains("routed through 'Direct'", screen);
        }

        [Fact]
        public void LogsOutFromTheDrawerToTheLogin()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            // Send returns only the output printed since this command, so the confirmation must
            // come from this tap.
            Assert.Contains("Are you sure you want to logout ?", phone.Send("tap btnLogout"));

            // Confirming ends the launcher process, so Send waits for the process-end line instead
            // of a screen's "== end".
            phone.Send("tap YES", "process ended by the app");
            // The device folder outlives the process, so reading the preferences file shows that
            // the stored token was removed at logout.
            Assert.DoesNotContain(LauncherSession.Token, File.ReadAllText(Preferences(phone)));

            // Start relaunches on the same device folder; without a token the app opens Login
            // rather than MainActivity.
            phone.Start();
            var screen = phone.WaitFor("btnNext");
            Assert.Contains("started: Login", screen);
            Assert.DoesNotContain("started: MainActivity", screen);
        }

        [Fact]
        public void ARefusedTokenAsksToReLoginNoResumesAndYesLogsOut()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            // Stopping first means the preferences file is edited while no launcher process is
            // running.
            phone.Stop();
            var preferences = Preferences(phone);
            // Swaps the stored token for one the server does not know, so the app's requests are
            // refused.
            File.WriteAllText(preferences, File.ReadAllText(preferences).Replace(LauncherSession.Token, "revoked-token"));

            phone.Start();
            // The refusal comes from background polling, so Until lets the app run half a second
            // at a time, for up to 30 seconds, until the dialog appears.
            phone.Until("Would you like to Re-login ?", 30);
            // No only closes the dialog; the app stays signed in.
            Assert.DoesNotContain("Re-login ?", phone.Send("tap NO"));

            // Polling resumes, the server still refuses the token, so the prompt comes back.
            phone.Until("Would you like to Re-login ?", 30);
            // Yes logs out and ends the process, just like the drawer's logout.
            phone.Send("tap YES", "process ended by the app");
            phone.Start();
            Assert.Contains("started: Login", phone.WaitFor("btnNext"));
        }

        [Fact]
        public void SettingsChangeAndAreKeptAfterARestart()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            phone.Send(Drawer + "7");

            // The download location comes from a local folder browser; row 1 of that list is the
            // device folder named "Android".
            Assert.Contains("lblLocalFolderBrowserTitle TextView \"Select a Folder\"", phone.Send("tap btnSetDownloadLocation"));
            phone.Send("row lstLocalFolderBrowserFolderList 1");
            Assert.Contains("btnSetDownloadLocation Button \"Android\"", phone.Send("tap btnLocalFolderBrowserOk"));

            phone.Send("tap btnSetUploadLocation");
            // The remote browser loads its folders from the server on another thread, so the test
            // waits for the "Music" row before picking row 3.
            Assert.Contains("lblRemoteFolderBrowserDialogTitle TextView \"Select a Folder\"", phone.Until("RFTNameText TextView \"Music\"", 30));
            phone.Send("row lstRemoteFolderBrowserDialogFolderList 3");
            Assert.Contains("btnSetUploadLocation Button \"Music\"", phone.Send("tap btnRemoteFolderBrowserDialogOk"));

            // The colour picker opens on white; typing a new hex value and tapping Select closes
            // the dialog.
            Assert.Contains("cpv_hex EditText \"FFFFFFFF\"", phone.Send("tap btnChromecastSettingsFontColor"));
            phone.Send("type cpv_hex FFFFFF00");
            Assert.DoesNotContain("ColorPickerDialog", phone.Send("tap Select"));

            // Each command waits for its own screen. Tapping the Movies & TV Shows switch also
            // starts a media scan.
            foreach (var command in new[]
            {
                "row spinnerSearchProvider 1", "tap swEnableMoviesAndTvShows", "row spinnerMediaScanFrequency 5", "row spinnerSkipDuration 2",
                "row btnChromecastSettingsFontScale 3", "tap swResumeAudioPlayback", "tap swShowExpandedControls", "tap swAutoPlayNextVideoFile",
                "tap swUseTabletLayout",
            })
            {
                // Every switch tap flips the switch. After the restart, expanded controls reads
                // unchecked while the other tapped switches read checked, so that one started on
                // and the others started off.
                phone.Send(command);
            }

            // Returns the output since the last command, which is the screen after the final
            // setting.
            var screen = phone.WaitFor("== end");
            // Both warning rows appear once these settings have been changed.
            Assert.Contains("rowChromecastSettingsWarning TableRow", screen);
            Assert.Contains("rowGeneralSettingsWarning TableRow", screen);

            // The FAQ button hands a view intent to a browser, and "back" returns to settings.
            Assert.Contains("intent: action=android.intent.action.VIEW data=http://app-website.example/clientforputio/faq.html#search-providers", phone.Send("tap btnSearchProviderFaq"));
            phone.Send("back");

            // A fresh process on the same device folder must read back every value chosen above.
            phone.Start();
            screen = phone.Send(Drawer + "7");
            Assert.Contains("btnSetDownloadLocation Button \"Android\"", screen);
            Assert.Contains("btnSetUploadLocation Button \"Music\"", screen);
            Assert.Contains("swEnableMoviesAndTvShows Switch \"Movies and TV shows category\" checked", screen);
            // Each spinner's selected index matches the row picked earlier: 5, 1, 2 and 3.
            Assert.Contains("spinnerMediaScanFrequency ReselectableSpinner selected=5", screen);
            Assert.Contains("spinnerSearchProvider ReselectableSpinner selected=1", screen);
            Assert.Contains("spinnerSkipDuration ReselectableSpinner selected=2", screen);
            Assert.Contains("btnChromecastSettingsFontScale ReselectableSpinner selected=3", screen);
            Assert.Contains("swResumeAudioPlayback Switch \"Resume audio playback\" checked", screen);
            Assert.Contains("swShowExpandedControls Switch \"Show expanded controls\" unchecked", screen);
            Assert.Contains("swAutoPlayNextVideoFile Switch \"Play the next video file\" checked", screen);
            Assert.Contains("swUseTabletLayout Switch \"Use the tablet layout\" checked", screen);

            // The saved font colour is the hex value typed earlier.
            Assert.Contains("cpv_hex EditText \"FFFFFF00\"", phone.Send("tap btnChromecastSettingsFontColor"));
        }

        [Fact]
        public void SendingTheLogNeedsLoggingOnThenMailsTheLog()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            phone.Send(Drawer + "7");
            // While logging is off, uploading the log only shows an information dialog.
            Assert.Contains("Please enable the logging option.", phone.Send("tap btnUploadLog"));

            // After OK, logging is turned on, so the next tap opens a mail intent that attaches
            // the log through the app's file provider.
            phone.Send("tap dialogInformDialog_btnOk");
            phone.Send("tap swEnableLogging");
            var screen = phone.Send("tap btnUploadLog");
            Assert.Contains("android.intent.extra.SUBJECT=[Feedback][Log]", screen);
            Assert.Contains("android.intent.extra.STREAM=content://putio.client.android.fileProvider/", screen);
        }

        [Fact]
        public void FeedbackMailIsSignedWithTheAccount()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            // Drawer row 8 opens a chooser for a feedback mail, signed with the account's username
            // and email from the server.
            var screen = phone.Send(Drawer + "8");
            Assert.Contains("intent: action=android.intent.action.CHOOSER", screen);
            Assert.Contains("android.intent.extra.EMAIL=[feedback@mail.example]", screen);
            Assert.Contains("Regards, \\ndemo (demo@mail.example)", screen);
        }

        [Fact]
        public void AboutOpensItsScreen()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            var screen = phone.Send("tap btnAbout");
            Assert.Contains("== Activity: About", screen);
            Assert.Contains("About this app", screen);

            // Back from About returns to MainActivity.
            Assert.Contains("== Activity: MainActivity", phone.Send("back"));
        }

        [Fact]
        public void MoviesAndTvShowsScansTheVideosIntoTitlesThatOpenTheirVideos()
        {
            // The first scan of a new phone lists every episode of a series, though its threads record the series'
            // details at the same time (three phones, as that race is not won every time).
            var episodes = string.Concat(Enumerable.Range(1, 8).Select(n => $"{{ \"id\": {50 + n}, \"parent\": 20, \"name\": \"Harbour Lights S01E0{n}.mkv\", \"bytes\": 2048 }},"));
            // Builds eight episode entries, S01E01 to S01E08, with ids 51 to 58 (n = 1 gives 51)
            // and parent 20, and inserts them before the seed's entry with id 23. The check runs
            // on three fresh phones.
            for (var run = 0; run < 3; run++)
            {
                // WithSeed writes the edited seed to a temporary file, starts the server with
                // --seed and deletes the file afterwards.
                using var series = LauncherSession.WithSeed(seed => seed.Replace("{ \"id\": 23,", episodes + "{ \"id\": 23,"));
                OpenLibrary(series);
                var list = series.Until("MediaListItemTitle TextView \"Harbour Lights\"", 30);
                // Row finds the index of the series' row; opening it must list one row per
                // episode, eight in all.
                Assert.Contains("LstFileItems StatefulRecyclerView rows=8", series.Send("row recyclerView " + LauncherSession.Row(list, "MediaListItemTitle", "Harbour Lights")));
            }

            using var phone = new LauncherSession();
            // The body starts with '{', so Post sends it as JSON and turns trash off on the
            // server.
            phone.Post("account/settings", "{\"trash_enabled\":false}");
            OpenLibrary(phone);
            // The scan finishes on other threads, so Until waits up to 30 seconds for the titles.
            var screen = phone.Until("MediaListItemTitle TextView \"Sintel\"", 30);
            Assert.Contains("MediaListItemSubtitle TextView \"Movie (2008)\"", screen);
            Assert.Contains("MediaListItemSubtitle TextView \"Movie (2010)\"", screen);

            // By year, newest first.
            screen = phone.Send("row spinnerSortBy 1");
            // Sorting by year, newest first, puts the 2010 title ahead of the 2008 one on the
            // sorted screen.
            Assert.True(screen.IndexOf("\"Sintel\"", StringComparison.Ordinal) < screen.IndexOf("\"Big Buck Bunny\"", StringComparison.Ordinal));

            // Trash is off: the drawer's Trash is refused on these screens, and Sharing opens.
            Assert.Contains(TrashOff, phone.Send(Drawer + "5"));
            // OKAY dismisses the refusal, and the media list stays on screen.
            Assert.Contains("MediaListItemTitle", phone.Send("tap OKAY"));

            // The row index is read from the sorted screen, because sorting changed the row order.
            screen = phone.Send("row recyclerView " + LauncherSession.Row(screen, "MediaListItemTitle", "Big Buck Bunny"));
            Assert.Contains("TxtTitle TextView \"Big Buck Bunny\"", screen);
            Assert.Contains("optionName TextView \"Big Buck Bunny (2008).mkv\"", screen);
            // Trash is refused on a title's own screen too.
            Assert.Contains(TrashOff, phone.Send(Drawer + "5"));
            Assert.Contains("TxtTitle TextView \"Big Buck Bunny\"", phone.Send("tap OKAY"));

            // The open-in-browser button hands off a view intent for the title's page on a movie
            // database.
            Assert.Contains("intent: action=android.intent.action.VIEW data=https://www.imdb.com/title/tt", phone.Send("tap ImgOpenInBrowser"));
            phone.Send("back");

            // Row 0 of the title's file list opens that video's screen.
            Assert.Contains("lblTitle TextView \"Big Buck Bunny (2008).mkv\"", phone.Send("row LstFileItems 0"));
            phone.Send("back");
            // Sharing opens without the trash refusal.
            screen = phone.Send(Drawer + "4");
            Assert.Contains("\"Your Friends\"", screen);
            Assert.DoesNotContain(TrashOff, screen);
        }

        [Fact]
        public void APlayedVideoIsRecentlyPlayedUntilCleared()
        {
            using var phone = new LauncherSession();
            // Signs in, turns the category on and opens it.
            OpenLibrary(phone);
            var screen = phone.Until("MediaListItemTitle TextView \"Big Buck Bunny\"", 30);
            phone.Send("row recyclerView " + LauncherSession.Row(screen, "MediaListItemTitle", "Big Buck Bunny"));
            phone.Send("row LstFileItems 0");
            // The first play shows a notice naming a player. After it is dismissed, the second tap
            // hands off the stream intent for file 21.
            Assert.Contains("'MX Player'", phone.Send("tap loadingButton_actionButton"));
            phone.Send("tap dialogInformDialog_btnOk");
            Assert.Contains("data=https://api.put.io/v2/files/21/stream", phone.Send("tap loadingButton_actionButton"));
            // "result cancel" returns from the player without a result; the two backs lead to the
            // category screen, where the played video is the single recent row.
            phone.Send("result cancel");
            phone.Send("back");
            screen = phone.Send("back");
            Assert.Contains("recentsList StatefulRecyclerView rows=1", screen);
            Assert.Contains("MediaListItemSubtitle TextView \"Big Buck Bunny (2008).mkv\"", screen);

            // Still there after the app starts again.
            phone.Start();
            // The recent row is still there after a relaunch on the same device folder.
            Assert.Contains("recentsList StatefulRecyclerView rows=1", phone.Send(Drawer + "6"));

            // Tapping the recent row reopens the video's screen.
            Assert.Contains("lblTitle TextView \"Big Buck Bunny (2008).mkv\"", phone.Send("row recentsList 0"));
            phone.Send("back");
            phone.Send("back");

            Assert.Contains("Are you sure that you want to clear the recent list ?", phone.Send("tap btnClearRecenList"));
            screen = phone.Send("tap YES");
            // Confirming clears the list; a toast appears and the list disappears from the screen.
            Assert.Contains("toast: Recent List Cleared", screen);
            Assert.DoesNotContain("recentsList", screen);
        }

        [Fact]
        public void UpdatePromptSendsToTheStoreAndShowsOnceADay()
        {
            using var phone = new LauncherSession();
            // Starts by hand instead of calling SignIn, because SignIn would answer No to the
            // prompt this test needs.
            phone.Start();
            phone.WaitFor("btnNext");
            // Waits for the Files list after Next; the update prompt comes later from another
            // thread.
            phone.Send("tap btnNext", "Movies");
            phone.Until(UpdatePrompt, 30);
            // Yes sends a view intent to the app's store page.
            Assert.Contains("intent: action=android.intent.action.VIEW data=market://details?id=putio.client.android", phone.Send("tap Yes"));

            phone.Start();
            // Relaunching right away on the same device folder, with three seconds of running,
            // shows no prompt.
            Assert.DoesNotContain(UpdatePrompt, phone.Send("wait 3"));
        }

        [Fact]
        public void NoUpdatePromptWhenTheStoreIsNotNewer()
        {
            // Lowers the seed's store version from 1.2.0 to 1.0, so the store no longer offers a
            // newer version.
            using var phone = LauncherSession.WithSeed(seed =>
                seed.Replace("\"putio.client.android\": \"1.2.0\"", "\"putio.client.android\": \"1.0\""));
            phone.Start();
            phone.WaitFor("btnNext");
            phone.Send("tap btnNext", "Movies");
            Assert.DoesNotContain(UpdatePrompt, phone.Send("wait 3"));
        }

        /// <summary>Signs in, turns Movies &amp; TV Shows on in Settings (which starts a scan) and opens it.</summary>
        private static void OpenLibrary(LauncherSession phone)
        {
            phone.SignIn();
            phone.Send(Drawer + "7");
            phone.Send("tap swEnableMoviesAndTvShows");
            // The scan started by the switch may still be running, so callers wait for titles with
            // Until.
            phone.Send(Drawer + "6");
        }

        private static string Preferences(LauncherSession phone)
        {
            // The app's shared preferences file inside the device folder, where the signed-in
            // token is stored; the logout and refused-token tests read and edit it.
            return Path.Combine(phone.Device, "data/data/putio.client.android/shared_prefs/putio.client.android_preferences.xml");
        }
    }
}
