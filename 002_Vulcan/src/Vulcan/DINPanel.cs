/*
 * Provides a WPF text editor panel, built on FTPanel2, that adds typing, backspace, delete,
 * newline, cut, copy and paste with undo and redo, plus a find/replace popup. Each edit changes
 * mLines and pushes its inverse onto mUndoStack, then clears mRedoStack. RepaintEditor replays a
 * popped entry and pushes that entry's inverse onto the opposite stack. Search builds mFoundList,
 * a list of (line, column) matches taken by regex from Doc.FullText, and mSearchIndex marks the
 * current hit. Replacements are kept on mReplacedTexts and mRevertReplace so undo and redo can
 * swap text back. The popup is built during construction, and its handlers are attached on Loaded
 * and removed on Unloaded.
 */
using CUILib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using System.Windows.Shapes;
using System.IO;
using System.Windows.Threading;
using System.Xml.Linq;

namespace Vulcan {
	public class DINPanel : FTPanel2 {
        /// <summary>
        /// Each value names the action RepaintEditor performs when the entry is popped, not the
        /// edit that produced it: typing pushes Delete, backspace pushes Insert, and a newline
        /// pushes DeleteNewLine. The values come in pairs that are inverses of each other
        /// (Insert/Delete, MultiLinePaste/MultiLineCut, InsertNewLine/DeleteNewLine,
        /// Replace/RevertReplace, ReplaceAll/RevertReplaceAll), so replaying one value pushes its
        /// partner onto the other stack.
        /// </summary>
        public enum UndoRedoOperation {
            Insert,
            Delete,
            SingleLineCut,
            MultiLineCut,
            MultiLinePaste,
            InsertNewLine,
            DeleteNewLine,
            Replace,
            RevertReplace,
            ReplaceAll,
            RevertReplaceAll,
            None //do not use except for declarations
        }

        /// <summary>
        /// The members are in the same order as the entries of the Styles array built in the
        /// constructor, one entry per member.
        /// </summary>
        public enum E {
            EOF,
            Error,
            Comment,
            Identifier,
            NewLine,
            Whitespace,
            OpenBrace,
            CloseBrace,
            OpenParen,
            CloseParen
        }

        /// <summary>
        /// Has the same members in the same order as E, so a value of either enum cast to int picks
        /// the same Styles entry.
        /// </summary>
        public enum EStyle {
            EOF,
            Error,
            Comment,
            Identifier,
            NewLine,
            Whitespace,
            OpenBrace,
            CloseBrace,
            OpenParen,
            CloseParen
        }

