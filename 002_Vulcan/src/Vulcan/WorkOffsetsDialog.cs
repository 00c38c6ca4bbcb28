/*
 * Shows an editable table of 100 work offsets, S1 to S100, read from a binary file and written
 * back to it. The constructor reads the whole file into `mData` and decodes one double per shown
 * axis per offset into `mOffsetVal`. It then builds a grid of `NumericEdit`s and selects the first
 * row. Each edit carries a "row,col" tag that maps it back into `mOffsetVal`, so typing updates
 * the list and clears `miDownloaded`. A write patches the values into `mData` at the same byte
 * positions, rewrites the file and, on a real machine, asks the controller to load it. Handlers
 * recorded in `mHandlers` are detached on close.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using CAMLib;
using CUILib;
using PelbeRex;

namespace Vulcan
{
	internal class WorkOffsetsDialog : Window
	{
		private string mFilePath = Lib.SOffsetPath;

		/// <summary>
		/// Every element that got event handlers is added here so that `OnClosed` can detach them.
		/// </summary>
		private List<UIElement> mHandlers = new List<UIElement>();

		/// <summary>
		/// Axis names shown as table columns. Index k here is also the value index in each
		/// `double[]` and the slot order inside a file record.
		/// </summary>
		private List<string> mAxis;

		/// <summary>
		/// Bytes per stored double.
		/// </summary>
		private int mLength = 8;

		private int mOffsetCount = 100;

		/// <summary>
		/// The whole file, kept so `WriteOffsets` can overwrite only the value slots and leave the
		/// header and unused slots intact.
		/// </summary>
		private List<byte> mData;

		/// <summary>
		/// Byte offset of the first record: 128 plus 8 bytes per axis slot, e.g. 16 slots give 256
		/// and 32 slots give 384.
		/// </summary>
		private int mHeader;

		/// <summary>
		/// Axis slots per file record, whatever the number of shown axes. Each record is therefore
		/// 128 or 256 bytes long.
		/// </summary>
		private int mTotalAxisCnt;

		private List<double[]> mOffsetVal;

		private Tuple<TextBlock, List<NumericEdit>> mSelected;

		private VerticalToolbar mToolBar;

		private TextBlock mFirstRow;

		/// <summary>
		/// True while the file matches the edits; edits and imports clear it, and `Done` asks
		/// before closing when it is false.
		/// </summary>
		private bool miDownloaded = true;

		public WorkOffsetsDialog()
		{
			base.Style = ResUtils.GetResource("VulcanDialog") as Style;
			base.Top = (base.Left = 0.0);
			base.Background = UILib.OuterFrameBgrd;
			base.FontFamily = UILib.BigFont;
			// `mHeader` must be set before `LoadSOffsets` uses it, and `SetContent` must create
			// `mFirstRow` before `SelectRow` runs.
			mTotalAxisCnt = (Lib.IsLatestFirmware ? 32 : 16);
			mHeader = 128 + mTotalAxisCnt * mLength;
			LoadSOffsets();
			SetContent();
			SelectRow(mFirstRow);
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			base.Owner?.Activate();
			if (mToolBar != null)
			{
				mToolBar.Click -= ExecuteCmd;
			}
			mHandlers.ForEach(delegate(UIElement a)
			{
				TextBlock textBlock = a as TextBlock;
				if (textBlock != null)
				{
					textBlock.MouseDown -= OnHeaderMouseDown;
				}
				NumericEdit numericEdit = a as NumericEdit;
				if (numericEdit != null)
				{
					numericEdit.TextChanged -= OnTextChanged;
					numericEdit.GotFocus -= OnGotFocus;
					numericEdit.LostFocus -= OnLostFocus;
				}
			});
		}

		/// <summary>
		/// Row 0 holds the axis names, and rows 1–100 hold an S label plus one edit per axis. The
		/// zero-based tag makes S3's second axis "2,1".
		/// </summary>
		private FrameworkElement CreateTable()
		{
			Grid grid = new Grid();
			Border border = new Border
			{
				BorderThickness = new Thickness(1.0),
				BorderBrush = Brushes.Gray,
				Child = grid
			};
			AddColumn(true);
			AddRow();
			for (int i = 0; i < mAxis.Count; i++)
			{
				AddColumn();
				AddHeader(mAxis[i], 0, i + 1);
			}
			for (int j = 1; j <= mOffsetCount; j++)
			{
				AddRow();
				AddHeader($"S{j}", j, 0);
				double[] array = mOffsetVal[j - 1];
				for (int k = 0; k < mAxis.Count; k++)
				{
					AddNumericEdit(array[k], j, k + 1, $"{j - 1},{k}");
				}
			}
			AddGridLines();
			return border;
			void AddColumn(bool iAuto = false)
			{
				ColumnDefinition columnDefinition = new ColumnDefinition();
				if (iAuto)
				{
					columnDefinition.Width = GridLength.Auto;
				}
				grid.ColumnDefinitions.Add(columnDefinition);
			}
			void AddNumericEdit(double val, int row, int col, string tag)
			{
				Style style = ResUtils.GetResource("NumericEditStyle") as Style;
				MachineDef machine = Settings.Machine.Machine;
				NumericEdit numericEdit = new NumericEdit(val)
				{
					HorizontalAlignment = HorizontalAlignment.Stretch,
					VerticalAlignment = VerticalAlignment.Stretch,
					FontSize = UILib.Size17,
					Tag = tag,
					Style = style,
					BorderThickness = new Thickness(0.0)
				};
				// Only columns 1–3 get limits, taken from the machine's X, Y and Z axes; other
				// columns get no Min or Max here.
				switch (col)
				{
				case 1:
					numericEdit.Min = machine.X.MinLimit;
					numericEdit.Max = machine.X.MaxLimit;
					break;
				case 2:
					numericEdit.Min = machine.Y.MinLimit;
					numericEdit.Max = machine.Y.MaxLimit;
					break;
				case 3:
					numericEdit.Min = machine.Z.MinLimit;
					numericEdit.Max = machine.Z.MaxLimit;
					break;
				}
				numericEdit.TextChanged += OnTextChanged;
				numericEdit.GotFocus += OnGotFocus;
				numericEdit.LostFocus += OnLostFocus;
				mHandlers.Add(numericEdit);
				Grid.SetColumn(numericEdit, col);
				Grid.SetRow(numericEdit, row);
				grid.Children.Add(numericEdit);
			}
			void AddHeader(string str, int row, int col)
			{
				TextBlock textBlock = new TextBlock
				{
					Text = str + " ",
					FontWeight = FontWeights.Bold,
					FontSize = UILib.Size20,
					TextAlignment = TextAlignment.Center,
					MinWidth = 100.0,
					VerticalAlignment = VerticalAlignment.Stretch,
					Padding = new Thickness(0.0, 5.0, 0.0, 0.0),
					Foreground = UILib.MacSettingsInnerTxt
				};
				Grid.SetColumn(textBlock, col);
				Grid.SetRow(textBlock, row);
				grid.Children.Add(textBlock);
				// Only row labels in column 0 are clickable. Their `Tag` is the grid row, which
				// `SelectRow` uses to find that row's edits.
				if (col == 0)
				{
					textBlock.Tag = row;
					mHandlers.Add(textBlock);
					if (row == 1 && col == 0)
					{
						mFirstRow = textBlock;
					}
					textBlock.MouseDown += OnHeaderMouseDown;
				}
			}
			// Lines are 1 px rectangles on the right and bottom edges of each column and row
			// except the last; the outer `Border` draws the remaining edges.
			void AddGridLines()
			{
				int colCount = grid.ColumnDefinitions.Count;
				int rowCount = grid.RowDefinitions.Count;
				for (int col = 0; col < colCount - 1; col++)
				{
					Rectangle rectangle = new Rectangle
					{
						Width = 1.0,
						HorizontalAlignment = HorizontalAlignment.Right,
						VerticalAlignment = VerticalAlignment.Stretch,
						SnapsToDevicePixels = true,
						Fill = Brushes.Gray
					};
					Grid.SetColumn(rectangle, col);
					Grid.SetRow(rectangle, 0);
					Grid.SetRowSpan(rectangle, rowCount);
					grid.Children.Add(rectangle);
				}
				for (int row = 0; row < rowCount - 1; row++)
				{
					Rectangle rectangle2 = new Rectangle
					{
						Height = 1.0,
						HorizontalAlignment = HorizontalAlignment.Stretch,
						VerticalAlignment = VerticalAlignment.Bottom,
						SnapsToDevicePixels = true,
						Fill = Brushes.Gray
					};
					Grid.SetColumn(rectangle2, 0);
					Grid.SetRow(rectangle2, row);
					Grid.SetColumnSpan(rectangle2, colCount);
					grid.Children.Add(rectangle2);
				}
			}
			void AddRow()
			{
				grid.RowDefinitions.Add(new RowDefinition
				{
					Height = new GridLength(40.0)
				});
			}
		}

		private void OnLostFocus(object sender, RoutedEventArgs e)
		{
			FocusManager.SetIsFocusScope(sender as NumericEdit, false);
		}

		/// <summary>
		/// Removes the highlight from the current selection but clears `mSelected` only when `t` is
		/// the selected label. From `OnGotFocus`, `t` is null because the sender is a
		/// `NumericEdit`, so the row stays the target of `ImportPosition`.
		/// </summary>
		private void DeselectTB(TextBlock t)
		{
			if (mSelected != null)
			{
				mSelected.Item1.Background = Brushes.Transparent;
				mSelected.Item1.Foreground = UILib.MacSettingsInnerTxt;
				foreach (NumericEdit item in mSelected.Item2)
				{
					item.Background = UILib.InnerFrameBgrd;
					item.Foreground = UILib.MacSettingsInnerTxt;
				}
				if (mSelected.Item1 == t)
				{
					mSelected = null;
				}
			}
		}

		private void ExecuteCmd(int id)
		{
			bool iDemoMac = Settings.Machine is SimMachine;
			// The command is taken from the text after the first dot of the toolbar string.
			switch ((ECmd)Enum.Parse(typeof(ECmd), mToolBar.Cmds[id].Split('.')[1]))
			{
			case ECmd.ImportPosition:
			{
				if (mSelected == null)
				{
					break;
				}
				IMachine machine = Settings.Machine;
				// For each of up to 16 axes, the offset is the P field at 912+axis minus the P
				// field at 96+axis; NaN in either gives 0.
				int axisCount = Math.Min(mAxis.Count, 16);
				ushort firstBase = 912;
				ushort secondBase = 96;
				for (ushort axis = 0; axis < axisCount; axis++)
				{
					double first = machine.ReadPField((ushort)(firstBase + axis));
					double second = machine.ReadPField((ushort)(secondBase + axis));
					mSelected.Item2[axis].Value = ((double.IsNaN(first) || double.IsNaN(second)) ? 0.0 : (first - second));
				}
				miDownloaded = false;
				break;
			}
			case ECmd.Download:
				WriteOffsets(iDemoMac);
				miDownloaded = true;
				break;
			case ECmd.Done:
				// The prompt appears only with unwritten changes, and the dialog closes whatever
				// the answer.
				if (!miDownloaded && PromptBox.AskYesNo(EMsg.ConfirmDownloadToNC.X(), true))
				{
					WriteOffsets(iDemoMac);
				}
				Close();
				break;
			}
		}

		/// <summary>
		/// `File.ReadAllBytes` and `BitConverter` throw if the file is missing or too short. Axes
		/// are the entries of `AvailableAxes` that match the first 20 `EAxisName` names, kept in
		/// `AvailableAxes` order.
		/// </summary>
		private void LoadSOffsets()
		{
			mOffsetVal = new List<double[]>();
			mData = new List<byte>();
			Lib.WorkOffset = null;
			mData = File.ReadAllBytes(mFilePath).ToList();
			mAxis = new List<string>();
			IEnumerable<string> values = Enum.GetNames(typeof(AxisSettings.EAxisName)).Take(20);
			MLib.AvailableAxes.Where(values.Contains).ToList().ForEach(mAxis.Add);
			int count = mAxis.Count;
			for (int i = 0; i < mOffsetCount; i++)
			{
				double[] value = new double[count];
				int j = 0;
				// Record i starts at mHeader + i·mTotalAxisCnt·8, and value j is 8·j further on.
				// With 16 slots, record 1 starts at 256 + 128 = 384.
				int pos = mHeader + i * mTotalAxisCnt * mLength;
				while (j < count)
				{
					value[j] = BitConverter.ToDouble(mData.ToArray(), pos);
					j++;
					pos += mLength;
				}
				mOffsetVal.Add(value);
			}
		}

		private void OnGotFocus(object sender, RoutedEventArgs e)
		{
			DeselectTB(sender as TextBlock);
			FocusManager.SetIsFocusScope(sender as NumericEdit, true);
		}

		private void OnHeaderMouseDown(object sender, RoutedEventArgs e)
		{
			SelectRow(sender as TextBlock);
		}

		private void OnTextChanged(object sender, TextChangedEventArgs e)
		{
			NumericEdit numericEdit = sender as NumericEdit;
			// Parses the "row,col" tag back into indices into `mOffsetVal`.
			List<int> list = numericEdit.Tag.ToString().Split(',').Select(int.Parse)
				.ToList();
			mOffsetVal[list[0]][list[1]] = numericEdit.Value;
			if (miDownloaded)
			{
				miDownloaded = false;
			}
		}

		private void SelectRow(TextBlock t)
		{
			if (t != null)
			{
				DeselectTB(t);
				// Collects the `NumericEdit`s in the same grid row as the clicked label.
				mSelected = Tuple.Create(t, (from c in (t.Parent as Grid).Children.OfType<NumericEdit>()
					where Grid.GetRow(c) == (int)t.Tag
					select c).ToList());
				t.Background = UILib.ListViewItemHover;
				t.Foreground = UILib.TextBrush;
				foreach (NumericEdit item in mSelected.Item2)
				{
					item.Background = UILib.ListViewItemHover;
					item.Foreground = UILib.TextBrush;
				}
			}
		}

		private void SetContent()
		{
			// Fills the screen with the toolbar docked right, the title on top and the scrollable
			// table in the remaining space.
			Size screenSize = Settings.ScreenSize;
			DockPanel dockPanel = new DockPanel
			{
				Width = screenSize.Width,
				Height = screenSize.Height
			};
			mToolBar = new VerticalToolbar
			{
				VerticalAlignment = VerticalAlignment.Bottom,
				Width = 75.0,
				Margin = new Thickness(0.0, 0.0, 5.0, 0.0),
				Cmds = new[]
				{
					ECmd.ImportPosition,
					((Settings.Machine is SimMachine) ? ECmd.Edit : ECmd.LockEditing),
					ECmd._unused_,
					ECmd._unused_,
					ECmd.Done
				}.Select((ECmd a) => a.ToS()).ToArray()
			};
			dockPanel.Children.Add(mToolBar);
			DockPanel.SetDock(mToolBar, Dock.Right);
			mToolBar.Click += ExecuteCmd;
			TextBlock textBlock = new TextBlock
			{
				Text = EMsg.WorkOffsets.X(),
				Height = 30.0,
				FontSize = UILib.Size20,
				Margin = new Thickness(10.0, 10.0, 10.0, 0.0),
				FontWeight = FontWeights.Bold,
				Foreground = UILib.TextBrush
			};
			dockPanel.Children.Add(textBlock);
			DockPanel.SetDock(textBlock, Dock.Top);
			dockPanel.Children.Add(new ScrollViewer
			{
				Background = UILib.InnerFrameBgrd,
				Margin = new Thickness(10.0, 5.0, 0.0, 10.0),
				Content = CreateTable()
			});
			base.Content = dockPanel;
		}

		/// <summary>
		/// Uses the same byte layout as `LoadSOffsets` but writes only the slots of the shown axes.
		/// </summary>
		private void WriteOffsets(bool iDemoMac)
		{
			for (int i = 0; i < mOffsetCount; i++)
			{
				double[] array = mOffsetVal[i];
				int pos = mHeader + i * mTotalAxisCnt * mLength;
				for (int j = 0; j < mAxis.Count; j++)
				{
					byte[] bytes = BitConverter.GetBytes(array[j]);
					for (int k = 0; k < mLength; k++)
					{
						mData[pos + k] = bytes[k];
					}
					pos += mLength;
				}
			}
			File.WriteAllBytes(mFilePath, mData.ToArray());
			double[] array2 = mOffsetVal[0];
			// S1's first two axis values become `Lib.WorkOffset`.
			Lib.WorkOffset = new Tuple<double, double>(array2[0], array2[1]);
			// A simulated machine gets only the file write; a real one loads the file, and the
			// result is logged and shown.
			if (iDemoMac)
			{
				return;
			}
			OpResult result = Settings.Machine.LoadSOffsets(mFilePath);
			if (!result.Failed)
			{
				string text = EMsg.WorkOffsetDownloadDone.X();
				Log.Info(Log.EModule.MachineComm, text);
				PromptBox.Alert(text, this, false, PromptBox.EType.Warning);
			}
			else
			{
				string text2 = EMsg.WorkOffsetDownloadErr.X();
				Log.Error(Log.EModule.MachineComm, text2);
				PromptBox.Alert(text2, this, false, PromptBox.EType.Warning);
			}
		}
	}
}
