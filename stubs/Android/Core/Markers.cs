// Stands in for Mono.Android namespaces that src/ imports but takes nothing from.
namespace Android.App.Admin
{
    /// <summary>
    /// Mono.Android has no such class; this empty internal class only makes the namespace exist, so
    /// it offers none of the real namespace's types.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Android.App.Backup
{
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Media
{
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Media.Session
{
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Speech.Tts
{
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Hardware
{
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Hardware.Camera2
{
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Transitions
{
    internal static class NamespaceMarker
    {
    }
}
