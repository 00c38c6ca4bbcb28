/*
 * Shows a modal dialog, centred on its owner, with a caption and one stacked button for each
 * option, and returns the zero-based index of the button the mouse was released on. Ask builds the
 * dialog and blocks in ShowDialog. SetResult fills Result from the button's Tag and closes the
 * window, and Ask then returns Result.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Vulcan
{
    internal class ExitDialog : Window
    {
        /// <summary>
        /// Stays -1 when the window is closed without pressing a button, so Ask then returns -1.
        /// </summary>
        public int Result { get; private set; } = -1;
        private System.Collections.Generic.List<Button> mBtns = new System.Collections.Generic.List<Button>();

        public ExitDialog( string caption, string[] options, Window owner )
        {
            if (CUILib.Experimental.IsSingleBorderActive)
            {
                this.WindowStyle = WindowStyle.None;
            }

            this.Owner = owner;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Style = CUILib.ResUtils.GetResource("VulcanDialog") as Style;
            this.Topmost = true;

            // The first 60-unit row holds the caption and each option adds one more row, so two
            // options give a height of 180.
            Canvas panel = new Canvas
            {
                Width = 440,
                Height = 60.0 * (options.Length + 1),
            };

            var lbl = new Label()
            {
                Content = caption,
                Style = CUILib.ResUtils.GetResource("DlgCaptionLabel") as Style
            };
            panel.Children.Add(lbl);

            var top = 60.0;
            for ( int i = 0 ; i < options.Length ; i++ )
            {
                // Each button's top margin places it on its own row, starting at 60 and growing by
                // 60, so the third option sits at 180. The Tag holds the index that SetResult
                // reads back.
                var btn = new Button()
                {
                    MinWidth = 400,
                    MinHeight = 40,
                    Margin = new Thickness(20, top, 20, 0),
                    FontSize = CUILib.UILib.Size24,
                    Content = options[i],
                    Style = CUILib.ResUtils.GetResource("RoundedBtnStyle") as Style,
                    Tag = i,
                };
                btn.PreviewMouseUp += SetResult;
                mBtns.Add(btn);
                panel.Children.Add(btn);
                top += 60;
            }

            Content = panel;
        }

        override protected void OnClosed( EventArgs e )
        {
            base.OnClosed(e);
            // Detaches the handler from every button once the window has closed.
            mBtns?.ForEach(a => a.PreviewMouseUp -= SetResult);
        }

        static public int Ask( string caption, string[] options, Window owner )
        {
            var ex = new ExitDialog(caption, options, owner);
            ex.ShowDialog();
            return ex.Result;
        }

        //set response
        void SetResult( object sender, RoutedEventArgs e )
        {
            Result = System.Convert.ToInt32((sender as Button).Tag);
            this.Close();
        }
    }
}
