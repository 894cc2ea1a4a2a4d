// Stands in for Mono.Android's Android.Content.Intent, ComponentName and ActivityFlags.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Content
{
    /// <summary>
    /// Flags of an intent that starts an activity.
    /// </summary>
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        ResetTaskIfNeeded = 0x200000,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
        ClearTask = 0x8000
    }

    /// <summary>
    /// The identity of a component: its package and class.
    /// </summary>
    public class ComponentName : Java.Lang.Object
    {
        /// <summary>
        /// A component of a package.
        /// </summary>
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        /// <summary>
        /// The package name.
        /// </summary>
        public string PackageName { get; }

        /// <summary>
        /// The class name.
        /// </summary>
        public string ClassName { get; }

        /// <summary>
        /// package/class.
        /// </summary>
        public override string ToString()
        {
            return "ComponentInfo{" + PackageName + "/" + ClassName + "}";
        }
    }

    /// <summary>
    /// A description of an operation to perform: action, data, type, categories, component and extras.
    /// </summary>
    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        private readonly List<string> _categories = new List<string>();
        private Bundle _extras;

        /// <summary>
        /// An empty intent.
        /// </summary>
        public Intent()
        {
        }

        /// <summary>
        /// An intent with an action.
        /// </summary>
        public Intent(string action)
        {
            Action = action;
        }

        /// <summary>
        /// An intent with an action and data.
        /// </summary>
        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>
        /// An explicit intent for one of the app's own classes.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
            Component = new ComponentName(packageContext?.PackageName ?? StandInDevice.PackageName, Java.Lang.Class.FromType(type).Name);
        }

        /// <summary>
        /// The action, or null.
        /// </summary>
        public string Action { get; private set; }

        /// <summary>
        /// The data URI, or null.
        /// </summary>
        public Android.Net.Uri Data { get; private set; }

        /// <summary>
        /// The data URI as text, or null.
        /// </summary>
        public string DataString => Data?.ToString();

        /// <summary>
        /// The explicit MIME type, or null.
        /// </summary>
        public string Type { get; private set; }

        /// <summary>
        /// The flags.
        /// </summary>
        public ActivityFlags Flags { get; private set; }

        /// <summary>
        /// The categories.
        /// </summary>
        public ICollection<string> Categories => _categories.Count == 0 ? null : _categories.ToList();

        /// <summary>
        /// The explicit component, or null.
        /// </summary>
        public ComponentName Component { get; private set; }

        /// <summary>
        /// A copy of the extras, or null when there are none.
        /// </summary>
        public Bundle Extras
        {
            get
            {
                if (_extras == null)
                {
                    return null;
                }

                var copy = new Bundle();
                copy.PutAllValues(_extras);
                return copy;
            }
        }

        /// <summary>
        /// The managed type an explicit intent names (for the host's activity driver).
        /// </summary>
        internal Type ComponentType { get; private set; }

        /// <summary>
        /// An intent that asks the user to choose the app for <paramref name="target"/>.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title)
        {
            var intent = new Intent("android.intent.action.CHOOSER");
            intent.PutExtra("android.intent.extra.INTENT", target);
            if (title != null)
            {
                intent.PutExtra("android.intent.extra.TITLE", title);
            }

            return intent;
        }

        /// <summary>
        /// Adds a category.
        /// </summary>
        public Intent AddCategory(string category)
        {
            if (!_categories.Contains(category))
            {
                _categories.Add(category);
            }

            return this;
        }

        /// <summary>
        /// Adds flags.
        /// </summary>
        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        /// <summary>
        /// Replaces the flags.
        /// </summary>
        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        /// <summary>
        /// Sets the action.
        /// </summary>
        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        /// <summary>
        /// Names the component explicitly.
        /// </summary>
        public Intent SetClassName(string packageName, string className)
        {
            Component = new ComponentName(packageName, className);
            ComponentType = null;
            return this;
        }

        /// <summary>
        /// Sets the data and the MIME type together.
        /// </summary>
        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        /// <summary>
        /// Sets the MIME type (and clears the data, as Android does).
        /// </summary>
        public Intent SetType(string type)
        {
            Data = null;
            Type = type;
            return this;
        }

        /// <summary>
        /// Adds a parcelable extra.
        /// </summary>
        public Intent PutExtra(string name, IParcelable value)
        {
            return Put(name, value);
        }

        /// <summary>
        /// Adds a parcelable array extra.
        /// </summary>
        public Intent PutExtra(string name, IParcelable[] value)
        {
            return Put(name, value);
        }

        /// <summary>
        /// Adds a bool extra.
        /// </summary>
        public Intent PutExtra(string name, bool value)
        {
            return Put(name, value);
        }

        /// <summary>
        /// Adds a double extra.
        /// </summary>
        public Intent PutExtra(string name, double value)
        {
            return Put(name, value);
        }

        /// <summary>
        /// Adds an int extra.
        /// </summary>
        public Intent PutExtra(string name, int value)
        {
            return Put(name, value);
        }

        /// <summary>
        /// Adds a long extra.
        /// </summary>
        public Intent PutExtra(string name, long value)
        {
            return Put(name, value);
        }

        /// <summary>
        /// Adds a string extra.
        /// </summary>
        public Intent PutExtra(string name, string value)
        {
            return Put(name, value);
        }

        /// <summary>
        /// Adds a string array extra.
        /// </summary>
        public Intent PutExtra(string name, string[] value)
        {
            return Put(name, value);
        }

        /// <summary>
        /// An int extra, or <paramref name="defaultValue"/>.
        /// </summary>
        public int GetIntExtra(string name, int defaultValue)
        {
            return _extras?.GetValue(name) is int value ? value : defaultValue;
        }

        /// <summary>
        /// A long extra, or <paramref name="defaultValue"/>.
        /// </summary>
        public long GetLongExtra(string name, long defaultValue)
        {
            return _extras?.GetValue(name) is long value ? value : defaultValue;
        }

        /// <summary>
        /// A string extra, or null.
        /// </summary>
        public string GetStringExtra(string name)
        {
            return _extras?.GetValue(name) as string;
        }

        /// <summary>
        /// A readable summary: action, data, type, component, flags and extras.
        /// </summary>
        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null)
            {
                parts.Add("act=" + Action);
            }

            if (_categories.Count > 0)
            {
                parts.Add("cat=[" + string.Join(",", _categories) + "]");
            }

            if (Data != null)
            {
                parts.Add("dat=" + Data);
            }

            if (Type != null)
            {
                parts.Add("typ=" + Type);
            }

            if (Flags != 0)
            {
                parts.Add("flg=0x" + ((int)Flags).ToString("x"));
            }

            if (Component != null)
            {
                parts.Add("cmp=" + Component.PackageName + "/" + Component.ClassName);
            }

            if (_extras != null)
            {
                parts.Add("(has extras)");
            }

            return "Intent { " + string.Join(" ", parts) + " }";
        }

        private Intent Put(string name, object value)
        {
            (_extras ??= new Bundle()).PutValue(name, value);
            return this;
        }
    }
}
