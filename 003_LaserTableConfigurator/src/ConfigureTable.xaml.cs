/*
 * Dialog that asks for a table name; Add stores the typed text and closes, and reports success
 * only when the name is not empty.
 */
namespace LaserTableConfigurator
{
    using System.Windows;

    public partial class ConfigureTable : Window
    {
        public string TableName { get; set; }
        public ConfigureTable()
        {
            InitializeComponent();
            mTableName.Focus();
        }

        private void OnAddClick(object sender, RoutedEventArgs e)
        {
            TableName = mTableName.Text;
            DialogResult = TableName != "";
            Close();
        }
    }
}
