/*
 * Loads translation tables from a packed resource archive into key-to-text dictionaries and
 * answers lookups against them. GetTranslationDict reads every name in Tables for one language
 * code. XLate uses the cached dictionary for the current Language and falls back to EnglishName,
 * which loads its own English dictionary once on first use.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace CAMLib
{
	public static class CAMLibLangUtils
	{
		static Dictionary<string, string> sEnglishNames;
		static ELangCode sLangCode;
		static Dictionary<string, string> sXlat;

		internal const char LANGDELIMITER = ',';

		internal const string English = "EN";
		internal const string Upper = "UP";

		internal static string EnglishName(this string progTerm)
		{
			// Loaded once and kept, so a later change of Tables does not refresh it.
			if (sEnglishNames == null) sEnglishNames = GetTranslationDict(ELangCode.EN);
			return !sEnglishNames.TryGetValue(progTerm, out string strData) ? progTerm : strData;
		}
		internal static Dictionary<string, string> GetTranslationDict(ELangCode code)
		{
			// EN and UP share the base folder, e.g. table T gives Res/Lang/T.txt, while any other
			// code X gives Res/Lang/X/T.txt.
			var strCode = code switch
			{
				ELangCode.EN or ELangCode.UP => "",
				_ => "/" + code.ToString(),
			};
			var dict = new Dictionary<string, string>();
			var delim = new[] { LANGDELIMITER };
			var s = new ZipResource("Vulcan.wad");
			// Tables must be assigned before the first load, since it is iterated here.
			foreach (var strName in Tables)
			{
				var strLines = s.Open(Path.Combine("Res", $"Lang{strCode}/{strName}.txt")).ReadAllLines();
				for (int i = 0; i < strLines.Count; ++i)
				{
					var strBack = strLines[i].TrimEnd();
					if (strBack.Length == 0 || strBack.StartsWith("//")) continue;
					var iCount = strBack.Length;
					// A trailing + joins the next line after a newline and ++ after a blank line:
					// "K,Hi+" followed by "there" yields the value "Hi\nthere".
					while (strBack[iCount - 1] == '+')
					{
						if (iCount > 1 && strBack[iCount - 2] == '+') strBack = strBack[0..^2] + "\n\n" + strLines[++i];
						else strBack = strBack[0..^1] + "\n" + strLines[++i];
						iCount = strBack.Length;
					}
					var strParts = strBack.Split(delim, 2);
					// Lines without a comma are ignored; only the value is trimmed, and a repeated
					// key makes Add throw.
					if (strParts.Length == 2) dict.Add(strParts[0], strParts[1].TrimStart());
				}
			}
			// UP is the English table uppercased; ToList copies the pairs so entries can be
			// rewritten during the loop.
			if (code == ELangCode.UP) dict.ToList().ForEach(a => dict[a.Key] = a.Value.ToUpper());
			return dict;
		}

		public static bool IsBlank(this string s) => string.IsNullOrWhiteSpace(s);
		public static string XLate(string input)
		{
			if (sXlat == null) sXlat = GetTranslationDict(Language);
			if (sXlat != null)
			{
				// A value of "?" or whitespace counts as untranslated and drops through to the
				// English name.
				if (sXlat.TryGetValue(input, out var strOut))
				{ if (strOut != "?" && !strOut.IsBlank()) return strOut; }
				else if (input.Split(',') is var arr && arr.Length > 1)
				{
					var keyval = sXlat.ToArray().FirstOrDefault(x => x.Key == "\"" + arr[0] + "\"" || x.Key == (arr[0] ?? ""));
					if (keyval.Key != null) return keyval.ToString();
				}
			}
			// Returns the English text, or the input itself when no English entry exists.
			return input.EnglishName();
		}
		public static ELangCode Language
		{
			get => sLangCode;
			set
			{
				// Setting the same code again keeps the cache; a new code reloads all tables at
				// once.
				if (sLangCode == value) return;
				sLangCode = value;
				sXlat = GetTranslationDict(sLangCode);
			}
		}
		public static string[] Tables { get; set; }
	}
}
