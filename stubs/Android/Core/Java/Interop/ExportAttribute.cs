// Stands in for Mono.Android's Java.Interop.ExportAttribute.
using System;

namespace Java.Interop
{
    /// <summary>
    /// Exposes a managed method to Java under its own name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor, AllowMultiple = false)]
    public sealed class ExportAttribute : Attribute
    {
    }
}
