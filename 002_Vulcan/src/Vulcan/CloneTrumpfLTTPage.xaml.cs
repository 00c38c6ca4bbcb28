/*
 * A modal dialog that gathers a technology data name, LDM id, material, thickness, lens and nozzle
 * type for cloning an LTT entry, binding to its own properties. The constructor proposes an LDM id
 * one above the highest in OriginalLTTDatum and fills the nozzle type box from the cutting head
 * enum. OnTextChanged keeps OK disabled until all five text fields have content. OnClick rejects a
 * name or LDM id already present in LTTDatum and otherwise accepts the dialog.
 */
namespace Vulcan
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using CUILib;
    using Flux;

    public partial class CloneTrumpfLTTPage
    {
        public CloneTrumpfLTTPage( string title )
        {
            if ( Experimental.IsSingleBorderActive ) WindowStyle = WindowStyle.None;
            
            InitializeComponent();

            Topmost          = true;

            mTitle.Text         = title;
            mTechDataTxt.Text   = EMsg.TechnologyData.X();
            mLDMIdTxt.Text      = EMsg.LDMId.X();
            mMaterialTxt.Text   = EMsg.Material.X();
            mThicknessTxt.Text  = EMsg.Thickness.X();
            mLensTxt.Text       = EMsg.Lens.X();
            mNozzleTypeTxt.Text = EMsg.NozzleType.X();

            // Takes the entry with the largest LDM id. For example, ids 3, 7 and 5 give 8 below;
            // if MaxBy yields null the proposal is 1.
            var maxLDMId = Settings.LaserDBData.OriginalLTTDatum.MaxBy( x => x.General.LDMId ); 

            LDMId       = maxLDMId == null ? 1 : maxLDMId.General.LDMId + 1;

            mDone.Source   = ResUtils.GetImage(ResUtils.GetImageName( ECmd.Done.ToS() ) );
            mCancel.Source = ResUtils.GetImage(ResUtils.GetImageName( ECmd.Cancel.ToS() ) );

            DataContext = this;

            PopulateComboBox(mNozzleType, 0);

            mOK.Click += OnClick;
            Loaded += (s, t) => 
                { 
                    mNozzleType.Margin = new Thickness(20, 0, 0, 0);
                };
            return;

            // Only type 0 fills the box. Any other code leaves an empty dictionary with
            // DisplayMemberPath set to "Value".
            void PopulateComboBox( ComboBox cBox, int type )
            {
                var dictionary   = new Dictionary<string, object>();
                var iNozzleType  = type == 0;

                if ( iNozzleType )
                {
                    var values = (TrumpfLaserDBData.ECuttingHead[])Enum.GetValues(typeof(TrumpfLaserDBData.ECuttingHead));
                    foreach ( var value in values )
                    {
                        // The key is the enum name passed through X() for display, and the value
                        // is the enum itself.
                        dictionary.Add( value.ToString().X(), value );
                    }
                    cBox.DisplayMemberPath   = "Key"  ;
                }
                else
                {
                    cBox.DisplayMemberPath   = "Value";
                }

                cBox.ItemsSource             = dictionary;
                cBox.SelectionChanged       += (s,t) =>
                {
                    var selectedValue    = (KeyValuePair<string,object>) cBox.SelectedItem;
                    if ( iNozzleType )
                    {
                        NozzleType       = (TrumpfLaserDBData.ECuttingHead) selectedValue.Value;
                    }
                };

                // This fires the handler above, so NozzleType starts as the first cutting head
                // value.
                cBox.SelectedIndex = 0;
            }
        }

        protected override void OnClosed( EventArgs e )
        {
            base.OnClosed( e );

            mOK.Click -= OnClick;
        }

        public string        TechData          { get; set; }
        public int           LDMId             { get; set; }
        public string        Material          { get; set; }
        public double        Thickness         { get; set; } = 1;
        public double        Lens              { get; set; } = 1;
        public TrumpfLaserDBData.ECuttingHead NozzleType{ get; set; }
        
        /// <summary>
        /// Save button pressed
        /// </summary>
        private void OnClick( object sender, RoutedEventArgs e )
        {
            // Rejects the entry when any existing LTT datum has the same name ignoring case or the
            // same LDM id. Matching either one is enough, so a free name with a taken id still
            // shows the alert.
            if ( Settings.LaserDBData.LTTDatum.Any( x => x.Name.ToLower() == TechData.ToLower() || x.General.LDMId == LDMId ) )
            {
                PromptBox.Alert( EMsg.LTTDataExists.X(), this, false );
                return;
            }

            // Setting DialogResult closes the dialog and returns true from ShowDialog.
            DialogResult = true;
        }

        /// <summary>
        /// Validations
        /// </summary>
        private void OnTextChanged( object sender, TextChangedEventArgs e )
        {
            // Every one of the five text boxes must be non-empty. The nozzle type box always has a
            // selection from index 0.
            mOK.IsEnabled = !mTechData.Text.IsEmpty() && !mLDMId.Text.IsEmpty() && !mMaterial.Text.IsEmpty() 
                         && !mThickness.Text.IsEmpty() && !mLens.Text.IsEmpty();
        }
    }
}
