/*
 * Extends the Cast SDK's mini controller so that the host can react when the user taps or
 * long-presses the title text. Each gesture is re-raised as one of two public events, with the
 * fragment as sender and empty arguments. On each resume, the first and third button slots are
 * bound to rewind and fast-forward by the app-wide Chromecast skip duration.
 */
namespace Put.Io.Client.Android.Code.Classes.UI.Activities
{
    using System;
    using global::Android.Gms.Cast.Framework.Media.Widget;
    using global::Android.OS;
    using global::Android.Views;
    using Entities;

    [global::Android.Runtime.Register("putio.client.android.CustomMiniControllerFragment")]
    public class CustomMiniControllerFragment : MiniControllerFragment
    {
        public event EventHandler<EventArgs> OnFileDetailNavigationViewClicked;
        public event EventHandler<EventArgs> OnFileDetailNavigationViewLongClicked;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Handlers are attached once per created view. If the view is created again, the
            // handlers are attached to the new one.
            AttachFileDetailNavigationEventHandlers(view);
        }

        public override void OnResume()
        {
            base.OnResume();
            // Failures from the Java side and the .NET side are both caught and ignored, so a
            // missing slot or controller leaves the buttons as the SDK configured them.
            try
            {
                var imgButtonRewind = GetButtonImageViewAt(0);
                var imgButtonForward = GetButtonImageViewAt(2);

                if (imgButtonRewind != null)
                {
                    UIMediaController?.BindViewToRewind(imgButtonRewind,
                        AppLifetimeStaticValues.GetInstance().ChromecastSkipDurationInMs);
                }

                if (imgButtonForward != null)
                {
                    UIMediaController?.BindViewToForward(imgButtonForward,
                        AppLifetimeStaticValues.GetInstance().ChromecastSkipDurationInMs);
                }
            }
            catch (Java.Lang.Exception) { }
            catch (Exception) { }
        }

        private void AttachFileDetailNavigationEventHandlers(View parentView)
        {
            // The array form lets more tappable views be added. Every entry forwards to the same
            // two events.
            var concernedViews = new[]
            {
                parentView.FindViewById(Resource.Id.textView)
            };

            foreach (var concernedView in concernedViews)
            {
                // A missing view ends the whole method with return rather than skipping to the
                // next entry. Any later views would then get no handlers.
                if (concernedView == null) return;
                concernedView.Click += ConcernedView_OnClick;
                concernedView.LongClick += ConcernedView_OnLongClick;
            }
        }

        private void ConcernedView_OnLongClick(object sender, View.LongClickEventArgs e)
        {
            OnFileDetailNavigationViewLongClicked?.Invoke(this, EventArgs.Empty);
        }

        private void ConcernedView_OnClick(object sender, EventArgs e)
        {
            OnFileDetailNavigationViewClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
