/*
 * Turns NC programs into an editable model for a laser-cutting CAM library. An LST file is first
 * rewritten by ProcessLST as a DIN text file in the hidden DINs folder, and DINFile then parses
 * that DIN; any other extension yields null. The abstract members carry the parsed result (lines,
 * line-to-segment map, contours, parts, sheet data). The concrete methods edit it: remnant cuts,
 * wire-joint widths and laser methods are written into ModifiedLines, which each edit rebuilds
 * from a fresh copy of Lines, so edits do not accumulate. Conversion state lives in static fields
 * that LoadNCCodeFile resets before each LST conversion, and UnHandledCodes and ProductionPlan
 * read those same fields, so every instance sees the values left by the latest load. After
 * parsing, CheckForRemnant fills RemnantCut, which AddRemnantCut and DeleteRemnantCut rely on.
 */
using Flux.API;
using LSTParser;
using PelbeRex;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using static CAMLib.NCDrawing;
using static System.FormattableString;
using System.Globalization;

namespace CAMLib
{
    /// <summary>
    /// CheckForRemnant reads Contours and SheetSize right after a subclass is constructed, so
    /// values that a subclass sets later are not seen by remnant detection.
    /// </summary>
    public abstract class NCCodeFile
    {
        private string _mProgramFile;
        private const int NCThumbnailSize = 96;
        private const int NCThumbnailDPI = 96;

        public abstract int Count { get; protected set; }
        public abstract NCDrawing Drawing { get; protected set; }
        public abstract bool RotateGeometry { get; protected set; }
        /// <summary>
        /// Indexed by the line numbers of Lines. GetSegment returns Item3 for a line, and
        /// AddRemnantCut treats Item1 as a block number and uses the entry's array index as the
        /// insert position in ModifiedLines.
        /// </summary>
        public abstract (int, int, NCSegment)[]? LineInfo { get; protected set; }
        /// <summary>
        /// SetLaserPage replaces only Item2 and keeps Item1 and Item3 as they are.
        /// </summary>
        public abstract (int, string, bool) LaserPageInfo { get; protected set; }
        public abstract string[] Lines { get; protected set; }
        /// <summary>
        /// Limits the LineInfo search in AddRemnantCut to the main program's lines.
        /// </summary>
        public abstract int MainPrgLinesCount { get; protected set; }
        public abstract string Material { get; protected set; }
        public abstract string ProgramNumber { get; protected set; }
        public abstract NCPart[] Parts { get; protected set; }
        public abstract Size2 SheetSize { get; }
        public abstract double Thickness { get; protected set; }
        public abstract NCContour[] Contours { get; protected set; }
        public abstract double EstimateTime { get; protected set; }

