using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Android.OS;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Debug = System.Diagnostics.Debug;

namespace Put.Io.Client.Android.Code.Classes.Entities.Helpers
{
    /// <summary>
    /// Contains methods relating to serializing and deserializing objects that derive from this class to and from JSON objects.
    /// </summary>
    public class JsonSerializable
        : Java.Lang.Object
    {
        /// <summary>
        /// Holds the runtime type of the derived instance, so the field cache and the log lines are
        /// keyed on the concrete entity and not on this base class.
        /// </summary>
        private readonly Type _entityType;

        /// <summary>
        /// Shared by all instances, so each converter type is created once and then reused across
        /// entities and threads.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, IEnumConverter> EnumConverters = new ConcurrentDictionary<Type, IEnumConverter>();

        /// <summary>
        /// Maps each entity type to its JSON field names, built on first use by
        /// GetFieldsInformation and reused for every later serialize or deserialize call.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, System.Collections.Generic.Dictionary<string, PropertyInfo>> FieldInformation = new ConcurrentDictionary<Type, System.Collections.Generic.Dictionary<string, PropertyInfo>>();


        /// <summary>
        /// Constructs an instance of the 'JsonSerializable' class.
        /// </summary>
        public JsonSerializable()
        {
            this._entityType = GetType();
        }

        /// <summary>
        /// Serializes this instance's member variable values into their respective JSON fields.
        /// </summary>
        /// <param name="fieldNames">The names of the fields that are to be serialized.</param>
        /// <returns>The JSON object string built from the serialized fields.</returns>
        /// <exception cref="T:System.Exception">Any violations in the field cache will raise an exception.</exception>
        public string Serialize(params string[] fieldNames)
        {
            // Logs the attempted serialization to LogCat for easier debugging.
            Utilities.Logger.Instance.Log($"Attempting to serialize JSON serializable instance. (Type='{_entityType?.Name ?? "<UNKNOWN>"}')");

            // Determines what fields are to be serialized based on whether the argument set is empty.
            var toSerialize = fieldNames == null || !fieldNames.Any()
                ? GetFieldsInformation(_entityType).Select(i => i.Value).ToList() :
                fieldNames.Select(i => GetFieldInformation(_entityType, i)).Where(i => i != null).ToList();

            // The JSON is built by string concatenation; string values are escaped with
            // JsonConvert.ToString.
            var jsonObj = "";

            // Assigns the open-bracket.
            jsonObj += "{";

            for (var i = 0; i < toSerialize.Count; i++)
            {
                // Gets the information for the field.
                var field = toSerialize[i];
                // Every field in the list came from GetFieldsInformation, which only admits
                // properties carrying this attribute, so First() always finds one here.
                var attributes = (JsonSerializableField)field.GetCustomAttributes(typeof(JsonSerializableField), true).First();
                var invocation = field.GetValue(this);
                var invocationString = "";

                // Check if the property type is an array type.
                if (field.PropertyType.IsArray)
                {
                    // A null array property fails this pattern test and is written as the JSON
                    // literal null.
                    if (invocation is Array arrInvocation)
                    {
                        // Assigns the array's wrapper JSON value.
                        invocationString += "[";

                        for (var index = 0; index < arrInvocation.Length; index++)
                        {
                            var o = arrInvocation.GetValue(index);
                            // A null element in the array throws here, because nothing checks for
                            // it before GetType is called.
                            var type = o.GetType();

                            if (type.IsEnum)
                            {
                                // The enum is first reduced to its underlying integer, because the
                                // converter's ToValue takes an int; with no converter the number
                                // itself is written out.
                                o = System.Convert.ChangeType(o, Enum.GetUnderlyingType(o.GetType()));
                                if (attributes.EnumConverter != null)
                                {
                                    var enumConverter = GetEnumConverter(attributes.EnumConverter);
                                    o = enumConverter.ToValue((int)o);
                                }
                            }

                            // After an enum is converted, the result may be a string, so the
                            // quoting is decided from the converted value's type, not from the
                            // element type.
                            var isNumber = FieldTools.IsTypeNumber(o.GetType())
                                || FieldTools.IsTypeBool(o.GetType())
                                || o.GetType().IsEnum
                                || o.GetType().BaseType == typeof(JsonSerializable);

                            // The element type from before the enum conversion is passed on, so
                            // date and bool formatting still follow the declared element type.
                            var oValue = ConvertValueToString(o, type, attributes);

                            // Checks if this is a number and produces a value based on whether the value is a number or not.
                            invocationString += (isNumber ? oValue : JsonConvert.ToString(oValue)) +
                                // Appends a comma to separate the values assigned.
                                (index < arrInvocation.Length - 1 ? ", " : "");
                        }

                        // Assigns the array's wrapper JSON closing value.
                        invocationString += "]";
                    }
                    else
                    {
                        // Assigns the value as 'null'.
                        invocationString = "null";
                    }
                }
                else
                {
                    // Holds the property type.
                    var type = Nullable.GetUnderlyingType(field.PropertyType) ?? field.PropertyType;

                    // A nullable enum is unwrapped by the line above, so Nullable<SomeEnum> gets
                    // the same converter handling as a plain enum.
                    if (type.IsEnum && invocation != null)
                    {
                        // Uses the runtime type of the boxed value, which is the enum itself even
                        // when the property is declared nullable.
                        invocation = System.Convert.ChangeType(invocation, Enum.GetUnderlyingType(invocation.GetType()));
                        if (attributes.EnumConverter != null)
                        {
                            var enumConverter = GetEnumConverter(attributes.EnumConverter);
                            invocation = enumConverter.ToValue((int)invocation);
                        }
                    }

                    // Checks if this is a number, a boolean, or a serializable object and assigns the value to the 'isNumber' flag.
                    var isNumber = FieldTools.IsTypeNumber(type)
                        || FieldTools.IsTypeBool(type)
                        || type.BaseType == typeof(JsonSerializable);

                    if (invocation != null)
                    {
                        // Assigns a string version of the invocation with support for date time conversion.
                        var invocationObj = ConvertValueToString(invocation, type, attributes);

                        invocationString += isNumber ? invocationObj : JsonConvert.ToString(invocationObj);
                    }
                    else
                    {
                        invocationString = "null";
                    }
                }

                // Assigns the traversed value to the JSON object string.
                jsonObj += string.Format("   \"{0}\" : {1} " +
                /*
                 * Appends a comma after the field value if it isn't the last field to be assigned.
                 */
                (i < toSerialize.Count - 1 ? ", " : ""), attributes.JsonFieldName ?? attributes.JsonFieldNames[0], invocationString);
            }

            // Completes the JSON object.
            jsonObj += "}";

            return jsonObj;
        }

        /// <summary>
        /// Deserializes the JSON object, having its values assigned to this object.
        /// </summary>
        /// <param name="jsonObj">The JSON object wrapper.</param>
        /// <returns>The instance of this class.</returns>
        public JsonSerializable Deserialize(JObject jsonObj)
        {
            // Logs the attempted deserialization to LogCat for easier debugging.
            Utilities.Logger.Instance.Log($"Attempting to deserialize JSON serializable instance. (Type='{_entityType?.Name ?? "<UNKNOWN>"}')");

            // Loops through each field value in the object wrapper.
            foreach (var objField in jsonObj)
            {
                // Gets the information associated with the field.
                var fieldInformation = GetFieldInformation(_entityType, objField.Key);
                // Unknown keys and JSON nulls are skipped, so the property keeps its current value
                // instead of being reset.
                if (fieldInformation == null || objField.Value == null || objField.Value.Type == JTokenType.Null) continue;

                // Checks if value is expected to be an array.
                if (fieldInformation.PropertyType.IsArray)
                {
                    // Creates a list-type object with the inner items being of the field's element type.
                    var listType = typeof(System.Collections.Generic.List<>);
                    // Elements are gathered in a List<T> because the count of the ones that are
                    // kept is only known after filtering; unsupported element kinds are dropped
                    // without a trace.
                    var listElementType = listType.MakeGenericType(fieldInformation.PropertyType.GetElementType());

                    // Creates an instance of the list-type object.
                    var dictListInstance = (System.Collections.IList)Activator.CreateInstance(listElementType);

                    // The cast throws if the server sends a non-array value for an array field.
                    var valueList = (JArray)objField.Value;
                    foreach (var value in valueList)
                    {
                        var vType = fieldInformation.PropertyType.GetElementType();

                        if (vType?.BaseType == typeof(JsonSerializable))
                        {
                            // Creates an instance of the serializable implementation and deserializes the specified JSON object,
                            // having its values assigned to that instance entirely.
                            var instance = (JsonSerializable)Activator.CreateInstance(vType);
                            instance.Deserialize((JObject)value);
                            dictListInstance.Add(instance);
                        }
                        else if (FieldTools.IsTypeNumber(vType) || FieldTools.IsTypeString(vType) || FieldTools.IsTypeBool(vType))
                        {
                            // Converts the value to the type that needs to be added to the list-type object.
                            var vValue = value.ToObject(vType);
                            dictListInstance.Add(vValue);
                        }
                        else if (FieldTools.IsTypeDate(vType))
                        {
                            var attributes = (JsonSerializableField)fieldInformation.GetCustomAttributes(typeof(JsonSerializableField), true).First();

                            // If standard parsing fails and no ConvertInFormat is set, the element
                            // silently becomes the current local time.
                            var dateTimeValue = DateTime.Now;
                            try
                            {
                                dateTimeValue = value.ToObject<DateTime>();
                            }
                            catch (Exception e)
                            {
                                var jsonTimeString = value.ToString();
                                // ParseExact throws on a mismatch, and that error escapes the
                                // catch block and aborts the whole deserialization.
                                dateTimeValue = string.IsNullOrWhiteSpace(attributes.ConvertInFormat) ? dateTimeValue : DateTime.ParseExact(jsonTimeString, attributes.ConvertInFormat, CultureInfo.InvariantCulture);
                            }

                            dictListInstance.Add(dateTimeValue);
                        }
                        else if (vType != null && vType.IsEnum)
                        {
                            // Enums arrive as text, either a converter key or a decimal number;
                            // int.Parse throws on anything else.
                            var vValue = value.ToObject(typeof(string));
                            var attributes = (JsonSerializableField)fieldInformation.GetCustomAttributes(typeof(JsonSerializableField), true).First();

                            if (attributes.EnumConverter != null)
                            {
                                var enumConverter = GetEnumConverter(attributes.EnumConverter);
                                vValue = enumConverter.ToEnumValue(vValue);
                            }
                            else
                            {
                                vValue = int.Parse(vValue.ToString());
                            }

                            dictListInstance.Add(Enum.ToObject(vType, vValue));
                        }
                    }

                    // Converts the list-type object to an array of the field's type.
                    var array = (Array)Activator.CreateInstance(fieldInformation.PropertyType, dictListInstance.Count);
                    // Copies the kept items into a correctly typed array, because a List<T> cannot
                    // be assigned to a T[] property.
                    dictListInstance.CopyTo(array, 0);

                    fieldInformation.SetValue(this, array);
                }
                else
                {
                    var propType = Nullable.GetUnderlyingType(fieldInformation.PropertyType) ?? fieldInformation.PropertyType;

                    // Checks if the type is serializable.
                    if (fieldInformation.PropertyType.BaseType == typeof(JsonSerializable))
                    {
                        // Creates an instance of the serializable implementation and deserializes the specified JSON object,
                        // having its values assigned to that instance entirely.
                        var instance = (JsonSerializable)Activator.CreateInstance(fieldInformation.PropertyType);
                        instance.Deserialize((JObject)objField.Value);

                        fieldInformation.SetValue(this, instance);
                    }
                    else if (FieldTools.IsTypeNumber(propType) || FieldTools.IsTypeString(propType) || FieldTools.IsTypeBool(propType))
                    {
                        // Converts the value to the type that needs to be assigned and assigns it to the property.
                        var value = objField.Value.ToObject(propType);
                        fieldInformation.SetValue(this, value);
                    }
                    else if (FieldTools.IsTypeDate(propType))
                    {
                        var attributes = (JsonSerializableField)fieldInformation.GetCustomAttributes(typeof(JsonSerializableField), true).First();

                        // Falls back to the current local time when the value fails standard
                        // parsing and no input format is declared, the same as for array elements.
                        var dateTimeValue = DateTime.Now;
                        try
                        {
                            dateTimeValue = objField.Value.ToObject<DateTime>();
                        }
                        catch (Exception e)
                        {
                            var jsonTimeString = objField.Value.ToString();
                            dateTimeValue = string.IsNullOrWhiteSpace(attributes.ConvertInFormat) ? dateTimeValue : DateTime.ParseExact(jsonTimeString, attributes.ConvertInFormat, CultureInfo.InvariantCulture);
                        }

                        fieldInformation.SetValue(this, dateTimeValue);
                    }
                    else if (propType.IsEnum)
                    {
                        var value = objField.Value.ToObject(typeof(string));
                        var attributes = (JsonSerializableField)fieldInformation.GetCustomAttributes(typeof(JsonSerializableField), true).First();

                        if (attributes.EnumConverter != null)
                        {
                            var enumConverter = GetEnumConverter(attributes.EnumConverter);
                            value = enumConverter.ToEnumValue(value);
                        }
                        else
                        {
                            value = int.Parse(value.ToString());
                        }

                        // Enum.ToObject accepts integers that match no named member, so unknown
                        // numbers produce an undefined enum value and not an error.
                        fieldInformation.SetValue(this, Enum.ToObject(propType, value));
                    }
                }
            }

            return this;
        }

        /// <summary>
        /// Turns a value into its JSON text without quotes; the caller decides whether to quote it.
        /// Null yields null, which string.Format writes as empty text.
        /// </summary>
        public string ConvertValueToString(object value, Type fieldType, JsonSerializableField attributes)
        {
            if (value == null)
            {
                return null;
            }
            else if (FieldTools.IsTypeDate(fieldType))
            {
                var dateTimeValue = (DateTime)value;
                if (!string.IsNullOrWhiteSpace(attributes.ConvertOutFormat))
                {
                    try
                    {
                        // An invalid custom format throws FormatException, which is swallowed so
                        // the invariant-culture form below is used instead.
                        return dateTimeValue.ToString(attributes.ConvertOutFormat);
                    }
                    catch
                    { }
                }

                // The invariant culture keeps output the same on every device locale, for example
                // "01/31/2020 13:05:00".
                return dateTimeValue.ToString(CultureInfo.InvariantCulture);
            }
            else if (FieldTools.IsTypeBool(fieldType))
            {
                // Encodes the boolean value as lowercase for 'true' and 'false.
                return value.ToString().ToLower();
            }
            else
            {
                return value.ToString();
            }
        }

        /// <summary>
        /// Gets the information for a field with a specified JSON field name that has the serializable
        /// field attribute set to each field declaration.
        /// </summary>
        /// <typeparam name="T">The type entity that the field should reside in.</typeparam>
        public static PropertyInfo GetFieldInformation<T>(string jsonFieldName)
        {
            return GetFieldInformation(typeof(T), jsonFieldName);
        }

        /// <summary>
        /// Gets a dictionary object consisting of name-value pairs that defines a list of
        /// serializable fields that have the serializable field attribute set to each field declaration.
        /// </summary>
        /// <typeparam name="T">The type entity that the field should reside in.</typeparam>
        public static System.Collections.Generic.Dictionary<string, PropertyInfo> GetFieldsInformation<T>()
        {
            return GetFieldsInformation(typeof(T));
        }

        /// <summary>
        /// Gets the information for a field with a specified JSON field name that has the serializable
        /// field attribute set to each field declaration.
        /// </summary>
        /// <param name="type">The type entity that the field should reside in.</param>
        public static PropertyInfo GetFieldInformation(Type type, string jsonFieldName)
        {
            var list = GetFieldsInformation(type);
            if (list == null)
            {
                return null;
            }

            // Returns null for unknown names, so callers skip those keys instead of throwing.
            if (!list.TryGetValue(jsonFieldName, out var info))
            {
                return null;
            }

            return info;
        }

        /// <summary>
        /// Gets a dictionary object consisting of name-value pairs that defines a list of
        /// serializable fields that have the serializable field attribute set to each field declaration.
        /// But it also checks agaias the type of the field and ensures it is within the category
        /// of allowable types for this driver (i.e. integers, strings, booleans, and other serializable objects).
        ///
        /// Anything other than the types above will result in an exception being thrown with a message that indicates
        /// the trouble field within its enclosing class.
        /// </summary>
        /// <param name="type">The type entity that the field should reside in.</param>
        public static System.Collections.Generic.Dictionary<string, PropertyInfo> GetFieldsInformation(Type type)
        {
            // Attempts to retrieve and return the filed cache that is associated with the type.
            if (FieldInformation.TryGetValue(type, out var fieldCache))
            {
                return fieldCache;
            }

            // Only public instance properties are examined; fields and non-public properties are
            // never serialized.
            var typeProps = type.GetProperties();

            // Retrieves all the fields defined on the type that have the attribute, 'JsonSerializableField', set.
            var serializableFields = typeProps.Where(i =>
                i.GetCustomAttributes(typeof(JsonSerializableField), true).Length > 0).ToList();
            var returnList = new System.Collections.Generic.Dictionary<string, PropertyInfo>();

            // Loops through each serializable field that is defined.
            foreach (var field in serializableFields)
            {
                var attribute = (JsonSerializableField)field.GetCustomAttributes(typeof(JsonSerializableField), true).First();

                // Removes the value type information.
                var underlineType = Nullable.GetUnderlyingType(field.PropertyType);

                // This is true for reference types and nullable value types. Plain value types
                // such as int are rejected below, because a JSON null could not be stored in them.
                var isValueTypeListItem = !field.PropertyType.IsValueType || underlineType != null;

                if (!isValueTypeListItem && !FieldTools.IsTypeString(field.PropertyType))
                {
                    throw new Exception("The field '" + field.Name + "' within the class type, '" + type.FullName +
                                        "' is not null-able or derived from 'JsonSerializable'. Since a JSON object or value can be null, the same attribute is requested of your data types.");
                }

                // Works out the type that has to be supported: the element type for arrays, the
                // type itself for strings and nested entities, and otherwise the nullable's
                // underlying type.
                var lType = field.PropertyType.IsArray ? field.PropertyType.GetElementType() :
                    FieldTools.IsTypeString(field.PropertyType) || field.PropertyType.BaseType == typeof(JsonSerializable) ? field.PropertyType : underlineType;

                // Checks if the property type is a value type, a nullable (with a value type as its underlying type), or an array
                // consisting items whose type is one of any value type or serializable implementation.
                if (lType == null || (!FieldTools.IsPrimitiveType(lType) && !lType.IsEnum && lType.BaseType != typeof(JsonSerializable)))
                {
                    throw new Exception("The field '" + field.Name + "' within the class type, '" + type.FullName +
                                        "' is not null-able or derived from 'JsonSerializable'. Since a JSON object or value can be null, the same attribute is requested of your data types.");
                }

                // Adds the deserializable field to the return list object.
                if (!string.IsNullOrWhiteSpace(attribute.JsonFieldName))
                {
                    // Dictionary.Add throws if two properties claim the same JSON name, so
                    // duplicate names show up when the type is first used.
                    returnList.Add(attribute.JsonFieldName, field);
                }
                else
                {
                    // A property with neither JsonFieldName nor JsonFieldNames is cached under no
                    // key, so it is never read or written.
                    foreach (var i in attribute.JsonFieldNames ?? new string[] { })
                    {
                        returnList.Add(i, field);
                    }
                }
            }

            // Caches the type information.
            if (FieldInformation.ContainsKey(type))
            {
                FieldInformation[type] = returnList;
            }
            else
            {
                FieldInformation.TryAdd(type, returnList);
            }

            return returnList;
        }

        public override string ToString()
        {
            // Serializing with no field names writes every attributed property.
            return Serialize();
        }

        public static IEnumConverter GetEnumConverter(Type enumConverterType)
        {
            IEnumConverter result = null;
            // Checking first and then adding is not atomic, so two threads may each create a
            // converter; TryAdd keeps the first one, and both work.
            if (EnumConverters.ContainsKey(enumConverterType))
            {
                result = EnumConverters[enumConverterType];
            }
            else
            {
                result = Activator.CreateInstance(enumConverterType) as IEnumConverter;
                if (result == null)
                {
                    // Fails straight away when the configured type does not implement
                    // IEnumConverter, instead of failing later on a null converter.
                    throw new System.InvalidCastException();
                }
                EnumConverters.TryAdd(enumConverterType, result);
            }

            return result;
        }

        /// <summary>
        /// Matches the Android Parcelable contract method; 0 means no special contents such as file
        /// descriptors.
        /// </summary>
        public int DescribeContents()
        {
            return 0;
        }
    }
}
