using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Put.Io.Client.Android.Code.Classes.Utilities;

namespace Put.Io.Client.Android
{
    /// <summary>
    /// this is the wrapper class for the button layouts. if you want to use this button. first attach buttons to it.
    /// then layout out certain cached states in the DrawerStateCache.GetInstance(). These are the layout states. then you call
    /// OptionDrawer.ApplyState to asses a certain state
    /// </summary>
    public class OptionDrawerState
    {

        /// <summary>
        /// This is the key under which the state is stored in DrawerStateCache.
        /// </summary>
        public readonly DrawerState State;

        /// <summary>
        /// Each entry pairs an inflated button view with its own click handler. The handler is
        /// wired only while the state is applied.
        /// </summary>
        public readonly List<Tuple<View, EventHandler>> AttachedButtonStates;

        public OptionDrawerState(DrawerState state)
        {
            State = state;
            AttachedButtonStates = new List<Tuple<View, EventHandler>>();
        }


        /// <summary>
        /// attaching functional button views
        /// </summary>
        /// <param name="context"></param>
        /// <param name="iconResourceId">resource id for the icon</param>
        /// <param name="label">label of the icon</param>
        /// <param name="onClickListener">action on button clicked</param>
        public void AttachButtonState(Context context, int iconResourceId, string label,
            EventHandler onClickListener)
        {
            // Inflating with a null root means the view gets no layout params here; ApplyState
            // assigns them after adding the view.
            var itemBaseView = LayoutInflater.From(context).Inflate(Resource.Layout.card_top_layout, null,
                false); //main container

            var iconImage = itemBaseView.FindViewById<ImageView>(Resource.Id.card_top_layout_icon);
            var iconText = itemBaseView.FindViewById<TextView>(Resource.Id.card_top_layout_text);
            iconImage.SetImageResource(iconResourceId);
            iconText.Text = label;
            Code.Classes.Utilities.Utilities.SetDefaultFont(itemBaseView);

            AttachedButtonStates.Add(new Tuple<View, EventHandler>(itemBaseView, onClickListener));
        }
    }

    /// <summary>
    /// this is the wrapper class for the button layouts. if you want to use this button. first attach buttons to it.
    /// then layout out certain cached states in the DrawerStateCache.GetInstance(). These are the layout states. then you call
    /// OptionDrawer.ApplyState to asses a certain state
    /// </summary>
    public class OptionDrawer
    {

        public event EventHandler<EventArgs> OnItemClickedEventHandler;

        private readonly Code.Classes.UI.Dialogs.DrawerOptions Drawer;

        public OptionDrawerState CurrentState { get; set; }

        public readonly List<View> AttachedButtons;


        public OptionDrawer(Code.Classes.UI.Dialogs.DrawerOptions drawer)
        {
            Drawer = drawer;
            AttachedButtons = new List<View>();
            CurrentState = null;
        }

        public void AttachButton(global::Android.Support.Design.Widget.FloatingActionButton button)
        {
            // Tag starts as false for each attached button.
            button.Tag = false;

            AttachedButtons.Add(button);

        }





        /// <summary>
        /// Both handlers must be unhooked before removal. Otherwise reapplying the same state later
        /// would subscribe them again and a click would fire twice.
        /// </summary>
        private void UninstallCurrentState()
        {
            if (CurrentState == null)
                return;
            for (int i = 0; i < CurrentState.AttachedButtonStates.Count; i++)
            {
                var buttonTuple = CurrentState.AttachedButtonStates[i];
                // This does nothing when no state has been applied yet.
                buttonTuple.Item1.Click -= Item_OnClick;
                buttonTuple.Item1.Click -= buttonTuple.Item2;
                Drawer.DrawerOptionsContainer.RemoveView(buttonTuple.Item1);

            }
        }



        public void ApplyState(OptionDrawerState drawerState)
        {
            // The old buttons are removed first. A view that still has a parent cannot be added
            // again, which matters when the same state is reapplied.
            UninstallCurrentState();
            for (int i = 0; i < drawerState.AttachedButtonStates.Count; i++)
            {
                var buttonTuple = drawerState.AttachedButtonStates[i];
                // The shared drawer notification is hooked first, so it runs before the button's
                // own action on each click.
                buttonTuple.Item1.Click += Item_OnClick;
                buttonTuple.Item1.Click += buttonTuple.Item2;
                Drawer.DrawerOptionsContainer.AddView(buttonTuple.Item1);

                // Weight 1 spreads the buttons evenly across the container.
                buttonTuple.Item1.LayoutParameters = new LinearLayout.LayoutParams(
                    ViewGroup.LayoutParams.WrapContent,
                    ViewGroup.LayoutParams.WrapContent, 1);

            }

            // This is recorded last so the next call removes exactly these views.
            CurrentState = drawerState;
        }

        private void Item_OnClick(object sender, EventArgs eventArgs)
        {
            OnItemClickedEventHandler?.Invoke(sender, eventArgs);
        }
    }




    public class DrawerStateCache
    {
        private readonly Dictionary<DrawerState, OptionDrawerState> _drawerStates;

        private static DrawerStateCache _instance;


        /// <summary>
        /// Lazy creation has no locking, so first use is expected from a single thread.
        /// </summary>
        public static DrawerStateCache GetInstance()
        {
            return _instance ?? (_instance = new DrawerStateCache());
        }

        public DrawerStateCache()
        {
            _drawerStates = new Dictionary<DrawerState, OptionDrawerState>();
        }


        public void AddDrawerState(DrawerState drawerState, OptionDrawerState buttonDrawerState)
        {

            // Adding a state for an existing key replaces the old state rather than throwing.
            if (_drawerStates.ContainsKey(drawerState))
            {
                _drawerStates[drawerState] = buttonDrawerState;
            }
            else
            {
                _drawerStates.Add(drawerState, buttonDrawerState);
            }


        }


        public OptionDrawerState GetDrawerState(DrawerState drawerState)
        {
            // This throws KeyNotFoundException for a state that was never added.
            return _drawerStates[drawerState];
        }
    }
}
