/*
 * Runs the application's full-screen home window, which switches between master modes picked on a
 * mode selector and rebuilds its panels for each one. The constructor makes sure only one instance
 * runs by using a global named mutex, prepares resources and language tables, builds the layout
 * and hooks library events. On first render it creates the machine on a background thread, or a
 * simulated machine in demo mode, and a 100 ms dispatcher timer polls that thread, attaches the
 * machine handlers once, and refreshes status panes, toolbars and the mini player. Machine
 * callbacks for production plans, material stock, PLC queries and laser pages answer the PLC
 * through SendPLCMsg byte blocks, mostly after switching to the UI thread with the Dispatcher.
 * Shared state includes the current mode, the current program and layout paths, and a queue of
 * error messages that are shown one at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Xml = System.Xml;
using Windows = System.Windows;
using System.Runtime.InteropServices;
using Controls = System.Windows.Controls;
using System.Text;
using Flux;
using Flux.API;
using Flux.Win32;
using EnterpriseVulcan;
using CAMLib;
using CUILib;
using PelbeRex;
using static CUILib.UILib;
using static CAMLib.Lib;
using static Flux.API.Sys;
using BoxType = CUILib.PromptBox.EType;

namespace Vulcan
{
	partial class HomePage : Window
	{
		/// <summary>
		/// Layout offsets in device-independent pixels for the mode selector, the program lists and
		/// the large-button stack. The same values are used again when UpdateUI and
		/// UpdateConnectorPts work out the end points of the connector lines, so a change here
		/// moves those lines too.
		/// </summary>
		const double ModeSelectorMargin = 34;
		const double ProgListLeftMargin = 50;
		const double ProgListTopMargin = 14;
		const double ProgListBotMargin = 16;
		const double LargeButtonTopMargin = 34;
		const double LargeButtonLeftMargin = 145;
		const int NCThumbnailSize = 96;

		/// <summary>
		/// Two list instances. The second is built with iDXFList set and serves Create mode.
		/// UpdateUI adds at most one of them to the main panel, depending on mMode.
		/// </summary>
		ProgList mProgList;
		ProgList mDXFList;
		ModeSelector mModeSelector;
		StackPanel mPLCStaticMsgs;
		AxisJogPanel mAxisJogPanel;
		LargeButtonStack mConfigureSettings;
		Grid mCorePanel;
		RunPage mCurrentProgram;
		DockPanel mMainPanel;
		/// <summary>
		/// mMode is set only by OnModeChanged. sUserLevel and sLoggedIn are static, so a successful
		/// machine-settings login lasts as long as the process, not just this window.
		/// </summary>
		EMasterMode mMode;	static UserLevel sUserLevel; static bool sLoggedIn;
		/// <summary>
		/// mLyt is the layout or list path tied to the current program and is cleared on every mode
		/// change. mPgmFile is the NC path last loaded into run mode. mDCA and mLaserDB are config
		/// paths that OnTick works out once; an empty mDCA marks that this has not happened yet.
		/// </summary>
		string mLyt, mPgmFile, mDCA, mLaserDB;
		string[] mModes;
		StackPanel mStkPanel;
		Button mDiagnosticsBtn;
		Window mDiagnosticsWnd;
		/// <summary>
		/// One-shot and hand-off flags. miInitMachine and miInitProgress make OnTick's setup run
		/// once. miLoad tells run mode to build from the selected program. miCreateLyt marks that a
		/// JobSettings layout is being edited. miMachineMismatch is set by GetCurrentNC.
		/// miUnhandledCodes records that unhandled codes were already accepted for Run.
		/// miDownloadKOR arms DownloadKOR.
		/// </summary>
		bool miInitMachine, miInitProgress, miLoad, miCreateLyt, miMachineMismatch, miUnhandledCodes, miDownloadKOR;
		/// <summary>
		/// Background thread that creates and initialises the real machine. OnTick and
		/// OnPreviewMouseDown check IsAlive to tell when initialisation has ended; the thread stays
		/// null in demo mode.
		/// </summary>
		Thread mThread;
		MacInitProgressWnd mMacProgWnd;
		Mask mMask;
		TextBlock mTimePane, mJogPane, mPLCHintMsgPane;
		TextBlock mStatus;
		MiniPlayer mPlayer;
		double mProglistLeft;
		/// <summary>
		/// Queue of (message, error class) pairs waiting to be shown. OnTick shows the head only
		/// when no PromptBox is open, and ShowError removes a pair once it has been displayed.
		/// </summary>
		List<Tuple<string, int>> mErrMsgs = new List<Tuple<string, int>>();
		DispatcherTimer mTimer;
		JobSettings mJobSettings;
		Layout mCreateLyt, mCurrentLyt;
		/// <summary>
		/// NC exception texts already passed to ShowError. OnNCException skips a repeated text
		/// until ShowError displays it and removes it from this list again.
		/// </summary>
		List<string> mNCExceptions = new List<string>();

		Image mLogo;

		/// <summary>
		/// Pixel sizes of the rendered NC thumbnail. UpdatePng picks one of them according to
		/// CAMLib.Lib.IsPortraitMode.
		/// </summary>
		Point mPortraitSize = new Point(384, 768);
		Point mLandscapeSize = new Point(768, 384);

		public HomePage(Application app)
		{
			Name = UILib.EVNames.HomePage.ToString();

			// When the first command-line argument is "Restart", the single-instance check is
			// skipped and no mutex is created.
			var args = Environment.GetCommandLineArgs();
			bool iRestart = args.Length > 1 && args[1] == "Restart";
			if (!iRestart)
			{
				const string MutexName = @"Global\VulcanMutex";
				bool exists = false;
				try
				{
					// TryOpenExisting reports whether some process already created the global
					// mutex. An UnauthorizedAccessException means the mutex exists but cannot be
					// opened, so it is treated as existing as well.
					exists = Mutex.TryOpenExisting(MutexName, out _);
				}
				catch (UnauthorizedAccessException)
				{
					exists = true;
				}

				if (exists)
				{
					// The warning is shown only when exactly two processes of this name are
					// running, that is this one and one other. In every case the new process then
					// exits with code -1.
					int count = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length;
					if (count == 2)
						_ = MessageBox.Show("Vulcan is already running.", "Vulcan", MessageBoxButton.OK, MessageBoxImage.Warning);

					Environment.Exit(-1);
					return;
				}

				// The mutex is created already owned. The Exit handler's closure holds the only
				// reference to it and closes it when the application exits.
				var mutex = new Mutex(true, MutexName);
				app.Exit += (s, e) => mutex.Close();
			}

			// Fatal library messages are shown in an error box owned by this window. If the box
			// itself cannot be shown, the exception is logged and not rethrown.
			FatalMessage += m =>
			{
				try
				{
					_ = MessageBox.Show(this, m, "Vulcan", MessageBoxButton.OK, MessageBoxImage.Error);
				}
				catch (Exception ex)
				{
					Log.Error(Log.EModule.General, ex.Message);
				}
			};

			// InitWindow runs first: it sets ResUtils.WadPath, the image map and the language
			// tables before the metadata is read and before Init builds controls that look images
			// up.
			InitWindow();

			Library.LoadMetadata(ResUtils.OpenRead("metadata.curl"));

			Init();

			Settings.GetProductionPlanNCCodes();
			Settings.InitLuxPanel();

			// Names of the dialog windows that get brought to the front when the application
			// becomes active. A window matches by its Window.Name.
			string[] wndNames = new string[] { "MiniPlayer", "PgmLoadWnd", "MacInitWnd", "PromptBox",
				"PFieldDisplay", "ConfigureStepSizeDlg", "MaterialStockDlg",
				"ConfigureLaserDBDlg", "LayoutSettingsDlg" };

			app.Activated += (s, t) =>
			{
				// Only the first open window whose name is in the list becomes topmost, because
				// the loop breaks at once. When none is open and a Lux scene exists, the Lux panel
				// is made topmost instead.
				var orderedWnds = app.Windows.OfType<Window>().Where(x => wndNames.Contains(x.Name));
				bool reActiveLuxPanel = false;
				foreach (var wnd in orderedWnds)
				{
					reActiveLuxPanel = true;
					wnd.Topmost = true;
					break;
				}

				if (!reActiveLuxPanel && Lux.UIScene != null)
					Settings.LuxPanel.Topmost = true;
			};

			app.Deactivated += (s, t) =>
			{
				// When the application loses focus, every topmost window is reset. Otherwise those
				// windows would stay above other programs.
				var wndsToClear = app.Windows.OfType<Window>().Where(x => x.Topmost);
				foreach (var wnd in wndsToClear)
				{
					wnd.Topmost = false;
				}
			};

			// OnCommand receives commands raised through CAMLib's command dispatch.
			Lib.AddCmdHandler(OnCommand);
		}

		/// <summary>
		/// Returns true when the command was handled here. RefreshPrograms does something only in
		/// Programs mode. SwitchToPrograms sets the mode selector to index 1. Any other command
		/// returns false.
		/// </summary>
		protected bool OnCommand(CAMLib.ECmd cmd, object[] args)
		{
			switch (cmd)
			{
				case CAMLib.ECmd.RefreshPrograms:
					if (mMode != EMasterMode.Programs)
						return false;

					mProgList.Refresh(true);
					return true;
				case CAMLib.ECmd.SwitchToPrograms:
					mModeSelector.Selection = 1;
					return true;
				default:
					return false;
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			// Every handler this window added to a static or long-lived event source is removed
			// here. The machine is disconnected only at the end, after its events have been
			// detached.
			base.OnClosed(e);
			if (mTimer != null)
				mTimer.Tick -= OnTick;

			UILib.UpdatePng -= UpdatePng;
			UILib.UpdateStatus -= UpdateStatus;
			PlanInfoChanged -= OnProdPlanInfoChanged;
			UILib.UpdateQuantity -= UpdateQuantity;
			UILib.UpdateLTT -= UpdateLTT;

			if (mConfigureSettings != null)
				mConfigureSettings.OnOptionChanged -= OnConfigureOptionChanged;

			if (mModeSelector != null)
				mModeSelector.ModeChanged -= OnModeChanged;

			if (mDiagnosticsBtn != null)
				mDiagnosticsBtn.Click -= OnDiagnosticsBtnClick;

			if (mPLCHintMsgPane != null)
				mPLCHintMsgPane.PreviewMouseDown -= OnPLCHintMsgPanePreviewMouseDown;

			if (mLogo != null)
				mLogo.MouseDown -= ShowVersionInfo;

			var mac = Settings.Machine;
			if (mac != null)
			{
				mac.LaserPageChanged -= OnMachineLaserPageChanged;
				mac.TrumpfLaserPageChanged -= OnTrumpfLaserPageChanged;
				mac.Error -= OnMachineError;
				mac.PLCReqQuery -= OnMachinePLCReqQuery;
				mac.PLCMsgNotHandled -= OnMachinePLCMsgNotHandled;
				mac.ProgramResumeInfo -= OnPgmResumeInfo;
				mac.PLVersionError -= OnPLCVersionError;
				mac.UpdateQuantity -= UpdateQuantity;
				mac.MaterialStockInfo -= OnMaterialStockInfo;
				mac.SendPgmStatus -= OnSendPgmStatus;
				Lib.GetOffsetFile -= OnGetOffsetFile;
				mac.StartTraceGatherer -= StartTraceGatherer;
				mac.DownloadKOR -= DownloadKOR;
			}

			NCCodeFile.NCException -= OnNCException;

			if (mac != null)
				mac.Disconnect();
		}

		protected override void OnContentRendered(EventArgs e)
		{
			// The timer starts before anything else so that OnTick can watch the initialisation.
			// Hit testing stays off until OnTick finishes machine setup.
			mTimer.Start();
			IsHitTestVisible = false;

			var settings = Settings.GeneralSettings.MachineSettings;
			Lib.AvailableAxes = MLib.AvailableAxes;

			// Demo mode puts in a simulated machine with external keys and override turned off,
			// and returns without starting a thread. mThread therefore stays null, and OnTick goes
			// straight to its one-time setup.
			if (IsDemo)
			{
				SetToDemoMachine();
				Settings.UseExternalKeys = false;
				Settings.UseExternalOverride = false;
				mAxisJogPanel.UpdateUI();
				ShowMiniPlayer();
				return;
			}

			// A mask blocks the home page while the progress window is open. Closing that window
			// runs OnMachineInitCompleted.
			mMask = new Mask();
			mMask.Show();
			var owner = Application.Current.MainWindow;
			mMacProgWnd = new MacInitProgressWnd() { Owner = owner, Topmost = true, Name = "MacInitWnd" };
			mMacProgWnd.Loaded += (s, t) => { owner.Activate(); };
			mMacProgWnd.Show();
			mMacProgWnd.Closed += OnMachineInitCompleted;

			// The real machine is built and initialised off the UI thread, using the configured
			// machine id and the axis limits from Settings. The thread is a background thread, so
			// it does not keep the process alive once the application exits.
			mThread = new Thread(() =>
			{
				Settings.Machine = new Eckelmann
				{
					Machine = new CAMLib.MachineDef()
					{
						Id = settings.MachineId,
						X = new CAMLib.AxisDef(CAMLib.EAxis.X, Settings.XLimitPos, Settings.XLimitNeg),
						Y = new CAMLib.AxisDef(CAMLib.EAxis.Y, Settings.YLimitPos, Settings.YLimitNeg),
						Z = new CAMLib.AxisDef(CAMLib.EAxis.Z, Settings.ZLimitPos, Settings.ZLimitNeg)
					}
				};
				Settings.Machine.InitMachine();
			});
			mThread.IsBackground = true;
			mThread.Start();
		}

		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			// After the init thread has finished, any click on the home page while the progress
			// window is not active closes that window, which ends initialisation through its
			// Closed handler. In demo mode mThread is null, so nothing happens.
			if (mThread != null && !mThread.IsAlive && !mMacProgWnd.IsActive)
				mMacProgWnd.Close();
		}

		bool							IsDemo { get; set; }

		bool							AllowModeChange()
		{
			// A mode change is blocked only when leaving Controls while a PLC program is active.
			// If the controller is idle, a PLC message ends that program, the flag is cleared and
			// the change goes ahead. Otherwise the selector is set back to Controls and false is
			// returned.
			if (mMode == EMasterMode.Controls && Settings.IsPLCPgmActive)
			{
				var mac = Settings.Machine;
				if (mac.ControllerStatus == CAMLib.EControllerStatus.Idle)
				{
					mac.SendPLCMsg(QUAROFEN.ESB0.RawDataTransfer, 0xf4, 0x81, 0x00, 0x1, new byte[] { 0x01 });
					Settings.IsPLCPgmActive = false;
					return true;
				}
				else
				{
					mModeSelector.Selection = mModes.IndexOf(EMasterMode.Controls.X());
					return false;
				}
			}

			return true;
		}

		void							CloseRunStatus()
		{
			// While a program runs, the mini player is only hidden, so ShowMiniPlayer can show the
			// same instance again. Once the program is idle, the player is closed and released.
			if (mPlayer == null)
				return;

			if (Settings.Machine.IsProgramRunning)
				mPlayer.Visibility = Visibility.Hidden;
			else
			{
				mPlayer.Close();
				mPlayer = null;
			}
		}

		Layout							GetCurrentLyt()
		{
			try
			{
				// mLyt is used when it names an existing file; otherwise the selected file, in
				// lower case, is used. The stream comes from PgmSrc. A successful load is cached
				// in mCurrentLyt, which a failure or an APIException leaves unchanged.
				string name = string.IsNullOrWhiteSpace(mLyt) || !File.Exists(mLyt) ?
								mProgList.SelectedFile?.ToLower() : mLyt;
				
				if (string.IsNullOrEmpty(name))
					return null;

				var stream = CUILib.Settings.PgmSrc.Open(name);
				if (stream == null)
					return null;

				mCurrentLyt = Layout.Load(stream);
				return mCurrentLyt;
			}
			catch (APIException)
			{ }
			return null;
		}

		NCCodeFile						GetCurrentNC(bool iEdit = false, bool iMiniPlayer = false)
		{
			// Works out the NC code for the current selection and returns null when there is none.
			// If nothing is selected, an existing cached layout file is used and also stored in
			// mLyt. The mismatch flag is reset here and set again only by the .fxlyt branch.
			miMachineMismatch = false;
			string name = mProgList.SelectedFile;
			if (string.IsNullOrWhiteSpace(name))
			{
				if (mCurrentLyt != null && File.Exists(mCurrentLyt.Filename))
				{
					name = mCurrentLyt.Filename;
					mLyt = name;
				}
				else
					return null;
			}

			NCCodeFile nc = null;

			string filePath = CUILib.Settings.PgmSrc.GetProgramName(name);

			// In run mode or for the mini player, the program already loaded on the machine takes
			// the place of the selection unless miLoad asks for the selected file. The folder view
			// is then moved to that program, unless it sits in the DINs folder or is the selected
			// file already.
			if (iMiniPlayer || mModeSelector.Selection == mModes.IndexOf(EMasterMode.Run.X()))
			{
				filePath = miLoad ? filePath : Settings.Machine.GetLoadedProgram(false);

				if (Path.GetDirectoryName(filePath) != DINsPath && !filePath.Equals(name, StringComparison.CurrentCultureIgnoreCase))
					mProgList.FolderView.SelectedFile = filePath;
			}

			if (string.IsNullOrWhiteSpace(filePath))
				return null;

			// .din and .lst files are loaded directly, and a .lst file is also remembered in mLyt.
			// A .fxlyt layout is turned into NC code and loaded from there. Any other extension
			// leaves nc null.
			var ext = Path.GetExtension(filePath).ToLower();
			switch (ext)
			{
				case ".din":
				case ".lst":
					nc = NCCodeFile.LoadNCCodeFile(filePath, iEdit);
					if (ext == ".lst" && string.IsNullOrWhiteSpace(mLyt))
						mLyt = filePath;
					break;
				case ".fxlyt":
					if (string.IsNullOrWhiteSpace(mLyt))
						mLyt = filePath;

					// Generated code goes to ProgramsPath\DINs\<name>.<NCExtension>. For example,
					// Part1.fxlyt with extension "din" gives DINs\Part1.din. An existing file is
					// reused; otherwise it is generated once from the layout, in a folder created
					// hidden.
					var mac = Settings.CutMac;
					var dir = Path.Combine(ProgramsPath, "DINs");
					var din = Path.Combine(dir, Path.GetFileNameWithoutExtension(filePath) + "." + mac.NCExtension);
					if (!File.Exists(din))
					{
						var lyt = GetCurrentLyt();
						if (lyt == null)
							break;

						// A layout made for a different machine id (compared ignoring case) is not
						// converted. The flag is set instead, and run mode shows
						// MachineMismatchError when the page loads.
						if (lyt.Config.Machine.Id.ToLower() != mac.Id.ToLower())
						{
							miMachineMismatch = true;
							break;
						}

						if (!Directory.Exists(dir))
							Directory.CreateDirectory(dir).Attributes |= FileAttributes.Hidden;

						File.WriteAllText(din, lyt.GenerateCode(din));
					}
					nc = NCCodeFile.LoadNCCodeFile(din, false);
					break;
			}

			// ProgramFile keeps the file the user chose, such as the .fxlyt, while the loaded code
			// may come from the generated DIN.
			if (nc != null)
				nc.ProgramFile = filePath;

			return nc;
		}

		/// <summary>
		/// Handles G252 requests queued on the machine. Each entry is a P-field number and a done
		/// flag. OnTick calls this on every tick, and the dialogs here are modal, so the timer work
		/// waits until the user answers.
		/// </summary>
		void							HandleG252()
		{
			var mac = Settings.Machine;
			if (mac is SimMachine)
				return;

			for (int i = 0; i < mac.G252Pfields.Count; i++)
			{
				var t = mac.G252Pfields[i];
				var pfield = t.Item1;
				var orderDone = t.Item2;

				byte result = 0;
				var description = mac.G252MsgTxt;

				// An entry is skipped when there is no message text, when its P-field is 0 or when
				// it is already done. An entry whose limits contain NaN and whose text has no '?'
				// matches neither branch below and stays queued.
				if (string.IsNullOrEmpty(description) || pfield == 0 || orderDone)
					continue;

				// Both limits are numbers and the text has no '?': ask for a number. A '?' in the
				// text instead leads to the yes/no branch below. The reply byte is 0 for success
				// and 1 for a cancel or an out-of-range value.
				if (!(double.IsNaN(mac.G252MinNum) || double.IsNaN(mac.G252MaxNum) || description.Contains('?')))
				{
					var dlg = new InputGCmdWindow() { Owner = Application.Current.MainWindow, WndTitle = description, InputValue = mac.G252DefaultValue, MinValue = mac.G252MinNum, MaxValue = mac.G252MaxNum };
					if (dlg.ShowDialog() == true)
					{
						// The range is inclusive at both ends. With min 0 and max 10, the value 10
						// is written to the P-field. The value 11 raises the limit alert, the
						// entry is kept as not done, and it is asked again on a later tick.
						bool valid = dlg.InputValue >= mac.G252MinNum && mac.G252MaxNum >= dlg.InputValue;
						if (valid)
						{
							mac.WritePFields(new ushort[] { (ushort) pfield }, new double[] { dlg.InputValue });
							orderDone = true;
						}
						else
						{
							result = 1;
							PromptBox.Alert(EMachineErr.G252LimitError.X(mac.G252MinNum, mac.G252MaxNum), Application.Current.MainWindow, iWarn: BoxType.Error);
						}
					}
					else
					{
						result = 1;
						orderDone = true;
					}

					// Only a finished entry is reported to the PLC and removed from the queue. An
					// entry that is not finished is written back in place as a new tuple.
					if (orderDone)
					{
						mac.SendPLCMsg(QUAROFEN.ESB0.Assignment, 0xb, 0x0, 0x0, 1, new byte[] { result });
						mac.G252Pfields.RemoveAt(i);
					}
					else
						mac.G252Pfields[i] = new(pfield, orderDone);
				}
				else if (description.Contains('?'))
				{
					// A yes writes 1 into the P-field and replies 0. A no leaves the P-field
					// unchanged and replies 1. In both cases the entry is removed.
					bool reply = PromptBox.AskYesNo(description);
					result = (byte) (reply ? 0 : 1);

					if (reply)
						mac.WritePFields(new ushort[] { (ushort) pfield }, new double[] { 1 });

					mac.SendPLCMsg(QUAROFEN.ESB0.Assignment, 0xb, 0x0, 0x0, 1, new byte[] { result });
					mac.G252Pfields.RemoveAt(i);
				}
			}
		}

		void							HideFile(string file)
		{
			// SetAttributes replaces all of the file's attributes, so the file ends up with Hidden
			// only. Nothing happens if the file does not exist.
			if (File.Exists(file))
				File.SetAttributes(file, FileAttributes.Hidden);
		}

		void							Init()
		{
			BA.MainWin = this;
			MouseHook.Init();
			// Key presses go to KeyNotify first. A key it takes is marked handled, so WPF does not
			// process it again.
			PreviewKeyDown += (s, e) =>
				{
					if (KeyNotify.Inject(e.Key))
						e.Handled = true;
				};

			Loaded += (s, e) =>
			{
				// With no license server configured, the permit is read from Vulcan.lock in the
				// program data folder; otherwise from the server URL.
				var path = Experimental.LicenseServer;
				if (string.IsNullOrWhiteSpace(path))
					Permit.VulcanFile = Path.Combine(ProgramDataPath, "Vulcan.lock");
				else
					Permit.VulcanUrl = path;

				// An invalid permit shows a toast, except when it has merely expired. Then the
				// activation dialog opens if there is no serial key or expiry date, and the
				// license dialog otherwise. The finally block shuts the application down if the
				// permit is still invalid, even after an early return from a cancelled activation.
				if (!EnterpriseVulcan.Permit.IsValid)
				{
					try
					{
						var msg = EnterpriseVulcan.Permit.Status.ToMsg();
						if (EnterpriseVulcan.Permit.Status != EnterpriseVulcan.EPermitError.Expired && !string.IsNullOrEmpty(msg))
							Toast.Error(EnterpriseVulcan.Permit.Status.X());

						if (EnterpriseVulcan.Permit.SerialKey == null || EnterpriseVulcan.Permit.ExpiryDate == DateTime.MinValue)
						{
							var owner = Application.Current.MainWindow;
							var mask = new Mask() { Owner = owner };
							mask.Show();
							var wnd = new ActivateVulcan() { Owner = mask };
							if (wnd.ShowDialog() != true)
								return;
							
							owner.Activate();
							mask.Close();
						}
						else
						{
							var wnd = new LicenseDlg() { Owner = this };
							wnd.ShowDialog();
						}
					}
					finally
					{
						if (!EnterpriseVulcan.Permit.IsValid)
							Application.Current?.Shutdown(0);
					}
				}

				// Demo mode is on whenever the permit's Simulator feature check returns false.
				IsDemo = EnterpriseVulcan.Permit.IsFeatureValid(EnterpriseVulcan.EFeature.Simulator) == false;
				// A warning is shown within 10 days of expiry. Message 203 (LicenseExpiryToday) is
				// used on the day of expiry, when no day is left.
				var daysLeft = (EnterpriseVulcan.Permit.ExpiryDate - DateTime.Today).Days;
				// After expiry the day count is negative and still passes this test, so the days
				// message is shown with a negative number.
				if (daysLeft <= 10)
					PromptBox.Alert((daysLeft == 0 ? EMsg.LicenseExpiryToday : EMsg.LicenseExpiryDays).X(daysLeft));

				// Hit testing is switched on only while the database toasts show and is switched
				// off again afterwards. OnTick switches it back on once machine setup is done.
				IsHitTestVisible = true;
				Toast.Show(EMsg.LoadDB.X());

				// Both default LTT databases are always loaded. The user's LTT data is loaded only
				// if its file exists; otherwise Settings.LaserDBData is not set here.
				Settings.DefaultDBData = new TrumpfLaserDBData(LTTDefaultsDataPath);
				Settings.TrumpfDefaultDBData = new TrumpfLaserDBData(LTTTrumpfDefaultsDataPath);
				Toast.Kill();

				Toast.Show(EMsg.LoadTrumpfLTT.X());
				if (File.Exists(LTTDataPath))
					Settings.LaserDBData = new TrumpfLaserDBData(LTTDataPath, true);
				Toast.Kill();

				IsHitTestVisible = false;

				if (Directory.Exists(ProgramBackUpPath))
				{
					var dirInfo = new DirectoryInfo(ProgramBackUpPath);
					// The backup folder size is the sum over all files in all subfolders. The
					// integer part of log base 1024 of the size picks the unit.
					long directorySize = dirInfo.EnumerateFiles("*", SearchOption.AllDirectories).Sum(file => file.Length);
					const int suffix = 1024;
					if (directorySize > suffix)
					{
						// Only a size whose log ratio is 3, that is between 1 GiB and just under 1
						// TiB, is compared. For example, 2684354560 bytes gives a ratio of about
						// 3.13, so 3, and a text of "2.50". The alert appears when
						// BackupMaximumStorage is 2.50 or less. A size of 1 TiB or more is never
						// compared.
						var logNumber = (int) (Math.Log(directorySize) / Math.Log(suffix));
						if (logNumber == 3)
						{
							string result = $"{directorySize / Math.Pow(suffix, logNumber):F2}";
							if (Settings.GeneralSettings.Display.BackupMaximumStorage <= Convert.ToDouble(result))
								PromptBox.Alert(EMsg.ErrorMaxStorage.X(), iWarn: BoxType.Error);
						}
					}
				}
			};

			// PStatic attributes are registered from this assembly and CUILib's, and then filled
			// from pstatic.curl when that file exists.
			PStaticAttribute.AddAssembly(GetType().Assembly);
			PStaticAttribute.AddAssembly(typeof(CUILib.Settings).Assembly);

			var path = Path.Combine(ProgramDataPath, "pstatic.curl");
			if (File.Exists(path))
				PStaticAttribute.Load(path);

			CAMLib.Lib.MachineID = Settings.GeneralSettings.MachineSettings.MachineId;

			// mCorePanel must keep mMainPanel as its first child, because RestoreHomePage removes
			// every child after index 0 of both panels. For the same reason the info panel with
			// the mode selector is mMainPanel's first child.
			Content = mCorePanel = new Grid() { Name = "MainWindow" };
			Width = Settings.ScreenSize.Width;
			Height = Settings.ScreenSize.Height;

			mMainPanel = new DockPanel() { Background = OuterFrameBgrd };
			mCorePanel.Children.Add(mMainPanel);

			// The timer is created here but started only in OnContentRendered. The block below
			// builds the info pane and the mode selector and hooks the tick.
			mTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(100) };
			{
				InitInfoPane();

				var infoPanel = new DockPanel() { LastChildFill = false };

				var allModes = typeof(EMasterMode).X();
				// Under PraxisLink the Create mode is left out, so the mode indices shift. The
				// code therefore finds a mode's index by its localized text, as in
				// mModes.IndexOf(EMasterMode.Run.X()).
				mModes = CUILib.Settings.IsPraxisLinkActive ? allModes.Where(x => x != EMasterMode.Create.X()).ToArray() : allModes;

				mModeSelector = new ModeSelector() { Left = ModeSelectorMargin, HorizontalAlignment = HorizontalAlignment.Left, Modes = mModes };
				mModeSelector.Margin = new Thickness(ModeSelectorMargin, LargeButtonTopMargin, 0, 0);

				infoPanel.Children.Add(mModeSelector);
				DockPanel.SetDock(mModeSelector, Dock.Top);

				mPLCStaticMsgs = new StackPanel()
				{
					MaxWidth = 250,
					Margin = new Thickness(0, 0, -20, 5),
					HorizontalAlignment = HorizontalAlignment.Right
				};

				infoPanel.Children.Add(mPLCStaticMsgs);
				DockPanel.SetDock(mPLCStaticMsgs, Dock.Bottom);

				mMainPanel.Children.Add(infoPanel);

				mTimer.Tick += OnTick;
			}

			mAxisJogPanel = new AxisJogPanel()
			{
				Margin = new Thickness(0, 60, 0, 0),
				VerticalAlignment = VerticalAlignment.Stretch,
				HorizontalAlignment = HorizontalAlignment.Stretch
			};

			// RestoreHomePage needs mStkPanel and mPLCHintMsgPane from InitInfoPane, and it
			// creates mLogo and mJogPane, which OnTick writes to.
			RestoreHomePage(true);

			mProgList = new ProgList() { VerticalBarWidth = 70, Margin = new Thickness(ProgListLeftMargin, ProgListTopMargin, 0, ProgListBotMargin) };
			mDXFList = new ProgList(iDXFList: true) { VerticalBarWidth = 70, Margin = new Thickness(ProgListLeftMargin, ProgListTopMargin, 0, ProgListBotMargin) };

			UILib.UpdatePng += UpdatePng;

			mStatus = new TextBlock() { Foreground = MacSettingsUnitTxt, FontSize = Size19, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom };

			// The program list starts 84 pixels past the mode selector's width. With a window 1920
			// wide and a selector 200 wide, mProglistLeft is 284 and the status text's right
			// margin is 1676, so the text ends at x 244, 40 pixels left of the list.
			mProglistLeft = 84 + mModeSelector.Width;
			mPLCHintMsgPane.Margin = new Thickness(mProglistLeft, 8, 8, 8);
			mStatus.Margin = new Thickness(0, 0, Width - mProglistLeft + 40, ProgListBotMargin);

			UILib.UpdateStatus += UpdateStatus;
			PlanInfoChanged += OnProdPlanInfoChanged;
			UILib.UpdateQuantity += UpdateQuantity;
			UILib.UpdateLTT += UpdateLTT;

			AddConfigSettings();
			InitPLC();
			UpdateUI();

			// ModeChanged is hooked only after the UI has been built. Selection changes made
			// earlier therefore never reach OnModeChanged.
			mModeSelector.ModeChanged += OnModeChanged;
		}

		void							AddConfigSettings()
		{
			// The order of these options is the Option index that OnConfigureOptionChanged
			// switches on: 0 laser database, 1 work offsets, 2 machine settings.
			var subOptions = new string[] { ECmd.LaserDB.X(), ECmd.WorkOffsets.X(), ECmd.MachineSettings.X() };
			mConfigureSettings = new LargeButtonStack(
				subOptions, new string[] { "Database", "workoffset", "OtherSettings" }) { Top = LargeButtonTopMargin };
			mConfigureSettings.OnOptionChanged += OnConfigureOptionChanged;
			DockPanel.SetDock(mConfigureSettings, Dock.Top);
		}

		void							InitInfoPane()
		{
			// The top-right row holds the diagnostics button and the clock. It and the hint pane
			// are the elements RestoreHomePage adds back after clearing the panel.
			mStkPanel = new StackPanel()
			{
				Orientation = Orientation.Horizontal,
				HorizontalAlignment = HorizontalAlignment.Right,
				Margin = new Thickness(5, 5, 27, 5),
				VerticalAlignment = VerticalAlignment.Top
			};

			var wrench = new Image()
			{
				HorizontalAlignment = HorizontalAlignment.Right,
				Width = 30,
				Height = 30,
				Stretch = Stretch.Uniform,
				Source = ResUtils.GetImage(ResUtils.GetImageName(ECmd.Diagnostics.ToS()))
			};

			mDiagnosticsBtn = new Button()
			{
				Name = EVNames.BtnDiagnostics.ToString(),
				Content = wrench,
				Margin = new Thickness(0, 0, 5, 0),
				Style = ResUtils.GetResource("Res_ExpandOnClick") as Style
			};

			mDiagnosticsBtn.Click += OnDiagnosticsBtnClick;
			mStkPanel.Children.Add(mDiagnosticsBtn);

			var plcMsgImage = new Image()
			{
				HorizontalAlignment = HorizontalAlignment.Right,
				Width = 30,
				Height = 30,
				Stretch = Stretch.Uniform,
				Source = ResUtils.GetImage(ResUtils.GetImageName(ECmd.PLCMsg.ToS()))
			};
			var plcKeysImage = new Image()
			{
				HorizontalAlignment = HorizontalAlignment.Right,
				Width = 30,
				Height = 30,
				Stretch = Stretch.Uniform,
				Source = ResUtils.GetImage(ResUtils.GetImageName(ECmd.PLCKeys.ToS()))
			};

			mTimePane = new TextBlock()
			{
				FontFamily = BigFont,
				FontSize = 32,
				Foreground = TextBrush,
				MaxWidth = 200,
				VerticalAlignment = VerticalAlignment.Top
			};

			// The clock is filled now, so it is not blank before the first tick. OnTick then
			// refreshes it every 100 ms.
			mTimePane.Text = GetTime();
			mStkPanel.Children.Add(mTimePane);
			mCorePanel.Children.Add(mStkPanel);

			mPLCHintMsgPane = new TextBlock()
			{
				FontFamily = BigFont,
				FontSize = Size20,
				MaxWidth = 600,
				Foreground = MacSettingsUnitTxt,
				VerticalAlignment = VerticalAlignment.Bottom,
				HorizontalAlignment = HorizontalAlignment.Left,
				TextWrapping = TextWrapping.WrapWithOverflow
			};

			mPLCHintMsgPane.PreviewMouseDown += OnPLCHintMsgPanePreviewMouseDown;
			mCorePanel.Children.Add(mPLCHintMsgPane);
		}

		void							InitMacEvents()
		{
			var mac = Settings.Machine;
			// A machine that failed is replaced by the demo machine before the events are attached,
			// so the machine in use gets them.
			if (mac.Errors != EMachineErr.None)
			{
				// These five errors replace the failed machine with the simulated one and are
				// shown as class 5. ShowError turns their texts into a yes/no prompt that exits
				// the program on no. Any other error is shown as a class 2 warning.
				switch (mac.Errors)
				{
					case EMachineErr.LoadDINError:
					case EMachineErr.UnexpectedResponse:
					case EMachineErr.ControllerInitError:
					case EMachineErr.EllipseNotSupported:
					case EMachineErr.MissingXYLogField:
						SetToDemoMachine();
						ShowError(mac.Errors.X(), 5);
						break;
					default:
						ShowError(mac.Errors.X(), 2);
						break;
				}
			}

			AttachMacEvents();
			// GetOffsetFile and NCException are static events, attached here once and removed in
			// OnClosed.
			Lib.GetOffsetFile += OnGetOffsetFile;
			NCCodeFile.NCException += OnNCException;
		}

		/// <summary>
		/// Hooks every handler to whatever machine Settings.Machine holds now. OnPLCVersionError
		/// calls this again after switching to the simulated machine.
		/// </summary>
		void							AttachMacEvents()
		{
			var mac = Settings.Machine;
			mac.LaserPageChanged += OnMachineLaserPageChanged;
			mac.TrumpfLaserPageChanged += OnTrumpfLaserPageChanged;
			mac.Error += OnMachineError;
			mac.PLCReqQuery += OnMachinePLCReqQuery;
			mac.PLCMsgNotHandled += OnMachinePLCMsgNotHandled;
			mac.ProgramResumeInfo += OnPgmResumeInfo;
			mac.PLVersionError += OnPLCVersionError;
			mac.UpdateQuantity += UpdateQuantity;
			mac.MaterialStockInfo += OnMaterialStockInfo;
			mac.SendPgmStatus += OnSendPgmStatus;
			mac.StartTraceGatherer += StartTraceGatherer;
			mac.DownloadKOR += DownloadKOR;

			// Machine reports are handled through the Dispatcher, so the prompts open on the UI
			// thread.
			mac.ExhaustSystemInfoUpdated += s =>
			{
				Dispatcher.BeginInvoke(() =>
				{
					if (s)
						PromptBox.Alert(EMsg.ExhaustSystemInfoUpdated.X(), iWarn: BoxType.Info);
					else
						PromptBox.Alert(EMsg.ExhaustSystemInfoNotUpdated.X(), iWarn: BoxType.Error);
				});
			};

			mac.TestPFieldsInfo += s =>
			{
				Dispatcher.BeginInvoke(() =>
				{
					if (s)
						PromptBox.Alert(EMsg.WritePFieldsDone.X(), iWarn: BoxType.Info);
					else
						PromptBox.Alert(EMsg.WritePFieldsError.X(), iWarn: BoxType.Error);
					
					// After the result has been shown, P-field 2006 is written back to 0, the
					// default value of the new one-element array.
					mac.WritePFields(new ushort[] {2006}, new double[1]);
				});
			};

			mAxisJogPanel.InitEvents();
		}

		void							OnMaterialStockInfo(string msg, string innerPalletSheetInfo, short innerPalletState, string outerPalletSheetInfo, short outerPalletState)
		{
			// The next sheet is the active plan's sheet by default. When the current entry is on
			// its last piece (Actual is Target - 1) and every later entry is complete, it becomes
			// empty. For example, with A at 4/5 and B at 3/3 while A is current, the next sheet is
			// "".
			var activePlan = UILib.ProductionPlans.FirstOrDefault(x => x.State == ProductionPlan.EState.Active);
			string nextSheetInfo = activePlan?.SheetInfo;
			var currentInfo = UILib.PlanInfo;

			if (activePlan != null && currentInfo != null && currentInfo.Actual == currentInfo.Target - 1)
			{
				int index = activePlan.Info.IndexOf(x => x.Program == currentInfo.Program);
				bool laterEntriesDone = activePlan.Info.Skip(index + 1).All(x => x.Actual == x.Target);
				if (laterEntriesDone)
					nextSheetInfo = "";
			}

			Dispatcher.BeginInvoke(() =>
			{
				var dlg = new MaterialStockDlg(msg, activePlan?.SheetInfo, nextSheetInfo, innerPalletSheetInfo, innerPalletState, outerPalletSheetInfo, outerPalletState) { Owner = this };

				bool result = dlg.ShowDialog() == true;
				// The reply starts with a status of 1 when the dialog is confirmed and 2
				// otherwise, followed by the inner and then the outer pallet state. Each value is
				// taken as its BitConverter bytes in platform byte order.
				short res = result == true ? (short) 1 : (short) 2;
				var materialState = BitConverter.GetBytes(res);
				var InnerPallet = BitConverter.GetBytes(dlg.InsidePalletState);
				var OuterPallet = BitConverter.GetBytes(dlg.OutsidePalletState);

				int bytesLength = materialState.Length + InnerPallet.Length + OuterPallet.Length;
				var list = new List<byte>(bytesLength);
				// SetCount sizes the list's storage to the total length, so the spans can be
				// copied straight into it one after another. Next is the running write offset.
				CollectionsMarshal.SetCount(list, bytesLength);
				var span = CollectionsMarshal.AsSpan(list);

				int Next = 0;
				((ReadOnlySpan<byte>) materialState).CopyTo(span.Slice(Next, materialState.Length)); Next += materialState.Length;
				((ReadOnlySpan<byte>) InnerPallet).CopyTo(span.Slice(Next, InnerPallet.Length)); Next += InnerPallet.Length;
				((ReadOnlySpan<byte>) OuterPallet).CopyTo(span.Slice(Next, OuterPallet.Length)); Next += OuterPallet.Length;

				var data = list.ToArray();
				int er = Settings.Machine.SendPLCMsg(QUAROFEN.ESB0.RawDataTransfer, 0xFB, 0x81, 0, (short) data.Length, data);

				// The PLC's result code is written to the console in yellow for tracing.
				Console.ForegroundColor = ConsoleColor.Yellow;
				Console.WriteLine($"Message to PLC: 251, 129: {er}");
				Console.ResetColor();
			});
		}
		void							OnProdPlanInfoChanged()
		{
			// Passes plan changes on to the run page, if one exists, as event 0.
			mCurrentProgram?.HandleEvents(0);
		}

		/// <summary>
		/// Answers the PLC's request for program status on the UI thread. With no active plan it
		/// sends status 3. When every entry has reached its target it sends 2 and marks all entries
		/// Completed. Otherwise it loads the first unfinished entry and sends the 169-byte
		/// sheet-load block.
		/// </summary>
		void							OnSendPgmStatus()
		{
			Dispatcher.BeginInvoke(() =>
			{
				var mac = Settings.Machine;
				var activePlan = UILib.ProductionPlans.FirstOrDefault(x => x.State == ProductionPlan.EState.Active);

				if (activePlan == null)
				{
					var res = mac.SendPLCMsg(QUAROFEN.ESB0.RawDataTransfer, 0xED, 0xFF, 0x0, 0x1, new byte[] { 0x03 });
					Console.ForegroundColor = ConsoleColor.Yellow;
					Console.WriteLine($"Message to PLC: 237, 255, 3: {res}");
					Console.ResetColor();		
					return;
				}

				bool valid = activePlan.Info.All(x => x.Actual == x.Target);
				if (valid)
				{
					var res = mac.SendPLCMsg(QUAROFEN.ESB0.RawDataTransfer, 0xED, 0xFF, 0x0, 0x1, new byte[] { 0x02 });
					activePlan.Info.ForEach(x => x.State = ProductionPlanInfo.EState.Completed);

					Console.ForegroundColor = ConsoleColor.Yellow;
					Console.WriteLine($"Message to PLC: 237, 255, 2: {res}");
					Console.ResetColor();

					return;
				}

				// Before the current entry is marked, every plan and every entry is deselected, so
				// only one entry stays selected.
				DeselectAllPPs();

				for (int i = 0; i < activePlan.Info.Count; i++)
				{
					ProductionPlanInfo firstInfo = activePlan.Info[i];
					if (firstInfo.Actual != firstInfo.Target)
					{
						firstInfo.IsSelected = true;
						UILib.PlanInfo = firstInfo;

						string prog = mac.GetLoadedProgram(false);
						string currentProgramName = Path.GetFileNameWithoutExtension(prog);

						// The entry's DIN is loaded only when the machine's loaded program has a
						// different name.
						if (firstInfo.Program != currentProgramName)
							mac.LoadProgram(Path.Combine(DINsPath, firstInfo.Program + ".din"), true);

						ProductionPlanInfo secondInfo = null;
						// When one more sheet finishes the entry (Actual + 1 >= Target), the
						// second job is the next entry, or none if this is the last one. Otherwise
						// the same entry runs again. For example, target 5 with actual 4 moves on
						// to the next entry, while actual 2 repeats this one.
						if (firstInfo.Actual + 1 >= firstInfo.Target)
						{
							if (i + 1 < activePlan.Info.Count)
								secondInfo = activePlan.Info[i + 1];
							else secondInfo = null;
						}
						else
						{
							secondInfo = firstInfo;
						}

						var res = mac.SendPLCMsg(QUAROFEN.ESB0.RawDataTransfer, 0xED, 0xFF, 0x0, 169, ConstructSheetLoadInfo(firstInfo, secondInfo, activePlan.SheetInfo));
						Console.ForegroundColor = ConsoleColor.Yellow;
						Console.WriteLine($"Message to PLC: 237, 255, 1: {res}");
						Console.ResetColor();
						break;
					}
				}
			});
		}

		/// <summary>
		/// Builds the 169-byte block for up to two jobs, starting at offsets 0 and 100. Unwritten
		/// bytes stay zero. The console lines trace the jobs and their sheet thickness.
		/// </summary>
		byte[]							ConstructSheetLoadInfo(ProductionPlanInfo firstJob, ProductionPlanInfo secondJob, string sheetInfo)
		{
			Console.ForegroundColor = ConsoleColor.Yellow;
			Console.WriteLine("First job: " + firstJob.Program);
			if (firstJob.SheetLoadInfo != null)
				Console.WriteLine($"First job info: {firstJob.SheetLoadInfo.SheetThickness}");
			else
				Console.WriteLine($"First job's sheet load info is null");

			if (secondJob != null)
			{
				Console.WriteLine("Second job: " + secondJob.Program);
				if (secondJob.SheetLoadInfo != null)
					Console.WriteLine($"Second job info: {secondJob.SheetLoadInfo.SheetThickness}");
				else
					Console.WriteLine($"Second job's sheet load info is null");
					
			}

			Console.ResetColor();
			// The sheet text is split on '-'. Part 0 is the nozzle id, parts 1 and 2 are the
			// length and breadth parsed as invariant floats and rounded to int. For example,
			// "A1-3000.4-1500" gives nozzle "A1", length 3000 and breadth 1500.
			var sheetSize = sheetInfo.Split('-');
			int length = Convert.ToInt32(Convert.ToSingle(sheetSize[1], CultureInfo.InvariantCulture));
			int breadth = Convert.ToInt32(Convert.ToSingle(sheetSize[2], CultureInfo.InvariantCulture));
			string nozzleID = sheetSize[0];

			var data = new byte[169];
			// Job layout: byte 0 is 1, byte 1 is the name length capped at 25, and bytes 2-26 hold
			// the ASCII name cut or padded with zeros. Bytes 27-28 and 29-30 take the first two
			// bytes of Target and Actual.
			data[0] = 1;
			var bytes = Encoding.ASCII.GetBytes(firstJob.Program);
			data[1] = bytes.Length < 25 ? (byte) bytes.Length : (byte) 25;
			Array.Resize(ref bytes, 25);
			Array.Copy(bytes, 0, data, 2, bytes.Length);
			bytes = BitConverter.GetBytes(firstJob.Target);
			Array.Copy(bytes, 0, data, 27, 2);
			bytes = BitConverter.GetBytes(firstJob.Actual);
			Array.Copy(bytes, 0, data, 29, 2);

			var info = firstJob.SheetLoadInfo;
			if (info != null)
			{
				// When sheet-load info exists, bytes 31-54 hold its two stack numbers, four 4-byte
				// suction-cup group texts, the peeling and detector bytes and the 4-byte
				// thickness. Without it these bytes stay zero.
				data[31] = info.LoadingStackNum;
				data[32] = info.UnloadingStackNum;
				bytes = pp(info.SuctioncupGroupNum1);
				Array.Copy(bytes, 0, data, 33, 4);
				bytes = pp(info.SuctioncupGroupNum2);
				Array.Copy(bytes, 0, data, 37, 4);
				bytes = pp(info.SuctioncupGroupNum3);
				Array.Copy(bytes, 0, data, 41, 4);
				bytes = pp(info.SuctioncupGroupNum4);
				Array.Copy(bytes, 0, data, 45, 4);
				data[49] = info.PeelingType;
				data[50] = info.DoubleSheetDetector;
				bytes = BitConverter.GetBytes(info.SheetThickness);
				Array.Copy(bytes, 0, data, 51, 4);
			}

			// Bytes 59-62 and 63-66 hold the length and breadth as 4-byte ints. Bytes 67-68 hold
			// the first two ASCII bytes of the nozzle id.
			bytes = BitConverter.GetBytes(length);
			Array.Copy(bytes, 0, data, 59, bytes.Length);
			bytes = BitConverter.GetBytes(breadth);
			Array.Copy(bytes, 0, data, 63, bytes.Length);
			bytes = Encoding.ASCII.GetBytes(nozzleID);
			Array.Copy(bytes, 0, data, 67, 2);

			if (secondJob == null)
				return data;

			// The second job repeats the first job's fields 100 bytes later: name length at 101,
			// name at 102-126, counts at 127-130, sheet-load info at 131-154, sizes at 159-166 and
			// nozzle at 167-168.
			bytes = Encoding.ASCII.GetBytes(secondJob.Program);
			data[101] = bytes.Length < 25 ? (byte) bytes.Length : (byte) 25;
			Array.Resize(ref bytes, 25);
			Array.Copy(bytes, 0, data, 102, bytes.Length);
			bytes = BitConverter.GetBytes(secondJob.Target);
			Array.Copy(bytes, 0, data, 127, 2);
			bytes = BitConverter.GetBytes(secondJob.Actual);
			Array.Copy(bytes, 0, data, 129, 2);

			info = secondJob.SheetLoadInfo;
			if (info != null)
			{
				data[131] = info.LoadingStackNum;
				data[132] = info.UnloadingStackNum;
				bytes = pp(info.SuctioncupGroupNum1);
				Array.Copy(bytes, 0, data, 133, 4);
				bytes = pp(info.SuctioncupGroupNum2);
				Array.Copy(bytes, 0, data, 137, 4);
				bytes = pp(info.SuctioncupGroupNum3);
				Array.Copy(bytes, 0, data, 141, 4);
				bytes = pp(info.SuctioncupGroupNum4);
				Array.Copy(bytes, 0, data, 145, 4);
				data[149] = info.PeelingType;
				data[150] = info.DoubleSheetDetector;
				bytes = BitConverter.GetBytes(info.SheetThickness);
				Array.Copy(bytes, 0, data, 151, 4);
			}

			bytes = BitConverter.GetBytes(length);
			Array.Copy(bytes, 0, data, 159, bytes.Length);
			bytes = BitConverter.GetBytes(breadth);
			Array.Copy(bytes, 0, data, 163, bytes.Length);
			bytes = Encoding.ASCII.GetBytes(nozzleID);
			Array.Copy(bytes, 0, data, 167, 2);
			return data;
		}

		// A suction-cup group text of the sheet-load block: its ASCII bytes, padded with zeros or
		// cut to 4.
		static byte[]					pp(string s)
		{
			var bytes = Encoding.ASCII.GetBytes(s);
			Array.Resize(ref bytes, 4);
			return bytes;
		}

		void InitPLC()
		{
			// This list stores a tuple for each PLC Key.
			// DPRAddress: DPR Address to be checked for a new key press, Acknowledgement Address: Address where ACK notice will be posted upon completion
			// iDPRIndex: Index of the PLC Key in context of its category.
			CAMLib.Lib.PLCKeys = new List<(short DPRAddress, short iAck, int iDPRIndex, bool iPressed)>();
			// Reflection walks the public properties of MLib.PLCKeys. Each PLCKeyType value adds
			// one tuple that starts out not pressed, and properties of any other type are skipped.
			// The list order is whatever reflection returns.
			var keys = MLib.PLCKeys;
			var fields = keys.GetType().GetProperties();
			foreach (var field in fields)
			{
				var key = field.GetValue(keys) as PLCKeyType;
				if (key == null)
					continue;

				CAMLib.Lib.PLCKeys.Add((key.DPRAddress, key.AckAddress, key.Index, false));
			}
		}

		void							InitWindow()
		{
			// Language tables used by CAMLib lookups. LangUtils gets its own, longer list further
			// down.
			CAMLib.CAMLibLangUtils.Tables = [
				"Create", "CAMLib", "Edit", "Error", "Home", "LaserDB", "Run", "Settings", "NC_Error",
				"Error_PLC", "Hints_PLC"];

			// A borderless, fixed-size window at the top-left corner. Init later sets its size to
			// the configured screen size.
			WindowStyle = WindowStyle.None;
			ResizeMode = ResizeMode.NoResize;

			Left = Top = 0;

			// The default program filter. OnModeChanged overwrites it when it enters Create or
			// Programs.
			CUILib.Settings.FileExtension = ["*.din", "*.zyk", "*.fxlyt", "*.lst"];
			CUILib.Settings.WindowOwner = this;

			ResUtils.WadPath = "Vulcan.wad";
			// Maps command keys to image names inside the wad resource. ResUtils.GetImageName
			// turns a command such as ECmd.Diagnostics into "settings".
			ResUtils.ImageMap = new() {
				{ "ECmd.Edit", "edit" },
				{ "ECmd.Simulate", "simulate" },
				{ "ECmd.Run", "start" },

				{ "ECmd.ZoomPlus", "ZoomPlus" },
				{ "ECmd.ZoomExtents", "ZoomExtents" },
				{ "ECmd.ZoomMinus", "ZoomMinus" },

				{ "ECmd.PanLeft", "PanLeft" },
				{ "ECmd.PanRight", "PanRight" },
				{ "ECmd.PanUp", "PanUp" },
				{ "ECmd.PanDown", "PanDown" },

				{ "ECmd.Plus", "Plus" },
				{ "ECmd.Minus", "Minus" },

				{ "ECmd.AddPage", "add" },
				{ "ECmd.ClonePage", "clone" },
				{ "ECmd.WriteFields", "apply" },
				{ "ECmd.ImportCoordinates", "apply" },
				{ "ECmd.WorkOffset", "rename" },
				{ "ECmd.DeletePage", "delete" },

				{ "ECmd.TargetPosition", "TargetPoint" },
				{ "ECmd.SpeedOverride", "SpeedOverride" },
				{ "ECmd.BlockSearch", "BlockSearch" },
				{ "ECmd.Skip", "Skip" },
				{ "ECmd.Save", "Done" },

				{ "ECmd.GoTo", "GoTo" },
				{ "ECmd.Next", "Next" },
				{ "ECmd.Previous", "Prev" },

				{ "ECmd.Create", "add" },
				{ "ECmd.AddCycle", "AddCycle" },

				{ "ECmd.Diagnostics", "settings" },
				{ "ECmd.Homing", "home" },
				{ "ECmd.SelectionMode", "layout" },

				{ "ECmd.MoveInsertLeft", "moveleft" },
				{ "ECmd.MoveInsertRight", "moveright" },
				{ "ECmd.MoveInsertUp", "moveup" },
				{ "ECmd.MoveInsertDown", "movedown" },
				{ "ECmd.ToggleTraverse", "traverse" },

				{ "ECmd.AddMicroJoint", "AddWireJoint" },
				{ "ECmd.DeleteSliceLine", "DeleteSkeleton" },
				{ "ECmd.AddRemnantCut", "AddRemnantCut" },
				{ "ECmd.DeleteRemnantCut", "DeleteRemnantCut" },
				{ "ECmd.ReduceMicroJoint", "ReduceWireJoint" },
				{ "ECmd.EnsureMicroJoint", "EnsureWireJoint" },
				{ "ECmd.CreateScrapCut", "CreateScrapCut" },
				{ "ECmd.DeleteScrapCut", "DeleteScrapCut" },
				{ "ECmd.ContourSettings", "gear" },
				{ "ECmd.PartStepSize", "PartStepSize" },

				{ "ECmd.Rotate90CW", "rotate90cw" },
				{ "ECmd.Rotate90CCW", "rotate90ccw" },
				{ "ECmd.RotateCW", "rotatecw" },
				{ "ECmd.RotateCCW", "rotateccw" },
				{ "ECmd.PartSettings", "gear" },
				{ "ECmd.SkeletonCutSettings", "gear" },

				{ "ECmd.MoveSliceLine", "Move" },
				{ "ECmd.Toggle", "selectall" },
				{ "ECmd.RetraceReverse", "RetraceBack" },
				{ "ECmd.ImportPosition", "ImportPosition" },
				{ "ECmd.MoveApproach", "moveapproach" },
				{ "ECmd.LaserPageSettings", "gear" },
				{ "ECmd.MoveLeft", "moveleft" },
				{ "ECmd.MoveRight", "moveright" },
				{ "ECmd.MoveUp", "moveup" },
				{ "ECmd.MoveDown", "movedown" },

				{ "ECmd.MoveInsert", "Move" },
				{ "ECmd.RotateInsert", "RotateCW" },
				{ "ECmd.MicroJoint", "wirejoint" },
				{ "ECmd.ScrapCut", "scrapcut" },
				{ "ECmd.Info", "details" },
				{ "ECmd.HighlightMicroJoint", "HighlightWireJoint" },

				{ "ECmd.JogSettings", "gear" },
				{ "ECmd.Download", "apply" },
				{ "ECmd.ImportDXF", "import" },
				{ "ECmd.CreateJob", "add" },
				{ "ECmd.UseExternalKeys", "ExternalKeys" },
				{ "ECmd.BlockInput", "rename" },
				{ "ECmd.ReCompute", "gear" },
				{ "ECmd.SaveLayouts", "Done" },
				{ "ECmd.RemnantSettings", "gear" },
				{ "ECmd.SysPrograms", "subprograms" },
				{ "ECmd.AlarmOverride", "alarm" },

				{ "ECmd.RetraceForward", "retracefwd" },
				{ "ECmd.BlockStopOn", "blockstop" },
				{ "ECmd.ProgramControlKeys", "prgctrl" },
				{ "ECmd.StopAfterPierce", "lasersafe" },
				{ "ECmd.PierceEnd", "pierceend" },
				{ "ECmd.More", "more" },
				{ "ECmd.EmissionOn", "laser" },
				{ "ECmd.MarkingOn", "marking" },
				{ "ECmd.EvaporatingOn", "evaporate" },
				{ "ECmd.AdjustOverride", "SpeedOverride" },
				{ "ECmd.RestoreDefaults", "rotateccw" },
				{ "ECmd.SaveAsDefaults", "importposition" },
				{ "ECmd.IncreaseGasPressure", "IncreaseGasPressure" },
				{ "ECmd.DecreaseGasPressure", "DecreaseGasPressure" },
				{ "ECmd.BoundaryCheck", "BoundaryCheck" },
				{ "ECmd.Copy", "clone" },
				{ "ECmd.Paste", "ImportPosition" },
				{ "ECmd.RestoreAngle", "RestoreAngle" },
				{ "ECmd.Time", "time" },
				{ "ECmd.Power", "power" },
				{ "ECmd.Down", "down" },
				{ "ECmd.TestPFields", "marking" },
				{ "ECmd.Help", "help" },
				{ "ECmd.DisplayDefaults", "DisplayDefaults" },
				{ "ECmd.LaserDB", "database2" },
				{ "ECmd.AddPart", "add" },
				{ "ECmd.UpdateDB", "update" },
				{ "ECmd.DFCOn", "DFCOn" },
				{ "ECmd.ProductionPlan", "ProductionPlan" },
				{ "ECmd.AddPlan", "AddPlan" },
				{ "ECmd.SequenceUp", "SequenceUp" },
				{ "ECmd.SequenceDown", "SequenceDown" },
				{ "ECmd.StopOnSheet", "Stop" },
				{ "ECmd.SaveParams", "save" }
			};
			LangUtils.Tables = [
				"CAMLib", "Create", "CUILib", "Edit", "Error", "HMI_Error", "Home", "LaserDB", "NC_Error",
				"Error_PLC", "Hints_PLC", "Run", "Settings"];

			// The wad is opened as a zip archive and extracted fresh into VulcanWad, after any
			// previous copy has been deleted.
			using var za = new ZipArchive(File.OpenRead("Vulcan.wad"));
			var dir = Path.Combine(ProgramDataPath, "VulcanWad");
			if (Directory.Exists(dir))
				Directory.Delete(dir, true);

			za.ExtractToDirectory(dir);

			string comm = "\\comm\\";
			var path = dir + "\\Res" + comm;

			// Each file under Res\comm is copied into the program data folder under the same
			// relative path, for example ...\Res\comm\sub\a.txt to ProgramDataPath\sub\a.txt. The
			// copy happens only when the target is missing, so existing copies are kept.
			foreach (string f in Directory.GetFiles(path, "*.*", SearchOption.AllDirectories))
			{
				// The search for "\comm\" uses the lower-case path, so any casing matches, while
				// the substring keeps the original casing.
				var relativeName = f.Substring(f.ToLower().IndexOf(comm) + comm.Length);
				var dstName = Path.Combine(ProgramDataPath, relativeName);
				if (!File.Exists(dstName))
				{
					var folderName = Path.GetDirectoryName(dstName);
					if (!Directory.Exists(folderName))
						Directory.CreateDirectory(folderName);

					File.Copy(f, dstName);
				}
			}

			// The LTT metadata must be read before the extraction folder is deleted on the next
			// line.
			CAMLib.Lib.LTTMetaData = File.ReadAllLines(dir + "\\Res\\LTTMetadata.txt");
			Directory.Delete(dir, true);

			string[] langs = ["EN", "CN", "ES", "KO", "BR"];
			string[] txtFiles = ["PLC_Error.txt", "PLC_Hints.txt", "PLCKeys.txt"];

			// The three PLC text files are deleted from every language folder on each start.
			foreach (var lang in langs)
			{
				foreach (var txt in txtFiles)
				{
					var fileName = Path.Combine(PLCTextPath, lang, txt);
					if (File.Exists(fileName))
						File.Delete(fileName);
				}
			}
		}

		void							OnConfigureOptionChanged(object sender, RoutedEventArgs e)
		{
			LargeButtonStack list = sender as LargeButtonStack;
			// Whether the Trumpf database is used comes from the global flag. The current
			// program's laser page info overrides it when a program with NC code is loaded.
			bool iTrumpf = CAMLib.Lib.IsTrumpfLTTDB;
			if (mCurrentProgram != null && mCurrentProgram.NCCode != null)
				iTrumpf = mCurrentProgram.NCCode.LaserPageInfo.Item3;

			switch (list.Option)
			{
				case 0:
					// The non-Trumpf view needs both the laser and the DCA config files. The
					// Trumpf view needs loaded LTT data and opens only when the LTT and ramp-cycle
					// lists are both non-empty. Either view syncs the program source config when
					// it unloads.
					if (!iTrumpf)
					{
						if (!File.Exists(mLaserDB) || !File.Exists(mDCA))
						{
							PromptBox.Alert("Laser database file not found");
							break;
						}

						var wnd = new LaserDBView(mLaserDB, mDCA) { Owner = this };
						wnd.Unloaded += (a, b) => CUILib.Settings.PgmSrc.SyncConfig();
						wnd.Show();
					}
					else
					{
						if (Settings.LaserDBData == null)
						{
							PromptBox.Alert("Laser database file not found");
							break;
						}
						var wnd = new TrumpfLaserDBView() { Owner = this };
						wnd.Unloaded += (a, b) => CUILib.Settings.PgmSrc.SyncConfig();
						if (Settings.LaserDBData.LTTDatum.Count > 0 && Settings.LaserDBData.RampCycleDatum.Count > 0)
						{
							wnd.Show();
						}
					}
					break;
				case 1:
					var wnd1 = new WorkOffsetsDialog() { Owner = this };
					wnd1.Show();
					break;
				case 2:
					// The simulated machine opens settings directly. A real machine asks for the
					// user level once; after a successful login, sLoggedIn skips the login for the
					// rest of the session.
					bool isSimMachine = Settings.Machine is SimMachine;
					if (!isSimMachine)
					{
						if (sUserLevel == null || !sLoggedIn)
						{
							sUserLevel = new UserLevel() { Owner = CUILib.Settings.WindowOwner };
							var mask = new Mask();
							mask.Show();
							sLoggedIn = sUserLevel.ShowDialog() == true;
							Activate();
							mask.Close();
							if (sLoggedIn)
								CAMLib.Lib.UserRole = sUserLevel.UserRole;
						}
					}

					if (isSimMachine || sLoggedIn)
					{
						var macSettings = new EditMachineSettings() { Owner = this };
						macSettings.LangChanged += OnLangChanged;
						macSettings.Closed += (s, r) =>
						{
							macSettings.LangChanged -= OnLangChanged;
							Activate();
							// A restart is needed when the head type, the laser type, the LPC1
							// axis's maximum laser power or the machine id differs from the
							// running configuration. The first argument of Restart is true only
							// for a head or laser type change.
							bool iProducerChanged = Settings.HeadType != MLib.PLCOptions.LaserCutHeadType;
							bool iLaserCutChanged = Settings.LaserType != MLib.PLCOptions.LaserType;
							bool iLaserOutput = false;
							AxisSettings axis = MLib.AxisSettings.FirstOrDefault(x => x.AxisName == "LPC1");
							if (axis != null)
							{
								iLaserOutput = Settings.LaserPower != axis.MaxLaserPower;
							}
							var sysSettings = Settings.GeneralSettings.Display;
							var screenSize = Settings.ScreenSize;
							double screenWidth = sysSettings.Width;
							double screenHeight = sysSettings.Height;
							bool restart = false;

							if ((Settings.GeneralSettings.MachineSettings.MachineId != Settings.CutMac.Id || iLaserCutChanged || iProducerChanged || iLaserOutput))
							{
								restart = true;
							}

							// A change to the display size or theme also restarts the program,
							// after the new screen size has been stored in Settings.
							if (!screenWidth.EQ(screenSize.Width) || !screenHeight.EQ(screenSize.Height) || sysSettings.ThemeType != Settings.ThemeType)
							{
								Settings.ScreenSize = new Size(screenWidth, screenHeight);
								restart = true;
							}

							if (restart)
								Settings.Restart(iProducerChanged || iLaserCutChanged, true);
						};

						// Settings that could not be loaded give an alert instead. The message
						// depends on whether Settings.curl is missing or present.
						if (macSettings.HasContent)
						{
							macSettings.Show();
						}
						else if (!File.Exists(Path.Combine(ProgramDataPath, "Settings.curl")))
						{
							PromptBox.Alert("Settings.curl file not found", this);
						}
						else
						{
							PromptBox.Alert(EMsg.MachineSettingsDownloadErr.X(), this);
						}
					}
					break;
			}
		}

		void OnLangChanged(CUILib.ELangCode lang)
		{
			// A language change rebuilds the mode texts. PraxisLink still leaves out Create.
			var allModes = typeof(EMasterMode).X();
			mModes = CUILib.Settings.IsPraxisLinkActive ? allModes.Where(x => x != EMasterMode.Create.X()).ToArray() : allModes;
			var mainPanel = mMainPanel.Children.OfType<DockPanel>().FirstOrDefault();
			if (mainPanel != null)
			{
				var modeSelector = mainPanel.Children.OfType<ModeSelector>().FirstOrDefault();
				if (modeSelector != null)
				{
					// remove and insert to force a modeselector update
					int index = mainPanel.Children.IndexOf(modeSelector);

					mainPanel.Children.RemoveAt(index);
					modeSelector.Modes = mModes;
					
					mainPanel.Children.Insert(index, modeSelector);

					// When a connector is on screen, it is replaced and the configure stack is
					// rebuilt with new texts. Positions are recomputed the same way as in Init and
					// in Configure mode.
					var connector = mCorePanel.Children.OfType<Connector>().FirstOrDefault();
					if (connector != null)
					{
						mCorePanel.Children.Remove(connector);
						connector = new Connector() { Margin = new Thickness(3, 0, 0, 0) };
						mCorePanel.Children.Add(connector);

						mMainPanel.Children.Remove(mConfigureSettings);
						AddConfigSettings();
						mProglistLeft = 84 + mModeSelector.Width;
						mPLCHintMsgPane.Margin = new Thickness(mProglistLeft, 8, 8, 8);
						mStatus.Margin = new Thickness(0, 0, Width - mProglistLeft + 40, ProgListBotMargin);
						mConfigureSettings.Left = mModeSelector.Width + LargeButtonLeftMargin + mModeSelector.Left;
						mMainPanel.Children.Add(mConfigureSettings);
						mConfigureSettings.Regenerate();
						UpdateConnectorPts(connector, mConfigureSettings);
					}
				}
			}
		}

		void							OnCurrentProgramModeChanged(int x)
		{
			// The run page asks for a toolbar action. The current layout is checked in first.
			Settings.Checkin(mCurrentLyt);
			var ext = Path.GetExtension(mProgList.SelectedFile);
			// When the machine uses DIN code and a layout is selected, the selection moves to its
			// generated DIN and mLyt is cleared, so the action works on that DIN.
			if (Settings.CutMac.NCExtension == "DIN" && ext.ToLower() == ".fxlyt")
			{
				var din = Path.Combine(ProgramsPath, "DINs", Path.GetFileNameWithoutExtension(mProgList.SelectedFile) + ".din");
				if (File.Exists(din))
				{
					mProgList.FolderView.SelectedFile = din;
					mLyt = "";
				}
			}

			// Under PraxisLink the index is lowered by one because OnProgListToolBarClicked raises
			// it again. For example, x = 3 becomes 2 here and 3 inside.
			OnProgListToolBarClicked(CUILib.Settings.IsPraxisLinkActive ? x - 1 : x);
		}

		void							OnDiagnosticsBtnClick(object sender, RoutedEventArgs e)
		{
			// The diagnostics window is created once, 545 pixels in from the right edge. It hides
			// when it loses focus, so every click shows the same instance.
			if (mDiagnosticsWnd == null)
			{
				mDiagnosticsWnd = new DiagnosticsWnd();
				mDiagnosticsWnd.Left = Settings.ScreenSize.Width - 545;
				mDiagnosticsWnd.Top = 45;
				mDiagnosticsWnd.Deactivated += (s, t) => { mDiagnosticsWnd.Hide(); };
			}

			mDiagnosticsWnd.Topmost = true;
			mDiagnosticsWnd.Show();
		}

		void							OnNCException(string s)
		{
			if (!mNCExceptions.Contains(s))
			{
				mNCExceptions.Add(s);
				ShowError(s, 5);
			}
		}

		void							OnDXFListToolBarClicked(int id)
		{
			switch (id)
			{
				case 0: // Create
					var folderView = mDXFList.FolderView;
					// Job creation needs at least one selected part. JobSettings opens over a
					// mask, and closing the mask unhooks its handler and drops the instance.
					if (string.IsNullOrWhiteSpace(folderView.SelectedFile) && folderView.SelectedFiles.Count() == 0)
					{
						PromptBox.Alert(EMsg.NoPartsSelected.X(), iWarn: BoxType.Error);
						break;
					}

					mJobSettings = new JobSettings(folderView.SelectedFiles.ToList());
					mJobSettings.ModeChanged += OnJobSettingsModeChanged;
					var mask = new Mask();
					mask.Closing += (s, t) => { mJobSettings.ModeChanged -= OnJobSettingsModeChanged; mJobSettings = null; };
					mask.Show();
					mJobSettings.Owner = mask;
					// A confirmed dialog switches the selector to index 2 and marks create as
					// active in the program list.
					if (mJobSettings.ShowDialog() == true)
					{
						mModeSelector.Selection = 2;
						mProgList.FolderView.IsCreateActive = true;
					}
					Activate();
					mask.Close();
					break;
				case 1: // Import
					var (folder, lay) = mDXFList.FolderView.DoImport();
					/*
					 * In the event that the user hasn't selected an import folder,
					 * "" is returned, in which case we don't need to regenerate the scroll buttons
					 */
					if (!string.IsNullOrEmpty(folder))
					{
						CUILib.Settings.ImportFolder = folder;
						mDXFList.UpdateScrollBtns();
					}
					break;
			}
		}

		void							OnGetOffsetFile(string s)
		{
			var mac = Settings.Machine;
			// Offset files are fetched only from a real machine; the simulated one ignores the
			// request.
			if (mac is SimMachine)
				return;

			mac.GetWSKFile(s);
		}

		void							OnJobSettingsModeChanged(int s, Layout t)
		{
			// The layout from JobSettings is saved as ProgramsPath\<Name>.fxlyt, for example Job1
			// as Job1.fxlyt. It is remembered as the created layout and selected, and then toolbar
			// action s runs on it.
			if (t == null)
				return;

			var loc = Path.Combine(ProgramsPath, Path.ChangeExtension(t.Name, ".fxlyt"));
			t.Filename = loc;
			t.Save();
			miCreateLyt = true;
			mCreateLyt = t;
			mProgList.FolderView.SelectedFile = loc;
			OnProgListToolBarClicked(s);
		}

		void							OnMachineError(string s, int t)
		{
			// On the UI thread, a running jog is stopped and a real machine gets two DPR bytes
			// cleared. The error itself goes through ShowError.
			Dispatcher.BeginInvoke(() =>
			{
				var mac = Settings.Machine;
				if (mac.IsInJogMode)
					mAxisJogPanel.StopJog();

				if (!(mac is SimMachine))
				{				
					mac.SetDprByte(0xE30, 0x0);
					mac.SetDprByte(0xE13, 0x0);
				}
			});

			ShowError(s, t);
		}

		void							OnPLCVersionError(string s)
		{
			Dispatcher.BeginInvoke(() =>
			{
				PromptBox.Alert(s, this, false, BoxType.Error);

				// A PLC version error shows an alert and then the PLC load dialog. When that
				// returns true, the simulated machine takes over and the handlers are hooked to
				// it.
				if (LoadPLCDlg.Init())
				{
					SetToDemoMachine();
					AttachMacEvents();
				}
			});
		}

		void							StartTraceGatherer()
		{
			// The trace gatherer starts only when the experimental flag is set and its executable
			// is present.
			if (Experimental.IsTraceGathererActive)
			{
				var fileName = ResUtils.GetLocalFile("TraceGatherer/TraceGatherer.exe");
				if (!string.IsNullOrWhiteSpace(fileName) && File.Exists(fileName))
				{
					var psi = new ProcessStartInfo(fileName)
					{
						UseShellExecute = false,
						Verb = "runas"
					};

					Process.Start(psi);
				}
			}
		}

		void							DeselectAllPPs()
		{
			// Clears the selection on every plan and on every entry of every plan.
			foreach (var plan in UILib.ProductionPlans)
			{
				if (plan.IsSelected)
					plan.IsSelected = false;

				plan.Info.ForEach(x => x.IsSelected = false);
			}
		}

		void							DownloadKOR()
		{
			// The download runs only when OnMachineInitCompleted has armed it. The flag is cleared
			// on the UI thread just before the download starts.
			if (!miDownloadKOR)
				return;

			Dispatcher.BeginInvoke(() =>
			{				
				miDownloadKOR = false;
				Settings.DownloadKORToNC();
			});
		}

		void							UpdateQuantity()
		{
			// Counts one finished sheet. The active plan is read before the queued call; the plan
			// with that program name is then searched for the machine's loaded program.
			var activePlan = UILib.ProductionPlans.FirstOrDefault(x => x.State == ProductionPlan.EState.Active);
			var machine = Settings.Machine;
			Dispatcher.BeginInvoke(() =>
			{
				DeselectAllPPs();
				if (activePlan == null)
				{
					PromptBox.Alert(EMsg.NoActivePP.X(), iWarn: BoxType.Error);
					return;
				}

				var first = UILib.ProductionPlans.First(x => x.Program == activePlan.Program);
				string prog = machine.GetLoadedProgram(false);
				string name = Path.GetFileNameWithoutExtension(prog);

				int index = first.Info.IndexOf(x => x.Program == name);
				if (index == -1)
					return;

				var info = first.Info[index];
				// Actual is raised by one, the entry is marked Completed or Pending, and every
				// plan is saved to the production plan file at once.
				info.Actual++;

				bool completed = info.Actual == info.Target;

				info.State = completed ? ProductionPlanInfo.EState.Completed : ProductionPlanInfo.EState.Pending;
				Sys.SaveCurl(UILib.ProductionPlans, ProductionPlanCurlPath);

				if (completed)
				{
					// When the completed entry is the last one, end-of-plan status 2 is sent and
					// nothing more is loaded.
					if (index == first.Info.Count - 1)
					{
						var posFirst = machine.SendPLCMsg(QUAROFEN.ESB0.RawDataTransfer, 0xED, 0xFE, 0x0, 1, new byte[] { 0x02 });
						Console.ForegroundColor = ConsoleColor.Yellow;
						Console.WriteLine($"Message to PLC: 237, 254, 2: {posFirst}");
						Console.ResetColor();

						return;
					}

					// The loop moves past later entries that are already at target. Reaching the
					// end sends status 2. For example, with A at 5/5 (just done), B at 2/2 and C
					// at 0/3, C becomes current.
					do
					{
						index++;
						if (index == first.Info.Count)
						{
							var pos = machine.SendPLCMsg(QUAROFEN.ESB0.RawDataTransfer, 0xED, 0xFE, 0x0, 1, new byte[] { 0x02 });
							Console.ForegroundColor = ConsoleColor.Yellow;
							Console.WriteLine($"Message to PLC: 237, 254, 2: {pos}");
							Console.ResetColor();

							return;
						}

						info = first.Info[index];

					} while (info.Actual == info.Target);

					UILib.PlanInfo = info;
				}

				info.IsSelected = true;

				if (info.Program != name)
					machine.LoadProgram(Path.Combine(DINsPath, info.Program + ".din"), true);

				// As in OnSendPgmStatus, the second job is the next entry when one more sheet
				// finishes this one, and the same entry otherwise. This message uses 0xFE where
				// that one uses 0xFF.
				ProductionPlanInfo next = null;
				if (info.Actual + 1 >= info.Target)
				{
					if (index + 1 < first.Info.Count)
						next = first.Info[index + 1];
					else next = null;
				}
				else
				{
					next = info;
				}
			
				var res = machine.SendPLCMsg(QUAROFEN.ESB0.RawDataTransfer, 0xED, 0xFE, 0x0, 169, ConstructSheetLoadInfo(info, next, activePlan.SheetInfo));
				
				Console.ForegroundColor = ConsoleColor.Yellow;
				Console.WriteLine($"Message to PLC: 237, 254, 1: {res}");
				Console.ResetColor();
			});
		}

		void							OnMachineInitCompleted(object sender, EventArgs e)
		{
			var mac = Settings.Machine;
			bool isRealMachine = !(mac is SimMachine);
			// External jog keys and override are used only on a real machine whose PLC options
			// have a non-zero bit for them.
			Settings.UseExternalKeys = (uint) MLib.PLCOptions.JogKeys != 0 && isRealMachine;
			Settings.UseExternalOverride = (uint) MLib.PLCOptions.OverrideKeys != 0 && isRealMachine;
			mAxisJogPanel.UpdateUI();
			ShowMiniPlayer();
			mMask.Close();
			Activate();

			// CNC errors collected during initialisation are shown once here, skipping class 0 and
			// empty texts, and the list is then cleared.
			foreach (var tuple in CNCErrMsgs)
			{
				if (tuple.Item1 != 0)
				{
					var msg = tuple.Item2;
					if (msg.Length > 0)
						ShowError(msg, tuple.Item1);
				}
			}
			CNCErrMsgs.Clear();

			mac.Progress -= OnMachineProgress;
			// The KOR download is armed only if the resources were not already downloaded and axis
			// KOR download is set.
			if (mac.IsResourcesAlreadyDownloaded)
				return;

			if (!IsAxisKORDownload)
				return;

			miDownloadKOR = true;
		}

		void							OnMachineLaserPageChanged(string a, float b, string c, string d, string e, string f)
		{
			// Send null Selection, indicating the selection couldn't be found
			// Can happen when DB isn't available or match not found (ex: Multiple matches found)
			if (Settings.LaserBook == null)
			{
				// BitConverter.GetBytes(-1) gives the four bytes of the int -1, and that block is
				// the "no selection" reply.
				byte[] empty = BitConverter.GetBytes(-1);
				Settings.Machine.SendPLCMsg(QUAROFEN.ESB0.RawDataTransfer, 0xFA, 0x80, 0x0, (byte) empty.Length, empty);
				return;
			}

			LaserTableConfigurator.LaserDBPage page = null;
			// Gas type, treatment and film are parsed ignoring case. The page is looked up only if
			// all three parse. The material and nozzle match ignoring case, and the thickness uses
			// EQ.
			if (Enum.TryParse(c, true, out LaserTableConfigurator.EGasTypes gasType) &&
				Enum.TryParse(d, true, out LaserTableConfigurator.ETreatment treatment) &&
				Enum.TryParse(e, true, out LaserTableConfigurator.EFilm film))
			{
				page = Settings.LaserBook.Pages.FirstOrDefault(s => s.Material.ToLower() == a.ToLower()
				&& s.Thickness.EQ(b) && s.GasType == gasType && s.SurfaceTreatment == treatment
				&& s.Film == film && s.NozzleDiameter.ToLower() == f.ToLower());
			}

			// WritePfields also gets a null page when no match is found. Invoke waits until the UI
			// thread has run it.
			Dispatcher.Invoke(() => Extensions.WritePfields(page, null, false, false));
		}

		void							OnMachinePLCMsgNotHandled(string s)
		{
			Dispatcher.BeginInvoke(() =>
			{
				PromptBox.Alert(s);
			});
		}

		void							OnMachinePLCReqQuery(string s, string actualNozzle, string requiredNozzle)
		{
			Dispatcher.BeginInvoke(() =>
			{
				// When the actual nozzle is known, the nozzle comparison is added to the question.
				if (!string.IsNullOrWhiteSpace(actualNozzle))
					s += $"\n{EMsg.NozzleInfo.X(actualNozzle, requiredNozzle)}";

				bool bReply = PromptBox.AskYesNo(s);

				// Yes sends 1 and no sends 2 as the first data byte. After a yes, the UI thread
				// pauses 300 ms before the run page resumes the program.
				byte result = bReply ? (byte) 1 : (byte) 2;

				Settings.Machine.SendPLCMsg(QUAROFEN.ESB0.RawDataTransfer, 0xFB, 0x81, 0x0, 4, new byte[] { result, 0, 0, 0, 0 });
				if (bReply)
				{
					Thread.Sleep(300);
					mCurrentProgram?.AutoResumeProgram(true);
				}
			});
		}

		void							OnMachineProgress(string s, int progress, bool iPLCConnected)
		{
			const string iterativeMsg = ".";
			// haveIterated is true when the controller text already shows the wait message, so
			// later .app reports add dots instead of resetting it.
			bool haveIterated = !string.IsNullOrWhiteSpace(mMacProgWnd.ControllerProgress) &&
							mMacProgWnd.ControllerProgress == EMsg.WaitForController.X();
			// While the PLC is not connected, each controller report adds a dot. Past 40
			// characters, all trailing dots are trimmed first and one is added, so the text cycles
			// instead of growing.
			if (s == "Controller Progress" && iPLCConnected == false)
			{
				if (mMacProgWnd.ControllerProgress.Length > 40)
					mMacProgWnd.ControllerProgress = mMacProgWnd.ControllerProgress.TrimEnd(iterativeMsg[0]);

				mMacProgWnd.ControllerProgress += iterativeMsg;
			}
			else if (iPLCConnected == true)
			{
				mMacProgWnd.ControllerProgress = EMsg.ControllerReady.X();
			}
			else if (s.EndsWith(".rsc", StringComparison.InvariantCultureIgnoreCase))
			{
				mMacProgWnd.CfgFileProgress = "100";
				mMacProgWnd.ResFileProgress = progress.ToString();
			}
			else if (s.EndsWith(".app", StringComparison.InvariantCultureIgnoreCase))
			{
				mMacProgWnd.PrgFileProgress = progress.ToString();
				if (progress == 100 && !(iPLCConnected))
				{
					if (haveIterated)
						mMacProgWnd.ControllerProgress += iterativeMsg;
					else
						mMacProgWnd.ControllerProgress = EMsg.WaitForController.X();
				}
			}

			// The .mk and .zyk checks are separate from the chain above, so they apply whatever
			// branch ran before.
			if (s.EndsWith(".mk", StringComparison.InvariantCultureIgnoreCase))
			{
				mMacProgWnd.MKFileProgress = progress.ToString();
			}
			else if (s.EndsWith(".zyk", StringComparison.InvariantCultureIgnoreCase))
			{
				mMacProgWnd.ZykFileProgress = progress.ToString();
				Log.Info(Log.EModule.MachineComm, "Sub-program download progress: " + progress.ToString());
			}
		}

		void							OnModeChanged(int selectedMode)
		{
			// The change stops here when AllowModeChange refuses it. A selection of -1 is how
			// callers force run mode to reload: they set -1 and then Run again.
			if (!AllowModeChange())
				return;

			ShowMiniPlayer();

			if (selectedMode == -1)
				return;

			// Finds the enum value whose localized name "EMasterMode.<name>" equals the selected
			// text. mMode stays unchanged if nothing matches.
			foreach (string eNames in Enum.GetNames(typeof(EMasterMode)))
			{
				if ($"EMasterMode.{eNames}".X() == mModes[selectedMode])
				{
					mMode = (EMasterMode) Enum.Parse(typeof(EMasterMode), eNames);
					break;
				}
			}

			CAMLib.IMachine mac = Settings.Machine;
			bool isRunMode = mMode == EMasterMode.Run;
			bool isPgmRunning = mac.IsProgramRunning;

			// Outside Run, the Lux panel is hidden and the production plan selection is cleared.
			if (!isRunMode)
			{
				Settings.HideLuxPanel();
				DeselectAllPPs();
			}

			if (isRunMode && !isPgmRunning)
				Toast.Show(EMsg.LoadingPgmInProgress.X());

			mPLCStaticMsgs.Visibility = isRunMode || mMode == EMasterMode.Setup || mMode == EMasterMode.Controls ? Visibility.Visible : Visibility.Hidden;
			mStatus.Visibility = (mMode == EMasterMode.Programs || mMode == EMasterMode.Create) ? Visibility.Visible : Visibility.Hidden;

			NCCodeFile nc = null;

			// Both toolbar handlers are removed before the new mode adds its own, so no handler is
			// ever attached twice. RestoreHomePage clears the panels and shows the logo only in
			// Setup.
			mDXFList.VerticalToolBarClicked -= OnDXFListToolBarClicked;
			mProgList.VerticalToolBarClicked -= OnProgListToolBarClicked;
			mDXFList.FolderView.AllowMultipleSelection = false;
			mDXFList.ResetStatus();
			mDXFList.FilesMode = false;
			mProgList.FilesMode = false;
			RestoreHomePage(mMode == EMasterMode.Setup);
			mLyt = "";

			switch (mMode)
			{
				case EMasterMode.Setup:
					mac.SetOperationMode(MLib.OperationMode.Setup);
					Console.WriteLine("Main mode: Setup");
					Console.WriteLine("Sub mode");
					// Each mode sets the controller's operation mode. DPR byte 0xE80 is written
					// only when no program is running.
					if (!isPgmRunning)
						mac.SetDprByte(0xE80, 0x0);

					mAxisJogPanel.UpdateUI();
					UpdateUI();
					break;
				case EMasterMode.Create:
					SetImgFolder();
					CUILib.Settings.ImportFolder = DXFProgramsPath;
					CUILib.Settings.ProgramFolder = mDXFList.PrgFolder;
					CUILib.Settings.FileExtension = ["*.dxf"];
					mDXFList.VerticalBarCmds = [ECmd.CreateJob.ToS(), ECmd.Import.ToS(), .. Enumerable.Repeat(ECmd._unused_.ToS(), 7)];

					mDXFList.FolderView.AllowMultipleSelection = true;
					mDXFList.VerticalToolBarClicked += OnDXFListToolBarClicked;
					UpdateUI();
					break;
				case EMasterMode.Programs:
					mac.SetOperationMode(0x4);
					CUILib.Settings.ImportFolder = ProgramsPath;
					CUILib.Settings.FileExtension = CUILib.Settings.IsPraxisLinkActive ? ["*.fxlyt"] : ["*.din", "*.zyk", "*.fxlyt", "*.lst"];
					CUILib.Settings.ProgramFolder = mProgList.PrgFolder;
					Console.WriteLine("Main mode: Programs");
					Console.WriteLine("Sub mode");

					if (!isPgmRunning)
						mac.SetDprByte(0xE80, 0x10);

					SetImgFolder();

					if (CUILib.Settings.IsPraxisLinkActive)
						mProgList.VerticalBarCmds = [ECmd.Edit.ToS(), ECmd.Simulate.ToS(), ECmd.Run.ToS(), .. Enumerable.Repeat(ECmd._unused_.ToS(), 7)];
					else
						mProgList.VerticalBarCmds = [ECmd.Create.ToS(), ECmd.Import.ToS(), ECmd.Edit.ToS(), ECmd.Simulate.ToS(), ECmd.Run.ToS(), .. Enumerable.Repeat(ECmd._unused_.ToS(), 4)];

					mProgList.VerticalToolBarClicked += OnProgListToolBarClicked;
					UpdateUI();
					break;
				case EMasterMode.Controls:
					mac.SetOperationMode(MLib.OperationMode.Setup);
					if (!isPgmRunning)
						mac.SetDprByte(0xE80, 0x0);

					var controlsPage = new ControlsPage() { Margin = new Thickness(ProgListLeftMargin, 13, 0, 0) };
					UpdateUI();
					mMainPanel.Children.Add(controlsPage);
					break;
				case EMasterMode.Run:
					mac.SetOperationMode(MLib.OperationMode.Automatic);
					Console.WriteLine("Main mode: Automatic");
					Console.WriteLine("Sub mode");
					if (!isPgmRunning)
						mac.SetDprByte(0xE80, 0x0);

					// With no program running, a new RunPage is built from the selection. Under
					// PraxisLink it gets no NC code unless miLoad is set. If none exists, it falls
					// back to the program already loaded on the machine.
					if (!isPgmRunning)
					{
						nc = GetCurrentNC();
						Toast.Kill();
						mCurrentProgram = new RunPage(miLoad ? nc : CUILib.Settings.IsPraxisLinkActive ? null : nc, mLyt, mCurrentLyt) { Margin = new Thickness(ProgListLeftMargin, 13, 0, 0) };
						mac.IsBlockSearchActive = false;
						if (nc != null)
							mPgmFile = nc.FilePath;
					}

					if (mCurrentProgram == null)
					{
						string name = mac.GetLoadedProgram(false);
						nc = NCCodeFile.LoadNCCodeFile(name);
						mCurrentProgram = new RunPage(nc, "", null) { Margin = new Thickness(ProgListLeftMargin, 13, 0, 0) };
					}

					// Unhandled codes are asked about unless the Run toolbar action already did
					// so. A refusal drops the run page and goes back to Programs.
					if (!miUnhandledCodes && nc != null && nc.UnHandledCodes.Count > 0 && !PromptBox.AskYesNo(EMsg.UnhandledCodes.X(string.Join(", ", nc.UnHandledCodes)), false))
					{
						mCurrentProgram = null;
						mModeSelector.Selection = mModes.IndexOf(EMasterMode.Programs.X());
						break;
					}

					miUnhandledCodes = false;
					UpdateUI();
					mMainPanel.Children.Add(mCurrentProgram);
					mCurrentProgram.Init(miLoad);
					// The run page's ModeChanged is hooked when it loads and unhooked when it
					// unloads, so only a page on screen forwards actions.
					mCurrentProgram.Unloaded += (s, t) =>
					{
						mCurrentProgram.ModeChanged -= OnCurrentProgramModeChanged;
					};

					mCurrentProgram.Loaded += (s, t) =>
					{
						if (nc == null && miMachineMismatch == true)
							PromptBox.Alert(EMsg.MachineMismatchError.X(), iWarn: BoxType.Error);

						mCurrentProgram.ModeChanged += OnCurrentProgramModeChanged;
					};

					// The database page id comes from the laser page, or from the LTT data when
					// there is no laser page.
					if (mCurrentProgram.LaserPage != null)
						CAMLib.Lib.DBPageId = mCurrentProgram.LaserPage.Id;
					else if (mCurrentProgram.LTTData != null)
						CAMLib.Lib.DBPageId = mCurrentProgram.LTTData.General.LDMId;

					miLoad = false;
					break;
				case EMasterMode.Configure:
					mCorePanel.Children.Remove(mPLCHintMsgPane);
					mac.SetOperationMode(128);
					Console.WriteLine("Main mode: Diagnostics");
					Console.WriteLine("Sub mode");
					if (!isPgmRunning)
						mac.SetDprByte(0xE80, 0x0);

					// Configure mode draws a connector from the selector to the large-button stack
					// placed right of it.
					var connector = new Connector() { Margin = new Thickness(3, 0, 0, 0) };
					mCorePanel.Children.Add(connector);

					mConfigureSettings.Left = mModeSelector.Width + LargeButtonLeftMargin + mModeSelector.Left;
					mConfigureSettings.Regenerate();

					mMainPanel.Children.Add(mConfigureSettings);

					UpdateConnectorPts(connector, mConfigureSettings);
					break;
				case EMasterMode.Off:
					mac.SetOperationMode(0);
					mCorePanel.Children.Remove(mPLCHintMsgPane);

					var choices = new List<string>() { ECmd.ShutdownWindows.X(), ECmd.RestartVulcan.X(), ECmd.ContinueRunning.X() };

					// Closing or shutting down only the application is offered in demo mode or to
					// a Programmer.
					if (IsDemo || Lib.UserRole == Lib.EUserRole.Programmer)
					{
						choices.Add(ECmd.CloseVulcan.X());
						choices.Add(ECmd.ShutdownVulcan.X());
					}

					var ec = ExitDialog.Ask(ECmd.ConfirmShutdown.X(), choices.ToArray(), this);
					// 0 shuts Windows down after a second confirmation, 1 and 4 restart with
					// different flags, 2 or a dismissed dialog (-1) return to the first mode, and
					// 3 closes the application.
					switch (ec)
					{
						case 0:
							if (PromptBox.AskYesNo(EMsg.ConfirmShutDown.X()))
							{
								ShutDown();
								mTimer.Stop();
								mTimer = null;
							}
							else
								mModeSelector.Selection = 0;
							break;
						case 1:
							Settings.Restart(true, true);
							break;
						case 2:
						case -1:
							mModeSelector.Selection = 0;
							break;
						case 3:
							mTimer.Stop();
							mTimer = null;
							Application.Current.Shutdown();
							break;
						case 4:
							Settings.Restart(true, false);
							break;
					}
					break;
			}

			// Only when leaving for a non-run mode while a program runs, with no mini player open,
			// is the loaded program's NC read again.
			if (mMode == EMasterMode.Off || mac.IsIdle || !isPgmRunning || isRunMode || mPlayer != null)
				return;

			if (isPgmRunning)
			{
				var name = mac.GetLoadedProgram(false);
				if (string.IsNullOrWhiteSpace(name))
					return;

				nc = NCCodeFile.LoadNCCodeFile(name);
			}
		}

		void							UpdateConnectorPts(Connector connector, LargeButtonStack settings)
		{
			// Connection points of the stack are moved into window coordinates by adding its Left.
			// With Left 400, the point (10, 50) becomes (410, 50). The path runs from the selector
			// to the window bottom 20 pixels left of the stack.
			var equivalents = new Point[settings.ConnectionPts.Length];
			for (int i = 0; i < settings.ConnectionPts.Length; i++)
			{
				Point connectionPt = settings.ConnectionPts[i];
				equivalents[i] = new Point(settings.Left + connectionPt.X, connectionPt.Y);
			}

			var point1 = new Point(ModeSelectorMargin + mModeSelector.ConnectionPt.X, ModeSelectorMargin + mModeSelector.ConnectionPt.Y);
			var point3 = new Point(settings.Left - 20, Height - ProgListBotMargin);
			connector.Update2(point1, equivalents, point3);
		}

		void							OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// A double-click on the mini player closes windows from the end of the application's
			// window list until it reaches the player. It then switches to Run and removes the
			// player through CloseRunStatus.
			var wnds = Application.Current.Windows;
			for (int i = wnds.Count - 1; i >= 0; i--)
			{
				var wnd = wnds[i];
				if (wnd == mPlayer)
					break;

				wnd.Close();
			}

			mModeSelector.Selection = mModeSelector.Selection = mModes.IndexOf(EMasterMode.Run.X());
			CloseRunStatus();
		}

		void							OnPgmResumeInfo()
		{
			Dispatcher.BeginInvoke(() =>
			{
				// Shows the NC and logic block numbers read from the system P-fields.
				var dlg = new ProgramResumeDlg(Settings.Machine.ReadPField((ushort)ESysPF.W_NC_BLOCK_NO), Settings.Machine.ReadPField((ushort)ESysPF.W_LOGIC_BLOCK_NO)) { Owner = this };
				dlg.ShowDialog();
			});
		}

		void							OnPLCHintMsgPanePreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Clearing the machine's G253 text as well stops OnTick from putting the same hint
			// back.
			mPLCHintMsgPane.Text = Settings.Machine.G253MsgTxt = "";
		}

		void							OnProgListToolBarClicked(int id)
		{
			// Trumpf doesn't have create part option so need to incremnet btn id by 1
			if (CUILib.Settings.IsPraxisLinkActive)
				++id;

			var ccp = new UIElement[mCorePanel.Children.Count];
			mCorePanel.Children.CopyTo(ccp, 0);
			var smp = new UIElement[mMainPanel.Children.Count];
			mMainPanel.Children.CopyTo(smp, 0);

			// The extension comes from mLyt first, otherwise from the selected file when only one
			// file can be selected. It stays empty if neither applies.
			string ext = "";
			bool iZyk = false;
			if (!string.IsNullOrWhiteSpace(mLyt))
				ext = Path.GetExtension(mLyt).ToLower();
			else if (!string.IsNullOrWhiteSpace(mProgList.SelectedFile) && !mProgList.FolderView.AllowMultipleSelection)
				ext = Path.GetExtension(mProgList.SelectedFile).ToLower();
			
			iZyk = ext == ".zyk";
			bool iRunMode = mMode == EMasterMode.Run;

			// Simulate (3) and Run (4) ask about unhandled codes first. For Run, the accepted
			// answer is stored so that OnModeChanged does not ask again.
			if (id == 4 || id == 3)
			{
				var nc = mCurrentProgram == null ? NCCodeFile.LoadNCCodeFile(Settings.Machine.GetLoadedProgram(false)) : GetCurrentNC(false);
				if (nc != null && nc.UnHandledCodes.Count > 0)
				{
					var result = PromptBox.AskYesNo(EMsg.UnhandledCodes.X(string.Join(", ", nc.UnHandledCodes)), false);
					if (!result)
						return; //not to do anything on mode change

					miUnhandledCodes = id == 4;
				}
			}

			switch (id)
			{
				case 0: // Create
					var wnd1 = new CreatePage() { Owner = this };
					wnd1.Closing += (s, t) => { mProgList.Refresh(true); Activate(); };
					wnd1.Show();
					break;
				case 1: // Import
					// A successful import selects the imported file and calls this method again
					// with id 4.
					var (folder, path) = mProgList.FolderView.DoImport();
					/*
					 * In the event that the user hasn't selected an import folder, 
					 * "" is returned, in which case we don't need to regenerate the scroll buttons
					 */
					if (!string.IsNullOrEmpty(folder))
					{
						CUILib.Settings.ImportFolder = folder;
						mProgList.UpdateScrollBtns();
						mProgList.FolderView.SelectedFile = path;
						OnProgListToolBarClicked(4);
					}
					break;
				case 2: // Edit
					// .zyk and .lst files open in the text editor. On close, a .lst goes through
					// OnMachineEditPageClose. .din files open in EditPage, whose geometry is
					// rotated in run mode.
					if (ext == ".zyk" || ext == ".lst")
					{
						var prg = new EditPrg(CUILib.Settings.PgmSrc.GetProgramName(mProgList.SelectedFile), iZyk) { Owner = this };
						prg.Closing += (s, e) => { Activate(); if (!iZyk) OnMachineEditPageClose(prg.IsEdited); };
						prg.Show();
					}
					else if (ext == ".din")
					{
						var curNC = GetCurrentNC(true);
						if (curNC == null)
							break;

						string oldFilePath = curNC.FilePath;
						var editPage = new EditPage(curNC) { Owner = this };
						editPage.Loaded += (s1, r1) => { editPage.RotateGeometry = mModeSelector.Selection == mModes.IndexOf(EMasterMode.Run.X()); };
						editPage.Unloaded += (s2, r2) =>
						{
							Activate();
							// A changed file path after editing means the file was saved under
							// another name. This is passed on as iCreate, which refreshes the list
							// fully.
							OnMachineEditPageClose(editPage.IsEdited, oldFilePath != editPage.NCCode.FilePath);
						};

						editPage.Show();
					}
					else if (ext == ".fxlyt")
					{
						// For a layout, the created layout from JobSettings takes priority over
						// the one loaded from the selection.
						string name = string.IsNullOrWhiteSpace(mLyt) ? mProgList.SelectedFile.ToLower() : mLyt;
						var lyt = miCreateLyt ? mCreateLyt : GetCurrentLyt();
						if (lyt == null)
							break;

						// Reading the laser page name is a probe. A NullReferenceException means
						// there is no page, and one is looked up in the cut machine's database by
						// material name.
						try
						{
							string str = lyt.Config.LaserPage.Name; //error check
						}
						catch (NullReferenceException)
						{
							var laserPage = Settings.CutMac.LaserDB.Pages.FirstOrDefault(x => x.MatrlName == lyt.MatlName);
							if (laserPage == null)
							{
								PromptBox.Alert(EMsg.MissingLaserPage.X());
								break;
							}

							lyt.Config.LaserPage = laserPage;
						}

						// The layout must be checked out before it is edited. It is checked back
						// in when the editor closes.
						if (!Settings.CanCheckOut(lyt, ECheckoutReason.EditProgram))
							return;

						var wnds = new LayoutEditpage(lyt, miCreateLyt) { Owner = this };
						wnds.Closed += (s, e) => { if (mCurrentProgram != null) mCurrentProgram.IsHitTestVisible = true; };
						wnds.Closing += (s, t) =>
						{
							Settings.Checkin(lyt);
							// An unsaved edit clears mLyt. A created layout is loaded again into
							// JobSettings, and its temporary file is deleted in both the saved and
							// unsaved paths.
							if (!wnds.FileSaved)
							{
								Activate();
								mLyt = "";
								if (miCreateLyt)
								{
									mJobSettings.UpdateJobLayout(Flux.API.Layout.Load(CUILib.Settings.PgmSrc.Open(name)));
									System.IO.File.Delete(name);
									miCreateLyt = false;
								}

								return;
							}

							// A saved edit while in run mode reloads run mode with miLoad set, by
							// moving the selection to -1 and then back to Run.
							if (mModeSelector.Selection == mModes.IndexOf(EMasterMode.Run.X()))
							{
								mModeSelector.Selection = -1;
								miLoad = true;
								mModeSelector.Selection = mModeSelector.Selection = mModes.IndexOf(EMasterMode.Run.X());
							}

							mProgList.Refresh(false);
							Activate();
							if (miCreateLyt)
							{
								mJobSettings.UpdateJobLayout(Flux.API.Layout.Load(CUILib.Settings.PgmSrc.Open(name)));
								System.IO.File.Delete(name);
								miCreateLyt = false;
							}
						};
						wnds.Show();
					}
					break;
				case 3: // Simulate
					if (!string.IsNullOrWhiteSpace(mProgList.SelectedFile))
					{
						var nc = GetCurrentNC(false);
						// Simulation needs a non-.zyk program whose drawing has at least one
						// segment.
						if (iZyk || nc == null || nc.Drawing.SegCount == 0)
						{
							PromptBox.Alert("Can't show simulation of " + new FileInfo(mProgList.SelectedFile).Name + " as the drawing is empty.");
							break;
						}

						var wnd = new SimulatePage(nc) { Owner = this };
						wnd.Show();
						mLyt = "";
					}
					break;
				case 4: // Run
					// Before a layout runs, it is loaded if none is cached, and its laser page is
					// checked. A missing page stops the run with an alert.
					if (System.IO.Path.GetExtension(mProgList.SelectedFile).ToLower() == ".fxlyt" && mCurrentLyt == null)
						mCurrentLyt = GetCurrentLyt();

					if (mCurrentLyt != null)
					{
						try
						{
							string str = mCurrentLyt.Config.LaserPage.Name; //error check
						}
						catch (NullReferenceException)
						{
							PromptBox.Alert(EMsg.MissingLaserPage.X());
							break;
						}
					}
					miLoad = true;
					mModeSelector.Selection = mModeSelector.Selection = mModes.IndexOf(EMasterMode.Run.X());
					break;
			}

			void OnMachineEditPageClose(bool b, bool iCreate = false)
			{
				// In run mode, an edited program reloads run mode and an unedited one only makes
				// the run page clickable again. In other modes, an edited program refreshes the
				// list.
				if (iRunMode)
				{
					if (b)
					{
						mModeSelector.Selection = -1;
						miLoad = true;
						mModeSelector.Selection = mModeSelector.Selection = mModes.IndexOf(EMasterMode.Run.X());
					}
					else mCurrentProgram.IsHitTestVisible = true;
				}
				else
				{
					if (b)
						mProgList.Refresh(iCreate);
				}
			}
		}

		string							GetTime()
		{
			// How to Switch AM/PM
			string regTime = CultureInfo.InstalledUICulture.DateTimeFormat.ShortTimePattern;
			// A 12-hour clock is used when the installed UI culture's short time pattern has 'h'
			// or 't'. For example, "h:mm tt" gives "02:05:09 PM" and "HH:mm" gives "14:05:09".
			bool AM_PM = regTime.Contains('h') || regTime.Contains('t');
			var time = DateTime.Now;
			return time.ToString(AM_PM ? "hh:mm:ss tt" : "HH:mm:ss");
		}

		void							OnTick(object sender, EventArgs e)
		{
			var pb = Application.Current.Windows.OfType<PromptBox>().ToList();
			string import = ECmd.Import.ToS();

			// Shows the head of the error queue only while no PromptBox is open. iAdd is false, so
			// the message is not queued a second time.
			if (pb.Count == 0 && mErrMsgs.Count > 0)
				ShowError(mErrMsgs[0].Item1, mErrMsgs[0].Item2, false);

			Dispatcher.BeginInvoke(() =>
			{
				var mac = Settings.Machine;
				int runModeIndex = mModes.IndexOf(EMasterMode.Run.X());
				// Under PraxisLink, a running program whose simulation progress plus 0.5 reaches
				// the drawing's segment count brings back run mode. For example, 119.6 against 120
				// segments switches.
				if (CUILib.Settings.IsPraxisLinkActive && mModeSelector.Selection != runModeIndex && mCurrentProgram != null && mCurrentProgram.NCCode != null && mCurrentProgram.NCCode.Drawing != null)
				{
					if (mac.IsProgramRunning && mac.GetSimulationProgress() + 0.5 >= mCurrentProgram.NCCode.Drawing.SegCount)
					{
						mModeSelector.Selection = runModeIndex;
					}
				}

				mTimePane.Text = GetTime();

				// While the init thread runs, the config progress figure grows by 0.3 each tick,
				// and the machine's Progress handler is hooked once. Nothing else is done until
				// the thread ends.
				if (mThread != null && mThread.IsAlive)
				{
					mMacProgWnd.IsMachineInitialised = false;
					mMacProgWnd.CfgFileProgress = (Convert.ToDouble(mMacProgWnd.CfgFileProgress) + 0.3).ToString("#.00");

					if (mac != null && miInitProgress == false)
					{
						mac.Progress += OnMachineProgress;
						miInitProgress = true;
					}
					return;
				}

				// One-time setup: the simulated machine uses CNC1, and the config paths and laser
				// book are set up. A missing cut machine alerts and shuts down. Otherwise the
				// machine id selects a database import or an LTT export.
				if (string.IsNullOrWhiteSpace(mDCA))
				{
					if (mac is SimMachine)
						CNCName = "CNC1";

					mDCA = Path.Combine(ProgramDataPath, CNCName + "\\DCAMaster.config");
					mLaserDB = Path.Combine(ProgramDataPath, CNCName + "\\LaserMaster.config");
					
					if (File.Exists(mLaserDB))
						Settings.LaserBook = new LaserTableConfigurator.LaserDBData(mLaserDB)?.LaserDBBook;

					var cut = Settings.CutMac;
					if (cut == null)
					{
						PromptBox.Alert(EMsg.CutMacMissing.X(mac.Machine.Id), iWarn: BoxType.Error);
						Application.Current.Shutdown();
						return;
					}

					if (cut.Id == "2230001")
						cut.ImportVulcanLaserDB(mLaserDB);
					else
						Settings.ExportTrumpfLTT();
				}

				// Machine handlers are hooked only once. For a real machine, every progress figure
				// is set to complete and the window is closed before its Closed handler is
				// removed, so OnMachineInitCompleted still runs. A simulated machine switches on
				// demo mode instead.
				if (!miInitMachine)
				{
					InitMacEvents();

					miInitMachine = true;
					if (!IsDemo)
					{
						mac = Settings.Machine;
						if (!(mac is SimMachine))
						{
							mMacProgWnd.CfgFileProgress = "100";
							mMacProgWnd.ResFileProgress = "100";
							mMacProgWnd.PrgFileProgress = "100";
							mMacProgWnd.ControllerProgress = "Controller is ready";
							mMacProgWnd.MKFileProgress = "100";
							mMacProgWnd.ZykFileProgress = "100";
							mMacProgWnd.IsMachineInitialised = true;
						}
						else
							IsDemo = true;

						mac.Progress -= OnMachineProgress;
						mMacProgWnd.Close();
						mMacProgWnd.Closed -= OnMachineInitCompleted;
					}

					IsHitTestVisible = true;
				}

				if (Settings.Machine.ControllerStatus == CAMLib.EControllerStatus.Idle)
					mPLCHintMsgPane.Text = Settings.Machine.G253MsgTxt = "";

				string fileDelete = ECmd.Delete.ToS();
				string fileEdit = ECmd.Edit.ToS();
				string fileRun = ECmd.Run.ToS();
				string fileRename = ECmd.Rename.ToS();

				// Toolbar buttons are enabled on every tick and then disabled again as needed.
				// While a program runs, Run and Import are off, and Delete too when the running
				// file is selected. For .zyk selections, only a Programmer may edit.
				mProgList.ToolBar.Enable(fileDelete, false);
				mProgList.ToolBar.Enable(fileEdit, false);
				mProgList.ToolBar.Enable(import, false);
				mProgList.ToolBar.Enable(fileRun, false);
				mProgList.ToolBar.Enable(ECmd.Rename.ToS(), false);

				var selectedFiles = mProgList.FolderView.SelectedFiles;
				if (Settings.Machine.IsProgramRunning)
				{
					mProgList.ToolBar.Disable(fileRun, false);
					mProgList.ToolBar.Disable(import, false);
					if (selectedFiles.Contains(mPgmFile))
					{
						mProgList.ToolBar.Disable(fileDelete, false);
					}
				}

				if (Path.GetExtension(mProgList.FolderView.SelectedFile) == ".zyk" || selectedFiles.Any(x => Path.GetExtension(x) == ".zyk"))
				{
					mProgList.ToolBar.Disable(fileDelete, false);
					mProgList.ToolBar.Disable(fileRun, false);
					mProgList.ToolBar.Disable(ECmd.Rename.ToS(), false);
					mProgList.ToolBar.Disable(import, false);

					if (!(Lib.UserRole == Lib.EUserRole.Programmer))
					{
						mProgList.ToolBar.Disable(fileEdit, false);
					}
				}

				// When machine info item 555 is available, the speed is added to the status line
				// between the override and the controller state.
				var value = mac.GetMachineInfo(["555"]);
				if (value.Count == 0)
					mJogPane.Text = $"{EMsg.SpeedOverride.X()}: {Math.Round(mac.GetSpeedOverride(), 2)} •  {EMsg.NCRState.X()}: {mac.ControllerStatus.X()}";
				else
					mJogPane.Text = $"{EMsg.SpeedOverride.X()}: {Math.Round(mac.GetSpeedOverride(), 2)}  • {EMsg.Speed.X()}: {Convert.ToInt32(value[0])} mm/min •  {EMsg.NCRState.X()}: {mac.ControllerStatus.X()}";

				if (Settings.UseExternalKeys)
				{
					int modes = Settings.Machine.GetJogState();
					// Maps the external jog state to a mode: 1 Step, 2 Single, 3 Ramp, 5 or 6
					// Spot, and anything else Continuous.
					EJogMode jogMode = modes switch
					{
						0x1 => EJogMode.Step,
						0x3 => EJogMode.Ramp,
						0x2 => EJogMode.Single,
						0x5 or 0x6 => EJogMode.Spot,
						_ => EJogMode.Continuous
					};

					mJogPane.Text += $"  •  {EMsg.JogMode.X()}: {jogMode.X()}";

				}

				UpdatePLCStaticMsgs();

				// Outside Run, the hint pane shows the PLC hint message and falls back to the G253
				// text. In Run it stays empty.
				if (mMode != EMasterMode.Run)
				{
					var str = mac.PLCHintMessage;
					if (string.IsNullOrWhiteSpace(str))
						mPLCHintMsgPane.Text = mac.G253MsgTxt;
					else
						mPLCHintMsgPane.Text = str;
				}
				else
					mPLCHintMsgPane.Text = "";

				if (!(mac is SimMachine) && mac.ReadPField(612) != 0)
				{
					mac.SendPLCMsg(QUAROFEN.ESB0.Exception, 3, 0, 0, 0, null);
				}
			});
			// HandleG252 runs at once on this tick, before the queued block above.
			HandleG252();

			if (CUILib.Settings.IsPraxisLinkActive)
				mProgList.Refresh(true);

			if (string.IsNullOrWhiteSpace(mDXFList.FolderView.SearchStatus))
				mDXFList.ToolBar.Enable(import, false);
			else
				mDXFList.ToolBar.Disable(import, false);

			if (string.IsNullOrWhiteSpace(mProgList.FolderView.SearchStatus))
				mProgList.ToolBar.Enable(import, false);
			else
				mProgList.ToolBar.Disable(import, false);

			// While a mini player exists it follows the machine's progress. When the program
			// stops, the home page returns to Run and the player closes.
			if (mPlayer == null)
				return;

			mPlayer.Progress = Settings.Machine.GetSimulationProgress();
			mPlayer.UpdateRotation();
			mPlayer.UpdateLaserHeadPos();

			if (!Settings.Machine.IsProgramRunning)
			{
				mModeSelector.Selection = mModeSelector.Selection = mModes.IndexOf(EMasterMode.Run.X());
				CloseRunStatus();
			}
		}
		void							UpdateLTT()
		{
			// The active plan's first entry selects the NC code. An LTT matches when its name
			// before the first ':' equals the NC's laser page name. For example, "ST1-2:v3"
			// matches "ST1-2".
			var activePlan = UILib.ProductionPlans.FirstOrDefault(x => x.State == ProductionPlan.EState.Active);
			var nc = Settings.ProductionPlanNCCodes.FirstOrDefault(x => x.Item1 == activePlan.Info[0].Program)?.Item2;
			if (nc == null)
				return;

			var lttData = Settings.LaserDBData;
			lttData.FilterLTTs();
			var page = lttData.LTTDatum.FirstOrDefault(x => x.Name.Split(":")[0] == nc.LaserPageInfo.Item2);
			if (page == null)
				return;

			CAMLib.Lib.DBPageId = page.General.LDMId;
		}

		void							OnTrumpfLaserPageChanged(string name)
		{
			// Send null Selection, indicating the selection couldn't be found
			// Can happen when DB isn't available or match not found (ex: Multiple matches found)
			if (Settings.LaserDBData == null)
			{
				// Sends the same "no selection" reply as OnMachineLaserPageChanged when no LTT
				// data is loaded.
				byte[] empty = BitConverter.GetBytes(-1);
				Settings.Machine.SendPLCMsg(QUAROFEN.ESB0.RawDataTransfer, 0xFA, 0x80, 0x0, (byte) empty.Length, empty);
				return;
			}

			// The LTT is matched by its name before ':', and the page is written as a Trumpf page
			// on the UI thread, even when no match was found.
			var page = Settings.LaserDBData.LTTDatum.FirstOrDefault(x => x.Name.Split(":")[0] == name);
			Dispatcher.Invoke(() => Extensions.WritePfields(page, null, true));
		}

		void							RestoreHomePage(bool showLogo = true)
		{
			// Everything after the first child of both panels is removed. The info row and the
			// hint pane are then added back on top.
			mCorePanel.Children.RemoveRange(1, mCorePanel.Children.Count - 1);
			mMainPanel.Children.RemoveRange(1, mMainPanel.Children.Count - 1);
			mCorePanel.Children.Add(mStkPanel);
			mCorePanel.Children.Add(mPLCHintMsgPane);

			if (showLogo)
			{
				mLogo = new Image()
				{
					Name = EVNames.ImgLogo.ToString(),
					Stretch = Stretch.Uniform,
					Margin = new Thickness(24, 0, 24, 8),
					Height = 35,
					HorizontalAlignment = HorizontalAlignment.Right
				};

				// The logo image depends on the theme. Any other theme leaves the logo without a
				// source.
				switch (Settings.ThemeType)
				{
					case PelbeRex.DisplaySettings.EThemeType.OBVIBEX:
						mLogo.Source = ResUtils.GetImage("logoOBVIBEX.png");
						break;
					case PelbeRex.DisplaySettings.EThemeType.FENVATOR:
						mLogo.Source = ResUtils.GetImage("logoFENVATOR.png");
						break;
					case PelbeRex.DisplaySettings.EThemeType.LORMETOR:
						mLogo.Source = ResUtils.GetImage("logoLORMETOR.png");
						break;
				}

				mLogo.MouseDown += ShowVersionInfo;
				DockPanel.SetDock(mLogo, Dock.Bottom);
				mMainPanel.Children.Add(mLogo);

				// The jog status pane is created again only together with the logo. OnTick still
				// writes to the latest instance when it is not on screen.
				mJogPane = new TextBlock()
				{
					Text = EMsg.SpeedOverride.X() + ":  •  " + EMsg.NCRState.X() + ": ",
					HorizontalAlignment = HorizontalAlignment.Left,
					FontSize = Size20,
					FontFamily = BigFont,
					VerticalAlignment = VerticalAlignment.Top,
					Margin = new Thickness(310, ProgListTopMargin, 0, 0),
					Foreground = HeaderText
				};
				mCorePanel.Children.Add(mJogPane);
			}
		}

		void							SetImgFolder()
		{
			bool portrait = Settings.GeneralSettings.Display.Orientation == DisplaySettings.EOrientation.Portrait;
			// Thumbnails go in a Portrait or Landscape subfolder of ProgramsPath, following the
			// display orientation.
			CUILib.Settings.ImageFolder = Path.Combine(ProgramsPath, portrait ? "Portrait" : "Landscape");
		}

		void							SetToDemoMachine()
		{
			// Puts a simulated machine with the same id and axis limits in Settings. Handlers on
			// the old machine do not move, so callers hook them again through InitMacEvents or
			// AttachMacEvents.
			Settings.Machine = new SimMachine
			{
				Machine = new CAMLib.MachineDef()
				{
					Id = Settings.GeneralSettings.MachineSettings.MachineId,
					X = new CAMLib.AxisDef(CAMLib.EAxis.X, Settings.XLimitPos, Settings.XLimitNeg),
					Y = new CAMLib.AxisDef(CAMLib.EAxis.Y, Settings.YLimitPos, Settings.YLimitNeg),
					Z = new CAMLib.AxisDef(CAMLib.EAxis.Z, Settings.ZLimitPos, Settings.ZLimitNeg)
				}
			};
		}

		void							ShowError(string s, int errClass, bool iAdd = true)
		{
			// For class 0 or below, the whole message is dropped when any line contains one of the
			// three listed codes. For example, "x\n2.10.600 y" at class 0 shows nothing.
			var lines = s.Split('\n');

			foreach (var line in lines)
			{
				if (errClass <= 0)
				{
					if (line.Contains("2.10.600"))
						s = "";
					else if (line.Contains("2.10.551"))
						s = "";
					else if (line.Contains("2.11.65529"))
						s = "";
				}
			}

			s = s.Trim('\n');
			if (string.IsNullOrWhiteSpace(s))
				return;

			Dispatcher.BeginInvoke(() =>
			{
				var tuple = new Tuple<string, int>(s, errClass);

				// The message is queued first. When a PromptBox is already open, it stays queued
				// until OnTick shows it.
				if (iAdd)
					mErrMsgs.Add(tuple);

				var wnds = Application.Current.Windows.OfType<PromptBox>().ToList();
				if (wnds.Count > 0)
					return;

				var wnds1 = Application.Current.Windows.OfType<MacInitProgressWnd>().ToList();
				if (wnds1.Count > 0)
					wnds1[0].Topmost = false;

				// hard stop
				if (s == EMachineErr.ControllerInitError.X() ||
					s == EMachineErr.EllipseNotSupported.X() ||
					s == EMachineErr.LoadDINError.X() ||
					s == EMachineErr.UnexpectedResponse.X() ||
					s == EMachineErr.MissingXYLogField.X())
				{
					var wdlg = PromptBox.AskYesNo(s, false);
					if (!wdlg)
					{
						Environment.Exit(0);
					}
					else
					{
						if (mMask != null)
						{
							mMask.Close();
							mMask = null;
							Activate();
						}
					}
				}
				else if (errClass == 1)
					PromptBox.Alert(s, this, iWarn: BoxType.Info);
				// soft stop, yet an error
				else if (errClass == 2 || errClass == 3)
				{
					PromptBox.Alert(s, this, iWarn: BoxType.Warning);
					Settings.Machine.ResetBlockSearchError();
				}
				// hard stop
				else if (errClass > 3)
					PromptBox.Alert(s, this, iWarn: BoxType.Error);
				else
					PromptBox.Alert(s);

				// The shown pair is removed from the queue by value equality, and the text is
				// released from the NC exception list.
				mErrMsgs.Remove(new Tuple<string, int>(s, errClass));
				mNCExceptions.Remove(s);
			});
		}

		void							ShowMiniPlayer()
		{
			// The mini player appears only when the display setting is on, the selector is not on
			// Run and a program is running. In every other case the player is hidden or closed.
			if (!Settings.GeneralSettings.Display.MiniPlayer)
			{
				CloseRunStatus();
				return;
			}

			if (mModeSelector.Selection == mModes.IndexOf(EMasterMode.Run.X())
				|| !Settings.Machine.IsProgramRunning)
			{
				CloseRunStatus();
				return;
			}

			if (mPlayer != null)
			{
				mPlayer.Visibility = Visibility.Visible;
				mPlayer.Topmost = true;
				return;
			}

			// A new player is built from the machine's loaded program, because iMiniPlayer makes
			// GetCurrentNC use that program.
			var nc = GetCurrentNC(false, true);
			if (nc == null)
				return;

			mPlayer = new MiniPlayer(nc);
			mPlayer.Closing += (s, t) => { mPlayer.MouseDoubleClick -= OnMouseDoubleClick; };
			mPlayer.Progress = Settings.Machine.GetSimulationProgress();

			mPlayer.MouseDoubleClick += OnMouseDoubleClick;
			mPlayer.UpdateRotation();
			mPlayer.UpdateLaserHeadPos();
			mPlayer.Show();
		}

		void							ShowVersionInfo(object sender, MouseButtonEventArgs e)
		{
			var wnd1 = new VersionInfoDlg() { Owner = this };
			wnd1.ShowDialog();
		}

		void							ShutDown()
		{
			// The controller is rebooted and the application asked to shut down. Then Windows is
			// told to power off at once without showing a console window.
			Settings.RebootController(true);
			Application.Current.Shutdown();

			var psi = new ProcessStartInfo("shutdown", "/s /t 0");
			psi.CreateNoWindow = true;
			psi.UseShellExecute = false;
			Process.Start(psi);
		}

		void							UpdatePLCStaticMsgs()
		{
			var messages = Settings.Machine.PLCStaticMessages;
			// The panel is rebuilt on every tick. A leading '!' marks an error shown in red and
			// '*' a warning shown in orange, and the marker is stripped.
			mPLCStaticMsgs.Children.Clear();
			var type = Settings.GeneralSettings.Display.PLCMsgType;
			foreach (var msg in messages)
			{
				string txt = msg.Trim();
				bool isError = txt.StartsWith("!");
				bool isWarning = txt.StartsWith("*");

				// The default display type shows only errors, WarnAndError shows errors and
				// warnings, and any other type shows every message.
				if (type == default(DisplaySettings.EPLCMsgType) && !isError)
					continue;

				if (type == DisplaySettings.EPLCMsgType.WarnAndError && !isError && !isWarning)
					continue;

				var list = mPLCStaticMsgs.Children;
				var text = new TextBlock()
				{
					Text = txt.TrimStart(new char[] { '!', '*' }),
					FontFamily = BigFont,
					FontSize = 17,
					Foreground = isError ? Brushes.Red : isWarning ? Brushes.Orange : TextBrush,
					Margin = new Thickness(0, 0, 0, 10),
					TextAlignment = TextAlignment.Right,
					TextWrapping = TextWrapping.Wrap
				};

				list.Add(text);
			}
		}

		string							UpdatePng(string s)
		{
			// Regenerates a program's thumbnail and returns the drawing size as text. Any
			// exception is swallowed, and the size computed up to that point, or Size2.Zero, is
			// returned.
			Size2 size = Size2.Zero;
			try
			{
				string name = CUILib.Settings.PgmSrc.GetProgramName(s.ToLower());
				var ext = Path.GetExtension(name);
				var imagePath = CUILib.Settings.GetImagePath(s);
				File.Delete(imagePath);

				switch (ext)
				{
					case ".din":
					case ".lst":
						// NC files are rendered through a plugged-in drawing editor at the
						// portrait or landscape size, and the editor is unplugged before saving.
						var nc = NCCodeFile.LoadNCCodeFile(name); size = nc.Drawing.Bound.Size;
						var editor = new NCDwgEditor(nc, true, true);
						editor.Plugin();
						var sz = CAMLib.Lib.IsPortraitMode ? mPortraitSize : mLandscapeSize;
						var winSize = new NPoint2((int) sz.X, (int) sz.Y);
						var fig = Lux.RenderToFigure(Lux.UIScene, winSize);
						editor.Unplug();
						fig.Save(imagePath);
						break;
					case ".fxlyt":
						var lyt = Layout.Load(CUILib.Settings.PgmSrc.Open(s));
						// A layout's size is the union of its insert bounds. Its 768x384 thumbnail
						// is rotated by -90 degrees in portrait mode.
						Bound2 community = Bound2.Empty;
						foreach (LayInsert insert in lyt.Inserts)
							community = community.Union(insert.GetBound());
						size = community.Size;
						var fig1 = lyt.GetThumbnail(768, 384, Color32.Transparent, true);
						if (CAMLib.Lib.IsPortraitMode)
						{
							File.WriteAllBytes(imagePath, new TransformedBitmap(fig1.Bitmap, new RotateTransform(-90)).ToPNG());
						}
						else
							fig1.Save(imagePath);

						break;
					case ".dxf":
						var prt = Part.Load(name);
						size = prt.Dwg.Size;
						var fig2 = prt.Dwg.GetThumbnail(768, 384, Color32.Transparent);
						fig2.Save(imagePath);
						break;
				}

				// The old image was deleted first, and the new one is marked hidden.
				HideFile(imagePath);
			}
			catch
			{

			}

			return size.ToString();
		}

		void							UpdateQuantity(ProductionPlanInfo info)
		{
			// Passes a quantity update on to the run page as event 1.
			mCurrentProgram?.HandleEvents(1, info);
		}

		void							UpdateStatus(string s)
		{
			mStatus.Text = s;
		}

		void							UpdateUI()
		{
			// Called after panels are cleared. It adds a new connector from the selector to the
			// program list and down to the window bottom, puts the status text back and adds the
			// panel for Setup, Create or Programs.
			var connector = new Connector();
			mCorePanel.Children.Add(connector);

			mCorePanel.Children.Add(mStatus);
			var point1 = new Point(ModeSelectorMargin + mModeSelector.ConnectionPt.X, ModeSelectorMargin + mModeSelector.ConnectionPt.Y);
			var point2 = new Point(mProglistLeft + mProgList.ConnectionPt.X, ProgListTopMargin + mProgList.ConnectionPt.Y);
			var point3 = new Point(mProglistLeft - 20, Height - ProgListBotMargin);
			connector.Update(point1, point2, point3);

			switch (mMode)
			{
				case EMasterMode.Setup:
					mMainPanel.Children.Add(mAxisJogPanel);
					break;
				case EMasterMode.Create:
					mMainPanel.Children.Add(mDXFList);
					break;
				case EMasterMode.Programs:
					mMainPanel.Children.Add(mProgList);
					break;
			}
		}
	}
}
