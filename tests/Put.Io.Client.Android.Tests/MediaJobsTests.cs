/*
 * Each test signs in on a fresh phone, opens a video or audio file from the seeded folders and
 * starts a play. It then asserts on the intent or "cast:" lines the launcher prints. Server-side
 * effects are checked through Get and GetJson, or through the Requests log of "METHOD /path"
 * entries. Upload, Post to files/delete and the Slow path change or delay the server while the app
 * is running, and WaitForServer polls the server until the app's background work has reached it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Xunit;

namespace Put.Io.Client.Android.Tests
{
    /// <summary>
    /// Video and audio from the launcher: play (player intent, remembered place), next and previous, MP4 conversion,
    /// subtitles and Cast.
    /// </summary>
    public class MediaJobsTests
    {
        [Fact]
        public void PlaysAVideoWithItsSubtitlesAndThePlayersPositionIsStoredForTheNextPlay()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            // Names the player package to use; the intent below targets an activity class of that
            // package.
            phone.Send("player com.mxtech.videoplayer.ad");
            OpenVideo(phone, "Big Buck Bunny (2008).mkv");

            phone.Send("tap loadingButton_actionButton");
            var screen = phone.WaitFor("intent: ");
            // The stream URL carries the user's token, because Call-style access passes the token
            // as a query parameter.
            Assert.Contains($"data=https://api.put.io/v2/files/21/stream?oauth_token={LauncherSession.Token} type=video/* class=com.mxtech.videoplayer.ad.ActivityScreen", screen);
            // The seeded place is 42 seconds, which the intent gives in milliseconds as 42000.
            Assert.Contains("position=42000", screen);
            Assert.Contains($"subs=[https://api.put.io/v2/files/21/subtitles/22?oauth_token={LauncherSession.Token}]", screen);
            Assert.Contains("subs.name=[Big Buck Bunny (2008).srt]", screen);

            // Played again at once, while the place is still on its way to the server.
            phone.Slow = "/start-from/set";
            // Reports that the player returned at 95000 ms of 600000. Slow makes the server answer
            // "/start-from/set" half a second late, so the immediate replay must take its position
            // from the app before the server has it.
            phone.Send($"result ok https://api.put.io/v2/files/21/stream?oauth_token={LauncherSession.Token} position=95000 duration=600000");
            phone.Send("tap loadingButton_actionButton");
            Assert.Contains("position=95000", phone.WaitFor("intent: "));
            // The server stores whole seconds, so 95000 ms appears there as 95.
            WaitForServer(phone, "files/21", "\"start_from\":95,");

            // The next start of the app reads the place from the server.
            phone.Start();
            // A new process has no player choice yet, so it is named again; the position now comes
            // from the server.
            phone.Send("player com.mxtech.videoplayer.ad");
            OpenVideo(phone, "Big Buck Bunny (2008).mkv");
            phone.Send("tap loadingButton_actionButton");
            phone.WaitFor("position=95000");
        }

        [Fact]
        public void ThePlayerNoticeComesOnceAndAFailedStreamRequestGivesTheToast()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            OpenVideo(phone, "Big Buck Bunny (2008).mkv");
            // Deletes the video on the server after its screen has opened, so the stream request
            // fails.
            phone.Post("files/delete", "file_ids=21");

            phone.Send("tap loadingButton_actionButton");
            // The first play shows the player notice, and dismissing it goes on to the request
            // that fails.
            phone.WaitFor("Currently the only player that lets us embed subtitle data");
            phone.Send("tap OKAY");
            phone.WaitFor("toast: Oops... Something happened while we were trying to get the video stream.");

            phone.Send("tap loadingButton_actionButton");
            var screen = phone.WaitFor("toast: Oops... Something happened while we were trying to get the video stream.");
            // The second play skips the notice and shows only the failure toast.
            Assert.DoesNotContain("Currently the only player", screen);
        }

        [Fact]
        public void PlaysAudioAndGoesToTheNextAndBackToThePreviousTrack()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            phone.Send("tap Music");
            phone.WaitFor("Evening Song.mp3");
            phone.Send("tap Evening Song.mp3");
            phone.WaitFor("btn_nextAudio");

            // Next goes to the following track of the folder; playing it hands off an audio intent
            // for file 32.
            phone.Send("tap btn_nextAudio");
            phone.WaitFor("lbl_title TextView \"Morning Song.mp3\"");
            phone.Send("tap loadingButton_actionButton");
            var screen = phone.WaitFor("intent: ");
            Assert.Contains($"data=https://api.put.io/v2/files/32/stream.mp3?oauth_token={LauncherSession.Token} type=audio/*", screen);

            phone.Send("back");
            // Back from the player, Previous returns to the first track.
            phone.Send("tap btn_previousAudio");
            phone.WaitFor("lbl_title TextView \"Evening Song.mp3\"");
        }

        [Fact]
        public void GoesToTheNextVideoAnotherClientAddedAndBack()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            phone.Send("tap Movies");
            phone.WaitFor("Sintel (2010).mp4");
            // The file reaches the server only after the Movies list was shown, yet the next-video
            // button still finds it.
            Upload(phone, 20, "Tears of Steel (2012).mkv");
            phone.Send("tap Sintel (2010).mp4");
            phone.WaitFor("btnNextVideo");

            phone.Send("tap btnNextVideo");
            phone.WaitFor("lblTitle TextView \"Tears of Steel (2012).mkv\"");
            phone.Send("tap btnPreviousVideo");
            phone.WaitFor("lblTitle TextView \"Sintel (2010).mp4\"");
        }

        [Fact]
        public void ANextVideoDeletedMeanwhileGivesTheMessage()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            phone.Send("tap Movies");
            phone.WaitFor("Sintel (2010).mp4");
            var id = Upload(phone, 20, "Tears of Steel (2012).mkv");
            phone.Send("tap Sintel (2010).mp4");
            phone.WaitFor("btnNextVideo");
            // Deletes the uploaded file after the video screen opened, so moving to the next video
            // finds nothing.
            phone.Post("files/delete", "file_ids=" + id);

            phone.Send("tap btnNextVideo");
            phone.WaitFor("toast: We couldn't find the video. Perhaps the file was delete ?!");
        }

        [Fact]
        public void ConvertsToMp4AndOffersTheMp4WhenPlaying()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            OpenVideo(phone, "Big Buck Bunny (2008).mkv");
            // The error badge means no MP4 version exists yet.
            phone.WaitFor("drawable=round_view_error_or_not_available");

            phone.Send("tap imgMp4ConversionProgress");
            phone.WaitFor("Do you want to convert this file to MP4 ?");
            phone.Send("tap Yes");
            // The warning badge shows while the conversion runs, and tapping it then only shows a
            // toast.
            phone.WaitFor("drawable=round_view_warning");
            phone.Send("tap imgMp4ConversionProgress");
            phone.WaitFor("toast: Please wait a while. Your file is still been converted to Mp4.");
            // The conversion status is polled in the background, so Until waits up to 30 seconds
            // for 100 percent and success.
            phone.Until("progress=100 drawable=round_view_success", 30);
            Assert.Contains("\"status\":\"COMPLETED\"", phone.Get("files/21/mp4"));

            // Once converted, the status is not asked again.
            phone.Send("wait 1");
            // Counts the status requests logged so far; after 11 more seconds the count must be
            // the same, which proves that polling stopped at completion.
            var polls = phone.Requests.Count(r => r == "GET /v2/files/21/mp4");
            phone.Send("wait 11");
            Assert.Equal(polls, phone.Requests.Count(r => r == "GET /v2/files/21/mp4"));

            phone.Send("tap loadingButton_actionButton");
            // OKAY dismisses the player notice; the app then asks whether to stream the original
            // or the converted MP4.
            phone.Send("tap OKAY");
            phone.WaitFor("What file should we stream ?");
            phone.Send("tap Converted Mp4 File ( 6.00 KB )");
            phone.Send("tap OKAY");
            // Choosing the converted file streams it from the mp4 endpoint.
            phone.WaitFor($"intent: action=android.intent.action.VIEW data=https://api.put.io/v2/files/21/mp4/stream?oauth_token={LauncherSession.Token}");
        }

        [Fact]
        public void OffersTheSubtitlesOfAVideoAndSaysWhenThereAreNone()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            OpenVideo(phone, "Big Buck Bunny (2008).mkv");
            // With exactly one subtitle, the badge offers to download it. Yes saves it under the
            // device folder's Download directory, in a folder named after the video.
            phone.Send("tap imgCcAvailabilityStatus");
            phone.WaitFor("Would you like to download the only available subtitle ?");
            phone.Send("tap Yes");
            phone.WaitFor("notification: [eng]-Big Buck Bunny (2008).srt: Download complete.");
            var saved = System.IO.Path.Combine(phone.Device, "storage/emulated/0/Download/Client for Put.io/Big Buck Bunny (2008).mkv/[eng]-Big Buck Bunny (2008).srt");
            Assert.Contains("A big rabbit wakes up.", System.IO.File.ReadAllText(saved));

            phone.Send("back");
            phone.Send("tap Sintel (2010).mp4");
            // This video has no subtitles, so its badge shows the error background and tapping it
            // gives a toast.
            phone.WaitFor("background=round_view_error_or_not_available");
            phone.Send("tap imgCcAvailabilityStatus");
            phone.WaitFor("toast: Look like Put.io couldn't find any subtitles for this video.");
        }

        [Fact]
        public void CastsAVideoSavesItsProgressAndAdvancesToTheNextAtItsEnd()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            // Turns on playing the next video in settings, then goes back to the files with drawer
            // row 0.
            phone.Send("row lstDrawerOptions 7");
            phone.Send("tap swAutoPlayNextVideoFile");
            phone.WaitFor("swAutoPlayNextVideoFile Switch \"Play the next video file\" checked");
            phone.Send("row lstDrawerOptions 0");
            // Connects the launcher's cast device; from then on, play loads media on it instead of
            // handing off an intent.
            phone.Send("cast connect");
            phone.WaitFor("cast: connected to Living Room TV");
            OpenVideo(phone, "Big Buck Bunny (2008).mkv");

            phone.Send("tap loadingButton_actionButton");
            var screen = phone.WaitFor("cast: load ");
            Assert.Contains("== Activity: CustomExpandedControllerActivity", screen);
            Assert.Contains($"cast: load https://api.put.io/v2/files/21/stream?oauth_token={LauncherSession.Token} type=video/x-matroska title=Big Buck Bunny (2008).mkv", screen);
            Assert.Contains("/screenshots/21.jpg]", screen);
            // The subtitle is sent as a WebVTT track and made active, and playback starts from the
            // stored 42000 ms.
            Assert.Contains($"tracks=[0 text/vtt eng Big Buck Bunny (2008).srt https://api.put.io/v2/files/21/subtitles/22?format=webvtt&oauth_token={LauncherSession.Token}] active=[0] from=42000", screen);
            Assert.DoesNotContain("intent: ", screen);

            phone.Send("back");
            phone.WaitFor("text1 TextView \"Big Buck Bunny (2008).mkv\"");
            // Until ignores the screen here and, every half second, asks the server whether the
            // saved place has passed 42 seconds, which shows that progress is saved while casting.
            phone.Until(_ => (double)phone.GetJson("files/21")["file"]["start_from"] > 42, 20);

            phone.Send("back");
            // Ending the cast media with auto-play on loads the next video's MP4 stream, file 23,
            // and resets the finished video's place to 0.
            phone.Send("cast end");
            screen = phone.WaitFor("cast: load ");
            Assert.Contains("toast: Playing next video file, 'Sintel (2010).mp4'.", screen);
            Assert.Contains($"cast: load https://api.put.io/v2/files/23/mp4/stream?oauth_token={LauncherSession.Token} type=video/mp4 title=Sintel (2010).mp4", screen);
            WaitForServer(phone, "files/21", "\"start_from\":0,");

            phone.Send("back");
            // Tapping the mini controller's title opens the now-playing video's screen.
            phone.Send("tap textView");
            phone.WaitFor("lblTitle TextView \"Sintel (2010).mp4\"");
        }

        [Fact]
        public void CastsAnAudioFileOncePerPlayEvenAfterTheAppCameBack()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            phone.Send("cast connect");
            phone.Send("tap Music");
            phone.WaitFor("Evening Song.mp3");
            phone.Send("tap Evening Song.mp3");
            phone.WaitFor("btn_nextAudio");

            // Two plays with a back in between; each play's output must hold exactly one load line
            // for the track.
            for (var play = 0; play < 2; play++)
            {
                phone.Send("tap loadingButton_actionButton");
                var screen = phone.WaitFor("cast: load ");
                var load = $"cast: load https://api.put.io/v2/files/31/stream.mp3?oauth_token={LauncherSession.Token} type=audio/mpeg title=Evening Song.mp3 images=[https://media.example/";
                // Splits the output on '\n' and matches lines by their ordinal prefix, so one play
                // that loads twice fails Assert.Single.
                Assert.Single(screen.Split('\n'), line => line.StartsWith(load, StringComparison.Ordinal));
                phone.Send("back");
            }
        }

        /// <summary>Opens a video of the Movies folder and waits for its subtitle badge.</summary>
        private static void OpenVideo(LauncherSession phone, string name)
        {
            phone.Send("tap Movies");
            phone.WaitFor(name);
            phone.Send("tap " + name);
            // The success background on the subtitle badge is the sign that the video screen has
            // finished loading.
            phone.WaitFor("viewCcAvailabilityStatusBackground LinearLayout background=round_view_success");
        }

        /// <summary>Uploads a small file as another client would; returns its id.</summary>
        private static long Upload(LauncherSession phone, long parentId, string name)
        {
            // The multipart part is 2048 zero bytes in the field "file". The path already holds
            // '?', so the token is appended with '&'.
            using var form = new MultipartFormDataContent { { new ByteArrayContent(new byte[2048]), "file", name } };
            var json = phone.Post($"files/upload?parent_id={parentId}", form);
            // The upload answer is JSON, and the new id is read from its "file" object.
            return System.Text.Json.JsonDocument.Parse(json).RootElement.GetProperty("file").GetProperty("id").GetInt64();
        }

        /// <summary>Waits until the server's answer for <paramref name="path"/> holds <paramref name="text"/>.</summary>
        private static void WaitForServer(LauncherSession phone, string path, string text)
        {
            // Each round lets the app run half a second and asks the server again, for up to 20
            // seconds.
            phone.Until(_ => phone.Get(path).Contains(text));
        }
    }
}
