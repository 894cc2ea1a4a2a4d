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
            bool firstPatst = false;
            bool patstOnBoundary = true;
            bool previousPatstWasLower = false;

            // Loop variables
            char? c_currMatsItm = null;

            // Best match params
            char? c_maxMatsItm = null;
            int? ni_maxMatsItm = null;

            int maxScore = 0;
            List<int> idxMatches = new List<int>();

            // Loop
            for (; stringIdx != sLength; ++stringIdx)
            {
                char? p = patternIdx != pLength ? pattern[patternIdx] : (char?)null;
                char s = stringToSearch[stringIdx];

                char? pLow = p.HasValue ? char.ToLower(p.Value) : (char?)null;
                char sLow = char.ToLower(s);
                char sHigh = char.ToUpper(s);

                // Handle matched chars
                bool foundPatMatchsChMatch = pLow == sLow;
                bool patstMatchsChMatch = c_currMatsItm != null && c_maxMatsItm == sLow;
                bool foundPatAndPatstMatchScItm = foundPatMatchsChMatch && c_currMatsItm != null;
                bool foundPatMatch = c_currMatsItm != null && p != null && c_maxMatsItm == pLow;

                // This commits the held candidate, adding its score and index, once the pattern
                // moves past it. Both conditions need a held candidate, so ni_maxMatsItm is set
                // and the cast cannot fail.
                if (foundPatAndPatstMatchScItm || foundPatMatch)
                {
                    // Apply best score so far
                    totalOutScore += maxScore;

                    // Reset temp variables
                    idxMatches.Add((int)ni_maxMatsItm);
                    c_currMatsItm = c_maxMatsItm = null;
                    ni_maxMatsItm = null;
                    maxScore = 0;
                }


                // Update temp variables
                if (foundPatMatchsChMatch || patstMatchsChMatch)
                {
                    int startBonus = 0;
                    // The leading penalty is -3 per skipped character, capped at -9. A first match
                    // at index 2 costs -6, and one at index 5 costs -9.
                    if (patternIdx == 0)
                    {
                        // Penalty for leading characters before the first match
                        totalOutScore += Math.Max(stringIdx * -3, -9);
                    }

                    // Score consecutive matches, or first pat match
                    if (firstPatst)
                    {
                        startBonus += 5;
                    }

                    // Score boundary matches
                    if (patstOnBoundary)
                    {
                        startBonus += 10;
                    }

                    // Score Camel Case matches
                    if (previousPatstWasLower && s == sHigh && sLow != sHigh)
                    {
                        startBonus += 10;
                    }

                    if (foundPatMatchsChMatch)
                    {
                        ++patternIdx;
                    }

                    // With >=, a later candidate that scores the same replaces the held one.
                    // Replacing a held candidate costs -1.
                    if (startBonus >= maxScore)
                    {
                        if (c_currMatsItm != null)
                        {
                            totalOutScore += -1;
                        }

                        c_currMatsItm = s;
                        c_maxMatsItm = char.ToLower((char)c_currMatsItm);
                        ni_maxMatsItm = stringIdx;
                        maxScore = startBonus;
                    }

                    firstPatst = true;
                }
                else
                {
                    // Each character that matches nothing costs -1 and breaks the consecutive run.
                    totalOutScore += -1;
                    firstPatst = false;
                }

                // Bonus updates
                previousPatstWasLower = s == sLow && !(sLow == sHigh);
                // Only '_' or a space starts a boundary. The start of the string also counts,
                // because this flag begins as true.
                patstOnBoundary = s == '_' || s == ' ';
            }

            // Apply best score
            if (c_currMatsItm != null)
            {
                totalOutScore += maxScore;
                idxMatches.Add((int)ni_maxMatsItm);
            }

            outScore = totalOutScore;

            return patternIdx == pLength; // Return match result
        }
    }
}
