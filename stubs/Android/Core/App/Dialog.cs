// Stands in for Mono.Android's Android.App.Dialog.
using System;
using Android.Content;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// A window shown above an activity.
    /// </summary>
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private View _contentView;
        private Window _window;

        /// <summary>
        /// A dialog with the default theme.
        /// </summary>
        public Dialog(Context context) : this(context, 0)
        {
        }

        /// <summary>
        /// A dialog with a theme resource.
        /// </summary>
        public Dialog(Context context, int themeResId)
        {
            Context = context;
            ThemeResId = themeResId;
        }

        /// <summary>
        /// Raised when the dialog is shown.
        /// </summary>
        public event EventHandler ShowEvent;

        /// <summary>
        /// Raised when a key is pressed while the dialog has focus.
        /// </summary>
        public event EventHandler<DialogKeyEventArgs> KeyPress;

        /// <summary>
        /// The context the dialog runs in.
        /// </summary>
        public Context Context { get; }

        /// <summary>
        /// The dialog's window.
        /// </summary>
        public virtual Window Window => _window ??= new Window(Context);

        /// <summary>
        /// Whether the dialog is showing.
        /// </summary>
        public bool IsShowing { get; private set; }

        /// <summary>
        /// The theme resource.
        /// </summary>
        internal int ThemeResId { get; }

        /// <summary>
        /// Whether back cancels the dialog.
        /// </summary>
        internal bool Cancelable { get; private set; } = true;

        /// <summary>
        /// Whether a touch outside cancels the dialog.
        /// </summary>
        internal bool CanceledOnTouchOutside { get; private set; } = true;

        /// <summary>
        /// The content view, or null.
        /// </summary>
        internal View ContentView => _contentView;

        /// <summary>
        /// The view with the id in the content, or null.
        /// </summary>
        public virtual View FindViewById(int id)
        {
            return _contentView?.FindViewById<View>(id);
        }

        /// <summary>
        /// Sets whether back cancels the dialog.
        /// </summary>
        public virtual void SetCancelable(bool flag)
        {
            Cancelable = flag;
        }

        /// <summary>
        /// Sets whether a touch outside cancels the dialog.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel)
        {
            CanceledOnTouchOutside = cancel;
        }

        /// <summary>
        /// Sets the content view.
        /// </summary>
        public virtual void SetContentView(View view)
        {
            _contentView = view;
        }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        public virtual void Show()
        {
            if (!IsShowing)
            {
                IsShowing = true;
                ShowEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Hides the dialog.
        /// </summary>
        public virtual void Dismiss()
        {
            IsShowing = false;
        }

        /// <summary>
        /// Cancels the dialog (and dismisses it).
        /// </summary>
        public virtual void Cancel()
        {
            Dismiss();
        }

        /// <summary>
        /// Hands a key press to the KeyPress handlers; true when one of them handled it.
        /// </summary>
        internal bool RaiseKeyPress(Keycode keyCode)
        {
            var args = new DialogKeyEventArgs(false, keyCode);
            KeyPress?.Invoke(this, args);
            return args.Handled;
        }
    }
}
