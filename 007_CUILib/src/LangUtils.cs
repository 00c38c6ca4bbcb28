/*
 * Builds key-to-text tables from resource files and answers lookups with fallbacks. XLate tries
 * the current Language, then the English table, then the key itself. Both tables are built lazily
 * and cached in static fields, and setting Language rebuilds the current one. Tables must name the
 * files before the first lookup.
 */
using System;
using System.Collections.Generic;
using Flux;
using CAMLib;

namespace CUILib {
   public static class LangUtils {
      static internal string EnglishName(this string progTerm) {
         if(sEnglishNames == null)
            sEnglishNames = GetTranslationDict(ELangCode.EN);
         if(!sEnglishNames.TryGetValue(progTerm, out string term))
            term = progTerm;
         return term;
      }

      internal static Dictionary<string, string> GetTranslationDict(ELangCode code) {
         // English tables sit directly in "Lang/". Other languages use a subfolder named after the
         // code.
         string folder = code == ELangCode.EN ? "" : $"/{code}";
         Dictionary<string, string> dict = [];
         char[] delimiter = [LANGDELIMITER];
         foreach(string file in Tables) {
            var lines = ResUtils.OpenRead($"Lang{folder}/{file}.txt").ReadAllLines();
            for(int i = 0; i < lines.Count; ++i) {
               string line = lines[i].TrimEnd();
               if(line.Length == 0 || line.StartsWith("//")) continue;
               int n = line.Length;
               // A trailing "+" joins the next line with a newline, and "++" joins it with a blank
               // line. For example, "K,One+" followed by "Two" gives "One\nTwo". The loop repeats
               // while the joined line still ends in "+".
               while(line[n - 1] == '+') {
                  if(n > 1 && line[n - 2] == '+')
                     line = line[..^2] + "\n\n" + lines[++i];
                  else
                     line = line[..^1] + "\n" + lines[++i];
                  n = line.Length;
               }
               // Only the first comma splits, so the text may hold commas. Lines without a comma
               // are dropped, and a repeated key makes Add throw.
               string[] parts = line.Split(delimiter, 2);
               if(parts.Length == 2)
                  dict.Add(parts[0], parts[1].TrimStart());
            }
         }
         return dict;
      }

      public static bool IsBlank(this string s) => string.IsNullOrWhiteSpace(s);

      public static string XLate(string input) {
         if(sXlat == null)
            sXlat = GetTranslationDict(Language);
         if(sXlat != null)
            if(sXlat.TryGetValue(input, out string translation))
               if(translation != "?" && !translation.IsBlank())
                  return translation;
         return EnglishName(input);
      }

      public static ELangCode Language { // setting this invalidates and rebuilds the translation table
         get => sLangCode;
         set {
            if(sLangCode == value) return;
            sLangCode = value;
            sXlat = GetTranslationDict(sLangCode);
         }
      }

      public static string[] Tables { get; set; }

      internal const char LANGDELIMITER = ',';
      internal const string English = "EN", Upper = "UP";
      static private Dictionary<string, string> sEnglishNames; // cache this list for faster/repeated lookup
      static private ELangCode sLangCode;
      static private Dictionary<string, string> sXlat;
   }
}
