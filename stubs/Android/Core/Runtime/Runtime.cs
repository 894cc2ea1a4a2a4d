// Stands in for Mono.Android's Android.Runtime namespace (IJavaObject and the binding attributes).
using System;

namespace Android.Runtime
{
    /// <summary>
    /// An object that has a peer on the Java side; every host class implements it.
    /// </summary>
    public interface IJavaObject : IDisposable
    {
        /// <summary>
        /// The handle of the Java peer (always zero in the stand-in).
        /// </summary>
        IntPtr Handle { get; }
    }

    /// <summary>
    /// Gives a managed type or member the Java name it is registered under.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property
        | AttributeTargets.Constructor | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        /// <summary>
        /// Registers the type or member under the given Java name.
        /// </summary>
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The Java name.
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// Keeps a type or member from being removed by the linker.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a parameter or return value whose Java int was bound as an enum.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
