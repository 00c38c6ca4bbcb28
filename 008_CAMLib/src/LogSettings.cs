/*
 * Holds the switches and paths the logging code reads: whether entries carry source file and line,
 * which sections are logged, and where each kind of log file lives. Every path getter rebuilds
 * Year/Month/Day folders under Lib.ProgramLogPath from the current date and creates them if
 * needed, so callers get the new day's folder after midnight. Init adds sections missing from a
 * replaced section dictionary. SetLogFilePath creates the day's main log file under a Log folder
 * beside Lib.ProgramDataPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CAMLib
{
    public static class LogSettings
    {
        #region Variables

        static bool sIncludeSrcInfo = true;
        /// <summary>
        /// Starts with every EModule section switched on.
        /// </summary>
        static Dictionary<Log.EModule, bool> sModules = LoadSections();
        /// <summary>
        /// This field and the three after it are rewritten by their getters on each call and only
        /// hold the last computed path.
        /// </summary>
        static string sFilePath = string.Empty;
        static string sNCFilePath = string.Empty;
        static string sLumiMeasureLogFilePath = string.Empty;
        static string sMKLogFilePath = string.Empty;

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether include source code info in the log.
        /// </summary>
        public static bool IncludeSourceCodeInfo
        {
            get { return sIncludeSrcInfo; }
            set { sIncludeSrcInfo = value; }
        }

        /// <summary>
        /// Gets or sets sections to log.
        /// </summary>
        public static Dictionary<Log.EModule, bool> LogFalconSections
        {
            get { return sModules; }
            set { sModules = value; }
        }

        /// <summary>
        /// Gets log file path.
        /// </summary>
        public static string LogFilePath
        {
            get
            {
                DateTime date = DateTime.Now;
                // The parts are not zero-padded: on the ninth day of a month the folder ends in 9
                // and the file is 9.Log.
                sFilePath = Path.Combine(Lib.ProgramLogPath, date.Year.ToString(), date.Month.ToString(), date.Day.ToString());
                if (!Directory.Exists(sFilePath))
                    Directory.CreateDirectory(sFilePath);

                sFilePath = Path.Combine(sFilePath, date.Day.ToString() + ".Log");
                return sFilePath;
            }
        }

        /// <summary>
        /// Gets NC log file path.
        /// </summary>
        public static string NCLogFilePath
        {
            get
            {
                DateTime date = DateTime.Now;
                sNCFilePath = Path.Combine(Lib.ProgramLogPath, date.Year.ToString(), date.Month.ToString(), date.Day.ToString());
                if (!Directory.Exists(sNCFilePath))
                    Directory.CreateDirectory(sNCFilePath);
                // The NC, LumiMeasure and MK logs share the main log's day folder and differ only
                // by file name.
                sNCFilePath = Path.Combine(sNCFilePath, "errorlog.txt");
                return sNCFilePath;
            }
        }

        /// <summary>
        /// Gets lumi measuremnet log path.
        /// </summary>
        public static string LumiMeasureLogFilePath
        {
            get
            {
                DateTime date = DateTime.Now;
                sLumiMeasureLogFilePath = Path.Combine(Lib.ProgramLogPath, date.Year.ToString(), date.Month.ToString(), date.Day.ToString());
                if (!Directory.Exists(sLumiMeasureLogFilePath))
                    Directory.CreateDirectory(sLumiMeasureLogFilePath);
                sLumiMeasureLogFilePath = Path.Combine(sLumiMeasureLogFilePath, "LumiMeasurelog.txt");
                return sLumiMeasureLogFilePath;
            }
        }

        /// <summary>
        /// Gets Marking log file path.
        /// </summary>
        public static string MKLogFilePath
        {
            get
            {
                DateTime date = DateTime.Now;
                sMKLogFilePath = Path.Combine(Lib.ProgramLogPath, date.Year.ToString(), date.Month.ToString(), date.Day.ToString());
                if (!Directory.Exists(sMKLogFilePath))
                    Directory.CreateDirectory(sMKLogFilePath);
                sMKLogFilePath = Path.Combine(sMKLogFilePath, "MKlog.txt");
                return sMKLogFilePath;
            }
        }
        #endregion

        #region Private Methods

        static Dictionary<Log.EModule, bool> LoadSections()
        {
            return Enum.GetValues(typeof(Log.EModule)).OfType<Log.EModule>().ToDictionary(x => x, y => true);
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Initialize this object
        /// </summary>
        public static void Init()
        {
            var loadedSections = LoadSections();
            // Equal counts are taken as complete and nothing changes. Otherwise each missing
            // section is added as enabled and existing switches are kept; a dictionary holding six
            // of the eight sections gains the other two set to true.
            if (loadedSections.Count == LogFalconSections.Count)
                return;

            for (int index = 0; index < loadedSections.Count; index++)
            {
                KeyValuePair<Log.EModule, bool> sectionKV = loadedSections.ElementAt(index);
                if (!sModules.ContainsKey(sectionKV.Key))
                    sModules.Add(sectionKV.Key, sectionKV.Value);
            }
        }

        /// <summary>
        /// Sets log file path.
        /// </summary>
        public static void SetLogFilePath()
        {
            DateTime date = DateTime.Now;
            // Path.Combine keeps the ".." as written, and the file system resolves it when the
            // folder is created.
            sFilePath = Path.Combine(Path.Combine(Lib.ProgramDataPath, @"..\Log"), date.Year.ToString(), date.Month.ToString(), date.Day.ToString());
            Directory.CreateDirectory(sFilePath);
            sFilePath = Path.Combine(sFilePath, date.Day.ToString() + ".Log");
            // AppendText creates the file if it is missing without truncating an existing one, and
            // disposing the writer at once releases the file.
            File.AppendText(sFilePath).Dispose();
        }
        #endregion
    }
}
