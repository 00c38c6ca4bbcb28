/*
 * Turns a laser NC program into drawing segments, contours and parts by reading it line by line.
 * The constructor splits the file at its first G99 line into the main program and the subprogram
 * blocks that follow. It runs Execute on the main program, then freezes the results with
 * Drawing.Flush and Flush, and then links neighbouring cut contours in ComputeWireJoint. Execute
 * keeps modal state in fields (current point, offsets, rotation, pierce/cut/end methods, pending
 * lead-in, mark text) and calls itself for G22 subprogram calls, so that state carries across
 * calls. LaserOff groups the segments collected since the last pierce method into NCContour
 * objects and attaches each one to the current part.
 */
namespace CAMLib {
    using Flux.API;
    using LSTParser;

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;

    /// <summary>
    /// The properties are filled during construction. When the file has no G99 line the constructor
    /// returns early, and everything except Lines, Drawing and SheetSize keeps its default.
    /// </summary>
    public class DINFile : NCCodeFile {
        public override int Count {
            get; protected set;
        }

        public override NCDrawing Drawing {
            get; protected set;
        }

        /// <summary>
        /// Number of lines up to and including the first G99 line. It is also the offset that maps
        /// indices in the trailing subprogram blocks back into Lines.
        /// </summary>
        public override int MainPrgLinesCount {
            get; protected set;
        }

        public override string Material {
            get; protected set;
        }

        public override NCPart[] Parts {
            get; protected set;
        }

        public override string ProgramNumber {
            get; protected set;
        }

        public override Size2 SheetSize {
            get => new Size2(mSheetSizeX, mSheetSizeY);
        }

        public override double Thickness {
            get; protected set;
        }

        /// <summary>
        /// Set from a G253 F word: the line index, the text between the colon and the closing
        /// quote, and whether the value starts with TT2.
        /// </summary>
        public override (int, string, bool) LaserPageInfo {
            get; protected set;
        }

        /// <summary>
        /// One entry per file line: the block number (0 before any N word), the 1-based line count
        /// within that block, and the first segment the line produced. Only lines run under the
        /// main program number are written.
        /// </summary>
        public override (int, int, NCDrawing.NCSegment)[] LineInfo {
            get; protected set;
        }

        public override string[] Lines {
            get; protected set;
        }

        public override NCContour[] Contours {
            get; protected set;
        }

        /// <summary>
        /// True when a D word follows G17 on the same line and is assigned a variable, as in D=P1;
        /// a D word in any other form sets it back to false.
        /// </summary>
        public override bool RotateGeometry {
            get; protected set;
        }

        public override double EstimateTime {
            get; protected set;
        }

        /// <summary>
        /// Measures the gap from the end of s1 to the start of s2, rounded to 2 decimals. When s1
        /// is an arc whose centre equals s2's, the gap is measured along that arc in s1's
        /// direction; otherwise it is the straight distance. Example: a line ending at (10,0) and
        /// one starting at (10,0.5) give 0.5.
        /// </summary>
        internal static double ComputeWireJointDist (Segment s1, Segment s2) {
            Segment s = s1.IsCurved && s1.Center.EQ(s2.Center) ? Pline.MakeArc(s1.B, s1.Center, s2.A, s1.IsCCW)[0] : Pline.MakeLine(s1.B, s2.A)[0];
            return Math.Round(s.Length, 2);
        }

        /// <summary>
        /// The range is inclusive. A width of 0 counts as valid but leaves HasWireJoint false in
        /// ComputeWireJoint.
        /// </summary>
        internal static bool IsValidWireJointDist (double wirejointDist) =>
            wirejointDist >= 0 && wirejointDist <= Lib.MaxWireJointDist;

        /// <summary>
        /// Every contour from the main program and all nested calls. The top-level Execute creates
        /// it, and Flush turns it into Contours and then sets it to null.
        /// </summary>
        private List<NCContour> mContours;

        private string mFilename;

        private string mMarkTxt;

        /// <summary>
        /// Set only by a TC_LASER_ON line and cleared by LaserOff. It keeps a repeated TC_LASER_ON
        /// from rebuilding the cut method while the laser is already on.
        /// </summary>
        private bool miLaserON;

        /// <summary>
        /// Read from TC_UPDATE_PARAM, copied into the cut method at TC_LASER_ON, and cleared at
        /// laser off.
        /// </summary>
        private bool miFlyControl;

        /// <summary>
        /// Records which of X, Y, I, J and Z appeared on the current line. It is reset at the start
        /// of every line.
        /// </summary>
        private Bits mNcBits;

        /// <summary>
        /// mSin and mCos are cached from the C word so Rotate does not recompute them for every
        /// point.
        /// </summary>
        private double mSin;

        private double mCos;

        /// <summary>
        /// Motion code saved by a G89 while no rotation is active, and restored by the next G89
        /// while a rotation is active.
        /// </summary>
        private int mPrevGCode;

        /// <summary>
        /// Lines after the first G99; a G22 call with only a J word searches these for its block.
        /// </summary>
        private string[] mSubPrograms;

        private double mSheetSizeX;

        private double mSheetSizeY;

