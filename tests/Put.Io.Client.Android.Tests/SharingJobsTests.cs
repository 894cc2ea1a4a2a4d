using System;
using System.Net.Http;
using Xunit;

namespace Put.Io.Client.Android.Tests
{
    /// <summary>
    /// Friends and sharing as a user drives them from the launcher (J20–J24), and the refusals those jobs rest on.
    /// </summary>
    public class SharingJobsTests
    {
        private const string Token = "oauth_token=demo-token-7f3a9c";
        private static readonly HttpClient Http = new HttpClient();

        [Fact]
        public void FriendsTabApprovesDeniesInvitesAndUnfriendsOnBothSides()
        {
            using var phone = new LauncherSession();
            Call(phone, HttpMethod.Post, "/v2/friends/demo/request?oauth_token=ana-token-0b6f77");
            SignIn(phone);
            Send(phone, "wait", "[4] OptionCount TextView \"2\"");

            var screen = Send(phone, "row lstDrawerOptions 4", "FriendItemName TextView \"ana\"");
            Assert.Contains("[0] FriendItemName TextView \"tomas\"", screen);
            Assert.Contains("[0] FriendActionButton2 Button \"DELETE\"", screen);
            Assert.Contains("[1] FriendItemName TextView \"mira\"", screen);
            Assert.Contains("[1] FriendActionButton1 Button \"Y\"", screen);

            screen = Send(phone, "row recyclerView 1 FriendActionButton1", "[1] FriendActionButton2 Button \"DELETE\"");
            Assert.Contains("[4] OptionCount TextView \"1\"", screen);
            Assert.Contains("\"demo\"", Call(phone, HttpMethod.Get, "/v2/friends/list?oauth_token=mira-token-c82e14"));
            Send(phone, "row recyclerView 2 FriendActionButton2", "recyclerView StatefulRecyclerView rows=2");
            Assert.DoesNotContain("\"ana\"", Call(phone, HttpMethod.Get, "/v2/friends/waiting-requests?" + Token));

            phone.Send("tap btnAddFriend");
            phone.Send("type SearchFriendDialogTextFilterField an");
            Send(phone, "tap SearchFriendDialogSearchButton", "[0] FriendActionButton2 Button \"INVITE\"");
            Send(phone, "row SearchFriendDialogSearchedFriendsList 0 FriendActionButton2", "FriendItemStatus TextView \"Awaiting approval\"");
            Assert.Contains("\"demo\"", Call(phone, HttpMethod.Get, "/v2/friends/waiting-requests?oauth_token=ana-token-0b6f77"));
            phone.Send("tap SearchFriendDialogCloseButton");

            Send(phone, "row recyclerView 0 FriendActionButton2", "Are you sure to delete this friend ?");
            screen = Send(phone, "tap OKAY", "recyclerView StatefulRecyclerView rows=1");
            Assert.Contains("[0] FriendItemName TextView \"mira\"", screen);
            Assert.DoesNotContain("\"demo\"", Call(phone, HttpMethod.Get, "/v2/friends/list?oauth_token=tomas-token-51c0d2"));
        }

        [Fact]
        public void SharesSelectedFilesWithAFriendAndTheSharedFilesTabListsThem()
        {
            using var phone = new LauncherSession();
            SignIn(phone);
            Send(phone, "row recyclerViewFiles 2", "photos-and-notes.zip");
            phone.Send("longrow recyclerViewFiles 0");
            phone.Send("tap fabMain");
            Send(phone, "tap Share File", "== Dialog: SelectFriendsDialog");
            phone.Send("row select_user_lstSearchedFriends 0");
            Send(phone, "tap select_user_btnSelect", "toast: The file was shared successfully !");
            Assert.Contains("photos-and-notes.zip", Call(phone, HttpMethod.Get, "/v2/files/shared?" + Token));

            phone.Send("row lstDrawerOptions 4");
            var screen = Send(phone, "tap Shared Files", "fileName TextView \"photos-and-notes.zip\"");
            Assert.Contains("fileName TextView \"notes.txt\"", screen);
        }

