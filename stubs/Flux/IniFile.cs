// Stands in for the Flux engine's INI file reader/writer (Flux.IniFile and Flux.Utility.IniFile).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Flux
{
	// [Section] / key=value text; keys and sections compare case-insensitively, comments and order are kept
	public class IniFile : IDisposable
	{
		readonly string mPath;
		readonly List<string> mLines;
		string mSection;

		public IniFile(string path) : this(path, null) { }
		public IniFile(string path, string section)
		{
			mPath = path;
			mLines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new();
			mSection = section;
		}
		public IniFile(IList<string> lines, string section)
		{
			mLines = lines.ToList();
			mSection = section;
		}

		public string Section { set => mSection = value; }
		// selects the section; false when the file has no such section
		public bool SetSection(string section)
		{
			mSection = section;
			return Header(section) >= 0;
		}

		public string GetS(string key) => Find(mSection, key) is int i and >= 0 ? Value(mLines[i]) : "";
		public bool GetB(string key) => GetS(key).ToLowerInvariant() is "1" or "true" or "yes" or "on";
		public int GetN(string key) => int.TryParse(GetS(key), out int n) ? n : 0;

		// sets the key in the current section and writes the file
		public void Set(string key, string value)
		{
			Put(mSection, key, value);
			Save();
		}

		public IEnumerable<KeyValuePair<string, string>> GetSection(string section)
		{
			int h = Header(section);
			if (h < 0)
				yield break;
			for (int i = h + 1; i < mLines.Count && !IsHeader(mLines[i]); i++)
				if (IsEntry(mLines[i]))
					yield return new(Key(mLines[i]), Value(mLines[i]));
		}

		public SectionRef this[string section] => new(this, section);

		// a section, for chained Set calls
		public class SectionRef
		{
			readonly IniFile mIni;
			readonly string mName;
			internal SectionRef(IniFile ini, string name) { mIni = ini; mName = name; }

			public SectionRef Set(string key, object value)
			{
				mIni.Put(mName, key, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
				mIni.Save();
				return this;
			}
		}

		public void Dispose() { }

		void Put(string section, string key, string value)
		{
			int i = Find(section, key);
			if (i >= 0)
			{
				mLines[i] = key + "=" + value;
				return;
			}
			int h = Header(section);
			if (h < 0)
			{
				mLines.Add("[" + section + "]");
				mLines.Add(key + "=" + value);
				return;
			}
			// after the last entry of the section
			int end = h + 1;
			for (int j = h + 1; j < mLines.Count && !IsHeader(mLines[j]); j++)
				if (mLines[j].Trim().Length > 0)
					end = j + 1;
			mLines.Insert(end, key + "=" + value);
		}

		void Save()
		{
			if (mPath == null)
				return;
			var dir = Path.GetDirectoryName(mPath);
			if (!string.IsNullOrEmpty(dir))
				Directory.CreateDirectory(dir);
			File.WriteAllLines(mPath, mLines);
		}

		int Header(string section) => mLines.FindIndex(l => IsHeader(l) && string.Equals(l.Trim()[1..^1].Trim(), section, StringComparison.OrdinalIgnoreCase));
		int Find(string section, string key)
		{
			int h = Header(section);
			if (h < 0)
				return -1;
			for (int i = h + 1; i < mLines.Count && !IsHeader(mLines[i]); i++)
				if (IsEntry(mLines[i]) && string.Equals(Key(mLines[i]), key, StringComparison.OrdinalIgnoreCase))
					return i;
			return -1;
		}
		static bool IsHeader(string l) { var t = l.Trim(); return t.StartsWith('[') && t.EndsWith(']'); }
		static bool IsEntry(string l) { var t = l.TrimStart(); return t.Length > 0 && t[0] != ';' && t[0] != '#' && t.Contains('='); }
		static string Key(string l) => l[..l.IndexOf('=')].Trim();
		static string Value(string l) => l[(l.IndexOf('=') + 1)..].Trim();
	}
}

namespace Flux.Utility
{
	internal class IniFile : Flux.IniFile
	{
		internal IniFile(string path) : base(path) { }
	}
}
