/*
 * Lets the user pick a position in an NC program, either by selecting a line in the DIN text
 * panel, clicking a segment in the drawing, typing a block number or using the GoTo dialog. Each
 * route ends in OnDINPanelSelectionChanged, which derives program, block and line numbers (plus
 * geometry counters for laser programs) from mNCCode.LineInfo, and SetProgess then moves the
 * drawing's progress to segment index plus the slider's 0..1 fraction. Done writes the chosen
 * values to machine P-fields, or on a simulated machine only flags block search active. SetContent
 * must run after MakeActionBar because it sizes panels from mToolbar.Width.
 */
using System;
using System.Linq;
using WPF = System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using CUILib;
using CAMLib;
using Flux.API;
using System.IO;
using System.Windows.Markup;
using System.Windows;
using static CAMLib.NCDrawing;
using System.Runtime.InteropServices;

namespace Vulcan
{
	public class BlockSearchDialog : System.Windows.Window
	{
		VerticalToolbar mToolbar;
		/// <summary>
		/// miUpdate is true only while UpdateReentry runs, so SetProgess then takes the fraction
		/// from P-field 537. miLST marks a program containing "tc_laser_on" and switches the first
		/// command and the Done layout.
		/// </summary>
		bool miUpdate, miLST;
		DockPanel mPanel;
		/// <summary>
		/// Index of the drawing segment being shown; -1 until one is chosen, and OnValueChanged
		/// ignores slider moves until then.
		/// </summary>
		int mSegIndex = -1;
		/// <summary>
		/// Values shown in the header and written on Done; mGeoCount and mBSCount are only computed
		/// for laser programs.
		/// </summary>
		int mLineNum, mBlkNum, mNum, mGeoCount, mBSCount;
		/// <summary>
		/// Set around LineNo assignments made when the segment is already known, so
		/// OnDINPanelSelectionChanged keeps mCurrSeg instead of taking the line's own segment.
		/// </summary>
		bool miDINSel;
		/// <summary>
		/// Fraction 0..1 along the current segment, mirrored from the slider.
		/// </summary>
		double mLie;
		NCDwgEditor mNCDwgEditor;
		DINPanel mDINPanel;
		Slider mSlider;
		TextBlock mBlockNo;
		NCCodeFile mNCCode;
		ECmd[] mCmds;
		NCDrawing.NCSegment mCurrSeg;

		public NCCodeFile NCCode
		{
			get { return mNCCode; }
		}

		public VerticalToolbar VerticalToolbar
		{
			get { return mToolbar; }
		}

		public double Progress => mNCDwgEditor.Progress;

		public BlockSearchDialog(NCCodeFile ncCode)
		{
			mNCCode = ncCode;

			WPF.Style style = ResUtils.GetResource("VulcanDialog") as WPF.Style;
			Style = style;
			Left = Top = 0;
			SnapsToDevicePixels = true;
			var size = Settings.ScreenSize;
		
			var panel = new DockPanel
			{
				Background = UILib.MacInfoTabBgrd,
				Width = size.Width,
				Height = size.Height
			};
			mPanel = panel;
			Content = panel;
			Foreground = UILib.MacSettingsOuterTxt;

			// The match is case-insensitive because each line is lowered first.
			miLST = ncCode.Lines.FirstOrDefault(x => x.ToLower().Contains("tc_laser_on")) != null;
			// OnToolbarClick indexes this array by button id, so its order must match the toolbar
			// captions built from it.
			mCmds =
			[
				miLST ? ECmd.Edit : ECmd.BlockInput,
				ECmd.GoTo,
				ECmd.Cancel,
				ECmd.Done
			];

			SetTitle();
			MakeActionBar();
			SetContent();

			// On each activation the first open window named MiniPlayer, PromptBox or
			// MaterialStockDlg is raised topmost; only when none exists and a Lux scene is present
			// does the Lux panel get topmost instead.
			Activated += (s, t) =>
			{
				var windows = Application.Current.Windows.OfType<Window>();
				var topmost = from x in windows
							  where x.Name == "MiniPlayer" ||
							  x.Name == "PromptBox" ||
							  x.Name == "MaterialStockDlg"
							  select x;

				bool top = false;
				foreach (var w in topmost)
				{
					top = true;
					w.Topmost = true;
					break;
				}

				if (!top && Lux.UIScene != null)
					Settings.LuxPanel.Topmost = true;
			};
		}

