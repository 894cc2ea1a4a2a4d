// Stands in for the Support V4 DialogFragment.
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.Support.V4.App
{
    /// <summary>
    /// A fragment that shows a dialog window: showing adds it to a fragment manager; its view becomes
    /// the dialog's content, the dialog shows while the fragment is started, and dismissing removes it.
    /// </summary>
    public class DialogFragment : Fragment, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
    {
        private bool _cancelable = true;
        private bool _showsDialog = true;
        private bool _dismissed;
        private bool _shownByMe;
        private bool _viewDestroyed;

        /// <summary>
        /// Creates a dialog fragment.
        /// </summary>
        public DialogFragment()
        {
        }

        /// <summary>
        /// The dialog made by <see cref="OnCreateDialog"/>, from just before OnCreateView until the view is destroyed.
        /// </summary>
        public Dialog Dialog { get; internal set; }

        /// <summary>
        /// Whether back and outside taps cancel the dialog.
        /// </summary>
        public bool Cancelable
        {
            get => _cancelable;
            set
            {
                _cancelable = value;
                Dialog?.SetCancelable(value);
            }
        }

        /// <summary>
        /// Creates the dialog window; the base makes a plain dialog on the attached activity.
        /// </summary>
        public virtual Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new Dialog(Activity);
        }

        /// <summary>
        /// Shows the dialog by adding this fragment to <paramref name="manager"/> under <paramref name="tag"/>.
        /// </summary>
        public virtual void Show(FragmentManager manager, string tag)
        {
            _dismissed = false;
            _shownByMe = true;
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        /// <summary>
        /// Shows the dialog by adding this fragment in <paramref name="transaction"/> and committing it.
        /// </summary>
        public virtual int Show(FragmentTransaction transaction, string tag)
        {
            _dismissed = false;
            _shownByMe = true;
            transaction.Add(this, tag);
            _viewDestroyed = false;
            return transaction.Commit();
        }

        /// <summary>
        /// Closes the dialog and removes the fragment from its manager.
        /// </summary>
        public virtual void Dismiss()
        {
            DismissInternal(false);
        }

        /// <summary>
        /// Called when the dialog is cancelled.
        /// </summary>
        public virtual void OnCancel(IDialogInterface dialog)
        {
        }

        /// <summary>
        /// Called when the dialog is dismissed; removes the fragment unless its view is already gone.
        /// </summary>
        public virtual void OnDismiss(IDialogInterface dialog)
        {
            if (!_viewDestroyed)
            {
                DismissInternal(true);
            }
        }

        /// <summary>
        /// Puts the fragment's view into the dialog and becomes the dialog's cancel and dismiss listener.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            if (!_showsDialog || Dialog == null)
            {
                return;
            }

            var view = View;
            if (view != null)
            {
                if (view.Parent != null)
                {
                    throw new System.InvalidOperationException("DialogFragment can not be attached to a container view");
                }

                Dialog.SetContentView(view);
            }

            Dialog.SetCancelable(_cancelable);
            Dialog.CancelListener = this;
            Dialog.DismissListener = this;
        }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            if (Dialog != null)
            {
                _viewDestroyed = false;
                Dialog.Show();
            }
        }

        /// <summary>
        /// Hides the dialog while the fragment is stopped.
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();
            Dialog?.Hide();
        }

        /// <summary>
        /// A fragment added without a container shows a dialog; one added other than through Show counts as not dismissed.
        /// </summary>
        internal override void PerformAttach()
        {
            if (!_shownByMe)
            {
                _dismissed = false;
            }

            _showsDialog = ContainerId == 0;
        }

        /// <summary>
        /// A fragment removed other than through Dismiss counts as dismissed.
        /// </summary>
        internal override void PerformDetach()
        {
            if (!_shownByMe && !_dismissed)
            {
                _dismissed = true;
            }
        }

        /// <summary>
        /// Makes the dialog before OnCreateView, and inflates in its context.
        /// </summary>
        internal override LayoutInflater PerformGetLayoutInflater(Bundle savedInstanceState)
        {
            if (!_showsDialog)
            {
                return base.PerformGetLayoutInflater(savedInstanceState);
            }

            Dialog = OnCreateDialog(savedInstanceState);
            Dialog.Owner = this;
            return LayoutInflater.From(Dialog.Context ?? Activity);
        }

        /// <summary>
        /// Dismisses the dialog along with the view.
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

        private void DismissInternal(bool allowStateLoss)
        {
            if (_dismissed)
            {
                return;
            }

            _dismissed = true;
            _shownByMe = false;
            Dialog?.Dismiss();
            _viewDestroyed = true;

            var manager = FragmentManager ?? throw new Java.Lang.NullPointerException();
            var transaction = manager.BeginTransaction().Remove(this);
            if (allowStateLoss)
            {
                transaction.CommitAllowingStateLoss();
            }
            else
            {
                transaction.Commit();
            }
        }
    }
}
