/*
 * Provides a numeric spin box and an on-screen calculator keypad that both edit a NumericEdit.
 * SpinControlTextBox keeps its Value dependency property and the NumericEdit from its template in
 * sync in both directions. Its plus and minus buttons step the value. NumericKeyboard is one
 * shared window exposed through It: Show attaches it to a NumericEdit and places it beside that
 * editor, and a later Show with iShow false commits any pending arithmetic and hides it. Digit
 * buttons feed text into the editor, while operator buttons run a two-operand calculation held in
 * mOldValue and mOperator that UpdateValue completes.
 */
using Flux.API;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using FontFamily = System.Windows.Media.FontFamily;

namespace CUILib
{
    public class SpinControlTextBox : System.Windows.Controls.Control
    {
        /// <summary>
        /// The coerce callback rejects a value rather than clamping it: a value outside the range
        /// is swapped for the value already held, so the change callback does not run.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ValueProperty =
            System.Windows.DependencyProperty.Register("Value", typeof(double), typeof(SpinControlTextBox), new System.Windows.PropertyMetadata(0.0, Value_PropChanged, Value_CoerceValue));

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Raised in the editor's TextChanged handler, after Value has been taken from the text.
        /// </summary>
        public event Action? ValueChanged;

        /// <summary>
        /// These limits are copied into the editor only in OnApplyTemplate; changing them later
        /// affects coercion here but not the editor.
        /// </summary>
        public double Max { get; set; } = double.NaN;
        public double Min { get; set; } = double.NaN;

        private NumericEdit mEdit;

        private bool IsWithinRange(double value) => value.IsWithinRange(Min, Max);

        private static object Value_CoerceValue(System.Windows.DependencyObject obj, object value)
        {
            var sc = obj as SpinControlTextBox;
            double val = (double)value;
            // A value that IsWithinRange rejects is replaced by the current Value, so the property
            // stays where it was.
            return sc!.IsWithinRange(val) ? val : sc.Value;
        }

