/*
 * Builds a vertical stack of buttons from command strings and raises Click, Pressed or Released
 * with the command's index in the list. The Cmds setter parses each string: an optional ":tooltip"
 * suffix, a leading '~' for a toggle button, a leading '!' for press/release events, and localized
 * text from X() that may hold "caption:=value". Each button sits in a Border whose Tag is the
 * cleaned command name. Disable, Enable, UpdateCmd and SelectedRadioBtnIndex find buttons by that
 * tag. The control follows UILib.PropertyChanged only while loaded, to pick up toolbar font
 * changes.
 */
using CAMLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace CUILib {
    ///<summary>Fixed width, collapsible vertical toolbar, that can also show buttons captions.</summary>
    public class VerticalToolbar : UserControl {
        /// <summary>Constructor</summary>
        public VerticalToolbar() {
            //create and initialize   
            Background = UILib.BackgroundBrush;
            // All buttons go into this one panel, so font settings applied to it are inherited by
            // every button label.
            Content = mCmdPanel;
            TextBlock.SetFontSize(mCmdPanel, UILib.Size14);

            // Subscribing on Loaded and unsubscribing on Unloaded keeps the static UILib event
            // from holding a reference to a toolbar that has been removed from the UI.
            Loaded += (a, b) => { UILib.PropertyChanged += UILibPropertyChangedHandler; };
            Unloaded += (a, b) => { UILib.PropertyChanged -= UILibPropertyChangedHandler; };
        }

        /// <summary>Position and size of button clicked</summary>
        public Point Position { get; private set; }

        /// <summary>
        /// Width and height of every button image, in device-independent units.
        /// </summary>
        static readonly double mCmdImageSize = 40; //if change here, change in ToolbarContainer too
        /// <summary>
        /// Holds names with a '~' prefix removed, but a '!' prefix is kept.
        /// </summary>
        string[] mCmds;  //commands ordered from top to bottom
        readonly StackPanel mCmdPanel = new StackPanel();

        ///<summary>Set the list of commands for this toolbar. The first command will be the topmost command</summary>
        public string[] Cmds {
            get { return mCmds; }
            // Assigning rebuilds every button from scratch and reapplies the current toolbar font.
            set {
                //clear
                mCmdPanel.Children.Clear();
                TextBlock.SetFontFamily(mCmdPanel, UILib.ToolbarFont);

                //cmd names side/optional info
                int len = value.Length; var info = new string[len];
                // A tooltip slot stays null when the string has no suffix.
                mCmds = new string[len];
                for ( int i = 0; i < len; i++ ) {
                    var v = value[i];
                    // Exactly one colon splits name and tooltip, so "Open:Open a file" gives name
                    // "Open" and tip "Open a file"; with two or more colons, as in "a:b:c", the
                    // whole string is kept as the name and there is no tip.
                    var arr = v.Split(':');
                    if ( arr.Length != 2 ) mCmds[i] = v;
                    else {
                        mCmds[i] = arr[0];
                        info[i] = arr[1];
                    }
                }

                // When captions are on, each border gets a 14-unit bottom margin, and the label
                // text starts empty unless the localized text carries ":=".
                bool withCaptions = !Settings.TurnOffCaptions;
                //iterate cmds
                for ( int i = 0; i < mCmds.Length; i++ ) {
                    string cmd = mCmds[i];

                    //cmds with '~' are toggle; cmds with ! are mouse down down/mouse up  
                    bool isToggle = false, isMouseDownUp = false;
                    // '~' is tested before '!', so "~!Run" is both a toggle and press/release,
                    // while "!~Run" is only press/release and keeps "~Run" as its name. TrimStart
                    // removes every leading copy.
                    if ( isToggle = cmd.StartsWith('~') ) cmd = mCmds[i] = cmd.TrimStart('~');
                    if ( isMouseDownUp = cmd.StartsWith('!') ) cmd = cmd.TrimStart('!');

                    //cmd may have 'Caption:Value' extra info
                    string txt = cmd.X();
                    // Decides both the side margin (-10 when captions are off) and whether a
                    // second, value line is shown.
                    bool hasValue = txt.Contains(":=");

                    //Border behind each button
                    Border BdrBtn = new Border {
                        BorderThickness = new Thickness(0),
                        Margin = withCaptions
                                ? new Thickness(0, 0, 0, 14)
                                    : hasValue ? new Thickness(-10, 0, -10, 10) : new Thickness(0, 0, 0, 10),
                        CornerRadius = new CornerRadius(5),
                        Padding = new Thickness(0, 0, 0, 5),
                        Background = UILib.BackgroundBrush,
                        Tag = cmd,
                        Visibility = cmd.Length != 0 ? Visibility.Visible : Visibility.Hidden
                    };

                    //image
                    Image img = new Image {
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        Width = mCmdImageSize,
                        Height = mCmdImageSize,
                        Stretch = Stretch.Uniform,
                        Source = ResUtils.GetImage(ResUtils.GetImageName(cmd))
                    };

                    //text content
                    string txt1 = withCaptions ? "" : txt.ToLower(); string txt2 = "";
                    // Example: "Feed:=100" gives the lowercased label "feed" and the value line
                    // "100"; with more than one ":=", only the text between the first two is shown
                    // as the value.
                    if ( hasValue ) {
                        var arr = txt.Split(":=");
                        txt1 = arr[0].ToLower().Trim(); txt2 = arr[1].Trim();
                    }

                    //button content
                    TextBlock lbl = new TextBlock {
                        Tag = cmd,
                        Text = txt1.StartsWith("_") ? string.Empty : txt1,
                        TextWrapping = TextWrapping.Wrap,
                        TextAlignment = TextAlignment.Center,
                        Foreground = UILib.TextBrush,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center

                    };
                    // Child order matters: the image is at index 0 and the label at index 1, with
                    // an optional value line at 2. SetBtnState and UpdateToolBarCmds read the
                    // children by these positions.
                    var stack = new StackPanel { Background = UILib.BackgroundBrush };
                    stack.Children.Add(img);
                    stack.Children.Add(lbl);

                    // The value line appears only when the text had a non-blank part after ":=".
                    if ( !LangUtils.IsBlank(txt2) ) stack.Children.Add(new TextBlock {
                        Tag = cmd,
                        Text = txt2,
                        TextAlignment = TextAlignment.Left,
                        Foreground = UILib.TextBrush,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                        FontSize = 12
                    });

                    //style
                    var rsrc = ResUtils.GetResource(isToggle ? "ToggleButtonStyle" : "Res_ExpandOnClick") as Style;

                    //new button
                    ButtonBase btn;
                    // Plain buttons use the expand-on-click style; toggles use the toggle style
                    // picked just above.
                    if ( !isToggle ) btn = new Button(){ Padding = new Thickness(0)};
                    else btn = new ToggleButton() { Padding = new Thickness(0.5) };

                    btn.Content = stack;
                    string tip = info[i];
                    // The tooltip is set only for commands that had a non-empty ":tooltip" suffix.
                    if ( !String.IsNullOrEmpty(tip) ) btn.ToolTip = tip;
                    btn.Style = rsrc;

                    //Add button command attribute                    
                    btn.Tag = cmd;
                    BdrBtn.Child = btn;

                    // Empty command strings still add a Hidden border that keeps its slot, and
                    // their position still counts, so event indexes match positions in Cmds.
                    mCmdPanel.Children.Add(BdrBtn);

                    //attach command
                    if ( cmd.Length > 0 ) {
                        // A copy is needed because a C# for-loop variable is shared across
                        // iterations; capturing i directly would give every handler the final
                        // value.
                        int cmdId = i;

                        // Press/release buttons raise Pressed and Released on preview mouse events
                        // and never raise Click.
                        if ( isMouseDownUp ) {
                            btn.PreviewMouseDown += (s, e) => Pressed?.Invoke(cmdId);
                            btn.PreviewMouseUp += (s, e) => Released?.Invoke(cmdId);
                        } else {
                            btn.Click += (a, x) => {
                                // PointToScreen needs the button to be in a presented visual tree,
                                // so clicks on a button that is not loaded are ignored.
                                if ( !btn.IsLoaded ) return;

                                // Position is stored before Click fires, so subscribers such as
                                // PopupDialog read the location of this button.
                                Position = btn.PointToScreen(new Point(0, 0));
                                Clicked(cmdId);
                            };
                        }
                    }
                }
            }
        }

        /// <summary>Disable the button of the given cmd</summary>
        public void Disable(string cmd, bool iTxtUpdate = false) => SetBtnState(cmd, false, iTxtUpdate);

        /// <summary>Enable the button of the given cmd</summary>
        public void Enable(string cmd, bool iTxtUpdate = false) => SetBtnState(cmd, true, iTxtUpdate);

        /// <summary>Replace the image and caption of the button of 'cmd' with those of 'cmd2'</summary>
        public void UpdateCmd(string cmd, string cmd2) => UpdateToolBarCmds(cmd, cmd2);

        /// <summary>Index of selected radio button cmd. Null or empty cmd deselects all buttons</summary>
        public string SelectedRadioBtnIndex {
            // Set-only; the value is matched against command names in the button tags, not against
            // an index.
            set {
                //unselect all buttons
                if ( LangUtils.IsBlank(value) ) {
                    // A blank value unchecks every toggle; a plain Button is never affected.
                    foreach ( ToggleButton btn in GetToggleButtons() ) btn.IsChecked = false;
                }
                //select cmd
                else Toggle(value);
            }
        }

        /// <summary>Click event</summary>
        public event Action<int> Click; //cmd id/index

        /// <summary>MouseDown event</summary>
        public event Action<int> Pressed; //cmd id/index

        /// <summary>MouseUp event</summary>
        public event Action<int> Released; //cmd id/index

        //Slot called when any button is clicked
        void Clicked(int cmdIndex) {
            // Forwards the zero-based position of the command in Cmds.
            Click?.Invoke(cmdIndex);
        }

        /// <summary>
        /// Returns toggle buttons in top-to-bottom order, skipping plain buttons.
        /// </summary>
        List<ToggleButton> GetToggleButtons() {
            var btns = new List<ToggleButton>();
            var borders = mCmdPanel.Children.OfType<Border>();
            foreach ( var bdr in borders ) {
                if ( bdr.Child is ToggleButton btn ) btns.Add(btn);
            }
            return btns;
        }

        //Disable/Enable button specified by 'cmd' - used when updating caption and tooltip
        void SetBtnState(string cmd, bool isEnable, bool iTxtUpdate) {
            // The tag holds the name without '~' or '!', so callers pass the bare name; with
            // duplicate names only the topmost button changes.
            var bdr = mCmdPanel.Children.OfType<Border>().FirstOrDefault(b => (string)b.Tag == cmd);
            if ( bdr == null ) return;

            //get button
            var btn = bdr.Child as ButtonBase;
            if ( btn == null ) return;

            btn.IsEnabled = isEnable;

            //get button children
            var panel = btn.Content as StackPanel;
            // Relies on the image being the first child of the button's panel.
            var img = (Image)panel.Children[0];

            var imgName = ResUtils.GetImageName(cmd);
            TextBlock lbl = null;
            // The label is expected at index 1, right after the image.
            if ( panel.Children.Count > 0 ) lbl = (TextBlock)panel.Children[1];

            //disable
            if ( !isEnable ) {
                // A disabled button loads the image name prefixed with "dim." and dims its label
                // to 20% opacity.
                imgName = "dim." + imgName;
                lbl.Opacity = 0.2;
            }
            //enable
            else lbl.Opacity = 1;

            //update only if toolbar title is updated
            if ( iTxtUpdate && Settings.TurnOffCaptions ) lbl.Text = cmd.X();

            //update image

            img.Source = ResUtils.GetImage(imgName);
        }

        /// <summary>
        /// Checks only toggles whose tag equals cmd and unchecks all other toggles, so at most one
        /// name's toggle stays on.
        /// </summary>
        void Toggle(string cmd) => GetToggleButtons().ForEach(b => b.IsChecked = b.Tag.ToString() == cmd);

        //used to change toolbar properties
        void UILibPropertyChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            // Only a font change is reapplied; a Language change does nothing here.
            switch ( e.PropertyName ) {
                case "ToolbarFont": TextBlock.SetFontFamily(mCmdPanel, UILib.ToolbarFont); break;
                case "Language": break;
            }
        }

        /// <summary>
        /// The border's Tag is not changed, so later calls to Enable, Disable or UpdateCmd must
        /// still pass the original cmd, not cmd2.
        /// </summary>
        private void UpdateToolBarCmds(string cmd, string cmd2) {
            var bdr = mCmdPanel.Children.OfType<Border>().FirstOrDefault(b => (string)b.Tag == cmd);
            if ( bdr == null ) return;

            //get button
            var btn = bdr.Child as ButtonBase;
            if ( btn == null ) return;

            var panel = btn.Content as StackPanel;
            var img = (Image)panel.Children[0];
            // The new image comes from cmd2, while the lookup above used cmd.
            var imgName = ResUtils.GetImageName(cmd2);

            TextBlock lbl = null;
            if ( panel.Children.Count > 0 ) lbl = (TextBlock)panel.Children[1];

            // The label shows cmd2's text only when captions are turned off; unlike the setter, it
            // does not split that text on ":=".
            lbl.Text = Settings.TurnOffCaptions ? cmd2.X() : "";
            img.Source = ResUtils.GetImage(imgName);
        }
    }
}
