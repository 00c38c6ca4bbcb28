/*
 * Builds a window that shows live machine values read from numbered parameter fields, arranged as
 * tabs of grids. SetContent describes each tab as a flat list of labels, field numbers, unit
 * strings and markers. GetItems turns each list into a grid through GetControl and returns the
 * read-only text boxes, each tagged with its field number. A 100 ms timer polls the machine to set
 * the active-head combo box, refresh only the selected tab's text boxes, and retitle the
 * nozzle/plasma and nozzle-clean rows. Reset buttons and the nozzle/plasma toggle write back to
 * fixed fields, and closing stops the timer and unhooks the handlers.
 */
using CAMLib;
using CUILib;
using static PelbeRex.MLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using static Vulcan.Settings;
using Control = System.Windows.Controls.Control;

namespace Vulcan
{
	internal class MachineInfo : Window
	{
		private ComboBox mHead;
		/// <summary>
		/// Each list is filled through GetItems' out parameter; the Tag of every box in it is the
		/// field number UpdateFields reads into it.
		/// </summary>
		private List<TextBox> mProgStatus;
		private List<TextBox> mProcessMonitor, mProCutterProcess;
		private List<TextBox> mMachineStatus;
		private List<TextBox> mKL59Process;
		/// <summary>
		/// Controls enabled or disabled together by UpdateUI; GetItems adds head-column elements
		/// and SetContent adds the alternating Program Status rows.
		/// </summary>
		private List<UIElement> mHead1 = new List<UIElement>(), mHead2 = new List<UIElement>();
		private ToggleButton mNozzle, mPlasma;
		private TextBlock mNozzlePlasma, mNozzlePlasmaUnit;
		private TextBlock mNozzleClean, mNozzleCleanUnit;
		/// <summary>
		/// Field 1688 takes the toggle's Tag (1 for nozzle, 0 for plasma), 1689 is read to pick the
		/// clean-row label, and 1690 receives a reset button's number.
		/// </summary>
		private ushort mNozzlePlasmaPField = 1688, mNozzleCleanPField = 1689, mResetPField = 1690;
		private DispatcherTimer mTimer;
		private Button mResetBtn;
		/// <summary>
		/// Counter giving each reset button its own Tag in creation order, so the six "r" markers
		/// on Machine Status get 1 through 6.
		/// </summary>
		private int mReset = 1;
		private VerticalToolbar mToolbar;
		private TabControl mTabCtrl;
		/// <summary>
		/// Null until a tab is selected, and UpdateFields then refreshes nothing.
		/// </summary>
		List<TextBox> CurrentData { get; set; }

