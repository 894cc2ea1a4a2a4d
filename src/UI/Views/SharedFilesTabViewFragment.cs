/*
 * Lists the files the user has shared, taken from SharedFileCache, with the same life cycle as the
 * friends tab: views and dialogs come from OnCreateView and a new adapter is built on each resume,
 * restored from the saved bundle and filtered by the last search. While resumed it listens for an
 * incoming shared-file list and for a finished file share, and both subscriptions are removed on
 * pause. A fetch runs on resume only when the cache is not loaded, and on every timer tick. Event
 * work runs on the UI thread, and exceptions inside it are swallowed.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Humanizer;
using Newtonsoft.Json;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.UI.Adapters;
using Put.Io.Client.Android.Code.Classes.UI.Controls;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using System.Collections.Generic;

namespace Put.Io.Client.Android.Code.Classes.UI.Views
{
    public class SharedFilesTabViewFragment : ControlledViewFragment
    {
        private StatefulRecyclerView _recyclerView;

        private TextView _loadingText;

        private RecyclerView.LayoutManager _layoutManager;

        private SharedFileItemAdapter _sharedFilesItemAdapter;

        private RequestIdListContainer _requestIdListContainer;

        private ConfirmDialog _confirmDialog;

        private LoadingDialog _loadingDialog;

        /// <summary>
        /// Bundle from OnCreateView, kept until OnResume restores the adapter from it and then
        /// cleared.
        /// </summary>
        private Bundle _savedState;

        /// <summary>
        /// Last filter text, reapplied to each adapter created in OnResume; null until a search
        /// happens.
        /// </summary>
        private string _searchString;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.SharedFilesViewTab, container, false);

            _savedState = savedInstanceState;

            _recyclerView = view.FindViewById<StatefulRecyclerView>(Resource.Id.recyclerView);
             _loadingText = view.FindViewById<TextView>(Resource.Id.txtLoadingText);

            // Dialog tags match the ones passed to the adapter below, so dialogs kept across
            // recreation are found again.
            _loadingDialog = GetPreviouslyCreatedDialog<LoadingDialog>();
            _confirmDialog = GetPreviouslyCreatedDialog<ConfirmDialog>();

            _requestIdListContainer = new RequestIdListContainer();

            _layoutManager = new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false);
            _recyclerView.SetLayoutManager(_layoutManager);

            Utilities.Utilities.RemoveRecyclerViewAnimations(_recyclerView);
            Utilities.Utilities.SetDefaultFont(view);

            return view;
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            //Note: it is too early to save the dialog states.
            _sharedFilesItemAdapter?.OnSaveInstanceState(outState, nameof(SharedFilesTabViewFragment));

            base.OnSaveInstanceState(outState);
        }

        public override void OnResume()
        {
            base.OnResume();

            // The same list is used for the adapter and for the item count given to the loading
            // label.
            var sharedFiles = SharedFileCache.GetInstance().AvailableSharedFiles;

            _sharedFilesItemAdapter = new SharedFileItemAdapter(
                (AppCompatActivity)Activity,
                _recyclerView, sharedFiles);

            _sharedFilesItemAdapter.SetConfirmDialog(_confirmDialog,
                "ShowConfirmDialogInSharedFilesItemAdapter");

            _sharedFilesItemAdapter.SetLoadingDialog(_loadingDialog,
               "ShowLoadingDialogInSharedFilesItemAdapter");

            _sharedFilesItemAdapter.OnRestoreInstanceState(_savedState, nameof(SharedFilesTabViewFragment));
            _sharedFilesItemAdapter.Filter(_searchString, true);

            // Cleared so later resumes do not restore the same old state again.
            _savedState = null;

            _recyclerView.SetAdapter(_sharedFilesItemAdapter);

            //Prevent multiple subscription.
            SharedFile.OnSharedFileListReceived -= SharedFile_OnSharedFileListReceived;
            SharedFile.OnSharedFileListReceived += SharedFile_OnSharedFileListReceived;

            //Prevent multiple subscription.
            Entities.File.OnFileShared -= File_OnFileShared;
            Entities.File.OnFileShared += File_OnFileShared;

            // Fetch only when the cache has no list yet; the timer tick fetches anyway.
            if (!SharedFileCache.GetInstance().HasSharedFileLoaded)
            {
                SharedFile.GetAllSharedFiles(_requestIdListContainer);
            }

            Utilities.Utilities.UpdateLoadingStatus(
               _loadingText, sharedFiles.Count > 0,
               SharedFileCache.GetInstance().HasSharedFileLoaded,
               "Getting what you have shared...",
               "Nothing shared.");
        }

        public override void OnPause()
        {
            // Removed on pause so list updates are not pushed into a paused fragment's adapter.
            Entities.File.OnFileShared -= File_OnFileShared;
            SharedFile.OnSharedFileListReceived -= SharedFile_OnSharedFileListReceived;

            _sharedFilesItemAdapter.UnbindExternalEvents();

            base.OnPause();
        }

        public override void OnTimerElapsed()
        {
            base.OnTimerElapsed();

            // Refreshes on every tick, whether or not the cache has loaded, using the same request
            // container as the first fetch.
            SharedFile.GetAllSharedFiles(_requestIdListContainer);
        }

        public override void OnSearchFilterChanged(string filterText)
        {
            base.OnSearchFilterChanged(filterText);
            _searchString = filterText;
            _sharedFilesItemAdapter?.Filter(filterText, true);
        }

        /// <summary>
        /// Uses the list carried by the event rather than the cache; a non-success status leaves
        /// the shown list and label unchanged.
        /// </summary>
        private void SharedFile_OnSharedFileListReceived(
            List<SharedFile> sharedFiles,
            RemoteActionStatus remoteActionStatus,
            long requestId)
        {
            // Activity is null once detached, in which case the update is dropped.
            Activity?.RunOnUiThread(() =>
            {
                try
                {
                    if (remoteActionStatus != RemoteActionStatus.Success)
                    {
                        return;
                    }

                    _sharedFilesItemAdapter.SetSharedFiles(sharedFiles);

                    Utilities.Utilities.UpdateLoadingStatus(
                        _loadingText, sharedFiles.Count > 0,
                        SharedFileCache.GetInstance().HasSharedFileLoaded,
                        "Getting what you have shared...",
                        "Nothing shared.");
                }
                catch
                {
                    // ignored
                }
            });
        }

        private void File_OnFileShared(IEnumerable<Entities.File> sender,
            Entities.Friend[] friends, FileShareActionStatus actionStatus, long requestId)
        {
            Activity?.RunOnUiThread(() =>
            {
                try
                {
                    if (actionStatus != FileShareActionStatus.Success)
                    {
                        return;
                    }
                    // Reads the cache here because the event carries only the files and friends of
                    // one share, not the full shared list.
                    var sharedFiles = SharedFileCache.GetInstance().AvailableSharedFiles;
                    _sharedFilesItemAdapter.SetSharedFiles(sharedFiles);

                    Utilities.Utilities.UpdateLoadingStatus(
                        _loadingText, sharedFiles.Count > 0,
                        SharedFileCache.GetInstance().HasSharedFileLoaded,
                        "Getting what you have shared...",
                        "Nothing shared.");
                }
                catch
                {
                    // ignored
                }
            });
        }

        /// <summary>
        /// Returns the fragment already registered under the dialog's tag or a new one; unsupported
        /// types give null.
        /// </summary>
        private T GetPreviouslyCreatedDialog<T>() where T : DialogFragment
        {
            if (typeof(T) == typeof(LoadingDialog))
            {
                return (Activity.SupportFragmentManager.FindFragmentByTag("ShowLoadingDialogInSharedFilesItemAdapter") ??
                        new LoadingDialog()) as T;
            }

            if (typeof(T) == typeof(ConfirmDialog))
            {
                return (Activity.SupportFragmentManager.FindFragmentByTag("ShowConfirmDialogInSharedFilesItemAdapter") ??
                        new ConfirmDialog()) as T;
            }

            return null;
        }
    }
}
