/*
 * Splits DIN text into tokens: runs of identifier characters, comments opened by ( or {, single
 * other characters, newlines and end of text. In edit mode each whitespace character is returned
 * as its own token so the runs rebuild the full line. Callers loop RawNext until it returns EOF.
 */
using CAMLib;
using CUILib;
using Flux.API;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

using WPF = System.Windows;

namespace Vulcan
{
	using static DINPanel;

	public class Lexer
	{
		static Dictionary<char, Token> sOperators = new()
		{
			['{'] = new Token(E.OpenBrace, "{"),
			['}'] = new Token(E.CloseBrace, "}"),
			['('] = new Token(E.OpenParen, "("),
			[')'] = new Token(E.CloseParen, ")"),
		};

		List<Tuple<int, int, string>> mErrors;

		string mText;
		const char EOF = (char)26;

		int mLength;
		int mLine = 1;
		int mColumn;
		/// <summary>
		/// Starts at -1 so the first GetCH reads index 0.
		/// </summary>
		int mPos = -1;
		bool mEditMode;

		public List<Tuple<int, int, string>> Errors
		{
			get
			{
				if (mErrors == null)
					mErrors = new List<Tuple<int, int, string>>();
				return mErrors;
			}
		}

		public Lexer(string text, bool editMode = false)
		{
			mLength = (mText = text).Length;
			mEditMode = editMode;
		}

		public Token RawNext()
		{
			char ch;
			while (true)
			{
				ch = GetCH();
				if (ch == EOF)
					return Token.EOF;
				if (ch == '\n')
					return Token.NewLine;
				if (ch.IsWhitespace())
				{
					if (mEditMode)
						return Token.Whitespace;
					continue;
				}
				break;
			}
			if (ch.InIdentifier())
				return KeywordOrIdentifier();
			if (ch == '(' || ch == '{')
				return Comment(ch);

			return new Token(E.Identifier, ch.ToString());
		}

		/// <summary>
		/// Reads to the closing character, a newline or the end, then pushes back any extra reads
		/// so mPos ends on the comment's last character; for "(abc) X" the token is "(abc)" and "
		/// X" is tokenized next.
		/// </summary>
		Token Comment(char ch)
		{
			int start = mPos;
			Token comment(char ch2)
			{
				do
				{
					ch = GetCH();
				} while (ch != '\n' && ch != EOF && ch != ch2);

				int count = 1;
				if (ch == ch2)
				{
					ch = GetCH();
					while (ch != '\n' && ch != EOF)
					{
						ch = GetCH();
						count++;
					}
				}
				for (int i = 0; i < count; i++)
					UngetCH();

				if (count == 0)
					return new Token(E.Comment, mText, start, mPos - start);

				return new Token(E.Comment, mText, start, mPos - start + 1);
			}

			switch (ch)
			{
				case '(': return comment(')');
				case '{': return comment('}');
			}
			UngetCH();
			return Token.Error;
		}

		/// <summary>
		/// Returns EOF past the end of the text, and keeps line and column counts current.
		/// </summary>
		char GetCH()
		{
			if (++mPos >= mLength)
				return EOF;

			char ch = mText[mPos];
			mColumn++;
			if (ch == '\n')
			{
				mLine++;
				mColumn = 0;
			}
			return ch;
		}

		/// <summary>
		/// The first non-identifier character is pushed back so RawNext sees it next; the token
		/// spans from start through mPos.
		/// </summary>
		Token KeywordOrIdentifier()
		{
			int start = mPos;
			while (GetCH().InIdentifier()) { }

			UngetCH();

			string text = mText.Substring(start, mPos - start + 1);
			return new Token(E.Identifier, text);
		}

		void UngetCH()
		{
			mPos--;
			if (--mColumn < 0)
				mLine--;
		}
	}

	/// <summary>
	/// Comment tokens slice the whole source text by start and length; other tokens own their text,
	/// and Text extracts the slice on each read.
	/// </summary>
	public class Token
	{
		E mE;
		string mText;
		int mStart;
		short mLength;

		public Token(E e, string text, int start, int length)
		{
			mE = e;
			mText = text;
			mStart = start;
			mLength = (short)length;
		}

		public Token(E e, string text)
		{
			mE = e;
			mText = text;
			mStart = 0;
			mLength = (short)text.Length;
		}

		/// <summary>
		/// Shared instances are returned for every end, newline and whitespace token.
		/// </summary>
		public static Token EOF = new Token(E.EOF, "");
		public static Token Error = new Token(E.Error, "");
		public static Token NewLine = new Token(E.NewLine, "\n");
		public static Token Whitespace = new Token(E.Whitespace, " ");

		public override string ToString()
		{
			return $"{E} {Text}";
		}

		public E E
		{
			get { return mE; }
		}
		
		public string Text
		{
			get { return mText.Substring(mStart, mLength); }
		}
	}
}