        /// <summary>
        /// Returns null for an empty or missing path and for any extension other than .lst or .din,
        /// compared case-insensitively; iEditmode is only passed through to DINFile. An .lst input
        /// is converted first and the DIN it produced is what gets parsed, so FilePath points at
        /// the generated file, not the original.
        /// </summary>
        public static NCCodeFile? LoadNCCodeFile(string filename, bool iEditmode = false)
        {
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
                return null;

            var fileinfo = new FileInfo(filename);
            var name = fileinfo.Name;
            var ext = Path.GetExtension(filename).ToLower();
            // A new list rather than Clear: a list fetched from an earlier load keeps its
            // contents, while UnHandledCodes on every instance now returns this one.
            sUnhandledCodes = new();

            if (ext == ".lst")
            {
                // Converted files go to a DINs folder under Lib.ProgramsPath, which is created
                // with the hidden attribute on first use.
                var dins = Path.Combine(Lib.ProgramsPath, "DINs");
                if (!Directory.Exists(dins))
                    Directory.CreateDirectory(dins).Attributes |= FileAttributes.Hidden;

                // The conversion state is static and would otherwise carry block numbers,
                // counters, subprogram and microjoint lists, the production plan and the
                // tool-table name over from the previous LST.
                scM1014 = scDuplicates = sBlkNumber = 0;
                sSubPgms = new();
                sMJsInfo = new();
                sPlan = null;
                sMJName = sTTName = "";
                siNanoJoint = siM1014 = siFlyLine = siMicroJoint = false;

                // ProcessLST returns the .din path even when conversion failed; in that case it
                // wrote an empty file, which is still handed to DINFile below.
                filename = ProcessLST(filename);
                ext = Path.GetExtension(filename).ToLower();
            }

            NCCodeFile? file;
            if (ext == ".din")
                file = new DINFile(filename, iEditmode);
            else
                return null;

            file.FilePath = filename;
            file.Name = Path.GetFileNameWithoutExtension(name); // To get rid of weird file names which has info concatenated with '.'
            // Remnant detection runs on the freshly parsed contours before the caller receives the
            // object.
            file.CheckForRemnant();
            // sUnhandledCodes is static and cleared per load, so only a conversion fills it.
            if (sUnhandledCodes.Count == 0)
                return file;
            // Writes the static list back to itself through the property; the instance holds no
            // copy of its own.
            file.UnHandledCodes = sUnhandledCodes;
            // Unknown LST codes are only reported on the console here; the load still succeeds and
            // returns the file.
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("Unknown LST codes in file " + name + ": " + string.Join(",", sUnhandledCodes));
            Console.ResetColor();
            return file;
        }
        /// <summary>
        /// Static, so handlers receive messages from every instance and from ProcessLST, which
        /// raises it with the conversion error text before writing an empty DIN.
        /// </summary>
        public static event Action<string>? NCException;
        /// <summary>
        /// Adds one or two straight cuts that separate the unused sheet strip beyond the parts,
        /// written as new DIN blocks into ModifiedLines. Returns -1 when a remnant cut already
        /// exists, -2 for a zero sheet size, -3 when neither the strip along X nor the one along Y
        /// is at least minWidth, and 1 on success. Example: sheet 3000×1500, bound X 0..2000, Y
        /// 0..1200, cutOffset 10, minWidth 100 gives cuts at x=2010 and y=1210.
        /// </summary>
        public int AddRemnantCut(float minWidth, float cutOffset, float sheetMeasure, float pierceDist)
        {
            if (RemnantCut.Count != 0) // Already contains remnant cut
                return -1;
            if (SheetSize.IsZero)
                return -2;

            double sheetX = 0, sheetY = 0;
            var width = SheetSize.X;
            var height = SheetSize.Y;

            var d = Drawing.Bound;
            // Takes whichever bound edge lies farther from zero, then moves it outward by
            // cutOffset away from zero, so a layout in negative coordinates is handled the same
            // way; e.g. XMax 2000, XMin 0, cutOffset 10 gives 2010.
            var prtX = (Math.Abs(d.XMax) > Math.Abs(d.XMin) ? d.XMax : d.XMin);
            prtX = prtX < 0 ? prtX - cutOffset : prtX + cutOffset;
            var prtY = (Math.Abs(d.YMax) > Math.Abs(d.YMin) ? d.YMax : d.YMin);
            prtY = prtY < 0 ? prtY - cutOffset : prtY + cutOffset;

            // The strip width is measured against a sheet that starts at 0,0, matching sheetX and
            // sheetY; e.g. 3000 - 2010 = 990 along X.
            var remnantX = width - prtX;
            var remnantY = height - prtY;
            if (remnantX < minWidth && remnantY < minWidth)
                return -3;

            // Each entry is (axis, cut coordinate, strip area), so the area decides which cut
            // comes first when both strips qualify.
            var list = new List<(int, double, double)>(2); // 0 - x, 1 - y
            if (remnantX >= minWidth)
                list.Add((0, prtX, remnantX * height));
            if (remnantY >= minWidth)
                list.Add((1, prtY, remnantY * width));
            // With both strips, the larger area is cut first: 990×1500 = 1,485,000 beats 290×3000
            // = 870,000, so the vertical cut at x=2010 comes first and the horizontal one at
            // y=1210 runs only from x=0 up to 2010.
            var cond = list.Count == 2;
            // if list.Count == 1 or both are having same area, then doesn't matter the value of axis
            if (cond)
                list = list.OrderByDescending(a=>a.Item3).ToList();
            var (axis,val,area) = list.First();

            // The end point of the last contour's last segment stands for where the head finishes,
            // so the first cut starts from whichever sheet edge is nearer to it; Contours and its
            // last contour's Segments must be non-empty here.
            var lastCutPl = Contours.Last().Segments.Last().Seg.B;
            (Point2, Point2, Point2, Point2)? pts;
            (Point2, Point2, Point2, Point2)? secpts = null;
            if (axis == 0)
            {
                pts = GetVerticalLine(val, sheetY, height, lastCutPl, false);
                // The second cut's far end is the first cut's coordinate, so it stops at the first
                // cut instead of crossing the whole sheet; the point passed in is not used when
                // iSecond is true.
                if(cond)
                    secpts = GetHorizontalLine(list.Last().Item2, sheetX, val, pts.Value.Item4, true);
            }
            else
            {
                pts = GetHorizontalLine(val, sheetX, width, lastCutPl, false);
                if (cond)
                    secpts = GetVerticalLine(list.Last().Item2, sheetY, val, pts.Value.Item4, true);
            }

            // The cut is inserted before the main program's last line that maps to a positive block
            // number below int.MaxValue. That keeps program end codes after the new blocks.
            var lastSeg = LineInfo.Take(MainPrgLinesCount).LastOrDefault(x => x.Item1 is > 0 and < int.MaxValue);
            var ind = Array.IndexOf(LineInfo, lastSeg);
            // New blocks take the numbers after that block: N+1 for the first cut and N+2 for the
            // second.
            var remnantInsertAfterLineNum = lastSeg.Item1;
            var strs = GetLines(remnantInsertAfterLineNum + 1, pts.Value, false);
            if (cond)
                strs.AddRange(GetLines(remnantInsertAfterLineNum + 2, secpts.Value,true));
            ModifiedLines = Lines.ToList();
            // Inserting at the found index puts the cut lines before that line.
            ModifiedLines.InsertRange(ind, strs);
            return 1;

            (Point2, Point2, Point2, Point2) GetHorizontalLine(double yVal, double xMin, double xMax, Point2 last, bool iSecond)
            {
                // Returns (start, outside start, end, outside end). Start sits sheetMeasure inside
                // xMin and its outside point half a sheetMeasure beyond it. For the first cut the
                // end is pulled in by sheetMeasure, its outside point is pushed half beyond xMax,
                // and the tuple is reversed when last is nearer xMax; e.g. xMin 0, xMax 3000,
                // sheetMeasure 20 gives x 20, -10, 2980, 3010. For the second cut the end is only
                // shortened by pierceDist and the result is always reversed, so it starts next to
                // the first cut.
                var start = new Point2(xMin + sheetMeasure, yVal);
                var startOut = new Point2(xMin - sheetMeasure * 0.5, yVal);
                var end = new Point2(xMax, yVal);
                var endOut = new Point2(xMax, yVal);
                var reversed = iSecond;
                if (iSecond)
                    end = end.WithX(end.X - pierceDist);
                else
                {
                    reversed = last.DistTo(end) < last.DistTo(new Point2(xMin, yVal));
                    endOut = end.WithX(end.X + sheetMeasure * 0.5);
                    end = end.WithX(end.X - sheetMeasure);
                }
                return reversed ? (end, endOut, start, startOut) : (start, startOut, end, endOut);
            }

            (Point2, Point2, Point2, Point2) GetVerticalLine(double xVal, double yMin, double yMax, Point2 last, bool iSecond)
            {
                // Same construction as GetHorizontalLine along Y at a fixed X, choosing the
                // direction by the distance from last to the yMax and yMin ends.
                var start = new Point2(xVal, yMin + sheetMeasure);
                var startOut = new Point2(xVal, yMin - sheetMeasure * 0.5);
                var end = new Point2(xVal, yMax);
                var endOut = new Point2(xVal, yMax);
                var reversed = iSecond;
                if (iSecond)
                    end = end.WithY(end.Y - pierceDist);
                else
                {
                    reversed = last.DistTo(end) < last.DistTo(new Point2(xVal, yMin));
                    endOut = end.WithY(end.Y + sheetMeasure * 0.5);
                    end = end.WithY(end.Y - sheetMeasure);
                }
                return reversed ? (end, endOut, start, startOut) : (start, startOut, end, endOut);
            }
        }
        /// <summary>
        /// Removes each recorded remnant cut from a fresh copy of Lines, from the line before
        /// contour.Index through EndLineNum + 1; e.g. Index 50 and EndLineNum 62 removes indices 49
        /// to 63, which is 15 lines. RemnantCut itself is left unchanged.
        /// </summary>
        public void DeleteRemnantCut()
        {
            if (RemnantCut.Count == 0)
                return;

            ModifiedLines = Lines.ToList();
            // Each removal runs from the higher range down, so earlier indices stay valid.
            foreach (var contour in RemnantCut.OrderByDescending(c => c.Index))
            {
                var gotoIndex = contour.Index - 1;
                var len = contour.EndLineNum + 2 - gotoIndex;
                ModifiedLines.RemoveRange(gotoIndex, len);
            }
        }
        /// <summary>
        /// Writes a plain-text listing of the sheet, every contour with its methods and every
        /// segment with its call stack to path, overwriting an existing file; null methods are
        /// omitted and a null ZRetract prints as 0.
        /// </summary>
        public void Dump(string path)
        {
            var bd = Drawing.Bound;
            using (var dump = new StreamWriter(path))
            {
                dump.WriteLine(
                    $"Sheet size: {SheetSize.X}, {SheetSize.Y} Bound: {bd.XMin} {bd.YMin} {bd.XMax} {bd.YMax}");
                dump.WriteLine($"Contours count: {Contours.Length}");
                foreach (var contour in Contours)
                {
                    dump.WriteLine($"Contour {contour.Id} -------------------------------------------------------");
                    dump.WriteLine(
                        $"Contour info : {contour.Index} {contour.ContourId} {contour.BlockNumber} {contour.IsAbsoluteDimensioning} {contour.EndLineNum}");
                    foreach (var pl in contour.Plines)
                        dump.WriteLine(pl);
                    var pm = contour.PierceMethod;
                    var cm = contour.CutMethod;
                    var em = contour.LaserEndMethod;
                    var rh = contour.ZRetract;
                    if (pm != null)
                    {
                        dump.WriteLine("PIERCE METHOD :");
                        dump.Write($"Id: {(int) pm.PierceID},  Height control: {pm.Heightcontrol},  Beam ON: {pm.Beam},  ");
                        dump.WriteLine($"Cool time: {pm.CooltimeOFF},  Side air blow: {pm.Sideairblow},  Burr clean: {pm.Burrclean}, Frequency ramp: {pm.FrequencyRamp}");
                    }
                    if (cm != null)
                    {
                        dump.WriteLine("CUT METHOD :");
                        dump.Write(
                            $"Process: {(int) cm.Process},  Contour: {(int) cm.Contour},  Height control: {(int) cm.Heightcontrol},  ");
                        dump.WriteLine($"Leadin param: {cm.LeadIN},  Prehole: {cm.Prehole},  Flycontrol: {cm.Flycontrol},  Retrace Lead-in: {cm.LeadInRetrace}, RemnantCut: {cm.RemnantCut}");
                    }

                    if (em != null)
                    {
                        dump.WriteLine("END METHOD :");
                        dump.Write(
                            $"Id: {(int) em.EndID},  Frog jump: {em.Frogjump},  Freeze height control: {em.FreezeHC},  ");
                        dump.WriteLine($"End parameter: {em.Endparam},  Wirejoint: {em.Beam}");
                    }

                    var zrh = rh == null ? 0 : rh.Height;
                    dump.WriteLine(
                        $"ZRH: {zrh} IsWirejointed: {contour.HasWireJoint} Wirejoint Width: {contour.WireJointWidth} Segs count: {contour.Segments.Length}");
                    foreach (var seg in contour.Segments)
                    {
                        dump.WriteLine($"Segment {seg.Index} --------------------");
                        dump.WriteLine($"Type: {seg.SegType} Length: {seg.Seg.Length} Geometry: {seg.Geometry}");
                        dump.WriteLine("Call stack :");
                        var stack = seg.CallStack;
                        dump.WriteLine($"Program No: {stack.ProgramNo} Line No: {stack.LineNo} Logic counter: {stack.LogicCounter}");
                    }
                }
            }
        }
        /// <summary>
        /// lineNum is an index into LineInfo, the same numbering as Lines; null comes back when
        /// LineInfo is missing or lineNum is past its end.
        /// </summary>
        public NCSegment? GetSegment(int lineNum)
        {
            if (LineInfo == null || lineNum >= LineInfo.Length )
                return null;
            
            return LineInfo[lineNum].Item3;
        }
        public List<NCContour>? GetSimilarContours(NCContour contour)
        {
            if (contour == null)
                return null;
            var similar = new List<NCContour>();
            // A missing method compares equal to a missing one. A contour with more Plines than the
            // given one throws here, and the catch returns whatever was collected up to that point.
            // The result can therefore be a partial list, never null for a non-null contour.
            try
            {
                foreach (var c in Contours)
                {
                    // Methods are compared by Value, so contours match only with the same
                    // settings, while wire-joint widths may differ by up to 0.01.
                    var cond1 = c.PierceMethod?.Value == contour.PierceMethod?.Value
                                && c.CutMethod?.Value == contour.CutMethod?.Value
                                && c.LaserEndMethod?.Value == contour.LaserEndMethod?.Value
                                && c.ZRetract?.Value == contour.ZRetract?.Value
                                && c.WireJointWidth.EQ(contour.WireJointWidth, 0.01);
                    var cond2 = true;
                    // The shape test starts at index 1, so Plines[0] of either contour is never
                    // compared; each later Pline must be similar within 0.01.
                    for (var i = 1; i < c.Plines.Length; i++)
                    {
                        if (contour.Plines[i].SimilarTo(c.Plines[i], false, 0.01) == null)
                        {
                            cond2 = false;
                            break;
                        }
                    }
                
                    if (cond1 && cond2)
                        similar.Add(c);
                }
            }
            catch 
            {
            }
            return similar;
        }
        /// <summary>
        /// Returns every contour whose HasWireJoint is set, in Contours order; the list is empty,
        /// not null, when there are none.
        /// </summary>
        public List<NCContour>? GetWirejointedContours()
        {
            var list = new List<NCContour>();
            foreach (var contour in Contours)
            {
                if(contour.HasWireJoint)
                    list.Add(contour);
            }
            return list;
        }
        /// <summary>
        /// Sets the wire-joint gap of each contour in similar to width. Line numbers from CallStack
        /// and Index refer to the original Lines, so diff holds how many lines to subtract to reach
        /// the same line in ModifiedLines, and nxt holds the lowest index from which that shift
        /// applies. similar is reversed and has entries removed in place, so the caller's list is
        /// changed.
        /// </summary>
        public void ModifyWireJoint(double width, List<NCContour> similar)
        {
            ModifiedLines = Lines.ToList();
            similar.Reverse(); // reverse becoz we are iterating similar geometries from backward
            var diff = (ushort)0;
            var nxt=int.MaxValue;
            var linesAdded = 0;
            var sameContour = new List<NCContour>();
            for (var i = 0; i < similar.Count; i++)
            {
                var c = similar[i];
                var lineNum = c.Segments.Last().CallStack.LineNo;
                // A contour ending below nxt lies before every edit made so far, so its line
                // numbers need no shift.
                if (nxt > lineNum)
                    diff = 0;
                // When a ContourId has a single contour, only its last line is rewritten;
                // otherwise the contour is joined to the next one with that ContourId, wrapping
                // from the last to the first, e.g. index 2 of 3 uses index 0.
                sameContour = Contours.Where(a => a.ContourId == c.ContourId).ToList();
                if (sameContour.Count == 1)
                {
                    var line = GetNC(lineNum, width, c);
                    lineNum -= diff;
                    ModifiedLines[lineNum] = line;
                    continue;
                }
                
                var x = sameContour.IndexOf(c) + 1;
                var suceeding = sameContour[x % (sameContour.Count)];
                ModifyWireJoint(c, suceeding);
            }
            return;

            // Rewrites current's last line through GetNC with suceeding's first part segment, then
            // removes or moves the lines between them. iAdd makes the removal count toward diff
            // and linesAdded, and iSkip stops right after the rewrite.
            void ModifyWireJoint(NCContour current, NCContour suceeding, bool iAdd = false, bool iSkip = false)
            {
                var lineNum = current.Segments.Last().CallStack.LineNo;
                var newIndex = lineNum - diff;
                var seg = suceeding.GetFirstPartSeg();
                ModifiedLines[newIndex] = GetNC(lineNum, width, current, seg);
                if(iSkip)
                    return; // No deletion required
                
                var segLineNum = seg.CallStack.LineNo - diff;
                if (segLineNum < newIndex) // Currently updated contour geometry comes after next contour in code file,
                //so instead of removing wirejointed geometry, we can just move segment code of next contour before (modified) wire jointed geometry
                {
                    var toMoveIndex = similar.IndexOf(suceeding);
                    if (toMoveIndex != -1)
                    {
                        // Pieces that follow one another in both sameContour and similar are
                        // rewritten here first and dropped from similar.
                        var gatheredLines = GatherSimilarLines(current.Id, current.ContourId, sameContour.IndexOf(current) + 1, sameContour, toMoveIndex, similar);
                        foreach ((NCContour prev, NCContour next) in gatheredLines)
                        {
                            ModifyWireJoint(prev, next, true, (gatheredLines.Count == 1) && current.Id==next.Id);
                            similar.Remove(prev);
                        }
                    }
                    var lines = new List<string>();
                    var toMoveFrom = suceeding.Index;
                    var toMoveTo = suceeding.Segments.Last().CallStack.LineNo;
                    if (nxt < toMoveFrom)
                        toMoveFrom -= diff;
                    if (nxt < toMoveTo)
                        toMoveTo -= diff;
                    toMoveTo += linesAdded;
                    // Copies the successor's lines from its first part segment through its last
                    // line, extended by linesAdded, so they can be placed again before the removal
                    // below.
                    for (var i = segLineNum; i <= toMoveTo; i++)
                    {
                        lines.Add(ModifiedLines[i]);
                    }

                    toMoveFrom--; // index is 1 lower becoz of the "G22 J" code appended at below 
                    // The copied lines go in at current.EndLineNum shifted by diff, then the
                    // successor's old block is cut out; diff grows by that length and nxt moves to
                    // segLineNum, so contours handled later map their lines past this point.
                    var insertAt = current.EndLineNum - diff;
                    ModifiedLines.InsertRange(insertAt, lines);
                    var len = (ushort)(toMoveTo - toMoveFrom + 3); // 3 extra (G22 J line + wirejoint distance decimal calculation + If isCircle then half circle angle calculation)
                    diff += len;
                    nxt = segLineNum;
                    ModifiedLines.RemoveRange(toMoveFrom, len);
                    linesAdded = 0;
                }
                else
                {
                    // Removes the lines strictly between the rewritten line and the successor's
                    // first segment, e.g. newIndex 40 and segLineNum 45 remove indices 41 to 44.
                    var removeRange = (ushort)(segLineNum - newIndex - 1);
                    if (iAdd)
                    {
                        diff += removeRange;
                        if(newIndex < nxt)
                            nxt = newIndex;
                        linesAdded += suceeding.Segments.Length-1;
                    }
                    ModifiedLines.RemoveRange(newIndex + 1, removeRange);
                }
                return;
            }
        }
        /// <summary>
        /// Raises the static NCException event with msg; nothing happens when no handler is
        /// attached.
        /// </summary>
        public void OnNCException(string msg)
        {
            NCException?.Invoke(msg);
        }
        /// <summary>
        /// Renders the drawing at 768×384, swapped to 384×768 in portrait mode, at 96 DPI with the
        /// sheet size; the background is dark grey under Lib.IsTesting and transparent otherwise,
        /// and nothing is written when Drawing is null.
        /// </summary>
        public void SaveAsPng(string filename)
        {
            const int w = 768, h = 384;
            var isPortrait = Lib.IsPortraitMode;
            Drawing?.SaveAsPNG(isPortrait ? h : w, isPortrait ? w : h, 96, SheetSize,
                Lib.IsTesting ? new Color32(59, 59, 59) : Color32.Transparent, filename);
        }
        /// <summary>
        /// Picks the nearest segment within dist and angle and returns the contour with its
        /// ContourID, or null when nothing is near or the hit is a traverse move.
        /// </summary>
        public NCContour? SelectContour(System.Windows.Point pt, double dist, double angle)
        {
            var seg = SelectSeg(pt, dist, angle);
            if (seg == null || seg.SegType == ESegmentType.Traverse)
                return null;
            return Contours.FirstOrDefault(c => c.Id == seg.ContourID);
        }
        public NCSegment? SelectSeg(System.Windows.Point pt, double dist, double angle) =>
            Drawing.GetClosestSegmentTo(pt, dist, angle).Item1;
        public void SetLaserPage(string page) => LaserPageInfo = (LaserPageInfo.Item1, page, LaserPageInfo.Item3);
        /// <summary>
        /// Copies one laser setting of selected onto every contour in similar by text replacement
        /// in a fresh ModifiedLines, on the line each method records in LineNum. An unknown prop
        /// changes no line, and every occurrence of the old text on that line is replaced.
        /// </summary>
        public void UpdateLaserMethod(string prop, NCContour selected, List<NCContour> similar)
        {
            ModifiedLines = Lines.ToList();
            foreach (var c in similar)
            {
                switch (prop)
                {
                    case "PierceMethod":
                    {
                        var value = selected.PierceMethod!.GetValue();
                        var pierceMethod = c.PierceMethod;
                        Replace(pierceMethod!.LineNum, "PM=" + pierceMethod.Value, value);
                        break;
                    }
                    case "CutMethod":
                    {
                        var value = selected.CutMethod!.GetValue();
                        var cutMethod = c.CutMethod;
                        Replace(cutMethod!.LineNum, "CM=" + cutMethod.Value, value);
                        break;
                    }
                    case "LaserEndMethod":
                    {
                        var value = selected.LaserEndMethod!.GetValue();
                        var laserEnd = c.LaserEndMethod;
                        Replace(laserEnd!.LineNum, "EM=" + laserEnd.Value, value);
                        break;
                    }
                    case "ZRetract":
                    {
                        var z = c.ZRetract;
                        // ZRH is rebuilt from selected's Height with invariant formatting, so the
                        // number is written with a decimal point whatever the current culture.
                        Replace(z!.LineNum, "ZRH=" + z.Value, Invariant($"ZRH={selected.ZRetract!.Height}"));
                        break;
                    }
                }
            }
            return;

            void Replace(int idx, string oldVal, string newVal)
            {
                // Line indices at or past the end of ModifiedLines are skipped.
                if (idx >= ModifiedLines.Count) return;
                var line = ModifiedLines[idx];
                ModifiedLines[idx] = line.Replace(oldVal, newVal);
            }
        }