        private NCPierceMethod mPierceMethod;
        private NCCutMethod mCutMethod;
        private NCLaserEndMethod mLaserEndMethod;
        private NCZRetract mZRetract;
        private NCContour mContour;
        /// <summary>
        /// Lead-in length still to be marked as approach. The approach splitting near the end of
        /// Execute consumes it across one or more moves.
        /// </summary>
        private double mApproachLen = 0.0;
        /// <summary>
        /// Running segment index passed to Drawing.AddSegment. Strokes of marking text do not
        /// advance it.
        /// </summary>
        private int mSegsCnt = 0;
        /// <summary>
        /// Set by G22 on the current line and cleared once that line's call has been handled.
        /// </summary>
        private bool mIsSubPgm = false;
        /// <summary>
        /// Work offsets added by G54 X/Y words and cleared by G53; they apply to absolute
        /// coordinates only.
        /// </summary>
        private double mOffSetX = 0.0;
        private double mOffSetY = 0.0;
        /// <summary>
        /// Rotation in radians from the C word. NaN means no rotation, and G89 clears it back to
        /// NaN.
        /// </summary>
        private double mRotAngle = double.NaN;
        private List<NCPart> mParts = [];
        /// <summary>
        /// Values assigned to variables. GetValue reads an unassigned name as 0.
        /// </summary>
        private Dictionary<string, double> mPFieldValues = [];
        /// <summary>
        /// Current tool position, shared by nested calls. It is updated after every line that
        /// carries coordinates, even when no segment results.
        /// </summary>
        private Point2 mPrevPt = Point2.Zero;
        private NCDrawing.ESegmentType mSegmentType = NCDrawing.ESegmentType.Traverse;
        /// <summary>
        /// iEditMode only decides whether a parse error is reported through OnNCException; the
        /// error is logged either way.
        /// </summary>
        public DINFile(string filename, bool iEditMode = false) {
            mFilename = filename;
            mSegsCnt = 0;

            this.Lines = File.ReadAllLines(filename);

            Drawing = new NCDrawing();

            string[] mainPrgLines = null;

            // The match is case-insensitive. Example: if G99 is at index 40, the main program has
            // 41 lines and the subprogram blocks start at 41.
            for (int i = 0; i < Lines.Length; i++) {
                if (!Lines[i].ToUpper().Contains("G99"))
                    continue;

                mainPrgLines = Lines.Take(i + 1).ToArray();
                break;
            }

            if (mainPrgLines == null)
                return;

            this.MainPrgLinesCount = mainPrgLines.Length;

            // Sized to the whole file so that subprogram blocks from the trailing part can record
            // their lines too.
            this.LineInfo = new (int, int, NCDrawing.NCSegment)[Lines.Length];

            this.mSubPrograms = Lines.Skip(MainPrgLinesCount).ToArray();

            // The number comes from the first line starting with %. A missing or non-numeric one
            // leaves it null, which raises IncorrectPgmNumber below.
            this.ProgramNumber = GetProgNumber(Lines.FirstOrDefault(s => s.StartsWith("%")));

            try {
                if (ProgramNumber == null)
                    throw new NCException(CAMLib.NCException.ExceptionType.IncorrectPgmNumber.X());

                Execute(mainPrgLines, ProgramNumber);

                // Both flushes must come before ComputeWireJoint, which iterates Parts and Parts
                // is filled only by Flush.
                Drawing.Flush();
                this.Flush();
                ComputeWireJoint();
            } catch (Exception ex) {
                var msg = $"Error while parsing {filename}: {ex.Message}";
                Log.Error(Log.EModule.Program, msg);

                if (!iEditMode)
                    OnNCException(msg);
            }
        }

        /// <summary>
        /// Walks each part's cutting contours in order. A contour whose own end-to-start gap is
        /// valid gets that gap as its joint. A contour with an invalid gap starts or extends a
        /// chain: the gap to the next contour becomes this contour's joint, and the next contour
        /// inherits the chain start's ContourId. The chain closes when a later contour ends within
        /// range of the chain start's first work segment.
        /// </summary>
        private void ComputeWireJoint () {
            foreach (var part in Parts) {
                NCContour chainStartContour = null, lastContour = null;
                bool breakChain = false;
                foreach (var contour in part.Contours) {
                    // These contours are skipped without touching lastContour or breakChain, so a
                    // chain can pass over them.
                    if (contour.CutMethod == null || (contour.CutMethod.Process != ECutProcess.Cutting && contour.CutMethod.Process != ECutProcess.SpecialCutting))
                        continue;

                    contour.ContourId = contour.Id;

                    // Only PartContour segments give the start and end points; approach and
                    // traverse pieces are ignored.
                    var workSegments = contour.Segments.Where(a => a.SegType == NCDrawing.ESegmentType.PartContour);
                    int workSegCount = workSegments.Count();
                    if (workSegCount == 0)
                        continue;
                    Segment firstSeg = workSegments.First().Seg;
                    Segment lastSeg = workSegments.Last().Seg;

                    // The previous contour was left open, so the gap from its last segment of any
                    // type to this contour's first work segment decides whether this contour joins
                    // the chain.
                    if (breakChain) {
                        double wirejointDist1 = ComputeWireJointDist(lastContour.Segments.Last().Seg, firstSeg);
                        if (IsValidWireJointDist(wirejointDist1)) {
                            contour.ContourId = chainStartContour.ContourId;
                            lastContour.WireJointWidth = wirejointDist1;
                            lastContour.HasWireJoint = wirejointDist1 > 0;
                        } else
                            chainStartContour = null;
                    }
                    lastContour = contour;

                    double wirejointDist = ComputeWireJointDist(lastSeg, firstSeg);
                    // The assignment carries into the next contour: breakChain stays true when
                    // this contour's own gap is out of range.
                    if (breakChain = !IsValidWireJointDist(wirejointDist)) {
                        if (chainStartContour == null) {
                            chainStartContour = contour; continue;
                        } else {
                            // Tries to close the chain by measuring from this contour's end back
                            // to the chain start's first work segment.
                            double wirejointWidth1 = ComputeWireJointDist(lastSeg, chainStartContour.Segments.First(a => a.SegType == NCDrawing.ESegmentType.PartContour).Seg);
                            if (IsValidWireJointDist(wirejointWidth1)) {
                                wirejointDist = wirejointWidth1;
                                breakChain = false;
                                chainStartContour = null;
                            } else
                                continue;
                        }
                    }

                    contour.WireJointWidth = wirejointDist;
                    contour.HasWireJoint = wirejointDist > 0;
                }
            }
        }

