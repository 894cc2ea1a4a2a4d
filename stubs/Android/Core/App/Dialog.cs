// Stands in for Mono.Android's Android.App.Dialog.
using System;
using Android.Content;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// A window shown above an activity; while showing it is one of the host's open dialogs.
    /// </summary>
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private Window _window;
        private bool _hidden;
        private bool _canceled;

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
        /// Whether back cancels the dialog.
        /// </summary>
        internal bool Cancelable { get; private set; } = true;

        /// <summary>
        /// The dialog fragment that shows this dialog, or null.
        /// </summary>
        internal object Owner { get; set; }

        /// <summary>
        /// Told when the dialog is cancelled (a dialog fragment sets itself).
        /// </summary>
        internal IDialogInterfaceOnCancelListener CancelListener { get; set; }

        /// <summary>
        /// Told when the dialog is dismissed (a dialog fragment sets itself).
        /// </summary>
        internal IDialogInterfaceOnDismissListener DismissListener { get; set; }

        /// <summary>
        /// The view with the id in the dialog's window, or null.
        /// </summary>
        public virtual View FindViewById(int id)
        {
            return Window.DecorView.FindViewById(id);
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
        }

        /// <summary>
        /// Sets the content view: it fills the dialog's window.
        /// </summary>
        public virtual void SetContentView(View view)
        {
            var decor = (ViewGroup)Window.DecorView;
            if (decor.Id == View.NoId)
            {
                decor.Id = Android.Resource.Id.Content;
            }

            decor.RemoveAllViews();
            if (view != null)
            {
                decor.AddView(view);
            }
        }

        /// <summary>
        /// Shows the dialog above its activity (on the main thread).
        /// </summary>
        public virtual void Show()
        {
            Host.RunOnMainThread(() =>
            {
                if (IsShowing)
                {
                    if (_hidden)
                    {
                        _hidden = false;
                        Host.AddDialog(this);
                    }

                    return;
                }

                IsShowing = true;
                _hidden = false;
                _canceled = false;
                Host.AddDialog(this);
                Window.DecorView.DispatchWindowAttachment(true);
                Host.Post(() => ShowEvent?.Invoke(this, EventArgs.Empty));
            });
        }

        /// <summary>
        /// Takes the dialog off the screen and tells the dismiss listener.
        /// </summary>
        public virtual void Dismiss()
        {
            Host.RunOnMainThread(() =>
            {
                if (!IsShowing)
                {
                    return;
                }

                IsShowing = false;
                _hidden = false;
                Host.RemoveDialog(this);
                Window.DecorView.DispatchWindowAttachment(false);
                var listener = DismissListener;
                if (listener != null)
                {
                    Host.Post(() => listener.OnDismiss(this));
                }
            });
        }

        /// <summary>
        /// Cancels the dialog: tells the cancel listener, then dismisses it.
        /// </summary>
        public virtual void Cancel()
        {
            var listener = CancelListener;
            if (!_canceled && listener != null)
            {
                _canceled = true;
                Host.Post(() => listener.OnCancel(this));
            }

            Dismiss();
        }

        /// <summary>
        /// Hides the dialog without dismissing it; Show brings it back.
        /// </summary>
        internal void Hide()
        {
            if (IsShowing && !_hidden)
            {
                _hidden = true;
                Host.RemoveDialog(this);
            }
        }

        /// <summary>
        /// The back key: the KeyPress handlers get it going down, then, while the dialog still shows, going up; when they
        /// handled neither, it cancels a cancelable dialog.
        /// </summary>
        internal void DispatchBackKey()
        {
            var handled = RaiseKeyPress(Keycode.Back, KeyEventActions.Down);
            if (!IsShowing || _hidden)
            {
                return;
            }

            handled |= RaiseKeyPress(Keycode.Back, KeyEventActions.Up);
            if (!handled && Cancelable)
            {
                Cancel();
            }
        }

        /// <summary>
        /// Hands a key event to the KeyPress handlers; true when they handled it (as in Xamarin, handled unless a handler says otherwise).
        /// </summary>
        internal bool RaiseKeyPress(Keycode keyCode, KeyEventActions action)
        {
            var handler = KeyPress;
            if (handler == null)
            {
                return false;
            }

            var args = new DialogKeyEventArgs(true, keyCode, new KeyEvent(action));
            handler(this, args);
            return args.Handled;
        }
    }
}
