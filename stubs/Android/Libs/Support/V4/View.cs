// Stands in for the Support V4 view classes (PagerAdapter, ViewPager, ViewCompat, ViewPropertyAnimatorCompat).
using System;
using Android.Animation;
using Android.Content;
using Android.Util;
using Android.Views;
using Java.Lang;

namespace Android.Support.V4.View
{
    /// <summary>
    /// Supplies the pages of a <see cref="ViewPager"/>.
    /// </summary>
    public abstract class PagerAdapter : Java.Lang.Object
    {
        /// <summary>
        /// The number of pages.
        /// </summary>
        public abstract int Count { get; }

        /// <summary>
        /// Creates the page at <paramref name="position"/> in <paramref name="container"/> and returns its key object.
        /// </summary>
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            throw new NotSupportedException("Required method InstantiateItem was not overridden");
        }

        /// <summary>
        /// The title of page <paramref name="position"/> (none by default).
        /// </summary>
        public virtual ICharSequence GetPageTitleFormatted(int position)
        {
            return null;
        }
    }

    /// <summary>
    /// A layout that shows one page of an adapter at a time: the pages around the current one are instantiated
    /// (as children), and only the current one is shown.
    /// </summary>
    public class ViewPager : ViewGroup
    {
        private readonly System.Collections.Generic.Dictionary<int, Java.Lang.Object> _pages =
            new System.Collections.Generic.Dictionary<int, Java.Lang.Object>();

        private PagerAdapter _adapter;
        private int _currentItem;

        /// <summary>Creates the pager.</summary>
        public ViewPager(Context context) : base(context)
        {
        }

        /// <summary>Creates the pager from layout attributes.</summary>
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// Raised when a new page becomes the current one.
        /// </summary>
        public event EventHandler<PageSelectedEventArgs> PageSelected;

        /// <summary>
        /// The adapter supplying the pages; setting it goes back to the first page, whose pages are instantiated
        /// on the main thread's next turn (once the pager sits in its window, as on Android's first layout).
        /// </summary>
        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                _currentItem = 0;
                _pages.Clear();

                if (value != null)
                {
                    Post(Populate);
                }
            }
        }

        /// <summary>
        /// The index of the page shown; setting another index shows it and raises <see cref="PageSelected"/>.
        /// </summary>
        public int CurrentItem
        {
            get => _currentItem;
            set
            {
                if (_adapter == null || _adapter.Count == 0)
                {
                    return;
                }

                var item = System.Math.Max(0, System.Math.Min(value, _adapter.Count - 1));
                if (item == _currentItem)
                {
                    return;
                }

                _currentItem = item;
                Populate();
                PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
            }
        }

        /// <summary>Shows a page's view only when it is the current page.</summary>
        public override void OnViewAdded(Android.Views.View child)
        {
            base.OnViewAdded(child);
            ShowCurrentPage();
        }

        /// <summary>Instantiates the current page and its neighbours (the default off-screen limit of 1).</summary>
        private void Populate()
        {
            if (_adapter == null)
            {
                return;
            }

            var last = System.Math.Min(_adapter.Count - 1, _currentItem + 1);

            for (var position = System.Math.Max(0, _currentItem - 1); position <= last; position++)
            {
                if (!_pages.ContainsKey(position))
                {
                    _pages[position] = _adapter.InstantiateItem(this, position);
                }
            }

            ShowCurrentPage();
        }

        private void ShowCurrentPage()
        {
            foreach (var page in _pages)
            {
                var view = (page.Value as Android.Support.V4.App.Fragment)?.View ?? page.Value as Android.Views.View;

                if (view != null && view.Parent == this)
                {
                    view.Visibility = page.Key == _currentItem ? ViewStates.Visible : ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// Arguments of <see cref="PageSelected"/>.
        /// </summary>
        public class PageSelectedEventArgs : EventArgs
        {
            /// <summary>Creates the arguments for page <paramref name="position"/>.</summary>
            public PageSelectedEventArgs(int position)
            {
                Position = position;
            }

            /// <summary>The index of the selected page.</summary>
            public int Position { get; }
        }
    }

    /// <summary>
    /// Version-independent helpers for views.
    /// </summary>
    public class ViewCompat : Java.Lang.Object
    {
        /// <summary>
        /// Returns an animator for the view's properties.
        /// </summary>
        public static ViewPropertyAnimatorCompat Animate(Android.Views.View view)
        {
            return new ViewPropertyAnimatorCompat(view);
        }
    }

    /// <summary>
    /// Animates a view's properties; starting jumps straight to the end values.
    /// </summary>
    public sealed class ViewPropertyAnimatorCompat : Java.Lang.Object
    {
        private readonly Android.Views.View _view;
        private float? _alpha;
        private float? _scaleX;
        private float? _scaleY;
        private IRunnable _endAction;

        /// <summary>Creates the animator of <paramref name="view"/>.</summary>
        internal ViewPropertyAnimatorCompat(Android.Views.View view)
        {
            _view = view;
        }

        internal float? RotationValue { get; private set; }

        internal float? TranslationXValue { get; private set; }

        internal float? TranslationYValue { get; private set; }

        internal long Duration { get; private set; } = 300;

        internal ITimeInterpolator Interpolator { get; private set; }

        /// <summary>Animates the opacity to <paramref name="value"/>.</summary>
        public ViewPropertyAnimatorCompat Alpha(float value)
        {
            _alpha = value;
            return this;
        }

        /// <summary>Animates the rotation to <paramref name="value"/> degrees.</summary>
        public ViewPropertyAnimatorCompat Rotation(float value)
        {
            RotationValue = value;
            return this;
        }

        /// <summary>Animates the horizontal scale to <paramref name="value"/>.</summary>
        public ViewPropertyAnimatorCompat ScaleX(float value)
        {
            _scaleX = value;
            return this;
        }

        /// <summary>Animates the vertical scale to <paramref name="value"/>.</summary>
        public ViewPropertyAnimatorCompat ScaleY(float value)
        {
            _scaleY = value;
            return this;
        }

        /// <summary>Animates the horizontal offset to <paramref name="value"/>.</summary>
        public ViewPropertyAnimatorCompat TranslationX(float value)
        {
            TranslationXValue = value;
            return this;
        }

        /// <summary>Animates the vertical offset to <paramref name="value"/>.</summary>
        public ViewPropertyAnimatorCompat TranslationY(float value)
        {
            TranslationYValue = value;
            return this;
        }

        /// <summary>Sets the duration in milliseconds.</summary>
        public ViewPropertyAnimatorCompat SetDuration(long value)
        {
            Duration = value;
            return this;
        }

        /// <summary>Sets the timing curve.</summary>
        public ViewPropertyAnimatorCompat SetInterpolator(ITimeInterpolator value)
        {
            Interpolator = value;
            return this;
        }

        /// <summary>Runs <paramref name="runnable"/> when the animation ends.</summary>
        public ViewPropertyAnimatorCompat WithEndAction(IRunnable runnable)
        {
            _endAction = runnable;
            return this;
        }

        /// <summary>Uses a hardware layer while animating.</summary>
        public ViewPropertyAnimatorCompat WithLayer()
        {
            return this;
        }

        /// <summary>
        /// Sets the end values on the view at once, then runs the end action.
        /// </summary>
        public void Start()
        {
            if (_view != null)
            {
                if (_alpha.HasValue)
                {
                    _view.Alpha = _alpha.Value;
                }

                if (_scaleX.HasValue)
                {
                    _view.ScaleX = _scaleX.Value;
                }

                if (_scaleY.HasValue)
                {
                    _view.ScaleY = _scaleY.Value;
                }
            }

            var endAction = _endAction;
            _endAction = null;
            endAction?.Run();
        }
    }
}
