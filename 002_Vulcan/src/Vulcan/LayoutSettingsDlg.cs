/*
 * Builds a settings dialog whose rows are generated from a list of (message, property path) pairs
 * bound to a settings object. The base constructor styles the window and creates the row panel,
 * and the settings constructors then set the DataContext. Assigning Settings appends one row per
 * pair, in list order: pairs with a null path become headers, and the rest become a bound checkbox
 * for bool properties or a spin text box otherwise, each with a label. DataContext must be set
 * before Settings is assigned, because building a control inspects its type.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using CUILib;
using Flux.API;
using UILib = CUILib.UILib;

namespace Vulcan
{
    class LayoutSettingsDlg : Window
    {
        public LayoutSettingsDlg()
        {
            // Read once so that the Loaded handler uses the same value that chose the window
            // style.
            bool iSingleBorder = Experimental.IsSingleBorderActive;
            if (iSingleBorder)
                WindowStyle = WindowStyle.SingleBorderWindow;
            WindowStartupLocation = WindowStartupLocation.Manual;
            Background = UILib.CtrlsPageBgrd;
            Foreground = UILib.MacSettingsInnerTxt;
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            Name = "LayoutSettingsDlg";
            Content = mPanel = new DockPanel();
            // After layout, the window shifts left by its own width, less 10 when single-bordered,
            // so its right edge lands near the original Left. For example, width 300 and Left 800
            // give a Left of 510.
            Loaded += (s, t) =>
                Left -= ActualWidth - (iSingleBorder ? 10 : 0);
            MouseManager.CloseOnClickOutside(this);
        }

        public LayoutSettingsDlg(CutCAMSettings settings)
            : this()
        {
            DataContext = settings;
        }

        public LayoutSettingsDlg(SkeletonSettings settings)
            : this()
        {
            DataContext = settings;
        }

        public List<(EMsg, string)> Settings
        {
            get { return mSettings; }
            // Rows are only appended, never cleared, so assigning a list twice adds a second set
            // of rows.
            set
            {
                mSettings = value;
                foreach (var b in mSettings)
                {
                    var key = b.Item1.X();
                    // A null path marks a header row, whose text is the key alone.
                    if (b.Item2 != null)
                        AddControl(key, b.Item2);
                    else
                        AddHeader(key);
                }
            }
        }

        void AddChildren(UIElement elem)
        {
            mPanel.Children.Add(elem);
            // Docking every child to the top stacks the rows in insertion order.
            DockPanel.SetDock(elem, Dock.Top);
        }

        void AddHeader(string text)
        {
            AddChildren(new TextBlock
                            {
                                Text = text,
                                Height = 30,
                                Background = UILib.RoundedBtnBgrd,
                                Foreground = UILib.TextBrush,
                                FontSize = UILib.Size17,
                                Padding = new Thickness(5, 5, 0, 0)
                            });
        }

        private void AddControl(string key, string property)
        {
            UIElement GetElem()
            {
                // The path string lets dotted paths such as "Laser.ScrapGridSize" reach nested
                // properties. The PropertyChanged trigger pushes each edit to the source
                // immediately.
                var binding = new Binding(property)
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                };
                // GetProperty matches only a top-level name, so a dotted path yields null and
                // always falls through to the spin box. A null DataContext throws here.
                var pType = DataContext.GetType().GetProperty(property);
                if (pType?.PropertyType == typeof(bool))
                {
                    // The name comes from parsing the EVNames member "<property>ChkBox", and
                    // Enum.Parse throws if no such member exists.
                    var checkBox = new CheckBox
                    {
                        Name = ((UILib.EVNames)Enum.Parse(typeof(UILib.EVNames),
                                                          property + "ChkBox")).ToString()
                    };
                    checkBox.SetBinding(ToggleButton.IsCheckedProperty, binding);
                    return checkBox;
                }
                var textBox = new SpinControlTextBox
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Height = 30,
                    Width = 150
                };
                // Holds the path segment used in the control name. For "Laser.ScrapGridSize" it is
                // "ScrapGridSize", which gives "NEditScrapGridSize".
                string lastProperty;
                var props = property.Split('.');
                // Only the listed paths get Min/Max limits, and any other path keeps the spin box
                // defaults. The default case takes the first segment, so an unlisted dotted path
                // is named after its first part.
                switch (property)
                {
                    case "WirejointWidth":
                        textBox.Min = 0;
                        textBox.Max = 25;
                        lastProperty = props[0];
                        break;
                    case "Laser.ScrapGridSize":
                        textBox.Min = 0;
                        textBox.Max = 999;
                        lastProperty = props[1];
                        break;
                    case "Laser.ScrapGridAppLength":
                        textBox.Min = 0;
                        textBox.Max = 25;
                        lastProperty = props[1];
                        break;
                    case "SliceOvertravel":
                    case "SliceMeasureDist":
                        textBox.Min = 1;
                        textBox.Max = 999;
                        lastProperty = props[0];
                        break;
                    case "SlicePierceDistFromPart":
                        textBox.Min = 0;
                        textBox.Max = 999;
                        lastProperty = props[0];
                        break;
                    case "SliceJointGapPart":
                    case "SliceJointGapSheet":
                        textBox.Min = 0;
                        textBox.Max = 99;
                        lastProperty = props[0];
                        break;
                    case "FinalCutXOffset":
                        textBox.Min = 1;
                        textBox.Max = 99;
                        lastProperty = props[0];
                        break;
                    case "MinRemnantSheetWidth":
                        textBox.Min = 0;
                        textBox.Max = 99999;
                        lastProperty = props[0];
                        break;
                    case "SliceSheetXSpacing":
                    case "SliceSheetYSpacing":
                        textBox.Min = 0;
                        textBox.Max = 99999;
                        lastProperty = props[0];
                        break;
                    default:
                        lastProperty = props[0];
                        break;
                }
                // Throws if EVNames has no "NEdit" member for the chosen segment.
                textBox.Name = ((UILib.EVNames)Enum.Parse(typeof(UILib.EVNames),
                                                          "NEdit" + lastProperty)).ToString();
                textBox.SetBinding(SpinControlTextBox.ValueProperty, binding);
                return textBox;
            }

            // The control is added before its label, so it docks left and the last child, the
            // label, fills the space to its right.
            var panel = new DockPanel { Margin = new Thickness(10) };
            panel.Children.Add(GetElem());
            panel.Children.Add(new TextBlock
            {
                Text = key,
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = UILib.Size17
            });
            AddChildren(panel);
        }

        /// <summary>
        /// Window content that receives every header and control row.
        /// </summary>
        readonly DockPanel mPanel;
        List<(EMsg, string)> mSettings;
    }
}
