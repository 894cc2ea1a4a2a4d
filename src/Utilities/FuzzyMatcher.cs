using System;
using System.Collections.Generic;

namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    /// <summary>
    /// Sequential, case-insensitive fuzzy matching of a pattern against a string, with optional scoring.
    /// </summary>
    public static class FuzzyMatcher
    {
        /// <summary>
        /// Each pattern character must appear in the string in the same order, ignoring case. For
        /// example, "fm" matches "FuzzyMatcher" at indexes 0 and 5.
        /// </summary>
        public static bool FuzzyMatch(string stringToSearch, string pattern)
        {
            int patternIdx = 0;
            int stringIdx = 0;

            int pLength = pattern.Length;
            int sLength = stringToSearch.Length;

            // This is a greedy scan. Each pattern character takes the first later string character
            // equal to it, and the loop stops once the pattern is used up.
            for (; patternIdx != pLength && stringIdx != sLength; ++stringIdx)
            {
                if (char.ToLower(pattern[patternIdx]) == char.ToLower(stringToSearch[stringIdx]))
                {
                    ++patternIdx;
                }
            }

            // An empty pattern or an empty string never counts as a match.
            return pLength != 0 && sLength != 0 && patternIdx == pLength;
        }

        /// <summary>
        /// This scores the match as well. "ab" against "ab" scores 15: the first 'a' gets +10 for
        /// being on a boundary, and the next 'b' gets +5 for being consecutive. The score is
        /// computed even when there is no match, so callers must check the return value.
        /// </summary>
        public static bool FuzzyMatch(string stringToSearch, string pattern, out int outScore)
        {
            int totalOutScore = 0;

            // Set up
            int patternIdx = 0;
            int stringIdx = 0;

            int pLength = pattern.Length;
            int sLength = stringToSearch.Length;

            // Scoring params
            bool prevMatched = false;
            bool prevSeparator = true;
            bool prevLower = false;

            // Loop variables
            char? bestLetter = null;

            // Best match params
            char? bestLower = null;
            int? bestLetterIdx = null;

            int bestLetterScore = 0;
            List<int> matchedIndices = new List<int>();

            // Loop
            for (; stringIdx != sLength; ++stringIdx)
            {
                char? p = patternIdx != pLength ? pattern[patternIdx] : (char?)null;
                char s = stringToSearch[stringIdx];

                char? pLow = p.HasValue ? char.ToLower(p.Value) : (char?)null;
                char sLow = char.ToLower(s);
                char sHigh = char.ToUpper(s);

                // Handle matched chars
                bool nextMatch = pLow == sLow;
                bool rematch = bestLetter != null && bestLower == sLow;
                bool advanced = nextMatch && bestLetter != null;
                bool patternRepeat = bestLetter != null && p != null && bestLower == pLow;

                // This commits the held candidate, adding its score and index, once the pattern
                // moves past it. Both conditions need a held candidate, so bestLetterIdx is set
                // and the cast cannot fail.
                if (advanced || patternRepeat)
                {
                    // Apply best score so far
                    totalOutScore += bestLetterScore;

                    // Reset temp variables
                    matchedIndices.Add((int)bestLetterIdx);
                    bestLetter = bestLower = null;
                    bestLetterIdx = null;
                    bestLetterScore = 0;
                }


                // Update temp variables
                if (nextMatch || rematch)
                {
                    int newScore = 0;
                    // The leading penalty is -3 per skipped character, capped at -9. A first match
                    // at index 2 costs -6, and one at index 5 costs -9.
                    if (patternIdx == 0)
                    {
                        // Penalty for leading characters before the first match
                        totalOutScore += Math.Max(stringIdx * -3, -9);
                    }

                    // Score consecutive matches, or first pat match
                    if (prevMatched)
                    {
                        newScore += 5;
                    }

                    // Score boundary matches
                    if (prevSeparator)
                    {
                        newScore += 10;
                    }

                    // Score Camel Case matches
                    if (prevLower && s == sHigh && sLow != sHigh)
                    {
                        newScore += 10;
                    }

                    if (nextMatch)
                    {
                        ++patternIdx;
                    }

                    // With >=, a later candidate that scores the same replaces the held one.
                    // Replacing a held candidate costs -1.
                    if (newScore >= bestLetterScore)
                    {
                        if (bestLetter != null)
                        {
                            totalOutScore += -1;
                        }

                        bestLetter = s;
                        bestLower = char.ToLower((char)bestLetter);
                        bestLetterIdx = stringIdx;
                        bestLetterScore = newScore;
                    }

                    prevMatched = true;
                }
                else
                {
                    // Each character that matches nothing costs -1 and breaks the consecutive run.
                    totalOutScore += -1;
                    prevMatched = false;
                }

                // Bonus updates
                prevLower = s == sLow && !(sLow == sHigh);
                // Only '_' or a space starts a boundary. The start of the string also counts,
                // because this flag begins as true.
                prevSeparator = s == '_' || s == ' ';
            }

            // Apply best score
            if (bestLetter != null)
            {
                totalOutScore += bestLetterScore;
                matchedIndices.Add((int)bestLetterIdx);
            }

            outScore = totalOutScore;

            return patternIdx == pLength; // Return match result
        }
    }
}
