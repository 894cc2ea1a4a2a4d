// Stands in for Mono.Android's Java.Util namespaces: AtomicBoolean, and markers for namespaces src/ only imports.
namespace Java.Util
{
    internal static class NamespaceMarker
    {
    }
}

namespace Java.Util.Logging
{
    internal static class NamespaceMarker
    {
    }
}

namespace Java.Security
{
    internal static class NamespaceMarker
    {
    }
}

namespace Java.Security.Cert
{
    internal static class NamespaceMarker
    {
    }
}

namespace Java.Util.Concurrent.Atomic
{
    /// <summary>
    /// A bool that is read and written atomically.
    /// </summary>
    public class AtomicBoolean : Java.Lang.Object
    {
        private volatile bool _value;

        /// <summary>
        /// Creates it with an initial value.
        /// </summary>
        public AtomicBoolean(bool initialValue)
        {
            _value = initialValue;
        }

        /// <summary>
        /// The current value.
        /// </summary>
        public bool Get()
        {
            return _value;
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        public void Set(bool newValue)
        {
            _value = newValue;
        }
    }
}
