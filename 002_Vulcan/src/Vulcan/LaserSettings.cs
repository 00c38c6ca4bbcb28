/*
 * Shows a settings dialog built from a list of entries: each name that parses as an L value gets
 * an editor, and every other entry becomes a header. An editor shows the value from the selected
 * dictionary, or the default when none is stored. Edits are written back into the same selected
 * dictionary that the caller passed in, keeping only values that differ from the default. Setting
 * DBPage adds a checkbox bound two-way to the page's stitch-cut flag. On load, the window moves
 * left by its width and up by half its height; OnClosed detaches the editor handlers.
 */
using CUILib;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using L = LaserTableConfigurator.ESettings;

namespace Vulcan
{
    class LaserSettings : System.Windows.Window
    {
        public LaserSettings(List<string> settings, Dictionary<L, string> defaults, Dictionary<L, string> selected) {
            mHandlers = [];

            miSingleBorder = Experimental.IsSingleBorderActive;
            if(miSingleBorder) WindowStyle = WindowStyle.SingleBorderWindow;
            WindowStartupLocation = WindowStartupLocation.Manual;
            mDefaults = defaults;
            mSelSettings = selected;
            Background = UILib.DlgBgrdBrush;
            Style = ResUtils.GetResource("VulcanDialog") as System.Windows.Style;
            Content = mPanel = new DockPanel();
            foreach(var setting in settings) {
                if(System.Enum.TryParse<L>(setting, out var prop)) {
                    AddCtrl(prop);
                }
                else
                    AddHeader(setting);
            }
            MouseManager.CloseOnClickOutside(this);
            Loaded += SetMargin;
        }

        /// <summary>
        /// The editor of each AddCtrl row, kept for unsubscribing in OnClosed.
        /// </summary>
        List<UIElement> mHandlers;
        Dictionary<L, string> mDefaults;
        /// <summary>
        /// The caller's dictionary itself, not a copy, so edits are visible to the caller.
        /// </summary>
        Dictionary<L, string> mSelSettings;
        DockPanel mPanel;
        bool miSingleBorder;

        protected override void OnClosed(System.EventArgs e) {
            base.OnClosed(e);
            Loaded -= SetMargin;
            mHandlers.ForEach(a => {
                if(a is NumericEdit numEdit)
                    numEdit.LostFocus -= OnNumEditLostFocus;
                if(a is CheckBox chkbox)
                    chkbox.Click -= OnCheckBoxClick;
                if(a is ComboBox cmbBox)
                    cmbBox.SelectionChanged -= OnComboBoxSelectionChanged;
            });
        }

        private LaserTableConfigurator.LaserDBPage mPage;

        /// <summary>
        /// Each assignment adds another stitch-cut row, so it is meant to be set once.
        /// </summary>
        public LaserTableConfigurator.LaserDBPage DBPage {
            get { return mPage; }
            set { mPage = value;
                AddStitchCutSetting(); }
        }

        void AddChildren(UIElement elem) {
            mPanel.Children.Add(elem);
            DockPanel.SetDock(elem, Dock.Top);
        }

        void AddHeader(string text) {
            AddChildren(new TextBlock() { Text = text, Height = 35, Background = UILib.SettingsHeader, Margin = new Thickness(0, 0, 0, 5),
                                          FontSize = UILib.Size19, Padding = new Thickness(5, 5, 0, 0), Foreground = UILib.TextBrush });
        }

