/*
 * Runs as a single-instance WPF process with a hidden window. It turns tracing on through an NCRX2
 * connection, timestamps each trace message it receives, and appends buffered messages to a text
 * file named for the current UTC date. Main first calls IsAlreadyRunning. That either forwards the
 * arguments to the running instance over a named pipe and exits, or takes a named mutex and starts
 * a pipe listener that reacts to "-shutdown". The shared buffer is flushed under one lock when it
 * grows past 500 entries, on each timer tick and when the window closes.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Collections.Generic;
using System.Windows;
using System.Timers;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using System.Text;
using Vulcan;
using static Vulcan.QUAROFEN;
using System.Linq;
using System.Threading;

///////////////////////////////////////////////////////////////////
// https://learn.microsoft.com/en-us/dotnet/desktop/wpf/app/optimize-startup-performance
class Program
{
	[STAThread]
    static void Main(string[] args)
    {
        var application = new System.Windows.Application();

		// A first instance started with "-shutdown" has nothing to stop, so it returns instead of
		// showing the window.
		if (!IsAlreadyRunning(application, "VulcanTrace", args))
		{
			if (args.Length > 0 && args [0] == "-shutdown")
				return;
		}
		else
			return; // the running instance got the arguments over the pipe

		// The window is placed off-screen, hidden and kept out of the taskbar. Its constructor
		// starts tracing and its OnClosed stops it.
		var mainWindow = new MainWindow
		{
			Left = -5000,
			Top = -5000,
			ShowInTaskbar = false,
			Visibility = System.Windows.Visibility.Hidden,
		};
		application.Run(mainWindow);
    }

	public static bool IsAlreadyRunning(Application application, string applicationID, string[] args)
	{
		// The pipe uses the same name as the mutex, so the listener of the instance holding the
		// mutex receives this message.
		if (Mutex.TryOpenExisting(applicationID, out Mutex mutex))
		{
			// "-wakeup" is sent when there are no arguments; the listener reads it but acts only
			// on "-shutdown".
			if (args.Length == 0)
				args = ["-wakeup"];

			using (var stream = new NamedPipeClientStream(".", applicationID, PipeDirection.Out))
			{
				try
				{
					// Connect waits up to 3000 ms. A timeout or write failure is swallowed, and
					// the method still shuts this process down and returns true.
					stream.Connect(3000);

					// The wire format is a 4-byte BitConverter length in host byte order, followed
					// by the UTF-8 arguments joined by "[<sep>]". For "-shutdown" that is a length
					// of 9, then 9 bytes.
					var text = String.Join("[<sep>]", args);
					byte[] bytes = Encoding.UTF8.GetBytes(text);

					stream.Write(BitConverter.GetBytes(bytes.Length));
					stream.Write(bytes);
				}
				catch
				{
				}
			}

			application.Shutdown();
			return true;
		}
		else
		{
			mutex = new Mutex(true, applicationID);
			Task.Run(() =>
			{
				// Each pass creates a new server stream, serves one client and disconnects. The
				// loop never exits, so the task lives as long as the process.
				while (true)
				{
					using (var stream = new NamedPipeServerStream(applicationID, PipeDirection.In))
					{
						stream.WaitForConnection();

						byte[] bytes = new byte[4];
						stream.Read(bytes);
						int length = BitConverter.ToInt32(bytes);

						// Only the shutdown command is acted upon, so longer messages need not be read
						string text = string.Empty;
						// The limit is 9, the byte count of "-shutdown". A joined list such as
						// "-shutdown[<sep>]x" is longer and is never compared, and negative
						// lengths are skipped too.
						if (length >= 0 && length <= Encoding.UTF8.GetByteCount("-shutdown"))
						{
							byte[] messageBytes = new byte[length];
							stream.Read(messageBytes, 0, length);

							text = Encoding.UTF8.GetString(messageBytes);
						}

						stream.Disconnect();
						if (text == "-shutdown")
						{
							// The listener runs on a pool thread, so Shutdown is posted to the UI
							// dispatcher at idle priority.
							application.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
							{
								application.Shutdown();
							}));
						}
					}
				}
			});

			application.Exit += (_, _) =>
			{
				mutex.Close();
			};

			return false;
		}
	}

	public class MainWindow : Window
	{
		static readonly List<string> sLogComplete = [];
		static readonly object sCompleteLock = new ();

		/// <summary>
		/// Log flushes only when the count exceeds this before adding, so the buffer holds at most
		/// 501 entries.
		/// </summary>
		const int MAXCOUNT = 500;
		/// <summary>
		/// System.Timers.Timer raises Elapsed on pool threads, so ticks may overlap; this flag
		/// makes a second tick return at once.
		/// </summary>
		static bool mInTimer;

		readonly NCRX2 mNCRX2;
		readonly System.Timers.Timer mTimer = new () { Interval = 100 };

		Settings mSettings;

		public MainWindow()
		{
			mNCRX2 = new NCRX2 ();
			mNCRX2.Connect();
			mNCRX2.OnTraceMsg += OnTraceMessages;

			// Reading Settings here loads or creates settings.json before DeleteOtherData uses
			// Folder and Days.
			var settings = Settings;
			DeleteOtherData ();
			const int length = 512;
			var idbuffer = new byte[length];
			// Entries that fail to parse or fall outside 0 to 1023 are ignored, so "360,x,2000"
			// sets only slot 360.
			var ids = settings.TraceNumbers.Split(',');
			foreach (var text in ids)
			{
				if (int.TryParse(text, out int id) && id >= 0 && id < 2 * length)
				{
					// Each id from 0 to 1023 sets a flag in slot id % 512, with flag 1 for ids below
					// 512 and flag 2 from 512 on. For example, 366 sets slot 366 to 1, and 600
					// sets slot 88 to 2.
					idbuffer[id % length] |= id >= length ? (byte)2 : (byte)1;
				}
			}
			// Interval is in seconds, so the default of 10 becomes 10000 ms.
			mTimer.Interval = settings.Interval * 1000; // milliseconds
			mTimer.Start();
			mTimer.Elapsed += OnTimerElapsed;

			mNCRX2.SendMsg(ESB0.Debug, (byte)ESB1Trace.Selection, 0, 0, idbuffer);

			// Turn trace on for task 1 and all processors running Vulcan operating system (including NCMP)
			idbuffer = [1, 1, 0, 0, 0, 0];
			idbuffer[idbuffer.Length - 2] = 1;
			idbuffer[idbuffer.Length - 1] = 1;
			mNCRX2.SendMsg(ESB0.Debug, (byte)ESB1Trace.Flags, 0, 0, idbuffer);
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			// Turn trace off for task 1 and all processors running Vulcan operating system (including NCMP)
			byte[] idbuffer = [1,0,0,0,0,0];
			idbuffer[idbuffer.Length - 2] = 1;
			idbuffer[idbuffer.Length - 1] = 0;
			mNCRX2.SendMsg(ESB0.Debug, (byte)ESB1Trace.Flags, 0, 0, idbuffer);
			// Messages still buffered after trace is turned off are written before the handler is
			// detached.
			SaveLog();
			mNCRX2.OnTraceMsg -= OnTraceMessages;
			mTimer.Elapsed -= OnTimerElapsed;
			mTimer.Enabled = false;
			mNCRX2.DisConnect();
		}

		void DeleteOtherData()
		{
			var folder = Path.Combine(Settings.Folder, "Trace");

			if (!Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}
			else
			{
				var files = Directory.GetFiles(folder);
				var days = Settings.Days;
				if (files.Length > days)
				{
					// Names are yyyy-MM-dd, so descending name order puts the newest first. With
					// Days 10 and 12 files, the two oldest are deleted; with Days 0 or less, every
					// file is.
					var others = files.OrderByDescending(Path.GetFileName).Skip(days);
					foreach (var other in others)
					{
						File.Delete(other);
					}
				}
			}
		}

		void OnTimerElapsed(object? sender, ElapsedEventArgs e)
		{
			if (mInTimer)
				return;

			mInTimer = true;
			try
			{
				// Stopping during the save and starting afterwards puts the next tick a full
				// Interval after the save finishes.
				mTimer.Stop();

				SaveLog();
				// Keep restarting the count down clock. This way we handle very infrequent trace messages more efficiently
				mTimer.Start();
			}
			finally
			{
				mInTimer = false;
			}
		}

		void OnTraceMessages(ValueTuple<string,string>[] obj)
		{
			foreach (var tuple in obj)
			{
				// Trailing NUL characters are stripped from Item1; Item2 is not used.
				var text = tuple.Item1.TrimEnd('\0');
				if (Settings.Visible)
				{
					Console.WriteLine(text);
				}
				// Lines look like "14:03:07.25 text": UTC time with hundredths of a second.
				Log($"{DateTime.UtcNow:HH:mm:ss.ff} {text}");
			}
		}

		void Log(string message)
		{
			lock (sCompleteLock)
			{
				if (sLogComplete.Count > MAXCOUNT)
				{
					// SaveLog takes the same lock again; Monitor locks are reentrant on one
					// thread, so this does not deadlock.
					SaveLog();
				}
				sLogComplete.Add(message);
			}
		}

		void SaveLog()
		{
			lock (sCompleteLock)
			{
				if (sLogComplete.Count == 0)
					return;

				// The date is read at flush time, so messages buffered before UTC midnight can
				// land in the next day's file.
				var filename = $"{DateTime.UtcNow:yyyy-MM-dd}.txt";
				var folder = Path.Combine(Settings.Folder, "Trace");

				File.AppendAllLines(Path.Combine(folder, filename), sLogComplete);
				sLogComplete.Clear();
			}
		}

		Settings Settings
		{
			get
			{
				if (mSettings == null)
				{
					var filename = GetLocalFile("settings.json");
					if (File.Exists(filename))
					{
						mSettings = JsonSerializer.Deserialize<Settings>( File.ReadAllText(filename));
					}
					// This also covers a file containing JSON null. The defaults are a 10 s
					// interval, 10 files kept, ids 360 and 366, and a Log folder beside the
					// executable.
					if (mSettings == null)
					{
						mSettings = new Settings (
							10, 10, "360,366", GetLocalFile("Log"));
						if (filename != null)
							File.WriteAllText(filename, JsonSerializer.Serialize(mSettings));
					}
				}
				return mSettings;
			}
		}

		static string? sCodeBase = null;
		public static string? GetLocalFile(string file)
		{
			// The directory is found once and cached in sCodeBase for later calls.
			if (sCodeBase == null)
			{
				// This should catch something for all cases where this thing might be running
				var executeable = Assembly.GetEntryAssembly()?.Location;
				if (string.IsNullOrEmpty(executeable))
				{
					executeable = GetAssemblyPath(Assembly.GetExecutingAssembly());
					if (string.IsNullOrEmpty(executeable))
						executeable = GetAssemblyPath(Assembly.GetCallingAssembly());
				}
				sCodeBase = Path.GetDirectoryName(executeable);
			}

			if (sCodeBase == null)
				return null;

			return Path.GetFullPath(Path.Combine(sCodeBase, file));
		}
		internal static string? GetAssemblyPath(Assembly asm)
		{
			if (asm == null)
				return null;
			// Uri.LocalPath turns the location into a plain file-system path.
			return new Uri(asm.Location).LocalPath;
		}
	}
}

/// <summary>
/// The JSON keys come from the attributes, for example "intervalinS" for Interval and "noOfDays"
/// for Days. Visible is false unless given.
/// </summary>
record Settings(double Interval, int Days, string TraceNumbers, string Folder, bool Visible = false)
{
	[System.Text.Json.Serialization.JsonPropertyName("intervalinS")]
	public double Interval { get; init; } = Interval;
	[System.Text.Json.Serialization.JsonPropertyName("noOfDays")]
	public int Days { get; init; } = Days;
	[System.Text.Json.Serialization.JsonPropertyName("traceNumbers")]
	public string TraceNumbers { get; init; } = TraceNumbers;
	[System.Text.Json.Serialization.JsonPropertyName("folderLocation")]
	public string Folder { get; init; } = Folder;
	[System.Text.Json.Serialization.JsonPropertyName("visible")]
	public bool Visible { get; init; } = Visible;
}
