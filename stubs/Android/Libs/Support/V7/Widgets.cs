// Stands in for the Support V7 widgets Toolbar, AppCompatCheckBox, LinearLayoutCompat and SearchView.
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V7.Widget
{
    /// <summary>
    /// A toolbar that can serve as an activity's action bar.
    /// </summary>
    public class Toolbar : ViewGroup
    {
        /// <summary>Creates the toolbar.</summary>
        public Toolbar(Context context) : base(context)
        {
        }

        /// <summary>Creates the toolbar from layout attributes.</summary>
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>
    /// A check box whose button can be tinted on every version.
    /// </summary>
    public class AppCompatCheckBox : CheckBox
    {
        /// <summary>Creates the check box.</summary>
        public AppCompatCheckBox(Context context) : base(context)
        {
        }

        /// <summary>Creates the check box from layout attributes.</summary>
        public AppCompatCheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// The tint of the check box's button.
        /// </summary>
        public ColorStateList SupportButtonTintList { get; set; }
    }

    /// <summary>
    /// A linear layout that behaves the same on every version.
    /// </summary>
    public class LinearLayoutCompat : ViewGroup
    {
        /// <summary>Creates the layout.</summary>
        public LinearLayoutCompat(Context context) : base(context)
        {
        }

        /// <summary>Creates the layout from layout attributes.</summary>
        public LinearLayoutCompat(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// How a child sits in a <see cref="LinearLayoutCompat"/>.
        /// </summary>
        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            /// <summary>Creates the parameters with a width and a height.</summary>
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            /// <summary>Where the child sits in its cell (a <see cref="GravityFlags"/> value).</summary>
            public int Gravity = -1;
        }
    }

    /// <summary>
    /// A search field with its buttons.
    /// </summary>
    public class SearchView : LinearLayoutCompat
    {
        /// <summary>Creates the search view.</summary>
        public SearchView(Context context) : base(context)
        {
        }

        /// <summary>Creates the search view from layout attributes.</summary>
        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
