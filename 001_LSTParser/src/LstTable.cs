/*
 * Parses one table section of an LST listing into column descriptors and rows of string cells, and
 * prints chosen columns of known tables as an aligned console grid. The constructor runs Init,
 * which reads in order a ZA column-count line, the MM column lines, a ZA row-count line and then
 * the DA data lines; once columns exist, later calls to Init return at once. Cell lookups go
 * through GetCell by column id rather than position, and GetF and GetMM add number parsing and
 * inch conversion on top of it. DumpKeyInfo picks an id:title list per table name and hands it to
 * the Dump overloads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace LSTParser {
	public class LstTable {
		private readonly string mTableName;
		private readonly IEnumerable<string> mTableLines;
		private readonly int mTableLineNumber; // For error reporting
		private readonly List<ColumnInfo> mColumns = new();
		/// <summary>
		/// Each array holds one DA line's values with the leading tag dropped, so index k belongs
		/// to mColumns[k]; a row may be shorter than the column list.
		/// </summary>
		private readonly List<string[]> mRowCells = new(); // Indexed by order in mColumns


		public LstTable(string tableName, int tableLineNumber, IEnumerable<string> tableLines) {
			mTableName = tableName;
			mTableLineNumber = tableLineNumber; // For error reporting
			mTableLines = tableLines;

			// Parsing happens here, so a malformed table throws FileFormatException from the
			// constructor rather than on first access.
			Init();
		}

		public void DumpKeyInfo(CWriter con) {
			string[] columns = null;
			Func<int, int, string> namer = null;

			// Each entry is "id:Title"; a table name not listed here returns without printing
			// anything. Where a namer is set, it turns a numeric cell of one column into a
			// readable name and yields null for every other column, which leaves those cells
			// unchanged.
			if (Name == "PROGRAMM")
				columns = [
					"10:ProgramName",
					"20:ProgramType",
					"50:FileType",
					"70:PartIndex",
				];
			else if (Name == "EINRICHTEPLAN_INFO")
				columns = [
					"10:Machine",
					"30:Controller",
					"60:ProgName",
					"70:Creator",
					"80:Date",
					"280:Fullname",
				];
			else if (Name == "PROGRAM_PROPERTIES") {
				columns = [
					"20:ProgramType",
				];
				namer = (columnId, id) => {
					return columnId == 20 ? LstInfo.GetMachineTypename(id, "Unknown") : null;
				};
			} else if (Name == "SHEET_TECH")
				columns = [
					"20:Width",
					"30:Height",
					"40:Thick",
				];
			else if (Name == "MACHINE_LOAD_DATA")
				columns = [
					"220:OffsetX",
					"230:OffsetY",
				];
			else if (Name == "SHEET_LOAD_DATA")
				columns = [
					"510:OffsetX",
					"520:OffsetY",
				];
			else if (Name == "PARTS_IN_PROGRAM")
				columns = [
					"30:PartId",
					"60:Count",
					"240:PartIdx",
					"130:Width",
					"140:Height",
					"180:CGx",
					"190:CGy",
					"260:FileRot",
				];
			else if (Name == "PARTS_IN_PROGRAM_POS")
				columns = [
					"30:PartId",
					"60:PosX",
					"70:PosY",
					"80:Width",
					"90:Height",
					"100:Rot",
					"150:CGx",
					"160:CGy",
					"320:PartIdx",
				];
			else if (Name == "PTT") {
				columns = [
					"10:TableId",
					"110:ToolType",
					"210:PunchId",
					"220:PunchDesc",
				];
				namer = (columnId, id) => {
					return columnId == 110 ? LstInfo.GetPunchTypename(id, "Unknown") : null;
				};
			} else if (Name == "WZG_STAMM")
				columns = [
					"20:PunchId",
					"180:P1",
					"190:P2",
					"200:P3",
					"210:P4",
					"220:P5",
					"230:P6",
					"430:P7",
					"440:P8",
					"450:P9",
					"460:P10",
				];
			else if (Name == "TUBE_TECH") {
				columns = [
					"20:Xsection",
					"30:TubeLength",
					"40:Thick",
					"50:EdgeRad",
					"60:Height",
					"70:Width",
					"80:OuterRad",
				];
				namer = (columnId, id) => {
					return columnId == 20 ? LstInfo.GetXsectionName(id, "Unknown") : null;
				};
			} else if (Name == "TUBE_PART_TECH") {
				columns = [
					"20:Xsection",
					"40:ProcessingLength",
				];
				namer = (columnId, id) => {
					return columnId == 20 ? LstInfo.GetXsectionName(id, "Unknown") : null;
				};
			} else if (Name == "SHEET_REPOSIT")
				columns = [
					"10:RepoId",
					"20:RepoX",
					"30:RepoY",
				];
			else
				return;

			if (columns.Any()) {
				con.PushColor(ConsoleColor.Gray, true);
				con.Indent();
			   Dump(con, columns.ToList(), namer);
				con.Unindent();
				con.PopColor();
			}
		}
					
		/// <summary>
		/// Parses with the invariant culture, so "12.5" gives 12.5 whatever the machine locale; a
		/// missing column, row or cell, or text that is not a number, gives NaN.
		/// </summary>
		public double GetF(int row, int columnId) {
			string d = GetCell(row, columnId);
			if (d == null || !double.TryParse(d, NumberStyles.Float, CultureInfo.InvariantCulture, out double f))
				return double.NaN;
			return f; // double.NaN if missing
		}

		public double GetMM(int row, int columnId) {
			double f = GetF(row, columnId);
			if (double.IsNaN(f))
				return f;
			// Columns whose units are "in" are scaled to millimetres, e.g. 2 becomes 50.8; any
			// other units pass through unchanged.
			return GetColumnUnits(columnId) == "in" ? f * 25.4 : f;
		}

		public string GetS(int row, int columnId) {
			return GetCell(row, columnId);
		}

		public string Name {
			get {
				return mTableName;
			}
		}
		public List<ColumnInfo> Columns {
			get {
				return mColumns;
			}
		}
		public List<string[]> Rows {
			get {
				return mRowCells;
			}
		}
		/// <summary>
		/// Builds a new list on every call by enumerating the source lines again.
		/// </summary>
		public List<string> TableLines {
			get {
				return mTableLines.ToList();
			}
		}


		/// <summary>
		/// Splits each "id:Title" at the first colon, e.g. "130:Width" into id 130 and header
		/// "Width-130", so headers show both the name and the id.
		/// </summary>
		private void Dump(CWriter con, List<string> columns, Func<int, int, string> namer = null) {
			List<int> columnIds = [];
			List<string> columnTitles = [];
			foreach (string s in columns) {
				int colon = s.IndexOf(':');
				int columnId = Converters.ToInt(s.Substring(0, colon));
				columnIds.Add(columnId);
				columnTitles.Add(string.Format("{0}-{1}", s.Substring(colon + 1), columnId));
			}
			Dump(con, columnIds, columnTitles, namer);
		}

		private void Dump(CWriter con, List<int> columnIds, List<string> columnTitles, Func<int, int, string> namer = null) {
			Init();

			con.PushColor(ConsoleColor.Red, true);
			// Requested ids with no matching column are reported in red and removed from both
			// lists in step; i is stepped back so the element that slides into slot i is still
			// checked.
			for (int i = 0; i < columnIds.Count; i++) {
				int columnId = columnIds[i];
				if (mColumns.Any(col => col.ColumnId == columnId))
					continue;
				con.WriteLine("Missing {0}", columnTitles[i]);
				columnIds.RemoveAt(i);
				columnTitles.RemoveAt(i);
				i--;
				continue;
			}
			con.PopColor();

			if (!columnIds.Any())
				return;

			// To two-dee cell array
			List<List<string>> cells = new() {
				columnTitles,
			};

			// Row 0 of cells is the header row. Data rows are read until one whose chosen cells
			// are all null, which happens once i passes the last row because GetCell returns null
			// there.
			for (int i = 0; ; i++) {
				List<string> row = [];
				foreach (int columnId in columnIds) {
					string s;

					s = GetS(i, columnId);
					// Only cells that parse as integers are offered to the namer; e.g. a
					// ProgramType of "3" becomes the returned name, a hyphen and 3.
					if (namer != null && int.TryParse(s, out int id)) {
						string name = namer(columnId, id);
						if (name != null)
							s = string.Format("{0}-{1}", name, s);
					}

					row.Add(s);
				}

				if (row.Count(rowItem => rowItem == null) == row.Count)
					break; // All null
				cells.Add(row);
			}

			// Figure column widths
			List<int> colWidth = Enumerable.Range(0, columnIds.Count).Select(i => Enumerable.Range(0, cells.Count).Select(j => cells[j][i]?.Length ?? 0).Max()).ToList();

			// Figure left or right aligned
			// A word on Text columns: seems like they're default left justified,
			// even when say in the PROGRAM_PROPERTIES table, the column is named "ProgramType",
			// the values are text, and when a top machine type is expected, this indicates a flat machine
			List<bool> leftJustifiedColumn = Enumerable.Range(0, columnIds.Count).Select(i => GetColumnUnits(columnIds[i]) == "T").ToList();

			// Each column is padded to colWidth, the longest entry in that column including the
			// header, with null counted as length 0; e.g. header Width-130 and values 1250 give
			// width 9. Text columns (units T) are padded on the right, others on the left so
			// numbers line up.
			StringBuilder sb = new();
			con.PushColor(ConsoleColor.Yellow, true);
			foreach (List<string> row in cells) {
				sb.Clear();
				for (int i = 0; i < columnIds.Count; i++) {
					string s = row[i] ?? ""; // a short row has no trailing cells
					int width = colWidth[i];
					s = leftJustifiedColumn[i] ? s.PadRight(width) : s.PadLeft(width);
					sb.Append(s).Append(' ');
				}

				con.WriteLine(sb.ToString());
				// The header row prints in yellow; after it every row prints in gray, and the
				// PopColor after the loop balances the last push.
				con.PopColor();
				con.PushColor(ConsoleColor.Gray, true);
			}
			con.PopColor();
		}

		/// <summary>
		/// Columns are matched by id, and the column's position in mColumns is the index into the
		/// row array.
		/// </summary>
		private string GetCell(int row, int columnId) {
			Init();

			// Find column index by columnId
			ColumnInfo ci = mColumns.FirstOrDefault(ci => ci.ColumnId == columnId);
			if (ci == null)
				return null;
			int colIndex = mColumns.IndexOf(ci);

			// Find row
			if (row >= mRowCells.Count) // Invalid row index
				return null;

			// Lastly, fetch cell
			string[] rowCells = mRowCells[row];
			// Rows with fewer values than columns yield null for the trailing columns instead of
			// throwing.
			if (rowCells.Length <= colIndex) // Cell missing
				return null;
			return rowCells[colIndex]; // Here it is!
		}

		private string GetColumnUnits(int columnId) {
			// Find proper column by columnId, then get its units
			ColumnInfo ci = mColumns.FirstOrDefault(ci => ci.ColumnId == columnId);
			// FirstOrDefault() will return null, and IndexOf(null) EZ returns -1
			int index = mColumns.IndexOf(ci);
			return mColumns[index].Units;
		}

		private void Init() {
			// Loaded columns mean the table is already parsed; this keeps repeated calls from
			// appending duplicates.
			if (mColumns.Count != 0)
				return;

			LstUngetItr itr = new(mTableLines);

			// Table column count
			if (!int.TryParse(GetColumnCount(itr), out int tableCols))
				throw new FileFormatException("Invalid table info");

			// Column info
			while (true) {
				Csv[] csvees = GetColumnInfo(itr);
				if (csvees == null)
					break;
				// In each 11-field MM line, field 3 is the column id and field 9 the units, with
				// field 10 used when field 9 is empty.
				if (!int.TryParse(csvees[3].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int columnId))
					throw new FileFormatException("Invalid table info");
				string units = csvees[9].Value;
				if (units.Length == 0)
					units = csvees[10].Value;

				mColumns.Add(new ColumnInfo(columnId, units));
			}
			if (!int.TryParse(GetRowCount(itr), NumberStyles.Integer, CultureInfo.InvariantCulture, out int tableRows))
				throw new FileFormatException("Invalid table info");

			// Row cell values
			while (true) {
				Csv[] csvees = GetRowInfo(itr);
				if (csvees == null)
					return;
				mRowCells.Add(csvees.Skip(1).Select(csv => csv.Value).ToArray());
			}
		}

		private string GetColumnCount(LstUngetItr itr) {
			return GetItemCount(itr, "ZA");
		}

		private Csv[] GetColumnInfo(LstUngetItr itr) {
			return GetCsvees(itr, "MM", 11);
		}

		private string GetRowCount(LstUngetItr itr) {
			return GetItemCount(itr, "ZA");
		}

		private Csv[] GetRowInfo(LstUngetItr itr) {
			return GetCsvees(itr, "DA", -1); // No fixed item count
		}

		private string GetItemCount(LstUngetItr itr, string tag) {
			string s = itr.GetNext();
			if (s == null)
				throw new FileFormatException("Unexpecte EoF");

			Csv[] csvees = Csv.Parse(s).ToArray();
			// A count line must have exactly three fields with the tag first; the count is the
			// third.
			if (csvees.Length != 3 || csvees[0].Value != tag)
				throw new FileFormatException("Invalid table info");
			return csvees[2].Value;
		}

		private Csv[] GetCsvees(LstUngetItr itr, string tag, int itemCount) {
			string s = itr.GetNext();
			if (s == null)
				return null;

			Csv[] csvees = Csv.Parse(s).ToArray();
			// A line with another tag is pushed back with Unget so the next reader starts on it;
			// this is how the MM loop hands the ZA row-count line to GetRowCount. A line that
			// parses to no fields passes this check.
			if (csvees.Length != 0 && csvees[0].Value != tag) {
				itr.Unget();
				return null;
			}
			// MM lines must have exactly 11 fields; DA lines pass -1 and may have any length.
			if (itemCount != -1 && csvees.Length != itemCount)
				throw new FileFormatException("Invalid table info");
			return csvees;
		}

		public class ColumnInfo {
			public readonly int ColumnId;
			public readonly string Units; // in: inch  mm: metric none: number  T: text

			public ColumnInfo(int columnId, string units) {
				ColumnId = columnId;
				Units = units;
			}

			public bool IsText {
				get {
					return Units == "T";
				}
			}
		}
	}
}
