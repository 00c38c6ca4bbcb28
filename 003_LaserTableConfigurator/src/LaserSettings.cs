/*
 * Shows a fixed-size dialog, centered on the main window, that lists settings under bold headers
 * and edits them in place. Each name in the settings list that parses as an ESettings value
 * becomes a row with a control and the value's Description text; any other string becomes a
 * header. Controls show the selected value or fall back to the default. Every edit goes through
 * SetVal, which keeps in the selected dictionary only the values that differ from their default.
 * Assigning DBPage appends a stitch-cut row bound two-way to that page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace LaserTableConfigurator
{
    internal class LaserSettings : Window
    {
        private LaserDBPage mPage;
        /// <summary>
        /// Must hold a value for every setting shown, since GetVal and SetVal index it directly.
        /// </summary>
        private Dictionary<ESettings, string> mDefaults;
        /// <summary>
        /// The caller's dictionary, edited directly; it holds only overrides of mDefaults.
        /// </summary>
        private Dictionary<ESettings, string> mSelSettings;
        private DockPanel mPanel;
        public LaserSettings(string title, List<string> settings, Dictionary<ESettings, string> defaults, Dictionary<ESettings, string> selected)
        {
            mDefaults = defaults;
            mSelSettings = selected;
            SizeToContent = SizeToContent.WidthAndHeight;
            Owner = Application.Current.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Title = title;
            Background = Brushes.LightGray;
            ResizeMode = ResizeMode.NoResize;
            Content = mPanel = new DockPanel();
            foreach (string setting in settings) {
                ESettings prop;
                if (Enum.TryParse(setting, out prop)) {
                    AddCtrl(prop);
                } else AddHeader(setting);
            }
        }

        /// <summary>
        /// The field is set before the row is built, so the new binding reads this page on its
        /// first evaluation; each assignment appends another row.
        /// </summary>
        public LaserDBPage DBPage { get => mPage; set { mPage = value; AddStitchCutSetting(); } }

        /// <summary>
        /// Rows dock to the top in the order they are added, so they stack in list order.
        /// </summary>
        private void AddChildren(UIElement elem)
        {
            mPanel.Children.Add(elem);
            DockPanel.SetDock(elem, Dock.Top);
        }
        private void AddHeader(string text) => AddChildren(new TextBlock {
            Text = text,
            Height = 25,
            FontWeight = FontWeights.Bold,
            Padding = new Thickness(3),
            Background = new SolidColorBrush(Color.FromRgb(0xAA, 0xAA, 0xAA))
        });

        /// <summary>
        /// The kind of control follows the current value: text that parses as a Boolean gets a
        /// checkbox, Pierce gets a combo box, and anything else must parse as an invariant-culture
        /// number, e.g. "0.5", for a NumericTextBox.
        /// </summary>
        private void AddCtrl(ESettings prop)
        {
            string val = GetVal(prop);
            DockPanel ctrl = new DockPanel() { Margin = new Thickness(5) };
            bool bVal;
            
            if (Boolean.TryParse(val, out bVal))
            {
                CheckBox cb = new CheckBox()
                {
                    Tag = prop,
                    VerticalAlignment = VerticalAlignment.Center,
                    IsChecked = bVal
                };
                cb.Click += (object s, RoutedEventArgs e) => {
                    CheckBox src = s as CheckBox;
                    SetVal((ESettings)src.Tag, src.IsChecked.ToString());
                };
                ctrl.Children.Add(cb);
            }
            else if (prop == ESettings.Pierce)
            {
                List<string> items = new List<string> { "Normal", "Gentle", "Mark", "None" };
                ComboBox cmb = new ComboBox { ItemsSource = items, Tag = prop, Height = 25, Width = 120 };
                // A value not in the list gives index -1, which leaves nothing selected.
                cmb.SelectedIndex = items.IndexOf(val);
                cmb.SelectionChanged += (object s, SelectionChangedEventArgs t) => SetVal((ESettings)cmb.Tag, cmb.SelectedItem.ToString());
                ctrl.Children.Add(cmb);
            }
            else
            {
                NumericTextBox tb = new NumericTextBox
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Height = 25,
                    Value = Convert.ToDouble(val, CultureInfo.InvariantCulture),
                    Width = 120,
                    Tag = prop,
                    VerticalContentAlignment = VerticalAlignment.Center,
                };
                // The numeric value is stored only when the box loses focus, not on every
                // keystroke.
                tb.LostFocus += (object s, RoutedEventArgs e) => {
                    NumericTextBox src = s as NumericTextBox;
                    SetVal((ESettings)src.Tag, Convert.ToString(src.Value, CultureInfo.InvariantCulture));
                };
                ctrl.Children.Add(tb);
            }
            ctrl.Children.Add(new TextBlock
            {
                Text = GetDescription(prop),
                Margin = new Thickness(5, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            });
            
            AddChildren(ctrl);
        }

        private void AddStitchCutSetting() {
            DockPanel ctrl = new DockPanel() { Margin = new Thickness(5) };
            // The binding path starts at this window, so DataContext must point here.
            DataContext = this;
            CheckBox cb = new CheckBox
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            Binding b = new Binding("DBPage.IsStitchCutEnabled")
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            };
            // Each click writes straight to the page's IsStitchCutEnabled.
            cb.SetBinding(CheckBox.IsCheckedProperty, b);
            ctrl.Children.Add(cb);
            ctrl.Children.Add(new TextBlock
            {
                Text = ESettings.StitchCut.ToString(),
                Margin = new Thickness(5, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            });

            AddChildren(ctrl);
        }

        private string GetDescription(ESettings settings)
        {
            Type type = typeof(ESettings);
            MemberInfo[] memInfo = type.GetMember(type.GetEnumName(settings));
            // Every ESettings value shown needs a Description attribute; without one the cast
            // gives null and reading Description throws.
            return (memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute).Description;
        }
        private string GetVal(ESettings property)
        {
            string res;
            // A selected value takes priority over the default.
            return mSelSettings.TryGetValue(property, out res) ? res : mDefaults[property];
        }
        /// <summary>
        /// Values are compared as exact strings; for example, with a default of "False", checking
        /// stores "True" and unchecking removes the entry again.
        /// </summary>
        private void SetVal(ESettings property, string value)
        {
            string defVal = mDefaults[property];
            if (defVal == value)
            {
                mSelSettings.Remove(property);
            }
            else
            {
                mSelSettings[property] = value;
            }
        }
    }
}
