/*
 * Gives the media route framework new instances of the customized chooser and controller
 * fragments, so both route dialogs pick up their styling.
 */
using Android.Support.V7.App;
using Android.Runtime;
using Android.OS;
namespace Put.Io.Client.Android{
    public class CustomMediaRouteDialogFactory:MediaRouteDialogFactory{
        public override MediaRouteControllerDialogFragment OnCreateControllerDialogFragment(){
            return new CustomMediaRouteControllerDialogFragment();
        }

        public override MediaRouteChooserDialogFragment OnCreateChooserDialogFragment()
        {
            return new CustomMediaRouteChooserDialogFragment();
        }

	}
}
