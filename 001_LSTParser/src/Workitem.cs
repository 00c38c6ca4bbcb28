/*
 * Describes the material being processed and ties it to the program. Workpiece holds width,
 * height, thickness and a kind. Sheet and Tube each fix that kind; Tube adds a cross-section and
 * stores its length and unrolled height as width and height. Workitem pairs a workpiece with the
 * root head-op block. Its Dump prints the workpiece, then the name of every block returned by
 * GetBlocks, then each block's own dump.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace LSTParser
{
    [DebuggerStepThrough]
    public abstract class Workpiece
    {
        public enum Types
        {
            /// <summary>
            /// Values start at 1, so a default Types value of 0 matches neither member.
            /// </summary>
            Sheet=1,
            Tube=2
        }

        private double mWidth;
        private double mHeight;
        private double mThickness;
        private Types mType;

        public Workpiece(double width, double height, double thickness, Types type)
        {
            this.mWidth = width;
            this.mHeight = height;
            this.mThickness = thickness;
            mType = type;
        }

        public virtual void Dump(TextWriter w)
        {
            w.WriteLine("Workpiece type: {0}", mType);
            w.WriteLine("Workpiece dimensions: {0:N2} x {1:N2} x {2:N2}", mWidth, mHeight, mThickness);
        }

        public double Width
        {
            get { return mWidth; }
        }

        public double Height
        {
            get { return mHeight; }
        }

        public double Thickness
        {
            get { return mThickness; }
        }

        public Types Type
        {
            get { return mType; }
        }


        protected Workpiece()
        {
        }
    }

    [DebuggerStepThrough]
    public sealed class Sheet : Workpiece
    {
        public Sheet(double width, double height, double thickness)
            : base(width, height, thickness, Types.Sheet)
        {}

        private Sheet()
        {}
    }

    [DebuggerStepThrough]
    public sealed class Tube : Workpiece
    {
        public enum Xsections
        {
            /// <summary>
            /// Cross-section values also start at 1, so a default of 0 matches neither member.
            /// </summary>
            Circle=1,
            Rectangle=2
        }

        private Xsections mCrossSection;

        private Tube(double tubeLength, double unrolledHeight, double thickness, Xsections xsection)
            : base(tubeLength, unrolledHeight, thickness, Types.Tube)
        {
            this.CrossSection = xsection;
        }

        public Xsections CrossSection
        {
            get { return mCrossSection; }
            private set { mCrossSection = value; }
        }

        public override void Dump(TextWriter w)
        {
            base.Dump(w);
            w.WriteLine("Tube cross-section: {0}", mCrossSection);
        }

        private Tube()
        {}
    }

    [DebuggerStepThrough]
    public sealed class Workitem
    {
        private HeadOpBlock mHeadOpBlock;
        private Workpiece mWorkpiece;

        public Workitem(Workpiece workPiece, HeadOpBlock ops)
        {
            HeadOpBlock = ops;
            Workpiece = workPiece;
        }

        public void Dump(TextWriter w)
        {
            mWorkpiece.Dump(w);
            // Materialised once, so the count, the name list and the dumps all walk the same
            // sequence.
            var blocks = mHeadOpBlock.GetBlocks().ToList();
            w.WriteLine("Block count: {0}", blocks.Count);
            foreach(var b in blocks)
                w.WriteLine(b.Name);

            foreach(var b in blocks)
                b.Dump(w);
        }

        public HeadOpBlock HeadOpBlock
        {
            get { return mHeadOpBlock; }
            private set { mHeadOpBlock = value; }
        }

        public Workpiece Workpiece 
        {
            get { return mWorkpiece; }
            private set { mWorkpiece = value; }
        }

        private Workitem()
        {
        }
    }
}
