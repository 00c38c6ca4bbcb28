/*
 * Represents single steps of a parsed machine program together with their source positions. HeadOp
 * holds the shared data: whether the op is a unit op, its line within its block, an absolute line
 * assigned later through SetLineBase, and a Z start for a colour range whose length each subclass
 * reports. HeadOpUnit encodes a move, laser cut or arc in one set of flag bits chosen by its
 * static factories. PunchOp reuses those bits for punch hits and adds a punch id, an angle and a
 * hit count. Every field is set at construction except the absolute line.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace LSTParser
{
    [DebuggerStepThrough]
    public abstract class HeadOp
    {
        private bool mIsUnitOp;
        /// <summary>
        /// Line number local to the block that holds the op; Job matches callstack frame lines
        /// against it.
        /// </summary>
        private int mLineTag;
        /// <summary>
        /// Absolute line in the whole program; it stays 0 until SetLineBase is called.
        /// </summary>
        private int mLineBase;
        private int mZBase;

        protected HeadOp(bool isUnitOp, int lineNumber, int colorZBase)
        {
            IsUnitOp = isUnitOp;
            LineNumber = lineNumber;
            ColorZBase = colorZBase;
        }

        /// <summary>
        /// Example: a unit op with ColorZBase 10 has length 1, so its range runs from 10 to 11.
        /// </summary>
        public int ColorZEnd
        {
            get { return ColorZBase + GetZLength(); }
        }

        public int ColorZStart
        {
            get { return ColorZBase; }
        }

        public abstract int GetZLength();

        public virtual void Dump(TextWriter w, string indent)
        {
            // The argument order differs from the placeholder order: {2} takes the Z base and {3}
            // the absolute line.
            w.WriteLine(indent + "UnitOp: {0}, Line: {1}, AbsLine: {3}, ZBase: {2:N2}", mIsUnitOp, mLineTag, mZBase, mLineBase);
        }

        public bool IsUnitOp
        {
            get { return mIsUnitOp; }
            private set { mIsUnitOp = value; }
        }

        public int AbsLineNumber
        {
            get { return mLineBase; }
        }

        public int LineNumber
        {
            get { return mLineTag; }
            private set { mLineTag = value; }
        }

        public int ColorZBase
        {
            get { return mZBase; }
            private set { mZBase = value; }
        }

        public abstract double ToPtX { get; }
        public abstract double ToPtY { get; }
        /// <summary>
        /// Internal, so only this assembly can assign the absolute line after construction.
        /// </summary>
        internal void SetLineBase(int lineBase)
        {
            mLineBase = lineBase;
        }

        protected HeadOp() { }
    }

    [DebuggerStepThrough]
    public class HeadOpUnit : HeadOp
    {
        /// <summary>
        /// Bits combine; for example Arc | Ccw | Circle (2 + 4 + 8 = 14) marks a full
        /// counter-clockwise circle.
        /// </summary>
        [Flags]
        protected enum Bits: ushort
        {
            Move = 1,
            Arc = 2,
            Ccw = 4,
            Circle = 8,
            PunchHit = 16,
            RotatePunch = 32,
            BeamSuppression = 64,
            BeginsPart = 128
        }

        private Bits mBits;
        private Point mToPt;
        private Point mArcCenter;

        protected HeadOpUnit(Point pt, Point arcCenter, Bits bits, int lineTag, int zBase)
            : base(true, lineTag, zBase)
        {
            ToPt = pt;
            mBits = bits;
            ArcCenter = arcCenter;
        }

        /// <summary>
        /// Laser off adds Move; laser on adds BeamSuppression only if suppression is on. BeginsPart
        /// needs both laser on and the hint, so a move that has the hint still gets only Move (1).
        /// </summary>
        public static HeadOpUnit CreateLinearToOp(Point pt, bool isLaserOn, bool isBeamSuppressionOn, bool gotEntryLaserHint, int lineTag, int zBase)
        {
            var bits = (Bits)0;

            if (isLaserOn)
            {
                if (isBeamSuppressionOn)
                    bits |= Bits.BeamSuppression;
            }
            else
                bits |= Bits.Move;

            if (isLaserOn && gotEntryLaserHint)
                bits |= Bits.BeginsPart;

            // Straight ops carry a default (0,0) arc center, which has meaning only when IsArc is
            // true.
            return new HeadOpUnit(pt, new Point(), bits, lineTag, zBase);
        }

        public static HeadOpUnit CreateArcToOp(
            Point pt, Point center, 
            bool isCcw, bool isCircle,
            bool isLaserOn, bool isBeamSuppressionOn, 
            bool gotEntryLaserHint,
            int lineTag, int zBase)
        {
            // Follows the same laser rules as CreateLinearToOp plus the direction bits; laser on,
            // suppression off, ccw and hinted gives 2 + 4 + 128 = 134.
            var bits = Bits.Arc;

            if (isLaserOn)
            {
                if (isBeamSuppressionOn)
                    bits |= Bits.BeamSuppression;
            }
            else
                bits |= Bits.Move;

            if (isCcw)
                bits |= Bits.Ccw;
            if (isCircle)
                bits |= Bits.Circle;

            if (isLaserOn && gotEntryLaserHint)
                bits |= Bits.BeginsPart;

            return new HeadOpUnit(pt, center, bits, lineTag, zBase);
        }

        public override void Dump(TextWriter w, string indent)
        {
            base.Dump(w, indent);
            w.WriteLine(indent + "Flags: [{0}], ToPoint: ({1:N2}, {2:N2}), ArcCenter: ({3:N2}, {4:N2})", mBits, mToPt.X, mToPt.Y, ArcCenter.X, ArcCenter.Y);
        }

        /// <summary>
        /// Every unit op takes exactly one Z step.
        /// </summary>
        public override int GetZLength()
        {
            return 1;
        }

        public bool IsArc
        {
            get { return (mBits & Bits.Arc) == Bits.Arc; }
        }

        public bool IsBeamOff
        {
            get { return (mBits & Bits.BeamSuppression) == Bits.BeamSuppression;  }
        }

        public bool IsCcw
        {
            get { return (mBits & Bits.Ccw) == Bits.Ccw; }
        }

        public bool IsCircle
        {
            get { return (mBits & Bits.Circle) == Bits.Circle; }
        }

        public bool IsEntryLaserHinted
        {
            get { return (mBits & Bits.BeginsPart) == Bits.BeginsPart; }
        }

        /// <summary>
        /// Among the shown factories, only PunchOp's set PunchHit, so ops from CreateLinearToOp and
        /// CreateArcToOp read false.
        /// </summary>
        public bool IsPunchHitOp
        {
            get { return (mBits & Bits.PunchHit) == Bits.PunchHit; }
        }

        public bool IsMoveOp
        {
            get { return (mBits & Bits.Move) == Bits.Move; }
        }

        public Point ToPt
        {
            get { return mToPt;  }
            private set { mToPt = value; }
        }

        public override double ToPtX
        {
            get { return ToPt.X; }
        }

        public override double ToPtY
        {
            get { return ToPt.Y; }
        }

        public Point ArcCenter
        {
            get { return mArcCenter; }
            private set { mArcCenter = value; }
        }

        public double ArcCenterX
        {
            get { return ArcCenter.X; }
        }

        public double ArcCenterY
        {
            get { return ArcCenter.Y; }
        }

        protected HeadOpUnit()
        {}
    }

    /// <summary>
    /// Its factories never set Move or BeamSuppression, so IsMoveOp and IsBeamOff read false for
    /// punch hits.
    /// </summary>
    public class PunchOp : HeadOpUnit
    {
        private int mcPunchHit;
        private string mPunchId;
        private float mPunchAngle;

        private PunchOp()
        {}

        private PunchOp(Point toPt, Point center, Bits bits, int lineTag, int zBase)
            : base(toPt,center,bits, lineTag, zBase)
        {}

        /// <summary>
        /// Returned as HeadOpUnit; callers cast to PunchOp to read the id, angle and count.
        /// </summary>
        static public HeadOpUnit CreateLineHitOp(
            Point toPt, 
            string punchId, 
            double punchAngle, 
            int punchCount, 
            bool rotatePunch, 
            bool partBegins, 
            int lineTag, int zBase)
        {
            var bits = Bits.PunchHit;

            if (partBegins)
                bits |= Bits.BeginsPart;

            if (rotatePunch)
                bits |= Bits.RotatePunch;

            // The initializer can write the private fields because it runs inside PunchOp; the
            // angle is narrowed to float.
            return new PunchOp(toPt, new Point(), bits, lineTag, zBase)
            {
                mPunchId = punchId,
                mPunchAngle = (float)punchAngle,
                mcPunchHit = punchCount
            };
        }

        static public HeadOpUnit CreateArcHitOp(
            Point toPt, Point center,
            bool isCcw, bool isCircle,
            string punchId, 
            double punchAngle, 
            int punchCount, 
            bool rotatePunch,
            bool partBegins,
            int lineTag, int zBase)
        {
            var bits = Bits.PunchHit | Bits.Arc;

            if (partBegins)
                bits |= Bits.BeginsPart;

            if (rotatePunch)
                bits |= Bits.RotatePunch;

            if (isCcw)
                bits |= Bits.Ccw;
            if ( isCircle)
                bits |= Bits.Circle;

            return new PunchOp(toPt, center, bits, lineTag, zBase)
            {
                mPunchId = punchId,
                mPunchAngle = (float)punchAngle,
                mcPunchHit = punchCount
            };
        }


        public float PunchAngle
        {
            get { return mPunchAngle; }
        }

        public int PunchCount
        {
            get { return mcPunchHit; }
        }

        public string PunchId
        {
            get { return mPunchId; }
        }
    }
}
