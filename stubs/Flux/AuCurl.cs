// Stands in for the Flux engine's curl object-graph serialiser (AuCurl), which keeps settings as text files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace Flux
{
	// Text form of an object graph: objects as { Member = value ... } over their public fields (but [NonSerialized] ones),
	// public properties with a public setter and non-public ones with both accessors, lists and arrays as [ value ... ], dictionaries as [ key = value ... ],
	// scalars (numbers, enums, strings, dates, polylines) as quoted invariant text, null as null. A value whose
	// type is not the declared one is preceded by (its type name).
	public static class AuCurl
	{
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		public static void Save(object obj, string fileName)
		{
			using var tw = new StreamWriter(fileName);
			Save(obj, tw);
		}
		public static void Save(object obj, TextWriter tw)
		{
			Write(tw, obj, typeof(object), 0);
			tw.WriteLine();
		}

		public static object Load(string fileName)
		{
			if (!File.Exists(fileName)) return null; // a missing file reads as null, as the callers check
			using var stm = File.OpenRead(fileName);
			return Load(stm);
		}
		public static object Load(Stream stm)
		{
			var r = new Reader(new StreamReader(stm).ReadToEnd());
			var v = r.Value(typeof(object));
			r.End();
			return v;
		}

		static bool IsScalar(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(TimeSpan) || t == typeof(Guid) || t == typeof(API.Pline);
		static string TypeName(Type t) => t.FullName + ", " + t.Assembly.GetName().Name;
		static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : GenericArgs(t, typeof(IList<>))?[0] ?? typeof(object);
		static Type[] GenericArgs(Type t, Type generic) => t.GetInterfaces().Append(t).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == generic)?.GetGenericArguments();

		static IEnumerable<MemberInfo> Members(Type t) => t.GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => !f.IsNotSerialized).Cast<MemberInfo>()
			.Concat(t.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Where(p => p.CanRead && (p.GetSetMethod() != null || p.CanWrite && !p.GetMethod.IsPublic) && p.GetIndexParameters().Length == 0));
		static Type MemberType(MemberInfo m) => m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;

		static void Write(TextWriter w, object v, Type declared, int indent)
		{
			if (v == null)
			{
				w.Write("null");
				return;
			}
			var t = v.GetType();
			if (t != (Nullable.GetUnderlyingType(declared) ?? declared))
				w.Write("(" + TypeName(t) + ") ");
			if (IsScalar(t))
				w.Write(Quote(v is IFormattable f ? f.ToString(t == typeof(DateTime) ? "O" : null, Inv) : v.ToString()));
			else if (v is IDictionary d)
			{
				var args = GenericArgs(t, typeof(IDictionary<,>)) ?? new[] { typeof(object), typeof(object) };
				w.Write("[");
				foreach (DictionaryEntry e in d)
				{
					Line(w, indent + 1);
					Write(w, e.Key, args[0], indent + 1);
					w.Write(" = ");
					Write(w, e.Value, args[1], indent + 1);
				}
				Line(w, indent);
				w.Write("]");
			}
			else if (v is IList list)
			{
				w.Write("[");
				foreach (var x in list)
				{
					Line(w, indent + 1);
					Write(w, x, ElementType(t), indent + 1);
				}
				Line(w, indent);
				w.Write("]");
			}
			else
			{
				w.Write("{");
				foreach (var m in Members(t))
				{
					Line(w, indent + 1);
					w.Write(m.Name + " = ");
					Write(w, m is FieldInfo fi ? fi.GetValue(v) : ((PropertyInfo)m).GetValue(v), MemberType(m), indent + 1);
				}
				Line(w, indent);
				w.Write("}");
			}
		}
		static void Line(TextWriter w, int indent) => w.Write("\n" + new string('\t', indent));
		static string Quote(string s) => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r") + "\"";

		static object FromText(Type t, string s)
		{
			if (t == typeof(string) || t == typeof(object)) return s;
			if (t.IsEnum) return Enum.Parse(t, s);
			if (t == typeof(bool)) return bool.Parse(s);
			if (t == typeof(char)) return s[0];
			if (t == typeof(DateTime)) return DateTime.Parse(s, Inv, DateTimeStyles.RoundtripKind);
			if (t == typeof(TimeSpan)) return TimeSpan.Parse(s, Inv);
			if (t == typeof(Guid)) return Guid.Parse(s);
			if (t == typeof(API.Pline)) return new API.Pline(s);
			return Convert.ChangeType(s, t, Inv);
		}

		static Type Resolve(string name) => Type.GetType(name,
			an => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == an.Name) ?? Assembly.Load(an), null, true);

		static object Create(Type t)
		{
			if (t.IsValueType || t.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, Type.EmptyTypes) != null)
				return Activator.CreateInstance(t, true);
			return RuntimeHelpers.GetUninitializedObject(t);
		}

		class Reader
		{
			readonly string mText;
			int mPos;

			internal Reader(string text) => mText = text;

			FormatException Malformed() => new("Malformed curl text at offset " + mPos);
			char Peek()
			{
				while (mPos < mText.Length && char.IsWhiteSpace(mText[mPos])) mPos++;
				return mPos < mText.Length ? mText[mPos] : '\0';
			}
			void Expect(char c)
			{
				if (Peek() != c) throw Malformed();
				mPos++;
			}
			bool Next(char c)
			{
				if (Peek() != c) return false;
				mPos++;
				return true;
			}
			string Word()
			{
				Peek();
				int start = mPos;
				while (mPos < mText.Length && (char.IsLetterOrDigit(mText[mPos]) || mText[mPos] == '_')) mPos++;
				if (mPos == start) throw Malformed();
				return mText[start..mPos];
			}
			string String()
			{
				Expect('"');
				var sb = new StringBuilder();
				for (; ; )
				{
					if (mPos >= mText.Length) throw Malformed();
					char c = mText[mPos++];
					if (c == '"') return sb.ToString();
					if (c == '\\')
					{
						if (mPos >= mText.Length) throw Malformed();
						c = mText[mPos++];
						c = c == 'n' ? '\n' : c == 'r' ? '\r' : c;
					}
					sb.Append(c);
				}
			}

			internal void End()
			{
				if (Peek() != '\0') throw Malformed();
			}

			// reads a value of the declared type; with declared == null it is only skipped
			internal object Value(Type declared)
			{
				var t = declared;
				if (Peek() == 'n')
				{
					if (Word() != "null") throw Malformed();
					return null;
				}
				if (Next('('))
				{
					int end = mText.IndexOf(')', mPos);
					if (end < 0) throw Malformed();
					var name = mText[mPos..end].Trim();
					mPos = end + 1;
					if (t != null) t = Resolve(name);
				}
				if (t != null) t = Nullable.GetUnderlyingType(t) ?? t;
				switch (Peek())
				{
				case '"':
					var s = String();
					return t == null ? null : FromText(t, s);
				case '[':
					mPos++;
					if (t == null)
					{
						while (!Next(']')) { Value(null); if (Next('=')) Value(null); }
						return null;
					}
					if (typeof(IDictionary).IsAssignableFrom(t))
					{
						var args = GenericArgs(t, typeof(IDictionary<,>)) ?? new[] { typeof(object), typeof(object) };
						var d = (IDictionary)Create(t);
						while (!Next(']'))
						{
							var k = Value(args[0]);
							Expect('=');
							d[k] = Value(args[1]);
						}
						return d;
					}
					var items = new List<object>();
					while (!Next(']'))
						items.Add(Value(ElementType(t)));
					if (t.IsArray)
					{
						var a = Array.CreateInstance(t.GetElementType(), items.Count);
						for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
						return a;
					}
					var list = (IList)Create(t);
					foreach (var x in items) list.Add(x);
					return list;
				case '{':
					mPos++;
					var obj = t == null ? null : Create(t);
					while (!Next('}'))
					{
						var name = Word();
						Expect('=');
						var m = t == null ? null : Members(t).FirstOrDefault(x => x.Name == name);
						// members the type no longer has are skipped
						var v = Value(m == null ? null : MemberType(m));
						if (m is FieldInfo f) f.SetValue(obj, v);
						else if (m is PropertyInfo p) p.SetValue(obj, v);
					}
					return obj;
				default:
					throw Malformed();
				}
			}
		}
	}
}
