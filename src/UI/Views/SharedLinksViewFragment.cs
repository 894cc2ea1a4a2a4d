/*
 * Shows the user's shared links in a recycler list fed from the shared-link cache, and refreshes
 * them from the server on resume when not yet loaded and on every timer tick. OnCreateView
 * inflates the views and reuses dialog fragments already held by the fragment manager. OnResume
 * builds a fresh adapter from the cache, restores saved adapter state once, reapplies the current
 * search filter and subscribes to the static link-received event, which OnPause unsubscribes.
 * Results arrive through that event and are applied on the UI thread only when the request
 * succeeded.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.UI.Adapters;
using Put.Io.Client.Android.Code.Classes.UI.Controls;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using static Android.Widget.AdapterView;
using Activity = Android.App.Activity;

namespace Put.Io.Client.Android.Code.Classes.UI.Views
{
    using Utilities = Put.Io.Client.Android.Code.Classes.Utilities.Utilities;

    public class SharedLinksViewFragment : ControlledViewFragment
    {
        private StatefulRecyclerView _recyclerView;
        private TextView _loadingText;

        private RecyclerView.LayoutManager _layoutManager;
        private SharedLinkItemAdapter _sharedLinksItemAdapter;
        private LoadingDialog _loadingDialog;
        private ConfirmDialog _confirmDialog;
        private RequestIdListContainer _requestIdListContainer;

        private Bundle _savedBundle;
        private string _searchString;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.SharedLinksViewFragment, container, false);
            // The bundle is held until OnResume, because the adapter that restores from it is only
            // created there.
            _savedBundle = savedInstanceState;

            _recyclerView = view.FindViewById<StatefulRecyclerView>(Resource.Id.sf_rv_sharedFiles);
            _loadingText = view.FindViewById<TextView>(Resource.Id.txt_loading);

            // Looked up by the same tags the adapter is given in OnResume, so after the fragment
            // is recreated a dialog that was already showing is reused rather than duplicated.
            _loadingDialog = GetPreviouslyCreatedDialog<LoadingDialog>();
            _confirmDialog = GetPreviouslyCreatedDialog<ConfirmDialog>();

            _requestIdListContainer = new RequestIdListContainer();

            _layoutManager = new LinearLayoutManager(Activity);
            _recyclerView.SetLayoutManager(_layoutManager);
            Utilities.RemoveRecyclerViewAnimations(_recyclerView);
            Utilities.SetDefaultFont(view);
            return view;
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            // Null-conditional because the adapter only exists once OnResume has run.
            _sharedLinksItemAdapter?.OnSaveInstanceState(outState, nameof(SharedLinksViewFragment));
            base.OnSaveInstanceState(outState);
        }

        public override void OnResume()
        {
            base.OnResume();
            var sharedFileList = SharedFileCache.GetInstance().AvailableSharedLinks;
            // A new adapter is built on every resume from the cache's current list, so the list
            // reflects whatever the cache gathered while paused.
            _sharedLinksItemAdapter = new SharedLinkItemAdapter((global::Android.Support.V7.App.AppCompatActivity)Activity, _recyclerView, sharedFileList);
            _sharedLinksItemAdapter.SetConfirmDialog(_confirmDialog, "ShowConfirmDialogInSharedLinksItemAdapter");
            _sharedLinksItemAdapter.SetLoadingDialog(_loadingDialog, "ShowLoadingDialogInSharedLinksItemAdapter");
            _sharedLinksItemAdapter.OnRestoreInstanceState(_savedBundle, nameof(SharedLinksViewFragment));
            _sharedLinksItemAdapter.Filter(_searchString, true);
            // Cleared so that a later resume does not restore the same old state over the newer
            // adapter.
            _savedBundle = null;

            _recyclerView.SetAdapter(_sharedLinksItemAdapter);

            // Removing before adding keeps a single subscription for this handler, even if
            // OnResume runs again without an OnPause in between.
            SharedLink.OnSharedFileLinksReceived -= SharedFile_OnSharedFileListReceived;
            SharedLink.OnSharedFileLinksReceived += SharedFile_OnSharedFileListReceived;

            // Only the initial load is requested here; later refreshes come from OnTimerElapsed.
            if (!SharedFileCache.GetInstance().HasSharedLinksLoaded) SharedLink.GetAllSharedLinks(_requestIdListContainer);
            Utilities.UpdateLoadingStatus(_loadingText, sharedFileList.Count > 0, SharedFileCache.GetInstance().HasSharedLinksLoaded, "Getting what you have shared...", "Nothing shared.");
        }

        public override void OnPause()
        {
            SharedLink.OnSharedFileLinksReceived -= SharedFile_OnSharedFileListReceived;
            // Relies on OnResume having created the adapter before any pause.
            _sharedLinksItemAdapter.UnbindExternalEvents();
            base.OnPause();
        }

        public override void OnTimerElapsed()
        {
            base.OnTimerElapsed();
            // Every tick requests all links whatever the cache state; the response comes back
            // through SharedFile_OnSharedFileListReceived.
            SharedLink.GetAllSharedLinks(_requestIdListContainer);
        }

        public override void OnSearchFilterChanged(string filterText)
        {
            base.OnSearchFilterChanged(filterText);
            // Kept so that the adapter created on the next resume applies the same filter.
            _searchString = filterText;
            _sharedLinksItemAdapter?.Filter(filterText, true);
        }

        private void SharedFile_OnSharedFileListReceived(List<SharedLink> sharedLinks, RemoteActionStatus remoteActionStatus, long requestId)
        {

            // The event can be raised off the UI thread; if the fragment has no activity, the
            // update is dropped.
            Activity?.RunOnUiThread(() =>
            {
                try
                {
                    // A failed request leaves the shown list unchanged.
                    if (remoteActionStatus != RemoteActionStatus.Success) return;
                    _sharedLinksItemAdapter.SetSharedLinks(sharedLinks);
                    Utilities.UpdateLoadingStatus(_loadingText, sharedLinks.Count > 0, SharedFileCache.GetInstance().HasSharedLinksLoaded,
                                        "Getting what you have shared...", "Nothing shared.");
                }
                catch (Exception) { }
            });
        }

        /// <summary>
        /// Returns the fragment registered under the tag for that dialog type, or a new instance if
        /// none is found; any other type gives null.
        /// </summary>
        private T GetPreviouslyCreatedDialog<T>() where T : DialogFragment
        {
            if (typeof(T) == typeof(LoadingDialog)) return (T)(object)(Activity.SupportFragmentManager.FindFragmentByTag("ShowLoadingDialogInSharedLinksItemAdapter") ?? new LoadingDialog());
            if (typeof(T) == typeof(ConfirmDialog)) return (T)(object)(Activity.SupportFragmentManager.FindFragmentByTag("ShowConfirmDialogInSharedLinksItemAdapter") ?? new ConfirmDialog());
            return null;
        }
    }
}
