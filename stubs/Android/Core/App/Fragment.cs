// Stands in for Mono.Android's platform fragments: Android.App.Fragment, DialogFragment, FragmentManager, FragmentTransaction.
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// A platform (non-support) fragment.
    /// </summary>
    public class Fragment : Java.Lang.Object
    {
        /// <summary>
        /// Creates a fragment.
        /// </summary>
        public Fragment()
        {
        }

        /// <summary>
        /// The activity the fragment is attached to, or null.
        /// </summary>
        public Activity Activity { get; internal set; }

        /// <summary>
        /// The fragment is being created.
        /// </summary>
        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// Creates the fragment's view; null for a fragment without one.
        /// </summary>
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        /// <summary>
        /// The fragment becomes visible.
        /// </summary>
        public virtual void OnStart()
        {
        }

        /// <summary>
        /// The fragment comes to the foreground.
        /// </summary>
        public virtual void OnResume()
        {
        }

        /// <summary>
        /// The manager makes the fragment's view (a plain fragment without a container keeps none).
        /// </summary>
        internal virtual void PerformCreateView()
        {
            OnCreateView(LayoutInflater.From(Activity), null, null);
        }

        /// <summary>
        /// The manager takes the fragment's view down.
        /// </summary>
        internal virtual void PerformDestroyView()
        {
        }
    }

    /// <summary>
    /// A platform fragment that shows a dialog.
    /// </summary>
    public class DialogFragment : Fragment, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
    {
        private bool _dismissed;
        private bool _viewDestroyed;

        /// <summary>
        /// Creates a dialog fragment.
        /// </summary>
        public DialogFragment()
        {
        }

        /// <summary>
        /// The dialog, once created.
        /// </summary>
        public Dialog Dialog { get; internal set; }

        /// <summary>
        /// Creates the dialog.
        /// </summary>
        public virtual Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new Dialog(Activity);
        }

        /// <summary>
        /// Adds the fragment to the manager under the tag, which shows the dialog.
        /// </summary>
        public virtual void Show(FragmentManager manager, string tag)
        {
            _dismissed = false;
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        /// <summary>
        /// Closes the dialog and removes the fragment.
        /// </summary>
        public virtual void Dismiss()
        {
            if (_dismissed)
            {
                return;
            }

            _dismissed = true;
            Dialog?.Dismiss();
            Activity?.FragmentManager.BeginTransaction().Remove(this).Commit();
        }

        /// <summary>
        /// The dialog was cancelled.
        /// </summary>
        public virtual void OnCancel(IDialogInterface dialog)
        {
        }

        /// <summary>
        /// The dialog was dismissed: the fragment goes too.
        /// </summary>
        public virtual void OnDismiss(IDialogInterface dialog)
        {
            if (!_viewDestroyed)
            {
                Dismiss();
            }
        }

        /// <summary>
        /// Makes the dialog, puts the fragment's view in it and shows it.
        /// </summary>
        internal override void PerformCreateView()
        {
            Dialog = OnCreateDialog(null);
            Dialog.Owner = this;
            var view = OnCreateView(LayoutInflater.From(Dialog.Context ?? Activity), null, null);
            if (view != null)
            {
                Dialog.SetContentView(view);
            }

            Dialog.SetCancelable(true);
            Dialog.CancelListener = this;
            Dialog.DismissListener = this;
            _viewDestroyed = false;
            Dialog.Show();
        }

        /// <summary>
        /// Dismisses the dialog along with the fragment.
        /// </summary>
        internal override void PerformDestroyView()
        {
            if (Dialog != null)
            {
                _viewDestroyed = true;
                Dialog.Dismiss();
                Dialog = null;
            }
        }
    }

    /// <summary>
    /// Keeps the platform fragments of an activity.
    /// </summary>
    public class FragmentManager : Java.Lang.Object
    {
        private readonly List<Fragment> _fragments = new List<Fragment>();

        internal FragmentManager(Activity activity)
        {
            Activity = activity;
        }

        /// <summary>
        /// The activity the manager belongs to.
        /// </summary>
        internal Activity Activity { get; }

        /// <summary>
        /// Starts a set of changes.
        /// </summary>
        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this);
        }

        /// <summary>
        /// Adds the fragment and takes it through creation, its view, start and resume.
        /// </summary>
        internal void Add(Fragment fragment)
        {
            lock (_fragments)
            {
                if (_fragments.Contains(fragment))
                {
                    return;
                }

                fragment.Activity = Activity;
                _fragments.Add(fragment);
            }

            fragment.OnCreate(null);
            fragment.PerformCreateView();
            fragment.OnStart();
            fragment.OnResume();
        }

        /// <summary>
        /// Removes the fragment and takes its view down.
        /// </summary>
        internal void Remove(Fragment fragment)
        {
            lock (_fragments)
            {
                if (!_fragments.Remove(fragment))
                {
                    return;
                }
            }

            fragment.PerformDestroyView();
            fragment.Activity = null;
        }
    }

    /// <summary>
    /// A set of fragment changes applied on Commit.
    /// </summary>
    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager _manager;
        private readonly List<System.Action> _changes = new List<System.Action>();

        internal FragmentTransaction(FragmentManager manager)
        {
            _manager = manager;
        }

        /// <summary>
        /// Adds a fragment without a view under a tag.
        /// </summary>
        public FragmentTransaction Add(Fragment fragment, string tag)
        {
            _changes.Add(() => _manager.Add(fragment));
            return this;
        }

        /// <summary>
        /// Removes a fragment.
        /// </summary>
        public FragmentTransaction Remove(Fragment fragment)
        {
            _changes.Add(() => _manager.Remove(fragment));
            return this;
        }

        /// <summary>
        /// Applies the changes on the main thread.
        /// </summary>
        public int Commit()
        {
            var changes = new List<System.Action>(_changes);
            _changes.Clear();
            Host.Post(() =>
            {
                foreach (System.Action change in changes)
                {
                    change();
                }
            });
            return -1;
        }
    }
}
