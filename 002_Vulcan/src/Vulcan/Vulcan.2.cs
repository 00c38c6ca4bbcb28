/*
 * Two WPF dialogs are built entirely in code. AddOrEditRampCycleWnd lays out a form of eighteen
 * unsigned-integer fields plus a comment. In add mode it starts blank; in edit mode it is filled
 * from the passed RampCycleData. A 100 ms timer enables OK only while every field holds text. OK
 * parses the fields into a new RampCycleData exposed through the property of that name.
 * ProgramResumeDlg shows a block and line number with three command buttons, and sends the chosen
 * button's number to the machine in a PLC message before closing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Timers;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Schema;
using System.Xml.Serialization;
using Vulcan;
using CAMLib;
using static CAMLib.QUAROFEN;
using CUILib;
using Flux.API;
namespace Vulcan
{
	/// <summary>
	/// Init stores each created edit in its field, and OnTick, SetDlgRes and the focus handler then
	/// read those fields, so Init must run before the timer starts.
	/// </summary>
	public class AddOrEditRampCycleWnd : Window
	{
		private OKCancel mOKCancel;

		private System.Windows.Threading.DispatcherTimer mTimer;

		private ushort mCycleNumber;

		private NumericEdit mPower1;

		private NumericEdit mPower2;

		private NumericEdit mPower3;

		private NumericEdit mPower4;

		private NumericEdit mPower5;

		private NumericEdit mPower6;

		private NumericEdit mTime12;

		private NumericEdit mTime23;

		private NumericEdit mTime34;

		private NumericEdit mTime45;

		private NumericEdit mTime56;

		private NumericEdit mGatingFrequency;

		private NumericEdit mPulsePower;

		private NumericEdit mFrequency2;

		private NumericEdit mFrequency3;

		private NumericEdit mFrequency4;

		private NumericEdit mFrequency5;

		private NumericEdit mFrequency6;

		private TextBox mInternalComment;

		private bool miAdd;

		/// <summary>
		/// Only read in edit mode; when iAdd is false it must be non-null, because Init
		/// dereferences it unconditionally.
		/// </summary>
		private RampCycleData mRampCycleData;

		public int SelectedIndex { get; private set; }

		public RampCycleData RampCycleData { get; private set; }

		/// <summary>
		/// cycleNumber appears in the caption and is copied into the result; iAdd chooses between
		/// blank entry and prefilling from rampCycleData.
		/// </summary>
		public AddOrEditRampCycleWnd(ushort cycleNumber, bool iAdd, RampCycleData rampCycleData = null)
		{
			if (Experimental.IsSingleBorderActive)
			{
				WindowStyle = WindowStyle.SingleBorderWindow;
			}
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
			Style = ResUtils.GetResource("VulcanDialog") as Style;
			mCycleNumber = cycleNumber;
			miAdd = iAdd;
			mRampCycleData = rampCycleData;
			Init();
			mTimer = new System.Windows.Threading.DispatcherTimer();
			// Polling every 100 ms keeps the OK button's enabled state in step with typing without
			// hooking every field's change event.
			mTimer.Interval = TimeSpan.FromMilliseconds(100.0);
			mTimer.Tick += OnTick;
			mTimer.Start();
			// Unloaded detaches the handler and stops the timer, so the dispatcher stops calling
			// OnTick after the window goes away.
			Unloaded += delegate(object s, RoutedEventArgs t)
			{
				mTimer.Tick -= OnTick;
				mTimer.Stop();
			};
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			if (mOKCancel != null)
			{
				mOKCancel.Clicked -= SetDlgRes;
			}
			// The focus handler was attached only in add mode, so it is detached under the same
			// condition.
			if (miAdd)
			{
				mGatingFrequency.LostFocus -= OnGatingFrequencyLostFocus;
			}
		}

		private void Init()
		{
			DockPanel panel = new DockPanel();
			Content = panel;
			Label caption = new Label
			{
				Content = (miAdd ? EMsg.AddRampCycle.X((object)mCycleNumber) : EMsg.EditRampCycle.X((object)mCycleNumber)),
				Style = (ResUtils.GetResource("DlgCaptionLabel") as Style)
			};
			panel.Children.Add(caption);
			DockPanel.SetDock(caption, Dock.Top);
			mOKCancel = new OKCancel();
			mOKCancel.Clicked += SetDlgRes;
			panel.Children.Add(mOKCancel);
			DockPanel.SetDock(mOKCancel, Dock.Bottom);
			Grid grid = new Grid();
			grid.Margin = new Thickness(5.0);
			// Column 0 (140 wide) holds labels, column 1 (100) the edits, and column 2 the unit
			// text.
			for (int i = 0; i < 3; i++)
			{
				ColumnDefinition column = new ColumnDefinition();
				column.Width = new GridLength(i == 0 ? 140.0 : 100.0);
				grid.ColumnDefinitions.Add(column);
			}
			// Nineteen rows: 0 is the comment, 1–6 the powers, 7–11 the times, 12 the gating
			// frequency, 13–17 frequencies 2–6, and 18 the pulse power.
			for (int j = 0; j < 19; j++)
			{
				grid.RowDefinitions.Add(new RowDefinition());
			}
			AddLabel(EMsg.InternalComment.X(), 0, grid);
			TextBox commentBox = new TextBox();
			commentBox.Margin = new Thickness(5.0);
			commentBox.FontSize = UILib.Size17;
			mInternalComment = commentBox;
			Grid.SetColumn(mInternalComment, 1);
			// The comment box spans the edit and unit columns, since that row has no unit.
			Grid.SetColumnSpan(mInternalComment, 2);
			grid.Children.Add(mInternalComment);
			AddLabel(EMsg.Power1.X(), 1, grid);
			// Each AddEdit call passes the same row and index; the index picks which field
			// receives the new control.
			AddEdit(1, 1, grid);
			AddUnit(1, 0, grid);
			AddLabel(EMsg.Power2.X(), 2, grid);
			AddEdit(2, 2, grid);
			AddUnit(2, 0, grid);
			AddLabel(EMsg.Power3.X(), 3, grid);
			AddEdit(3, 3, grid);
			AddUnit(3, 0, grid);
			AddLabel(EMsg.Power4.X(), 4, grid);
			AddEdit(4, 4, grid);
			AddUnit(4, 0, grid);
			AddLabel(EMsg.Power5.X(), 5, grid);
			AddEdit(5, 5, grid);
			AddUnit(5, 0, grid);
			AddLabel(EMsg.Power6.X(), 6, grid);
			AddEdit(6, 6, grid);
			AddUnit(6, 0, grid);
			AddLabel(EMsg.Time12.X(), 7, grid);
			AddEdit(7, 7, grid);
			AddUnit(7, 1, grid);
			AddLabel(EMsg.Time23.X(), 8, grid);
			AddEdit(8, 8, grid);
			AddUnit(8, 1, grid);
			AddLabel(EMsg.Time34.X(), 9, grid);
			AddEdit(9, 9, grid);
			AddUnit(9, 1, grid);
			AddLabel(EMsg.Time45.X(), 10, grid);
			AddEdit(10, 10, grid);
			AddUnit(10, 1, grid);
			AddLabel(EMsg.Time56.X(), 11, grid);
			AddEdit(11, 11, grid);
			AddUnit(11, 1, grid);
			AddLabel(EMsg.GatingFrequency.X(), 12, grid);
			AddEdit(12, 12, grid);
			AddUnit(12, 2, grid);
			AddLabel(EMsg.Frequency2.X(), 13, grid);
			AddEdit(13, 13, grid);
			AddUnit(13, 2, grid);
			AddLabel(EMsg.Frequency3.X(), 14, grid);
			AddEdit(14, 14, grid);
			AddUnit(14, 2, grid);
			AddLabel(EMsg.Frequency4.X(), 15, grid);
			AddEdit(15, 15, grid);
			AddUnit(15, 2, grid);
			AddLabel(EMsg.Frequency5.X(), 16, grid);
			AddEdit(16, 16, grid);
			AddUnit(16, 2, grid);
			AddLabel(EMsg.Frequency6.X(), 17, grid);
			AddEdit(17, 17, grid);
			AddUnit(17, 2, grid);
			AddLabel(EMsg.PulsePower.X(), 18, grid);
			AddEdit(18, 18, grid);
			AddUnit(18, 0, grid);
			// In add mode, typing a gating frequency seeds the five later frequencies. In edit
			// mode every edit is instead filled from the stored record.
			if (miAdd)
			{
				mGatingFrequency.LostFocus += OnGatingFrequencyLostFocus;
			}
			else
			{
				mPower1.Text = mRampCycleData.Power1.ToString();
				mPower2.Text = mRampCycleData.Power2.ToString();
				mPower3.Text = mRampCycleData.Power3.ToString();
				mPower4.Text = mRampCycleData.Power4.ToString();
				mPower5.Text = mRampCycleData.Power5.ToString();
				mPower6.Text = mRampCycleData.Power6.ToString();
				mTime12.Text = mRampCycleData.Time12.ToString();
				mTime23.Text = mRampCycleData.Time23.ToString();
				mTime34.Text = mRampCycleData.Time34.ToString();
				mTime45.Text = mRampCycleData.Time45.ToString();
				mTime56.Text = mRampCycleData.Time56.ToString();
				mGatingFrequency.Text = mRampCycleData.GatingFrequency.ToString();
				mFrequency2.Text = mRampCycleData.Frequency2.ToString();
				mFrequency3.Text = mRampCycleData.Frequency3.ToString();
				mFrequency4.Text = mRampCycleData.Frequency4.ToString();
				mFrequency5.Text = mRampCycleData.Frequency5.ToString();
				mFrequency6.Text = mRampCycleData.Frequency6.ToString();
				mPulsePower.Text = mRampCycleData.PulsePower.ToString();
			}
			panel.Children.Add(grid);
		}

		/// <summary>
		/// Copies the gating frequency text into frequencies 2–6 whenever that edit loses focus,
		/// overwriting anything already typed there. For example, entering 20000 and tabbing away
		/// sets all five to 20000.
		/// </summary>
		private void OnGatingFrequencyLostFocus(object sender, RoutedEventArgs e)
		{
			string text = mGatingFrequency.Text;
			mFrequency6.Text = text;
			mFrequency5.Text = text;
			mFrequency4.Text = text;
			mFrequency3.Text = text;
			mFrequency2.Text = text;
		}

		private void OnTick(object sender, EventArgs e)
		{
			// The comment box is included in the check, and Init never prefills it. So in edit
			// mode OK stays disabled until something is typed there, even though all numeric
			// fields are filled.
			bool isOkEnabled = !mPower1.Text.IsEmpty() && !mPower2.Text.IsEmpty() && !mPower3.Text.IsEmpty() && !mPower4.Text.IsEmpty() && !mPower5.Text.IsEmpty() && !mPower6.Text.IsEmpty() && !mTime12.Text.IsEmpty() && !mTime23.Text.IsEmpty() && !mTime34.Text.IsEmpty() && !mTime45.Text.IsEmpty() && !mTime56.Text.IsEmpty() && !mGatingFrequency.Text.IsEmpty() && !mPulsePower.Text.IsEmpty() && !mInternalComment.Text.IsEmpty() && !mFrequency2.Text.IsEmpty() && !mFrequency3.Text.IsEmpty() && !mFrequency4.Text.IsEmpty() && !mFrequency5.Text.IsEmpty() && !mFrequency6.Text.IsEmpty();
			mOKCancel.IsOkEnabled = isOkEnabled;
		}

		private void SetDlgRes(bool iOK)
		{
			// DialogResult is set first for both buttons; on Cancel nothing else happens and
			// RampCycleData keeps its previous value, which is null for a fresh dialog.
			DialogResult = iOK;
			if (!iOK)
			{
				return;
			}
			RampCycleData data = new RampCycleData();
			data.CycleNumber = mCycleNumber;
			data.IsEditable = true;
			// The property is assigned before the fields are parsed. Because it is the same
			// object, the parsed values still land in it. If a conversion throws, the property is
			// left holding a partly filled record.
			RampCycleData = data;
			// Convert.ToUInt32 throws on text that is not a whole number within 0..4294967295. The
			// non-empty check in OnTick does not cover this.
			data.Power1 = Convert.ToUInt32(mPower1.Text);
			data.Power2 = Convert.ToUInt32(mPower2.Text);
			data.Power3 = Convert.ToUInt32(mPower3.Text);
			data.Power4 = Convert.ToUInt32(mPower4.Text);
			data.Power5 = Convert.ToUInt32(mPower5.Text);
			data.Power6 = Convert.ToUInt32(mPower6.Text);
			data.Time12 = Convert.ToUInt32(mTime12.Text);
			data.Time23 = Convert.ToUInt32(mTime23.Text);
			data.Time34 = Convert.ToUInt32(mTime34.Text);
			data.Time45 = Convert.ToUInt32(mTime45.Text);
			data.Time56 = Convert.ToUInt32(mTime56.Text);
			data.GatingFrequency = Convert.ToUInt32(mGatingFrequency.Text);
			data.Frequency2 = Convert.ToUInt32(mFrequency2.Text);
			data.Frequency3 = Convert.ToUInt32(mFrequency3.Text);
			data.Frequency4 = Convert.ToUInt32(mFrequency4.Text);
			data.Frequency5 = Convert.ToUInt32(mFrequency5.Text);
			data.Frequency6 = Convert.ToUInt32(mFrequency6.Text);
			data.PulsePower = Convert.ToUInt32(mPulsePower.Text);
		}

		private void SetSelectedIndex(object s, SelectionChangedEventArgs e)
		{
			SelectedIndex = Convert.ToInt32((s as ComboBox).SelectedItem);
		}

		/// <summary>
		/// Labels go in column 0 (the default) and are right-aligned against the edits.
		/// </summary>
		private void AddLabel(string text, int row, Grid grid)
		{
			TextBlock label = new TextBlock
			{
				Text = text,
				FontSize = UILib.Size17,
				HorizontalAlignment = HorizontalAlignment.Right
			};
			Grid.SetRow(label, row);
			grid.Children.Add(label);
		}

		private void AddUnit(int row, int unit, Grid grid)
		{
			TextBlock unitText = new TextBlock
			{
				Text = ((unit != 0) ? ((unit != 1) ? "Hz" : "ms") : "W"),
				FontSize = UILib.Size17,
				Foreground = UILib.MacSettingsUnitTxt
			};
			Grid.SetRow(unitText, row);
			Grid.SetColumn(unitText, 2);
			grid.Children.Add(unitText);
		}

		private void AddEdit(int row, int index, Grid grid)
		{
			NumericEdit edit = new NumericEdit();
			edit.Margin = new Thickness(5.0);
			edit.Min = 0.0;
			// The upper bound equals UInt32.MaxValue, matching the range that SetDlgRes converts
			// with Convert.ToUInt32.
			edit.Max = 4294967295.0;
			edit.Tag = "NoAlertMsg;;UInt";
			Grid.SetRow(edit, row);
			Grid.SetColumn(edit, 1);
			grid.Children.Add(edit);
			// Indexes outside 1–18 still add the control to the grid but store it in no field, so
			// nothing would read it.
			switch (index)
			{
			case 1:
				mPower1 = edit;
				break;
			case 2:
				mPower2 = edit;
				break;
			case 3:
				mPower3 = edit;
				break;
			case 4:
				mPower4 = edit;
				break;
			case 5:
				mPower5 = edit;
				break;
			case 6:
				mPower6 = edit;
				break;
			case 7:
				mTime12 = edit;
				break;
			case 8:
				mTime23 = edit;
				break;
			case 9:
				mTime34 = edit;
				break;
			case 10:
				mTime45 = edit;
				break;
			case 11:
				mTime56 = edit;
				break;
			case 12:
				mGatingFrequency = edit;
				break;
			case 13:
				mFrequency2 = edit;
				break;
			case 14:
				mFrequency3 = edit;
				break;
			case 15:
				mFrequency4 = edit;
				break;
			case 16:
				mFrequency5 = edit;
				break;
			case 17:
				mFrequency6 = edit;
				break;
			case 18:
				mPulsePower = edit;
				break;
			}
		}
	}
	internal class ProgramResumeDlg : Window
	{
		private bool miClose;

		/// <summary>
		/// blkNum and lineNum are formatted into the ProgramResume message as arguments 0 and 1.
		/// </summary>
		public ProgramResumeDlg(double blkNum, double lineNum)
		{
			if (Experimental.IsSingleBorderActive)
			{
				WindowStyle = WindowStyle.SingleBorderWindow;
			}
			Style = ResUtils.GetResource("VulcanDialog") as Style;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
			// Topmost keeps the prompt above other windows until the user answers.
			Topmost = true;
			DockPanel panel = new DockPanel();
			panel.Width = 600.0;
			Label message = new Label
			{
				Content = string.Format(Extensions.X(EMsg.ProgramResume), blkNum, lineNum)
			};
			message.FontSize = 19.0;
			message.Margin = new Thickness(8.0);
			panel.Children.Add(message);
			DockPanel.SetDock(message, Dock.Top);
			DockPanel footer = new DockPanel();
			footer.Background = UILib.PromptBoxFooter;
			string[] commands = new string[3]
			{
				ECmd.Continue.ToS(),
				ECmd.Restart.ToS(),
				ECmd.Cancel.ToS()
			};
			// The list keeps the buttons so the Unloaded handler can detach OnClick from each one.
			List<Button> btns = new List<Button>(3);
			Unloaded += delegate
			{
				btns.ForEach(delegate(Button button)
				{
					button.Click -= OnClick;
				});
			};
			for (int i = 0; i < commands.Length; i++)
			{
				string command = commands[i];
				Image image = new Image
				{
					HorizontalAlignment = HorizontalAlignment.Center,
					Width = 40.0,
					Height = 40.0,
					Stretch = Stretch.Uniform,
					Source = ResUtils.GetImage(ResUtils.GetImageName(command))
				};
				TextBlock text = new TextBlock
				{
					Text = Extensions.X(command).ToLower(),
					TextWrapping = TextWrapping.Wrap,
					TextAlignment = TextAlignment.Center,
					HorizontalAlignment = HorizontalAlignment.Center,
					FontSize = 14.0,
					Foreground = UILib.TextBrush
				};
				StackPanel stack = new StackPanel();
				stack.Background = UILib.BackgroundBrush;
				// Only the first button gets a 395 left margin, which pushes the row of three
				// toward the right of the 600-wide panel.
				stack.Margin = new Thickness((i == 0) ? 395 : 10, 10.0, 10.0, 10.0);
				stack.Children.Add(image);
				stack.Children.Add(text);
				Button button = new Button
				{
					Style = (ResUtils.GetResource("Res_ExpandOnClick") as Style),
					Content = stack
				};
				// The tag is the 1-based position: Continue is 1, Restart is 2, Cancel is 3.
				// OnClick sends it as the first payload byte.
				button.Tag = i + 1;
				button.Click += OnClick;
				btns.Add(button);
				footer.Children.Add(button);
			}
			panel.Children.Add(footer);
			Content = panel;
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// miClose is set only by OnClick, so a button press sends exactly one message. Closing
			// any other way sends payload byte 3, the same value the Cancel button sends.
			if (!miClose)
			{
				Settings.Machine.SendPLCMsg((ESB0)14, (byte)251, (byte)129, (byte)0, (short)4, new byte[5] { 3, 0, 0, 0, 0 });
			}
			base.OnClosing(e);
		}

		private void OnClick(object sender, RoutedEventArgs e)
		{
			// Tag holds a boxed int set in the constructor, and Convert.ToByte turns it into the
			// payload byte 1, 2 or 3.
			byte choice = Convert.ToByte((sender as Button).Tag);
			Settings.Machine.SendPLCMsg((ESB0)14, (byte)251, (byte)129, (byte)0, (short)4, new byte[5] { choice, 0, 0, 0, 0 });
			// The flag must be set before Close, because Close runs OnClosing, which would
			// otherwise send a second message with value 3.
			miClose = true;
			Close();
		}
	}
}
