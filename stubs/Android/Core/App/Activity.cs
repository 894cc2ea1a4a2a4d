// Stands in for Mono.Android's Android.App.Activity and Result.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// Result code an activity hands back.
    /// </summary>
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1
    }

    /// <summary>
    /// One screen of the app. The lifecycle methods are called by the host's activity driver.
    /// </summary>
    public class Activity : ContextThemeWrapper
    {
        private FragmentManager _fragmentManager;
        private Window _window;
        private MenuInflater _menuInflater;

        /// <summary>
        /// Creates an activity (the host does this).
        /// </summary>
        public Activity()
        {
        }

        /// <summary>
        /// The intent that started the activity.
        /// </summary>
        public virtual Intent Intent { get; set; }

        /// <summary>
        /// The activity's window.
        /// </summary>
        public virtual Window Window => _window ??= new Window(this);

        /// <summary>
        /// The inflater for option menus.
        /// </summary>
        public virtual MenuInflater MenuInflater => _menuInflater ??= new MenuInflater(this);

        /// <summary>
        /// The platform fragment manager of the activity.
        /// </summary>
        public virtual FragmentManager FragmentManager => _fragmentManager ??= new FragmentManager(this);

        /// <summary>
        /// The title of the activity.
        /// </summary>
        public virtual string Title { get; set; }

        /// <summary>
        /// Whether Finish has been called.
        /// </summary>
        internal bool IsFinishRequested { get; private set; }

        /// <summary>
        /// The frame of the window that holds the content (android.R.id.content).
        /// </summary>
        internal ViewGroup ContentParent
        {
            get
            {
                var decor = (ViewGroup)Window.DecorView;
                if (decor.Id == View.NoId)
                {
                    decor.Id = Android.Resource.Id.Content;
                }

                return decor;
            }
        }

        /// <summary>
        /// The activity is being created.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// The activity becomes visible.
        /// </summary>
        protected virtual void OnStart()
        {
        }

        /// <summary>
        /// The activity comes to the foreground.
        /// </summary>
        protected virtual void OnResume()
        {
        }

        /// <summary>
        /// The activity leaves the foreground.
        /// </summary>
        protected virtual void OnPause()
        {
        }

        /// <summary>
        /// The activity is no longer visible.
        /// </summary>
        protected virtual void OnStop()
        {
        }

        /// <summary>
        /// The activity is being destroyed.
        /// </summary>
        protected virtual void OnDestroy()
        {
        }

        /// <summary>
        /// Saves state before the activity may be destroyed.
        /// </summary>
        protected virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        /// <summary>
        /// Restores state saved by OnSaveInstanceState.
        /// </summary>
        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// An activity started with StartActivityForResult has finished.
        /// </summary>
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        /// <summary>
        /// The user pressed back; finishes the activity.
        /// </summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        /// <summary>
        /// Fills the options menu; true to show it.
        /// </summary>
        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        /// <summary>
        /// An options menu item was selected; true when handled.
        /// </summary>
        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        /// <summary>
        /// The answer to a permission request.
        /// </summary>
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        /// <summary>
        /// Sets the content from a layout resource, inflated into the window's content frame.
        /// </summary>
        public virtual void SetContentView(int layoutResID)
        {
            var parent = ContentParent;
            parent.RemoveAllViews();
            LayoutInflater.From(this).Inflate(layoutResID, parent, true);
        }

        /// <summary>
        /// Sets the content view: it fills the window's content frame.
        /// </summary>
        public virtual void SetContentView(View view)
        {
            var parent = ContentParent;
            parent.RemoveAllViews();
            if (view != null)
            {
                view.LayoutParameters ??= new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                parent.AddView(view);
            }
        }

        /// <summary>
        /// The view with the id in the window, or null.
        /// </summary>
        public virtual View FindViewById(int id)
        {
            return Window.DecorView.FindViewById(id);
        }

        /// <summary>
        /// The view with the id in the content as <typeparamref name="T"/>, or null.
        /// </summary>
        public T FindViewById<T>(int id) where T : View
        {
            return FindViewById(id) as T;
        }

        /// <summary>
        /// Asks for a window feature before the content is set.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId)
        {
            return true;
        }

        /// <summary>
        /// Ends the activity: the host takes it off the back stack and destroys it.
        /// </summary>
        public virtual void Finish()
        {
            if (!IsFinishRequested)
            {
                IsFinishRequested = true;
                Host.Finish(this);
            }
        }

        /// <summary>
        /// Sets the animations of the next transition.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim)
        {
        }

        /// <summary>
        /// Whether a touch outside a dialog-styled activity finishes it.
        /// </summary>
        public void SetFinishOnTouchOutside(bool finish)
        {
        }

        /// <summary>
        /// Starts an activity on top of this one.
        /// </summary>
        public override void StartActivity(Intent intent)
        {
            Host.StartActivity(this, intent, -1);
        }

        /// <summary>
        /// Starts an activity whose result comes back to OnActivityResult (a request code of 0 or more asks for one).
        /// </summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            Host.StartActivity(this, intent, requestCode);
        }

        /// <summary>
        /// Runs the action at once when called on the UI thread, else queues it there.
        /// </summary>
        public void RunOnUiThread(Action action)
        {
            Host.RunOnMainThread(action);
        }

        /// <summary>The host creates the activity.</summary>
        internal void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }

        /// <summary>The host makes the activity visible.</summary>
        internal void PerformStart()
        {
            OnStart();
        }

        /// <summary>The host brings the activity to the foreground.</summary>
        internal void PerformResume()
        {
            OnResume();
        }

        /// <summary>The host has finished resuming the activity.</summary>
        internal virtual void PerformPostResume()
        {
        }

        /// <summary>The host takes the activity out of the foreground.</summary>
        internal void PerformPause()
        {
            OnPause();
        }

        /// <summary>The host hides the activity.</summary>
        internal void PerformStop()
        {
            OnStop();
        }

        /// <summary>The host destroys the activity.</summary>
        internal void PerformDestroy()
        {
            OnDestroy();
        }

        /// <summary>The host asks the activity to save its state.</summary>
        internal void PerformSaveInstanceState(Bundle outState)
        {
            OnSaveInstanceState(outState);
        }

        /// <summary>The host hands the activity a result.</summary>
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
        }
    }
}
