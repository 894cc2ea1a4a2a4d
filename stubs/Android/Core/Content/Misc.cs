// Stands in for Mono.Android's smaller Android.Content types: clipboard, dialog interfaces and exceptions.
using System;
using Android.Runtime;
using Android.Views;

namespace Android.Content
{
    /// <summary>
    /// Clipped data: its text (the label is not kept).
    /// </summary>
    public class ClipData : Java.Lang.Object
    {
        private ClipData(string text)
        {
            Text = text;
        }

        /// <summary>
        /// The clipped text.
        /// </summary>
        internal string Text { get; }

        /// <summary>
        /// Clip data holding plain text.
        /// </summary>
        public static ClipData NewPlainText(string label, string text)
        {
            return new ClipData(text);
        }

        /// <summary>
        /// The clipped text.
        /// </summary>
        public override string ToString()
        {
            return Text ?? string.Empty;
        }
    }

    /// <summary>
    /// The clipboard service.
    /// </summary>
    public class ClipboardManager : Java.Lang.Object
    {
        internal ClipboardManager()
        {
        }

        /// <summary>
        /// What the clipboard holds.
        /// </summary>
        public ClipData PrimaryClip { get; set; }
    }

    /// <summary>
    /// A dialog that can be cancelled or dismissed.
    /// </summary>
    public interface IDialogInterface : IJavaObject
    {
        /// <summary>
        /// Cancels the dialog.
        /// </summary>
        void Cancel();

        /// <summary>
        /// Dismisses the dialog.
        /// </summary>
        void Dismiss();
    }

    /// <summary>
    /// Told when a dialog is cancelled.
    /// </summary>
    public interface IDialogInterfaceOnCancelListener : IJavaObject
    {
        /// <summary>
        /// The dialog was cancelled.
        /// </summary>
        void OnCancel(IDialogInterface dialog);
    }

    /// <summary>
    /// Told when a dialog is dismissed.
    /// </summary>
    public interface IDialogInterfaceOnDismissListener : IJavaObject
    {
        /// <summary>
        /// The dialog was dismissed.
        /// </summary>
        void OnDismiss(IDialogInterface dialog);
    }

    /// <summary>
    /// A key pressed while a dialog has focus.
    /// </summary>
    public class DialogKeyEventArgs : EventArgs
    {
        /// <summary>
        /// A key event for <paramref name="keyCode"/>.
        /// </summary>
        public DialogKeyEventArgs(bool handled, Keycode keyCode, KeyEvent e)
        {
            Handled = handled;
            KeyCode = keyCode;
            Event = e;
        }

        /// <summary>
        /// Whether a handler consumed the key.
        /// </summary>
        public bool Handled { get; set; }

        /// <summary>
        /// The key.
        /// </summary>
        public Keycode KeyCode { get; }

        /// <summary>
        /// The key event: down or up.
        /// </summary>
        public KeyEvent Event { get; }
    }

    /// <summary>
    /// No activity is found to handle an intent.
    /// </summary>
    public class ActivityNotFoundException : Android.Util.AndroidRuntimeException
    {
        /// <summary>
        /// Creates an exception without a message.
        /// </summary>
        public ActivityNotFoundException()
        {
        }

        /// <summary>
        /// Creates an exception with a message.
        /// </summary>
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }
}
