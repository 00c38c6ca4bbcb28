/*
 * Gathers the application's shared static state and helpers: default file locations and runtime
 * settings, message and key tables loaded from text files and embedded resources, reading and
 * rewriting of a binary work offset file, boolean flags kept in a machine config file, and a chain
 * of command handlers. The loaders read PLCTextPath and the language of CAMLibLangUtils at call
 * time. They use the language's file first and fall back to the EN one. CNCDefinedErrMsgs,
 * WorkOffset and LTTMetadata load on first read and then cache the result, and InitPLCMessages
 * clears the error message cache so the next read reloads it. The visibility flags are not cached:
 * every get and set goes to the config file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Flux.API;

namespace CAMLib
{
    public static class Lib
    {
        public const double EPSILON = 1e-06;
        public const double ZoomFactor = 1.1;
        public static double MaxWireJointDist = 3d;

        /// <summary>
        /// Copies a directory tree: files first, then each subdirectory through a recursive call. A
        /// missing source throws DirectoryNotFoundException. FileInfo.CopyTo is called without
        /// overwrite, so a file already at the target makes the copy throw part way through.
        /// </summary>
        public static void CopyDirectory(string sourceDir, string destinationDir)
        {
            var dir = new DirectoryInfo(sourceDir);
            if (!dir.Exists) throw new DirectoryNotFoundException("Source directory not found: " + dir.FullName);
            // Subdirectories are listed before the destination is created, so a destination placed
            // inside the source is not picked up at this level.
            DirectoryInfo[] dirs = dir.GetDirectories();
            Directory.CreateDirectory(destinationDir);
            foreach (FileInfo file in dir.GetFiles())
            {
                string targetFilePath = System.IO.Path.Combine(destinationDir, file.Name);
                file.CopyTo(targetFilePath);
            }
            foreach (DirectoryInfo subDir in dirs)
            {
                string newDestinationDir = System.IO.Path.Combine(destinationDir, subDir.Name);
                CopyDirectory(subDir.FullName, newDestinationDir);
            }
        }
        public static void Init() => Library.Init(ELib.Vulcan);

        /// <summary>
        /// Picks a contour's drawing color from its cut process and, for cutting, from its contour
        /// size. Any process or size that no case matches keeps the gray default. A non-null plines
        /// argument skips the selected color, so a selected contour draws in its process color.
        /// </summary>
        public static Color32 GetColor(NCContour contour, IEnumerable<Pline> plines = null)
        {
            // A null contour returns Lux.Color only while the theme flag tested here is set.
            if (contour == null && IsOBVIBEXTheme) return Lux.Color;
            if (plines == null && contour != null && contour.IsSelected) return new Color32(0, 191, 255);
            Color32 clr = new Color32(89, 89, 89);
            // The null-conditional gives null when CutMethod is null, which matches no case and
            // leaves the default.
            switch (contour.CutMethod?.Process)
            {
                case ECutProcess.Cutting:
                case ECutProcess.SpecialCutting:
                    switch (contour.CutMethod.Contour)
                    {
                        case EContourType.Large:
                            clr = new Color32(0, 80, 0);
                            break;
                        case EContourType.Medium:
                            clr = new Color32(192, 0, 87);
                            break;
                        case EContourType.Small:
                            clr = new Color32(255, 87, 87);
                            break;
                    }
                    break;
                case ECutProcess.Marking:
                case ECutProcess.SpecialMarking:
                    clr = new Color32(80, 0, 0);
                    break;
                case ECutProcess.Evapourating: // evapourating
                    clr = new Color32(128, 128, 180);
                    break;
            }
            return clr;
        }

        /// <summary>
        /// Raised with the offset file path before CreateWorkOffset reads the file, and by
        /// WriteWorkOffset when the file does not exist, so subscribers can place the file at that
        /// path.
        /// </summary>
        public static event Action<String> GetOffsetFile;

        /// <summary>
        /// Rewrites the header and value area of the work offset file. The file is read whole. Then
        /// 249 records, each holding one double per entry of AvailableAxes, are read and written
        /// back at the same offsets. Finally the first lenName header bytes are set to the axis
        /// letters followed by spaces.
        /// </summary>
        private static void CreateWorkOffset()
        {
            GetOffsetFile?.Invoke(sOffsetPath);
            List<double[]> data = new List<double[]>();
            var content = File.ReadAllBytes(sOffsetPath).ToList();
            int lenName = IsLatestFirmware ? 32 : 16;
            int lenValue = 8;
            // Records are lenName * lenValue bytes apart. With 16-byte names, record i starts at
            // 256 + 128 * i; with 32-byte names, at 384 + 256 * i.
            int startValueIdx = 128 + (lenName * lenValue);
            int offsetCount = 249;
            string[] possibleAxes = { "X", "Y", "Z", "C", "U", "V", "W", "A", "B", "u", "v", "w", "x", "y", "z", "a", "b", "c" };
            List<string> axes = new List<string>();
            // Axis names missing from possibleAxes become empty strings, so they still take a
            // value slot in every record.
            foreach (string ax in AvailableAxes) axes.Add(possibleAxes.Contains(ax) ? ax : "");
            int axisCount = axes.Count;
            for (int i = 0, offset = startValueIdx; i < offsetCount; i++, offset += (lenName * lenValue))
            {
                double[] vals = new double[axisCount];
                for (int j = 0, valOffset = offset; j < axisCount; j++, valOffset += lenValue) vals[j] = BitConverter.ToDouble(content.ToArray(), valOffset);
                data.Add(vals);
            }
            // k counts value writes across all records and selects the header byte handled with
            // each one. The first axisCount writes set axis letters, the following ones up to
            // lenName set spaces, and later ones change nothing. Example with axes X, Y, Z and
            // 16-byte names: bytes 0 to 2 become X, Y, Z and bytes 3 to 15 become spaces.
            int k = 0;
            for (int i = 0; i < offsetCount; i++)
            {
                var vals = data[i];
                int valOffset = startValueIdx + (i * lenName * lenValue);
                for (int j = 0; j < axisCount; j++)
                {
                    var bytes = BitConverter.GetBytes(vals[j]);
                    for (int b = 0; b < lenValue; b++)
                    {
                        // Grows the byte list when a value byte falls past its end, so the store
                        // below has an index to write to.
                        int ofst = valOffset + b;{
                            if (ofst + 1 > content.Count)
                            {
                                var arr = content.ToArray();
                            Array.Resize(ref arr, ofst + 1);
                                content=arr.ToList();
                            }
                        }
                        content[ofst] = bytes[b];
                    }
                    if (k < axisCount)
                    {
                        // Only the first byte of the axis name's ASCII encoding goes into header
                        // byte k.
                        if (!CAMLibLangUtils.IsBlank(axes[j])) // Blank axis keeps the original value
                            content[k] = Encoding.ASCII.GetBytes(axes[j])[0];
                        k++;
                    }
                    else
                    {
                        if (k < lenName) content[k] = 32; // Space
                        k++;
                    }
                    valOffset += lenValue;
                }
            }
            // Header and values replace the file contents in a single write.
            File.WriteAllBytes(sOffsetPath, content.ToArray());
        }

        private static List<Tuple<string, string, string, string, string>> mCNCErrMsgs;
        public static string MachineID { get; set; }
        public static string CNCName { get; set; }
        public static string ControllerIP { get; set; }
        public static short NCPgmNumber { get; set; } = -1;
        public static bool IsTesting { get; set; } = false;
        public static bool IsAutoHomingNeeded { get; set; } = false;
        public static string MKFileName { get; set; }
        public static List<Tuple<int, string>> CNCErrMsgs = new List<Tuple<int, string>>();
        /// <summary>
        /// Loads the five-part error messages on first read and keeps them until InitPLCMessages
        /// clears the cache.
        /// </summary>
        public static List<Tuple<string, string, string, string, string>> CNCDefinedErrMsgs
        {
            get
            {
                if (mCNCErrMsgs == null) mCNCErrMsgs = GetCNCErrorMsgs();
                return mCNCErrMsgs;
            }
        }
        public static bool IsPortraitMode { get; set; }
        /// <summary>
        /// Builds the error message list from the entry assembly's embedded text resources and from
        /// the PLC error files. ReadErrorFileContent drops any entry whose three code parts repeat
        /// an earlier one, so reading order sets precedence: language-specific resources first,
        /// then language-neutral resources, then the language's PLC file, then the EN PLC file.
        /// </summary>
        private static List<Tuple<string, string, string, string, string>> GetCNCErrorMsgs()
        {
            List<Tuple<string, string, string, string, string>> ncErrors = new List<Tuple<string, string, string, string, string>>();
            // Interpolation gives the enum member's name, such as EN, which is used in both
            // resource names and folder names.
            string language = $"{CAMLibLangUtils.Language}";
            Assembly assembly = Assembly.GetEntryAssembly();
            List<string> defaultLines = new List<string>();
            // Every manifest resource is opened, but only the two language-neutral error resources
            // and the two for the current language are read.
            foreach (string resName in assembly.GetManifestResourceNames())
            {
                Stream stream = assembly.GetManifestResourceStream(resName);
                if (resName == "Vulcan.Res.Lang.HMI_Error.txt" || resName == "Vulcan.Res.Lang.NC_Error.txt")
                    defaultLines.AddRange(Extension.ReadAllLines(stream));
                else if (resName == "Vulcan.Res.Lang." + language + ".HMI_Error.txt" || resName == "Vulcan.Res.Lang." + language + ".NC_Error.txt")
                    ReadErrorFileContent(null, Extension.ReadAllLines(stream).ToArray());
            }
            // Language-neutral lines are parsed after the language-specific ones, so they only
            // fill codes the language left out.
            ReadErrorFileContent(null, defaultLines.ToArray());
        string PLCPath = System.IO.Path.Combine( PLCTextPath, language + "\\Error_PLC.txt");
        if (File.Exists(PLCPath))
                ReadErrorFileContent(PLCPath);
            // For any language other than EN, the EN PLC file adds codes that the language's PLC
            // file lacks.
            if (language != "EN")
            {
                string enPLCPath = System.IO.Path.Combine(PLCTextPath, "EN\\Error_PLC.txt");
                if (File.Exists(enPLCPath)) ReadErrorFileContent(enPLCPath);
            }
            return ncErrors;

        // Parses lines containing := into (main code, sub code, variant, first text, second text).
        // It reads the file when a path is given and otherwise uses content. Example:
        // 1.2.3,"Title:=Text" gives ("1", "2", "3", "Title", "Text"), with the comma after the
        // variant trimmed. A line lacking a quote, three dotted code parts or a := inside the
        // quotes makes the indexing throw.
        void ReadErrorFileContent(string file, string[] content = null)
        {
            if (file != null) content = File.ReadAllLines(file);
            foreach (string line in content)
            {
                if (line.Contains(":="))
                {
                    var alarmParts = line.Split('"');
                    var codeParts = alarmParts[0].Split('.');
                    var msgParts = alarmParts[1].Split(":=");
                    string mainCode = codeParts[0];
                    string subCode = codeParts[1];
                    string variant = codeParts[2].Trim(',');
                    // A code triple that is already present keeps its first text, and the repeat
                    // is skipped.
                    if (ncErrors.FirstOrDefault(x => x.Item1 == mainCode && x.Item2 == subCode && x.Item3 == variant) != null)
                    {
                        continue;
                    }
                    ncErrors.Add(new Tuple<string, string, string, string, string>(mainCode, subCode, variant, msgParts[0], msgParts[1]));
                }
            }
        }
        }
        /// <summary>
        /// Get/set Right Portrait settings
        /// </summary>
        public static Tuple<double, double> WorkOffset
        {
            // The first read loads the pair from the file; later reads return the cached pair
            // without rereading.
            get
            {
                if (mWorkOffset == null) mWorkOffset = GetWorkOffset();
                return mWorkOffset;
            }
            // Setting null rewrites the file through CreateWorkOffset and reloads the pair from
            // it. Any other value is written into the file's first record.
            set
            {
                mWorkOffset = value;
                if (mWorkOffset == null) mWorkOffset = GetWorkOffset(true);
                else WriteWorkOffset();
                return;
            }
        }
        private static Tuple<double, double> mWorkOffset;
        /// <summary>
        /// Returns the first two doubles (C, then Z) of the first record, where WriteWorkOffset puts
        /// them. With iReload, or when the file is absent, the file is rewritten first.
        /// </summary>
        private static Tuple<double, double> GetWorkOffset(bool iReload = false)
        {
            if (iReload || !File.Exists(sOffsetPath)) CreateWorkOffset();
            sOffsetData = File.ReadAllBytes(sOffsetPath);
            var idx = 128 + ((IsLatestFirmware ? 32 : 16) * 8);
            double cVal = BitConverter.ToDouble(sOffsetData, idx);
            idx += sizeof(double);
            double zVal = BitConverter.ToDouble(sOffsetData, idx);
            return Tuple.Create(cVal, zVal);
        }
        /// <summary>
        /// Holds the bytes last read from the offset file, shared by GetWorkOffset and
        /// WriteWorkOffset; each of them reads the file again before using it.
        /// </summary>
        private static byte[] sOffsetData;
        /// <summary>
        /// Set Work Offset for Right Portrait
        /// item1 - C, item2 - Z
        /// </summary>
        private static void WriteWorkOffset()
        {
            // The file is read right after the event, so if no subscriber creates it, ReadAllBytes
            // throws FileNotFoundException.
            if (!File.Exists(sOffsetPath)) GetOffsetFile?.Invoke(sOffsetPath);
            sOffsetData = File.ReadAllBytes(sOffsetPath);
            var cVal = mWorkOffset.Item1;
            var bytes = BitConverter.GetBytes(cVal);
            int lenName = IsLatestFirmware ? 32 : 16;
            int lenValue = 8;
            // The first record starts here: 128 + 16 * 8 = 256 on older firmware, 384 on the latest.
            int idx = 128 + (lenName * lenValue);
            for (int j = 0; j < lenValue; j++) sOffsetData[idx + j] = bytes[j];
            idx += lenValue; // on to second double
            var zVal = mWorkOffset.Item2;
            bytes = BitConverter.GetBytes(zVal);
            for (int j = 0; j < lenValue; j++) sOffsetData[idx + j] = bytes[j];
            idx += lenValue; // on to third double
            // The record's third value is set to zero on every write. With 16-byte names, C takes
            // bytes 256 to 263, Z takes 264 to 271 and this zero takes 272 to 279.
            var uVal = 0.0;
            bytes = BitConverter.GetBytes(uVal);
            for (int j = 0; j < lenValue; j++) sOffsetData[idx + j] = bytes[j];
            File.WriteAllBytes(sOffsetPath, sOffsetData);
        }
        /// <summary>
        /// Filled and merged by InitPLCMessages: PLCStaticMessages and PLCShowMessages come from
        /// lines starting with 01020, and PLCMessages from all other numeric lines.
        /// </summary>
        public static Dictionary<int, string> PLCStaticMessages = new Dictionary<int, string>();
        public static Dictionary<int, string> PLCMessages = new Dictionary<int, string>();
        public static Dictionary<int, string> PLCShowMessages = new Dictionary<int, string>();
        public static List<Tuple<int, string, string>> MachineControlInfo { get; private set; }
        public static List<Tuple<int, string, string>> ProgramSelectionInfo { get; private set; }
        public static List<Tuple<int, string, string>> PalletControlInfo { get; private set; }
        public static List<Tuple<int, string, string>> ServicePrgInfo { get; private set; }
        public static List<(short Bit, short Status, int MessageIdx, bool IsUrgent)> HMIKeys { get; set; }
        public static List<(short Bit, short Status, int MessageIdx, bool IsUrgent)> PLCKeys { get; set; }
        public static List<Tuple<int, string>> SPHelpTexts { get; private set; }
        public static Size2 WorkArea { get; set; }
        public static bool IsOBVIBEXTheme { get; set; }
        public static bool IsTrumpfLTTDB { get; set; }
        public static int DBPageId { get; set; }
        public static bool IsAxisKORDownload { get; set; }
        /// <summary>
        /// Reads the four key lists from the language's Keys_PLC.txt, sorted by section header,
        /// then the service program help texts from SP_Help.txt. Each call replaces the lists. The
        /// exception is a missing language key file with lists already loaded: then the method
        /// returns at once and keeps them.
        /// </summary>
        public static void GetPLCKeysInfo()
        {

            ELangCode language = CAMLibLangUtils.Language;
            string plcInfoFile = System.IO.Path.Combine( PLCTextPath,$"{language}\\Keys_PLC.txt");
            // With no file for the language and nothing loaded yet, the EN file is used; if that
            // is missing too, ReadAllLines throws.
            if (!File.Exists(plcInfoFile))
            {
                if (MachineControlInfo != null) return;
            plcInfoFile = System.IO.Path.Combine( PLCTextPath,"EN\\Keys_PLC.txt");
            }
            string[] info = File.ReadAllLines(plcInfoFile);
            MachineControlInfo = new List<Tuple<int, string, string>>();
            ProgramSelectionInfo = new List<Tuple<int, string, string>>();
            PalletControlInfo = new List<Tuple<int, string, string>>();
            ServicePrgInfo = new List<Tuple<int, string, string>>();
            SPHelpTexts = new List<Tuple<int, string>>();
            for (int i = 0; i < info.Length; i++)
            {
                string line = info[i];
                // Feed consumes the section's lines and returns the index just before the next
                // header, so this loop's increment lands on that header.
                if (line.Contains("[MachineControl]")) i = Feed(i, 0, ref info);
                else if (line.Contains("[ProgramSelection]")) i = Feed(i, 1, ref info);
                else if (line.Contains("[PalletControl]")) i = Feed(i, 2, ref info);
                else if (line.Contains("[ServiceProgram]")) i = Feed(i, 3, ref info);
            }
            // When the language's help file is missing, the EN file is read instead.
            string spHelpFile = System.IO.Path.Combine( PLCTextPath,$"{language}\\SP_Help.txt");
            if (!File.Exists(spHelpFile))
            {
                if (SPHelpTexts.Count != 0) return;
            spHelpFile = System.IO.Path.Combine( PLCTextPath,"EN\\SP_Help.txt");
            }
            var content = File.ReadAllLines(spHelpFile);
            for (int i = 0; i < content.Length; i++)
            {
                // Each line holds an index and a quoted text separated by a comma. A line with no
                // comma, or an index that is not a number, throws. Each bullet in the text is
                // moved onto a new line.
                var arr = content[i].Split(',');
                var msgIdx = int.Parse(arr[0]);
                var msg = arr[1].Trim('"').Replace("•", "\n•");
                // A file of exactly ten lines is read as a single entry: the first line's text is
                // followed by the other nine lines, joined by new lines, and the loop stops after
                // it.
                if (content.Length == 10)
                {
                    var nl = Environment.NewLine;
                    msg += nl +  string.Join(nl, content[1..]);
                }
                // An index of 1000 is stored as 3000; every other index is stored as read.
                SPHelpTexts.Add(new Tuple<int, string>(msgIdx == 1000 ? 3000 : msgIdx, msg));
                if (content.Length == 10) break;
            }
        }
        /// <summary>
        /// Reads the entries after the section header at i, up to the next line starting with [ or
        /// the end of the file. It appends them to the list chosen by idx: 0 machine control, 1
        /// program selection, 2 pallet control, 3 service program. An entry such as
        /// 12,"Start:=Starts the cycle" becomes (12, "Start", "Starts the cycle").
        /// </summary>
        private static int Feed(int i, int idx, ref string[] info)
        {
            string line;
            var subQueue = new List<Tuple<int, string, string>>();
            for (i++; i < info.Length && !(line = info[i]).StartsWith("["); i++)
            {
                string[] singleLine = line.Trim().Split(",");
                // Lines that do not split into exactly two parts at commas are skipped, including
                // blank lines and texts that contain a comma.
                if (singleLine.Length != 2)
                {
                    continue;
                }
                string[] vals = singleLine[1].Trim('"').Split(":=");
                // A value without exactly one := ends the section early. The remaining lines of
                // the section are then passed over by the caller, which only looks for headers.
                if (vals.Length != 2)
                {
                    break;
                }
                subQueue.Add(new Tuple<int, string, string>(
                    Convert.ToInt32(singleLine[0].Trim('"')), vals[0].Trim('"'), vals[1]));
            }
            if (idx == 0)
                MachineControlInfo.AddRange(subQueue);
            else if (idx == 1) ProgramSelectionInfo.AddRange(subQueue);
            else if (idx == 2) PalletControlInfo.AddRange(subQueue);
            else if (idx == 3) ServicePrgInfo.AddRange(subQueue);
            // At this point i is on the next header, on the line that ended the section, or one
            // past the end. Returning i - 1 lets the caller's increment reach that line. Example:
            // header at 5, entries at 6 to 8, next header at 9: i ends at 9, 8 is returned and the
            // caller continues at 9.
            return i - 1;
        }

        /// <summary>
        /// Loads the current language's hint messages into the three PLC dictionaries and fills
        /// gaps from the EN file. It also clears the error message cache so CNCDefinedErrMsgs
        /// reloads for the current language on its next read.
        /// </summary>
        public static void InitPLCMessages()
        {
            mCNCErrMsgs = null;
            ELangCode language = CAMLibLangUtils.Language;
            string hintsFile = System.IO.Path.Combine(PLCTextPath, $"{language}\\Hints_PLC.txt");
            // If the language file is missing, the dictionaries stay as they were; if it exists,
            // they are replaced by newly built ones.
            if (File.Exists(hintsFile)) ParseHints(File.ReadAllLines(hintsFile), out PLCStaticMessages, out PLCMessages, out PLCShowMessages);
            // TryAdd keeps the language file's entries, so EN only adds keys that are absent. Here
            // the EN file must exist, or ReadAllLines throws.
            if (language != ELangCode.EN)
            {
                ParseHints(File.ReadAllLines(System.IO.Path.Combine(PLCTextPath, "EN\\Hints_PLC.txt")), out var enStaticMsgs, out var enMsgs, out var enShowMsgs);
                foreach (var pair in enStaticMsgs) PLCStaticMessages.TryAdd(pair.Key, pair.Value);
                foreach (var pair in enMsgs) PLCMessages.TryAdd(pair.Key, pair.Value);
                foreach (var pair in enShowMsgs) PLCShowMessages.TryAdd(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Removes every bracket and double quote from a line, then splits it at its first comma
        /// into a numeric key and a text. Lines starting with 01020 go into two maps: the digits
        /// after those five characters key staticMsgs, and the whole number keys showMsgs. So
        /// 01020123,"Text" gives staticMsgs[123] and showMsgs[1020123]. A repeated key makes
        /// Dictionary.Add throw.
        /// </summary>
        private static void ParseHints(string[] hints, out Dictionary<int, string> staticMsgs, out Dictionary<int, string> msgs, out Dictionary<int, string> showMsgs)
        {
            staticMsgs = new Dictionary<int, string>();
            msgs = new Dictionary<int, string>();
            showMsgs = new Dictionary<int, string>();
            foreach (string hint in hints)
            {
                string line = hint.Replace("[", "").Replace("]", "").Replace("\"", "");
                // The prefix test looks at the raw line, so a line that opens with a bracket or
                // quote is not treated as one of these.
                if (hint.StartsWith("01020"))
                {
                    string[] values = line.Split(new[] { ',' }, 2);
                    string key = values[0].Substring(5);
                    staticMsgs.Add(int.Parse(key), values[1].Trim('"'));
                    showMsgs.Add(int.Parse(values[0]), values[1].Trim('"'));
                }
                else
                {
                    string[] values = line.Split(new[] { ',' }, 2);
                    // Leading zeros are removed before parsing. Keys that still do not parse, such
                    // as section names, are skipped.
                    string key = values[0].TrimStart('0');
                    if (int.TryParse(key, out int msgIdx)) msgs.Add(msgIdx, values[1].Trim('"').Trim());
                }
            }
        }

        public static void RefreshConfig()
        {
            Flux.API.Settings.RefreshConfig();
        }

        /// <summary>
        /// Parses LTTMetaData into pairs on first read and keeps the result. Nothing in the class
        /// clears it, so later changes to LTTMetaData are not seen here.
        /// </summary>
        public static List<Tuple<string, string>> LTTMetadata
        {
            get
            {
                if (sLTTMetadata == null) sLTTMetadata = GetLTTMetadata();
                return sLTTMetadata;
            }
        }

        private static List<Tuple<string, string>> sLTTMetadata;
        private static List<Tuple<string, string>> GetLTTMetadata()
        {
            List<Tuple<string, string>> content = new List<Tuple<string, string>>();
            foreach (string line in LTTMetaData)
            {
                // Blank lines become empty pairs, so the list keeps one entry per source line.
                if (string.IsNullOrWhiteSpace(line))
                {
                    content.Add(new Tuple<string, string>("", ""));
                    continue;
                }

                // A line without a semicolon makes parts[1] throw, and anything after a second
                // semicolon is dropped.
                var parts = line.Split(";");
                content.Add(new Tuple<string, string>(parts[0], parts[1]));
            }
            return content;
        }

        /// <summary>
        /// Reads the machine config file on every call. It returns the flag from the first line
        /// whose text before the first dash equals name exactly, case included. A name that is not
        /// found gives false.
        /// </summary>
        private static bool GetValue(string name)
        {
            var mcfg = File.ReadAllLines(Lib.MachineConfigPath);
            var val = false;
            foreach (var item in mcfg)
            {
                var tmp = item.Split('-');
                if (tmp[0] == name)
                {
                    // Convert.ToBoolean accepts True or False in any letter case and throws on
                    // other text, so a line such as SheetVisibility-yes fails.
                    val = Convert.ToBoolean(tmp[1]);
                    break;
                }
            }
            return val;
        }
        /// <summary>
        /// Rewrites the whole config file, placing name-value, such as SheetVisibility-True, in the
        /// first line that starts with the name regardless of case, or appending it at the end.
        /// </summary>
        private static void SetValue(string name, bool value)
        {
            var data = File.ReadAllLines(MachineConfigPath).ToList();
            var idx = data.FindIndex(a => a.ToLower().StartsWith(name.ToLower()));
            var item = $"{name}-{value}";
            if (idx == -1) data.Add(item);
            else data[idx] = item;
            File.WriteAllLines(MachineConfigPath, data);
        }
        /// <summary>
        /// Each read and each write of this flag goes straight to the config file through GetValue
        /// and SetValue.
        /// </summary>
        public static bool SheetVisibility
        {
            get => GetValue("SheetVisibility");
            set => SetValue("SheetVisibility", value);
        }
        public static bool MachineVisibility
        {
            get => GetValue("MachineVisibility");
            set => SetValue("MachineVisibility", value);
        }
        public static bool TraverseVisibility
        {
            get => GetValue("TraverseVisibility");
            set => SetValue("TraverseVisibility", value);
        }
        /// <summary>
        /// Default locations; each can be reassigned, and the loaders here use whatever value is
        /// current when they run.
        /// </summary>
        public static string ProgramDataPath { get; set; } = "C:\\ProgramData\\Lanmetec\\Vulcan\\Data";
        public static string PLCTextPath { get; set; } = "C:\\ProgramData\\Lanmetec\\Vulcan\\Data\\Text";
        public static string ProgramsPath { get; set; } = "C:\\ProgramData\\Lanmetec\\Vulcan\\Programs";
        public static string ZyklenPath { get; set; } = "C:\\ProgramData\\Lanmetec\\Vulcan\\Programs\\Zyklen";
        public static string DXFProgramsPath { get; set; } = "C:\\ProgramData\\Lanmetec\\Vulcan\\Programs\\2DFlats";
        public static string ProgramLogPath { get; set; } = "C:\\ProgramData\\Lanmetec\\Vulcan\\Log";
        public static string ProgramBackUpPath { get; set; } = "C:\\ProgramData\\Lanmetec\\Vulcan\\BackUp";
        public static string MachineConfigPath { get; set; } = "C:\\ProgramData\\Lanmetec\\Vulcan\\Data\\MachineInfo.config";
        public static string PLCMiscParamsPath { get; set; } = "C:\\ProgramData\\Lanmetec\\Vulcan\\Data\\Cfg\\MiscCtrlParam.bin";
        public static string PLCSectionsParamsPath { get; set; } = "C:\\ProgramData\\Lanmetec\\Vulcan\\Data\\Cfg\\sections.cfg";
        public static string PLCSplittersParamsPath { get; set; } = "C:\\ProgramData\\Lanmetec\\Vulcan\\Data\\Cfg\\splitters.cfg";
        public static string PLCRampCycleDataPath { get; private set; } = "C:\\ProgramData\\Lanmetec\\Vulcan\\Data\\Cfg\\RampCycle.bin";
        public static string SOffsetPath { get; set; } = "C:\\ProgramData\\Lanmetec\\Vulcan\\Data\\S_OFFSETS.WSK";
        public static string LTTDataPath { get; set; } = "C:\\ProgramData\\Lanmetec\\Vulcan\\Data\\LDM\\LDM-Cloud_TC49.lttBin";
        public static string LTTDefaultsDataPath { get; set; } = "C:\\ProgramData\\Lanmetec\\Vulcan\\Data\\LDM\\Defaults.lttBin";
        public static string LTTTrumpfDefaultsDataPath { get; set; } = "C:\\ProgramData\\Lanmetec\\Vulcan\\Data\\LDM\\ValdanoDefaults.lttBin";
        public static string EXperimentalIniPath { get; set; } = "C:\\ProgramData\\Lanmetec\\Vulcan\\Data\\Experimental.ini";
        public static string ProductionPlanPath { get; set; } = "C:\\ProgramData\\Lanmetec\\Vulcan\\Programs\\ProductionPlan";
        public static string ProductionPlanCurlPath { get; set; } = "C:\\ProgramData\\Lanmetec\\Vulcan\\Data\\ProductionPlan.curl";
        public static string DINsPath { get; set; } = "C:\\ProgramData\\Lanmetec\\Vulcan\\Programs\\DINs";
        public static string LDMPath { get; set; } = "C:\\ProgramData\\Lanmetec\\Vulcan\\Data\\LDM";
        public static string CfgPath { get; set; } = "C:\\ProgramData\\Lanmetec\\Vulcan\\Data\\Cfg";
       public static string MK2Path { get; set; } = "C:\\ProgramData\\Lanmetec\\Vulcan\\Data\\Cfg\\Misc.mk";
        /// <summary>
        /// Follows SOffsetPath.
        /// </summary>
        private static string sOffsetPath => SOffsetPath;
        public static string SettingsVersion { get; set; }
        public static EUserRole UserRole { get; set; }
        public static List<string> AvailableAxes { get; set; }
        public static string PLCVersion { get; set; }
        public static string FirmwareVersion { get; set; }
        public static string OEMPLCVersion { get; set; }
        public static string DefinedPLCVersion => "2.46.1";
        public static string LTTBinVersion => "OBVIBEX LTT: V3";
        public static bool IsLatestFirmware { get; set; }

        public static string[] LTTMetaData { get; set; }
        public enum EUserRole { Operator, Setter, Programmer}
        /// <summary>
        /// Highest priority item is appended at the end.
        /// </summary>
        private static readonly List<CmdHandler> mHandlers = new List<CmdHandler>();
        /// <summary>
        /// Appends the handler as the newest and therefore highest-priority entry. Only an
        /// immediate repeat of the last handler is ignored; a handler already present further down
        /// is added a second time.
        /// </summary>
        public static void AddCmdHandler(CmdHandler handler)
        {
            if (mHandlers.Count > 0 && mHandlers.Last() == handler) return;
            mHandlers.Add(handler);
        }
        /// <summary>
        /// Offers the command to handlers from newest to oldest and stops at the first one that
        /// returns true. With A added before B, B sees the command first, and A sees it only if B
        /// returns false. Returns false when no handler takes it, including when none is
        /// registered.
        /// </summary>
        public static bool IssueCmd(ECmd cmd, params object[] args)
        {
            for (int i = mHandlers.Count - 1; i >= 0; i--)
                if (mHandlers[i](cmd, args)) return true;

            return false;
        }
        /// <summary>
        /// Passes an empty array, so handlers get no null args from this overload.
        /// </summary>
        public static bool IssueCmd(ECmd cmd) => IssueCmd(cmd, new object[] { });

        /// <summary>
        /// List.Remove takes out only the first, oldest occurrence of a handler that was added more
        /// than once.
        /// </summary>
        public static void RemoveHandler(CmdHandler handler) => mHandlers.Remove(handler);

        public static bool ShowPLCServiceMsgs
        {
            // The Programmer role always sees service messages, whatever the stored flag holds.
            get => sShowPLCServiceMsgs || UserRole == EUserRole.Programmer;
            set
            {
                sShowPLCServiceMsgs = value;
            }
        }
        public static byte LoadingType { get; set; }
        private static bool sShowPLCServiceMsgs;
        public static bool IsLORMETORTheme { get; set; }
        public static bool IsNanoJointNotSupported { get; set; }
        /// <summary>
        /// Runs the action synchronously on the WPF application's dispatcher and waits for it to
        /// finish. Without a current Application the action is dropped and nothing runs.
        /// </summary>
        public static void UIExec(Action act)
        {
            if (System.Windows.Application.Current == null) return;
            System.Windows.Application.Current.Dispatcher.Invoke(act);
        }
    }
}
