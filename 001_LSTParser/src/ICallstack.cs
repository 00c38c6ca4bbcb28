/*
 * Exposes a sequence of string and integer pairs, also through Frames, plus a completion factor.
 */
using System;
using System.Collections.Generic;

namespace LSTParser
{
    public interface ICallstack : IEnumerable<Tuple<string, int>>
    {
        IEnumerable<Tuple<string, int>> Frames { get; }
        double CompletionFactor { get; }
    }
}
