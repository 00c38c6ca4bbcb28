/*
 * A TextBox that holds a double in Value and keeps Text as that value rounded to Decimals places.
 * Each keystroke is checked against Min, Max and the decimal count before it is inserted. Accepted
 * text is parsed back into Value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LaserTableConfigurator
{
    public class NumericTextBox : TextBox
    {
        #region Fields
        /// <summary>
        /// Min and Max are NaN by default, meaning no bound on that side.
        /// </summary>
        public int Decimals = 3;
        public double Min = double.NaN;
        public double Max = double.NaN;

        private double mValue = 0;

        #endregion Fields

        #region Constructors

        public NumericTextBox()
        {
        }//constructor

        /// <summary>
        /// Only this constructor centres the text, blocks cut, copy and paste, and removes the
        /// context menu. The parameterless one does none of this.
        /// </summary>
        public NumericTextBox(double value)
        {
            Value = value;
            UpdateText();

            TextAlignment = TextAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;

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
                // Setting Text raises OnTextChanged, which sets Value again. The equality check
                // ends that round trip once the parsed text matches.
                if (mValue.EQ(value)) return;
                mValue = value;
                UpdateText();
            }//set
        }//Value

        #endregion Properties

        #region Methods

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            // Marking the event handled drops the typed characters. Base is still called either
            // way.
            e.Handled = !IsValid(e.Text);
            base.OnTextInput(e);
        }//OnTextInput

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // An empty box or a lone "-" cannot be parsed, so Value keeps its last number.
            if (!string.IsNullOrEmpty(Text) && Text != "-") Value = double.Parse(Text);

            // A caret left at position 0 is moved to the end of the text.
            if (CaretIndex == 0) CaretIndex = Text.Length;
        }//OnTextChanged


        /// <summary>
        /// Builds the text as it would read after the input replaces the selection. For example,
        /// selecting "5" in "1.5" and typing "7" checks "1.7".
        /// </summary>
        private bool IsValid(string input)
        {
            string txt = Text;
            if (!string.IsNullOrEmpty(SelectedText)) txt = Text.Remove(SelectionStart, SelectionLength);
            txt = txt.Insert(SelectionStart, input);
            if (txt == "-") return true;
            // More digits move a partial value away from zero, so only the bound on that side can
            // refuse it: with Min 100, "2" of "2000" is kept.
            bool isDoubleEntered = double.TryParse(txt, out double fValue) && (fValue < 0 ? fValue.IsWithinRange(Min, double.NaN) : fValue.IsWithinRange(double.NaN, Max));
            int index = txt.IndexOf(".");
            // Limits the characters after the point. With Decimals 3, "1.2345" has the point at
            // index 1 and a length of 6, and 6 - 1 = 5 > 4, so it is refused.
            if (index != -1 && txt.Length - index > Decimals + 1) isDoubleEntered = false;
            ToolTip = isDoubleEntered ? null : $"Enter a value between {Min} and {Max}";
            return isDoubleEntered;
        }

        private void UpdateText() => Text = Value.ToS(Decimals);

        #endregion Methods
    }//class
}
