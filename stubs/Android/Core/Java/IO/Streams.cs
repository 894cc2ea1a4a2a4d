// Stands in for Mono.Android's Java.IO output streams and IO exceptions.
using System.IO;

namespace Java.IO
{
    /// <summary>
    /// java.io.IOException.
    /// </summary>
    public class IOException : Java.Lang.Exception
    {
        /// <summary>
        /// Creates an exception with a message.
        /// </summary>
        public IOException(string message) : base(message)
        {
        }

        /// <summary>
        /// Creates an exception with a message and a cause.
        /// </summary>
        public IOException(string message, System.Exception cause) : base(message, cause)
        {
        }
    }

    /// <summary>
    /// java.io.FileNotFoundException.
    /// </summary>
    public class FileNotFoundException : IOException
    {
        /// <summary>
        /// Creates an exception with a message.
        /// </summary>
        public FileNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A byte sink, writing to a managed stream.
    /// </summary>
    public abstract class OutputStream : Java.Lang.Object
    {
        private Stream _target;

        /// <summary>
        /// A stream writing to the given managed stream.
        /// </summary>
        protected OutputStream(Stream target)
        {
            _target = target;
        }

        /// <summary>
        /// Writes <paramref name="length"/> bytes from <paramref name="buffer"/> starting at <paramref name="offset"/>.
        /// </summary>
        public virtual void Write(byte[] buffer, int offset, int length)
        {
            Target.Write(buffer, offset, length);
        }

        /// <summary>
        /// Writes out any buffered bytes.
        /// </summary>
        public virtual void Flush()
        {
            Target.Flush();
        }

        /// <summary>
        /// Closes the stream and what it writes to.
        /// </summary>
        public virtual void Close()
        {
            if (_target != null)
            {
                _target.Flush();
                _target.Dispose();
                _target = null;
            }
        }

        /// <summary>
        /// Closes the stream.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }

            base.Dispose(disposing);
        }

        private Stream Target => _target ?? throw new IOException("Stream closed");
    }

    /// <summary>
    /// An output stream that passes its bytes on to another stream.
    /// </summary>
    public class FilterOutputStream : OutputStream
    {
        /// <summary>
        /// A stream writing to <paramref name="target"/>.
        /// </summary>
        public FilterOutputStream(Stream target) : base(target)
        {
        }
    }

    /// <summary>
    /// An output stream for Java primitive data; the app writes raw bytes with it.
    /// </summary>
    public class DataOutputStream : FilterOutputStream, System.IDisposable
    {
        /// <summary>
        /// A stream writing to <paramref name="target"/>.
        /// </summary>
        public DataOutputStream(Stream target) : base(target)
        {
        }
    }

    /// <summary>
    /// An output stream writing a file (created or truncated).
    /// </summary>
    public class FileOutputStream : OutputStream
    {
        /// <summary>
        /// Opens the file for writing.
        /// </summary>
        public FileOutputStream(File file) : base(Open(file))
        {
        }

        private static Stream Open(File file)
        {
            try
            {
                return new FileStream(file.AbsolutePath, FileMode.Create, FileAccess.Write);
            }
            catch (System.Exception exception) when (exception is System.IO.IOException || exception is System.UnauthorizedAccessException)
            {
                throw new FileNotFoundException(file.AbsolutePath + ": " + exception.Message);
            }
        }
    }
}
