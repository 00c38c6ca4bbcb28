/*
 * A popup of three check boxes that switch the sheet, machine and traverse visibility flags held
 * in Lib. The boxes start from the flags' current values. A click writes the box's state to its
 * flag. For sheet or machine, it also re-places the laser head at the machine's current X/Y when
 * the head is shown. Every click ends by redrawing the editor with the NC code given at
 * construction. The popup closes on a click outside it and, once loaded, moves left and up from
 * its initial position.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CAMLib;
using CUILib;
using Flux.API;

namespace Vulcan
{
    public class DisplayDialog : Window
    {
        private List<CheckBox> mChkBoxes;
        NCDwgEditor mDwgEditor;
        NCCodeFile mNCCode;
        private bool miSingleBorder;
        public DisplayDialog(NCDwgEditor dwgEditor, NCCodeFile ncCode)
        {
            mChkBoxes = new List<CheckBox>();
            miSingleBorder = Experimental.IsSingleBorderActive;
            if (miSingleBorder)
                WindowStyle = WindowStyle.SingleBorderWindow;
            WindowStartupLocation = WindowStartupLocation.Manual;
            Topmost = true;
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            var vEName = UILib.EVNames.DisplayDlgWnd;
            Name = vEName.ToString();
            Init();
            MouseManager.CloseOnClickOutside(this);
            // Stored after Init, but Execute reads these only on a later click, so they are set by
            // then.
            mDwgEditor = dwgEditor;
            mNCCode = ncCode;
            Loaded += SetMargin;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Loaded -= SetMargin;
            mChkBoxes?.ForEach(a => a.Click -= Execute);
        }

        void Execute(object sender, RoutedEventArgs e)
        {
            var cBox = sender as CheckBox;
            var IsVisible = cBox.IsChecked.GetValueOrDefault();
            // Tag holds a boxed ECmd. The "as ECmd?" followed by a cast unboxes it back.
            var cmd = (ECmd)(cBox.Tag as ECmd?);
            // The machine position is read on every click, though only the sheet and machine cases
            // use it.
            var pos = Settings.Machine.GetCurrentPosition();
            var cur = new Point2(pos.X, pos.Y);
            switch (cmd)
            {
                case ECmd.Sheet:
                    Lib.SheetVisibility = IsVisible;
                    if (mDwgEditor.ShowLaserHead)
                        mDwgEditor.SetLaserPos(cur);
                    break;
                case ECmd.Machine:
                    Lib.MachineVisibility = IsVisible;
                    if (mDwgEditor.ShowLaserHead)
                        mDwgEditor.SetLaserPos(cur);
                    break;
                case ECmd.Traverse:
                    Lib.TraverseVisibility = IsVisible;
                    break;
                default:
                    break;
            }
            // Runs for every box, traverse included, so any change of a flag shows at once.
            mDwgEditor.Redraw(mNCCode);
        }

        void Init()
        {
            var sp = new StackPanel();
            sp.Children.Add(MakeCheckBox(ECmd.Sheet, Lib.SheetVisibility));
            sp.Children.Add(MakeCheckBox(ECmd.Machine, Lib.MachineVisibility));
            sp.Children.Add(MakeCheckBox(ECmd.Traverse, Lib.TraverseVisibility));
            Content = sp;
        }

        CheckBox MakeCheckBox(ECmd cmd, bool value)
        {
            // The control name is found by parsing "{cmd}ChkBox" as an EVNames member, for example
            // ECmd.Sheet gives SheetChkBox. Enum.Parse throws if no such member exists, so each
            // ECmd passed here needs a matching entry.
            var btn = new CheckBox
            {
                Margin = new Thickness(10),
                Tag = cmd,
                Content = cmd.X(),
                FontSize = UILib.Size20,
                IsChecked = value,
                Name = ((UILib.EVNames)Enum.Parse(typeof(UILib.EVNames), $"{cmd}ChkBox")).ToString()
            };
            btn.Click += Execute;
            mChkBoxes.Add(btn);
            return btn;
        }

        /// <summary>
        /// Example: a single-border popup 200 wide and 120 high moves 190 left and 60 up.
        /// </summary>
        private void SetMargin(object sender, RoutedEventArgs e)
        {
            Left -= (ActualWidth - (miSingleBorder ? 10 : 0));
            Top -= ActualHeight / 2;
        }

    }


}
