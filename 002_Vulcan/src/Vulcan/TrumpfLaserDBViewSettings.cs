using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using CAMLib;
using CUILib;
using PelbeRex;

namespace Vulcan;

/// <summary>
/// Editor of one LTT in TrumpfLaserDBView: one tab per LTT section (General ... CuttingHeadData,
/// in their Order), one row per parameter that has a P-field id and no Skip, with its unit and,
/// while DisplayDefaults is on, the value of the same LTT (by LDM id) in the Vulcan defaults.
/// </summary>
public class TrumpfLaserDBViewSettings : Grid
{
    #region Variables

    private readonly LTTData mLTT;

    private readonly LTTData mDefault;

    private readonly TabControl mTabs;

    private readonly List<TextBlock> mDefaults = [];

    private bool miDisplayDefaults;

    #endregion

    #region Constructor

    public TrumpfLaserDBViewSettings(LTTData lttData, int ldmId, bool iRecompute, int selIdx)
    {
        mLTT = lttData;
        // After defaults were restored or saved, the defaults file is read again, so the values
        // shown beside the LTT are the saved ones and LTTDatum matches OriginalLTTDatum again.
        if (iRecompute)
            Settings.DefaultDBData = new TrumpfLaserDBData(Lib.LTTDefaultsDataPath);
        mDefault = Settings.DefaultDBData.LTTDatum.FirstOrDefault(x => x.General.LDMId == ldmId);

        Background = UILib.MacSettingsOuterBgrd;
        mTabs = new TabControl
        {
            Background = UILib.MacSettingsInnerBgrd,
            BorderThickness = new Thickness(1),
            BorderBrush = UILib.Level2Bgrd,
            Foreground = UILib.MacSettingsInnerTxt,
            Margin = new Thickness(-3, 0, -3, -3)
        };
        foreach (var sect in typeof(LTTData).GetPropertiesByOrder(BindingFlags.Instance | BindingFlags.Public).Where(a => a.GetCustomAttribute<OrderAttribute>() != null))
            mTabs.Items.Add(new TabItem { Header = AllSettings.Translate(sect.Name), Content = MakeSection(sect) });
        // selIdx is the tab the previous view showed when it asked to be rebuilt (code 5).
        mTabs.SelectedIndex = selIdx;
        // The handlers stay attached for the view's life: its controls go with it, and
        // TrumpfLaserDBView unloads and reloads it when its main tab changes.
        Children.Add(mTabs);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Every LTT cloned, deleted or edited in this window; TrumpfLaserDBView carries the list over
    /// from view to view and asks to save on Done when it is not empty.
    /// </summary>
    public List<LTTData> ModifiedLTTDatum { get; } = [];

    public bool DisplayDefaults
    {
        get => miDisplayDefaults;
        set
        {
            miDisplayDefaults = value;
            mDefaults.ForEach(a => a.Visibility = value ? Visibility.Visible : Visibility.Collapsed);
        }
    }

    #endregion

    #region Events

    /// <summary>
    /// 1 material, 2 thickness, 3 lens, 4 nozzle type (the header of TrumpfLaserDBView), 5 rebuild
    /// the view on the tab whose index is given.
    /// </summary>
    public event Action<Tuple<int, string>> UpdatePageInfo;

    #endregion

    #region Methods

    private FrameworkElement MakeSection(PropertyInfo sectInfo)
    {
        var sect = sectInfo.GetValue(mLTT);
        var defSect = mDefault == null ? null : sectInfo.GetValue(mDefault);
        var panel = new StackPanel { Margin = new Thickness(0, 10, 0, 10) };
        foreach (var pi in sectInfo.PropertyType.GetProperties())
        {
            if (pi.GetCustomAttribute<LTTPFieldIdAttribute>() == null || pi.GetCustomAttribute<SkipAttribute>() != null)
                continue;
            var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(4) };
            row.Children.Add(new TextBlock
            {
                Text = AllSettings.Translate(pi.Name), Width = 400, FontSize = 19, TextAlignment = TextAlignment.Right,
                Margin = new Thickness(0, 0, 10, 1), VerticalAlignment = VerticalAlignment.Center, Foreground = UILib.MacSettingsInnerTxt
            });
            row.Children.Add(MakeControl(sect, pi));
            row.Children.Add(new TextBlock
            {
                Text = Settings.GetUnitLegend(pi.GetCustomAttribute<MeasureAttribute>()), Width = 70, FontSize = 19, Margin = new Thickness(5, 2, 2, 2),
                VerticalAlignment = VerticalAlignment.Center, Foreground = UILib.MacSettingsUnitTxt
            });
            var def = new TextBlock
            {
                Text = defSect == null ? "-" : ToText(pi.GetValue(defSect)), FontSize = 19, Margin = new Thickness(10, 2, 2, 2),
                VerticalAlignment = VerticalAlignment.Center, Foreground = UILib.DimBrush, Visibility = Visibility.Collapsed
            };
            mDefaults.Add(def);
            row.Children.Add(def);
            panel.Children.Add(row);
        }

        var scv = new ScrollViewer { Content = panel, Style = ResUtils.GetResource("ScrollViewerStyle") as Style };
        return scv;
    }

