// Stands in for Mono.Android's Android.Database.ICursor.
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Database
{
    /// <summary>
    /// Read access to the rows of a query.
    /// </summary>
    public interface ICursor : IJavaObject
    {
        /// <summary>
        /// Moves to the first row; false when there is none.
        /// </summary>
        bool MoveToFirst();

        /// <summary>
        /// The index of a column, or -1.
        /// </summary>
        int GetColumnIndex(string columnName);

        /// <summary>
        /// The value of a column in the current row as a string.
        /// </summary>
        string GetString(int columnIndex);

        /// <summary>
        /// Releases the cursor.
        /// </summary>
        void Close();
    }

    /// <summary>
    /// A cursor over a single row of named string values.
    /// </summary>
    internal sealed class RowCursor : Java.Lang.Object, ICursor
    {
        private readonly string[] _columns;
        private readonly IDictionary<string, string> _row;
        private bool _onRow;

        public RowCursor(string[] columns, IDictionary<string, string> row)
        {
            _columns = columns;
            _row = row;
        }

        public bool MoveToFirst()
        {
            _onRow = true;
            return true;
        }

        public int GetColumnIndex(string columnName)
        {
            return System.Array.IndexOf(_columns, columnName);
        }

        public string GetString(int columnIndex)
        {
            if (!_onRow || columnIndex < 0 || columnIndex >= _columns.Length)
            {
                throw new Java.Lang.IllegalArgumentException("Invalid column index " + columnIndex);
            }

            return _row.TryGetValue(_columns[columnIndex], out string value) ? value : null;
        }

        public void Close()
        {
        }
    }
}
