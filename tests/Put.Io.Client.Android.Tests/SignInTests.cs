/*
 * Checks that signing in from the Login screen lands on the files list with the quota line, and
 * that starting the same session again opens MainActivity directly because the sign-in was kept.
 */
using Xunit;

namespace Put.Io.Client.Android.Tests
{
    public class SignInTests
    {
        [Fact]
        public void SignsInToTheFilesListAndTheNextStartSkipsTheLogin()
        {
            using var phone = new LauncherSession();
            phone.Start();
            var screen = phone.WaitFor("btnNext");
            Assert.Contains("started: Login", screen);

            phone.Send("tap btnNext");
            screen = phone.Until(seen => seen.Contains("Movies") && seen.Contains("of 10 GB free"));
            Assert.Contains("== Activity: MainActivity", screen);
            Assert.Contains("lblViewTitle TextView \"Your Files\"", screen);

            phone.Start();
            screen = phone.WaitFor("== end");
            Assert.Contains("started: MainActivity", screen);
            // The absence of Login on the second start shows that the stored sign-in was reused.
            Assert.DoesNotContain("started: Login", screen);
            phone.Until("Movies");
        }
    }
}