        private NcToken GetNext (IEnumerator<NcToken> e) =>
            e.MoveNext() ? e.Current : NcToken.Empty;

        /// <summary>
        /// Called once after the main Execute. The lists are nulled afterwards, so any later
        /// LaserOff or NewPart would fail.
        /// </summary>
        private void Flush () {
            this.Contours = mContours.ToArray();
            mContours = null;
            this.Parts = mParts.ToArray();
            mParts = null;
        }

        /// <summary>
        /// Interprets one program. lineNo is the Lines index of lines[0], or -1 for the main
        /// program, so that lineNum points back into LineInfo. Depth 0 is the main program and a
        /// call at depth 8 throws, which allows seven levels of nesting.
        /// </summary>
        private void Execute (string[] lines, string progNum, int lineNo = -1, int subPgmCallDepth = 0, bool iAbsoluteDimension = true) {
            if (subPgmCallDepth > 7)
                throw new NCException(CAMLib.NCException.ExceptionType.NestedSubroutineError.X());

            // loopCounterByLine holds the passes left for each G27 line index. targetLinesMap
            // holds the first line index of each N block seen in this call.
            Dictionary<int, int> loopCounterByLine = new();
            Dictionary<int, int> targetLinesMap = new();

            bool isLoopPgmStarted = false;
            bool isSeekingTargetBlock = false;
            // Starting from the current point means an axis missing from a line keeps its last
            // value.
            double x = mPrevPt.X, y = mPrevPt.Y;

            int g = 0;

            int lineNum = -1;
            int subPgmFirstLine = 0;
            int resetTargetBlockNo = -1, targetBlockNo = -1, loopTargetLine = -1;

            int subPgmNumber = -1;
            int contourCnt = 0;
            int contourIndex = 0;

            string subRoutine = null;

            int blockLineNum = 1;
            // Only the top-level call resets the list; nested calls add to it.
            if (subPgmCallDepth == 0)
                mContours = [];

            // Segments collected since the last PM word; this list is local to the call.
            List<NCDrawing.NCSegment> contourSegs = [];

            List<NCDrawing.NCSegment> segments = [];

            int endCLineNum = -1;

            NCPart part = null;
            int i = 0;
            while (i < lines.Length) {
                double cx = 0, cy = 0;
                var line = lines[i].Trim().ToUpper();
                // This line is skipped entirely and gets no LineInfo entry.
                if (line == "G1 X0.001 I2 (DUMMY MOVEMENT)")
                    goto L15;

                lineNum = lineNo == -1 ? i : lineNo + i;

                // Writes only while running under the main program number. A blank line reuses the
                // previous count instead of advancing it.
                void UpdateLineInfo () {
                    if (ProgramNumber != progNum)
                        return;

                    this.LineInfo[lineNum] = (targetBlockNo == -1 ? 0 : targetBlockNo, string.IsNullOrEmpty(line) ? blockLineNum - 1 : blockLineNum++, null);
                }

                // A pending lead-in makes the following cut moves Approach until it is used up.
                // Only a TC_LASER_ON line also rebuilds the cut method.
                void LaserOn (bool iLST = false) {
                    mSegmentType = mApproachLen > 0 ? NCDrawing.ESegmentType.Approach : NCDrawing.ESegmentType.PartContour;

                    if (!iLST)
                        return;

                    miLaserON = true;
                    // The last field inside the brackets is decoded. Its first digit maps 1, 2 and
                    // 3 to cutting with large, medium and small contours, 4 to evaporating and 5
                    // to marking. Its second digit maps 0 to normal and 1 to reduced speed.
                    var csvParams = line.Split('[')[1].Split(';');
                    var contourType = csvParams[csvParams.Length - 1];

                    char c = contourType[0];
                    mCutMethod = new NCCutMethod();
                    switch (c) {
                    case '1':
                        mCutMethod.Process = ECutProcess.Cutting;
                        mCutMethod.Contour = EContourType.Large;
                        break;
                    case '2':
                        mCutMethod.Process = ECutProcess.Cutting;
                        mCutMethod.Contour = EContourType.Medium;
                        break;
                    case '3':
                        mCutMethod.Process = ECutProcess.Cutting;
                        mCutMethod.Contour = EContourType.Small;
                        break;
                    case '4':
                        mCutMethod.Process = ECutProcess.Evapourating;
                        break;
                    case '5':
                        mCutMethod.Process = ECutProcess.Marking;
                        break;
                    }

                    char c2 = contourType[1];
                    switch (c2) {
                    case '0':
                        mCutMethod.CutSpeed = ECutSpeed.Normal;
                        break;
                    case '1':
                        mCutMethod.CutSpeed = ECutSpeed.Reduced;
                        break;
                    }

                    char c3 = contourType[1];
                    switch (c3) {
                    case '0':
                        mCutMethod.Acceleration = EAcceleration.Normal;
                        break;
                    case '1':
                        mCutMethod.Acceleration = EAcceleration.Reduced;
                        break;
                    case '2':
                        mCutMethod.Acceleration = EAcceleration.High;
                        break;
                    }
                    mCutMethod.Flycontrol = miFlyControl;
                }

                // Closes the contour built from contourSegs, if it has any segments, using the
                // current pierce, cut, end and Z-retract methods.
                void LaserOff (bool iLST = false) {
                    mSegmentType = NCDrawing.ESegmentType.Traverse;
                    endCLineNum = lineNum;
                    miLaserON = false;
                    miFlyControl = false;

                    // When no M1 has opened a part yet, a part is created so the contour has an
                    // owner.
                    if (mParts.Count == 0)
                        part = NewPart();

                    // contours map to text
                    bool isMarkTxt = !mMarkTxt.IsBlank();

                    if (contourSegs.Count > 0) {
                        // Marking text with no cut method gets a default marking method with
                        // normal speed and acceleration.
                        if (isMarkTxt && mCutMethod == null) {
                            mCutMethod = new NCCutMethod { Process = ECutProcess.Marking, CutSpeed = ECutSpeed.Normal, Acceleration = EAcceleration.Normal };
                        }

                        mContour = new NCContour(contourCnt) {
                            Index = contourIndex,
                            EndLineNum = endCLineNum,
                            BlockNumber = targetBlockNo,
                            PierceMethod = mPierceMethod,
                            CutMethod = mCutMethod,
                            LaserEndMethod = mLaserEndMethod,
                            ZRetract = mZRetract,
                            Segments = contourSegs.ToArray(),
                            IsAbsoluteDimensioning = iAbsoluteDimension,
                            IsMarking = isMarkTxt
                        };
                        mContours.Add(mContour);

                        // part is local to each call, so a nested call that has not seen M1 leaves
                        // the contour listed only in mContours.
                        part?.AddContour(mContour);

                        endCLineNum = -1;

                        // After M15 the list is kept and is cleared only by the next PM word.
                        if (iLST)
                            contourSegs = [];

                        if (isMarkTxt) {
                            mCutMethod = null;
                            mMarkTxt = "";
                        }
                    }
                }

                // iNotG253 is false for strokes of rendered text, which then keep their own type
                // and do not advance mSegsCnt.
                void AddSegment (Segment s, bool iNotG253 = true) {
                    var call = new Call(progNum, lineNum, 0);
                    // G0 moves are always stored as traverse whatever the current segment type; marking text is not a move.
                    var ncSeg = Drawing.AddSegment(s, g == 0 && iNotG253 ? NCDrawing.ESegmentType.Traverse : mSegmentType, mSegsCnt, call, contourCnt);
                    // True only for a full circle cut in G2 mode.
                    ncSeg.IsCWCircle = s.IsCircle && g == 2;
                    segments.Add(ncSeg);

                    if (iNotG253)
                        mSegsCnt++;
                }

                if (!line.StartsWith("N"))
                    UpdateLineInfo();

                // When the line has exactly one '(', the first run of digits inside the
                // parentheses is the length; otherwise the value after '=' is used.
                if (line.StartsWith("LEAD_IN=")) {
                    var ls = line.Split('(');
                    if (ls.Length == 2) {
                        var match = Regex.Match(ls[1], @"\d+");
                        if (match.Success)
                            this.mApproachLen = double.Parse(match.Value);
                    } else
                        mApproachLen = GetVal(line);
                } else if (line.StartsWith("SHEET_SIZE_")) {
                    var val = GetVal(line);
                    // Index 11 is the axis letter right after "SHEET_SIZE_".
                    if (line[11] == 'X')
                        mSheetSizeX = val;
                    else
                        mSheetSizeY = val;
                } else if (line.StartsWith("MACHININGTIME"))
                    this.EstimateTime = GetVal(line);

                // contourCnt is the 1-based id the next closed contour will get.
                contourCnt = mContours.Count + 1;

                if (line.Contains("TC_UPDATE_PARAM")) {
                    var val = line.Split('[')[1].Split(';');
                    // The fourth bracketed field set to "1" turns fly control on.
                    this.miFlyControl = val[3] == "1";
                } else if (!miLaserON && line.Contains("TC_LASER_ON"))
                    LaserOn(true);
                else if (line.Contains("TC_LASER_OFF"))
                    LaserOff(true);

                else if (line.StartsWith("TC_WRITE")) {
                    // Renders the pending G253 text as simplex strokes at the current point,
                    // rotated by the active C rotation, and adds them to the open contour.
                    var val = line.Split('[')[1].Split(';');
                    if (!mMarkTxt.IsBlank()) {
                        var xy = new Point2(mPrevPt.X, mPrevPt.Y);
                        // The first bracketed field scaled by 0.75 is the text height, and the
                        // second field is the angle in degrees.
                        Pline[] texts = new Flux.E2Text(mMarkTxt, xy, val[0].ToDouble() * 0.75, "simplex", val[1].ToDouble().D2R(), false).Plines.ToArray();
                        var plines = new List<Pline>();
                        foreach (var text in texts) {
                            var pline = text;
                            if (!mRotAngle.IsNaN())
                                pline = pline.Clone().Rotate(xy, mRotAngle);

                            // Each stroke is rebuilt from its string form before its segments are
                            // added.
                            plines.Add(new Pline($"{pline}"));
                        }

                        mSegmentType = NCDrawing.ESegmentType.PartContour;
                        // Cleared so that segments holds only this text's strokes and segments[0]
                        // is its first one.
                        segments.Clear();
                        foreach (var pline in plines) {
                            foreach (var seg in pline.Segs) {
                                AddSegment(seg, false);
                            }
                        }

                        contourSegs.AddRange(segments);
                        if (ProgramNumber == progNum && segments.Count > 0)
                            LineInfo[lineNum].Item3 = segments[0];
                    }
                }

                else if (!line.StartsWith("(") && line.Contains("G253") && line.Contains('=')) {
                    // The text between the quotes after '=' is taken from the original line, so
                    // its case is kept. Values prefixed TT: or TT2: are page info, which the F
                    // case handles instead.
                    var txt = lines[i].Split('=')[1].Trim('"').Split('"')[0];
                    if (!txt.StartsWith("TT:") && !txt.StartsWith("TT2:"))
                        mMarkTxt = txt;
                }

                IEnumerator<NcToken> itr = NcToken.Tokenize(line).GetEnumerator();

                mNcBits = Bits.Empty;
                bool hasMG0orG1 = false,
                    isG27Enabled = false,
                    isSetMode = false,
                    isFuncBlock = false,
                    isCoordRef = false,
                    isRotateOn = false;

                // While a G20 search is running, any line that does not start with G or N is
                // skipped.
                if (isSeekingTargetBlock && !line.StartsWith("G") && !line.StartsWith("N")) goto L15;  // goto is ok as we are continuing outer loop

                var span = line.AsSpan();
                while (true) {
                    NcToken nc = GetNext(itr);
                    var val = GetTokenValue(nc, span);

                    var type = nc.Type;
                    if (type == NcToken.Types.Empty)
                        break;

                    switch (type) {
                    case NcToken.Types.LaserMethods:
                        // Expects a form such as PM=2.53: the method name, '=', then the numeric
                        // value.
                        NcToken next4 = GetNext(itr);

                        if (next4.Type == NcToken.Types.Empty)
                            break;

                        if (next4.Type == NcToken.Types.Punctuation) {
                            NcToken next5 = GetNext(itr);
                            var st3 = GetTokenValue(next5, span).ToString();
                            double d0 = st3.ToDouble();

                            switch (val.ToString()) {
                            case "PM":
                                // A PM word starts a new contour, dropping any segments collected
                                // since the last one.
                                contourSegs = [];

                                mPierceMethod = new NCPierceMethod { LineNum = lineNum, Value = st3 };
                                mPierceMethod.PierceID = (EPierceType)(int)d0;

                                // A whole number selects only the type; fractional digits, when
                                // present, carry flags.
                                if (d0 % 1 == 0)
                                    break;

                                // Example: fraction "53" gives digit 5 as 101 and digit 3 as 011,
                                // both read lowest bit first, which sets the flags true, false,
                                // true, true, true, false.
                                PopulateLaserMethods(mPierceMethod, st3.Split('.')[1], 3);
                                break;
                            case "CM":
                                mCutMethod = new NCCutMethod { LineNum = lineNum, Value = st3 };
                                var cutParts = st3.Split('.');

                                // Example: CM=112.3 gives process 1, contour 1 and height control
                                // 2, then flags from "3". An integer part that is not exactly
                                // three digits sets only LineNum and Value.
                                var values = cutParts[0].Select(a => a - '0').ToList();
                                if (values.Count != 3)
                                    break;

                                mCutMethod.Process = (ECutProcess)values[0];
                                mCutMethod.Contour = (EContourType)values[1];
                                mCutMethod.Heightcontrol = (EDistanceRegulation)values[2];

                                if (cutParts.Length != 2 || string.IsNullOrEmpty(cutParts[1]))
                                    break;

                                PopulateLaserMethods(mCutMethod, cutParts[1], 5);
                                break;
                            case "EM":
                                mLaserEndMethod = new NCLaserEndMethod { LineNum = lineNum, Value = st3 };
                                mLaserEndMethod.EndID = (EZRetract)(int)d0;

                                if (d0 % 1 == 0)
                                    break;

                                PopulateLaserMethods(mLaserEndMethod, st3.Split('.')[1], 3);
                                break;
                            case "ZRH":
                                this.mZRetract = new NCZRetract { LineNum = lineNum, Value = st3, Height = d0 };
                                break;
                            }
                        }
                        break;
                    // An assignment such as P1=5 or P1=-P2; the right side may be another
                    // variable.
                    case NcToken.Types.Variable when GetNext(itr).Type == NcToken.Types.Punctuation:
                        var dval = GetValue(itr, span);
                        var key = val.ToString();

                        if (mPFieldValues.ContainsKey(key))
                            mPFieldValues[key] = dval;
                        else
                            mPFieldValues.Add(key, dval);

                        break;
                    // The number after a Q word: 0 makes moves traverse when fly control is on,
                    // and any other value makes them part contour.
                    case NcToken.Types.Numeric when isCoordRef:
                        var dt = val.ToInt();
                        if (dt == 0 && mCutMethod != null && mCutMethod.Flycontrol)
                            this.mSegmentType = NCDrawing.ESegmentType.Traverse;
                        else
                            this.mSegmentType = NCDrawing.ESegmentType.PartContour;

                        isCoordRef = false;
                        break;
                    // An address letter whose value follows directly or after '='; a missing value
                    // ends the line's token loop.
                    case NcToken.Types.GCode:
                        NcToken next = GetNext(itr);
                        if (next.Type == NcToken.Types.Empty)
                            goto L12;

                        double valueNum = double.NaN;
                        // After G17 or G253 earlier on the line the value is not parsed, because D
                        // and F take a variable or a string.
                        if (!isRotateOn && !isFuncBlock)
                            valueNum = next.Type == NcToken.Types.Punctuation ? GetValue(itr, span) : GetTokenValue(next, span).ToDouble();

                        switch (val[0]) {
                        case 'F':
                            if (!isFuncBlock)
                                break;

                            NcToken next3 = GetNext(itr);
                            var strVal = GetTokenValue(next3, span);
                            // Example: for the token "TT:PAGE1" the colon is at 3 and the last
                            // quote at 9, giving PAGE1 and false.
                            var st = strVal.IndexOf(':') + 1;
                            var ltIdx = strVal.LastIndexOf('"') - st;
                            if (ltIdx > 0)
                                LaserPageInfo = (lineNum, strVal.Slice(st, ltIdx).ToString(), strVal.Slice(0, 4).ToString().Trim('"').StartsWith("TT2"));

                            break;
                        case 'D':
                            RotateGeometry = isRotateOn && next.Type == NcToken.Types.Punctuation && GetNext(itr).Type == NcToken.Types.Variable;
                            break;
                        case 'N':
                            targetBlockNo = (int)valueNum;
                            blockLineNum = 1;
                            // contourIndex stores the line index of this N word, which later
                            // contours receive as their Index.
                            contourIndex = lineNum;
                            UpdateLineInfo();
                            if (!targetLinesMap.ContainsKey(targetBlockNo))
                                targetLinesMap.Add(targetBlockNo, i);
                            if (isSeekingTargetBlock) {
                                // A G20 search ends at the first block whose number is at least
                                // the target. Lines before it are skipped unless they contain a G
                                // word.
                                if (targetBlockNo >= resetTargetBlockNo)
                                    isSeekingTargetBlock = false;
                                else
                                    hasMG0orG1 = !line.Contains("G");
                            }
                            break;
                        case 'M':
                            switch (valueNum) {
                            case 1:
                                // M1 flushes the current part and opens a new one for the
                                // following contours.
                                part?.Flush();
                                part = NewPart();
                                break;
                            case 14:
                                LaserOn();
                                break;
                            case 15:
                                LaserOff();
                                break;
                            }
                            break;
                        case 'Q':
                            isCoordRef = true;
                            break;
                        case 'X':
                            if (isSetMode) mOffSetX += valueNum;
                            else if (isSeekingTargetBlock) {
                                resetTargetBlockNo = (int)valueNum;
                                // A G20 target below the current block number ends this program's
                                // loop.
                                isLoopPgmStarted = targetBlockNo != -1 && resetTargetBlockNo < targetBlockNo;
                            } else if (isG27Enabled) {
                                int loopTargetBlockNo = (int)valueNum;
                                // The G27 target must be a block at or before the current one that
                                // this call has already seen.
                                if (loopTargetBlockNo > targetBlockNo)
                                    throw new NCException(CAMLib.NCException.ExceptionType.G27BlockNumberError.X());

                                if (!targetLinesMap.TryGetValue(loopTargetBlockNo, out loopTargetLine))
                                    throw new NCException(CAMLib.NCException.ExceptionType.G27BlockNumberMissing.X());
                            } else {
                                x = valueNum;
                                mNcBits |= Bits.HasX;
                            }
                            break;
                        case 'Y':
                            if (isSetMode)
                                mOffSetY += valueNum;
                            else {
                                y = valueNum;
                                mNcBits |= Bits.HasY;
                            }
                            break;
                        case 'C':
                            // The angle stays active until a G89 clears it, and it applies to
                            // later X/Y and I/J values.
                            mRotAngle = valueNum.D2R();
                            mSin = Math.Sin(mRotAngle);
                            mCos = Math.Cos(mRotAngle);
                            break;
                        case 'I':
                            cx = valueNum;
                            mNcBits |= Bits.HasI;
                            break;
                        case 'L':
                            if (this.mIsSubPgm) {
                                const string folder = "zyklen";
                                var fn = $"{valueNum}.zyk";

                                var dir = Path.GetDirectoryName(mFilename).ToLower();
                                // The file is named after L with a .zyk extension, in a zyklen
                                // folder beside the program, or in that same folder if the program
                                // already sits in one. Example: L12 for jobs/a.din resolves to
                                // jobs/zyklen/12.zyk.
                                subRoutine = Path.Combine(dir, dir.EndsWith(folder) ? fn : Path.Combine(folder, fn));
                                if (!File.Exists(subRoutine))
                                    throw new NCException(CAMLib.NCException.ExceptionType.IncorrectSubPgmFile.X(subRoutine));
                            }
                            break;
                        case 'J':
                            // With G22 on the line, J selects the subprogram block instead of an
                            // arc centre offset.
                            if (this.mIsSubPgm)
                                subPgmNumber = (int)valueNum;
                            else {
                                cy = valueNum;
                                mNcBits |= Bits.HasJ;
                            }
                            break;
                        case 'G':
                            var gval = GetTokenValue(next, span).ToInt();
                            // hasMG0orG1 ends token reading for the line and suppresses any move
                            // from it.
                            hasMG0orG1 = isSeekingTargetBlock && resetTargetBlockNo != -1;
                            switch (gval) {
                            case 0 or 1 or 2 or 3:
                                g = gval;
                                break;
                            // Without rotation, G89 saves the motion mode and sets g to 89, which
                            // draws nothing. With rotation, it restores the saved mode. Either way
                            // the rotation is cleared.
                            case 89:
                                if (mRotAngle.IsNaN())
                                    mPrevGCode = g;
                                else
                                    gval = mPrevGCode;

                                g = gval;
                                mRotAngle = double.NaN;
                                break;
                            case 17:
                                isRotateOn = true;
                                break;
                            case 20:
                                isSeekingTargetBlock = true;
                                break;
                            case 22:
                                this.mIsSubPgm = true;
                                subPgmNumber = -1;
                                break;
                            case 27:
                                isG27Enabled = true;
                                break;
                            case 53:
                                mOffSetX = mOffSetY = 0;
                                break;
                            case 54:
                                isSetMode = true;
                                break;
                            case 90:
                                iAbsoluteDimension = true;
                                break;
                            case 91:
                                iAbsoluteDimension = false;
                                break;
                            case 253:
                                isFuncBlock = true;
                                break;
                            case 823:
                                break;
                            case 824:
                                if (Lib.IsNanoJointNotSupported)
                                    throw new NCException(CAMLib.NCException.ExceptionType.UnknowGCommand.X($"G{gval}"));

                                hasMG0orG1 = true;
                                break;
                            case 821:
                                throw new NCException(CAMLib.NCException.ExceptionType.UnknowGCommand.X($"G{gval}"));
                            default:
                                // Any other G code suppresses motion for that line.
                                hasMG0orG1 = true;
                                break;
                            }
                            break;
                        case 'Z':
                            // Outside G27, a Z word alone makes G0/G1 emit a zero-length line at
                            // the current point.
                            if (!isG27Enabled) {
                                mNcBits |= Bits.HasZ;
                                break;
                            } else if (loopCounterByLine.ContainsKey(i)) {
                                if (subPgmFirstLine == -1)
                                    subPgmFirstLine = (int)valueNum;
                            } else {
                                // On the first visit a count above 65535 throws, and zero or a
                                // negative count becomes 65535.
                                int maxValue = 65535;
                                int v = (int)valueNum;
                                if (v > maxValue)
                                    throw new NCException(CAMLib.NCException.ExceptionType.G27MaxValueError.X(maxValue));

                                if (v <= 0)
                                    v = maxValue;

                                loopCounterByLine.Add(i, v);

                                subPgmFirstLine = v;
                            }
                            break;
                        }
                        // Stops reading further tokens on the line.
                        if (hasMG0orG1 || isLoopPgmStarted)
                            goto L12;
                        break;
                    }
                }

                // Example: with N10 at index 12 and G27 X10 Z3 at index 20, the block runs three
                // times: the count drops 3→2, then 2→1 with a jump back each time, and reaches 0
                // on the third arrival.
                L12: if (isG27Enabled) {
                    if (loopTargetLine == -1)
                        throw new NCException(CAMLib.NCException.ExceptionType.G27BlockNumberMissing.X());

                    if (!loopCounterByLine.TryGetValue(i, out int c))
                        throw new NCException(CAMLib.NCException.ExceptionType.G27LoopCounterror.X());

                    loopCounterByLine[i] = --c;

                    if (c == 0) {
                        loopCounterByLine.Remove(i);
                        subPgmFirstLine = -1;
                        loopTargetLine = -1;
                    } else
                        i = loopTargetLine - 1;
                }

                // The G20 target lay before the current block, so this program stops.
                if (isLoopPgmStarted) {
                    break;
                }

                if (this.mIsSubPgm) {
                    string[] cp = null;
                    string pgmNumber = null;
                    int subIdx0 = -1;
                    if (!string.IsNullOrEmpty(subRoutine)) {
                        var subRoutineLines = File.ReadAllLines(subRoutine);
                        pgmNumber = GetProgNumber(subRoutineLines.FirstOrDefault(s => s.StartsWith("%")));
                        // Without a J word the whole subroutine file runs; with one only that
                        // block runs, up to its M17 or G99.
                        if (subPgmNumber == -1)
                            cp = subRoutineLines;
                        else
                            cp = GetSubProgram(subRoutineLines, subPgmNumber, out subIdx0);
                    } else if (subPgmNumber != -1) {
                        pgmNumber = this.ProgramNumber;
                        cp = GetSubProgram(mSubPrograms, subPgmNumber, out subIdx0);
                        // Shifts the block's index into whole-file numbering so that LineInfo
                        // entries land on the right lines.
                        subIdx0 += MainPrgLinesCount;
                    }

                    this.mIsSubPgm = false;

                    // The call line itself produces no move.
                    hasMG0orG1 = true;

                    // The nested call shares the current point, offsets, rotation and methods
                    // through fields, but has its own contourSegs and part.
                    if (cp != null)
                        Execute(cp, pgmNumber, subIdx0, subPgmCallDepth + 1, iAbsoluteDimension);
                }

                // Lines with no coordinate words, or whose G or call word suppressed motion,
                // produce no segment.
                if (hasMG0orG1 || !HasBit(Bits.HasI | Bits.HasJ | Bits.HasX | Bits.HasY | Bits.HasZ))
                    goto L15;

                if (!mRotAngle.IsNaN()) {
                    // Under rotation a missing axis counts as 0 before rotating, so the move is
                    // rotated about the origin.
                    if (!HasBit(Bits.HasX)) {
                        x = 0;
                        mNcBits |= Bits.HasX;
                    }
                    if (!HasBit(Bits.HasY)) {
                        y = 0;
                        mNcBits |= Bits.HasY;
                    }

                    Rotate(ref x, ref y);
                }

                // Absolute values get the work offset and incremental values get the previous
                // point, on present axes only. Example: in G91 at (10,5), X3 gives x=13 while y
                // stays 5.
                x += HasBit(Bits.HasX) ? iAbsoluteDimension ? mOffSetX : mPrevPt.X : 0;
                y += HasBit(Bits.HasY) ? iAbsoluteDimension ? mOffSetY : mPrevPt.Y : 0;

                bool hasPointSet = HasBit(Bits.HasX | Bits.HasY);
                var currPt = new Point2(x, y);

                Segment? newSeg = null;

                // G0/G1 draw a line, or a zero-length line when the line has only Z.
                if (g == 0 || g == 1) {
                    if (hasPointSet)
                        newSeg = Pline.MakeLine(mPrevPt, currPt)[0];
                    else if (HasBit(Bits.HasZ))
                        newSeg = Pline.MakeLine(mPrevPt, mPrevPt)[0];
                }

                if ((g == 2 || g == 3) && HasBit(Bits.HasI | Bits.HasJ)) {
                    if (!mRotAngle.IsNaN())
                        Rotate(ref cx, ref cy);

                    var center = new Point2(mPrevPt.X + cx, mPrevPt.Y + cy);
                    var endRadius = center.DistTo(currPt);

                    // A move with no end point, or one ending at its start, becomes a full circle
                    // around the centre.
                    if (!hasPointSet || (mPrevPt.X == currPt.X && mPrevPt.Y == currPt.Y)) {
                        Pline fullCircle = new Pline().Add(currPt, center, true);
                        fullCircle.IsClosed = true;
                        newSeg = fullCircle[0];
                    } else {
                        // Start and end radii must agree within 0.01, otherwise the line throws.
                        if (!endRadius.EQ(center.DistTo(mPrevPt), 0.01))
                            throw new NCException(CAMLib.NCException.ExceptionType.IncorrectG2G3StartEndPoint.X());

                        newSeg = Pline.MakeArc(mPrevPt, center, currPt, g == 3)[0];
                    }
                }

                mPrevPt = currPt;

                if (!newSeg.HasValue)
                    goto L15;

                Segment s = newSeg.Value;

                segments.Clear();

                // Cut moves are split while a lead-in is pending; G0 moves never consume it.
                if (g != 0 && mSegmentType == NCDrawing.ESegmentType.Approach && mApproachLen != 0) {
                    var segLen = Math.Round(s.Length, 3);
                    if ((mApproachLen - segLen).EQ(0, 0.01)) {
                        AddSegment(s);
                        mSegmentType = NCDrawing.ESegmentType.PartContour;
                        mApproachLen = 0;
                    } else if (segLen > mApproachLen) {
                        // Example: a remaining lead-in of 5 on a 12-long move splits at 5/12,
                        // giving 5 of approach and 7 of part contour.
                        var approxPoint = s.GetPointAt(mApproachLen / segLen);
                        for (int j = 0; j < 2; j++) {
                            var sp = j == 0 ? s.A : approxPoint;
                            var ep = j == 0 ? approxPoint : s.B;
                            var seg = s.IsCurved ? Pline.MakeArc(sp, s.Center, ep, g == 3)[0] : Pline.MakeLine(sp, ep)[0];
                            if (j == 1)
                                mSegmentType = NCDrawing.ESegmentType.PartContour;

                            AddSegment(seg);
                        }
                        mApproachLen = 0;
                    } else {
                        AddSegment(s);
                        mApproachLen -= segLen;
                    }
                } else
                    AddSegment(s);

                contourSegs.AddRange(segments);

                // LineInfo keeps the first segment produced by this line.
                if (ProgramNumber == progNum && newSeg.HasValue)
                    LineInfo[lineNum].Item3 = segments[0];

                L15: i++;
            }

            // Lets the part finalise the contours added in this call.
            part?.Flush();
        }

