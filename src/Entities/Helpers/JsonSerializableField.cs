/*
 * Attribute placed on properties, as in Friend, to give their JSON key name and conversion
 * settings.
 */
using System;

namespace Put.Io.Client.Android.Code.Classes.Entities.Helpers
{

    public class JsonSerializableField : Attribute
    {
        public string JsonFieldName;
        public string[] JsonFieldNames;
        public string ConvertInFormat;
        public string ConvertOutFormat;
        public Type EnumConverter;
    }
}
