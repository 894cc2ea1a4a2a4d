/*
 * Holds an optional request id, which implementers save to and restore from an Android Bundle
 * under a caller-chosen key.
 */
namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    using global::Android.OS;

    public interface IRequestIdContainer
    {
        /// <summary>
        /// Returns null when no id has been set.
        /// </summary>
        long? GetRequestId();
        
        void SetRequestId(long requestId);

        void SaveToBundle(Bundle bundle, string identifier);

        void RestoreFromBundle(Bundle bundle, string identifier);
    }
}