        /// <summary>
        /// Each of the first two digits of val gives three booleans, lowest bit first, assigned to
        /// consecutive properties starting at startIdx in the order reflection returns them. A cut
        /// method gets at most five flags.
        /// </summary>
        private void PopulateLaserMethods (object obj, string val, int startIdx) {
            var properties = obj.GetType().GetProperties().Skip(startIdx).ToArray();

            int length = Math.Min(2, val.Length);
            for (int i = 0; i < length; i++) {
                var revBinStr = Convert.ToString(val[i] - '0', 2).PadLeft(3, '0').Reverse().ToArray();
                for (int j = 0; j < revBinStr.Length; j++) {
                    int idx = i * 3 + j;
                    if (properties.Length <= idx)
                        return;

                    if (idx >= 5 && obj is NCCutMethod)
                        return;

                    bool value = revBinStr[j] == '1';
                    if (obj is NCPierceMethod && properties[idx].Name == nameof(NCPierceMethod.CooltimeOFF))
                        value = !value;

                    properties[idx].SetValue(obj, value);
                }
            }
        }

        /// <summary>
        /// Example: "%123 (PART)" yields "123". A line without digits right after % yields null.
        /// </summary>
        private string GetProgNumber (string pgmNumLine) {
            if (pgmNumLine == null)
                return null;

            string ret = null;
            var m = Regex.Match(pgmNumLine, @"^%[0-9]\d*");
            if (m.Success) {
                var val = m.Groups[0].Value;
                ret = val.Split('%')[1].Trim();
            }

            return ret;
        }

