// Stand-in for Android.Text.Method and Android.Text.Style (Mono.Android): the app only imports these namespaces.
namespace Android.Text.Method
{
    /// <summary>Makes the namespace exist.</summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Text.Style
{
    /// <summary>Makes the namespace exist.</summary>
    internal static class NamespaceMarker
    {
    }
}
