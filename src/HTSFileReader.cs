/*
 * Reads a file of plate data into a Dataset, with the parser chosen by Format. ReadData resets
 * Messages and Warnings, loads the file either as lines or, for the tag-based Mtx layout, as one
 * string. It then hands the shared Lines or Text field to the parser for that format. Each parser
 * reports problems to Messages and returns null at the first error; only ProcessMtrFile adds to
 * Warnings. ProcessCsvFile inspects the content, forwards to the plain-grid or the header-based
 * CSV parser, and updates Format to match.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace HTSHelper
{
    class HTSFileReader
    {
        /// <summary>
        /// Path passed to File.ReadAllLines or File.ReadAllText and quoted in error messages.
        /// </summary>
        protected string Name;
        /// <summary>
        /// Picks the parser in ReadData; ProcessCsvFile overwrites it with CsvData or CsvDB once it
        /// has seen the content, so after a read it tells which CSV layout was found.
        /// </summary>
        public FileFormats Format;
        /// <summary>
        /// Messages and Warnings are created anew by each ReadData call; the read helpers add to
        /// Messages, so they need ReadData to have run first.
        /// </summary>
        public List<string> Messages;
        public List<string> Warnings;
        /// <summary>
        /// Rows per plate for comma-separated grids. A negative value asks ProcessCsvDataFile to
        /// detect it, and the detected count is written back here. A positive value splits plates
        /// by row count and ignores blank lines.
        /// </summary>
        public int RowsPerPlate = -1;
        /// <summary>
        /// Lines is filled for every format except Mtx, which uses Text; whichever is read is set
        /// to null when reading fails.
        /// </summary>
        protected string[] Lines;
        protected string Text;
        /// <summary>
        /// Result of the current read; ProcessCsvDataFile and ProcessMtrFile build theirs in a
        /// local of the same name, and ReadData stores it here.
        /// </summary>
        protected Dataset Data;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="FileName">Input file name.</param>
        /// <param name="FileFormat">Input file format.</param>
        public HTSFileReader(string FileName, FileFormats FileFormat)
        {
            Name = FileName;
            Format = FileFormat;
        }

        /// <summary>
        /// Read the input file.
        /// </summary>
        /// <returns>Success or failure.</returns>
        protected bool ReadAllLines()
        {
            // Any exception from the file read becomes two messages and a false return, so
            // ReadData skips parsing.
            try
            {
                Lines = File.ReadAllLines(Name);
            }
            catch (Exception e)
            {
                Messages.Add(e.Message);
                Messages.Add("Cannot read the input file '" + Name + "'!");
                Lines = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Works like ReadAllLines but keeps the whole file as one string, which the Mtx parser
        /// searches with regular expressions.
        /// </summary>
        protected bool ReadAllText()
        {
            try
            {
                Text = File.ReadAllText(Name);
            }
            catch (Exception e)
            {
                Messages.Add(e.Message);
                Messages.Add("Cannot read the input file '" + Name + "'!");
                Text = null;
                return false;
            }
            return true;
        }

        public Dataset ReadData()
        {
            // Reset on every call so one reader can be used for several reads; messages from an
            // earlier read are dropped.
            Data = null;
            Messages = new List<string>();
            Warnings = new List<string>();
            switch (Format)
            {
                case FileFormats.Asy:
                    // Parsing runs only when the file was read; on a read failure Data stays null
                    // and Messages holds the reason.
                    if (ReadAllLines())
                        Data = ProcessAsyFile();
                    break;
                case FileFormats.Csv:
                    if (ReadAllLines())
                        Data = ProcessCsvFile();
                    break;
                case FileFormats.CsvData:
                    if (ReadAllLines())
                        Data = ProcessCsvDataFile();
                    break;
                case FileFormats.CsvDB:
                    if (ReadAllLines())
                        Data = ProcessCsvDBFile();
                    break;
                case FileFormats.Mtr:
                    if (ReadAllLines())
                        Data = ProcessMtrFile();
                    break;
                case FileFormats.Mtx:
                    if (ReadAllText())
                        Data = ProcessMtxFile();
                    break;
                default:
                    // Formats without a branch here, such as Html, which the writer can produce,
                    // end with this message and a null result.
                    Messages.Add("Unknown input data format: " + (int)Format);
                    break;
            }
            // Warnings are merged into Messages only on success; on failure Messages keeps just
            // the errors.
            if (Data != null)
                Messages.AddRange(Warnings);
            return Data;
        }

        protected Dataset ProcessAsyFile()
        {
            return null;
        }

        protected Dataset ProcessCsvFile()
        {
            // \w matches a letter, digit or underscore, and the first such character decides the
            // layout: a digit means a headerless grid, anything else a header row. For example,
            // '1.5, 2' starts at '1' and goes to CsvData, while 'Plate, Row' starts at 'P' and
            // goes to CsvDB. A leading '-' is skipped, so '-1, 2' is also CsvData.
            Regex WordChar = new Regex(@"\w", RegexOptions.IgnoreCase);
            Match mt;
            foreach (string Line in Lines)
            {
                mt = WordChar.Match(Line);
                // Lines with no word character, such as blank lines or lines of only commas, are
                // passed over until one decides.
                if (mt.Success)
                {
                    if (char.IsDigit(mt.Value[0]))
                    {
                        Format = FileFormats.CsvData;
                        return ProcessCsvDataFile();
                    }
                    else
                    {
                        Format = FileFormats.CsvDB;
                        return ProcessCsvDBFile();
                    }
                }
            }
            // Reached when no line has a word character, including a file with no lines at all.
            Messages.Add("Empty file or bad .csv file format: '" + Name + "'.");
            return null;
        }


        /// <summary>
        /// Splits a line on commas and parses every trimmed item. A line with no comma is rejected
        /// outright, so a space- or tab-separated line is not taken as one value. The error counts
        /// items as 1-based wells, equal to the number already parsed plus one: '1, x, 3' gives
        /// "Bad number: 'x', well 2".
        /// </summary>
        protected bool ParseCommaDataLine(string Line, out List<double> RowData, out string Msg)
        {
            char[] Sep = ",".ToCharArray();
            string[] SubStrings = Line.Split(Sep);
            RowData = new List<double>();
            if (SubStrings.Length == 1)
            {
                Msg = "Syntax error - not comma separated values.";
                return false;
            }
            for (int i = 0; i < SubStrings.Length; i++)
            {
                string Str = SubStrings[i].Trim();
                double Val;
                if (G.ParseDouble(Str, out Val))
                    RowData.Add(Val);
                else
                {
                    // An item that is empty after trimming, as between two adjacent commas or
                    // after a trailing comma, is reported as missing rather than bad.
                    if (Str == "")
                        Msg = "Missing value";
                    else
                        Msg = "Bad number: '" + Str + "'";
                    Msg += ", well " + (1 + RowData.Count);
                    return false;
                }
            }
            Msg = "";
            return true;
        }

        /// <summary>
        /// Str is the text between a Plate tag and the next '&lt;'. Empty lines and lines of only
        /// spaces or tabs are dropped, so blank lines inside a plate are allowed. Rows and columns
        /// must match the plate size exactly.
        /// </summary>
        protected bool ParseTabbedData(string Str, Plate PL, out string Msg)
        {
            // Splitting on '\r' and '\n' separately with RemoveEmptyEntries keeps Windows line
            // ends from producing empty rows.
            char[] Sep = "\r\n".ToCharArray();
            string[] SubStrings = Str.Split(Sep, System.StringSplitOptions.RemoveEmptyEntries).Where(S => S.Trim().Length > 0).ToArray();
            if (SubStrings.Length != PL.NumRows)
            {
                Msg = "Bad rows number: " + SubStrings.Length + " instead of the expected " + PL.NumRows;
                return false;
            }
            for (int iRow = 0; iRow < SubStrings.Length; iRow++)
            {
                // Items are split on runs of tabs and spaces, so padding for alignment is allowed.
                string[] Nums = SubStrings[iRow].Split("\t ".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
                if (Nums.Length != PL.NumColumns)
                {
                    Msg = "Bad number of items in row " + (1 + iRow) + ": " + Nums.Length + " instead of the expected " + PL.NumColumns;
                    return false;
                }
                for (int iCol = 0; iCol < Nums.Length; iCol++)
                {
                    double Val;
                    if (G.ParseDouble(Nums[iCol], out Val))
                        PL[iRow, iCol] = Val;
                    else
                    {
                        if (Nums[iCol] == "")
                            Msg = "Missing value";
                        else
                            Msg = "Bad number: '" + Nums[iCol] + "'";
                        Msg += ", row " + (1 + iRow) + ", column " + (1 + iCol);
                        return false;                        
                    }

                }
            }
            Msg = "";
            return true;
        }

        protected Dataset ProcessCsvDataFile()
        {
            int CurPl = 0; // Current plate
            int CurRow = 0; // Current rows in a plate
            int RowLen = 0; // Row length
            int Line = 0; // Line number in the file
            Dataset Data = null; // Data set read
            Plate curPlate = null;
            // Taken before auto-detection, so it is true only when the caller preset RowsPerPlate.
            // That switches the second pass from blank-line splitting to splitting by row count.
            bool CheckForRowsPerPlate = RowsPerPlate > 0;
            // Auto-detect: rows are counted up to the first blank line after some data. Leading
            // blank lines are skipped. The end of the file counts as a blank line, so a file with
            // no blank line at all is one plate.
            if (RowsPerPlate < 0)
            {
                // Appending an empty line lets the end of the file close the count. For a leading
                // '' followed by eight lines '1,2,3,4' and then '', the leading blank is skipped,
                // CurRow reaches 8 and RowsPerPlate becomes 8.
                foreach (string Ln in Lines.Concat(new string[] { "" }))
                {
                    if (Ln.Trim().Length > 0)
                        CurRow += 1;
                    else if (CurRow > 0)
                    {
                        RowsPerPlate = CurRow;
                        if (CurRow < 4)
                        {
                            Messages.Add("Bad data format. Plates with less than 4 rows.");
                            return null;
                        }
                        break;
                    }
                }
            }
            // Reused as the row counter within the current plate for the second pass.
            CurRow = 0;
            foreach (string Ln in Lines)
            {
                Line++;
                // A line of at most one non-space character counts as a separator. In blank-line
                // mode it closes the current plate if that plate has rows; several blank lines in
                // a row close it only once.
                if (Ln.Trim().Length <= 1)
                {
                    if (!CheckForRowsPerPlate && CurRow > 0)
                    {
                        if (CurRow < RowsPerPlate)
                        {
                            Messages.Add("Plate " + (1 + CurPl) + " has too few rows, less than " + RowsPerPlate + ".");
                            return null;
                        }
                        CurPl++;
                        CurRow = 0;
                        curPlate = null;
                    }
                    continue;
                }
                List<double> RowData;
                string Msg;
                if (!ParseCommaDataLine(Ln, out RowData, out Msg))
                {
                    Messages.Add("Line " + Line + ": " + Msg);
                    return null;
                }
                // The first data row fixes the row length that every later row of every plate must
                // match.
                if (CurPl == 0 && CurRow == 0)
                {
                    RowLen = RowData.Count;
                    if (RowLen < 4)
                    {
                        Messages.Add("Bad data format. Plates with less than 4 columns.");
                        return null;
                    }
                }
                if (Data == null)
                    Data = new Dataset(RowsPerPlate, RowLen);
                if (curPlate == null)
                    curPlate = Data.AddPlate();
                if (RowData.Count < RowLen)
                {
                    Messages.Add("Plate " + (1 + CurPl) + ", row " + (1 + CurRow) + " is too short - " + RowData.Count + " instead of " + RowLen + " items.");
                    return null;
                }
                if (RowData.Count > RowLen)
                {
                    Messages.Add("Plate " + (1 + CurPl) + ", row " + (1 + CurRow) + " is too long - " + RowData.Count + " instead of " + RowLen + " items.");
                    return null;
                }
                // A full plate followed by another data row. With a preset count this starts the
                // next plate: with RowsPerPlate 8, the ninth row becomes row 1 of plate 2. In
                // blank-line mode it means a plate with no separating blank line, which is an
                // error.
                if (CurRow == RowsPerPlate)
                {
                    if (!CheckForRowsPerPlate)
                    {
                        Messages.Add("Plate " + (1 + CurPl) + " has too many rows, more than " + RowsPerPlate + ".");
                        return null;
                    }
                    CurPl++;
                    CurRow = 0;
                    curPlate = null;
                }
                if (curPlate == null)
                    curPlate = Data.AddPlate();
                for (int iCol = 0; iCol < RowLen; iCol++)
                    curPlate[CurRow, iCol] = RowData[iCol];
                CurRow++;
            }
            // Checks the plate still open at the end of the file. A complete last plate leaves
            // CurRow equal to RowsPerPlate, or 0 after a trailing blank line in blank-line mode.
            if (CurRow > 0 && CurRow < RowsPerPlate)
            {
                Messages.Add("The last plate has too few rows, less than " + RowsPerPlate + ".");
                return null;
            }
            return Data;
        }

        /// <summary>
        /// Reads a long table with one value per line, identified by plate, row and column. The
        /// header may list the four columns in any order and letter case. Each data line is mapped
        /// through the header names, so its items are looked up by name, not by position.
        /// </summary>
        protected Dataset ProcessCsvDBFile()
        {
            if (Lines.Length < 1)
            {
                Messages.Add("Empty file: '" + Name + "'.");
                return null;
            }
            char[] Sep = ",".ToCharArray();
            // First line must contain a header; check it
            string Header = Lines[0].ToLower();
            string[] Names = Header.Split(Sep);
            var Nm = new Dictionary<string, string>();
            for (int j = 0; j < Names.Length; j++)
                Nm.Add(Names[j] = Names[j].Trim(), "0");
            StringBuilder msg = new StringBuilder();
            if (!Nm.ContainsKey("plate"))
                msg.Append("'Plate'");
            if (!Nm.ContainsKey("row"))
            {
                if (msg.Length > 0)
                    msg.Append(", ");
                msg.Append("'Row'");
            }
            if (!Nm.ContainsKey("column"))
            {
                if (msg.Length > 0)
                    msg.Append(", ");
                msg.Append("'Column'");
            }
            if (!Nm.ContainsKey("value"))
            {
                if (msg.Length > 0)
                    msg.Append(", ");
                msg.Append("'Value'");
            }
            if (msg.Length > 0)
            {
                Messages.Add("Bad file format - missing column(s): " + msg.ToString());
                return null;
            }
            // Read all values and check the number of items per line
            var Pls = new List<int>();
            var Rw = new List<int>();
            var Cl = new List<int>();
            var Vl = new List<double>();
            // Blank lines are skipped; line numbers in messages are 1-based file lines that count
            // the header.
            for (int i = 1; i < Lines.Length; i++)
            {
                if (Lines[i].Trim().Length < 1)
                    continue;
                string[] Lns = Lines[i].Split(Sep);
                if (Lns.Length != 4) {
                    Messages.Add("Format error on line " + (i + 1));
                    return null;
                }
                // The dictionary is overwritten for every line, so it holds only the current
                // line's fields.
                for (int j = 0; j < Lns.Length; j++)
                    Nm[Names[j]] = Lns[j].Trim();
                int Item; 
                string Str;
                double Value = 0;
                // Fields are checked in order, and each index is added only while all before it
                // passed; Str keeps the failing field for the message. Plate numbers must be 1 to
                // 100000 and rows and columns 1 to 1000; all are stored 0-based.
                bool Ok = G.ParseInt(Str = Nm["plate"], out Item) && Item >= 1 && Item <= 100000;
                if (Ok)
                {
                    Pls.Add(Item - 1);
                    Ok = G.ParseInt(Str = Nm["row"], out Item) && Item >= 1 && Item <= 1000;
                }
                if (Ok)
                {
                    Rw.Add(Item - 1);
                    Ok = G.ParseInt(Str = Nm["column"], out Item) && Item >= 1 && Item <= 1000;
                }
                if (Ok)
                {
                    Cl.Add(Item - 1);
                    Ok = G.ParseDouble(Str = Nm["value"], out Value);
                }
                if (Ok)
                    Vl.Add(Value);
                else
                {
                    Messages.Add("Format error on line " + (i + 1) + ". Bad number: '" + Str + "'");
                    return null;
                }
            }
            if (Pls.Count == 0)
            {
                Messages.Add("Empty file: '" + Name + "'.");
                return null;
            }
            // The grid size comes from the highest indices seen, so data lines may come in any
            // order. For example, a largest row of 8 and a largest column of 12 give 8 by 12
            // plates.
            int MaxPl = Pls.Max() + 1;
            int MaxRow = Rw.Max() + 1;
            int MaxCol = Cl.Max() + 1;
            if (MaxRow < 4)
            {
                Messages.Add("Bad data. Less than 4 rows.");
                return null;
            }
            if (MaxCol < 4)
            {
                Messages.Add("Bad data. Less than 4 columns.");
                return null;
            }
            // Fill the dataset
            var Dat = new Dataset(MaxPl, MaxRow, MaxCol);
            // Marks which cells were set, so a cell given twice is rejected and then any cell
            // never given is reported; every plate up to the highest number must be complete.
            var Filled = new bool[MaxPl, MaxRow, MaxCol];
            for (int i = 0; i < Pls.Count; i++)
            {
                if (Filled[Pls[i], Rw[i], Cl[i]])
                {
                    Messages.Add("Repeating value: plate " + (Pls[i] + 1) + ", row " + (Rw[i] + 1) + ", column " + (Cl[i] + 1));
                    return null;
                }
                Dat[Pls[i], Rw[i], Cl[i]] = Vl[i];
                Filled[Pls[i], Rw[i], Cl[i]] = true;
            }
            // Check for missing data items
            for (int i = 0; i < MaxPl; i++)
                for (int j = 0; j < MaxRow; j++)
                    for (int k = 0; k < MaxCol; k++)
                        if (!Filled[i, j, k])
                        {
                            Messages.Add("Missing value: plate " + (i + 1) + ", row " + (j + 1) + ", column " + (k + 1));
                            return null;
                        }
            return Dat;
        }

        /// <summary>
        /// Parses an ASSAY tag giving plates, rows and columns, then one Plate tag per plate
        /// followed by its tab- or space-separated grid. Tags are found with case-insensitive
        /// regular expressions over the whole text, and each plate's data runs to the next '&lt;'.
        /// </summary>
        protected Dataset ProcessMtxFile()
        {
            Regex AssayTag = new Regex(@"<\s*assay\s+([^<]*)\s*>", RegexOptions.IgnoreCase);
            Match m = AssayTag.Match(Text);
            int NPlates = 0, Rows = 0, Columns = 0;
            int CurIdx = 0;
            if (m.Success)
            {
                string NPls = "";
                string CRows = "";
                string CCols = "";
                // Plate tags are searched for only after the ASSAY tag.
                CurIdx = m.Index + m.Value.Length;
                string StartValue = m.Groups[1].Value;
                // Attribute values may be quoted or bare, with optional spaces around '='.
                var PlatesAttr = new Regex(@"plates\s*=\s*""*\s*(\d+)\s*""*", RegexOptions.IgnoreCase);
                m = PlatesAttr.Match(StartValue);
                if (m.Success)
                {
                    NPls = m.Groups[1].Value;
                    NPlates = G.ParseInt(NPls);
                }
                else
                {
                    Messages.Add("Bad format! ASSAY tag without 'plates' attribute!");
                    return null;
                }
                var RowsAttr = new Regex(@"rows\s*=\s*""*\s*(\d+)\s*""*", RegexOptions.IgnoreCase);
                m = RowsAttr.Match(StartValue);
                if (m.Success)
                {
                    CRows = m.Groups[1].Value;
                    Rows = G.ParseInt(CRows);
                }
                else
                {
                    Messages.Add("Bad format! ASSAY tag without 'rows' attribute!");
                    return null;
                }

                // 'column?s' accepts both 'columns' and 'colums'; the writer emits both
                // attributes.
                var ColumnsAttr = new Regex(@"column?s\s*=\s*""*\s*(\d+)\s*""*", RegexOptions.IgnoreCase);
                m = ColumnsAttr.Match(StartValue);
                if (m.Success)
                {
                    CCols = m.Groups[1].Value;
                    Columns = G.ParseInt(CCols);
                }
                else
                {
                    Messages.Add("Bad format! ASSAY tag without 'columns' attribute!");
                    return null;
                }
                // The three counts are range-checked only after all three attributes were found.
                if (NPlates < 1 || NPlates > 100000)
                {
                    Messages.Add("Bad number of plates: '" + NPls + "'! An integer number between 1 and 100,000 is expected.");
                    return null;
                }
                if (Rows < 4 || Rows > 1000)
                {
                    Messages.Add("Bad number of rows: '" + CRows + "'! An integer number between 4 and 1000 is expected.");
                    return null;
                }
                if (Columns < 4 || Columns > 1000)
                {
                    Messages.Add("Bad number of columns: '" + CCols + "'! An integer number between 4 and 1000 is expected.");
                    return null;
                }
            }
            else
            {
                Messages.Add("Bad format! Missing ASSAY tag!");
                return null;
            }
            // The dataset is sized from the ASSAY tag; Filled marks which plates a Plate tag has
            // supplied.
            Data = new Dataset(NPlates, Rows, Columns);
            int CurPlNum = -1;
            // A closing '</Plate>' does not match because '/' follows the '<'.
            Regex PlateTag = new Regex(@"<\s*plate\s+([^<]*)\s*>", RegexOptions.IgnoreCase);
            bool[] Filled = new bool[NPlates];
            m = PlateTag.Match(Text, CurIdx);
            while (m.Success)
            {
                int Idx = 0;
                CurIdx = m.Index + m.Value.Length;
                string Value = m.Groups[1].Value;
                Regex NoAttr = new Regex(@"no\s*=\s*""*\s*(\d+)\s*""*", RegexOptions.IgnoreCase);
                // The 'no' attribute gives a 1-based plate number. Without it, the plate follows
                // the previous one, so a first plate without it is plate 1. For example, a tag
                // with no="2" followed by one without 'no' fills plates 2 and 3.
                m = NoAttr.Match(Value);
                if (m.Success)
                {
                    string Num = m.Groups[1].Value;
                    Idx = G.ParseInt(Num);
                    if (Idx < 1 || Idx > NPlates)
                    {
                        Messages.Add("Bad plate number: '" + Idx + "'! An integer number between 1 and " + NPlates + " is expected.");
                        return null;
                    }
                    Idx--;
                }
                else
                    Idx = CurPlNum + 1;
                // The plate's text ends at the next '<', normally its closing tag; with no '<'
                // left, it runs to the end of the text.
                int ind = Text.IndexOf("<", CurIdx);
                string NewText = ind >= CurIdx ? Text.Substring(CurIdx, ind - CurIdx) : Text.Substring(CurIdx);
                // A plate after the last one, with no "no" attribute, makes Idx equal NPlates.
                if (Idx >= NPlates)
                {
                    Messages.Add("More plates than the " + NPlates + " that the ASSAY tag declares!");
                    return null;
                }
                // Each plate may be supplied only once.
                if (Filled[Idx])
                {
                    Messages.Add("Repetition of plate number: '" + (Idx + 1) + "'!");
                    return null;
                }
                string Msg;
                if (!ParseTabbedData(NewText, Data[Idx], out Msg))
                {
                    Messages.Add("Plate " + (Idx + 1) + ": " + Msg); 
                    return null;
                }
                Filled[Idx] = true;
                CurPlNum = Idx;
                m = PlateTag.Match(Text, CurIdx);
            }
            // Every plate that the ASSAY tag declares must have been supplied.
            for (int i = 0; i < NPlates; i++)
                if (!Filled[i])
                {
                    Messages.Add("Mising plate number " + (i + 1) + "!");
                    return null;
                }
            return Data;
        }

        /// <summary>
        /// Reads a layout whose first line holds the plate, row and column counts, separated by
        /// spaces or tabs. Every later line holds one well across all plates. Wells are listed
        /// column by column, with rows varying fastest.
        /// </summary>
        protected Dataset ProcessMtrFile()
        {
            Dataset Data = null;
            char[] Sep = new char[2] { ' ', '\t' };
            int NPlates = 0, Rows = 0, Columns = 0;
            if (Lines == null || Lines.Length < 2)
            {
                Messages.Add("Bad format or empty file: '" + Name + "'.");
                return null;
            }
            string[] SubStrings = Lines[0].Split(Sep);
            
            if (SubStrings != null)
            {
                if (SubStrings.Length > 0)
                {
                    NPlates = G.ParseInt(SubStrings[0], -1);
                    if (NPlates < 1)
                    {
                        Messages.Add("Bad number of plates: '" + SubStrings[0] + "'.");
                        return null;
                    }
                }
                // A header with fewer than three items leaves Rows or Columns at 0; the line-count
                // check below then rejects the file, since it has at least two lines.
                if (SubStrings.Length > 1)
                {
                    Rows = G.ParseInt(SubStrings[1], -1);
                    if (Rows < 2 || Rows > 1000)
                    {
                        Messages.Add("Bad number of rows: '" + SubStrings[1] + "'. An integer between 2 and 1000 is expected.");
                        return null;
                    }
                }
                if (SubStrings.Length > 2)
                {
                    Columns = G.ParseInt(SubStrings[2], -1);
                    if (Columns < 2 || Columns > 1000)
                    {
                        Messages.Add("Bad number of columns '" + SubStrings[2] + "'. An integer between 2 and 1000 is expected.");
                        return null;
                    }
                }
            }
            // The file needs one line per well plus the header; for 8 rows and 12 columns that is
            // 97 lines.
            if (Lines.Length != 1 + Rows * Columns)
            {
                Messages.Add("Bad file format. It contains " + Lines.Length + " lines instead of the expected " + (1 + Rows * Columns));
                return null;
            }
            Data = new Dataset(NPlates, Rows, Columns);
            for (int i = 1; i < Lines.Length; i++)
            {
                int Row = (i - 1) % Rows;
                int Column = (i - 1) / Rows;
                // RemoveEmptyEntries lets values be separated by runs of spaces or tabs; item j
                // goes to plate j.
                SubStrings = Lines[i].Split(Sep, System.StringSplitOptions.RemoveEmptyEntries);
                if (SubStrings == null || SubStrings.Length != NPlates)
                {
                    Messages.Add("Bad file format. Line " + (i + 1) + " contains " + SubStrings.Length + " numbers instead of the expected " + NPlates);
                    Data = null;
                    return null;
                }
                int j = 0;
                foreach (string SubStr in SubStrings)
                {
                    try
                    {
                        // A '.' is the decimal point whatever the current culture, as in
                        // G.ParseDouble. An unparseable value does not fail the read: it is stored
                        // as 0 with a warning.
                        Data[j, Row, Column] = double.Parse(SubStr.Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        Data[j, Row, Column] = 0;
                        Warnings.Add("Bad number '" + SubStr + "'on line " + (i + 1) + ". Ignored! 0.0 assumed.");
                    }
                    j++;
                }
            }
            return Data;    
        }
    }
}
