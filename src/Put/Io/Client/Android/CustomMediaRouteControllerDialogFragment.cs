/*
 * Controller counterpart of the chooser fragment: it drops the window animation, applies the
 * default font, and attaches the chooser's shared handler so views added later get the same font
 * and button styling. Dimming and cancel behavior are left to the base dialog.
 */
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;

namespace Put.Io.Client.Android{
    public class CustomMediaRouteControllerDialogFragment:MediaRouteControllerDialogFragment{
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            Dialog.Window.Attributes.WindowAnimations = Resource.Style.no_animation;
        }

        public override global::Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);
            var container = dialog.FindViewById(global::Android.Resource.Id.Content) as ViewGroup;

			if (container == null) { return dialog; }
			container.ChildViewAdded += CustomMediaRouteChooserDialogFragment.Container_OnChildViewAdded;
            Code.Classes.Utilities.Utilities.SetDefaultFont(container);
            return dialog;

        }
    }
}