		public MachineInfo()
		{
			if ( Experimental.IsSingleBorderActive )
				WindowStyle = WindowStyle.SingleBorderWindow;
			Background = UILib.MacInfoTabBgrd;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
			Style = ResUtils.GetResource ( "VulcanDialog" ) as Style;
			SetContent ( );
			mTimer = new DispatcherTimer ( ) { Interval = TimeSpan.FromMilliseconds ( 100 ) };
			mTimer.Tick += OnTick;
			mTimer.Start ( );
		}
		protected override void OnClosing ( CancelEventArgs e )
		{
			base.OnClosing ( e );
			// Stopping before unhooking ensures no tick runs against a half-released window.
			mTimer.Stop ( );
			mTimer.Tick -= OnTick;
			mTimer = null;
			mHead.SelectionChanged -= OnActiveHeadChanged;
			if ( mResetBtn != null ) mResetBtn.Click -= OnResetClick;
			if ( mNozzle != null ) mNozzle.Click -= OnToggleClick;
			if ( mPlasma != null ) mPlasma.Click -= OnToggleClick;
			mToolbar.Click -= OnClick;
			mTabCtrl.SelectionChanged -= OnSelectionChanged;
		}
		/// <summary>
		/// Maps one layout item by its runtime type: a label, a read-only box for an int field
		/// number, or a combo box for a sequence. It also makes a reset button for "r", a
		/// nozzle/plasma radio pair for "t", and a unit label for any other string. The "r" and "t"
		/// cases must stay above the general string case, and an empty string becomes an empty
		/// placeholder label; unmatched types give null.
		/// </summary>
		private FrameworkElement GetControl ( object obj )
		{
			switch (obj)
			{
				case ETxt t:
					TextBlock b = new ( ) { Text = t.X ( ), TextAlignment = TextAlignment.Center };
					switch ( t )
					{
						case ETxt.Current:
						case ETxt.Last:
						case ETxt.Head1:
						case ETxt.Head2:
						case ETxt.NozzleCleanParams:
						case ETxt.SetValue:
							b.FontSize = UILib.Size19;
							b.TextAlignment = TextAlignment.Left;
							b.FontWeight = FontWeights.SemiBold;
							break;
						// These two labels are kept so the timer can retitle them from fields 1688
						// and 1689.
						case ETxt.NozzleTemp:
							mNozzlePlasma = b;
							break;
						case ETxt.CutLength:
							mNozzleClean = b;
							break;
					}
					return b;
				case int i:
					return new TextBox ( ) { MinWidth = 100, Tag = i, IsReadOnly = true };
				// The List<string> of head names matches here through interface covariance.
				case IEnumerable<object> s:
					mHead = new ( ) { ItemsSource = s, IsEnabled = false };
					mHead.SelectionChanged += OnActiveHeadChanged;
					return mHead;
				case "r":
					mResetBtn = new Button ( ) { Content = ETxt.Reset.X ( ), Width = 100, Tag = mReset++ };
					mResetBtn.Click += OnResetClick;
					return mResetBtn;
				case "t":
					StackPanel panel = new ( ) { Orientation = Orientation.Horizontal };
					Style style = ResUtils.GetResource ( "ToggleRadioBtn" ) as Style;
					mNozzle = new RadioButton ( ) { Content = ETxt.NozzleTemp.X ( ), Style = style, Tag = 1, Margin = new Thickness ( 1 ) };
					mNozzle.Click += OnToggleClick;
					panel.Children.Add ( mNozzle );

					mPlasma = new RadioButton ( ) { Tag = 0, Content = ETxt.Plasma.X ( ), Style = style, Margin = new Thickness ( 1 ) };
					mPlasma.Click += OnToggleClick;
					panel.Children.Add ( mPlasma );
					return panel;
				case string s1:
					TextBlock tb = new ( ) { Text = s1, Foreground = UILib.MacSettingsUnitTxt };
					// The first string label made after the NozzleTemp (or CutLength) label
					// becomes its unit label; in Process Monitor that is the "°C" (or "mm") at the
					// end of that row.
					if ( mNozzlePlasmaUnit == null && mNozzlePlasma != null ) mNozzlePlasmaUnit = tb;
					if ( mNozzleCleanUnit == null && mNozzleClean != null ) mNozzleCleanUnit = tb;
					return tb;
			}
			return null;
		}
		private void OnResetClick ( object sender, RoutedEventArgs e )
		{
			// Cancelling the dialog writes nothing, and a blank password only raises an alert.
			AuthenticationDlg auth = new ( ETxt.ResetAuthentication.X ( ) ) { Owner = this };
			if ( auth.ShowDialog ( ) == true )
			{
				string pwd = auth.Password;
				if ( string.IsNullOrWhiteSpace ( pwd ) )
				{
					PromptBox.Alert ( ETxt.ResetPwd.X ( ) );
					return;
				}
				else if ( pwd == "<RESET_PASSWORD>" )
				{
					// The button's Tag is its counter value; the regex takes its trailing digits,
					// so the button tagged 3 writes 3.0 to field 1690.
					Button btn = sender as Button;
					Regex r = new Regex ( @"\d+$" );
					Match m = r.Match ( btn.Tag.ToString ( ) );
					if ( m.Success )
						Settings.Machine.WritePFields ( new ushort[ ] { mResetPField }, new double[ ] { double.Parse ( m.Value ) } );
				}
				else
				{
					PromptBox.Alert ( ETxt.ResetWrongPwd.X ( ), iWarn: PromptBox.EType.Error );
					return;
				}
			}
		}

