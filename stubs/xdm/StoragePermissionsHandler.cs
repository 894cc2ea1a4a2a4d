// Working replacement of the xdm library: asks the app for access to a storage location before a download writes there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Support.V4.Provider;

namespace xdm
{
    /// <summary>
    /// Asks the app once for each download directory whether the downloads may write there, and remembers the answers
    /// that granted access (for the life of the process).
    /// </summary>
    public sealed class StoragePermissionsHandler
    {
        /// <summary>
        /// Implemented by the app: shows whatever the user must see, then answers the request.
        /// </summary>
        public interface ICallback
        {
            /// <summary>Asks for access to <c>request.StorageLocation</c>; the app answers through the request.</summary>
            void OnStoragePermissionsRequested(StoragePermissionsDetail.Request request);
        }

        /// <summary>
        /// Holds the request type.
        /// </summary>
        public static class StoragePermissionsDetail
        {
            /// <summary>
            /// One question for access to a storage location, answered once by the app.
            /// </summary>
            public class Request
            {
                private readonly StoragePermissionsHandler _handler;
                private readonly TaskCompletionSource<bool> _answer =
                    new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                internal Request(StoragePermissionsHandler handler, string storageLocation)
                {
                    _handler = handler;
                    StorageLocation = storageLocation;
                }

                /// <summary>The directory the downloads want to write to.</summary>
                public string StorageLocation { get; }

                /// <summary>True once granted, false once rejected.</summary>
                internal Task<bool> Answer => _answer.Task;

                /// <summary>
                /// Grants access; the waiting downloads start. The files are written through the file system, so the
                /// document file is only the app's proof of access.
                /// </summary>
                public void AcceptRequest(DocumentFile documentFile)
                {
                    _handler.Answered(this, true);
                    _answer.TrySetResult(true);
                }

                /// <summary>Refuses access; the waiting downloads stop and can be resumed later.</summary>
                public void RejectRequest()
                {
                    _handler.Answered(this, false);
                    _answer.TrySetResult(false);
                }
            }
        }

        private readonly object _lock = new object();
        private readonly List<string> _grantedLocations = new List<string>();
        private readonly Dictionary<string, StoragePermissionsDetail.Request> _pendingRequests =
            new Dictionary<string, StoragePermissionsDetail.Request>();

        internal StoragePermissionsHandler()
        {
        }

        /// <summary>
        /// Completes with true when <paramref name="location"/> (or a directory above it) is granted, asking the app
        /// first when needed; with no callback every location is granted.
        /// </summary>
        internal async Task<bool> RequestAccessAsync(string location, ICallback callback, CancellationToken token)
        {
            if (callback == null)
            {
                return true;
            }

            location = Path.GetFullPath(location);
            StoragePermissionsDetail.Request request;
            var isNewRequest = false;
            lock (_lock)
            {
                if (_grantedLocations.Any(granted => IsWithin(location, granted)))
                {
                    return true;
                }

                if (!_pendingRequests.TryGetValue(location, out request))
                {
                    request = new StoragePermissionsDetail.Request(this, location);
                    _pendingRequests[location] = request;
                    isNewRequest = true;
                }
            }

            if (isNewRequest)
            {
                try
                {
                    callback.OnStoragePermissionsRequested(request);
                }
                catch (Exception)
                {
                    request.RejectRequest();
                }
            }

            return await request.Answer.WaitAsync(token);
        }

        private void Answered(StoragePermissionsDetail.Request request, bool granted)
        {
            lock (_lock)
            {
                if (_pendingRequests.TryGetValue(request.StorageLocation, out var pending) && pending == request)
                {
                    _pendingRequests.Remove(request.StorageLocation);
                }

                if (granted && !_grantedLocations.Contains(request.StorageLocation))
                {
                    _grantedLocations.Add(request.StorageLocation);
                }
            }
        }

        private static bool IsWithin(string path, string directory)
        {
            var trimmed = directory.TrimEnd(Path.DirectorySeparatorChar);
            return path == trimmed || path.StartsWith(trimmed + Path.DirectorySeparatorChar, StringComparison.Ordinal);
        }
    }
}
