/*
 * Builds a scrollable WPF editor for a contour's laser settings and an optional laser-page
 * selector. Setting LaserPage parses the page name, looks the page up in Settings.LaserBook and
 * then rebuilds the whole content. Pierce, cut, end and wire-joint editors bind two-way to paths
 * on the DataContext, and user edits raise OnPropChanged with the first segment of the edited
 * path. The six laser-page combo boxes form a cascade: material, thickness, nozzle diameter, gas
 * type, treatment and film. Each step narrows the page set of the step before it and refills the
 * next box. The film step rebuilds the page name and raises OnLaserPageChanged.
 */
using CAMLib;
using CUILib;
using LaserTableConfigurator;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Vulcan
{
    internal class LaserMethods : UserControl
    {
        /// <summary>
        /// Only sets colours and orientation; no content exists until LaserPage is first set to a
        /// non-null value.
        /// </summary>
        public LaserMethods(bool iPortrait)
        {
            this.Background = UILib.CtrlsPageBgrd;
            this.Foreground = UILib.MacSettingsInnerTxt;
            IsPortrait = iPortrait;
        }

        /// <summary>
        /// Read only inside SetContent, so a change takes effect at the next rebuild: true stacks
        /// the sections in rows, false places them side by side in columns.
        /// </summary>
        public bool IsPortrait { get; set; }

        public string LaserPage
        {
            get => mPage;
            set
            {
                // The comparison ignores case, so "STEEL_..." after "steel_..." neither reparses
                // nor rebuilds. Clearing mCurrentPage first means a name that fails to resolve
                // leaves the laser-page section out of the rebuilt content.
                if (value == null || mPage?.ToLower() == value.ToLower()) return;
                mCurrentPage = null;
                mPage = value;
                // This must run before SetContent, which tests mCurrentPage and, through
                // MakeLaserPageItems and UpdateMaterial, reads mDBBook and mCurrentPage.
                UpdateLaserpage(mPage);
                SetContent();
            }
        }

        #region Variables

        string mPage;
        /// <summary>
        /// Check boxes that carry a tooltip, together with their labels, are collected here.
        /// ShowAdvancedOptions shows or collapses them as a group.
        /// </summary>
        List<UIElement> mAdvanced = new List<UIElement>();
        Grid? mWireJointPanel;
        /// <summary>
        /// The editor lists are kept only so DetachEvents can unhook the handlers that GetElem
        /// attached.
        /// </summary>
        List<CheckBox> mCheckBoxes = new List<CheckBox>();
        List<ComboBox> mComboBoxes = new List<ComboBox>();
        LaserDBPage? mCurrentPage; //Current Laserpage we show configuration
        LaserDBBook? mDBBook; // Current laserbook with the configuration of that laserpage

        ComboBox? mFilm;
        ComboBox? mGasType;
        ComboBox? mMaterial;
        ComboBox? mNozzleDia;
        ComboBox? mThickness;
        ComboBox? mTreatment;

        /// <summary>
        /// Each page subset filters the one before it. Material pages come from the book, thickness
        /// pages from material pages, nozzle pages from thickness pages, gas pages from nozzle
        /// pages, and treatment pages from gas pages. They are deferred LINQ queries, evaluated
        /// each time they are enumerated.
        /// </summary>
        IEnumerable<LaserDBPage>? mGasPages;
        IEnumerable<LaserDBPage>? mMaterialPages;

        IEnumerable<LaserDBPage>? mNozzleDiaPages;
        IEnumerable<LaserDBPage>? mThicknessPages;
        IEnumerable<LaserDBPage>? mTreatmentPages;

        CheckBox? mShowAdv;

        #endregion Variables

        #region Events

        /// <summary>
        /// Raised by SetPageName after a cascade step settles on a page and mPage is rewritten.
        /// </summary>
        public event Action? OnLaserPageChanged;

        /// <summary>
        /// The argument is the control's Tag, the first segment of its binding path; for example,
        /// "PierceMethod" for "PierceMethod.Beam".
        /// </summary>
        public event Action<string>? OnPropChanged;

        #endregion Events

        #region GUI

        /// <summary>
        /// Does nothing before the first rebuild. Each rebuild creates a new panel, so a visibility
        /// set earlier is not carried over.
        /// </summary>
        public void ShowWirejointPanel(bool iShow)
        {
            if (mWireJointPanel != null) mWireJointPanel.Visibility = iShow ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Chooses the editor from the value type: a check box for bool, a spin box for double, and
        /// otherwise a combo box of enum values. Each control's Name comes from Enum.Parse on
        /// UILib.EVNames, which throws if no member matches. Every path used here therefore needs a
        /// matching name.
        /// </summary>
        FrameworkElement GetElem(string property, Type type)
        {
            var lBinding = new Binding(property) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };

            string lName = property.Split('.')[0];
            if (type == typeof(bool))
            {
                // "HasWireJoint" has no dot, so Split('.')[1] would throw for it.
                // "LaserEndMethod.Beam" would give the same "BeamChkBox" as "PierceMethod.Beam",
                // so it gets "EndBeamChkBox" instead.
                string? lTitle = property == nameof(NCContour.HasWireJoint) ? "HasWireJointChkBox" : property == "LaserEndMethod.Beam" ? "EndBeamChkBox" : property.Split('.')[1] + "ChkBox";
                var lCheckBox = new CheckBox() { Tag = lName, Name = Enum.Parse<UILib.EVNames>(lTitle).ToString() };
                lCheckBox.SetBinding(CheckBox.IsCheckedProperty, lBinding);
                lCheckBox.Click += OnCheckBoxClick;
                mCheckBoxes.Add(lCheckBox);
                return lCheckBox;
            }
            else if (type == typeof(double))
            {
                // The name uses the first segment: "ZRetract.Height" becomes "NEditZRetract" and
                // "WireJointWidth" becomes "NEditWireJointWidth".
                var lNumTxt = new SpinControlTextBox() { Height = 30, Width = 150, Tag = lName, Name = (Enum.Parse<UILib.EVNames>("NEdit" + lName)).ToString() };
                if (property == nameof(NCContour.WireJointWidth))
                {
                    lNumTxt.Min = 0;
                    lNumTxt.Max = Lib.MaxWireJointDist;
                }
                lNumTxt.SetBinding(SpinControlTextBox.ValueProperty, lBinding);
                lNumTxt.ValueChanged += delegate
                {
                    FirePropChanged(lNumTxt);
                };
                return lNumTxt;
            }
            else //EnumType
            {
                // Maps each enum value's display text (X()) to the value itself. Dictionary.Add
                // throws if two values share a text. A type not listed here gets an empty list.
                var lKVP = new Dictionary<string, object>();
                if (type == typeof(EPierceType))
                    foreach (var item in Enum.GetValues<EPierceType>())
                        lKVP.Add(item.X(), item);
                else if (type == typeof(ECutProcess))
                    foreach (var item in Enum.GetValues<ECutProcess>())
                        lKVP.Add(item.X(), item);
                else if (type == typeof(EContourType))
                    foreach (var item in Enum.GetValues<EContourType>())
                        lKVP.Add(item.X(), item);
                else if (type == typeof(EDistanceRegulation))
                    foreach (var item in Enum.GetValues<EDistanceRegulation>())
                        lKVP.Add(item.X(), item);
                else if (type == typeof(EZRetract))
                    foreach (var item in Enum.GetValues<EZRetract>())
                        lKVP.Add(item.X(), item);

                var lCBox = new ComboBox()
                {
                    ItemsSource = lKVP,
                    DisplayMemberPath = "Key",
                    SelectedValuePath = "Value",
                    MinWidth = 175,
                    Tag = lName,
                    Name = (Enum.Parse<UILib.EVNames>(property.Split('.')[1] + "CBox")).ToString()
                };
                // The bound value reaches SelectedIndex through ValueToIndexConverter. The index
                // it yields has to line up with this list, which is filled in Enum.GetValues
                // order.
                lBinding.Converter = new ValueToIndexConverter();
                lCBox.SetBinding(ComboBox.SelectedIndexProperty, lBinding);
                // OnComboSelectionChanged ignores changes made while the drop-down is closed.
                // Selections driven by the binding therefore raise no OnPropChanged.
                lCBox.SelectionChanged += OnComboSelectionChanged;
                mComboBoxes.Add(lCBox);
                return lCBox;
            }
        }

        void FirePropChanged(FrameworkElement elem)
        {
            OnPropChanged?.Invoke(elem.Tag.ToString());
        }

        /// <summary>
        /// Lays out one section in two columns, an auto-width label and a star editor. Row 0 holds
        /// the title, row 1 the separator and row i+2 entry i. A tuple is (tooltip, label text,
        /// binding path, value type). The first loop adds both columns and the first two rows
        /// together.
        /// </summary>
        Grid MakeItems(string title, List<(string, string, string, Type)> info)
        {
            Grid lGrid = new() { Margin = new Thickness(10, 15, 10, 0) };

            for (int i = 0; i < 2; i++)
            {
                var lCol = new ColumnDefinition();
                if (i == 0) lCol.Width = GridLength.Auto;
                lGrid.ColumnDefinitions.Add(lCol);
                lGrid.RowDefinitions.Add(new() { Height = GridLength.Auto });
            }

            lGrid.Children.Add(new TextBlock()
            {
                Text = title,
                FontSize = UILib.Size19,
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Left,
            });
            var lLine = new Separator(); lGrid.Children.Add(lLine);
            Grid.SetRow(lLine, 1);
            Grid.SetColumnSpan(lLine, 2);
            for (int i = 0; i < info.Count; i++)
            {
                (string? lTooltip, string lContent, string prop, Type type) = info[i];

                var lRow = new RowDefinition() { Height = System.Windows.GridLength.Auto };
                lGrid.RowDefinitions.Add(lRow);

                var lLbl = new TextBlock()
                {
                    Text = lContent,
                    FontSize = UILib.Size17,
                    TextWrapping = TextWrapping.Wrap,
                    Width = 120,
                    TextAlignment = TextAlignment.Right,
                    Margin = new Thickness(7),
                    ToolTip = lTooltip
                };
                lGrid.Children.Add(lLbl);
                Grid.SetRow(lLbl, i + 2);

                var lItem = GetElem(prop, type);
                // Only check boxes that have a tooltip count as advanced. A null tooltip, as on
                // PierceID, keeps an entry always visible; numeric and enum editors stay visible
                // even with a tooltip.
                if (lItem is CheckBox && !string.IsNullOrEmpty(lTooltip))
                {
                    mAdvanced.Add(lItem);
                    mAdvanced.Add(lLbl);
                }
                lItem.Margin = new Thickness(7);
                lItem.ToolTip = lTooltip;
                lItem.HorizontalAlignment = HorizontalAlignment.Left;
                lGrid.Children.Add(lItem);
                Grid.SetRow(lItem, i + 2);
                Grid.SetColumn(lItem, 1);
            }

            return lGrid;
        }

        /// <summary>
        /// Adds one labelled combo box per ELaserMsg member, taking the first six in Enum.GetValues
        /// order. By position they become the material, thickness, nozzle, gas, treatment and film
        /// boxes; any further members are cut off by the break below.
        /// </summary>
        Grid MakeLaserPageItems(string title)
        {
            Grid lGrid = new Grid() { Margin = new Thickness(10, 15, 10, 0) };
            for (int i = 0; i < 2; i++)
            {
                var lCol = new ColumnDefinition();
                if (i == 0) lCol.Width = GridLength.Auto;
                lGrid.ColumnDefinitions.Add(lCol);
                lGrid.RowDefinitions.Add(new() { Height = GridLength.Auto });
            }

            lGrid.Children.Add(new TextBlock()
            {
                Text = title,
                FontSize = UILib.Size19,
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Left
            });
            var lLine = new Separator(); lGrid.Children.Add(lLine);
            Grid.SetRow(lLine, 1);
            Grid.SetColumnSpan(lLine, 2);
            int aIdx = 0;
            foreach (ELaserMsg item in Enum.GetValues<ELaserMsg>())
            {
                var lRow = new RowDefinition() { Height = System.Windows.GridLength.Auto };
                lGrid.RowDefinitions.Add(lRow);

                var lLbl = new TextBlock
                {
                    Text = item.X(),
                    FontSize = UILib.Size17,
                    TextWrapping = TextWrapping.Wrap,
                    Width = 120,
                    TextAlignment = TextAlignment.Right,
                    Margin = new Thickness(7)
                };
                lGrid.Children.Add(lLbl);
                Grid.SetRow(lLbl, aIdx + 2);

                ComboBox lCBox = new ComboBox()
                {
                    MinWidth = 175,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(7),
                    Height = 30,
                    Name = Enum.Parse<UILib.EVNames>(item.ToString() + "CBox").ToString()
                };
                lGrid.Children.Add(lCBox);
                Grid.SetRow(lCBox, aIdx + 2);
                Grid.SetColumn(lCBox, 1);
                switch (aIdx)
                {
                    case 0:
                        mMaterial = lCBox;
                        mMaterial.SelectionChanged += OnMaterialChanged;
                        break;

                    case 1:
                        mThickness = lCBox;
                        mThickness.SelectionChanged += OnThicknessChanged;
                        break;

                    case 2:
                        mNozzleDia = lCBox;
                        mNozzleDia.SelectionChanged += OnNozzleDiaChanged;
                        break;

                    case 3:
                        mGasType = lCBox;
                        mGasType.SelectionChanged += OnGasTypeChanged;
                        break;

                    case 4:
                        mTreatment = lCBox;
                        mTreatment.SelectionChanged += OnTreatmentChanged;
                        break;

                    case 5:
                        mFilm = lCBox;
                        mFilm.SelectionChanged += OnFilmChanged;
                        break;
                }
                ++aIdx;
                if(aIdx == 6) break;
            }

            // Fills all six boxes from mCurrentPage in one cascade. It needs mDBBook, mCurrentPage
            // and all six boxes set, which holds because SetContent calls this only when a page
            // was resolved.
            UpdateMaterial();

            return lGrid;
        }

        /// <summary>
        /// Rebuilds the entire control and replaces Content. Landscape uses seven auto columns:
        /// laser page, separator, pierce, separator, cut, separator, and the end plus wire-joint
        /// stack. Portrait uses rows instead; separators are skipped there, but their index is
        /// still consumed, so those rows stay empty.
        /// </summary>
        void SetContent()
        {
            var lScroll = new ScrollViewer() { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto };
            var lGrid = new Grid();

            void AddChildren(FrameworkElement elem, int val)
            {
                lGrid.Children.Add(elem);
                if (IsPortrait) Grid.SetRow(elem, val);
                else Grid.SetColumn(elem, val);
            }

            void AddSeparator(int val)
            {
                if (IsPortrait) return;

                var lLine = new RLine(Brushes.White, 0.5, true) { HorizontalAlignment = HorizontalAlignment.Stretch };
                lGrid.Children.Add(lLine);
                Grid.SetColumn(lLine, val);
            }

            for (int i = 0; i < 7; i++)
            {
                if (IsPortrait) lGrid.RowDefinitions.Add(new() { Height = GridLength.Auto });
                else lGrid.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
            }

            // A trailing star row. In landscape it is the single row every section sits in; in
            // portrait it takes the space left under the seven auto rows.
            lGrid.RowDefinitions.Add(new());

            mShowAdv = new CheckBox()
            {
                Content = EMsg.Advanced.X(),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 5, 0, 0)
            };
            mShowAdv.Click += OnShowAdvClick;
            lGrid.Children.Add(mShowAdv);
            // In landscape this spans all seven columns so the right-aligned check box sits at the
            // far right above the sections.
            if (!IsPortrait) Grid.SetColumnSpan(mShowAdv, lGrid.ColumnDefinitions.Count);
            int lCurrX = 0;
            // With no resolved page, the pierce section starts at track 0 and the last two tracks
            // stay unused.
            if (mCurrentPage != null)
            {
                AddChildren(MakeLaserPageItems(EMsg.LaserPage.X()), lCurrX++);
                AddSeparator(lCurrX++);
            }
            var lPierceInfo = new List<(string, string, string, Type)>()
            {
                (null, EMsg.PierceID.X(), $"{nameof(NCContour.PierceMethod)}.{nameof(NCPierceMethod.PierceID)}", typeof(EPierceType)),
                (EMsg.HeightControl.X(), EMsg.PierceHC.X(), $"{nameof(NCContour.PierceMethod)}.{nameof(NCPierceMethod.Heightcontrol)}", typeof(bool)),
                (EMsg.PierceBeamMsg.X(), EMsg.PierceBeam.X(), $"{nameof(NCContour.PierceMethod)}.{nameof(NCPierceMethod.Beam)}", typeof(bool)),
                (EMsg.CoolTime.X(), EMsg.PierceCoolTime.X(), $"{nameof(NCContour.PierceMethod)}.{nameof(NCPierceMethod.CooltimeOFF)}", typeof(bool)),
                (EMsg.SideAirBlow.X(), EMsg.PierceAirBlow.X(), $"{nameof(NCContour.PierceMethod)}.{nameof(NCPierceMethod.Sideairblow)}", typeof(bool)),
                (EMsg.BurrClean.X(), EMsg.PierceBurrClean.X(), $"{nameof(NCContour.PierceMethod)}.{nameof(NCPierceMethod.Burrclean)}", typeof(bool)),
                (EMsg.FrequencyRamp.X(), EMsg.PierceFrequencyRamp.X(), $"{nameof(NCContour.PierceMethod)}.{nameof(NCPierceMethod.FrequencyRamp)}", typeof(bool)),
            };
            AddChildren(MakeItems(EMsg.Pierce.X(), lPierceInfo), lCurrX++); AddSeparator(lCurrX++);

            var lCutInfo = new List<(string, string, string, Type)>()
            {
                (null, EMsg.CutProcess.X(), $"{nameof(NCContour.CutMethod)}.{nameof(NCCutMethod.Process)}", typeof(ECutProcess)),
                (null, EMsg.CutContour.X(), $"{nameof(NCContour.CutMethod)}.{nameof(NCCutMethod.Contour)}", typeof(EContourType)),
                (null, EMsg.CutHC.X(), $"{nameof(NCContour.CutMethod)}.{nameof(NCCutMethod.Heightcontrol)}", typeof(EDistanceRegulation)),
                (EMsg.LeadIn.X(), EMsg.CutLeadIn.X(), $"{nameof(NCContour.CutMethod)}.{nameof(NCCutMethod.LeadIN)}", typeof(bool)),
                (EMsg.PreHole.X(), EMsg.CutPreHole.X(), $"{nameof(NCContour.CutMethod)}.{nameof(NCCutMethod.Prehole)}", typeof(bool)),
                (EMsg.FlyControl.X(), EMsg.CutFlyControl.X(), $"{nameof(NCContour.CutMethod)}.{nameof(NCCutMethod.Flycontrol)}", typeof(bool)),
                (EMsg.RetraceLeadIn.X(), EMsg.CutRetraceLeadIn.X(), $"{nameof(NCContour.CutMethod)}.{nameof(NCCutMethod.LeadInRetrace)}", typeof(bool)),
                (EMsg.RemnantCut.X(), EMsg.CutRemnantCut.X(), $"{nameof(NCContour.CutMethod)}.{nameof(NCCutMethod.RemnantCut)}", typeof(bool)),
            };
            AddChildren(MakeItems(EMsg.Cut.X(), lCutInfo), lCurrX++); AddSeparator(lCurrX++);
            // End and wire-joint sections share one track, stacked vertically, which keeps the
            // count within the seven tracks defined above.
            var lCutCont = new StackPanel { VerticalAlignment = VerticalAlignment.Top };
            
            var lEndInfo = new List<(string, string, string, Type)>()
            {
                (null, EMsg.EndID.X(), $"{nameof(NCContour.LaserEndMethod)}.{nameof(NCLaserEndMethod.EndID)}", typeof(EZRetract)),
                (null, EMsg.EndZRetract.X(), $"{nameof(NCContour.ZRetract)}.{nameof(NCZRetract.Height)}", typeof(double)),
                (EMsg.FrogJump.X(), EMsg.EndFrogJump.X(), $"{nameof(NCContour.LaserEndMethod)}.{nameof(NCLaserEndMethod.Frogjump)}", typeof(bool)),
                (EMsg.FreezeHC.X(), EMsg.EndFreezeHC.X(), $"{nameof(NCContour.LaserEndMethod)}.{nameof(NCLaserEndMethod.FreezeHC)}", typeof(bool)),
                (EMsg.EndParam.X(), EMsg.EndParamUse.X(), $"{nameof(NCContour.LaserEndMethod)}.{nameof(NCLaserEndMethod.Endparam)}", typeof(bool)),
                (EMsg.EndBeamMsg.X(), EMsg.EndBeam.X(), $"{nameof(NCContour.LaserEndMethod)}.{nameof(NCLaserEndMethod.Beam)}", typeof(bool)),
            };
            lCutCont.Children.Add(MakeItems(EMsg.End.X(), lEndInfo)); 

            var lWireJoint = new List<(string, string, string, Type)>()
            {
                (null, EMsg.Microjoint.X(), nameof(NCContour.HasWireJoint), typeof(bool)),
                (null, EMsg.MicrojointWidth.X(),nameof(NCContour.WireJointWidth), typeof(double)),
            };
            // Kept in a field so ShowWirejointPanel can collapse it later.
            mWireJointPanel = MakeItems(EMsg.Microjoint.X(), lWireJoint);
            lCutCont.Children.Add(mWireJointPanel);
            AddChildren(lCutCont, lCurrX++);

            lScroll.Content = lGrid;
            Content = lScroll;
            // Every rebuild starts with advanced entries hidden, matching the new, unchecked
            // mShowAdv.
            ShowAdvancedOptions(false);
        }

        private void OnShowAdvClick(object sender, RoutedEventArgs e)
        {
            var lBox = sender as CheckBox;
            // An indeterminate state counts as unchecked.
            ShowAdvancedOptions(lBox.IsChecked.GetValueOrDefault());
        }

        void ShowAdvancedOptions(bool iShow)
        {
            mAdvanced.ForEach(a => a.Visibility = iShow ? Visibility.Visible : Visibility.Collapsed);
        }

        /// <summary>
        /// The IsMouseOver guards in these handlers skip selections made in code by the Update
        /// methods, which also raise SelectionChanged. Without the guards, those selections would
        /// re-enter the cascade and reset mCurrentPage. Film is the last step, so it only picks the
        /// first matching page and renames.
        /// </summary>
        private void OnFilmChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mFilm.IsMouseOver)
            {
                mCurrentPage = mTreatmentPages.FirstOrDefault(a => a.Film == (EFilm)mFilm.SelectedValue);
                SetPageName();
            }
        }

        private void OnGasTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mGasType.IsMouseOver)
            {
                // SelectedItem is the KeyValuePair entry of the dictionary used as ItemsSource.
                var lKVP = (KeyValuePair<string, EGasTypes>)mGasType.SelectedItem;
                UpdateGasTypePages(lKVP.Value);
            }
        }

        private void OnMaterialChanged(object sender, SelectionChangedEventArgs e)
        {
            // Material items are plain strings, so ToString yields the material name itself.
            if (mMaterial.IsMouseOver) UpdateMaterialPages(mMaterial.SelectedItem.ToString());
        }

        private void OnNozzleDiaChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mNozzleDia.IsMouseOver)
                UpdateNozzleDiaPages(mNozzleDia.SelectedItem.ToString());
        }

        private void OnThicknessChanged(object sender, SelectionChangedEventArgs e)
        {
            // Thickness items are boxed floats from UpdateThickness, so the cast unboxes them.
            if (mThickness.IsMouseOver)
                UpdateThicknessPages((float)mThickness.SelectedItem);
        }

        private void OnTreatmentChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mTreatment.IsMouseOver)
            {
                var lKVP = (KeyValuePair<string, ETreatment>)mTreatment.SelectedItem;
                UpdateTreatmentPages(lKVP.Value);
            }
        }

        #endregion GUI

        #region Methods

        /// <summary>
        /// Unhooks the click and selection handlers on the editors recorded in the lists and on the
        /// current page boxes. The spin box ValueChanged delegates are not removed here.
        /// </summary>
        public void DetachEvents()
        {
            if (mShowAdv != null) mShowAdv.Click -= OnShowAdvClick;
            foreach (var item in mCheckBoxes) item.Click -= OnCheckBoxClick;
            foreach (var item in mComboBoxes) item.SelectionChanged -= OnComboSelectionChanged;
            if (mMaterial != null) mMaterial.SelectionChanged -= OnMaterialChanged;
            if (mThickness != null) mThickness.SelectionChanged -= OnThicknessChanged;
            if (mNozzleDia != null) mNozzleDia.SelectionChanged -= OnNozzleDiaChanged;
            if (mGasType != null) mGasType.SelectionChanged -= OnGasTypeChanged;
            if (mTreatment != null) mTreatment.SelectionChanged -= OnTreatmentChanged;
            if (mFilm != null) mFilm.SelectionChanged -= OnFilmChanged;
        }

        void OnCheckBoxClick(object sender, RoutedEventArgs e)
        {
            FirePropChanged(sender as CheckBox);
        }

        void OnComboSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lComboBox = sender as ComboBox;
            // Only a change made while the list is dropped down is reported as a user edit.
            if (!lComboBox.IsDropDownOpen) return;

            FirePropChanged(lComboBox);
        }

        /// <summary>
        /// Final cascade step: offers the films found among the treatment pages and selects the
        /// current page's film. That film is always present, because mCurrentPage comes from the
        /// same subset, so First does not throw. It then renames the page.
        /// </summary>
        void UpdateFilm()
        {
            var lFilms = new Dictionary<string, EFilm>();
            foreach (var item in mTreatmentPages.Select(a => a.Film).Distinct()) lFilms.Add(item.X(), item);
            mFilm.ItemsSource = lFilms;

            var lFilm = mCurrentPage.Film;
            mFilm.DisplayMemberPath = "Key"; mFilm.SelectedValuePath = "Value";
            mFilm.SelectedItem = lFilms.First(x => x.Value == lFilm);
            SetPageName();
        }

        void SetPageName()
        {
            // Writes the same six-part, underscore-separated form that UpdateLaserpage parses, for
            // example "Steel_1.5mm_<gas>_<treatment>_<film>_2mm". Assigning mPage directly, rather
            // than LaserPage, avoids a rebuild.
            mPage = $"{mCurrentPage.Material}_{mCurrentPage.Thickness}mm_{mCurrentPage.GasType}_{mCurrentPage.SurfaceTreatment}_{mCurrentPage.Film}_{mCurrentPage.NozzleDiameter}mm";
            OnLaserPageChanged?.Invoke();
        }

        void UpdateGasTypes()
        {
            var lMethods = new Dictionary<string, EGasTypes>();
            foreach (var item in mNozzleDiaPages.Select(a => a.GasType).Distinct()) lMethods.Add(item.X(), item);
            mGasType.ItemsSource = lMethods;
            var lGasType = mCurrentPage.GasType;
            mGasType.DisplayMemberPath = "Key"; mGasType.SelectedValuePath = "Value";
            mGasType.SelectedItem = lMethods.First(x => x.Value == lGasType);
            // false keeps the current page and only narrows the subset, since the gas shown is the
            // page's own.
            UpdateGasTypePages(lGasType, false);
        }

        /// <summary>
        /// All Update…Pages methods share one pattern. They narrow the subset to the chosen value
        /// and, on a user change, take the subset's first page as current. They then refill the
        /// next box, whose Update method calls the next Update…Pages with false.
        /// </summary>
        void UpdateGasTypePages(EGasTypes gasType, bool iUpdatePage = true)
        {
            mGasPages = mNozzleDiaPages.Where(a => a.GasType == gasType);
            if (iUpdatePage) mCurrentPage = mGasPages.First();
            UpdateTreatment();
        }

        /// <summary>
        /// Parses "material_thicknessmm_gas_treatment_film_nozzlemm"; for example,
        /// "Steel_2mm_…_1.50mm" gives thickness 2 and nozzle "1.50". Enum parts are matched
        /// ignoring case. Any exception, such as a bad number or an unknown enum name, is swallowed
        /// and leaves mCurrentPage null.
        /// </summary>
        void UpdateLaserpage(string? pageInfo)
        {
            try
            {
                if (string.IsNullOrEmpty(pageInfo)) return;

                mDBBook = Settings.LaserBook;

                var lMatInfo = pageInfo.Split('_');
                // A name with any other number of parts, such as a material containing '_',
                // resolves to no page.
                if (lMatInfo.Length != 6) return;
                string mat = lMatInfo[0].ToLower();
                string lThick = lMatInfo[1];
                // [0..^2] drops the trailing "mm"; "1.5mm" gives 1.5.
                float thickness = float.Parse(lThick[0..^2]);
                var gasType = Enum.Parse<EGasTypes>(lMatInfo[2], true);
                var treatment = Enum.Parse<ETreatment>(lMatInfo[3], true);
                var film = Enum.Parse<EFilm>(lMatInfo[4], true);
                string lNozDia = lMatInfo[5];
                var nozzleDia = lNozDia[0..^2].ToLower();
                // The nozzle text is normalised to the form the book stores. Trailing zeros of a
                // fraction are dropped ("1.50" becomes "1.5", "2.00" becomes "2"); a whole number
                // is kept as it is ("10" stays "10").
                nozzleDia = nozzleDia.Contains('.') ? nozzleDia.TrimEnd('0').TrimEnd('.') : nozzleDia;
                // The nozzle is matched in both normalised and raw form. A page stored as "1.5" or
                // as "1.50" is therefore found for "1.50mm". FirstOrDefault yields null when
                // nothing matches.
                mCurrentPage = mDBBook.Pages.FirstOrDefault(a =>
                        a.Material.ToLower() == mat &&
                        Extensions.EQ(a.Thickness, thickness) &&
                        a.GasType == gasType &&
                        a.SurfaceTreatment == treatment &&
                        a.Film == film &&
                        (a.NozzleDiameter.ToLower() == nozzleDia || a.NozzleDiameter.ToLower() == lNozDia[0..^2].ToLower()));
            }
            catch { }
        }

        void UpdateMaterial()
        {
            var lBook = mDBBook.Pages;
            // Materials differing only in case are listed once.
            mMaterial.ItemsSource = lBook.Select(a => a.Material).Distinct(StringComparer.CurrentCultureIgnoreCase);
            mMaterial.SelectedItem = mCurrentPage.Material;
            UpdateMaterialPages(mCurrentPage.Material, false);
        }

        void UpdateMaterialPages(string material, bool iUpdatePage = true)
        {
            // Lower-case comparison keeps this filter consistent with the case-insensitive
            // distinct list above.
            mMaterialPages = mDBBook.Pages.Where(a => a.Material.ToLower() == material.ToLower());
            if (iUpdatePage) mCurrentPage = mMaterialPages.First();
            UpdateThickness();
        }

        void UpdateNozzleDiameter()
        {
            mNozzleDia.ItemsSource = mThicknessPages.Select(a => a.NozzleDiameter).Distinct();
            var lDia = mCurrentPage.NozzleDiameter;
            mNozzleDia.SelectedItem = lDia;
            UpdateNozzleDiaPages(lDia, false);
        }

        void UpdateNozzleDiaPages(string dia, bool iUpdatePage = true)
        {
            mNozzleDiaPages = mThicknessPages.Where(a => a.NozzleDiameter.ToLower() == dia.ToLower());
            if (iUpdatePage) mCurrentPage = mNozzleDiaPages.First();
            UpdateGasTypes();
        }

        void UpdateThickness()
        {
            // Thicknesses are offered in ascending order.
            var lTickness = mMaterialPages.Select(b => b.Thickness).Distinct().OrderBy(x => x);
            mThickness.ItemsSource = lTickness;
            var lCurrThickness = mCurrentPage.Thickness;
            mThickness.SelectedItem = lCurrThickness;
            UpdateThicknessPages(lCurrThickness, false);
        }

        void UpdateThicknessPages(float thickness, bool iUpdatePage = true)
        {
            // Uses Extensions.EQ, as the lookup in UpdateLaserpage does, rather than ==.
            mThicknessPages = mMaterialPages.Where(a => Extensions.EQ(a.Thickness, thickness));
            if (iUpdatePage) mCurrentPage = mThicknessPages.First();
            UpdateNozzleDiameter();
        }

        void UpdateTreatment()
        {
            var lTreatmentDict = new Dictionary<string, ETreatment>();
            // Keyed by display text, so the box shows readable names while the value stays the
            // enum.
            foreach (var item in mGasPages.Select(a => a.SurfaceTreatment).Distinct()) lTreatmentDict.Add(item.X(), item);
            mTreatment.ItemsSource = lTreatmentDict;
            var lTreatment = mCurrentPage.SurfaceTreatment;
            mTreatment.DisplayMemberPath = "Key"; mTreatment.SelectedValuePath = "Value";
            mTreatment.SelectedItem = lTreatmentDict.First(x => x.Value == lTreatment);
            UpdateTreatmentPages(lTreatment, false);
        }

        void UpdateTreatmentPages(ETreatment treatment, bool iUpdatePage = true)
        {
            // Feeds UpdateFilm, which ends the cascade by renaming the page and raising
            // OnLaserPageChanged.
            mTreatmentPages = mGasPages.Where(a => a.SurfaceTreatment == treatment);
            if (iUpdatePage) mCurrentPage = mTreatmentPages.First();
            UpdateFilm();
        }

        #endregion Methods
    }
}
