/*
 * Maps enum integers to JSON values and back during serialization.
 */
namespace Put.Io.Client.Android.Code.Classes.Entities.Helpers
{
    public interface IEnumConverter
    {
        int ToEnumValue(object obj);

        object ToValue(int enumValue);
    }
}
