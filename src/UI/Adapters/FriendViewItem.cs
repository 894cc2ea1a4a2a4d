/*
 * Binds one friend row in a RecyclerView list and turns its button and checkbox taps into
 * position-based events for the owning adapter. The constructor looks up the child views once,
 * wires the click handlers and prebuilds two sets of button layout parameters. SetFriend then
 * refills the row for each friend and picks a ButtonState, which decides the event that Action1
 * and Action2 raise. The checkbox writes straight into the bound Friend's IsSelected, so SetFriend
 * must detach that handler while it sets the checkbox from the model.
 */
using System;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{
    internal class FriendViewItem : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Each event carries AdapterPosition at click time, so the subscriber gets the row's
        /// current position rather than the one it had when it was bound.
        /// </summary>
        public event EventHandler<int> OnItemSelected;
        public event EventHandler<int> OnInvitationAccepted;
        public event EventHandler<int> OnInvitationRejected;
        public event EventHandler<int> OnFriendInvited;
        public event EventHandler<int> OnFriendDeleted;

        /// <summary>
        /// SetFriend chooses the state, and the click handlers read it to map the two shared
        /// buttons to actions. In state None both buttons do nothing.
        /// </summary>
        private enum ButtonState
        {
            AcceptDeny,
            Invite,
            Delete,
            None
        }

        private Space Space;
        public readonly View ViewMain;
        public LinearLayout FriendItemContainer;
        public AppCompatCheckBox SelectFriend;
        public ImageView AvatarImage;
        public TextView FriendName;
        public TextView FriendStatus;
        public Button Action1;
        public Button Action2;
        private ButtonState _actionButtonState = ButtonState.None;

        private LinearLayout.LayoutParams _layoutParamsButton1AsImage;
        private LinearLayout.LayoutParams _layoutParamsButton2AsImage;
        private LinearLayout.LayoutParams _layoutParamsButton1AsText;
        private LinearLayout.LayoutParams _layoutParamsButton2AsText;

        /// <summary>
        /// Fixed for the life of the holder. FriendsToSelect shows the checkbox and hides the
        /// action buttons, and AvailableAndPendingFriends turns the text button into DELETE.
        /// </summary>
        public readonly FriendsItemAdapter.Type AdapterType;
        public Friend FriendDetail;

        public FriendViewItem(View itemView, FriendsItemAdapter.Type type) : base(itemView)
        {
            AdapterType = type;
            ViewMain = itemView;

            Space = ViewMain.FindViewById<Space>(Resource.Id.SpaceBetweenFriendItems);
            FriendItemContainer = ViewMain.FindViewById<LinearLayout>(Resource.Id.FriendItemContainer);
            SelectFriend = ViewMain.FindViewById<AppCompatCheckBox>(Resource.Id.SelectFriendItem);
            AvatarImage = ViewMain.FindViewById<ImageView>(Resource.Id.FriendItemIconImage);
            FriendName = ViewMain.FindViewById<TextView>(Resource.Id.FriendItemName);
            FriendStatus = ViewMain.FindViewById<TextView>(Resource.Id.FriendItemStatus);
            Action1 = ViewMain.FindViewById<Button>(Resource.Id.FriendActionButton1);
            Action2 = ViewMain.FindViewById<Button>(Resource.Id.FriendActionButton2);

            Utilities.Utilities.SetDefaultFont(ViewMain);

            Action1.Click += Action1_Click;
            Action2.Click += Action2_Click;
            SelectFriend.CheckedChange += SelectFriend_CheckedChange;
            FriendItemContainer.Click += FriendItemContainer_Click;

            // The checkbox appears only in the selection list. Both action buttons start hidden
            // until SetFriend decides what to show.
            SelectFriend.Visibility = type == FriendsItemAdapter.Type.FriendsToSelect ? ViewStates.Visible : ViewStates.Gone;
            Action1.Visibility = ViewStates.Gone;
            Action2.Visibility = ViewStates.Gone;

            // Image-style buttons get a fixed width of 45 dp converted to pixels, and text-style
            // buttons wrap their content. Both styles share 10 dp top and bottom margins and
            // centered gravity.
            int _80dp = Utilities.Utilities.ConvertDpToPixels(45);
            int _10dp = Utilities.Utilities.ConvertDpToPixels(10);

            // Each button has its own params object for each style, so SetFriend switches a button
            // between styles by assigning a prebuilt instance instead of allocating one on every
            // bind.
            _layoutParamsButton1AsImage = new LinearLayout.LayoutParams(_80dp, ViewGroup.LayoutParams.WrapContent);
            _layoutParamsButton2AsImage = new LinearLayout.LayoutParams(_80dp, ViewGroup.LayoutParams.WrapContent);

            _layoutParamsButton1AsText = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            _layoutParamsButton2AsText = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

            _layoutParamsButton1AsImage.SetMargins(0, _10dp, 0, _10dp);
            _layoutParamsButton2AsImage.SetMargins(0, _10dp, 0, _10dp);
            _layoutParamsButton1AsText.SetMargins(0, _10dp, 0, _10dp);
            _layoutParamsButton2AsText.SetMargins(0, _10dp, 0, _10dp);

            _layoutParamsButton1AsImage.Gravity = GravityFlags.Center;
            _layoutParamsButton2AsImage.Gravity = GravityFlags.Center;
            _layoutParamsButton1AsText.Gravity = GravityFlags.Center;
            _layoutParamsButton2AsText.Gravity = GravityFlags.Center;
        }

        /// <summary>
        /// Action1 is shown only for pending requests, so accepting is its only action.
        /// </summary>
        private void Action1_Click(object sender, EventArgs eventArgs)
        {
            if (_actionButtonState == ButtonState.AcceptDeny)
            {
                OnInvitationAccepted?.Invoke(this, AdapterPosition);
            }
        }

        /// <summary>
        /// Action2 rejects a pending request and is the single text button otherwise. In state None
        /// it does nothing.
        /// </summary>
        private void Action2_Click(object sender, EventArgs eventArgs)
        {
            if (_actionButtonState == ButtonState.AcceptDeny)
            {
                OnInvitationRejected?.Invoke(this, AdapterPosition);
            }
            else if (_actionButtonState == ButtonState.Invite)
            {
                OnFriendInvited?.Invoke(this, AdapterPosition);
            }
            else if (_actionButtonState == ButtonState.Delete)
            {
                OnFriendDeleted?.Invoke(this, AdapterPosition);
            }
        }

        /// <summary>
        /// Fires on user taps and on the container toggle below, but not during SetFriend, which
        /// detaches this handler while it binds.
        /// </summary>
        private void SelectFriend_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            FriendDetail.IsSelected = e.IsChecked; // CheckBox and friend model object binding
            OnItemSelected?.Invoke(this, AdapterPosition);
        }

        /// <summary>
        /// A tap anywhere on the row toggles the checkbox when it is shown. The toggle fires
        /// SelectFriend_CheckedChange, which already updates the model and raises OnItemSelected,
        /// so the next assignment writes the same value again.
        /// </summary>
        private void FriendItemContainer_Click(object sender, EventArgs e)
        {
            if (SelectFriend?.Visibility == ViewStates.Visible)
            {
                SelectFriend.Checked = !SelectFriend.Checked; //CheckBox is checked when item container is clicked
                FriendDetail.IsSelected = SelectFriend.Checked; // CheckBox and friend model object binding
            }
        }

        /// <summary>
        /// Rebinds this recycled holder to another friend. It must run before any handler uses
        /// FriendDetail.
        /// </summary>
        public void SetFriend(Friend friendDetail)
        {
            // Detached so that setting Checked below neither writes to the model nor raises
            // OnItemSelected. The handler is reattached at the end of the method.
            SelectFriend.CheckedChange -= SelectFriend_CheckedChange; 

            FriendDetail = friendDetail;

            FriendName.Text = FriendDetail.Name;
            SelectFriend.Checked = friendDetail.IsSelected;
            SelectFriend.Visibility = AdapterType == FriendsItemAdapter.Type.FriendsToSelect ? ViewStates.Visible : ViewStates.Gone;
            // IsInvited is nullable, so only an explicit true shows the awaiting text. Null and
            // false both hide it.
            FriendStatus.Text = friendDetail.IsInvited == true ? "Awaiting approval" : "";
            FriendStatus.Visibility = friendDetail.IsInvited == true ? ViewStates.Visible : ViewStates.Gone;
            // The spacer stands in for the checkbox and is shown only when the checkbox is gone.
            Space.Visibility = SelectFriend.Visibility == ViewStates.Visible ? ViewStates.Gone : ViewStates.Visible;

            // A null friend Id is looked up as long.MaxValue. A match among the cached friend
            // requests switches both buttons to icon glyphs for accept and reject.
            if (FriendCache.GetInstance().FindFriendRequest(friendDetail.Id ?? long.MaxValue) != null) // If this is a pending friend request, show as options
            {
                Action1.Visibility = ViewStates.Visible;
                Action2.Visibility = ViewStates.Visible;

                Action1.Text = Action1.Context.Resources.GetString(Resource.String.icon_check);
                Action2.Text = Action1.Context.Resources.GetString(Resource.String.icon_times);

                _actionButtonState = ButtonState.AcceptDeny;

                Utilities.Utilities.SetIconFontTypeface1(Action1);
                Utilities.Utilities.SetIconFontTypeface1(Action2);

                Action1.LayoutParameters = _layoutParamsButton1AsImage;
                Action2.LayoutParameters = _layoutParamsButton2AsImage;

                // Reject gets the red background. The else branch resets it to blue, because a
                // recycled holder keeps whatever the previous bind set.
                Action2.SetBackgroundResource(Resource.Drawable.red_button);
            }
            else // else show as invite, delete or nothing
            {
                Action1.Text = "";
                Action1.Text = "";

                // Restores the normal font in case an earlier bind on this holder set the icon
                // typeface.
                Utilities.Utilities.SetDefaultFont(Action1);
                Utilities.Utilities.SetDefaultFont(Action2);

                Action1.LayoutParameters = _layoutParamsButton1AsText;
                Action2.LayoutParameters = _layoutParamsButton2AsText;

                Action1.Visibility = ViewStates.Gone;
                Action2.SetBackgroundResource(Resource.Drawable.blue_button_custom);

                // For non-request rows, invited friends get no button. Otherwise
                // AvailableAndPendingFriends gives DELETE, FriendsToSelect gives none, and every
                // other adapter type gives INVITE. For example, an uninvited friend in
                // FriendsToSelect ends in state None with Action2 hidden.
                if (friendDetail.IsInvited != true)
                {
                    Action2.Visibility = ViewStates.Visible;

                    if (AdapterType == FriendsItemAdapter.Type.AvailableAndPendingFriends)
                    {
                        Action2.Text = "DELETE";
                        _actionButtonState = ButtonState.Delete;
                    }
                    else if (AdapterType != FriendsItemAdapter.Type.FriendsToSelect)
                    {
                        Action2.Text = "INVITE";
                        _actionButtonState = ButtonState.Invite;
                    }
                    else
                    {
                        Action2.Visibility = ViewStates.Gone;
                        _actionButtonState = ButtonState.None;
                    }
                }
                else
                {
                    Action2.Visibility = ViewStates.Gone;
                    _actionButtonState = ButtonState.None;
                }
            }

            // Falls back to the placeholder drawable when the friend has no avatar bitmap, so a
            // recycled row never keeps the previous friend's picture.
            Bitmap bitmapImage = FriendDetail.AvatarImage;
            if (bitmapImage == null)
            {
                AvatarImage.SetImageResource(Resource.Drawable.profile_image);
            }
            else
            {
                AvatarImage.SetImageBitmap(bitmapImage);
            }

            SelectFriend.CheckedChange += SelectFriend_CheckedChange;
        }
    }
}
