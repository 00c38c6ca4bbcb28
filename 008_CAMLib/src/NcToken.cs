/*
 * Splits one line of NC program text into a lazy sequence of tokens, each with a kind and, for
 * most kinds, the column and length of its text. Tokenize moves a single index along the line,
 * skips blanks, and stops at a comment, at an unrecognised character or at the end of the line.
 * Comment, Punctuation and some Unknown tokens have column and length zero.
 */
using System.Collections.Generic;
using System.Linq;

namespace CAMLib
{
    internal struct NcToken
    {
        public enum Types
        {
            Empty,      // 0
            Numeric,    // 1
            Comment,    // 2
            GCode,      // 3
            Punctuation,// 4
            Unknown,    // 5
            Variable,   // 6 
            LaserMethods,   // 7
        }
        /// <summary>
        /// A default struct: type Empty, with column and length zero.
        /// </summary>
        public static NcToken Empty = new NcToken();
        public ushort Column;
        public ushort Length;
        public readonly Types Type;
        static string[] LaserMethods = new string[] { "PM", "CM", "EM", "ZRH" };
        private NcToken(Types tokenType)
        {
            Type = tokenType;
        }
        private NcToken(Types tokenType, ushort idx, ushort len)
        {
            Type = tokenType;
            Column = idx;
            Length = len;
        }
        public static IEnumerable<NcToken> Tokenize(string line)
        {
            var contentLength = (ushort)line.Length;
            ushort idx = 0;
            char ch;
            ushort start;
            // Set for a number that follows P, so that number is yielded as Variable instead of
            // Numeric.
            bool isJMode = false;
            while (idx < contentLength)
            {
                isJMode = false;
                ch = line[idx];
                if (ch == ' ' || ch == '\t') // white space
                {
                    idx++;
                    continue;
                }
                if (ch == '(') // comment
                {
                    yield return new(Types.Comment);
                    yield break;
                }
                if (ch == '=') // punctuation
                {
                    yield return new(Types.Punctuation);
                    idx++;
                    continue;
                }
                start = idx;
                // A sign must be followed by a digit, '.' or 'P', or the line ends with Unknown.
                // The token's start keeps the sign, so "-P12" gives Variable at column 0 with
                // length 4.
                if (ch == '-' || ch == '+')
                {
                    idx++;
                    ch = idx < contentLength ? line[idx] : '\0';
                    if (ch == 'P')
                        isJMode = true;
                    else if (!char.IsDigit(ch) && ch != '.')
                    {
                        yield return new(Types.Unknown);
                        yield break;
                    }
                }
                // The match ignores case and takes everything from start to the end of the line.
                if (line.Substring(start, line.Length - start).ToLower() == "sheetrotation")
                    yield return new(Types.Variable, start, (ushort)(line.Length - start));

                if ("PCEZ".Contains(ch)) // lazer methods
                {
                    // The name length is 3 for Z (ZRH) and 2 for the others, but stays shorter
                    // when the line ends first, so Substring never runs past the end.
                    ushort tokLen = 1;
                    if (ch == 'Z')
                    {
                        if (idx + 2 < contentLength)
                            tokLen += 2;
                    }
                    else
                    {
                        if (idx + 1 < contentLength)
                            tokLen++;
                    }
                    var method = line.Substring(idx, tokLen);
                    // The name counts only if '=' comes right after it. "PM=5" gives LaserMethods
                    // (0,2), then Punctuation, then Numeric (3,1).
                    if (LaserMethods.Contains(method) && idx + tokLen < contentLength && line[idx + tokLen] == '=')
                    {
                        var tidx = idx;
                        // Moves idx onto the last letter of the name, then past it, so the next
                        // pass reads the '='.
                        idx += (ushort)(tokLen - 1);
                        yield return new(Types.LaserMethods, tidx, tokLen);
                        idx++;
                        continue;
                    }
                }

                if (ch == 'P') // variables
                {
                    isJMode = true;
                    ch = (++idx < contentLength) ? line[idx] : '\0';
                }
                // Consumes a run of digits and dots. For "X12.5", X gives GCode (0,1) and "12.5"
                // gives Numeric (1,4), which reaches the end of the line and stops.
                if (char.IsDigit(ch) || ch == '.')
                {
                    do
                    {
                        ch = (++idx < contentLength) ? line[idx] : '\0';
                    }
                    while (char.IsDigit(ch) || (ch == '.'));
                    yield return new(isJMode ? Types.Variable : Types.Numeric, start, (ushort)(idx - start));
                    if (ch == '\0')
                        yield break;
                    // Steps back so the idx++ at the end of the loop lands on the character that
                    // ended the run.
                    --idx;
                }
                else if ("FNXYGIJZLMQDC".Contains(ch))
                {
                    if (++idx < contentLength)
                    {
                        // Peeks at the next character, then moves idx back to the letter. A letter
                        // that nothing valid follows yields nothing and is skipped.
                        ch = line[idx--];

                        if (char.IsDigit(ch) || (ch == '-') || (ch == '+') || (ch == '.') || (ch == '=')) // careful ... LaserOn G65X + 0
                        {
                            yield return new(Types.GCode, idx, 1);
                        }
                    }
                    else
                    {
                        // A letter as the last character ends the line with Unknown.
                        yield return new(Types.Unknown);
                        yield break;
                    }
                }
                else
                {
                    // Any other character yields Unknown covering the rest of the line.
                    yield return new(Types.Unknown, start, (ushort)(contentLength - start));
                    yield break;
                }
                idx++;
            }
        }
    }
}
