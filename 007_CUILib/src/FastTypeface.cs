/*
 * Builds WPF GlyphRuns for strings in one font. It caches each character's glyph index and advance
 * width, so the font's maps are queried only on the first use of that character.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace CUILib
{
    public class FastTypeface
    {
        GlyphTypeface mGTF;
        Dictionary<ushort, ushort> mIndex = [];
        Dictionary<ushort, double> mWidth = [];

        public FastTypeface(FontFamily ff, FontStyle style, FontWeight weight)
        {
            var tf = new Typeface(ff, style, weight, FontStretches.Normal);
            // mGTF is left null when the typeface has no glyph data.
            tf.TryGetGlyphTypeface(out mGTF);
        }

        public GlyphRun MakeGlyphRun(string text, double size, Point pt, out double totalwidth)
        {
            int len = text.Length;
            var glyphIndices = new ushort[len];
            var advanceWidths = new double[len];
            double w = 0;
            for (int i = 0; i < len; i++)
            {
                double aw;
                // Each UTF-16 code unit is looked up on its own, with no shaping and no joining of
                // surrogate pairs.
                ushort ch = (ushort)text[i];
                ushort gi;
                if (!mIndex.TryGetValue(ch, out gi))
                {
                    // A character the font lacks maps to glyph 0, and a missing width counts as 0.
                    if (!mGTF.CharacterToGlyphMap.TryGetValue(ch, out gi)) gi = 0;
                    if (!mGTF.AdvanceWidths.TryGetValue(gi, out aw)) aw = 0;
                    mIndex.Add(ch, gi);
                    mWidth.Add(ch, aw);
                }
                else aw = mWidth[ch];
                glyphIndices[i] = gi;
                // Advance widths are in em units; e.g. 0.5 at size 20 gives 10 device-independent
                // units.
                aw *= size;
                w += aw;
                advanceWidths[i] = aw;
            }
            totalwidth = w;
            // Glyphs start at pt, the baseline origin, with no per-glyph offsets.
            return new GlyphRun(mGTF, 0, false, size, glyphIndices, pt, advanceWidths, null, null, null, null, null, null);
        }

        public GlyphTypeface GTF => mGTF;
    }
}
