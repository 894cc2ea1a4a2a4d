// Stand-in for Android.Views.View (Mono.Android): the base of every widget, keeping its state and raising its events.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;

namespace Android.Views
{
    /// <summary>
    /// A rectangle on the screen that holds its state (id, tag, visibility, layout parameters) and raises input events.
    /// </summary>
    public class View : Java.Lang.Object
    {
        /// <summary>Id of a view that has none.</summary>
        internal const int NoId = -1;

        private static int _nextGeneratedId = 1;

        private ViewGroup.LayoutParams _layoutParameters;
        private Animations.Animation _animation;
        private int _backgroundResource;
        private Drawable _background;
        private int[] _padding = new int[4];
        private float _x;
        private float _y;

        /// <summary>Creates a view for the given context.</summary>
        public View(Context context)
        {
            Context = context;
        }

        /// <summary>Creates a view for the given context with attributes from a layout.</summary>
        public View(Context context, IAttributeSet attrs) : this(context)
        {
            (attrs as LayoutAttributeSet)?.ApplyTo(this);
        }

        /// <summary>Creates a view for the given context with attributes and a default style.</summary>
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
            (attrs as LayoutAttributeSet)?.ApplyTo(this);
        }

        /// <summary>Raised when the view is tapped.</summary>
        public event EventHandler Click;

        /// <summary>Raised when the view is held.</summary>
        public event EventHandler<LongClickEventArgs> LongClick;

        /// <summary>Raised when the view gains or loses focus.</summary>
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        /// <summary>Raised when the view is attached to a window.</summary>
        public event EventHandler ViewAttachedToWindow;

        /// <summary>Raised when the view is detached from its window.</summary>
        public event EventHandler ViewDetachedFromWindow;

        /// <summary>Whether the view is in a shown window (an activity's after its first resume, or a shown dialog's).</summary>
        public bool IsAttachedToWindow { get; private set; }

        /// <summary>The context the view runs in.</summary>
        public Context Context { get; }

        /// <summary>The view's id, or -1 when it has none.</summary>
        public virtual int Id { get; set; } = NoId;

        /// <summary>An object the app attaches to the view.</summary>
        public Java.Lang.Object Tag { get; set; }

        /// <summary>Whether the view is visible, invisible or gone.</summary>
        public virtual ViewStates Visibility { get; set; } = ViewStates.Visible;

        /// <summary>Whether the view reacts to input.</summary>
        public virtual bool Enabled { get; set; } = true;

        /// <summary>Whether the view is selected.</summary>
        public virtual bool Selected { get; set; }

        /// <summary>Opacity from 0 to 1.</summary>
        public float Alpha { get; set; } = 1f;

        /// <summary>Horizontal scale factor.</summary>
        public float ScaleX { get; set; } = 1f;

        /// <summary>Vertical scale factor.</summary>
        public float ScaleY { get; set; } = 1f;

        /// <summary>The view has been attached to a window.</summary>
        protected virtual void OnAttachedToWindow()
        {
        }

        /// <summary>The view has been detached from its window.</summary>
        protected virtual void OnDetachedFromWindow()
        {
        }

