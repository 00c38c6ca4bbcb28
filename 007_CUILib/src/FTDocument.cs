/*
 * Editable text is held as lines of runs, each run carrying a style number. Each string given to
 * FTDocument becomes one line with a single style-0 run, tabs turned into three spaces. Every edit
 * on a line (Append, Delete, Insert) rebuilds it through SetRaw as one style-0 run, so styles,
 * errors, tags and cached glyphs on its runs are dropped. FTRun also carries layout values (Glyph,
 * PtGlyph, Width) that are set elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace CUILib
{
    public class FTDocument
    {

        readonly List<FTLine> mLines = [];

        public FTDocument(IList<string> text)
        {
            foreach (var item in text)
            {
                var line = new FTLine();
                // Tabs expand to three spaces only here; text added later by Insert keeps its
                // tabs.
                line.Runs.Add(new FTRun(item.Replace("\t","   "), 0));
                mLines.Add(line);
            }
        }

        public string FullText
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var line in mLines)
                {
                    foreach (var run in line.Runs)
                        sb.Append(run.Text);
                    // Each line, the last included, ends with a line break.
                    sb.AppendLine();
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// The live list, so changes made through it show up in FullText.
        /// </summary>
        public List<FTLine> Lines => mLines;
    }

    public class FTLine
    {
        readonly List<FTRun> mRuns = [];

        public List<FTRun> Runs => mRuns;

        public string FullText 
        {
            get
            {
                // A single run needs no joining.
                if(mRuns.Count == 1)
                    return mRuns[0].Text;

                var sb = new StringBuilder();
                foreach (var run in FTRuns)
                    sb.Append(run.Text);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Counts spaces only; e.g. "   if x" gives 3.
        /// </summary>
        public int LeadingSpaceCount => FullText.TakeWhile(a => a == ' ').Count();

        public List<FTRun> FTRuns
        {
            // A new list each time: adding or removing through FTRuns leaves the line's runs
            // unchanged.
            get => [.. mRuns];
        }
        public int FullTextLength => mRuns.Sum(a => a.Text.Length);

        public void Append(FTLine other) => SetRaw(FullText + other.FullText);

        public void Delete(int start, int cols)
        {
            var s = FullText;

            // int.MaxValue means "to the end of the line"; otherwise start plus cols must stay
            // within the text, or string.Remove throws.
            if (cols == int.MaxValue)
                SetRaw(s[..start]);
            else
                SetRaw(s.Remove(start, cols));
        }

        public void Insert(int position, string text)
        {
            // An insert past the end is ignored rather than padded.
            if (position > FullText.Length)
                return;
            SetRaw(FullText.Insert(position, text));
        }

        /// <summary>
        /// Clears only Glyph; PtGlyph and Width keep their old values.
        /// </summary>
        public void ResetGlyphs() => mRuns.ForEach(a => a.Glyph = null);
        public void SetRaw(string text)
        {
            mRuns.Clear();
            mRuns.Add(new FTRun(text, 0));
        }
    }

    public class FTRun
    {
        public readonly string Text;
        public int NStyle;
        public string Error;
        public object Tag;
        public GlyphRun Glyph;
        public Point PtGlyph;
        public double Width;

        public FTRun(string text, int nStyle)
        {
            Text = text;
            NStyle = nStyle;
        }

        public override string ToString()
        {
            var r = Text;

            // A set error is shown after the text, e.g. "abc (ERROR:bad)".
            if (Error is not null)
                r += " (ERROR:" + Error + ")";

            return r;
        }
    }

}
