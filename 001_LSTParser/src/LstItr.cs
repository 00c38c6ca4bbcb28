/*
 * Reads LST lines as logical lines, joining every following physical line that begins with '*' or
 * '-' plus a space or tab onto the line before it. MoveNext reads one line ahead to find where a
 * logical line ends and holds the unmatched line back for the next call. LineNumber gives the
 * 1-based physical number of the first line of the current logical line. All lines are trimmed,
 * and Reset is not supported.
 */
namespace LSTParser;

using System.Collections;
using System.IO;

    class LstItr : IEnumerator<string>
    {
        public readonly int ItemCount;

        public LstItr(IEnumerable<string> lines)
        {
            // Counts the raw physical lines, which enumerates the source once before reading
            // starts.
            ItemCount = lines.Count();
            mItr = lines.GetEnumerator();
        }

        public int LineNumber { get; private set; }

        public string Current
        {
            get 
            {
                return mCurrentLine;
            }
        }

        public void Dispose()
        {
            // Nothing useful
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            // A line held back by the previous look-ahead is used before reading further; the
            // first line of the source is never treated as a continuation.
            if (mUngetLine != null || mItr.MoveNext())
            {
                mLineNumber += 1;
                LineNumber = mLineNumber;

                string combinedLine = (mUngetLine != null) ? mUngetLine : mItr.Current.Trim();
                mUngetLine = null;

                while (mItr.MoveNext())
                {
                    mLineNumber += 1;
                    string line = mItr.Current.Trim();
                    // A continuation marker needs a space or tab right after '*' or '-'; '*'
                    // continuations are appended as they stand.
                    if (line.Length > 1 && (line[0] == '*' || line[0] == '-') && (line[1] == ' ' || line[1] == '\t'))
                    {
                        bool isMinus = (line[0] == '-');
                        line = line.Substring(2).TrimStart();
                        // An empty '*' continuation is skipped, but a '-' continuation must carry
                        // at least two characters.
                        if (line.Length == 0 || (isMinus && line.Length < 2))
                        {
                            if (isMinus)
                                throw new FileFormatException("Line continuation with missing value continuation.");
                            continue;
                        }
                        // A '-' line continues a quoted value: the closing quote of the previous
                        // part and the opening quote of this part are both removed, with only
                        // blanks allowed between each quote and the split and one comma dropped
                        // from either side. "NAME='ABC'" followed by "- 'DEF'" gives
                        // "NAME='ABCDEF'"; commas on both sides throw.
                        if (isMinus)
                        {
                            bool endsWithCommaAndQuote = false;
                            int start = combinedLine.Length;
                            if (combinedLine.Last() == ',')
                            {
                                endsWithCommaAndQuote = true;
                                start--;
                            }
                            while (true)
                            {
                                char ch = combinedLine[--start];
                                if (ch == '\'')
                                    break;
                                if (ch != ' ' && ch != '\t')
                                    throw new FileFormatException("Line continuation with incorrect value split.");
                            }

                            int end = 0;
                            if (line[0] == ',')
                            {
                                if (endsWithCommaAndQuote)
                                    throw new FileFormatException("Line continuation with incorrect value split.");
                                end = 1;
                            }
                            while (true)
                            {
                                char ch = line[end++];
                                if (ch == '\'')
                                    break;
                                if (ch != ' ' && ch != '\t')
                                    throw new FileFormatException("Line continuation with incorrect value split.");
                            }

                            combinedLine = combinedLine.Substring(0, start) + line.Substring(end);
                        }
                        else
                            combinedLine += line;
                        continue;
                    }
                    // The first non-continuation line is held back and not counted, so the next
                    // call returns it with its own number.
                    mUngetLine = line;
                    mLineNumber -= 1;
                    break;
                }

                mCurrentLine = combinedLine;

                return true;
            }
            return false;
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }

        private IEnumerator<string> mItr;
        private string mCurrentLine;
        private string mUngetLine;
        private int mLineNumber;
    }
