using System;

namespace Put.Io.Client.Android.Code.Classes.Entities
{
	/// <summary>
	/// One local file upload, also stored as a SQLite row keyed by RequestId.
	/// </summary>
	public class Upload
	{
		public Boolean IsSelected = false;
		/// <summary>
		/// Unique id for each upload requests.
		/// </summary>
		[SQLite.PrimaryKey]
		public long RequestId { get; set; }

		/// <summary>
		/// Local file that is being uploaded.
		/// </summary>
		[SQLite.Ignore]
		public Java.IO.File FileBeenUploaded { get; set; }

		/// <summary>
		/// Id of the created file on remote storage after upload.
		/// </summary>
		public long? FileOnRemote { get; set; }

		/// <summary>
		/// If uploaded file is an torrent file, indicates created transfer's id.
		/// </summary>
		public long? TransferOnRemote { get; set; }

		/// <summary>
		/// Upload progres of the file. From 0 to 100.
		/// </summary>
		public int Progress { get; set; }

		/// <summary>
		/// Average speed of the upload.
		/// </summary>
		public double AverageSpeed { get; set; }

		public UploadStatus Status { get; set; }

		public enum UploadStatus
		{
			Queued, Success, Failed, Cancelled, Pending, PermissionDenied, BadRequest
		}

		public long UploadedSize { get; set; }

		public DateTime StartedTime { get; set; }

		public String FilePath { get; set; }

		public String FileName { get; set; }
		public long FileSize { get; set; }
		public bool IsTransfer { get; set; }

		public Upload()
		{ 
		}

		/// <summary>
		/// Creates an Upload object.
		/// </summary>
		/// <param name="fileBeenUploaded">Location of the file been uploaded on local system.</param>
		/// <param name="requestId">Created request's id. Must be unique.</param>
		public Upload(Java.IO.File fileBeenUploaded, long requestId)
		{
			FileBeenUploaded = fileBeenUploaded;
			FileOnRemote = null;
			RequestId = requestId;
			Progress = 0;
			AverageSpeed = 0;
			// New uploads start as Pending, not Queued.
			Status = UploadStatus.Pending;
			IsSelected = false;
			UploadedSize = 0;
			StartedTime = DateTime.Now;
			FilePath = FileBeenUploaded.ToString();
			FileName = FileBeenUploaded.Name;
			FileSize = FileBeenUploaded.Length();
            IsTransfer = false;
		}


		/// <summary>
		/// Two uploads are equal when their RequestId matches, whatever else differs.
		/// </summary>
		public override bool Equals(object obj)
		{
			var otherUpload = obj as Upload;
			return otherUpload != null && otherUpload.RequestId == RequestId;
		}

		/// <summary>
		/// Ids above the int range are truncated here, which can only make hash codes collide;
		/// equality still uses the full id.
		/// </summary>
		public override int GetHashCode()
		{
			return (int)RequestId;
		}

		public bool Equals(Upload otherUpload)
		{
			return otherUpload != null && otherUpload.RequestId == RequestId;
		}
	}
}
