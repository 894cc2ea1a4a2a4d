/*
 * Provides a compound button that overlays a spinning loading image on an action image and moves
 * between Loading, Idle and PendingAction through SetLoadingState. Each transition uses 500 ms
 * ViewCompat animations. Idle shows only the action, Loading shows both with the action slightly
 * shrunk, and PendingAction fades in whichever view is invisible. A tap on the action image raises
 * OnActionButtonPressed only while the control is enabled.
 */
using System;
using Android.Content;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

namespace Put.Io.Client.Android.Code.Classes.UI.Controls
{
    public class LoadingButton : RelativeLayout
    {
        public enum State
        {
            Loading,
            Idle,
            PendingAction
        }

        private View _mainView;
        private readonly ImageView _loadingButtonAnimation;
        private readonly ImageView _loadingButtonAction;
        private readonly OvershootInterpolator _overshootInterpolator;

        /// <summary>
        /// SetLoadingState reads this value but never assigns it; only the constructor and code in
        /// the same assembly set it.
        /// </summary>
        public State CurrentState { get; internal set; }

        public event EventHandler OnActionButtonPressed;

        public LoadingButton(Context context, IAttributeSet attributeSet) : base(context, attributeSet)
        {
            LayoutInflater inflater = LayoutInflater.From(Context);
            _mainView = inflater.Inflate(Resource.Layout.loading_action_button, this, true);

            _loadingButtonAnimation = FindViewById<ImageView>(Resource.Id.loadingButton_loadingAnimation);
            _loadingButtonAction = FindViewById<ImageView>(Resource.Id.loadingButton_actionButton);
            _overshootInterpolator = new OvershootInterpolator();

            _loadingButtonAnimation.StartAnimation(AnimationUtils.LoadAnimation(Context, Resource.Animation.spin));
            // Sets CurrentState to Loading inside the call, so a later Idle transition sees
            // Loading and plays the action's overshoot entrance.
            SetLoadingState(CurrentState = State.Loading);
            _loadingButtonAction.Click += LoadingButtonAction_OnClick;
        }

        private void LoadingButtonAction_OnClick(object sender, EventArgs eventArgs)
        {
            // A disabled control swallows taps, and the event carries the inner image as sender.
            if (Enabled)
                OnActionButtonPressed?.Invoke(sender, EventArgs.Empty);
        }

        public void SetLoadingState(State buttonState)
        {
            if (buttonState == State.Loading)
            {
                // While loading, the action stays visible but is drawn at 90% scale and opacity
                // beneath the spinner.
                _loadingButtonAction.ScaleY = 0.9f;
                _loadingButtonAction.ScaleX = 0.9f;
                _loadingButtonAction.Alpha = 0.9f;
                _loadingButtonAction.Visibility = ViewStates.Visible;

                _loadingButtonAnimation.Visibility = ViewStates.Visible;
                _loadingButtonAnimation.StartAnimation(
                    AnimationUtils.LoadAnimation(Context, Resource.Animation.spin));

                // Brings the spinner to full opacity and scale in case an earlier Idle transition
                // faded it out.
                ViewCompat.Animate(_loadingButtonAnimation)
                    .Alpha(1)
                    .ScaleX(1)
                    .ScaleY(1)
                    .WithLayer()
                    .SetDuration(500)
                    .Start();
            }

            // if idle, remove the animation and show the idle action button
            else if (buttonState == State.Idle)
            {
                // show the action button if the current state is loading
                if (CurrentState == State.Loading)
                {
                    // The overshoot entrance runs only when leaving Loading, so a repeated Idle
                    // call does not replay it.
                    _loadingButtonAction.Visibility = ViewStates.Visible;

                    ViewCompat.Animate(_loadingButtonAction)
                        .Alpha(1)
                        .ScaleX(1)
                        .ScaleY(1)
                        .WithLayer()
                        .SetInterpolator(_overshootInterpolator)
                        .SetDuration(500).Start();
                }


                // hide the loading button
                if (_loadingButtonAnimation.Visibility == ViewStates.Visible)
                {
                    ViewCompat.Animate(_loadingButtonAnimation)
                        .Alpha(0)
                        .ScaleX(0.9f)
                        .ScaleY(0.9f)
                        .WithLayer()
                        .SetDuration(500).Start();

                    _loadingButtonAnimation.Visibility = ViewStates.Invisible;
                    // Stops the spin animation started by the Loading state.
                    _loadingButtonAnimation.ClearAnimation();
                }
            }
            else if (buttonState == State.PendingAction)
            {
                // Fades the action in from fully transparent only when it is currently invisible;
                // a visible action is left as it is.
                if (_loadingButtonAction.Visibility == ViewStates.Invisible)
                {
                    _loadingButtonAction.Alpha = 0;
                    _loadingButtonAction.Visibility = ViewStates.Visible;

                    ViewCompat.Animate(_loadingButtonAction)
                        .Alpha(1)
                        .WithLayer()
                        .SetInterpolator(_overshootInterpolator)
                        .SetDuration(500).Start();
                }

                // Restarts the spin when coming from Idle, because Idle cleared the animation and
                // hid the spinner.
                if (_loadingButtonAnimation.Visibility == ViewStates.Invisible)
                {
                    _loadingButtonAnimation.Alpha = 0;
                    _loadingButtonAnimation.Visibility = ViewStates.Visible;
                    _loadingButtonAnimation.StartAnimation(
                        AnimationUtils.LoadAnimation(Context, Resource.Animation.spin));

                    ViewCompat.Animate(_loadingButtonAnimation)
                        .Alpha(1)
                        .ScaleX(1)
                        .ScaleY(1)
                        .WithLayer()
                        .SetDuration(500)
                        .Start();
                }
            }
        }
    }
}
