/*
 * Reads LST text into named tables and program text listings, then answers configuration queries
 * from those tables. Create is the only way to build an instance: it collects BEGIN_/ENDE_ blocks,
 * takes the TEXT sections out of the PROGRAMM table, and pairs those sections by index with the
 * PROGRAMM rows. Most property getters read their tables on first use and cache the result in the
 * m-fields, using NaN, None or a null bool to mean "not read yet". GetNcPrgListings reads
 * SubPgmsDimensionMode, which InitOpTree sets, and fails on a null dictionary if that property was
 * never set.
 */
namespace LSTParser
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public class NcConfig
    {
        /// <summary>
        /// Tables are kept in input order. Lookups by name take the first match, so a later table
        /// with the same name is never reached.
        /// </summary>
        readonly List<LstTable> mTables;
        /// <summary>
        /// Program text keyed by the column 10 name of PROGRAMM rows whose column 20 is HP or UP.
        /// </summary>
        readonly Dictionary<string, List<string>> mNcListings = new Dictionary<string, List<string>>();
        /// <summary>
        /// Program text keyed by the integer part of column 70, for PROGRAMM rows of any other
        /// type.
        /// </summary>
        readonly Dictionary<int, List<string>> mGeoListings = new Dictionary<int, List<string>>();
        string mMainProgramName;
        MachineTypes mTargettedMachine = MachineTypes.None;
        /// <summary>
        /// Null until MeasureSheetPosition reads it for the first time.
        /// </summary>
        bool? mMeasureSheetPosition;
        double mSheetX = double.NaN;
        double mSheetY = double.NaN;
        double mSheetZ = double.NaN;
        double mZeroPointX = double.NaN, mZeroPointY = double.NaN;
        /// <summary>
        /// The constructor is private, so instances come only from Create.
        /// </summary>
        NcConfig(IEnumerable<LstTable> tables)
        {
            mTables = tables.ToList();
        }

        public static NcConfig Create(string lstContent)
        {
            var tables = new List<LstTable>();
            var textListings = new List<List<string>>();

            // The nested loops below share one enumerator, so each inner loop consumes lines that
            // the outer loop never sees. lineNo counts every line read, starting at 1.
            var e = TextLineItr.GetLines(lstContent).GetEnumerator();
            int lineNo = 0;
            while (e.MoveNext())
            {
                lineNo++;
                var line = e.Current.Trim();
                // Lines outside BEGIN_/ENDE_ blocks are ignored.
                if (line.StartsWith("BEGIN_"))
                {
                    var beg = lineNo;
                    // The table name is the text after BEGIN_; the closing ENDE_ must carry the
                    // same name.
                    var tableName = line.Substring(6);
                    bool isProgram = tableName == "PROGRAMM";
                    var lines = new List<string>();
                    while (e.MoveNext())
                    {
                        lineNo++;
                        line = e.Current.Trim();
                        if (line.StartsWith("ENDE_"))
                        {
                            // An ENDE_ with another name throws. A BEGIN_ line inside a table is
                            // kept as an ordinary line, so tables do not nest.
                            if (tableName != line.Substring(5))
                                throw new FileFormatException($"Missing ENDE_{tableName}");

                            tables.Add(new LstTable(
                                tableName,
                                beg,
                                lines));

                            // Setting lines to null marks the table as closed for the end-of-input
                            // check below.
                            lines = null;
                            break;
                        }
                        // Inside PROGRAMM, START_/STOP_ sections are kept out of the table lines.
                        // Only TEXT sections are collected, in the order they appear; other
                        // sections are read and dropped.
                        if (isProgram && line.StartsWith("START_"))
                        {
                            var sectionName = line.Substring(6);
                            bool isText = sectionName == "TEXT";
                            var section = new List<string>();
                            while (e.MoveNext())
                            {
                                ++lineNo;
                                line = e.Current.Trim();
                                if (line.StartsWith("STOP_"))
                                {
                                    // A STOP_ with a different section name throws
                                    // FileFormatException.
                                    if (sectionName != line.Substring(5))
                                        throw new FileFormatException("TODO:");

                                    if (isText)
                                    {
                                        textListings.Add(section);
                                    }

                                    section = null;
                                    break;
                                }
                                if (isText)
                                {
                                    section.Add(line);
                                }
                            }
                        }
                        else
                        {
                            lines.Add(line);
                        }
                    }
                    // Input that ends inside a table (or a section of it) leaves the table open.
                    if (lines != null)
                        throw new FileFormatException($"EoF in {tableName}");
                }
            }

            var cfg = new NcConfig(tables);
            var prgTable = tables.FirstOrDefault(t => t.Name == "PROGRAMM");
            if (prgTable == null) return cfg;

            // Row i of PROGRAMM uses the i-th TEXT section, so there must be at least as many TEXT
            // sections as program rows, in the same order. Otherwise textListings[i] throws
            // ArgumentOutOfRangeException.
            int i = 0;
            while (true) {
                // Rows are read until column 10 returns null, which is taken to mean past the last
                // row.
                var mainProgName = prgTable.GetS(i, 10);
                var type = prgTable.GetS(i, 20);
                if (mainProgName == null)
                    break;

                if (type == "HP" || type == "UP")
                {
                    // If several rows are HP, the last one becomes the main program. A repeated
                    // program name makes Add throw.
                    if (type == "HP") cfg.mMainProgramName = mainProgName;

                    cfg.mNcListings.Add(mainProgName, textListings[i]);
                }
                else
                {
                    // Column 70 is truncated to an int, so 12.7 is stored under 12. Rows where it
                    // reads as NaN are skipped, but they still use up their TEXT section because i
                    // advances anyway.
                    var geo = prgTable.GetF(i, 70);
                    if (!double.IsNaN(geo))
                        cfg.mGeoListings.Add((int)geo, textListings[i]);
                }
                i++;
            }

            return cfg;
        }

        /// <summary>
        /// Builds the operation tree through NcContext, then copies its unit and dimension results
        /// into this object. The three properties keep their defaults until this runs.
        /// </summary>
        public void InitOpTree(IOpTreeBuilder treeBuilder, ILogger logger)
        {
            var nctx = new NcContext(this, logger);
            nctx.BuildOpTree(treeBuilder);
            UsesInch = nctx.UsesInch;
            IsMainPrgAbsolute = nctx.IsMainPrgAbsolute;
            SubPgmsDimensionMode = nctx.SubPgmsDimensionMode;
        }

        public string MainProgramName
        {
            get { return mMainProgramName; }
        }

        public void Dump(CWriter con)
        {
            con.PushColor(ConsoleColor.Green, true);
            foreach(var t in mTables)
            {
                con.WriteLine(t.Name);
                t.DumpKeyInfo(con);
            }
            con.PopColor();
        }

        public IEnumerable<Tuple<string, bool, List<string>>> GetNcListings()
        {
            // Lazy sequence of (name, is main program, text lines); each tuple holds the stored
            // list itself, not a copy.
            return mNcListings.Select(kv => Tuple.Create(
                kv.Key,
                kv.Key == MainProgramName,
                kv.Value));
        }

        // Returns : 1. NC-program name
        //           2. If main program
        //           3. If program is dim.absolute
        //           4. The program text
        public List<Tuple<string, bool, bool, List<string>>> GetNcPrgListings()
        {
            var ret = new List<Tuple<string, bool, bool, List<string>>>();
            foreach (var kv in mNcListings)
            {
                var name = kv.Key;
                bool isMm;
                // A program missing from the dictionary gets true as its third tuple item.
                if (!SubPgmsDimensionMode.TryGetValue(name, out isMm))
                    isMm = true;

                ret.Add(Tuple.Create(
                    name,
                    name == MainProgramName,
                    isMm,
                    kv.Value));
            }
            return ret;
        }

        public bool IsMainPrgAbsolute { get; internal set; }
        public Dictionary<string, bool> SubPgmsDimensionMode { get; internal set; }

        public bool UsesInch { get; internal set; }

        public List<LstTable> GetTables()
        {
            return mTables;
        }

        public IEnumerable<Tuple<int, IEnumerable<string>>> GetGeoListings()
        {
            // AsEnumerable only changes the static type, so callers still receive the stored
            // lists.
            return mGeoListings.Select(kv => new Tuple<int, IEnumerable<string>>(
                kv.Key,
                kv.Value.AsEnumerable()));
        }

        public IEnumerable<Tuple<int, System.Windows.Media.Matrix>> GetPartPlacements()
        {
            // Nothing is read until the result is enumerated, and the sequence ends without error
            // if either parts table is missing.
            var table = mTables.FirstOrDefault(table => table.Name == "PARTS_IN_PROGRAM");
            if (table == null) yield break;

            // The first pass maps each part name in column 30 to its number in column 240 and a
            // reference point taken from columns 180 and 190.
            var dicPartNoMatrix = new Dictionary<string, Tuple<int, double, double>>();
            int row = 0;
            while (true)
            {
                var name = table.GetS(row, 30);
                var partNoS = table.GetS(row, 240);
                var x = table.GetS(row, 180);
                var y = table.GetS(row, 190);
                var width = table.GetS(row, 130);
                var height = table.GetS(row, 140);

                // The first row that lacks any of these four columns ends the pass.
                if (name == null || partNoS == null || x == null || y == null)
                    break;

                // A repeated part name makes Add throw ArgumentException.
                dicPartNoMatrix.Add(name, Tuple.Create(int.Parse(partNoS), x.ToDouble(), y.ToDouble()));
                row++;
            }

            table = mTables.FirstOrDefault(table => table.Name == "PARTS_IN_PROGRAM_POS");
            if (table == null) yield break;

            for (row = 0; ; ++row)
            {
                string name = table.GetS(row, 30);
                var posX = table.GetS(row, 60);
                var posY = table.GetS(row, 70);
                var angle = table.GetS(row, 100);
                var offX = table.GetS(row, 150);
                var offY = table.GetS(row, 160);
                if (name == null)
                    yield break;
                // Every name here must also appear in PARTS_IN_PROGRAM, otherwise the indexer
                // throws KeyNotFoundException.
                var item = dicPartNoMatrix[name];
                var mat = System.Windows.Media.Matrix.Identity;
                var zA = posX.ToDouble();
                var zcx = posY.ToDouble();
                var zcy = angle.ToDouble();
                // Rotates about the origin by column 100 in degrees, then translates so the
                // rotated reference point lands on the offset from columns 150 and 160. Example:
                // reference (10, 0), angle 90 and offset (100, 50) rotate the point to (0, 10),
                // giving a translation of (100, 40), so the reference maps to (100, 50).
                mat.Rotate(angle.ToDouble());
                var pos = mat.Transform(new System.Windows.Point(item.Item2, item.Item3));
                mat.Translate(offX.ToDouble() - pos.X, offY.ToDouble() - pos.Y);
                yield return Tuple.Create(item.Item1, mat);
            }
        }

        /// <summary>
        /// Lazy list of column 20 of WZG_STAMM, read row by row until a null; it is empty when the
        /// table is missing.
        /// </summary>
        public IEnumerable<string> GetPunchIds()
        {
            var wzgStamm = GetTable("WZG_STAMM");
            if (wzgStamm == null)
                yield break;

            for (int row = 0; ; ++row)
            {
                var punchId = wzgStamm.GetS(row, 20);
                if (punchId == null)
                    yield break;

                yield return punchId;
            }
        }

        /// <summary>
        /// Uses the first WZG_STAMM row whose column 20 equals punchId and returns its parameters
        /// as floats, with the type from PTT in punchType. Returns null when the table or the id is
        /// missing, and punchType then stays -1.
        /// </summary>
        public List<float> GetPunchParametersF(string punchId, out int punchType)
        {
            var dicPunchIdPunchType = new Dictionary<string, int>();
            punchType = -1;
            var table = GetTable("WZG_STAMM");
            if (table == null) return null;

            for (int row = 0; ; row++)
            {
                var id = table.GetS(row, 20);
                if (id == null)
                    break;

                if (id != punchId)
                {
                    continue;
                }

                var ltParams = new List<double>();
                // Columns are read in this order and reading stops at the first value that is
                // missing, zero or negative, so values after a gap are dropped: 5, 0, 3 gives just
                // [5].
                foreach (var columnId in new int[] { 180, 190, 200, 210, 220, 230, 430, 440, 450, 460 })
                {
                    var v = table.GetF(row, columnId);
                    if (double.IsNaN(v) || v < 0.000001)
                    {
                        break;
                    }
                    ltParams.Add(v);
                }
                if (!dicPunchIdPunchType.ContainsKey(punchId))
                {
                    var pptTable = GetTable("PTT");
                    if (pptTable != null)
                    {
                        // Scans all PTT rows whose column 210 matches. When no row matches,
                        // punchType stays -1; when column 110 of a matching row is not an integer,
                        // TryParse sets punchType to 0.
                        for (int pptIdx = 0; ; pptIdx++)
                        {
                            var ptoolId = pptTable.GetS(pptIdx, 210);
                            if (ptoolId == null)
                                break;

                            if (ptoolId != punchId)
                                continue;

                            // The type is read from PTT column 110, as GetPunchType does.
                            if (int.TryParse(pptTable.GetS(pptIdx, 110), out punchType))
                                dicPunchIdPunchType.Add(punchId, punchType);
                        }
                    }
                }
                else
                    punchType = dicPunchIdPunchType[punchId];

                int nReqParams;
                // Types 1 and 4 must have exactly 1 and 2 values and throw on any other count.
                // Every other type, -1 and 0 included, returns up to ten values with no count
                // check.
                switch (punchType)
                {
                    case 1:
                        nReqParams = 1;  // ROHRSTEMPEL / CIRCULAR PUNCH
                        break;
                    case 4:
                        nReqParams = 2;  // RECHTECKSTEMPEL / RECTANGULAR PUNCH
                        break;
                    default:
                        nReqParams = 10;
                        break;
                }
                if (nReqParams != 10 && ltParams.Count != nReqParams)
                    throw new FileFormatException("Error in punch parameters");

                return ltParams.Take(nReqParams).Select(v => (float)v).ToList();
            }
            return null;
        }

        /// <summary>
        /// Takes the type from column 110 of the first PTT row whose column 210 is the id. It also
        /// fills parameters from all ten WZG_STAMM columns through GetMM, with missing values set
        /// to 0, so the list ends up either empty or with ten items, gaps kept in place. Returns -1
        /// when PTT, the id or a numeric type is missing.
        /// </summary>
        internal int GetPunchType(string punchId, out List<double> parameters)
        {
            parameters = new List<double>();

            var ptt = mTables.FirstOrDefault(table => table.Name == "PTT");
            if (ptt == null)
                return -1;

            for (int i = 0; ; i++)
            {
                string id = ptt.GetS(i, 210);
                if (id == null)
                    return -1;

                if (id == punchId)
                {
                    var ptype = ptt.GetF(i, 110);
                    if (double.IsNaN(ptype))
                        return -1;

                    var wzg = mTables.FirstOrDefault(table => table.Name == "WZG_STAMM");
                    for (int j = 0; ; j++)
                    {
                        id = wzg.GetS(j, 20);
                        if (id == punchId)
                        {
                            foreach (var column in new int[] { 180, 190, 200, 210, 220, 230, 430, 440, 450, 460 })
                            {
                                var v = wzg.GetMM(j, column);
                                parameters.Add(double.IsNaN(v) ? 0 : v);
                            }
                            break;
                        }
                        else if (id != null)
                            continue;
                        break;
                    }

                    // The cast truncates, so 4.0 gives 4.
                    return (int)ptype;
                }
            }
        }

        /// <summary>
        /// Finds the first SHEET_REPOSIT row whose column 10 equals the id and reads columns 20 and
        /// 30 through GetMM. It returns true if at least one of them is present, and a missing one
        /// comes back as 0. A missing table or row gives false with both values NaN; a row with
        /// neither value gives false with 0, 0.
        /// </summary>
        internal bool GetReposition(string repoEntryId, out double x, out double y)
        {
            x = y = double.NaN;

            var ltt = GetTable("SHEET_REPOSIT");
            if (ltt == null) return false;

            int row = -1;

            for(int i = 0; ; ++i)
            {
                var id = ltt.GetS(i, 10);
                if (id == null)
                    return false;

                if (id == repoEntryId)
                {
                    row = i;
                    break;
                }
            }

            x = ltt.GetMM(row, 20);
            y = ltt.GetMM(row, 30);
            bool isRet = (!double.IsNaN(x) || !double.IsNaN(y));
            if (double.IsNaN(x)) x = 0;
            if (double.IsNaN(y)) y = 0;
            return isRet;
        }

        public LstTable GetTable(string tableName)
        {
            // Returns the first table with that name, or null if there is none.
            return mTables.FirstOrDefault(table => table.Name == tableName);
        }

        public bool MeasureSheetPosition
        {
            get
            {
                // Read once: the value is true only when column 120 of row 0 of MACHINE_LOAD_DATA
                // is 1 within 1e-6. A missing value caches false.
                if (!mMeasureSheetPosition.HasValue)
                {
                    var v = GetF("MACHINE_LOAD_DATA", 120);
                    mMeasureSheetPosition = (!double.IsNaN(v) && Math.Abs(1 - v) < 0.000001);
                }
                return mMeasureSheetPosition.GetValueOrDefault();
            }
        }

        public double SheetX
        {
            get
            {
                // Column 220 of SHEET_TECH is preferred, with column 20 as fallback. If both are
                // missing the field stays NaN, so the lookup repeats on every get.
                if (double.IsNaN(mSheetX))
                {
                    mSheetX = GetMM("SHEET_TECH", 220);
                    if (double.IsNaN(mSheetX))
                        mSheetX = GetMM("SHEET_TECH", 20);
                }
                return mSheetX;
            }
        }
        public double SheetY
        {
            get
            {
                // Same scheme as SheetX, using columns 230 and then 30.
                if (double.IsNaN(mSheetY))
                {
                    mSheetY = GetMM("SHEET_TECH", 230);
                    if (double.IsNaN(mSheetY))
                        mSheetY = GetMM("SHEET_TECH", 30);
                }
                return mSheetY;
            }
        }
        public double SheetZ
        {
            get
            {
                // Uses column 40 only; a missing value leaves NaN, so it is read again on the next
                // get.
                if (double.IsNaN(mSheetZ))
                    mSheetZ = GetMM("SHEET_TECH", 40);
                return mSheetZ;
            }
        }

        public MachineTypes TargettedMachine
        {
            get
            {
                // None means "not computed yet". Every path below sets some other value, so the
                // lookup runs at most once.
                if (mTargettedMachine == MachineTypes.None)
                {
                    // An explicit code in column 10 of PROGRAM_PROPERTIES takes priority. It is
                    // truncated to an int, so 2.9 counts as Combi, and any code other than 1, 2, 3
                    // or 5 gives Unknown.
                    var machineType = GetF("PROGRAM_PROPERTIES", 10);
                    if (!double.IsNaN(machineType))
                    {
                        switch (((int)machineType))
                        {
                            case 1: mTargettedMachine = MachineTypes.Punch; break;
                            case 2: mTargettedMachine = MachineTypes.Combi; break;
                            case 3: mTargettedMachine = MachineTypes.Laser; break;
                            case 5: mTargettedMachine = MachineTypes.Tube; break;
                            default: mTargettedMachine = MachineTypes.Unknown; break;
                        }
                    }
                    else
                    {
                        // Kludge: infer from tables contained in LST file
                        if (HasTable("SHEET_TECH"))
                        {
                            bool isLaser = HasTable("LTT");
                            // Punch needs both PTT and WZG_STAMM; PTT on its own does not count.
                            bool isPunch = HasTable("PTT") && HasTable("WZG_STAMM");
                            if (isLaser && isPunch)
                                mTargettedMachine = MachineTypes.Combi;
                            else if (isLaser)
                                mTargettedMachine = MachineTypes.Laser;
                            else if (isPunch)
                                mTargettedMachine = MachineTypes.Punch;
                            else
                                mTargettedMachine = MachineTypes.Unknown;
                        }
                        else
                        {
                            // Without SHEET_TECH, only having both tube tables gives Tube.
                            if (HasTable("TUBE_TECH") && HasTable("TUBE_PART_TECH"))
                                mTargettedMachine = MachineTypes.Tube;
                            else
                                mTargettedMachine = MachineTypes.Unknown;
                        }
                    }
                }
                return mTargettedMachine;
            }
        }

        public double ZeroPointX
        {
            get
            {
                // Tries column 510 of SHEET_LOAD_DATA, then column 220 of MACHINE_LOAD_DATA, and
                // caches 0 if neither exists. Unlike SheetX, the lookup therefore happens only
                // once.
                if (double.IsNaN(mZeroPointX))
                {
                    var x = GetMM("SHEET_LOAD_DATA", 510);
                    if (double.IsNaN(x))
                        x = GetMM("MACHINE_LOAD_DATA", 220);
                    mZeroPointX = double.IsNaN(x) ? 0 : x;
                }
                return mZeroPointX;
            }
        }
        public double ZeroPointY
        {
            get
            {
                if (double.IsNaN(mZeroPointY))
                {
                    // Same order as ZeroPointX, using columns 520 and 230.
                    var y = GetMM("SHEET_LOAD_DATA", 520);
                    if (double.IsNaN(y))
                        y = GetMM("MACHINE_LOAD_DATA", 230);
                    mZeroPointY = double.IsNaN(y) ? 0 : y;
                }
                return mZeroPointY;
            }
        }

        /// <summary>
        /// Reads one cell, by default from row 0, of the first table with that name; returns NaN
        /// when the table is missing.
        /// </summary>
        private double GetF(string tableName, int columnId, int row = 0)
        {
            var table = mTables.FirstOrDefault(t => t.Name == tableName);
            if (table == null) return double.NaN;
            return table.GetF(row, columnId);
        }

        /// <summary>
        /// Same lookup as GetF, but reads the cell through LstTable.GetMM.
        /// </summary>
        private double GetMM(string tableName, int columnId, int row = 0)
        {
            var table = mTables.FirstOrDefault(t => t.Name == tableName);
            if (table == null) return double.NaN;
            return table.GetMM(row, columnId);
        }

        private bool HasTable(string tableName)
        {
            return mTables.Any(table => table.Name == tableName);
        }

        /// <summary>
        /// None is the uncached state of TargettedMachine, while Unknown is the result when nothing
        /// matches.
        /// </summary>
        public enum MachineTypes
        {
            None,
            Laser,
            Punch,
            Combi,
            Tube,
            Unknown
        }
    }
}