        /// <summary>
        /// Returns the lines from the first one starting with N and the block number up to, but not
        /// including, the next M17 or G99; lineNo is that first line's index or -1.
        /// </summary>
        private string[] GetSubProgram (string[] lines, int targetBlockNo, out int lineNo) {
            var ret = new List<string>();

            lineNo = -1;

            for (int i = 0; i < lines.Length; i++) {
                // Lines containing G253 keep their case so marking text survives; all other lines
                // are uppercased but not trimmed.
                var line = lines[i].Trim();
                if (!line.Contains("G253"))
                    line = lines[i].ToUpper();

                if (ret.Count == 0) {
                    if (line.StartsWith($"N{targetBlockNo}")) {
                        lineNo = i;
                        ret.Add(line);
                    }
                } else {
                    if (line.Contains("G99") || Regex.IsMatch(line, @"\bM17\b"))
                        break;

                    ret.Add(line);
                }
            }

            return ret.ToArray();
        }

        /// <summary>
        /// The token's column and length index into the uppercased line.
        /// </summary>
        private ReadOnlySpan<char> GetTokenValue (NcToken nc, ReadOnlySpan<char> span) => span.Slice((int)nc.Column, (int)nc.Length);

        /// <summary>
        /// Parses the text after the first '=' in a header line such as MACHININGTIME=12.5.
        /// </summary>
        private double GetVal (string line) => line.Trim().Split('=')[1].ToDouble();

