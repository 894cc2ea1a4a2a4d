// Stand-in for Android.Views.LayoutInflater (Mono.Android): turns layout resources into views.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    /// <summary>
    /// Builds the view tree of a layout resource from its XML file.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        /// <summary>Namespaces searched for a tag without a dot, as Android's inflater does.</summary>
        private static readonly string[] _frameworkNamespaces = { "Android.Widget", "Android.Views", "Android.Webkit" };

        private static readonly Dictionary<string, XDocument> _documents = new Dictionary<string, XDocument>();
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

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
            var element = Load(resource);
            var fragment = element.Name.LocalName == "fragment";
            var view = fragment ? InflateFragment(element, root) : CreateView(element, root);

            if (root != null)
            {
                view.LayoutParameters = MakeLayoutParams(root, element);
            }

            if (!fragment)
            {
                InflateChildren(element, view as ViewGroup);
            }

            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }

            return view;
        }

        /// <summary>The root element of the layout resource's XML file.</summary>
        private static XElement Load(int resource)
        {
            var path = ResourceTable.GetTypeName(resource) == "layout" ? ResourceTable.FindFile(resource) : null;

            if (path == null)
            {
                throw new Resources.NotFoundException("Resource ID #0x" + resource.ToString("x", CultureInfo.InvariantCulture) + " is not a layout");
            }

            lock (_documents)
            {
                if (!_documents.TryGetValue(path, out var document))
                {
                    document = XDocument.Load(path);
                    _documents[path] = document;
                }

                return document.Root;
            }
        }

        /// <summary>Inflates the child elements of <paramref name="element"/> into <paramref name="parent"/>.</summary>
        private void InflateChildren(XElement element, ViewGroup parent)
        {
            foreach (var child in element.Elements())
            {
                if (parent == null)
                {
                    throw new Java.Lang.RuntimeException("<" + element.Name.LocalName + "> is not a ViewGroup and cannot hold <" + child.Name.LocalName + ">");
                }

                var view = CreateView(child, parent);
                view.LayoutParameters = MakeLayoutParams(parent, child);
                InflateChildren(child, view as ViewGroup);
                parent.AddView(view);
            }
        }

        /// <summary>
        /// Creates the fragment of a &lt;fragment class="…"&gt; tag (by C# name or registered Java name) and adds it to the activity's
        /// fragment manager with the tag's id; its view stands in the tag's place.
        /// </summary>
        private View InflateFragment(XElement element, ViewGroup parent)
        {
            var className = (string)element.Attribute("class");
            var type = FindType(className);

            if (type == null || !typeof(Android.Support.V4.App.Fragment).IsAssignableFrom(type))
            {
                throw new Java.Lang.RuntimeException("Error inflating class fragment: no fragment class " + className);
            }

            var activity = FindActivity(Context) as Android.Support.V4.App.FragmentActivity;

            if (activity == null)
            {
                throw new Java.Lang.RuntimeException("Error inflating class fragment: the context is not a FragmentActivity");
            }

            var id = ResourceTable.Resolve(LayoutAttributeSet.Get(element, "id"));
            var tag = LayoutAttributeSet.Get(element, "tag");
            var fragment = (Android.Support.V4.App.Fragment)Construct(type, null);
            var view = activity.SupportFragmentManager.AddFromLayout(fragment, id, tag, parent);

            if (view == null)
            {
                throw new Java.Lang.RuntimeException("Fragment " + className + " did not create a view.");
            }

            if (id != 0)
            {
                view.Id = id;
            }

            return view;
        }

        /// <summary>Creates the view of one element, with the element's attributes applied.</summary>
        private View CreateView(XElement element, ViewGroup parent)
        {
            var name = element.Name.LocalName;
            var type = FindType(name);

            if (type == null || !typeof(View).IsAssignableFrom(type))
            {
                throw new Java.Lang.RuntimeException("Error inflating class " + name + ": no such view class");
            }

            var attributes = new LayoutAttributeSet(element);
            var view = (View)Construct(type, attributes);

            if (!attributes.Applied)
            {
                attributes.ApplyTo(view);
            }

            return view;
        }

        /// <summary>
        /// Creates an instance through its (Context, IAttributeSet) constructor, else its (Context) one, else its parameterless one;
        /// internal classes and constructors too.
        /// </summary>
        private object Construct(Type type, IAttributeSet attributes)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

            try
            {
                var constructor = type.GetConstructor(flags, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);

                if (constructor != null)
                {
                    return constructor.Invoke(new object[] { Context, attributes });
                }

                constructor = type.GetConstructor(flags, null, new[] { typeof(Context) }, null);

                if (constructor != null)
                {
                    return constructor.Invoke(new object[] { Context });
                }

                constructor = type.GetConstructor(flags, null, Type.EmptyTypes, null);

                if (constructor != null)
                {
                    return constructor.Invoke(null);
                }
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }

            throw new Java.Lang.RuntimeException("Error inflating class " + type.FullName + ": no usable constructor");
        }

        /// <summary>
        /// The class of a tag: a framework name ("TextView"), a Java name of a library view ("android.support.v7.widget.RecyclerView"),
        /// a full C# name of one of the app's classes, or a Java name an app class registers.
        /// </summary>
        private static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            lock (_types)
            {
                if (_types.TryGetValue(name, out var known))
                {
                    return known;
                }

                var standIn = typeof(View).Assembly;
                var app = ResourceTable.App;
                Type type = null;

                if (name.IndexOf('.') < 0)
                {
                    type = _frameworkNamespaces.Select(space => standIn.GetType(space + "." + name)).FirstOrDefault(t => t != null);
                }
                else
                {
                    type = app?.GetType(name) ?? standIn.GetType(name);

                    if (type == null)
                    {
                        // Java package names map to C# namespaces by capitalising each part: android.support.v7.widget → Android.Support.V7.Widget.
                        var parts = name.Split('.');
                        var csharp = string.Join(".", parts.Select(part => char.ToUpperInvariant(part[0]) + part.Substring(1)));
                        type = standIn.GetType(csharp) ?? app?.GetType(csharp);
                    }

                    if (type == null && app != null)
                    {
                        type = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<Android.Runtime.RegisterAttribute>(false)?.Name == name);
                    }
                }

                _types[name] = type;
                return type;
            }
        }

        /// <summary>The activity behind a context, through its wrappers, or null.</summary>
        private static Android.App.Activity FindActivity(Context context)
        {
            while (context != null)
            {
                if (context is Android.App.Activity activity)
                {
                    return activity;
                }

                context = (context as ContextWrapper)?.BaseContext;
            }

            return null;
        }

        /// <summary>The parent's kind of layout parameters, sized and weighted from the element's layout_ attributes.</summary>
        private static ViewGroup.LayoutParams MakeLayoutParams(ViewGroup parent, XElement element)
        {
            var parameters = parent.CreateLayoutParams();
            parameters.Width = LayoutAttributeSet.ParseSize(LayoutAttributeSet.Get(element, "layout_width"));
            parameters.Height = LayoutAttributeSet.ParseSize(LayoutAttributeSet.Get(element, "layout_height"));

            if (parameters is ViewGroup.MarginLayoutParams margins)
            {
                var all = LayoutAttributeSet.ParseDimension(LayoutAttributeSet.Get(element, "layout_margin"));
                margins.SetMargins(all, all, all, all);
            }

            if (parameters is LinearLayout.LayoutParams linear)
            {
                var weight = LayoutAttributeSet.Get(element, "layout_weight");

                if (weight != null)
                {
                    linear.Weight = float.Parse(weight, CultureInfo.InvariantCulture);
                }
            }

            return parameters;
        }
    }

    /// <summary>
    /// The attributes of one element of a layout, as handed to a view's constructor; the View constructor applies the
    /// ones the stand-in keeps (id, text, visibility, enabled, background, a ViewStub's layout).
    /// </summary>
    internal sealed class LayoutAttributeSet : Java.Lang.Object, IAttributeSet
    {
        /// <summary>The Android attribute namespace.</summary>
        private static readonly XNamespace _android = "http://schemas.android.com/apk/res/android";

        /// <summary>Creates the attributes of <paramref name="element"/>.</summary>
        public LayoutAttributeSet(XElement element)
        {
            Element = element;
        }

        /// <summary>The layout element.</summary>
        public XElement Element { get; }

        /// <summary>Whether the attributes have been applied to a view.</summary>
        public bool Applied { get; private set; }

        /// <summary>The value of the android: attribute <paramref name="name"/>, or null.</summary>
        public string this[string name] => Get(Element, name);

        /// <summary>The value of the android: attribute <paramref name="name"/> of <paramref name="element"/>, or null.</summary>
        public static string Get(XElement element, string name)
        {
            return (string)element.Attribute(_android + name);
        }

        /// <summary>Sets the view's state from the attributes the stand-in keeps.</summary>
        public void ApplyTo(View view)
        {
            Applied = true;

            var id = ResourceTable.Resolve(this["id"]);

            if (id != 0)
            {
                view.Id = id;
            }

            if (this["visibility"] != null)
            {
                view.Visibility = ParseVisibility(this["visibility"]);
            }

            if (this["enabled"] != null)
            {
                view.Enabled = ParseBool(this["enabled"]);
            }

            if (this["background"] != null)
            {
                var background = this["background"];
                var drawable = ResourceTable.Resolve(background);
                var type = ResourceTable.GetTypeName(drawable);
                view.Background = type == "drawable" || type == "color" || type == "mipmap" ? Resources.Device.GetDrawable(drawable) : null;
            }

            if (view is TextView textView && this["text"] != null)
            {
                textView.Text = Resources.ResolveText(this["text"], "string");
            }

            if (view is ViewStub stub && this["layout"] != null)
            {
                stub.LayoutResource = ResourceTable.Resolve(this["layout"]);
            }
        }

        /// <summary>Reads "visible", "invisible" or "gone".</summary>
        public static ViewStates ParseVisibility(string value)
        {
            switch (value)
            {
                case "invisible":
                    return ViewStates.Invisible;
                case "gone":
                    return ViewStates.Gone;
                default:
                    return ViewStates.Visible;
            }
        }

        /// <summary>Reads a size: match_parent, wrap_content or a dimension; wrap_content when missing.</summary>
        public static int ParseSize(string value)
        {
            switch (value)
            {
                case null:
                case "wrap_content":
                    return ViewGroup.LayoutParams.WrapContent;
                case "match_parent":
                    return ViewGroup.LayoutParams.MatchParent;
                default:
                    return ParseDimension(value);
            }
        }

        /// <summary>Reads a dimension ("16dp", "12sp") in pixels of the stand-in screen; 0 when missing.</summary>
        public static int ParseDimension(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }

            var number = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            var amount = float.Parse(number, CultureInfo.InvariantCulture);
            var density = DisplayMetrics.ForDevice().Density;
            return (int)Math.Round(amount * density);
        }

        private static bool ParseBool(string value)
        {
            return string.Equals(Resources.ResolveText(value, "bool"), "true", StringComparison.OrdinalIgnoreCase);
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

        /// <summary>Creates a stub for the given context with attributes from a layout.</summary>
        public ViewStub(Context context, IAttributeSet attrs) : base(context, attrs)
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
