// Stands in for the Flux engine's helper classes that the Boost code calls by name (strings, numbers, dictionaries, sequences, texts).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Flux
{
	internal static class BStringExtensions
	{
		internal static bool IsBlank(string s) => string.IsNullOrWhiteSpace(s);
		internal static bool IsFile(string s) => File.Exists(s);
		internal static double ToDouble(string s) => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;
	}

	internal static class FloatExtensions
	{
		internal static float ToFloat(string s, float def) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : def;
		internal static string ToS(float f) => f.ToString(CultureInfo.InvariantCulture);
		internal static string ToS(float f, int decimals) => f.ToString("F" + decimals, CultureInfo.InvariantCulture);
	}

	internal static class DoubleExtensions
	{
		internal static double Round(double d, int decimals) => Math.Round(d, decimals);
		internal static string ToS(double d, int decimals) => d.ToString("F" + decimals, CultureInfo.InvariantCulture);
	}

	internal static class DictionaryExtensions
	{
		internal static string SafeGet(this Dictionary<string, string> d, string key, string def = null) => d != null && d.TryGetValue(key, out var v) ? v : def;
	}

	internal static class LinqExtensions
	{
		internal static IEnumerable<T> Concat<T>(IEnumerable<T> a, T item) => a.Append(item);
		internal static void ForEach<T>(IEnumerable<T> a, Action<T> action)
		{
			foreach (var x in a)
				action(x);
		}
	}

	internal static class MiscExtensions
	{
		internal static string XL(int id) => id.XL();
	}

	internal static class MiscExtensions1
	{
		internal static bool EQ(double a, double b) => Math.Abs(a - b) < 1e-6;
	}

	// texts of enum values from the engine's string table: the value's name here
	internal static class EnumExtensions
	{
		internal static string XL(Enum e) => e.ToString();
	}
}
