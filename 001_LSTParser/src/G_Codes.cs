/*
 * Holds the words of one parsed NC block as read-only values, with int.MinValue and NaN marking
 * words that the block did not contain. The Has properties test for these markers, and ToString
 * rebuilds block text from the words that are present.
 */
using System;
using System.Text;

namespace LSTParser
{
    [System.Diagnostics.DebuggerStepThrough]
    public class G_Codes
    {
        public readonly int G;
        public readonly int F;
        public readonly int M;
        public readonly float X, Y, I, J, A;

        /// <summary>
        /// Flags for words kept only as markers; the parser sets G823 here instead of storing 823
        /// in G.
        /// </summary>
        public enum Bits : ushort
        {
            G823 = 1,
        }

        public const int EmptyInt = int.MinValue;
        /// <summary>
        /// NaN never compares equal to itself, so the Has checks use float.IsNaN rather than
        /// comparing against this constant.
        /// </summary>
        public const float EmptyFloat = float.NaN;

        readonly Bits mBits;

        public G_Codes(int g, int f, int m, float x, float y, float i, float j, float a, Bits bits)
        {
            this.G = g;
            this.F = f;
            this.M = m;
            this.X = x;
            this.Y = y;
            this.I = i;
            this.J = j;
            this.A = a;
            mBits = bits;
        }

        public bool HasA { get { return !float.IsNaN(A); } }
        public bool HasG { get { return G != EmptyInt; } }
        public bool HasX { get { return !float.IsNaN(X); } }
        public bool HasY { get { return !float.IsNaN(Y); } }
        public bool HasI { get { return !float.IsNaN(I); } }
        public bool HasJ { get { return !float.IsNaN(J); } }
        public bool HasF { get { return F != EmptyInt; } }
        public bool HasM { get { return M != EmptyInt; } }

        /// <summary>
        /// Depends only on the flag, not on the value of G.
        /// </summary>
        public bool HasG823 { get { return (mBits & Bits.G823) == Bits.G823; } }

        public override string ToString()
        {
            var s = new StringBuilder();
            // Words are written in this fixed order, not in input order, and coordinates get three
            // decimals in the current culture. For example, a block with F200 and X10 produces
            // "X10.000 F200" with that culture's separator.
            if (HasG) s.AppendFormat("G{0} ", G);
            if (HasA) s.AppendFormat("A{0:F3} ", A);
            if (HasX) s.AppendFormat("X{0:F3} ", X);
            if (HasY) s.AppendFormat("Y{0:F3} ", Y);
            if (HasI) s.AppendFormat("I{0:F3} ", I);
            if (HasJ) s.AppendFormat("J{0:F3} ", J);
            if (HasF) s.AppendFormat("F{0} ", F);
            if (HasM) s.AppendFormat("M{0} ", M);
            // Removes the blank after the last word; a block with no words gives an empty string.
            return s.ToString().TrimEnd();
        }
    }
}
