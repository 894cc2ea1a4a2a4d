// Stands in for Mono.Android's Java.IO.File, mapped onto System.IO paths of the host machine.
using System;
using System.IO;
using System.Linq;

namespace Java.IO
{
    /// <summary>
    /// A path on the device's file system (real paths under the device folder).
    /// </summary>
    public class File : Java.Lang.Object
    {
        /// <summary>
        /// The name separator.
        /// </summary>
        public static readonly string Separator = "/";

        private readonly string _path;

        /// <summary>
        /// A file for a path.
        /// </summary>
        public File(string pathname)
        {
            if (pathname == null)
            {
                throw new Java.Lang.NullPointerException();
            }

            _path = Normalize(pathname);
        }

        /// <summary>
        /// A file for a child name under a parent directory.
        /// </summary>
        public File(File parent, string child) : this(parent == null ? child : Join(parent._path, child))
        {
        }

        /// <summary>
        /// A file for a child name under a parent path.
        /// </summary>
        public File(string parent, string child) : this(parent == null ? child : Join(Normalize(parent), child))
        {
        }

        /// <summary>
        /// The path as given (normalized).
        /// </summary>
        public string Path => _path;

        /// <summary>
        /// The last name of the path.
        /// </summary>
        public string Name
        {
            get
            {
                int index = _path.LastIndexOf('/');
                return index < 0 ? _path : _path.Substring(index + 1);
            }
        }

        /// <summary>
        /// The absolute path.
        /// </summary>
        public string AbsolutePath => System.IO.Path.IsPathRooted(_path) ? _path : Normalize(System.IO.Path.GetFullPath(_path));

        /// <summary>
        /// The absolute path with "." and ".." and links resolved.
        /// </summary>
        public string CanonicalPath
        {
            get
            {
                string full = Normalize(System.IO.Path.GetFullPath(AbsolutePath));
                FileSystemInfo info = Directory.Exists(full) ? new DirectoryInfo(full) : new FileInfo(full);
                FileSystemInfo target = info.Exists ? info.ResolveLinkTarget(true) : null;
                return target != null ? Normalize(target.FullName) : full;
            }
        }

        /// <summary>
        /// The parent directory, or null at the top.
        /// </summary>
        public File ParentFile
        {
            get
            {
                int index = _path.LastIndexOf('/');
                if (index < 0 || _path == "/")
                {
                    return null;
                }

                return new File(index == 0 ? "/" : _path.Substring(0, index));
            }
        }

        /// <summary>
        /// Whether the path is an existing directory.
        /// </summary>
        public bool IsDirectory => Directory.Exists(AbsolutePath);

        /// <summary>
        /// Whether the path is an existing file.
        /// </summary>
        public bool IsFile => System.IO.File.Exists(AbsolutePath);

        /// <summary>
        /// Whether the path exists.
        /// </summary>
        public bool Exists()
        {
            return IsFile || IsDirectory;
        }

        /// <summary>
        /// The size of the file in bytes (0 when it is not a file).
        /// </summary>
        public long Length()
        {
            return IsFile ? new FileInfo(AbsolutePath).Length : 0;
        }

        /// <summary>
        /// The entries of the directory, or null when it is not one.
        /// </summary>
        public File[] ListFiles()
        {
            if (!IsDirectory)
            {
                return null;
            }

            try
            {
                return Directory.EnumerateFileSystemEntries(AbsolutePath).Select(i => new File(i)).ToArray();
            }
            catch (System.IO.IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }

        /// <summary>
        /// Deletes the file or empty directory.
        /// </summary>
        public bool Delete()
        {
            try
            {
                if (IsFile)
                {
                    System.IO.File.Delete(AbsolutePath);
                    return true;
                }

                if (IsDirectory && !Directory.EnumerateFileSystemEntries(AbsolutePath).Any())
                {
                    Directory.Delete(AbsolutePath);
                    return true;
                }
            }
            catch (System.IO.IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }

            return false;
        }

        /// <summary>
        /// Creates the directory when its parent exists.
        /// </summary>
        public bool Mkdir()
        {
            if (Exists() || ParentFile == null || !ParentFile.IsDirectory)
            {
                return false;
            }

            return TryCreateDirectory();
        }

        /// <summary>
        /// Creates the directory and any missing parents.
        /// </summary>
        public bool Mkdirs()
        {
            return !Exists() && TryCreateDirectory();
        }

        /// <summary>
        /// Creates a new empty file with a unique name in a directory.
        /// </summary>
        public static File CreateTempFile(string prefix, string suffix, File directory)
        {
            if (prefix == null || prefix.Length < 3)
            {
                throw new Java.Lang.IllegalArgumentException("Prefix string too short");
            }

            string folder = directory?.AbsolutePath ?? System.IO.Path.GetTempPath();
            Directory.CreateDirectory(folder);
            while (true)
            {
                string candidate = Join(Normalize(folder), prefix + Random.Shared.NextInt64(0, long.MaxValue) + (suffix ?? ".tmp"));
                try
                {
                    using (new FileStream(candidate, FileMode.CreateNew))
                    {
                    }

                    return new File(candidate);
                }
                catch (System.IO.IOException) when (System.IO.File.Exists(candidate))
                {
                }
            }
        }

        /// <summary>
        /// The path.
        /// </summary>
        public override string ToString()
        {
            return _path;
        }

        /// <summary>
        /// Equal when the paths are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is File other && other._path == _path;
        }

        /// <summary>
        /// Hash of the path.
        /// </summary>
        public override int GetHashCode()
        {
            return _path.GetHashCode();
        }

        private bool TryCreateDirectory()
        {
            try
            {
                Directory.CreateDirectory(AbsolutePath);
                return true;
            }
            catch (System.IO.IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        private static string Join(string parent, string child)
        {
            if (string.IsNullOrEmpty(parent))
            {
                return child;
            }

            return parent.EndsWith("/", StringComparison.Ordinal) ? parent + child : parent + "/" + child;
        }

        private static string Normalize(string path)
        {
            string result = path.Replace('\\', '/');
            while (result.Contains("//", StringComparison.Ordinal))
            {
                result = result.Replace("//", "/", StringComparison.Ordinal);
            }

            if (result.Length > 1 && result.EndsWith("/", StringComparison.Ordinal))
            {
                result = result.TrimEnd('/');
            }

            return result;
        }
    }
}
