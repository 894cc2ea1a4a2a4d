// Stands in for the Support V4 Fragment (Android.Support.V4.App.Fragment).
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.Support.V4.App
{
    /// <summary>
    /// A piece of an activity's screen with its own lifecycle; the fragment manager attaches it.
    /// </summary>
    public class Fragment : Java.Lang.Object
    {
        private bool _added;

        /// <summary>
        /// Creates a fragment that is not yet attached to an activity.
        /// </summary>
        public Fragment()
        {
        }

        /// <summary>
        /// The activity the fragment is attached to, or null.
        /// </summary>
        public FragmentActivity Activity { get; internal set; }

        /// <summary>
        /// The context of the attached activity, or null.
        /// </summary>
        public Context Context => Activity;

        /// <summary>
        /// The resources of the attached activity, or null.
        /// </summary>
        public Resources Resources => Activity?.Resources;

        /// <summary>
        /// The manager the fragment was added through, or null.
        /// </summary>
        public FragmentManager FragmentManager { get; internal set; }

        /// <summary>
        /// The tag the fragment was added with, or null.
        /// </summary>
        public string Tag { get; internal set; }

        /// <summary>
        /// The root view returned by <see cref="OnCreateView"/>, once created.
        /// </summary>
        public Android.Views.View View { get; internal set; }

        /// <summary>
        /// Whether the fragment is currently added to its activity.
        /// </summary>
        public bool IsAdded
        {
            get => _added && Activity != null;
            internal set => _added = value;
        }

        /// <summary>
        /// Whether the fragment is added, not hidden, and has a view.
        /// </summary>
        public bool IsVisible => IsAdded && !IsHidden && View != null;

        /// <summary>
        /// Whether the fragment instance is kept across activity re-creation.
        /// </summary>
        public bool RetainInstance { get; set; }

        /// <summary>
        /// Whether a transaction has hidden the fragment.
        /// </summary>
        internal bool IsHidden { get; set; }

        /// <summary>
        /// The id of the container view the fragment was added to (0 when none).
        /// </summary>
        internal int ContainerId { get; set; }

        /// <summary>
        /// The id the fragment is found by: its container's, or its layout tag's.
        /// </summary>
        internal int FragmentId { get; set; }

        /// <summary>
        /// Whether the fragment came from a &lt;fragment&gt; tag of a layout.
        /// </summary>
        internal bool FromLayout { get; set; }

        /// <summary>
        /// Where the fragment is in its lifecycle (one of the FragmentManager state constants).
        /// </summary>
        internal int State { get; set; }

        /// <summary>
        /// The manager is about to create the fragment.
        /// </summary>
        internal virtual void PerformAttach()
        {
        }

        /// <summary>
        /// The manager has destroyed the fragment and is about to detach it.
        /// </summary>
        internal virtual void PerformDetach()
        {
        }

        /// <summary>
        /// The inflater handed to OnCreateView (a dialog fragment makes its dialog here).
        /// </summary>
        internal virtual LayoutInflater PerformGetLayoutInflater(Bundle savedInstanceState)
        {
            return LayoutInflater.From(Activity);
        }

        /// <summary>
        /// The manager takes the fragment's view down.
        /// </summary>
        internal virtual void PerformDestroyView()
        {
        }

        /// <summary>
        /// Called when the fragment's view has been taken down.
        /// </summary>
        public virtual void OnDestroyView()
        {
        }

        /// <summary>
        /// Called when the fragment is destroyed.
        /// </summary>
        public virtual void OnDestroy()
        {
        }

        /// <summary>
        /// Called when the fragment is created.
        /// </summary>
        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// Creates the fragment's view; the base has none.
        /// </summary>
        public virtual Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        /// <summary>
        /// Called right after <see cref="OnCreateView"/> returned a view.
        /// </summary>
        public virtual void OnViewCreated(Android.Views.View view, Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// Called when the activity's own OnCreate has finished.
        /// </summary>
        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// Called when the fragment becomes visible.
        /// </summary>
        public virtual void OnStart()
        {
        }

        /// <summary>
        /// Called when the fragment starts interacting with the user.
        /// </summary>
        public virtual void OnResume()
        {
        }

        /// <summary>
        /// Called when the fragment stops interacting with the user.
        /// </summary>
        public virtual void OnPause()
        {
        }

        /// <summary>
        /// Called when the fragment is no longer visible.
        /// </summary>
        public virtual void OnStop()
        {
        }

        /// <summary>
        /// Called to save the fragment's state into <paramref name="outState"/>.
        /// </summary>
        public virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        /// <summary>
        /// Receives the result of an activity started with <see cref="StartActivityForResult"/>.
        /// </summary>
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
        }

        /// <summary>
        /// Receives the answer to <see cref="RequestPermissions"/>.
        /// </summary>
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        /// <summary>
        /// Starts an activity through the attached activity.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            Activity?.StartActivity(intent);
        }

        /// <summary>
        /// Starts an activity through the attached activity; the result comes back to
        /// <see cref="OnActivityResult"/>.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Activity?.StartActivityFromFragment(this, intent, requestCode);
        }

        /// <summary>
        /// Asks the user for permissions through the activity; the answer comes back through
        /// <see cref="OnRequestPermissionsResult"/>.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Activity?.RequestPermissionsFromFragment(this, permissions, requestCode);
        }
    }
}
