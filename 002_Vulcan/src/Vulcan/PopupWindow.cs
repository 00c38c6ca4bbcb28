/*
 * Two dialogs are defined here. LoadPLCDlg lets the user pick two files with the .app or .crc
 * extension, copies them into the program data folder and calls Settings.Restart. MaterialStockDlg
 * is a modal window built entirely in code. It shows a message, the current and next sheet, and a
 * three-by-three grid with inside and outside rows, where each row has its sheet info and an
 * action combo box. Each combo's selected index becomes InsidePalletState or OutsidePalletState,
 * and the Yes or Cancel button sets DialogResult.
 */
using CAMLib;
using CUILib;
using Flux.API;
using PelbeRex;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace Vulcan
{
    internal class LoadPLCDlg
    {
        /// <summary>
        /// Returns true when the user cancels, selects the wrong number of files, or the copy or
        /// restart throws. It returns false only after the copies and the Settings.Restart call
        /// have both completed.
        /// </summary>
        public static bool Init()
        {
            string programDataPath = Lib.ProgramDataPath;
            // The joined filter is "*.app;*.crc". The dialog opens in the program data folder with
            // MultiSelect on, so both files can be picked in one pass.
            FileOpenDlg fileOpenDlg = new FileOpenDlg(EMsg.LoadPLC.X(), programDataPath, string.Join(";", new String[] { "*.app", "*.crc" }), false) { MultiSelect = true };
            // A null result is treated as false, so closing the dialog counts as a cancel and
            // nothing is copied.
            if (!fileOpenDlg.ShowDialog().GetValueOrDefault())
                return true;
            // Only the count is checked. Picking one file or three files shows the warning and
            // copies nothing.
            if (fileOpenDlg.SelectedFiles.Count() != 2)
            {
                PromptBox.Alert(EMsg.ErrorLoadPLC.X(), null, false, PromptBox.EType.Warning);
                return true;
            }
            List<string> stringList1 = new List<string>();
            List<string> stringList2 = new List<string>();
            foreach (string selectedFile in fileOpenDlg.SelectedFiles)
            {
                // The destination keeps the source file name but always sits in the program data
                // folder.
                string str = Path.Combine(programDataPath, Path.GetFileName(selectedFile));
                // The comparison is case-insensitive through ToUpper. A file picked from the
                // program data folder itself has the same path as its destination, so it is
                // skipped rather than copied onto itself. If both files are skipped, the copy loop
                // does nothing but the restart still runs.
                if (!selectedFile.ToUpper().Equals(str.ToUpper()))
                {
                    // Source and destination are added in step, so entries with the same index in
                    // the two lists form one copy pair.
                    stringList1.Add(Path.Combine(fileOpenDlg.SelectedFolder, selectedFile));
                    stringList2.Add(str);
                }
            }
            // Both the copies and the restart sit inside this try, so an exception from either one
            // reaches the catch.
            try
            {
                for (int index = 0; index < stringList1.Count; ++index)
                    File.Copy(stringList1[index], stringList2[index], true);
                // The restart is reached only when every File.Copy (with overwrite on) has
                // returned without throwing.
                Settings.Restart(true, true);
            }
            catch
            {
                Log.Error(Log.EModule.General, EMsg.ErrorLoadPLC.X());
                PromptBox.Alert(EMsg.ErrorLoadPLC.X(), null, false, PromptBox.EType.Warning);
                return true;
            }
            return false;
        }
    }

   
    /// <summary>
    /// A modal dialog for choosing what happens to the sheet at the machine's inside and outside
    /// positions. Callers read InsidePalletState and OutsidePalletState after it closes.
    /// </summary>
    internal class MaterialStockDlg :Window
    {
        /// <summary>
        /// Set by OnClick so that OnClosing can tell a button close from any other close.
        /// </summary>
        private bool miClose;
        private Button mYesBtn;
        private Button mCancelBtn;

        private ComboBox mInsideAction;
        private ComboBox mOutsideAction;

        private TextBlock mInsidePalletSheetInfoTB;
        private TextBlock mOutsidePalletSheetInfoTB;

        private string mCurrentSheetInfo;
        private string mNextSheetInfo;

        /// <summary>
        /// These properties are written only by the SelectionChanged handlers. They hold the combo
        /// index: 0 for empty, 1 for will be processed, 2 for will be unloaded.
        /// </summary>
        public short InsidePalletState { get; private set; }
        public short OutsidePalletState { get; private set; }
        /// <summary>
        /// Builds the whole visual tree. The root DockPanel holds a footer with the buttons, a
        /// separator line above it, and a content grid that fills the remaining space.
        /// </summary>
        public MaterialStockDlg(string msg, string sheetInfo, string nextSheetInfo, string innerPalletSheetInfo, short innerPalletState,
                                string outerPalletSheetInfo, short outerPalletState)
        {
            this.mCurrentSheetInfo = sheetInfo;
            this.mNextSheetInfo = nextSheetInfo;
            this.WindowStyle = WindowStyle.SingleBorderWindow;
            this.Style = ResUtils.GetResource("VulcanDialog") as Style;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Topmost = true;
            this.Name = nameof(MaterialStockDlg);
            this.Background = UILib.PromptBoxBgrd1;
            DockPanel DockPanel1 = new DockPanel();
            DockPanel1.Background = UILib.PromptBoxBgrd4;
            Content = DockPanel1;

            // The footer is added to the root first and docked at the bottom, so it takes the
            // lowest strip of the window.
            DockPanel DockPanel2 = new DockPanel();
            DockPanel2.Background = UILib.PromptBoxFooter;
            DockPanel2.LastChildFill = true;
            DockPanel1.Children.Add(DockPanel2);
            DockPanel.SetDock(DockPanel2, Dock.Bottom);
            // When there is no owner, the null-conditional skips the Activate call.
            this.Closing += (s, e) => {Owner?.Activate();};

            // The separator is added after the footer and also docked at the bottom, so it stacks
            // directly above the footer.
            RLine rLine = new RLine(UILib.PromptBoxRLine, 2.0, false) { Margin = new Thickness(-10, 15, -10, 0) };
            Border border1 = new Border();
            border1.BorderBrush = Brushes.Transparent;
            border1.Child = rLine;
            DockPanel1.Children.Add(border1);
            DockPanel.SetDock(border1, Dock.Bottom);


            Border border2 = new Border();
            border2.BorderBrush = Brushes.Transparent;
            border2.Margin = new Thickness(0, 15, 0, 0);

            DockPanel2.Children.Add(border2);
            DockPanel.SetDock(border2, Dock.Top);

            var style = ResUtils.GetResource("Res_ExpandOnClick") as Style;

            Image image1 = new Image() { Source = ResUtils.GetImage("cancel.png"), Width = 40, Height = 40 };



            // Tag 0 makes OnClick set DialogResult to false. IsCancel lets the Escape key trigger
            // this button.
            this.mCancelBtn = new Button() { Name = UILib.EVNames.BtnCancel.ToString(), HorizontalAlignment = HorizontalAlignment.Left, Content = image1, Style = style, IsCancel = true, Tag = 0 };
            this.mCancelBtn.Click += this.OnClick;

            DockPanel2.Children.Add(this.mCancelBtn);
            DockPanel.SetDock(this.mCancelBtn, Dock.Left);

            Image image2 = new Image() { Source = ResUtils.GetImage("done.png"), Width = 40, Height = 40 };
            // Tag 1 makes OnClick set DialogResult to true. IsDefault lets the Enter key trigger
            // this button.
            this.mYesBtn = new Button() { Name = UILib.EVNames.BtnYes.ToString(), HorizontalAlignment = HorizontalAlignment.Right, IsDefault = true, Content = image2, Style = style, Tag = 1 };
            this.mYesBtn.Click += this.OnClick;
            DockPanel2.Children.Add(this.mYesBtn);
            DockPanel.SetDock(this.mYesBtn, Dock.Right);


            // Row 0 holds the message and the current and next sheet lines. Row 1 holds the
            // location, info and action grid.
            var grid1 = new Grid() { Width = 700 };
            for (int i = 0; i < 2; i++)
            {
                grid1.RowDefinitions.Add(new RowDefinition());
            }
            var sp1 = new StackPanel();
            grid1.Children.Add(sp1);
            DockPanel.SetDock(grid1, Dock.Left);

            sp1.Children.Add(new TextBlock() { TextAlignment = TextAlignment.Left, Text = msg, FontFamily = UILib.BigFont, FontSize = 20, FontWeight = FontWeights.Bold
                , Margin = new Thickness(5), Foreground= UILib.MacSettingsInnerTxt});

            var sp2 = new StackPanel() { Orientation = Orientation.Horizontal };
            sp2.Children.Add(new TextBlock(){ TextAlignment = TextAlignment.Left, Text = ETxt.CurrentProcessingSheet.X(), FontFamily = UILib.BigFont, FontSize = 20,
                FontWeight = FontWeights.Bold, Margin = new Thickness(5), Foreground = UILib.MacSettingsInnerTxt});
            sp2.Children.Add(new TextBlock() {Text = sheetInfo, FontSize = 19, Margin= new Thickness(5) });
            sp1.Children.Add(sp2);

            var sp3 = new StackPanel() { Orientation = Orientation.Horizontal };
            sp3.Children.Add(new TextBlock(){ TextAlignment = TextAlignment.Left, Text = ETxt.NextPreparingSheet.X(), FontFamily = UILib.BigFont, FontSize = 20,
                FontWeight = FontWeights.Bold, Margin = new Thickness(5), Foreground = UILib.MacSettingsInnerTxt});
            sp3.Children.Add(new TextBlock() { Text = nextSheetInfo, FontSize = 19, Margin = new Thickness(5) });
            sp1.Children.Add(sp3);

            // Row 0 holds the column headers, row 1 the inside position and row 2 the outside
            // position. Columns run location, sheet info, action.
            var grid2 = new Grid() { Margin = new Thickness(5) };
            for (int i = 0; i < 3; i++)
            {
                grid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            }
            for (int i = 0; i < 3; i++)
            {
                grid2.ColumnDefinitions.Add(new ColumnDefinition());
            }

            var label1 = new TextBlock() { Text = ETxt.Location.X(), FontSize = 19, FontWeight = FontWeights.SemiBold, Margin = new Thickness(5)};
            grid2.Children.Add(label1);

            var label2 = new TextBlock() { Text = ETxt.SheetInfo.X(), FontSize = 19, FontWeight = FontWeights.SemiBold, Margin = new Thickness(5)};
            Grid.SetColumn(label2, 1);
            grid2.Children.Add(label2);

            // A state of 0 shows the empty-sheet text instead of the info the caller passed in.
            var innerInfoState = innerPalletState == 0 ? ETxt.SheetEmpty.X() : innerPalletSheetInfo;
            this.mInsidePalletSheetInfoTB = new TextBlock() { Text = innerInfoState, FontSize = 19, Margin = new Thickness(5) };
            Grid.SetRow(this.mInsidePalletSheetInfoTB, 1);
            Grid.SetColumn(this.mInsidePalletSheetInfoTB, 1);
            grid2.Children.Add(this.mInsidePalletSheetInfoTB);

            var outerInfoState = outerPalletState == 0 ? ETxt.SheetEmpty.X() : outerPalletSheetInfo;
            this.mOutsidePalletSheetInfoTB = new TextBlock() { Text = outerInfoState, FontSize = 19, Margin = new Thickness(5) };
            Grid.SetRow(this.mOutsidePalletSheetInfoTB, 2);
            Grid.SetColumn(this.mOutsidePalletSheetInfoTB, 1);
            grid2.Children.Add(this.mOutsidePalletSheetInfoTB);

            var label3 = new TextBlock() { Text = ETxt.Action.X(), FontSize = 19, FontWeight = FontWeights.SemiBold, Margin = new Thickness(5)};
            Grid.SetColumn(label3, 2);
            grid2.Children.Add(label3);
            var label4 = new TextBlock() { Text = ETxt.MachineInside.X(), FontSize = 19, Margin = new Thickness(5)};
            Grid.SetRow(label4, 1);
            grid2.Children.Add(label4);
            var label5 = new TextBlock() { Text = ETxt.MachineOutside.X(), FontSize = 19, Margin = new Thickness(5) };
            Grid.SetRow(label5, 2);
            grid2.Children.Add(label5);


            // Both combos share this list. Its order must match the state values 0, 1 and 2 that
            // the handlers switch on.
            var actions = new List<string>() { ETxt.Empty.X(), ETxt.WillBeProcessed.X(), ETxt.WillBeUnloaded.X() };
            this.mInsideAction = new ComboBox(){ ItemsSource = actions };
            Grid.SetRow(this.mInsideAction, 1);
            Grid.SetColumn(this.mInsideAction, 2);
            // The handler is attached before SelectedIndex is set. Moving from the initial -1 to
            // the starting index fires it, which initializes InsidePalletState and the background
            // colour. The mouse is not over the combo at that point, so the info text keeps its
            // initial value.
            this.mInsideAction.SelectionChanged += this.OnInsideActionChanged;
            bool isNoPalletState = MLib.PLCOptions.Pallet == PLCOptions.EPallet.NoPallet;
            // With no pallet configured, the passed states are ignored. Inside starts as 1
            // (processed) and outside as 2 (unloaded).
            this.mInsideAction.SelectedIndex = isNoPalletState ? 1 : innerPalletState;
            grid2.Children.Add(this.mInsideAction);


            this.mOutsideAction = new ComboBox() { ItemsSource = actions };
            Grid.SetRow(this.mOutsideAction, 2);
            Grid.SetColumn(this.mOutsideAction, 2);
            this.mOutsideAction.SelectionChanged += this.OnOutsideActionChanged;
            this.mOutsideAction.SelectedIndex = isNoPalletState ? 2 : outerPalletState;
            grid2.Children.Add(this.mOutsideAction);
            Grid.SetRow(grid2, 1);
            grid1.Children.Add(grid2);
            DockPanel1.Children.Add(grid1);
        }

        /// <summary>
        /// Every handler attached in the constructor is detached here before the window closes.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            this.mYesBtn.Click -= this.OnClick;
            this.mCancelBtn.Click -= this.OnClick;
            this.mInsideAction.SelectionChanged -= this.OnInsideActionChanged;
            this.mOutsideAction.SelectionChanged -= this.OnOutsideActionChanged;
            // A close that did not come from a button, such as the title-bar close, is reported as
            // false.
            if (!this.miClose)
                this.DialogResult = new bool?(false);
            base.OnClosing(e);
        }

        /// <summary>
        /// Sets miClose first so that OnClosing does not overwrite the result chosen here.
        /// </summary>
        private void OnClick(object sender, RoutedEventArgs e)
        {
            this.miClose = true;
            // The Tag was set to an int literal, so the unbox to int matches. Yes gives 1, which
            // becomes true; Cancel gives 0, which becomes false.
            int num = (int)(sender as Button).Tag;
            this.DialogResult = new bool?(num != 0);
            this.Close();
        }

        private void OnOutsideActionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected. That value falls to the default branch
            // and leaves the text and colour unchanged.
            this.OutsidePalletState = (short)this.mOutsideAction.SelectedIndex;
            switch (this.OutsidePalletState)
            {
                case 0:
                    // The info text is rewritten only when the change comes while the mouse is
                    // over the combo. Index changes made in code leave the text as it was.
                    if (this.mOutsideAction.IsMouseOver)
                    {
                        this.mOutsidePalletSheetInfoTB.Text = ETxt.SheetEmpty.X();
                    }
                    this.mOutsideAction.Background = System.Windows.Media.Brushes.DeepSkyBlue;
                    break;
                case 1:
                    if (this.mOutsideAction.IsMouseOver)
                    {
                        // The outside position shows the next sheet as the one to be processed.
                        this.mOutsidePalletSheetInfoTB.Text = this.mNextSheetInfo;
                    }
                    this.mOutsideAction.Background = System.Windows.Media.Brushes.Lime;
                    break;
                // Choosing unload only recolours the combo, so the info text keeps whatever it
                // last showed.
                case 2:
                    this.mOutsideAction.Background = System.Windows.Media.Brushes.Orange;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Same logic as the outside handler, but choosing processed shows the current sheet
        /// instead of the next one.
        /// </summary>
        private void OnInsideActionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.InsidePalletState = (short)this.mInsideAction.SelectedIndex;
            switch (this.InsidePalletState)
            {
                case 0:
                    if (this.mInsideAction.IsMouseOver)
                    {
                        this.mInsidePalletSheetInfoTB.Text = ETxt.SheetEmpty.X();
                    }
                    this.mInsideAction.Background = System.Windows.Media.Brushes.DeepSkyBlue;
                    break;
                case 1:
                    if (this.mInsideAction.IsMouseOver)
                    {
                        this.mInsidePalletSheetInfoTB.Text = this.mCurrentSheetInfo;
                    }
                    this.mInsideAction.Background = System.Windows.Media.Brushes.Lime;
                    break;
                case 2:
                    this.mInsideAction.Background = System.Windows.Media.Brushes.Orange;
                    break;
                default:
                    break;
            }
        }

    }

}
