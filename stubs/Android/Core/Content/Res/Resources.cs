// Stands in for Mono.Android's Android.Content.Res: Resources, AssetManager, ColorStateList and TypedArray.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Content.Res
{
    /// <summary>
    /// The app's resources: values read from the values/*.xml beside the program, through <see cref="ResourceTable"/>.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        /// <summary>
        /// The resources of the stand-in app.
        /// </summary>
        internal static readonly Resources Device = new Resources();

        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        /// <summary>The item ids of each drawable id's &lt;transition&gt; file, or null for a drawable that is not one.</summary>
        private static readonly Dictionary<int, int[]> _transitionItems = new Dictionary<int, int[]>();

        private Resources()
        {
            DeviceTheme = new Theme();
        }

        /// <summary>
        /// The screen's metrics.
        /// </summary>
        public DisplayMetrics DisplayMetrics => DisplayMetrics.ForDevice();

        /// <summary>
        /// The default theme.
        /// </summary>
        internal Theme DeviceTheme { get; }

        /// <summary>
        /// A colour resource.
        /// </summary>
        public Color GetColor(int id)
        {
            return Color.ParseColor(ValueText(id, "color"));
        }

        /// <summary>
        /// A colour resource for a theme.
        /// </summary>
        public Color GetColor(int id, Theme theme)
        {
            return GetColor(id);
        }

        /// <summary>
        /// A colour state list resource: a plain colour's list holds that colour for every state.
        /// </summary>
        public ColorStateList GetColorStateList(int id)
        {
            return ColorStateList.ValueOf(GetColor(id));
        }

        /// <summary>
        /// A drawable resource: a colour drawable for a colour, else a plain drawable standing for the resource.
        /// </summary>
        public Drawable GetDrawable(int id)
        {
            var type = ResourceTable.GetTypeName(id);

            if (type == "color")
            {
                return new ColorDrawable(GetColor(id));
            }

            if (type != "drawable" && type != "mipmap")
            {
                throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            }

            // A <transition> drawable cross-fades between its items.
            var items = TransitionItems(id);

            if (items != null)
            {
                return new TransitionDrawable(items.Select(GetDrawable).ToArray());
            }

            return new ResourceDrawable(id);
        }

        /// <summary>
        /// A bool resource.
        /// </summary>
        public bool GetBoolean(int id)
        {
            return string.Equals(ValueText(id, "bool"), "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A string resource.
        /// </summary>
        public string GetString(int id)
        {
            return ValueText(id, "string");
        }

        /// <summary>
        /// A string array resource.
        /// </summary>
        public string[] GetStringArray(int id)
        {
            var element = Find(id, "array");
            return element.Elements("item").Select(item => ResolveText(item.Value, "string")).ToArray();
        }

        /// <summary>
        /// The text of a value written in resource XML: a reference ("@string/x") is followed; a literal is unescaped as aapt does.
        /// </summary>
        internal static string ResolveText(string value, string type)
        {
            if (value == null)
            {
                return null;
            }

            var trimmed = value.Trim();

            if (trimmed.StartsWith("@", StringComparison.Ordinal) && trimmed.Contains('/'))
            {
                var id = ResourceTable.Resolve(trimmed);

                if (id == 0)
                {
                    throw new NotFoundException("Unknown resource reference " + trimmed);
                }

                return Device.ValueText(id, ResourceTable.GetTypeName(id));
            }

            return Unescape(value);
        }

        /// <summary>The item ids of the drawable's &lt;transition&gt; file, or null when it is not one; each file is read once.</summary>
        private static int[] TransitionItems(int id)
        {
            lock (_transitionItems)
            {
                if (_transitionItems.TryGetValue(id, out var known))
                {
                    return known;
                }
            }

            int[] items = null;
            var file = ResourceTable.FindFile(id);

            if (file != null && file.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
            {
                var root = XDocument.Load(file).Root;

                if (root?.Name.LocalName == "transition")
                {
                    items = root.Elements("item").Select(item => ResourceTable.Resolve((string)item.Attribute(AndroidNs + "drawable"))).ToArray();
                }
            }

            lock (_transitionItems)
            {
                _transitionItems[id] = items;
            }

            return items;
        }

        /// <summary>The text of the value resource <paramref name="id"/>, which must be of type <paramref name="type"/>.</summary>
        private string ValueText(int id, string type)
        {
            return ResolveText(Find(id, type).Value, type);
        }

        private static XElement Find(int id, string type)
        {
            var element = ResourceTable.GetTypeName(id) == type ? ResourceTable.FindValue(id) : null;

            if (element == null)
            {
                throw new NotFoundException("Resource ID #0x" + id.ToString("x") + (type == null ? string.Empty : " (" + type + ")"));
            }

            return element;
        }

        /// <summary>Collapses white space outside quotes and resolves backslash escapes, as aapt does with string values.</summary>
        private static string Unescape(string value)
        {
            var text = new StringBuilder();
            var quoted = false;
            var space = false;

            for (var i = 0; i < value.Length; i++)
            {
                var c = value[i];

                if (c == '\\' && i + 1 < value.Length)
                {
                    var next = value[++i];

                    switch (next)
                    {
                        case 'n':
                            text.Append('\n');
                            break;
                        case 't':
                            text.Append('\t');
                            break;
                        case 'u':
                            if (i + 4 < value.Length && int.TryParse(value.Substring(i + 1, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var code))
                            {
                                text.Append((char)code);
                                i += 4;
                            }

                            break;
                        default:
                            text.Append(next);
                            break;
                    }

                    space = false;
                }
                else if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (!quoted && char.IsWhiteSpace(c))
                {
                    if (!space)
                    {
                        text.Append(' ');
                        space = true;
                    }
                }
                else
                {
                    text.Append(c);
                    space = false;
                }
            }

            return value.Trim().StartsWith("\"", StringComparison.Ordinal) ? text.ToString() : text.ToString().Trim();
        }

        /// <summary>
        /// A set of style values.
        /// </summary>
        public sealed class Theme : Java.Lang.Object
        {
            internal Theme()
            {
            }
        }

        /// <summary>
        /// Thrown when a resource id is not found.
        /// </summary>
        public class NotFoundException : Java.Lang.RuntimeException
        {
            /// <summary>Creates the exception with a message.</summary>
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }

    /// <summary>
    /// A drawable loaded from a drawable resource: it stands for the resource and draws nothing.
    /// </summary>
    internal sealed class ResourceDrawable : Drawable
    {
        /// <summary>Creates the drawable of resource <paramref name="id"/>.</summary>
        public ResourceDrawable(int id)
        {
            ResourceId = id;
        }

        /// <summary>The drawable resource it was loaded from.</summary>
        public int ResourceId { get; }
    }

    /// <summary>
    /// Access to the app's asset files.
    /// </summary>
    public sealed class AssetManager : Java.Lang.Object
    {
        /// <summary>
        /// The assets of the stand-in app.
        /// </summary>
        internal static readonly AssetManager Device = new AssetManager();

        private AssetManager()
        {
        }
    }

    /// <summary>
    /// Colours for view states.
    /// </summary>
    public class ColorStateList : Java.Lang.Object
    {
        internal ColorStateList()
        {
        }

        /// <summary>
        /// A list with one colour for every state.
        /// </summary>
        public static ColorStateList ValueOf(Color color)
        {
            return new ColorStateList();
        }
    }

    /// <summary>
    /// Values of styled attributes.
    /// </summary>
    public class TypedArray : Java.Lang.Object
    {
        internal TypedArray()
        {
        }

        /// <summary>
        /// The drawable at an index, or null.
        /// </summary>
        public Drawable GetDrawable(int index)
        {
            return null;
        }

        /// <summary>
        /// Gives the array back for reuse.
        /// </summary>
        public void Recycle()
        {
        }
    }
}
