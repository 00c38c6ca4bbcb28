/*
 * Shows each table definition as a tab holding a grid of its fields. Fields are dragged in from a
 * list box, deleted with the Delete key, and tables are added or removed. Every edit updates both
 * the table definitions and the per-page value arrays, which hold one float per field in field
 * order.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace LaserTableConfigurator;

/// <summary>
/// Interaction logic for TablesView.xaml
/// </summary>
public partial class TablesView : UserControl
{
    #region Fields

    private LaserDBData mLaserData;
    /// <summary>
    /// Every P-field address across all tables, collected at construction and again as each cell
    /// edit begins; the validation rule of each P-field column holds this same list.
    /// </summary>
    private List<int> mPFieldAddress = [];

    #endregion

    #region Constructor

    public TablesView(LaserDBData laserData)
    {
        InitializeComponent();
        mLaserData = laserData;
        mListBox.ItemsSource = laserData.FieldTyps;
        // Drop adds each dragged field type as a new Field to the selected table. It then pads
        // each page's value array for that table to the new field count.
        mTabControl.Drop += (s, e) =>
        {
            if (mTabControl.SelectedIndex == -1) return;
            TabItem item = mTabControl.SelectedItem as TabItem;
            DataGrid dataGrid = item.Content as DataGrid;
            // The grid's collection is a copy of tableDef.Fields, which is why new fields are
            // added to both lists below.
            var collection = dataGrid.ItemsSource as ObservableCollection<Field>;
            DataObject data = e.Data as DataObject;
            var fieldTyps = data.GetData(typeof(List<FieldTyp>)) as List<FieldTyp>;
            var name = item.Header.ToString();

            var tableDef = mLaserData.LaserDBBook.PageTableDefs.FirstOrDefault(a => a.Name == name);
            foreach (FieldTyp field in fieldTyps)
            {
                // A duplicate is skipped; the other dropped fields are still added and padded.
                if (collection.FirstOrDefault(t => t.F.Id == field.Id) != null)
                {
                    MessageBox.Show($"Field \"{field.DisplayName}\" is already exists in table \"{item.Header.ToString()}\"", "Error");
                    continue;
                }

                // The field type is copied, so each table owns its own FieldTyp instance.
                Field newField = new Field { F = new FieldTyp { Id = field.Id, DisplayName = field.DisplayName, Units = field.Units, Description = field.Description, Group = field.Group, Min = field.Min, Max = field.Max, Type = field.Type, Level = field.Level } };
                collection.Add(newField);
                tableDef.Fields.Add(newField);
            }
            foreach (LaserDBPage page in mLaserData.LaserDBBook.Pages)
            {
                TableData tableData = page.Tables.FirstOrDefault(A => A.S.Name == name);
                if (tableData == null) continue;

                List<float> fieldValues = tableData.Values.ToList();
                // Pads with 0 up to the field count. For example, a table with 3 fields and 2
                // dropped gets values grown from 3 to 5.
                for (int i = fieldValues.Count; i < tableDef.Fields.Count; i++) fieldValues.Add(0f);
                tableData.Values = [.. fieldValues];
            }
            // Clears the list selection so the next drag starts empty.
            mListBox.SelectedIndex = -1;
        };

        foreach (TableDef tableDef in mLaserData.LaserDBBook.PageTableDefs) mPFieldAddress.AddRange(tableDef.Fields.Select(a => a.PFieldAddr));

        Loaded += (s, e) =>
        {
            // Loaded can fire more than once, so tabs are cleared first to avoid duplicate tabs.
            // The field list is a plain List, re-read here for adds and deletes made in the Fields view.
            mListBox.Items.Refresh();
            mTabControl.Items.Clear();
            Init();
        };
    }

    #endregion

    #region Methods

    /// <summary>
    /// Builds one grid with Display Name, P-Field Number and Units columns, wires its load, edit
    /// and delete handlers, and adds it as a new, selected tab.
    /// </summary>
    private void CreateTabItem(TableDef tableDef)
    {
        DataGrid dataGrid = new()
        {
            AutoGenerateColumns = false,
            SelectionMode = DataGridSelectionMode.Single,
            SelectionUnit = DataGridSelectionUnit.CellOrRowHeader,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            RowHeight = 25,
            CanUserAddRows = false
        };

        dataGrid.Loaded += (s, t) =>
        {
            if (dataGrid.Items.Count > 0 && dataGrid.Columns.Count > 0)
            {
                // Column index 2 is Units. The cell becomes current, and its selection is cleared
                // straight away, so nothing shows as selected.
                dataGrid.CurrentCell = new DataGridCellInfo(dataGrid.Items[0], dataGrid.Columns[2]);

                dataGrid.SelectedCells.Add(dataGrid.CurrentCell);
                dataGrid.SelectedCells.Clear();
            }
        };
        // Addresses changed or freed by earlier edits count from the next edit on.
        dataGrid.BeginningEdit += (s, e) =>
        {
            mPFieldAddress.Clear();
            foreach (TableDef def in mLaserData.LaserDBBook.PageTableDefs) mPFieldAddress.AddRange(def.Fields.Select(a => a.PFieldAddr));
        };
        dataGrid.PreviewKeyDown +=
        (s, e) =>
        {
            if (e.Key != Key.Delete || dataGrid.SelectedItem is not Field field) return;
            // Cancel marks the key handled, so the grid's own Delete does not remove the row.
            if (MessageBox.Show("Selected field is about to be deleted. Are you sure ?", "Alert", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel) { e.Handled = true; return; }

            // The table is found by tab header, since tabs are created with the table name as
            // header.
            string tName = (mTabControl.SelectedItem as TabItem).Header.ToString();
            LaserDBBook laserDBBook = mLaserData.LaserDBBook;
            var table = laserDBBook.PageTableDefs.FirstOrDefault(a => a.Name == tName);

            if (table == null) return;
            // Fields and page values are positional, so the field's index is also the index of its
            // value in every page's array.
            int index = table.Fields.IndexOf(field);
            table.Fields.RemoveAt(index);
            laserDBBook.Pages.ForEach(a =>
                                          {
                                      var list = a.Tables.First(b => b.S.Name == table.Name).Values.ToList();
                                      list.RemoveAt(index);
                                      a.Tables.First(c => c.S.Name == table.Name).Values = [.. list];
                                          });
        };

        var nameColumn = new DataGridTextColumn { Header = "Display Name", Binding = new Binding("F.DisplayName") };
        dataGrid.Columns.Add(nameColumn);

        var pFieldColumn = new DataGridTextColumn { Header = "P-Field Number" };
        // Updates on each keystroke, so the P-field rule runs while the user types.
        var pFieldBinding = new Binding("PFieldAddr") { ValidatesOnDataErrors = true, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
        // The rule holds this view's list itself, so refilling mPFieldAddress in BeginningEdit
        // changes what the rule checks.
        pFieldBinding.ValidationRules.Add(new PFieldValidationRule { PFieldAdress = mPFieldAddress });
        pFieldColumn.Binding = pFieldBinding;
        dataGrid.Columns.Add(pFieldColumn);

        var unitsColumn = new DataGridTextColumn { Header = "Units", Binding = new Binding("F.Units") { } };
        dataGrid.Columns.Add(unitsColumn);

        // The grid gets its own collection copied from the definition's Fields.
        dataGrid.ItemsSource = new ObservableCollection<Field>(tableDef.Fields);
        TabItem tabItem = new()
        {
            Header = tableDef.Name,
            IsSelected = true,
            Content = dataGrid
        };
        mTabControl.Items.Add(tabItem);
    }

    /// <summary>
    /// Called on every Loaded after the tabs are cleared, creating one tab per table definition.
    /// </summary>
    private void Init()
    {
        foreach (var tableDef in mLaserData.LaserDBBook.PageTableDefs) { CreateTabItem(tableDef); }
    }

    private void OnAddClick(object sender, RoutedEventArgs e)
    {
        ConfigureTable cfgTable = new ConfigureTable { Owner = Window.GetWindow(this), ShowInTaskbar = false };
        var tables = mLaserData.LaserDBBook.PageTableDefs;
        if (cfgTable.ShowDialog() == true)
        {
            // Table names are compared case-insensitively.
            if (tables.Any(a => a.Name.ToLower() == cfgTable.TableName.ToLower()))
            {
                MessageBox.Show($"Table name \"{cfgTable.TableName}\" already exists.", "Error");
                return;
            }
            // Id is one past the highest Id, so it never repeats one after a table has been deleted.
            TableDef tableDef = new() { Name = cfgTable.TableName, Id = tables.Select(a => a.Id).DefaultIfEmpty().Max() + 1, Fields = [] };
            tables.Add(tableDef);
            // Every page carries a table for every definition, so drops pad it and deletes and clones find it.
            foreach (var page in mLaserData.LaserDBBook.Pages) page.Tables.Add(new TableData { S = tableDef, Values = [] });
            CreateTabItem(tableDef);
        }
    }

    private void OnDeleteClick(object sender, RoutedEventArgs e)
    {
        if (mTabControl.SelectedIndex == -1) return;
        TabItem item = mTabControl.SelectedItem as TabItem;
        var data = MessageBox.Show($"Delete {item.Header}?", "Delete table", MessageBoxButton.YesNo);
        if (data == MessageBoxResult.Yes)
        {
            string tabName = item.Header.ToString();
            LaserDBBook laserDBBook = mLaserData.LaserDBBook;
            // The definition is matched by exact name. Page tables below are matched ignoring
            // case.
            laserDBBook.PageTableDefs.Remove(laserDBBook.PageTableDefs.First(a => a.Name == tabName));
            foreach (LaserDBPage page in laserDBBook.Pages)
            {
                foreach (TableData tData in page.Tables)
                {
                    if (tData.S.Name.ToLower() == tabName.ToLower())
                    {
                        page.Tables.Remove(tData);
                        // Leaves the loop right after removing, so the changed collection is not
                        // enumerated further.
                        break;
                    }
                }
            }
            mTabControl.Items.Remove(item);
        }
    }

    /// <summary>
    /// Swallowing the press stops the default click selection. Selection is toggled in
    /// OnPreviewMouseUp instead.
    /// </summary>
    private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) => e.Handled = true;

    private void OnPreviewMouseMove(object sender, MouseEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed && e.Source != null)
        {
            List<FieldTyp> list = [];
            foreach (var x in mListBox.SelectedItems) list.Add(x as FieldTyp);
            // The payload is a List<FieldTyp>, the type the drop handler reads back with GetData.
            // Nothing being selected sends an empty list.
            DragDrop.DoDragDrop(mListBox, list, DragDropEffects.Move);
        }
    }

    private void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton != MouseButton.Left) return;
        // Clicking an item flips its selection, so several items can be picked without modifier
        // keys.
        if (mListBox.ContainerFromElement(e.OriginalSource as DependencyObject) is ListBoxItem lItem) lItem.IsSelected = !lItem.IsSelected;
    }

    private void OnSaveClick(object sender, RoutedEventArgs e) => mLaserData.Save(true);
    #endregion
}
