/*
 * Provides a Spinner that raises OnOptionSelected with the position after every SetSelection call,
 * through either overload. This fires even when the same position is chosen again, which the
 * standard item-selected listener does not report.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Put.Io.Client.Android.Code.Classes.UI.Controls
{
    public class ReselectableSpinner : Spinner
    {
        public ReselectableSpinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ReselectableSpinner(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs,
            defStyleAttr)
        {
        }

        public event EventHandler<int> OnOptionSelected;

        public override void SetSelection(int position)
        {
            base.SetSelection(position);
            OnOptionSelected?.Invoke(this, position);
        }

        public override void SetSelection(int position, bool animate)
        {
            base.SetSelection(position, animate);
            OnOptionSelected?.Invoke(this, position);
        }
    }
}
