/*
 * Feeds a RecyclerView with friend rows, keeping a full list and a name-filtered view of it that
 * positions, ids and counts are read from. Row view holders raise invite, accept, reject, delete
 * and select events. The adapter answers with a loading or confirm dialog and calls the matching
 * Friend action, passing a shared request-id container. Results come back through static Friend
 * events and image cache downloads, which are marshalled to the UI thread; results for request ids
 * this adapter recorded close the loading dialog and show a toast on failure. Dialogs appear only
 * after SetLoadingDialog and SetConfirmDialog are called, and UnbindExternalEvent detaches the
 * handlers the constructor attaches.
 */
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Newtonsoft.Json.Linq;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.Entities.Helpers;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{
    internal class FriendsItemAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Passed to every FriendViewItem created in OnCreateViewHolder; the adapter itself never
        /// branches on it.
        /// </summary>
        public enum Type
        {
            SearchedFriends,
            FriendsToSelect,
            AvailableAndPendingFriends,
        }

        #region Private Members

        #region Confirm & Loading Dialog

        /// <summary>
        /// Null until SetLoadingDialog is called; ShowLoadingDialog and HideLoadingDialog do
        /// nothing while it is null.
        /// </summary>
        private LoadingDialog _loadingDialog;
        private string _assignedTagForLoadingDialog;

        private ConfirmDialog _confirmDialog;
        private string _assignedTagForConfirmDialog;

        /// <summary>
        /// Set when a row asks to be deleted and held across the confirm dialog, so the confirm
        /// handler knows which friend to unfriend; it is also kept across activity recreation
        /// through the saved instance state.
        /// </summary>
        private Friend _friendToBeDeleted;

        #endregion

        private readonly AppCompatActivity _context;
        private readonly List<Friend> _friends;
        /// <summary>
        /// Every adapter position refers to this list. When the filter is blank it is the same
        /// instance as _friends, so a change to one shows in the other.
        /// </summary>
        private List<Friend> _filteredFriends;
        /// <summary>
        /// Trimmed, lower-case text from the last Filter call, reapplied whenever the full list
        /// changes.
        /// </summary>
        private string _lastFilter;
        /// <summary>
        /// True when at least one friend was selected at the last UpdateSelectMode call; SetFriends
        /// copies it onto incoming friends that arrive selected.
        /// </summary>
        private bool _selectAllModeEnabled;
        private readonly Type _recyclerViewType;
        private readonly RecyclerView _recyclerView;
        /// <summary>
        /// Holds the request ids of remote actions started from this adapter, so the event handlers
        /// can tell their own results from actions started elsewhere.
        /// </summary>
        private readonly RequestIdListContainer _requestIdFriendRelated;

        #endregion

        #region Public Members

        #region Events

        public event EventHandler<int> OnItemSelected;

        #endregion

        /// <summary>
        /// Counted over the full list, so selections hidden by the current filter still count.
        /// </summary>
        public int SelectedFriendsCount => _friends.Count(i => i.IsSelected);

        public bool IsAnyFriendSelected => _friends.Any(i => i.IsSelected);

        public List<Friend> SelectedFriends => _friends.Where(i => i.IsSelected).ToList();

        #endregion

        #region Contructor

        public FriendsItemAdapter(AppCompatActivity context, RecyclerView recyclerView, List<Friend> friends, Type type)
        {
            _context = context;
            // Both fields start as the caller's own list, so AddFriend, RemoveFriend, SetFriends
            // and ClearFriends change that list in place.
            _filteredFriends = _friends = friends;
            _lastFilter = "";
            _recyclerView = recyclerView;
            _recyclerViewType = type;
            _requestIdFriendRelated = new RequestIdListContainer();

            // Stable ids come from GetItemId, which uses each friend's Id.
            HasStableIds = true;

            // These handlers stay attached to the image cache singleton and to the static Friend
            // events until UnbindExternalEvent is called.
            ImageCache.GetInstance().OnImageDownloaded += new ImageCache.ImageDownloadedEventHandler(ImageCache_OnImageDownloaded);
            Friend.OnFriendInvited += new Friend.FriendInvitedEventHandler(Friend_OnFriendInvited);
            Friend.OnFriendUnfriended += new Friend.FriendUnfriendedEventHandler(Friend_OnFriendUnfriended);
            Friend.OnRepliedToFriendInvitation += new Friend.RepliedToFriendInvitation(Friend_OnRepliedToFriendInvitation);
        }

        #endregion

        #region Public Recovery Methods

        public void OnSaveInstanceState(Bundle instanceStateToSave, string prefix)
        {
            // Only a pending deletion is stored. Keys include the prefix, so several adapters can
            // share one Bundle as long as their prefixes differ.
            if (_friendToBeDeleted != null)
                instanceStateToSave.PutString($"FriendsItemAdapterData.{prefix}.FriendToRemove", _friendToBeDeleted.Serialize());

            _requestIdFriendRelated?.SaveToBundle(instanceStateToSave, $"FriendsItemAdapterData.{prefix}");
        }

        public void OnRestoreInstanceState(Bundle savedInstanceState, string prefix)
        {
            if (savedInstanceState == null)
                return;

            if (savedInstanceState.ContainsKey($"FriendsItemAdapterData.{prefix}.FriendToRemove"))
            {
                try
                {
                    var friendData = savedInstanceState.GetString($"FriendsItemAdapterData.{prefix}.FriendToRemove");
                    var jObject = JObject.Parse(friendData);
                    var searchedFriend = RemoteEntityFactory.ParseFriendEntity(jObject);
                    // Prefers the cached friend with the same id, so the later Unfriend acts on
                    // the shared instance. A missing id is looked up as long.MaxValue, and the
                    // parsed copy is used when nothing is found. Any parse failure is swallowed,
                    // which leaves no pending deletion.
                    _friendToBeDeleted = FriendCache.GetInstance().FindFriend(searchedFriend.Id ?? long.MaxValue) ?? searchedFriend;
                }
                catch (Exception) { }
            }

            _requestIdFriendRelated?.RestoreFromBundle(savedInstanceState, $"FriendsItemAdapterData.{prefix}");
        }

        #endregion

        #region Private DialogBox Methods

        #region Global Type

        public void SetLoadingDialog(LoadingDialog loadingDialog, string assignedTag = "ShowLoadingDialogInFriendsItemAdapter")
        {
            _loadingDialog = loadingDialog;
            _assignedTagForLoadingDialog = assignedTag;
        }

        public void SetConfirmDialog(ConfirmDialog confirmDialog, string assignedTag = "ShowConfirmDialogInFriendsItemAdapter")
        {
            _confirmDialog = confirmDialog;
            _assignedTagForConfirmDialog = assignedTag;
            // Removing before adding keeps exactly one subscription when the same dialog is set
            // more than once.
            _confirmDialog.OnOptionSelected -= ConfirmDialog_OnOptionSelected;
            _confirmDialog.OnOptionSelected += ConfirmDialog_OnOptionSelected;
        }

        public void UnbindExternalEvent()
        {
            ImageCache.GetInstance().OnImageDownloaded -= ImageCache_OnImageDownloaded;
            Friend.OnFriendInvited -= Friend_OnFriendInvited;
            Friend.OnFriendUnfriended -= Friend_OnFriendUnfriended;
            Friend.OnRepliedToFriendInvitation -= Friend_OnRepliedToFriendInvitation;
            if (_confirmDialog != null)
                _confirmDialog.OnOptionSelected -= ConfirmDialog_OnOptionSelected;
        }

        private void ShowLoadingDialog(string title, string content)
        {
            if (_context == null || _loadingDialog == null)
                return;

            var metrics = _context.Resources.DisplayMetrics;
            _loadingDialog.SetTitle(title);
            _loadingDialog.SetContent(content);
            _loadingDialog.Show(_context.SupportFragmentManager, _assignedTagForLoadingDialog);
            // The size is set after Show. The width is six sevenths of the screen: a 1080-pixel
            // screen gives 6480 / 7, which integer division makes 925.
            _loadingDialog.SetSize(6 * metrics.WidthPixels / 7, ViewGroup.LayoutParams.WrapContent);
        }

        private void ShowConfirmDialog(string content)
        {
            if (_context == null || _confirmDialog == null)
                return;

            var metrics = _context.Resources.DisplayMetrics;
            _confirmDialog.SetMessage(content);
            _confirmDialog.Show(_context.SupportFragmentManager, _assignedTagForConfirmDialog);
            _confirmDialog.SetSize(6 * metrics.WidthPixels / 7, ViewGroup.LayoutParams.WrapContent);
        }

        private void HideLoadingDialog()
        {
            if (_loadingDialog == null)
                return;

            // Exceptions from Dismiss are swallowed, so hiding a dialog that is not showing does
            // not propagate an error.
            try
            {
                _loadingDialog?.Dismiss();
            }
            catch { }
        }

        private void HideConfirmDialog()
        {
            if (_confirmDialog == null)
                return;

            try
            {
                _confirmDialog?.Dismiss();
            }
            catch { }
        }

        private void ConfirmDialog_OnOptionSelected(object sender, ConfirmDialog.DialogResult dialogResult)
        {
            // The dialog is dismissed for every answer, but only Button2 goes on to delete.
            _confirmDialog.Dismiss();

            if (dialogResult != ConfirmDialog.DialogResult.Button2)
                return;

            ShowLoadingDialog("Deleting Friend", "Please wait while we delete this friend...");
            // The result arrives later through Friend_OnFriendUnfriended, which closes this
            // loading dialog when the request id matches.
            _friendToBeDeleted?.Unfriend(_requestIdFriendRelated);
        }

        #endregion

        #region Event Method

        void ImageCache_OnImageDownloaded(string imageLocation, global::Android.Graphics.Bitmap imageObj, object context)
        {
            if (imageObj == null) return;

            // Every filtered row whose avatar URL equals the downloaded location is redrawn, so
            // two friends with the same avatar both refresh.
            _context?.RunOnUiThread(() =>
            {
                for (int i = 0; i < _filteredFriends.Count; i++)
                {
                    var friend = _filteredFriends[i];

                    if (friend.AvatarUrl == imageLocation)
                        NotifyItemChanged(i);
                }
            });
        }

        void Friend_OnFriendInvited(Friend friend, RemoteActionStatus actionStatus, long requestId)
        {
            _context?.RunOnUiThread(() =>
            {
                // RemoveIfExists both tests and consumes the id, so only the first event for a
                // request closes the dialog and shows the toast. Events with unknown ids skip
                // straight to the success check below.
                if (_requestIdFriendRelated.RemoveIfExists(requestId))
                {
                    HideLoadingDialog();

                    if (actionStatus != RemoteActionStatus.Success)
                    {
                        Utilities.Utilities.ShowToast(_context, "For some reason we couldn't invite your friend.", global::Android.Widget.ToastLength.Long);
                        return;
                    }
                }

                if (actionStatus != RemoteActionStatus.Success)
                    return;

                // Reached only on success, so a successful invitation sent elsewhere still marks
                // the friend as invited here.
                friend.IsInvited = true;
                NotifyDataSetChanged();
            });
        }

        void Friend_OnFriendUnfriended(Friend friend, RemoteActionStatus actionStatus, long requestId)
        {
            _context?.RunOnUiThread(() =>
            {
                // Only the dialog and the failure toast are handled here; neither list is changed.
                if (_requestIdFriendRelated.RemoveIfExists(requestId))
                {
                    HideLoadingDialog();

                    if (actionStatus != RemoteActionStatus.Success)
                    {
                        Utilities.Utilities.ShowToast(_context, "For some reason we couldn't remove this friend.", global::Android.Widget.ToastLength.Long);
                        return;
                    }
                }
            });
        }

        void Friend_OnRepliedToFriendInvitation(Friend friend, InvitationReplyType replyType, RemoteActionStatus actionStatus, long requestId)
        {
            _context?.RunOnUiThread(() =>
            {
                if (_requestIdFriendRelated.RemoveIfExists(requestId))
                {
                    HideLoadingDialog();

                    if (actionStatus != RemoteActionStatus.Success)
                    {
                        // Any reply type other than Accepted gets the rejection wording.
                        if (replyType == InvitationReplyType.Accepted)
                            Utilities.Utilities.ShowToast(_context, "For some reason we couldn't accept the invitation.", global::Android.Widget.ToastLength.Long);
                        else
                            Utilities.Utilities.ShowToast(_context, "For some reason we couldn't reject this invitation.", global::Android.Widget.ToastLength.Long);

                        return;
                    }
                }
            });
        }

        #endregion

        #endregion

        #region Public Methods

        /// <summary>
        /// A friend with no Id reports 0, so several friends without ids share that one id.
        /// </summary>
        public override long GetItemId(int position) => _filteredFriends[position].Id ?? 0;

        public List<Friend> GetFriends() => _friends;

        public void AddFriend(Friend friend)
        {
            // Matching by Id merges an update into the existing entry instead of adding a
            // duplicate; Filter then rebuilds the visible list and redraws it.
            var list = _friends.Where(i => i.Id == friend.Id).ToArray();
            if (list.Any())
                list.First().Update(friend);
            else
                _friends.Add(friend);

            Filter(_lastFilter, update: true);
        }

        public void RemoveFriend(Friend friend)
        {
            _friends.Remove(friend);
            // Filter skips its notification here because UpdateSelectMode's NotifyDataSetChanged
            // redraws the list.
            Filter(_lastFilter, update: false);
            UpdateSelectMode();
        }

        public void UpdateSelectMode(bool shouldUpdateUi = true)
        {
            var anyFriendSelected = IsAnyFriendSelected;
            // This mirrors whether any friend is selected, across the full list, rather than
            // tracking an explicit select-all toggle.
            _selectAllModeEnabled = anyFriendSelected;

            if (shouldUpdateUi)
                NotifyDataSetChanged();
        }

        public void SetFriends(List<Friend> friends, bool resetSelectedStatus = true)
        {
            // With the default reset, every incoming friend is deselected, which leaves
            // selectedFriendIds empty and skips the next block. Without a reset, every friend
            // whose id matches a selected one gets _selectAllModeEnabled. For example, if no
            // friend was selected before the call, the mode is false and all of them end up
            // deselected.
            if (resetSelectedStatus)
            {
                foreach (var friend in friends)
                    friend.IsSelected = false;
            }

            var selectedFriendIds = friends.Where(i => i.IsSelected)
                                           .Select(i => i.Id)
                                           .ToArray();

            if (selectedFriendIds.Any())
            {
                var selectedFriends = friends.Where(i => selectedFriendIds.Contains(i.Id));
                foreach (var friend in selectedFriends)
                    friend.IsSelected = _selectAllModeEnabled;
            }

            // Copies into the existing list instead of replacing it, so the reference shared with
            // the caller, and with _filteredFriends under a blank filter, stays valid.
            _friends.Clear();
            _friends.AddRange(friends);
            Filter(_lastFilter, update: false);
            UpdateSelectMode();
        }

        public void ClearFriends()
        {
            _friends.Clear();
            // Under a blank filter both fields are the same list, so this second Clear changes
            // nothing.
            _filteredFriends.Clear();
            NotifyDataSetChanged();
            UpdateSelectMode();
        }

        public void SelectAllFriends()
        {
            // Only friends visible under the filter are selected, and each change redraws just
            // that row. Select mode is not updated here, unlike in DeselectAllFriends.
            for (int i = 0; i < _filteredFriends.Count; i++)
            {
                var friend = _filteredFriends[i];

                if (friend.IsSelected == false)
                {
                    friend.IsSelected = true;
                    NotifyItemChanged(i);
                }
            }
        }

        public void DeselectAllFriends()
        {
            for (int i = 0; i < _filteredFriends.Count; i++)
            {
                var friend = _filteredFriends[i];

                if (friend.IsSelected)
                {
                    friend.IsSelected = false;
                    NotifyItemChanged(i);
                }
            }

            UpdateSelectMode();
        }

        /// <summary>
        /// Finds the friend by Id in the full list, then redraws its row only if that row is
        /// visible under the current filter. A friend that is already deselected causes no redraw.
        /// </summary>
        public void DeselectFriend(Transfer friendToDeselect)
        {
            foreach (var friend in _friends)
            {
                if (friend.Id == friendToDeselect.Id)
                {
                    if (friend.IsSelected == false)
                        return;

                    friend.IsSelected = false;

                    for (int i = 0; i < _filteredFriends.Count; i++)
                    {
                        var filteredFriend = _filteredFriends[i];

                        if (filteredFriend.Id == friendToDeselect.Id)
                        {
                            NotifyItemChanged(i);
                            break;
                        }
                    }

                    break;
                }
            }
        }

        public void SelectFriend(Transfer friendToSelect)
        {
            foreach (var friend in _friends)
            {
                if (friend.Id == friendToSelect.Id)
                {
                    if (friend.IsSelected == true)
                        return;

                    friend.IsSelected = true;

                    for (int i = 0; i < _filteredFriends.Count; i++)
                    {
                        var filteredFriend = _filteredFriends[i];

                        if (filteredFriend.Id == friendToSelect.Id)
                        {
                            NotifyItemChanged(i);
                            break;
                        }
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// The index is a filtered position; an out-of-range index is caught and ignored.
        /// </summary>
        public void DeselectFriend(int index)
        {
            try
            {
                var friend = _filteredFriends[index];

                if (friend.IsSelected == false)
                    return;

                friend.IsSelected = false;
                NotifyItemChanged(index);
            }
            catch
            {
                return;
            }
        }

        public void SelectFriend(int index)
        {
            try
            {
                var friend = _filteredFriends[index];

                if (friend.IsSelected == true)
                    return;

                friend.IsSelected = true;
                NotifyItemChanged(index);
            }
            catch
            {
                return;
            }
        }

        public void Filter(string text, bool update = true)
        {
            text = text ?? "";
            // For example, "  Ann " becomes "ann" and matches any name containing it in any case,
            // such as "Joanne".
            _lastFilter = text = text.Trim().ToLower();

            // A blank filter reuses _friends itself instead of copying it.
            _filteredFriends = string.IsNullOrWhiteSpace(text) ? _friends : _friends.Where(i => i.Name.ToLower().Contains(text)).ToList();

            if (update)
                NotifyDataSetChanged();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var friendHolder = holder as FriendViewItem;
            var friend = _filteredFriends[position];

            // The row is filled only when the holder is a FriendViewItem.
            if (friendHolder == null)
                return;

            friendHolder.SetFriend(friend);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemHolder = LayoutInflater.From(parent.Context)
                         .Inflate(Resource.Layout.activity_friend_item, parent, false);

            // Each new holder is wired to the adapter's handlers. The int argument of these events
            // is used only by the selection handler.
            var friendItem = new FriendViewItem(itemHolder, _recyclerViewType);
            friendItem.OnFriendInvited += FriendItem_OnFriendInvited;
            friendItem.OnInvitationAccepted += FriendItem_OnInvitationAccepted;
            friendItem.OnInvitationRejected += FriendItem_OnInvitationRejected;
            friendItem.OnItemSelected += FriendItem_OnItemSelected;
            friendItem.OnFriendDeleted += FriendItem_OnFriendDeleted;
            return friendItem;
        }

        #region Friends

        private void FriendItem_OnFriendDeleted(object sender, int i)
        {
            // Remembers the row's friend so that the confirm dialog's Button2 handler can unfriend
            // it.
            _friendToBeDeleted = (sender as FriendViewItem)?.FriendDetail;
            ShowConfirmDialog("Are you sure to delete this friend ?");
        }

        private void FriendItem_OnFriendInvited(object sender, int i)
        {
            var item = sender as FriendViewItem;
            ShowLoadingDialog("Sending Invitation", "Please wait while we send the invitation...");
            item?.FriendDetail.Invite(_requestIdFriendRelated);
        }

        private void FriendItem_OnInvitationAccepted(object sender, int i)
        {
            var item = sender as FriendViewItem;
            ShowLoadingDialog("Accepting Invitation", "Please wait while we accept the invitation...");
            item?.FriendDetail.AcceptInvitation(_requestIdFriendRelated);
        }

        private void FriendItem_OnInvitationRejected(object sender, int i)
        {
            var item = sender as FriendViewItem;
            ShowLoadingDialog("Rejecting Invitation", "Please wait while we reject the invitation...");
            item?.FriendDetail.DenyInvitation(_requestIdFriendRelated);
        }

        private void FriendItem_OnItemSelected(object sender, int index)
        {
            // Redraws the row and reports the new count of selected friends across the full list.
            NotifyItemChanged(index);
            OnItemSelected?.Invoke(this, SelectedFriendsCount);
        }

        #endregion

        #endregion

        #region Getter Properties

        public override int ItemCount => _filteredFriends.Count;

        /// <summary>
        /// Returns the same filtered-list size as ItemCount.
        /// </summary>
        public int AllItemCount => _filteredFriends.Count;

        #endregion
    }
}
