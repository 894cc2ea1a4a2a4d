// Stand-in for the layout containers of Android.Widget (Mono.Android): FrameLayout, LinearLayout, RelativeLayout, tables, scroll views, RadioGroup and Toolbar.
using System;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// A container that stacks its children.
    /// </summary>
    public class FrameLayout : ViewGroup
    {
        /// <summary>Creates the layout for the given context.</summary>
        public FrameLayout(Context context) : base(context)
        {
        }

        /// <summary>Creates the layout for the given context with attributes from a layout.</summary>
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>
    /// A container that lines its children up in a row or a column.
    /// </summary>
    public class LinearLayout : ViewGroup
    {
        /// <summary>Creates the layout for the given context.</summary>
        public LinearLayout(Context context) : base(context)
        {
        }

        /// <summary>Creates the layout for the given context with attributes from a layout.</summary>
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <inheritdoc/>
        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
        {
            return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        }

        /// <summary>Layout parameters of a child of a LinearLayout.</summary>
        public new class LayoutParams : MarginLayoutParams
        {
            /// <summary>Creates parameters with the given width and height.</summary>
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            /// <summary>Creates parameters with the given width, height and weight.</summary>
            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
                Weight = weight;
            }

            /// <summary>Where the child sits in its cell.</summary>
            public GravityFlags Gravity { get; set; } = (GravityFlags)(-1);

            /// <summary>Share of the spare space the child takes.</summary>
            public float Weight { get; set; }
        }
    }

    /// <summary>
    /// A container that places children relative to each other.
    /// </summary>
    public class RelativeLayout : ViewGroup
    {
        /// <summary>Creates the layout for the given context.</summary>
        public RelativeLayout(Context context) : base(context)
        {
        }

        /// <summary>Creates the layout for the given context with attributes from a layout.</summary>
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <inheritdoc/>
        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
        {
            return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        }

        /// <summary>Layout parameters of a child of a RelativeLayout.</summary>
        public new class LayoutParams : MarginLayoutParams
        {
            /// <summary>Creates parameters with the given width and height.</summary>
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    /// <summary>
    /// A container of table rows.
    /// </summary>
    public class TableLayout : LinearLayout
    {
        /// <summary>Creates the table for the given context.</summary>
        public TableLayout(Context context) : base(context)
        {
        }

        /// <summary>Creates the table for the given context with attributes from a layout.</summary>
        public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>
    /// One row of a table.
    /// </summary>
    public class TableRow : LinearLayout
    {
        /// <summary>Creates the row for the given context.</summary>
        public TableRow(Context context) : base(context)
        {
        }

        /// <summary>Creates the row for the given context with attributes from a layout.</summary>
        public TableRow(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>
    /// A container that scrolls its one child sideways.
    /// </summary>
    public class HorizontalScrollView : FrameLayout
    {
        /// <summary>Creates the scroll view for the given context.</summary>
        public HorizontalScrollView(Context context) : base(context)
        {
        }

        /// <summary>Creates the scroll view for the given context with attributes from a layout.</summary>
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>Scrolls all the way in the direction; returns whether it moved.</summary>
        public bool FullScroll(FocusSearchDirection direction)
        {
            return false;
        }
    }

    /// <summary>
    /// A column of radio buttons of which at most one is checked.
    /// </summary>
    public class RadioGroup : LinearLayout
    {
        private bool _protectFromCheckedChange;

        /// <summary>Creates the group for the given context.</summary>
        public RadioGroup(Context context) : base(context)
        {
        }

        /// <summary>Creates the group for the given context with attributes from a layout.</summary>
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>Raised when the checked button changes.</summary>
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>Id of the checked button, or -1.</summary>
        public int CheckedRadioButtonId { get; private set; } = NoId;

        /// <summary>Gives an added radio button an id and follows its checked state.</summary>
        public override void OnViewAdded(View child)
        {
            base.OnViewAdded(child);

            if (child is RadioButton button)
            {
                if (button.Id == NoId)
                {
                    button.Id = GenerateViewId();
                }

                button.CheckedChange += Child_CheckedChange;

                if (button.Checked)
                {
                    Select(button);
                }
            }
        }

        /// <summary>Stops following a removed radio button.</summary>
        public override void OnViewRemoved(View child)
        {
            base.OnViewRemoved(child);

            if (child is RadioButton button)
            {
                button.CheckedChange -= Child_CheckedChange;
            }
        }

        private void Child_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (_protectFromCheckedChange)
            {
                return;
            }

            var button = (RadioButton)sender;

            if (e.IsChecked)
            {
                Select(button);
            }
            else if (button.Id == CheckedRadioButtonId)
            {
                SetCheckedId(NoId);
            }
        }

        /// <summary>Unchecks the other buttons and makes this one the checked one.</summary>
        private void Select(RadioButton button)
        {
            _protectFromCheckedChange = true;

            for (var i = 0; i < ChildCount; i++)
            {
                if (GetChildAt(i) is RadioButton other && other != button)
                {
                    other.Checked = false;
                }
            }

            _protectFromCheckedChange = false;
            SetCheckedId(button.Id);
        }

        private void SetCheckedId(int id)
        {
            if (CheckedRadioButtonId == id)
            {
                return;
            }

            CheckedRadioButtonId = id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));
        }

        /// <summary>Data of the CheckedChange event.</summary>
        public class CheckedChangeEventArgs : EventArgs
        {
            /// <summary>Creates the event data.</summary>
            public CheckedChangeEventArgs(int checkedId)
            {
                CheckedId = checkedId;
            }

            /// <summary>Id of the checked button, or -1.</summary>
            public int CheckedId { get; }
        }
    }

    /// <summary>
    /// A toolbar (the platform one, not the support library's).
    /// </summary>
    public class Toolbar : ViewGroup
    {
        /// <summary>Creates the toolbar for the given context.</summary>
        public Toolbar(Context context) : base(context)
        {
        }

        /// <summary>Creates the toolbar for the given context with attributes from a layout.</summary>
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>Layout parameters of a child of a Toolbar.</summary>
        public new class LayoutParams : MarginLayoutParams
        {
            /// <summary>Creates parameters with the given width and height.</summary>
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }
}
