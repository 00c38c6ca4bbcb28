/*
 * Declares flags and builder interfaces for operation blocks. A tree builder creates one block
 * builder per named block. That builder receives line, arc, punch and block-reference moves, each
 * tagged with its source line number, and finally Completed with the total line count.
 */
using System;
using System.Collections.Generic;

namespace LSTParser
{
    /// <summary>
    /// Each value is a single bit, and values combine with bitwise OR; for example Ccw | Circle is
    /// 0x0003.
    /// </summary>
    [Flags]
    public enum OpInfoBits : ushort
    {
        None = 0, Ccw = 0x0001, Circle = 0x0002, LaserOn = 0x0004, G823 = 0x0008,
        BeginsPart = 0x0010,
        RotatePunch = 0x0100,
    }

    public interface IOpTreeBuilder
    {
        IOpBlockBuilder CreateOpBlockBuilder(string blockName, bool isMainBlock);
    }

    public interface IOpBlockBuilder
    {
        void AddLineTo(int lineNumber, double toX, double toY, OpInfoBits infoBits);
        void AddArcTo(int lineNumber, double toX, double toY, double centerX, double centerY, OpInfoBits infoBits);

        void AddPunchLineTo(int lineNumber, double toX, double toY, string punchId, double punchAngle, int punchCount, OpInfoBits infoBits);
        void AddPunchArcTo(int lineNumber, double toX, double toY, double centerX, double centerY, string punchId, double punchAngle, int punchCount, OpInfoBits infoBits);

        void AddOpBlockRef(int lineNumber, string blockName, double atX, double atY, double rotation, bool beginsPart, List<string> lbls);

        void SetPartEntryLine(int lineNumber);
        void SetHeadActiveLine(int lineNumber);
        void SetHeadInactiveLine(int lineNumber);

        void Completed(int totalLines);
    }
}
