/*
 * One bit per I, J, X, Y or Z value; combine them with OR.
 */
using System;

namespace CAMLib
{
    [Flags]
    internal enum Bits : uint
    {
        Empty = 0,
        HasI = (1u << 0),
        HasJ = (1u << 1),
        HasX = (1u << 2),
        HasY = (1u << 3),
        HasZ = (1u << 4)
    }
}