        /// <summary>
        /// Reads the next token: a variable, optionally with a leading '-', is looked up and
        /// negated as needed, with an unassigned name giving 0; anything else is parsed as a
        /// number.
        /// </summary>
        private double GetValue (IEnumerator<NcToken> itr, ReadOnlySpan<char> span) {
            var nc = GetNext(itr);

            var cval = GetTokenValue(nc, span);
            double val;
            if (nc.Type == NcToken.Types.Variable) {
                bool isNegative = cval.StartsWith("-");
                var cKey = (isNegative ? cval.TrimStart('-') : cval).ToString();

                mPFieldValues.TryGetValue(cKey, out val);

                if (isNegative)
                    val *= -1;
            } else
                val = cval.ToDouble();

            return val;
        }

        /// <summary>
        /// True when any of the given bits is set.
        /// </summary>
        private bool HasBit (Bits bit) => (mNcBits & bit) != 0;

        /// <summary>
        /// The part is registered in mParts at once, so a later LaserOff sees mParts as non-empty.
        /// </summary>
        private NCPart NewPart () {
            var part = new NCPart();
            mParts.Add(part);
            return part;
        }

        /// <summary>
        /// Rotates about the origin by mRotAngle using the cached sine and cosine. Example: at 90°,
        /// (1,0) becomes (0,1).
        /// </summary>
        private void Rotate (ref double cx, ref double cy) {
            double cx2 = cx * mCos - cy * mSin;
            double cy2 = cx * mSin + cy * mCos;
            cx = cx2;
            cy = cy2;
        }
    }
}