		/// <summary>
		/// Lays items out row by row: item i goes to column i % column, and the row advances each
		/// time the column wraps. With four columns, item 5 lands in row 1, column 1.
		/// </summary>
		private Grid GetItems ( int row, int column, List<object> items, out List<TextBox> res )
		{
			res = new ( );
			Grid g = new Grid ( ) { Background = UILib.MacInfoTabBorder, Margin = new Thickness ( -3 ) };
			for ( int i = 0; i < row; i++ )
				g.RowDefinitions.Add ( new RowDefinition ( ) { Height = new GridLength ( 50 ) } );

			for ( int i = 0; i < column; i++ )
				g.ColumnDefinitions.Add ( new ColumnDefinition ( ) { Width = GridLength.Auto } );
			int r = 0;
			int head1 = -1, head2 = -1, idx = items.Count;
			for ( int i = 0; i < idx; i++ )
			{
				object obj = items[ i ];
				FrameworkElement e = GetControl ( obj );
				e.Margin = new Thickness ( 7, r == 0 ? 15 : 7, 7, 7 );
				int c = i % column;
				if ( c == 0 && i != 0 ) r++;
				g.Children.Add ( e );
				Grid.SetRow ( e, r );
				Grid.SetColumn ( e, c );
				if ( e is TextBox tb )
					res.Add ( tb );

				// Once a Head1 or Head2 label fixes its column, that label and every later element
				// in the same column join that head's list. In Machine Status this picks up the
				// Head1 values 1735, 1737 and 1733.
				switch ( obj )
				{
					case ETxt.Head1: head1 = c; break;
					case ETxt.Head2: head2 = c; break;
					// The nozzle-clean heading spans two columns so its longer text fits.
					case ETxt.NozzleCleanParams: Grid.SetColumnSpan ( e, 2 ); break;
				}

				if ( head1 == c ) mHead1.Add ( e );
				if ( head2 == c ) mHead2.Add ( e );
			}

			return g;
		}
		/// <summary>
		/// Index 0 to 3 follows the head-name list (none, head 1, head 2, both), and -1 after an
		/// unreadable field matches no case and leaves the enabled states unchanged.
		/// </summary>
		private void OnActiveHeadChanged ( object sender, SelectionChangedEventArgs e )
		{
			switch ( ( sender as ComboBox ).SelectedIndex )
			{
				case 0: UpdateUI ( false, false ); break;
				case 1: UpdateUI ( true, false ); break;
				case 2: UpdateUI ( false, true ); break;
				case 3: UpdateUI ( true, true ); break;
			}
		}
		private void OnSelectionChanged ( object sender, SelectionChangedEventArgs e )
		{
			TabControl con = sender as TabControl;
			switch ( con.SelectedIndex )
			{
				case 0: CurrentData = mProgStatus; break;
				case 1: CurrentData = mMachineStatus; break;
				case 2: CurrentData = mProcessMonitor; break;
				// A fourth tab exists only for the KL59 or ProCutter head types, so otherwise
				// index 3 never occurs.
				case 3: CurrentData = PLCOptions.LaserCutHeadType == PelbeRex.PLCOptions.ELaserCutHeadType.TrumpfKL59 ? mKL59Process : mProCutterProcess; break;
			}
		}
		private void OnToggleClick ( object sender, RoutedEventArgs e )
		{
			ToggleButton btn = sender as ToggleButton;
			// Only the newly checked button writes, sending its Tag to field 1688.
			if ( btn.IsChecked == true )
				WritePField ( ( int ) btn.Tag );
		}
		private void OnTick ( object sender, EventArgs e ) => UpdateValue ( );
		private void SetContent ( )
		{
			Size size = Settings.ScreenSize;
			DockPanel panel = new ( ) { Width = size.Width * 0.85, Height = size.Height * 0.85 };
			#region Toolbar
			mToolbar = new VerticalToolbar() { VerticalAlignment = VerticalAlignment.Bottom, Width = 70, 
				Cmds = new [ ] {  ECmd.Done.ToS( )} };
			mToolbar.Click += OnClick;
			panel.Children.Add ( mToolbar );
			DockPanel.SetDock ( mToolbar, Dock.Right ); 
			#endregion

			#region TabControl
			mTabCtrl = new ( );
			panel.Children.Add ( mTabCtrl );
			mTabCtrl.SelectionChanged += OnSelectionChanged;
			mTabCtrl.Margin = new Thickness ( 7, 7, 0, 7 ); 
			#endregion
			#region #Program Status
			TabItem pro = new TabItem ( ) { Header = ETxt.ProgramStatus.X ( ) };
			mTabCtrl.Items.Add ( pro );
			List<object> objs = new ( ) {
				"", ETxt.Current, ETxt.Last,
				"", ETxt.ProgramCycleTime, 1716, 1717, "min",
				ETxt.IdleTravelLength, 1718, 1719, "mm",

				ETxt.Head1PiercingTime, 1721, 1727, "s",
				ETxt.Head2PiercingTime, 1722, 1728, "s",

				ETxt.Head1CuttingTime, 1723, 1729, "s",
				ETxt.Head2CuttingTime, 1724, 1730, "s",

				ETxt.Head1CuttingLength, 1725, 1731, "mm",
				ETxt.Head2CuttingLength, 1726, 1732, "mm"
			} ;
			pro.Content = GetItems ( 9, 4, objs, out mProgStatus );
			// The first four boxes (cycle time and idle travel) belong to no head. From index 4
			// the current/last pairs alternate, so 1721/1727 go to head 1, 1722/1728 to head 2,
			// and so on; i advances twice per pass.
			bool head = true;
			for ( int i = 4; i < mProgStatus.Count; i++ )
			{
				TextBox c1 = mProgStatus[ i ], c2 = mProgStatus[ ++i ];
				List<UIElement> res = head ? mHead1 : mHead2;
				res.Add ( c1 ); res.Add ( c2 );
				head = !head;
			} 
			#endregion
			#region Machine Status
			TabItem sta = new TabItem ( ) { Header = ETxt.MachineStatus.X ( ) };
			mTabCtrl.Items.Add ( sta );
			// Each row has six cells: label, value(s), unit, blanks, then an "r" reset button.
			List<object> staObj = new List<object> { ETxt.LubricationHrs, 1720, "h", "", "", "r",
				ETxt.TotalIdletravelLength, 1739, "mtr", "", "", "r",
				ETxt.TotalMachineRunTime, 1740, "h", "", "", "r",
				"", ETxt.Head1, ETxt.Head2, "", "", "",
				ETxt.TotalCuttingLength, 1735, 1736, "mtr", "", "r",
				ETxt.TotalCuttingTime, 1737, 1738, "h", "", "r",
				ETxt.TotalPierce, 1733, 1734, "h", "", "r" 
			};
			sta.Content = GetItems ( 7, 6, staObj, out mMachineStatus ); 
			#endregion
			#region #Process Monitor
			TabItem pmon = new TabItem ( ) { Header = ETxt.ProcessMonitor.X ( ) };
			mTabCtrl.Items.Add ( pmon );
			// The string list becomes the disabled head combo box, which only the timer drives.
			List<object> pmonObj = new ( ) { ETxt.ActiveCuttingHead,
				new List<string>{ ETxt.NoHeadActive.X(), ETxt.Head1IsActive.X(), ETxt.Head2IsActive.X(), ETxt.BothHeadsActive.X() } ,
				"","","","",
				"", ETxt.SetValue, "", "", "", "",
				ETxt.PeakPower, 1742, "Watts", "", "", "", 
				ETxt.Frequency, 1743, "Hz", "", "", "",
				ETxt.DutyCycle, 1744, "%", "", "", "",
				ETxt.GasType, 1745, "", "","", "", 
				ETxt.BeamModeIdx, 1746, "", "", "", "",
				ETxt.Imageratio, 1747, "", "", "", "",
				"", "",
				ETxt.Head1, ETxt.Head2, "", "",
				ETxt.AveragePower, 1748, 1754, 1755, "Watts", "",
				ETxt.FocusDist, 1749, 1756, 1757, "mm", "",
				ETxt.NozzleHeight, 1750, 1758, 1759, "mm", "",
				ETxt.GasPressure, 1751, 1760, 1761, "bar", "",
				ETxt.NozzleTemp, 1752, 1762, 1763, "°C", "t",
				ETxt.NozzleCleanParams, "", "","","","",
				ETxt.CutLength, 1753, 1764, 1765, "mm", "" };
			pmon.Content = GetItems ( 16, 6, pmonObj, out mProcessMonitor );
			#endregion

			PelbeRex.PLCOptions.ELaserCutHeadType hType = PLCOptions.LaserCutHeadType;
			// The Procutter2EG8050 type shares the ProCutter tab but changes its last rows below.
			bool config = hType == PelbeRex.PLCOptions.ELaserCutHeadType.Procutter2EG8050;
			if ( hType == PelbeRex.PLCOptions.ELaserCutHeadType.TrumpfKL59 )
			{
				TabItem tKL59 = new TabItem ( ) { Header = ETxt.TrumpfKL59.X ( ) };
				mTabCtrl.Items.Add ( tKL59 );
				List<object> tKL59Obj = new List<object> {
					"", ETxt.Head1, ETxt.Head2, "",
					ETxt.SealingGasPressure, 1780, 1781, "mbar",
					ETxt.DistanceSensorTemperature, 1776, 1777, "°C",
					ETxt.CuttingHeadTemperature, 1786, 1787, "°C"
				};
				// One header row plus three value rows gives the four grid rows.
				tKL59.Content = GetItems ( 4, 4, tKL59Obj, out mKL59Process );
			}
			else if ( config || hType == PelbeRex.PLCOptions.ELaserCutHeadType.ProcutterEG8030 )
			{
				TabItem pconfig = new TabItem ( ) { Header = ETxt.ProCutterProcess.X ( ) };
				mTabCtrl.Items.Add ( pconfig );
				List<object> pconfigObj = new List<object> { "", ETxt.Head1, ETxt.Head2, "",
					ETxt.ProtectiveWindowTemp, 1776, 1777, "°C",
					ETxt.CuttingGasPressure, 1778, 1779, "bar",
					ETxt.PurgeGasPressure, 1780, 1781, "bar",
					ETxt.CollimatingLensTemp, 1782, 1783, "°C",
					ETxt.FocusingLensTemp, 1784, 1785, "°C",
					ETxt.HousingTemp, 1786, 1787, "°C",
					ETxt.ActLensPos, 1788, 1789, "",
					ETxt.DiffusedLaserLightInBeamPath, 1790, 1791, "",
					ETxt.FocalLengthConfig, 1792, 1793, "",
					ETxt.FocusOffsetCorrection, 1794, 1795, "%"
				};
				if ( config )
				{
					// Drops the FocusOffsetCorrection row and adds three rows, so both branches
					// total 13 rows: the header plus 12 rows here, or the header plus 10 and 2 in
					// the else branch.
					pconfigObj.RemoveRange ( pconfigObj.Count - 4, count: 4 );
					pconfigObj.AddRange ( new List<object> { ETxt.CollimatorProtectionWindowContamination, 1794, 1795, "%", ETxt.Humidity, 1796, 1797, "%", ETxt.WindowContamination, 1798, 1799, "%" } );
				}
				else
				{
					pconfigObj.AddRange ( new List<object> { ETxt.FixedOutput0, 1796, 1797, "mA", ETxt.FixedOutput20, 1798, 1799, "mA" } );
				}
				pconfig.Content = GetItems ( 13, 4, pconfigObj, out mProCutterProcess );
			}
			Content = panel;
		}
		/// <summary>
		/// The toolbar holds only the Done command, so any click closes the window.
		/// </summary>
		private void OnClick ( int obj ) =>Close ( );
		private void UpdateUI ( bool iShowHead1, bool iShowHead2 )
		{
			mHead1.ForEach ( ( UIElement a ) => a.IsEnabled = iShowHead1 );
			mHead2.ForEach ( ( UIElement a ) => a.IsEnabled = iShowHead2 );
		}
		private void UpdateValue ( )
		{
			// The active head is set first, so enabled states are updated before the values are
			// refreshed.
			UpdateActiveHead ( );
			UpdateFields ( );
			UpdateNozzleOrPlasma ( );
			UpdateNozzleCleanParams ( );
		}

