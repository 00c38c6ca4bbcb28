/*
 * Splits one NC line into tokens lazily, scanning characters with a single index. A semicolon
 * makes the rest of the line a comment, and double quotes delimit strings. A fixed set of
 * characters become punctuation, with "<<" as the only operator. Signed or unsigned digit runs
 * become numbers, and an address letter directly followed by a digit, sign, point or "=" becomes a
 * GCode token. Any other run up to a terminator becomes a literal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LSTParser
{
    internal class NcToken
    {
        public enum Types
        {
            String,
            Literal,
            Numeric,
            Comment,
            Punctuation,
            Operator,
            GCode
        }

        public readonly Types Type;
        /// <summary>
        /// Chr is set for GCode and punctuation tokens, and Str for all other types.
        /// </summary>
        public readonly char Chr;
        public readonly string Str;

        private NcToken(char gcodeLetter)
        {
            Type = Types.GCode;
            Chr = gcodeLetter;
        }

        private NcToken(Types tokenType, string tokenValue)
        {
            Type = tokenType;
            Str = tokenValue;
        }

        private NcToken(Types tokenType, char tokenValue)
        {
            Type = tokenType;
            Chr = tokenValue;
        }

        public static IEnumerable<NcToken> Tokenize(string line)
        {
            for(int length = line.Length, i = 0;  i < length;  ++i)
            {
                char chr = line[i];
                if(chr == ' ' || chr == '\t')
                    continue;
                if(chr == ';')
                {
                    yield return new NcToken(Types.Comment, line.Substring(i + 1));
                    yield break;
                }
                if(chr == '"')
                {
                    int start = i + 1;
                    do
                    {
                        // A quote with no closing partner before the end of the line throws.
                        if(++i >= length) throw new FileFormatException("Missing closing quote");
                    }
                    while(line[i] != '"');
                    yield return new NcToken(Types.String, line.Substring(start, i - start));
                }
                else if("(),=/*<>[]".Contains(chr))
                {
                    if(chr == '<')
                    {
                        // A single "<" steps the index back and is returned as punctuation.
                        if(++i < length  &&  line[i] == '<')
                        {
                            yield return new NcToken(Types.Operator, "<<");
                            continue;
                        }
                        --i;
                    }
                    yield return new NcToken(Types.Punctuation, chr);
                }
                else
                {
                    int start = i;
                    if(chr == '-'  ||  chr == '+')
                    {
                        // A sign not followed by a digit or point is emitted alone as punctuation;
                        // for example "-X" gives "-" and then continues at X.
                        chr = (++i < length) ? line[i] : '\0';
                        if(!char.IsDigit(chr)  &&  chr != '.')
                        {
                            yield return new NcToken(Types.Punctuation, line[--i]);
                            continue;
                        }
                    }

                    if(char.IsDigit(chr)  ||  chr == '.')
                    {
                        do
                        {
                            chr = (++i < length) ? line[i] : '\0';
                        }
                        while(char.IsDigit(chr)  ||  chr == '.');
                        // After the digits the index sits on the first non-number character and is
                        // stepped back so the loop's increment lands on it; "X10.5" gives GCode X,
                        // then Numeric "10.5".
                        yield return new NcToken(Types.Numeric, line.Substring(start, i - start));
                        if(chr == '\0')
                            yield break;
                        --i;
                        continue;
                    }
                    else
                    if("NXYGIJABZFM".Contains(chr))
                    {
                        if(++i < length)
                        {
                            // Peeks at the next character and restores the index, so the letter
                            // alone becomes the token.
                            chr = line[i--];
                            if(char.IsDigit(chr)  ||  chr == '-'  ||  chr == '+'  ||  chr == '.'  ||  chr == '=')
                            {
                                yield return new NcToken(line[i]);
                                continue;
                            }
                        }
                        else
                        {
                            // A candidate letter at the very end of the line becomes a
                            // one-character literal.
                            yield return new NcToken(Types.Literal, line.Last().ToString());
                            yield break;
                        }
                    }

                    string  terminators = " ;\t()=,-+/*><\0";
                    // A literal runs until a space, tab, semicolon, parenthesis, "<", ">", sign,
                    // "*", "/", comma, "=" or line end; for example "RPL=45" gives literal "RPL".
                    while(!terminators.Contains(chr = (++i < length) ? line[i] : '\0')) { }
                    yield return new NcToken(Types.Literal, line.Substring(start, i - start));
                    if(chr == '\0')
                        yield break;
                    --i;
                }
            }
        }

    }
}
