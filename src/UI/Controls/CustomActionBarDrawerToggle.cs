/*
 * Drives the drawer toggle and action bar title only for the drawer tagged as the slide menu.
 * Other drawers in the same DrawerLayout open, close and slide without animating the toggle icon
 * or changing the title. On open or close, the title is set to the same string resources that were
 * passed as the content descriptions.
 */
using Android.Support.V4.Widget;
using Android.Views;
using Android.Support.V7.App;

namespace Put.Io.Client.Android.Code.Classes.UI.Controls
{
    class CustomActionBarDrawerToggle : ActionBarDrawerToggle
    {
        private readonly AppCompatActivity _activity;
        private readonly int _openDrawerContentDescRes;
        private readonly int _closeDrawerContentDescRes;

        public CustomActionBarDrawerToggle(AppCompatActivity activity, DrawerLayout drawerLayout,
            int openDrawerContentDescRes, int closeDrawerContentDescRes) : base(activity, drawerLayout,
            openDrawerContentDescRes, closeDrawerContentDescRes)
        {
            _activity = activity;
            _openDrawerContentDescRes = openDrawerContentDescRes;
            _closeDrawerContentDescRes = closeDrawerContentDescRes;
        }

        public override void OnDrawerOpened(View drawerView)
        {
            // Each drawer view's Tag must hold an integer that converts to a MenuDrawerTag value,
            // or this cast fails.
            var tag = (MenuDrawerTag) (int) drawerView.Tag;

            if (tag == MenuDrawerTag.SlideMenu)
            {
                base.OnDrawerOpened(drawerView);
                // Reuses the open-drawer content description resource as the visible title.
                _activity.SupportActionBar.SetTitle(_openDrawerContentDescRes);
            }
        }

        public override void OnDrawerClosed(View drawerView)
        {
            var tag = (MenuDrawerTag) (int) drawerView.Tag;

            if (tag == MenuDrawerTag.SlideMenu)
            {
                base.OnDrawerClosed(drawerView);
                _activity.SupportActionBar.SetTitle(_closeDrawerContentDescRes);
            }
        }

        public override void OnDrawerSlide(View drawerView, float slideOffset)
        {
            var tag = (MenuDrawerTag) (int) drawerView.Tag;

            if (tag == MenuDrawerTag.SlideMenu)
            {
                // Skipping the base call for other drawers keeps the toggle icon still while they
                // slide.
                base.OnDrawerSlide(drawerView, slideOffset);
            }
        }
    }
}
