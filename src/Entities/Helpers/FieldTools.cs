using System;

namespace Put.Io.Client.Android.Code.Classes.Entities.Helpers
{
    /// <summary>
    /// Type tests used by JsonSerializable to decide how a field is read and written. A nullable
    /// type is judged by its underlying type, and a null type matches nothing.
    /// </summary>
    internal static class FieldTools
    {
        /// <summary>
        /// True for the integral and floating-point types, which are written without quotes.
        /// </summary>
        public static bool IsTypeNumber(Type type)
        {
            type = Unwrap(type);

            return type == typeof(byte) || type == typeof(sbyte)
                || type == typeof(short) || type == typeof(ushort)
                || type == typeof(int) || type == typeof(uint)
                || type == typeof(long) || type == typeof(ulong)
                || type == typeof(float) || type == typeof(double)
                || type == typeof(decimal);
        }

        /// <summary>
        /// True for bool.
        /// </summary>
        public static bool IsTypeBool(Type type)
        {
            return Unwrap(type) == typeof(bool);
        }

        /// <summary>
        /// True for string.
        /// </summary>
        public static bool IsTypeString(Type type)
        {
            return type == typeof(string);
        }

        /// <summary>
        /// True for DateTime, the only date type that JsonSerializable converts.
        /// </summary>
        public static bool IsTypeDate(Type type)
        {
            return Unwrap(type) == typeof(DateTime);
        }

        /// <summary>
        /// True for every plain value JsonSerializable can map to a JSON field: numbers, bools,
        /// strings and dates.
        /// </summary>
        public static bool IsPrimitiveType(Type type)
        {
            return IsTypeNumber(type) || IsTypeBool(type) || IsTypeString(type) || IsTypeDate(type);
        }

        private static Type Unwrap(Type type)
        {
            return type == null ? null : Nullable.GetUnderlyingType(type) ?? type;
        }
    }
}
