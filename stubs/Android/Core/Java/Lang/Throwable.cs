// Stands in for Mono.Android's Java.Lang exception hierarchy (Throwable and the exceptions the app names).
namespace Java.Lang
{
    /// <summary>
    /// Root of Java exceptions; a managed exception here.
    /// </summary>
    public class Throwable : System.Exception
    {
        /// <summary>
        /// Creates an exception without a message.
        /// </summary>
        public Throwable()
        {
        }

        /// <summary>
        /// Creates an exception with a message.
        /// </summary>
        public Throwable(string message) : base(message)
        {
        }

        /// <summary>
        /// Creates an exception with a message and a cause.
        /// </summary>
        public Throwable(string message, System.Exception cause) : base(message, cause)
        {
        }
    }

    /// <summary>
    /// java.lang.Exception.
    /// </summary>
    public class Exception : Throwable
    {
        /// <summary>
        /// Creates an exception without a message.
        /// </summary>
        public Exception()
        {
        }

        /// <summary>
        /// Creates an exception with a message.
        /// </summary>
        public Exception(string message) : base(message)
        {
        }

        /// <summary>
        /// Creates an exception with a message and a cause.
        /// </summary>
        public Exception(string message, System.Exception cause) : base(message, cause)
        {
        }
    }

    /// <summary>
    /// java.lang.RuntimeException.
    /// </summary>
    public class RuntimeException : Exception
    {
        /// <summary>
        /// Creates an exception without a message.
        /// </summary>
        public RuntimeException()
        {
        }

        /// <summary>
        /// Creates an exception with a message.
        /// </summary>
        public RuntimeException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// java.lang.IllegalArgumentException.
    /// </summary>
    public class IllegalArgumentException : RuntimeException
    {
        /// <summary>
        /// Creates an exception with a message.
        /// </summary>
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// java.lang.SecurityException: an operation was not permitted.
    /// </summary>
    public class SecurityException : RuntimeException
    {
        /// <summary>
        /// Creates an exception with a message.
        /// </summary>
        public SecurityException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// java.lang.NullPointerException, thrown when a null Java object is unwrapped.
    /// </summary>
    public class NullPointerException : RuntimeException
    {
        /// <summary>
        /// Creates an exception without a message.
        /// </summary>
        public NullPointerException()
        {
        }
    }

    /// <summary>
    /// java.lang.ClassCastException, thrown when a Java object is unwrapped as the wrong type.
    /// </summary>
    public class ClassCastException : RuntimeException
    {
        /// <summary>
        /// Creates an exception with a message.
        /// </summary>
        public ClassCastException(string message) : base(message)
        {
        }
    }
}
