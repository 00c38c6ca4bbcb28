/*
 * Orders strings naturally: characters compare without regard to case, each run of ASCII digits
 * compares as one number, and a digit sorts before a non-digit. It holds one shared instance.
 */
using Flux.API;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CUILib
{
  public class AltelorOrder : IComparer<string>
  {
    public static AltelorOrder It { get { return sIt; } }

    public int Compare(string a, string b)
    {
      int i = 0,
          j = 0,
          iLenA = a.Length,
          iLenB = b.Length;

      while (true)
      {
        if (i >= iLenA)
          return j >= iLenB ? 0 : -1;

        if (j >= iLenB)
          return i >= iLenA ? 0 : 1;

        char iA = Char.ToUpper(a[i]),
             iB = Char.ToUpper(b[j]);

        var isdigA = Char.IsAsciiDigit(iA);
        var isdigB = Char.IsAsciiDigit(iB);

        if (isdigA != isdigB)
          return isdigA ? -1 : 1;

        if (isdigA)
        {
          // Each call reads the whole digit run and moves the index past it, so "a9" against "a10"
          // compares 9 with 10 and returns -1, while "a07" and "a7" tie here and the comparison
          // goes on.
          long lA = GetNumber(a, ref i),
               lB = GetNumber(b, ref j);
          if (lA != lB)
            return lA < lB ? -1 : 1;
        }
        else
        {
          if (iA != iB)
            return iA < iB ? -1 : 1;

          ++i; ++j;
        }
      }
    }

    private static long GetNumber(string s, ref int i)
    {
      long val = 0L;
      while (i < s.Length)
      {
        int n = s[i] - '0';
        if (n < 0 || n > 9)
          break;

        val = (val * 10) + n;
        ++i;
      }
      return val;
    }

    private static readonly AltelorOrder sIt = new AltelorOrder();
  }
}
