/*
 * Lets the user search for other users by name and invite them from a result list inside a dialog.
 * A search registers through a request-ID container and calls Friend.Search. Results arrive
 * through static Friend events, which the dialog subscribes to in OnResume and drops in OnPause.
 * Each handler acts only on an ID it can remove from that container, then updates the adapter on
 * the UI thread. The filter text, the pending request IDs and the found users go into the
 * saved-state bundle and are read back when the view is rebuilt. Loading and confirm dialogs are
 * looked up by fragment tag, so this dialog and its adapter share them.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.Entities.Helpers;
using Put.Io.Client.Android.Code.Classes.UI.Adapters;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Math = System.Math;

namespace Put.Io.Client.Android.Code.Classes.UI.Dialogs
{
    public class SearchFriendsDialog : CustomDialogFragment
    {
        private TextView _txtFilter;
        private Button _btnSearch;
        private Button _btnClose;
        private global::Android.Support.V7.Widget.RecyclerView _recyclerViewFriendsList;
        private LinearLayout _layoutDialogContentContainer;
        private global::Android.Support.V7.Widget.RecyclerView.LayoutManager _layoutManagerSearchedFriends;
        /// <summary>
        /// Passed to the adapter, while the dialog helpers use the fragment's Activity property
        /// instead.
        /// </summary>
        private readonly global::Android.Support.V7.App.AppCompatActivity _activity;
        private FriendsItemAdapter _adapter;
        private ConfirmDialog _confirmDialog;
        private LoadingDialog _loadingDialog;
        /// <summary>
        /// Holds the IDs of requests this dialog started; handlers use it to skip events for other
        /// requests, and it is written to and read from the saved state.
        /// </summary>
        private readonly RequestIdListContainer _friendRequestIdListContainer;

        /// <summary>
        /// Text of the last submitted search, saved under its own key.
        /// </summary>
        private string _strSearchedFilter;
        /// <summary>
        /// Users shown in the list; the adapter is built over this list, and a successful search
        /// replaces it.
        /// </summary>
        private List<Entities.Friend> _foundUsers;

        /// <summary>
        /// int.MinValue marks that no size is pending; SetSize stores values here when called
        /// before the view exists, and OnCreateView applies them.
        /// </summary>
        private int _height = int.MinValue;
        private int _width = int.MinValue;

        /// <summary>
        /// Takes its activity from Utilities.GetActivity, since none is passed in.
        /// </summary>
        public SearchFriendsDialog()
        {
            _strSearchedFilter = "";
            _foundUsers = new List<Entities.Friend>();
            _activity = (global::Android.Support.V7.App.AppCompatActivity) Utilities.Utilities.GetActivity();
            _friendRequestIdListContainer = new RequestIdListContainer();
        }

        public SearchFriendsDialog(global::Android.Support.V7.App.AppCompatActivity activity)
        {
            _strSearchedFilter = "";
            _foundUsers = new List<Entities.Friend>();
            _activity = activity;
            _friendRequestIdListContainer = new RequestIdListContainer();
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            Dialog.Window.Attributes.WindowAnimations = Resource.Style.DialogAnimation;
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            // Each key below is read back with the same text in OnCreateView and RestoreFriends,
            // so renaming one side means renaming the other; for two users the bundle holds
            // UserCount 2 plus User_0 and User_1, each a serialized Friend.
            _friendRequestIdListContainer?.SaveToBundle(outState, "SearchFriendsDialog");
            outState.PutString("SearchFriendDialog.SearchedUserFilter", _strSearchedFilter);
            outState.PutInt("SearchFriendsDialog.FoundUserList.UserCount", _foundUsers.Count);

            for (var i = 0; i < _foundUsers.Count; i++)
            {
                var user = _foundUsers[i];
                outState.PutString($"SearchFriendsDialog.FoundUserList.User_{i}", user.Serialize());
            }

            base.OnSaveInstanceState(outState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            Dialog.Window.SetBackgroundDrawable(new global::Android.Graphics.Drawables.ColorDrawable(global::Android.Graphics.Color.Transparent));
            // RequestFeature has to be called before content is attached to the window, so it runs
            // before the layout is inflated.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);

            View view = inflater.Inflate(Resource.Layout.DialogSearchFriends, container, false);

            _layoutDialogContentContainer = view.FindViewById<LinearLayout>(Resource.Id.SearchFriendDialogDialogContent);
            _txtFilter = view.FindViewById<EditText>(Resource.Id.SearchFriendDialogTextFilterField);
            _btnSearch = view.FindViewById<Button>(Resource.Id.SearchFriendDialogSearchButton);
            _btnClose = view.FindViewById<Button>(Resource.Id.SearchFriendDialogCloseButton);

            _recyclerViewFriendsList = view.FindViewById<global::Android.Support.V7.Widget.RecyclerView>(Resource.Id.SearchFriendDialogSearchedFriendsList);
            _layoutManagerSearchedFriends = new global::Android.Support.V7.Widget.LinearLayoutManager(Activity, global::Android.Support.V7.Widget.LinearLayoutManager.Vertical, false);

            // Reuses a loading or confirm dialog still registered under its tag after re-creation,
            // or makes a new one; this needs Activity to be attached already.
            _loadingDialog = GetPreviouslyCreatedDialog<LoadingDialog>();
            _confirmDialog = GetPreviouslyCreatedDialog<ConfirmDialog>();
            Utilities.Utilities.SetDefaultFont(_layoutDialogContentContainer);

            // The width of 400 is in raw pixels; a size given earlier through SetSize replaces it
            // in the next step.
            _layoutDialogContentContainer.LayoutParameters = new LinearLayout.LayoutParams(400, ViewGroup.LayoutParams.WrapContent);

            _btnSearch.Click += BtnSearch_OnClick;
            _btnClose.Click += (sender, args) => Dismiss();
            _txtFilter.TextChanged += TxtFilter_OnTextChanged;

            if (_width != int.MinValue && _height != int.MinValue)
                SetSize(_width, _height);

            // Clears the box and the list before restoring, so a rebuilt view never keeps entries
            // from an earlier one; setting Text raises TextChanged, which disables Search for the
            // empty box.
            _txtFilter.Text = _strSearchedFilter = "";
            _foundUsers.Clear();

            if (savedInstanceState != null)
            {
                _friendRequestIdListContainer?.RestoreFromBundle(savedInstanceState, "SearchFriendsDialog");
                // If the key is missing or holds null, the box falls back to _strSearchedFilter,
                // which is empty at this point; only the box is refilled here, and the field is
                // set again on the next search.
                _txtFilter.Text = (savedInstanceState.ContainsKey("SearchFriendDialog.SearchedUserFilter") ? savedInstanceState.GetString("SearchFriendDialog.SearchedUserFilter") : null) ?? _strSearchedFilter;
                RestoreFriends(savedInstanceState);
            }

            return view;
        }

        /// <summary>
        /// Rebuilds _foundUsers from the indexed JSON strings that OnSaveInstanceState wrote,
        /// parsing each one into a Friend; without the count key the list stays empty.
        /// </summary>
        private void RestoreFriends(Bundle bundle)
        {
            if (bundle == null)
                return;

            _foundUsers.Clear();
            if (!bundle.ContainsKey("SearchFriendsDialog.FoundUserList.UserCount"))
                return;

            var numberOfItems = bundle.GetInt("SearchFriendsDialog.FoundUserList.UserCount");
            for (var i = 0; i < numberOfItems; i++ )
            {
                var strSerializedFriend = bundle.GetString($"SearchFriendsDialog.FoundUserList.User_{i}");
                var userObject = JObject.Parse(strSerializedFriend);
                var user = RemoteEntityFactory.ParseFriendEntity(userObject);
                _foundUsers.Add(user);
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            // A new adapter is made on every resume over the current _foundUsers, so users
            // restored in OnCreateView show at once; the tags match those used by
            // GetPreviouslyCreatedDialog and ShowLoadingDialog.
            _adapter = new FriendsItemAdapter(_activity, _recyclerViewFriendsList, _foundUsers, FriendsItemAdapter.Type.SearchedFriends);
            _adapter.SetLoadingDialog(_loadingDialog, "ShowLoadingDialogInFriendsItemAdapter");
            _adapter.SetConfirmDialog(_confirmDialog, "ShowConfirmDialogInFriendsItemAdapter");
            _recyclerViewFriendsList.SetLayoutManager(_layoutManagerSearchedFriends);
            _recyclerViewFriendsList.SetAdapter(_adapter);

            // These events are static on Friend, so each subscription must be undone in OnPause,
            // or the paused dialog stays referenced and keeps handling results.
            Entities.Friend.OnFriendListReceived += Friend_OnFriendListReceived;
            Entities.Friend.OnFriendInvited += Friend_OnFriendInvited;
            Entities.Friend.OnFriendRequestListReceived += Friend_OnFriendRequestListReceived;
            Entities.Friend.OnRepliedToFriendInvitation += Friend_OnRepliedToFriendInvitation;
            Entities.Friend.OnSearchedUserListReceived += Friend_OnSearchedUserListReceived;
        }

        public override void OnPause()
        {
            base.OnPause();
            // Uses the adapter made in OnResume, which must therefore have run first.
            _adapter.UnbindExternalEvent();

            Entities.Friend.OnFriendListReceived -= Friend_OnFriendListReceived;
            Entities.Friend.OnFriendInvited -= Friend_OnFriendInvited;
            Entities.Friend.OnFriendRequestListReceived -= Friend_OnFriendRequestListReceived;
            Entities.Friend.OnRepliedToFriendInvitation -= Friend_OnRepliedToFriendInvitation;
            Entities.Friend.OnSearchedUserListReceived -= Friend_OnSearchedUserListReceived;
        }

        private void TxtFilter_OnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            // Search is enabled only while the box holds text that is not empty or whitespace.
            _btnSearch.Enabled = !string.IsNullOrWhiteSpace(_txtFilter.Text);
        }

        private void BtnSearch_OnClick(object sender, EventArgs eventArgs)
        {
            // Friend.Search receives the container; Friend_OnSearchedUserListReceived accepts only
            // results whose ID that container holds, and it hides the loading dialog.
            _strSearchedFilter = _txtFilter.Text;
            ShowLoadingDialog("Searching for Users", "Please wait while we find users matching the username...");
            Entities.Friend.Search(_friendRequestIdListContainer, _strSearchedFilter);
        }

        private void Friend_OnSearchedUserListReceived(List<Entities.Friend> usersList,
            RemoteActionStatus actionStatus, long requestId)
        {
            // RemoveIfExists both checks and consumes the ID, so results for another screen's
            // request are ignored and a second delivery with the same ID does nothing.
            if (!_friendRequestIdListContainer.RemoveIfExists(requestId))
                return;

            // Work is posted to the UI thread; if the fragment is detached, Activity is null and
            // nothing runs.
            Activity?.RunOnUiThread(() =>
            {
                HideLoadingDialog();
                if (actionStatus == RemoteActionStatus.Success)
                {
                    // Success replaces _foundUsers with the received list, so the next saved state
                    // holds these results.
                    _adapter.SetFriends(_foundUsers = usersList, true);
                }
                else Utilities.Utilities.ShowToast(Context, "For some reason the search we did failed.", ToastLength.Long);
            });
        }

        /// <summary>
        /// Handles an accept or reject reply; on failure the toast names which of the two failed.
        /// </summary>
        private void Friend_OnRepliedToFriendInvitation(Entities.Friend friend, InvitationReplyType replyType,
                   RemoteActionStatus actionStatus, long requestId)
        {
            if (!_friendRequestIdListContainer.RemoveIfExists(requestId))
                return;

            Activity?.RunOnUiThread(() =>
            {
                HideLoadingDialog();

                if (actionStatus == RemoteActionStatus.Success)
                {
                    // On success the user is shown as no longer invited and the list is redrawn.
                    friend.IsInvited = false;
                    _adapter?.NotifyDataSetChanged();
                }
                else
                    Utilities.Utilities.ShowToast(Context, "For some reason we couldn't the " + (replyType == InvitationReplyType.Accepted ? "accept" : "reject") + " the friend request.", ToastLength.Long);
            });
        }

        private void Friend_OnFriendInvited(Entities.Friend friend, RemoteActionStatus actionStatus,
            long requestId)
        {
            if (!_friendRequestIdListContainer.RemoveIfExists(requestId))
                return;

            Activity?.RunOnUiThread(() =>
            {
                // Unlike the search and reply handlers, this one leaves the loading dialog as it
                // is.
                if (actionStatus == RemoteActionStatus.Success)
                {
                    friend.IsInvited = true;
                    _adapter?.NotifyDataSetChanged();
                }
                else Utilities.Utilities.ShowToast(Context, "For we couldn't invite your friend.", ToastLength.Long);
            });
        }

        private void Friend_OnFriendListReceived(List<Entities.Friend> friendsList, RemoteActionStatus actionStatus,
            long requestId)
        {
            if (!_friendRequestIdListContainer.RemoveIfExists(requestId))
                return;

            // Friend list and request list results only close the loading dialog; their lists are
            // not used here.
            Activity?.RunOnUiThread(HideLoadingDialog);
        }

        private void Friend_OnFriendRequestListReceived(List<Entities.Friend> friendsList, RemoteActionStatus actionStatus,
            long requestId)
        {
            if (!_friendRequestIdListContainer.RemoveIfExists(requestId))
                return;

            Activity?.RunOnUiThread(HideLoadingDialog);
        }

        /// <summary>
        /// Sizes the window to 90% of the screen in density-independent units, capped at 300 wide
        /// by 430 high, then converts back to pixels; on a 1080 by 1920 screen at density 3 that is
        /// 360 by 640 units, so width 324 is capped to 300 (900 px) and height 576 to 430 (1290
        /// px).
        /// </summary>
        private void SetDefaultSize()
        {
            var wm = Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            var display = wm.DefaultDisplay;
            var metrics = new DisplayMetrics();
            display.GetMetrics(metrics);
            var density = Resources.DisplayMetrics.Density;
            var dialogHeight = metrics.HeightPixels/density;
            var dialogWidth = metrics.WidthPixels/density;

            dialogHeight = Math.Min((int) (dialogHeight*0.9), 430);
            dialogWidth = Math.Min((int) (dialogWidth*0.9), 300);
            Dialog.Window.SetLayout((int) (dialogWidth*density), (int) (dialogHeight*density));
        }

        public override global::Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);
            // Back dismisses the dialog; every other key is marked unhandled so it is processed as
            // usual.
            dialog.KeyPress += (sender, args) =>
            {
                if (args.KeyCode == Keycode.Back)
                    Dismiss();
                else args.Handled = false;
            };

            return dialog;
        }

        public override void OnStart()
        {
            base.OnStart();
            // Runs on every start, so the window returns to the default size each time the dialog
            // becomes visible.
            SetDefaultSize();
        }

        /// <summary>
        /// Before OnCreateView has found the container, the size is only stored and applied there;
        /// afterwards the container's layout parameters change at once.
        /// </summary>
        public void SetSize(int width, int height)
        {
            if (_layoutDialogContentContainer == null)
            {
                _width = width;
                _height = height;
                return;
            }

            var parameters = _layoutDialogContentContainer.LayoutParameters;
            parameters.Width = width;
            parameters.Height = height;
            _layoutDialogContentContainer.LayoutParameters = parameters;
        }

        /// <summary>
        /// Uses the same tag as the adapter, so after re-creation one loading dialog fragment is
        /// found and shared by both.
        /// </summary>
        private void ShowLoadingDialog(string title, string content)
        {
            Utilities.Utilities.ShowLoadingDialog(Activity as global::Android.Support.V7.App.AppCompatActivity, _loadingDialog, title, content,
                "ShowLoadingDialogInFriendsItemAdapter");
        }

        private void ShowConfirmDialog(string content)
        {
            Utilities.Utilities.ShowConfirm(Activity as global::Android.Support.V7.App.AppCompatActivity, _confirmDialog, content,
                "ShowConfirmDialogInFriendsItemAdapter", "Yes", "No");
        }

        /// <summary>
        /// A null dialog is skipped and any exception from Dismiss is swallowed, so handlers can
        /// call this whatever state the dialog is in.
        /// </summary>
        private void HideLoadingDialog()
        {
            try
            {
                _loadingDialog?.Dismiss();
            }
            catch
            {
                // ignored
            }
        }

        private void HideConfirmDialog()
        {
            try
            {
                _confirmDialog?.Dismiss();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// For ConfirmDialog it checks two tags before creating a new one, and for LoadingDialog
        /// one tag; any other type returns default, which is null for these fragment types.
        /// </summary>
        private T GetPreviouslyCreatedDialog<T>() where T : global::Android.Support.V4.App.DialogFragment
        {
            if (typeof(T) == typeof(ConfirmDialog))
            {
                return (T) (Activity.SupportFragmentManager.FindFragmentByTag("ShowConfirmDialog")
                           ?? Activity.SupportFragmentManager.FindFragmentByTag("ShowConfirmDialogInFriendsItemAdapter")
                           ?? new ConfirmDialog());
            }

            return typeof(T) != typeof(LoadingDialog) 
                ? default 
                : (T) (Activity.SupportFragmentManager.FindFragmentByTag("ShowLoadingDialogInFriendsItemAdapter") 
                       ?? new LoadingDialog());
        }
    }
}