        private static void Value_PropChanged(System.Windows.DependencyObject obj, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var sc = obj as SpinControlTextBox;
            // Pushes the coerced value into the editor; before the template is applied mEdit is
            // null, and OnApplyTemplate copies Value over instead.
            if (sc!.mEdit != null) sc.mEdit.Value = (double)e.NewValue;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must hold a NumericEdit named NumTxtBox and buttons named PlusBtn and
            // MinusBtn, or the casts or the later member accesses fail.
            mEdit = (NumericEdit)Template.FindName("NumTxtBox", this);
            mEdit.FontSize = UILib.Size15;
            mEdit.Min = Min;
            mEdit.Max = Max;
            mEdit.Value = Value;
            // Text edits flow back into Value, where coercion applies, and only then is
            // ValueChanged raised.
            mEdit.TextChanged += (s, e) => { Value = mEdit.Text.ToDouble(); ValueChanged?.Invoke(); };

            var btnPlus = (System.Windows.Controls.Button)Template.FindName("PlusBtn", this);
            // Each click moves Value by the shared step; a step that would leave the range is
            // dropped by coercion, so the button then has no effect.
            btnPlus.Click += (s, e) => { Value += UILib.IncrementalStepSize; };

            var btnMinus = (System.Windows.Controls.Button)Template.FindName("MinusBtn", this);
            btnMinus.Click += (s, e) => { Value -= UILib.IncrementalStepSize; };
        }

        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            // Enter inside the spin box commits pending keypad arithmetic and hides the keypad;
            // the second UpdateValue inside Show finds no operator left and does nothing.
            if (e.Key == System.Windows.Input.Key.Enter && NumericKeyboard.It != null && mEdit != null)
            {
                NumericKeyboard.It.UpdateValue();
                NumericKeyboard.Show(mEdit, false);
            }
        }
    }

    public partial class NumericKeyboard : System.Windows.Window
    {
        public static bool IsKeyboardVisible => It != null && It.Visibility == System.Windows.Visibility.Visible;
        /// <summary>
        /// Stays set while the window is hidden and is cleared only in OnClosed, so the next Show
        /// after a close builds a new window.
        /// </summary>
        public static NumericKeyboard? It { get; private set; } = null;

        /// <summary>
        /// True right after an operator is chosen, so the next digit replaces the editor's text
        /// instead of being appended to it.
        /// </summary>
        private bool mClearText = false;
        private NumericEdit mEdit;
        private double mOldValue;
        /// <summary>
        /// '0' means no pending operation; otherwise it holds the operator waiting for its second
        /// operand.
        /// </summary>
        private char mOperator;

        public NumericKeyboard()
        {
            InitializeComponent();
            Name = UILib.EVNames.NumericKeyboard.ToString();
            Style = ResUtils.GetResource("VulcanDialog") as System.Windows.Style;
            Background = UILib.KeyBoardBgrd;
            BorderBrush = UILib.KeyBoardBgrd;
            Topmost = true;
            WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
        }

        public static void Show(NumericEdit edit, bool iShow = true)
        {
            if (edit == null)
                return;

            if (It == null) It = new NumericKeyboard();
            It.mEdit = edit;

            if (iShow)
            {
                // A hidden editor still becomes the keypad's target but the keypad is not shown.
                if (!edit.IsVisible)
                    return;

                var owner = System.Windows.Window.GetWindow(It.mEdit);
                It.Owner = owner ?? Settings.WindowOwner;

                var ptParent = edit.PointToScreen(new(0, 0));
                var margin = 2 * It.mGrid.Margin.Left;
                var hParent = It.Owner.Height;
                var h = It.mGrid.Height + margin;
                var w = It.mGrid.Width + margin;

                // If the keypad would run past the owner's height below the editor, it moves up so
                // its bottom lines up with the editor's bottom: at Y 600 with the editor 30 high,
                // keypad height 300 and owner height 800, 900 exceeds 800 and top becomes 330. A
                // negative top is clamped to 0.
                double top = ptParent.Y + h > hParent ? (ptParent.Y - h) + It.mEdit.ActualHeight : ptParent.Y;
                It.Top = top < 0 ? 0 : top;
                // The keypad goes to the editor's left when it fits, otherwise to its right: at X
                // 100 with width 300 the left would be -200, so Left becomes 100 plus the editor's
                // width.
                It.Left = ptParent.X - w < 0 ? ptParent.X + It.mEdit.ActualWidth : ptParent.X - w;

                It.Show();
                // Calculator state is reset on each show, so an operation left over from an
                // earlier editor is not applied.
                It.mOperator = '0';
                It.mClearText = false;
                It.mOldValue = double.NaN;
                edit.Focus();
                edit.SelectAll();
                MouseManager.CloseOnClickOutside(It);
                MouseManager.ResetTimer();
            }
            else
            {
                // Hiding a keypad that is not visible returns early, so no leftover operator is
                // committed.
                if (It.Visibility != System.Windows.Visibility.Visible) return;
                It.UpdateValue();
                It.Hide();
            }
        }

        public bool IsInsideEditBox(Point pt)
        {
            // pt must be given in the editor's own coordinates, because the rectangle starts at
            // its origin.
            Rect rect = new Rect(0, 0, mEdit.ActualWidth, mEdit.ActualHeight);
            return rect.Contains(pt);
        }

        public void UpdateValue()
        {
            // Nothing is computed when no operator is pending, or when an operator was just chosen
            // and no second operand has been typed yet.
            if (mOperator != '0' && !mClearText)
                SetValue(ApplyOperator());
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            It = null;
        }

        private double ApplyOperator()
        {
            double val = mEdit.Value;
            // Folds the editor's value into mOldValue: with mOldValue 8, operator '/' and 2, the
            // result is 4. Dividing by zero gives 0.
            switch (mOperator)
            {
                case '+': mOldValue += val; break;
                case '-': mOldValue -= val; break;
                case '/':
                    if (val != 0) mOldValue /= val;
                    else mOldValue = 0;
                    break;
                case '*': mOldValue *= val; break;
            }
            // Clearing the operator makes a repeated UpdateValue do nothing.
            mOperator = '0';
            return mOldValue;
        }

        private void OnNumericBtnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            mEdit.Focus();
            // The button's content must be a single character, and that character picks the
            // action.
            char c = System.Convert.ToChar((sender as System.Windows.Controls.Button).Content);
            switch (c)
            {
                case '←': mEdit.OnKeyDown('\b'); break;
                case 'C': mEdit.OnKeyDown('c'); mOperator = '0'; break;
                case ' ':
                case '=':
                    var source = System.Windows.PresentationSource.FromVisual(mEdit);
                    if (source == null)
                        return;

                    // Pending arithmetic is committed before the synthetic Enter is raised, so
                    // Enter handlers see the final value.
                    UpdateValue();
                    mEdit.RaiseEvent(new System.Windows.Input.KeyEventArgs(Keyboard.PrimaryDevice, source, 0, System.Windows.Input.Key.Enter)
                    { RoutedEvent = Keyboard.PreviewKeyDownEvent });

                    Show(mEdit, false);
                    break;

                default:
                    string val = c.ToString();
                    // Right after an operator, the digit replaces the text. Otherwise it is raised
                    // as text input, so the editor inserts it at the caret like a typed key.
                    if (mClearText && double.TryParse(val, out double res))
                        SetValue(res);
                    else
                        mEdit.RaiseEvent(new System.Windows.Input.TextCompositionEventArgs(InputManager.Current.PrimaryKeyboardDevice,
                                               new System.Windows.Input.TextComposition(InputManager.Current, mEdit, val))
                        { RoutedEvent = TextCompositionManager.TextInputEvent });

                    mClearText = false;
                    SetCaretIndex();
                    break;
            }
        }

        private void OnOperatorBtnClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            string op = (sender as System.Windows.Controls.Button).Content.ToString();
            // Content longer than one character negates the current text and leaves any pending
            // operation untouched.
            if (op.Length > 1)
            {
                if (double.TryParse(mEdit.Text, out double val))
                    SetValue(-val);
            }
            else
            {
                // Chaining: after 5, '+', 3, pressing '*' turns the pending addition into 8 before
                // '*' is stored. If no operand followed the previous operator, only the operator
                // is replaced.
                if (mOperator == '0') mOldValue = mEdit.Text.ToDouble();
                else if (!mClearText) ApplyOperator();
                mOperator = System.Convert.ToChar(op);
                mClearText = true;
            }
        }

        private void SetCaretIndex()
        {
            // Moves the caret to the end only when it sits at the start, which is where it lands
            // after the text is replaced.
            if (mEdit.CaretIndex == 0)
                mEdit.CaretIndex = mEdit.Text.Length;
        }

        private void SetValue(double val)
        {
            mEdit.Value = val;
            SetCaretIndex();
        }
    }
}