        public string? FilePath { get; private set; }
        public List<string>? ModifiedLines { get; private set; }
        public string Name { get; private set; }
        /// <summary>
        /// Filled by CheckForRemnant with the straight sheet-spanning contours found at the end or
        /// start of Contours; AddRemnantCut refuses to add another while it is non-empty.
        /// </summary>
        public List<NCContour> RemnantCut { get; private set; } = new();
        public string? ProgramFile {
            get => _mProgramFile;
            set => _mProgramFile = value;
        }

        /// <summary>
        /// Backed by the static list, so every instance returns the unknown codes of the most
        /// recent load.
        /// </summary>
        public List<string> UnHandledCodes
        {
            get => sUnhandledCodes;
            set => sUnhandledCodes = value;
        }
        /// <summary>
        /// Also static: set by ProcessLST when the LST has a production table, cleared at the start
        /// of each LST load and untouched by a direct DIN load, which therefore keeps the previous
        /// plan.
        /// </summary>
        public ProductionPlan? ProductionPlan
        {
            get => sPlan;
            set => sPlan = value;
        }
        protected NCCodeFile()
        {
        }

        /// <summary>
        /// Strips traverse segments from both contours in place, which CheckForRemnant undoes
        /// afterwards. A contour qualifies only with exactly two Plines whose second one, once
        /// cleaned up, is a straight line running edge to edge across the sheet; CutsSheet reports
        /// which axis.
        /// </summary>
        private void AreSheetCutContours(NCContour a, NCContour? b)
        {
            // Remove all traverses
            a.Segments = a.Segments.Where(x => x.SegType != ESegmentType.Traverse).ToArray();
            b.Segments = b.Segments.Where(x => x.SegType != ESegmentType.Traverse).ToArray();
            if (a.Plines.Length != 2)
                return;
            var straight = a.Plines[1].Clone().Cleanup(true, 0);
            if (!straight.IsStraight())
                return;
            var sheetPt = new Point2(SheetSize.X, SheetSize.Y);
            var xy = CutsSheet(straight, sheetPt);
            if(xy != -1)
            {
                RemnantCut.Add(a);
            }
            if (b == null || b.Plines.Length != 2)
                return;
            var straight2 = b.Plines[1].Clone().Cleanup(true, 0);
            if (!straight2.IsStraight())
                return;
            if (xy == -1)
            {
                if (CutsSheet(straight2, sheetPt) == -1)
                    return;
                RemnantCut.Add(a);
                RemnantCut.Add(b);
                return;
            }

            // Once a has crossed the sheet, b only needs to reach a's line: after a vertical a at
            // x=2010, a horizontal b must span x 0 to 2010 at its own Y.
            sheetPt = xy == 0 ? new Point2(straight.P1.X, straight2.P1.Y) : new Point2(straight2.P1.X, straight.P1.Y);
            if (CutsSheet(straight2, sheetPt) != -1)
                RemnantCut.Add(b);
        }
        /// <summary>
        /// Checks the last two contours first and, only when that finds nothing, the first two.
        /// Segments are saved before each check and restored after, since AreSheetCutContours
        /// filters them in place.
        /// </summary>
        private void CheckForRemnant()
        {
            if (Contours == null || Contours.Length < 2 || SheetSize.IsZero)
                return;

            var last = Contours.Length;
            var secondLast = last - 1;

            var lpl = Contours[last - 1];
            var slpl = Contours[last - 2];
            var bl1 = lpl.Segments;
            var bl2 = slpl.Segments;
            AreSheetCutContours(lpl, secondLast - 1 < 0 ? null : slpl);
            lpl.Segments = bl1;
            slpl.Segments = bl2;
            if (RemnantCut.Count != 0)
                return;

            lpl = Contours[0];
            slpl = Contours[1];

            bl1 = lpl.Segments;
            bl2 = slpl.Segments;
            AreSheetCutContours(lpl, last == 1 ? null : slpl);
            lpl.Segments = bl1;
            slpl.Segments = bl2;
        }
        /// <summary>
        /// Returns 0 for a vertical line at its X covering y=0 to pt.Y, 1 for a horizontal line
        /// covering x=0 to pt.X, and -1 otherwise; the Contains test decides coverage.
        /// </summary>
        private int CutsSheet(Pline p,Point2 pt)
        {
            var (p1,p2) = (p.P1, p.P2);

            // vertical
            if (p1.X.EQ(p2.X) && p.Contains(new Point2(p1.X, 0), new Point2(p2.X, pt.Y)))
                return 0;
            // horizontal
            if (p1.Y.EQ(p2.Y) && p.Contains(new Point2(0, p1.Y), new Point2(pt.X, p2.Y)))
                return 1;
            return -1;
        }
        /// <summary>
        /// Builds the DIN block for one cut from the four points of GetHorizontalLine or
        /// GetVerticalLine, rounded to three decimals and formatted invariantly. The first cut
        /// rapids to point 1, moves out to point 2, switches on with the lead-in code, returns to
        /// point 1, cuts to point 3 and leaves to point 4; the second cut goes straight from point
        /// 2 to point 3 with its own PM and CM values.
        /// </summary>
        private List<string> GetLines(int blockNo, (Point2, Point2, Point2, Point2) pts, bool iSecond)
        {
            var x1 = Math.Round(pts.Item1.X, 3);
            var y1 = Math.Round(pts.Item1.Y, 3);
            var x2 = Math.Round(pts.Item2.X, 3);
            var y2 = Math.Round(pts.Item2.Y, 3);
            var x3 = Math.Round(pts.Item3.X, 3);
            var y3 = Math.Round(pts.Item3.Y, 3);
            var x4 = Math.Round(pts.Item4.X, 3);
            var y4 = Math.Round(pts.Item4.Y, 3);
            var strs = new List<string>()
            {
                $"G20 X{blockNo}",
                $"N{blockNo} (Remnant Cut)",
                "G90",
                Invariant($"G0 X{x1} Y{y1}"),
                iSecond ? "PM=3.000 CM=100.000" : "PM=0.000 CM=102.020",
                "EM=1.000 ZRH=40",
                "Update_Param",
                "G61",
                "M14",
                "M1011 (Distance Regulation OFF)",
                Invariant($"G1 X{x4} Y{y4}"),
                "M15(Laser OFF)",
                "G40 E1",
            };
            var s = iSecond
                ? new List<string>()
                {
                    Invariant($"G1 X{x2} Y{y2}"),
                    Invariant($"G1 X{x3} Y{y3}"),
                }
                : new List<string>()
                {
                    Invariant($"G1 X{x2} Y{y2}"),
                    "M1014 (Switch on the Laser beam with lead in parameter)",
                    Invariant($"G1 X{x1} Y{y1}"),
                    "M1012 (Distance Regulation ON)",
                    Invariant($"G1 X{x3} Y{y3}"),
                };
            // Index 9 is just before the M1011 line, so the cut moves sit between M14 and the
            // distance-regulation-off line.
            strs.InsertRange(9, s);
            return strs;
        }
        private string GetNC(int lineNum, double width, NCContour c, NCSegment? s = null)
        {
            var validLine = Lines[lineNum].ToUpper();
            var first = c.GetSegWithoutWireJoint(s?.Seg);
            var last = c.Segments.Last();
            var wire = first.Value;
            var sl = last.Seg;
            var wirePer = width / wire.Length;
            var per = wire.IsCircle &&
                      (sl.IsCircle && last.IsCWCircle || !sl.IsCCW)
                ? wirePer
                : 1.0 - wirePer;
            var pt = wire.GetPointAt(per);
            var xVal = Math.Round(pt.X, 3);
            var yVal = Math.Round(pt.Y, 3);
            if (!c.IsAbsoluteDimensioning)
            {
                xVal -= sl.A!.X;
                yVal -= sl.A.Y;
            }
            var N = "";
            // Copies N and the digits right after it, e.g. "N120 G01 X5" yields "N120 ".
            if (validLine.StartsWith("N"))
            {
                N = "N";
                for (var i = 1; i < validLine.Length && validLine[i].IsDigit(); i++)
                    N += validLine[i];
                N += " ";
            }
            if (last.Seg.IsCurved)
            {
                N += (sl.IsCircle ? !last.IsCWCircle : sl.IsCCW) ? "G03 " : "G02 ";
                N += Invariant($"X{xVal} Y{yVal} I{Math.Round(sl.Center.X - sl.A!.X, 3)} J{Math.Round(sl.Center.Y - sl.A.Y, 3)}");
            }
            else
            {
                N += Invariant($"G01 X{xVal} Y{yVal}");
            }
            return N;
        }
        /// <summary>
        /// Walks forward through contours from index i and backward through similar from index j at
        /// the same pace, collecting (piece, next piece) pairs while both lists name the same
        /// contour. It stops at a piece with another ContourId or when it comes back to id.
        /// </summary>
        private List<(NCContour, NCContour)> GatherSimilarLines(int id, int cId, int i,List<NCContour> contours, int j, List<NCContour> similar)
        {
            var k = 0;
            var list = new List<(NCContour, NCContour)>();
            var num = contours.Count;
            var curContour = contours[(i + k) % num];
            // Walking back past the front of similar wraps to its end.
            while (curContour.Id == similar[((j - k) % similar.Count + similar.Count) % similar.Count].Id)
            {
                if (curContour.ContourId != cId || curContour.Id == id)
                {
                    break;
                }
                k++;
                var precContour = contours[(i + k) % num];
                list.Add((curContour, precContour));
                curContour = precContour;
            }
            return list;
        }
        /// <summary>
        /// Converts an LST job into DIN text and writes it to a .din of the same base name in the
        /// DINs folder, returning that path. A header comes from the job tables, then the main
        /// program and each subprogram it calls are rewritten line by line. Any exception,
        /// including the sheet limit and an M1014 count mismatch, empties the output so a blank DIN
        /// is written.
        /// </summary>
        private static string ProcessLST(string fileName)
        {
            var dinFile = Path.Combine(Lib.ProgramsPath, "DINs", Path.GetFileNameWithoutExtension(fileName) + ".din");
            var lstFileText = File.ReadAllText(fileName);

            var contents = new List<string>();

            // Lines starting with any of these are dropped from the output.
            var skipInfo = new[]
            {
                    "TC_SHEET_TECH",
                    "TC_SHEET_LOAD",
                    ";GOTOF ENTRY_LASER",
                    ";ENTRY_LASER:",
                    "TC_PART_END",
                };
            // TC_POS_LEVEL and TC_LASER_OFF share one case that turns their parentheses into
            // R[...] arguments.
            var arr = new[]
            {
                    "TC_POS_LEVEL",
                    "TC_LASER_OFF",
                };
            var frogJumpCmds = new[]
            {
                    "TC_SYNC_POS_SUPPRESS_ON",
                    "TC_SYNC_POS_SUPPRESS_OFF",
                };
            // Prefixes that mark motion or mode lines when scanning already written lines backward
            // or forward.
            var gCmds = new[]
            {
                    "G00", "G01", "G02", "G03", "X", "Y", "G91", "G90",
                };
            List<Tuple<string, bool, bool, List<string>>>? progs = null;
            List<LstTable>? tables = null;
            try
            {
                // CreateJob yields the programs and named tables that everything below reads;
                // iAbsMode later selects the G90 or G91 header line.
                var obj = JobUtil2.CreateJob(lstFileText, out progs, out tables, out var iInch,
                    out var iSheetMeasure, out var iAbsMode);
                LstTable lstTable = GetTable("EINRICHTEPLAN_INFO");
                // The header's first five lines are the program title, machine, user and both
                // sheet sizes; the Job_Size_X case later inserts its values at index 5, right
                // after them.
                contents.Add("%1(" + lstTable.GetS(0, 110).Replace(".LST", ".DIN") + ")");
                // A known machine is chosen when its NCName contains the table's value; otherwise
                // the raw value is written.
                var machine = Machine.Available.FirstOrDefault(x => x.NCName.Contains(lstTable.GetS(0, 10)));
                if (machine != null)
                    contents.Add("(MACHINE: " + machine.NCName + ")");
                else
                    contents.Add("(MACHINE: " + lstTable.GetS(0, 10) + ")");
                contents.Add("(USER: " + lstTable.GetS(0, 70)+ ")");
                var estimateTime = lstTable.GetS(0, 150);

                lstTable = GetTable("SHEET_TECH");
                var sheetSizeX = lstTable.GetS(0, 20);
                var sheetSizeY = lstTable.GetS(0, 30);
                var sheetThick = lstTable.GetS(0, 40);
                contents.Add("Sheet_Size_X = " + sheetSizeX);
                contents.Add("Sheet_Size_Y = " + sheetSizeY);

                lstTable = GetTable("LTT_CALLS");
                var ltt = "";
                // Without an LTT_CALLS table the name stays empty; otherwise it is the first run
                // of capitals followed by digits.
                if (lstTable != null)
                    ltt = Regex.Match(lstTable.GetS(0, 10), "[A-Z]+[0-9]+").Value;

                lstTable = GetTable("FERTIGUNG_AUFTRAG_TMP");
                if (lstTable != null)
                {
                    var sheets = new List<ProductionPlanInfo>();
                    var prevEndIndex = 1;
                    var sheetCount = 0;
                    var totalLines = lstFileText.Split(Environment.NewLine).ToList();
                    foreach (var row in lstTable.Rows)
                    {
                        var blkStartIndex = totalLines.IndexOf("BD", prevEndIndex);
                        var blkEndIndex = totalLines.IndexOf("BD", blkStartIndex + 1);
                        if (blkEndIndex == -1)
                            blkEndIndex = totalLines.Count;
                        // SHEET_LOAD_DATA is read at row 0 for every sheet, so each entry gets the
                        // same load settings, with the thickness taken from SHEET_TECH.
                        var table = GetTable("SHEET_LOAD_DATA");
                        SheetLoadInfo? sli = null;
                        if (table != null)
                            sli = new SheetLoadInfo()
                            {
                                LoadingStackNum = 0,
                                UnloadingStackNum = 0,
                                SuctioncupGroupNum1 = table.GetS(0, 110),
                                SuctioncupGroupNum2 = table.GetS(0, 120),
                                SuctioncupGroupNum3 = table.GetS(0, 130),
                                SuctioncupGroupNum4 = table.GetS(0, 140),
                                PeelingType = Convert.ToByte(table.GetS(0, 80)),
                                DoubleSheetDetector = Convert.ToByte(table.GetS(0, 30)),
                                SheetThickness = Convert.ToSingle(sheetThick, CultureInfo.InvariantCulture)
                            };
                        sheets.Add(new ProductionPlanInfo
                        {
                            Program = row[1],
                            State = ProductionPlanInfo.EState.Pending,
                            Actual = 0,
                            Target = Convert.ToUInt16(row[4]),
                            Contents = totalLines.Take(new Range(blkStartIndex, blkEndIndex)).ToArray(),
                            SheetLoadInfo = sli
                        });
                        prevEndIndex = blkStartIndex + 1;
                        sheetCount++;
                        // The 101st row throws, so a plan holds at most 100 sheets.
                        if(sheetCount == 101)
                            throw new NCException(CAMLib.NCException.ExceptionType.SubJobCountExceeded.X());
                    }
                    // SheetInfo joins the LTT name and sheet sizes, e.g. "-3000-1500" when there
                    // is no LTT_CALLS table.
                    sPlan = new ProductionPlan()
                    {
                        Program = lstTable.Rows[0][0],
                        Info = sheets,
                        State = ProductionPlan.EState.Active,
                        SheetInfo = $"{ltt}-{sheetSizeX}-{sheetSizeY}"
                    };
                }
                if (iAbsMode)
                    contents.Add("G90");
                else
                    contents.Add("G91");
                contents.Add("M15");
                contents.Add("G17 D=SheetRotation");
                contents.Add("CheckBoundPrg");
                contents.Add("");
                contents.Add("(*The below code changes to LST*)");

                // The main program is written first; its calls fill sSubPgms, and the loop below
                // rereads Count on each pass so subprograms called from subprograms are written
                // too.
                var mainPgm = progs.FirstOrDefault(x => x.Item2);
                // Item1 is program name
                // Item2 is false if it is local subprogram
                // Item4 holds the program lines
                if (mainPgm != null)
                    WriteMainProgram(mainPgm, estimateTime);
                contents.Add("");
                for (var i = 0; i < sSubPgms.Count; i++)
                {
                    var tup = sSubPgms[i];
                    WriteMainProgram(tup.Item2, estimateTime, tup.Item1 ?? "");
                }
                contents.Add("");
                // The end block number is int.MaxValue, matching the EndBlockNumber header;
                // AddRemnantCut skips lines with that block number when choosing where to insert.
                contents.Add("N2147483647");
                contents.Add("CallBoundPrg");
                contents.Add("G99");

                // scM1014 rises for each M1014 written and falls for each M1015, while
                // scDuplicates counts repeat calls of laser subprograms; differing totals abort
                // the conversion.
                if (scM1014 != scDuplicates)
                    throw new Exception(CAMLib.NCException.ExceptionType.M1014SyncError.X());

            }
            catch (Exception ex)
            {
                // Errors are logged and raised through NCException, and the output is emptied, so
                // the DIN written below has no lines.
                var msg="Error while converting LST " + fileName + " to DIN: " + ex.Message;
                Log.Error(Log.EModule.Program, msg);
                NCException?.Invoke(msg);
                contents.Clear();
            }

            using (var sw = new StreamWriter(dinFile))
                contents.ForEach(x => sw.WriteLine(x));

            return dinFile;

            (string, string, string, string, int, string) GetLaserPramInfo(string line,
                Tuple<string, bool, bool, List<string>> pgm,int i=0)
            {
                // Collects the TC_UPDATE_PARAM arguments for a TC_LASER_ON line. It finds the
                // insert position by walking back from the second-to-last written line past
                // TC_SHEET_THICK and motion lines, then scans the program from i until
                // TC_LASER_OFF or the first joint code, setting the matching flag and noting a
                // microjoint name.
                var supplementaries = Split(line);
                var startInd = contents.Count-2;
                for (; startInd >= 0; startInd--)
                {
                    var trimmedLine = Regex.Replace(contents[startInd], "(N)[0-9]+", "").Trim();
                    // stop at the first line that is neither TC_SHEET_THICK nor an NC command
                    if(!trimmedLine.StartsWith("TC_SHEET_THICK") 
                       && gCmds.FirstOrDefault(x=>trimmedLine.ToUpper().StartsWith(x)) == null)
                        break;
                }
                for (var j = i; j < pgm.Item4.Count; j++)
                {
                    var tmpline = pgm.Item4[j];
                    if (isContains(tmpline, "TC_LASER_OFF"))
                        break;
                    if (isContains(tmpline, "G823"))
                    {
                        siFlyLine = true;
                        break;
                    }
                    if (isContains(tmpline, "G821"))
                    {
                        siMicroJoint = true;
                        break;
                    }
                    if (isContains(tmpline, "G824"))
                    {
                        siNanoJoint = true;
                        break;
                    }
                    if (isContains(tmpline, "MICROJOINT"))
                        WriteMicroJoint(tmpline);
                }
                var dJointMSG = siFlyLine ? Math.Pow(2, 0) : 0; // wirejoint
                dJointMSG += siMicroJoint ? Math.Pow(2, 1) : 0; // microjoint
                dJointMSG += siNanoJoint ? Math.Pow(2, 2) : 0; // nanojoint
                double microSize = 0, microOffset = 0;
                // Values come from the MICROJOINT row named by the last TC_MICROJOINT or
                // MICROJOINT line; the offset is picked by the first character of the fourth
                // argument, and the size is used only for a nanojoint.
                var microInfo = sMJsInfo.FirstOrDefault(x => x.Item1 == sMJName);
                if (microInfo != null)
                {
                    if (siMicroJoint)
                    {
                        microOffset = supplementaries[3] switch
                        {
                            string s when s.StartsWith("1") => microInfo.Item4,
                            string s when s.StartsWith("2") => microInfo.Item3,
                            string s when s.StartsWith("3") => microInfo.Item2,
                            _ => 0
                        };
                    }
                    else if (siNanoJoint)
                        microSize = microInfo.Item5;
                }
                // Item2 is arguments 0, 2 and 3 joined by semicolons, and the index is one past
                // where the backward walk stopped; the line must carry at least four arguments.
                return (supplementaries[1], $"{supplementaries[0]};{supplementaries[2]};{supplementaries[3]}",
                    Invariant($"{dJointMSG}"), Invariant($"{microOffset}"), startInd+1, Invariant($"{microSize}"));
            }
            // Returns the comma-separated arguments inside the first parentheses with quotes and
            // the closing parenthesis trimmed, or a single "0" when there is no '('; e.g.
            // TC_WAIT(5,"A") gives 5 and A.
            static string[] Split(string line)
            {
                var firstParam = line.IndexOf('(');
                if (firstParam == -1)
                    return new[] { "0" };
                var secondParam = line.IndexOf(')', firstParam);
                return line.Substring(firstParam + 1, secondParam - firstParam)
                    .Split(',')
                    .Select(x => x.Trim(new[] { '"', ')' })).ToArray();
            }
            static void WriteMicroJoint(string line)
            {
                sMJName = Split(line)[0];
            }
            // True only when match occurs before any ';', so a code inside a trailing comment is
            // ignored; e.g. "G01 X5 ;G823" with G823 gives false.
            static bool isContains(string line, string match)
            {
                var i = line.IndexOf(match);
                if (i == -1)
                    return false;
                var j = line.IndexOf(';', 0, i);
                if (j != -1)
                    return false;
                return line.Contains(match);
            }
            // Appends one program to the DIN. With blkInfo empty it is the main program and keeps
            // its N labels; otherwise it is a subprogram that opens with its block label, indents
            // its lines and takes sBlkNumber from that label, with siM1014 set while the counters
            // show an M1014 still open.
            void WriteMainProgram(Tuple<string, bool, bool, List<string>> pgm, string estimateTime, string blkInfo="")
            {
                var isSubroutine = !blkInfo.IsBlank();
                if (isSubroutine)
                {
                    contents.Add(blkInfo + " (" + pgm.Item1 + ")");
                    sBlkNumber = Convert.ToInt32(Regex.Match(blkInfo, "[0-9]+").Value);
                    if (scM1014 == 0 || scM1014 == scDuplicates)
                        siM1014 = false;
                    else
                        siM1014 = true;
                }
                for (var i = 0; i < pgm.Item4.Count; i++)
                {
                    var line = pgm.Item4[i];
                    var validLine = Regex.Replace(line, "(N)[0-9]+\\s*", ""); // removing N1000  such stuffs
                    var splitLine = validLine.Split(';');
                    // Only a line with exactly one ';' is split: the comment is dropped unless it
                    // starts with Job_Size_X, which is kept with the machining time appended, and
                    // lines that hold only a comment are skipped.
                    if (splitLine.Length == 2)
                    {
                        var starter = splitLine[0];
                        var comment = splitLine[1];
                        var cond = comment.StartsWith("Job_Size_X ");
                        if (!cond && string.IsNullOrWhiteSpace(starter))
                            continue;
                        validLine = cond ? comment + ", MachiningTime = " + estimateTime : starter;
                    }
                    var N = isSubroutine ? "  " : Regex.Match(line, "(N)[0-9]+").Value;
                    // call of a sub program
                    var subPgm = progs!.FirstOrDefault(x => !x.Item2 && x.Item1 == validLine);
                    // A line whose whole text is the name of a non-main program is a call, written
                    // as G22 J with that program's block number.
                    if (subPgm != null)
                    {
                        // A subprogram with TC_LASER_ON followed later by TC_LASER_OFF holds a
                        // full cut, so its laser parameters, tool table and M1014 are written
                        // around the call here.
                        var M1014Found = subPgm.Item4.FindIndex(x => isContains(x, "TC_LASER_ON"));
                        var isLocalSubPgm = false;
                        if (M1014Found!=-1)
                        {
                            var k = subPgm.Item4.FindIndex(x => isContains(x, "TC_LASER_OFF"));
                            isLocalSubPgm = k > M1014Found;
                            var (item, item2, item3, item4,ind,item5) = 
                                GetLaserPramInfo(subPgm.Item4.First(x => isContains(x, "TC_LASER_ON")),subPgm);
                            if (isLocalSubPgm)
                                contents.Insert(ind, (isSubroutine ? "   " : "") +
                                    $"TC_UPDATE_PARAM R[{item2};{item3};{item4};{item5}]");
                            if (sTTName.IsBlank())
                            {
                                var line7 = subPgm.Item4.FirstOrDefault(x => isContains(x, "TC_WRITE"));
                                if (line7 != null)
                                {
                                    sTTName = Split(line7)[1];
                                    contents.Insert(ind, "H100");
                                }
                                else
                                    sTTName = item;
                                contents.Insert(ind, (isSubroutine ? "   " : "") + "G253 F=\"TT2:" + sTTName + "\" E0");
                            }
                            if (isLocalSubPgm)
                            {
                                // After a ROT line, which is already written as G89, M1014 goes in
                                // before that last written line rather than after it.
                                if (isContains(pgm.Item4[i - 1], "ROT")) // G89
                                    contents.Insert(contents.Count - 1, "M1014");
                                else
                                    contents.Add((isSubroutine ? "   " : "") +"M1014");
                                scM1014++;
                                siM1014 = true;
                            }
                        }
                        var inTup = sSubPgms.FirstOrDefault(x => x.Item2.Item1 == subPgm.Item1);
                        // A program called before reuses its block number; only the first call
                        // allocates one.
                        if (inTup != null)
                        {
                            contents.Add(
                                $"{N} G22 J{Regex.Match(inTup.Item1, "[0-9]+").Value} ({validLine})");
                            if (isLocalSubPgm)
                                scDuplicates++;
                        }
                        else
                        {
                            // With no block number yet, numbering continues from the last N line
                            // of the calling program; e.g. after N250 the first subprogram gets
                            // N251, and one with three TC_LASER_OFF lines moves sBlkNumber to 253,
                            // so the next starts at 254.
                            if(sBlkNumber == 0)
                            {
                                var last =
                                pgm.Item4.Last(x => x.StartsWith("N"));
                                sBlkNumber = Convert.ToInt32(Regex.Match(last, @"\d+").Value);
                            }
                            sBlkNumber++;
                            contents.Add($"{N} G22 J{sBlkNumber} ({validLine})");
                            sSubPgms.Add(new("N" + sBlkNumber, subPgm));
                            sBlkNumber += subPgm.Item4.Count(x => isContains(x, "TC_LASER_OFF")) - 1; // minus current laser pgm
                        }
                        continue;
                    }
                    switch (validLine)
                    {
                        // M30 and M02 become G99, M17 passes through, and M00 or M0 is written as
                        // M00.
                        case string s when s == "M30" || s == "M02":
                            contents.Add(N + " G99");
                            break;
                        case string s when s == "M17":
                            contents.Add(N + " M17");
                            break;
                        case string s when s.StartsWith("M00") || s == "M0":
                            contents.Add(N + " M00");
                            break;
                        case string s when s.StartsWith("MSG"):
                            contents.Add(N + " G253 " + validLine.Replace("MSG", "").Replace("\"", ""));
                            break;
                        case string s when s.StartsWith("G04"):
                            // The dwell value is the text after 'F', written as an X word.
                            contents.Add(N + " G04 X" + s.Split('F')[1]);
                            break;
                        case string s when s.Trim(';').StartsWith("Job_Size_X"):
                            // Name=number pairs from the job-size line are placed after the five
                            // header lines, at most seven of them in their original order,
                            // followed by EndBlockNumber.
                            var col = Regex.Matches(s, @"[A-Za-z_]+( = )?(=)?-?\d+(\.\d+)?");
                            contents.Insert(5, "EndBlockNumber = 2147483647");
                            int k = col.Count;
                            for (var j = 6; j >= 0; j--)
                            {
                                if (j >= k) continue;
                                contents.Insert(5, col[j].Value);
                            }
                            break;
                        case string s when s.StartsWith("TC_SHEET_THICK"):
                            contents.Add(N + " " + validLine.Replace("(", "").Replace(")", ""));
                            break;
                        case string s
                            when s.StartsWith("G") || s.StartsWith("X") || s.StartsWith("Y"):
                            if (isContains(validLine, "G823") && siFlyLine)
                            {
                                // Under an active fly line, consecutive G823 motion lines are
                                // written with G823 in parentheses between Q0=0 and Q0=1, and i
                                // advances past them.
                                contents.Add("   Q0=0");
                                for (var j = i; j < pgm.Item4.Count; j++)
                                {
                                    var m823 = Regex.Replace(pgm.Item4[j], "(N)[0-9]+\\s*", "");
                                    if (isContains(m823, "G823") && (m823.StartsWith("G") || m823.StartsWith("X")))
                                    {
                                        contents.Add(N + " " + m823.Replace("G823", "(G823)"));
                                        i = j;
                                        continue;
                                    }

                                    break;
                                }

                                contents.Add("   Q0=1");
                            }
                            else if (isContains(validLine, "G821") && siMicroJoint)
                                contents.Add(N + " " + validLine.Replace("G821", "(G821)"));
                            else if (isContains(validLine, "IC"))
                            {
                                // IC(...) values lose the wrapper and gain I2; e.g. "G01 X=IC(10)"
                                // becomes "G01 X=10 I2".
                                var parts = validLine.Split("IC");
                                contents.Add($"{N} {parts[0]}{parts[1].Trim(new[] { '(', ')' })} I2");
                            }
                            else if (!Lib.IsNanoJointNotSupported && isContains(validLine, "G824"))
                            {
                                // A nanojoint becomes M1031 when the next line switches the laser
                                // off and M1030 otherwise.
                                if(isContains(pgm.Item4[i+1], "TC_LASER_OFF"))
                                    contents.Add(N + " " + validLine.Replace("G824", "M1031"));
                                else
                                    contents.Add(N + " " + validLine.Replace("G824", "M1030"));
                            }
                            else
                                contents.Add(N + " " + validLine.Replace("G822", "(G822)"));
                            break;
                        case string s when s.StartsWith("F"):
                            contents.Add(N + " G1 " + validLine);
                            break;
                        case string s when arr.FirstOrDefault(x=>s.StartsWith(x)) != null:
                            if (validLine.StartsWith("TC_LASER_OFF"))
                            {
                                siNanoJoint = siMicroJoint = siFlyLine = false;
                                if (isSubroutine && siM1014)
                                {
                                    // Find the index of laser off m1015
                                    var end = contents.Count - 1; // laser off subcode
                                    var start = contents.FindLastIndex(x =>
                                        x.TrimStart().StartsWith("TC_LASER_ON")); // laser on subpgm

                                    if (end == start)
                                    {
                                        // if true then laser on and off isn't called in that subroutine
                                        // so, move ahead one step to insert m1015
                                        contents.Add("   G1 X0.001 I2 (Dummy movement)");
                                        contents.Add("   M1015");
                                    }
                                    else
                                    {
                                        // The loop only tests the last written line: a motion line
                                        // gets M1015 after it, and anything else gets it before.
                                        var j = end ;
                                        for (; j < contents.Count; j++)
                                        {
                                            var trimmedLine = Regex.Replace(contents[j], "(N)[0-9]+", "").Trim();
                                            if (gCmds.FirstOrDefault(x => trimmedLine.ToUpper().StartsWith(x)) != null)
                                                break;
                                        }

                                        if (j == contents.Count) //G0 not found i.e. search failed so go back one step
                                            contents.Insert(j - 1, "   M1015");
                                        else
                                            contents.Insert(j + 1, "   M1015");
                                    }

                                    scM1014--;
                                    siM1014 = false;
                                }
                            }
                            if (validLine.StartsWith("TC_LASER_OFF"))
                                validLine = validLine.Split(';')[0];
                            contents.Add(N + " " + validLine.Replace("(", " R[").Replace(")", "]"));
                            // When an M02 follows with no TC_LASER_ON before it, no new block
                            // label is opened after this laser off.
                            var idx = pgm.Item4.FindIndex(i + 1, x => isContains(x, "M02"));
                            if (idx != -1)
                            {
                                var tmp2 = -1;
                                for (var j = i + 1; j < pgm.Item4.Count; j++)
                                {
                                    var laterLine = Regex.Replace(pgm.Item4[j], @"(N)[0-9]+\s*", "");
                                    if (laterLine.TrimStart().StartsWith("TC_LASER_ON"))
                                    {
                                        tmp2++;
                                        break;
                                    }

                                    if (laterLine.TrimStart().StartsWith("M02"))
                                        break;
                                }

                                if (tmp2 == -1)
                                    break;
                            }
                            var nxtLine = Regex.Replace(pgm.Item4[i + 1], @"(N)[0-9]+\s*", "");
                            // In a subroutine each TC_LASER_OFF not followed by G90 or G01 opens
                            // the next block label, using the numbers reserved when the call was
                            // first seen.
                            if (isSubroutine &&
                                nxtLine != "G90" &&
                                nxtLine != "G01" && validLine.StartsWith("TC_LASER_OFF"))
                            {
                                sBlkNumber++;
                                contents.Add($"N{sBlkNumber}");
                            }
                            break;
                        case string s
                            when skipInfo.FirstOrDefault(x=>s.StartsWith(x)) != null:
                            break;
                        case string s when frogJumpCmds.FirstOrDefault(x=>s.StartsWith(x)) != null:
                            contents.Add((isSubroutine ? "   " : "") + validLine);
                            break;
                        case string s when s.StartsWith("TC_LASER_ON"):
                            // If no M1014 is open, the parameters go in at the position found by
                            // GetLaserPramInfo, one line earlier when a TC_SHEET_THICK line sits
                            // just before it, and M1014 is written and counted.
                            var (item, item2, item3, item4,ind,item5) = GetLaserPramInfo(line,pgm,i+1);
                            if (!siM1014)
                            {
                                if (isContains(contents[ind - 1], "TC_SHEET_THICK"))
                                    ind--;
                                contents.Insert(ind, $"   TC_UPDATE_PARAM R[{item2};{item3};{item4};{item5}]");
                                contents.Add("   M1014");
                                scM1014++;
                                siM1014 = true;
                            }
                            contents.Add("   TC_LASER_ON R[" + item2 + "]");
                            break;
                        // Micro joint stuffs
                        case string s when s.StartsWith("TC_MICROJOINT"):
                            // The MICROJOINT table is loaded once per conversion, as sMJsInfo is
                            // reset at each LST load.
                            if (sMJsInfo.Count == 0)
                            {
                                var tableTmp = GetTable("MICROJOINT");
                                foreach (var mj in tableTmp.Rows)
                                    sMJsInfo.Add(new(mj[0], mj[3].ToDouble(),
                                        mj[4].ToDouble(), mj[5].ToDouble(), mj[13].ToDouble()));
                            }

                            WriteMicroJoint(line);
                            break;
                        case string s when s.StartsWith("TC_WRITE"):
                            var data = Split(line);
                            var pgmName = data[0];
                            // A TC_WRITE without a program name writes nothing.
                            if (pgmName.IsBlank())
                                continue;
                            // The tool table is switched only when it differs from the current
                            // one, and it is selected again after the write; a laser off right
                            // after is folded in and skipped.
                            if (sTTName != data[1])
                            {
                                contents.Add("   G253 F=\"TT2:" + data[1] + "\" E0");
                                contents.Add("   H100");
                            }

                            contents.Add("   G253 F=\"" + pgmName + "\" E0");
                            contents.Add($"   TC_WRITE R[{data[2]};{data[3]};0]");
                            if(isContains(pgm.Item4[i+1].ToLower(), "tc_laser_off"))
                            {
                                contents.Add($"   TC_LASER_OFF R[1]");
                                i++;
                            }
                            contents.Add("   G253 F=\"TT2:" + data[1] + "\" E0");

                            sTTName = data[1];
                            break;
                        case string s when s.StartsWith("TC_LASERCORR_ON"):
                            var noVal = isSubroutine ? "  " : Regex.Match(validLine, "(N)[0-9]+").Value;
                            contents.Add(noVal + " " + Regex.Replace(validLine, "(N)[0-9]+\\s*", "")
                                .Replace("(", " R[").Replace(")", "]"));
                            break;
                        case string s when s.StartsWith("ROT"):
                            // ROT=value becomes G89 C=value, and a bare ROT becomes the cancelling
                            // G89.
                            var splt = s.Split('=');
                            if (splt.Length == 2)
                                contents.Add((isSubroutine ? "   " : "") + N + " G89 C=" + splt[1] +
                                             " (rotate contour XY plane)");
                            else
                                contents.Add((isSubroutine ? "   " : "") + N + " G89 (cancel the rotation)");
                            break;
                        case string s when s.ToLower().StartsWith("tc_wait"):
                            data = Split(line);
                            // The second argument defaults to 0 when only one is given.
                            var tmp = "0";
                            if (data.Length == 2) tmp = data[1];
                            contents.Add($"{(isSubroutine ? "   " : "")}TC_Wait R[{data[0]};{tmp}]");
                            break;
                        default:
                            // Anything else is recorded once in sUnhandledCodes, which
                            // LoadNCCodeFile reports; blank lines are ignored.
                            if (!line.IsBlank())
                            {
                                if (!sUnhandledCodes.Contains(validLine)) // this code collects only unknown codes
                                    sUnhandledCodes.Add(validLine);
                            }
                            break;
                    }
                }
            }
            // Returns null when the job has no table with that name.
            LstTable? GetTable(string tableName) => tables!.FirstOrDefault(t => t.Name == tableName);
        }
        
