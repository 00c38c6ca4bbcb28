/*
 * Splits one line of comma separated values into items and records whether each one was quoted,
 * unquoted or empty. Parse runs a lazy iterator, so format errors are thrown while the result is
 * enumerated, not when Parse is called.
 */
namespace LSTParser
{
    using System.Collections.Generic;
    using System.IO;

    internal class Csv
    {
        public readonly Types Type;
        public readonly string Value;
        public enum Types
        {
            Quoted,
            Unquoted,
            Empty
        }

        Csv(Types csvType, string csvItem)
        {
            Type = csvType;
            Value = csvItem;
        }

        public static IEnumerable<Csv> Parse(string line)
        {
            return ParseInternal(line);
        }

        static IEnumerable<Csv> ParseInternal(string line, char chQuote = '\'')
        {
            // Because of the added comma every field, the last one included, ends at a comma, so
            // the IndexOf calls below always find one. An empty line yields a single Empty item,
            // and a trailing comma yields an extra Empty item.
            line += ","; // A small kludge to simplify the parse loop
            int col = 0;
            while (col < line.Length)
            {
                char ch = line[col];
                // Blanks between fields are skipped one character at a time.
                if (ch == ' ' || ch == '\t')
                {
                }
                else if (ch == chQuote)
                {
                    int start = col + 1;
                    // A quote inside a quoted field cannot be escaped: 'a''b' ends the field after
                    // a and then throws, because the character after the closing quote is not a
                    // comma.
                    col = line.IndexOf(chQuote, start);
                    if (col == -1)
                        throw new FileFormatException("Missing closing quote");
                    var str = line.Substring(start, col - start);
                    while (line[++col] == ' ' || line[col] == '\t') ;
                    if (line[col] != ',')
                        throw new FileFormatException(string.Format("Unexpected character after string: {0}", line[col]));
                    yield return new Csv(Types.Quoted, str);
                }
                else if (ch == ',')
                {
                    yield return new Csv(Types.Empty, string.Empty);
                }
                else
                {
                    int start = col;
                    // An unquoted value runs to the next comma and keeps its inner blanks. Leading
                    // blanks were already skipped and trailing blanks are trimmed.
                    col = line.IndexOf(',', start);
                    yield return new Csv(Types.Unquoted, line.Substring(start, col - start).TrimEnd());
                }
                // Moves past the comma that ended the field, or past the blank just skipped.
                ++col;
            }
        }
    }
}
