// Stands in for Mono.Android's Java.Interop.ExportAttribute.
using System;

namespace Java.Interop
{
    /// <summary>
    /// Exposes a managed method to Java under a name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor, AllowMultiple = false)]
    public sealed class ExportAttribute : Attribute
    {
        /// <summary>
        /// Exports the method under its own name.
        /// </summary>
        public ExportAttribute()
        {
        }

        /// <summary>
        /// Exports the method under the given Java name.
        /// </summary>
        public ExportAttribute(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The Java name.
        /// </summary>
        public string Name { get; }
    }
}