    private FrameworkElement MakeControl(object sect, PropertyInfo pi)
    {
        var val = pi.GetValue(sect);
        var tag = Tuple.Create(sect, pi);
        // The LDM id is the key the LTT is found by (clone, update, defaults), so it is shown only.
        if (pi.Name == nameof(General.LDMId))
            return new TextBlock { Text = val.ToString(), Width = 190, FontSize = 19, VerticalAlignment = VerticalAlignment.Center };

        FrameworkElement ctrl;
        if (pi.PropertyType.IsEnum)
        {
            var dictionary = new Dictionary<string, object>();
            foreach (var e in Enum.GetValues(pi.PropertyType))
                dictionary.Add(ToText(e), e);
            var cBox = new ComboBox { ItemsSource = dictionary, DisplayMemberPath = "Key", SelectedValuePath = "Value", SelectedValue = val, Width = 190, FontSize = 17, Tag = tag };
            cBox.SelectionChanged += OnComboSelectionChanged;
            ctrl = cBox;
        }
        else if (val is string s)
            ctrl = new TextBox { Text = s, Width = 190, FontSize = 17, BorderThickness = new Thickness(1), Tag = tag };
        else
        {
            // Power fields of the sections are limited by the LTT's laser power, which
            // TrumpfLaserDBView puts in Settings.MaxLaserPower; the others by their Range.
            var range = pi.GetCustomAttribute<RangeAttribute>();
            var isPower = pi.GetCustomAttribute<PowerAttribute>() != null && sect is not General;
            ctrl = new NumericEdit(Convert.ToDouble(val))
            {
                Decimals = pi.PropertyType == typeof(int) ? 0 : 3, Width = 190, BorderThickness = new Thickness(1), Tag = tag,
                Min = isPower ? 0 : range?.Min ?? double.NaN, Max = isPower ? Settings.MaxLaserPower : range?.Max ?? double.NaN
            };
        }

        if (ctrl is not ComboBox)
            ctrl.LostFocus += OnEditLostFocus;
        return ctrl;
    }

    private void OnComboSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var cBox = sender as ComboBox;
        var (sect, pi) = (Tuple<object, PropertyInfo>)cBox.Tag;
        SetValue(sect, pi, cBox.SelectedValue);
    }

    private void OnEditLostFocus(object sender, RoutedEventArgs e)
    {
        var (sect, pi) = (Tuple<object, PropertyInfo>)((FrameworkElement)sender).Tag;
        if (sender is NumericEdit edit)
            SetValue(sect, pi, Convert.ChangeType(edit.Value, pi.PropertyType));
        else
            SetValue(sect, pi, ((TextBox)sender).Text);
    }

    private void SetValue(object sect, PropertyInfo pi, object value)
    {
        if (Equals(pi.GetValue(sect), value))
            return;
        pi.SetValue(sect, value);
        if (!ModifiedLTTDatum.Contains(mLTT))
            ModifiedLTTDatum.Add(mLTT);

        // The header shows material, thickness and nozzle type. The LTT's laser power limits the
        // power fields, so a new one has the view built again on the same tab.
        if (pi.Name == nameof(General.Material))
            UpdatePageInfo?.Invoke(Tuple.Create(1, value.ToString()));
        else if (pi.Name == nameof(General.Thickness))
            UpdatePageInfo?.Invoke(Tuple.Create(2, value.ToString()));
        else if (pi.Name == nameof(CuttingHeadData.NozzleType))
            UpdatePageInfo?.Invoke(Tuple.Create(4, value.ToString().X()));
        else if (sect is General && pi.Name == nameof(General.LaserPower))
            UpdatePageInfo?.Invoke(Tuple.Create(5, mTabs.SelectedIndex.ToString()));
    }

    private static string ToText(object val) => val is Enum ? AllSettings.Translate(val.ToString()) : Convert.ToString(val);

    #endregion
}
