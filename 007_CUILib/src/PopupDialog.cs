/*
 * Builds a narrow popup window that holds a VerticalToolbar built from the given command strings.
 * When an info list is given, a divider follows, then one row per (caption, property name) pair
 * bound two-way to the DataContext. A bool property gets a checkbox and any other type gets a spin
 * text box. A toolbar click records the click position, forwards the index through
 * OnToolBarClicked and re-arms close-on-click-outside through MouseManager.
 */
using CAMLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace CUILib {
    ///<summary>Popup Dialog with a Toolbar and stuff</summary>
    public class PopupDialog : Window {
        IEnumerable<string> mCmds;
        StackPanel mPanel;
        /// <summary>
        /// Each pair is a caption and the name of a public DataContext property; null means the
        /// dialog shows only the toolbar.
        /// </summary>
        List<(string, string)> mUIInfo;

        /// <summary>Constructor</summary>
        public PopupDialog(IEnumerable<string> cmds, object dContext = null, List<(string, string)> info = null) {
            WindowStartupLocation = WindowStartupLocation.Manual;
            Background = UILib.WndBgrd;
            Foreground = UILib.MacSettingsOuterTxt;
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            // DataContext and the info list must be set before SetContent runs, because each info
            // row reads the property type from the DataContext.
            DataContext = dContext;
            mUIInfo = info;

            mCmds = cmds;
            // 100 leaves room for the 80-wide toolbar plus its 7 + 7 side margins (94).
            Width = 100;
            mPanel = new StackPanel();
            Content = mPanel;
            SetContent();
            CloseOnClick();
        }

        public VerticalToolbar Toolbar { get; set; }

        ///<summary>Reflect the position of the last toolbar command clicked. <br />Use this to suitably position the consequent dialog.</summary>
        public Point ToolbarPosition { get; private set; }

        /// <summary>Show close button and wait for click to close it</summary>
        void CloseOnClick() => MouseManager.CloseOnClickOutside(this);

        private void SetContent() {
            Toolbar = new VerticalToolbar {
                Cmds = mCmds.ToArray(),
                Width = 80,
                Margin = new Thickness(7, 0, 7, 0)
            };

            // ToolbarPosition is copied before subscribers run, so a handler opening a follow-up
            // dialog reads the position of this click.
            Toolbar.Click += (i) => {
                MouseManager.RemoveLast();
                ToolbarPosition = Toolbar.Position;
                OnToolBarClicked?.Invoke(i);
                CloseOnClick();
            };
            // Only presses are forwarded; the toolbar's Released event has no subscriber here.
            Toolbar.Pressed += (i) => {
                OnToolBarPressed?.Invoke(i);
            };

            mPanel.Children.Add(Toolbar);

            // Without info rows there is no divider either.
            if ( mUIInfo == null ) return;


            RLine rl = new RLine(Brushes.White, 1.5, false);
            mPanel.Children.Add(rl);

            foreach ( var info in mUIInfo ) {
                StackPanel row = new StackPanel { Margin = new Thickness(5) };

                row.Children.Add(new TextBlock {
                    Text = info.Item1,
                    FontSize = UILib.Size17
                });


                string infoElem = info.Item2;
                // The binding path is the property name; TwoWay with the PropertyChanged trigger
                // writes each edit back to the source as it is typed.
                Binding bind = new Binding(infoElem) {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                };
                // Requires each named property to exist on the DataContext; GetProperty returns
                // null for an unknown name, and reading PropertyType from it then throws.
                var type = base.DataContext.GetType().GetProperty(infoElem).PropertyType;

                // Bool properties get a checkbox bound to IsChecked; every other property type
                // falls through to a SpinControlTextBox bound to its Value.
                if ( type == typeof(bool) ) {

                    var cb = new CheckBox { Height = 30 };
                    cb.SetBinding(CheckBox.IsCheckedProperty, bind);
                    row.Children.Add(cb);
                    mPanel.Children.Add(row);
                    continue;
                }

                var tb = new SpinControlTextBox {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Height = 30,
                    Width = 150
                };
                tb.SetBinding(SpinControlTextBox.ValueProperty, bind);


                //Special case for the slice line step-size
                if ( infoElem == $"SliceLineStepSize" ) {
                    var sp = new StackPanel { Orientation = Orientation.Horizontal };
                    sp.Children.Add(tb);
                    sp.Children.Add(new TextBlock { Text = $"mm", Height = 30, FontSize = 17, Margin = new Thickness(5, 5, 0, 0) }
                    );
                    row.Children.Add(sp);
                } else row.Children.Add(tb);

                mPanel.Children.Add(row);
            }
        }

        ///<summary>Toolbar button clicked</summary>
        public event Action<int> OnToolBarClicked;

        ///<summary>Toolbar button pressed down</summary>
        public event Action<int> OnToolBarPressed;
    }
}
