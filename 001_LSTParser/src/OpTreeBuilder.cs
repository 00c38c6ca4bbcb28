/*
 * Collects op blocks as they are parsed: a parser gets an OpBlockBuilder per program from
 * OpTreeBuilder, feeds it moves, arcs, punches and sub-block references, then calls Completed,
 * which registers the finished HeadOpBlock as the main block or as a named sub-block. Each builder
 * numbers ops with a running Z base and records head-on, head-off and part entry lines in expanded
 * numbering, shifted past the deep line counts of sub-blocks already referenced. A sub-block
 * therefore has to be completed before any block that references it.
 */
namespace LSTParser;

using System.Windows;

    class OpTreeBuilder : IOpTreeBuilder
    {
        private readonly List<HeadOpBlock> mSubBlocks = new List<HeadOpBlock>();
        private HeadOpBlock mMainBlock;

        public void AddOpBlock(HeadOpBlock block, bool isMain)
        {
            if (isMain)
                mMainBlock = block;
            else
                mSubBlocks.Add(block);
        }

        public HeadOpBlock ReconstructedMainBlock
        {
            get
            {
                return mMainBlock;
            }
        }

        /// <summary>
        /// Exact, case-sensitive name match; the first registered block wins and null is returned
        /// when none matches.
        /// </summary>
        public HeadOpBlock GetSubBlock(string blockName)
        {
            return mSubBlocks.FirstOrDefault(block => block.Name == blockName);
        }

        public IOpBlockBuilder CreateOpBlockBuilder(string blockName, bool isMainBlock)
        {
            return new OpBlockBuilder(this, blockName, isMainBlock);
        }
    }

    internal class OpBlockBuilder : IOpBlockBuilder
    {
        /// <summary>
        /// Running Z value handed to each op; unit and punch ops take one step each, references
        /// take the referenced block's whole ColorZLength.
        /// </summary>
        private int mZBase;
        /// <summary>
        /// Lines added so far by expanding referenced blocks, added to every recorded line number.
        /// </summary>
        private int mLineBase;
        private readonly OpTreeBuilder mTreeBuilder;
        private readonly bool mIsMain;
        private readonly string mBlockName;
        /// <summary>
        /// Set after a head-on line is recorded and cleared by a head-off line.
        /// </summary>
        private bool mGotHeadOnLine;

        private readonly List<int> mPartEntryLines = new List<int>();
        private readonly List<int> mHeadOnLines = new List<int>();
        private readonly List<int> mHeadOffLines = new List<int>();
        private readonly List<HeadOp> mOps = new List<HeadOp>();

        public OpBlockBuilder(OpTreeBuilder treeBuilder, string blockName, bool isMain)
        {
            mTreeBuilder = treeBuilder;
            mBlockName = blockName;
            mIsMain = isMain;
        }

        public void AddArcTo(int lineNumber, double toX, double toY, double centerX, double centerY, OpInfoBits infoBits)
        {
            mOps.Add(HeadOpUnit.CreateArcToOp(new Point(toX, toY), new Point(centerX, centerY), OpBitsUtil.HasBit(infoBits, OpInfoBits.Ccw), OpBitsUtil.HasBit(infoBits, OpInfoBits.Circle), OpBitsUtil.HasBit(infoBits, OpInfoBits.LaserOn), OpBitsUtil.HasBit(infoBits, OpInfoBits.G823), OpBitsUtil.HasBit(infoBits, OpInfoBits.BeginsPart), lineNumber, mZBase++ /* increment */));
        }

        public void AddLineTo(int lineNumber, double toX, double toY, OpInfoBits infoBits)
        {
            mOps.Add(HeadOpUnit.CreateLinearToOp(new Point(toX, toY), OpBitsUtil.HasBit(infoBits, OpInfoBits.LaserOn), OpBitsUtil.HasBit(infoBits, OpInfoBits.G823), OpBitsUtil.HasBit(infoBits, OpInfoBits.BeginsPart), lineNumber, mZBase++ /* increment */));
        }

        public void AddOpBlockRef(int lineNumber, string blockName, double atX, double atY, double rotation, bool beginsPart, List<string> lbls)
        {
            // The lookup gives null when the sub-block has not been completed yet, and reading
            // HeadOps on it then throws NullReferenceException.
            var block = mTreeBuilder.GetSubBlock(blockName);
            // References to empty blocks are dropped and advance neither the Z base nor the line
            // base.
            if (block.HeadOps.Any())
            {
                mOps.Add(new HeadOpBlockRef(block, new Point(atX, atY), rotation, lineNumber, mZBase /* no increment */, beginsPart, lbls));
                mZBase += block.ColorZLength;
                mLineBase += block.LinesDeepcount - 1;
            }
        }

        public void AddPunchLineTo(int lineNumber, double toX, double toY, string punchId, double punchAngle, int punchCount, OpInfoBits infoBits)
        {
            mOps.Add(PunchOp.CreateLineHitOp(new Point(toX, toY), punchId, punchAngle, punchCount, OpBitsUtil.HasBit(infoBits, OpInfoBits.RotatePunch), OpBitsUtil.HasBit(infoBits, OpInfoBits.BeginsPart), lineNumber, mZBase++ /* increment */));
        }

        public void AddPunchArcTo(int lineNumber, double toX, double toY, double centerX, double centerY, string punchId, double punchAngle, int punchCount, OpInfoBits infoBits)
        {
            mOps.Add(PunchOp.CreateArcHitOp(new Point(toX, toY), new Point(centerX, centerY), OpBitsUtil.HasBit(infoBits, OpInfoBits.Ccw), OpBitsUtil.HasBit(infoBits, OpInfoBits.Circle), punchId, punchAngle, punchCount, OpBitsUtil.HasBit(infoBits, OpInfoBits.RotatePunch), OpBitsUtil.HasBit(infoBits, OpInfoBits.BeginsPart), lineNumber, mZBase++ /* increment */));
        }

        public void Completed(int totalLines)
        {
            // The block keeps these same lists, so part entry lines added after this call still
            // reach it; sub-blocks get no part entry list.
            mTreeBuilder.AddOpBlock(new HeadOpBlock(mBlockName, mOps, totalLines, mIsMain ? mPartEntryLines : null, mHeadOnLines, mHeadOffLines), mIsMain);
            // Only when real entries exist; the extra entry, at the base-adjusted total, closes
            // the last part, so with entries 10 and 25 and 40 lines a hint of 30 yields 25 to 39.
            if (mIsMain && mPartEntryLines.Any())
                // Kind of a hack: to make fixing up work, create a 'virtual' reentry line for the end of program.
                SetPartEntryLine(totalLines);
        }

        public void SetHeadActiveLine(int lineNumber)
        {
            // Only the first head-on line after a head-off is kept, so repeated activations within
            // one on-span record once.
            if (!mGotHeadOnLine)
            {
                mHeadOnLines.Add(mLineBase + lineNumber);
                mGotHeadOnLine = true;
            }
        }

        public void SetHeadInactiveLine(int lineNumber)
        {
            // Every head-off line is recorded and re-arms head-on recording.
            mHeadOffLines.Add(mLineBase + lineNumber);
            mGotHeadOnLine = false;
        }

        public void SetPartEntryLine(int lineNumber)
        {
            mPartEntryLines.Add(mLineBase + lineNumber);
        }
    }
