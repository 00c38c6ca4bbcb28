/*
 * A small dialog for entering a block number (N) and a line number (L). Two numeric edits are
 * bound two-way to BlockNum and LineNum, with the window itself as DataContext, and start from the
 * constructor's arguments. OK sets DialogResult to true, and either button closes the window.
 * After loading, the window moves left by its width and up by half its height.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CUILib;

namespace Vulcan
{
    public class BlockSearchInputDlg : Window
    {
        OKCancel mOKCancel;
        /// <summary>
        /// Stored because SetMargin needs the border mode again after layout, to trim the
        /// horizontal shift.
        /// </summary>
        bool miSingleBorder;
        public BlockSearchInputDlg(int blockNo, int lineNum)
        {
            miSingleBorder = Experimental.IsSingleBorderActive;
            if (miSingleBorder)
                WindowStyle = WindowStyle.SingleBorderWindow;
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            WindowStartupLocation = WindowStartupLocation.Manual;
            Loaded += SetMargin;
            // Set before Init, so the values are in place when the bindings first read them. These
            // properties raise no change notification, so later assignments in code would not show
            // in the edits.
            LineNum = lineNum;
            BlockNum = blockNo;
            Init();
        }

        public int BlockNum { get; set; }
        public int LineNum { get; set; }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            Loaded -= SetMargin;
            if (mOKCancel != null)
                mOKCancel.Clicked -= CloseDlg;
        }

        /// <summary>
        /// On Cancel, DialogResult stays unset. Close then makes ShowDialog return false.
        /// </summary>
        void CloseDlg(bool iOK)
        {
            if (iOK)
                DialogResult = true;
            Close();
        }

        void Init()
        {
            var dp = new DockPanel();
            Content = dp;
            DataContext = this;

            var grid = new Grid { Margin = new(10) };
            NumericEdit AddNumericEdit(string prop, int row, int col)
            {
                var edit = new NumericEdit()
                {
                    FontSize = UILib.Size17,
                    Height = 35,
                    Width = 150,
                    Margin = new(5),
                    TextAlignment = TextAlignment.Left,
                };
                // PropertyChanged writes every keystroke to the property. The value is therefore
                // current when OK is pressed, even if the edit still has focus.
                edit.SetBinding(TextBox.TextProperty, new Binding(prop)
                { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                grid.Children.Add(edit);
                Grid.SetRow(edit, row);
                Grid.SetColumn(edit, col);
                return edit;
            }
            void AddTextBlock(string txt, int row)
            {
                var nTB = new TextBlock()
                {
                    FontSize = UILib.Size19,
                    Height = 35,
                    TextAlignment = TextAlignment.Right,
                    Text = txt,
                    FontFamily = UILib.BigFont,
                    Width = 40,
                    Padding = new(0, 7, 7, 0)
                };
                grid.Children.Add(nTB);
                Grid.SetRow(nTB, row);
            }

            // Builds three rows and two auto-sized columns (added for i = 0 and 1). The labels go
            // in column 0 and the edits in column 1.
            for (var i = 0; i < 3; i++)
            {
                grid.RowDefinitions.Add(new());

                if (i != 2)
                    grid.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
            }
            // AddTextBlock sets no column, so the labels fall into the default column 0.
            AddTextBlock("N", 0);
            AddTextBlock("L", 1);

            var nE = AddNumericEdit("BlockNum", 0, 1);
            var lE = AddNumericEdit("LineNum", 1, 1);
            
            mOKCancel = new OKCancel();
            mOKCancel.Clicked += CloseDlg;
            dp.Children.Add(mOKCancel);
            // The buttons dock to the bottom. The grid is added last, so it fills the space above
            // them.
            DockPanel.SetDock(mOKCancel, Dock.Bottom);
            dp.Children.Add(grid);
        }
        /// <summary>
        /// Example: a single-border window 300 wide and 120 high moves 290 left and 60 up. Without
        /// single border it moves the full 300 left.
        /// </summary>
        void SetMargin(object sender, RoutedEventArgs e)
        {
            Left -= (ActualWidth - (miSingleBorder ? 10 : 0));
            Top -= ActualHeight / 2;
        }
    }
}
