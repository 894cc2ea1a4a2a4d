// Stands in for Mono.Android's Android.App ActivityAttribute and IntentFilterAttribute (manifest entries).
using System;
using Android.Content.PM;

namespace Android.App
{
    /// <summary>
    /// Declares an activity in the manifest.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        /// <summary>
        /// Configuration changes the activity handles itself.
        /// </summary>
        public ConfigChanges ConfigurationChanges { get; set; }

        /// <summary>
        /// The icon resource.
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// The label shown to the user.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// How the activity is launched into a task.
        /// </summary>
        public LaunchMode LaunchMode { get; set; }

        /// <summary>
        /// Whether the activity is the launcher's entry point.
        /// </summary>
        public bool MainLauncher { get; set; }

        /// <summary>
        /// The Java class name of the activity.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Whether the activity is left out of the back stack.
        /// </summary>
        public bool NoHistory { get; set; }

        /// <summary>
        /// The theme resource.
        /// </summary>
        public string Theme { get; set; }
    }

    /// <summary>
    /// Declares an intent filter of an activity in the manifest.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class IntentFilterAttribute : Attribute
    {
        /// <summary>
        /// A filter for the given actions.
        /// </summary>
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        /// <summary>
        /// The actions.
        /// </summary>
        public string[] Actions { get; }

        /// <summary>
        /// The categories.
        /// </summary>
        public string[] Categories { get; set; }

        /// <summary>
        /// The data host.
        /// </summary>
        public string DataHost { get; set; }

        /// <summary>
        /// The data MIME type.
        /// </summary>
        public string DataMimeType { get; set; }

        /// <summary>
        /// The data path pattern.
        /// </summary>
        public string DataPathPattern { get; set; }

        /// <summary>
        /// The data path prefixes.
        /// </summary>
        public string[] DataPathPrefixes { get; set; }

        /// <summary>
        /// The data scheme.
        /// </summary>
        public string DataScheme { get; set; }

        /// <summary>
        /// The data schemes.
        /// </summary>
        public string[] DataSchemes { get; set; }
    }
}
