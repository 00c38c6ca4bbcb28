/*
 * Records drawing commands (contour starts, straight segments and arcs) as a compact byte stream
 * and replays them into any IDwgBuilder. A writing instance starts with a version byte. Each
 * builder call appends one record: a flag byte followed by single-precision coordinates.
 * DwgComplete appends the end marker and releases the writer. A reading instance, built from
 * stored bytes, walks the same layout in ReconstructDwg, forwards each record to the target
 * builder and then calls the target's DwgComplete.
 */
using System;
using System.Windows;
using System.IO;

namespace LSTParser
{
    class Dwg : IDwgBuilder
    {
        const byte Version = 0x01;

        /// <summary>
        /// Flag byte that opens each record; a LineTo record uses 0, so it is recognised by having
        /// neither ArcTo nor ContourBegin set.
        /// </summary>
        [Flags]
        private enum Bits: byte
        {
            ArcTo      = 0x01,
            Ccw        = 0x02,
            Circle     = 0x04,
            ContourBegin= 0x08,
            Closed      = 0x10,
            Outer       = 0x20,
            EoF         = 0x40
        }
 
        private readonly MemoryStream mStm;
        /// <summary>
        /// Exists only while writing: it is null for an instance built from bytes and after
        /// DwgComplete, and every builder call needs it.
        /// </summary>
        private BinaryWriter mWriter;

        /// <summary>
        /// Without a byte array a growing stream is written, starting with the version byte; with
        /// one, the given bytes are read back by ReconstructDwg.
        /// </summary>
        public Dwg(byte[] dwgBytes = null)
        {
            if (dwgBytes != null)
                mStm = new MemoryStream(dwgBytes);
            else
            {
                mStm = new MemoryStream();
                mWriter = new BinaryWriter(mStm);
                mWriter.Write(Version);
            }
        }

        private byte[] Bytes
        {
            get { return mStm.GetBuffer(); }
        }

        public int CountBytes
        {
            get
            {
                return (int)mStm.Length;
            }
        }

        public void ReconstructDwg(IDwgBuilder dwg)
        {
            mStm.Position = 0;

            // Disposing the reader at the end of this block also closes the underlying stream.
            using (var r = new BinaryReader(mStm))
            {
                if (r.ReadByte() != Version)
                    throw new Exception("TODO:");

                for(;;)
                {
                    // EoF is tested before any other bit, so the end marker wins over other bits
                    // in the same byte.
                    var action = (Bits)r.ReadByte();
                    if (action.HasFlag(Bits.EoF))
                        break;

                    // ArcTo is tested before ContourBegin; a flag byte of 0x07 (ArcTo, Ccw,
                    // Circle) replays as a full counter-clockwise circle and reads four floats.
                    if (action.HasFlag(Bits.ArcTo))
                    {
                        var pt = new Point(r.ReadSingle(), r.ReadSingle());
                        var center = new Point(r.ReadSingle(), r.ReadSingle());
                        dwg.ArcTo(pt, center, action.HasFlag(Bits.Ccw), action.HasFlag(Bits.Circle));
                    }
                    else if (action.HasFlag(Bits.ContourBegin))
                    {
                        var pt = new Point(r.ReadSingle(), r.ReadSingle());
                        dwg.BeginContour(pt, action.HasFlag(Bits.Closed), action.HasFlag(Bits.Outer));
                    }
                    else
                    {
                        var pt = new Point(r.ReadSingle(), r.ReadSingle());
                        dwg.LineTo(pt);
                    }
                }
            }

            dwg.DwgComplete();
        }

        #region IDwgBuilder
        public void ArcTo(Point pt, Point center, bool isCcw, bool isCircle)
        {
            // Example: a clockwise partial arc writes flag 0x01 and then four floats, 17 bytes in
            // all; coordinates are narrowed from double to float.
            var bits = Bits.ArcTo;
            if (isCcw)
                bits |= Bits.Ccw;
            if (isCircle)
                bits |= Bits.Circle;

            mWriter.Write((byte)bits);
            mWriter.Write((float)pt.X);
            mWriter.Write((float)pt.Y);
            mWriter.Write((float)center.X);
            mWriter.Write((float)center.Y);
        }

        public void BeginContour(Point pt, bool isClosed, bool isOuter)
        {
            var bits = Bits.ContourBegin;

            if (isClosed)
                bits |= Bits.Closed;
            if (isOuter)
                bits |= Bits.Outer;

            mWriter.Write((byte)bits);
            mWriter.Write((float)pt.X);
            mWriter.Write((float)pt.Y);
        }

        public void LineTo(Point pt)
        {
            mWriter.Write((byte)0);
            mWriter.Write((float)pt.X);
            mWriter.Write((float)pt.Y);
        }

        public void DwgComplete()
        {
            mWriter.Write((byte)Bits.EoF);
            mWriter.Close();
            mWriter = null;
        }
        #endregion
    }
}