        /// <summary>Attaches the view to its window or detaches it, telling it and its listeners; a view already so is left.</summary>
        internal virtual void DispatchWindowAttachment(bool attached)
        {
            if (IsAttachedToWindow == attached)
            {
                return;
            }

            IsAttachedToWindow = attached;
            if (attached)
            {
                OnAttachedToWindow();
                ViewAttachedToWindow?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                OnDetachedFromWindow();
                ViewDetachedFromWindow?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>The parent that holds this view, or null.</summary>
        public IViewParent Parent { get; internal set; }

        /// <summary>The layout parameters the parent lays this view out with.</summary>
        public ViewGroup.LayoutParams LayoutParameters
        {
            get
            {
                return _layoutParameters;
            }

            set
            {
                _layoutParameters = value;
                RequestLayout();
            }
        }

        /// <summary>The background drawable, or null; setting it replaces a background resource.</summary>
        public Drawable Background
        {
            get
            {
                return _background;
            }

            set
            {
                _background = value;
                _backgroundResource = 0;
            }
        }

        /// <summary>Width after the last layout, in pixels.</summary>
        public int Width { get; protected set; }

        /// <summary>Width found by the last Measure, in pixels.</summary>
        public int MeasuredWidth { get; private set; }

        /// <summary>Height found by the last Measure, in pixels.</summary>
        public int MeasuredHeight { get; private set; }

        /// <summary>Token of the window the view is attached to; null here.</summary>
        public IBinder WindowToken => null;

        /// <summary>Returns the view in this subtree with the given id, or null.</summary>
        public T FindViewById<T>(int id) where T : View
        {
            return FindViewTraversal(id) as T;
        }

        /// <summary>Returns the view in this subtree with the given id, or null.</summary>
        public View FindViewById(int id)
        {
            return FindViewTraversal(id);
        }

        /// <summary>Searches this view and, for groups, its children for the id.</summary>
        internal virtual View FindViewTraversal(int id)
        {
            return id != NoId && Id == id ? this : null;
        }

        /// <summary>
        /// Taps the view as the user would: a clickable view (one with a Click handler, or a button) raises Click when enabled;
        /// a tap on any other view goes to the nearest clickable view around it (in a list, to the list's item click).
        /// True when a handler took the tap.
        /// </summary>
        public virtual bool PerformClick()
        {
            if (!IsClickable && !IsLongClickable)
            {
                return Parent is ViewGroup parent && parent.OnChildTapped(this);
            }

            var click = Click;

            if (!Enabled || click == null)
            {
                return false;
            }

            click(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Holds the view as the user would: the nearest view that takes touches (this one or one around it) raises LongClick
        /// when enabled. True when a handler consumed it.
        /// </summary>
        public virtual bool PerformLongClick()
        {
            if (!IsClickable && !IsLongClickable)
            {
                return (Parent as View)?.PerformLongClick() ?? false;
            }

            var longClick = LongClick;

            if (!Enabled || longClick == null)
            {
                return false;
            }

            var args = new LongClickEventArgs(true);
            longClick(this, args);
            return args.Handled;
        }

        /// <summary>Whether the view takes taps itself: it has a Click handler (buttons and boxes always do).</summary>
        internal virtual bool IsClickable => Click != null;

        /// <summary>Whether the view takes long presses itself: it has a LongClick handler.</summary>
        internal bool IsLongClickable => LongClick != null;

        /// <summary>Queues the action on the main thread.</summary>
        public bool Post(Action action)
        {
            return new Handler().Post(action);
        }

        /// <summary>Asks for the input focus.</summary>
        public bool RequestFocus()
        {
            return Enabled && Visibility == ViewStates.Visible;
        }

        /// <summary>Moves the view to the end of its parent's child list.</summary>
        public void BringToFront()
        {
            if (Parent is ViewGroup parent)
            {
                parent.MoveToEnd(this);
            }
        }

        /// <summary>Starts an animation on the view.</summary>
        public void StartAnimation(Animations.Animation animation)
        {
            _animation = animation;
        }

        /// <summary>Cancels the view's animation.</summary>
        public void ClearAnimation()
        {
            _animation = null;
        }

        /// <summary>Draws the view onto a canvas.</summary>
        public void Draw(Canvas canvas)
        {
        }

        /// <summary>Marks the view for redrawing.</summary>
        public void Invalidate()
        {
        }

        /// <summary>Marks the view for a new layout pass.</summary>
        public void RequestLayout()
        {
        }

        /// <summary>Works out the view's size from the given measure specs.</summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            MeasuredWidth = MeasureSpec.GetSize(widthMeasureSpec);
            MeasuredHeight = MeasureSpec.GetSize(heightMeasureSpec);
        }

        /// <summary>Sets a plain colour as the background.</summary>
        public void SetBackgroundColor(Color color)
        {
            Background = new ColorDrawable(color);
        }

        /// <summary>The drawable resource set as the background, or 0 (the host's screen shows it).</summary>
        internal int BackgroundResource => _backgroundResource;

        /// <summary>Sets a drawable resource as the background.</summary>
        public void SetBackgroundResource(int resid)
        {
            _backgroundResource = resid;
        }

        /// <summary>Chooses how the view is rendered.</summary>
        public void SetLayerType(LayerType layerType, Paint paint)
        {
        }

        /// <summary>Sets the padding in pixels.</summary>
        public void SetPadding(int left, int top, int right, int bottom)
        {
            _padding = new[] { left, top, right, bottom };
        }

        /// <summary>Sets the horizontal position.</summary>
        public void SetX(float x)
        {
            _x = x;
        }

        /// <summary>Sets the vertical position.</summary>
        public void SetY(float y)
        {
            _y = y;
        }

        /// <summary>Saves the view's own state.</summary>
        protected virtual IParcelable OnSaveInstanceState()
        {
            return null;
        }

        /// <summary>Restores state saved by OnSaveInstanceState.</summary>
        protected virtual void OnRestoreInstanceState(IParcelable state)
        {
        }

        /// <summary>Gives a view without an id a new unique one and returns it.</summary>
        internal static int GenerateViewId()
        {
            return _nextGeneratedId++;
        }

        /// <summary>Data of the FocusChange event.</summary>
        public class FocusChangeEventArgs : EventArgs
        {
            /// <summary>Creates the event data.</summary>
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            /// <summary>Whether the view now has focus.</summary>
            public bool HasFocus { get; }
        }

        /// <summary>Data of the LongClick event.</summary>
        public class LongClickEventArgs : EventArgs
        {
            /// <summary>Creates the event data.</summary>
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            /// <summary>Whether a handler consumed the hold.</summary>
            public bool Handled { get; set; }
        }

        /// <summary>Packs a size and a mode into one measure spec.</summary>
        public static class MeasureSpec
        {
            private const int ModeMask = unchecked((int)0xC0000000);

            /// <summary>Makes a measure spec from a size and a mode.</summary>
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode)
            {
                return (size & ~ModeMask) | ((int)mode & ModeMask);
            }

            /// <summary>Reads the size part of a measure spec.</summary>
            public static int GetSize(int measureSpec)
            {
                return measureSpec & ~ModeMask;
            }
        }
    }
}
