// Stands in for the Support V4 FragmentPagerAdapter.
using Android.Support.V4.View;
using Android.Views;

namespace Android.Support.V4.App
{
    /// <summary>
    /// A pager adapter whose pages are fragments, added to the fragment manager when shown.
    /// </summary>
    public abstract class FragmentPagerAdapter : PagerAdapter
    {
        private readonly FragmentManager _fragmentManager;

        /// <summary>
        /// Creates the adapter over <paramref name="fm"/>.
        /// </summary>
        protected FragmentPagerAdapter(FragmentManager fm)
        {
            _fragmentManager = fm;
        }

        /// <summary>
        /// Returns the fragment of page <paramref name="position"/>.
        /// </summary>
        public abstract Fragment GetItem(int position);

        /// <summary>
        /// Returns the page's fragment, adding it to the container (tagged by container id and
        /// position) the first time.
        /// </summary>
        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            var tag = "android:switcher:" + container.Id + ":" + position;
            var fragment = _fragmentManager.FindFragmentByTag(tag);
            if (fragment == null)
            {
                fragment = GetItem(position);
                if (!fragment.IsAdded)
                {
                    _fragmentManager.BeginTransaction().Add(container.Id, fragment, tag).CommitAllowingStateLoss();
                }
            }

            return fragment;
        }
    }
}
