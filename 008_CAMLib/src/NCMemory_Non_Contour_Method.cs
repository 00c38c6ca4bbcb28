/*
 * Holds a parsed NC program as parts, contours, and the pierce and cut methods attached to each
 * contour. NCPart gathers contours in a list and freezes them into an array. When NCContour
 * receives its segments, it stamps its cut method onto them and derives Plines for traverse moves,
 * full circles and the cut path. GetSegWithoutWireJoint works out a segment that closes a part
 * contour back to its start. NCPierceMethod and NCCutMethod pack their boolean options into the
 * PM= and CM= text codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CAMLib
{
    public class NCPart
    {
        #region Properties
        public NCContour[] Contours { get; private set; } // Array of all contours both child parts and remnants (does not contain mini contours)

        #endregion

        #region Members

        /// <summary>
        /// Used only before Flush; Flush sets it to null, so AddContour or a second Flush after
        /// that throws NullReferenceException.
        /// </summary>
        List<NCContour> mContours = new();

        #endregion

        #region Public Methods

        public void AddContour(NCContour contour)
            => mContours.Add(contour);

        // Freeze down to an array
        public void Flush()
        {
            Contours = mContours.ToArray();
            mContours = null;
        }
        #endregion
    }

    public class NCContour
    {
        #region Fields

        private NCDrawing.NCSegment[] mSegs;

        public double WireJointWidth { get; set; } = -1;

        #endregion

        #region Construction

        public NCContour(int id)
        {
            Id = id;
        }

        #endregion
        
        #region Properties
        public int ContourId { get; set; }
        public bool HasWireJoint { get; set; }
        public int Id { get; set; }
        public int Index { get; set; }
        public bool IsAbsoluteDimensioning { get; set; }
        public Flux.API.Pline[] Plines { get; private set; }

        public NCDrawing.NCSegment[] Segments
        {
            get => mSegs;
            // The setter walks the array at once, so it needs a non-null value. It also reads
            // CutMethod, so CutMethod must be set first for the segments to get its Contour and
            // Process.
            set
            {
                mSegs = value;

                Flux.API.Pline aContour = new();
                Flux.API.Pline aPhysicalContour = new();
                // Plines ends up as the traverse path first, then one circle for each full-circle
                // cut segment, then the cut path last.
                List<Flux.API.Pline> aPlines = new() { aPhysicalContour };
                foreach (var s in mSegs)
                {
                    // Traverse segments feed only the physical path; each adds its start (with
                    // center and direction when curved) and then its end.
                    if (s.SegType == NCDrawing.ESegmentType.Traverse)
                    {
                        Flux.API.Segment seg = s.Seg;
                        if (seg.IsCurved)
                            aPhysicalContour.Add(seg.A, seg.Center, seg.IsCCW);
                        else
                            aPhysicalContour.Add(seg.A);
                        aPhysicalContour.Add(seg.B);
                        continue;
                    }

                    if (CutMethod != null)
                    {
                        s.ContourType = CutMethod.Contour;
                        s.CutProcess = CutMethod.Process;
                    }

                    Flux.API.Segment cutSeg = s.Seg;
                    // A full circle gets its own pline and is also added to the cut path below.
                    if (cutSeg.IsCircle)
                        aPlines.Add(Flux.API.Pline.MakeCircle(cutSeg.Center, cutSeg.Radius));
                    if (cutSeg.IsCurved)
                        aContour.Add(cutSeg.A, cutSeg.Center, cutSeg.IsCCW);
                    else
                        aContour.Add(cutSeg.A);
                    aContour.Add(cutSeg.B);
                }

                aPlines.Add(aContour);
                Plines = aPlines.ToArray();
            }
        }

        public int EndLineNum { get; set; }
        public NCPierceMethod PierceMethod { get; set; }
        public NCCutMethod CutMethod { get; set; }
        public NCLaserEndMethod LaserEndMethod { get; set; }
        public NCZRetract ZRetract { get; set; }
        public int BlockNumber { get; set; }
        public bool IsSelected { get; set; }
        public bool IsMarking { get; set; }
        #endregion

        #region Privates

        /// <summary>
        /// Returns true only when every segment is curved, every center passes EQ against the first
        /// segment's center, and each B passes EQ against the next A; a lone segment also needs its
        /// A and B to pass EQ. The list must not be empty, because First() throws on it.
        /// </summary>
        bool IsContinuous(List<Flux.API.Segment> segments)
        {
            if (segments.Any(x => !x.IsCurved))
                return false;

            var firstSegment = segments.First();
            if (segments.Any(y => !firstSegment.Center.EQ(y.Center)))
                return false;

            if (segments.Count == 1)
                return firstSegment.A.EQ(firstSegment.B);

            for (int i = 0; i < segments.Count - 1; i++)
            {
                if (!segments[i].B.EQ(segments[i + 1].A))
                    return false;
            }

            return true;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Both return the default value when nothing matches, and both need Segments to be set.
        /// </summary>
        public NCDrawing.NCSegment GetFirstPartSeg() => Segments.FirstOrDefault(a => a.SegType == NCDrawing.ESegmentType.PartContour);
        public NCDrawing.NCSegment GetSegFromIndex(int index) => Segments.FirstOrDefault(a => a.Index == index);

        /// <summary>
        /// Returns a segment leading from the last part-contour segment back to refSeg.A, the start
        /// of the given segment or else of the first part-contour segment. The result is null when
        /// Segments is unset or holds no part-contour segment.
        /// </summary>
        public Flux.API.Segment? GetSegWithoutWireJoint(Flux.API.Segment? segment = null)
        {
            if (Segments == null)
                return null;

            List<Flux.API.Segment> pContourSegments = Segments.Where(a => a.SegType == NCDrawing.ESegmentType.PartContour).Select(a => a.Seg).ToList();
            if (pContourSegments.Count == 0)
                return null;

            Flux.API.Segment fSeg = pContourSegments.First();
            Flux.API.Segment refSeg = segment ?? fSeg;
            Flux.API.Segment lSeg = pContourSegments.Last();
            // If the last segment's B already passes EQ against refSeg.A, no closing piece is
            // needed and the last segment is returned as it is.
            if (lSeg.B.EQ(refSeg.A))
                return lSeg;

            Flux.API.Pline chopRemovePline = null;
            if (lSeg.IsCurved)
            {
                // For an arc, the trial replacement keeps the last segment's start, center and
                // direction but ends at refSeg.A.
                chopRemovePline = Flux.API.Pline.MakeArc(lSeg.A, lSeg.Center, refSeg.A, lSeg.IsCCW); // arc to chop - find continuity
                var replaceLastSegment = pContourSegments.SkipLast(1).ToList();
                replaceLastSegment.Add(chopRemovePline[0]);

                // If swapping in that arc leaves a continuous chain of same-center arcs, a closed
                // single-vertex pline is built at refSeg.A with refSeg's center and direction
                // instead. With a single arc and no segment passed, the trial arc starts and ends
                // at lSeg.A.
                if (IsContinuous(replaceLastSegment))
                {
                    chopRemovePline = new Flux.API.Pline().Add(refSeg.A, refSeg.Center, refSeg.IsCCW);
                    chopRemovePline.IsClosed = true;
                }
            }
            else
                chopRemovePline = Flux.API.Pline.MakeLine(lSeg.A, refSeg.A);

            // For a line, the replacement runs straight from the last segment's A to refSeg.A: a
            // last segment (10,10)->(0,2) with refSeg starting at (0,0) gives (10,10)->(0,0). The
            // first segment of the built pline is returned.
            return chopRemovePline[0];
        }
        #endregion
    }

    public class NCPierceMethod
    {
        #region Properties
        public string Value { get; set; }
        public int LineNum { get; set; }
        public EPierceType PierceID { get; set; }

        /// <summary>
        /// Each boolean property sets or clears one bit of mPierceOptions.
        /// </summary>
        public bool Heightcontrol
        {
            get => (mPierceOptions & EPierceOptions.Heightcontrol) != 0;
            set
            {
                if (value)
                    mPierceOptions |= EPierceOptions.Heightcontrol;
                else
                    mPierceOptions &= ~EPierceOptions.Heightcontrol;
            }
        }

        public bool Beam
        {
            get => (mPierceOptions & EPierceOptions.Beam) != 0;
            set
            {
                if (value)
                    mPierceOptions |= EPierceOptions.Beam;
                else
                    mPierceOptions &= ~EPierceOptions.Beam;
            }
        }

        public bool CooltimeOFF
        {
            get => (mPierceOptions & EPierceOptions.CooltimeOFF) != 0;
            set
            {
                if (value)
                    mPierceOptions |= EPierceOptions.CooltimeOFF;
                else
                    mPierceOptions &= ~EPierceOptions.CooltimeOFF;
            }
        }

        public bool Sideairblow
        {
            get => (mPierceOptions & EPierceOptions.Sideairblow) != 0;
            set
            {
                if (value)
                    mPierceOptions |= EPierceOptions.Sideairblow;
                else
                    mPierceOptions &= ~EPierceOptions.Sideairblow;
            }
        }

        public bool Burrclean
        {
            get => (mPierceOptions & EPierceOptions.Burrclean) != 0;
            set
            {
                if (value)
                    mPierceOptions |= EPierceOptions.Burrclean;
                else
                    mPierceOptions &= ~EPierceOptions.Burrclean;
            }
        }

        public bool FrequencyRamp
        {
            get => (mPierceOptions & EPierceOptions.FrequencyRamp) != 0;
            set
            {
                if (value)
                    mPierceOptions |= EPierceOptions.FrequencyRamp;
                else
                    mPierceOptions &= ~EPierceOptions.FrequencyRamp;
            }
        }
        #endregion

        #region Members

        /// <summary>
        /// CooltimeOFF starts set and every other option starts off, so a new instance gives
        /// GetValue a first digit of 0.
        /// </summary>
        EPierceOptions mPierceOptions = EPierceOptions.CooltimeOFF;

        /// <summary>
        /// These bit values stay internal; GetValue builds its digits from the properties in its
        /// own order, not from these values.
        /// </summary>
        [Flags]
        enum EPierceOptions
        {
            Heightcontrol = 1 << 0, // 1
            Beam = 1 << 1, // 2
            CooltimeOFF = 1 << 2, // 4
            Sideairblow = 1 << 3, // 8
            Burrclean = 1 << 4, // 16
            FrequencyRamp = 1 << 5, // 32
        }
        #endregion

        #region Public Methods

        public string GetValue()
        {
            // Three options read as a binary number in the order !CooltimeOFF, Beam,
            // Heightcontrol, giving 0 to 7. CooltimeOFF is inverted, so it adds 4 only when it is
            // off.
            int nFirstBinDigit = Convert.ToInt32($"{Convert.ToInt32(!CooltimeOFF)}{Convert.ToInt32(Beam)}{Convert.ToInt32(Heightcontrol)}", 2);
            int nPierceTypeId = (int)PierceID; // piercing id

            string nBit5and6rgxx = $"{Convert.ToInt32(Burrclean)}{Convert.ToInt32(Sideairblow)}";

            int nthirdBinDigit;
            // Pierce types 22 to 27 put FrequencyRamp in front as a third bit; other types use
            // only Burrclean and Sideairblow, giving 0 to 3.
            if (nPierceTypeId >= 22 && nPierceTypeId <= 27)
                nthirdBinDigit = Convert.ToInt32($"{Convert.ToInt32(FrequencyRamp)}" + nBit5and6rgxx, 2);
            else
                nthirdBinDigit = Convert.ToInt32(nBit5and6rgxx, 2);

            // PierceID 23 with Heightcontrol and Beam on, CooltimeOFF off, and FrequencyRamp and
            // Sideairblow on gives first digit 111 = 7 and third digit 101 = 5, so "PM=23.750". A
            // new instance gives "PM=<id>.000".
            return $"PM={(int)PierceID}.{nFirstBinDigit}{nthirdBinDigit}0";
        }
        #endregion
    }

    public class NCCutMethod
    {
        #region Properties
        public string Value { get; set; }
        public int LineNum { get; set; }
        public ECutProcess Process { get; set; }
        public EContourType Contour { get; set; }
        public EDistanceRegulation Heightcontrol { get; set; }

        public bool LeadIN
        {
            get => (mCutOptions & ECutOptions.LeadIN) != 0;
            set
            {
                if (value)
                    mCutOptions |= ECutOptions.LeadIN;
                else
                    mCutOptions &= ~ECutOptions.LeadIN;
            }
        }

        public bool Prehole
        {
            get => (mCutOptions & ECutOptions.Prehole) != 0;
            set
            {
                if (value)
                    mCutOptions |= ECutOptions.Prehole;
                else
                    mCutOptions &= ~ECutOptions.Prehole;
            }
        }

        public bool Flycontrol
        {
            get => (mCutOptions & ECutOptions.Flycontrol) != 0;
            set
            {
                if (value)
                    mCutOptions |= ECutOptions.Flycontrol;
                else
                    mCutOptions &= ~ECutOptions.Flycontrol;
            }
        }

        public bool LeadInRetrace
        {
            get => (mCutOptions & ECutOptions.LeadInRetrace) != 0;
            set
            {
                if (value)
                    mCutOptions |= ECutOptions.LeadInRetrace;
                else
                    mCutOptions &= ~ECutOptions.LeadInRetrace;
            }
        }

        public bool RemnantCut
        {
            get => (mCutOptions & ECutOptions.RemnantCut) != 0;
            set
            {
                if (value)
                    mCutOptions |= ECutOptions.RemnantCut;
                else
                    mCutOptions &= ~ECutOptions.RemnantCut;
            }
        }

        public ECutSpeed CutSpeed { get; set; }
        public EAcceleration Acceleration { get; set; }
        #endregion

        #region Members

        /// <summary>
        /// Starts at zero, so every cut option is off.
        /// </summary>
        ECutOptions mCutOptions;

        [Flags]
        enum ECutOptions
        {
            LeadIN = 1 << 0, // 1
            Prehole = 1 << 1, // 2
            Flycontrol = 1 << 2, // 4
            LeadInRetrace = 1 << 3, // 8
            RemnantCut = 1 << 4, // 16
        }
        #endregion

        #region Public Methods
        public string GetValue()
        {
            // Flycontrol, Prehole and LeadIN read as a 3-bit binary number (0 to 7), and
            // RemnantCut and LeadInRetrace as a 2-bit one (0 to 3).
            int nFirstBinDigit = Convert.ToInt32($"{Convert.ToInt32(Flycontrol)}{Convert.ToInt32(Prehole)}{Convert.ToInt32(LeadIN)}", 2);
            int nSecondBinDigit = Convert.ToInt32($"{Convert.ToInt32(RemnantCut)}{Convert.ToInt32(LeadInRetrace)}", 2);
            // The three enum values are written as integers with no separator, so a value of 10 or
            // more takes two characters. Process 1, Contour 2 and Heightcontrol 0 with LeadIN,
            // Flycontrol and LeadInRetrace on give 101 = 5 and 01 = 1, so "CM=120.510".
            return $"CM={(int)Process}{(int)Contour}{(int)Heightcontrol}.{nFirstBinDigit}{nSecondBinDigit}0";
        }
        #endregion
    }
}
