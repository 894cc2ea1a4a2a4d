// Stand-in for Android.Text (Mono.Android): styled text, text-change events and text helpers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Android.Text
{
    /// <summary>
    /// Text with fixed content and changeable markup.
    /// </summary>
    public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
    {
        private readonly string _text;

        /// <summary>Creates the text.</summary>
        public SpannableString(string source)
        {
            _text = source ?? string.Empty;
        }

        /// <summary>Returns the character at the index.</summary>
        public char CharAt(int index)
        {
            return _text[index];
        }

        /// <summary>Returns the number of characters.</summary>
        public int Length()
        {
            return _text.Length;
        }

        /// <summary>Returns the characters one by one.</summary>
        public IEnumerator<char> GetEnumerator()
        {
            return _text.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return _text;
        }
    }

    /// <summary>
    /// Data of a TextView's TextChanged event.
    /// </summary>
    public class TextChangedEventArgs : EventArgs
    {
        /// <summary>Creates the event data.</summary>
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        /// <summary>The new text.</summary>
        public IEnumerable<char> Text { get; }

        /// <summary>Where the change starts.</summary>
        public int Start { get; }

        /// <summary>How many characters were replaced.</summary>
        public int BeforeCount { get; }

        /// <summary>How many characters replaced them.</summary>
        public int AfterCount { get; }
    }

    /// <summary>How text is spread over a line.</summary>
    public enum JustificationMode
    {
        None = 0,
        InterWord = 1,
    }

    /// <summary>
    /// Text helpers.
    /// </summary>
    public static class TextUtils
    {
        /// <summary>Where text too long for its view is cut.</summary>
        public sealed class TruncateAt : Java.Lang.Object
        {
            /// <summary>Cut at the end, with an ellipsis.</summary>
            public static readonly TruncateAt End = new TruncateAt();

            /// <summary>Scroll the text.</summary>
            public static readonly TruncateAt Marquee = new TruncateAt();

            private TruncateAt()
            {
            }
        }
    }
}
