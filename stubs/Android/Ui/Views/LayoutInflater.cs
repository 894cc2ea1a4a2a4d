// Stand-in for Android.Views.LayoutInflater (Mono.Android): turns layout resources into views.
using Android.Content;
using Android.Widget;

namespace Android.Views
{
    /// <summary>
    /// Builds the view tree of a layout resource.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        /// <summary>Creates an inflater for the given context.</summary>
        protected LayoutInflater(Context context)
        {
            Context = context;
        }

        /// <summary>The context the views are created with.</summary>
        public Context Context { get; }

        /// <summary>Returns the inflater for the given context.</summary>
        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        /// <summary>Returns the inflater for the given context.</summary>
        public static LayoutInflater FromContext(Context context)
        {
            return From(context);
        }

        /// <summary>Inflates the layout and, when a root is given, adds the result to it.</summary>
        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        /// <summary>Inflates the layout; returns the root when the result is attached to it, else the layout's own root view.</summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = CreateViewFromResource(resource);

            if (root == null)
            {
                return view;
            }

            if (attachToRoot)
            {
                root.AddView(view);
                return root;
            }

            view.LayoutParameters ??= new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            return view;
        }

        /// <summary>
        /// The one place where a layout resource becomes views. Layout XML is not read yet, so every layout is an empty vertical container.
        /// </summary>
        private View CreateViewFromResource(int resource)
        {
            return new LinearLayout(Context);
        }
    }

    /// <summary>
    /// Fills options menus from menu resources.
    /// </summary>
    public class MenuInflater : Java.Lang.Object
    {
        private readonly Context _context;

        /// <summary>Creates a menu inflater for the given context.</summary>
        public MenuInflater(Context context)
        {
            _context = context;
        }

        /// <summary>Adds the items of a menu resource to the menu.</summary>
        public void Inflate(int menuRes, IMenu menu)
        {
        }
    }

    /// <summary>
    /// An invisible placeholder that is replaced by a layout when inflated.
    /// </summary>
    public sealed class ViewStub : View
    {
        /// <summary>Creates a stub for the given context.</summary>
        public ViewStub(Context context) : base(context)
        {
            Visibility = ViewStates.Gone;
        }

        /// <summary>The layout that replaces the stub.</summary>
        public int LayoutResource { get; set; }

        /// <summary>Replaces the stub in its parent by its layout and returns the new view.</summary>
        public View Inflate()
        {
            var parent = Parent as ViewGroup;
            var view = LayoutInflater.From(Context).Inflate(LayoutResource, parent, false);

            if (parent != null)
            {
                view.LayoutParameters = LayoutParameters ?? view.LayoutParameters;
                parent.ReplaceChild(this, view);
            }

            return view;
        }
    }
}
