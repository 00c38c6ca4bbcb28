/*
 * Lets the user pick a laser database page through a chain of dependent combo boxes (page name,
 * material, thickness, nozzle, gas, surface treatment, film) and edit the part gap and the
 * corner-processing settings for large, medium and small contours. The constructor loads the
 * current page's LTT and rule records through Populate, builds the grid in Init, and then runs the
 * selection cascade, in which each Update method narrows the page set left by the step before and
 * calls the next step. Numeric fields and check boxes are bound two-way to this window's own
 * properties, whose setters raise PropertyChanged and mark the dialog dirty. On OK with unsaved
 * edits, and only after a yes to the recompute prompt, OnClicked writes the selections into the
 * layout configuration and the values into the LTT record, the rule record and the page's corner
 * classes, saves them, and reruns cut tooling on every part.
 */
using CUILib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Flux.API;
using Sheaf;

namespace Vulcan
{
    /// <summary>
    /// Form state lives in two groups: bound properties for the editable values, and the mSel
    /// fields that the cascade reads and writes; the combo boxes only mirror those fields.
    /// </summary>
    public class ConfigureLaserDB : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by NotifyPropertyChanged, so the bindings made in Init refresh their controls
        /// when Populate loads new values.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        bool miCornerDwell;
        /// <summary>
        /// Like every property below that has a backing field, the setter notifies even when the
        /// value is unchanged, so any assignment, including one from Populate, sets IsDirty.
        /// </summary>
        public bool CornerDwell
        {
            get => miCornerDwell;
            set
            {
                miCornerDwell = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Bound to a spin edit limited to 0..100; OnClicked stores it both in the LTT record as
        /// the corner cooling time and on the page's own settings.
        /// </summary>
        double mCornerDwellTime;
        public double CornerDwellTime
        {
            get => mCornerDwellTime;
            set
            {
                mCornerDwellTime = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Seeded from the layout's nest settings in the constructor and written back there on OK;
        /// its spin edit allows 0..50.
        /// </summary>
        float mPartGap;
        public float PartGap
        {
            get => mPartGap;
            set
            {
                mPartGap = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The three reduced approach flags are stored in the rule as 2 for on and 0 for off, and
        /// on the corner classes as 0.8 or 0; Populate reads only the value 2 as on.
        /// </summary>
        bool mLargeReducedApproachMode;
        public bool LargeReducedApproachMode
        {
            get => mLargeReducedApproachMode;
            set
            {
                mLargeReducedApproachMode = value;
                NotifyPropertyChanged();
            }
        }

        bool mMediumReducedApproachMode;
        public bool MediumReducedApproachMode
        {
            get => mMediumReducedApproachMode;
            set
            {
                mMediumReducedApproachMode = value;
                NotifyPropertyChanged();
            }
        }

        bool mSmallReducedApproachMode;
        public bool SmallReducedApproachMode
        {
            get => mSmallReducedApproachMode;
            set
            {
                mSmallReducedApproachMode = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// These angles map to the rule's maximum round angle fields and to each corner class's
        /// NoCornerProcAngle; their spin edits are limited to 0..180.
        /// </summary>
        double mLargeNoCornerProcAngle;
        public double LargeNoCornerProcAngle
        {
            get => mLargeNoCornerProcAngle;
            set
            {
                mLargeNoCornerProcAngle = value;
                NotifyPropertyChanged();
            }
        }

        double mMediumNoCornerProcAngle;
        public double MediumNoCornerProcAngle
        {
            get => mMediumNoCornerProcAngle;
            set
            {
                mMediumNoCornerProcAngle = value;
                NotifyPropertyChanged();
            }
        }

        double mSmallNoCornerProcAngle;
        public double SmallNoCornerProcAngle
        {
            get => mSmallNoCornerProcAngle;
            set
            {
                mSmallNoCornerProcAngle = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Unlike the properties above, these have no change notification and no binding: the
        /// detour combo boxes write them in their SelectionChanged handlers, and UpdateFilm pushes
        /// them back into the boxes after Populate.
        /// </summary>
        public ECornerDetours LargeCornerDetours { get; set; }
        public ECornerDetours MediumCornerDetours { get; set; }
        public ECornerDetours SmallCornerDetours { get; set; }

        /// <summary>
        /// The ideal rounding radius is stored in the rule's maximum rounding radius field and
        /// forms the upper end of the corner class's rounding range.
        /// </summary>
        double mLargeMinCornerRoundingRadius;
        public double LargeMinCornerRoundingRadius
        {
            get => mLargeMinCornerRoundingRadius;
            set
            {
                mLargeMinCornerRoundingRadius = value;
                NotifyPropertyChanged();
            }
        }

        double mLargeIdealCornerRoundingRadius;
        public double LargeIdealCornerRoundingRadius
        {
            get => mLargeIdealCornerRoundingRadius;
            set
            {
                mLargeIdealCornerRoundingRadius = value;
                NotifyPropertyChanged();
            }
        }

        double mMediumMinCornerRoundingRadius;
        public double MediumMinCornerRoundingRadius
        {
            get => mMediumMinCornerRoundingRadius;
            set
            {
                mMediumMinCornerRoundingRadius = value;
                NotifyPropertyChanged();
            }
        }

        double mMediumIdealCornerRoundingRadius;
        public double MediumIdealCornerRoundingRadius
        {
            get => mMediumIdealCornerRoundingRadius;
            set
            {
                mMediumIdealCornerRoundingRadius = value;
                NotifyPropertyChanged();
            }
        }

        double mSmallMinCornerRoundingRadius;
        public double SmallMinCornerRoundingRadius
        {
            get => mSmallMinCornerRoundingRadius;
            set
            {
                mSmallMinCornerRoundingRadius = value;
                NotifyPropertyChanged();
            }
        }

        double mSmallIdealCornerRoundingRadius;
        public double SmallIdealCornerRoundingRadius
        {
            get => mSmallIdealCornerRoundingRadius;
            set
            {
                mSmallIdealCornerRoundingRadius = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Only the minimum looping radius is edited; OnClicked stores twice this value as the
        /// maximum, so 1.5 gives a loop range of 1.5 to 3.
        /// </summary>
        double mLargeMinCornerLoopingRadius;
        public double LargeMinCornerLoopingRadius
        {
            get => mLargeMinCornerLoopingRadius;
            set
            {
                mLargeMinCornerLoopingRadius = value;
                NotifyPropertyChanged();
            }
        }

        double mMediumMinCornerLoopingRadius;
        public double MediumMinCornerLoopingRadius
        {
            get => mMediumMinCornerLoopingRadius;
            set
            {
                mMediumMinCornerLoopingRadius = value;
                NotifyPropertyChanged();
            }
        }

        double mSmallMinCornerLoopingRadius;
        public double SmallMinCornerLoopingRadius
        {
            get => mSmallMinCornerLoopingRadius;
            set
            {
                mSmallMinCornerLoopingRadius = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Two-column grid holding every row built in Init: labels in column 0, editors in column
        /// 1, and section headers spanning both.
        /// </summary>
        Grid mGrid;
        /// <summary>
        /// All pages of the machine's laser database; the source for the page-name box and the
        /// start of every filter in the cascade.
        /// </summary>
        IEnumerable<LaserDBPage> mLaserDBPages;
        ComboBox mFilm;
        ComboBox mMaterial;
        ComboBox mThickness;
        ComboBox mTreatment;
        ComboBox mGasType;
        ComboBox mNozzleDiameter;
        /// <summary>
        /// Lists page names as strings; a new selection fills the other selection boxes from that
        /// page through OnDBChanged.
        /// </summary>
        ComboBox mDBPages;
        ComboBox mLargeCornerDetours;
        ComboBox mMediumCornerDetours;
        ComboBox mSmallCornerDetours;
        /// <summary>
        /// Stages of the cascade, each a deferred LINQ query over the stage before it: material,
        /// thickness, nozzle, gas and treatment. Because they are deferred, each enumeration reruns
        /// the filters from mLaserDBPages with the arguments captured when the stage was built.
        /// </summary>
        IEnumerable<LaserDBPage> mMaterialPages;
        IEnumerable<LaserDBPage> mThicknessPages;
        IEnumerable<LaserDBPage> mTreatmentPages;
        IEnumerable<LaserDBPage> mGasTypes;
        IEnumerable<LaserDBPage> mNozzleDiaPages;
        /// <summary>
        /// Current selections. The cascade keeps each one while it is still offered and replaces it
        /// with the first offered value when it is not; OnClicked uses them to resolve the page.
        /// </summary>
        string mSelMaterial;
        string mSelNozzDia;
        /// <summary>
        /// Name of the page last resolved; it decides between pages that share the same six
        /// selections.
        /// </summary>
        string mPageName;
        ETreatment mSelTreatment;
        EFilm mSelFilm;
        EGasTypes mSelGasType;
        /// <summary>
        /// NaN marks that no thickness is chosen, which UpdateThickness replaces with the smallest
        /// offered thickness.
        /// </summary>
        float mSelThickness = float.NaN;
        /// <summary>
        /// Taken from Settings.LaserDBData when the object is created; Populate reads LTT and rule
        /// records from it, and OnClicked edits them.
        /// </summary>
        TrumpfLaserDBData mDBData = Settings.LaserDBData;
        /// <summary>
        /// Set by the notifying setters and by the selection handlers; cleared after Populate in
        /// the constructor and after the first cascade in Init, since both assign properties.
        /// OnClicked applies changes only when it is true.
        /// </summary>
        public bool IsDirty { get; private set; }
        OKCancel mOKCancel;

        /// <summary>
        /// The layout being configured and its current laser page; on OK, mPage is replaced by the
        /// page that matches the selections.
        /// </summary>
        Layout mLayout;
        LaserDBPage mPage;

        /// <summary>
        /// Populate runs before any control exists, so the bound properties already hold the
        /// current page's values when Init binds them and sets the detour boxes.
        /// </summary>
        public ConfigureLaserDB(Layout lyt)
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            mLayout = lyt;
            mPage = ((IStepCollection)lyt).Config.LaserPage;

            // The part gap is the only edited value that is not read from the laser database.
            PartGap = lyt.SettingsCAM.Layout.Nest.PartGap;

            // Populate assigns notifying properties, which marks the dialog dirty, so the flag is
            // cleared right after.
            Populate(mPage.Name);
            IsDirty = false;
            mLaserDBPages = ((IStepCollection)lyt).Config.Machine.LaserDB.Pages;

            // The starting selections come from the current page; the cascade in Init keeps each
            // of them while it is still offered.
            mPageName = mPage.Name;
            mSelMaterial = mPage.MatrlName;
            mSelThickness = mPage.Thickness;
            mSelNozzDia = mPage.Nozzle;
            mSelGasType = mPage.Gas;
            mSelTreatment = mPage.SurfaceTreatment;
            mSelFilm = mPage.Film;

            if(CUILib.Experimental.IsSingleBorderActive)
            {
                WindowStyle = WindowStyle.SingleBorderWindow;
            }
            Background = UILib.CtrlsPageBgrd;
            Foreground = UILib.MacSettingsInnerTxt;
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            Name = "ConfigureLaserDBDlg";
            Topmost = true;
            StackPanel topPanel = new StackPanel();
            Content = topPanel;
            // The fixed height of 600 makes the 32 rows scroll instead of growing the window.
            ScrollViewer scrView = new ScrollViewer()
            {
                Height = 600,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            };
            mGrid = new Grid() { Margin = new Thickness(10) };
            scrView.Content = mGrid;
            topPanel.Children.Add(scrView);

            // The OK/Cancel control reports through OnClicked; the handler is detached again in
            // OnClosed.
            mOKCancel = new OKCancel(false);
            mOKCancel.Clicked += OnClicked;
            topPanel.Children.Add(mOKCancel);

            // Init runs last because it needs mGrid, mLaserDBPages and the starting selections set
            // above.
            Init();
        }

        /// <summary>
        /// Detaches the handlers attached in the constructor and Init; the null checks let closing
        /// work even when a box was never created.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            mOKCancel.Clicked -= OnClicked;
            if (mMaterial != null)
            {
                mMaterial.SelectionChanged -= OnMaterialChanged;
            }
            if (mThickness != null)
            {
                mThickness.SelectionChanged -= OnThicknessChanged;
            }
            if (mNozzleDiameter != null)
            {
                mNozzleDiameter.SelectionChanged -= OnNozzleDiaChanged;
            }
            if (mTreatment != null)
            {
                mTreatment.SelectionChanged -= OnTreatmentChanged;
            }
            if (mFilm != null)
            {
                mFilm.SelectionChanged -= OnFilmChanged;
            }
            if (mGasType != null)
            {
                mGasType.SelectionChanged -= OnGasTypeChanged;
            }
            if (mLargeCornerDetours != null)
            {
                mLargeCornerDetours.SelectionChanged -= OnLargeCornerDetoursChanged;
            }
            if (mMediumCornerDetours != null)
            {
                mMediumCornerDetours.SelectionChanged -= OnMediumCornerDetoursChanged;
            }
            if (mSmallCornerDetours != null)
            {
                mSmallCornerDetours.SelectionChanged -= OnSmallCornerDetoursChanged;
            }
            base.OnClosed(e);
        }

        /// <summary>
        /// Builds one 40-unit grid row for each entry of rows and picks the control by message
        /// kind. The row index y is then used as the key in the nested switches that wire each box
        /// or edit to its field, so reordering or inserting entries in rows means changing those
        /// case numbers too; for example PartGap must stay at row 7 and the large detours box at
        /// row 14.
        /// </summary>
        void Init()
        {
            // Column 0 holds labels and column 1 holds editors; both size to their content.
            for (int i = 0; i < 2; i++)
            {
                mGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            }

            ELaserMsg[] rows = new[]
            {
                ELaserMsg.Name,
                ELaserMsg.Material,
                ELaserMsg.Thickness,
                ELaserMsg.NozzleDiameter,
                ELaserMsg.GasType,
                ELaserMsg.SurfaceTreatment,
                ELaserMsg.Film,
                ELaserMsg.PartGap,
                ELaserMsg.CornerProcessing,
                ELaserMsg.CornerDwell,
                ELaserMsg.CornerDwellTime,
                ELaserMsg.Large,
                ELaserMsg.LargeAppMode,
                ELaserMsg.LargeNoCornerProcAngle,
                ELaserMsg.LargeCornerDetours,
                ELaserMsg.LargeMinCornerRoundingRadius,
                ELaserMsg.LargeIdealCornerRoundingRadius,
                ELaserMsg.LargeMinCornerLoopingRadius,
                ELaserMsg.Medium,
                ELaserMsg.MediumAppMode,
                ELaserMsg.MediumNoCornerProcAngle,
                ELaserMsg.MediumCornerDetours,
                ELaserMsg.MediumMinCornerRoundingRadius,
                ELaserMsg.MediumIdealCornerRoundingRadius,
                ELaserMsg.MediumMinCornerLoopingRadius,
                ELaserMsg.Small,
                ELaserMsg.SmallAppMode,
                ELaserMsg.SmallNoCornerProcAngle,
                ELaserMsg.SmallCornerDetours,
                ELaserMsg.SmallMinCornerRoundingRadius,
                ELaserMsg.SmallIdealCornerRoundingRadius,
                ELaserMsg.SmallMinCornerLoopingRadius,
            };
            // Filled by the material row so that the first cascade can fall back to the first
            // listed material when the page gave none.
            IEnumerable<string> materials = null;
            // Declared outside the loop so that the local functions AddCheckBox and AddNumericEdit
            // read the current row's item when they are called.
            ELaserMsg item;
            for (int y = 0; y < rows.Length; y++)
            {
                item = rows[y];
                // Check box rows get no label in column 0 because the check box shows the text
                // itself.
                bool isCheckBox = item == ELaserMsg.LargeAppMode
                    || item == ELaserMsg.MediumAppMode
                    || item == ELaserMsg.SmallAppMode
                    || item == ELaserMsg.CornerDwell;

                mGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(40) });

                if (!isCheckBox)
                {
                    TextBlock lbl = new TextBlock()
                    {
                        Text = item.X(),
                        TextAlignment = TextAlignment.Right,
                        Height = 30,
                        FontSize = UILib.Size17,
                        MinWidth = 200,
                        Padding = new Thickness(0, 3, 0, 0),
                    };
                    mGrid.Children.Add(lbl);
                    Grid.SetRow(lbl, y);
                }

                switch (item)
                {
                case ELaserMsg.Name:
                case ELaserMsg.Material:
                case ELaserMsg.Thickness:
                case ELaserMsg.NozzleDiameter:
                case ELaserMsg.GasType:
                case ELaserMsg.SurfaceTreatment:
                case ELaserMsg.Film:
                case ELaserMsg.LargeCornerDetours:
                case ELaserMsg.MediumCornerDetours:
                case ELaserMsg.SmallCornerDetours:
                {
                    var box = new ComboBox()
                    {
                        MinWidth = 200,
                        FontSize = UILib.Size19,
                        Height = 30,
                        Margin = new Thickness(10, 0, 0, 0),
                    };
                    // Each box is named after its item, for example MaterialCBox; Enum.Parse
                    // throws if UILib.EVNames has no member of that name, so a new combo row needs
                    // a matching member.
                    box.Name = ((UILib.EVNames)Enum.Parse(typeof(UILib.EVNames), $"{item}CBox")).ToString();
                    mGrid.Children.Add(box);
                    Grid.SetRow(box, y);
                    Grid.SetColumn(box, 1);
                    // Cases 0 to 6 are the page and selection boxes; cases 14, 21 and 28 are the
                    // detour boxes.
                    switch (y)
                    {
                    case 0:
                        mDBPages = box;
                        mDBPages.ItemsSource = mLaserDBPages.Select(x => x.Name);
                        // OnDBChanged has no mouse or keyboard guard, so it also runs when
                        // UpdateFilm sets this box in code.
                        mDBPages.SelectionChanged += OnDBChanged;
                        break;
                    case 1:
                        mMaterial = box;
                        // Material names are deduplicated ignoring case, so pages with "Steel" and
                        // "STEEL" give one entry, the first seen; UpdateMaterialPages also matches
                        // by lower-cased name.
                        materials = mLaserDBPages.Select(a => a.MatrlName).Distinct(StringComparer.CurrentCultureIgnoreCase);
                        mMaterial.ItemsSource = materials;
                        mMaterial.SelectionChanged += OnMaterialChanged;
                        break;
                    case 2:
                        // The thickness, nozzle, gas, treatment and film boxes get their items
                        // from the cascade, not here.
                        mThickness = box;
                        mThickness.SelectionChanged += OnThicknessChanged;
                        break;
                    case 3:
                        mNozzleDiameter = box;
                        mNozzleDiameter.SelectionChanged += OnNozzleDiaChanged;
                        break;
                    case 4:
                        mGasType = box;
                        // These boxes show dictionaries that map display text to an enum, built in
                        // the cascade, so Key is what is shown and SelectedValue is the enum.
                        mGasType.DisplayMemberPath = "Key";
                        mGasType.SelectedValuePath = "Value";
                        mGasType.SelectionChanged += OnGasTypeChanged;
                        break;
                    case 5:
                        mTreatment = box;
                        mTreatment.DisplayMemberPath = "Key";
                        mTreatment.SelectedValuePath = "Value";
                        mTreatment.SelectionChanged += OnTreatmentChanged;
                        break;
                    case 6:
                        mFilm = box;
                        mFilm.DisplayMemberPath = "Key";
                        mFilm.SelectedValuePath = "Value";
                        mFilm.SelectionChanged += OnFilmChanged;
                        break;
                    case 14:
                    case 21:
                    case 28:
                        // Every ECornerDetours value is offered, keyed by the enum with its
                        // display text as the value; this is the reverse of the gas, treatment and
                        // film boxes.
                        var dic = new Dictionary<ECornerDetours, string>();
                        foreach (ECornerDetours cg in (ECornerDetours[])Enum.GetValues(typeof(ECornerDetours)))
                        {
                            dic.Add(cg, cg.X());
                        }
                        box.ItemsSource = dic;
                        box.DisplayMemberPath = "Value";
                        box.SelectedValuePath = "Key";
                        switch (y)
                        {
                        case 14:
                            mLargeCornerDetours = box;
                            // The value loaded by Populate is selected before the handler is
                            // attached, so this setup does not run the handler.
                            mLargeCornerDetours.SelectedValue = LargeCornerDetours;
                            mLargeCornerDetours.SelectionChanged += OnLargeCornerDetoursChanged;
                            break;
                        case 21:
                            mMediumCornerDetours = box;
                            mMediumCornerDetours.SelectedValue = MediumCornerDetours;
                            mMediumCornerDetours.SelectionChanged += OnMediumCornerDetoursChanged;
                            break;
                        case 28:
                            mSmallCornerDetours = box;
                            mSmallCornerDetours.SelectedValue = SmallCornerDetours;
                            mSmallCornerDetours.SelectionChanged += OnSmallCornerDetoursChanged;
                            break;
                        }
                        break;
                    }
                }
                break;
                case ELaserMsg.PartGap:
                case ELaserMsg.CornerDwellTime:
                case ELaserMsg.LargeNoCornerProcAngle:
                case ELaserMsg.MediumNoCornerProcAngle:
                case ELaserMsg.SmallNoCornerProcAngle:
                case ELaserMsg.LargeMinCornerRoundingRadius:
                case ELaserMsg.LargeIdealCornerRoundingRadius:
                case ELaserMsg.MediumMinCornerRoundingRadius:
                case ELaserMsg.MediumIdealCornerRoundingRadius:
                case ELaserMsg.SmallMinCornerRoundingRadius:
                case ELaserMsg.SmallIdealCornerRoundingRadius:
                case ELaserMsg.LargeMinCornerLoopingRadius:
                case ELaserMsg.MediumMinCornerLoopingRadius:
                case ELaserMsg.SmallMinCornerLoopingRadius:
                {
                    // Limits: part gap 0..50, dwell time 0..100, angles 0..180, radii 0..9999.
                    switch (y)
                    {
                    case 7:
                        AddNumericEdit(y, "PartGap",50);
                        break;
                    case 10:
                        AddNumericEdit(y, "CornerDwellTime", 100);
                        break;
                    case 13:
                        AddNumericEdit(y, "LargeNoCornerProcAngle", 180);
                        break;
                    case 15:
                        AddNumericEdit(y, "LargeMinCornerRoundingRadius", 9999);
                        break;
                    case 16:
                        AddNumericEdit(y, "LargeIdealCornerRoundingRadius", 9999);
                        break;
                    case 17:
                        AddNumericEdit(y, "LargeMinCornerLoopingRadius", 9999);
                        break;
                    case 20:
                        AddNumericEdit(y, "MediumNoCornerProcAngle", 180);
                        break;
                    case 22:
                        AddNumericEdit(y, "MediumMinCornerRoundingRadius", 9999);
                        break;
                    case 23:
                        AddNumericEdit(y, "MediumIdealCornerRoundingRadius", 9999);
                        break;
                    case 24:
                        AddNumericEdit(y, "MediumMinCornerLoopingRadius", 9999);
                        break;
                    case 27:
                        AddNumericEdit(y, "SmallNoCornerProcAngle", 180);
                        break;
                    case 29:
                        AddNumericEdit(y, "SmallMinCornerRoundingRadius", 9999);
                        break;
                    case 30:
                        AddNumericEdit(y, "SmallIdealCornerRoundingRadius", 9999);
                        break;
                    case 31:
                        AddNumericEdit(y, "SmallMinCornerLoopingRadius", 9999);
                        break;
                    }
                }
                break;
                case ELaserMsg.LargeAppMode:
                case ELaserMsg.MediumAppMode:
                case ELaserMsg.SmallAppMode:
                case ELaserMsg.CornerDwell:
                    switch (y)
                    {
                    case 9:
                        AddCheckBox(y, nameof(CornerDwell));
                        break;
                    case 12:
                        AddCheckBox(y, nameof(LargeReducedApproachMode));
                        break;
                    case 19:
                        AddCheckBox(y, nameof(MediumReducedApproachMode));
                        break;
                    case 26:
                        AddCheckBox(y, nameof(SmallReducedApproachMode));
                        break;
                    }
                    break;
                case ELaserMsg.Large:
                case ELaserMsg.Medium:
                case ELaserMsg.Small:
                case ELaserMsg.CornerProcessing:
                    // Section headers span both columns and have no editor.
                    var tblk = new TextBlock
                    {
                        Text = item.X(),
                        Height = 35,
                        Background = UILib.SettingsHeader,
                        Margin = new Thickness(0, 0, 0, 5),
                        FontSize = UILib.Size19,
                        Padding = new Thickness(5, 5, 0, 0),
                        Foreground = UILib.TextBrush,
                    };
                    mGrid.Children.Add(tblk);
                    Grid.SetRow(tblk, y);
                    Grid.SetColumnSpan(tblk, 2);
                    break;
                }
            }
            // Starts the cascade at the page's material, or at the first listed material if the
            // page had none; this fills every dependent box and, through UpdateFilm, reloads the
            // corner settings.
            UpdateMaterialPages((mSelMaterial == null) ? materials.FirstOrDefault() : mSelMaterial);
            // The cascade assigns notifying properties and detour selections, so the dirty flag is
            // cleared once the form is ready.
            IsDirty = false;

            #region Local Methods
            // Binds IsChecked two-way to the named property of this window; with the
            // PropertyChanged trigger each click writes the property at once and so marks the
            // dialog dirty.
            void AddCheckBox(int y, string bindPath)
            {
                CheckBox chk = new CheckBox
                {
                    DataContext = this,
                    Content = item.X(),
                    FontSize = UILib.Size17,
                    Margin = new Thickness(10, 0, 0, 0),
                    Name = ((UILib.EVNames)Enum.Parse(typeof(UILib.EVNames), $"{item}ChkBox")).ToString(),
                };
                //form a binding with the property
                chk.SetBinding(ToggleButton.IsCheckedProperty, new Binding(bindPath)
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                });
                mGrid.Children.Add(chk);
                Grid.SetRow(chk, y);
                Grid.SetColumn(chk, 1);
            }

            // Adds a spin edit bound two-way to the named property and limited to 0..max; its name
            // is NEdit plus the item, so Enum.Parse throws if EVNames lacks that member.
            void AddNumericEdit(int y, string bindPath, double max)
            {
                SpinControlTextBox spin = new SpinControlTextBox
                {
                    MinWidth = 200,
                    FontSize = UILib.Size19,
                    DataContext = this,
                    Height = 30,
                    Margin = new Thickness(10, 0, 0, 0),
                    Name = ((UILib.EVNames)Enum.Parse(typeof(UILib.EVNames), $"NEdit{item}")).ToString(),
                    Min = 0,
                    Max = max,
                };
                //form a binding with the property
                spin.SetBinding(SpinControlTextBox.ValueProperty, new Binding(bindPath)
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                });

                mGrid.Children.Add(spin);
                Grid.SetRow(spin, y);
                Grid.SetColumn(spin, 1);
            }
            #endregion

        }

        /// <summary>
        /// The detour properties do not notify, so each of these handlers sets IsDirty itself. The
        /// handlers are unguarded, so they also run when UpdateFilm changes a box's value in code.
        /// </summary>
        void OnLargeCornerDetoursChanged(object sender, SelectionChangedEventArgs e)
        {
            LargeCornerDetours = (ECornerDetours)mLargeCornerDetours.SelectedValue;
            IsDirty = true;
        }

        void OnMediumCornerDetoursChanged(object sender, SelectionChangedEventArgs e)
        {
            MediumCornerDetours = (ECornerDetours)mMediumCornerDetours.SelectedValue;
            IsDirty = true;
        }

        void OnSmallCornerDetoursChanged(object sender, SelectionChangedEventArgs e)
        {
            SmallCornerDetours = (ECornerDetours)mSmallCornerDetours.SelectedValue;
            IsDirty = true;
        }

        /// <summary>
        /// Called by every notifying setter with the property name supplied by CallerMemberName. It
        /// also sets IsDirty, which is why code that loads values has to clear the flag afterwards.
        /// </summary>
        void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            IsDirty = true;
        }

        /// <summary>
        /// Cancel, or OK with nothing changed, just closes. On OK with changes the user is asked
        /// whether to recompute tooling; a no closes without applying anything, not even the part
        /// gap or the selections.
        /// </summary>
        void OnClicked(bool ok)
        {
            if (ok && IsDirty)
            {
                if(!PromptBox.AskYesNo(EMsg.RecomputeTooling.X(), true))
                {
                    Close();
                    return;
                }
                // The part gap goes back to the layout before the page is resolved, so it is
                // applied whether or not a page matches.
                mLayout.SettingsCAM.Layout.Nest.PartGap = PartGap;
                // Looks up the page that matches the page name and all six selections exactly, or
                // else the first page that matches the selections (a film pick keeps the old name).
                // If there is no match, mPage becomes null; the configuration below still takes
                // the selections and a null LaserPage, and no rule or corner data is written.
                Func<LaserDBPage, bool> match = x => x.MatrlName == mSelMaterial
                    && x.Thickness == mSelThickness
                    && x.Nozzle == mSelNozzDia
                    && x.Gas == mSelGasType
                    && x.SurfaceTreatment == mSelTreatment
                    && x.Film == mSelFilm;
                mPage = mLaserDBPages.FirstOrDefault(x => x.Name == mPageName && match(x)) ?? mLaserDBPages.FirstOrDefault(match);

                ((IStepCollection)mLayout).Config.MaterialName = mSelMaterial;
                ((IStepCollection)mLayout).Config.Thickness = mSelThickness;
                ((IStepCollection)mLayout).Config.SurfaceTreatment = mSelTreatment;
                ((IStepCollection)mLayout).Config.Film = mSelFilm;
                ((IStepCollection)mLayout).Config.LaserPage = mPage;
                if (mPage != null)
                {
                    // The LTT record is found by page name, the same lookup Populate uses.
                    var ltt = mDBData.LTTDatum.FirstOrDefault(x => x.General.PageName == mPage.Name);
                    if (ltt != null)
                    {
                        // An unticked CornerDwell box stores no dwell time, as the LTT keeps only the time.
                        if (!CornerDwell) CornerDwellTime = 0;
                        // The dwell time is written both to the LTT record and to the page's own
                        // settings.
                        ltt.GeneralCut.CornerCoolingTime = CornerDwellTime;
                        mPage.Settings.CornerDwellTime = (float)CornerDwellTime;
                        // The flag is derived from the time, with 0.001 as the threshold. A dwell
                        // time of 0 or 0.0005 turns dwell off, and 0.5 turns it on.
                        mPage.Settings.CornerDwell = CornerDwellTime > 0.001;
                        // The rule is found by the name that the LTT record points to; the saves,
                        // corner class updates and tooling run below happen only when that rule
                        // exists.
                        var idx = mDBData.RuleDatum.IndexOf(x => x.Name == ltt.General.RuleName);
                        if (idx != -1)
                        {
                            var rdata = mDBData.RuleDatum[idx];
                            //RULE DATA
                            rdata.LargeReducedApp = LargeReducedApproachMode ? 2 : 0;
                            rdata.MediumReducedApp = MediumReducedApproachMode ? 2 : 0;
                            rdata.SmallReducedApp = SmallReducedApproachMode ? 2 : 0;
                            // The no-corner-processing angle is stored as the rule's maximum round
                            // angle.
                            rdata.LargeMaxRoundAngle = LargeNoCornerProcAngle;
                            rdata.MediumMaxRoundAngle = MediumNoCornerProcAngle;
                            rdata.SmallMaxRoundAngle = SmallNoCornerProcAngle;
                            // Each detour choice becomes a loop flag and a round flag, 1 or 0.
                            // Both combined choices write the same pair of flags; PreferredLoop is
                            // not written here, so Populate reads them back as RoundAndLoop or
                            // LoopAndRounding depending on the value already in the rule.
                            switch (LargeCornerDetours)
                            {
                            case ECornerDetours.LoopAndRounding:
                            case ECornerDetours.RoundAndLoop:
                                rdata.LargeIsLoop = 1;
                                rdata.LargeIsRound = 1;
                                break;
                            case ECornerDetours.Loop:
                                rdata.LargeIsLoop = 1;
                                rdata.LargeIsRound = 0;
                                break;
                            case ECornerDetours.Rounding:
                                rdata.LargeIsRound = 1;
                                rdata.LargeIsLoop = 0;
                                break;
                            case ECornerDetours.CornerCutoff:
                                rdata.LargeIsLoop = 0;
                                rdata.LargeIsRound = 0;
                                break;
                            }
                            switch (MediumCornerDetours)
                            {
                            case ECornerDetours.LoopAndRounding:
                            case ECornerDetours.RoundAndLoop:
                                rdata.MediumIsLoop = 1;
                                rdata.MediumIsRound = 1;
                                break;
                            case ECornerDetours.Loop:
                                rdata.MediumIsLoop = 1;
                                rdata.MediumIsRound = 0;
                                break;
                            case ECornerDetours.Rounding:
                                rdata.MediumIsRound = 1;
                                rdata.MediumIsLoop = 0;
                                break;
                            case ECornerDetours.CornerCutoff:
                                rdata.MediumIsLoop = 0;
                                rdata.MediumIsRound = 0;
                                break;
                            }
                            switch (SmallCornerDetours)
                            {
                            case ECornerDetours.LoopAndRounding:
                            case ECornerDetours.RoundAndLoop:
                                rdata.SmallIsLoop = 1;
                                rdata.SmallIsRound = 1;
                                break;
                            case ECornerDetours.Loop:
                                rdata.SmallIsLoop = 1;
                                rdata.SmallIsRound = 0;
                                break;
                            case ECornerDetours.Rounding:
                                rdata.SmallIsRound = 1;
                                rdata.SmallIsLoop = 0;
                                break;
                            case ECornerDetours.CornerCutoff:
                                rdata.SmallIsLoop = 0;
                                rdata.SmallIsRound = 0;
                                break;
                            }
                            // The ideal rounding radius is stored as the maximum of the rounding
                            // range.
                            rdata.LargeMinCornerRoundingRadius = LargeMinCornerRoundingRadius;
                            rdata.LargeMaxCornerRoundingRadius = LargeIdealCornerRoundingRadius;
                            rdata.MediumMinCornerRoundingRadius = MediumMinCornerRoundingRadius;
                            rdata.MediumMaxCornerRoundingRadius = MediumIdealCornerRoundingRadius;
                            rdata.SmallMinCornerRoundingRadius = SmallMinCornerRoundingRadius;
                            rdata.SmallMaxCornerRoundingRadius = SmallIdealCornerRoundingRadius;
                            // Each maximum loop radius is twice the minimum, for example 2.5 gives
                            // 5; Populate reads back only the minimum.
                            rdata.LargeMinLoopRadius = LargeMinCornerLoopingRadius;
                            rdata.LargeMaxLoopRadius = LargeMinCornerLoopingRadius * 2;
                            rdata.MediumMinLoopRadius = MediumMinCornerLoopingRadius;
                            rdata.MediumMaxLoopRadius = MediumMinCornerLoopingRadius * 2;
                            rdata.SmallMinLoopRadius = SmallMinCornerLoopingRadius;
                            rdata.SmallMaxLoopRadius = SmallMinCornerLoopingRadius * 2;

                            // The edited rule is stored back at the index where it was found, and
                            // the database is saved before the page's corner classes are changed.
                            Settings.LaserDBData.RuleDatum[idx] = rdata;
                            Settings.LaserDBData.Save(0);

                            // First throws if the page has no corner class with this exact name,
                            // so pages used here need classes named Large, Medium and Small.
                            var lLc = mPage.GetCCs().First(c => c.Name == "Large");
                            // The corner class stores reduced approach as 0.8 or 0, unlike the 2
                            // or 0 in the rule.
                            lLc.Settings.ReducedApp = LargeReducedApproachMode ? 0.8f : 0;
                            lLc.Settings.NoCornerProcAngle = (float)LargeNoCornerProcAngle;
                            lLc.Settings.CornerDetours = LargeCornerDetours;
                            // The ranges use the same pairs written to the rule: min to ideal for
                            // rounding, and min to twice min for looping.
                            lLc.Settings.CornerRoundingRadius = new DRange(LargeMinCornerRoundingRadius, LargeIdealCornerRoundingRadius);
                            lLc.Settings.CornerLoopingRadius = new DRange(LargeMinCornerLoopingRadius, LargeMinCornerLoopingRadius * 2);

                            var mLc = mPage.GetCCs().First(c => c.Name == "Medium");
                            mLc.Settings.ReducedApp = MediumReducedApproachMode ? 0.8f : 0;
                            mLc.Settings.NoCornerProcAngle = (float)MediumNoCornerProcAngle;
                            mLc.Settings.CornerDetours = MediumCornerDetours;
                            mLc.Settings.CornerRoundingRadius = new DRange(MediumMinCornerRoundingRadius, MediumIdealCornerRoundingRadius);
                            mLc.Settings.CornerLoopingRadius = new DRange(MediumMinCornerLoopingRadius, MediumMinCornerLoopingRadius * 2);

                            var smLc = mPage.GetCCs().First(c => c.Name == "Small");
                            smLc.Settings.ReducedApp = SmallReducedApproachMode ? 0.8f : 0;
                            smLc.Settings.NoCornerProcAngle = (float)SmallNoCornerProcAngle;
                            smLc.Settings.CornerDetours = SmallCornerDetours;
                            smLc.Settings.CornerRoundingRadius = new DRange(SmallMinCornerRoundingRadius, SmallIdealCornerRoundingRadius);
                            smLc.Settings.CornerLoopingRadius = new DRange(SmallMinCornerLoopingRadius, SmallMinCornerLoopingRadius * 2);

                            // Saves the machine's laser database, then reruns cut tooling with the
                            // pierce algorithm flag for every part of the layout.
                            Settings.CutMac.LaserDB.Save();

                            mLayout.Parts.ForEach(x => x.Part.CutTech.DoCutTooling(EDoFlags.PierceAlgorithm));
                        }
                    }
                }
            }
            // Reached on cancel, on OK without changes, and on OK after applying; only the no
            // answer to the prompt closes earlier.
            Close();
        }

        /// <summary>
        /// Loads the corner settings of the named page from the LTT record with that page name and
        /// from the rule that record names. If either is missing, the properties keep their earlier
        /// values, for example those of the page shown before. Most assignments go through
        /// notifying setters, so callers end up with a dirty dialog and refreshed bound controls.
        /// </summary>
        void Populate(string pageName)
        {
            var ltt = mDBData.LTTDatum.FirstOrDefault(x => x.General.PageName == pageName);
            if (ltt != null)
            {
                CornerDwellTime = (double)ltt.GeneralCut.CornerCoolingTime;
                // Dwell counts as on above 0.001, the same threshold OnClicked uses, so a stored
                // 0.0005 shows an unticked box with a time of 0.0005.
                CornerDwell = CornerDwellTime > 0.001;
                var rule = mDBData.RuleDatum.FirstOrDefault(x => x.Name == ltt.General.RuleName);
                if (rule != null)
                {
                    // Only the value 2 reads as on; 1 or any other value shows as off.
                    LargeReducedApproachMode = rule.LargeReducedApp == 2;
                    MediumReducedApproachMode = rule.MediumReducedApp == 2;
                    SmallReducedApproachMode = rule.SmallReducedApp == 2;
                    LargeNoCornerProcAngle = rule.LargeMaxRoundAngle;
                    MediumNoCornerProcAngle = rule.MediumMaxRoundAngle;
                    SmallNoCornerProcAngle = rule.SmallMaxRoundAngle;

                    // PreferredLoop decides the order only when both flags are set: 1 gives
                    // LoopAndRounding and any other value gives RoundAndLoop. The same value is
                    // used for all three classes.
                    bool l = rule.PreferredLoop != 1;
                    // A flag counts as set only when it equals 1; for example round 1 and loop 0
                    // gives Rounding, and both 0 gives CornerCutoff.
                    bool r = rule.LargeIsRound == 1;
                    bool lp = rule.LargeIsLoop == 1;
                    if (r || lp)
                    {
                        if (r && lp)
                        {
                            LargeCornerDetours = l ? ECornerDetours.RoundAndLoop : ECornerDetours.LoopAndRounding;
                        }
                        else if (r)
                        {
                            LargeCornerDetours = ECornerDetours.Rounding;
                        }
                        else if (lp)
                        {
                            LargeCornerDetours = ECornerDetours.Loop;
                        }
                    }
                    else
                    {
                        LargeCornerDetours = ECornerDetours.CornerCutoff;
                    }

                    r = rule.MediumIsRound == 1;
                    lp = rule.MediumIsLoop == 1;
                    if (r || lp)
                    {
                        if (r && lp)
                        {
                            MediumCornerDetours = l ? ECornerDetours.RoundAndLoop : ECornerDetours.LoopAndRounding;
                        }
                        else if (r)
                        {
                            MediumCornerDetours = ECornerDetours.Rounding;
                        }
                        else if (lp)
                        {
                            MediumCornerDetours = ECornerDetours.Loop;
                        }
                    }
                    else
                    {
                        MediumCornerDetours = ECornerDetours.CornerCutoff;
                    }

                    r = rule.SmallIsRound == 1;
                    lp = rule.SmallIsLoop == 1;
                    if (r || lp)
                    {
                        if (r && lp)
                        {
                            SmallCornerDetours = l ? ECornerDetours.RoundAndLoop : ECornerDetours.LoopAndRounding;
                        }
                        else if (r)
                        {
                            SmallCornerDetours = ECornerDetours.Rounding;
                        }
                        else if (lp)
                        {
                            SmallCornerDetours = ECornerDetours.Loop;
                        }
                    }
                    else
                    {
                        SmallCornerDetours = ECornerDetours.CornerCutoff;
                    }

                    // Ideal rounding comes from the rule's maximum; the maximum loop radius is not
                    // read because OnClicked derives it as twice the minimum.
                    LargeMinCornerRoundingRadius = rule.LargeMinCornerRoundingRadius;
                    LargeIdealCornerRoundingRadius = rule.LargeMaxCornerRoundingRadius;
                    MediumMinCornerRoundingRadius = rule.MediumMinCornerRoundingRadius;
                    MediumIdealCornerRoundingRadius = rule.MediumMaxCornerRoundingRadius;
                    SmallMinCornerRoundingRadius = rule.SmallMinCornerRoundingRadius;
                    SmallIdealCornerRoundingRadius = rule.SmallMaxCornerRoundingRadius;
                    LargeMinCornerLoopingRadius = rule.LargeMinLoopRadius;
                    MediumMinCornerLoopingRadius = rule.MediumMinLoopRadius;
                    SmallMinCornerLoopingRadius = rule.SmallMinLoopRadius;
                }
            }
        }

        /// <summary>
        /// First step of the cascade: records the material, keeps the pages with that lower-cased
        /// material name, and continues into the thickness step. Each later step keeps its stored
        /// selection while it is still offered, so rerunning the cascade from here leaves valid
        /// selections alone.
        /// </summary>
        void UpdateMaterialPages(string material)
        {
            // Setting the box in code does not restart the cascade, because OnMaterialChanged acts
            // only on user input.
            mMaterial.SelectedItem = material;
            mSelMaterial = material;
            mMaterialPages = mLaserDBPages.Where(a => a.MatrlName.ToLower() == material.ToLower());
            UpdateThickness();
        }

        /// <summary>
        /// Offers the distinct thicknesses of the material in ascending order. A stored thickness
        /// that is NaN or not offered is replaced by the smallest; for example a stored 3 with 1, 2
        /// and 5 on offer becomes 1.
        /// </summary>
        void UpdateThickness()
        {
            var thicknesses = mMaterialPages
                .Select(b => b.Thickness)
                .Distinct()
                .OrderBy(x => x);
            mThickness.ItemsSource = thicknesses;
            var selThickness = mSelThickness;
            if (float.IsNaN(mSelThickness) || !thicknesses.Contains(mSelThickness))
            {
                selThickness = thicknesses.First();
                mSelThickness = selThickness;
            }
            mThickness.SelectedItem = selThickness;
            UpdateThicknessPages(selThickness);
        }

        /// <summary>
        /// Keeps the pages whose thickness passes EQ against the chosen value, then moves on to the
        /// nozzle step.
        /// </summary>
        void UpdateThicknessPages(float thickness)
        {
            mThicknessPages = mMaterialPages
                .Where(a => a.Thickness.EQ(thickness));
            UpdateNozzleDiameter();
        }

        /// <summary>
        /// Offers the distinct nozzles in database order, and a blank or unoffered stored nozzle
        /// becomes the first one. Nozzles that differ only in case appear as separate entries, but
        /// the next step matches them ignoring case, so either pick keeps the pages of both.
        /// </summary>
        void UpdateNozzleDiameter()
        {
            var nozzles = mThicknessPages
                .Select(a => a.Nozzle)
                .Distinct();
            mNozzleDiameter.ItemsSource = nozzles;
            var mNozzleDia = mSelNozzDia;
            if (string.IsNullOrWhiteSpace(mNozzleDia) || !nozzles.Contains(mNozzleDia))
            {
                mNozzleDia = nozzles.First();
                mSelNozzDia = mNozzleDia;
            }
            mNozzleDiameter.SelectedItem = mNozzleDia;
            UpdateNozzleDiaPages(mNozzleDia);
        }

        void UpdateNozzleDiaPages(string dia)
        {
            mNozzleDiaPages = mThicknessPages
                .Where(a => a.Nozzle.ToLower() == dia.ToLower());
            UpdateGasType();
        }

        /// <summary>
        /// Offers one entry per gas display text; when two gases show the same text, the gas of the
        /// first page is kept. If the stored gas's text is not offered, the first entry is chosen.
        /// </summary>
        void UpdateGasType()
        {
            var gastypes = new Dictionary<string, EGasTypes>();
            foreach (var page in mNozzleDiaPages)
            {
                if (!gastypes.ContainsKey(page.Gas.X()))
                {
                    gastypes.Add(page.Gas.X(), page.Gas);
                }
            }
            mGasType.ItemsSource = gastypes;
            if (!gastypes.ContainsKey(mSelGasType.X()))
            {
                mSelGasType = gastypes.First().Value;
            }
            mGasType.SelectedValue = mSelGasType;
            UpdateGasTypes(mSelGasType);
        }

        void UpdateGasTypes(EGasTypes gasType)
        {
            mGasTypes = mNozzleDiaPages
                .Where(a => a.Gas == gasType);
            UpdateTreatment();
        }

        /// <summary>
        /// When the gas leaves no treatments, the selection is cleared and the cascade stops there,
        /// so the film box, page box and corner settings keep their previous values.
        /// </summary>
        void UpdateTreatment()
        {
            var treatment = new Dictionary<string, ETreatment>();
            foreach (var page in mGasTypes)
            {
                if (!treatment.ContainsKey(page.SurfaceTreatment.X()))
                {
                    treatment.Add(page.SurfaceTreatment.X(), page.SurfaceTreatment);
                }
            }
            if (treatment.Count == 0)
            {
                mTreatment.SelectedIndex = -1;
                return;
            }
            mTreatment.ItemsSource = treatment;
            if (!treatment.ContainsKey(mSelTreatment.X()))
            {
                mSelTreatment = treatment.First().Value;
            }
            mTreatment.SelectedValue = mSelTreatment;
            UpdateTreatmentPages(mSelTreatment);
        }

        void UpdateTreatmentPages(ETreatment treatment)
        {
            mTreatmentPages = mGasTypes.Where(a => a.SurfaceTreatment == treatment);
            UpdateFilm();
        }

        /// <summary>
        /// Last step: chooses a film the same way the other steps do, then resolves the page. A
        /// page with the stored name and all six selections wins; otherwise the first page with the
        /// six selections is taken and its name adopted, as happens after a material change. With
        /// no match the method returns, and the page box and corner values stay as they were.
        /// </summary>
        void UpdateFilm()
        {
            var filmTypes = new Dictionary<string, EFilm>();
            foreach (var page in mTreatmentPages)
            {
                if (!filmTypes.ContainsKey(page.Film.X()))
                {
                    filmTypes.Add(page.Film.X(), page.Film);
                }
            }
            if (filmTypes.Count == 0)
            {
                mFilm.SelectedIndex = -1;
                return;
            }
            mFilm.ItemsSource = filmTypes;
            if (!filmTypes.ContainsKey(mSelFilm.X()))
            {
                mSelFilm = filmTypes.First().Value;
            }
            mFilm.SelectedValue = mSelFilm;

            var p = mLaserDBPages.FirstOrDefault(x => x.Name == mPageName
                    && x.MatrlName == mSelMaterial
                    && x.Thickness == mSelThickness
                    && x.Nozzle == mSelNozzDia
                    && x.Gas == mSelGasType
                    && x.SurfaceTreatment == mSelTreatment
                    && x.Film == mSelFilm);
            if (p == null)
            {
                p = mLaserDBPages.FirstOrDefault(x => x.MatrlName == mSelMaterial
                    && x.Thickness == mSelThickness
                    && x.Nozzle == mSelNozzDia
                    && x.Gas == mSelGasType
                    && x.SurfaceTreatment == mSelTreatment
                    && x.Film == mSelFilm);
                if(p == null)
                {
                    return;
                }
                mPageName = p.Name;
            }
            // Setting the page box raises OnDBChanged when the name changes, which copies that
            // page's values back into the selections; they already match the page found here.
            mDBPages.SelectedItem = p.Name;
            // Reloads the corner settings for the resolved page, replacing any unsaved edits in
            // the bound fields.
            Populate(mDBPages.SelectedItem.ToString());
            // The detour boxes are not bound, so they are shown the values Populate loaded.
            mLargeCornerDetours.SelectedValue = LargeCornerDetours;
            mMediumCornerDetours.SelectedValue = MediumCornerDetours;
            mSmallCornerDetours.SelectedValue = SmallCornerDetours;
        }

        /// <summary>
        /// Runs both for user picks and for code that sets the page box. It copies the chosen
        /// page's six values into the stored selections one at a time: a value already offered in
        /// its box is selected directly, and one that is not reruns the cascade from the material,
        /// which keeps the stored values that are offered and replaces the rest with the first
        /// offered.
        /// </summary>
        void OnDBChanged(object sender, SelectionChangedEventArgs e)
        {
            // Page names are matched exactly; an unknown name changes nothing.
            var selPage = mLaserDBPages.FirstOrDefault(x => x.Name == mDBPages.SelectedItem.ToString());
            if (selPage == null)
            {
                return;
            }
            mPageName = selPage.Name;
            // Assigning the material box in code does not run OnMaterialChanged, so the material
            // filter is refreshed only when a later check reruns the cascade.
            mMaterial.SelectedItem = mSelMaterial = selPage.MatrlName;
            mSelThickness = selPage.Thickness;
            if (!mThickness.Items.Contains(mSelThickness))
            {
                UpdateMaterialPages(mSelMaterial);
            }
            else
            {
                mThickness.SelectedItem = selPage.Thickness;
            }
            mSelNozzDia = selPage.Nozzle;
            if (!mNozzleDiameter.Items.Contains(mSelNozzDia))
            {
                UpdateMaterialPages(mSelMaterial);
            }
            else
            {
                mNozzleDiameter.SelectedItem = selPage.Nozzle;
            }
            mSelGasType = selPage.Gas;
            if (!mGasType.Items.Contains(mSelGasType))
            {
                UpdateMaterialPages(mSelMaterial);
            }
            else
            {
                mGasType.SelectedItem = selPage.Gas;
            }
            mSelTreatment = selPage.SurfaceTreatment;
            if (!mTreatment.Items.Contains(mSelTreatment))
            {
                UpdateMaterialPages(mSelMaterial);
            }
            else
            {
                mTreatment.SelectedItem = selPage.SurfaceTreatment;
            }
            mSelFilm = selPage.Film;
            if (!mFilm.Items.Contains(mSelFilm))
            {
                UpdateMaterialPages(mSelMaterial);
            }
            else
            {
                mFilm.SelectedItem = selPage.Film;
            }
        }

        /// <summary>
        /// The IsMouseOver and IsKeyboardFocusWithin guards in these handlers react only to changes
        /// the user makes with the mouse or keyboard. Selections set by the cascade in code are
        /// ignored, which prevents the cascade from re-entering itself.
        /// </summary>
        void OnFilmChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mFilm.IsMouseOver || mFilm.IsKeyboardFocusWithin)
            {
                // Film is the last step, so picking a film changes the stored selection only. The
                // page box is not re-resolved until the cascade runs again; OK resolves the page
                // from the selections.
                var film = (KeyValuePair<string, EFilm>)mFilm.SelectedItem;
                mSelFilm = film.Value;
                IsDirty = true;
            }
        }

        /// <summary>
        /// A user's treatment pick narrows the pages and reruns only the film step and the page
        /// lookup.
        /// </summary>
        void OnTreatmentChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mTreatment.IsMouseOver || mTreatment.IsKeyboardFocusWithin)
            {
                var treat = (KeyValuePair<string, ETreatment>)mTreatment.SelectedItem;
                mSelTreatment = treat.Value;
                UpdateTreatmentPages(mSelTreatment);
                IsDirty = true;
            }
        }

        /// <summary>
        /// A thickness pick reruns the cascade from the nozzle step onward; IsDirty is not set
        /// here, but it becomes true when UpdateFilm reaches Populate and loads values.
        /// </summary>
        void OnThicknessChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mThickness.IsMouseOver || mThickness.IsKeyboardFocusWithin)
            {
                mSelThickness = (float)mThickness.SelectedItem;
                UpdateThicknessPages(mSelThickness);
            }
        }

        /// <summary>
        /// SelectedItem holds the nozzle string itself, because this box lists plain strings.
        /// </summary>
        void OnNozzleDiaChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mNozzleDiameter.IsMouseOver || mNozzleDiameter.IsKeyboardFocusWithin)
            {
                var dia = mNozzleDiameter.SelectedItem.ToString();
                mSelNozzDia = dia;
                UpdateNozzleDiaPages(dia);
                IsDirty = true;
            }
        }

        /// <summary>
        /// The gas box lists dictionary entries, so SelectedItem is a pair whose Value is the enum.
        /// </summary>
        void OnGasTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mGasType.IsMouseOver || mGasType.IsKeyboardFocusWithin)
            {
                var gastype = (KeyValuePair<string, EGasTypes>)mGasType.SelectedItem;
                mSelGasType = gastype.Value;
                UpdateGasTypes(mSelGasType);
                IsDirty = true;
            }
        }

        /// <summary>
        /// A material pick restarts the whole cascade; as with thickness, the dialog becomes dirty
        /// only when Populate loads values for a resolved page.
        /// </summary>
        void OnMaterialChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mMaterial.IsMouseOver || mMaterial.IsKeyboardFocusWithin)
            {
                mSelMaterial = mMaterial.SelectedItem.ToString();
                UpdateMaterialPages(mSelMaterial);
            }
        }
    }
}
