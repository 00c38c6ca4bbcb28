/*
 * Implements a custom-drawn WPF text editor over a list of styled lines, painting each line's runs
 * as cached glyph runs with a line-number gutter, a selection band, a blinking caret, an
 * incremental-search box and a scroll thumb. Key presses, text input and mouse clicks become ECmd
 * values that go through Command. Command first offers each one to incremental search, then moves
 * the caret or edits mLines, and finally pulls mnTopLine back around the caret and invalidates.
 * The caret, selection anchor and selection end are TextPt fields, and Moved collapses the
 * selection unless a Select command is extending it. mnBotLine and mdyLine are written during
 * OnRender, so scrolling, paging and thumb math use values from the last render. Doc must be set,
 * or Load called, before any command, since Command indexes mLines at the caret.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using CUILib;
using PelbeRex;

namespace Vulcan
{
	public class FTPanel2 : UserControl
	{
		public enum ECmd
		{
			Null = 0,
			// Navigation
			Left, Right, Up, Down, StartOfWord, EndOfWord, PageUp, PageDown,
			StartOfLine, StartOfDoc, EndOfDoc, StartOfPage, EndOfPage, EndOfLine,
			/// <summary>
			/// The Select entries must keep the same order as Left through EndOfLine, because
			/// Command and OnKeyDown convert between the two groups by adding or subtracting
			/// SelectLeft - Left (15 - 1 = 14); for example, SelectRight (16) maps to Right (2).
			/// </summary>
			SelectLeft, SelectRight, SelectUp, SelectDown, SelectStartOfWord, SelectEndOfWord, SelectPageUp, SelectPageDown,
			SelectStartOfLine, SelectStartOfDoc, SelectEndOfDoc, SelectStartOfPage, SelectEndOfPage, SelectEndOfLine, SelectAll,

			// Text editing
			StartIncrementalSearch, EndIncrementalSearch,
			Insert, Backspace, Delete, NewLine, Cut, Copy, Paste,
			FindNext, FindPrevious, ReplaceNext, ReplaceAll, Find, Replace, Undo, Redo,
		};

		/// <summary>
		/// A caret or selection position given as a zero-based line index and a character column
		/// within that line.
		/// </summary>
		protected struct TextPt
		{
			public int Line;
			public int Column;

			/// <summary>
			/// Orders by line first and then by column, so L2 C9 sorts before L3 C0; DrawSelection
			/// uses this to put the selection ends in order.
			/// </summary>
			public int CompareTo(TextPt other)
			{
				int temp = Line.CompareTo(other.Line);
				if (temp != 0)
					return temp;
				return Column.CompareTo(other.Column);
			}
			public override string ToString()
			{
				return $"L{Line} C{Column}";
			}
		}

		FTDocument mDoc;
		protected List<FTLine> mLines;
		/// <summary>
		/// A run's NStyle indexes this array and the face arrays that ComputeFaces builds in the
		/// same order, so every run style must be a valid index; by default there is only style 0.
		/// </summary>
		FTStyle[] mStyles = new FTStyle[] { new FTStyle("normal", "normal", System.Windows.Media.Brushes.Black) };
		// Incremental mode:
		protected bool miIncremental;
		protected string mIncrementalText = "";
		// Match pointer location...
		protected TextPt mIncrementalCaret;


		/// <summary>
		/// Drives the caret blink at 0.1 s per tick; EditorHeartbeat counts the ticks in
		/// mnCaretClock.
		/// </summary>
		DispatcherTimer mEditorTick = new DispatcherTimer { Interval = TimeSpan.FromSeconds(0.1) };

		/// <summary>
		/// Blink cycle: OnRender resets the count to 0 unless it is exactly 7. Ticks 1 to 6 draw
		/// nothing, tick 7 repaints with the caret hidden, and tick 14 repaints with the count
		/// reset so the caret shows again, giving about 0.7 s on and 0.7 s off. Any other repaint
		/// shows the caret at once.
		/// </summary>
		int mnCaretClock = 0;
		const int CARET_TICK = 7;
		/// <summary>
		/// Holds the text for the next Insert command; OnTextInput, the Tab key and PasteSelection
		/// set it before calling Command(ECmd.Insert).
		/// </summary>
		protected string mInsert;

		protected const int TOP_MARGIN = 4;

		/// <summary>
		/// Width of the line-number gutter, measured once in the constructor as the width of
		/// "99999" plus 5 pixels.
		/// </summary>
		int LMargin = 0;

		Typeface[] mFaces;
		FastTypeface[] mGFaces;
		/// <summary>
		/// Row height in pixels; 0 means not yet measured. OnRender measures it, and ComputeFaces
		/// sets it back to 0 so the next render measures again.
		/// </summary>
		protected double mdyLine = 0;
		/// <summary>
		/// Horizontal origin used when the text is shifted left to keep a far-right caret visible,
		/// and 0 otherwise; a negative value takes the place of LMargin as the origin in hit
		/// testing and selection drawing.
		/// </summary>
		double mxStartPos = 0;
		CultureInfo mCulture = CultureInfo.CurrentUICulture;
		/// <summary>
		/// Font size used to build text and glyphs, kept equal to FontSize by OnPropertyChanged.
		/// </summary>
		double mSize = 0;
		Brush mbrCurrentLine = new SolidColorBrush(Color.FromRgb(48, 48, 48));
		Brush mbrHighlight = new SolidColorBrush(Color.FromRgb(226, 230, 214));
		Brush mbrSelection = Settings.ThemeType == DisplaySettings.EThemeType.LORMETOR ? new SolidColorBrush(Color.FromRgb(255, 212, 130)) : new SolidColorBrush(Color.FromRgb(176, 224, 230));
		Brush mbrLineNumBgrd = new SolidColorBrush(Color.FromRgb(161, 161, 168));
		Brush mbrLineNumber = Settings.ThemeType == DisplaySettings.EThemeType.LORMETOR ? new SolidColorBrush(Color.FromRgb(234, 104, 23)) : new SolidColorBrush(Color.FromRgb(50, 169, 205));

		Brush mbrIncrementalBgrd = new SolidColorBrush(Color.FromArgb(UILib.Gray(96).A, UILib.Gray(96).R, UILib.Gray(96).G, UILib.Gray(96).B));
		Brush mbrIncrementalText = new SolidColorBrush(Color.FromArgb(UILib.Gray(240).A, UILib.Gray(240).R, UILib.Gray(240).G, UILib.Gray(240).B));
		Brush mbrThumbBgrd = UILib.FTPanelScrollBarThumb;
		Pen mSquigglePen = new Pen(Brushes.OrangeRed, 2);
		Brush mbrWhite = new SolidColorBrush(Color.FromRgb(64, 64, 64));

		/// <summary>
		/// First document line drawn at the top of the view.
		/// </summary>
		protected int mnTopLine;
		/// <summary>
		/// Last line index drawn in the most recent OnRender; Scroll, ScrollPage and DrawThumb take
		/// the visible row count from it.
		/// </summary>
		protected int mnBotLine;

		protected TextPt mCaret;
		/// <summary>
		/// Copy of the caret that Moved updates only while no mouse button is held; OnRender sets
		/// the horizontal shift from its column, so dragging a selection does not scroll sideways.
		/// </summary>
		TextPt mCaretPrev;

		// focus point
		protected TextPt mSelStart;
		// Anchor pt
		protected TextPt mSelAnchor;
		/// <summary>
		/// A Line of -1 means there is no selection; every selection path checks this first. The
		/// delete and copy paths expect mSelStart to come no later than mSelEnd, and DrawSelection
		/// enforces that by swapping the two when it renders.
		/// </summary>
		protected TextPt mSelEnd = new TextPt { Line = -1 };


		/// <summary>
		/// Caret x offset, computed in OnRender as column times the width of "A"; XSpring starts
		/// from it.
		/// </summary>
		double mxCursor = 0; // in pixel space
		/// <summary>
		/// Set while a Select command runs its plain movement command, so that Moved keeps the
		/// anchor and selection instead of clearing them.
		/// </summary>
		bool miExtendingSelection = false;
		/// <summary>
		/// Set by OnMouseDown and cleared only by OnKeyDown; while it is set, Moved leaves
		/// mCaretPrev unchanged and OnRender does not shift text sideways.
		/// </summary>
		bool miMouseDown = false;
		/// <summary>
		/// Pixel x target kept across consecutive vertical moves; NaN means XSpring should take
		/// mxCursor on its next read.
		/// </summary>
		double mxSpring = double.NaN;
		/// <summary>
		/// Limits how many characters of a line are drawn before "..." is added; the Doc setter
		/// also makes the whole document read-only if any line is longer than this.
		/// </summary>
		const int MAX_CHARS_PERLINE_DRAWN = 1000;
		const int SCROLL_WIDTH = 12;
		const int THUMB_WIDTH = 8;
		const int THUMB_RADIUS = 5;
		/// <summary>
		/// Thumb position and height in pixels, computed by DrawThumb and used by ScrollPage to
		/// tell a click on the thumb from a click on the track.
		/// </summary>
		double mThumbYPos = 0;
		double mThumbHeight = 0;

		/// <summary>
		/// ScrollPage sets its interval to 400 ms on the first page step and 60 ms while it is
		/// already running; mouse down and mouse up disable it.
		/// </summary>
		System.Windows.Forms.Timer mTimer = new System.Windows.Forms.Timer();

		/// <summary>
		/// A non-null bgrdBrush replaces both the editor background and the gutter brush. FontSize
		/// is set to 20 before LMargin is measured, so the gutter fits five digits at that size.
		/// </summary>
		public FTPanel2(Brush bgrdBrush)
		{
			if(bgrdBrush != null)
				mbrWhite = mbrLineNumBgrd = bgrdBrush;
			Focusable = ClipToBounds = true;
			FocusVisualStyle = null;
			Cursor = Cursors.IBeam;
			mEditorTick.Tick += EditorHeartbeat;
			this.SetFont(CUILib.Theme.EFont.Mono);
			FontSize = 20;
			var face = new Typeface(FontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
			LMargin = (int)new FormattedText("99999", mCulture, FlowDirection.LeftToRight, face, FontSize, mbrLineNumBgrd,
				VisualTreeHelper.GetDpi(this).PixelsPerDip).Width + 5;
			
			// The blink timer runs only while the control is loaded; Unloaded also detaches the
			// tick handler.
			Loaded += (s, e) =>
			{
				Focus();
				mEditorTick.IsEnabled = true;
			};
			Unloaded += (s, e) =>
			{
				mEditorTick.IsEnabled = false;
				mEditorTick.Tick -= EditorHeartbeat;
			};

			// Frozen brushes and pens can no longer be changed, which lets WPF skip change
			// tracking when OnRender draws with them.
			mbrCurrentLine.Freeze();
			mbrSelection.Freeze();
			mSquigglePen.Freeze();

			mbrHighlight.Freeze();
		}

		/// <summary>
		/// The setter keeps a reference to the document's own Lines list, so every edit through
		/// mLines changes the document. A single line longer than MAX_CHARS_PERLINE_DRAWN (1000),
		/// for example one of 1001 characters, makes the whole document read-only.
		/// </summary>
		public FTDocument Doc
		{
			get => mDoc;
			set
			{
				mDoc = value;
				mLines = mDoc.Lines;
				IsReadOnly = mDoc.Lines.Any(line => line.FullTextLength > MAX_CHARS_PERLINE_DRAWN);
				InvalidateVisual();
			}
		}

		public bool IsReadOnly { get; private set; }

		/// <summary>
		/// The edit paths in this class only ever set this to true.
		/// </summary>
		protected bool IsDirty { get; set; }

		/// <summary>
		/// A deferred query, so each enumeration reads the current line texts.
		/// </summary>
		public IEnumerable<string> Lines => from a in mLines select a.FullText;

		/// <summary>
		/// Copies the styles and drops the cached faces and glyphs so the next render rebuilds them
		/// for the new styles.
		/// </summary>
		protected IList<FTStyle> Styles
		{
			set 
			{
				mStyles = value.ToArray();
				ResetGlyphs();
			}
		}

		/// <summary>
		/// Set by SetSelection to either the single-line selected text or the whole caret line.
		/// </summary>
		public string SelectedLine { get; private set; }

		public event Action SelectionChanged;

		public virtual void Load(IList<string> text)
		{
			Doc = new FTDocument(text);
		}

		/// <summary>
		/// Re-runs SyntaxColor on one line; an index outside mLines is ignored.
		/// </summary>
		protected virtual void OnLineChanged(int nLine, bool iAll = false)
		{
			if (nLine >= 0 && nLine < Doc.Lines.Count)
				SyntaxColor(Doc.Lines[nLine]);
		}

		protected virtual void OnSelChanged()
		{
			SelectionChanged?.Invoke();
		}

		/// <summary>
		/// Hook for subclasses to restyle a line's runs; it does nothing here.
		/// </summary>
		protected virtual void SyntaxColor(FTLine line)
		{
		}

		/// <summary>
		/// Returns true when the command was consumed by incremental search. Start and End are
		/// always consumed; Insert and Backspace are consumed only while search is active and then
		/// edit the search text and search again. Any other command ends search mode and returns
		/// false so Command handles it normally.
		/// </summary>
		bool CommandIncrementalMode(ECmd cmd)
		{
			switch (cmd)
			{
			case ECmd.StartIncrementalSearch:
				miIncremental = true;
				mIncrementalText = "";
				mIncrementalCaret = mCaret;
				break;

			case ECmd.EndIncrementalSearch:
				miIncremental = false;
				break;

			case ECmd.Insert:
				if (!miIncremental)
					return false;
				mIncrementalText += mInsert;
				FindIncremental();
				break;

			case ECmd.Backspace:
				if (!miIncremental)
					return false;
				int nLen = mIncrementalText.Length;
				if (nLen > 0)
					mIncrementalText = mIncrementalText.Substring(0, nLen - 1);
				FindIncremental();
				break;

			default:
				miIncremental = false;
				InvalidateVisual();
				return false;
			}

			// Number of full rows that fit in the view, never less than 1; for example,
			// ActualHeight 404 with mdyLine 20 gives floor(400 / 20) = 20.
			int nLines = Math.Max(1, (int)Math.Floor((ActualHeight - TOP_MARGIN) / mdyLine));
			if(mnTopLine > mCaret.Line || mLines.Count - 1 > mnBotLine)
				Clamp(ref mnTopLine, mCaret.Line - nLines + 2, mCaret.Line);
			InvalidateVisual();
			return true;
		}

		/// <summary>
		/// SetSelection runs before the command so that SelectedLine reflects the state before the
		/// move or edit. Several commands call Command recursively, and each inner call repeats the
		/// scroll clamp and the invalidate.
		/// </summary>
		public virtual void Command(ECmd cmd)
		{
			var line = mLines[mCaret.Line];

			SetSelection();
			int nLines = Math.Max(1, (int)Math.Floor((ActualHeight - TOP_MARGIN) / mdyLine));

			if (CommandIncrementalMode(cmd))
				return;

			switch (cmd)
			{

			// Moved sets the anchor to 0,0, and SelectEndOfDoc then extends the selection from
			// there.
			case ECmd.SelectAll:
				mCaret.Line = mCaret.Column = 0;
				Moved();
				Command(ECmd.SelectEndOfDoc);
				break;
			// The plain movement runs with miExtendingSelection set so its Moved call keeps the
			// anchor; ExtendSelection then spans from the anchor to the new caret. For example,
			// SelectRight (16) minus 14 gives Right (2).
			case ECmd.SelectLeft: case ECmd.SelectRight: case ECmd.SelectUp: case ECmd.SelectDown: 
			case ECmd.SelectStartOfWord: case ECmd.SelectEndOfWord: case ECmd.SelectPageUp: case ECmd.SelectPageDown:
			case ECmd.SelectStartOfLine: case ECmd.SelectStartOfDoc: case ECmd.SelectEndOfDoc: case ECmd.SelectStartOfPage: 
			case ECmd.SelectEndOfPage: case ECmd.SelectEndOfLine:
				miExtendingSelection = true;
				Command(cmd - (ECmd.SelectLeft - ECmd.Left));
				ExtendSelection(mCaret);
				miExtendingSelection = false;
				break;

			// At the end of a line the caret wraps to column 0 of the next line; at the end of the
			// last line it stays where it is.
			case ECmd.Right:
				if (mCaret.Column < line.FullTextLength)
					mCaret.Column += 1;
				else if (mCaret.Line < mLines.Count - 1)
				{
					mCaret.Column = 0;
					mCaret.Line += 1;
				}
				Moved();
				break;

			// At column 0 the caret wraps to the end of the previous line.
			case ECmd.Left:
				if (mCaret.Column > 0)
					mCaret.Column -= 1;
				else if (mCaret.Line > 0)
					mCaret.Column = mLines[--mCaret.Line].FullTextLength;
				Moved();
				break;

			case ECmd.Up:
				// The column comes from the remembered pixel x, not the old column, and
				// Moved(true) keeps that x for the next vertical move.
				if (mCaret.Line > 0) 
					mCaret.Column = GetXGutter(mLines[--mCaret.Line], XSpring);
				Moved(true);
				OnSelChanged();
				break;

			// At or past the end of the line the caret goes to the start of the next line.
			// Otherwise the character under the caret picks a pattern: a letter or underscore
			// looks for the next non-word character, a digit (or a '.' before a digit) matches a
			// number, and a space looks for the next word character.
			case ECmd.EndOfWord:
				string lineText = line.FullText;
				if (lineText.Length <= mCaret.Column)
				{
					if (mCaret.Line < mLines.Count - 1)
					{
						mCaret.Column = 0;
						mCaret.Line += 1;
					}
				}
				else
				{
					string pattern = "";
					char ch = lineText.ElementAt(mCaret.Column);
					if ((char.IsLetter(ch) || ch == '_'))
						pattern = @"\W";
					else if (char.IsDigit(ch) || ch == '.' && mCaret.Column + 1 < lineText.Length && char.IsDigit(lineText.ElementAt(mCaret.Column + 1)))
						pattern = @"\d*\.?\d*";
					else if (ch == ' ')
						pattern = @"\w";

					// Any other character moves one column. If the match starts at the caret, the
					// caret goes to the end of the match, otherwise to the start of the match;
					// with no match it goes to the end of the line. In "foo bar" from column 0, \W
					// matches at 3, so the caret lands on 3; from 3, \w matches at 4. In "12.5x"
					// from 0 the number pattern matches "12.5" at the caret, so the caret goes to
					// 4.
					if (string.IsNullOrEmpty(pattern))
					{
						mCaret.Column += 1;
					}
					else
					{
						Regex reg = new Regex(pattern);
						Match match = reg.Match(lineText, mCaret.Column);
						mCaret.Column = reg.IsMatch(lineText, mCaret.Column) ? 
							(mCaret.Column == match.Index) ? match.Index + match.Length : match.Index :
							lineText.Length;
					}
				}
				Moved();
				break;

			// At column 0 the caret goes to the end of the previous line. Otherwise the character
			// before the caret picks a pattern, which is searched right to left from the caret;
			// the caret lands one past the match, or on column 0 with no match. In "foo bar" at
			// column 4 the previous character is a space, so \w finds 'o' at 2 and the caret goes
			// to 3.
			case ECmd.StartOfWord:
				if (mCaret.Column == 0)
				{
					if (mCaret.Line > 0)
						mCaret.Column = mLines[--mCaret.Line].FullTextLength;
				}
				else
				{
					string qtext = line.FullText;
					string pat = "";
					char chPrev = qtext.ElementAt(mCaret.Column - 1);
					if (chPrev.InIdentifier())
						pat = @"\W(\d*\.?\d*)";
					if (chPrev == ' ')
						pat = @"\w";

					if (string.IsNullOrEmpty(pat))
					{
						mCaret.Column -= 1;
					}
					else
					{
						Regex reg = new Regex(pat, RegexOptions.RightToLeft);
						mCaret.Column = reg.IsMatch(qtext, mCaret.Column) ? reg.Match(qtext, mCaret.Column).Index + 1: 0;
					}
				}
				Moved();
				break;

			case ECmd.StartOfPage:
				// The assignment inside the index moves the caret to the top visible line before
				// its column is computed from the remembered x.
				mCaret.Column = GetXGutter(mLines[mCaret.Line = mnTopLine], XSpring);
				Moved(true);
				break;

			case ECmd.EndOfPage:
				mCaret.Line = Math.Min(mnTopLine + Math.Max(nLines - 2, 1), mLines.Count - 1);
				mCaret.Column = GetXGutter(mLines[mCaret.Line], XSpring);
				Moved(true);
				break;

			case ECmd.StartOfDoc:
				mCaret.Line = mCaret.Column = 0;
				Moved(true);
				break;

			case ECmd.EndOfDoc:
				mCaret.Line = mLines.Count - 1;
				mCaret.Column = mLines[mCaret.Line].FullTextLength;
				Moved(true);
				break;

			case ECmd.Down:
				// Unlike Up, on the last line this does nothing at all, including raising no
				// selection event.
				if (mCaret.Line < mLines.Count - 1)
				{
					mCaret.Column = GetXGutter(mLines[++mCaret.Line], XSpring);
					Moved(true);
					OnSelChanged();
				}
				break;

			case ECmd.PageUp:
				// Repeats Up nLines - 1 times, for example 19 steps with 20 rows, so the
				// remembered x and any selection extension work as they do for single steps.
				for (int li = nLines - 2; li >= 0; --li)
					Command(ECmd.Up);
				break;

			case ECmd.PageDown:
				mCaret.Line = (mCaret.Line + nLines - 2) >= mLines.Count ? mLines.Count - 1 : mCaret.Line + nLines - 2;
				mCaret.Column = GetXGutter(mLines[mCaret.Line], XSpring);
				Moved(true);
				break;

			case ECmd.EndOfLine:
				mCaret.Column = line.FullTextLength;
				Moved();
				break;

			case ECmd.StartOfLine:
				// Toggles between the first non-space column and column 0; with 4 leading spaces,
				// column 10 goes to 4, 4 goes to 0, and 0 goes to 4.
				int nLeadingSpaces = line.LeadingSpaceCount;
				mCaret.Column = mCaret.Column == nLeadingSpaces ? 0 : nLeadingSpaces;
				Moved();
				break;

			case ECmd.Insert:
				if (!IsReadOnly)
				{
					// Typing replaces the selection. The line is read again because
					// DeleteSelection may have merged lines and moved the caret to the selection
					// start.
					if (mSelEnd.Line != -1)
					{
						DeleteSelection();
						line = mLines[mCaret.Line];
					}
					line.Insert(mCaret.Column, mInsert);
					mCaret.Column += mInsert.Length;
					OnLineChanged(mCaret.Line);
					Moved();
					IsDirty = true;
				}
				break;

			case ECmd.Backspace:
				if (!IsReadOnly)
				{
					if (!DeleteSelection())
					{
						// At column 0 the line joins the previous one and the caret lands at the
						// old end of that line; for example, "ab" and "cd" with the caret at L1 C0
						// become "abcd" with the caret at L0 C2.
						if (mCaret.Column == 0)
						{
							if (mCaret.Line > 0)
							{
								mCaret.Column = mLines[mCaret.Line - 1].FullTextLength;
								mLines[mCaret.Line - 1].Append(mLines[mCaret.Line]);
								mLines.RemoveAt(mCaret.Line);
								mCaret.Line--;
								OnLineChanged(mCaret.Line);
							}
						}
						else
						{
							line.Delete(--mCaret.Column, 1);
							OnLineChanged(mCaret.Line);
						}
						Moved();
					}
					IsDirty = true;
				}
				break;

			// With no selection, Delete is Right then Backspace, so at the end of a line it joins
			// the next line; at the end of the last line it does nothing.
			case ECmd.Delete:
				if (!IsReadOnly)
				{
					if (!DeleteSelection())
					{
						if (mCaret.Column == line.FullTextLength && mCaret.Line == mLines.Count - 1) break;
						Command(ECmd.Right);
						Command(ECmd.Backspace);
					}
				}
				break;
			
			case ECmd.NewLine:
				if (!IsReadOnly)
				{
					var newLine = new FTLine();
					// At the end of a line the new line holds only the current indentation.
					// Otherwise the text after the caret moves down, prefixed by that indentation
					// unless the caret is at column 0; for example, "    foo(bar)" split at column
					// 8 leaves "    foo(" and adds "    bar)".
					if (mCaret.Column == line.FullTextLength)
					{
						newLine.Runs.Add(new FTRun(new string(' ', line.LeadingSpaceCount), 0));
					}
					else
					{
						newLine.Runs.Add(new FTRun((mCaret.Column == 0 ? "" : new string(' ', line.LeadingSpaceCount)) + line.FullText.Substring(mCaret.Column), 0));
						mLines[mCaret.Line].Delete(mCaret.Column, line.FullTextLength - mCaret.Column);
					}
					mLines.Insert(mCaret.Line + 1, newLine);
					OnLineChanged(mCaret.Line + 1);
					// LeadingSpaceCount is read after the Delete above, so it counts the old
					// line's spaces as they are after the split.
					mCaret.Column = line.LeadingSpaceCount;
					mCaret.Line += 1;
					Moved();
					IsDirty = true;
				}
				break;

			case ECmd.Cut:
				CutSelection();
				break;

			case ECmd.Copy:
				CopySelection();
				break;

			case ECmd.Paste:
				PasteSelection();
				break;
			}

			// Same scroll rule as in CommandIncrementalMode: keep the caret between the top row
			// and the second-to-last row.
			if (mnTopLine > mCaret.Line || mLines.Count - 1 > mnBotLine)
				Clamp(ref mnTopLine, mCaret.Line - nLines + 2, mCaret.Line);

			InvalidateVisual();
		}

		/// <summary>
		/// Clamps in place, with the min test applied before the max test; for example, input 10
		/// with bounds 32 and 50 becomes 32.
		/// </summary>
		void Clamp<T>(ref T input, T min, T max) where T : IComparable
		{
			input = input.CompareTo(min) < 0 ? min : input;
			input = input.CompareTo(max) > 0 ? max : input;
		}

		/// <summary>
		/// Each search starts again from the caret position saved when search mode began, so typing
		/// or deleting a character searches from that same point. It first looks on the start line
		/// from the start column, and only when the line is longer than the search text. It then
		/// scans every line, wrapping from the start line, each from column 0. The match is
		/// case-insensitive and the caret lands just after it; for example, "wor" in "Hello world"
		/// puts the caret on 9.
		/// </summary>
		void FindIncremental()
		{
			TextPt pos = mIncrementalCaret;
			if (string.IsNullOrWhiteSpace(mIncrementalText))
				return;

			string text = mLines[pos.Line].FullText;
			if (text.Length > mIncrementalText.Length)
			{
				int n = text.IndexOf(mIncrementalText,
					Math.Min(pos.Column, text.Length - 2), StringComparison.OrdinalIgnoreCase);
				if (n != -1)
				{
					mCaret.Line = pos.Line;
					mCaret.Column = n + mIncrementalText.Length;
					Moved();
					return;
				}
			}

			for (int i = 0; i < mLines.Count; i++)
			{
				int n = (pos.Line + i) % mLines.Count;
				int c = mLines[n].FullText.IndexOf(mIncrementalText, StringComparison.OrdinalIgnoreCase);
				if (c != -1)
				{
					mCaret.Line = n;
					mCaret.Column = c + mIncrementalText.Length;
					Moved();
					return;
				}
			}
		}

		int Clamp(int n, int min, int max)
		{
			if (n < min)
				return min;
			if (n > max)
				return max;
			return n;
		}

		/// <summary>
		/// Builds one WPF Typeface and one FastTypeface per style in the same order, so a run's
		/// NStyle indexes both arrays.
		/// </summary>
		void ComputeFaces()
		{
			mFaces = (from a in mStyles select new Typeface(FontFamily, a.Style, a.Weight, FontStretches.Normal)).ToArray();
			mGFaces = new FastTypeface[mStyles.Length];
			for (int i = 0; i < mStyles.Length; i++)
				mGFaces[i] = new FastTypeface(FontFamily, mStyles[i].Style, mStyles[i].Weight);
			mdyLine = 0;
		}

		/// <summary>
		/// Copying does nothing when there is no selection or the document is read-only.
		/// </summary>
		protected virtual void CopySelection()
		{
			if (IsReadOnly || mSelEnd.Line == -1)
				return;

			var fl_start = mLines[mSelStart.Line];
			var fl_end = mLines[mSelEnd.Line];
			if (fl_start == fl_end)
			{
				SetClipboardText(fl_start.FullText.Substring(mSelStart.Column, mSelEnd.Column - mSelStart.Column));
			}
			else
			{
				var fltlines = new List<FTLine>();
				for (int i = mSelStart.Line; i <= mSelEnd.Line; i++)
					fltlines.Add(mLines[i]);
				// The joined lines are sliced from the start column to the end minus the tail
				// after the end column; for example, "abc" and "defg" selected from L0 C1 to L1 C2
				// join to "abc\r\ndefg", and [1..^2] gives "bc\r\nde".
				SetClipboardText(String.Join("\r\n", from x in fltlines select x.FullText)[mSelStart.Column..^(fl_end.FullTextLength - mSelEnd.Column)]);
			}
		}

		/// <summary>
		/// The text is deleted only if it was placed on the clipboard, so a failed clipboard write
		/// leaves the document unchanged. The caret always ends at the selection start.
		/// </summary>
		protected virtual void CutSelection()
		{
			if (IsReadOnly || mSelEnd.Line == -1)
				return;

			var fl_start = mLines[mSelStart.Line];
			var fl_end = mLines[mSelEnd.Line];

			if (fl_start == fl_end)
			{
				string qs = fl_start.FullText;
				int nDelete = mSelEnd.Column - mSelStart.Column;
				if (SetClipboardText(qs.Substring(mSelStart.Column, nDelete)))
					fl_start.Delete(mSelStart.Column, nDelete);
			}
			else
			{
				var fltlines = new List<FTLine>();
				for (int i = mSelStart.Line; i <= mSelEnd.Line; i++)
					fltlines.Add(mLines[i]);

				if (SetClipboardText(String.Join("\r\n", from x in fltlines select x.FullText)[mSelStart.Column..^(fl_end.FullTextLength - mSelEnd.Column)]))
					DeleteSelection();
			}

			// Keeps at least one line, since Command reads mLines at the caret line.
			if (mLines.Count == 0)
				mLines.Add(new FTLine());

			OnLineChanged(mSelStart.Line);
			mCaret = mSelStart;
			Moved();
			IsDirty = true;
		}

		/// <summary>
		/// Returns false when there is no selection. Moved clears the selection afterwards because
		/// miExtendingSelection is false outside Select commands.
		/// </summary>
		protected virtual bool DeleteSelection()
		{
			if (mSelEnd.Line != -1)
			{
				var line_start = mLines[mSelStart.Line];
				var line_end = mLines[mSelEnd.Line];
				if (line_start == line_end)
				{
					line_start.Delete(mSelStart.Column, mSelEnd.Column - mSelStart.Column);
				}
				else
				{
					// For a multi-line selection the start line keeps only its head and the end
					// line only its tail, and they are merged; for example, "abc" and "defg" from
					// L0 C1 to L1 C2 become "afg". The inner lines are removed from the highest
					// index down so the indices still to be removed stay valid.
					line_start.Delete(mSelStart.Column, Int32.MaxValue);
					line_end.Delete(0, mSelEnd.Column);
					line_start.Append(line_end);
					for (int i = mSelEnd.Line; i > mSelStart.Line; i--)
						mLines.RemoveAt(i);
				}

				OnLineChanged(mSelStart.Line);
				mCaret = mSelStart;
				Moved();
				IsDirty = true;
				return true;
			}

			return false;
		}

		void DrawIncrementalSearch(DrawingContext dc)
		{
			if (miIncremental)
			{
				// The search text is drawn in a 200-pixel box in the top-right corner, one row
				// high.
				dc.DrawRectangle(mbrIncrementalBgrd, null, new Rect(ActualWidth - 200, 0, 200, mdyLine + 1));
				var typeface = new Typeface(FontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
				var text = new FormattedText(mIncrementalText ?? "", mCulture, FlowDirection.LeftToRight, typeface, FontSize,
					mbrIncrementalText, VisualTreeHelper.GetDpi(this).PixelsPerDip);
				dc.DrawText(text, new Point(ActualWidth - 200 + TOP_MARGIN, 0));
			}
		}

		/// <summary>
		/// Painted after the text, so the gutter covers any text that the horizontal shift pushes
		/// left into it. Numbers are 1-based, drawn 2 points smaller than FontSize, right-aligned
		/// 10 pixels inside the gutter, and stepped by the same row height as the text rows.
		/// </summary>
		void DrawLineNumbers(DrawingContext dc)
		{
			dc.DrawRectangle(mbrLineNumBgrd, null, new Rect(0, 0, LMargin - 2, ActualHeight));
			double yb = ActualHeight;
			double y = TOP_MARGIN;
			var typeface = new Typeface(FontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
			double fSize = FontSize;
			double dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;

			for (int t = 0; y <= yb && t + mnTopLine < mLines.Count; ++t)
			{
				int n = t + mnTopLine;
				var text = new FormattedText($"{n + 1}", mCulture, FlowDirection.LeftToRight, typeface, fSize - 2, mbrLineNumber, dpi);
				dc.DrawText(text, new Point(LMargin - text.Width - 10, y + 2));
				y += mdyLine;
			}
		}

		void DrawThumb(DrawingContext dc)
		{
			var iVisibleLines = mnBotLine - mnTopLine + 1;
			if (iVisibleLines == mLines.Count - 1)
				return;

			double dPixelsPerLine = (double)iVisibleLines / mLines.Count * mdyLine;
			mThumbHeight = iVisibleLines * dPixelsPerLine;
			mThumbHeight = Math.Max(mThumbHeight, 24);
			mThumbYPos = miThumbDragging ? 
				(mThumbYPos + mDragOffset).Clamp(0, (mLines.Count - iVisibleLines) * dPixelsPerLine) : mnTopLine * dPixelsPerLine;

			dc.DrawRoundedRectangle(mbrThumbBgrd, null, new Rect(ActualWidth - SCROLL_WIDTH, mThumbYPos, THUMB_WIDTH, mThumbHeight), THUMB_RADIUS, THUMB_RADIUS);
		}

		/// <summary>
		/// Clamps the new top so the last page stays full, using the visible row count from the
		/// last render.
		/// </summary>
		void Scroll(int delta)
		{
			var newTopLine = mnTopLine + delta;

			var visibleLines = Math.Max(1, mnBotLine - mnTopLine + 1);

			newTopLine = Clamp(newTopLine, 0, mLines.Count - visibleLines);

			if (newTopLine != mnTopLine)
			{
				mnTopLine = newTopLine;
				InvalidateVisual();
			}
		}

		/// <summary>
		/// The scroll strip is the rightmost SCROLL_WIDTH (12) pixels of the control.
		/// </summary>
		bool InsideScroll(Point pt)
		{
			return pt.X > ActualWidth - SCROLL_WIDTH;
		}

		/// <summary>
		/// A click on the thumb does nothing; a click above or below it pages by mnBotLine -
		/// mnTopLine rows toward the click.
		/// </summary>
		void ScrollPage(Point pt)
		{
			if (pt.Y >= mThumbYPos && pt.Y <= mThumbYPos + mThumbHeight)
				return;

			mTimer.Interval = mTimer.Enabled ? 60 : 400;
			mTimer.Enabled = true;
			var visibleLines = mnBotLine - mnTopLine;
			Scroll(pt.Y < mThumbYPos ? -visibleLines : visibleLines);
		}

		/// <summary>
		/// Swaps the selection fields themselves, not local copies, so after a render mSelStart is
		/// never after mSelEnd. On each visible row in the selection the band runs from the start
		/// column (or the line start) to the end column (or the line end), measured with GetXPixel.
		/// </summary>
		void DrawSelection(DrawingContext dc)
		{
			if (mSelEnd.Line == -1)
				return;

			if (mSelStart.CompareTo(mSelEnd) > 0)
			{
				var oldStart = mSelStart;
				mSelStart = mSelEnd;
				mSelEnd = oldStart;
			}

			var y = (double)TOP_MARGIN;
			var yb = ActualHeight;
			for (int t = 0; y <= yb && t + mnTopLine < mLines.Count; ++t)
			{
				int n = t + mnTopLine;
				if (n >= mSelStart.Line && n <= mSelEnd.Line)
				{
					double xsel = 0;
					FTLine line = mLines[n];
					if (n == mSelStart.Line)
						xsel = GetXPixel(line, mSelStart.Column);
					double xend = (n == mSelEnd.Line) ?
						GetXPixel(line, mSelEnd.Column) : GetXPixel(line, line.FullTextLength);
					dc.DrawRectangle(mbrSelection, null, new Rect(xsel +
						(mxStartPos < 0 ? mxStartPos : LMargin), y - 0.5, xend - xsel, mdyLine + 0.5));
				}
				y += mdyLine;
			}
		}

		/// <summary>
		/// Spans from the anchor to pt and moves the caret there; start can come after end until
		/// DrawSelection orders them.
		/// </summary>
		void ExtendSelection(TextPt pt)
		{
			mSelStart = mSelAnchor;
			mSelEnd = mCaret = pt;
		}

		/// <summary>
		/// Blinking pauses while the thumb is being dragged.
		/// </summary>
		protected virtual void EditorHeartbeat(object sender, EventArgs e)
		{
			if (miThumbDragging)
				return;

			++mnCaretClock;
			if (mnCaretClock == CARET_TICK || mnCaretClock >= CARET_TICK * 2)
				InvalidateVisual();
		}

		/// <summary>
		/// Maps a point to the run under it, or null when the row or x falls outside the text.
		/// </summary>
		FTRun GetTokenAt(Point pt)
		{
			int n = (int)((pt.Y - TOP_MARGIN) / mdyLine) + mnTopLine;
			if (n < 0 || n >= mLines.Count)
				return null;
			return GetTokenFromX(mLines[n], pt.X - (mxStartPos < 0 ? mxStartPos : LMargin));
		}

		/// <summary>
		/// The row is clamped into the document, so a click below the last line hits the last line.
		/// For example, y = 45 with rows 20 px tall gives row (45 - 4) / 20 = 2 below mnTopLine.
		/// </summary>
		TextPt GetTextPt(Point pt)
		{
			TextPt textPt;
			textPt.Line = Clamp((int)((pt.Y - TOP_MARGIN) / mdyLine) + mnTopLine, 0, mLines.Count - 1);
			textPt.Column = GetXGutter(mLines[textPt.Line], pt.X - (mxStartPos < 0 ? mxStartPos : LMargin));
			return textPt;
		}

		/// <summary>
		/// Walks the runs left to right, subtracting each run's width from x until one covers it;
		/// returns null past the end of the line.
		/// </summary>
		FTRun GetTokenFromX(FTLine line, double x)
		{
			foreach (var run in line.FTRuns)
			{
				var text = MakeFText(run.NStyle, run.Text);
				var dx = text.WidthIncludingTrailingWhitespace;
				if (x <= dx)
					return run;
				x -= dx;
			}
			return null;
		}

		/// <summary>
		/// Turns a pixel x into a column. Whole runs are skipped while x covers them, and inside
		/// the hit run every prefix is measured and the nearest boundary wins; for example, in a
		/// run "abc" with 10 px per character, x = 14 gives 1. Only prefixes up to 120 characters
		/// are checked in that run. An x past the line end gives the full line length.
		/// </summary>
		int GetXGutter(FTLine line, double x)
		{
			int y = 0;
			foreach (var run in line.FTRuns)
			{
				var text = MakeFText(run.NStyle, run.Text);
				var dx = text.WidthIncludingTrailingWhitespace;
				if (x >= dx)
				{
					x -= dx;
					y += run.Text.Length;
				}
				else
				{
					string runText = run.Text;
					int nBest = 0;
					double dBest = double.MaxValue;
					for (int i = 0; i <= runText.Length; i++)
					{
						double dWidth = MakeFText(run.NStyle, runText.Substring(0, i)).WidthIncludingTrailingWhitespace;
						double dDiff = Math.Abs(dWidth - x);
						if (dDiff < dBest)
						{
							dBest = dDiff;
							nBest = i;
						}
						if (i == 120)
							break;
					}
					y += nBest;
					break;
				}
			}
			return y;
		}

		/// <summary>
		/// The inverse of GetXGutter: adds the widths of the whole runs before the column plus the
		/// width of the partial prefix in the run that holds it.
		/// </summary>
		double GetXPixel(FTLine line, int nGutter)
		{
			double x = 0;
			foreach (var run in line.FTRuns)
			{
				int n = run.Text.Length;
				if (nGutter >= n)
				{
					var text = MakeFText(run.NStyle, run.Text);
					nGutter -= n;
					x += text.WidthIncludingTrailingWhitespace;
				}
				else
				{
					var text = MakeFText(run.NStyle, run.Text.Substring(0, nGutter));
					x += text.WidthIncludingTrailingWhitespace;
					break;
				}
			}
			return x;
		}

		/// <summary>
		/// Builds the face arrays on first use. Text is measured at mSize, so a run's NStyle must
		/// be a valid index into mStyles.
		/// </summary>
		FormattedText MakeFText(int nStyle, string text)
		{
			if (mFaces == null)
				ComputeFaces();

			return new FormattedText(text, mCulture, FlowDirection.LeftToRight, 
				mFaces[nStyle], mSize, mStyles[nStyle].Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);
		}

		/// <summary>
		/// Called after every caret change. Outside Select commands it clears the selection and
		/// moves the anchor to the caret. Without iKeepSpring it forgets the remembered x, so the
		/// next Up or Down starts from the new caret.
		/// </summary>
		protected void Moved(bool iKeepSpring = false)
		{
			if (!miExtendingSelection)
			{
				mSelEnd.Line = -1;
				mSelAnchor = mCaret;
			}
			if (!iKeepSpring)
				mxSpring = double.NaN;
			if (!miMouseDown)
				mCaretPrev = mCaret;
		}

		protected virtual void PasteSelection()
		{
			if (IsReadOnly)
				return;

			// Splits on the CR and LF characters and drops empty pieces, so blank lines are lost;
			// "a\r\n\r\nb" gives two lines. A single piece goes through Insert, which also
			// replaces any selection.
			var pasteArr = Clipboard.GetText().Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

			if (pasteArr.Length == 1)
			{
				mInsert = pasteArr[0];
				Command(ECmd.Insert);
				return;
			}

			if (mSelEnd.Line != -1)
				DeleteSelection();

			for (int i = 0; i < pasteArr.Length; i++)
			{
				var run = new FTRun(pasteArr[i], 0);
				var line = i == 0 ? mLines[mCaret.Line] : new FTLine();

				// The first piece goes in at the caret, and text after the caret stays on that
				// line; each later piece becomes a new line below. For example, "xy" with the
				// caret at 1 and "A\r\nB" pasted gives "xAy" and a new line "B", with the caret at
				// the end of "B".
				if (i == 0)
				{
					mInsert = pasteArr[i];
					if (string.IsNullOrWhiteSpace(line.FullText))
						mCaret.Column = Math.Max(0, mCaret.Column - line.LeadingSpaceCount);
					line.Insert(mCaret.Column, mInsert);
					mCaret.Column += mInsert.Length;
				}
				else
				{
					line.Runs.Add(run);
					mLines.Insert(mCaret.Line + 1, line);
					mCaret.Column = line.FullText.Length;
					mCaret.Line++;
				}
				OnLineChanged(mCaret.Line);
			}

			mCaret.Column = mLines[mCaret.Line].FullText.Length;
			Moved();
			IsDirty = true;
		}

		/// <summary>
		/// Returns false instead of throwing when the clipboard raises a COM error, so callers such
		/// as CutSelection can keep the text. Passing true keeps the data on the clipboard after
		/// the application exits.
		/// </summary>
		protected static bool SetClipboardText(string text)
		{
			try
			{
				Clipboard.SetDataObject(text, true);
				return true;
			}
			catch(System.Runtime.InteropServices.COMException)
			{
				return false;
			}
		}

		/// <summary>
		/// Clears the face arrays and every line's cached glyphs so the next render rebuilds them
		/// with the current font and styles.
		/// </summary>
		void ResetGlyphs()
		{
			mFaces = null;
			if (mLines != null)
				mLines.ForEach(a => a.ResetGlyphs());
		}

		void UpdateGlyph(FTRun run, double x, double y)
		{
			// A cached glyph run is tied to its drawing origin, so any change of position, such as
			// scrolling or a horizontal shift, rebuilds it; empty runs get no glyph.
			if (run.PtGlyph.X != x || run.PtGlyph.Y != y)
				run.Glyph = null;
			if (run.Glyph == null && run.Text.Length > 0)
				run.Glyph = mGFaces[run.NStyle].MakeGlyphRun(run.Text, mSize, run.PtGlyph = new Point(x, y), out run.Width);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Any key press re-enables mCaretPrev tracking and the horizontal shift that
			// mouse-down turned off.
			miMouseDown = false;
			ECmd cmd = ECmd.Null;
			bool iCtrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
			bool iShift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;

			switch (e.Key)
			{
			case Key.I: cmd = iCtrl ? ECmd.StartIncrementalSearch : ECmd.Null; break;
			case Key.Escape: if (miIncremental) cmd = ECmd.EndIncrementalSearch; break;
			case Key.Right: cmd = iCtrl && iShift ? ECmd.SelectEndOfWord : iCtrl ? ECmd.EndOfWord : ECmd.Right; break;
			case Key.Left: cmd = iCtrl && iShift ? ECmd.SelectStartOfWord : iCtrl ? ECmd.StartOfWord : ECmd.Left; break;
			case Key.Up: cmd = iShift ? ECmd.SelectUp : ECmd.Up; break;
			case Key.Down: cmd = iShift ? ECmd.SelectDown : ECmd.Down; break;
			case Key.PageUp: cmd = iCtrl ? ECmd.StartOfPage : iShift ? ECmd.SelectPageUp : ECmd.PageUp; break;
			case Key.PageDown: cmd = iCtrl ? ECmd.EndOfPage : iShift ? ECmd.SelectPageDown : ECmd.PageDown; break;

			case Key.Home: cmd = iCtrl ? ECmd.StartOfDoc : iShift ? ECmd.SelectStartOfLine : ECmd.StartOfLine; break;
			case Key.End: cmd = iCtrl ? ECmd.EndOfDoc : iShift ? ECmd.SelectEndOfLine : ECmd.EndOfLine; break;

			case Key.Back: cmd = ECmd.Backspace; break;
			case Key.Delete: cmd = ECmd.Delete; break;
			case Key.Enter: cmd = ECmd.NewLine; break;
			// Tab inserts three spaces.
			case Key.Tab: mInsert = new string(' ', 3); cmd = ECmd.Insert; break;
			case Key.A: if (iCtrl) cmd = ECmd.SelectAll; break;
			case Key.C: if (iCtrl) cmd = ECmd.Copy; break;
			case Key.V: if (iCtrl){
					cmd = ECmd.Paste;
				}
				break;
			case Key.X: if (iCtrl) cmd = ECmd.Cut; break;
			}

			// Shift turns a plain movement into its Select form; for example, Ctrl+Shift+Home
			// yields StartOfDoc (10), and adding 14 gives SelectStartOfDoc (24).
			if (iShift && cmd >= ECmd.Left && cmd <= ECmd.EndOfLine)
				cmd += ECmd.SelectLeft - ECmd.Left;

			if (cmd != ECmd.Null)
			{
				Command(cmd);
				e.Handled = true;
			}
		}

		/// <summary>
		/// The preceding OnMouseDown has already placed the caret, so this jumps to the start of
		/// the word and selects to its end.
		/// </summary>
		protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
		{
			if(InsideScroll(e.GetPosition(this)))
				return;

			Command(ECmd.StartOfWord);
			Command(ECmd.SelectEndOfWord);
		}

		/// <summary>
		/// Shift-click extends the selection from the anchor, a click in the scroll strip pages,
		/// and any other click places the caret. The press point is stored in mptPrev as the
		/// reference for thumb dragging.
		/// </summary>
		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			if (miThumbDragging)
				return;

			Mouse.Capture(this);
			miMouseDown = true;
			Focus();
			mTimer.Enabled = false;

			var pos = GetTextPt(e.GetPosition(this));

			if((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
			{
				ExtendSelection(pos);
			}
			else if (InsideScroll(e.GetPosition(this)))
			{
				ScrollPage(e.GetPosition(this));
			}
			else
			{
				mCaret = pos;
				Moved();
			}

			mptPrev = e.GetPosition(this);
			OnSelChanged();
			InvalidateVisual();

			e.Handled = true;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			Point mousePos = e.GetPosition(this);
			var isInScroller = InsideScroll(e.GetPosition(this));
			Cursor = isInScroller ? Cursors.Arrow : Cursors.IBeam;

			// A drag with mouse capture either moves the thumb or extends the selection. It
			// becomes a thumb drag when the pointer is inside the scroll strip on the first move.
			if((e.LeftButton & MouseButtonState.Pressed) != 0 && Mouse.Captured != null)
			{
				if (miThumbDragging)
				{
					mThumbYPos -= mDragOffset;
					mDragOffset = (mptPrev.Y < mousePos.Y ? 1 : -1) * Math.Abs(mptPrev.Y - mousePos.Y);
					var dVisibleLines = Math.Max(1, mnBotLine - mnTopLine + 1);
					var dPerPixLine = (double)dVisibleLines / mLines.Count * mdyLine;
					var nLine = (int)((mThumbYPos + mDragOffset) / dPerPixLine);
					nLine = Clamp(nLine, 0, mLines.Count - dVisibleLines);
					mnTopLine = nLine;
					InvalidateVisual();
				}
				else
					miThumbDragging = isInScroller;

				if(!miThumbDragging) 
				{
					ExtendSelection(GetTextPt(mousePos));
					InvalidateVisual();
				}
			}

		}

		private double mDragOffset = 0;
		private Point mptPrev;

		/// <summary>
		/// Ends any thumb drag and capture, and refreshes SelectedLine for the final selection.
		/// </summary>
		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			mTimer.Enabled = false;
			Mouse.Capture(null);
			miThumbDragging = false;
			mDragOffset = 0;
			SetSelection();
		}

		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			// Each wheel event scrolls 3 lines, whatever the size of Delta.
			Scroll(e.Delta < 0 ? 3 : -3);
		}

		protected override void OnTextInput(TextCompositionEventArgs e)
		{
			// Other input, such as non-ASCII characters or multi-character compositions, is
			// ignored here.
			if (e.Text.Length == 1 && e.Text[0] >= 0x20 && e.Text[0] <= 0x7F) //From ascii space to DEL
			{
				mInsert = e.Text;
				Command(ECmd.Insert);
			}
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			// Keeps mSize in step with FontSize and drops cached glyphs whenever the font size or
			// family changes.
			switch (e.Property.Name)
			{
			case nameof(FontSize):
				mSize = FontSize;
				ResetGlyphs();
				break;
			case nameof(FontFamily):
				ResetGlyphs();
				break;
			}
		}

		/// <summary>
		/// Set when a press-drag starts in the scroll strip and cleared on mouse up; while it is
		/// set, blinking pauses and OnMouseDown does nothing.
		/// </summary>
		bool miThumbDragging;

		/// <summary>
		/// Draws in layers: background, clip, selection band, text rows with squiggles and the
		/// caret, then the gutter, the search box and the thumb on top. mnBotLine is updated as
		/// each row is drawn.
		/// </summary>
		protected override void OnRender(DrawingContext dc)
		{
			if (mnCaretClock != CARET_TICK)
				mnCaretClock = 0;
			var ya = ActualHeight;
			var xa = ActualWidth;
			dc.DrawRectangle(mbrWhite, null, new Rect(0, 0, xa, ya));
			if (mDoc == null)
				return;

			// Restrict drawing to be within window
			var clipRect = new Rect(0, 0, xa, ya);
			dc.PushClip(new RectangleGeometry(clipRect));

			if (mFaces == null)
				ComputeFaces();
			// The baseline offset scales the first face's baseline value by mSize, so every run on
			// a row shares that baseline.
			var dbaseline = mGFaces[0].GTF.Baseline * mSize;
			var y = (double)TOP_MARGIN;

			if (mdyLine == 0)
				mdyLine = Math.Round(MakeFText(0, "Ay").Height + .25);
			// Caret placement and the horizontal shift assume every character is as wide as "A".
			var dxLine = MakeFText(0, "A").Width;
			var nMaxLine = (int)((xa - LMargin) / dxLine);

			if (mSelEnd.Line != -1)
				DrawSelection(dc);

			for (int t = 0; t + mnTopLine < mLines.Count; ++t)
			{
				var x = (double)LMargin;
				// When the caret's column would pass the right edge, the row starts further left;
				// for example, 800 px of text area with "A" 10 px wide gives nMaxLine 80, and a
				// caret column of 100 shifts the origin 200 px left.
				if ((xa - LMargin) < (dxLine * mCaretPrev.Column) && !miMouseDown)
					x = mxStartPos = (x - (mCaretPrev.Column - nMaxLine) * dxLine);
				else
					mxStartPos = 0;

				int n = t + mnTopLine;
				// Stops at the first row that would not fit in full.
				if (y + mdyLine > ya || n >= mLines.Count)
					break;

				FTLine line = mLines[mnBotLine = n];
				int nGutter = 0;
				foreach (var run in line.FTRuns)
				{
					// A run that crosses the limit is cut and ends with "...", and the rest of the
					// line is skipped; for example, 20 characters starting at gutter 990 draw 10
					// of them plus "...".
					bool iTruncate = nGutter + run.Text.Length > MAX_CHARS_PERLINE_DRAWN;

					var curRun = iTruncate ? new FTRun(run.Text.Substring(0, MAX_CHARS_PERLINE_DRAWN - nGutter) + "...", run.NStyle) : run;
					UpdateGlyph(curRun, x, y + dbaseline);
					dc.DrawGlyphRun(mStyles[curRun.NStyle].Foreground, curRun.Glyph);
					// Runs with an Error get an underline 2 pixels above the row bottom, as wide
					// as the drawn run.
					if (curRun.Error != null)
					{
						var ySquiggle = y + mdyLine - 2;
						dc.DrawLine(mSquigglePen, new Point(x, ySquiggle), new Point(x + curRun.Width, ySquiggle));
					}

					if (iTruncate)
						break;
					else
					{
						x += curRun.Width;
						nGutter += curRun.Text.Length;
					}
				}

				if (n == mCaret.Line)
				{
					mxCursor = mCaret.Column * dxLine;
					double xline;
					// In the shifted case with no button held, the caret is pulled back by the
					// shift amount; for example, column 100 with nMaxLine 80 and "A" 10 px wide
					// puts it at LMargin + 800, the right edge.
					if ((xa - LMargin) < (dxLine * mCaretPrev.Column))
					{
						xline = miMouseDown ?
							mxCursor - Math.Abs(mxStartPos) : LMargin + ((mCaret.Column * dxLine) - Math.Abs((mCaret.Column - nMaxLine) * dxLine));
					}
					else
						xline = mxCursor + LMargin - 1;

					// The caret is drawn only in the visible half of the blink and only while the
					// control has focus.
					if (mnCaretClock < CARET_TICK && IsFocused)
						dc.DrawRectangle(UILib.MacSettingsInnerTxt, null, new Rect(xline, y, 2, mdyLine));
				}

				y += mdyLine;
			}
			DrawLineNumbers(dc);
			DrawIncrementalSearch(dc);
			// The thumb is drawn only when the document has more than 38 lines.
			if(mLines.Count > 38)
				DrawThumb(dc);
			dc.Pop();
		}

		/// <summary>
		/// Uses the selected text when the selection lies on one line and ends inside the caret
		/// line; otherwise uses the whole caret line. When the end column is before the start,
		/// SelectedLine keeps its previous value.
		/// </summary>
		void SetSelection()
		{
			var lineText = mLines[mCaret.Line].FullText;
			bool iValidSelection = (mSelStart.Column >= 0 && mSelEnd.Column > 0 && mSelEnd.Column <= lineText.Length &&
									mSelStart.Line == mSelEnd.Line);
			if (iValidSelection)
			{
				int stringLength = mSelEnd.Column - mSelStart.Column;
				if (stringLength >= 0)
				{
					SelectedLine = lineText.Substring(mSelStart.Column, stringLength);
				}
			}
			else
			{
				SelectedLine = lineText;
			}
		}

		/// <summary>
		/// Reads the caret x once at the start of a run of vertical moves and keeps it. For
		/// example, from column 30 (300 px) Up onto a 5-character line lands on column 5, and the
		/// next Up onto a long line returns near column 30.
		/// </summary>
		double XSpring
		{
			get
			{
				if (double.IsNaN(mxSpring))
					mxSpring = mxCursor;
				return mxSpring;
			}
		}
	}
}
