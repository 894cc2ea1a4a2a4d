/*
 * Makes a RecyclerView's saved state a Bundle holding the base view state and the layout manager's
 * state under two fixed keys. GetState and SetState expose the same save and restore to callers.
 * On restore, only the base view state is unwrapped and passed to the base class.
 */
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Util;

namespace Put.Io.Client.Android.Code.Classes.UI.Controls
{
    class StatefulRecyclerView : RecyclerView
    {
        private static string TAG_RECYCLER_VIEW_STATE = "super-state";
        private static string TAG_LAYOUT_MANAGER_STATE = "layout-manager-state";

        public StatefulRecyclerView(Context context) : base(context)
        {
        }

        public StatefulRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public StatefulRecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context,
            attrs, defStyle)
        {
        }

        protected override IParcelable OnSaveInstanceState()
        {
            Bundle bundle = new Bundle();

            bundle.PutParcelable(TAG_RECYCLER_VIEW_STATE, base.OnSaveInstanceState());
            // Stores null under this key when no layout manager is set.
            bundle.PutParcelable(TAG_LAYOUT_MANAGER_STATE, GetLayoutManager()?.OnSaveInstanceState());

            return bundle;
        }

        protected override void OnRestoreInstanceState(IParcelable state)
        {
            if (state is Bundle bundle)
            {
                // A state that is not a Bundle is passed to the base class unchanged.
                state = bundle.GetParcelable(TAG_RECYCLER_VIEW_STATE) as IParcelable;
            }

            base.OnRestoreInstanceState(state);
        }

        /**
       * Returns the current state of the RecyclerView
       */
        public IParcelable GetState()
        {
            // Returns the Bundle built by OnSaveInstanceState.
            return OnSaveInstanceState();
        }

        /**
         * Restores the state of the RecyclerView
         */
        public void SetState(IParcelable state)
        {
            OnRestoreInstanceState(state);
        }
    }
}
