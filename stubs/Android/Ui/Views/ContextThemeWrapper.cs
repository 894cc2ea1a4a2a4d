// Stand-in for Android.Views.ContextThemeWrapper (Mono.Android): a context with a theme of its own.
using Android.Content;

namespace Android.Views
{
    /// <summary>
    /// A context wrapper that applies its own theme.
    /// </summary>
    public class ContextThemeWrapper : ContextWrapper
    {
        /// <summary>Creates a wrapper with no base context yet (activities get theirs when started).</summary>
        public ContextThemeWrapper() : base((Context)null)
        {
        }

        /// <summary>Creates a wrapper around a context with the given theme resource.</summary>
        public ContextThemeWrapper(Context @base, int themeResId) : base(@base)
        {
            ThemeResId = themeResId;
        }

        /// <summary>The theme resource this wrapper applies.</summary>
        internal int ThemeResId { get; }
    }
}
