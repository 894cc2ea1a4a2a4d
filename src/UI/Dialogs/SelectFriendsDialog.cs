/*
 * Runs a dialog fragment that lists friends from FriendCache through a FriendsItemAdapter,
 * filtered by a search box. It reports the outcome through OnOptionSelected: Ok with the adapter's
 * selected friends, or Cancel with null. The adapter is rebuilt and its events bound on each
 * OnResume and unbound in OnPause. If the cache is empty, the list is fetched with
 * Friend.GetAllFriends and the matching response refreshes the adapter. Window size is set on
 * every OnStart from the screen size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.UI.Adapters;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using Android.Content;
using Java.Lang;
using Math = System.Math;

namespace Put.Io.Client.Android.Code.Classes.UI.Dialogs
{
    public class SelectFriendsDialog : CustomDialogFragment
    {
        public delegate void OptionSelectedEventHandler(SelectFriendsDialog sender, List<Friend> selectedFriends,
            DialogResult result);

        public enum DialogResult
        {
            Ok,
            Cancel
        }

        /// <summary>
        /// int.MinValue means no size is waiting for the view to be created.
        /// </summary>
        private int _height = int.MinValue, _width = int.MinValue;
        private TextView _txtFilter;
        private Button _btnSelect, _btnCancel;
        private RecyclerView _recyclerViewFriendsList;
        private LinearLayout _layoutDialogContentContainer;
        private TextView _lblFriendsListLoading;
        private RecyclerView.LayoutManager _layoutManagerSearchedFriends;
        private FriendsItemAdapter _adapter;

        /// <summary>
        /// Collects ids of friend-list requests sent by this dialog so responses to other requests
        /// can be told apart.
        /// </summary>
        private readonly RequestIdListContainer _friendRequestIdListContainer;

        public event OptionSelectedEventHandler OnOptionSelected;

        public SelectFriendsDialog()
        {
            _friendRequestIdListContainer = new RequestIdListContainer();
        }

        public SelectFriendsDialog(AppCompatActivity activity)
        {
            _friendRequestIdListContainer = new RequestIdListContainer();
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            Dialog.Window.Attributes.WindowAnimations = Resource.Style.DialogAnimation;
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            // Saves the search text under the key that OnCreateView reads back.
            outState.PutString("SelectFriendsDialog.SearchedUserFilter", _txtFilter?.Text);
            base.OnSaveInstanceState(outState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // A transparent window background lets the layout's own background show, and the title
            // feature is requested while the view is being built.
            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);

            View view = inflater.Inflate(Resource.Layout.fragment_select_friends, container, false);

            _layoutDialogContentContainer = view.FindViewById<LinearLayout>(Resource.Id.dialogContentContainer);
            _txtFilter = view.FindViewById<EditText>(Resource.Id.select_user_txtSearch);
            _btnSelect = view.FindViewById<Button>(Resource.Id.select_user_btnSelect);
            _btnCancel = view.FindViewById<Button>(Resource.Id.select_user_btnCancel);
            _recyclerViewFriendsList = view.FindViewById<RecyclerView>(Resource.Id.select_user_lstSearchedFriends);
            _lblFriendsListLoading = view.FindViewById<TextView>(Resource.Id.select_friend_lblFriendListLoading);
            _layoutManagerSearchedFriends = new LinearLayoutManager(Activity);

            Utilities.Utilities.SetDefaultFont(_layoutDialogContentContainer);
            // The 400 width is in raw pixels, not density-independent units.
            _layoutDialogContentContainer.LayoutParameters = new LinearLayout.LayoutParams(400, ViewGroup.LayoutParams.WrapContent);

            _btnCancel.Click += (sender, args) => OnOptionSelected?.Invoke(this, null, DialogResult.Cancel);
            _btnSelect.Click += BtnSelectOnClick;
            _txtFilter.TextChanged += TxtFilter_OnTextChanged;
            // The adapter is still null on first creation, so the resulting TextChanged call does
            // nothing; OnResume applies the filter later.
            _txtFilter.Text = "";

            if (_width != int.MinValue && _height != int.MinValue)
            {
                // if the size is set before fragment is created, set the size the moment the view is generated
                SetSize(_width, _height);
            }

            if (savedInstanceState != null)
            {
                // A missing or null saved value falls back to an empty filter.
                _txtFilter.Text = savedInstanceState.ContainsKey("SelectFriendsDialog.SearchedUserFilter")
                    ? savedInstanceState.GetString("SelectFriendsDialog.SearchedUserFilter") ?? ""
                    : "";
            }

            return view;
        }

        private void BtnSelectOnClick(object sender, EventArgs eventArgs)
        {
            // If no adapter exists yet, Ok is reported with a null list.
            OnOptionSelected?.Invoke(this, _adapter?.SelectedFriends, DialogResult.Ok);
        }

        public override void OnResume()
        {
            base.OnResume();

            var friends = FriendCache.GetInstance().AvailableFriends;
            // A new adapter is built from the current cache on every resume, then filtered with
            // the search text already in the box.
            _adapter = new FriendsItemAdapter((AppCompatActivity) Activity,
                _recyclerViewFriendsList, friends, FriendsItemAdapter.Type.FriendsToSelect);
            _adapter.Filter(_txtFilter.Text.Trim());

            _recyclerViewFriendsList.SetLayoutManager(_layoutManagerSearchedFriends);
            _recyclerViewFriendsList.SetAdapter(_adapter);

            Friend.OnFriendListReceived += Friend_OnFriendListReceived;
            _adapter.OnItemSelected += Adapter_OnItemSelected;

            // With cached friends, the button reflects the current selection; otherwise a fetch is
            // sent through the request-id container and Friend_OnFriendListReceived fills the
            // list.
            if (friends.Any())
                _btnSelect.Enabled = _adapter.IsAnyFriendSelected;
            else
                Friend.GetAllFriends(_friendRequestIdListContainer);
        }

        public override void OnPause()
        {
            base.OnPause();
            Friend.OnFriendListReceived -= Friend_OnFriendListReceived;
            _adapter.OnItemSelected -= Adapter_OnItemSelected;
            _adapter.UnbindExternalEvent();
        }

        private void Adapter_OnItemSelected(object sender, int selectedItemCount)
        {
            _btnSelect.Enabled = selectedItemCount > 0;
        }

        private void TxtFilter_OnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            _adapter?.Filter(_txtFilter.Text.Trim());
        }

        private void Friend_OnFriendListReceived(List<Friend> friendsList, RemoteActionStatus actionStatus,
            long requestId)
        {
            // Proceeds only when RemoveIfExists returns true for the response's request id, so
            // responses to requests not sent through this dialog's container are ignored.
            if (!_friendRequestIdListContainer.RemoveIfExists(requestId))
                return;

            // View changes run on the UI thread; if the fragment no longer has an Activity, the
            // update is dropped.
            Activity?.RunOnUiThread(() =>
            {
                _lblFriendsListLoading.Visibility = ViewStates.Gone;
                // Reloads from FriendCache rather than from the friendsList argument.
                _adapter.SetFriends(FriendCache.GetInstance().AvailableFriends, true);
            });
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            Dialog dialog = base.OnCreateDialog(savedInstanceState);
            dialog.KeyPress += (sender, args) =>
            {
                // Back dismisses the dialog without raising OnOptionSelected.
                if (args.KeyCode == Keycode.Back)
                    Dismiss();
            };

            return dialog;
        }

        /// <summary>
        /// Sizes the window in density-independent units: 90% of the screen, capped at 300 wide and
        /// 430 tall, then converted back to pixels. For 1080x1920 px at density 3, that is 360x640
        /// dp, then 324x576, capped to 300x430, giving 900x1290 px.
        /// </summary>
        private void SetDefaultSize()
        {
            IWindowManager wm = Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            Display display = wm.DefaultDisplay;
            DisplayMetrics metrics = new DisplayMetrics();
            display.GetMetrics(metrics);

            var density = Resources.DisplayMetrics.Density;
            var deviceHeight = metrics.HeightPixels / density;
            var deviceWidth = metrics.WidthPixels / density;

            deviceHeight = Math.Min((int) (deviceHeight * 0.9), 430);
            deviceWidth = Math.Min((int) (deviceWidth * 0.9), 300);

            Dialog.Window.SetLayout((int) (deviceWidth * density), (int) (deviceHeight * density));
        }

        public override void OnStart()
        {
            base.OnStart();
            SetDefaultSize();
        }

        private void SetSize(int width, int height)
        {
            // Before OnCreateView has run, the size is stored and applied when the view is built.
            if (_layoutDialogContentContainer == null)
            {
                _width = width;
                _height = height;
                return;
            }

            var layoutParams = _layoutDialogContentContainer.LayoutParameters;
            layoutParams.Width = width;
            layoutParams.Height = height;
            _layoutDialogContentContainer.LayoutParameters = layoutParams;
        }
    }
}
