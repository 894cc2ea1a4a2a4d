// Stands in for the Net.ArcanaStudio.ColorPicker colour picker library.
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Net.ArcanaStudio.ColorPicker
{
    /// <summary>
    /// Told about the colour picker's outcome.
    /// </summary>
    public interface IColorPickerDialogListener
    {
        /// <summary>The user picked <paramref name="color"/> in dialog <paramref name="dialogId"/>.</summary>
        void OnColorSelected(int dialogId, Color color);

        /// <summary>Dialog <paramref name="dialogId"/> closed.</summary>
        void OnDialogDismissed(int dialogId);
    }

    /// <summary>
    /// A dialog for picking a colour (a platform dialog fragment).
    /// </summary>
    public class ColorPickerDialog : Android.App.DialogFragment
    {
        private IColorPickerDialogListener _listener;

        /// <summary>Creates the dialog; use <see cref="NewBuilder"/>.</summary>
        public ColorPickerDialog()
        {
        }

        internal int DialogId { get; private set; }

        internal Color Color { get; private set; }

        internal bool ShowAlphaSlider { get; private set; }

        /// <summary>
        /// Starts building a colour picker dialog.
        /// </summary>
        public static Builder NewBuilder()
        {
            return new Builder();
        }

        /// <summary>
        /// Sets the listener told about the picked colour.
        /// </summary>
        public void SetColorPickerDialogListener(IColorPickerDialogListener listener)
        {
            _listener = listener;
        }

        /// <summary>
        /// The picker's view: the colour as hex (<c>cpv_hex</c>, "AARRGGBB") and "Select", which hands it to the listener.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var layout = new LinearLayout(Activity);
            var hex = new EditText(Activity) { Id = ResourceTable.GetIdentifier("cpv_hex", "id"), Text = Color.ToArgb().ToString("X8") };
            var select = new Button(Activity) { Text = "Select" };
            select.Click += (sender, e) =>
            {
                var text = (hex.Text ?? string.Empty).Trim().TrimStart('#');
                if (uint.TryParse(text, System.Globalization.NumberStyles.HexNumber, null, out var argb))
                {
                    _listener?.OnColorSelected(DialogId, new Color((int)(text.Length <= 6 ? argb | 0xFF000000 : argb)));
                    Dismiss();
                }
            };
            layout.AddView(hex);
            layout.AddView(select);
            return layout;
        }

        /// <summary>The dialog closed: the listener is told.</summary>
        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            _listener?.OnDialogDismissed(DialogId);
        }

        /// <summary>
        /// Collects the options of a <see cref="ColorPickerDialog"/>.
        /// </summary>
        public class Builder
        {
            private Color _color = Color.Black;
            private int _dialogId;
            private bool _showAlphaSlider;

            internal Builder()
            {
            }

            /// <summary>Sets the colour shown first.</summary>
            public Builder SetColor(Color color)
            {
                _color = color;
                return this;
            }

            /// <summary>Sets whether the opacity can be picked.</summary>
            public Builder SetShowAlphaSlider(bool showAlphaSlider)
            {
                _showAlphaSlider = showAlphaSlider;
                return this;
            }

            /// <summary>Sets the id handed back to the listener.</summary>
            public Builder SetDialogId(int dialogId)
            {
                _dialogId = dialogId;
                return this;
            }

            /// <summary>Creates the dialog.</summary>
            public ColorPickerDialog Create()
            {
                var dialog = new ColorPickerDialog();
                dialog.DialogId = _dialogId;
                dialog.Color = _color;
                dialog.ShowAlphaSlider = _showAlphaSlider;
                return dialog;
            }
        }
    }

    /// <summary>
    /// The grid of preset colours inside the picker, sized to all its rows.
    /// </summary>
    public class NestedGridView : ViewGroup
    {
        /// <summary>Creates the grid.</summary>
        public NestedGridView(Context context) : base(context)
        {
        }

        /// <summary>Creates the grid from layout attributes.</summary>
        public NestedGridView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
