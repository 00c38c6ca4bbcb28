/*
 * Builds a dialog in code with a title caption, an optional group of radio buttons for the
 * defaults mode, a group for the LTT selection, and OK/Cancel buttons. Each radio button's Checked
 * handler turns the button's Tag back into an enum and stores it in DefaultMode or SelectionMode,
 * which the caller reads after the dialog closes. OK/Cancel sets DialogResult and closes the
 * window, and OnClosed detaches every handler that Init attached.
 */
using CUILib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static Vulcan.TrumpfLaserDBView;

namespace Vulcan
{
	public class RestoreOrSaveDefaultsWnd : Window
	{
        /// <summary>
        /// If the defaults group is hidden, no handler ever sets this, so it keeps the enum's
        /// default value.
        /// </summary>
        public EDefaultsMode DefaultMode { get; private set; }
        public ELTTSelectionMode SelectionMode { get; private set; }
        List<UIElement> mCtrls = new List<UIElement>();
        List<UIElement> mCtrls2 = new List<UIElement>();
        OKCancel mOKCancel;
        bool miSingleBorder;
        bool miDefaultVisible;
        string mTitle;

        public RestoreOrSaveDefaultsWnd(string title, bool iDefaultVisible = true)
		{
            miSingleBorder = Experimental.IsSingleBorderActive;
            if(miSingleBorder)
            {
                WindowStyle = WindowStyle.SingleBorderWindow;
            }
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            Topmost = true;
            // Title and visibility must be stored before Init runs, because Init reads both
            // fields.
            mTitle = title;
            miDefaultVisible = iDefaultVisible;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
			Init();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
			// The guard covers a window that closes before Init finished creating mOKCancel.
			if(mOKCancel != null)
			{
				mOKCancel.Clicked -= OnOKCancelClick;
			}
            // Only radio buttons carry a Checked handler, so the type test picks them and skips
            // anything else in the lists.
            mCtrls?.ForEach(a => { if (a is RadioButton)((RadioButton)a).Checked -= SetMode; });
            mCtrls2?.ForEach(a => { if (a is RadioButton)((RadioButton)a).Checked -= SetSelection; });
        }

        void OnOKCancelClick(bool iOK)
		{
			// The caller sees true for OK and false for Cancel as the result of ShowDialog.
			DialogResult = iOK;
			Close();
        }

        void SetMode(object s,RoutedEventArgs e)
        {
            RadioButton rb = s as RadioButton;
            // Tag holds the enum value itself, so ToString and Parse round-trip it, for example
            // EDefaultsMode.Vulcan becomes "Vulcan" and then Vulcan again.
            DefaultMode = (EDefaultsMode)Enum.Parse(typeof(EDefaultsMode), rb.Tag.ToString());
        }

        void SetSelection(object s, RoutedEventArgs e)
        {
            RadioButton rb = s as RadioButton;
            SelectionMode = (ELTTSelectionMode)Enum.Parse(typeof(ELTTSelectionMode), rb.Tag.ToString());
        }

        void Init()
        {
            DockPanel panel = new DockPanel();
            Content = panel;

            Label caption = new Label
            {
                Content = mTitle,
                Style = ResUtils.GetResource("DlgCaptionLabel") as Style,
                Margin = new Thickness(0, 0, 0, 5)
            };
            // DockPanel lays out children in the order they are added, so the caption is placed at
            // the top before the option groups.
            DockPanel.SetDock(caption, Dock.Top);
            panel.Children.Add(caption);

            // Horizontal orientation puts the defaults group and the LTT group side by side.
            StackPanel buttonsPanel = new StackPanel { Orientation = Orientation.Horizontal };

            if (miDefaultVisible)
            {
                GroupBox grp = new GroupBox { Header = EMsg.DefaultsMode.X(), Margin = new Thickness(5, 5, 5, 10), FontSize = 19 };
                StackPanel defs = new StackPanel();
                // One radio button is made for each enum value, in declaration order, so adding a
                // value to the enum adds a button.
                foreach (EDefaultsMode m in Enum.GetValues(typeof(EDefaultsMode)).Cast<EDefaultsMode>())
                {
                    RadioButton rb = new RadioButton { Content = m.X(), Margin = new Thickness(10), Tag = m, FontSize = UILib.Size17 };
                    // Subscribe before setting IsChecked below, so the Checked event runs SetMode
                    // and DefaultMode starts as Vulcan, matching the selected button.
                    rb.Checked += SetMode;
                    if (m == EDefaultsMode.Vulcan)
                        rb.IsChecked = true;

                    mCtrls.Add(rb);
                    defs.Children.Add(rb);
                }
                grp.Content = defs;
                buttonsPanel.Children.Add(grp);
            }
            GroupBox grp2 = new GroupBox { Header = EMsg.LTTSelection.X(), Margin = new Thickness(5, 5, 5, 10), FontSize = 19 };
            StackPanel defs2 = new StackPanel();
            // Every ELTTSelectionMode value gets a button, so a new enum value shows up here
            // without any other change.
            foreach (ELTTSelectionMode m in Enum.GetValues(typeof(ELTTSelectionMode)).Cast<ELTTSelectionMode>())
            {
                RadioButton rb = new RadioButton { Content = m.X(), Margin = new Thickness(10), Tag = m, FontSize = UILib.Size17 };
                // Subscribe before setting IsChecked below, so SetSelection runs and SelectionMode
                // starts as CurrentLTT, matching the selected button.
                rb.Checked += SetSelection;
                if (m == ELTTSelectionMode.CurrentLTT)
                    rb.IsChecked = true;

                mCtrls2.Add(rb);
                defs2.Children.Add(rb);
            }
            grp2.Content = defs2;
            buttonsPanel.Children.Add(grp2);

            DockPanel.SetDock(buttonsPanel, Dock.Top);
            panel.Children.Add(buttonsPanel);

            mOKCancel = new OKCancel();
            // This handler is the only way the dialog sets DialogResult before closing.
            mOKCancel.Clicked += OnOKCancelClick;
            // The OK/Cancel control is added last, after the caption and the option groups.
            panel.Children.Add(mOKCancel);

            DockPanel.SetDock(mOKCancel, Dock.Bottom);
        }
    }
}
