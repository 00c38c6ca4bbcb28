using System.Collections.ObjectModel;

namespace LaserTableConfigurator
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    public partial class FieldsView : UserControl
    {
        private DataGridColumn mPrevColum = null;

        public FieldsView(LaserDBData laserData)
        {
            InitializeComponent();
            var fields = laserData.FieldTyps;
            var ol = new ObservableCollection<FieldTyp>(fields);

            mDataGrid.ItemsSource = ol;
            mAdd.Click += (s, e) =>
            {
                // New ids are one past the highest id, so a deletion never leads to a repeated id.
                var fn = new FieldTyp() { Id = fields.Select(a => a.Id).DefaultIfEmpty().Max() + 1, Type = EFieldType.Integer };

                fields.Add(fn);
                ol.Add(fn);
                mDataGrid.ScrollIntoView(fn);
            };

            mDelete.Click += (s, e) =>
            {
                if (mDataGrid.SelectedItem is not FieldTyp field || MessageBox.Show("Selected field is about to be deleted. Are you sure ?", "Alert", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                    return;

                ol.Remove(field);
                fields.Remove(field);

                var book = laserData.LaserDBBook;
                foreach (var table in book.PageTableDefs)
                {
                    // The field's position in each table definition is also the index of its value
                    // in every page's Values array, so both must shrink at the same index.
                    // By id: a drop puts a copy of the field type into the table.
                    var idx = table.Fields.FindIndex(a => a.F?.Id == field.Id);
                    if (idx == -1) continue;

                    table.Fields.RemoveAt(idx);

                    book.Pages.ForEach(a => 
                    {
                        // First throws if a page has no table with this definition's name, so
                        // every page must carry every defined table.
                        var td = a.Tables.First(b => b.S.Name == table.Name);
                        var col = td.Values.ToList(); 
                        
                        col.RemoveAt(idx); 
                        td.Values = col.ToArray();
                    });
                }
            };

            mSave.Click += (s, e) => laserData.Save(false);
        }

        private void OnSelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // Only one column is editable at a time: the previously unlocked column is re-locked
            // before the new selection is handled.
            if (mPrevColum != null)
                mPrevColum.IsReadOnly = true;
            if (mDataGrid.SelectedCells.Count == 0)
                return;
            // Only access level "Level3" may edit; for any other level the clicked column is
            // forced read-only.
            if (LaserDBData.LaserDBLevel != "Level3")
            {
                mDataGrid.SelectedCells[0].Column.IsReadOnly = true;
                return;
            }
            var fi = mDataGrid.SelectedCells[0].Item as FieldTyp;
            if (fi == null)
                return;

            mDataGrid.SelectedCells[0].Column.IsReadOnly = false;
            mPrevColum = mDataGrid.SelectedCells[0].Column;
        }
    }
}
