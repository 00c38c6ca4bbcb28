/*
 * A modal dialog that collects the settings for a new laser page. It binds its own public
 * properties to the form through DataContext. The constructor localizes the labels and fills the
 * gas type, surface treatment and film combo boxes from enum values. Each box's selection handler
 * writes the chosen enum into the matching property. OnTextChanged enables OK only while material,
 * thickness and nozzle diameter have text. OnClick refuses a combination that already exists in
 * the laser database and otherwise accepts the dialog. OnClosed detaches the OK handler.
 */
namespace Vulcan
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using CUILib;
    using LaserTableConfigurator;

    public partial class AddLaserPage
    {
        /// <summary>
        /// Database whose Pages are searched for duplicates when OK is pressed; it is only read
        /// here.
        /// </summary>
        private LaserDBBook mLaserDB;
        public AddLaserPage( string title, LaserDBBook laserDB )
        {
            if ( Experimental.IsSingleBorderActive ) WindowStyle = WindowStyle.None;
            
            InitializeComponent();

            mLaserDB = laserDB;

            Topmost  = true;

            mTitle.Text              = title;
            mMaterialTxt.Text        = EMsg.Material.X();
            mThicknessTxt.Text       = EMsg.Thickness.X();
            mNozzleDiameterTxt.Text  = EMsg.NozzleDiameter.X();
            mGasTypeTxt.Text         = EMsg.GasType.X();
            mSurfaceTreatmentTxt.Text= EMsg.SurfaceTreatment.X();
            mFilmTxt.Text            = EMsg.Film.X();
            mStitchcutTxt.Text       = EMsg.StitchCut.X();

            mDone.Source   = ResUtils.GetImage(ResUtils.GetImageName( ECmd.Done.ToS() ) );
            mCancel.Source = ResUtils.GetImage(ResUtils.GetImageName( ECmd.Cancel.ToS() ) );

            // Makes this page's public properties the binding source for the XAML.
            DataContext = this;

            // The type code picks the enum: 0 for gas type, 1 for surface treatment, 2 for film.
            PopulateComboBox(mGasType      , 0);
            PopulateComboBox(mTreatment    , 1);
            PopulateComboBox(mFilm         , 2);

            mOK.Click += OnClick;
            return;

            // Builds a dictionary from localized text to enum value. The box shows the Key and
            // yields the Value as its SelectedValue. Two enum values with the same localized text
            // would make Dictionary.Add throw.
            void PopulateComboBox( ComboBox cBox, int type )
            {
                var dictionary  = new Dictionary<string, object>();
                var iGasType    = type == 0;
                var iTreatment  = type == 1;
                var iFilm       = type == 2;

                if ( iGasType )
                {
                    var values = (EGasTypes[])Enum.GetValues(typeof(EGasTypes));
                    foreach ( var value in values )
                    {
                        dictionary.Add( value.X(), value );
                    }
                }
                else if (iTreatment)
                {
                    var values = (ETreatment[])Enum.GetValues(typeof(ETreatment));
                    foreach (var value in values)
                    {
                        dictionary.Add( value.X(), value );
                    }
                }
                else if (iFilm)
                {
                    var values = ( EFilm[] )Enum.GetValues( typeof( EFilm ) );
                    foreach (var value in values)
                    {
                        dictionary.Add( value.X(), value );
                    }
                }

                cBox.ItemsSource         = dictionary;
                cBox.DisplayMemberPath   = "Key"  ;
                cBox.SelectedValuePath   = "Value";
                cBox.SelectionChanged   += (s,t) =>
                {
                    var selectedValue    = (KeyValuePair<string,object>) cBox.SelectedItem;
                    if ( iGasType )
                    {
                        GasType          = (EGasTypes) selectedValue.Value;
                    }
                    else if ( iTreatment )
                    {
                        SurfaceTreatment = (ETreatment) selectedValue.Value;
                    }
                    else if ( iFilm )
                    {
                        Film             = ( EFilm )selectedValue.Value;
                    }
                };

                // The selection handler is already attached, so this fires it and sets the
                // property to the first enum value even if the user never opens the box.
                cBox.SelectedIndex = 0;
            }
        }

        protected override void OnClosed( EventArgs e )
        {
            base.OnClosed( e );

            mOK.Click -= OnClick;
        }

        public string        Material         { get; set; }
        /// <summary>
        /// Starts at 1 so the thickness field has a value from the outset.
        /// </summary>
        public float         Thickness        { get; set; } = 1;
        public EGasTypes     GasType          { get; set; }
        public ETreatment    SurfaceTreatment { get; set; }
        public EFilm         Film             { get; set; }
        public string        NozzleDiameter   { get; set; }
        public bool          IsStitchCutEnabled{ get; set; }
        
        /// <summary>
        /// Save button pressed
        /// </summary>
        private void OnClick( object sender, RoutedEventArgs e )
        {
            // A page counts as a duplicate when Material and NozzleDiameter match ignoring case,
            // Thickness matches through EQ, and SurfaceTreatment, Film and GasType match exactly.
            // For example, entering "STEEL" against an existing "Steel" page with the same other
            // values shows the alert and keeps the dialog open.
            if ( mLaserDB.Pages.Any( a=> a.Material.ToLower  () == Material. ToLower  () && 
                                         a.Thickness .EQ     ( Thickness         )        && 
                                         a.NozzleDiameter.ToLower () == NozzleDiameter.ToLower () &&
                                         a.SurfaceTreatment  == SurfaceTreatment &&
                                         a.Film              == Film             && 
                                         a.GasType           == GasType ) )
            {
                PromptBox.Alert( EMsg.LaserPageExists.X(), this, false );
                return;
            }
            // In WPF, setting DialogResult closes the dialog and ShowDialog returns true to the
            // caller.
            DialogResult = true;
        }

        /// <summary>
        /// Validations
        /// </summary>
        private void OnTextChanged( object sender, TextChangedEventArgs e )
        {
            // Only the three text fields are checked, because each combo box already has a
            // selection from index 0.
            mOK.IsEnabled = !mMaterial.Text.IsEmpty() && !mThickness.Text.IsEmpty() && !mNozzleDia.Text.IsEmpty();
        }
    }
}
