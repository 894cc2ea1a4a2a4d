/*
 * Names the four margin sides, valued 0 to 3 in top, right, bottom, left order.
 */
namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    public enum LayoutParameterType
    {
        MarginTop          = 0,
        MarginRight        = 1,
        MarginBottom       = 2,
        MarginLeft         = 3,
    }
}
