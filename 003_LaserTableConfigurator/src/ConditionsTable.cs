/*
 * Builds a grid that shows several data records side by side: column 0 holds bold row headers, row
 * 0 holds each record's name, and each further row holds one field as an editable control.
 * BuildTable creates all rows first from the first record's field list. It then adds one column
 * per record and sets each cell's read-only state from the field's level or from the table flag.
 * Edits from any cell are passed on through ValueChanged with a page:record:field key. A Boolean
 * field in the first record whose name starts with "corner" shows or hides the other corner rows,
 * and AddSeparators draws grid lines once the layout is complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Text.RegularExpressions;

namespace LaserTableConfigurator
{
    internal class ConditionsTable : Grid
    {
        /// <summary>
        /// One entry per data column, in display order; the first entry's fields set the row
        /// headers and the row count.
        /// </summary>
        public readonly List<TableData> TableData;
        private int mPageId;
        private bool mReadOnly;

        public ConditionsTable(int pageId, List<TableData> tableDatas, bool iReadOnly = false)
        {
            // Gives the table its own focus scope, so logical focus among its cell controls is
            // tracked separately from the enclosing window's.
            FocusManager.SetIsFocusScope(this, true);
            TableData = tableDatas;
            mPageId = pageId;
            mReadOnly = iReadOnly;
            BuildTable();
            Margin = new Thickness(-2.0);
            Background = Brushes.LightGray;
        }

        private void AddCell(string str, int row, int col) {
            AddCell(new TextBlock() { Text = str, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2) }, row, col);
        }
        private void AddCell(UIElement elem, int row, int col) {
            SetColumn(elem, col);
            SetRow(elem, row);
            Children.Add(elem);
        }
        private void AddColumn() => ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(100, GridUnitType.Pixel) });
        /// <summary>
        /// Every data row is 30 px high; showCornerRows restores this same height when it unhides a
        /// row.
        /// </summary>
        private void AddRow() => RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30, GridUnitType.Pixel) });
        /// <summary>
        /// Headers always go in column 0, which is sized Auto, so its width follows the longest
        /// header text.
        /// </summary>
        private void AddRowHeader(string str, int row) {
            Border border = new Border() { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
            border.Child = new TextBlock() { Text = str + " ", HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Center,
                FontWeight = FontWeights.Bold, TextAlignment = TextAlignment.Right, Margin = new Thickness(2) };
            SetColumn(border, 0);
            SetRow(border, row);
            Children.Add(border);
        }

        /// <summary>
        /// Draws 1 px gray lines: one on the right edge of each column spanning all rows, and one
        /// on the bottom edge of each row spanning all columns. It reads the current counts, so it
        /// must run after every row and column exists.
        /// </summary>
        private void AddSeparators() {
            var cols = ColumnDefinitions.Count;
            var rows = RowDefinitions.Count;
            for (int i = 0; i < cols; ++i) {
                var rect = new Rectangle() { Width = 1, HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    SnapsToDevicePixels = true, Fill = Brushes.Gray
                };
                SetColumn(rect, i);
                SetRow(rect, 0);
                SetRowSpan(rect, rows);
                Children.Add(rect);
            }
            for (int i = 0; i < rows; ++i) {
                var rect = new Rectangle() { Height = 1, HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Bottom,
                    SnapsToDevicePixels = true, Fill = Brushes.Gray
                };
                SetColumn(rect, 0);
                SetRow(rect, i);
                SetColumnSpan(rect, cols);
                Children.Add(rect);
            }
        }
        private void BuildTable() {
            ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            // Row headers come from the first record only; an empty list makes First throw before
            // anything is built.
            List<Field> fields = TableData.First().S.Fields;
            List<int> rowIds = new List<int>();
            CheckBox cornerEnable = null;
            // Sets every recorded corner row to 30 px when the corner checkbox is checked and to 0
            // px otherwise; it does nothing until a corner checkbox has been found.
            RoutedEventHandler showCornerRows = delegate {
                if (cornerEnable == null)
                    return;
                foreach (var idx in rowIds) {
                    // rowIds hold field indexes and row 0 is the name row, so field j sits in grid
                    // row j + 1.
                    RowDefinitions[idx + 1].Height = new GridLength(cornerEnable.IsChecked.GetValueOrDefault() ? 30 : 0);
                }
            };

            // One row for the names plus one per field, e.g. 5 fields give 6 rows.
            for (int i = 0; i <= fields.Count; ++i) AddRow();
            int r = 0;
            AddRowHeader("Name", r++);
            foreach (Field f in fields)
            {
                AddRowHeader(f.F.DisplayName, r++);
            }
            for (int i = 0; i < TableData.Count; ++i) {
                TableData d = TableData[i];
                AddColumn();
                r = 0;
                // Each column reads its own record's fields, with Values indexed in step with
                // them, but its cells still land in the rows labelled by the first record.
                fields = d.S.Fields;
                // Only the part after the last dot is shown, e.g. "A.B.Cut" becomes "Cut".
                AddCell(d.S.Name.Split('.').Last(), r++, i + 1);
                for (int j = 0; j < fields.Count; ++j)
                {
                    Field f = fields[j];
                    // A negative address marks a field with no stored value, which is shown as
                    // "-".
                    string val = (f.PFieldAddr < 0) ? "-" : d.Values[j].ToString();
                    FieldTyp fieldType = f.F;
                    string fLev = fieldType.Level.ToString();
                    bool isLevEnabled = !String.IsNullOrWhiteSpace(fLev);
                    bool levelLocked = true;
                    if (isLevEnabled) {
                        // Only the trailing digits of each level string are compared. For example,
                        // against a current level ending in 2, a field level ending in 2 or lower
                        // is editable while one ending in 3 is locked. A string with no trailing
                        // digits counts as 0.
                        string pattern = @"\d+$";
                        Match m1 = Regex.Match(LaserDBData.LaserDBLevel, pattern);
                        Match m2 = Regex.Match(fLev, pattern);
                        int levV1 = -1, levV2 = -1;
                        levV1 = m1.Success ? Convert.ToInt32(m1.Value) : 0;
                        levV2 = m2.Success ? Convert.ToInt32(m2.Value) : 0;
                        if (levV2 <= levV1) levelLocked = false;
                    }
                    // Fields without a level take the table's read-only flag.
                    bool readOnly = isLevEnabled ? levelLocked : mReadOnly;
                    UIElem elem = new UIElem(fieldType.Type, val, readOnly);
                    // The key joins page id, record id and field type id, e.g. "3:12:7"; the
                    // record and field type are captured separately for each cell.
                    elem.ValueChanged += (val) => ValueChanged?.Invoke($"{mPageId}:{d.S.Id}:{fieldType.Id}", val);
                    var frameElem = elem.Element;
                    // Corner fields are checked only in the first column; rows are shared by all
                    // columns, so hiding a row hides it for every record.
                    if (i == 0 && fieldType.DisplayName.ToLower().StartsWith("corner")) {
                        if (fieldType.Type == EFieldType.Boolean) {
                            cornerEnable = frameElem as CheckBox;
                            cornerEnable.Click += showCornerRows;
                        } else rowIds.Add(j);
                    }
                    if (isLevEnabled) frameElem.ToolTip = new ToolTip() { Content = fLev };
                    AddCell(frameElem, r++, i+1);
                    // Min and Max are copied only to numeric text boxes; other kinds of control
                    // get no range.
                    NumericTextBox t = frameElem as NumericTextBox;
                    if (t != null) {
                        t.Min = fieldType.Min;
                        t.Max = fieldType.Max;
                    }
                }
            }
            // Applies the checkbox's initial state once the whole table exists, so corner rows
            // start hidden when it is unchecked.
            showCornerRows(this, null);
            // Added last so the lines are placed above the cell controls.
            AddSeparators();
        }

        public event Action<string, float> ValueChanged;
    }
}
