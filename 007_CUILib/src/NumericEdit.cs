using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace CUILib
{
    /// <summary>
    /// Numeric text box that opens the numeric keypad on focus. Min and Max (NaN = no limit) are
    /// checked when focus leaves: an out-of-range value is reported and set to the nearer limit,
    /// unless the Tag starts with "NoAlertMsg" (the caller checks it). A Tag "NoAlertMsg;pfield;UInt"
    /// takes digits only.
    /// </summary>
    public class NumericEdit : TextBox
    {
        #region Fields
        /// <summary>
        /// Maximum digits allowed after the decimal point; also used when formatting Value into
        /// Text.
        /// </summary>
        public int Decimals = 3;
        public double Min = double.NaN;
        public double Max = double.NaN;

        private double mValue = 0;

        #endregion Fields

        #region Constructors

        public NumericEdit()
        {
            UpdateText();
        }//constructor

        public NumericEdit(double value)
        {
            Value = value;
            UpdateText();

            TextAlignment = TextAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;

            // Cut, copy and paste are blocked and the context menu removed, so text only arrives
            // through OnTextInput and its check.
            CommandManager.AddPreviewExecutedHandler(this, (o, e) => e.Handled = e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Paste);
            ContextMenu = null;
        }//constructor

        #endregion Constructors

        #region Properties

        public double Value
        {
            get => mValue;
            set
            {
                // Skips near-equal values so a text change does not rewrite the text it just
                // parsed, which would move the caret.
                if (mValue.EQ(value)) return;
                mValue = value;
                UpdateText();
            }//set
        }//Value

        #endregion Properties

        #region Methods

        /// <summary>
        /// Keys from the numeric keypad: '\b' deletes before the caret, 'c' clears the text.
        /// </summary>
        public void OnKeyDown(char c)
        {
            if (c == '\b') EditingCommands.Backspace.Execute(null, this);
            else if (c == 'c') Clear();
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            // Deferred so that GotFocus handlers that make the edit writable run first.
            Dispatcher.InvokeAsync(() => { if (!IsReadOnly && IsKeyboardFocused) NumericKeyboard.Show(this); });
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            // A press on the focused edit brings back a keypad closed by a click elsewhere.
            if (IsKeyboardFocused && !IsReadOnly && !NumericKeyboard.IsKeyboardVisible) NumericKeyboard.Show(this);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            if (NumericKeyboard.IsKeyboardVisible) NumericKeyboard.Show(this, false);
            if (!IsReadOnly && !Value.IsWithinRange(Min, Max) && !(Tag is string tag && tag.StartsWith("NoAlertMsg")))
            {
                Toast.Error(Min.IsNaN() ? EMsg.ValueMustbeLesserThanMax.X(Max)
                            : Max.IsNaN() ? EMsg.ValueMustbeGreaterThanMin.X(Min)
                            : EMsg.ValueMustBeBetweenMinAndMax.X(Min, Max));
                Value = Value < Min ? Min : Max;
            }
            base.OnLostFocus(e);
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            e.Handled = !IsValid(e.Text);
            base.OnTextInput(e);
        }//OnTextInput

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // Value follows the text before TextChanged handlers run; a lone "-" or blank text is a
            // partial entry and keeps the last value.
            if (double.TryParse(Text, out double value)) Value = value;

            if (CaretIndex == 0) CaretIndex = Text.Length;
            base.OnTextChanged(e);
        }//OnTextChanged

        private bool IsValid(string input)
        {
            string txt = Text;
            // Builds the text as it would look after typing: the selection is dropped and the
            // input goes in at the caret.
            txt = txt.Remove(SelectionStart, SelectionLength).Insert(SelectionStart, input);
            if ((Tag as string)?.EndsWith(";UInt") == true) return ulong.TryParse(txt, out _);
            if (txt == "-") return true;
            bool isDoubleEntered = double.TryParse(txt, out _);
            int index = txt.IndexOf(".");
            // With Decimals 3, "1.2345" has 5 characters from the dot onward, over the limit of 4,
            // and is refused.
            if (index != -1 && txt.Length - index > Decimals + 1) isDoubleEntered = false;
            return isDoubleEntered;
        }

        private void UpdateText() => Text = Value.ToS(Decimals);

        #endregion Methods
    }//class
}
