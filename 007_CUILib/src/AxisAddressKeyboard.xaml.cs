/*
 * A pop-up window next to an AxisAddressEdit lists the addresses 1 to range as radio buttons and
 * records chosen addresses in the shared UsedAddresses list. Addresses already taken by another
 * axis on the same AxisConnection are left out, except the one the edit box already holds. Picking
 * an address writes it into the box and replaces that axis's entry in the list, and picking the
 * address already in the box clears it to "-1". If no address is left, the window hides instead of
 * showing an empty grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace CUILib
{
    public partial class AxisAddressKeyboard : Window
    {
        /// <summary>
        /// Set by Show before each build; the click handlers read It.mEdit at click time.
        /// </summary>
        public AxisAddressEdit mEdit;

        /// <summary>
        /// Entries are (axis name, axis connection, address); the click handler keeps at most one
        /// entry per axis name.
        /// </summary>
        public static List<Tuple<string, int, int>> UsedAddresses { get; set; } = [];

        public AxisAddressKeyboard()
        {
            InitializeComponent();
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            Topmost = true;
            Owner = Settings.WindowOwner;
            WindowStartupLocation = WindowStartupLocation.Manual;
        }

        public static AxisAddressKeyboard It { get; private set; }

        public static void Show(AxisAddressEdit edit, int range, bool iVirtualAxis, bool iShow = true)
        {
            // Virtual axes get no picker, and no window is created for them.
            if (edit is null || iVirtualAxis) return;

            if (It is null)
                It = new();
            It.mEdit = edit;
            if (iShow)
            {
                // The grid is rebuilt on every show, so used addresses are read afresh each time.
                It.mContent.Children.Clear();
                var p = edit.PointToScreen(new Point(0, 0));
                var maxh = It.Owner.Height;
                var h = 260;
                var w = 436;

                // Example: an edit at screen point (100, 700) with an owner 768 high gives Top
                // 508, since 700 + 260 passes 768; 100 − 436 is below 0, so Left becomes 100 plus
                // the edit's width, placing the window to its right.
                It.Top = p.Y + h > maxh ? (maxh - h) : p.Y;
                It.Left = (p.X - w < 0 ? p.X + It.mEdit.ActualWidth : p.X - w);

                It.Show();

                It.mEdit.Focus();
                It.mEdit.SelectAll();

                var cnt = 1;
                var uiGrid = new UniformGrid();
                // Eight per row; a range of 20 gives 3 rows for 20 buttons.
                if (range < 8)
                {
                    uiGrid.Columns = range;
                    uiGrid.Rows = 1;
                }
                else
                {
                    uiGrid.Columns = 8;
                    uiGrid.Rows = (range + 7) / 8;
                }

                // Builds the buttons eight at a time, up to and including range.
                while(cnt <= range)
                {
                    var txt = It.mEdit.Text;

                    var usedVals = UsedAddresses
                        .Where(x => x.Item2 == It.mEdit.AxisConnection)
                        .Select(t => t.Item3)
                        .ToList();

                    for (int i = cnt; i < Math.Min(cnt + 8, range + 1); i++)
                    {
                        // Skips an address used by another axis on this connection; the edit's
                        // text must parse as an integer here, since Convert.ToInt32 throws
                        // otherwise.
                        if (Convert.ToInt32(txt) != i && usedVals.Contains(i))
                            continue;

                        var radioBtn = new RadioButton()
                        {
                            Margin = new Thickness(4),
                            Content = i,
                            Width = 45,
                            Foreground = Brushes.White
                        };

                        radioBtn.IsChecked = txt == radioBtn.Content.ToString();

                        radioBtn.Click += (s,e)=>
                        {
                            var address = int.Parse(radioBtn.Content.ToString());
                            // A RadioButton is already checked by the time Click fires, so this is
                            // true for a normal click.
                            var isChecked = radioBtn.IsChecked.GetValueOrDefault();
                            var axisName = It.mEdit.AxisName;

                            // Clicking the address already in the box clears the box to "-1" and
                            // removes this axis's entry.
                            if (isChecked && It.mEdit.Text == radioBtn.Content.ToString())
                            {
                                radioBtn.IsChecked = false;
                                It.mEdit.Text = "-1";
                                UsedAddresses.RemoveAll(x => x.Item1 == axisName);
                            }
                            else
                            {
                                var axisConnection = It.mEdit.AxisConnection;
                                // Removing by axis name before adding keeps one entry per axis.
                                if (isChecked)
                                {
                                    UsedAddresses.RemoveAll(x => x.Item1 == axisName);
                                    UsedAddresses.Add(new Tuple<string, int, int>(axisName, axisConnection, address));
                                }
                                It.mEdit.Text = radioBtn.Content.ToString();
                            }
                        };

                        uiGrid.Children.Add(radioBtn);
                    }
                    cnt += 8;

                }

                // Every address was taken by another axis, so the window just shown is hidden
                // again.
                if (uiGrid.Children.Count == 0)
                    It.Hide();
                else
                    It.mContent.Children.Add(uiGrid);

            }
            else
            {
                It.Hide();
            }
        }
    }
}
