/*
 * Chooses the request body encoding: either JSON or form URL encoding.
 */
namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    public enum PostType
    {
        Json         = 0,
        FormUrlEncoded = 1,
    }
}
