/*
 * Drives the app through LauncherSession with text commands such as tap, row, longrow, type and
 * wait, and checks both the rendered screen text and the server's own records. Get, Post and
 * Delete act on the server directly, optionally with another seeded user's token, to set up state
 * or confirm what the app did. Each test opens its own session and depends on seeded friendships,
 * shared files and public shares, in which the signed-in user appears as demo. Several tests
 * change the server between showing a screen and confirming an action, so the app's request meets
 * a refusal and the test looks for the failure toast.
 */
using Xunit;

namespace Put.Io.Client.Android.Tests
{
    /// <summary>
    /// Friends and sharing as a user drives them from the launcher, and the refusals those jobs rest on.
    /// </summary>
    public class SharingJobsTests
    {
        [Fact]
        public void FriendsTabApprovesDeniesInvitesAndUnfriendsOnBothSides()
        {
            using var phone = new LauncherSession();
            // Before sign-in, ana sends demo a friend request, which together with mira's seeded
            // request makes the badge on drawer row 4 read 2.
            phone.Post("friends/demo/request", token: "ana-token-0b6f77");
            phone.SignIn();
            phone.SendUntil("wait", "[4] OptionCount TextView \"2\"");

            var screen = phone.SendUntil("row lstDrawerOptions 4", "FriendItemName TextView \"ana\"");
            // Row 0 is tomas, an existing friend with a DELETE action. Row 1 is mira, who is
            // pending and has a Y accept button.
            Assert.Contains("[0] FriendItemName TextView \"tomas\"", screen);
            Assert.Contains("[0] FriendActionButton2 Button \"DELETE\"", screen);
            Assert.Contains("[1] FriendItemName TextView \"mira\"", screen);
            Assert.Contains("[1] FriendActionButton1 Button \"Y\"", screen);

            // Accepting mira turns her row into a friend with DELETE and drops the badge to 1. Her
            // own friend list, read with her token, now contains demo.
            screen = phone.SendUntil("row recyclerView 1 FriendActionButton1", "[1] FriendActionButton2 Button \"DELETE\"");
            Assert.Contains("[4] OptionCount TextView \"1\"", screen);
            Assert.Contains("\"demo\"", phone.Get("friends/list", token: "mira-token-c82e14"));
            // The second button on ana's row denies her request, so the list falls to two rows,
            // the badge disappears and the server no longer holds her request.
            screen = phone.SendUntil("row recyclerView 2 FriendActionButton2", "recyclerView StatefulRecyclerView rows=2");
            Assert.DoesNotContain("[4] OptionCount", screen);
            Assert.DoesNotContain("\"ana\"", phone.Get("friends/waiting-requests"));

            phone.Send("tap btnAddFriend");
            phone.Send("type SearchFriendDialogTextFilterField an");
            // The filter "an" matches ana, who is offered with INVITE.
            phone.SendUntil("tap SearchFriendDialogSearchButton", "[0] FriendActionButton2 Button \"INVITE\"");
            phone.SendUntil("row SearchFriendDialogSearchedFriendsList 0 FriendActionButton2", "FriendItemStatus TextView \"Awaiting approval\"");
            // The invite shows up on ana's side as a waiting request from demo.
            Assert.Contains("\"demo\"", phone.Get("friends/waiting-requests", token: "ana-token-0b6f77"));
            phone.Send("tap SearchFriendDialogCloseButton");

            // Deleting tomas asks for confirmation first. After OKAY only mira is left, and
            // tomas's own list no longer holds demo.
            phone.SendUntil("row recyclerView 0 FriendActionButton2", "Are you sure to delete this friend ?");
            screen = phone.SendUntil("tap OKAY", "recyclerView StatefulRecyclerView rows=1");
            Assert.Contains("[0] FriendItemName TextView \"mira\"", screen);
            Assert.DoesNotContain("\"demo\"", phone.Get("friends/list", token: "tomas-token-51c0d2"));
        }

