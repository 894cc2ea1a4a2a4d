/*
 * Dialog fragment whose Show ignores repeat calls while it is already showing, added or visible,
 * and replaces any fragment already registered under the same tag. An atomic flag tracks the
 * showing state: Show and OnResume set it and OnDismiss clears it, so the dialog can be shown
 * again only after a dismiss.
 */
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Java.Util.Concurrent.Atomic;

namespace Put.Io.Client.Android.Code.Classes.UI.Dialogs
{
    public class CustomDialogFragment : DialogFragment
    {
        private readonly AtomicBoolean _isShowing = new AtomicBoolean(false);

        public override void Show(FragmentManager manager, string tag)
        {
            try
            {
                if (_isShowing.Get())
                {
                    return;
                }

                // A null manager, or a fragment that is already attached or on screen, makes Show
                // a no-op.
                if (manager == null || IsAdded || IsVisible) return;

                var fragments = manager.Fragments;
                if(fragments == null || fragments.Any(i => i == this)) return;

                // Any fragment already under this tag is removed in its own committed transaction
                // before this one is added.
                var oldFragment = manager.FindFragmentByTag(tag);
                if (oldFragment != null)
                {
                    var oldTransaction = manager.BeginTransaction();
                    oldTransaction?.Remove(oldFragment);
                    oldTransaction?.Commit();
                }
                var ft = manager.BeginTransaction();
                ft?.Add(this, tag);
                ft?.CommitAllowingStateLoss();

                // Set once the dialog is committed, so a Show that returned early or failed does
                // not block later calls; OnDismiss clears it.
                _isShowing.Set(true);
            }
            catch
            {
                // ignored
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            _isShowing.Set(true);
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            _isShowing.Set(false);
        }
    }
}
