// Stands in for the Support V4 DialogFragment.
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Support.V4.App
{
    /// <summary>
    /// A fragment that shows a dialog window; showing adds it to a fragment manager.
    /// </summary>
    public class DialogFragment : Fragment, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
    {
        private bool _cancelable = true;
        private bool _dismissed;

        /// <summary>
        /// Creates a dialog fragment.
        /// </summary>
        public DialogFragment()
        {
        }

        /// <summary>
        /// The dialog made by <see cref="OnCreateDialog"/>, once the lifecycle has created it.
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
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        /// <summary>
        /// Shows the dialog by adding this fragment in <paramref name="transaction"/> and committing it.
        /// </summary>
        public virtual int Show(FragmentTransaction transaction, string tag)
        {
            _dismissed = false;
            transaction.Add(this, tag);
            return transaction.Commit();
        }

        /// <summary>
        /// Closes the dialog and removes the fragment from its manager.
        /// </summary>
        public virtual void Dismiss()
        {
            DismissInternal();
        }

        /// <summary>
        /// Called when the dialog is cancelled.
        /// </summary>
        public virtual void OnCancel(IDialogInterface dialog)
        {
        }

        /// <summary>
        /// Called when the dialog is dismissed; removes the fragment unless that already happened.
        /// </summary>
        public virtual void OnDismiss(IDialogInterface dialog)
        {
            DismissInternal();
        }

        /// <summary>
        /// Called when a transaction adds the fragment; it can be dismissed again from now on.
        /// </summary>
        internal override void OnAddedToManager()
        {
            _dismissed = false;
        }

        private void DismissInternal()
        {
            if (_dismissed)
            {
                return;
            }

            _dismissed = true;
            var dialog = Dialog;
            if (dialog != null)
            {
                // The fragment is its dialog's dismiss listener, as in the real library.
                dialog.Dismiss();
                OnDismiss(dialog);
            }

            if (IsAdded && FragmentManager != null)
            {
                FragmentManager.BeginTransaction().Remove(this).CommitAllowingStateLoss();
            }
        }
    }
}
