/*
 * Translates the remote API's transfer status strings to Transfer.TransferStatus values and back,
 * for the JSON mapping of Transfer.Status.
 */
using System;
using Put.Io.Client.Android.Code.Classes.Entities.Helpers;


namespace Put.Io.Client.Android.Code.Classes.Entities
{
    public class TransferStatusEnumConverter : IEnumConverter
    {
        /// <summary>
        /// The input is trimmed but matched case-sensitively, so " SEEDING " gives Seeding while
        /// "seeding" gives Unknown. A non-string input fails the cast, and a null input throws at
        /// Trim.
        /// </summary>
        public int ToEnumValue(object obj)
        {
            var colorString = (string)obj;
            switch (colorString.Trim())
            {
                case "IN_QUEUE"://options: ["IN_QUEUE","DOWNLOADING","COMPLETED","ERROR","SEEDING"]
                    return (int)Transfer.TransferStatus.InQueue;
                case "DOWNLOADING":
                    return (int)Transfer.TransferStatus.Downloading;
                case "COMPLETED":
                    return (int)Transfer.TransferStatus.Completed;
                case "ERROR":
                    return (int)Transfer.TransferStatus.Error;
                case "SEEDING":
                    return (int)Transfer.TransferStatus.Seeding;
                default:
                    return (int) Transfer.TransferStatus.Unknown;
            }
        }

        /// <summary>
        /// Unknown, or any int outside the five known statuses, yields null, so an unrecognized
        /// server string cannot be written back.
        /// </summary>
        public object ToValue(int enumValue)
        {
            switch ((Transfer.TransferStatus)enumValue)
            {
                case Transfer.TransferStatus.InQueue:
                    return "IN_QUEUE";
                case Transfer.TransferStatus.Downloading:
                    return "DOWNLOADING";
                case Transfer.TransferStatus.Completed:
                    return "COMPLETED";
                case Transfer.TransferStatus.Error:
                    return "ERROR";
                case Transfer.TransferStatus.Seeding:
                    return "SEEDING";
                default:
                    return null;
            }
        }
    }
}