        [Fact]
        public void SharesSelectedFilesWithAFriendAndTheSharedFilesTabListsThem()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            phone.SendUntil("row recyclerViewFiles 2", "photos-and-notes.zip");
            // The long press selects a file, and the floating button's Share File acts on it.
            // Because demo has friends, the friend picker opens.
            phone.Send("longrow recyclerViewFiles 0");
            phone.Send("tap fabMain");
            phone.SendUntil("tap Share File", "== Dialog: SelectFriendsDialog");
            phone.Send("row select_user_lstSearchedFriends 0");
            phone.SendUntil("tap select_user_btnSelect", "toast: The file was shared successfully !");
            // The server's shared-files record now includes the zip.
            Assert.Contains("photos-and-notes.zip", phone.Get("files/shared"));

            phone.Send("row lstDrawerOptions 4");
            // The Shared Files tab lists the new share beside the seeded notes.txt share.
            var screen = phone.SendUntil("tap Shared Files", "fileName TextView \"photos-and-notes.zip\"");
            Assert.Contains("fileName TextView \"notes.txt\"", screen);
        }

        [Fact]
        public void SharesAVideoByEmailFromItsDetailScreen()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            phone.SendUntil("row recyclerViewFiles 1", "Sintel (2010).mp4");
            // Opening the video shows its detail screen, which carries btnShareFile.
            phone.SendUntil("row recyclerViewFiles 0", "btnShareFile");
            phone.Send("tap btnShareFile");
            phone.Send("tap Someone else (by Email)");
            phone.SendUntil("tap btnOk", "== Dialog: ShareFileDialog");
            // The share dialog reuses the CreateFileObjectDialog field ids for its first two
            // fields, and the second value contains an ampersand.
            phone.Send("type CreateFileObjectDialogFileNameTextField Demo");
            phone.Send("type CreateFileObjectDialogDirectoryNameTextField Watch this & enjoy");
            phone.Send("type ShareFileDialogReceiverEmailAddressField sam@mail.example");
            phone.SendUntil("tap Share", "toast: The file was shared successfully !");
            // The public-share record pairs the typed receiver with file id 23, the video this
            // test opened.
            Assert.Contains("\"receiver_mail\":\"sam@mail.example\",\"user_file\":{\"id\":23", phone.Get("files/public/list"));
        }

        [Fact]
        public void UnsharesAFileFromTheSharedFilesTab()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            phone.Send("row lstDrawerOptions 4");
            var screen = phone.SendUntil("tap Shared Files", "fileName TextView \"notes.txt\"");
            // notes.txt is seeded as shared with exactly one friend.
            Assert.Contains("fileDetails TextView \"Shared with 1 Person\"", screen);
            phone.SendUntil("row recyclerView 0 action", "Are you sure to unshare this file ?");
            // After OKAY the list is empty, the server's shared list is empty, and a wait brings
            // up the empty-state text.
            phone.SendUntil("tap OKAY", "recyclerView StatefulRecyclerView rows=0");
            Assert.Contains("\"shared\":[]", phone.Get("files/shared"));
            phone.SendUntil("wait", "txtLoadingText TextView \"Nothing shared.\"");
        }

        [Fact]
        public void RevokesAnEmailShareFromThePublicSharesTab()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            phone.Send("row lstDrawerOptions 4");
            var screen = phone.SendUntil("tap Public Shares", "SharedFileItemName TextView \"Big Buck Bunny (2008).mkv\"");
            // The seeded public share of the mkv shows its recipient and how long it has left.
            Assert.Contains("Shared with friend@mail.example and will expire in", screen);
            phone.SendUntil("row sf_rv_sharedFiles 0 SharedFileItemActionButton", "Are you sure to unshare this file ?");
            phone.SendUntil("tap OKAY", "sf_rv_sharedFiles StatefulRecyclerView rows=0");
            Assert.Contains("\"links\":[]", phone.Get("files/public/list"));
        }

        [Fact]
        public void FriendActionsTheCodeOrTheServerRefuseLeaveAToastOrADisabledButton()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            phone.Send("row lstDrawerOptions 4");
            phone.Send("tap btnAddFriend");
            phone.Send("type SearchFriendDialogTextFilterField ana");
            // Typing with no text clears the filter, and Search then renders as disabled and
            // refuses a tap.
            var screen = phone.Send("type SearchFriendDialogTextFilterField");
            Assert.Contains("SearchFriendDialogSearchButton Button \"Search\" disabled", screen);
            Assert.Contains("'SearchFriendDialogSearchButton' is disabled", phone.Send("tap SearchFriendDialogSearchButton"));

            phone.Send("type SearchFriendDialogTextFilterField ana");
            phone.SendUntil("tap SearchFriendDialogSearchButton", "Button \"INVITE\"");
            // ana is invited on the server after the search has shown INVITE, so the app's own
            // invite is refused and a toast reports it.
            phone.Post("friends/ana/request");
            phone.SendUntil("row SearchFriendDialogSearchedFriendsList 0 FriendActionButton2", "toast: For some reason we couldn't invite your friend.");
            phone.Send("tap SearchFriendDialogCloseButton");

            // mira's request is denied on the server, so accepting her row fails with a toast.
            phone.Post("friends/mira/deny");
            phone.SendUntil("row recyclerView 1 FriendActionButton1", "toast: For some reason we couldn't accept the invitation.");
        }

        [Fact]
        public void SharingWithoutFriendsOrPastThePublicShareLimitIsRefused()
        {
            using var phone = new LauncherSession();
            // tomas unfriends demo, which leaves demo with no friends. The nine public shares of
            // file 21 bring the account to the limit that the later toast names.
            phone.Post("friends/demo/unfriend", token: "tomas-token-51c0d2");
            for (var i = 0; i < 9; i++)
            {
                phone.Post("files/21/share_public", $"sender_name=a&sender_message=b&receiver_mail=p{i}@mail.example");
            }

            phone.SignIn();
            phone.SendUntil("row recyclerViewFiles 1", "Sintel (2010).mp4");
            phone.Send("longrow recyclerViewFiles 0");
            phone.Send("tap fabMain");
            // With no friends, Share File opens the email dialog instead of the friend picker.
            phone.SendUntil("tap Share File", "== Dialog: ShareFileDialog");
            phone.Send("type CreateFileObjectDialogFileNameTextField Demo");
            var screen = phone.Send("type CreateFileObjectDialogDirectoryNameTextField Hi");
            // With only the first two fields filled in, Share stays disabled until a receiver
            // address is typed.
            Assert.Contains("CreateFileObjectDialogCreateButton Button \"Share\" disabled", screen);
            phone.Send("type ShareFileDialogReceiverEmailAddressField sam@mail.example");
            phone.SendUntil("tap Share", "toast: We couldn't share the file because you have reached the maximum public share limit.");
            // The refused share leaves no record for the new receiver.
            Assert.DoesNotContain("sam@mail.example", phone.Get("files/public/list"));

            phone.SendUntil("tap imgBackButton", "welcome.txt");
            phone.Send("longrow recyclerViewFiles 3");
            phone.Send("tap fabMain");
            // Back in the parent folder, a different selected file gets the no-friends notice
            // instead of an email dialog.
            phone.SendUntil("tap Share File", "Looks like you don't have any friends on Put.io yet. You can share videos, one at a time with anyone, though.");
        }

        [Fact]
        public void UnsharingWhatTheServerNoLongerHoldsShowsTheFailureToast()
        {
            using var phone = new LauncherSession();
            phone.SignIn();
            phone.Send("row lstDrawerOptions 4");
            phone.SendUntil("tap Shared Files", "fileName TextView \"notes.txt\"");
            phone.Send("row recyclerView 0 action");
            // File 11 (notes.txt) is deleted on the server while the confirm dialog is open, so
            // the unshare fails.
            phone.Post("files/delete", "file_ids=11");
            phone.SendUntil("tap OKAY", "toast: For some reason we couldn't unshare this file.");

            phone.SendUntil("tap Public Shares", "SharedFileItemName TextView \"Big Buck Bunny (2008).mkv\"");
            phone.Send("row sf_rv_sharedFiles 0 SharedFileItemActionButton");
            // Public share 701 is removed on the server before OKAY, which produces the same
            // failure toast.
            phone.Delete("files/public/list/701");
            phone.SendUntil("tap OKAY", "toast: For some reason we couldn't unshare this file.");
        }
    }
}
