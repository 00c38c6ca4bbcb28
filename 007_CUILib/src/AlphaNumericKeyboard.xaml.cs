/*
 * A single on-screen keyboard window types into one TextBox or PasswordBox at a time. The static
 * Show overloads create the window on first use, record the target box and clear the other one,
 * then show or hide the window. Each key's Click handler turns the key's label into one of three
 * things raised on that target: an editing command, a synthetic Up/Down key press, or text input.
 * Closing the window drops the shared instance, so the next Show builds a new one, while handlers
 * on the static OnEnterClick stay attached across instances.
 */
using Flux.API;
using System;
using System.CodeDom;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using static CUILib.UILib;

namespace CUILib
{
    public partial class AlphaNumericKeyboard : Window
    {
        /// <summary>
        /// Grid size; the layout string in MakeButtons must hold exactly mColumns × mRows
        /// characters, as each cell indexes into it.
        /// </summary>
        int mColumns;
        int mRows;
        /// <summary>
        /// Current target; the Show overloads set one of mEdit and mPwdBox and null the other, so
        /// at most one is non-null.
        /// </summary>
        TextBox mEdit;
        PasswordBox mPwdBox;
        /// <summary>
        /// Caps state, flipped by the ↑ key; it changes the key labels, and the label is what gets
        /// typed.
        /// </summary>
        bool miCapital;

        /// <summary>
        /// Raised by the enter key after the window hides, and by Show when iEnterPressed is true.
        /// </summary>
        public static event Action OnEnterClick;

        public AlphaNumericKeyboard()
        {
            mColumns = 14;
            mRows = 4;

            InitializeComponent();
            
            Name = EVNames.AlphaNumericKeyboard.ToString();
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            Background = AlphaKeyBoardBgrd;
            BorderBrush = AlphaKeyBoardBgrd;

            WindowStartupLocation = WindowStartupLocation.Manual;
            Owner = Settings.WindowOwner;
            
            // Only the owner's size is used, not its position; e.g. an owner 1280 wide and a grid
            // 1000 wide gives Left 140.
            Left = (Owner.Width / 2) - (mGrid.Width / 2);
            Top = Owner.Height - mGrid.Height;

            // Rows and columns must exist before MakeButtons, which places each button with
            // Grid.SetRow and Grid.SetColumn.
            for (int i = 0; i < mRows; i++)
                mGrid.RowDefinitions.Add(new RowDefinition());

            for (int i = 0; i < mColumns; i++)
                mGrid.ColumnDefinitions.Add(new ColumnDefinition());

            MakeButtons();
        }

        /// <summary>
        /// Shared instance; created by Show, cleared in OnClosed.
        /// </summary>
        public static AlphaNumericKeyboard It { get; private set; }

        public static bool IsKeyboardVisible => It is not null && It.Visibility == Visibility.Visible;

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Without this, Show would reuse a closed window, and a closed WPF window cannot be
            // shown again.
            It = null;
        }