		/// <summary>
		/// Detaches every handler this dialog attached and unplugs the drawing editor so it stops
		/// sending mouse events.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);
			Settings.LuxPanel.Hide();
			mToolbar.Click -= OnToolbarClick;
			mDINPanel.SelectionChanged -= OnDINPanelSelectionChanged;
			mSlider.ValueChanged -= OnValueChanged;

			if (mNCDwgEditor != null)
			{
				mNCDwgEditor.OnMouseEvent -= OnDwgEditorMouseEvent;
				mNCDwgEditor.Unplug();
			}
		}

		void MakeActionBar()
		{
			DockPanel panel = new DockPanel();

			var actionTB = new VerticalToolbar
			{
				Width = 70,
				VerticalAlignment = WPF.VerticalAlignment.Bottom
			};
			mToolbar = actionTB;
			DockPanel.SetDock(actionTB, Dock.Bottom);
			actionTB.Cmds = mCmds.Select(a => a.ToS()).ToArray();
			panel.Children.Add(actionTB);

			DockPanel.SetDock(panel, Dock.Right);
			mPanel.Children.Add(panel);
			mToolbar.Click += OnToolbarClick;
		}

		/// <summary>
		/// A left click picks the segment under the cursor; segments whose call stack belongs to
		/// another program number are ignored.
		/// </summary>
		void OnDwgEditorMouseEvent(Flux.EMouse e)
		{
			if (e != Flux.EMouse.LeftUp)
				return;

			var rel = Flux.GLMouse.Pos2D;
			Point2 relPt = new Point2(rel.X, rel.Y);
			var seg = mNCDwgEditor.SelectSeg(relPt);
			if (seg == null)
				return;
			var callStack = seg.CallStack;
			if (mNCCode.ProgramNumber != callStack.ProgramNo)
				return;

			mCurrSeg = seg;
			mSegIndex = seg.Index;
			var localPt = mNCDwgEditor.GetPoint(relPt);
			// The segment is rotated by the drawing's geometry rotation so it lies in the same
			// frame as the clicked point before the fraction along it is measured.
			var lie = (seg.Seg * Matrix2.Rotation(Point2.Zero, mNCDwgEditor.GeometryRotation.D2R())).GetLie(localPt);
			if (seg.IsCWCircle)
				lie = 1 - lie;
			// mSegIndex is already set, so this triggers OnValueChanged and moves the progress
			// marker.
			mSlider.Value = lie;
			miDINSel = true;
			mDINPanel.LineNo = callStack.LineNo;
			miDINSel = false;
		}

