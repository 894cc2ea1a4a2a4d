// ReSharper disable MemberCanBePrivate.Global
// ReSharper disable UnusedAutoPropertyAccessor.Global

namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    /// <summary>
    /// Pairs a result object with the status of the remote action that produced it.
    /// </summary>
    public struct RemoteActionResult
    {
        public readonly RemoteActionStatus ActionStatus;
        public readonly object Result;

        public RemoteActionResult(object result, RemoteActionStatus actionStatus)
        {
            ActionStatus = actionStatus;
            Result = result;
        }
    }
}
