/*
 * Keeps one message per view and shows it as a short toast when that view is long-pressed, all
 * through a single lazily created shared instance. Register stores or replaces the message and
 * attaches the long-click handler, the handler looks up the pressed view's message, and Unregister
 * drops the entry while leaving the handler attached, so a later long press on that view shows
 * nothing.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;

namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    internal class InteractibleViewIdentifierHelper
    {
        #region Private Fields

        #region [Kons]

        private static InteractibleViewIdentifierHelper _instance;

        #endregion

        #region [Data]

        /// <summary>
        /// Keyed by the view object itself, so each registered view has at most one message.
        /// </summary>
        private readonly Dictionary<View, string> _messagePerView;

        #endregion

        #endregion


        #region Public Properties

        public static InteractibleViewIdentifierHelper Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new InteractibleViewIdentifierHelper();

                return _instance;
            }
        }

        #endregion


        #region Ctors

        public InteractibleViewIdentifierHelper()
        {
            _messagePerView = new Dictionary<View, string>();
        }

        #endregion


        #region Public Methods

        public void Register(View view, string message)
        {
            if (_messagePerView.ContainsKey(view))
                _messagePerView[view] = message;
            else
                _messagePerView.Add(view, message);

            // Detaching before attaching keeps exactly one subscription when Register is called
            // again for the same view, so one long press never shows the toast twice.
            view.LongClick -= View_OnLongClick;
            view.LongClick += View_OnLongClick;
        }

        private void View_OnLongClick(object sender, View.LongClickEventArgs e)
        {
            // Senders that are not views are ignored.
            if (!(sender is View view))
                return;

            if (_messagePerView.TryGetValue(view, out string message))
                Utilities.ShowToast(Utilities.GetContext(), message, ToastLength.Short);
        }

        public void Unregister(View view)
        {
            if (_messagePerView.ContainsKey(view))
                _messagePerView.Remove(view);
        }

        #endregion
    }
}
