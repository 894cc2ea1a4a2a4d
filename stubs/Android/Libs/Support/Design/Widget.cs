// Stands in for the Support Design widgets (bottom sheets, FloatingActionButton, TabLayout).
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Util;
using Android.Widget;

namespace Android.Support.Design.Widget
{
    /// <summary>
    /// The sliding behaviour of a bottom sheet view.
    /// </summary>
    public class BottomSheetBehavior : Java.Lang.Object
    {
        /// <summary>The sheet shows only its peek height.</summary>
        public const int StateCollapsed = 4;

        private static readonly ConditionalWeakTable<Android.Views.View, BottomSheetBehavior> _behaviors =
            new ConditionalWeakTable<Android.Views.View, BottomSheetBehavior>();

        /// <summary>
        /// Returns the behaviour of the sheet <paramref name="view"/> (the same one each time).
        /// </summary>
        public static BottomSheetBehavior From(Android.Views.View view)
        {
            return _behaviors.GetValue(view, _ => new BottomSheetBehavior());
        }

        /// <summary>The height shown when collapsed, in pixels.</summary>
        public int PeekHeight { get; set; }

        /// <summary>The sheet's state (one of the State constants).</summary>
        public int State { get; set; } = StateCollapsed;
    }

    /// <summary>
    /// A dialog that slides up from the bottom of the screen.
    /// </summary>
    public class BottomSheetDialog : AppCompatDialog
    {
        /// <summary>Creates the dialog.</summary>
        public BottomSheetDialog(Context context) : base(context)
        {
        }

        /// <summary>Puts the view in the sheet (a frame with the id design_bottom_sheet) that fills the dialog.</summary>
        public override void SetContentView(Android.Views.View view)
        {
            var sheet = new FrameLayout(Context) { Id = Android.Content.Res.ResourceTable.GetIdentifier("design_bottom_sheet", "id") };
            if (view != null)
            {
                sheet.AddView(view);
            }

            base.SetContentView(sheet);
        }
    }

    /// <summary>
    /// A dialog fragment whose dialog is a <see cref="BottomSheetDialog"/>.
    /// </summary>
    public class BottomSheetDialogFragment : AppCompatDialogFragment
    {
        /// <summary>Creates a bottom sheet dialog on the attached activity.</summary>
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new BottomSheetDialog(Activity);
        }
    }

    /// <summary>
    /// A round floating button for the screen's main action.
    /// </summary>
    public class FloatingActionButton : ImageButton
    {
        /// <summary>Creates the button.</summary>
        public FloatingActionButton(Context context) : base(context)
        {
        }

        /// <summary>Creates the button from layout attributes.</summary>
        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>
    /// A row of tabs, usually tied to a view pager.
    /// </summary>
    public class TabLayout : HorizontalScrollView
    {
        /// <summary>Creates the tab row.</summary>
        public TabLayout(Context context) : base(context)
        {
        }

        /// <summary>Creates the tab row from layout attributes.</summary>
        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>The pager whose pages the tabs show.</summary>
        internal ViewPager ViewPager { get; private set; }

        /// <summary>
        /// Shows one tab per page of <paramref name="viewPager"/> (a text view with the page's title; tapping it selects the page)
        /// and keeps the two in step.
        /// </summary>
        public void SetupWithViewPager(ViewPager viewPager)
        {
            if (ViewPager != null)
            {
                ViewPager.PageSelected -= ViewPager_PageSelected;
            }

            ViewPager = viewPager;
            RemoveAllViews();

            if (viewPager?.Adapter == null)
            {
                return;
            }

            for (var i = 0; i < viewPager.Adapter.Count; i++)
            {
                var position = i;
                var tab = new TextView(Context) { Text = viewPager.Adapter.GetPageTitleFormatted(i)?.ToString() ?? string.Empty };
                tab.Click += (sender, e) => viewPager.CurrentItem = position;
                AddView(tab);
            }

            viewPager.PageSelected += ViewPager_PageSelected;
            SelectTab(viewPager.CurrentItem);
        }

        private void ViewPager_PageSelected(object sender, ViewPager.PageSelectedEventArgs e)
        {
            SelectTab(e.Position);
        }

        private void SelectTab(int position)
        {
            for (var i = 0; i < ChildCount; i++)
            {
                GetChildAt(i).Selected = i == position;
            }
        }
    }
}
