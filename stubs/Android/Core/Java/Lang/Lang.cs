// Stands in for Mono.Android's Java.Lang Class, JavaSystem, IRunnable and Runnable.
using System;
using System.Reflection;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>
    /// A Java class, as far as its name goes.
    /// </summary>
    public class Class : Object
    {
        private Class(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The Java class name (dotted).
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The Java class of a managed type: its [Register] or [Activity(Name)] name, else namespace-lowercased name.
        /// </summary>
        public static Class FromType(Type type)
        {
            string name = type.GetCustomAttribute<RegisterAttribute>(false)?.Name
                ?? type.GetCustomAttribute<Android.App.ActivityAttribute>(false)?.Name;
            if (string.IsNullOrEmpty(name))
            {
                name = (type.Namespace ?? string.Empty).ToLowerInvariant() + "." + type.Name;
            }

            return new Class(name.Replace('/', '.'));
        }
    }

    /// <summary>
    /// java.lang.System.
    /// </summary>
    public static class JavaSystem
    {
        /// <summary>
        /// Ends the process with the given status.
        /// </summary>
        public static void Exit(int status)
        {
            System.Environment.Exit(status);
        }
    }

    /// <summary>
    /// Something that can be run.
    /// </summary>
    public interface IRunnable : IJavaObject
    {
        /// <summary>
        /// Runs it.
        /// </summary>
        void Run();
    }

    /// <summary>
    /// A runnable that calls a managed action.
    /// </summary>
    public class Runnable : Object, IRunnable
    {
        private readonly Action _action;

        /// <summary>
        /// Wraps an action.
        /// </summary>
        public Runnable(Action action)
        {
            _action = action;
        }

        /// <summary>
        /// Calls the action.
        /// </summary>
        public virtual void Run()
        {
            _action?.Invoke();
        }
    }
}