        [Fact]
        public void SharesAVideoByEmailFromItsDetailScreen()
        {
            using var phone = new LauncherSession();
            SignIn(phone);
            Send(phone, "row recyclerViewFiles 1", "Sintel (2010).mp4");
            Send(phone, "row recyclerViewFiles 0", "btnShareFile");
            phone.Send("tap btnShareFile");
            phone.Send("tap Someone else (by Email)");
            Send(phone, "tap btnOk", "== Dialog: ShareFileDialog");
            phone.Send("type CreateFileObjectDialogFileNameTextField Demo");
            phone.Send("type CreateFileObjectDialogDirectoryNameTextField Watch this & enjoy");
            phone.Send("type ShareFileDialogReceiverEmailAddressField sam@mail.example");
            Send(phone, "tap Share", "toast: The file was shared successfully !");
            Assert.Contains("\"receiver_mail\":\"sam@mail.example\",\"user_file\":{\"id\":23", Call(phone, HttpMethod.Get, "/v2/files/public/list?" + Token));
        }

        [Fact]
        public void UnsharesAFileFromTheSharedFilesTab()
        {
            using var phone = new LauncherSession();
            SignIn(phone);
            phone.Send("row lstDrawerOptions 4");
            var screen = Send(phone, "tap Shared Files", "fileName TextView \"notes.txt\"");
            Assert.Contains("fileDetails TextView \"Shared with 1 Person\"", screen);
            Send(phone, "row recyclerView 0 action", "Are you sure to unshare this file ?");
            Send(phone, "tap OKAY", "recyclerView StatefulRecyclerView rows=0");
            Assert.Contains("\"shared\":[]", Call(phone, HttpMethod.Get, "/v2/files/shared?" + Token));
            Send(phone, "wait", "txtLoadingText TextView \"Nothing shared.\"");
        }

        [Fact]
        public void RevokesAnEmailShareFromThePublicSharesTab()
        {
            using var phone = new LauncherSession();
            SignIn(phone);
            phone.Send("row lstDrawerOptions 4");
            var screen = Send(phone, "tap Public Shares", "SharedFileItemName TextView \"Big Buck Bunny (2008).mkv\"");
            Assert.Contains("Shared with friend@mail.example and will expire in", screen);
            Send(phone, "row sf_rv_sharedFiles 0 SharedFileItemActionButton", "Are you sure to unshare this file ?");
            Send(phone, "tap OKAY", "sf_rv_sharedFiles StatefulRecyclerView rows=0");
            Assert.Contains("\"links\":[]", Call(phone, HttpMethod.Get, "/v2/files/public/list?" + Token));
        }

        [Fact]
        public void FriendActionsTheCodeOrTheServerRefuseLeaveAToastOrADisabledButton()
        {
            using var phone = new LauncherSession();
            SignIn(phone);
            phone.Send("row lstDrawerOptions 4");
            phone.Send("tap btnAddFriend");
            phone.Send("type SearchFriendDialogTextFilterField ana");
            var screen = Send(phone, "type SearchFriendDialogTextFilterField", "== end");
            Assert.Contains("SearchFriendDialogSearchButton Button \"Search\" disabled", screen);
            Assert.Contains("'SearchFriendDialogSearchButton' is disabled", Send(phone, "tap SearchFriendDialogSearchButton", "== end"));

            phone.Send("type SearchFriendDialogTextFilterField ana");
            Send(phone, "tap SearchFriendDialogSearchButton", "Button \"INVITE\"");
            Call(phone, HttpMethod.Post, "/v2/friends/ana/request?" + Token);
            Send(phone, "row SearchFriendDialogSearchedFriendsList 0 FriendActionButton2", "toast: For some reason we couldn't invite your friend.");
            phone.Send("tap SearchFriendDialogCloseButton");

            Call(phone, HttpMethod.Post, "/v2/friends/mira/deny?" + Token);
            Send(phone, "row recyclerView 1 FriendActionButton1", "toast: For some reason we couldn't accept the invitation.");
        }

