/*
 * Lets the user choose how the work offset X and Y are obtained, and confirm them. Init builds
 * read-only X and Y numeric edits limited to the machine axis ranges, plus one radio button per
 * EWorkOffsetMode value; the two edge detection modes are left out when the PLC sheet edge option
 * is off. Checking a button runs ImportPos, which stores the mode in Settings, fills the edits
 * from the machine position, a diode offset, zero or Lib.WorkOffset, and writes the mode to the
 * PLC. OK or Cancel closes the window, and OK raises OKClicked with the two values unless the last
 * chosen mode set miSkipDownload.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using CUILib;

using CAMLib;

using PelbeRex;

using static Vulcan.EWorkOffsetMode;

namespace Vulcan
{
    public class WorkOffsetDialog : Window
    {
        #region Private Fields

        OKCancel mOKCancel;
        NumericEdit mXEdit;
        NumericEdit mYEdit;
        /// <summary>
        /// Holds the mode radio buttons so OnClosed can detach their Checked handlers.
        /// </summary>
        readonly List<UIElement> mCtrls;

        bool miSingleBorder;
        /// <summary>
        /// Set by ImportPos; while true, OK closes the dialog without raising OKClicked.
        /// </summary>
        bool miSkipDownload;

        #endregion

        #region Constructor

        public WorkOffsetDialog()
        {
            mCtrls = new();

            Name = UILib.EVNames.WorkOffsetDialog.ToString();

            miSingleBorder = Experimental.IsSingleBorderActive;
            if (miSingleBorder) WindowStyle = WindowStyle.None;

            Style = ResUtils.GetResource("VulcanDialog") as Style;
            Topmost = true;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            
            Loaded += SetMargin;

            Init();
        }

        #endregion

        #region Event Handlers

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Loaded -= SetMargin;
            if (mOKCancel != null)
                mOKCancel.Clicked -= OnOKCancelClick;
            mCtrls?.ForEach(a => { if (a is RadioButton b) b.Checked -= ImportPos; });
        }

        void OnOKCancelClick(bool iOK)
        {
            // The dialog closes for both buttons. OKClicked is raised only for OK, with the
            // current edit values, and not at all while miSkipDownload is set.
            Close();
            if (miSkipDownload)
                return;
            if (iOK)
                OKClicked?.Invoke(mXEdit.Value, mYEdit.Value);
        }

        void ImportPos(object s, RoutedEventArgs e)
        {
            var rBtn = s as RadioButton;
            // Tag holds the enum value itself; converting it to text and parsing it back yields
            // the same EWorkOffsetMode.
            var mode = (EWorkOffsetMode)Enum.Parse(typeof(EWorkOffsetMode), rBtn.Tag.ToString());
            Settings.WorkOffsetMode = mode;
            var machine = Settings.Machine;
            var cp = machine.GetCurrentPosition();
            var imode = (int)mode;
            // Only Manual lets the user type coordinates; every other mode fills X and Y itself
            // and locks the boxes.
            mXEdit.IsReadOnly = mYEdit.IsReadOnly = mode != Manual;
            // Cleared on each mode change, so the flag reflects only the latest selection.
            miSkipDownload = false;
            switch (mode)
            {
                case PositioningDiode:
                    // Offsets the current position by the values read from the PLC fields
                    // NozzleToDiodeX and NozzleToDiodeY; for example, current X 100 and a field
                    // value of 20 give X 120.
                    mXEdit.Value = cp.X + machine.ReadPField((ushort)PLCOptions.NozzleToDiodeX);
                    mYEdit.Value = cp.Y + machine.ReadPField((ushort)PLCOptions.NozzleToDiodeY);
                    break;
                case NozzleCentre:
                    mXEdit.Value = cp.X;
                    mYEdit.Value = cp.Y;
                    break;
                case MachineZeroPoint:
                    mXEdit.Value = 0;
                    mYEdit.Value = 0;
                    break;
                case Manual:
                case TwoPointEdgeDetection:
                case ThreePointEdgeDetection:
                    // These three modes show the stored Lib.WorkOffset pair instead of a machine
                    // reading. Only the modes whose integer value is 5 or 6 set miSkipDownload, so
                    // OK raises no OKClicked for them.
                    var t = Lib.WorkOffset;
                    mXEdit.Value = t.Item1;
                    mYEdit.Value = t.Item2;
                    miSkipDownload = imode is 5 or 6;
                    break;
            }
            // Runs for every mode after the switch, writing the selected mode's integer value to
            // the PLC WorkOffsetMode field.
            machine.WritePField((ushort)PLCOptions.WorkOffsetMode, imode);
        }
        #endregion

        #region Private Methods

        void Init()
        {
            var rootPanel = new DockPanel();
            Content = rootPanel;

            // 1. Input box
            var grid = new Grid()
                           {
                               Margin = new Thickness(10),
                           };

            void AddTextBlock(string txt, int row)
            {
                var tb = new TextBlock()
                             {
                                 Name = Enum.Parse(typeof(UILib.EVNames), $"TBlk{txt}").ToString(),
                                 FontSize = UILib.Size19,
                                 Height = UILib.Size30,
                                 TextAlignment = TextAlignment.Right,
                                 Text = txt,
                                 FontFamily = UILib.BigFont,
                                 Width = UILib.Size50,
                                 Margin = new(5, 5, 5, 0)
                             };
                grid.Children.Add(tb);
                Grid.SetRow(tb, row);
            }

            // Creates an edit that is read-only by default and limited to min and max, named from
            // UILib.EVNames as "NEdit" plus txt; Enum.Parse throws if that member is missing.
            NumericEdit AddNumericEdit(string txt, double val, int row, int col, double min, double max)
            {
                var ne = new NumericEdit(val)
                                     {
                                         Name = Enum.Parse(typeof(UILib.EVNames), $"NEdit{txt}").ToString(),
                                         FontSize = UILib.Size17,
                                         Height = UILib.Size30,
                                         Width = 130,
                                         Min = min,
                                         Max = max,
                                         Margin = new(UILib.Size5),
                                         TextAlignment = TextAlignment.Left,
                                         IsReadOnly = true,
                                     };
                grid.Children.Add(ne);

                Grid.SetRow(ne, row);
                Grid.SetColumn(ne, col);
                return ne;
            }

            // Builds four auto-sized rows and three auto-sized columns, since the i == 2 pass adds
            // no column. Rows 0 and 1 hold the X and Y label and edit, and row 2 holds the mode
            // group spanning two columns.
            for (int i = 0; i < 4; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                if (i != 2)
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }

            AddTextBlock("X", 0);
            AddTextBlock("Y", 1);
            var machine = Settings.Machine.Machine;
            // The edits must exist before the radio buttons are built, because checking the
            // initially selected button below runs ImportPos, which writes to them.
            mXEdit = AddNumericEdit("X", 0, 0, 1, machine.X.MinLimit, machine.X.MaxLimit);
            mYEdit = AddNumericEdit("Y", 0, 1, 1, machine.Y.MinLimit, machine.Y.MaxLimit);

            var bGrp = new GroupBox()
                           {
                               Header = ECmd.Mode.X(),
                               Margin = new(UILib.Size5, UILib.Size5, UILib.Size5, UILib.Size10),
                               FontSize = 19
                           };
            var sp = new StackPanel();

            var leValues = Enum.GetValues(typeof(EWorkOffsetMode)).Cast<EWorkOffsetMode>();
            // When this PLC option is off, neither edge detection mode gets a button. If the
            // stored mode is one of them, no button starts checked, ImportPos never runs at start,
            // and the edits keep 0.
            var pe = MLib.PLCOptions.ActivateSheetEdgeFunction;
            foreach (var e in leValues)
            {
                if (!pe && e is TwoPointEdgeDetection or ThreePointEdgeDetection)
                    continue;

                var rBtn = new RadioButton()
                               {
                                   Content = e.X(), Margin = new(UILib.Size10), Tag = e, FontSize = UILib.Size17
                               };
                rBtn.Checked += ImportPos;
                // Set after the Checked handler is attached, so the button for the stored mode
                // triggers ImportPos during construction, reading the machine position and writing
                // the mode to the PLC.
                rBtn.IsChecked = e == Settings.WorkOffsetMode;
                mCtrls.Add(rBtn);
                sp.Children.Add(rBtn);
            }
            bGrp.Content=sp;

            Grid.SetRow(bGrp, 2);
            Grid.SetColumnSpan(bGrp, 2);
            grid.Children.Add(bGrp);

            // 2. OKCancel
            mOKCancel = new OKCancel();
            mOKCancel.Clicked += OnOKCancelClick;
            rootPanel.Children.Add(mOKCancel);
            DockPanel.SetDock(mOKCancel, Dock.Bottom);

            rootPanel.Children.Add(grid);
        }

        void SetMargin(object sender, RoutedEventArgs e)
        {
            // Same placement rule as the remnant settings window: from the centre, moves left by
            // the full width, less UILib.Size10 with single border, and up by half the height.
            Left -= ActualWidth - (miSingleBorder ? UILib.Size10 : 0);
            Top -= ActualHeight/2;
        }

        #endregion

        #region Public Events
        public event Action<double, double> OKClicked;
        #endregion
    }
}
