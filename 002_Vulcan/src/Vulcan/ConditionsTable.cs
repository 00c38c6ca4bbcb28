/*
 * Builds a WPF grid with one column per TableData entry and one row per field. Column 0 holds bold
 * field names, and each cell gets an editor chosen by the field type. Each editor is tagged with
 * page id, table id and field id, and user edits are reported through ValueChanged as that tag
 * plus a float. BuildTable runs once from the constructor: it sizes the rows, writes the headers,
 * fills the cells, applies corner-row visibility, and draws separators last. Detach removes the
 * handlers that MakeControl attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Flux.API;
using CUILib;
using Box = System.Windows.Shapes.Rectangle;
using LaserTableConfigurator;

using PelbeRex;

namespace Vulcan
{
    class ConditionsTable : Grid
    {
        /// <summary>
        /// Every editor that MakeControl wires up, kept so Detach can unsubscribe the same
        /// handlers; read-only TextBlocks never get handlers and are not added.
        /// </summary>
        List<FrameworkElement> mHandlers = [];
        public readonly List<TableData> TableData;
        /// <summary>
        /// Raised with the cell tag "pageId:tableId:fieldId" and the new value: checkboxes send 1
        /// or 0, combo boxes the selected index, numeric edits the parsed number.
        /// </summary>
        public event System.Action<string, float> ValueChanged;
        private int mPageId;

        /// <summary>
        /// Builds nothing and leaves TableData null.
        /// </summary>
        public ConditionsTable() {}
        /// <summary>
        /// tableDatas needs at least one entry, because BuildTable takes the row headers from the
        /// first one via First(), which throws on an empty list.
        /// </summary>
        public ConditionsTable(int pageId, List<TableData> tableDatas, string tableName = "") {
            TableData = tableDatas;
            
            mPageId = pageId;
            Background = UILib.CtrlsPageBgrd;
            BuildTable(tableName);
            Margin = new Thickness(-2);
        }

        /// <summary>
        /// Unsubscribes the handlers that MakeControl attached to each recorded editor, so the
        /// caller can release the table.
        /// </summary>
        public void Detach() {
            mHandlers.ForEach(a => {
                if(a is CheckBox chkbox)
                    chkbox.Click -= OnChkboxClick;
                if(a is ComboBox cbox)
                    cbox.SelectionChanged -= OnCboxSelectionChanged;
                if(a is NumericEdit numEdit) {
                    numEdit.LostFocus -= OnNumericEditLostFocus;
                    numEdit.TextChanged -= OnNumericEditTxtChanged;
                }                
            });
        }

        /// <summary>
        /// Returns a TextBlock when read-only, a wired editor for the known field types, or null
        /// for any other type. Only wired editors are recorded in mHandlers.
        /// </summary>
        public FrameworkElement MakeControl(EFieldType type, string value, string tag, bool asReadonly) {
            FrameworkElement ret = null;
            // "-" is the value BuildTable gives fields without an address, so such cells are plain
            // text whatever their type.
            if(asReadonly || value == "-")
                return new TextBlock() { Text = value, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2) };
            
            switch(type) {
                case EFieldType.Boolean:
                    var checkBox = new CheckBox() { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Tag = tag }; 
                    // The stored value is an integer string: "0" gives unchecked, and any other
                    // integer such as "1" gives checked.
                    checkBox.IsChecked = Convert.ToBoolean(int.Parse(value));
                    ret = checkBox;
                    checkBox.Click += OnChkboxClick;
                    break;

                case EFieldType.Integer:
                case EFieldType.Float:
                    // Integer and Float fields share one numeric editor; range limits are set
                    // later by BuildTable.
                    double val = double.Parse(value);
                    var numEditTxt = new NumericEdit(val) { HorizontalAlignment = HorizontalAlignment.Stretch, FontSize = 17, Tag = tag, Background = Brushes.Transparent, BorderThickness = new Thickness(0) };
                    ret = numEditTxt;
                    numEditTxt.TextChanged += OnNumericEditTxtChanged;
                    numEditTxt.LostFocus += OnNumericEditLostFocus;
                    break;

                case EFieldType.ContourTypes:
                case EFieldType.GasTypes:
                case EFieldType.PowerControlMethods:
                    var cBox = new ComboBox() { FontSize = 17, Tag = tag };
                    IEnumerable<string> itemSource = null;
                    ret = cBox;
                    // The two description-based lists skip the first field that GetFields returns
                    // and show each remaining field's DescriptionAttribute text. Gas types show
                    // the raw enum names.
                    if(type == EFieldType.PowerControlMethods)
                        itemSource = typeof(EPowerControlMethods).GetFields().Skip(1).Select(f => ((System.ComponentModel.DescriptionAttribute)f.GetCustomAttribute(typeof(System.ComponentModel.DescriptionAttribute))).Description.X());
                    else if(type == EFieldType.GasTypes)
                        itemSource = System.Enum.GetNames(typeof(EGasTypes)).Select(x => x.X());
                    else
                        itemSource = typeof(EContourTypes).GetFields().Skip(1).Select(f => ((System.ComponentModel.DescriptionAttribute)f.GetCustomAttribute(typeof(System.ComponentModel.DescriptionAttribute))).Description.X());
                    cBox.ItemsSource = itemSource;
                    // The stored value is used as a list position, so it matches only when the
                    // item order follows the stored numbering; for example, "2" selects the third
                    // item.
                    cBox.SelectedIndex = int.Parse(value);

                    cBox.SelectionChanged += OnCboxSelectionChanged;
                    break;

                default:
                    return null;
            }
            mHandlers.Add(ret);
            return ret;
        }

        void OnCboxSelectionChanged(object sender, SelectionChangedEventArgs e) {
            var cbox = sender as ComboBox;
            // The selected index, not the item text, is what listeners receive.
            ValueChanged?.Invoke(cbox.Tag.ToString(), cbox.SelectedIndex);
        }

        void OnChkboxClick(object sender, RoutedEventArgs e) {
            var chkbox = sender as CheckBox;
            // IsChecked is cast directly, assuming a two-state checkbox.
            ValueChanged?.Invoke(chkbox.Tag.ToString(), (bool)chkbox.IsChecked ? 1 : 0);
        }

        void OnNumericEditLostFocus(object sender, RoutedEventArgs e) {
            var numericEdit = sender as NumericEdit;
            
            numericEdit.Background = Brushes.Transparent;
            // Marking the event handled stops LostFocus from bubbling to parent elements.
            e.Handled = true;
        }

        void OnNumericEditTxtChanged(object sender, TextChangedEventArgs e) {
            var numericEdit = sender as NumericEdit;
            var txt = numericEdit.Text;
            // Partial input is ignored: empty text and a lone minus typed before a negative
            // number. Every other parsable edit is reported on each keystroke, not only when focus
            // leaves.
            if(string.IsNullOrEmpty(txt) || txt == "-" || !float.TryParse(txt, out float value))
                return;
            ValueChanged?.Invoke(numericEdit.Tag.ToString(), value);
        }

        List<int> rowIds;  // sajnos WPF-es gridben nincs elrejtés, csak 0 méret a row-nak, vagy szülő-gyerek viszony
        /// <summary>
        /// The first column's Boolean "corner…" checkbox; its state shows or collapses the grid
        /// rows listed in rowIds.
        /// </summary>
        CheckBox cornerEnable;

        void AddCell(string str, int row, int col) => AddCell(
            new TextBlock() { Text = str, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(20, 0, 20, 0) }, row, col);

        void AddCell(UIElement elem, int row, int col) {
            // Combo box borders are removed in every theme except that one.
            if(Settings.ThemeType != DisplaySettings.EThemeType.OBVIBEX && elem is ComboBox)
                (elem as ComboBox).BorderThickness = new Thickness(0);
            SetColumn(elem, col);
            SetRow(elem, row);
            Children.Add(elem);
        }

        void AddColumn() { ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto }); }
        
        void AddRow() { RowDefinitions.Add(new RowDefinition() { Height = new GridLength(40) }); }

        void AddRowHeader(string str, int row) {
            var box = new System.Windows.Controls.Border() { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch }; 
            box.Child = new TextBlock() { Text = str + " ", HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Center,
                                          FontWeight = FontWeights.Bold, TextAlignment = TextAlignment.Right, Margin = new Thickness(2) };
            SetColumn(box, 0);
            SetRow(box, row);
            Children.Add(box);
        }

        /// <summary>
        /// Draws a 1-pixel gray line on the right edge of each column spanning all rows, and one on
        /// the bottom edge of each row spanning all columns. It reads the current counts, so it
        /// must run after every row and column exists.
        /// </summary>
        void AddSeparators() {
            int cols = ColumnDefinitions.Count, rows = RowDefinitions.Count;

            for(int col = 0; col < cols; ++col) {
                var box = new Box() { Width = 1, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Stretch, Fill = Brushes.Gray, SnapsToDevicePixels = true };
                SetColumn(box, col);
                SetRow(box, 0);
                SetRowSpan(box, rows);
                Children.Add(box);
            }
            for(int row = 0; row < rows; ++row) {
                var box = new Box() { Height = 1, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Bottom, Fill = Brushes.Gray, SnapsToDevicePixels = true };
                SetColumn(box, 0);
                SetRow(box, row);
                SetColumnSpan(box, cols);
                Children.Add(box);
            }
        }

        void BuildTable(string tableName = "") {
            ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            // Row headers come from the first entry only; other entries must list the same fields
            // in the same order, since their cells are placed by position.
            var fields = TableData.First().S.Fields;
            rowIds = [];
            cornerEnable = null;

            bool isLossless = PelbeRex.MLib.PLCOptions.LaserCutHeadType == PelbeRex.PLCOptions.ELaserCutHeadType.TrumpfKL59;
            int fieldCount = fields.Count;
            // In lossless mode, each of "Img Ratio" and "BMI No." that is present takes one row
            // away. Example: with 10 fields and both present, fieldIt is 8, so 9 rows are created,
            // the header row plus 8 visible fields.
            int fieldIt = fields.FirstOrDefault(x => x.F.DisplayName == "Img Ratio") != null & isLossless ? fieldCount - 1 : fieldCount;
            fieldIt = fields.FirstOrDefault(x => x.F.DisplayName == "BMI No.") != null & isLossless ? fieldIt - 1 : fieldIt;
            for(int row = 0; row <= fieldIt; ++row) {  // +1 is van, ezért a <= is kell
                AddRow();
            }
            int rowIt = 0;
            // Row 0 of column 0 heads the name row; field headers start at row 1.
            AddRowHeader(ELaserMsg.Name.X(), rowIt++);
            string str, unit;
            foreach(var field in fields) {
                string displayName = field.F.DisplayName;
                // These two fields are hidden in lossless mode; their values are recorded in the
                // cell loop below instead.
                if(displayName is "Img Ratio" or "BMI No." && isLossless)
                    continue;
                str = displayName.X();
                unit = field.F.Units;

                // The special cutting table reuses three fields under other meanings, so their
                // labels and units are replaced.
                if(tableName == "Cutting.Special") {
                    switch(displayName) {
                        case "Kerf Width": 
                            str = $"Ramp down distance"; break;
                        case "DCA": 
                            str = $"Socket distance"; unit = "mm"; break;
                        case "Power": 
                            str = $"Ramp up distance"; unit = "mm"; break;
                    }
                }
                // Units are appended only when they carry information, e.g. "Power (W)"; "--"
                // counts as no unit.
                if(!string.IsNullOrWhiteSpace(unit) && unit != "--")
                    str += $" ({unit})";
                AddRowHeader(str, rowIt++);
            }
            int colIt;
            bool isCorner;
            for(int tblIt = 0 ; tblIt < TableData.Count ; ++tblIt) {
                AddColumn();
                rowIt = 0;
                var gRow = TableData[tblIt];
                fields = gRow.S.Fields;
                var strs = gRow.S.Name.Split('.');
                var lastStr = strs.Last();
                // The column title is the last dot-separated part of the entry name. It is
                // translated unless the name starts with "DCA".
                AddCell(strs[0] == "DCA" ? lastStr : lastStr.X() , rowIt++, tblIt + 1);

                for(colIt = 0; colIt < fields.Count; ++colIt) {
                    var field = fields[colIt];
                    var fieldTyp = field.F;
                    // A negative field address means the field has no value, which MakeControl
                    // shows as read-only "-".
                    string prop = field.PFieldAddr < 0 ? "-" : gRow.Values[colIt].ToString();
                    
                    if(isLossless) {
                        if(fieldTyp.DisplayName == "Img Ratio") {
                            // Only the first entry seen for a page is stored, so later columns and
                            // rebuilds do not overwrite it. An unparsable value falls back to the
                            // default named here.
                            if(LaserDBBook.FocusDiameters.ContainsKey(mPageId))
                                continue;
                            if(Enum.TryParse(typeof(EFocusDiameters), prop, out var enumObj))
                                LaserDBBook.FocusDiameters.Add(mPageId, (EFocusDiameters)enumObj);
                            else
                                LaserDBBook.FocusDiameters.Add(mPageId, EFocusDiameters.OneHundredAndFifty);
                            continue;
                        }
                        if(fieldTyp.DisplayName == "BMI No.") {
                            if(LaserDBBook.Varimodes.ContainsKey(mPageId))
                                continue;
                            if(Enum.TryParse(typeof(EVarimode), prop, out var enumObj))
                                LaserDBBook.Varimodes.Add(mPageId, (EVarimode)enumObj);
                            else
                                LaserDBBook.Varimodes.Add(mPageId, EVarimode.Low);
                            continue;
                        }
                    }
                    // The tag lets ValueChanged listeners identify the page, table entry and field
                    // of an edit.
                    var ctrl = MakeControl(fieldTyp.Type, prop, $"{mPageId}:{gRow.S.Id}:{fieldTyp.Id}", false);
                    // Corner rows are picked only while filling the first column, matched by a
                    // display name starting with "corner" in any case.
                    if(tblIt == 0 && fieldTyp.DisplayName.ToLower().StartsWith("corner")) {
                        if(fieldTyp.Type == EFieldType.Boolean)
                        {
                            cornerEnable = ctrl as CheckBox;
                            cornerEnable.Click += (s, e) => {
                                CornerChecked();
                            };
                        }
                        else
                        {
                            // Only the first table column decides which rows are corner rows;
                            // every column shares the same rows, so hiding a row hides it for all
                            // tables. The grid row is kept, as skipped fields have none.
                            rowIds.Add(rowIt);
                        }
                    }
                    // rowIt advances only for fields that get a cell, keeping cells aligned with
                    // the headers, which skip the same lossless fields.
                    AddCell(ctrl, rowIt++, tblIt + 1);
                    var numbox = ctrl as NumericEdit;
                    // Only numeric editors get the field's Min and Max limits.
                    if(numbox != null) {
                        numbox.Min = fieldTyp.Min;
                        numbox.Max = fieldTyp.Max;
                    }
                }
            }
            // Applies the checkbox's initial state once; after that, its Click handler reapplies
            // it.
            CornerChecked();
            AddSeparators();
        }

        void CornerChecked()
        {
            // Without a corner checkbox, the corner rows keep their normal height.
            if(cornerEnable == null)
                return;

            foreach(var rowId in rowIds) {
                // rowIds holds grid rows. A WPF grid row cannot be hidden, so it is collapsed to
                // height 0 instead.
                RowDefinitions[rowId].Height = new GridLength(cornerEnable.IsChecked.GetValueOrDefault() ? 40 : 0);
            }
        }
    }
}
