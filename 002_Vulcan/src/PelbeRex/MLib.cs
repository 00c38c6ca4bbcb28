/*
 * Loads, caches, compares and saves the machine settings tree, and pushes derived data to the
 * controller. Settings is a lazily loaded, lock-guarded list whose slots hold general settings
 * (0), the axis list (1), a technology group (2) and a PLC group (3); LoadSettings fills it from
 * the curl file and then overwrites the misc control parameters and the exhaust sections and
 * splitters from side files. SaveSettings diffs the cached list against a new one through
 * CompareProperties before writing, so it loads Settings first if needed. GenerateMK writes laser
 * P-fields, rebuilds the MK file, replaces it only when its bytes change and downloads it with a
 * ten-second limit. The reboot method runs a fixed prompt-and-reply script over port 23, reading
 * with ReadToString into one shared static buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using CAMLib;
using CUILib;
using Vulcan;
using Flux.API;

#pragma warning disable

namespace PelbeRex
{
    public class MLib
    {
        /// <summary>
        /// Serializes the first load in the Settings getter so that two threads reaching a null
        /// cache do not both call LoadSettings.
        /// </summary>
        private static readonly object sSettingsObj = new object();
        
        /// <summary>
        /// Fallback used by the reboot method when Lib.ControllerIP does not parse as an IP
        /// address.
        /// </summary>
        private const string DefaultIP = "192.168.100.100";

        // Controller operation modes for IMachine.SetOperationMode.
        public static class OperationMode
        {
            public const int Setup = 1, Automatic = 3;
        }

        /// <summary>
        /// Receive buffer for ReadToString, created on first use through BufferData; being static,
        /// it is one buffer for every caller.
        /// </summary>
        private static byte[]      sBufferData;
        public static List<string> UsedAxisNames = new List<string>();
        /// <summary>
        /// Curl file used by both LoadSettings and SaveSettings, so a saved list is what the next
        /// load reads back.
        /// </summary>
        private static string      sSettingsPath = Path.Combine(Lib.ProgramDataPath, "Settings.curl");

        /// <summary>
        /// Pairs a LaserTechSettings property name with its controller P-field number (760 to 782
        /// in sequence). GenerateMK looks each name up with GetProperty, so every name must match a
        /// public property of LaserTechSettings exactly.
        /// </summary>
        private static List<Tuple<string, UInt16>> sLaserTechParams = new List<Tuple<string, UInt16>>
        {
            new Tuple<string, ushort>("XAxisParkPos", 760),
            new Tuple<string, ushort>("YAxisParkPos", 761),
            new Tuple<string, ushort>("TestRunFeedrate", 762),
            new Tuple<string, ushort>("FrogJumpAdjustDistance", 763),
            new Tuple<string, ushort>("FrogJumpAdjustTime", 764),
            new Tuple<string, ushort>("ContourEndControlTimeOff", 765),
            new Tuple<string, ushort>("ContourEndParameterTimeOff", 766),
            new Tuple<string, ushort>("DelayBeforeStartOfCut", 767),
            new Tuple<string, ushort>("DelayAfterEndOfCut", 768),
            new Tuple<string, ushort>("LaserStartDelay", 769),
            new Tuple<string, ushort>("HighPressureValve", 770),
            new Tuple<string, ushort>("LowPressureValve", 771),
            new Tuple<string, ushort>("GasPressureDifferenceToGenerateError", 772),
            new Tuple<string, ushort>("HighPressureToCleanKerf", 773),
            new Tuple<string, ushort>("FocusRefVoltage", 774),
            new Tuple<string, ushort>("FocusOffsetVoltage", 775),
            new Tuple<string, ushort>("ContourLengthForNozzleCleaning", 776),
            new Tuple<string, ushort>("HeightControlSensorGain", 777),
            new Tuple<string, ushort>("HeightControlRetractSpeed", 778),
            new Tuple<string, ushort>("CollisionDelayTime", 779),
            new Tuple<string, ushort>("GasIdlePurgePressure", 780),
            new Tuple<string, ushort>("ZaxisNegativeLimit", 781),
            new Tuple<string, ushort>("ExhaustLagTimeToStop", 782)
        };

        /// <summary>
        /// Builds MiscControlParams from up to three sources. A text file at path wins; it is
        /// imported once, written to newPath as binary and deleted. Without it, the binary at
        /// Lib.PLCMiscParamsPath is read. Any property whose id has no record there falls back to
        /// the defaults file named by defaultsPath inside the extracted archive. LoadSettings
        /// passes Lib.PLCMiscParamsPath as newPath, so the binary written on import is the one read
        /// on later loads.
        /// </summary>
        public static MiscControlParams ComputeMiscParams(string path, string defaultsPath, string newPath)
        {
            MiscControlParams    par       = new MiscControlParams();
            List<Tuple<ushort, float>> recipeTuples = new List<Tuple<ushort, float>>();
            List<Tuple<ushort, float>> defTuples    = new List<Tuple<ushort, float>>();
            // Property names whose values are stored as integers; other names are turned into
            // bools, enums or rounded doubles in the second loop.
            var integers = new string[]
            {
                "Gas_Pressure_Adjust_Steps",
                "ED_Stopper_Num_X",
                "ED_Stopper_Num_Y",
                "MinWarningLevel",
                "MaxWarningLevel",
                "MinErrorLevel",
                "MaxErrorLevel",
                "WarnLimit",
                "ErrorLimit",
                "MinBeamOnOrOffTime"
            };

            // The archive path is relative, so it is resolved against the process's current
            // directory.
            ZipArchive archive = new ZipArchive(File.OpenRead("Vulcan.wad"));
            string           tempFolder = Path.Combine(Lib.ProgramDataPath, "VulcanWad");
            // Any earlier extraction is removed first because ExtractToDirectory throws when a
            // target file already exists.
            if (Directory.Exists(tempFolder))
            {
                Directory.Delete(tempFolder, true);
            }

            archive.ExtractToDirectory(tempFolder);

            // The defaults file is a flat run of 6-byte records, a 2-byte id then a 4-byte float,
            // read until the stream ends; a trailing partial record makes ReadSingle throw
            // EndOfStreamException.
            using (var fileStream = File.Open(Path.Combine(tempFolder, "Res", "comm", "cfg", defaultsPath),
                                        FileMode.Open))
            using (var binReader = new BinaryReader(fileStream))
            {
                while (binReader.BaseStream.Position != binReader.BaseStream.Length)
                {
                    defTuples.Add(new Tuple<ushort, float>(binReader.ReadUInt16(), binReader.ReadSingle()));
                }
            }
            // The extracted copy is no longer needed once the defaults are held in defTuples.
            Directory.Delete(tempFolder, true);

            if (File.Exists(path))
            {
                List<string> strs = File.ReadAllLines(path).ToList();
                PropertyInfo[] props = par.GetType().GetProperties();
                foreach (PropertyInfo p in props)
                {
                    // Takes the first line that contains the property name anywhere, ignoring
                    // case, so line order decides which line wins when one name occurs inside
                    // another line.
                    string val = strs.FirstOrDefault(x => x.Contains(p.Name, StringComparison.InvariantCultureIgnoreCase));
                    string pname = p.Name;
                    // Names that GetMiscParamId does not know get id 0, and that id is written out
                    // like any other.
                    var key = GetMiscParamId(pname);
                    if (val != null)
                    {
                        // Expects "name=value;..." and keeps only the text between the first '='
                        // and the next ';'. A matching line without '=' throws here. The value
                        // is read with a dot decimal separator whatever the culture.
                        recipeTuples.Add(new Tuple<ushort, float>(key, Convert.ToSingle(val.Split('=')[1].Split(';')[0], CultureInfo.InvariantCulture)));
                    }
                }

                // The binary file is rewritten only when it is absent or can be opened
                // exclusively; otherwise the text values are still used for this run and the text
                // file is kept, so the next load imports it again.
                if (!File.Exists(newPath) || !IsFileLocked(newPath))
                {
                    // FileMode.Create truncates an existing file; records are written in property
                    // order with the same id-plus-float layout that the readers expect.
                    FileStream fileStream = File.Open(newPath, FileMode.Create);
                    using (var binWriter = new BinaryWriter(fileStream))
                    {
                        foreach (var tuple in recipeTuples)
                        {
                            binWriter.Write(tuple.Item1);
                            binWriter.Write(tuple.Item2);
                        }
                    }

                    // Deleting the text file makes every later load take the binary branch below.
                    File.Delete(path);
                }
            }
            else if (File.Exists(Lib.PLCMiscParamsPath))
            {
                // Used only when no text file exists; if neither file exists, every value comes
                // from defTuples.
                using (var fileStream = File.Open(Lib.PLCMiscParamsPath, FileMode.Open))
                using (var binReader = new BinaryReader(fileStream))
                {
                    while (binReader.BaseStream.Position != binReader.BaseStream.Length)
                    {
                        recipeTuples.Add(new Tuple<ushort, float>(binReader.ReadUInt16(), binReader.ReadSingle()));
                    }
                }
            }

            // These are set as ushort. Convert.ToUInt16 on a float rounds to the nearest integer,
            // ties to even, and throws OverflowException for negatives or values above 65535.
            string[] nonNegativeIntegers = {"WarnLimit", "ErrorLimit", "MinBeamOnOrOffTime"};
            string[] bools = new string[]
            {
                "ED_HS_Calib_Active",
                "SheetOriginPtAck",
                "IsFilterSensor",
                "StopTheProgramIfDirty",
                "IsCalibrationOn",
                "IsPilotDiodeInstalled"
            };

            // For each property the stored record with its id is used, else the default record; a
            // property found in neither keeps the value set by the MiscControlParams constructor.
            foreach (var prop in par.GetType().GetProperties())
            {
                string name = prop.Name;
                var key = GetMiscParamId(name);
                var tup = recipeTuples.FirstOrDefault(x => x.Item1 == key);
                if (tup == null)
                {
                    tup = defTuples.FirstOrDefault(x => x.Item1 == key);
                }

                if (tup != null)
                {
                    var val = tup.Item2;
                    if (integers.Contains(name))
                    {
                        if (nonNegativeIntegers.Contains(name))
                        {
                            prop.SetValue(par, Convert.ToUInt16(val));
                        }
                        else if (double.TryParse(val.ToString(), out double val1))
                        {
                            prop.SetValue(par, (int)Math.Round(val1));
                        }
                        else
                        {
                            prop.SetValue(par, Convert.ToInt32(val));
                        }
                    }
                    else if (bools.Contains(name))
                    {
                        // Only exactly 1 gives true; 0.5 or 2 both give false.
                        prop.SetValue(par, val == 1);
                    }
                    else if (name == "ControlMethod")
                    {
                        // Any non-zero value, not only 1, maps to Current.
                        prop.SetValue(par, val == 0 ? MiscControlParams.EControlMethod.Voltage : MiscControlParams.EControlMethod.Current);
                    }
                    else if (name == "Fwd_Rev_Btn_Func_Type")
                    {
                        prop.SetValue(par, val == 0 ? MiscControlParams.EFwdRevBtnFuncType.Jog : MiscControlParams.EFwdRevBtnFuncType.Auto);
                    }
                    else if (name == "SheetStopPosition")
                    {
                        // Cast after rounding, so 1.6 gives the enum member with value 2; a number
                        // with no member is kept as that number.
                        prop.SetValue(par, (MiscControlParams.ESheetStopPosition)Math.Round(val));
                    }
                    else if (name == "GasConfiguration")
                    {
                        prop.SetValue(par, (MiscControlParams.EGasConfiguration)Math.Round(val));
                    }
                    else if (name == "LPGOnDelay")
                    {
                        // Uses five decimals where other doubles use two, so small delays such as
                        // 0.00025 are not rounded to 0.
                        prop.SetValue(par, Math.Round(val, 5)); // round to prevent long decimal parsing error
                    }
                    else
                    {
                        // Rounding removes the float-to-double widening noise: 0.1f widens to
                        // 0.100000001490116 and is stored as 0.1.
                        prop.SetValue(par, Math.Round(val, 2));
                    }
                }
            }

            return par;
        }

        /// <summary>
        /// Maps a MiscControlParams property name to the record id used in both the defaults file
        /// and the stored binary. Matching is exact and case-sensitive, and any other name returns
        /// 0. Changing an id here leaves values stored under the old id unread, so those properties
        /// fall back to their defaults.
        /// </summary>
        public static ushort GetMiscParamId(string name)
        {
            ushort key = 0;
            switch (name)
            {
                case "Max_Override_Adjust_Value":
                    key = 1;
                    break;
                case "HC_Min_Height_For_2Steps":
                    key = 11;
                    break;
                case "Num_Of_Lub_Valves":
                    key = 21;
                    break;
                case "X_Lub_Feedrate":
                    key = 22;
                    break;
                case "Y_Lub_Feedrate":
                    key = 23;
                    break;
                case "Lub_On_Delay":
                    key = 24;
                    break;
                case "MinBeamOnOrOffTime":
                    key = 41;
                    break;
                case "AWSControlDelayTime":
                    key = 42;
                    break;
                case "Max_Gas_Pressure_Adjust":
                    key = 51;
                    break;
                case "Gas_Pressure_Adjust_Steps":
                    key = 52;
                    break;
                case "HC_Off_Dist_Slow_Speed":
                    key = 61;
                    break;
                case "TipTouchOffsetValue":
                    key = 62;
                    break;
                case "ED_Slot_Start_Point_X":
                    key = 81;
                    break;
                case "ED_Slot_Start_Point_Y":
                    key = 82;
                    break;
                case "ED_Slot_Equi_Distance_X":
                    key = 83;
                    break;
                case "ED_Slot_Peak_Peak_Dist_Y":
                    key = 84;
                    break;
                case "ED_X_Offset":
                    key = 85;
                    break;
                case "ED_Y_Offset":
                    key = 86;
                    break;
                case "ED_Feedrate":
                    key = 87;
                    break;
                case "ED_HS_Calib_Active":
                    key = 88;
                    break;
                case "SheetOriginPtAck":
                    key = 89;
                    break;
                case "XAxisStartPosition":
                    key = 90;
                    break;
                case "YAxisStartPosition":
                    key = 91;
                    break;
                case "SheetStopPosition":
                    key = 92;
                    break;
                case "IsPilotDiodeInstalled":
                    key = 93;
                    break;
                case "ED_Stopper_Num_X":
                    key = 121;
                    break;
                case "ED_Stopper_Num_Y":
                    key = 122;
                    break;
                case "ED_Stopper_Len_X":
                    key = 123;
                    break;
                case "ED_Stopper_Wid_Y":
                    key = 124;
                    break;
                case "ED_Stop1_Dist_Org_X":
                    key = 125;
                    break;
                case "ED_Stop1_Dist_Stop2_X":
                    key = 126;
                    break;
                case "ED_Stop2_Dist_Stop3_X":
                    key = 127;
                    break;
                case "ED_Stop1_Dist_Org_Y":
                    key = 128;
                    break;
                case "ED_Stop1_Dist_Stop2_Y":
                    key = 129;
                    break;
                case "ED_Stop2_Dist_Stop3_Y":
                    key = 130;
                    break;
                case "Num_Of_Anti_Blow_Valves":
                    key = 151;
                    break;
                case "Anti_Blow_Valve_On_Time":
                    key = 152;
                    break;
                case "Anti_Blow_Valve_Wait_Time":
                    key = 153;
                    break;
                case "IsFilterSensor":
                    key = 154;
                    break;
                case "OfflineAntiBlowLagTime":
                    key = 155;
                    break;
                case "GasConfiguration":
                    key = 199;
                    break;
                case "IsCalibrationOn":
                    key = 200;
                    break;
                case "HP_Gas_Regulator_Command_Correction":
                    key = 201;
                    break;
                case "HP_Gas_Regulator_Feedback_Correction":
                    key = 202;
                    break;
                case "LP_Gas_Regulator_Command_Correction":
                    key = 203;
                    break;
                case "LP_Gas_Regulator_Feedback_Correction":
                    key = 204;
                    break;
                case "Up_Solenoid_Off_Delay_Time":
                    key = 221;
                    break;
                case "Down_Solenoid_Off_Delay_Time":
                    key = 222;
                    break;
                case "Hyd_Motor_Off_Delay_Time":
                    key = 223;
                    break;
                case "Hyd_Motor_ON_Max_Time_Out":
                    key = 224;
                    break;
                case "Fwd_Rev_Fast_Move_Time_Out":
                    key = 225;
                    break;
                case "Fwd_Rev_Slow_Move_Time_Out":
                    key = 226;
                    break;
                case "Fwd_Rev_Btn_Func_Type":
                    key = 227;
                    break;
                case "NozClean_X_Offset":
                    key = 251;
                    break;
                case "NozClean_Y_Offset":
                    key = 252;
                    break;
                case "NozClean_Z_Offset":
                    key = 253;
                    break;
                case "HS_Calib_X_Offset":
                    key = 254;
                    break;
                case "HS_Calib_Y_Offset":
                    key = 255;
                    break;
                case "Sensor_Insert_Temperature":
                    key = 301;
                    break;
                case "Plasma_Value_Percentage":
                    key = 302;
                    break;
                case "Protective_Window_Temperature":
                    key = 303;
                    break;
                case "Collimating_Lens_Temperature":
                    key = 304;
                    break;
                case "Focal_Lens_Temperature":
                    key = 305;
                    break;
                case "Cutting_Head_Temperature":
                    key = 306;
                    break;
                case "Diffusion_Light_Level":
                    key = 307;
                    break;
                case "Set_Torque_Value_Opening":
                    key = 401;
                    break;
                case "Set_Torque_Value_Closing":
                    key = 402;
                    break;
                case "Opening_Delay_Time":
                    key = 403;
                    break;
                case "Closing_Delay_Time":
                    key = 404;
                    break;
                case "Unwinding_Nozzle_Position":
                    key = 405;
                    break;
                case "ControlMethod":
                    key = 501;
                    break;
                case "MaxPressure":
                    key = 502;
                    break;
                case "LPGOnDelay":
                    key = 600;
                    break;
                case "LPGOffDelay":
                    key = 601;
                    break;
                case "MinWarningLevel":
                    key = 700;
                    break;
                case "MaxWarningLevel":
                    key = 701;
                    break;
                case "MinErrorLevel":
                    key = 702;
                    break;
                case "MaxErrorLevel":
                    key = 703;
                    break;
                case "OfflineBrokenFactor":
                    key = 800;
                    break;
                case "OnlineBrokenFactor":
                    key = 801;
                    break;
                case "WarnLimit":
                    key = 802;
                    break;
                case "ErrorLimit":
                    key = 803;
                    break;
                case "DelayTimeToReportWarn":
                    key = 804;
                    break;
                case "StopTheProgramIfDirty":
                    key = 805;
                    break;
            }

            return key;
        }

        /// <summary>
        /// Appends "prefix+Property: old --&gt; new" for every differing public, non-indexed
        /// property. Both objects are walked by position, so they must share the same type and
        /// property order; props2[i] throws if obj2 has fewer properties.
        /// </summary>
        static void CompareProperties(object obj, object obj2, string name, ref List<string> log)
        {
            // A null on either side logs nothing, so every change beneath a missing object goes
            // unreported.
            if (obj == null || obj2 == null)
            {
                return;
            }

            // Indexed properties are filtered out because GetValue without index arguments would
            // throw on them.
            var props1               = obj.GetType().GetPropertiesByOrder(BindingFlags.Public | BindingFlags.Instance).Where(y => y.GetIndexParameters().Length ==  0).ToList();
            var props2               = obj2.GetType().GetPropertiesByOrder(BindingFlags.Public | BindingFlags.Instance).Where(z => z.GetIndexParameters().Length == 0).ToList();
            
            for (int i = 0; i < props1.Count; i++)
            {
                var p1 = props1[i];
                var p2 = props2[i];

                // Only obj's property is checked for SkipAttribute; the matching property on obj2
                // is not.
                if (p1.GetCustomAttribute<SkipAttribute>() != null)
                {
                    continue;
                }

                var val1 = p1.GetValue(obj);
                var val2 = p2.GetValue(obj2);

                // Sections are compared pairwise up to the shorter list, so added or removed
                // entries are not logged. Each entry's name becomes the prefix, for example
                // "Section 1-Xon: 10 --> 12".
                if (val1 is List<Section> sections1)
                {
                    var sections2 = val2 as List<Section>;
                    var count     = Math.Min(sections1.Count, sections2.Count);
                    for (var j = 0; j < count; j++)
                    {
                        CompareProperties(sections1[j], sections2[j], sections1[j].SectionName +  "-", ref log);
                    }
                }
                else if (val1 is List<Splitter> splitters)
                {
                    var splitters2 = val2 as List<Splitter>;
                    var count      = Math.Min(splitters.Count, splitters2.Count);
                    for (var j = 0; j < count; j++)
                    {
                        CompareProperties(splitters[j], splitters2[j], splitters[j].SplitterName + "-", ref log);
                    }
                }
                else if (val1 is PLCKeyType key1)
                {
                    // If val2 is not a PLCKeyType, the cast yields null and the recursive call
                    // returns without logging.
                    CompareProperties(key1, val2 as PLCKeyType, key1.Name + "-", ref log);
                }
                else
                {
                    // Leaves are compared through ToString, so an object whose ToString returns
                    // only its type name reports no change even when its contents differ. A null
                    // beside an empty string does count as a change.
                    var s1 = val1?.ToString();
                    var s2 = val2?.ToString();
                    if (s1 != s2)
                    {
                        log.Add($"{name}{p1.Name}: {s1} --> {s2}");
                    }
                }
            }
        }
        
        /// <summary>
        /// Allocated on first access and reused afterwards.
        /// </summary>
        private static byte[] BufferData => sBufferData ?? (sBufferData = new Byte[256]);
        /// <summary>
        /// Tries to open the file with FileMode.Open, which requests read-write access. Any
        /// failure, whether a sharing conflict, missing rights or a missing file, returns true;
        /// ComputeMiscParams calls it only after checking that the file exists.
        /// </summary>
        public static bool IsFileLocked(string path)
        {
            try
            {
                using (FileStream s = new FileStream(path, FileMode.Open))
                {
                    s.Close();
                }
            }
            catch
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// With iLog set, it diffs the cached Settings against settings slot by slot, writes one
        /// log entry and then saves. Passing the cached list itself makes every comparison equal
        /// and nothing is logged. The save does not replace sSettings; ClearSettings drops the
        /// cache so the next read reloads from disk.
        /// </summary>
        public static void SaveSettings(List<object> settings, bool iLog = true)
        {
            List<string> log = new List<string>();
            if (iLog)
            {
                var g  = Settings[0] as GenSettings;
                var g2 = settings[0] as GenSettings;
                // Only MachineSettings and Display are compared in the general slot.
                CompareProperties(g.MachineSettings, g2.MachineSettings, "", ref log);
                CompareProperties(g.Display, g2.Display, "", ref log);

                var axes  = Settings[1] as List<AxisSettings>;
                var axes2 = settings[1] as List<AxisSettings>;
                // Axes are compared by index up to the shorter list, so an added or removed axis
                // produces no entry.
                var count = Math.Min(axes.Count, axes2.Count);
                for (int i = 0; i < count; i++)
                {
                    CompareProperties(axes[i], axes2[i], "", ref log);
                }

                var group      = Settings[2] as List<object>;
                var technology = group[0] as TechnologySettings;
                group = settings[2] as List<object>;
                var technology2 = group[0] as TechnologySettings;
                // The technology object is walked one level down, and each property value is
                // diffed on its own; the ExhaustSystem section and splitter lists are reached this
                // way.
                var p           = technology.GetType().GetPropertiesByOrder(BindingFlags.Public | BindingFlags.Instance).Where(a => a.GetIndexParameters().Length == 0).ToList();
                var p2          = technology2.GetType().GetPropertiesByOrder(BindingFlags.Public | BindingFlags.Instance).Where(a => a.GetIndexParameters().Length == 0).ToList();
                for (var i = 0; i < p.Count; i++)
                {
                    CompareProperties(p[i].GetValue(technology), p2[i].GetValue(technology2), "", ref log);

                }

                var plcGroup = Settings[3] as List<object>;
                var plcSettings = plcGroup[0] as PLCSettings;
                plcGroup = settings[3] as List<object>;
                var plcSettings2 = plcGroup[0] as PLCSettings;

                var plcProps = plcSettings.GetType().GetPropertiesByOrder(BindingFlags.Public | BindingFlags.Instance).Where(a => a.GetIndexParameters().Length == 0).ToList();
                var plcProps2 = plcSettings2.GetType().GetPropertiesByOrder(BindingFlags.Public | BindingFlags.Instance).Where(a => a.GetIndexParameters().Length == 0).ToList();
                for (var i = 0; i < plcProps.Count; i++)
                {
                    // The PLC group is walked the same way, so its keys and options are diffed
                    // property by property.
                    CompareProperties(plcProps[i].GetValue(plcSettings), plcProps2[i].GetValue(plcSettings2), "", ref log);

                }

                if (log.Count > 0)
                {
                    // All differences are joined with a backtick into a single log entry; nothing
                    // is logged when there are none.
                    Log.MKLog(string.Join('`', log));
                }
            }
            // Runs whether or not iLog is set.
            Flux.API.Sys.SaveCurl(settings, sSettingsPath);
        }

        /// <summary>
        /// Expects the curl file to hold a List&lt;object&gt; with at least four slots.
        /// MiscControlParams and ExhaustSystem are rebuilt from their side files on every load,
        /// replacing whatever the curl file held for them.
        /// </summary>
        public static List<object> LoadSettings()
        {
            List<object> settings       = Flux.API.Sys.LoadCurl(sSettingsPath) as List<object>;
            // If this text file is present, ComputeMiscParams imports it once into the binary and
            // deletes it.
            string       defMksLocation = @"C:\ProgramData\Lanmetec\Vulcan\Data\Cfg\MiscCtrlParam.cfg";
            (settings[3] as List<object>)[0].As<PLCSettings>().MiscControlParams = ComputeMiscParams(defMksLocation, "MiscCtrlParam.bin", Lib.PLCMiscParamsPath);

            string secsPath = Lib.PLCSectionsParamsPath;
            var    secs     = new List<Section>();
            if (File.Exists(secsPath))
            {
                // Sections are named from 1 in line order. Each line must have at least four
                // ';'-separated fields, or split[3] throws IndexOutOfRangeException. A missing
                // file gives an empty list.
                int i = 1;
                foreach (string l in File.ReadAllLines(secsPath))
                {
                    var split = l.Split(';');
                    var sec   = new Section {SectionName = $"Section {i}", Xon = split[0], Xoff = split[1], Yon = split[2], Yoff = split[3]};
                    secs.Add(sec);
                    i++;
                }
            }

            string spltPath = Lib.PLCSplittersParamsPath;
            var    splits   = new List<Splitter>();
            if (File.Exists(spltPath))
            {
                // Same format and numbering as the sections file.
                int i = 1;
                foreach (string l in File.ReadAllLines(spltPath))
                {
                    var split = l.Split(';');
                    var splt  = new Splitter { SplitterName = $"Splitter {i}", Xon = split[0], Xoff = split[1], Yon = split[2], Yoff = split[3] };
                    splits.Add(splt);
                    i++;
                }
            }

            (settings[2] as List<object>)[0].As<TechnologySettings>().ExhaustSystem = new ExhaustSystem {Sections = secs, Splitters = splits};

            return settings;
        }

        /// <summary>
        /// The next Settings access reloads from disk and reruns ComputeMiscParams, including
        /// extracting the archive again.
        /// </summary>
        public static void ClearSettings()
        {
            sSettings = null;
        }

        public static GenSettings General
        {
            get
            {
                if (Settings != null)
                {
                    return Settings[0] as GenSettings;
                }

                return null;
            }
        }

        public static List<AxisSettings> AxisSettings
        {
            get
            {
                // Every access resets the static AxisIdx to 0 and then assigns each AxisName to
                // itself, so the setter runs again for each axis in list order.
                PelbeRex.AxisSettings.AxisIdx = 0;
                var axessettings = Settings[1]
                    .As<List<AxisSettings>>();
                axessettings.ForEach(x => {x.AxisName = x.AxisName;});
                return axessettings;
            }
        }

        static List<object> sSettings;

        /// <summary>
        /// Loads once under the lock and returns the same list until ClearSettings runs.
        /// </summary>
        public static List<object> Settings
        {
            get
            {
                lock (sSettingsObj)
                {
                    if (sSettings == null)
                    {
                        sSettings = LoadSettings();
                    }
                    return sSettings;
                }
            }
        }

        public static List<string> AvailableAxes
        {
            get
            {
                // Reading AxisSettings here and again below runs that getter twice, each time
                // resetting AxisIdx and reassigning names.
                if (AxisSettings == null)
                {
                    return new List<string>();
                }

                string[] axisNames = Enum.GetNames(typeof(AxisSettings.EAxisName));
                // Keeps axes whose AxisName.X() is one of the EAxisName names and whose address is
                // neither 0 nor -1, and returns the unconverted AxisName values.
                return AxisSettings.Where(s => axisNames.Contains(s.AxisName.X()) && s.AxisAddress != 0 && s.AxisAddress != -1)
                                   .Select(t => t.AxisName).ToList();
            }
        }

        /// <summary>
        /// These accessors assume slot 2 and slot 3 are lists whose first item is the technology or
        /// PLC settings object.
        /// </summary>
        public static TechnologySettings TechnologySettings => (Settings[2] as List<object>)[0] as TechnologySettings;

        public static PLCOptions PLCOptions =>
            ((Settings[3] as List<object>)[0] as PLCSettings).PLCOptions;
        
        public static PLCKeys PLCKeys =>
            ((Settings[3] as List<object>)[0] as PLCSettings).PLCKeys;

        public static PLCSettings PLCSettings => (Settings[3] as List<object>)[0] as PLCSettings;

        public static bool IsExhaustSystemDirty { get; set; }

        /// <summary>
        /// Only the laser P-fields come from the settings argument; MKWriter is built from the
        /// cached General, AxisSettings, TechnologySettings and PLCOptions. The generated file
        /// therefore reflects the cache unless settings is that same list.
        /// </summary>
        public static void GenerateMK(List<object> settings)
        {
            TechnologySettings      technology    = (settings[2] as List<object>)[0].As<TechnologySettings>();
            LaserTechSettings       laserTechSets = technology.LaserTechSettings;
            List<ushort>            pFieldNums    = new List<ushort>();
            List<double>            pFieldVals    = new List<double>();
            IMachine                mac           = Vulcan.Settings.Machine;
            ECommResult             result;
            ECommResult             result2;

            foreach (Tuple<string, ushort> tuple in sLaserTechParams)
            {
                double val = Convert.ToDouble(laserTechSets.GetType()
                                              .GetProperty(tuple.Item1)
                                              .GetValue(laserTechSets));
                pFieldNums.Add(tuple.Item2);
                pFieldVals.Add(val);
            }

            // All P-fields go to the controller in one call before the MK file is rebuilt.
            mac.WritePFields(pFieldNums.ToArray(), pFieldVals.ToArray());

            string writeLoc  = Lib.MKFileName;
            MKWriter gen = new MKWriter(General.MachineSettings, AxisSettings, TechnologySettings, PLCOptions);
            string tempMkPath = @"C:\ProgramData\Lanmetec\Vulcan\Data\new.mk";

            // MKWriter first writes to a fixed temporary file so the result can be compared with
            // the current MK file.
            gen.Save(tempMkPath);

            // A missing MK file counts as empty, so it always differs and gets copied. An
            // identical file is left untouched.
            byte[] mineBytes = File.Exists(writeLoc) ? File.ReadAllBytes(writeLoc) : new byte[]{};
            byte[] theirBytes = File.ReadAllBytes(tempMkPath);

            if (!mineBytes.SequenceEqual(theirBytes))
            {
                File.Copy(tempMkPath, writeLoc, true);
            }
            File.Delete(tempMkPath);

            // A simulated machine gets the file but no download and no alert.
            if (mac is SimMachine) 
			{
                return;
            }

            result = ECommResult.InCorrect;
            result2 = ECommResult.InCorrect;

            // The int it returns is not read; the status leaves through result and result2, which
            // both start as InCorrect.
            int DownloadMkFile()
            {
                Console.WriteLine("Entering download");
                result = result2 = mac.DownloadMK(Lib.MKFileName);
                Console.WriteLine("Exiting download");
                if (result == ECommResult.Success)
                {
                    return 0;
                }
                if (result == ECommResult.AlreadyDownloaded)
                {
                    return -1;
                }
                return -2;
            }

            var t     = new Task<int>(DownloadMkFile);
            try
            {
                // Start the download and wait up to ten seconds.
                t.Start();
                // The token fires after 10000 ms and makes Wait throw OperationCanceledException.
                // The download task is not stopped and can still assign result later. A failure
                // inside DownloadMK reaches the general catch as an AggregateException.
                CancellationTokenSource cts = new CancellationTokenSource(10000);
                t.Wait(cts.Token);
                if (!cts.IsCancellationRequested)
                {
                    // Reached only when the task finished before the deadline; result2 holds the
                    // value DownloadMK returned.
                    result=result2;
                }
            }
            catch (OperationCanceledException ex)
            {
                Console.WriteLine("Timed out while downloading MK file");
                result = ECommResult.TimeOut;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
                if (ex.InnerException != null)
                {
                    Console.WriteLine(ex.InnerException.StackTrace);
                }
                Console.WriteLine("Error while downloading MK file");
                result = ECommResult.InCorrect;
            }
            // The alert shows for Success and for AlreadyDownloaded; a timeout or error produces no message
            // here.
            if(result==ECommResult.Success || result==ECommResult.AlreadyDownloaded)
            {
                PromptBox.Alert(CUILib.EMsg.DownloadMKSuccess.X(), null);
            }
        }

        /// <summary>
        /// Forces a reboot of the controller computer
        /// </summary>
        public static void EckelmannReboot()
        {
            // The session runs on a pool thread. Wait observes only the continuation, which runs
            // whatever the first task's outcome, so connection or read failures are not rethrown
            // here. The caller returns after at most ten seconds, even if the session is still
            // going.
            Task.Factory.StartNew(() =>
            {
                if (!IPAddress.TryParse(Lib.ControllerIP, out IPAddress ipAddress))
                {
                    ipAddress = IPAddress.Parse(DefaultIP);
                }
                TcpClient tcpc   = new TcpClient(ipAddress.ToString(), 23);
                // Without a timeout a silent controller would block Receive forever. With it,
                // Receive throws after 4 s with no data, which ends the task.
                tcpc.ReceiveTimeout = 4000; // default is infinite wait
                // There are five expected prompts and four replies. Step i waits for prompt i and
                // then sends reply i; the final "..." is only read, and the last exchange sends
                // the reboot command.
                var expectedResponses = new[] {"username: ", "password: ", "user logged in", "> ", "..."};
                var queries = new[] {"YOUR_USERNAME\r\n", "YOUR_PASSWORD\r\n", "?", "reboot\r\n"};
                for (int i = 0; i < expectedResponses.Length; i++)
                {
                    Log.Info(Log.EModule.MachineComm, ReadToString(tcpc.Client, expectedResponses[i]));
                    if (i != expectedResponses.Length - 1)
                        tcpc.Client.Send(Encoding.UTF8.GetBytes(queries[i]));
                }
            }).ContinueWith(t =>
            {
                // The one-second pause falls inside the caller's ten-second Wait.
                Thread.Sleep(1000);
            }).Wait(10000);
        }

        /// <summary>
        /// Receives into the shared buffer until the expected text appears anywhere in the
        /// accumulated text, or until the peer closes and Receive returns 0. Each chunk is decoded
        /// separately, so a multi-byte UTF-8 character split across two receives decodes as
        /// replacement characters. A receive timeout surfaces as a SocketException.
        /// </summary>
        internal static string ReadToString(Socket socket, string expectedResponse)
        {
            string text = "";
            int    numBytesRead;

            while (!text.Contains(expectedResponse))
            {
                numBytesRead =  socket.Receive(BufferData);
                if (numBytesRead == 0)
                {
                    break;
                }
                text         += Encoding.UTF8.GetString(BufferData, 0, numBytesRead);
            }

            // Removes every "\0\r" pair from the accumulated text before it is returned and
            // logged.
            return text.Replace("\0\r", "");
        }
    }
}
