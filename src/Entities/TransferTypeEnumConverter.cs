/*
 * Maps the transfer type strings TORRENT and URL to Transfer.TransferType and back, for
 * Transfer.SourceTransferType.
 */
using System;
using Put.Io.Client.Android.Code.Classes.Entities.Helpers;


namespace Put.Io.Client.Android.Code.Classes.Entities
{
    public class TransferTypeEnumConverter : IEnumConverter
    {
        /// <summary>
        /// The input is trimmed and matched case-sensitively; anything else becomes Unknown.
        /// </summary>
        public int ToEnumValue(object obj)
        {
            var colorString = (string)obj;
            switch (colorString.Trim())
            {
                case "TORRENT":
                    return (int)Transfer.TransferType.Torrent;
                case "URL":
                    return (int)Transfer.TransferType.Url;
                default:
                    return (int)Transfer.TransferType.Unknown;
            }
        }

        /// <summary>
        /// Unknown and any unlisted value return null.
        /// </summary>
        public object ToValue(int enumValue)
        {
            switch ((Transfer.TransferType)enumValue)
            {
                case Transfer.TransferType.Torrent:
                    return "TORRENT";
                case Transfer.TransferType.Url:
                    return "URL";
                default:
                    return null;
            }
        }
    }
}
