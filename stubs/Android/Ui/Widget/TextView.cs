// Stand-in for Android.Widget TextView and its subclasses (Mono.Android): text, buttons, edit boxes and checkable buttons, keeping their state and raising their events.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// A view that shows text.
    /// </summary>
    public class TextView : View
    {
        private string _text = string.Empty;
        private Color _textColor = Color.Black;
        private ColorStateList _textColors;
        private ComplexUnitType _textSizeUnit;
        private float _textSize;
        private int _maxLines = int.MaxValue;
        private int _marqueeRepeatLimit;

        /// <summary>Creates a text view for the given context.</summary>
        public TextView(Context context) : base(context)
        {
        }

        /// <summary>Creates a text view for the given context with attributes from a layout.</summary>
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>Raised after the text changes.</summary>
        public event EventHandler<TextChangedEventArgs> TextChanged;

        /// <summary>The text shown.</summary>
        public string Text
        {
            get
            {
                return _text;
            }

            set
            {
                var before = _text.Length;
                _text = value ?? string.Empty;
                TextChanged?.Invoke(this, new TextChangedEventArgs(_text, 0, before, _text.Length));
            }
        }

        /// <summary>The text shown, as a character sequence.</summary>
        public Java.Lang.ICharSequence TextFormatted
        {
            get
            {
                return new Java.Lang.String(_text);
            }

            set
            {
                Text = value?.ToString();
            }
        }

        /// <summary>The font, or null for the default one.</summary>
        public Typeface Typeface { get; set; }

        /// <summary>Where the text sits inside the view.</summary>
        public GravityFlags Gravity { get; set; } = GravityFlags.Start;

        /// <summary>How lines are justified.</summary>
        public JustificationMode JustificationMode { get; set; }

        /// <summary>Where text too long for the view is cut, or null.</summary>
        public TextUtils.TruncateAt Ellipsize { get; set; }

        /// <summary>Sets the text; the buffer type does not matter here.</summary>
        public void SetText(string text, BufferType type)
        {
            Text = text;
        }

        /// <summary>Sets the text colour.</summary>
        public void SetTextColor(Color color)
        {
            _textColor = color;
            _textColors = null;
        }

        /// <summary>Sets the text colours by state.</summary>
        public void SetTextColor(ColorStateList colors)
        {
            _textColors = colors;
        }

        /// <summary>Sets the text size in the given unit.</summary>
        public void SetTextSize(ComplexUnitType unit, float size)
        {
            _textSizeUnit = unit;
            _textSize = size;
        }

        /// <summary>
        /// Sets the font and its style. One method with an optional style stands for Android's two overloads, so that the
        /// app's reflective lookup of "SetTypeface" finds exactly one method.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style = TypefaceStyle.Normal)
        {
            Typeface = tf;
        }

        /// <summary>Limits the text to the given number of lines.</summary>
        public void SetMaxLines(int maxLines)
        {
            _maxLines = maxLines;
        }

        /// <summary>Keeps the text on one line.</summary>
        public void SetSingleLine()
        {
            _maxLines = 1;
        }

        /// <summary>Sets how often a marquee repeats.</summary>
        public void SetMarqueeRepeatLimit(int marqueeLimit)
        {
            _marqueeRepeatLimit = marqueeLimit;
        }

        /// <summary>How text is kept.</summary>
        public enum BufferType
        {
            Normal = 0,
        }
    }

    /// <summary>
    /// A tappable text button.
    /// </summary>
    public class Button : TextView
    {
        /// <summary>Creates a button for the given context.</summary>
        public Button(Context context) : base(context)
        {
        }

        /// <summary>Creates a button for the given context with attributes from a layout.</summary>
        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>A button takes taps itself.</summary>
        internal override bool IsClickable => true;
    }

    /// <summary>
    /// An editable text box.
    /// </summary>
    public class EditText : TextView
    {
        private int _selectionStart;
        private int _selectionEnd;

        /// <summary>Creates a text box for the given context; it has a background, as on Android.</summary>
        public EditText(Context context) : base(context)
        {
            Background = new ColorDrawable(Color.Transparent);
        }

        /// <summary>Creates a text box for the given context with attributes from a layout; it has a background, as on Android.</summary>
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Background = new ColorDrawable(Color.Transparent);
        }

        /// <summary>A text box takes taps itself (to focus).</summary>
        internal override bool IsClickable => true;

        /// <summary>Selects all the text.</summary>
        public void SelectAll()
        {
            SetSelection(0, Text.Length);
        }

        /// <summary>Selects the text between the two positions.</summary>
        public void SetSelection(int start, int stop)
        {
            if (start < 0 || stop < 0 || start > Text.Length || stop > Text.Length)
            {
                throw new IndexOutOfRangeException();
            }

            _selectionStart = start;
            _selectionEnd = stop;
        }
    }

    /// <summary>
    /// Something that can be checked.
    /// </summary>
    public interface ICheckable : Android.Runtime.IJavaObject
    {
    }

    /// <summary>
    /// A button with a checked state.
    /// </summary>
    public abstract class CompoundButton : Button, ICheckable
    {
        private bool _checked;
        private int _buttonDrawable;

        /// <summary>Creates the button for the given context.</summary>
        protected CompoundButton(Context context) : base(context)
        {
        }

        /// <summary>Creates the button for the given context with attributes from a layout.</summary>
        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>Raised when the checked state changes.</summary>
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>Whether the button is checked; setting a new value raises CheckedChange.</summary>
        public virtual bool Checked
        {
            get
            {
                return _checked;
            }

            set
            {
                if (_checked == value)
                {
                    return;
                }

                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        /// <summary>Flips the checked state.</summary>
        public virtual void Toggle()
        {
            Checked = !Checked;
        }

        /// <summary>Taps the button: flips the checked state (raising CheckedChange), then raises Click.</summary>
        public override bool PerformClick()
        {
            if (!Enabled)
            {
                return false;
            }

            Toggle();
            base.PerformClick();
            return true;
        }

        /// <summary>Sets the drawable resource of the check mark.</summary>
        public void SetButtonDrawable(int resId)
        {
            _buttonDrawable = resId;
        }

        /// <summary>Data of the CheckedChange event.</summary>
        public class CheckedChangeEventArgs : EventArgs
        {
            /// <summary>Creates the event data.</summary>
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            /// <summary>The new state.</summary>
            public bool IsChecked { get; }
        }
    }

    /// <summary>
    /// A check box.
    /// </summary>
    public class CheckBox : CompoundButton
    {
        /// <summary>Creates a check box for the given context.</summary>
        public CheckBox(Context context) : base(context)
        {
        }

        /// <summary>Creates a check box for the given context with attributes from a layout.</summary>
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>
    /// A radio button; in a RadioGroup only one is checked.
    /// </summary>
    public class RadioButton : CompoundButton
    {
        /// <summary>Creates a radio button for the given context.</summary>
        public RadioButton(Context context) : base(context)
        {
        }

        /// <summary>Creates a radio button for the given context with attributes from a layout.</summary>
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>Checks the button; a tap never unchecks a radio button.</summary>
        public override void Toggle()
        {
            if (!Checked)
            {
                Checked = true;
            }
        }
    }

    /// <summary>
    /// An on/off switch.
    /// </summary>
    public class Switch : CompoundButton
    {
        /// <summary>Creates a switch for the given context.</summary>
        public Switch(Context context) : base(context)
        {
        }

        /// <summary>Creates a switch for the given context with attributes from a layout.</summary>
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
