/*
 * Writes log entries to four kinds of daily text files under Lib.ProgramLogPath, and reloads three
 * of them into cached lists of NCError entries. Error, Info and Warn reach WriteToLogFile only
 * when their section is switched on in LogSettings. NCError, LumiMeasureLog and MKLog first add an
 * entry to their cached list, which loads the day's file on first access, and then append to that
 * file. Each of those files has one lock object that both its loader and its writer take, and the
 * main log uses sLockObject. Every writer hands a failure to ReportError, which acts only if more
 * than a minute has passed since its last report.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace CAMLib
{
    public static class Log
    {
        /// <summary>
        /// Keys of LogSettings.LogFalconSections; Error, Info and Warn look up their section there,
        /// and LogSettings builds its default dictionary with every value of this enum set to true.
        /// </summary>
        public enum EModule
        {
            Diagnostics,
            Program,
            Run,
            Settings,
            MachineComm,
            Jog,
            LaserDB,
            General
        }

        #region Variables

        /// <summary>
        /// Starts far in the past so that the first ReportError call passes its one-minute check.
        /// </summary>
        static DateTime sLastReport = new DateTime(2000, 1, 1);
        /// <summary>
        /// Set when the class is first used; ReportError reports uptime in whole minutes from this
        /// moment.
        /// </summary>
        static DateTime sStart = DateTime.Now;
        /// <summary>
        /// First space-separated word of the local time zone's display name, appended after each
        /// main-log timestamp.
        /// </summary>
        static string sTimeZone = TimeZoneInfo.Local.DisplayName.Split(' ')[0];
        /// <summary>
        /// Serializes appends to the main log file; sLock2Object, sLock3Object and sLock4Object
        /// guard the NC, LumiMeasure and MK files, and each is shared by that file's loader and
        /// writer.
        /// </summary>
        static readonly Object sLockObject = new();
        static readonly Object sLock2Object = new();
        static readonly Object sLock3Object = new();
        static readonly Object sLock4Object = new();

        #endregion

        #region Properties
        /// <summary>
        /// Null until the first NCErrors read; the getter then fills it from the current day's file
        /// and keeps it, even after the date changes, until the setter replaces it.
        /// </summary>
        static List<NCError> mNCError;

        /// <summary>
        /// Gets or sets NC log.
        /// </summary>
        public static List<NCError> NCErrors
        {
            get
            {
                // The list is stored before the file is read, so a missing file leaves an empty
                // list that later calls reuse rather than trying the load again.
                if (mNCError == null)
                {
                    lock (sLock2Object)
                    {
                        mNCError = new List<NCError>();
                        string file = LogSettings.NCLogFilePath;
                        FileInfo fileInfo = new FileInfo(file);
                        if (!fileInfo.Exists || !fileInfo.Directory.Exists)
                            return mNCError;

                        string[] arrLogs = File.ReadAllLines(file);
                        foreach (var log in arrLogs)
                        {
                            // Lines without a comma, such as the blank line WriteToNCLogFile
                            // leaves after each entry, are skipped.
                            if (!log.Contains(','))
                            {
                                continue;
                            }

                            string[] arrLogStrings = log.Split(',', 4);
                            // Only lines with four comma-separated fields are loaded; the message,
                            // the last field, keeps its own commas.
                            if (arrLogStrings.Length != 4)
                            {
                                continue;
                            }

                            // Fields keep the space written after each comma: "t, 7, E12, Bad,
                            // value" gives id 7 (Convert.ToInt32 accepts surrounding whitespace),
                            // error number " E12" and message " Bad, value". A second field that
                            // is not an integer throws FormatException out of the getter.
                            mNCError.Add(new NCError(arrLogStrings[0], Convert.ToInt32(arrLogStrings[1]), arrLogStrings[2], arrLogStrings[3]));
                        }
                    }
                }

                return mNCError;
            }

            set
            {
                mNCError = value;
            }
        }
        static List<NCError> mLumiMeasureLogs;

        /// <summary>
        /// Gets or sets lumi measure log.
        /// </summary>
        public static List<NCError> LumiMeasureLogs
        {
            get
            {
                if (mLumiMeasureLogs == null)
                {
                    lock (sLock3Object)
                    {
                        // As with NCErrors, the empty list is stored first, so a missing file ends
                        // the load with no retry.
                        mLumiMeasureLogs = new List<NCError>();
                        string file = LogSettings.LumiMeasureLogFilePath;
                        FileInfo fileInfo = new FileInfo(file);
                        if (!fileInfo.Exists || !fileInfo.Directory.Exists)
                            return mLumiMeasureLogs;

                        string[] arrLogs = File.ReadAllLines(file);
                        foreach (var log in arrLogs)
                        {
                            // Skips the blank lines that WriteToLumiMeasureLogFile leaves between
                            // entries.
                            if (!log.Contains(','))
                            {
                                continue;
                            }

                            string[] arrLogStrings = log.Split(',', 2);
                            // Lumi lines split into two fields (time and message, which keeps its
                            // commas); the loaded entries get id 0 and an empty error number.
                            if (arrLogStrings.Length != 2)
                            {
                                continue;
                            }

                            mLumiMeasureLogs.Add(new NCError(arrLogStrings[0], 0, "", arrLogStrings[1]));
                        }
                    }
                }

                return mLumiMeasureLogs;
            }

            set
            {
                mLumiMeasureLogs = value;
            }
        }
        static List<NCError> mMKLogs;

        /// <summary>
        /// Gets or sets Marking log.
        /// </summary>
        public static List<NCError> MKLogs
        {
            get
            {
                if (mMKLogs == null)
                {
                    lock (sLock4Object)
                    {
                        mMKLogs = new List<NCError>();
                        string file = LogSettings.MKLogFilePath;
                        FileInfo fileInfo = new FileInfo(file);
                        if (!fileInfo.Exists || !fileInfo.Directory.Exists)
                            return mMKLogs;

                        string[] arrLogs = File.ReadAllLines(file);
                        for (int i = 0; i < arrLogs.Length; i++)
                        {
                            // Marking entries are written as several lines with the timestamp on
                            // its own line, followed by the message lines and one blank line; the
                            // message lines are joined back with a backtick.
                            if (!DateTime.TryParseExact(arrLogs[i], "MM/dd/yyyy HH:mm:ss", CultureInfo.CurrentCulture, DateTimeStyles.None, out _))
                            {
                                continue;
                            }

                            // Collects every following line up to the next line that parses as a
                            // timestamp, so a message line that itself parses in that pattern
                            // would start a new entry. Parsing uses the current culture, the same
                            // culture WriteToMKLogFile formats with.
                            List<string> msgLines = new List<string>();
                            int j = i + 1;
                            while (j < arrLogs.Length && !DateTime.TryParseExact(arrLogs[j], "MM/dd/yyyy HH:mm:ss", CultureInfo.CurrentCulture, DateTimeStyles.None, out _))
                                msgLines.Add(arrLogs[j++]);
                            // Drops the one blank line each entry ends with: MKLog("A`B") is
                            // written as a timestamp line, A, B and a blank line, and reads back
                            // as "A`B".
                            if (msgLines.Count > 0 && msgLines[msgLines.Count - 1].Length == 0)
                                msgLines.RemoveAt(msgLines.Count - 1);

                            mMKLogs.Add(new NCError(arrLogs[i], 0, "", string.Join("`", msgLines)));
                            // Moves i to the last consumed line so that the loop's increment lands
                            // on the next timestamp line.
                            i = j - 1;
                        }
                    }
                }

                return mMKLogs;
            }

            set
            {
                mMKLogs = value;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Write message to log file
        /// </summary>
        /// <param name="flag">flag string</param>
        /// <param name="message">messsage</param>
        static void WriteToLogFile(string flag, string message, string sourceFile, int sourceLineNumber)
        {
            // Builds one entry: an optional "path(line): " prefix, a timestamp with milliseconds
            // plus sTimeZone, then a line break, the flag and the message. The closing line break
            // together with WriteLine's own leaves a blank line after the entry.
            StringBuilder finalMessage = new StringBuilder();
            if (LogSettings.IncludeSourceCodeInfo)
                finalMessage.Append(sourceFile + "(" + sourceLineNumber.ToString() + "): ");

            finalMessage.Append(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss:fff ", CultureInfo.InvariantCulture) + sTimeZone);

            finalMessage.AppendFormat(" \n{0} {1}\n", flag, message);
            // The lock keeps entries from concurrent callers from interleaving; the path is
            // recomputed from the current date on each write, so after midnight entries go to the
            // next day's folder.
            lock (sLockObject)
            {
                try
                {
                    using (StreamWriter sw = new StreamWriter(LogSettings.LogFilePath, true))
                    {
                        sw.WriteLine(finalMessage);
                        sw.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Open or write failures go to ReportError, which does nothing if it already
                    // ran within the last minute.
                    Log.ReportError(ex);
                }
            }
        }

        /// <summary>
        /// Write message to NC log file
        /// </summary>
        /// <param name="errMsg">messsage</param>
        static void WriteToLumiMeasureLogFile(string errMsg)
        {
            StringBuilder finalMessage = new StringBuilder();

            // The pattern is formatted with the current culture, so the date separator follows
            // that culture. The entry is "time, message", and the explicit line break plus
            // WriteLine's leave a blank line after it.
            string datetime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
            finalMessage.Append(datetime + ", "+errMsg + "\n");

            lock (sLock3Object)
            {
                try
                {
                    using (StreamWriter sw = new StreamWriter(LogSettings.LumiMeasureLogFilePath, true))
                    {
                        sw.WriteLine(finalMessage);
                        sw.Close();
                    }
                }
                catch (Exception ex)
                {
                    Log.ReportError(ex);
                }
            }
        }

        /// <summary>
        /// Write message to NC log file
        /// </summary>
        /// <param name="errMsg">messsage</param>
        static void WriteToMKLogFile(string errMsg)
        {
            StringBuilder finalMessage = new StringBuilder();

            string datetime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
            finalMessage.AppendLine(datetime);


            // Each backtick-separated piece goes on its own line, and the MKLogs loader joins them
            // back with a backtick; a message with no backtick becomes one line.
            var arrErrMsg = errMsg.Split('`');
            foreach (var err in arrErrMsg)
            {
                finalMessage.AppendLine(err);
            }

            lock (sLock4Object)
            {
                try
                {
                    using (StreamWriter sw = new StreamWriter(LogSettings.MKLogFilePath, true))
                    {
                        sw.WriteLine(finalMessage);
                        sw.Close();
                    }
                }
                catch (Exception ex)
                {
                    Log.ReportError(ex);
                }
            }
        }

        /// <summary>
        /// Write message to NC log file
        /// </summary>
        /// <param name="id">id</param>
        /// <param name="errNum">error number</param>
        /// <param name="errMsg">messsage</param>
        static void WriteToNCLogFile(int id, string errNum, string errMsg)
        {
            StringBuilder finalMessage = new StringBuilder();

            string datetime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
            // Writes "time, id, errNum, errMsg" with a space after each comma, the layout the
            // NCErrors loader splits into four fields. An errNum containing a comma would be read
            // back split at that comma.
            finalMessage.Append($"{datetime}, {id}, {errNum}, {errMsg}\n");

            lock (sLock2Object)
            {
                try
                {
                    using (StreamWriter sw = new StreamWriter(LogSettings.NCLogFilePath, true))
                    {
                        sw.WriteLine(finalMessage);
                        sw.Close();
                    }
                }
                catch (Exception ex)
                {
                    Log.ReportError(ex);
                }
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Log error message
        /// </summary>
        /// <param name="sectionName">Section Name</param>
        /// <param name="message">Message</param>
        /// <param name="sourceFilePath">Source File</param>
        /// <param name="sourceLineNumber">Source Line Number</param>
        public static void Error(EModule sectionName, string message,
            [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            // LogFalconSections is indexed directly, so a section missing from that dictionary
            // throws KeyNotFoundException; LogSettings.Init adds missing sections. The compiler
            // fills the caller's file path and line through the Caller attributes.
            if (LogSettings.LogFalconSections[sectionName])
                WriteToLogFile("ERROR:", message, Path.GetFullPath(sourceFilePath), sourceLineNumber);
        }

        /// <summary>
        /// Log Info message.
        /// </summary>
        /// <param name="sectionName">Section Name.</param>
        /// <param name="message">Message.</param>
        /// <param name="sourceFilePath">The source file path.</param>
        /// <param name="sourceLineNumber">The source line number.</param>
        public static void Info(EModule sectionName, string message,
            [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            // Same gate and entry layout as Error, with the INFO: flag.
            if (LogSettings.LogFalconSections[sectionName])
                WriteToLogFile("INFO:", message, Path.GetFullPath(sourceFilePath), sourceLineNumber);
        }

        /// <summary>
        /// Lumi measuremnet log.
        /// </summary>
        /// <param name="errMsg">Message.</param>
        public static void LumiMeasureLog(string errMsg)
        {
            // Adds to the list before writing. Reading LumiMeasureLogs may load the day's file for
            // the first time, and a load after the write would pick up the new line as well as the
            // added entry. The in-memory timestamp uses the invariant culture with milliseconds,
            // while the file gets seconds only.
            LumiMeasureLogs.Add(new NCError(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss:fff ", CultureInfo.InvariantCulture), 0, "", errMsg));
            WriteToLumiMeasureLogFile(errMsg);
        }

        /// <summary>
        /// Marking message log.
        /// </summary>
        /// <param name="errMsg">Message.</param>
        public static void MKLog(string errMsg)
        {
            // Same add-then-write order as LumiMeasureLog, so a first-time load of MKLogs happens
            // before the new entry reaches the file; the cached entry keeps its backticks.
            MKLogs.Add(new NCError(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss:fff ", CultureInfo.InvariantCulture), 0, "", errMsg));
            WriteToMKLogFile(errMsg);
        }

        /// <summary>
        /// NC error log.
        /// </summary>
        /// <param name="id">Id.</param>
        /// <param name="errNum">Error num.</param>
        /// <param name="errMsg">Message.</param>
        public static void NCError(int id, string errNum, string errMsg)
        {
            // Same add-then-write order. The cached entry holds errNum and errMsg without the
            // leading spaces that an entry reloaded from the file would have.
            NCErrors.Add(new NCError(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss:fff ", CultureInfo.InvariantCulture), id, errNum, errMsg));
            WriteToNCLogFile(id, errNum, errMsg);
        }

        /// <summary>
        /// Writes a crash report and a zipped backup for an exception, but only when more than a
        /// minute has passed since its last report; otherwise it returns at once.
        /// </summary>
        public static void ReportError(Exception exception)
        {
            if (sLastReport.AddMinutes(1) < DateTime.Now)
            {
                // Stamped before any work, so a nested call returns at once instead of producing a
                // second report; one example is a failing WriteToLogFile during the Info call at
                // the end of ZipContents.
                sLastReport = DateTime.Now;
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("App=\"Vulcan\" Build=\"{0}\"", Lib.SettingsVersion).AppendLine();
                sb.AppendFormat("Time=\"{0}\" Machine=\"{1}\" OS=\"{2}\"", DateTime.Now, Environment.MachineName, Environment.OSVersion).AppendLine();
                // Environment.WorkingSet is in bytes, and dividing by 1048576 (2^20) gives whole
                // megabytes: 209715200 bytes gives 200mb.
                sb.AppendFormat("User=\"{1}\" WorkingSet=\"{0}mb\" Uptime=\"{2}min\"", Environment.WorkingSet / 1048576, Environment.UserName, (int)(DateTime.Now - sStart).TotalMinutes).AppendLine();
                sb.Append(exception.Message).AppendLine();
                // Appending a null inner message adds nothing, which leaves an empty line.
                sb.Append(exception.InnerException?.Message).AppendLine();
                try
                {
                    StackTrace st = new StackTrace(exception);
                    StackFrame[] sfs = st.GetFrames();
                    foreach (StackFrame sf in sfs)
                    {
                        System.Reflection.MethodBase method = sf.GetMethod();
                        string className = method.ReflectedType.FullName;
                        string dllName = Path.ChangeExtension(method.Module.ScopeName, null);
                        // Frames from the four listed modules, matched by lower-cased module name
                        // without extension, are written in detail; every other frame gets only
                        // class and method name.
                        if (new string[] { "cuilib", "camlib", "vulcan", "lasertableconfigurator" }.Contains(dllName.ToLower()))
                        {
                            bool bFirst = true;
                            // The IL offset is printed as four hex digits, so offset 26 becomes
                            // 001a; the parameter types and names follow.
                            sb.AppendFormat("  {0,4:x4} {1}.{2} (", sf.GetILOffset(), className, method.Name);
                            foreach (System.Reflection.ParameterInfo pi in method.GetParameters())
                            {
                                if (!bFirst)
                                    sb.Append(", ");
                                sb.AppendFormat("{0} {1}", pi.ParameterType.Name, pi.Name);
                                bFirst = false;
                            }
                            sb.Append(")").Append(Environment.NewLine);
                        }
                        else
                            sb.AppendFormat("  {0}.{1} (...){2}", className, method.Name, Environment.NewLine);
                    }
                }
                catch (Exception e)
                {
                    // If walking the frames throws, the text gathered so far is kept and the
                    // exception's own StackTrace string is appended.
                    sb.AppendLine();
                    sb.Append("Error in obtaining stack trace " + e.ToString());
                    sb.Append("Original exception stack trace is");
                    sb.Append(exception.StackTrace);
                }

                DateTime d = DateTime.Now;
                string sMessageDir = new FileInfo(LogSettings.LogFilePath).DirectoryName;

                if (!Directory.Exists(sMessageDir))
                    Directory.CreateDirectory(sMessageDir);

                // The crash file sits next to the day's main log and is named from the time, to
                // the second, and Lib.SettingsVersion.
                string sFileCrashlog = Path.Combine(sMessageDir, string.Format("VulcanCrash-{0}-{1}.txt", d.ToString("yyMMdd-HHmmss"), Lib.SettingsVersion));
                File.WriteAllText(sFileCrashlog, sb.ToString());

                // Save backup of settings in Program Data
                if (!Directory.Exists(Lib.ProgramBackUpPath))
                    Directory.CreateDirectory(Lib.ProgramBackUpPath);

                string backUpFolder = "";
                DateTime dateTime = DateTime.Now;
                // The day folder is named with the de-DE short date pattern, which contains no
                // slashes. Each report then gets a BackUp_ subfolder named by hour, minute and
                // second.
                if (!Directory.Exists(backUpFolder = Path.Combine(Lib.ProgramBackUpPath, dateTime.ToString("d", CultureInfo.CreateSpecificCulture("de-DE")))))
                {
                    Directory.CreateDirectory(backUpFolder);
                }

                backUpFolder += @"\BackUp_" + dateTime.ToString("H-mm-ss");
                if (!Directory.Exists(backUpFolder))
                    Directory.CreateDirectory(backUpFolder);

                // ZipContents turns the subfolder into a zip beside it and removes the folder.
                ZipContents(new List<string>() { Lib.ProgramDataPath, Lib.ProgramLogPath }, backUpFolder);

                // Opens the crash file in notepad.exe as a separate process.
                Process.Start("notepad.exe", sFileCrashlog);
            }
        }

        /// <summary>
        /// Log Warning message.
        /// </summary>
        /// <param name="sectionName">Section Name.</param>
        /// <param name="message">Message.</param>
        /// <param name="sourceFilePath">The source file path.</param>
        /// <param name="sourceLineNumber">The source line number.</param>
        public static void Warn(EModule sectionName, string message,
            [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            if (LogSettings.LogFalconSections[sectionName])
                WriteToLogFile("WARN:", message, Path.GetFullPath(sourceFilePath), sourceLineNumber);
        }

        public static void ZipContents(List<string> files, string backUpFolder)
        {
            // Each source path goes to Lib.CopyDirectory with a target inside backUpFolder named
            // after the path's last component.
            files.ForEach(x => Lib.CopyDirectory(x, backUpFolder + "\\" + Path.GetFileName(x)));

            // The zip is written as a sibling file named backUpFolder plus .zip, and the folder is
            // then deleted recursively, so only the zip remains.
            System.IO.Compression.ZipFile.CreateFromDirectory(backUpFolder, backUpFolder + ".zip");
            Directory.Delete(backUpFolder, true);

            // This goes through WriteToLogFile, so it is written only while Diagnostics is
            // switched on.
            Info(EModule.Diagnostics, "Backup is done");
        }
        #endregion
    }
}