		private void WritePField ( int val )
		{
			IMachine m = Settings.Machine;
			m.WritePFields ( new ushort[ ] { mNozzlePlasmaPField }, new double[ ] { val } );
		}

		private void UpdateActiveHead ( )
		{
			// Field 1741 holds the active head; setting SelectedIndex raises OnActiveHeadChanged,
			// and NaN clears the selection with -1.
			double head = Settings.Machine.ReadPField ( ( ushort ) 1741 );
			mHead.SelectedIndex = double.IsNaN ( head ) ? -1 : Convert.ToInt32 ( head );
		}
		private void UpdateFields ( )
		{
			if ( CurrentData == null ) return;
			foreach ( TextBox tb in CurrentData )
			{
				// The Tag holds the boxed int field number, so parsing its text recovers the
				// ushort.
				ushort f = ushort.Parse ( tb.Tag.ToString ( ) );
				double val = Settings.Machine.ReadPField ( f );
				// Unreadable fields show "-1"; otherwise at most two decimals appear, so 3.0 shows
				// "3" and 12.3456 shows "12.35".
				tb.Text = double.IsNaN ( val ) ? "-1" : val.ToString ( "0.##" );
			}
		}
		private void UpdateNozzleCleanParams ( )
		{
			double d = Settings.Machine.ReadPField ( mNozzleCleanPField );
			if ( d.IsNaN ( ) ) return;
			int i = Convert.ToInt32 ( d );
			// A value of 0 shows the cut-length label with "mm"; any other value shows the pierce
			// label with no unit.
			bool isOn = i == 0;
			mNozzleClean.Text = isOn ? ETxt.CutLength.X ( ) : ETxt.TotalPierce.X ( );
			mNozzleCleanUnit.Text = isOn ? "mm" : "";
		}

		private void UpdateNozzleOrPlasma ( )
		{
			double d = Settings.Machine.ReadPField ( mNozzlePlasmaPField );
			if ( d.IsNaN ( ) ) return;
			int i = Convert.ToInt32 ( d );
			bool isNozzle = i == 1;
			// The nested assignment checks the nozzle button only when the field is 1, and the
			// plasma button gets the opposite state.
			mPlasma.IsChecked = !( mNozzle.IsChecked = isNozzle );
			mNozzlePlasma.Text = isNozzle ? ETxt.NozzleTemp.X ( ) : ETxt.Plasma.X ( );
			// The unit follows the mode: "°C" for nozzle temperature, "%" for plasma.
			mNozzlePlasmaUnit.Text = isNozzle ? "°C" : "%";
		} 
	}
}
