/*
 * Shows an option drawer in a bottom sheet dialog and passes its lifecycle to callers through the
 * OnShown and OnDismissed events. The layout, the OptionDrawer and the BottomSheetDialog are built
 * once and reused on later OnCreateDialog calls. A state given to ApplyDrawerState is kept in
 * DrawerState and applied again on every OnResume, so a state set before the view exists still
 * takes effect. Clicking any drawer item dismisses the sheet.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;

namespace Put.Io.Client.Android.Code.Classes.UI.Dialogs
{
    public class DrawerOptions : BottomSheetDialogFragment
    {
        public Dialog DialogElement;
  
        public LinearLayout DrawerContainer; // activity_dashboard_drawer.xml
        public LinearLayout DrawerOptionsContainer;
        public HorizontalScrollView ScrollView;

        public OptionDrawer OptionDrawer;
        public OptionDrawerState DrawerState;

        public event EventHandler<EventArgs> OnShown;
        public event EventHandler<EventArgs> OnDismissed;

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        { 
            // The ?? keeps the existing container and drawer across calls, so the two child
            // lookups below find views in that same container.
            DrawerContainer = DrawerContainer ?? (LinearLayout)LayoutInflater.From(Context).Inflate(Resource.Layout.activity_dashboard_drawer, null, false);
            OptionDrawer = OptionDrawer ?? new OptionDrawer(this);
            DrawerOptionsContainer = DrawerContainer.FindViewById<LinearLayout>(Resource.Id.layoutCategoryOptions);
            ScrollView = DrawerContainer.FindViewById<HorizontalScrollView>(Resource.Id.scrollViewOptions);

            // The dialog is built and the handlers are attached only when no dialog is cached, so
            // later calls do not subscribe the same handlers twice.
            if (DialogElement == null)
            {
                DialogElement = new BottomSheetDialog(Context);
                DialogElement.Window.RequestFeature(WindowFeatures.NoTitle); // Remove title bar
                DialogElement.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
                DialogElement.Window.Attributes.WindowAnimations = 2131689682;
                DialogElement.SetContentView(DrawerContainer); // Set the content.
                // SetContentView has placed the container inside a parent view, whose background
                // is cleared as well as the window's.
                var view = (View) DrawerContainer.Parent;
                view.SetBackgroundColor(Color.Transparent);
                DialogElement.ShowEvent += DialogElement_OnShowEvent;
                OptionDrawer.OnItemClickedEventHandler += OptionDrawer_OnItemClickedEventHandler;
            }

            return DialogElement;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Any failure while styling the window is swallowed, so scrolling and state replay
            // below still run.
            try
            {
                Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
                var decorView = Dialog.Window.DecorView;
                decorView.SetPadding(20, 20, 20, 20);
                decorView.SetBackgroundColor(Color.Transparent);
            }
            catch
            {
                // ignored
            }

            ScrollView?.FullScroll(FocusSearchDirection.Left);

            if (DrawerState != null)
            {
                ApplyDrawerState(DrawerState);
            }
        }

        /// <summary>
        /// Runs when the sheet appears: it finds the frame by the design_bottom_sheet id, starts it
        /// collapsed with a 500-pixel peek height, then raises OnShown with the dialog as sender.
        /// </summary>
        private void DialogElement_OnShowEvent(object sender, EventArgs eventArgs)
        {
            var dialog = (BottomSheetDialog) sender;
            var layout = (FrameLayout) dialog.FindViewById(Resource.Id.design_bottom_sheet);
            var behavior = BottomSheetBehavior.From(layout);
            behavior.State = BottomSheetBehavior.StateCollapsed;
            behavior.PeekHeight = 500;
            OnShown?.Invoke(sender, EventArgs.Empty);
        }

        /// <summary>
        /// base.OnDismiss is called; callers also get the OnDismissed event.
        /// </summary>
        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            OnDismissed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Dismiss goes through OnDismiss, so an item click also raises OnDismissed.
        /// </summary>
        private void OptionDrawer_OnItemClickedEventHandler(object sender, EventArgs eventArgs)
        {
            Dismiss();
        }

        /// <summary>
        /// The state is stored first so OnResume can apply it again; without a layout or Context
        /// the call stops there and the state takes effect on the next resume.
        /// </summary>
        public void ApplyDrawerState(OptionDrawerState drawerState)
        {
            DrawerState = drawerState;
            if(DrawerContainer == null || Context == null)return;
            OptionDrawer.ApplyState(drawerState);
        }
    }
}
