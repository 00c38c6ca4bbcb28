/*
 * A TextBox for an axis address that opens the address picker on a mouse press, hides it when
 * focus leaves, and accepts typed input only while the text stays a whole number from 1 to Range.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CUILib
{
    public class AxisAddressEdit : TextBox
    {
        public AxisAddressEdit()
        {
        }

        public AxisAddressEdit(double value)
        {
            Text = value.ToString();
        }

        public int Range { get; set; }

        public bool IsVirtualAxis { get; set; }

        public int AxisConnection { get; set; }

        public string AxisName { get; set; }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            // Show with iShow false hides the picker, unless the axis is virtual, in which case
            // Show returns at once.
            AxisAddressKeyboard.Show(this, Range, IsVirtualAxis, false);
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e) 
        {
            base.OnPreviewMouseDown(e);


            // A press while the picker is visible is left to the TextBox; otherwise the picker
            // opens and the press is marked handled.
            if (AxisAddressKeyboard.It is not null && AxisAddressKeyboard.It.Visibility == Visibility.Visible)
                return;
            AxisAddressKeyboard.Show(this, Range, IsVirtualAxis);

            e.Handled = true;
        }
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            var c = e.Text[0];
            // Input is refused once the text holds a space; a digit passes this test, and '.'
            // passes only once.
            var isInt = !Text.Contains(' ') && (char.IsDigit(c) || (c == '-' && Text.Length == 0) || (c == '.' && !Text.Contains(c)));

            if (isInt && c != '.')
            {
                // The text the box would hold, with the selection replaced by the typed text, must
                // parse and fall within 1..Range; e.g. with Range 16, typing "7" after "1" gives
                // 17 and is refused, while "6" gives 16 and is kept.
                isInt = isInt && int.TryParse(Text.Remove(SelectionStart, SelectionLength).Insert(SelectionStart, e.Text), out var i) && (i >= 1 && i <= Range);
            }

            // Handled input is not inserted by the base TextBox.
            e.Handled = !isInt;
            base.OnTextInput(e);
        }
    }
}
