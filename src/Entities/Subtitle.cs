using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Put.Io.Client.Android.Code.Classes.Entities.Helpers;

namespace Put.Io.Client.Android.Code.Classes.Entities
{
	/// <summary>
	/// A subtitle entry read from JSON.
	/// </summary>
	public class Subtitle : JsonSerializable
	{
		[JsonSerializableField(JsonFieldName = "key")]
		public String Key { get; set; }

		[JsonSerializableField(JsonFieldName = "language")]
		public String Language { get; set; }

		[JsonSerializableField(JsonFieldName = "name")]
		public String Name { get; set; }

		[JsonSerializableField(JsonFieldName = "source")]
		public String Source { get; set; }

		/// <summary>
		/// A public field, not a property, so Update never copies or compares it.
		/// </summary>
		public Java.IO.File LocalFilePath;

		public Subtitle()
		{
		}

		public Subtitle(JObject jsonObject)
		{
			Update(jsonObject);
		}

		/// <summary>
		/// Deserializes into a fresh object, then copies only the fields that differ.
		/// </summary>
		protected virtual bool Update(JObject jsonObject)
		{
			Subtitle fileDetails = new Subtitle();
			fileDetails.Deserialize(jsonObject); // First deserialize the JSON to an object

			return Update(fileDetails);
		}

		/// <summary>
		/// Overwrites every public readable and writable property with the value from subtitle,
		/// including nulls, and reports whether any differed.
		/// </summary>
		public bool Update(Subtitle subtitle)
		{
			bool isThereAnyChange = false;

			var properties = GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(i => i.CanWrite && i.CanRead);
			foreach (var pi in properties) // Iterate through each property
			{
				var currentPropertyValue = pi.GetValue(this); // Get the value from the properties of current object
				var otherDetailsPropertyValue = pi.GetValue(subtitle); // Get the value from the deserialized object
				if (!Equals(currentPropertyValue, otherDetailsPropertyValue)) // If they are not same
				{
					isThereAnyChange = true;
					pi.SetValue(this, otherDetailsPropertyValue); // Set the reference to deserialized one
				}

			}
			return isThereAnyChange;
		}
	}
}
