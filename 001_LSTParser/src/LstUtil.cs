/*
 * Console diagnostics for the LST and NC parsers: dumping a line's NC tokens and checking that
 * they rebuild the line, timing a walk over an LST file, printing the tokens or items of a fixed
 * set of sample NC lines, and showing a coordinate transform and its inverse at work. GetLstLines
 * supplies the LST lines, streamed through LstItr while the file is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;

namespace LSTParser {
	public static class LstUtil {
		/// <summary>
		/// Simply dumps the NC tokens of a line to the console in color
		/// </summary>
		public static void NcTokenDump(string line, bool timeStudy = false, bool iDebug = false) {
			if (!timeStudy) {
				// First line in green
				Console.ForegroundColor = ConsoleColor.Green;
				Console.WriteLine("{0}", line);
				Console.ResetColor();
			}

			// Second line are tokens
			foreach (NcToken t in NcToken.Tokenize(line)) {
				// Skipping output here still drives the tokenizer to the end of the line, which is
				// the work a timing run measures.
				if (timeStudy)
					continue;
				switch (t.Type) {
					case NcToken.Types.String:
						Console.Write(" Q({0})", t.Str);
						break;
					case NcToken.Types.GCode:
						Console.Write(" Letter({0})", t.Chr);
						break;
					case NcToken.Types.Numeric:
						Console.Write(" Numeric({0})", t.Str);
						break;
					case NcToken.Types.Literal:
						Console.Write(" Literal({0})", t.Str);
						break;
					case NcToken.Types.Punctuation:
						Console.Write(" {0}", t.Chr);
						break;
					case NcToken.Types.Comment:
						Console.Write(" Comment({0})", t.Str);
						break;
					default:
						throw new IndexOutOfRangeException();
				}
			}

			if (!timeStudy) {
				Console.WriteLine();
				// The round-trip check runs only outside time-study mode and throws when the
				// tokens do not rebuild the line.
				if (!ValidateNcTokenizer(line, iDebug))
					throw new Exception("NC Tokenizer Failed");
			}
		}


		/// <summary>
		/// Benchmark the speed of parsing of an LST file
		/// </summary>
		public static void BenchmarkLstParsing(string lstFilename) {
			// Only lines between a BEGIN_ line and the next ENDE_ line are examined; lines outside
			// a section are passed over.
			IEnumerator<string> itr = GetLstLines(lstFilename).GetEnumerator();
			while (itr.MoveNext()) {
				string lstLine = itr.Current;
				if (lstLine.StartsWith("BEGIN_")) {
					bool isListingMain = lstLine.Substring("BEGIN_".Length) == "PROGRAMM";

					// These hold the positions, among the section's MM lines, of the columns with
					// id 10 and id 20, or -1 until seen; csvees keeps the most recently parsed
					// line.
					int tubePartUndoProcRow = -1;
					int wasteCutNonrectRow = -1;
					int lastMmRow = -1;
					List<Csv> csvees = [];

					while (itr.MoveNext()) {
						lstLine = itr.Current;

						// Check for terminal end
						if (lstLine.StartsWith("ENDE_")) {
							break;
						}

						// The text block is parsed only in the PROGRAMM section, once both columns
						// are known, and when the line just before START_TEXT has UP or HP in the
						// id-20 column. The +1 skips the leading tag, as in LstTable; e.g. if the
						// id-20 column is the third MM line, wasteCutNonrectRow is 2 and csvees[3]
						// is checked.
						if (lstLine == "START_TEXT") {
							// Parse this main program listing
							bool parseText = isListingMain
											&& tubePartUndoProcRow != -1
											&& wasteCutNonrectRow != -1
											&& (csvees[wasteCutNonrectRow + 1].Value == "UP" || csvees[wasteCutNonrectRow + 1].Value == "HP");

							while (itr.MoveNext()) {
								lstLine = itr.Current;
								if (lstLine == "STOP_TEXT")
									break;

								if (parseText) {
									// Count() forces the lazily produced items to be fully parsed;
									// the items themselves are discarded.
									NcItem.Parse(lstLine).Count();
								}
							}
							continue;
						}

						// Note blocks are skipped line by line without parsing.
						if (lstLine == "START_NOTIZ") {
							// no parse
							while (itr.MoveNext()) {
								if (itr.Current == "STOP_NOTIZ")
									break;
							}
							continue;
						}

						csvees = Csv.Parse(lstLine).ToList();

						// Fixup internal sequential references in main program
						if (isListingMain && csvees.Count == 11 && csvees[0].Value == "MM") {
							// Only 11-field MM lines of the main section are counted, so lastMmRow
							// matches the column's index in each data row after its tag.
							lastMmRow += 1;
							if (csvees[3].Value == "10")
								tubePartUndoProcRow = lastMmRow;
							else if (csvees[3].Value == "20")
								wasteCutNonrectRow = lastMmRow;
						}
					}
					continue;
				}
			}
		}
		/// <summary>
		/// Prints each sample line in green, then one line per token: its type padded to 11
		/// characters, its character and its string.
		/// </summary>
		public static void TestNcToken2() {
			List<string> ncLines = [];
			ncLines.Add("N120G01X93.116Y-525.884");
			ncLines.Add("N140TC_LASERCORR_ON(T_LEFT)");
			ncLines.Add("N130TC_LASER_ON(9,\"SS020MD0 - N2H0 - 10 - 2\",10,100);SprintLine");
			ncLines.Add("N13120C1=ACN(270)");
			ncLines.Add("N67470X1766.069Y847.805C1=DC(0)");
			ncLines.Add("N1200 G1 C1 = DC (0) C2 = DC (0) F100000");
			ncLines.Add("N3310SPP = 74.2");
			ncLines.Add("N210ROT RPL = 90.00");
			ncLines.Add("N530LOOP1: IF II>NPY GOTOF ENDLOOP1");
			ncLines.Add("N1080 ELSE");
			ncLines.Add("N4770 ENDIF");
			ncLines.Add("N890 DEF REAL RR");
			ncLines.Add("00260 A_I% = MMC (FCTNAME$, DIALOG%)");
			ncLines.Add("N4448G153 X=AC(A_OLD_X/T_I) Y=AC(A_OLD_Y/T_I) F=150000/T_I");
			ncLines.Add("N710ATRANS X=-(LPX+EZX+PSX*(JJ-1)) Y=-(EZY-PSY*(II-1))");
			ncLines.Add("N4813 EXTERN UP_UG_v_M_MIN(STRING[25])");
			ncLines.Add("N150 PROC UP_KENN(STRING[25] LTTNAME, REAL WERT, INT MITPLUS, INT BACKTOPOS, INT ENGRAVING)");
			ncLines.Add("N130 TG_INT_LUD[0] = 0");

			foreach (string l in ncLines) {
				Console.ForegroundColor = ConsoleColor.Green;
				Console.WriteLine(l);
				Console.ResetColor();
				foreach (NcToken t in NcToken.Tokenize(l)) {
					Console.WriteLine("{0,-11} {1} {2,-24}", t.Type, t.Chr, t.Str);

				}
			}
		}

		/// <summary>
		/// Uses the same samples as TestNcToken2 but runs them through NcItem.Parse, so items can
		/// be compared with the raw tokens.
		/// </summary>
		public static void TestNcItem2() {
			List<string> ncLines = [];
			ncLines.Add("N120G01X93.116Y-525.884");
			ncLines.Add("N140TC_LASERCORR_ON(T_LEFT)");
			ncLines.Add("N130TC_LASER_ON(9,\"SS020MD0 - N2H0 - 10 - 2\",10,100);SprintLine");
			ncLines.Add("N13120C1=ACN(270)");
			ncLines.Add("N67470X1766.069Y847.805C1=DC(0)");
			ncLines.Add("N1200 G1 C1 = DC (0) C2 = DC (0) F100000");
			ncLines.Add("N3310SPP = 74.2");
			ncLines.Add("N210ROT RPL = 90.00");
			ncLines.Add("N530LOOP1: IF II>NPY GOTOF ENDLOOP1");
			ncLines.Add("N1080 ELSE");
			ncLines.Add("N4770 ENDIF");
			ncLines.Add("N890 DEF REAL RR");
			ncLines.Add("00260 A_I% = MMC (FCTNAME$, DIALOG%)");
			ncLines.Add("N4448G153 X=AC(A_OLD_X/T_I) Y=AC(A_OLD_Y/T_I) F=150000/T_I");
			ncLines.Add("N710ATRANS X=-(LPX+EZX+PSX*(JJ-1)) Y=-(EZY-PSY*(II-1))");
			ncLines.Add("N4813 EXTERN UP_UG_v_M_MIN(STRING[25])");
			ncLines.Add("N150 PROC UP_KENN(STRING[25] LTTNAME, REAL WERT, INT MITPLUS, INT BACKTOPOS, INT ENGRAVING)");
			ncLines.Add("N130 TG_INT_LUD[0] = 0");

			foreach (string l in ncLines) {
				Console.ForegroundColor = ConsoleColor.Green;
				Console.WriteLine(l);
				Console.ResetColor();
				foreach (NcItem t in NcItem.Parse(l)) {
					Console.WriteLine("{0,-11} {1} {2,-24}", t.Type, t.Chr, t.Str);

				}
			}
		}

		/// <summary>
		/// x and y are passed by reference, so each step transforms the previous step's result:
		/// first the built transform, then its inverse, then the transform appended with its
		/// inverse; the printed lines can be compared with the starting point (10, 0).
		/// </summary>
		public static void TestNcXfm() {
			NcCoordXfm xfm = NcCoordXfm.Identity.Translated(10, 10, true).Rotated(90, true);
			double x = 10, y = 0;
			Console.WriteLine("XY ({0}, {1})", x, y);
			xfm.TransformPointXY(ref x, ref y);
			Console.WriteLine("XY ({0}, {1})", x, y);
			NcCoordXfm xfmi = xfm.Inverted();
			xfmi.TransformPointXY(ref x, ref y);
			Console.WriteLine("XY ({0}, {1})", x, y);
			NcCoordXfm xfmii = xfm.Appended(xfmi);
			xfmii.TransformPointXY(ref x, ref y);
			Console.WriteLine("XY ({0}, {1})", x, y);

		}

		/// <summary>
		/// Lazy: the file is opened when enumeration starts, and lines are read as they are
		/// consumed.
		/// </summary>
		internal static IEnumerable<string> GetLstLines(string lstFilename) {
			LstItr itr = new(File.ReadLines(lstFilename));
			while (itr.MoveNext())
				yield return itr.Current;
		}

		/// <summary>
		/// Validate roundtrip tokenizer
		/// </summary>
		private static bool ValidateNcTokenizer(string line, bool iDebug) {
			// Rebuilds the line from its tokens, putting quotes back around strings and a
			// semicolon before comments.
			StringBuilder sb = new StringBuilder();

			foreach (NcToken t in NcToken.Tokenize(line)) {
				switch (t.Type) {
					case NcToken.Types.String:
						sb.Append('"').Append(t.Str).Append('"');
						break;
					case NcToken.Types.GCode:
						sb.Append(t.Chr);
						break;
					case NcToken.Types.Numeric:
						sb.Append(t.Str);
						break;
					case NcToken.Types.Literal:
						sb.Append(t.Str);
						break;
					case NcToken.Types.Punctuation:
						sb.Append(t.Chr);
						break;
					case NcToken.Types.Comment:
						sb.Append(';').Append(t.Str);
						break;
					default:
						throw new IndexOutOfRangeException();
				}
			}

			if (iDebug) {
				Console.WriteLine("        input: {0}", line.Replace(" ", string.Empty));
				Console.WriteLine("reconstructed: {0}", sb.ToString().Replace(" ", string.Empty));
			}
			// Spaces are removed from both sides before comparing, so spacing differences pass;
			// e.g. "N1200 G1" and "N1200G1" match.
			return line.Replace(" ", string.Empty) == sb.ToString().Replace(" ", string.Empty);
		}
	}
}
