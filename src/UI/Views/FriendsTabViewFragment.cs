/*
 * Shows the user's friends and pending friend requests together in one vertical list, built from
 * the shared FriendCache. OnCreateView finds the views, gets the dialogs and subscribes to the
 * cache's update events. OnResume builds a new adapter each time from the cache's friends followed
 * by its requests, restores the bundle kept from OnCreateView and reapplies the last search text.
 * The cache events rebuild the same merged list on the UI thread and pass it to the adapter. A
 * full friend fetch starts only while the cache reports that friends are not loaded yet.
 */
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.UI.Adapters;
using Put.Io.Client.Android.Code.Classes.UI.Controls;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Put.Io.Client.Android.Code.Classes.UI.Views
{
    public class FriendsTabViewFragment : ControlledViewFragment
    {
        private StatefulRecyclerView _recyclerView;

        private TextView _loadingText;

        private Button _btnAddFriend;

        private RecyclerView.LayoutManager _layoutManager;

        private FriendsItemAdapter _friendsItemAdapter;

        private SearchFriendsDialog _searchFriendsDialog;

        private LoadingDialog _loadingDialog;

        private ConfirmDialog _confirmDialog;

        private RequestIdListContainer _requestIdContainer;

        /// <summary>
        /// Kept from OnCreateView until OnResume builds the adapter that can restore it, then
        /// cleared there.
        /// </summary>
        private Bundle _savedBundle;

        /// <summary>
        /// Last filter text, stored because the adapter is replaced on every resume and must get
        /// the filter again; null until the first search.
        /// </summary>
        private string _searchString;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            CacheUtilities.LoadupEverything();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.FriendsViewTab, container, false);

            // Not used here: the adapter that restores list state exists only after OnResume, so
            // the bundle is handed over there.
            _savedBundle = savedInstanceState;

            _recyclerView = view.FindViewById<StatefulRecyclerView>(Resource.Id.recyclerView);
            _loadingText = view.FindViewById<TextView>(Resource.Id.txtLoadingText);
            _btnAddFriend = view.FindViewById<Button>(Resource.Id.btnAddFriend);

            // Reuses dialog fragments the FragmentManager already holds under the same tags the
            // adapter shows them with, for example after a rotation, so an open dialog keeps
            // working with the new adapter.
            _searchFriendsDialog = GetPreviouslyCreatedDialog<SearchFriendsDialog>();
            _loadingDialog = GetPreviouslyCreatedDialog<LoadingDialog>();
            _confirmDialog = GetPreviouslyCreatedDialog<ConfirmDialog>();

            // Subscribed on each view creation; the handlers use Activity?. because the cache can
            // raise these events while the fragment is detached.
            FriendCache.GetInstance().OnFriendListUpdated +=
                OnFriendListUpdated;

            FriendCache.GetInstance().OnFriendRequestListUpdated +=
                OnFriendRequestListUpdated;

            _btnAddFriend.Click +=
                BtnAddFriend_OnClick;

            _requestIdContainer = new RequestIdListContainer();

            _layoutManager =
                new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false);

            _recyclerView.SetLayoutManager(_layoutManager);

            Utilities.Utilities.RemoveRecyclerViewAnimations(_recyclerView);
            Utilities.Utilities.SetDefaultFont(view);

            return view;
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            //Note: it is too early to save the dialog states.
            _friendsItemAdapter?.OnSaveInstanceState(outState, nameof(SharedFilesTabViewFragment));

            base.OnSaveInstanceState(outState);
        }

        public override void OnResume()
        {
            base.OnResume();

            // ToList copies the cache's friends, so adding the requests leaves the cache
            // untouched; e.g. 3 friends and 2 requests give a 5-item list, friends first.
            var allAvailableFriends = FriendCache.GetInstance().AvailableFriends.ToList();
            allAvailableFriends.AddRange(FriendCache.GetInstance().AvailableFriendRequests);

            _friendsItemAdapter = new FriendsItemAdapter(
                (AppCompatActivity)Activity,
                _recyclerView,
                allAvailableFriends, FriendsItemAdapter.Type.AvailableAndPendingFriends);

            _friendsItemAdapter.SetLoadingDialog(
                _loadingDialog, "ShowLoadingDialogInFriendsItemAdapter");

            _friendsItemAdapter.SetConfirmDialog(
                _confirmDialog, "ShowConfirmDialogInFriendsItemAdapter");

            // The dialogs are set before state is restored, and the filter runs after the restore
            // so it applies to the restored list.
            _friendsItemAdapter.OnRestoreInstanceState(_savedBundle, nameof(SharedFilesTabViewFragment));
            _friendsItemAdapter.Filter(_searchString, true);

            // Cleared so only the first resume after view creation restores saved state; later
            // resumes start from the cache alone.
            _savedBundle = null;

            _recyclerView.SetAdapter(_friendsItemAdapter);

            // Requests the list only when the cache has not loaded it; later changes reach this
            // view through the cache events subscribed in OnCreateView.
            if(!FriendCache.GetInstance().HasFriendsLoaded)
            {
                Entities.Friend.GetAllFriends(_requestIdContainer);
            }

            // Passes whether any items exist and whether loading has finished, with the label text
            // for "still loading" and for "loaded but empty".
            Utilities.Utilities.UpdateLoadingStatus(
                _loadingText, allAvailableFriends.Count > 0,
                FriendCache.GetInstance().HasFriendsLoaded,
                "Getting your friend list...",
                "No friends found.");
        }

        public override void OnPause()
        {
            // Detaches the adapter's outside event handlers while paused; OnResume replaces the
            // adapter with a new one anyway.
            _friendsItemAdapter.UnbindExternalEvent();

            base.OnPause();
        }

        private void BtnAddFriend_OnClick(object sender, EventArgs eventArgs)
        {
            _searchFriendsDialog.Show(Activity.SupportFragmentManager, "ShowSearchAndInviteFriendsDialog");
        }

        /// <summary>
        /// The event's list is ignored; friends and requests are both read again from the cache so
        /// neither half is lost when only one changes.
        /// </summary>
        private void OnFriendRequestListUpdated(object sender,
            List<Entities.Friend> friends)
        {
            Activity?.RunOnUiThread(() =>
            {
                var allAvailableFriends = FriendCache.GetInstance().AvailableFriends.ToList();
                allAvailableFriends.AddRange(FriendCache.GetInstance().AvailableFriendRequests);

                _friendsItemAdapter?.SetFriends(allAvailableFriends, true);

                Utilities.Utilities.UpdateLoadingStatus(
                    _loadingText, allAvailableFriends.Count > 0,
                    FriendCache.GetInstance().HasFriendsLoaded,
                    "Getting your friend list...",
                    "No friends found.");
            });
        }

        /// <summary>
        /// Same rebuild as for requests: a friend-list change still has to keep the pending
        /// requests shown after the friends.
        /// </summary>
        private void OnFriendListUpdated(object sender,
           List<Entities.Friend> friends)
        {
            Activity?.RunOnUiThread(() =>
            {
                var allAvailableFriends = FriendCache.GetInstance().AvailableFriends.ToList();
                allAvailableFriends.AddRange(FriendCache.GetInstance().AvailableFriendRequests);

                _friendsItemAdapter?.SetFriends(allAvailableFriends, true);

                Utilities.Utilities.UpdateLoadingStatus(
                    _loadingText, allAvailableFriends.Count > 0,
                    FriendCache.GetInstance().HasFriendsLoaded,
                    "Getting your friend list...",
                    "No friends found.");
            });
        }

        public override void OnSearchFilterChanged(string filterText)
        {
            base.OnSearchFilterChanged(filterText);
            // Stored so that the adapter recreated in OnResume gets the same filter.
            _searchString = filterText;
            _friendsItemAdapter?.Filter(filterText, true);
        }

        /// <summary>
        /// Maps each supported dialog type to its tag and returns the fragment found under that
        /// tag, or a new instance; other types give null, and so does a tag that holds a fragment
        /// of a different type, through the as cast.
        /// </summary>
        private T GetPreviouslyCreatedDialog<T>() where T : DialogFragment
        {
            if (typeof(T) == typeof(SearchFriendsDialog))
            {
                return (Activity.SupportFragmentManager.FindFragmentByTag("ShowSearchAndInviteFriendsDialog") ??
                        new SearchFriendsDialog((AppCompatActivity)Activity)) as T;
            }

            if (typeof(T) == typeof(LoadingDialog))
            {
                return (Activity.SupportFragmentManager.FindFragmentByTag("ShowLoadingDialogInFriendsItemAdapter") ??
                        new LoadingDialog()) as T;
            }

            if (typeof(T) == typeof(ConfirmDialog))
            {
                return (Activity.SupportFragmentManager.FindFragmentByTag("ShowConfirmDialogInFriendsItemAdapter") ??
                        new ConfirmDialog()) as T;
            }

            return null;
        }
    }
}
