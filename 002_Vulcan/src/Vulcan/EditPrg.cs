/*
 * WPF dialogs for editing a DIN program file, picking move or rotate commands with a step size,
 * and setting step sizes, plus an enum-to-index binding converter. EditPrg loads the file's lines
 * into a DINPanel, and Save writes them back and may send the file to the machine. MovRotInsertDlg
 * passes each command button press out through OnToolBarClicked, keeps one step size selected, and
 * closes itself once it loses activation. ConfigureStepSizeDlg shows Settings.StepSizes in a grid
 * and stores edits only on OK.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

using CAMLib;

using CUILib;

using static CUILib.Extensions;
using static CUILib.UILib;
using static Vulcan.ECmd;

namespace Vulcan;

public class ValueToIndexConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
	{
		// The result is the value's position in declaration order, so the enum value Y in an enum
		// declared (X, Y, Z) converts to 1.
		var names = Enum.GetNames(value.GetType());
		return names.IndexOf(value.ToString()!);
	}

	/// <summary>
	/// This returns the member name at that index as a string, not an enum value.
	/// </summary>
	public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		=> Enum.GetNames(targetType)[(int)value];
}

public class EditPrg : Window
{
	string mFile;
	bool miZyk;
	DINPanel? mPanel;
	VerticalToolbar? mToolbar;

	/// <summary>
	/// If iZyk is true, saving also hands the file to the current machine.
	/// </summary>
	public EditPrg(string file, bool iZyk)
	{
		Left = Top = 0;
		mFile = file;
		miZyk = iZyk;

		Background = MacInfoTabBgrd;
		Foreground = MacSettingsOuterTxt;

		Style = ResUtils.GetResource("VulcanDialog") as Style;

		Init();
	}

	public bool IsEdited { get; private set; }

	protected override void OnClosed(EventArgs e)
	{
		base.OnClosed(e);
		mToolbar!.Click-=OnClick;
	}

	void Init()
	{
		var sz = Settings.ScreenSize;

		var panel = new DockPanel { Width = sz.Width, Height = sz.Height };
		Content = panel;

		// Ten blank slots push Cancel and Save to the bottom positions of the toolbar.
		mToolbar = new VerticalToolbar
		{
			VerticalAlignment = VerticalAlignment.Bottom,
			Margin = new Thickness(5, 0, 0, 0),
			Width = 75,
			Cmds =
			[
				_unused_.ToS(), _unused_.ToS(), _unused_.ToS(), _unused_.ToS(), _unused_.ToS(),
                _unused_.ToS(), _unused_.ToS(), _unused_.ToS(), _unused_.ToS(), _unused_.ToS(),
                Cancel.ToS(),   Save.ToS()
			],
		};

		panel.Children.Add(mToolbar);
		DockPanel.SetDock(mToolbar, Dock.Right);

		var fileInf = new FileInfo(mFile);

		var hdr = $"{ECmd.Edit.X()}  •  {Path.GetFileNameWithoutExtension(fileInf.Name)}";

		var hdrTB = new TextBlock
		{
			Text = hdr,
			FontFamily = BigFont,
			FontSize = Size24,
			Margin = new Thickness(10, 5, 0, 10),
			Foreground = TextBrush,
		};
		DockPanel.SetDock(hdrTB, Dock.Top);
		panel.Children.Add(hdrTB);

		mPanel = new DINPanel(CtrlsPageBgrd) { Margin = new Thickness(5) };
		// While the on-screen keyboard is showing, the find box stays open even though the window
		// is deactivated.
		Deactivated += (s, e) =>
		{
			if (!AlphaNumericKeyboard.IsKeyboardVisible)
			{
				mPanel.FindBox.IsOpen = false;
			}
		};

		mPanel.Load(File.ReadAllLines(mFile));
		panel.Children.Add(mPanel);

		mToolbar.Click += OnClick;
	}

	/// <summary>
	/// The toolbar string for the clicked slot is split at its dots, and the part after the first
	/// dot is parsed as an ECmd. Blank slots match neither case, so nothing happens.
	/// </summary>
	void OnClick(int id)
	{
		switch (Enum.Parse<ECmd>(mToolbar!.Cmds[id].Split('.')[1]))
		{
		case Cancel: Close(); break;

			case Save:
			File.WriteAllLines(mFile, mPanel!.Lines);
			// IsEdited is set only on Save, so a caller can tell a saved edit from a cancelled
			// one.
			IsEdited = true;
			if (miZyk)
			{
				var m = Settings.Machine;
				if (!m.IsProgramRunning)
				{
					// The main window is only brought forward when no program is running.
					Application.Current.MainWindow.Activate();
				}

				// A SimMachine does not receive the download.
				if (m is not SimMachine)
				{
					m.DownloadDIN(mFile);
				}
			}
			Close();
			break;
		}
	}
}

public class MovRotInsertDlg : Window
{
	ECmd[] mCmds;
	StackPanel mPanel;
	VerticalToolbar? mToolbar;
	List<CheckBox> mCheckBoxes;

	public event Action<ECmd>? OnToolBarClicked;

	public MovRotInsertDlg(ECmd[] cmds, EStepSize stepSize)
	{
		mCheckBoxes = [];
		if (Experimental.IsSingleBorderActive)
		{
			WindowStyle = WindowStyle.SingleBorderWindow;
		}

		WindowStartupLocation = WindowStartupLocation.Manual;
		Background = UILib.WndBgrd;
		Foreground = MacSettingsOuterTxt;
		Style = ResUtils.GetResource("VulcanDialog") as Style;

		mCmds = cmds;
		StepSize = stepSize;

		Width = 60;

		var panel = new StackPanel { Margin = new Thickness(0, 5, 0, 0) };
		mPanel = panel;
		Content = panel;

		SetContent();

		// Losing activation unhooks every handler and closes the dialog, so it lasts for a single
		// interaction. The IsVisible check skips Close when the dialog is no longer shown.
		Deactivated += (s, e) =>
		{
			mToolbar!.Click -= OnClick;
			foreach (var cbx in mCheckBoxes)
			{
				cbx.Click -= OnCBClick;
			}

			if (IsVisible)
			{
				this.Close();
			}
		};

	}

	public EStepSize StepSize { get; private set; }

	void SetContent()
	{
		mToolbar = new VerticalToolbar { Cmds = [.. mCmds.Select(a => a.ToS())] };
		mToolbar.Click += OnClick;
		mPanel.Children.Add(mToolbar);

		var line = new RLine(UILib.TextBrush, 1.5);
		mPanel.Children.Add(line);

		var stepSizes = Enum.GetValues<EStepSize>();
		foreach (var s in stepSizes)
		{
			var cbx = new CheckBox
			{
				Margin = new Thickness(8),
				Tag = s,
				Name = Enum.Parse<UILib.EVNames>($"{s}ChkBox").ToString(),
				Content = new Image
				{
					HorizontalAlignment = HorizontalAlignment.Center,
					Stretch = Stretch.Uniform,
					Height = 35,
					Width = 35,
					Source = ResUtils.GetImage($"{s}SS.png"),
				},
				IsChecked = s == StepSize
			};
			cbx.Click += OnCBClick;

			mCheckBoxes.Add(cbx);
			mPanel.Children.Add(cbx);
		}
	}

	void OnCBClick(object sender, RoutedEventArgs e)

	{
		var cbx = sender as CheckBox;
		// The check boxes behave like radio buttons: only the clicked one stays checked, even if
		// it was already checked.
		foreach (var c in mPanel.Children.OfType<CheckBox>())
		{
			c.IsChecked = c == cbx;
		}

		// The Tag holds the EStepSize that the box was created with.
		StepSize = (EStepSize)cbx!.Tag;
	}

	void OnClick(int i)
	{
		OnToolBarClicked?.Invoke(mCmds[i]);
	}
}

public class ConfigureStepSizeDlg : Window
{
	Grid mGrid;
	OKCancel mOKCancel;
	public ConfigureStepSizeDlg()
	{
		if (Experimental.IsSingleBorderActive)
		{
			WindowStyle = WindowStyle.SingleBorderWindow;
		}

		WindowStartupLocation = WindowStartupLocation.CenterOwner;
		Background = CtrlsPageBgrd;
		Foreground = MacSettingsInnerTxt;
		Style = ResUtils.GetResource("VulcanDialog") as Style;
		Name = nameof(ConfigureStepSizeDlg);
		Topmost = true;

		SetContent();
	}

	protected override void OnClosed(EventArgs e)
	{
		base.OnClosed(e);
		mOKCancel.Clicked-=OnClicked;
		// If a Lux UI scene exists, Settings.LuxPanel is put back on top once this topmost dialog
		// closes.
		if (Flux.API.Lux.UIScene != null && !Settings.LuxPanel.Topmost)
		{
			Settings.LuxPanel.Topmost = true;
		}
	}

	void SetContent()
	{
		mGrid = new Grid { Margin = new Thickness(0, 7, 0, 0) };

		for (int i = 0; i < 3; i++)
		{
			mGrid.ColumnDefinitions.Add(new ColumnDefinition());
		}

		// The first row holds the headers, the next rows hold one step size each, and the last row
		// holds OK/Cancel.
		for (int i = 0; i < 5; i++)
		{
			mGrid.RowDefinitions.Add(new RowDefinition());
		}

		Content = mGrid;

		var ch = new string[] { EMsg.Move.X(), EMsg.Rotate.X() };
		for (int c = 0; c < ch.Length; c++)
		{
			var tb = new TextBlock { Text = ch[c], FontSize = 19, Margin = new Thickness(10, 0, 0, 0) };
			mGrid.Children.Add(tb);
			Grid.SetColumn(tb, c + 1);
		}

		var ss = Enum.GetNames(typeof(EStepSize));

		var szs = Settings.StepSizes;
		for (int r = 0; r < ss.Length; r++)
		{
			var tb = new TextBlock { Text = ss[r].X(), FontSize = 17, Margin = new Thickness(10, 0, 0, 0) };
			mGrid.Children.Add(tb);
			Grid.SetRow(tb, r + 1);

			// Move boxes get the tag r and rotate boxes get r + 3. For r = 1, the move box gets
			// tag 1 and the rotate box gets tag 4, matching a StepSizes array laid out as three
			// move values followed by three rotate values.
			int i = r;
			for (int c = 1; c < 3; c++)
			{
				var a = c == 1 ? "NEditMove" + ss[r] : "NEditRotate" + ss[r];
				var scb = new SpinControlTextBox
				{
					Value = szs[i],
					Margin = new Thickness(10),
					Tag = i,
					Name = Enum.Parse<UILib.EVNames>(a).ToString()
				};

				mGrid.Children.Add(scb);
				Grid.SetRow(scb, r + 1);
				Grid.SetColumn(scb, c);
				i += 3;
			}
		}

		mOKCancel = new OKCancel();
		mGrid.Children.Add(mOKCancel);
		Grid.SetRow(mOKCancel, 4);
		Grid.SetColumnSpan(mOKCancel, 3);

		mOKCancel.Clicked += OnClicked;
	}

	void OnClicked(bool ok)
	{
		if (ok)
		{
			// Sorting by Tag rebuilds that layout: index 0 to 2 are move values, 3 to 5 are rotate
			// values.
			Settings.StepSizes = [.. mGrid.Children.OfType<SpinControlTextBox>()
												  .OrderBy(a => a.Tag)
												  .Select(b => b.Value)];
		}

		this.Close();
	}
}
