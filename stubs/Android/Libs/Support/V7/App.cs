// Stands in for the Support V7 AppCompat classes (AppCompatActivity, ActionBar, dialogs, drawer toggle).
using Android.App;
using Android.Content;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Views;

namespace Android.Support.V7.App
{
    /// <summary>
    /// An activity with a support action bar.
    /// </summary>
    public class AppCompatActivity : FragmentActivity
    {
        private ActionBar _supportActionBar;

        /// <summary>
        /// Creates the activity.
        /// </summary>
        public AppCompatActivity()
        {
        }

        /// <summary>
        /// The action bar set with <see cref="SetSupportActionBar"/>, or null.
        /// </summary>
        public ActionBar SupportActionBar => _supportActionBar;

        /// <summary>
        /// Makes <paramref name="toolbar"/> the activity's action bar (null removes it).
        /// </summary>
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            _supportActionBar = toolbar == null ? null : new ToolbarActionBar(toolbar);
        }
    }

    /// <summary>
    /// The bar at the top of an activity: title, home button and options.
    /// </summary>
    public abstract class ActionBar : Java.Lang.Object
    {
        /// <summary>Whether the home button shows the "up" arrow.</summary>
        internal bool DisplayHomeAsUpEnabled { get; private set; }

        /// <summary>Whether the title is shown.</summary>
        internal bool DisplayShowTitleEnabled { get; private set; } = true;

        /// <summary>Whether the home button can be tapped.</summary>
        internal bool HomeButtonEnabled { get; private set; }

        /// <summary>The title's string resource (0 when none).</summary>
        internal int TitleResource { get; private set; }

        /// <summary>Shows or hides the "up" arrow on the home button.</summary>
        public virtual void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
            DisplayHomeAsUpEnabled = showHomeAsUp;
        }

        /// <summary>Shows or hides the title.</summary>
        public virtual void SetDisplayShowTitleEnabled(bool showTitle)
        {
            DisplayShowTitleEnabled = showTitle;
        }

        /// <summary>Enables or disables tapping the home button.</summary>
        public virtual void SetHomeButtonEnabled(bool enabled)
        {
            HomeButtonEnabled = enabled;
        }

        /// <summary>Sets the title from a string resource.</summary>
        public virtual void SetTitle(int resId)
        {
            TitleResource = resId;
        }
    }

    /// <summary>
    /// The action bar played by a toolbar.
    /// </summary>
    internal sealed class ToolbarActionBar : ActionBar
    {
        public ToolbarActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            Toolbar = toolbar;
        }

        public Android.Support.V7.Widget.Toolbar Toolbar { get; }
    }

    /// <summary>
    /// Ties the action bar's home button to a drawer layout.
    /// </summary>
    public class ActionBarDrawerToggle : Java.Lang.Object, DrawerLayout.IDrawerListener
    {
        /// <summary>
        /// Creates the toggle of <paramref name="drawerLayout"/> in <paramref name="activity"/>.
        /// </summary>
        public ActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
        }

        /// <summary>Called when a drawer has opened fully.</summary>
        public virtual void OnDrawerOpened(Android.Views.View drawerView)
        {
        }

        /// <summary>Called when a drawer has closed fully.</summary>
        public virtual void OnDrawerClosed(Android.Views.View drawerView)
        {
        }

        /// <summary>Called while a drawer moves.</summary>
        public virtual void OnDrawerSlide(Android.Views.View drawerView, float slideOffset)
        {
        }

        /// <summary>Called when the drawers' motion state changes.</summary>
        public virtual void OnDrawerStateChanged(int newState)
        {
        }

        /// <summary>
        /// Brings the indicator in line with the drawer's state; the stand-in draws no indicator.
        /// </summary>
        public void SyncState()
        {
        }

        /// <summary>
        /// Handles a tap on the home button; returns whether it was handled.
        /// </summary>
        public bool OnOptionsItemSelected(IMenuItem item)
        {
            // Telling the home item apart needs the menu item's id, which the stand-in's menus do not carry yet.
            return false;
        }
    }

    /// <summary>
    /// A dialog with AppCompat styling.
    /// </summary>
    public class AppCompatDialog : Dialog
    {
        /// <summary>Creates the dialog.</summary>
        public AppCompatDialog(Context context) : base(context)
        {
        }
    }

    /// <summary>
    /// A dialog with a title, a message or list, and up to three buttons.
    /// </summary>
    public class AlertDialog : AppCompatDialog
    {
        /// <summary>Creates the dialog.</summary>
        protected AlertDialog(Context context) : base(context)
        {
        }
    }

    /// <summary>
    /// A dialog fragment whose dialog is an <see cref="AppCompatDialog"/>.
    /// </summary>
    public class AppCompatDialogFragment : Android.Support.V4.App.DialogFragment
    {
        /// <summary>Creates an AppCompat dialog on the attached activity.</summary>
        public override Dialog OnCreateDialog(Android.OS.Bundle savedInstanceState)
        {
            return new AppCompatDialog(Activity);
        }
    }
}