        // Fields
        private static List<string> sUnhandledCodes = new();
        /// <summary>
        /// Static conversion state shared by all loads; LoadNCCodeFile resets it before each LST
        /// conversion.
        /// </summary>
        private static ProductionPlan? sPlan = null;
        /// <summary>
        /// sBlkNumber is the last block number handed out; scM1014 and scDuplicates are the
        /// counters compared after conversion.
        /// </summary>
        private static int sBlkNumber=0, scDuplicates = 0, scM1014 = 0;
        /// <summary>
        /// Each called subprogram with its "N&lt;number&gt;" label, in the order first called;
        /// ProcessLST writes them in this order and reuses the label on repeat calls.
        /// </summary>
        private static List<Tuple<string, Tuple<string, bool, bool, List<string>>>> sSubPgms = new();
        /// <summary>
        /// Name of the tool table last selected with G253 TT2, blank until the first laser
        /// subprogram or TC_WRITE sets it.
        /// </summary>
        private static string sTTName= "";
        private static string sMJName = "";
        /// <summary>
        /// Rows of the MICROJOINT table: the name and four numbers read from columns 3, 4, 5 and
        /// 13.
        /// </summary>
        private static List<Tuple<string, double, double, double, double>> sMJsInfo = new();
        /// <summary>
        /// Joint modes set while scanning ahead of TC_LASER_ON and cleared at TC_LASER_OFF; siM1014
        /// marks an M1014 not yet closed by M1015.
        /// </summary>
        private static bool siFlyLine=false, siMicroJoint=false, siM1014=false, siNanoJoint=false;
    }
}
