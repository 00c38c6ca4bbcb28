/*
 * Builds a homing dialog in code with an Automatic radio button, an optional Manual radio button
 * when external keys are in use, a group of X, Y and Z axis radio buttons, and Stop and Start
 * buttons. Axis choices go through OnAxisChecked, which updates the selected axis and raises
 * AxisChanged. Pressing or releasing Stop or Start raises Pressed or Released with the button's
 * index, but only while Enable is true. Handlers wired in Init are detached in OnClosed, and once
 * loaded the window moves itself relative to its manual start location.
 */
namespace Vulcan {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using CAMLib;
	using CUILib;
	using static CUILib.Extensions;
	using static CUILib.ResUtils;
	using UI = CUILib.UILib;
	using static CUILib.UILib.EVNames;

	public class HomingDialog:Window
	{
		/// <summary>
		/// The axis must be stored before Init runs, because Init reads it to decide which radio
		/// button starts checked.
		/// </summary>
		public HomingDialog(EAxis axis)
		{
			Name					= UI.EVNames.HomingDialog.ToString();
			miSingleBorder			= Experimental.IsSingleBorderActive;
			if(miSingleBorder) { WindowStyle = WindowStyle.SingleBorderWindow; }
			WindowStartupLocation	= System.Windows.WindowStartupLocation.Manual;
			Style					= GetResource("VulcanDialog") as Style;
			mSelectedAxis			= axis;
			Init();
			// Runs after layout so ActualWidth and ActualHeight are known when SetMargin moves the
			// window.
			Loaded					+= SetMargin;
			MouseManager.CloseOnClickOutside(this);
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			// The null checks cover controls Init may not create: mManualButton exists only when
			// external keys are in use.
			if(mManualButton!=null)		{ mManualButton.Checked		-= OnAxisChecked; }
			if(mXBtn!=null)				{ mXBtn.Checked				-= OnAxisChecked; }
			if(mYBtn!=null)				{ mYBtn.Checked				-= OnAxisChecked; }
			if(mZBtn!=null)				{ mZBtn.Checked				-= OnAxisChecked; }
			if(mAutoBtn!=null)			{ mAutoBtn.Checked			-= OnAutoHoming; }
			Loaded						-= SetMargin;
			mBtns?.ForEach( a => { a.PreviewMouseDown -= OnPreviewMouseDown;
								   a.PreviewMouseUp   -= OnPreviewMouseUp; });
		}

		void Init()
		{
			var mDock = new DockPanel() { Width = 250 };

			void AddChild(UIElement elem)
			{
				mDock.Children.Add(elem);
				DockPanel.SetDock(elem, Dock.Top);
			}

			Content			= mDock;
			var useExternal	= Settings.UseExternalKeys;

			// Starts checked when external keys are used or the requested axis is All; otherwise
			// the matching axis button starts checked instead.
			mAutoBtn		= new RadioButton
			{
				Content		= ECmd.Automatic.X(),
				Tag			= ECmd.Automatic,
				IsChecked	= useExternal || (mSelectedAxis==EAxis.All),
				Margin		= new Thickness(20,10,5,5),
				FontSize	= 17,
			};



			AddChild(mAutoBtn);

			// With external keys, the choice is Automatic versus Manual through two radio buttons,
			// and the axis group below is collapsed.
			if(useExternal)
			{
				mAutoBtn.Margin = new Thickness(10);

				mManualButton		= new RadioButton
				{
					Content			= ECmd.Manual.X(),
					Tag				= ECmd.Manual,
					Margin			= new Thickness(10),
					FontSize		= 17,
				};

				mManualButton.Checked	+= OnAxisChecked;

				AddChild(mManualButton);

			}

			mManualBox			= new GroupBox
			{
				Header			= ECmd.Manual.X(),
				Margin			= new Thickness(5,5,5,10),
				FontSize		= 19,
			};
			var axesPanel		= new StackPanel { Margin = new Thickness(5,0,0,0) };
			// Takes the text after the first dot of the axis name and compares it with each axis
			// button's command name to pick the initially checked button; a name without a dot throws
			// here.
			var addIn			= mSelectedAxis.ToS().Split('.')[1];
			mXBtn				= new RadioButton { Name = RBtnX.ToString(),  Content		= ECmd.X.X(), Margin = new Thickness(5), Tag=ECmd.X, FontSize= 17, 				IsChecked = addIn==ECmd.X.ToString() };
			mXBtn.Checked		+= OnAxisChecked;
			axesPanel.Children.Add(mXBtn);

			mYBtn				= new RadioButton { Name = RBtnY.ToString(),  Content		= ECmd.Y.X(), Margin = new Thickness(5), Tag=ECmd.Y, FontSize= 17, 				IsChecked = addIn==ECmd.Y.ToString() };
			mYBtn.Checked		+= OnAxisChecked;
			axesPanel.Children.Add(mYBtn);

			mZBtn				= new RadioButton { Name = RBtnZ.ToString(), Content		= ECmd.Z.X(), Margin = new Thickness(5), Tag=ECmd.Z, FontSize= 17,					IsChecked = addIn==ECmd.Z.ToString() };
			mZBtn.Checked		+= OnAxisChecked;
			axesPanel.Children.Add(mZBtn);

			// Subscribed only after the axis buttons exist, because OnAutoHoming unchecks them.
			mAutoBtn			.Checked		+= OnAutoHoming;
			mManualBox			.Content		= axesPanel;
			AddChild(mManualBox);
			mManualBox.Visibility				= useExternal ? Visibility.Collapsed : Visibility.Visible;

			var line		= new RLine(UI.MacSettingsInnerTxt, 1, false);
			AddChild(line);
			var startEnd			= new DockPanel { Margin = new Thickness(10),  LastChildFill=false };
			// Each command's index here becomes its button's Tag, so Pressed and Released report 0
			// for Stop and 1 for Start; reordering changes those values and which button becomes
			// mPlayBtn.
			var btnCmds				= new ECmd[] { ECmd.Stop, ECmd.Start };

			for (var i = 0; i<btnCmds.Length; i++)
			{
				var cmd					= btnCmds[i];
				var btn					= new Button
				{
					Name				= Enum.Parse<UI.EVNames>("Btn" + cmd).ToString(),
					Content				= btnCmds[i].X(),
					Padding				= new Thickness(0),
					Margin				= new Thickness(5),
					Width				= 75,
					Tag					= i,
					FontSize			= 17,
					Height				= 30,
				};

				btn.PreviewMouseDown	+= OnPreviewMouseDown;
				btn.PreviewMouseUp		+= OnPreviewMouseUp;
				// When start and stop come from outside, Stop is always hidden and Start is hidden
				// while Automatic is checked; OnAxisChecked updates Start's visibility later.
				if(PelbeRex.MLib.PLCOptions.ExternalStartStop)
				{
					if(cmd==ECmd.Stop || (mAutoBtn.IsChecked.GetValueOrDefault() && cmd==ECmd.Start))
					{
						btn.Visibility	= Visibility.Collapsed;
					}
				}

				mBtns.Add(btn);
				startEnd.Children.Add(btn);
				// Each button docks to the right in turn, so Stop ends up rightmost with Start to
				// its left.
				DockPanel.SetDock(btn,Dock.Right);
				if(i == 1) { mPlayBtn = btn; }
			}

			AddChild(startEnd);
		}

