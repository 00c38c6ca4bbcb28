/*
 * Models a named program block as an ordered list of head operations, where each op either moves
 * or cuts directly or places another block at a position and rotation through HeadOpBlockRef. Cut
 * paths, end points and line counts are derived by recursing through those references, with every
 * referenced point mapped through the reference's coordinate transform. Line counts, end points
 * and the ColorZ span are computed lazily and cached, so the op list and referenced blocks should
 * be complete before these are first read. InitLineBase then gives nested ops absolute line
 * numbers using the deep line counts.
 */
namespace LSTParser;

using System.IO;
using System.Windows;

    public sealed class HeadOpBlock
    {
        /// <summary>
        /// Caches for LinesDeepcount and ColorZLength; -1 means not yet computed.
        /// </summary>
        private int _LinesDeepcount = -1;
        private int _ColorZLength = -1;
        /// <summary>
        /// Stores the lists by reference rather than as copies, so a builder that adds to them
        /// afterwards changes what this block sees; the line lists may be null.
        /// </summary>
        public HeadOpBlock(string name, List<HeadOp> ops, int totalLines, List<int> partEntryLines,
                            List<int> headOnLines, List<int> headOffLines)
        {
            Name = name;
            HeadOps = ops;
            mTotalLines = totalLines;
            mPartEntryLines = partEntryLines;
            mHeadOnLines = headOnLines;
            mHeadOffLines = headOffLines;
        }

        public void Dump(TextWriter w)
        {
            w.WriteLine("StartBlock {0}, OpCount: {1}, Lines: {2}", mName, mHeadOps.Count, mTotalLines);
            foreach (var op in mHeadOps)
                op.Dump(w, "   ");
            w.WriteLine("EndBlock {0}", mName);
        }

        public IEnumerable<Point> CutPoints
        {
            get
            {
                // Tracks whether the previous unit op cut, so the start of each new cutting run is
                // emitted once; block refs leave this flag unchanged.
                bool wasPrevHeadOn = false;
                Point prevPoint = new Point(0, 0);
                foreach (var op in HeadOps)
                {
                    if (op.IsUnitOp)
                    {
                        var unitOp = (HeadOpUnit)op;
                        // Since wasPrevHeadOn is false here, the second test means the op is not a
                        // move, so a cut that follows a move or the start emits the point it
                        // starts from: a move to (5,0) then a cut to (5,3) yields (5,0) and then
                        // (5,3).
                        if (!wasPrevHeadOn && wasPrevHeadOn == unitOp.IsMoveOp)
                            yield return prevPoint;
                        wasPrevHeadOn = !unitOp.IsMoveOp;
                        if (wasPrevHeadOn)
                        {
                            if (unitOp.IsArc)
                            {
                                // Arcs are expanded into points by Flex.GenArcPts, from the
                                // previous end point to ToPt around ArcCenter.
                                foreach (var cutPoint in Flex.GenArcPts(unitOp.IsCcw, prevPoint, unitOp.ToPt, unitOp.ArcCenter))
                                    yield return cutPoint;
                            }
                            else
                                yield return unitOp.ToPt;
                        }
                    }
                    else
                    {
                        // A non-unit op is treated as a block reference; its points arrive already
                        // transformed into this block's coordinates.
                        var blockRef = (HeadOpBlockRef)op;
                        foreach (var cutPoint in blockRef.CutPoints)
                            yield return cutPoint;
                    }
                    // Every op's end point, including a referenced block's transformed end point,
                    // becomes the start point for the next op.
                    prevPoint = new Point(op.ToPtX, op.ToPtY);
                }
            }
        }

        /// <summary>
        /// Yields this block and then every block reachable through references, depth first,
        /// skipping any already yielded by this call.
        /// </summary>
        internal IEnumerable<HeadOpBlock> GetBlocks()
        {
            // Nested calls keep their own list and this one filters what they yield, so a block
            // reached through two references appears once, and this block is not yielded again.
            var blocks = new List<HeadOpBlock>() { this };
            yield return this;
            foreach (var blockRef in HeadOps.OfType<HeadOpBlockRef>())
            {
                foreach (var block in blockRef.Block.GetBlocks())
                {
                    if (blocks.Contains(block))
                        continue;
                    blocks.Add(block);
                    yield return block;
                }
            }
        }

        /// <summary>
        /// Finds the part range holding a line: the last part entry line at or before the hint, up
        /// to the line before the next entry after it. With entries 10, 25 and 40, hint 30 gives 25
        /// to 39 and true; hint 5 or 45 finds no bound and returns false.
        /// </summary>
        public bool GetContainingPartReentryPartLineRange(int absLineNumberHint, out int absLineFirst, out int absLineLast)
        {
            absLineFirst = absLineLast = -1;
            // Blocks built without a part entry list report no range.
            if (mPartEntryLines == null) return false;

            absLineFirst = mPartEntryLines.LastOrDefault(absLine => absLine <= absLineNumberHint);
            absLineLast = mPartEntryLines.FirstOrDefault(absLine => absLine > absLineNumberHint);

            // LastOrDefault and FirstOrDefault give 0 when nothing matches, so 0 means no bound;
            // on false the outs may still hold a found line or 0.
            if (absLineFirst == 0 || absLineLast == 0)
            {
                return false;
            }
            absLineLast = absLineLast - 1;
            return true;
        }

        /// <summary>
        /// Returns the last head-on line strictly before the hint; Last throws
        /// InvalidOperationException when none is earlier.
        /// </summary>
        public int GetLaserOnLineNumber(int lineNumberHint)
        {
            return mHeadOnLines.Last(line => line < lineNumberHint);
        }

        /// <summary>
        /// Returns the first head-off line strictly after the hint; First throws
        /// InvalidOperationException when none is later.
        /// </summary>
        public int GetLaserOffLineNumber(int lineNumberHint)
        {
            return mHeadOffLines.First(line => line > lineNumberHint);
        }

        public int ColorZLength
        {
            get
            {
                // With no ops the cache stays -1 and -1 is returned. Otherwise the span runs from
                // the first op's ColorZStart to the last op's ColorZEnd, which is how far
                // OpBlockBuilder advances its Z base past a reference to this block.
                if (_ColorZLength == -1 && HeadOps.Count > 0)
                    _ColorZLength = HeadOps.Last().ColorZEnd - HeadOps.First().ColorZStart;
                return _ColorZLength;
            }
        }

        public List<HeadOp> HeadOps
        {
            get
            {
                return mHeadOps;
            }
            private set
            {
                mHeadOps = value;
            }
        }

        /// <summary>
        /// Guards InitLineBase so a block referenced many times is laid out once.
        /// </summary>
        private bool isLineBaseInitd;

        internal void InitLineBase()
        {
            if (isLineBaseInitd) return;
            int lineOffset = 0;
            foreach (var op in mHeadOps)
            {
                op.SetLineBase(op.LineNumber + lineOffset);
                if (!op.IsUnitOp)
                {
                    // A reference occupies one line itself, so only the remaining deep lines of
                    // its block push later ops down; the offset is added after the ref's own base
                    // is set.
                    lineOffset += ((HeadOpBlockRef)op).Block.LinesDeepcount - 1;
                    ((HeadOpBlockRef)op).Block.InitLineBase();
                }
            }
            isLineBaseInitd = true;
        }

        /// <summary>
        /// Line count with every reference expanded: the block's own lines plus, per reference, the
        /// referenced block's deep count minus the reference line. Ten own lines with two refs to a
        /// five-line block give 18.
        /// </summary>
        public int LinesDeepcount
        {
            get
            {
                if (_LinesDeepcount == -1)
                {
                    _LinesDeepcount = mTotalLines;
                    foreach (var opRef in mHeadOps.OfType<HeadOpBlockRef>())
                        _LinesDeepcount += (opRef.Block.LinesDeepcount - 1);
                }
                return _LinesDeepcount;
            }
        }

        public string Name
        {
            get
            {
                return mName;
            }
            private set
            {
                mName = value;
            }
        }
        public string NameLower
        {
            get
            {
                return mName.ToLower();
            }
        }

        private Point? mEndPoint;
        public Point EndPoint
        {
            get
            {
                // Cached on first read; a trailing reference resolves its block's end point
                // recursively and maps it through the reference's transform.
                if (!mEndPoint.HasValue && HeadOps.Count > 0)
                {
                    var op = HeadOps.Last();
                    if (op.IsUnitOp)
                        mEndPoint = ((HeadOpUnit)op).ToPt;
                    else
                    {
                        var blockOp = (HeadOpBlockRef)op;
                        mEndPoint = blockOp.Transform(blockOp.Block.EndPoint);
                    }
                }
                // With no ops the nullable stays empty and Value throws InvalidOperationException.
                return mEndPoint.Value;
            }
        }

        private HeadOpBlock() { }

        private List<HeadOp> mHeadOps;
        private string mName;
        private List<int> mPartEntryLines;
        private List<int> mHeadOnLines;
        private List<int> mHeadOffLines;
        private int mTotalLines;

    }

    /// <summary>
    /// Places a HeadOpBlock at a position and rotation inside another block; points from the
    /// referenced block are mapped through Xfm into the outer block's coordinates.
    /// </summary>
    public sealed class HeadOpBlockRef : HeadOp
    {
        public Vector SheetRepAdj;

        /// <summary>
        /// Labels are copied item by item into this reference's own list, and Xfm is built once
        /// from the position and rotation.
        /// </summary>
        public HeadOpBlockRef(HeadOpBlock block, Point pt, double rotation, int lineTag, int zBase, bool entryLaserHint, List<string> lbls) : base (false, lineTag, zBase)
        {
            Block = block;
            Pos = pt;
            Rotation = rotation;
            mIsEntryLaserHinted = entryLaserHint;
            Xfm = new NcCoordXfm(pt.X, pt.Y, rotation);
            lbls.ForEach(a => mLabels.Add(a));
        }
        public HeadOpBlock Block
        {
            get
            {
                return mBlock;
            }
            private set
            {
                mBlock = value;
            }
        }
        internal List<string> mLabels = new List<string>();
        public List<string> Labels
        {
            get
            {
                return mLabels;
            }
        }
        public override void Dump(TextWriter w, string indent)
        {
            base.Dump(w, indent);
            w.WriteLine(indent + "Uses block: {0}", mBlock.Name);
            w.WriteLine(indent + "At: ({0:N2}, {1:N2}), Rotation: {2:N2}", mPos.X, mPos.Y, mRotation);
        }

        /// <summary>
        /// A reference spans the whole Z range of its block rather than a single step.
        /// </summary>
        public override int GetZLength()
        {
            return mBlock.ColorZLength;
        }

        public bool IsEntryLaserHinted
        {
            get
            {
                return mIsEntryLaserHinted;
            }
        }

        public IEnumerable<Point> CutPoints
        {
            get
            {
                foreach (var pt in mBlock.CutPoints)
                    yield return Transform(pt);
            }
        }
        public Point Pos
        {
            get
            {
                return mPos;
            }
            private set
            {
                mPos = value;
            }
        }

        public double PosX
        {
            get
            {
                return Pos.X;
            }
        }

        public double PosY
        {
            get
            {
                return Pos.Y;
            }
        }

        public double Rotation
        {
            get
            {
                return mRotation;
            }
            private set
            {
                mRotation = value;
            }
        }

        public override double ToPtX
        {
            get
            {
                // The end point is computed once from the block's end point and shared by ToPtX
                // and ToPtY.
                if (!mToPt.HasValue)
                    mToPt = Transform(mBlock.EndPoint);
                return mToPt.Value.X;
            }
        }
        public override double ToPtY
        {
            get
            {
                if (!mToPt.HasValue)
                    mToPt = Transform(mBlock.EndPoint);
                return mToPt.Value.Y;
            }
        }

        /// <summary>
        /// Xfm rewrites the coordinates in place through ref parameters; the Point passed in is a
        /// copy and is left unchanged.
        /// </summary>
        public Point Transform(Point pt)
        {
            double x = pt.X;
            double y = pt.Y;
            Xfm.TransformPointXY(ref x, ref y);
            return new Point(x, y);
        }

        public NcCoordXfm Xfm { get; private set; }

        private HeadOpBlockRef() { }

        private HeadOpBlock mBlock;
        private Point mPos;
        private double mRotation;
        private Point? mToPt;
        private bool mIsEntryLaserHinted;

    }
