/*
 * Models one item in the remote trash. It can be filled from a JSON object and also stored as a
 * SQLite row. Attributes map each property to a JSON key, mark which ones the item information
 * dialog shows, and keep the nullable enums out of the table in favour of int columns. Updating
 * deserializes the JSON into a fresh instance, then uses reflection to copy across every readable,
 * writable public property whose value differs. It reports whether anything changed and refreshes
 * the human-readable size when it did. The icon bitmap is fetched lazily from the shared image
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Graphics;
using Newtonsoft.Json.Linq;
using Put.Io.Client.Android.Code.Classes.Entities.Helpers;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using SQLite;
using Debug = System.Diagnostics.Debug;

namespace Put.Io.Client.Android.Code.Classes.Entities
{
	class DeletedFile : JsonSerializable
	{
		/// <summary>
		/// A public field rather than a property, so the reflection copy in Update skips it and the
		/// selection survives an update.
		/// </summary>
		public Boolean IsSelected = false;

		[ItemInformationDialogVisibleField(DisplayName = "File Id"), JsonSerializableField(JsonFieldName = "id") , PrimaryKey]
		public long? Id { get; set; }

		[ItemInformationDialogVisibleField(DisplayName = "File Name"), JsonSerializableField(JsonFieldName = "name")]
		public string FileName { get; set; }

		[ItemInformationDialogVisibleField(DisplayName = "Content Type"), JsonSerializableField(JsonFieldName = "content_type")]
		public string ContentType { get; set; }

		/// <summary>
		/// Created and first-accessed times declare a space-separated, hyphenated time format,
		/// while deleted and expiration times declare a 'T'-separated one; each field carries its
		/// own formats for the conversion.
		/// </summary>
		[ItemInformationDialogVisibleField(DisplayName = "Created At"), JsonSerializableField(JsonFieldName = "created_at", ConvertInFormat = "yyyy-MM-dd HH-mm-ss", ConvertOutFormat = "yyyy-MM-dd HH-mm-ss")]
		public DateTime? CreatedAt { get; set; }

		[ItemInformationDialogVisibleField(DisplayName = "First Accessed At"), JsonSerializableField(JsonFieldName = "first_accessed_at", ConvertInFormat = "yyyy-MM-dd HH-mm-ss", ConvertOutFormat = "yyyy-MM-dd HH-mm-ss")]
		public DateTime? FirstAccessedAt { get; set; }
		[ItemInformationDialogVisibleField(DisplayName = "Deleted At"), JsonSerializableField(JsonFieldName = "deleted_at", ConvertInFormat = "yyyy-MM-ddTHH:mm:ss", ConvertOutFormat = "yyyy-MM-ddTHH:mm:ss")]
		public DateTime? DeletedAt { get; set; }
		[ItemInformationDialogVisibleField(DisplayName = "Expiration Date"), JsonSerializableField(JsonFieldName = "expiration_date", ConvertInFormat = "yyyy-MM-ddTHH:mm:ss", ConvertOutFormat = "yyyy-MM-ddTHH:mm:ss")]
		public DateTime? ExpirationDate { get; set; }

		[JsonSerializableField(JsonFieldName = "icon")]
		public string IconLocation { get; set; }

		[ItemInformationDialogVisibleField(DisplayName = "File Size"), JsonSerializableField(JsonFieldName = "size")]
		public long? FileSize { get; set; }

		[JsonSerializableField(JsonFieldName = "parent_id")]
		public long? ParentId { get; set; }

		[JsonSerializableField(JsonFieldName = "extension")]
		public string Extension { get; set; }

		/// <summary>
		/// Kept out of the table; the int form in FileTypeAsInt is what SQLite stores.
		/// </summary>
		[Ignore]
		[JsonSerializableField(JsonFieldName = "file_type", EnumConverter = typeof(FileTypeEnumConverter))]
		public FileType? TypeOfFile { get; set; }

		[Ignore]
		[JsonSerializableField(JsonFieldName = "folder_type", EnumConverter = typeof(FolderTypeEnumConverted))]
		public FolderType? TypeOfFolder { get; set; }

		/// <summary>
		/// An int property that SQLite can store as a column in place of the ignored nullable enum.
		/// </summary>
		public int FileTypeAsInt
		{
			// A missing file type is stored as Unknown, so a null value read back from the database
			// comes back as Unknown, not null.
			get { return (int) (TypeOfFile ?? FileType.Unknown); }
			set { TypeOfFile = (FileType) value; }
		}

		public int FolderTypeAsInt
		{
			// Likewise a missing folder type is stored and read back as Regular.
			get { return (int) (TypeOfFolder ?? FolderType.Regular); }
			set { TypeOfFolder = (FolderType) value; }
		}

		[Ignore]
		public string HumanReadableFileSize { get; set; }

		/// <summary>
		/// Private, so the public-only property scan in Update never copies or compares it.
		/// </summary>
		[Ignore]
		Bitmap _iconImage { get; set; }

		public Bitmap IconImage
		{
			get
			{
				// With no icon location there is nothing to look up, so the cache is not touched.
				if (IconLocation == null)
					return null;

				if (_iconImage != null)
					return _iconImage;

				// If the cache returns null, the check above still sees null on the next read, so
				// the lookup is tried again.
				_iconImage = ImageCache.GetInstance().Find(IconLocation);
				return _iconImage;
			}
		}


		public DeletedFile()
		{
		}

		public DeletedFile(JObject jsonObject)
		{
			Update(jsonObject);
			// The icon is not fetched here; IconImage loads it from the cache on first read.
			_iconImage = null;
		}

		public DeletedFile(long id)
		{
			Id = id;
		}


		public virtual bool Update(JObject jsonObject)
		{
			// A blank instance holds only what the JSON carries, so any property absent from the
			// JSON is reset to its default on this object.
			DeletedFile fileDetails = new DeletedFile();
			fileDetails.Deserialize(jsonObject);

			return Update(fileDetails);
		}

		public virtual bool Update(DeletedFile fileDetails)
		{
			
			bool isThereAnyChange = false;
			// Only public instance properties with both getter and setter take part, so the
			// get-only IconImage is left alone.
			var properties = GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(i => i.CanWrite && i.CanRead);

			foreach (var pi in properties) // Iterate through each property
			{
				var currentPropertyValue = pi.GetValue(this); // Get the value from the properties of current object
				var otherDetailsPropertyValue = pi.GetValue(fileDetails); // Get the value from the deserialized object
				// object.Equals compares boxed values by value, so equal longs, dates or strings
				// count as unchanged, and null against null is unchanged.
				if (!Equals(currentPropertyValue, otherDetailsPropertyValue)) // If they are not same
				{
					isThereAnyChange = true;
					pi.SetValue(this, otherDetailsPropertyValue); // Set the reference to deserialized one
				}
			}

			// The size text is rebuilt only after a change; a missing size is formatted as 0.
			if (isThereAnyChange)
				HumanReadableFileSize = Utilities.Utilities.ToHumanReadableSize(FileSize.GetValueOrDefault(), true);

			return isThereAnyChange;
		}

	}
}
