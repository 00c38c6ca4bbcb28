/*
 * Small helpers on double, string, Stream, Enum and IEnumerable: tolerance tests using Epsilon,
 * rounding, parsing with a fallback, reading a stream into lines, and translation through
 * LangUtils.XLate, where an enum's key is its type name and value joined by a dot.
 */
using Flux.API;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CUILib
{
  /// <summary>  Miscellaneous general purpose extension methods
  /// </summary>
  public static class Extensions
  {
    public const double Epsilon = 1.0E-06;

    #region public 

    public static bool EQ(this double a, double b) => Math.Abs(a - b) < Epsilon;

    public static void ForEach<T>(this IEnumerable<T> collection, Action<T> pred)
    {
      foreach (T element in collection)
        pred(element);
    }

    public static bool IsNaN(this double fValue) => double.IsNaN(fValue);

    /// <summary>
    /// A NaN bound leaves that side open, and each bound is widened by Epsilon, so 5.0000005 counts
    /// as within 0 to 5.
    /// </summary>
    public static bool IsWithinRange(this double fValue, double min, double max) => (fValue >= (min - Epsilon) || min.IsNaN()) && (fValue <= (max + Epsilon) || max.IsNaN());

    public static IList<string> ReadAllLines(this System.IO.Stream stm)
    {
      List<string> list = new List<string>();

      if (stm != null)
      {
        using (StreamReader reader = new StreamReader(stm))
        {
          string s;
          while ((s = reader.ReadLine()) != null)
            list.Add(s);
        }
      }

      return list;
    }

    /// <summary>
    /// Snaps to the nearest multiple of leastcount: 0.37 with 0.25 gives 0.25 × Round(1.48) = 0.25.
    /// </summary>
    public static double Round(this double a, double leastcount) => leastcount * Math.Round(a / leastcount);

    public static double ToDouble(this string s, double fDefault = 0.0)
    {
      return double.TryParse(s, out double a) ? a : fDefault;
    }

    internal static string ToS(this double a, int cDecimals) => Math.Round(a, cDecimals).ToString();

    /// <summary>
    /// An enum value Delete of type ECmd yields "ECmd.Delete", the key that X looks up.
    /// </summary>
    public static string ToS(this Enum e)
    {
      return e.GetType().Name + "." + e.ToString();
    }

    #region --- Transcoding ---

    public static string X(this string input) => LangUtils.XLate(input);
    public static string X(this int id) => LangUtils.XLate(id.ToString());
    public static string X(this Enum e)
    {
      return LangUtils.XLate(e.ToS());
    }
    public static string X(this Enum e, params object[] args) => string.Format(e.X(), args);
    /// <summary>
    /// t must be an enum type; returns the translated text of each of its values.
    /// </summary>
    public static string[] X(this Type t) => Enum.GetValues(t).OfType<Enum>().Select(a => X(a)).ToArray();


    #endregion

    #endregion

    #region internal

    #endregion

    #region private

    #endregion

  }
}
