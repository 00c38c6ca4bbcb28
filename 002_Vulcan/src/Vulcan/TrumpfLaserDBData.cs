/*
 * Loads, filters, clones and saves laser technology tables. The data is held in three lists: rule
 * records, LTT pages and ramp-cycle records. The constructor fills them from a binary .lttBin
 * file. An XML source is first flattened into that binary layout by ConstructBinFile, which uses
 * the three-part metadata in Lib.LTTMetadata to place each attribute in a slot and to choose its
 * binary type. The reader and both writers share one layout: a version string, then for each of
 * the three blocks an Int32 count followed by its records. FilterLTTs narrows only LTTDatum, while
 * Save writes OriginalLTTDatum through the reflection-based WriteData.
 */
using PelbeRex;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using CAMLib;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Vulcan
{
    public class TrumpfLaserDBData
    {
        public enum EPierceMode : int
        {
            Pierce = 1,
            PiercingAndWidening1 = 4,
            PiercingAndWidening1AndWidening2 = 5,
            FastPierce = 6,
        }

        public enum EPGPierceMode : int
        {
            Pierce = 1,
            PierceAndBlowingAway = 2,
            PiercingAndWidening1 = 4,
            PiercingAndWidening1AndWidening2 = 5,
            FastPierce = 6,
            PierceAndPierce = 11,
            PierceAndBlowingAwayAndPierce = 12,
            PierceAndPierceAndWidening1 = 41,
            PierceAndBlowingAwayAndPierceAndWidening1 = 42,
            PierceAndPierceAndWidening1AndWidening2 = 51,
            PierceAndBlowingAwayAndPierceAndWidening1AndWidening2 = 52,
            PierceAndPierceAndPierce = 111,
            PierceAndBlowingAwayAndPierceAndPierce = 112,
            PierceAndBlowingAwayAndPierceAndBlowingAwayAndPiercingAndWidening1 = 422,
            PierceAndPierceAndPierceAndWidening1AndWidening2 = 511,
            PierceAndBlowingAwayAndPierceAndBlowingAwayPiercingAndWidening1AndWidening2 = 522,
        }

        public enum ELargeContour : int
        {
            AnalogValueControlDeactivated = 0,
            AnalogValueControlWith2Calibration = 1,
            AnalogValueControlWith3Calibration = 2,
        }

        public enum EMediumContour : int
        {
            AnalogValueControlDeactivated = 0,
            AnalogValueControlWith2Calibration = 1,
            AnalogValueControlWith3Calibration = 2,
        }

        public enum EPierceSensors : int
        {
            WithoutPiercingSensor = 0,
            WithPierceLineAndRampCycle = 3,
        }

        public enum EVarimode : int
        {
            Deactivated = 0,
            Activated = 1,
        }

        /// <summary>
        /// The combined members equal the sum of their parts. For example,
        /// NozzleDistanceAndSpeedAndGasPressure is 1 + 2 + 4 = 7, and all four settings together
        /// give 15.
        /// </summary>
        public enum ESwitchingMode : int
        {
            NoSynchronousSwitching = 0,
            NozzleDistance = 1,
            Speed = 2,
            NozzleDistanceAndSpeed = 3,
            GasPressure = 4,
            NozzleDistanceAndGasPressure = 5,
            SpeedAndGasPressure = 6,
            NozzleDistanceAndSpeedAndGasPressure = 7,
            FocusSetting = 8,
            NozzleDistanceAndFocusSetting = 9,
            SpeedAndFocusSetting = 10,
            NozzleDistanceAndSpeedAndFocusSetting = 11,
            GasPressureAndFocusSetting = 12,
            NozzleDistanceAndGasPressureAndFocusSetting = 13,
            SpeedAndGasPressureAndFocusSetting = 14,
            NozzleDistanceAndSpeedAndGasPressureAndFocusSetting = 15,
        }

        public enum EOilSpray : int
        {
            Deactivated = 0,
            Activated = 1,
        }

        public enum ELateralAirBlast : int
        {
            Deactivated = 0,
            Activated = 1,
        }

        public enum ECuttingFlawDetection : int
        {
            Deactivated = 0,
            Activated = 1,
        }

        public enum EFocusDiameter : int
        {
            OneHundredAndFifty = 0,
            TwoHundred = 1,
            TwoHundredAndTen = 2
        }

        public enum EGasType : int
        {
            O2 = 1,
            N2 = 2,
            Argon = 3,
            Air = 4
        }

        /// <summary>
        /// Values are implicit and sequential from 0, so EAU60 is 21 and D1Point0 is 24. WriteData
        /// stores the member name rather than the number, with "Point" replaced by ".".
        /// </summary>
        public enum ECuttingHead : int
        {
            CAA08 = 0,
            CAA10,
            CAA12,
            CAA14,
            CAA17,
            CAA20,
            CAA23,
            CAA27,
            CAU100,
            CAV30,
            EAA08,
            EAA10,
            EAA12,
            EAA14,
            EAA17,
            EAA20,
            EAA23,
            EAA27,
            EAU25,
            EAU30,
            EAU40,
            EAU60,
            EAU100,
            EAV30,

            D1Point0,
            D1Point2,
            D1Point5,
            D2Point0,
            D2Point5,
            D3Point0,
            D3Point5,
            D4Point0,
            D4Point5,
            D5Point0,
            S1Point0,
            S1Point2,
            S1Point5,
            S2Point0,
            S2Point5,
            S3Point0,
            S3Point5,
            S4Point0,
            S4Point5,
            S5Point0,
        }

        /// <summary>
        /// Main is implicitly 0, so each member casts to the saveId that Save(int) switches on.
        /// </summary>
        public enum SaveLocation { Main, Defaults = 1, TrumpfDefaults = 2 }

        /// <summary>
        /// Reads an .lttBin file, or an LDM XML after building its .lttBin in Lib.LDMPath.
        /// </summary>
        public TrumpfLaserDBData(string path, bool computeSTAMM = false, bool importOrUpdate = false)
        {
            // The lists must exist before ReadBinFile runs, because it appends to them.
            LTTDatum = new();
            OriginalLTTDatum = new();
            RampCycleDatum = new();
            RuleDatum = new();
            // The extension check ignores case, so ".XML" also triggers conversion, and path is
            // replaced by the generated .lttBin path.
            if (Path.GetExtension(path).Equals(".xml", StringComparison.OrdinalIgnoreCase))
                path = ConstructBinFile(path);
            ReadBinFile(path, computeSTAMM);
            // OriginalLTTDatum keeps every page as read. FilterLTTs can later replace LTTDatum
            // without changing what Save writes.
            OriginalLTTDatum.AddRange(LTTDatum);
        }

		public List<LTTData> LTTDatum { get; set; }

        public List<LTTData> OriginalLTTDatum { get; set; }

        public List<RampCycleData> RampCycleDatum { get; set; }

        public List<RuleData> RuleDatum { get; set; }

        /// <summary>
        /// Static, so every ReadBinFile call overwrites it for all instances and the last file read
        /// wins.
        /// </summary>
        public static string Version;

        /// <summary>
        /// WriteData skips properties with these names at both the top level and inside nested
        /// section types.
        /// </summary>
        public static string[] SkipProps = { "PierceInfo", "IsEditable" };

        public static string[] SkipV2Props = { "LargeMinDiameter", "MediumMinDiameter", "SmallMinDiameter",
                                               "LargeMinLineLength", "MediumMinLineLength", "SmallMinLineLength",
                                               "PA_DEF_UMLAUFSINN_OUT" };

        public static string[] SkipV3Props = { "NanojointPower",
                                               "NanojointSpeed",
                                               "NanojointGasPressure",
                                               "NanojointLength1",
                                               "NanojointLength2",
                                               "NanojointLength3" };


        #region Public Methods

        /// <summary>
        /// Narrows LTTDatum to pages matching the configured laser, cutting head and the LPC1 axis
        /// power. LTTDatum is always sorted by Name at the end, even when no filter applied.
        /// </summary>
        public void FilterLTTs()
        {
            var options = MLib.PLCOptions;
            string lType = options.LaserType == PLCOptions.ELaserType.AILFD88Laser ? "FR" : options.LaserType == PLCOptions.ELaserType.TruDisk ? "DK" : "";
            // For example, TruDisk with TrumpfKL59 gives lType "DK" and hType 21 (EAU60). Any
            // unmapped laser or head leaves "" or -1 and skips filtering.
            var hType = options.LaserCutHeadType == PLCOptions.ELaserCutHeadType.EmpowerB111 ? (int)ECuttingHead.D1Point0 : options.LaserCutHeadType == PLCOptions.ELaserCutHeadType.TrumpfKL59 ? (int)ECuttingHead.EAU60 : -1;
            if (lType != "" && hType != -1)
            {
                var axis = MLib.AxisSettings.FirstOrDefault(x => x.AxisName == "LPC1");
                if (axis != null)
                {
                    var lPower = axis.MaxLaserPower;
                    var ltts = new List<LTTData>();
                    // For "FR", pages tagged "R5" are accepted as well.
                    if (lType == "FR")
                        ltts = LTTDatum.Where(x => x.LaserType == "FR" || x.LaserType == "R5").ToList();
                    else
                        ltts = LTTDatum.Where(x => x.LaserType == lType).ToList();

                    // Power is compared for exact equality with the axis MaxLaserPower.
                    ltts = ltts.Where(x => x.General.LaserPower == lPower && x.HeadType == hType).ToList();
                    // If nothing matches, the unfiltered list is kept instead of an empty one.
                    if (ltts.Count > 0)
                    {
                        LTTDatum = ltts;
                    }
                }
            }

            LTTDatum = LTTDatum.OrderBy(x => x.Name).ToList();
        }


        public void Save(SaveLocation location) => Save((int)location);

        /// <summary>
        /// saveId 1 writes to the defaults file and 2 to the Trumpf defaults file. Every other
        /// value writes to the main LTT file.
        /// </summary>
        public void Save(int saveId = 0)
        {
            string saveFile = Lib.LTTDataPath;
            switch (saveId)
            {
                case 1:
                    saveFile = Lib.LTTDefaultsDataPath;
                    break;
                case 2:
                    saveFile = Lib.LTTTrumpfDefaultsDataPath;
                    break;
                default:
                    break;
            }

            // File.Create replaces any existing file. The write order must match the order
            // ReadBinFile reads.
            using (FileStream fs = File.Create(saveFile))
            {
                using (BinaryWriter sw = new(fs))
                {
                    sw.Write(Lib.LTTBinVersion);
                    sw.Write(RuleDatum.Count);
                    TrumpfLaserDBData.WriteData(RuleDatum, sw);
                    // The unfiltered list is written, so filtering for display does not drop pages
                    // from the file.
                    sw.Write(OriginalLTTDatum.Count);
                    TrumpfLaserDBData.WriteData(OriginalLTTDatum, sw);
                    sw.Write(RampCycleDatum.Count);
                    TrumpfLaserDBData.WriteData(RampCycleDatum, sw);
                }
            }
        }

        // Creates a clone of the reference page with the given material data.
        public LTTData Clone(string techData, int LDMId, string material, double thickness, double lens,
			                 TrumpfLaserDBData.ECuttingHead nozzleType, LTTData refPage)
        {
            var gen = refPage.General;
            var refPageName = gen.PageName; // Prev page name. example: cut_Mm_Air

            // Only General and CuttingHeadData are built as new objects. Every other section is
            // assigned from refPage as is, and the new CuttingHeadData sets only NozzleType.
            LTTData clone = new()
			{
                Name = techData,
                LaserType = refPage.LaserType,
                HeadType = refPage.HeadType,

                General = new General
                {
                    LDMId = LDMId,
                    Material = material,
                    Thickness = thickness,
                    Lens = lens,
                    GasPurgeBeforeCut = gen.GasPurgeBeforeCut,
                    GasPurgeBeforePierce = gen.GasPurgeBeforePierce,
                    GenCharCurve = gen.GenCharCurve,
                    LaserPower = gen.LaserPower,
                    TrumpfFlag = gen.TrumpfFlag,
                    ProcType = gen.ProcType,
                    PageName = techData, // Update page name with new material code.
                    ProcOptions = gen.ProcOptions,
                    Film = gen.Film,
                    SurfaceTreatment = gen.SurfaceTreatment,
                    RuleName = gen.RuleName
                },
                GeneralCut = refPage.GeneralCut,
                CuttingLargeContour = refPage.CuttingLargeContour,
                LaserPowerCtrl = refPage.LaserPowerCtrl,
                CuttingMediumContour = refPage.CuttingMediumContour,
                CuttingSmallContour = refPage.CuttingSmallContour,
                PierceNormal = refPage.PierceNormal,
                PierceGentle = refPage.PierceGentle,
                PierceGentleLevel2 = refPage.PierceGentleLevel2,
                PierceGentleLevel3 = refPage.PierceGentleLevel3,
                Vaporize = refPage.Vaporize,
                Marking = refPage.Marking,
                DotMarking = refPage.DotMarking,
                PierceWidening = refPage.PierceWidening,
                CuttingHeadData = new CuttingHeadData
                {
                    NozzleType = nozzleType,
                },

                STAMMData = refPage.STAMMData,
            };
            return clone;
        }

        #endregion

        #region Private Methods

/// <summary>
/// Build .lttBin file from an .LDM XML file.
/// </summary>
private string ConstructBinFile(string xmlPath)
        {
            // The metadata list holds (name, type code) pairs split into three segments by ("",
            // "") separators. For example, with 3 fields, a separator, 2 fields, a separator and 4
            // fields, idxRW is 3 and idxRC is 6.
            var ltt1Meta = Lib.LTTMetadata;
		    int idxRW = ltt1Meta.IndexOf(x => x.Item1 == "" && x.Item2 == "");
            int idxRC = ltt1Meta.IndexOf(new("", ""), idxRW + 1);

			// With that example the segments are indices 0–2, indices 4–5 and indices 7–10, with
			// the separators left out.
			var ltt1MetaLTT = ltt1Meta.GetRange(0, idxRW);
			var ltt1MetaRW = ltt1Meta.GetRange(idxRW + 1, idxRC - idxRW - 1);
			var ltt1MetaRC = ltt1Meta.GetRange(idxRC + 1, ltt1Meta.Count - idxRC - 1);

            var doc = XDocument.Load(xmlPath);
			var des = doc.Descendants();

            var elsLTT = des.Where(x => x.Name == "LTT");
            var elsRW = des.Where(x => x.Name == "RW");
            var elsRC = des.Where(x => x.Name == "RC");

            var countLTT = elsLTT.Count();
			var countRW = elsRW.Count();
			var countRC = elsRC.Count();

            var id = 0;
            var metaCountLTT = ltt1MetaLTT.Count;
            var metaCountRW = ltt1MetaRW.Count;
			var metaCountRC = ltt1MetaRC.Count;

			// Slots are laid out as all RW elements, then all LTT elements, then all RC elements.
			// With 2 RW and 3 LTT elements and the sizes above, rwLen is 2 × 3 = 6 and rcLen is 6
			// + 3 × 2 = 12.
			var rwLen = countRW * metaCountLTT;
            var rcLen = rwLen + countLTT * metaCountRW;

            var res = new string[rcLen + metaCountRC * countRC];


			// Writes each element's attributes into its fixed-size slot run and advances the
			// shared id by count per element. Attributes not named in datum are dropped.
			void PopulateRes(int startIdx, IEnumerable<XElement> items, List<Tuple<string, string>> datum, int count)
			{
				id = startIdx;
				foreach (var el in items)
				{
					foreach (var attribute in el.Attributes())
					{
						// IndexOf returns the first match, so a name repeated in the metadata only
						// ever fills its first slot.
						var idx = datum.IndexOf(x => x.Item1 == attribute.Name.LocalName);
						if (idx != -1)
							res[idx + id] = attribute.Value.Trim();
					}
					id += count;
				}
			}

            var rules = new Dictionary<string, string>();

            var meta = ltt1MetaLTT;
            // RW elements are placed using the first metadata segment. The field type lookup below
            // uses the same segment for the first block.
            PopulateRes(0, elsRW, ltt1MetaLTT, metaCountLTT);

            id = rwLen;
			foreach (var item in elsLTT)
            {
                foreach (var attribute in item.Attributes())
                {
                    var propName = attribute.Name.LocalName;
                    var propVal = attribute.Value.Trim();

                    // The match is not anchored, so any name containing LT_TOPS_REGEL followed by
                    // digits counts. LT_TOPS_REGEL_STANDARD_SFP has "_" after REGEL and does not
                    // match.
                    var m = Regex.Match(propName, @"LT_TOPS_REGEL[0-9]+");
                    if (m.Success)
                        rules.Add(propName, propVal);
                    else
                    {
                        var idx = ltt1MetaRW.IndexOf(x => x.Item1 == propName);
                        if (idx != -1)
                            res[idx + id] = propName == "LT_TOPS_REGEL_STANDARD_SFP" ? rules[propVal] : propVal;
                    }
                }
				// Rules are collected per element, so the dictionary is cleared before the next
				// LTT element.
				id += metaCountRW;
				rules.Clear();
			}

			PopulateRes(rcLen, elsRC, ltt1MetaRC, metaCountRC);

            // The .lttBin is named after the XML file and placed in Lib.LDMPath. A file already
            // there is overwritten.
            var file = Path.Combine(Lib.LDMPath, Path.GetFileNameWithoutExtension(xmlPath) + ".lttBin");
            using (FileStream fs = File.Create(file))
            {
                using (BinaryWriter sw = new(fs))
                {
                    sw.Write(Lib.LTTBinVersion);
                    sw.Write(countRW);
                    var len = res.Length;
                    int i = 0;
                    int count = 0;
                    for (; i < len; ++i, ++count)
                    {
                        // Fields missing from the XML are written as "0", which the converters
                        // below turn into 0, 0.0, false or an empty-looking "0" string.
                        if (res[i] == null) res[i] = "0";

                        // At each block boundary, the element count for the next block is written
                        // before that block's first field. The per-field type lookup then switches
                        // to that block's metadata. The count of a block without elements, which
                        // has no first field, is written after the loop.
                        if (i == rwLen)
                        {
							sw.Write(countLTT);
							count = 0;
                            metaCountLTT = metaCountRW;
                            meta = ltt1MetaRW;
						}
						if (i == rcLen)
                        {
							sw.Write(countRC);
							count = 0;
							metaCountLTT = metaCountRC;
                            meta = ltt1MetaRC;
						}

                        // count is the position inside the current element. It wraps at the
                        // current block's field count, so meta[count] gives that field's type
                        // code.
                        if (count == metaCountLTT) count = 0;
                        var dataType = meta[count].Item2;
                        // Type codes: "0" string, "1" Int32, "2" double, "3" float, "4" bool, "5"
                        // UInt32, "6" UInt16. A slot with any other code is not written. Doubles
                        // and floats parse with the invariant culture; the integer conversions use
                        // the current culture and throw on text such as "1.5".
                        switch (dataType)
                        {
                            case "0": sw.Write(res[i]); break;
                            case "1": sw.Write(Convert.ToInt32(res[i])); break;
                            case "2": sw.Write(Convert.ToDouble(res[i], CultureInfo.InvariantCulture)); break;
                            case "3": sw.Write(Convert.ToSingle(res[i], CultureInfo.InvariantCulture)); break;
                            case "4": sw.Write(res[i] != "0" && Convert.ToBoolean(res[i])); break;
                            case "5": sw.Write(Convert.ToUInt32(res[i])); break;
                            case "6": sw.Write(Convert.ToUInt16(res[i])); break;
                        }
					}
                    // For example, with no LTT or RC elements, rwLen, rcLen and len are all equal,
                    // so both counts are written here after the RW block.
                    if (rwLen == len) sw.Write(countLTT);
                    if (rcLen == len) sw.Write(countRC);
				}
			}

			return file;
		}

        /// <summary>
        /// Reads the same layout Save writes: the version string, then the rule, LTT and ramp-cycle
        /// blocks, each preceded by its Int32 count. It opens the file with FileMode.Open, so a
        /// missing path throws rather than creating a file.
        /// </summary>
        private bool ReadBinFile(string binPath, bool computeSTAMM)
        {
            using (FileStream fs = File.Open(binPath, FileMode.Open))
            {
                using (BinaryReader br = new(fs))
                {
                    Version = br.ReadString();
                    int cCount = br.ReadInt32();
                    for (int i = 0; i < cCount; i++)
                    {
                        var value = new RuleData();
                        value.Populate(br);
                        RuleDatum.Add(value);
                    }

                    cCount = br.ReadInt32();
                    for (int i = 0; i < cCount; i++)
                    {
                        var value = new LTTData();
                        value.Populate(br);

                        // STAMM data is computed per page only on request, right after that page
                        // is read.
                        if (computeSTAMM)
                            value.PopulateSTAMM();

                        LTTDatum.Add(value);
                    }

                    cCount = br.ReadInt32();
                    for (int i = 0; i < cCount; i++)
                    {
                        var value = new RampCycleData();
                        value.Populate(br);
                        RampCycleDatum.Add(value);
                    }

                    // Returns true whenever reading completes; read failures surface as
                    // exceptions.
                    return true;
                }
            }
        }

        #endregion


        /// <summary>
        /// Writes each item's public properties by reflection, in the order GetProperties returns
        /// them. With obj null, items are records and each property of the record's runtime type is
        /// written. On recursion, items are PropertyInfo objects of a section type and values are
        /// read from obj.
        /// </summary>
        internal static void WriteData(IEnumerable<object> items, BinaryWriter sw, object obj = null)
        {
            foreach (var item in items)
            {
                // A record is never a PropertyInfo, so refNull is true at the top level and false
                // for the property lists passed in the nested calls.
                var propInfo = item as PropertyInfo;
                var refNull = propInfo == null;
                if (refNull || !SkipProps.Contains(propInfo.Name))
                {
                    var propInfos = refNull ? item.GetType().GetProperties() : new PropertyInfo[1] { propInfo };
                    foreach (var pInfo in propInfos)
                    {
                        if (!SkipProps.Contains(pInfo.Name))
                        {
                            var pInfoType = pInfo.PropertyType;
                            // Top-level properties are read from the record itself; nested ones
                            // are read from the section object passed as obj.
                            var val = pInfo.GetValue(refNull ? item : obj);

							switch (pInfoType)
							{
                                case var p when  p == typeof(TrumpfLaserDBData.EGasType) ||
												 p == typeof(TrumpfLaserDBData.EFocusDiameter) ||
												 p == typeof(TrumpfLaserDBData.ECuttingFlawDetection) ||
												 p == typeof(TrumpfLaserDBData.EVarimode) ||
												 p == typeof(TrumpfLaserDBData.ESwitchingMode) ||
												 p == typeof(TrumpfLaserDBData.ELargeContour) ||
												 p == typeof(TrumpfLaserDBData.EMediumContour) ||
												 p == typeof(TrumpfLaserDBData.ELateralAirBlast) ||
												 p == typeof(TrumpfLaserDBData.EOilSpray) ||
												 p == typeof(TrumpfLaserDBData.EPierceSensors) ||
												 p == typeof(TrumpfLaserDBData.EPierceMode) ||
												 p == typeof(TrumpfLaserDBData.EPGPierceMode) ||
												 p == typeof(int):
									{
										// Enums and int are written as Int32. Through Convert, a
										// null value writes 0.
										sw.Write(Convert.ToInt32(val));
										break;
									}
								// Convert.ToString turns null into an empty string, so a null text
								// property still writes a valid string.
								case var p when p == typeof(string):
									{
										sw.Write(Convert.ToString(val));
										break;
									}
								case var p when p == typeof(double):
									{
										sw.Write(Convert.ToDouble(val));
										break;
									}
								case var p when p == typeof(float):
									{
										sw.Write(Convert.ToSingle(val));
										break;
									}
								case var p when p == typeof(bool):
									{
										sw.Write(Convert.ToBoolean(val));
										break;
									}
								case var p when p == typeof(ushort):
									{
										sw.Write(Convert.ToUInt16(val));
										break;
									}
								case var p when p == typeof(uint):
									{
										sw.Write(Convert.ToUInt32(val));
										break;
									}
								case var p when p == typeof(General) ||
											    p == typeof(GeneralCut) ||
											    p == typeof(CuttingLargeContour) ||
											    p == typeof(LaserPowerCtrl) ||
											    p == typeof(CuttingMediumContour) ||
											    p == typeof(CuttingSmallContour) ||
											    p == typeof(PierceNormal) ||
											    p == typeof(PierceGentle) ||
											    p == typeof(PierceGentleLevel2) ||
											    p == typeof(PierceGentleLevel3) ||
											    p == typeof(PierceWidening) ||
											    p == typeof(Vaporize) ||
											    p == typeof(Marking) ||
											    p == typeof(DotMarking):
									{
										// Section objects are flattened inline, with no count or
										// marker, by writing their own properties with val as the
										// source.
										WriteData(pInfoType.GetProperties(), sw, val);
										break;
									}
								case var p when p == typeof(CuttingHeadData):
									{
										// The nozzle is stored as text, so D1Point0 becomes "D1.0"
										// and EAU60 stays "EAU60". No other CuttingHeadData
										// property is written.
										var ctrlData = (val as CuttingHeadData).NozzleType;
										sw.Write(Convert.ToString(ctrlData).Replace("Point", "."));
										break;
									}
							}
						}
                    }
                }
			}
        }
    }
}
