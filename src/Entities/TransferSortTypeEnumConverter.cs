/*
 * Converts between the sort-order strings used in JSON and Transfer.TransferSortType values,
 * passed as ints as the converter interface requires. The two switches mirror each other: each of
 * the twelve strings maps to one enum member and back.
 */
using System;

using Put.Io.Client.Android.Code.Classes.Entities.Helpers;

namespace Put.Io.Client.Android.Code.Classes.Entities
{
	public class TransferSortTypeEnumConverter : IEnumConverter
	{
		public int ToEnumValue(object obj)
		{
			// The input must be a non-null string; anything else throws here or at Trim instead of
			// reaching the Unknown default.
			string givenEnumString = (string) obj;

			// Trim lets " NAME_ASC " match, but matching is case-sensitive, so "name_asc" falls
			// through to Unknown.
			switch (givenEnumString.Trim())
			{
				case "NAME_DESC":
					return (int) Transfer.TransferSortType.NameDescending;
				case "NAME_ASC":
					return (int) Transfer.TransferSortType.NameAscending;
				case "DATEADDED_DESC":
					return (int) Transfer.TransferSortType.DateAddedDescending;
				case "DATEADDED_ASC":
					return (int) Transfer.TransferSortType.DateAddedAscending;
				// The downloaded and uploaded keys start with "DATA"; ToValue must emit exactly
				// the same spellings for a round trip.
				case "DATADOWNLOADED_DESC":
					return (int) Transfer.TransferSortType.DownloadedDescending;
				case "DATADOWNLOADED_ASC":
					return (int) Transfer.TransferSortType.DownloadedAscending;
				case "DATAUPLOADED_DESC":
					return (int) Transfer.TransferSortType.UploadedDescending;
				case "DATAUPLOADED_ASC":
					return (int) Transfer.TransferSortType.UploadedAscending;
				case "STATUS_DESC":
					return (int) Transfer.TransferSortType.StatusDescending;
				case "STATUS_ASC":
					return (int) Transfer.TransferSortType.StatusAscending;
				case "ETA_DESC":
					return (int) Transfer.TransferSortType.EtaDescending;
				case "ETA_ASC":
					return (int) Transfer.TransferSortType.EtaAscending;
				// Any unrecognised string maps to Unknown rather than failing.
				default:
					return (int) Transfer.TransferSortType.Unknown;
			}
		}

		public object ToValue(int enumValue)
		{
			switch ((Transfer.TransferSortType) enumValue)
			{
				case Transfer.TransferSortType.NameDescending:
					return "NAME_DESC";
				case Transfer.TransferSortType.NameAscending:
					return "NAME_ASC";
				case Transfer.TransferSortType.DateAddedDescending:
					return "DATEADDED_DESC";
				case Transfer.TransferSortType.DateAddedAscending:
					return "DATEADDED_ASC";
				case Transfer.TransferSortType.DownloadedDescending:
					return "DATADOWNLOADED_DESC";
				case Transfer.TransferSortType.DownloadedAscending:
					return "DATADOWNLOADED_ASC";
				case Transfer.TransferSortType.UploadedDescending:
					return "DATAUPLOADED_DESC";
				case Transfer.TransferSortType.UploadedAscending:
					return "DATAUPLOADED_ASC";
				case Transfer.TransferSortType.StatusDescending:
					return "STATUS_DESC";
				case Transfer.TransferSortType.StatusAscending:
					return "STATUS_ASC";
				case Transfer.TransferSortType.EtaDescending:
					return "ETA_DESC";
				case Transfer.TransferSortType.EtaAscending:
					return "ETA_ASC";
				// Unknown and any int outside the twelve members yield null, so Unknown does not
				// round-trip to a string.
				default:
					return null;
			}
		}
	}
}