        private void MakeButtons()
        {
            // Four rows of 14 keys, read row by row with index = col + row × 14, so index 39 is
            // the first '.' of the third row and 54 is the first of the two trailing spaces.
            var text = "1234567890-=←▲qwertyuiop./◀▶asdfghjkl<>..▼↑zxcvbnm,~#:  ";

            for (int row = 0; row < mRows; row++)
            {
                for (int col = 0; col < mColumns; col++)
                {
                    var c = text[col + row * mColumns];
                    // Symbols get fixed names; every other character (digits and lower-case
                    // letters) builds "BtnAlphaKeyBrd" plus itself, which must be an EVNames
                    // member or Enum.Parse throws.
                    var name = c switch
                    {
                        '-' => EVNames.BtnAlphaKeyBrdMinus.ToString(),
                        '=' => EVNames.BtnAlphaKeyBrdEquals.ToString(),
                        '←' => EVNames.BtnAlphaKeyBrdBackSpace.ToString(),
                        '▲' => EVNames.BtnAlphaKeyBrdUp.ToString(),
                        '.' => EVNames.BtnAlphaKeyBrdDecimal.ToString(),
                        '/' => EVNames.BtnAlphaKeyBrdDivide.ToString(),
                        '◀' => EVNames.BtnAlphaKeyBrdLeft.ToString(),
                        '▶' => EVNames.BtnAlphaKeyBrdRight.ToString(),
                        '<' => EVNames.BtnAlphaKeyBrdLessThan.ToString(),
                        '>' => EVNames.BtnAlphaKeyBrdGreaterThan.ToString(),
                        '▼' => EVNames.BtnAlphaKeyBrdDown.ToString(),
                        '↑' => EVNames.BtnAlphaKeyBrdCaps.ToString(),
                        ',' => EVNames.BtnAlphaKeyBrdComma.ToString(),
                        '~' => EVNames.BtnAlphaKeyBrdEscape.ToString(),
                        '#' => EVNames.BtnAlphaKeyBrdHash.ToString(),
                        ':' => EVNames.BtnAlphaKeyBrdColon.ToString(),
                        ' ' => EVNames.BtnAlphaKeyBrdSpace.ToString(),
                        _ => ((EVNames)Enum.Parse(typeof(EVNames), "BtnAlphaKeyBrd" + c)).ToString(),
                    };
                    // Content holds the char itself, which the caps toggle relies on to find the
                    // keys it relabels.
                    var btn = new Button
                    {
                        Name = name,
                        Content = c
                    };

                    mGrid.Children.Add(btn);

                    Grid.SetRow(btn, row);
                    Grid.SetColumn(btn, col);

                    // Index 39 becomes the two-column enter key, still named from '.'; col += 1
                    // skips index 40, the second '.', so no button is made for that cell.
                    if (col + row * mColumns == 39)
                    {
                        btn.Content = "enter";
                        Grid.SetColumnSpan(btn, 2);
                        col += 1;
                    }
                    // Index 54 becomes a space bar spanning three columns; col += 1 skips the
                    // second space at index 55, which ends the row.
                    if (col + row * mColumns == 54)
                    {
                        Grid.SetColumnSpan(btn, 3);
                        col += 1;
                    }

                    btn.Click += (s, e) =>
                    {
                        // The label is read at click time, so after a caps toggle letters are
                        // typed in upper case.
                        var t = (s as Button).Content.ToString();

                        RoutedCommand cmd = null;

                        Key key = Key.None;

                        // Lower-casing only matters for "enter"; the arrows and symbols have no
                        // case.
                        switch (t.ToLower())
                        {
                            case "←": cmd = EditingCommands.Backspace; break;
                            case "▲": key = Key.Up; break;
                            case "◀": cmd = EditingCommands.MoveLeftByCharacter; break;
                            case "▶": cmd = EditingCommands.MoveRightByCharacter; break;
                            case "▼": key = Key.Down; break;
                            case "enter":
                                // Hides rather than closes, so the instance and its target survive
                                // for the next Show.
                                AlphaNumericKeyboard.It.Hide();
                                OnEnterClick?.Invoke();
                                return;
                            // Only buttons whose Content is a char are relabelled; "enter" is a
                            // string, and digits and symbols are unchanged by ToUpper and ToLower.
                            case "↑":
                                miCapital = !miCapital;
                                for (int i = 0; i < mGrid.Children.Count; i++)
                                {
                                    var uiChild = mGrid.Children[i] as Button;
                                    if (uiChild.Content is char a)
                                    {
                                        uiChild.Content = miCapital ? char.ToUpper(a) : char.ToLower(a);
                                    }
                                }
                                return;
                            default: break;
                        }

                        // From here the press goes to whichever target Show last set; with neither
                        // set, nothing happens.
                        var isTb = mEdit is not null;
                        var isPwdBox = mPwdBox is not null;

                        // Backspace and the left/right moves run as editing commands on the
                        // target; cmd is null for every other key, so this step does nothing then.
                        if (isTb)
                            cmd?.Execute(null, mEdit);
                        else if (isPwdBox)
                        {
                            if (cmd is not null)
                                cmd?.Execute(null, mPwdBox);
                        }


                        // Up and down are raised as PreviewKeyDown events carrying the real Key,
                        // so handlers listening for that event see them like a hardware arrow key.
                        if (key != Key.None)
                        {
                            if (isTb)
                                mEdit.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(mEdit), 0, key)
                                {
                                    RoutedEvent = Keyboard.PreviewKeyDownEvent,
                                });
                            else if (isPwdBox)
                                mPwdBox.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(mPwdBox), 0, key)
                                {
                                    RoutedEvent = Keyboard.PreviewKeyDownEvent,
                                });
                        }
                        else if (cmd == null)
                        {
                            // Any key that is neither a command nor an arrow is typed: its label
                            // is raised as a TextInput event, the route by which the box inserts
                            // typed text, and focus is returned to the box.
                            if (isTb)
                            {
                                mEdit.RaiseEvent(new TextCompositionEventArgs(InputManager.Current.PrimaryKeyboardDevice, new TextComposition(InputManager.Current, mEdit, ((Button)s).Content.ToString()))
                                {
                                    RoutedEvent = TextCompositionManager.TextInputEvent
                                });

                                mEdit.Focus();

                            }
                            else if (isPwdBox)
                            {
                                mPwdBox.RaiseEvent(new TextCompositionEventArgs(InputManager.Current.PrimaryKeyboardDevice, new TextComposition(InputManager.Current, mPwdBox, ((Button)s).Content.ToString()))
                                {
                                    RoutedEvent = TextCompositionManager.TextInputEvent
                                });

                                mPwdBox.Focus();
                            }
                        }
                    };

                }
            }
        }

        /// <summary>
        /// A null box is ignored without creating the window. With iShow false the target is still
        /// switched before hiding, and when iEnterPressed is true OnEnterClick fires after the show
        /// or hide.
        /// </summary>
        public static void Show(TextBox edit, bool iShow = true, bool iEnterPressed = false)
        {
            if (edit is null)
                return;

            if (It is null)
                It = new();

            It.mEdit = edit;
            It.mPwdBox = null;
            if (iShow)
            {
                It.Show();
                It.mEdit.Focus();

                MouseManager.CloseOnClickOutside(It);
                MouseManager.ResetTimer();
            }
            else
            {
                It.Hide();
            }

            if (iEnterPressed)
                OnEnterClick?.Invoke();
        }

        /// <summary>
        /// Same flow as the TextBox overload, with the PasswordBox as the target.
        /// </summary>
        public static void Show(PasswordBox edit, bool iShow = true, bool iEnterPressed = false)
        {
            if (edit is null)
                return;

            if (It is null)
                It = new();

            It.mPwdBox = edit;
            It.mEdit = null;
            if (iShow)
            {
                It.Show();
                It.mPwdBox.Focus();

                MouseManager.CloseOnClickOutside(It);
                MouseManager.ResetTimer();
            }
            else
            {
                It.Hide();
            }

            if (iEnterPressed)
                OnEnterClick?.Invoke();
        }

        /// <summary>
        /// For a TextBox the whole box is tested; a PasswordBox has no character rectangles, so
        /// focus and mouse capture state stand in for them.
        /// </summary>
        public bool IsInsideEditBox(Point pt)
        {
            // The point is tested against a rectangle anchored at 0,0, so it must be given in the
            // TextBox's own coordinates.
            if (mEdit is not null)
                return new Rect(0, 0, mEdit.ActualWidth, mEdit.ActualHeight).Contains(pt);
            else if (mPwdBox is not null)
                return mPwdBox.IsFocused && mPwdBox.IsMouseCaptureWithin && mPwdBox.IsKeyboardFocusWithin;
            else
                return false;
        }
    }
}
