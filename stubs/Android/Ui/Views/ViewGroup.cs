// Stand-in for Android.Views.ViewGroup (Mono.Android): a view that holds a list of child views.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;

namespace Android.Views
{
    /// <summary>
    /// A view that contains other views, in order.
    /// </summary>
    public abstract class ViewGroup : View, IViewParent, IViewManager
    {
        private readonly List<View> _children = new List<View>();

        /// <summary>Creates a group for the given context.</summary>
        protected ViewGroup(Context context) : base(context)
        {
        }

        /// <summary>Creates a group for the given context with attributes from a layout.</summary>
        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>Creates a group for the given context with attributes and a default style.</summary>
        protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        /// <summary>Raised after a child is added.</summary>
        public event EventHandler<ChildViewAddedEventArgs> ChildViewAdded;

        /// <summary>Number of children.</summary>
        public int ChildCount => _children.Count;

        /// <summary>Returns the child at the index, or null when out of range.</summary>
        public View GetChildAt(int index)
        {
            return index >= 0 && index < _children.Count ? _children[index] : null;
        }

        /// <summary>Returns the index of the child, or -1 when it is not a child of this group.</summary>
        public int IndexOfChild(View child)
        {
            return _children.IndexOf(child);
        }

        /// <summary>Adds a child at the end.</summary>
        public void AddView(View child)
        {
            if (child == null)
            {
                throw new ArgumentNullException(nameof(child));
            }

            if (child.Parent != null)
            {
                throw new InvalidOperationException("The specified child already has a parent. You must call RemoveView() on the child's parent first.");
            }

            if (child.LayoutParameters == null)
            {
                child.LayoutParameters = GenerateDefaultLayoutParams();
            }

            AddViewAt(child, _children.Count);
        }

        /// <summary>Puts a child in the list at the index and tells the group and its listeners.</summary>
        private void AddViewAt(View child, int index)
        {
            _children.Insert(index, child);
            child.Parent = this;
            if (IsAttachedToWindow)
            {
                child.DispatchWindowAttachment(true);
            }

            OnViewAdded(child);
            ChildViewAdded?.Invoke(this, new ChildViewAddedEventArgs(this, child));
        }

        /// <summary>Removes the given child.</summary>
        public void RemoveView(View view)
        {
            RemoveViewAt(IndexOfChild(view));
        }

        /// <summary>Removes the child at the index.</summary>
        public void RemoveViewAt(int index)
        {
            if (index < 0 || index >= _children.Count)
            {
                return;
            }

            var child = _children[index];
            _children.RemoveAt(index);
            child.DispatchWindowAttachment(false);
            child.Parent = null;
            OnViewRemoved(child);
        }

        /// <summary>Attaches or detaches the group, then its children (detaching, the children go first).</summary>
        internal override void DispatchWindowAttachment(bool attached)
        {
            if (IsAttachedToWindow == attached)
            {
                return;
            }

            if (attached)
            {
                base.DispatchWindowAttachment(true);
            }

            foreach (var child in new List<View>(_children))
            {
                child.DispatchWindowAttachment(attached);
            }

            if (!attached)
            {
                base.DispatchWindowAttachment(false);
            }
        }

        /// <summary>Removes every child.</summary>
        public void RemoveAllViews()
        {
            while (_children.Count > 0)
            {
                RemoveViewAt(_children.Count - 1);
            }
        }

        /// <summary>Removes every child without asking for a new layout.</summary>
        public void RemoveAllViewsInLayout()
        {
            RemoveAllViews();
        }

        /// <summary>Called after a child has been added.</summary>
        public virtual void OnViewAdded(View child)
        {
        }

        /// <summary>Called after a child has been removed.</summary>
        public virtual void OnViewRemoved(View child)
        {
        }

        /// <summary>Layout parameters given to a child added without any.</summary>
        protected virtual LayoutParams GenerateDefaultLayoutParams()
        {
            return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        }

        /// <summary>A tap on a child that does not take taps itself: the group takes it as a tap on itself.</summary>
        internal virtual bool OnChildTapped(View child)
        {
            return PerformClick();
        }

        /// <summary>A new instance of this group's kind of layout parameters for a child (the inflater sizes it).</summary>
        internal LayoutParams CreateLayoutParams()
        {
            return GenerateDefaultLayoutParams();
        }

        /// <summary>Puts a view in the place of a child.</summary>
        internal void ReplaceChild(View child, View replacement)
        {
            var index = IndexOfChild(child);

            if (index < 0)
            {
                return;
            }

            RemoveViewAt(index);
            AddViewAt(replacement, index);
        }

        /// <summary>Moves a child to the end of the list.</summary>
        internal void MoveToEnd(View child)
        {
            if (_children.Remove(child))
            {
                _children.Add(child);
            }
        }

        /// <inheritdoc/>
        internal override View FindViewTraversal(int id)
        {
            var found = base.FindViewTraversal(id);

            for (var i = 0; found == null && i < _children.Count; i++)
            {
                found = _children[i].FindViewTraversal(id);
            }

            return found;
        }

        /// <summary>Data of the ChildViewAdded event.</summary>
        public class ChildViewAddedEventArgs : EventArgs
        {
            /// <summary>Creates the event data.</summary>
            public ChildViewAddedEventArgs(View parent, View child)
            {
                Parent = parent;
                Child = child;
            }

            /// <summary>The group the child was added to.</summary>
            public View Parent { get; }

            /// <summary>The added child.</summary>
            public View Child { get; }
        }

        /// <summary>How big a child wants to be inside its parent.</summary>
        public class LayoutParams : Java.Lang.Object
        {
            /// <summary>As big as the parent.</summary>
            public const int MatchParent = -1;

            /// <summary>Just big enough for the content.</summary>
            public const int WrapContent = -2;

            /// <summary>Creates parameters with the given width and height.</summary>
            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            /// <summary>Width in pixels, or MatchParent / WrapContent.</summary>
            public int Width { get; set; }

            /// <summary>Height in pixels, or MatchParent / WrapContent.</summary>
            public int Height { get; set; }
        }

        /// <summary>Layout parameters with margins.</summary>
        public class MarginLayoutParams : LayoutParams
        {
            /// <summary>Creates parameters with the given width and height.</summary>
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            /// <summary>Left margin in pixels.</summary>
            public int LeftMargin { get; set; }

            /// <summary>Top margin in pixels.</summary>
            public int TopMargin { get; set; }

            /// <summary>Right margin in pixels.</summary>
            public int RightMargin { get; set; }

            /// <summary>Bottom margin in pixels.</summary>
            public int BottomMargin { get; set; }

            /// <summary>Sets all four margins.</summary>
            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }
}