        void AddCtrl(L prop) {
            string strVal = GetVal(prop);
            var stackPanel = new DockPanel() { Margin = new Thickness(5) };
            // Any value that parses as a bool becomes a checkbox, whatever the setting.
            if(bool.TryParse(strVal, out bool value)) {
                var chkBox = new CheckBox() { Tag = prop, VerticalAlignment = VerticalAlignment.Center, Height = 35, IsChecked = value };
                chkBox.Click += OnCheckBoxClick;
                stackPanel.Children.Add(chkBox);
            }
            else if(prop == L.Pierce) {
                List<string> itemSource = ["Normal", "Gentle", "Mark", "None"];
                // A stored value outside the list gives index -1, so nothing is selected.
                var cmbBox = new ComboBox() { ItemsSource = itemSource, Tag = prop, Height = 35, Width = 150, SelectedIndex = itemSource.IndexOf(strVal), FontSize = UILib.Size17 };
                cmbBox.SelectionChanged += OnComboBoxSelectionChanged;
                stackPanel.Children.Add(cmbBox);
            }
            else {
                var numEdit = new SpinControlTextBox() {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Height = 35,
                    Value = System.Convert.ToDouble(strVal, CultureInfo.InvariantCulture),
                    Width = 150, 
                    Tag = prop, 
                    FontSize = UILib.Size17, 
                    VerticalContentAlignment = VerticalAlignment.Center
                }; 
                // Numeric values are committed only when the editor loses focus, not while typing.
                numEdit.LostFocus += OnNumEditLostFocus;
                stackPanel.Children.Add(numEdit);
            }
            // The editor is always the first child at this point, because the label is added after
            // it.
            mHandlers.Add(stackPanel.Children[0]);
            stackPanel.Children.Add(new TextBlock() { Text = prop.X(), Margin = new Thickness(5, 0, 0, 0), FontSize = UILib.Size17, 
                                                      Height = 35, Padding = new Thickness(0, 5, 0, 0) });
            AddChildren(stackPanel);
        }

        void AddStitchCutSetting() {
            var dPage = new DockPanel() { Margin = new Thickness(5) };
            // The binding path below starts at DBPage, so this window must be its own DataContext.
            DataContext = this;
            var chkbox = new CheckBox() { Height = 35, VerticalAlignment = VerticalAlignment.Center };

            var bbDBPage = new Binding("DBPage.IsStitchCutEnabled") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            chkbox.SetBinding(CheckBox.IsCheckedProperty, bbDBPage);
            dPage.Children.Add(chkbox);
            dPage.Children.Add(new TextBlock() { Text = L.StitchCut.X(), Margin = new Thickness(5, 0, 0, 0), FontSize = UILib.Size17, Height = 35, Padding = new Thickness(0, 5, 0, 0) });
            AddChildren(dPage);
        }

        string GetVal(L property) {
            // mDefaults must contain every setting the dialog shows; a missing key throws
            // KeyNotFoundException.
            return mSelSettings.TryGetValue(property, out string value) ? value : mDefaults[property];
        }

        void OnCheckBoxClick(object s, RoutedEventArgs e) {
            var chkbox = s as CheckBox;
            // IsChecked.ToString() gives "True" or "False", which GetVal's bool.TryParse reads
            // back.
            SetVal((L)chkbox.Tag, chkbox.IsChecked.ToString());
        }

        void OnComboBoxSelectionChanged(object s, SelectionChangedEventArgs e) {
            var cmbbox = s as ComboBox;
            SetVal((L)cmbbox.Tag, cmbbox.SelectedItem.ToString());
        }

        void OnNumEditLostFocus(object s, RoutedEventArgs e) {
            var numEdit = s as SpinControlTextBox;
            SetVal((L)numEdit.Tag, System.Convert.ToString(numEdit.Value, CultureInfo.InvariantCulture));
        }

        void SetMargin(object s, RoutedEventArgs e) {  
            // Example: with a width of 300 and a single border, Left decreases by 290; otherwise
            // it decreases by 300.
            Left -= ActualWidth - (miSingleBorder ? 10 : 0);
            Top -= ActualHeight / 2;
        }

        void SetVal(L property, string value) {
            string defVal = mDefaults[property];
            // Storing only non-default values lets a setting return to the default by removing its
            // entry, rather than keeping a copy of the default.
            if(defVal == value)
                mSelSettings.Remove(property);
            else mSelSettings[property] = value;
        }
    }
}
