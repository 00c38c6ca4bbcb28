/*
 * Parses single NC blocks. ParseNcBlock strips an optional N line number and any ';' comment,
 * IsNcCycle recognises TC_ cycle calls and splits off their parameter text, and IsGCode turns a
 * block of letter-number words into G_Codes. ExtractDouble is the shared number scanner, and its
 * return value tells the callers how far to advance.
 */
namespace LSTParser
{
    using System;
    using System.Globalization;
    using System.IO;

    [System.Diagnostics.DebuggerStepThrough]
    public static class NcParser
    {
        public static Tuple<int, string> ParseNcBlock(string ncBlock)
        {
            // Returns null for empty or blank input.
            if (ncBlock.Length == 0 || string.IsNullOrWhiteSpace(ncBlock))
                return null;
            if (char.IsWhiteSpace(ncBlock[0]))
                ncBlock = ncBlock.TrimStart();
            // When there is no N word, the returned line number is -1.
            double lineNo = -1;
            if (ncBlock[0] == 'N')  // Line no is optional
            {
                // ExtractDouble returns how many number characters follow the N, so offset + 1
                // skips the N and its digits: "N10 G1" leaves " G1". An N with no digits makes
                // double.Parse throw on an empty string.
                int offset = ExtractDouble(ncBlock, 1, out lineNo);
                ncBlock = ncBlock.Substring(offset + 1);   // Skip the 'N' and the line number
            }
            var commentOfs = ncBlock.IndexOf(';');
            if (commentOfs != -1)
                ncBlock = ncBlock.Substring(0, commentOfs);
            // The cast truncates a fractional line number, so N10.5 gives 10. Blanks before the
            // comment are kept.
            return Tuple.Create((int)lineNo, ncBlock);
        }


        /// <summary>
        /// Any text that starts with TC_ counts as a cycle. The name runs up to the first '(' or
        /// ';', or to the end. The parameters are the text between '(' and the next ')', and null
        /// if there is no '('. For example, "TC_X(1,2)" gives the name TC_X and the parameters
        /// "1,2".
        /// </summary>
        public static bool IsNcCycle(string str, out string cycleName, out string parameters)
        {
            cycleName = parameters = null;
            if (!str.StartsWith("TC_"))
                return false;
            for(int i=3; i < str.Length; i++)
            {
                char ch = str[i];
                if (ch == '(')
                {
                    cycleName = str.Substring(0, i);
                    int end = str.IndexOf(')', i);
                    if (end == -1)
                        throw new FileFormatException("Missing ')'");
                    parameters = str.Substring(i + 1, end - i - 1);
                    return true;
                }
                if (ch == ';')
                {
                    cycleName = str.Substring(0, i);
                    return true;
                }
            }
            cycleName = str;
            return true;
        }

        public static bool IsGCode(string str, out G_Codes codes)
        {
            codes = ParseGCodes(str);
            return codes != null;
        }

        static G_Codes ParseGCodes(string str)
        {
            double val;
            bool bPars = false;
            int mValue = G_Codes.EmptyInt;
            int regFValue = G_Codes.EmptyInt;
            int gValue = G_Codes.EmptyInt;
            float xCoord = G_Codes.EmptyFloat, yCoord = G_Codes.EmptyFloat;
            float iCoord = G_Codes.EmptyFloat, jCoord = G_Codes.EmptyFloat;
            float aCoord = G_Codes.EmptyFloat;
            G_Codes.Bits bits = 0;

            try
            {
                // The loop stops one short of the end because every word needs a following
                // character, so a lone letter at the end, as in "G1 X", is ignored.
                for (int i = 0; i < str.Length - 1; ++i)
                {
                    char ch = str[i];
                    if (ch == ' ')
                        continue;
                    char chNext = str[i + 1];
                    // Any other character, including lowercase letters, or a letter not followed
                    // by a digit or '-', rejects the whole block: "G1 Z5" returns null.
                    if (("GXYIJAFM".IndexOf(ch) == -1) ||
                        (!char.IsDigit(chNext) && chNext != '-'))
                        return null;
                    // Skips the number just read; the loop's ++i then moves past its last
                    // character. A malformed number such as "X--1" throws inside ExtractDouble and
                    // ends in the catch below, which returns null.
                    i += ExtractDouble(str, i + 1, out val);
                    switch (ch)
                    {
                        case 'G':
                            // G823 only sets the flag, and only the first other G word is kept, so
                            // "G1 G823 G2" gives G 1 with the flag set. For the other letters a
                            // later word overwrites an earlier one.
                            if ((int)val == 823)
                                bits |= G_Codes.Bits.G823;
                            else if (gValue == G_Codes.EmptyInt)
                                gValue = (int)val;
                            break;
                        case 'X': xCoord = (float)val; break;
                        case 'Y': yCoord = (float)val; break;
                        case 'I': iCoord = (float)val; break;
                        case 'J': jCoord = (float)val; break;
                        // F and M are truncated to int, so F12.9 stores 12.
                        case 'F': regFValue = (int)val; break;
                        case 'M': mValue = (int)val; break;
                        case 'A': aCoord = (float)val; break;
                        default: throw new FileFormatException(string.Format("Unsupported NC word '{0}'", ch));
                    }
                    bPars = true; // We need at least one G-Codes word
                }
            }
            catch
            {
                return null;
            }
            // A string of blanks yields null because no word was read.
            return bPars ? new G_Codes(gValue, regFValue, mValue, xCoord, yCoord, iCoord, jCoord, aCoord, bits) : null;
        }

        /// <summary>
        /// Scans digits, '.' and '-' starting at offset and parses them with the invariant culture.
        /// It returns the number of characters consumed, not the end index: "G1.5X" from offset 1
        /// reads 1.5 and returns 3. An empty run or a misplaced sign throws FormatException.
        /// </summary>
        public static int ExtractDouble(string str, int offset, out double value)
        {
            var ofsBeg = offset;
            while (offset < str.Length && (char.IsDigit(str[offset]) || str[offset] == '.' || str[offset] == '-'))
                offset++;
            var len = offset - ofsBeg;
            value = double.Parse(str.Substring(ofsBeg, len), CultureInfo.InvariantCulture);
            return len;
        }

    }
}
