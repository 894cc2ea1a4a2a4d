using System;
using System.Collections.Generic;

namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    /// <summary>
    /// Natural sort order for names: runs of digits are compared by their value, so "file2"
    /// comes before "file10", and the text between them is compared without regard to case.
    /// Null sorts first.
    /// </summary>
    class AlphaNumericConverter : IComparer<string>
    {
        /// <summary>
        /// Compares the two strings run by run, a digit run against a digit run by value and any
        /// other run by ordinal text ignoring case.
        /// </summary>
        public int Compare(string x, string y)
        {
            if (ReferenceEquals(x, y))
                return 0;
            if (x == null)
                return -1;
            if (y == null)
                return 1;

            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                int startX = i, startY = j;
                int result;

                if (IsDigit(x[i]) && IsDigit(y[j]))
                {
                    while (i < x.Length && IsDigit(x[i])) i++;
                    while (j < y.Length && IsDigit(y[j])) j++;

                    // Leading zeros carry no value; after trimming, the longer run is the larger
                    // number, and runs of equal length compare digit by digit.
                    var numberX = x.Substring(startX, i - startX).TrimStart('0');
                    var numberY = y.Substring(startY, j - startY).TrimStart('0');
                    result = numberX.Length != numberY.Length
                        ? numberX.Length.CompareTo(numberY.Length)
                        : string.CompareOrdinal(numberX, numberY);
                }
                else
                {
                    // A digit facing text yields an empty run on that side, so digits sort first.
                    while (i < x.Length && !IsDigit(x[i])) i++;
                    while (j < y.Length && !IsDigit(y[j])) j++;

                    result = string.Compare(x.Substring(startX, i - startX), y.Substring(startY, j - startY),
                        StringComparison.OrdinalIgnoreCase);
                }

                if (result != 0)
                    return result;
            }

            // Every run so far was equal, so the string with runs left over sorts last.
            return (x.Length - i).CompareTo(y.Length - j);
        }

        private static bool IsDigit(char c)
        {
            return c >= '0' && c <= '9';
        }
    }
}
