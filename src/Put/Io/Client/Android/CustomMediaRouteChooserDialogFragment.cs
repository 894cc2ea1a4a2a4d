/*
 * Customizes the media route chooser dialog from the support library. It removes the window
 * animation, dims the screen behind at half strength, and lets a tap outside cancel the dialog. It
 * also applies the default font to the content view. A ChildViewAdded handler, which the
 * controller dialog also uses, follows views as they are inserted: it subscribes itself to each
 * nested ViewGroup and restyles every Button it finds.
 */
using Android.Views;
using Android.Support.V7.App;
using Android.OS;
using Android.App;
using Android.Widget;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Android.Views.Animations;


namespace Put.Io.Client.Android{
    public class CustomMediaRouteChooserDialogFragment:MediaRouteChooserDialogFragment{
        public override void OnActivityCreated(Bundle savedInstanceState){
            base.OnActivityCreated(savedInstanceState);
            // Runs after the base call, so Dialog already exists; the no_animation style replaces
            // the window's enter and exit animations.
            Dialog.Window.Attributes.WindowAnimations = Resource.Style.no_animation;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState){
            var dialog = base.OnCreateDialog(savedInstanceState);

            var container = dialog.FindViewById(global::Android.Resource.Id.Content) as ViewGroup;

            dialog.Window.AddFlags(WindowManagerFlags.DimBehind);
            dialog.Window.Attributes.DimAmount = .5f;
            dialog.SetCancelable(true);
            dialog.SetCanceledOnTouchOutside(true);

			// Without the standard content view there is nothing to hook, so the dialog keeps only
			// the window settings above.
			if (container == null) { return dialog; }
			container.ChildViewAdded += Container_OnChildViewAdded;

			Code.Classes.Utilities.Utilities.SetDefaultFont(container);
            return dialog;
        }

        /// <summary>
        /// Public and static so the controller dialog can attach it too. Because it subscribes
        /// itself on every added ViewGroup, views inserted later at any depth are also restyled.
        /// </summary>
        public static void Container_OnChildViewAdded(object sender, ViewGroup.ChildViewAddedEventArgs eventArgs){
			
			Code.Classes.Utilities.Utilities.SetDefaultFont(eventArgs.Child);

			if (eventArgs.Child is ViewGroup)
			{
				((ViewGroup)eventArgs.Child).ChildViewAdded += Container_OnChildViewAdded;
				SetupButtonStyle((ViewGroup)eventArgs.Child);
			}
        }

		private static void SetupButtonStyle(ViewGroup viewGroup)
		{
			// Handles children already present in an added group, since ChildViewAdded reports
			// only later additions. Nested groups recurse and get the handler; leaf views are
			// checked for Button.
			for(int i = 0; i < viewGroup.ChildCount; i++)
			{
				var view = viewGroup.GetChildAt(i);

				if (view is ViewGroup)
				{
					((ViewGroup)view).ChildViewAdded += Container_OnChildViewAdded;
					SetupButtonStyle(((ViewGroup)view));
					continue;
				}

				if (view is Button)
				{
					((Button)view).ViewAttachedToWindow += (sender, args) => 
					{
						var butonView = sender as Button;
						butonView?.SetBackgroundResource(Resource.Drawable.rounded_corners);
						butonView?.SetTextColor(VersionIndependantUtils.GetColorStateList(view.Context, Resource.Color.red));
						if (butonView != null)
						{
							// The height is 40 dp converted to pixels, with wrap-content width.
							butonView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, Code.Classes.Utilities.Utilities.ConvertDpToPixels(40));
						}
					};

					// Padding of 20 pixels per side goes on the button's parent at once, not on
					// attach, and only if that parent is a LinearLayout.
					var parentLayout = ((Button)view).Parent as LinearLayout;
					parentLayout?.SetPadding(20,20,20,20);
				}
            }
		}

    }
}