        [Fact]
        public void SharingWithoutFriendsOrPastThePublicShareLimitIsRefused()
        {
            using var phone = new LauncherSession();
            Call(phone, HttpMethod.Get, "/v2/friends/demo/unfriend?oauth_token=tomas-token-51c0d2");
            for (var i = 0; i < 9; i++)
            {
                Call(phone, HttpMethod.Post, "/v2/files/21/share_public?" + Token, $"sender_name=a&sender_message=b&receiver_mail=p{i}@mail.example");
            }

            SignIn(phone);
            Send(phone, "row recyclerViewFiles 1", "Sintel (2010).mp4");
            phone.Send("longrow recyclerViewFiles 0");
            phone.Send("tap fabMain");
            Send(phone, "tap Share File", "== Dialog: ShareFileDialog");
            phone.Send("type CreateFileObjectDialogFileNameTextField Demo");
            var screen = Send(phone, "type CreateFileObjectDialogDirectoryNameTextField Hi", "== end");
            Assert.Contains("CreateFileObjectDialogCreateButton Button \"Share\" disabled", screen);
            phone.Send("type ShareFileDialogReceiverEmailAddressField sam@mail.example");
            Send(phone, "tap Share", "toast: We couldn't share the file because you have reached the maximum public share limit.");
            Assert.DoesNotContain("sam@mail.example", Call(phone, HttpMethod.Get, "/v2/files/public/list?" + Token));

            Send(phone, "tap imgBackButton", "welcome.txt");
            phone.Send("longrow recyclerViewFiles 3");
            phone.Send("tap fabMain");
            Send(phone, "tap Share File", "Looks like you don't have any friends on Put.io yet. You can share videos, one at a time with anyone, though.");
        }

        [Fact]
        public void UnsharingWhatTheServerNoLongerHoldsShowsTheFailureToast()
        {
            using var phone = new LauncherSession();
            SignIn(phone);
            phone.Send("row lstDrawerOptions 4");
            Send(phone, "tap Shared Files", "fileName TextView \"notes.txt\"");
            phone.Send("row recyclerView 0 action");
            Call(phone, HttpMethod.Post, "/v2/files/delete?" + Token, "file_ids=11");
            Send(phone, "tap OKAY", "toast: For some reason we couldn't unshare this file.");

            Send(phone, "tap Public Shares", "SharedFileItemName TextView \"Big Buck Bunny (2008).mkv\"");
            phone.Send("row sf_rv_sharedFiles 0 SharedFileItemActionButton");
            Call(phone, HttpMethod.Delete, "/v2/files/public/list/701?" + Token);
            Send(phone, "tap OKAY", "toast: For some reason we couldn't unshare this file.");
        }

        /// <summary>Signs in on a new phone, closes the update question and returns the Files screen.</summary>
        private static string SignIn(LauncherSession phone)
        {
            phone.Start();
            phone.WaitFor("btnNext");
            phone.Send("tap btnNext");
            phone.WaitFor("== Dialog: ConfirmDialog");
            return Send(phone, "tap No", "optionName TextView \"welcome.txt\"");
        }

        /// <summary>Types the command, then lets the app run until <paramref name="text"/> shows (work ends on other threads).</summary>
        private static string Send(LauncherSession phone, string command, string text) => Until(phone, command, seen => seen.Contains(text));

        /// <summary>Types the command, then lets the app run until a screen it prints is <paramref name="done"/>.</summary>
        private static string Until(LauncherSession phone, string command, Func<string, bool> done)
        {
            phone.Send(command);
            for (var i = 0; ; i++)
            {
                var seen = phone.WaitFor("== end");
                if (done(seen))
                {
                    return seen;
                }

                if (i == 15)
                {
                    throw new TimeoutException("The screen did not come; the last one:\n" + seen);
                }

                phone.Send("wait 1");
            }
        }

        /// <summary>Calls the API replacement directly (another user or device acting), returning the answer's body.</summary>
        private static string Call(LauncherSession phone, HttpMethod method, string path, string form = null)
        {
            var request = new HttpRequestMessage(method, phone.Address + path);
            if (form != null)
            {
                request.Content = new StringContent(form, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
            }

            return Http.Send(request).Content.ReadAsStringAsync().GetAwaiter().GetResult();
        }
    }
}
