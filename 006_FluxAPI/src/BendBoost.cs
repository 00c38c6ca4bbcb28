/*
 * Takes one sheet-metal part from a geometry file (or an existing part) and computes a bend or
 * fold solution for it. Caller-set properties are copied into the part's info and settings, and
 * the solution is rebuilt only when those values differ from what the part already holds. Status
 * bits from each simulation stage or fold operation are turned into Msg records. GenerateOutputs
 * then writes NC, report, FX and OUT files into a directory. Messages and Outputs only grow; no
 * method here clears them. Several public methods switch the global language and unit to the
 * setup-plan values and restore the previous ones in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Flux;
using Flux.UI;
using Sheaf;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Flux.API
{
    public class BendBoost
    {
        #region Types
        /// <summary>
        /// Serializes the KB40 stacks of a FoldTech into JSON in two passes over the same stack
        /// list: first the distinct loading-device shapes with numeric ids, then one pickup entry
        /// per rotation angle that refers to those ids.
        /// </summary>
        public static class KB40Writer
        {
            #region Methods
            /// <summary>
            /// The initializer runs in order, so GetLoadingDeviceComponents fills deviceMap before
            /// GetPartPickupInfo reads it; reversing the two entries would pass an unassigned map.
            /// </summary>
            public static string GetJson(FoldTech tech)
            {
                Dictionary<string, int> deviceMap;

                var root = new JsonObject
                {
                    ["nextWorkplaceLoadingDeviceComponents"] = GetLoadingDeviceComponents(tech, out deviceMap),
                    ["nextWorkplacePartPickupInfo"] = GetPartPickupInfo(tech, deviceMap)
                };
                return root.ToJsonString(new JsonSerializerOptions
                {
                    WriteIndented = true
                });
            }

            /// <summary>
            /// Gives consecutive ids 0, 1, 2 … to each distinct HeadConfig string, in stack order,
            /// and keeps only the shape of the first stack with that config. Example: configs
            /// "Upper", "UpperLower", "Upper" produce two components, with ids 0 and 1.
            /// </summary>
            private static JsonArray GetLoadingDeviceComponents(FoldTech tech, out Dictionary<string, int> deviceMap)
            {
                deviceMap = new Dictionary<string, int>();
                int deviceId = 0;
                var loadingDeviceComponents = new JsonArray();
                foreach (KB40Memo memo in tech.Centering.KB40Stacks)
                {
                    string config = HeadConfig(memo);
                    if (!deviceMap.ContainsKey(config))
                    {
                        loadingDeviceComponents.Add(new JsonObject
                        {
                            ["loadingDeviceComponentId"] = deviceId,
                            ["shape"] = GenerateWW(memo.HeadDrawing.Q)
                        });
                        // Post-increment stores the current id and then advances it, so the ids in
                        // deviceMap match the ids written into the JSON.
                        deviceMap[config] = deviceId++;
                    }
                }
                return loadingDeviceComponents;
            }

            /// <summary>
            /// Builds one single-angle interval per stack, with begin and end both set to
            /// BoostTheta, together with the device id and the offset from the part origin to the
            /// rotated device origin.
            /// </summary>
            private static JsonObject GetPartPickupInfo(FoldTech tech, Dictionary<string, int> deviceMap)
            {
                var partPickupInfoForValidPartRotationIntervals = new JsonArray();
                HashSet<string> seenIntervals = new HashSet<string>();
                foreach (KB40Memo memo in tech.Centering.KB40Stacks)
                {
                    // The part bound is read from the owning part's drawing and is the same for
                    // every stack; only the angle changes the offsets.
                    Bound2 partBound = ((Tech)tech.Q).Owner.Dwg.Bound;
                    double xOffset = 0.0;
                    double yOffset = 0.0;
                    // The offsets follow the rotated bounding box: 90° gives (0, H), 180° gives
                    // (W, H) and 270° gives (W, 0). Any other angle, including 0°, keeps (0, 0).
                    // For a 200×100 bound at 180° the offsets are (200, 100).
                    if (MiscExtensions1.EQ(memo.BoostTheta, 90.0))
                    {
                        yOffset = partBound.Height;
                        xOffset = 0.0;
                    }
                    else if (MiscExtensions1.EQ(memo.BoostTheta, 180.0))
                    {
                        xOffset = partBound.Width;
                        yOffset = partBound.Height;
                    }
                    else if (MiscExtensions1.EQ(memo.BoostTheta, 270.0))
                    {
                        xOffset = partBound.Width;
                        yOffset = 0.0;
                    }
                    var interval = new JsonObject
                    {
                        ["partRotationIntervalBegin"] = memo.BoostTheta,
                        ["partRotationIntervalEnd"] = memo.BoostTheta,
                        ["positionedLoadingDeviceComponents"] = new JsonArray
                        {
                            new JsonObject
                            {
                                // The key is always present, because deviceMap was built from the
                                // same stacks with the same HeadConfig function.
                                ["loadingDeviceComponentId"] = deviceMap[HeadConfig(memo)],
                                ["loadingDeviceRotationAngle"] = memo.BoostTheta == 90.0 || memo.BoostTheta == 270.0 ? memo.BoostTheta * -1.0 : memo.BoostTheta,
                                ["xOffsetPartOriginToOriginOfRotatedLoadingDeviceComponent"] = xOffset,
                                ["yOffsetPartOriginToOriginOfRotatedLoadingDeviceComponent"] = yOffset
                            }
                        }
                    };

                    // Duplicates are detected by comparing the serialized text. Two stacks with
                    // the same angle, device and offsets add only one interval, and the first one
                    // seen keeps its position.
                    string json = interval.ToString();
                    if (!seenIntervals.Contains(json))
                    {
                        partPickupInfoForValidPartRotationIntervals.Add(interval);
                        seenIntervals.Add(json);
                    }
                }
                return new JsonObject
                {
                    ["partPickupInfoForValidPartRotationIntervals"] = partPickupInfoForValidPartRotationIntervals
                };
            }

            /// <summary>
            /// Joins the names of the set segment flags in the fixed order Upper, Central, Lower. A
            /// stack flagged as head and foot gives "UpperLower". A stack with none of the three
            /// flags gives an empty string, so all such stacks share one device id.
            /// </summary>
            private static string HeadConfig(KB40Memo stack)
            {
                var flags = new[]
                {
                    (KB40Pallet.Data.EFlags.SegmentIsHead, "Upper"),
                    (KB40Pallet.Data.EFlags.SegmentIsCentral, "Central"),
                    (KB40Pallet.Data.EFlags.SegmentIsFoot, "Lower")
                };
                return string.Concat(from f in flags
                                     where (stack.Q.Flags & f.Item1) > 0
                                     select f.Item2);
            }

            /// <summary>
            /// A null drawing yields a null shape. Otherwise the outer polylines are merged by a
            /// union, and only the first resulting polyline becomes the single region's outer
            /// contour.
            /// </summary>
            private static JsonObject GenerateWW(Flux.Drawing2 dwg)
            {
                if (dwg is null)
                {
                    return null;
                }
                var root = new JsonObject
                {
                    ["regions"] = new JsonArray
                    {
                        new JsonObject
                        {
                            ["outerContour"] = GetPline(PlineBoolean.DoOperation(PlineBoolean.EOp.Union, dwg.OuterPlines).First())
                        }
                    }
                };
                // Writes the segments in reverse order and, for each one, emits its B point. A
                // "start" point, taken from the first segment's A, is added only when the polyline
                // is open.
                JsonObject GetPline(Pline p)
                {
                    var outerContour = new JsonObject();
                    if (!p.IsClosed)
                    {
                        outerContour["start"] = Format(p.Segs.First().A);
                    }
                    JsonArray segments = new JsonArray();
                    using (var enumerator = Enumerable.Reverse(p.Segs).GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            Segment seg = enumerator.Current;
                            if (seg.IsCurved)
                            {
                                // A major arc is written as two ARC entries: first its midpoint,
                                // at t = 0.5, then its end point, both with the same radius and
                                // direction.
                                if (seg.IsMajorArc)
                                {
                                    Emit("ARC", seg.GetPointAt(0.5), seg.Radius, seg.IsCCW);
                                }
                                Emit("ARC", seg.B, seg.Radius, seg.IsCCW);
                                continue;
                            }
                            // Passing nulls leaves out "r" and "cw", so a LINE entry carries only
                            // x, y and type.
                            Emit("LINE", seg.B, null, null);
                        }
                    }
                    outerContour["segments"] = segments;
                    return outerContour;

                    // "cw" is written as the negation of IsCCW, so a counter-clockwise arc gets cw
                    // = false.
                    void Emit(string type, Point2 pt, double? radius, bool? isCCW)
                    {
                        JsonObject obj = Format(pt);
                        obj["type"] = type;
                        if (radius.HasValue)
                        {
                            obj["r"] = radius;
                        }
                        if (isCCW.HasValue)
                        {
                            obj["cw"] = !isCCW;
                        }
                        segments.Add(obj);
                    }
                }
                return root;
            }

            /// <summary>
            /// Both coordinates are rounded to 3 decimals with DoubleExtensions.Round before they
            /// are stored as JSON numbers.
            /// </summary>
            internal static JsonObject Format(Point2 pt)
            {
                return new JsonObject
                {
                    ["x"] = DoubleExtensions.Round(pt.X, 3),
                    ["y"] = DoubleExtensions.Round(pt.Y, 3)
                };
            }
            #endregion
        }

        /// <summary>
        /// One reported condition. Error separates errors from warnings, and EB and EC are non-zero
        /// only on stage messages created through Message.
        /// </summary>
        public class Msg
        {
            #region Fields
            public bool Error;
            public FBoost.E E;
            public EBStatus EB;
            public EBCStatus EC;

            /// <summary>
            /// For stage messages, Args[0] is the IBSimStage and an optional percentage or bend
            /// number follows it. For Error and Warning, Args holds whatever params were passed,
            /// which may be empty.
            /// </summary>
            public object?[]? Args;
            #endregion
        }

        public class OutputFile
        {
            #region Constructors
            public OutputFile(string filePath, EOutputKind fileType)
            {
                FilePath = filePath;
                FileType = fileType;
            }
            #endregion

            #region Fields
            public string FilePath;
            public EOutputKind FileType;
            #endregion
        }

        /// <summary>
        /// Holds one message's text in every language the loop in TranslateMessage sets, keyed by
        /// the language enum's name, plus the arguments as strings.
        /// </summary>
        public class TranslatedMsg
        {
            #region Constructors
            public TranslatedMsg()
            {
            }
            #endregion

            #region Fields
            public int ErrorID = 0;

            public Dictionary<string, string>? Msg = [];
            #endregion

            #region Properties
            public List<string?>? Args { get; set; } = new List<string?>();
            #endregion
        }
        #endregion

        /// <summary>
        /// Output categories. GetOutputFileFromProgOutput maps all five NC program kinds onto NC.
        /// </summary>
        public enum EOutputKind
        {
            NC = 0,
            Report = 1,
            OUT = 2,
            FX = 3,
        }

        #region Constructors
        /// <summary>
        /// Part stays null until DoAutoCompute loads it from GeometryFile.
        /// </summary>
        public BendBoost()
        {
        }

        /// <summary>
        /// Loads with all load flags and no extra options, then wraps the result.
        /// </summary>
        public BendBoost(string fxPath)
        {
            this.Part = Part.Wrap(FX.LoadPart(fxPath, Flux.Part.EFXLoadFlags.All, null));
        }

        public BendBoost(Stream fxFileStream)
        {
            this.Part = Part.LoadFX(fxFileStream);
        }
        #endregion

        #region Fields
        /// <summary>
        /// Each bit of these masks matches one flag of the bend, cell or fold status enums.
        /// GenerateMessages ANDs every set status bit with them. The bend and cell checks are
        /// independent, so a bit in both masks of a pair produces two messages; the fold checks use
        /// else-if, so the warning mask wins.
        /// </summary>
        private const long BendErrorMask = 227428515767630847L;
        private const long BendWarningMask = -229680349945265152L;
        private const long CellWarningMask = 256733850082738176L;
        private const long CellErrorMask = 310719702429073343L;
        private const long FoldWarningMask = 4659558759012519680L;
        private const long FoldErrorMask = 941722838455234815L;

        /// <summary>
        /// Set after each successful compute from the GAPAdjusted flag of the resulting part.
        /// </summary>
        private bool mUnfoldedPartChanged;
        #endregion

        #region Properties
        public string Author { get; set; }

        public string Comment { get; set; }

        public string Customer { get; set; }

        public ESurface PartSurface { get; set; }

        public EFilm PartFilm { get; set; }

        public ETreatment PartTreatment { get; set; }

        public string GeometryFile { get; set; }

        public string MeshesFile { get; set; }

        public string Material { get; set; }

        /// <summary>
        /// Values of 0.01 or less mean "not given": the value is then neither compared nor written.
        /// </summary>
        public float TensilStrength { get; set; }

        public string NCMaterialName { get; set; }

        public float Density { get; set; }

        public string BendMaterial { get; set; }

        public string NCReleasePath { get; set; }

        /// <summary>
        /// Matched against installed machine indexes, or used as a fold machine id. When blank, an
        /// existing bend machine is kept.
        /// </summary>
        public string Workplace { get; set; }

        public EBendCalc BendDeductionCalculation { get; set; }

        public ELanguage UILanguage { get; set; }

        public EUnit UIUnit { get; set; }

        public ELanguage SetupPlanLanguage { get; set; }

        public EUnit SetupPlanUnit { get; set; }

        public EGapFlags GeometryAdapt { get; set; }

        /// <summary>
        /// Stored in the part's "BoostToolList" entry after a bend solution, so later runs can
        /// detect a changed tool list.
        /// </summary>
        public string ToolList { get; set; }

        public bool UnfoldedPartChanged
        {
            get
            {
                return this.mUnfoldedPartChanged;
            }
        }

        public string Name { get; set; }

        public Part Part { get; private set; }

        public string DwgNumber { get; set; }

        public List<Msg> Messages { get; } = new List<Msg>();

        public List<OutputFile> Outputs { get; } = new List<OutputFile>();

        /// <summary>
        /// -1 leaves the part's program number unchanged; any value from 0 up is written into
        /// ProgNo.
        /// </summary>
        public int DlcNumber { get; set; } = -1;
        #endregion

        #region Methods
        /// <summary>
        /// Loads from GeometryFile, applies the properties and computes if needed, then appends
        /// messages. BA.BoostCmd holds "AUTOCOMPUTE" only for the duration of this call and is
        /// reset in finally, even when an exception escapes.
        /// </summary>
        public bool DoAutoCompute()
        {
            try
            {
                BA.BoostCmd = "AUTOCOMPUTE";
                this.Part = Part.Wrap(SetDataAndCalculate(Load()));
                // Load and CalculateBendSolution record their failure through Error and return
                // null; here that becomes a false result.
                if (this.Part == null)
                {
                    return false;
                }
                GenerateMessages(this.Part.Q);
                mUnfoldedPartChanged = (this.Part.Flags & Part.EFlags.GAPAdjusted) != 0;
                return true;
            }
            finally
            {
                BA.BoostCmd = null;
            }
        }

        /// <summary>
        /// Works on the part already held instead of reloading the file. A recalculation happens
        /// only when NeedsRecalculate finds a property that differs from the part.
        /// </summary>
        public bool UpdateBendSolution()
        {
            this.Part = Part.Wrap(SetDataAndCalculate(this.Part.Q));
            if (this.Part == null)
            {
                return false;
            }
            GenerateMessages(this.Part.Q);
            mUnfoldedPartChanged = (this.Part.Flags & Part.EFlags.GAPAdjusted) != 0;
            return true;
        }

        /// <summary>
        /// Does nothing when no part is loaded. Otherwise it switches to the setup-plan language
        /// and unit, writes the tech outputs, the .fx and the .out files, and restores the previous
        /// settings in finally.
        /// </summary>
        public void GenerateOutputs(bool console, bool forceSave, string outputDir)
        {
            if (this.Part == null)
            {
                return;
            }
            Flux.ELanguage oldLanguage = FX.Env.Language;
            Flux.EUnit oldUnit = Hub.GetUIUnit();
            try
            {
                FX.SetLanguage(SetupPlanLanguage, false);
                Hub.SetUIUnit(SetupPlanUnit);
                if (console)
                {
                    LuxPanel.Create(true);
                }
                // When both a bend and a fold tech exist, only the bend outputs are produced.
                if (this.Part.BendTech != null)
                {
                    Flux.BendTech bendTech = this.Part.Q.BendTech;
                    bendTech.Settings.Outputs.BendCodeDestination = outputDir;
                    bendTech.Settings.Outputs.BendRepDestination = outputDir;
                    // Bend outputs are written when there are no errors, when forceSave is set, or
                    // when OverbendBNC is true.
                    if (bendTech.ErrorCount == 0 || forceSave || bendTech.OverbendBNC)
                    {
                        bendTech.GenAllOutputs(true);
                        // Each ProgOutput is mapped to an OutputFile entry; kinds not handled in
                        // GetOutputFileFromProgOutput yield null.
                        Outputs.AddRange(GetOutputFilesFromProgOutputs(((Tech)bendTech).Outputs));
                    }
                }
                else if (this.Part.FoldTech != null)
                {
                    Flux.FoldTech foldTech = this.Part.Q.FoldTech;
                    foldTech.Settings.Outputs.FoldCodeDestination = outputDir;
                    foldTech.Settings.Outputs.FoldRepDestination = outputDir;
                    if (foldTech.ErrorCount == 0 || forceSave)
                    {
                        foldTech.GenAllOutputs(s => true);
                        Outputs.AddRange(GetOutputFilesFromProgOutputs(((Tech)foldTech).Outputs));
                    }
                }
                // Builds the output .fx name. A geometry file "part.fx" becomes "part-out" and
                // then "part-out.fx"; "part.geo" becomes "part.fx". Only the file name is kept and
                // it is placed in outputDir.
                string fxFile = GeometryFile;
                if (!BStringExtensions.IsBlank(fxFile))
                {
                    if (fxFile.ToUpper().EndsWith(".FX"))
                    {
                        fxFile = fxFile.Substring(0, fxFile.Length - 3) + "-out";
                    }
                    fxFile = Path.ChangeExtension(fxFile, ".fx");
                    fxFile = Path.Combine(outputDir, Path.GetFileName(fxFile));
                }
                else
                {
                    // With no geometry file, the part's own file name is reused inside outputDir.
                    fxFile = Path.Combine(outputDir, Path.GetFileName(this.Part.Info.FileName));
                }
                this.Part.SaveFX(fxFile, ESaveFX.Default);
                // The .out file sits beside the saved .fx, for example outputDir\part-out.out.
                string outFile = Path.ChangeExtension(fxFile, ".out");
                this.Part.Q.Model.GenOutFileForBoost(outFile);
                // The FX and OUT entries are added even when the tech outputs above were skipped
                // because of errors.
                Outputs.Add(new OutputFile(fxFile, EOutputKind.FX));
                Outputs.Add(new OutputFile(outFile, EOutputKind.OUT));
            }
            finally
            {
                FX.SetLanguage(oldLanguage, false);
                Hub.SetUIUnit(oldUnit);
            }
        }

        /// <summary>
        /// A fresh instance is used so the returned list holds only this file's messages. A null
        /// load produces an empty list, because GenerateMessages returns early.
        /// </summary>
        public static List<Msg> GetMessagesFromFX(string fxFile)
        {
            var boost = new BendBoost();
            Flux.Part part = FX.LoadPart(fxFile, Flux.Part.EFXLoadFlags.All, null);
            boost.GenerateMessages(part);
            return boost.Messages;
        }

        /// <summary>
        /// Collects the message text for languages 1 to 24 by switching the global language to each
        /// one in turn. The original language is restored at the end, but not in a finally block.
        /// </summary>
        public static TranslatedMsg TranslateMessage(Msg m)
        {
            var translated = new TranslatedMsg();
            translated.ErrorID = (int)m.E;
            Flux.ELanguage oldLanguage = FX.Env.Language;
            // Stage messages, those with EB or EC set, are prefixed with the stage name taken from
            // Args[0]. Their argument list starts at index 1, so the stage object itself is not
            // included.
            if (m.EB != 0 || m.EC != 0)
            {
                // Language value 0 is skipped; each value from 1 up to 24 is cast and used as a
                // dictionary key.
                for (int i = 1; i < 25; i++)
                {
                    var language = (Flux.ELanguage)i;
                    FX.SetLanguage(language, false);
                    string stageName = ((ISimStage)(IBSimStage)m.Args[0]).Name;
                    string text = null;
                    if (m.EB != 0)
                    {
                        // A mapped text id from BSimCell.ErrId is preferred; otherwise the enum
                        // value's own translation is used. The cell branch below follows the same
                        // rule with CErrId.
                        if (BSimCell.ErrId.TryGetValue(m.EB, out int errId))
                        {
                            text = MiscExtensions.XL(errId);
                        }
                        else
                        {
                            text = EnumExtensions.XL(m.EB);
                        }
                    }
                    else if (m.EC != 0)
                    {
                        if (BSimCell.CErrId.TryGetValue(m.EC, out int cellErrId))
                        {
                            text = MiscExtensions.XL(cellErrId);
                        }
                        else
                        {
                            text = EnumExtensions.XL(m.EC);
                        }
                    }
                    // Dictionary.Add throws if two language values give the same name.
                    translated.Msg.Add(language.ToString(), stageName + ": " + text);
                }
                for (int i = 1; i < m.Args.Length; i++)
                {
                    translated.Args.Add(m.Args[i].ToString());
                }
            }
            else
            {
                for (int i = 1; i < 25; i++)
                {
                    var language = (Flux.ELanguage)i;
                    FX.SetLanguage(language, false);
                    translated.Msg.Add(language.ToString(), EnumExtensions.XL(m.E));
                }
                // Non-stage messages keep every argument, and null arguments stay null.
                foreach (object arg in m.Args)
                {
                    translated.Args.Add(arg?.ToString());
                }
            }
            FX.SetLanguage(oldLanguage, false);
            return translated;
        }

        /// <summary>
        /// Checks the geometry file and the optional meshes file, then loads the part. Each failure
        /// is recorded with the offending path and returns null.
        /// </summary>
        private Flux.Part Load()
        {
            if (!BStringExtensions.IsFile(GeometryFile))
            {
                Error(FBoost.E.FileMissing, GeometryFile);
                return null;
            }
            Dictionary<string, Flux.Mesh3> meshes = null;
            Flux.Part part;
            if (!BStringExtensions.IsBlank(MeshesFile))
            {
                if (!BStringExtensions.IsFile(MeshesFile))
                {
                    Error(FBoost.E.FileMissing, MeshesFile);
                    return null;
                }
                // The mesh loader receives the thickness read from the geometry file; it is 0 when
                // that value cannot be found.
                double thickness = GetThicknessFromGeo(GeometryFile);
                meshes = FBoost.LoadBoostMeshes(MeshesFile, thickness);
            }
            try
            {
                // meshes is null when no meshes file was given; it is passed under the
                // "boostFormMeshes" key either way.
                part = FX.LoadPart(GeometryFile, Flux.Part.EFXLoadFlags.All, new Dictionary<string, object> { ["boostFormMeshes"] = meshes });
            }
            catch
            {
                Error(FBoost.E.CantLoadPart, GeometryFile);
                return null;
            }
            if (part is null)
            {
                Error(FBoost.E.CantLoadPart, GeometryFile);
                return null;
            }
            if (!BStringExtensions.IsBlank(MeshesFile))
            {
                // Meshes are attached to the part directly only when its drawing has no form
                // infos.
                if (part.Dwg?.FormInfos == null)
                {
                    part.BoostMeshes = meshes?.Values.ToArray();
                }
            }
            return part;
        }

        private double GetThicknessFromGeo(string geoPath)
        {
            if (string.IsNullOrEmpty(geoPath) || !File.Exists(geoPath))
            {
                return 0.0;
            }
            string[] lines = File.ReadAllLines(geoPath);
            int index = Array.IndexOf(lines, "#~11");
            // With 25 lines and the marker at index 18, index 25 would be past the end, so 0 is
            // returned.
            if (index == -1 || index + 7 >= lines.Length)
            {
                return 0.0;
            }
            return BStringExtensions.ToDouble(lines[index + 7]);
        }

        /// <summary>
        /// Copies each non-blank metadata property into the part, sets the global unit and language
        /// and the part's unit, and then recalculates only if NeedsRecalculate reports a
        /// difference. A null part passes straight through.
        /// </summary>
        private Flux.Part SetDataAndCalculate(Flux.Part part)
        {
            // The local function reads part when it is called, which happens after the metadata
            // writes below. Each check looks only at a property the caller supplied, and the
            // bend-calculation setting is compared only when ToolList is set.
            bool NeedsRecalculate()
            {
                if (part.BendTech is null)
                {
                    return true;
                }
                if (!BStringExtensions.IsBlank(Workplace) && ((Flux.Machine)part.BendTech.BMachine).Id != Workplace)
                {
                    return true;
                }
                if (!BStringExtensions.IsBlank(ToolList))
                {
                    // A part without a "BoostToolList" entry does not force a recalculation
                    // through this check.
                    if (part.Info.Dict.TryGetValue("BoostToolList", out string toolList) && ToolList != toolList)
                    {
                        return true;
                    }
                    if (part.Settings.Bend.BendCalc != GetBendCalcFlag(BendDeductionCalculation))
                    {
                        return true;
                    }
                }
                if (!BStringExtensions.IsBlank(this.Material) && part.MatlName != this.Material)
                {
                    return true;
                }
                // Tensile strength and density are compared exactly, as floats.
                if (TensilStrength > 0.01 && part.Info.Material.Tensile != TensilStrength)
                {
                    return true;
                }
                if (Density > 0.01 && part.Info.Material.Density != Density)
                {
                    return true;
                }
                if (!BStringExtensions.IsBlank(BendMaterial) && DictionaryExtensions.SafeGet(part.Info.Dict, "BendMaterial", "") != BendMaterial)
                {
                    return true;
                }
                return false;
            }

            if (part is null)
            {
                return null;
            }
            if (DlcNumber > -1)
            {
                part.Info.ProgNo = DlcNumber;
            }
            if (!BStringExtensions.IsBlank(DwgNumber))
            {
                part.Info.Dict["DwgNumber"] = DwgNumber;
            }
            // Renames the file while keeping its folder and extension: "C:\a\old.fx" with Name
            // "new" becomes "C:\a\new.fx".
            if (!BStringExtensions.IsBlank(Name))
            {
                part.Info.Name = Name;
                string directory = Path.GetDirectoryName(part.Info.FileName);
                string extension = Path.GetExtension(part.Info.FileName);
                part.Info.FileName = Path.Combine(directory, Name + extension);
            }
            if (!BStringExtensions.IsBlank(NCReleasePath))
            {
                part.Info.Dict["NCReleasePath"] = NCReleasePath;
            }
            if (!BStringExtensions.IsBlank(Comment))
            {
                part.Info.Comments = Comment;
            }
            if (!BStringExtensions.IsBlank(Author))
            {
                part.Info.Dict["Author"] = Author;
            }
            if (!BStringExtensions.IsBlank(Customer))
            {
                part.Info.Dict["Customer"] = Customer;
            }
            // Surface, film and treatment are always written, including their default enum values.
            part.Info.Dict["Surface"] = $"{PartSurface}";
            part.Info.Dict["Film"] = $"{PartFilm}";
            part.Info.Dict["Treatment"] = $"{PartTreatment}";
            // The unit is reset to FX.DefaultUnit before the language changes and set to UIUnit
            // afterwards. Unlike GenerateOutputs, this method does not restore these global
            // settings.
            Hub.SetUIUnit(FX.DefaultUnit);
            FX.SetLanguage(UILanguage, false);
            Hub.SetUIUnit(UIUnit);
            part.Info.Unit = SetupPlanUnit;
            if (NeedsRecalculate())
            {
                part = CalculateBendSolution(part);
            }
            return part;
        }

        /// <summary>
        /// Adds the GAP flag chosen by GeometryAdapt to the part, turns the part's GAP flags into
        /// switch options and switches to folding. Any non-zero result becomes one Error and a null
        /// return.
        /// </summary>
        private Flux.Part ToolUpForFold(Flux.FoldMachine fmc, Flux.Part part)
        {
            Flux.EDoFlags doFlags = 0;
            // The flag is OR-ed in, so GAP flags already on the part also reach doFlags.
            part.Flags |= GetGAPFlags(GeometryAdapt);
            if (part.Flags.HasFlag(Flux.Part.EFlags.GAPKeep2D))
            {
                doFlags |= Flux.EDoFlags.GAPKeep2D;
            }
            if (part.Flags.HasFlag(Flux.Part.EFlags.GAPKeep3D))
            {
                doFlags |= Flux.EDoFlags.GAPKeep3D;
            }
            if (part.Flags.HasFlag(Flux.Part.EFlags.GAPAdapt))
            {
                doFlags |= Flux.EDoFlags.GAPAdapt;
            }
            Flux.EResult result = part.DoSwitchToFolding(doFlags, fmc);
            if (result != 0)
            {
                // Results not listed in the switch keep this default code.
                FBoost.E error = FBoost.E.CantSwitchToBending;
                switch (result)
                {
                    case Flux.EResult.NoLicense:
                        error = FBoost.E.NoLicense;
                        break;
                    case Flux.EResult.NoMCLicense:
                        error = FBoost.E.NoMCLicense;
                        break;
                    case Flux.EResult.PartTooThin:
                        error = FBoost.E.PartTooThin;
                        break;
                    case Flux.EResult.PartTooThick:
                        error = FBoost.E.PartTooThick;
                        break;
                    case Flux.EResult.PartTooSmall:
                        error = FBoost.E.PartTooSmall;
                        break;
                    case Flux.EResult.PartTooBig:
                        error = FBoost.E.PartTooBig;
                        break;
                }
                Error(error, GeometryFile);
                return null;
            }
            return part;
        }

        /// <summary>
        /// APPSETTING adds no flag, KEEP2D and KEEP3D map directly, and every other value,
        /// including unlisted ones, means GAPAdapt.
        /// </summary>
        private Flux.Part.EFlags GetGAPFlags(EGapFlags eGap)
        {
            switch (eGap)
            {
                case EGapFlags.KEEP2D:
                    return Flux.Part.EFlags.GAPKeep2D;
                case EGapFlags.KEEP3D:
                    return Flux.Part.EFlags.GAPKeep3D;
                case EGapFlags.APPSETTING:
                    return 0;
                default:
                    return Flux.Part.EFlags.GAPAdapt;
            }
        }

        /// <summary>
        /// Values other than KFactor map to Default.
        /// </summary>
        private Sheaf.EBendCalc GetBendCalcFlag(EBendCalc bdc)
        {
            switch (bdc)
            {
                case EBendCalc.Default:
                    return Sheaf.EBendCalc.Default;
                case EBendCalc.KFactor:
                    return Sheaf.EBendCalc.KFactor;
                default:
                    return Sheaf.EBendCalc.Default;
            }
        }

        /// <summary>
        /// Applies the material overrides, builds the 3D model if it is missing, and picks a bend
        /// machine. If none is found it falls back to a fold machine, and only then reports
        /// BadWorkplace. It returns the part with tooling done, or null after an Error.
        /// </summary>
        private Flux.Part CalculateBendSolution(Flux.Part part)
        {
            if (!BStringExtensions.IsBlank(this.Material))
            {
                part.MatlName = this.Material;
            }
            if (TensilStrength > 0.01)
            {
                part.Info.Dict["TensileStrength"] = FloatExtensions.ToS(TensilStrength);
                part.Info.Material.Tensile = TensilStrength;
            }
            if (!BStringExtensions.IsBlank(NCMaterialName))
            {
                part.Info.Dict["NCMaterialName"] = NCMaterialName;
            }
            if (Density > 0.01)
            {
                part.Info.Dict["Density"] = FloatExtensions.ToS(Density);
                part.Info.Material.Density = Density;
            }
            // The alias is cleared first, so an alias from an earlier run does not survive when
            // BendMaterial is blank or cannot be found.
            part.Info.Material.BendAlias = 0;
            if (!BStringExtensions.IsBlank(BendMaterial))
            {
                part.Info.Dict["BendMaterial"] = BendMaterial;
                Flux.Material bendMaterial = Flux.Material.Find(BendMaterial, true);
                // An alias is set only when the found material is not itself an alias, that is,
                // when its own BendAlias is 0.
                if (bendMaterial is not null && bendMaterial.BendAlias == 0)
                {
                    part.Info.Material.BendAlias = bendMaterial.Id;
                }
            }
            if (part.Model is null)
            {
                Flux.EResult result = part.DoSwitchTo3D(0);
                if (result != 0)
                {
                    Error(result == Flux.EResult.BadGeometry ? FBoost.E.BadGeometry : FBoost.E.CantSwitchTo3D, GeometryFile);
                    return null;
                }
            }
            Flux.BendMachine machine = null;
            Flux.MCIndex index = null;
            // The existing bend machine is reused only when Workplace is empty. Otherwise the
            // first installed machine index that matches Workplace decides.
            if (part.BendTech is not null && string.IsNullOrEmpty(Workplace))
            {
                machine = part.BendTech.BMachine;
            }
            else
            {
                index = Flux.MCIndex.Installed.FirstOrDefault(mc => mc.Matches(Workplace));
                if (index is not null)
                {
                    machine = Flux.BendMachine.Get(index.Id);
                }
            }
            if (machine is null)
            {
                // The fold lookup uses the matched index id if there is one, and the raw Workplace
                // string if not.
                string machineId = Workplace;
                if (index is not null)
                {
                    machineId = index.Id;
                }
                Flux.FoldMachine foldMachine = Flux.FoldMachine.Get(machineId);
                if (foldMachine is not null)
                {
                    return ToolUpForFold(foldMachine, part);
                }
            }
            if (machine is null)
            {
                Error(FBoost.E.BadWorkplace, Workplace);
                return null;
            }
            // The calculation mode must be set before BendTech.Make builds the tech from this
            // part.
            part.Settings.Bend.BendCalc = GetBendCalcFlag(BendDeductionCalculation);
            if (Flux.BendTech.Make(part, machine, 0) != 0)
            {
                Error(FBoost.E.CantSwitchToBending, GeometryFile);
                return null;
            }
            part.Flags |= GetGAPFlags(GeometryAdapt);
            // The tool list is recorded so that NeedsRecalculate can compare it on a later
            // UpdateBendSolution.
            part.Info.Dict["BoostToolList"] = ToolList;
            BendTooler.Process(part.BendTech, Flux.EDoFlags.Boost, null, null);
            return part;
        }

        /// <summary>
        /// Scans every one of the 64 bits of each stage's bend and cell status, or of each fold
        /// operation's status, and adds an error or warning for each set bit that a mask selects.
        /// </summary>
        private void GenerateMessages(Flux.Part part)
        {
            if (part is null)
            {
                return;
            }
            if (part.BendTech is not null)
            {
                Flux.BendTech bendTech = part.BendTech;
                foreach (IBSimStage stage in bendTech.Stages)
                {
                    Flux.BendOp op = stage as Flux.BendOp;
                    for (int bit = 0; bit < 64; bit++)
                    {
                        // Each single bit is converted to its enum name and parsed as an FBoost.E
                        // of the same name. A bit with no matching name falls back to Other.
                        var status = (Flux.EBStatus)(1L << bit);
                        if ((stage.State & status) != 0)
                        {
                            if (!Enum.TryParse(status.ToString(), out FBoost.E code))
                            {
                                code = FBoost.E.Other;
                            }
                            // Adds a number for some statuses: a 1-based reference bend, or a load
                            // percentage rounded to one decimal. For example, a linear force of 45
                            // against a die max load of 60 gives 75.
                            object extraArg = status switch
                            {
                                Flux.EBStatus.ACBNoRef => op.ACB.RefBend + 1,
                                Flux.EBStatus.DieOverload => FloatExtensions.ToS(100f * op.LinearForce / ((Flux.BTool)op.UsedDie).MaxLoad, 1),
                                Flux.EBStatus.PunchOverload => FloatExtensions.ToS(100f * op.LinearForce / ((Flux.BTool)op.UsedPunch).MaxLoad, 1),
                                Flux.EBStatus.MachineOverload => DoubleExtensions.ToS(100.0 * op.MCLoadFactor, 1),
                                _ => null
                            };
                            if (((long)status & BendErrorMask) != 0)
                            {
                                Message(code, status, 0, stage, true, extraArg);
                            }
                            if (((long)status & BendWarningMask) != 0)
                            {
                                Message(code, status, 0, stage, false, extraArg);
                            }
                        }
                    }
                    for (int bit = 0; bit < 64; bit++)
                    {
                        var cellStatus = (Flux.EBCStatus)(1L << bit);
                        if ((stage.CState & cellStatus) != 0)
                        {
                            if (!Enum.TryParse(cellStatus.ToString(), out FBoost.E code))
                            {
                                code = FBoost.E.Other;
                            }
                            // Payload use in percent: a part weight of 12 plus a gripper weight of
                            // 8 against a payload of 40 gives 50.
                            object extraArg = cellStatus == Flux.EBCStatus.PayloadExceeded
                                ? DoubleExtensions.ToS(100.0 * (bendTech.Cell.PartWeight + bendTech.Cell.Gripper.Weight) / bendTech.Cell.Payload, 1)
                                : null;
                            if (((long)cellStatus & CellWarningMask) != 0)
                            {
                                Message(code, 0, cellStatus, stage, false, extraArg);
                            }
                            if (((long)cellStatus & CellErrorMask) != 0)
                            {
                                Message(code, 0, cellStatus, stage, true, extraArg);
                            }
                        }
                    }
                }
                // The license error is added after all stage messages for the bend tech.
                if (!((Flux.Machine)part.BendTech.BMachine).IsNCAllowed)
                {
                    Error(FBoost.E.NoMCLicense);
                    return;
                }
            }
            else if (part.FoldTech is not null)
            {
                Flux.FoldTech foldTech = part.FoldTech;
                foreach (Flux.FoldOp op in foldTech.Ops)
                {
                    if (op.IsSkipped)
                    {
                        // A skipped operation yields only this warning and its status bits are not
                        // examined. SeqNo + 1 makes the number 1-based.
                        Warning(FBoost.E.BendSkipped, op.SeqNo + 1);
                    }
                    else
                    {
                        for (int bit = 0; bit < 64; bit++)
                        {
                            var status = (Flux.EFStatus)(1L << bit);
                            if ((((FSimStage)op).State & status) != 0)
                            {
                                if (!Enum.TryParse(status.ToString(), out FBoost.E code))
                                {
                                    code = FBoost.E.Other;
                                }
                                if (((long)status & FoldWarningMask) != 0)
                                {
                                    Warning(code, op.SeqNo + 1);
                                }
                                else if (((long)status & FoldErrorMask) != 0)
                                {
                                    Error(code, op.SeqNo + 1);
                                }
                            }
                        }
                    }
                }
                if (!((Flux.Machine)part.FoldTech.FMachine).IsNCAllowed)
                {
                    Error(FBoost.E.NoMCLicense);
                }
            }
        }

        /// <summary>
        /// Loads each bend solution, skips those that fail to load, use another machine or are not
        /// ready, and records an error for each one it skips. It then optimizes the rest as one TSO
        /// batch and saves it to outfolder\boost.tso. It returns false only when no part qualifies.
        /// </summary>
        public bool BatchTSO(bool console, List<string> bendSolutionPaths, string outfolder)
        {
            Flux.ELanguage oldLanguage = FX.Env.Language;
            Flux.EUnit oldUnit = Hub.GetUIUnit();
            try
            {
                FX.SetLanguage(SetupPlanLanguage, false);
                Hub.SetUIUnit(SetupPlanUnit);
                if (console)
                {
                    LuxPanel.Create(true);
                }
                var parts = new List<Flux.Part>();
                if (!BStringExtensions.IsBlank(outfolder))
                {
                    Directory.CreateDirectory(outfolder);
                }
                // The first valid part fixes the machine; every later part must refer to the same
                // machine instance.
                Flux.BendMachine machine = null;
                foreach (string path in bendSolutionPaths)
                {
                    Flux.Part part = FX.TryLoadPart(path);
                    if (part is null || part.BendTech is null)
                    {
                        Error(FBoost.E.CantLoadPart, path);
                    }
                    else
                    {
                        Flux.BendTech bendTech = part.BendTech;
                        if (machine is null)
                        {
                            machine = bendTech.BMachine;
                        }
                        if (!ReferenceEquals(bendTech.BMachine, machine))
                        {
                            Error(FBoost.E.DifferentMachines, path);
                        }
                        else if (!bendTech.ReadyForTSO)
                        {
                            Error(FBoost.E.NotReadyForTSO, path);
                        }
                        else
                        {
                            if (!BStringExtensions.IsBlank(outfolder))
                            {
                                bendTech.Settings.Outputs.BendCodeDestination = outfolder;
                                bendTech.Settings.Outputs.BendRepDestination = outfolder;
                            }
                            part.Info.BoostLanguage = SetupPlanLanguage;
                            part.Info.BoostUnit = SetupPlanUnit;
                            // A stored tensile strength that is missing or cannot be parsed gives
                            // 0 and leaves the material unchanged.
                            float tensile = FloatExtensions.ToFloat(DictionaryExtensions.SafeGet(part.Info.Dict, "TensileStrength", ""), 0f);
                            if (tensile > 0f)
                            {
                                part.Info.Material.Tensile = tensile;
                            }
                            string bendMaterialName = DictionaryExtensions.SafeGet(part.Info.Dict, "BendMaterial", "");
                            if (bendMaterialName != "")
                            {
                                Flux.Material bendMaterial = Flux.Material.Find(bendMaterialName, true);
                                if (bendMaterial is not null && bendMaterial.BendAlias == 0)
                                {
                                    part.Info.Material.BendAlias = bendMaterial.Id;
                                }
                            }
                            parts.Add(part);
                        }
                    }
                }
                if (parts.Count == 0)
                {
                    return false;
                }
                // When outfolder is empty, Path.Combine yields just "boost.tso".
                var batch = new Flux.TSOBatch
                {
                    Settings = { CopyPartsToInput = false },
                    Filename = Path.Combine(outfolder, "boost.tso")
                };
                foreach (Flux.Part part in parts)
                {
                    batch.AddPart(part);
                }
                batch.Optimize();
                batch.SaveResults(progress => { });
            }
            finally
            {
                FX.SetLanguage(oldLanguage, false);
                Hub.SetUIUnit(oldUnit);
            }
            return true;
        }

        /// <summary>
        /// Returns true only when UpdateJupidu returns null. Every other result, a missing input or
        /// output name, or any exception is recorded as an Error and returns false.
        /// </summary>
        public bool DoApplyJupiduCorrections(bool console, string @file, string jupiduFile, string newfile)
        {
            Flux.ELanguage oldLanguage = FX.Env.Language;
            Flux.EUnit oldUnit = Hub.GetUIUnit();
            try
            {
                FX.SetLanguage(SetupPlanLanguage, false);
                Hub.SetUIUnit(SetupPlanUnit);
                if (!BStringExtensions.IsFile(jupiduFile))
                {
                    Error(FBoost.E.FileMissing);
                    return false;
                }
                if (BStringExtensions.IsBlank(newfile))
                {
                    Error(FBoost.E.FileMissing);
                    return false;
                }
                // Any existing output file is deleted before the update writes to newfile.
                BA.DeleteFile(newfile);
                FBoost.E? result = FBoost.UpdateJupidu(@file, jupiduFile, newfile, console);
                if (!result.HasValue)
                {
                    return true;
                }
                // Only CantLoadPart carries the input path as an argument.
                if (result.Value == FBoost.E.CantLoadPart)
                {
                    Error(result.Value, @file);
                }
                else
                {
                    Error(result.Value);
                }
            }
            catch
            {
                Error(FBoost.E.Other);
            }
            finally
            {
                FX.SetLanguage(oldLanguage, false);
                Hub.SetUIUnit(oldUnit);
            }
            return false;
        }

        private List<OutputFile> GetOutputFilesFromProgOutputs(IEnumerable<ProgOutput> progOutputs)
        {
            var files = new List<OutputFile>();
            // Produces one entry per ProgOutput, in the order given.
            LinqExtensions.ForEach(progOutputs, s => files.Add(GetOutputFileFromProgOutput(s)));
            return files;
        }

        /// <summary>
        /// The five NC program kinds all become NC; kinds not listed return null.
        /// </summary>
        private OutputFile GetOutputFileFromProgOutput(ProgOutput progOutput)
        {
            switch (progOutput.Kind)
            {
                case ProgOutput.EKind.BendNC:
                case ProgOutput.EKind.FoldNC:
                case ProgOutput.EKind.RobotNC:
                case ProgOutput.EKind.LaserNC:
                case ProgOutput.EKind.ExtraNC:
                    return new OutputFile(progOutput.OutputFile, EOutputKind.NC);
                case ProgOutput.EKind.Report:
                    return new OutputFile(progOutput.OutputFile, EOutputKind.Report);
                case ProgOutput.EKind.FX:
                    return new OutputFile(progOutput.OutputFile, EOutputKind.FX);
                case ProgOutput.EKind.OUT:
                    return new OutputFile(progOutput.OutputFile, EOutputKind.OUT);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Records an error; Warning below builds the same Msg but leaves Error false.
        /// </summary>
        private void Error(FBoost.E e, params object[] args)
        {
            Messages.Add(new Msg { E = e, Error = true, Args = args });
        }

        /// <summary>
        /// Puts the stage first in Args and appends extraArg only when it is not null, so
        /// TranslateMessage can always read the stage name from Args[0].
        /// </summary>
        private void Message(FBoost.E code, Flux.EBStatus eb, Flux.EBCStatus ec, IBSimStage stage, bool error, object extraArg = null)
        {
            object[] args = { stage };
            if (extraArg != null)
            {
                args = LinqExtensions.Concat(args, extraArg).ToArray();
            }
            Messages.Add(new Msg { E = code, EB = eb, EC = ec, Args = args, Error = error });
        }

        private void Warning(FBoost.E e, params object[] args)
        {
            Messages.Add(new Msg { E = e, Args = args });
        }
        #endregion
    }
}
