/*
 * Hosts three tabs (friends, shared files, public shares) in a ViewPager with a TabLayout and
 * forwards search text, search mode and timer ticks to whichever tab is current. The pager adapter
 * reuses tab fragments that the activity's FragmentManager already holds instead of creating new
 * ones. The last search text is kept and pushed again to a tab when the user pages to it. Choosing
 * the trash drawer option is intercepted with an info dialog unless the account has trash enabled.
 */
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using Put.Io.Client.Android.Code.Classes.Utilities;
using System;
using System.Linq;

namespace Put.Io.Client.Android.Code.Classes.UI.Views
{
    /// <summary>
    /// Tab order is fixed at 0 friends, 1 shared files, 2 public shares, and GetPageTitleFormatted
    /// relies on that order.
    /// </summary>
    internal class SharedDetailsViewsAdapter : FragmentPagerAdapter
    {
        private readonly Fragment[] _availableFragments;

        public SharedDetailsViewsAdapter(
            FragmentManager fm)
            : base(
                fm)
        {
            //Note: this is to prevent multiple fragment instances in the memory.
            var filesTabViewFragment =
                fm.Fragments?.FirstOrDefault(i => i is FriendsTabViewFragment) ??
                new FriendsTabViewFragment();

            // Each lookup takes the first fragment of the matching type; a null Fragments list or
            // no match creates a new instance.
            var sharedViewTabFragment =
                fm.Fragments?.FirstOrDefault(i => i is SharedFilesTabViewFragment) ??
                new SharedFilesTabViewFragment();

            var sharedLinksViewFragment =
                fm.Fragments?.FirstOrDefault(i => i is SharedLinksViewFragment) ??
                new SharedLinksViewFragment();

            _availableFragments = new Fragment[]
            {
                filesTabViewFragment,
                sharedViewTabFragment,
                sharedLinksViewFragment
            };
        }

        public override int Count
        {
            get { return _availableFragments.Length; }
        }

        public override Fragment GetItem(int position)
        {
            // Valid positions are 0 to 2; any other index throws from the array access.
            return _availableFragments[position];
        }

        public override ICharSequence GetPageTitleFormatted(int position)
        {
            switch (position)
            {
                case 0:
                    return new Java.Lang.String("Your Friends");

                case 1:
                    return new Java.Lang.String("Shared Files");

                case 2:
                    return new Java.Lang.String("Public Shares");

                // Positions outside the three tabs get an empty title.
                default:
                    return new Java.Lang.String("");
            }
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            return base.InstantiateItem(container, position);
        }
    }

    internal class SharedDetailViewFragment : ControlledViewFragment
    {
        /// <summary>
        /// Drawer option number equal to the trash view type, checked in OnDrawerItemSelected.
        /// </summary>
        private const int DeletedFilesOption = (int)PutIoViewType.Trash;

        private TabLayout _tabLayout;

        private ViewPager _viewPager;

        private SharedDetailsViewsAdapter _viewsAdapter;

        private InformDialog _informDialog;

        /// <summary>
        /// Null until the first search, so page changes push no filter before then.
        /// </summary>
        private string _searchFilter;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.FriendDetailView, container, false);

            _tabLayout = view.FindViewById<TabLayout>(Resource.Id.tabLayout);
            _viewPager = view.FindViewById<ViewPager>(Resource.Id.viewPager);

            _informDialog = (InformDialog) GetPreviouslyCreatedDialog<InformDialog>();

            // Uses the activity's FragmentManager, the same manager the adapter searches for
            // existing tab fragments.
            _viewPager.Adapter = _viewsAdapter = new SharedDetailsViewsAdapter(this.Activity.SupportFragmentManager);
            _tabLayout.SetupWithViewPager(_viewPager);

            Utilities.Utilities.SetDefaultFont(view);

            _viewPager.PageSelected += ViewPagerOnPageSelected;

            return view;
        }

        private void ViewPagerOnPageSelected(object sender, ViewPager.PageSelectedEventArgs pageSelectedEventArgs)
        {
            // With no search yet, the newly shown tab keeps whatever filter it had.
            if (_searchFilter == null)
            {
                return;
            }

            // E.g. paging to position 1 gives the shared files tab the stored filter; a page that
            // is not a ControlledViewFragment is skipped through the null check.
            var controlledFragment =
                _viewsAdapter.GetItem(pageSelectedEventArgs.Position) as ControlledViewFragment;

            controlledFragment?.OnSearchFilterChanged(_searchFilter);
        }

        public override void OnTimerElapsed()
        {
            base.OnTimerElapsed();

            // Only the visible tab gets the tick, so a tab that refreshes on ticks does so only
            // while shown.
            var controlledFragment =
               _viewsAdapter.GetItem(_viewPager.CurrentItem) as ControlledViewFragment;

            controlledFragment?.OnTimerElapsed();
        }

        public override void OnSearchFilterChanged(string filterText)
        {
            base.OnSearchFilterChanged(filterText);
            _searchFilter = filterText;

            var controlledFragment =
               _viewsAdapter.GetItem(_viewPager.CurrentItem) as ControlledViewFragment;

            // Other tabs get this text later, when they are selected in ViewPagerOnPageSelected.
            controlledFragment?.OnSearchFilterChanged(_searchFilter);
        }

        public override void OnSearchModeChanged(bool isInSearchMode)
        {
            base.OnSearchModeChanged(isInSearchMode);

            var controlledFragment =
               _viewsAdapter.GetItem(_viewPager.CurrentItem) as ControlledViewFragment;

            controlledFragment?.OnSearchModeChanged(isInSearchMode);
        }

        private DialogFragment GetPreviouslyCreatedDialog<T>()
        {
            if (typeof(T) == typeof(InformDialog))
            {
                // Looks for an existing dialog under two tags, the second being the tag
                // OnDrawerItemSelected shows it with, before creating a new one.
                return (Activity.SupportFragmentManager.FindFragmentByTag("ShowInfoDialog") ??
                        Activity.SupportFragmentManager.FindFragmentByTag("ShowInformDialog") ??
                        new InformDialog()
                   ) as DialogFragment;
            }

            return null;
        }

        public override bool OnDrawerItemSelected(ListView lstDrawer, int optionSelected)
        {
            // Trash counts as disabled when the account details, their settings or the flag are
            // null; returning true marks the selection as handled, other options return false.
            if (optionSelected == DeletedFilesOption &&
                !(Account.AccountDetails?.AccountSettingDetails?.TrashEnabled ?? false))
            {
                _informDialog.SetMessage(
                    "Please enable the 'Move deleted files to trash' option (Put.io Website > Settings) to access this page.");

                _informDialog.Show(Activity.SupportFragmentManager, "ShowInformDialog");
                return true;
            }

            return false;
        }
    }
}
