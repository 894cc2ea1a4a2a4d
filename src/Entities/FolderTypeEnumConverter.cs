/*
 * Converts between the upper-case strings the API uses for folder types, file types and file sort
 * orders and the integers stored for them, in both directions. ToEnumValue casts its argument to
 * string, so a non-string throws InvalidCastException, while a null string falls to the default
 * branch like any unknown name. ToValue returns null for integers that no case covers. An
 * unrecognised name therefore maps to the fallback integer and then back to null, not to its
 * original text.
 */
using Newtonsoft.Json;

using Put.Io.Client.Android.Code.Classes.Entities.Helpers;

namespace Put.Io.Client.Android.Code.Classes.Entities
{
    class FolderTypeEnumConverted : IEnumConverter
    {
        #region Internal Methods

        public int ToEnumValue(object obj)
        {
            // Unknown names and null give 2, the value after REGULAR (0) and SHARED_ROOT (1).
            switch ((string)obj)
            {
                case "REGULAR":
                    return 0;

                case "SHARED_ROOT":
                    return 1;

                default:
                    return 2;
            }
        }

        public object ToValue(int enumValue)
        {
            // Goes through FolderType members rather than raw numbers, so a round trip holds only
            // while Regular and SharedRoot are declared with the values 0 and 1 that ToEnumValue
            // returns.
            switch ((FolderType)enumValue)
            {
                case FolderType.Regular:
                    return "REGULAR";

                case FolderType.SharedRoot:
                    return "SHARED_ROOT";

                default:
                    return null;
            }
        }
        #endregion
    }

    class FileTypeEnumConverter : IEnumConverter
    {
        #region Internal Methods

        public int ToEnumValue(object obj)
        {
            // VIDEO maps to 3 and AUDIO to 2, not in the order the cases are listed; these numbers
            // must match the FileType members that ToValue switches on. Any unlisted name gives 8.
            switch ((string)obj)
            {
                case "FILE":
                    return 0;

                case "FOLDER":
                    return 1;

                case "VIDEO":
                    return 3;

                case "AUDIO":
                    return 2;

                case "ARCHIVE":
                    return 4;

                case "IMAGE":
                    return 5;

                case "PDF":
                    return 6;

                case "TEXT":
                    return 7;

                default:
                    return 8;
            }
        }

        public object ToValue(int enumValue)
        {
            switch ((FileType)enumValue)
            {
                case FileType.File:
                    return "FILE";

                case FileType.Folder:
                    return "FOLDER";

                case FileType.Video:
                    return "VIDEO";

                case FileType.Audio:
                    return "AUDIO";

                case FileType.Archive:
                    return "ARCHIVE";

                case FileType.Image:
                    return "IMAGE";

                case FileType.Pdf:
                    return "PDF";

                case FileType.Text:
                    return "TEXT";

                default:
                    return null;
            }
        }
        #endregion
    }

    class FileSortTypeEnumConverter : IEnumConverter
    {
        #region Internal Methods

        public int ToEnumValue(object obj)
        {
            // Each DESC order is its ASC value plus one: DATE 0/1, NAME 2/3, SIZE 4/5, TYPE 6/7.
            // An unknown string gives 8.
            switch ((string)obj)
            {
                case "NAME_DESC":
                    return 3;

                case "NAME_ASC":
                    return 2;

                case "SIZE_DESC":
                    return 5;

                case "SIZE_ASC":
                    return 4;

                case "DATE_DESC":
                    return 1;

                case "DATE_ASC":
                    return 0;

                case "TYPE_DESC":
                    return 7;

                case "TYPE_ASC":
                    return 6;

                default:
                    return 8;
            }
        }

        public object ToValue(int enumValue)
        {
            // Switches on the raw integer rather than an enum, so this pair round-trips by itself:
            // "SIZE_ASC" becomes 4 and 4 becomes "SIZE_ASC". The fallback 8 and any value outside
            // 0–7 return null.
            switch (enumValue)
            {
                case 3:
                    return "NAME_DESC";

                case 2:
                    return "NAME_ASC";

                case 5:
                    return "SIZE_DESC";

                case 4:
                    return "SIZE_ASC";

                case 1:
                    return "DATE_DESC";

                case 0:
                    return "DATE_ASC";

                case 7:
                    return "TYPE_DESC";

                case 6:
                    return "TYPE_ASC";

                default:
                    return null;
            }
        }
        #endregion
    }
}