		void OnPreviewMouseDown(object s, RoutedEventArgs e)
		{
			// When disabled the press is dropped; with external keys this happens whenever Manual
			// is chosen.
			if(!Enable) { return; }
			Pressed?.Invoke((int) (s as Button)!.Tag);
		}

		void OnPreviewMouseUp(object s, RoutedEventArgs e)
		{
			if(!Enable) { return; }
			Released?.Invoke((int) (s as Button)!.Tag);
		}

		void OnAxisChecked(object sender, RoutedEventArgs e)
		{
			var senderButt	= sender as RadioButton;
			var addIn		= (ECmd) senderButt!.Tag;

			// With external keys, only the Automatic button enables Pressed and Released, and
			// mSelectedAxis is left unchanged.
			if(Settings.UseExternalKeys)		{ Enable = addIn==ECmd.Automatic; }
			else
			{
				if(addIn!=ECmd.Automatic)
				{
					mAutoBtn.IsChecked			= false;
					// Copies the axis by name, e.g. ECmd.Y becomes the EAxis member named Y; if no
					// member matches, TryParse sets the default value.
					Enum.TryParse(addIn.ToString(),out mSelectedAxis);
				}
			}

            if(PelbeRex.MLib.PLCOptions.ExternalStartStop)
            {
                // Finds Start by the name Init gave it from EVNames, "Btn" plus the command.
                var grid			= mBtns.FirstOrDefault(x=>x.Name=="BtnStart");
                if(grid!=null)		{ grid.Visibility = mAutoBtn.IsChecked.GetValueOrDefault() ? Visibility.Collapsed : Visibility.Visible; }
            }

			AxisChanged?.Invoke(addIn);

		}

		void OnAutoHoming(object sender, RoutedEventArgs e)
		{
			// Clears every axis button, then reuses OnAxisChecked with the Automatic button as
			// sender, so Automatic is what AxisChanged reports.
			mXBtn.IsChecked						= mYBtn.IsChecked = mZBtn.IsChecked = false;
			OnAxisChecked(sender, e);
		}

		void SetMargin(object sender, RoutedEventArgs e)
		{
			// Moves the window left by its full width (10 less with a single border) and up by
			// half its height, so the given point ends at its right edge, vertically centred; e.g.
			// width 260 with a single border moves Left by 250.
			Left								-= (ActualWidth - (miSingleBorder ? 10 : 0));
			Top									-= ActualHeight/2;
		}

		public bool Enable { get; set; } = true;

		bool miModesFreeze;

		public bool IsModesFreeze
		{
			get => miModesFreeze;
            set
            {
				miModesFreeze								= value;
				// Freezing blocks mouse input on the mode controls and Start but leaves Stop
				// clickable.
				mAutoBtn		.IsHitTestVisible			= mManualBox.IsHitTestVisible = !miModesFreeze;
				if(mPlayBtn!=null)			{ mPlayBtn.IsHitTestVisible = !miModesFreeze; }
			}
		}

		List<Button> mBtns = new List<Button>();
		EAxis mSelectedAxis;
		RadioButton mAutoBtn;
		RadioButton mManualButton;
		RadioButton mXBtn;
		RadioButton mYBtn;
		RadioButton mZBtn;
		GroupBox mManualBox;
		Button mPlayBtn;
		public event Action<ECmd> AxisChanged;
		public event Action<int> Pressed;
		public event Action<int> Released;

		bool		miSingleBorder;
	}
}