		/// <summary>
		/// The id is the button's position, mapped back through mCmds.
		/// </summary>
		void OnToolbarClick(int id)
		{
			var cmd = mCmds[id];

			var machine = Settings.Machine;
			bool sim = machine is SimMachine;
			var pos = mToolbar.Position;

			switch (cmd)
			{
				case ECmd.Cancel:
					if (sim)
						machine.IsBlockSearchActive = false;
					// Cancel restores the production-plan request byte: the active flag when a
					// production plan is active, otherwise 0.
					machine.SetDprByte((short)ADDRESSES.PROD_PLAN_REQ, Settings.IsProductionPlanActive ? (byte)Enums.EProdPlanReqs.PROD_PLAN_ACTIVE : (byte)0);
					Close();
					break;
				case ECmd.Done:
					machine.SetDprByte(3712, 8);
					if (sim)
						machine.IsBlockSearchActive = true;
					else
					{
						// The laser layout sends the current program number, block number,
						// fraction and both counters; the other layout sends the program and block
						// numbers in mNum and mBlkNum, then the fraction.
						if (miLST)
							machine.WritePFields(
								new ushort[] { 528, 529,
												530,
												532, 537, 536,
												1108},
								new double[] { Settings.Machine.CurrentProgramNumber,
												0,
												mBlkNum,
												0, mLie, mGeoCount, mBSCount});
						else
							machine.WritePFields(
								new ushort[] { 528, 529,
												530, 532, 534, 537},
								new double[] { Settings.Machine.CurrentProgramNumber, mNum, mBlkNum, 1, 0, mLie,});
					}
					Close();
					break;
				case ECmd.BlockInput:
					{
						var blockSearchInput = new BlockSearchInputDlg(mNum, mBlkNum)
						{
							Owner = CUILib.Settings.WindowOwner,
							Left = pos.X,
							Top = pos.Y,
							Topmost = true
						};
						if (blockSearchInput.ShowDialog() == true)
						{
							var blockNum = blockSearchInput.BlockNum;
							var lineNum = blockSearchInput.LineNum;
							// LineInfo stores block numbers one higher than shown, so entering 10
							// and 25 searches for the entry (10, 26); setting LineNo then fires
							// the selection handler.
							if (blockNum != mNum || lineNum != mBlkNum)
							{
								var lineInfo = mNCCode.LineInfo;
								var next = lineInfo.IndexOf(a => a.Item1 == blockNum && a.Item2 == lineNum + 1);
								if (next == -1)
									PromptBox.Alert($"{string.Format(EMsg.LineNotFound.X(), $"\"{blockNum}\"", $"\"{lineNum}\"")}", iWarn: PromptBox.EType.Error);
								else
									mDINPanel.LineNo = next;
							}
						}
					}
					break;
				case ECmd.GoTo:
					var gotoDlg = new GoToOptionsDlg(mNCCode, mNCDwgEditor, mSlider.Value)
					{
						Owner = Application.Current.MainWindow,
						Left = pos.X,
						Top = pos.Y,
					};
					// The GoTo dialog is modeless; whenever it loses focus its segment and line
					// are copied back, with miDINSel set so its segment is kept.
					gotoDlg.Deactivated += (s, t) =>
					{
						mCurrSeg = gotoDlg.CurrentSegment;
						miDINSel = true;
						mDINPanel.LineNo = gotoDlg.LineNum;
						miDINSel = false;
					};
					gotoDlg.Show();
					break;
			}
		}

		void SetContent()
		{
			var panel = new DockPanel
			{
				Margin = new Thickness(20, 10, 0, 20),
				Background = UILib.RunPageBgrd,
			};
			// The DIN panel gets half the width left after the toolbar and both side margins, e.g.
			// (1920 - 70 - 40) / 2 = 905.
			double width = (mPanel.Width - mToolbar.Width - 2 * panel.Margin.Left) / 2;

			mDINPanel = new DINPanel(UILib.CtrlsPageBgrd)
			{
				Width = width
			};

			string pgm = string.Empty;
			using (StreamReader reader = new StreamReader(mNCCode.FilePath!))
				pgm = reader.ReadToEnd();
			mDINPanel.Load(File.ReadAllLines(mNCCode.FilePath));
			panel.Children.Add(mDINPanel);

			var gap = new RLine(Brushes.White, 0.5, true)
			{
				Width = 1
			};
			panel.Children.Add(gap);


			mSlider = new Slider
			{
				Margin = new Thickness(0, 0, 0, 5),
				Minimum = 0, Maximum = 1,
				HorizontalAlignment = WPF.HorizontalAlignment.Right,
				IsMoveToPointEnabled = true
			};

			DockPanel ncDwgPanel = new DockPanel
			{
				Background = UILib.RunPageBgrd,
				Margin = new Thickness(7)
			};
			panel.Children.Add(ncDwgPanel);

			var machine = Settings.Machine;

			mBlockNo = new TextBlock
			{
				Foreground = UILib.MacSettingsUnitTxt,
				HorizontalAlignment = WPF.HorizontalAlignment.Right,
				Margin = new Thickness(0, -30, 0, 0),
				FontSize = UILib.Size19
			};
			var axisPanel = Settings.GetAxisPanel();
			ncDwgPanel.Children.Add(axisPanel);
			DockPanel.SetDock(axisPanel, Dock.Bottom);

			var panZoomCtrl = new PanAndZoomCtrl(true)
			{
				HorizontalAlignment = WPF.HorizontalAlignment.Right,
			};
			mNCDwgEditor = new NCDwgEditor(mNCCode, true, true)
			{
				ShowLaserHead = true,
			};
			mNCDwgEditor.OnMouseEvent += OnDwgEditorMouseEvent;

			ncDwgPanel.Children.Add(panZoomCtrl);
			DockPanel.SetDock(panZoomCtrl, Dock.Right);

			mPanel.Children.Add(mBlockNo);
			mPanel.Children.Add(mSlider);
			DockPanel.SetDock(mBlockNo, Dock.Top);
			DockPanel.SetDock(mSlider, Dock.Bottom);

			mPanel.Children.Add(panel);

			// The sheet angle is applied only when the program asks for rotated geometry.
			if (mNCCode.RotateGeometry)
				mNCDwgEditor.GeometryRotation = machine.ReadPField((ushort)ESysPF.PF_SHEET_ANGLE);

			mNCDwgEditor.Plugin();
			mDINPanel.SelectionChanged += OnDINPanelSelectionChanged;
			mSlider.ValueChanged += OnValueChanged;

			// ActualWidth is only known after layout, so the slider is sized to the drawing panel
			// on Loaded.
			Loaded += (s, t) =>
			{
				mSlider.Width = ncDwgPanel.ActualWidth + ncDwgPanel.Margin.Left + ncDwgPanel.Margin.Right;

				Settings.LoadLuxPanel(ncDwgPanel, panZoomCtrl, axisPanel, false);
				mDINPanel.Focus();
			};

			// Runs last because it sets slider and LineNo, which need the editor, panels and
			// handlers already in place.
			UpdateReentry();
		}

		/// <summary>
		/// Progress is segment index plus fraction, e.g. segment 12 at 0.4 gives 12.4.
		/// </summary>
		void OnValueChanged(object sender, WPF.RoutedPropertyChangedEventArgs<double> e)
		{
			if (mSegIndex == -1)
				return;
			mLie = mSlider.Value;
			mNCDwgEditor.Progress = mSegIndex + mLie;
		}

		void OnDINPanelSelectionChanged()
		{
			int lineNo = mDINPanel.LineNo;
			// Lines past the end of LineInfo leave the selection unchanged.
			if (lineNo >= mNCCode.LineInfo.Length)
				return;

			(int progNo, int blkNo, NCSegment seg) = mNCCode.LineInfo[lineNo];
			// For laser programs a line without a segment falls back to the nearest earlier line
			// that has one.
			if (miLST && seg == null)
				for (int i = lineNo - 1; i >= 0; i--)
				{
					(progNo, blkNo, seg) = mNCCode.LineInfo[i];
					if (seg != null)
					{
						lineNo = i;
						break;
					}
				}

			// Counts comment lines between the selected line and the previous line starting with
			// N; with no such N line the offset is dropped.
			int offset = 0;
			bool hasBlock = false;
			for (int i = lineNo - 1; i >= 0; i--)
			{
				var line1 = mNCCode.Lines[i].Trim();
				if (line1.StartsWith('N'))
				{
					hasBlock = true;
					break;
				}
				else if (line1.StartsWith('('))
					offset++;
			}
			if (!hasBlock)
				offset = 0;

			mLineNum = lineNo + 1;
			// Example: stored block 15 with two comment lines after the last N line gives 15 - 1 -
			// 2 = 12.
			mBlkNum = blkNo - 1 - offset;
			mNum = progNo;
			if (!miDINSel)
				mCurrSeg = seg;

			string geoString = "";
			if (miLST && mCurrSeg != null)
			{
				var contour = mNCCode.Contours.FirstOrDefault(x => x.Id == mCurrSeg.ContourID);
				var segID = mCurrSeg.Index;
				// On marking contours both counters equal the segment index; otherwise the
				// geometry counter is index + 1 and the block-search counter is the index of the
				// contour's first non-marking segment.
				if (contour.IsMarking)
				{
					mGeoCount = mBSCount = segID;
				}
				else
				{
					mGeoCount = mCurrSeg.Index + 1;
					foreach (var cSeg in contour.Segments)
					{
						if (cSeg.ContourID == mCurrSeg.ContourID && cSeg.SegType != ESegmentType.Marking)
						{
							mBSCount = cSeg.Index;
							break;
						}
					}
				}
				geoString = $"       {EMsg.GeometryCounter.X()} {mGeoCount}       {EMsg.BlockSearchCounter.X()} {mBSCount}";
			}

			mBlockNo.Text = $"{EMsg.BlockNumber.X()} {mNum}/{mBlkNum}      {EMsg.LineNumber.X()} {mLineNum}{geoString}";
			SetProgess(lineNo, mCurrSeg);
		}

		/// <summary>
		/// With no segment, walks back through earlier lines for one; if none exists the progress
		/// is reset to 0.
		/// </summary>
		void SetProgess(int no, NCSegment seg)
		{
			var machine = Settings.Machine;
			if (seg == null)
			{
				for (int i = no - 1; i >= 0; i--)
				{
					(_, _, seg) = mNCCode.LineInfo[i];
					if (seg != null)
						break;
				}
			}

			if (seg == null)
			{
				mNCDwgEditor.Progress = 0;
				return;
			}

			mSegIndex = seg.Index;

			var lie = machine.ReadPField(537);
			// During reentry the fraction comes from P-field 537 unless it reads NaN; otherwise
			// the slider's current value is kept.
			if (miUpdate && !double.IsNaN(lie))
				mLie = mSlider.Value = lie;
			else
				mLie = mSlider.Value;
			mNCDwgEditor.Progress = mSegIndex + mLie;
		}

		void SetTitle()
		{
			var block = new TextBlock
			{
				Text = ECmd.BlockSearch.X(),
				FontFamily = UILib.BigFont,
				FontSize = UILib.Size24,
				Margin = new Thickness(20, 20, 0, 0),
				Foreground = UILib.TextBrush
			};

			DockPanel.SetDock(block, Dock.Top);
			mPanel.Children.Add(block);
		}

		void UpdateReentry()
		{
			var machine = Settings.Machine;

			if (machine is SimMachine)
			{
				var progress = mNCDwgEditor.Progress;
				mSegIndex = (int)progress;
				mSlider.Value = progress - mSegIndex;
				mDINPanel.LineNo = mNCCode.Drawing[mSegIndex].CallStack.LineNo;
			}
			else
			{
				miUpdate = true;
				if (miLST)
				{
					var segIndex = machine.ReadPField(536) - 1;
					foreach (var contour in mNCCode.Contours)
					{
						var seg = contour.GetSegFromIndex((int)segIndex);
						if (seg == null)
							continue;
						mCurrSeg = seg;
						miDINSel = true;
						mDINPanel.LineNo = seg.CallStack.LineNo;
						miDINSel = false;
						SetProgess(mDINPanel.LineNo, seg);
						break;
					}
				}
				else
				{
					var blockNo = machine.ReadPField((ushort)ESysPF.W_NC_BLOCK_NO);
					var blockLineNo = machine.ReadPField((ushort)ESysPF.W_LOGIC_BLOCK_NO);
					if (!double.IsNaN(blockNo) && !double.IsNaN(blockLineNo))
					{
						int _blockNo = (int)blockNo;
						int _blockLineNo = (int)blockLineNo;
						var index = mNCCode.LineInfo.IndexOf(a => a.Item1 == _blockNo && a.Item2 == _blockLineNo + 1);
						mDINPanel.LineNo = index == -1 ? 0 : index;
					}
				}
				miUpdate = false;
			}
		}

	}
}
