/*
 * Runs a small numeric entry dialog that stays on top. The caller sets WndTitle, InputValue,
 * MinValue and MaxValue before showing it, and OnLoaded copies them into the title, range label
 * and text box. Keypad buttons and the keyboard edit the text; Enter or "=" parse it into
 * InputValue and close with DialogResult true, and Escape closes with false. The window drags with
 * the left button and is pulled back inside the main window's size on release.
 */
using Flux.API;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace CUILib
{
    /// <summary>
    /// Interaction logic for InputGCmdWindow.xaml
    /// </summary>
    public partial class InputGCmdWindow : Window
    {
        public string WndTitle { get; set; }
        public double InputValue { get; set; }
        public double MinValue { get; set; }
        public double MaxValue { get; set; }

        /// <summary>
        /// Matches any character other than a digit, '.' or '-'; OnTextInput uses it to reject
        /// typed text such as "a" while "5" passes.
        /// </summary>
        private Regex mRegex = new Regex("[^0-9.-]+");

        public InputGCmdWindow()
        {
            InitializeComponent();

            Background = UILib.KeyBoardBgrd;
            BorderBrush = UILib.KeyBoardBgrd;
            Topmost = true;
            Loaded += OnLoaded;
            PreviewKeyDown += OnPreviewKeyDown;
            MouseUp += OnWndMouseUp;
            MouseDown += OnWndMouseDown;
        }

        /// <summary>
        /// Detaches the handlers hooked up in the constructor.
        /// </summary>
        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            Loaded -= OnLoaded;
            PreviewKeyDown -= OnPreviewKeyDown;
            MouseUp -= OnWndMouseUp;
            MouseDown -= OnWndMouseDown;
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool isOK = (e.Key == Key.Enter);

            if (isOK || (e.Key == Key.Escape))
            {
                if (isOK)
                    InputValue = LangUtils.IsBlank(mTxtPrompt.Text) ? 0.0 : mTxtPrompt.Text.ToDouble();

                DialogResult = isOK;
                Close();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            mTitle.Text = WndTitle;
            mMinMax.Text = $"Min: {MinValue} Max: {MaxValue}";
            // The keypad appends digits after this text, so a preset 0 followed by 5 reads "05",
            // which parses as 5.
            mTxtPrompt.Text = InputValue.ToString();
            SetCaretIndex();
            mTxtPrompt.Focus();
        }

        private void OnWndMouseUp(object sender, MouseButtonEventArgs e)
        {
            Window parent = Application.Current.MainWindow;  // the parent is the main window
            Window wnd = sender as Window;
            // Clamps against the main window's size with 0 as origin: a 300-wide dialog in a
            // 1024-wide main window keeps Left between 0 and 724.
            double maxleft = parent.Width - wnd.ActualWidth;
            double maxtop = parent.Height - wnd.ActualHeight;

            if (wnd.Left > maxleft) wnd.Left = maxleft;
            else if (wnd.Left < 0.0) wnd.Left = 0.0;

            if (wnd.Top > maxtop) wnd.Top = maxtop;
            else if (wnd.Top < 0.0) wnd.Top = 0.0;
        }

        private void OnWndMouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held, so other buttons are ignored.
            if (e.LeftButton != MouseButtonState.Pressed) return;

            Window wnd = sender as Window;
            wnd.DragMove();
        }

        private void OnNumericBtnClick(object sender, RoutedEventArgs e)
        {
            mTxtPrompt.Focus();
            string t = Convert.ToString((sender as Button).Content);

            switch (t)
            {
                case "←":
                    {
                        string s = mTxtPrompt.Text;
                        int len = mTxtPrompt.Text.Length;
                        // Drops the last character and puts the caret at the end: "12.5" becomes
                        // "12." with the caret at 3.
                        int i = Math.Max(0, len - 1);
                        if (len == 0) return;
                        mTxtPrompt.Text = s.Remove(len - 1, 1);
                        mTxtPrompt.CaretIndex = i;
                    }
                    break;

                case "C":
                    // Returns without touching the caret.
                    mTxtPrompt.Text = "";
                    return;

                case "+/-":
                    // The sign follows the text, so a typed or default minus is removed, not doubled.
                    mTxtPrompt.Text = mTxtPrompt.Text.StartsWith('-') ? mTxtPrompt.Text.TrimStart('-') : "-" + mTxtPrompt.Text;
                    SetCaretIndex();
                    break;

                case "=":
                    bool ok = double.TryParse(mTxtPrompt.Text, out double g);
                    // Same result as Enter: blank or unparsable text gives 0.
                    InputValue = LangUtils.IsBlank(mTxtPrompt.Text) || !ok ? 0.0 : g;
                    DialogResult = true;
                    Close();
                    break;

                default:
                    // Digits and '.' are appended at the end whatever the caret position.
                    mTxtPrompt.Text += t;
                    SetCaretIndex();
                    break;
            }
        }

        private void OnTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = mRegex.IsMatch(e.Text);
        }

        /// <summary>
        /// Moves the caret to the end only when it sits at the start, leaving any other position
        /// alone.
        /// </summary>
        private void SetCaretIndex()
        {
            if (mTxtPrompt.CaretIndex == 0)
                mTxtPrompt.CaretIndex = mTxtPrompt.Text.Length;
        }
    }
}
