// Stands in for the Support V7 MediaRouter UI (MediaRouteButton and its dialogs).
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;

namespace Android.Support.V7.App
{
    /// <summary>
    /// The cast button: opens the route chooser or the route controller dialog.
    /// </summary>
    public class MediaRouteButton : Android.Views.View
    {
        private MediaRouteDialogFactory _dialogFactory = new MediaRouteDialogFactory();

        /// <summary>Creates the button.</summary>
        public MediaRouteButton(Context context) : base(context)
        {
        }

        /// <summary>Creates the button from layout attributes.</summary>
        public MediaRouteButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// The factory of the dialogs the button opens.
        /// </summary>
        public MediaRouteDialogFactory DialogFactory
        {
            get => _dialogFactory;
            set => _dialogFactory = value ?? new MediaRouteDialogFactory();
        }

        /// <summary>The icon shown by the button.</summary>
        internal Drawable RemoteIndicatorDrawable { get; private set; }

        /// <summary>
        /// Sets the icon shown by the button.
        /// </summary>
        public void SetRemoteIndicatorDrawable(Drawable remoteIndicatorDrawable)
        {
            RemoteIndicatorDrawable = remoteIndicatorDrawable;
        }
    }

    /// <summary>
    /// Makes the dialogs a <see cref="MediaRouteButton"/> opens.
    /// </summary>
    public class MediaRouteDialogFactory : Java.Lang.Object
    {
        /// <summary>Returns a new route chooser dialog.</summary>
        public virtual MediaRouteChooserDialogFragment OnCreateChooserDialogFragment()
        {
            return new MediaRouteChooserDialogFragment();
        }

        /// <summary>Returns a new route controller dialog.</summary>
        public virtual MediaRouteControllerDialogFragment OnCreateControllerDialogFragment()
        {
            return new MediaRouteControllerDialogFragment();
        }
    }

    /// <summary>
    /// The dialog listing the cast devices to choose from.
    /// </summary>
    public class MediaRouteChooserDialogFragment : Android.Support.V4.App.DialogFragment
    {
        /// <summary>Creates the chooser dialog on the attached activity.</summary>
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new AppCompatDialog(Activity);
        }
    }

    /// <summary>
    /// The dialog controlling the connected cast device.
    /// </summary>
    public class MediaRouteControllerDialogFragment : Android.Support.V4.App.DialogFragment
    {
        /// <summary>Creates the controller dialog on the attached activity.</summary>
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new AppCompatDialog(Activity);
        }
    }
}
