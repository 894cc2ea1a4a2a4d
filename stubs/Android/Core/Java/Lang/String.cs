// Stands in for Mono.Android's Java.Lang.String and Java.Lang.ICharSequence.
using System.Collections;
using System.Collections.Generic;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>
    /// A readable sequence of characters.
    /// </summary>
    public interface ICharSequence : IEnumerable<char>, IJavaObject
    {
        /// <summary>
        /// The number of characters.
        /// </summary>
        int Length();

        /// <summary>
        /// The character at an index.
        /// </summary>
        char CharAt(int index);
    }

    /// <summary>
    /// A Java string holding a managed string.
    /// </summary>
    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        /// <summary>
        /// Wraps a managed string.
        /// </summary>
        public String(string value)
        {
            _value = value ?? string.Empty;
        }

        /// <summary>
        /// The number of characters.
        /// </summary>
        public int Length()
        {
            return _value.Length;
        }

        /// <summary>
        /// The character at an index.
        /// </summary>
        public char CharAt(int index)
        {
            return _value[index];
        }

        /// <summary>
        /// The managed string.
        /// </summary>
        public override string ToString()
        {
            return _value;
        }

        /// <summary>
        /// Equal when the characters are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is String other && other._value == _value;
        }

        /// <summary>
        /// Hash of the characters.
        /// </summary>
        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        /// <summary>
        /// Enumerates the characters.
        /// </summary>
        public IEnumerator<char> GetEnumerator()
        {
            return _value.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
