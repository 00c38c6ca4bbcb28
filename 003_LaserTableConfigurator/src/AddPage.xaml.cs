/*
 * Dialog for a new laser page: its fields bind to a fresh LaserDBPage, the gas, treatment and film
 * lists show enum names, and OK accepts only if no page in the book shares its key values.
 */
namespace LaserTableConfigurator
{
    using System;
    using System.Linq;
    using System.Windows;

    public partial class AddPage : Window
    {
        public LaserDBPage LaserPage { get; private set; }

        public AddPage(LaserDBBook laserDB)
        {
            InitializeComponent();
            DataContext = LaserPage = new();
            mGasType.ItemsSource = Enum.GetNames(typeof(EGasTypes));
            mTreatment.ItemsSource = Enum.GetNames(typeof(ETreatment));
            mFilm.ItemsSource = Enum.GetNames(typeof(EFilm));
            mOK.Click += (s, e) =>
            {
                // A page counts as a duplicate only when all seven keys match; material and nozzle
                // diameter ignore case, and thickness is compared through EQ.
                if (laserDB.Pages.Any(a => a.Material.ToLower() == LaserPage.Material.ToLower() && a.Thickness.EQ(LaserPage.Thickness) &&
                                        a.NozzleDiameter.ToLower() == LaserPage.NozzleDiameter.ToLower() && a.IsStitchCutEnabled == LaserPage.IsStitchCutEnabled &&
                                        a.Film == LaserPage.Film && a.SurfaceTreatment == LaserPage.SurfaceTreatment && a.GasType == LaserPage.GasType))
                {
                    // After a duplicate, the dialog stays open so the values can be edited.
                    MessageBox.Show("Laser page with given data already exists", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                DialogResult = true;
            };
        }
    }
}