        /// <summary>
        /// OnLineChanged sets this to true on every reported edit, and Load resets it to false.
        /// </summary>
        public bool FileEdited = false;
        /// <summary>
        /// CreateFind replaces this instance with a new Popup during construction, and
        /// ShowFindReplaceDialog positions and opens it.
        /// </summary>
        public Popup FindBox = new Popup();
        /// <summary>
        /// ShowFindReplaceDialog sets this to the inverse of its replace flag, so it is true
        /// whenever the popup is opened in find-only mode.
        /// </summary>
        public bool HideReplace = false;
        /// <summary>
        /// The find and replace labels and boxes are created first because CreateFind, called
        /// further down, places them into its rows.
        /// </summary>
        public DINPanel(Brush bgrdBrush = null) : base(bgrdBrush) {
            mTxtBlockFind = new TextBlock() {
                Text = ECmd.Find.X(),
                Margin = new Thickness(2),
                FontFamily = UILib.BigFont,
                FontSize = UILib.Size14,
                Foreground = UILib.MacSettingsInnerTxt,
                Width = 80,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            mTxtBlockReplace = new TextBlock() {
                Text = ECmd.Replace.X(),
                Margin = new Thickness(2),
                FontFamily = UILib.BigFont,
                FontSize = UILib.Size14,
                Foreground = UILib.MacSettingsInnerTxt,
                Width = 80,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            mTxtBoxFind = new TextBox() {
                Height = 25,
                Width = 200,
                Margin = new Thickness(2),
                FontFamily = UILib.SmallFont,
                FontSize = 12,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            mTxtBoxReplace = new TextBox() {
                Height = 25,
                Width = 200,
                Margin = new Thickness(2),
                FontFamily = UILib.SmallFont,
                FontSize = 12,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            // Stays collapsed until a search or replace reports a result, and is then shown as the
            // popup's status line.
            mTxtBoxDetails = new TextBlock() {
                Visibility = Visibility.Collapsed,
                FontFamily = UILib.BigFont,
                FontSize = UILib.Size14
            };

            // Must run after the controls above exist, because it adds them to the popup's rows.
            CreateFind();
            var style0 = new FTStyle("normal", "normal", UILib.MacSettingsInnerTxt);
            var style1 = new FTStyle("normal", "normal", new SolidColorBrush(Color.FromRgb(87, 166, 74)));
            // One entry per member of E, in the same order. Only the Comment entry uses the green
            // style; every other kind uses the default text brush.
            Styles = new FTStyle[] {
                style0,  // EOF
                style0,  // Error
                style1,  // Comment
                style0,  // Identifier
                style0,  // NewLine
                style0,  // Whitespace
                style0,  // OpenBrace
                style0,  // CloseBrace
                style0,  // OpenParen
                style0,  // CloseParen
            };

            // The handlers live only while the panel is in the visual tree, because Unloaded
            // removes them again and a later Loaded adds them back.
            Loaded += (s, t) => AttachEvents();
            Unloaded += (s, t) => DetachEvents();

        }

        /// <summary>
        /// FindBox_LostFocus saves the find box text here, and FindBox_GotFocus writes it back into
        /// the box.
        /// </summary>
        private string FindText = string.Empty;
        private string ReplacedText = string.Empty;

        public int LineNo{
            get {
                return mCaret.Line;
            }

            set {
				mCaret.Line = value;
                Command(ECmd.StartOfLine);
                Command(ECmd.SelectEndOfLine);
                OnSelChanged();
            }

        }

        /// <summary>
        /// Load builds this from the same FTDocument that it assigns to Doc.
        /// </summary>
        DINProofer mDINProofer;
        public bool FindOpen { get; set; }
        /// <summary>
        /// Setting mSearchIndex to -1 means the next FindNextInstance, which increments first,
        /// lands on match 0.
        /// </summary>
        public void CloseFindPopup(object sender, RoutedEventArgs e) {
            FindBox.IsOpen = false;
            FindOpen = false;
            mSearchIndex = -1;
            Focus();
        }
        /// <summary>
        /// FindNextInstance advances and wraps the index. When mFoundList is empty, its lookup
        /// throws and the exception is caught, and SearchError then returns here before the list is
        /// indexed a second time.
        /// </summary>
        public void FindNext(object sender, RoutedEventArgs e) {
            FindNextInstance();
            if(SearchError()) {
                return;
            }
            SetCaretSelection(mFoundList[mSearchIndex].Item1, mFoundList[mSearchIndex].Item2, mTxtBoxFind.Text.Length);
        }

		/// <summary>
		/// Overwrites length characters at col with text on one line. It pushes no undo entry and
		/// does not call OnLineChanged, so FileEdited and LineEdited are not touched.
		/// </summary>
		public void Replace(int lineNo, int col, int length, string text){
			mLines[lineNo].Delete(col,length);
			mLines[lineNo].Insert(col,text);
			InvalidateVisual();
		}

		public void SetCaretSelection(int LineNumber, int StartPos, int Length, bool iReplaceAll = true) {
            if(iReplaceAll) {
                if(LineNumber > mnBotLine) {
                    Command(ECmd.Down);
                    mCaret.Line++;
                } else if(LineNumber < mnTopLine) {
                    Command(ECmd.Up);
                }
            }
            mCaret = mSelStart = new TextPt() { Line = LineNumber, Column = StartPos };
            mSelEnd = mCaret;
			mSelEnd.Column = Length + StartPos;
		}

        /// <summary>
        /// These popup controls are created in the constructor and CreateFind. They are wired in
        /// AttachEvents.
        /// </summary>
        TextBlock mTxtBlockFind;
        TextBlock mTxtBlockReplace;
        TextBox mTxtBoxFind;
        TextBox mTxtBoxReplace;
        TextBlock mTxtBoxDetails;

        Button mBtnReplaceNext;
        Button mBtnReplaceAll;
        Button mBtnFindPrevious;
        ComboBox mComboOptions;
        Button mBtnFindNext;
        Button mBtnFindClose;
        CheckBox mChkMatchCase;
        CheckBox mChkMatchWholeWords;

        /// <summary>
        /// Holds the position in mFoundList of the current match. CloseFindPopup sets it to -1, and
        /// FindFirstInstance resets it to 0 when its forward scan runs off the end.
        /// </summary>
        int mSearchIndex = 0;
        /// <summary>
        /// Holds (line, column) pairs in document order. The line is the index of a piece of
        /// Doc.FullText split on '\n', and the column is the match index inside that piece.
        /// </summary>
        List<Tuple<int, int>> mFoundList = new List<Tuple<int, int>>();
        /// <summary>
        /// This flag and the one below are set from the two check boxes in the options combo and
        /// are read by CreateFoundList.
        /// </summary>
        bool mMatchCase = false;
        bool mMatchWholeWords = false;

        /// <summary>
        /// Each entry holds the operation to replay, the position it applies at, and its text. The
        /// text is the affected string, or for ReplaceAll and RevertReplaceAll entries the number
        /// of replacements written as a decimal string.
        /// </summary>
        Stack<Tuple<UndoRedoOperation, TextPt, string>> mUndoStack = new Stack<Tuple<UndoRedoOperation, TextPt, string>>();
        /// <summary>
        /// Filled only when RepaintEditor undoes an entry. Every fresh edit clears it.
        /// </summary>
        Stack<Tuple<UndoRedoOperation, TextPt, string>> mRedoStack = new Stack<Tuple<UndoRedoOperation, TextPt, string>>();

        #region FindDialog
        /// <summary>
        /// Opens the popup at the position from GetCustomPosition. In find-only mode the replace
        /// label, replace box, replace buttons and options combo are collapsed. The find box is
        /// then filled with SelectedLine, and the caret is put at its end.
        /// </summary>
        public void ShowFindReplaceDialog(bool iReplace = false) {
            #region Popup
            FindBox.PlacementTarget = this;
            FindBox.Placement = System.Windows.Controls.Primitives.PlacementMode.Custom;
            FindBox.CustomPopupPlacementCallback = new CustomPopupPlacementCallback(GetCustomPosition);
            FindBox.IsOpen = true;
            FindBox.StaysOpen = true;
            FindBox.IsManipulationEnabled = true;
            #endregion
            Visibility visibility = iReplace ? Visibility.Visible : Visibility.Collapsed;
            HideReplace = !iReplace;
            mComboOptions.Visibility = mTxtBlockReplace.Visibility = mTxtBoxReplace.Visibility = mBtnReplaceNext.Visibility = mBtnReplaceAll.Visibility = visibility;
            Keyboard.Focus(mTxtBoxFind);
            FindOpen = true;
            // When this changes the text, FindTextChanged runs (once attached), which rebuilds
            // mFoundList and selects the first match at or after the editor caret.
            mTxtBoxFind.Text = SelectedLine;
            mTxtBoxFind.CaretIndex = mTxtBoxFind.Text.Length;
        }
        #endregion
        /// <summary>
        /// Handles find, replace, undo, redo and the text-editing commands here. Any other command
        /// goes to base.Command. After a handled command, the view is scrolled so the caret line
        /// stays visible, and then the panel is redrawn.
        /// </summary>
        public override void Command(ECmd cmd) {
            // Insert reads this line again after DeleteSelection, because removing a multi-line
            // selection deletes lines and moves the caret.
            FTLine line = mLines[mCaret.Line];
            bool handled = true;

            switch(cmd) {
                case ECmd.Find:
                    // Dispatcher.Invoke runs the dialog setup synchronously on the panel's UI
                    // thread.
                    Dispatcher.Invoke(new Action(() => ShowFindReplaceDialog()));
                    break;
                case ECmd.Replace:
                    Dispatcher.Invoke(new Action(() => ShowFindReplaceDialog(true)));
                    break;
                case ECmd.Undo:
                    // Passing true makes RepaintEditor push the inverse entry onto mRedoStack; the
                    // redo case passes false so its inverse goes back onto mUndoStack.
                    if(mUndoStack.Count > 0) RepaintEditor(mUndoStack.Pop(), true);
                    break;
                case ECmd.Redo:
                    if(mRedoStack.Count > 0) RepaintEditor(mRedoStack.Pop(), false);
                    break;
                case ECmd.Insert:
                    if(!IsReadOnly) {
                        if(mSelEnd.Line != -1) {
                            DeleteSelection();
                            line = mLines[mCaret.Line];
                        }
                        line.Insert(mCaret.Column, mInsert);
                        // The entry records the caret before it advances. For example, typing "ab"
                        // at column 3 pushes (Delete, column 3, "ab"), and undoing that deletes
                        // two characters from column 3.
                        mUndoStack.Push(Tuple.Create(UndoRedoOperation.Delete, mCaret, mInsert));
                        mRedoStack.Clear();
                        mCaret.Column += mInsert.Length;
                        OnLineChanged(mCaret.Line);
                        Moved(false);
                        IsDirty = true;
                    }
                    break;
                case ECmd.Backspace:
                    if(!IsReadOnly) {
                        if(!DeleteSelection()) {
                            if(mCaret.Column == 0) {
                                if(mCaret.Line > 0) {
                                    DeleteNewLine();
                                    mUndoStack.Push(Tuple.Create(UndoRedoOperation.InsertNewLine, mCaret, string.Empty));
                                    mRedoStack.Clear();
                                }
                            }
                            else {
                                // Captures the character before the caret. The caret is
                                // decremented before the delete, so from column 5 this removes
                                // index 4 and pushes (Insert, column 4, that character).
                                string temp = line.FullText.Substring(mCaret.Column - 1, 1);
                                line.Delete(--mCaret.Column, 1);
                                mUndoStack.Push(Tuple.Create(UndoRedoOperation.Insert, mCaret, temp));
                                mRedoStack.Clear();
                                OnLineChanged(mCaret.Line);
                            }
                            Moved(false);
                        }
                        else {
                            // A one-line selection already got its Insert entry inside
                            // DeleteSelection. A multi-line selection needs a MultiLinePaste entry
                            // at the selection start so undo can put the removed lines back.
                            if(mMultipleLineDeleted) {
                                mUndoStack.Push(Tuple.Create(UndoRedoOperation.MultiLinePaste, mSelStart, mDeletedText));
                            }
                            mRedoStack.Clear();
                        }
                        IsDirty = true;
                    }
                    break;
                case ECmd.Delete:
                    if(!IsReadOnly) {
                        if(!DeleteSelection()) {
                            // Delete with no selection is performed as Right then Backspace, so
                            // the undo entry comes from the backspace path. At the end of the last
                            // line there is nothing to delete.
                            if(mCaret.Column == line.FullTextLength && mCaret.Line == mLines.Count - 1) break;
                            Command(ECmd.Right);
                            Command(ECmd.Backspace);
                        }
                        else {
                            // A selection within one line already has its undo entry from
                            // DeleteSelection, as in Backspace.
                            if(mMultipleLineDeleted) {
                                mUndoStack.Push(Tuple.Create(UndoRedoOperation.MultiLinePaste, mSelStart, mDeletedText));
                            }
                            mRedoStack.Clear();
                        }
                    }
                    break;
                case ECmd.NewLine:
                    if(!IsReadOnly) {
                        // InsertNewLine leaves the caret on the new line, so the DeleteNewLine
                        // entry joins that line back onto the one above when undone.
                        InsertNewLine(line);
                        mUndoStack.Push(Tuple.Create(UndoRedoOperation.DeleteNewLine, mCaret, string.Empty));
                        mRedoStack.Clear();
                        Moved(false);
                        IsDirty = true;
                    }
                    break;
                default:
                    handled = false;
                    break;
            }

            if(handled) {
                // Counts how many whole lines fit, using a 4-pixel margin and a minimum of 1. With
                // ActualHeight 204 and mdyLine 20 this gives 10, and the top line is then clamped
                // into [caret − 8, caret].
                var visibleLineCount = Math.Max(1, (int)Math.Floor((ActualHeight - 4) / mdyLine));
                if(mnTopLine > mCaret.Line || mLines.Count - 1 > mnBotLine)
                    Clamp(ref mnTopLine, mCaret.Line - visibleLineCount + 2, mCaret.Line);
                InvalidateVisual();
            }
            else base.Command(cmd);
        }

        /// <summary>
        /// DeleteSelection sets this to tell Backspace and Delete whether they must push a
        /// MultiLinePaste entry themselves.
        /// </summary>
        bool mMultipleLineDeleted = false;
        /// <summary>
        /// Holds the length of the last clipboard text read by PasteSelection.
        /// </summary>
        int mClipboardTextLength = -1;
        /// <summary>
        /// DeleteSelection stores the removed text here, with line breaks written as "\n".
        /// </summary>
        string mDeletedText = string.Empty;
		/// <summary>
		/// Wraps the lines in an FTDocument, builds the proofer from it and assigns it to Doc.
		/// FileEdited is reset last, so the loaded text starts out as unedited.
		/// </summary>
		public override void Load(IList<string> text) {
            var doc = new FTDocument(text);
            mDINProofer = new(doc);
            var text1 = mDINProofer.DocumentText.ToString();
            Doc = doc;
            FileEdited = false;
		}

		/// <summary>
		/// The text goes to the clipboard first, and lines are changed only when SetClipboardText
		/// returns true. A one-line cut pushes an Insert entry. A multi-line cut joins the pieces
		/// with "\n", removes the lines after the start, trims the start line and appends the end
		/// line's tail, then pushes MultiLinePaste.
		/// </summary>
		protected override void CutSelection() {
            if(!IsReadOnly && mSelEnd.Line != -1) {
                var start = mLines[mSelStart.Line];
                var end = mLines[mSelEnd.Line];
                // Taken before any lines are removed. The check further down compares against it
                // and skips appending a tail when the selection ended at the end of its last line.
                var strLen = end.FullTextLength;
                string text = "";
                if(start == end) {
                    string temp = start.FullText;
                    int count = mSelEnd.Column - mSelStart.Column;
                    text = temp.Substring(mSelStart.Column, count);
                    if(SetClipboardText(text)) {
                        start.Delete(mSelStart.Column, count);
                        mUndoStack.Push(Tuple.Create(UndoRedoOperation.Insert, mSelStart, text));
                        mRedoStack.Clear();
                    }
                }
                else {
                    text = mLines[mSelStart.Line].FullText.Substring(mSelStart.Column) + "\n";
                    for(int i = mSelStart.Line + 1; i < mSelEnd.Line; i++) {
                        text += mLines[i].FullText + "\n";
                    }
                    text += mLines[mSelEnd.Line].FullText.Substring(0, mSelEnd.Column);
                    string temp = "";
                    if(SetClipboardText(text)) {
                        // Saves the end line's text after the selection before that line is
                        // removed.
                        temp = mLines[mSelEnd.Line].FullText.Substring(mSelEnd.Column);
                        for(int i = mSelEnd.Line; i > mSelStart.Line; i--) {
                            mLines.RemoveAt(i);
                        }
                        mLines[mSelStart.Line].Delete(mSelStart.Column, mLines[mSelStart.Line].FullTextLength - mSelStart.Column);
                        if(mSelEnd.Column != strLen) {
                            mLines[mSelStart.Line].SetRaw(mLines[mSelStart.Line].FullText + temp);
                        }
                        mUndoStack.Push(Tuple.Create(UndoRedoOperation.MultiLinePaste, mSelStart, text));
                        mRedoStack.Clear();
                    }
                }
                // The editor keeps at least one line, so an empty list gets a fresh blank line.
                if(mLines.Count == 0) {
                    mLines.Add(new());
                }
                OnLineChanged(mSelStart.Line);

                mCaret = mSelStart;
                Moved(false);
                IsDirty = true;
            }
        }

        /// <summary>
        /// Builds the same "\n"-joined text as CutSelection but leaves the lines unchanged.
        /// </summary>
        protected override void CopySelection() {
            if(!IsReadOnly && mSelEnd.Line != -1) {

                var start = mLines[mSelStart.Line];
                var end = mLines[mSelEnd.Line];
                if(start == end) {
                    SetClipboardText(start.FullText.Substring(mSelStart.Column, mSelEnd.Column - mSelStart.Column));
                    return;
                }

                var lines = new List<FTLine>();
                string text = mLines[mSelStart.Line].FullText.Substring(mSelStart.Column) + "\n";
                for(int i = mSelStart.Line + 1; i < mSelEnd.Line; i++) {
                    text += mLines[i].FullText + "\n";
                }
                text += mLines[mSelEnd.Line].FullText.Substring(0, mSelEnd.Column);
                SetClipboardText(text);
            }
        }

		/// <summary>
		/// Removes the selection and stores the removed text in mDeletedText. A multi-line deletion
		/// sets mMultipleLineDeleted and a one-line deletion clears it. Returns false when there is
		/// no selection.
		/// </summary>
		protected override bool DeleteSelection() {
			// mSelEnd.Line == -1 means there is no selection.
			if(mSelEnd.Line != -1) {
				FTLine line0 = mLines[mSelStart.Line];
				FTLine line1 = mLines[mSelEnd.Line];
				if(line0 == line1) {
                    mMultipleLineDeleted = false;
                    mDeletedText = line0.FullText.Substring(mSelStart.Column, mSelEnd.Column - mSelStart.Column);
                    // The one-line case pushes its own Insert undo entry, which is why callers add
                    // an entry only for multi-line deletions.
                    mUndoStack.Push(Tuple.Create(UndoRedoOperation.Insert , mSelStart, mDeletedText));
                    line0.Delete(mSelStart.Column, mSelEnd.Column - mSelStart.Column);
				}
                else {
                    mDeletedText = mLines[mSelStart.Line].FullText.Substring(mSelStart.Column) + "\n";
                    for(int i = mSelStart.Line + 1; i < mSelEnd.Line; i++) {
                        mDeletedText += mLines[i].FullText + "\n";
                    }
                    mDeletedText += mLines[mSelEnd.Line].FullText.Substring(0, mSelEnd.Column);

                    line0.Delete(mSelStart.Column, int.MaxValue);
					line1.Delete(0, mSelEnd.Column);
					line0.Append(line1);
					for(int i = mSelEnd.Line; i > mSelStart.Line; i--) {
						mLines.RemoveAt(i);
					}
                    mMultipleLineDeleted = true;
                }
				OnLineChanged(mSelStart.Line);
				mCaret = mSelStart;
				Moved(false);
				IsDirty = true;
				return true;
            }
			return false;
		}

		/// <summary>
		/// A one-line clipboard is inserted through Command(ECmd.Insert), which handles any
		/// selection and the undo entry. Multi-line text splits the caret line. The first piece
		/// ends the current line, and the old tail is appended to the last piece. For example,
		/// pasting "X\nY" at column 2 of "abcd" gives "abX" and "Ycd", with the caret at column 1
		/// of the new line.
		/// </summary>
		protected override void PasteSelection() {
			if(IsReadOnly) return;

			string lineEnd = "";
            // Remembers the paste start for the MultiLineCut undo entry pushed at the end.
            TextPt temp = mCaret;
			string text = System.Windows.Clipboard.GetText();
			mClipboardTextLength = text.Length;
			if(mClipboardTextLength < 1) {
				return;
			}
			// Windows line endings are normalised to "\n" before the text is split into pieces.
			string[] lineSplit = text.Replace("\r\n", "\n").Split("\n".ToCharArray());
			if(lineSplit.Length == 1) {
				mInsert = lineSplit[0];
				Command(ECmd.Insert);
				return;
			}

			if(mSelEnd.Line != -1) {
				DeleteSelection();
			}

			// Records whether the document was blank before the paste. This is passed to
			// OnLineChanged as iAll, so LineEdited receives true in that case.
			bool empty = string.IsNullOrEmpty(string.Join("", Lines));
			for(int i = 0; i < lineSplit.Length; i++) {
				FTRun run = new FTRun(lineSplit[i], 0);
                FTLine line = i == 0 ? mLines[mCaret.Line] : new();
                if(i == 0) {
					mInsert = lineSplit[i];
					lineEnd = line.FullText.Substring(mCaret.Column);
					line.Delete(mCaret.Column, int.MaxValue);
					// If only whitespace is left before the caret, the caret is moved left by the
					// line's LeadingSpaceCount before the first piece is inserted.
					if(string.IsNullOrWhiteSpace(line.FullText)) {
						mCaret.Column -= line.LeadingSpaceCount;
					}
					line.Insert(mCaret.Column, mInsert);
					mCaret.Column += mInsert.Length;
				}
				else if (i == lineSplit.Length - 1) {
					run = new FTRun(lineSplit[i] + lineEnd, 0);
					line.Runs.Add(run);
					mLines.Insert(mCaret.Line + 1, line);
					mCaret.Column = lineSplit[i].Length;
					mCaret.Line += 1;
				}
				else { 
					line.Runs.Add(run);
					mLines.Insert(mCaret.Line + 1, line);
					mCaret.Column = line.FullText.Length;
					mCaret.Line += 1;
					
				}
			}
			OnLineChanged(mCaret.Line, empty);
			// Undoing this entry removes the pasted block starting at the original caret position.
			mUndoStack.Push(Tuple.Create(UndoRedoOperation.MultiLineCut, temp, System.Windows.Clipboard.GetText()));
			mRedoStack.Clear();
			// The caret ends after the last pasted piece, before the carried-over tail.
			mCaret.Column = lineSplit[lineSplit.Length - 1].Length;
			Moved(false);
			IsDirty = true;
		}

		/// <summary>
		/// ModShift is true while Control is held and ModControl while Shift is held. So Ctrl+F is
		/// Find, Ctrl+H is Replace, Ctrl+Z is Undo, Ctrl+Shift+Z and Ctrl+Y are Redo, Ctrl+A is
		/// SelectAll, and with the popup open F3 finds the next match and Shift+F3 the previous
		/// one. ReplaceNext, ReplaceAll, FindNext and FindPrevious are not cases in Command, so
		/// they reach base.Command.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e) {
			ECmd cmd = ECmd.Null;
			bool ModShift = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
			bool ModControl = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
            bool ModAlt = (Keyboard.Modifiers & ModifierKeys.Alt) != 0;
            switch(e.Key) {
                case Key.F:
                    if(ModShift) cmd = ECmd.Find;
                    break;
                case Key.H:
                    if(ModShift) cmd = ECmd.Replace;
                    break;
                case Key.Z:
                    if(ModShift && ModControl) cmd = ECmd.Redo;
                    else if(ModShift) cmd = ECmd.Undo;
                    break;
                case Key.Y:
                    if(ModShift) cmd = ECmd.Redo;
                    break;
                case Key.Insert:
                    // No command is set here, so the key still goes on to base.OnKeyDown.
                    mInsertMode = !mInsertMode; //switch insert/replace mode
                    break;
                case Key.R:
                    if(ModAlt)  cmd = ECmd.ReplaceNext;
                    break;
                case Key.A:
                    if(ModShift) cmd = ECmd.SelectAll;
                    else if(ModAlt) cmd = ECmd.ReplaceAll;
                    break;
                case Key.F3:
                    if(FindBox.IsOpen) {
                        if(ModControl)
                            cmd = ECmd.FindPrevious;
                        else
                            cmd = ECmd.FindNext;
                    }
                    break;
            }

			if(cmd != ECmd.Null) {
				Command(cmd);
				e.Handled = true;
			}
			else {
				base.OnKeyDown(e);
			}
		}

		/// <summary>
		/// Applies the lower bound first and the upper bound second, so the upper bound wins when
		/// they cross. In Command, one visible line gives min = caret + 1 and max = caret, so the
		/// top line becomes the caret line.
		/// </summary>
		void Clamp<T>(ref T input, T min, T max) where T : IComparable {
			if(input.CompareTo(min) < 0) input = min;
			if(input.CompareTo(max) > 0) input = max;
		}

        bool mInsertMode = false;
        /// <summary>
        /// Entries are (position, text to restore, text now present). Single replaces and redone
        /// replaces push here, and undoing a replace pops from here.
        /// </summary>
        Stack<Tuple<TextPt, string, string>> mReplacedTexts = new Stack<Tuple<TextPt, string, string>>();
        /// <summary>
        /// Holds the mirror entries, pushed when a replace is undone and popped when it is redone.
        /// </summary>
        Stack<Tuple<TextPt, string, string>> mRevertReplace = new Stack<Tuple<TextPt, string, string>>();
        /// <summary>
        /// Applies one undo or redo entry at its recorded position and rebuilds the entry as its
        /// inverse. The inverse goes onto mRedoStack when iUndo is true and onto mUndoStack
        /// otherwise.
        /// </summary>
        void RepaintEditor(Tuple<UndoRedoOperation, TextPt, string> data = null, bool iUndo = false) {
            #region Extend Lines if Required
            if(mLines.Count <= data.Item2.Line) {
                for(int i = mLines.Count - 1; i < data.Item2.Line; i++) {
                    mLines.Add(new FTLine());
                }
            }
            #endregion
            var line = mLines[data.Item2.Line];
            mCaret = data.Item2;
            UndoRedoOperation operation = data.Item1;
            switch(operation) {
                case UndoRedoOperation.Insert:
                    if(mSelEnd.Line != -1) {
                        DeleteSelection();
                    }
                    line.Insert(mCaret.Column, data.Item3);
                    mCaret.Column += data.Item3.Length;
                    OnLineChanged(mCaret.Line);
                    data = Tuple.Create(UndoRedoOperation.Delete, data.Item2, data.Item3);
                    break;
                case UndoRedoOperation.Delete:
                    if(mSelEnd.Line != -1)
                        mSelEnd = new TextPt() { Line = -1 };
                    // Any selection is dropped first, and then the recorded text's length is
                    // removed at the caret.
                    line.Delete(mCaret.Column, data.Item3.Length);
                    OnLineChanged(mCaret.Line);
                    data = Tuple.Create(UndoRedoOperation.Insert, data.Item2, data.Item3);
                    break;
                case UndoRedoOperation.MultiLinePaste:
                    // Re-inserts removed lines in the same way as PasteSelection. The caret line
                    // is cut at the caret, the first piece is inserted there, and the remaining
                    // pieces become new lines, with the old tail joined to the last one.
                    string[] lines = data.Item3.Split("\n".ToCharArray());
					string end = mLines[mCaret.Line].FullText.Substring(mCaret.Column);
                    mLines[mCaret.Line].Delete(mCaret.Column, int.MaxValue);
					for(int i = 0; i < lines.Length; i++) {
						FTRun run = i == lines.Length - 1 ? new FTRun(lines[i] + end, 0) : new FTRun(lines[i], 0);
						line = i == 0 ? mLines[mCaret.Line] : new();
						if (i == 0) {
							mInsert = lines[i];
							if(string.IsNullOrWhiteSpace(line.FullText)) {
								mCaret.Column -= line.LeadingSpaceCount;
							}
							line.Insert(mCaret.Column, mInsert);
							mCaret.Column += mInsert.Length;
						}
						else {
							line.Runs.Add(run);
							mLines.Insert(mCaret.Line + 1, line);
							mCaret.Column = line.FullText.Length;
							mCaret.Line += 1;

						}
						OnLineChanged(mCaret.Line);
					}
					Moved(false);
					IsDirty = true;
					data = Tuple.Create(UndoRedoOperation.MultiLineCut, data.Item2, data.Item3);
                    break;
                // Removes a block that was pasted at the recorded position.
                case UndoRedoOperation.MultiLineCut:
                    lines = data.Item3.Split("\n".ToCharArray());
                    int count = lines.Length - 1;   //since split by new line, # of lines to paste are one less as during split, we get an extra space
                    FTLine start = mLines[data.Item2.Line];
                    FTLine end0 = mLines[data.Item2.Line + count];
                    int strLen = end0.FullText.Length;
                    string text = "";
                    if(start == end0) {
                        string temp = start.FullText;
                        int temp1 = lines[0].Length;
                        text = temp.Substring(data.Item2.Column, temp1);
                        start.Delete(data.Item2.Column, temp1);
                        data = Tuple.Create(UndoRedoOperation.Insert, data.Item2, data.Item3);
                    }
                    else {
                        // The current selection end is saved here and restored after the block is
                        // removed.
                        TextPt pt = mSelEnd; //storing current position as we need the original position
                        // The end column points at the last pasted character, so the tail kept
                        // from the end line starts one past it. When the last piece is empty the
                        // column is -1, and the branch below keeps the whole end line as the tail.
                        mSelEnd = new TextPt() { Line = data.Item2.Line + count, Column = lines[count].Length - 1 };
                        text = mLines[data.Item2.Line].FullText.Substring(data.Item2.Column) + "\n";
                        for(int i = data.Item2.Line + 1; i < mSelEnd.Line; i++) {
                            text += mLines[i].FullText + "\n";
                        }
                        string temp = "";
                        if(mSelEnd.Column != -1) {
                            text += mLines[mSelEnd.Line].FullText.Substring(0, mSelEnd.Column);
                            temp = mLines[mSelEnd.Line].FullText.Substring(mSelEnd.Column + 1);
                        } else {
                            mSelEnd.Column = 0;
                            temp = mLines[mSelEnd.Line].FullText.Substring(mSelEnd.Column);
                        }
                        for(int i = mSelEnd.Line; i > data.Item2.Line; i--) {
                            mLines.RemoveAt(i);
                        }
                        mLines[data.Item2.Line].Delete(data.Item2.Column, mLines[data.Item2.Line].FullTextLength - data.Item2.Column);
                        if(mSelEnd.Column != strLen) {
                            mLines[data.Item2.Line].SetRaw(mLines[data.Item2.Line].FullText + temp);
                        }
                        OnLineChanged(data.Item2.Line);
                        data = Tuple.Create(UndoRedoOperation.MultiLinePaste, data.Item2, data.Item3);
                        mSelEnd = pt;
                    }
                    break;
                case UndoRedoOperation.InsertNewLine:
                    InsertNewLine(line);
                    // The inverse entry takes the caret after the split or join, not the recorded
                    // position.
                    data = Tuple.Create(UndoRedoOperation.DeleteNewLine, mCaret, data.Item3);
                    break;
                case UndoRedoOperation.DeleteNewLine:
                    DeleteNewLine();
                    data = Tuple.Create(UndoRedoOperation.InsertNewLine, mCaret, data.Item3);
                    break;
                // Undoes a single replace by popping mReplacedTexts. The false argument makes
                // ReplaceText push the mirror entry onto mRevertReplace for redo.
                case UndoRedoOperation.RevertReplace:
                    ReplaceText(mReplacedTexts.Pop(), false);
                    data = Tuple.Create(UndoRedoOperation.Replace, mCaret, string.Empty);
                    break;
                case UndoRedoOperation.RevertReplaceAll:
                    // Item3 holds the number of replacements in the group. The text of the most
                    // recent one is read before popping, and the caret is moved past it
                    // afterwards.
                    int replaceCount = int.Parse(data.Item3);
                    string str = mReplacedTexts.Peek().Item2;
                    for(int i = 0; i < replaceCount; i++) {
                        ReplaceText(mReplacedTexts.Pop(), false);
                    }
                    data = Tuple.Create(UndoRedoOperation.ReplaceAll, mCaret, data.Item3);
                    mCaret.Column += str.Length;
                    // The match list is rebuilt because the text changed under it.
                    CreateFoundList();
                    break;
                case UndoRedoOperation.Replace:
                    ReplaceText(mRevertReplace.Pop(), true);
                    data = Tuple.Create(UndoRedoOperation.RevertReplace, mCaret, string.Empty);
                    break;
                case UndoRedoOperation.ReplaceAll:
                    replaceCount = int.Parse(data.Item3);
                    str = mRevertReplace.Peek().Item2;
                    for(int i = 0; i < replaceCount; i++) {
                        ReplaceText(mRevertReplace.Pop(), true);
                    }
                    data = Tuple.Create(UndoRedoOperation.RevertReplaceAll, mCaret, data.Item3);
                    mCaret.Column += str.Length;
                    CreateFoundList();
                    break;
            }
            if(iUndo)
                mRedoStack.Push(data);
            else
                mUndoStack.Push(data);
            return;
        }

        /// <summary>
        /// Deletes Item3.Length characters at Item1 and inserts Item2. When iReplace is true the
        /// swapped entry goes onto mReplacedTexts; when false it goes onto mRevertReplace; when
        /// null nothing is recorded.
        /// </summary>
        void ReplaceText(Tuple<TextPt, string, string> data, bool? iReplace = null) {
            mCaret = data.Item1;
            mLines[mCaret.Line].Delete(mCaret.Column, data.Item3.Length);
            mLines[mCaret.Line].Insert(mCaret.Column, data.Item2);
            OnLineChanged(mCaret.Line);
            if(iReplace != null) {
                if((bool)iReplace)
                    mReplacedTexts.Push(Tuple.Create(mCaret, data.Item3, data.Item2));
                else
                    mRevertReplace.Push(Tuple.Create(mCaret, data.Item3, data.Item2));
            }
        }

        /// <summary>
        /// At the end of a line, the new line gets only the indentation. In the middle, the tail
        /// moves down with the indentation in front, unless the caret is at column 0. For example,
        /// "  abcd" with the caret at 4 and LeadingSpaceCount 2 becomes "  ab" and "  cd", and the
        /// caret ends at column 2 of the new line.
        /// </summary>
        void InsertNewLine(FTLine line) {
            var content = new FTLine();
            if(mCaret.Column == line.FullTextLength) {
                content.Runs.Add(new FTRun(new string(' ', line.LeadingSpaceCount), 0));
            }
            else {
                content.Runs.Add(new FTRun((mCaret.Column == 0 ? "" : new string(' ', line.LeadingSpaceCount)) + line.FullText.Substring(mCaret.Column), 0));
                mLines[mCaret.Line].Delete(mCaret.Column, line.FullTextLength - mCaret.Column);
            }
            mLines.Insert(mCaret.Line + 1, content);
            OnLineChanged(mCaret.Line);
            OnLineChanged(mCaret.Line + 1);

            mCaret.Column = line.LeadingSpaceCount;
            mCaret.Line = ++mCaret.Line;
        }

        void DeleteNewLine() {
            mCaret.Column = mLines[mCaret.Line - 1].FullTextLength;
            mLines[mCaret.Line - 1].Append(mLines[mCaret.Line]);
            mLines.RemoveAt(mCaret.Line);
            mCaret.Line--;
            OnLineChanged(mCaret.Line);
        }

        /// <summary>
        /// The argument is true for whole-document changes, such as a paste into a blank document
        /// or a replace-all, and false for single-line edits.
        /// </summary>
        public event Action<bool> LineEdited;

        /// <summary>
        /// Does not call base.OnLineChanged and ignores nLine. It only marks the file edited and
        /// raises LineEdited with iAll.
        /// </summary>
        protected override void OnLineChanged(int nLine, bool iAll = false) {
            FileEdited = true;
            LineEdited?.Invoke(iAll);
        }

        bool IsBlank(string str){
            return string.IsNullOrWhiteSpace(str);
		}
        /// <summary>
        /// Counts the replacements made since ReplaceNext last rebuilt the list. When it reaches
        /// mFoundList.Count, or when nothing is selected, the next call searches again from the
        /// caret.
        /// </summary>
        int mReplacedCount = 0;
        /// <summary>
        /// ReplaceText(bool) stores here the exact text it removed, which becomes the text to
        /// restore in the undo record.
        /// </summary>
        string mReplacedText = string.Empty;
        /// <summary>
        /// Replaces the match at the caret, records it on mReplacedTexts, and moves on to the next
        /// match. A single replace also updates the status line and pushes its own RevertReplace
        /// entry.
        /// </summary>
        void ReplaceNext(bool iReplaceAll = true) {
            if(mReplacedCount == mFoundList.Count || mSelEnd.Line == -1) {
                CreateFoundList();
                mSearchIndex = 0;
                FindFirstInstance();
                mReplacedCount = 0;
            }
            if(SearchError()) {
                return;
            }
            // Undo entries are pushed per replacement only for single replaces; ReplaceAll passes
            // false and pushes one grouped entry instead. The replaced position is taken before
            // ReplaceText moves the caret to the line end.
            TextPt replacedAt = mCaret;
            if(ReplaceText(iReplaceAll)) {
                mReplacedTexts.Push(Tuple.Create(replacedAt, mReplacedText, mTxtBoxReplace.Text));
                FindNextInstance(iReplaceAll);
                mReplacedCount++;
                if(iReplaceAll) {
                    mTxtBoxDetails.Visibility = Visibility.Visible;
                    mUndoStack.Push(Tuple.Create(UndoRedoOperation.RevertReplace, mCaret, string.Empty));
                    mRedoStack.Clear();
                    mTxtBoxDetails.Text = $"{mReplacedCount} occurence(s) replaced!";
                    mTxtBoxDetails.Foreground = UILib.MacSettingsUnitTxt;
                }
                // Selects the newly found match, using the find text length as the selection
                // length.
                SetCaretSelection(mCaret.Line, mCaret.Column, mTxtBoxFind.Text.Length, iReplaceAll);
            }
        }
        /// <summary>
        /// Calls ReplaceNext(false) once per match found at the start and then pushes one
        /// RevertReplaceAll entry with the count. With three matches the entry holds "3", so one
        /// undo pops three records from mReplacedTexts.
        /// </summary>
        void ReplaceAll() {
            CreateFoundList();
            FindFirstInstance(false);
            if(SearchError()) {
                return;
            }
            int count = mFoundList.Count;
            string strCount = count + string.Empty;

            while(count > 0) {
                ReplaceNext(false);
                count--;
            }
            if(count != 0) {
                strCount = int.Parse(strCount) - count + string.Empty;
            }
            mUndoStack.Push(Tuple.Create(UndoRedoOperation.RevertReplaceAll, mCaret, strCount));
            mRedoStack.Clear();
            mTxtBoxDetails.Visibility = Visibility.Visible;
            mTxtBoxDetails.Text = $"{mReplacedCount} occurence(s) replaced!";
            mTxtBoxDetails.Foreground = UILib.MacSettingsUnitTxt;
            SetCaretSelection(mCaret.Line, mCaret.Column, mTxtBoxReplace.Text.Length);
            CreateFoundList();
            // Passing true raises LineEdited(true) to signal a change to the whole document.
            OnLineChanged(1, true);
        }

        /// <summary>
        /// Returns true when there are no matches and shows "No occurence(s) found!". The message
        /// is cleared when either the find box or the replace box is blank.
        /// </summary>
        bool SearchError() {
            if(mFoundList.Count == 0) {
                mTxtBoxDetails.Text = "No occurence(s) found!";
                mTxtBoxDetails.Foreground = UILib.MacSettingsUnitTxt;
                if(IsBlank(mTxtBoxFind.Text) || IsBlank(mTxtBoxReplace.Text)) {
                    mTxtBoxDetails.Text = null;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// A blank replace box makes this button do nothing. F2 in the popup calls ReplaceNext
        /// without this check.
        /// </summary>
        void BtnReplaceNextClick(object sender, RoutedEventArgs e) {
            if(!IsBlank(mTxtBoxReplace.Text)) {
                ReplaceNext();
            }
        }
        /// <summary>
        /// The find text is escaped so it matches literally. With whole words on it is wrapped in
        /// \b, and IgnoreCase is used unless Match Case is on. For example, finding "ab" in the
        /// line "ab ab" at index 0 adds (0, 0) and (0, 3).
        /// </summary>
        void CreateFoundList() {
            try {
                mFoundList.Clear();
                var lines = Doc.FullText.Split('\n');
                int index = -1;
                // A blank find box leaves the list empty, so SearchError reports no matches.
                if(IsBlank(mTxtBoxFind.Text)) {
                    return;
                }

                var text = Regex.Escape(mTxtBoxFind.Text);
                text = mMatchWholeWords ? "\\b" + text + "\\b" : text;
                var reg = mMatchCase ? new Regex(text) : new Regex(text, RegexOptions.IgnoreCase);
                foreach(var line in lines) {
                    MatchCollection matches = reg.Matches(line);
                    index += 1;
			        foreach (Match match in matches) {
                        mFoundList.Add(Tuple.Create(index, match.Index));
			        }
		        }
            }
            catch {
                if(IsBlank(mTxtBoxFind.Text)) {
                    return;
                }
                mTxtBoxDetails.Text = "No occurences found!";
                mTxtBoxFind.Foreground = UILib.MacSettingsUnitTxt;
            }
        }
        /// <summary>
        /// Takes the find-length text at the caret, removes it and inserts the replacement. When
        /// the removed text equals the find box text exactly, SelectEndOfLine runs. The later
        /// matches on the same line are then shifted by the length difference: with a 1-character
        /// find and a 3-character replacement, a match at column 5 moves to 7. An exception returns
        /// false with a message.
        /// </summary>
        bool ReplaceText(bool iReplaceAll = true) {
            try {
                mReplacedText = mLines[mCaret.Line].FullText.Substring(mCaret.Column, mTxtBoxFind.Text.Length);
                mLines[mCaret.Line].Delete(mCaret.Column, mTxtBoxFind.Text.Length);
                mLines[mCaret.Line].Insert(mCaret.Column, mTxtBoxReplace.Text);
                if(mReplacedText == mTxtBoxFind.Text) {
                    Command(ECmd.SelectEndOfLine);
                }
                if(iReplaceAll)
                    OnLineChanged(mCaret.Line);
                int diff = mTxtBoxReplace.Text.Length - mTxtBoxFind.Text.Length;
                // Only the entries after the current index, up to the last one on the caret line,
                // are rewritten; matches on other lines keep their columns.
                int last = mFoundList.FindLastIndex(x => x.Item1 == mCaret.Line);
                for(int i = mSearchIndex + 1; i < last + 1; i++) {
                    int index = mFoundList[i].Item2;
                    mFoundList.RemoveAt(i);
                    mFoundList.Insert(i, Tuple.Create(mCaret.Line, index + diff));
                }
                return true;
            }
            catch {
                mTxtBoxDetails.Text = "No occurence(s) found!";
                return false;
            }
        }
        /// <summary>
        /// Rebuilds the matches and jumps to the first one at or after the caret.
        /// </summary>
        void TxtBoxFind_LostFocus(object sender, RoutedEventArgs e) {
            CreateFoundList();
            FindFirstInstance();
        }
        void FindFirstInstance(bool iReplaceAll = true) {
            if(SearchError()) {
                return;
            }
            try {
                while(mFoundList[mSearchIndex].Item1 < mCaret.Line) {
                    mSearchIndex++;
                }
                while(mFoundList[mSearchIndex].Item1 == mCaret.Line && mFoundList[mSearchIndex].Item2 < mCaret.Column) {
                    mSearchIndex++;
                }
            }
            catch {
                mSearchIndex = 0;
            }
            SetCaretSelection(mFoundList[mSearchIndex].Item1, mFoundList[mSearchIndex].Item2, mTxtBoxFind.Text.Length, iReplaceAll);
            mTxtBoxDetails.Visibility = Visibility.Visible;
            mTxtBoxDetails.Text = $"{mFoundList.Count} occurences found!";
            mTxtBoxDetails.Foreground = UILib.MacSettingsUnitTxt;
        }
        /// <summary>
        /// Moves to the next match, wrapping from the last match back to 0, and selects it. An
        /// empty list throws inside the try and shows "Search Text not found!".
        /// </summary>
        void FindNextInstance(bool iReplaceAll = true) {
            try {
                mSearchIndex++;
                if(mSearchIndex == mFoundList.Count) {
                    mSearchIndex = 0;
                }
                SetCaretSelection(mFoundList[mSearchIndex].Item1, mFoundList[mSearchIndex].Item2, mTxtBoxFind.Text.Length, iReplaceAll);
            }
            catch {
                mTxtBoxDetails.Text = "Search Text not found!";
            }
        }
        void FindPrevious(object sender, RoutedEventArgs e) {
            if(SearchError()) {
                return;
            }
            FindPreviousInstance();
            SetCaretSelection(mFoundList[mSearchIndex].Item1, mFoundList[mSearchIndex].Item2, mTxtBoxFind.Text.Length);
        }
        /// <summary>
        /// Steps back and wraps from -1 to the last match. Unlike FindNextInstance, it does not
        /// select anything.
        /// </summary>
        void FindPreviousInstance() {
            try {
                mSearchIndex--;
                if(mSearchIndex == -1) {
                    mSearchIndex = mFoundList.Count - 1;
                }
            }
            catch {
                mTxtBoxDetails.Text = "Search Text not found!";
            }
        }
        /// <summary>
        /// This handler and the next store the check box state and then rerun the search so the new
        /// option applies at once.
        /// </summary>
        void MatchCaseToggle(object sender, RoutedEventArgs e) {
            mMatchCase = (sender as CheckBox).IsChecked == true;
            TxtBoxFind_LostFocus(sender, e);
        }
        void MatchWholeWordsToggle(object sender, RoutedEventArgs e) {
            mMatchWholeWords = (sender as CheckBox).IsChecked == true;
            TxtBoxFind_LostFocus(sender, e);
        }
        /// <summary>
        /// Builds the popup as a bordered grid with three horizontal rows: the find row, the
        /// replace row with its options combo, and the status line. The replace controls start
        /// hidden until ShowFindReplaceDialog sets their visibility.
        /// </summary>
        void CreateFind() {
            FindBox = new Popup {
                StaysOpen = true,
                Placement = PlacementMode.Top
            };
            var border = new Border() {
                BorderBrush = UILib.FTPanelFindBoxBorder,
                BorderThickness = new Thickness(1)
            };
            var grid = new Grid() {
                Background = UILib.TreeViewBgrd
            };
            border.Child = grid;
            FindBox.Child = border;

            grid.AddRow().AddRow().AddRow();
            var rowFind = new StackPanel().SetMargin(2);
            var rowReplace = new StackPanel().SetMargin(2);
            var rowInfo = new StackPanel().SetMargin(2);
            rowFind.Orientation = rowReplace.Orientation = rowInfo.Orientation = Orientation.Horizontal;
            Grid.SetRow(rowFind, 0);
            Grid.SetRow(rowReplace, 1);
            Grid.SetRow(rowInfo, 2);

            #region Buttons
            // The labels stand for next, previous, close, replace next and replace all.
            mBtnFindPrevious = CreateButton("<");
            mBtnFindNext = CreateButton(">");
            mBtnFindClose = CreateButton("x");
            mBtnReplaceNext = CreateButton("N");
            mBtnReplaceAll = CreateButton("A");

            mComboOptions = new ComboBox() {
                MinHeight = 25,
                MinWidth = 25,
                Margin = new Thickness(2),
                FontSize = UILib.Size14,
                VerticalContentAlignment = VerticalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            mChkMatchCase = new CheckBox() {
                Content = "Match Case",
                Width = 170,
                Margin = new Thickness(0),
                FontFamily = UILib.SmallFont,
                FontSize = UILib.Size14,
                VerticalContentAlignment = VerticalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Bottom
            };

            mChkMatchWholeWords = new CheckBox() {
                Content = "Match whole words",
                Width = 170,
                Margin = new Thickness(0),
                FontFamily = UILib.SmallFont,
                FontSize = UILib.Size14,
                VerticalContentAlignment = VerticalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Bottom
            };

            // The two option check boxes are items inside the combo box, so they appear only when
            // it drops down.
            mComboOptions.Items.Add(mChkMatchCase);
            mComboOptions.Items.Add(mChkMatchWholeWords);
            #endregion

            rowFind.Add(mTxtBlockFind).Add(mTxtBoxFind).Add(mBtnFindNext).Add(mBtnFindPrevious).Add(mBtnFindClose);
            rowReplace.Add(mTxtBlockReplace).Add(mTxtBoxReplace).Add(mBtnReplaceNext).Add(mBtnReplaceAll).Add(mComboOptions);
            rowInfo.Add(mTxtBoxDetails);
            grid.Add(rowFind).Add(rowReplace).Add(rowInfo);

            mBtnReplaceNext.Visibility = mBtnReplaceAll.Visibility = mTxtBoxReplace.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Saves both box texts before rebuilding the match list, so FindBox_GotFocus can restore
        /// the find text.
        /// </summary>
        void FindBox_LostFocus(object sender, RoutedEventArgs e) {
            FindText = mTxtBoxFind.Text;
            ReplacedText = mTxtBoxReplace.Text;
            CreateFoundList();
        }
        /// <summary>
        /// Inside the boxes the names match their modifiers. Escape closes the popup, F3 finds the
        /// next match and Shift+F3 the previous one, F2 replaces the next match and Shift+F2
        /// replaces all, and Ctrl+Z and Ctrl+Y run undo and redo. Ctrl+F and Ctrl+H reopen the
        /// popup in find or replace mode.
        /// </summary>
        void FindReplaceKeydown(object sender, KeyEventArgs e) {
            var ModShift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
            var ModAlt = (Keyboard.Modifiers & ModifierKeys.Alt) != 0;
            var ModControl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            switch(e.Key) {
                case Key.Escape:
                    // Unlike CloseFindPopup, this leaves FindOpen, mSearchIndex and keyboard focus
                    // as they are.
                    FindBox.IsOpen = false;
                    break;
                case Key.F:
                    if(ModControl) ShowFindReplaceDialog();
                    break;
                case Key.H:
                    if(ModControl) ShowFindReplaceDialog(true);
                    break;
                case Key.F3:
                    if(!ModShift) {
                        FindNextInstance();
                    } else {
                        FindPrevious(sender, e);
                    }
                    break;
                case Key.F2:
                    if(!ModShift) {
                        ReplaceNext();
                    }
                    else {
                        ReplaceAll();
                    }
                    break;
                case Key.Z:
                    if(ModControl)
                        Command(ECmd.Undo);
                    break;
                case Key.Y:
                    if(ModControl)
                        Command(ECmd.Redo);
                    break;
            }
        }

        /// <summary>
        /// Runs on every Loaded event. Pairing it with DetachEvents on Unloaded keeps each handler
        /// subscribed once across repeated loads.
        /// </summary>
        void AttachEvents() {
            mBtnFindNext.Click += FindNext;
            mBtnFindPrevious.Click += FindPrevious;
            mBtnFindClose.Click += CloseFindPopup;
            mChkMatchCase.Click += MatchCaseToggle;
            mChkMatchWholeWords.Click += MatchWholeWordsToggle;
            mBtnReplaceNext.Click += BtnReplaceNextClick;
            mBtnReplaceAll.Click += BtnReplaceAllClick;

            mTxtBoxFind.LostFocus += TxtBoxFind_LostFocus;
            mTxtBoxFind.KeyDown += FindReplaceKeydown;
            mTxtBoxReplace.KeyDown += FindReplaceKeydown;
            mTxtBoxFind.TextChanged += FindTextChanged;
        }

        /// <summary>
        /// Removes what AttachEvents added, along with a few further handlers.
        /// </summary>
        void DetachEvents() {
            mBtnFindNext.Click -= FindNext;
            mBtnFindPrevious.Click -= FindPrevious;
            mBtnFindClose.Click -= CloseFindPopup;
            mChkMatchCase.Click -= MatchCaseToggle;
            mChkMatchWholeWords.Click -= MatchWholeWordsToggle;
            mBtnReplaceNext.Click -= BtnReplaceNextClick;
            mBtnReplaceAll.Click -= BtnReplaceAllClick;

            mTxtBoxFind.LostFocus -= TxtBoxFind_LostFocus;
            mTxtBoxFind.KeyDown -= FindReplaceKeydown;
            mTxtBoxReplace.KeyDown -= FindReplaceKeydown;
			mTxtBoxFind.TextChanged -= FindTextChanged;
			mTxtBoxReplace.TextChanged -= ReplaceTextChanged;
			FindBox.GotFocus -= FindBox_GotFocus;
			FindBox.LostFocus -= FindBox_LostFocus;
		}

		/// <summary>
		/// Resets the replace counter and rebuilds the matches, so the next ReplaceNext works
		/// against the new list.
		/// </summary>
		void ReplaceTextChanged(object sender, TextChangedEventArgs e) {
            SearchError();
            mReplacedCount = 0;
            CreateFoundList();
        }
        /// <summary>
        /// Every change to the find text rebuilds the list and selects the first match from the
        /// caret.
        /// </summary>
        void FindTextChanged(object sender, TextChangedEventArgs e) {
            CreateFoundList();
            FindFirstInstance();
		}
		void FindBox_GotFocus(object sender, RoutedEventArgs e) {
			mTxtBoxFind.Text = FindText;
		}
		/// <summary>
		/// Makes a 25-by-25 button with the given label.
		/// </summary>
		Button CreateButton(string content) {
            return new Button() {
                Content = content,
                Height = 25,
                Width = 25,
                Margin = new Thickness(2),
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top
            };
        }
        void BtnReplaceAllClick(object sender, RoutedEventArgs e) {
            ReplaceAll();
        }
        /// <summary>
        /// Aligns the popup's right edge with the panel's right edge, at the top of the panel. For
        /// a panel 800 wide and a popup 300 wide, X is 500.
        /// </summary>
        CustomPopupPlacement[] GetCustomPosition(Size popupSize, Size targetSize, Point offset) {
            double X = targetSize.Width - popupSize.Width;
            double Y = 0;
            CustomPopupPlacement customPopup = new CustomPopupPlacement(new Point(X, Y), PopupPrimaryAxis.Horizontal);
            return new CustomPopupPlacement[] { customPopup };
        }

        /// <summary>
        /// These wrap AttachEvents and DetachEvents in the routed-event handler shape.
        /// </summary>
        void pb(object s, RoutedEventArgs t) => AttachEvents();
		void pc(object s, RoutedEventArgs t) => DetachEvents();
	}
}
