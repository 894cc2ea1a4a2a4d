using Android.OS;
using Android.Views;
using Android.Widget;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.Widget;
using Android.Support.V4.App;
using Android.Runtime;

namespace Put.Io.Client.Android.Code.Classes.UI.Views
{
    /// <summary>
    /// Describes a controlled fragment caller.
    /// </summary>
    public class ControlledViewFragment : global::Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Defines whether the application has entered search mode.
        /// </summary>
        protected bool IsInSearchMode { get; private set; }

        /// <summary>
        /// The search filter string.
        /// </summary>
        protected string CurrentFilter { get; private set; }


        /// <summary>
        /// Triggered when the back button is triggered by the activity.
        /// </summary>
        /// <returns></returns>
        public virtual bool OnBackButtonPressed()
        {
            // Returning false means this fragment has no objection, so the activity can carry out
            // its default back handling. Subclasses return true to take the press themselves.
            Logger.Instance.Log("Checking whether, " + GetType().Name + " has any issue with the back button press.");

            return false;
        }

        /// <summary>
        /// Triggered when the search filter has changed.
        /// </summary>
        /// <param name="filterText">The filter text in the filter.</param>
        public virtual void OnSearchFilterChanged(string filterText)
        {
            // The filter is stored before logging, so subclasses that call the base method first
            // can read CurrentFilter straight away.
            CurrentFilter = filterText;

            // Show a log message.
            Logger.Instance.Log("Search filter has changed into '" + filterText + "'. Informing the current fragment, '" + GetType().Name + "'.");
        }

        /// <summary>
        /// Triggered when the search mode has changed.
        /// </summary>
        /// <param name="isInSearchMode">Whether the search mode is active or not.</param>
        public virtual void OnSearchModeChanged(bool isInSearchMode)
        {
            // Subclasses should call the base method so that IsInSearchMode stays in step. The
            // private setter means only this method can change it.
            IsInSearchMode = isInSearchMode;    

            // Show a log message.
            string message = isInSearchMode ? "The application has moved into the search mode. Informing the fragment, " + GetType().Name + " about this change." : "The application has moved out of the search mode. Informing the fragment, " + GetType().Name + " about this change.";

            Logger.Instance.Log(message);
        }

        /// <summary>
        /// Triggered when the drawer opens or closes.
        /// </summary>
        /// <param name="isOpen">Whether or not the drawer is open.</param>
        public virtual void OnDrawerOpenStateChanged(bool isOpen)
        {
            // The base method only logs. Subclasses override it to react to the drawer and do not
            // need to call it.
            string message = (isOpen ? "The drawer is open." : "The drawer has closed.") + " Informing the fragment, '" + GetType().Name + "'.";

            Logger.Instance.Log(message);
        }

        /// <summary>
        /// Triggered when the bottom option drawer has closed.
        /// </summary>
        public virtual void OnOptionDrawerDismissed()
        {
            Logger.Instance.Log("The bottom option drawer has closed. Informing the fragment " + GetType().Name + ".");
        }

        /// <summary>
        /// Triggered when the bottom option drawer opens.
        /// </summary>
        public virtual void OnOptionDrawerShown()
        {
            Logger.Instance.Log("The bottom option drawer is open. Informing the fragment " + GetType().Name + ".");
        }

        /// <summary>
        /// Triggered when the fragment's timer has elapsed.
        /// </summary>
        public virtual void OnTimerElapsed()
        {
            // The base method does nothing beyond logging. Subclasses put their periodic
            // foreground refresh in an override.
            Logger.Instance.Log("Fragment update timer was triggered. Informing the fragment " + GetType().Name + ".");
        }

        /// <summary>
        /// Triggered when the fragment's timer has elapsed for the background operation.
        /// </summary>
        public virtual void OnBackgroundTimerElapsed()
        {
            // This is kept separate from OnTimerElapsed so that subclasses can keep background
            // work apart from foreground refreshes.
            Logger.Instance.Log("Fragment background update timer was triggered. Informing the fragment " + GetType().Name + ".");
        }

        /// <summary>
        /// Triggered when the fragment has lost focus.
        /// </summary>
        public virtual void OnMovedOutOfFragment()
        {
            // This is a hook for subclasses to pause work when the fragment loses focus. The base
            // method only logs.
            Logger.Instance.Log("Moving out of the fragment, '" + GetType().Name + "'.");
        }

        /// <summary>
        /// Triggered when the fragment has gained focus.
        /// </summary>
        public virtual void OnMovedIntoFragment()
        {
            Logger.Instance.Log("Moving into the fragment, '" + GetType().Name + "'.");
        }

        /// <summary>
        /// Triggered when the navigation drawer option has been selected.
        /// </summary>
        public virtual bool OnDrawerItemSelected(ListView lstDrawer, int optionSelected)
        {
            // Returning false lets the drawer navigate to the selected option. A subclass returns
            // true to handle or block the move.
            Logger.Instance.Log($"Checking whether the current fragment, {GetType().Name} has any issue with moving to drawer option, {optionSelected}.");

            return false;
        }
    }
}
