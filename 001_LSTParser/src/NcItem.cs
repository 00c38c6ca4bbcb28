/*
 * Turns one NC program line into a sequence of items by reading the tokens from NcToken.Tokenize
 * through a one-step unget iterator. Letter words with a numeric value become NcWord items, and
 * comments pass through. A literal followed by an opening parenthesis becomes a subroutine call
 * with its parameters. ROT and AROT become rotation items carrying an angle, and an ASPLINE BTAN
 * clause yields its X and Y values. Tokens matching none of these patterns are dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LSTParser
{
    internal class NcItem
    {
        public enum Types
        {
            Comment,
            NcWord,
            NcROT,
            NcAROT,
            Literal,
            SubCall
        }

        public readonly Types Type;
        /// <summary>
        /// Set only for NcWord items, where it holds the address letter.
        /// </summary>
        public readonly char Chr;
        public readonly string Str;
        /// <summary>
        /// Set only for SubCall items and null for every other type.
        /// </summary>
        public readonly List<string> Parameters;

        private NcItem(char chr, string numericLiteral)
        {
            Type = Types.NcWord;
            Chr = chr;
            Str = numericLiteral;
        }

        private NcItem(Types type, string str)
        {
            Type = type;
            Str = str;
        }

        private NcItem(string subName, List<string> parameters)
        {
            Type = Types.SubCall;
            Str = subName;
            Parameters = parameters;
        }

        public static IEnumerable<NcItem> Parse(string line)
        {
            // The iterator allows one token of lookahead to be pushed back, which the call and ROT
            // branches rely on.
            var itr = new UngetItr<NcToken>(NcToken.Tokenize(line));
            while(true)
            {
                var tkn = itr.GetNext();
                if(tkn == null) yield break;

                // String, numeric, punctuation and operator tokens at this level have no case and
                // are skipped.
                switch(tkn.Type)
                {
                    case NcToken.Types.GCode:
                        // check for numeric literal param
                        var tkn2 = itr.GetNext();
                        // The token after a letter is consumed whether or not it is numeric, and N
                        // words are dropped, so "N10 X5" yields only X with "5".
                        if(tkn2.Type == NcToken.Types.Numeric)
                        {
                            if(tkn.Chr != 'N')
                                yield return new NcItem(tkn.Chr, tkn2.Str);
                        }
                        break;
                    case NcToken.Types.Comment:
                        yield return new NcItem(Types.Comment, tkn.Str);
                        break;
                    case NcToken.Types.Literal:
                        var nxtTkn = itr.GetNext();
                        if(nxtTkn != null  &&  nxtTkn.Type == NcToken.Types.Punctuation  &&  nxtTkn.Chr == '(')
                        {
                            // OK.  We have a subroutine call
                            bool isInsideStr = false;

                            var parms = new List<string>();
                            while(true)
                            {
                                // The flag flips on every pass, so odd passes read a parameter and
                                // even passes read the separator after it.
                                isInsideStr = !isInsideStr;
                                nxtTkn = itr.GetNext();
                                if(nxtTkn == null)
                                    throw new FileFormatException("Missing ')'");
                                else if(isInsideStr)
                                {
                                    // An immediate ")" in the first parameter slot ends an empty
                                    // call with no parameters.
                                    if(parms.Any()  ||  nxtTkn.Type != NcToken.Types.Punctuation  ||  nxtTkn.Chr != ')')
                                    {
                                        if(nxtTkn.Type == NcToken.Types.String)
                                        {
                                            var tkn3 = itr.GetNext();
                                            // A string followed by the "<<" operator ends parsing
                                            // of the call at once, without adding the string.
                                            if(tkn3 != null  &&  tkn3.Type == NcToken.Types.Operator)
                                            {
                                                // only one parameter and it starts and ends with double-quotes;
                                                // and the string value is likely only being used as a comment.
                                                break;
                                            }
                                            // Otherwise the lookahead token is pushed back so the
                                            // next pass sees it as the separator.
                                            itr.Unget();
                                        }
                                        parms.Add(nxtTkn.Str);
                                    }
                                    else
                                        break;
                                }
                                else if(nxtTkn.Type == NcToken.Types.Punctuation)
                                {
                                    // Punctuation other than "," or ")" in a separator slot does
                                    // nothing, and the next pass treats the following token as a
                                    // parameter.
                                    if(nxtTkn.Chr == ',')
                                        continue;
                                    else if(nxtTkn.Chr == ')')
                                        break;
                                }
                                else
                                    break;
                            }
                            // Example: SUB("A",5) tokenizes as SUB, "(", A, ",", 5, ")" and yields
                            // a SubCall named SUB with parameters "A" and "5".
                            yield return new NcItem(tkn.Str, parms);
                        }
                        else
                        {
                            // Pushes back the token after the literal so the ROT and ASPLINE
                            // checks below read it again.
                            itr.Unget();
                            nxtTkn = null;

                            if(tkn.Str == "ROT"  ||  tkn.Str == "AROT")
                            {
                                bool isAbsolute = (tkn.Str == "AROT");
                                nxtTkn = itr.GetNext();
                                // For example "ROT RPL=45" yields NcROT with "45", while a
                                // non-numeric value after "=" yields nothing. Without RPL the item
                                // gets angle "0", and the token read here is not pushed back.
                                if(nxtTkn != null  &&  nxtTkn.Str == "RPL")
                                {
                                    nxtTkn = itr.GetNext();
                                    if(nxtTkn != null  &&  nxtTkn.Chr == '=')
                                    {
                                        nxtTkn = itr.GetNext();
                                        if(nxtTkn.Type == NcToken.Types.Numeric)
                                            yield return new NcItem(isAbsolute ? Types.NcAROT : Types.NcROT, nxtTkn.Str);
                                    }
                                    else
                                        throw new FileFormatException("Missing '=' after RPL");
                                }
                                else
                                    yield return new NcItem(isAbsolute ? Types.NcAROT : Types.NcROT, "0");
                                nxtTkn = null;
                            }
                            else if(tkn.Str == "ASPLINE")
                            {
                                nxtTkn = itr.GetNext();
                                if(nxtTkn != null  &&  nxtTkn.Str == "BTAN")
                                {
                                    nxtTkn = itr.GetNext();
                                    // Any break in the BTAN X value Y value sequence ends the
                                    // parse of the whole line, not just this clause.
                                    if(nxtTkn == null  ||  nxtTkn.Type != NcToken.Types.GCode  ||  nxtTkn.Chr != 'X') yield break;

                                    nxtTkn = itr.GetNext();
                                    if(nxtTkn == null  ||  nxtTkn.Type != NcToken.Types.Numeric) yield break;
                                    yield return new NcItem('X', nxtTkn.Str);

                                    nxtTkn = itr.GetNext();
                                    if(nxtTkn == null  ||  nxtTkn.Type != NcToken.Types.GCode  ||  nxtTkn.Chr != 'Y') yield break;

                                    nxtTkn = itr.GetNext();
                                    if(nxtTkn == null  ||  nxtTkn.Type != NcToken.Types.Numeric) yield break;
                                    yield return new NcItem('Y', nxtTkn.Str);
                                }
                                else
                                    itr.Unget();
                                nxtTkn = null;
                            }
                            else
                                yield return new NcItem(Types.Literal, tkn.Str);
                        }
                        break;
                }
            }
        }
    }
}
