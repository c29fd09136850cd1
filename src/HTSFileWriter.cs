/*
 * Writes a Dataset to a file in one of several layouts, including an HTML table view. WriteData
 * resets Messages and Warnings, empties the target file, then runs the writer for the format. Each
 * writer that produces output appends text to the shared buffer Buf and calls CheckFlush after
 * each row or plate. CheckFlush appends the buffer to the file once it reaches FLUSH_SIZE
 * characters, and a final Flush writes the rest. The text layouts mirror those the reader's
 * parsers expect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;

namespace HTSHelper
{
    class HTSFileWriter
    {
        protected string Name;
        protected FileFormats Format;
        public List<string> Messages;
        public List<string> Warnings;
        /// <summary>
        /// Format string for every value written; set by the constructor and changeable with
        /// SetNumFormat before WriteData.
        /// </summary>
        protected string NumFormat;
        /// <summary>
        /// Created by each WriteData call; the write helpers expect it to exist.
        /// </summary>
        protected StringBuilder Buf;
        protected Dataset Data;
        /// <summary>
        /// Buffered character count at which CheckFlush appends to the file; a row can push the
        /// buffer past it before the check runs.
        /// </summary>
        protected int FLUSH_SIZE = 100000;

        public HTSFileWriter(string FileName, FileFormats FileFormat)
        {
            Name = FileName;
            Format = FileFormat;
            NumFormat = G.NumFormat(6);
        }

        public void SetNumFormat(string Format)
        {
            NumFormat = Format;
        }

        /// <summary>
        /// Starts the file empty so the later appends in Flush build it from scratch; on failure
        /// WriteData returns false without running a writer.
        /// </summary>
        protected bool CreateOrTruncate()
        {
            try
            {
                File.WriteAllText(Name, "");
            }
            catch (Exception e)
            {
                Messages.Add(e.Message);
                Messages.Add("Cannot write to '" + Name + "'.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Appends the buffer to the file and clears it; if appending throws, it returns false with
        /// the buffer unchanged and no message added.
        /// </summary>
        protected bool Flush()
        {
            if (Buf != null && Buf.Length > 0)
            {
                try
                {
                    File.AppendAllText(Name, Buf.ToString());
                    Buf.Length = 0;
                }
                catch
                { 
                    return false; 
                }
            }
            return true;
        }

        protected bool CheckFlush()
        {
            // The short-circuit means the file is touched only once the buffer has reached
            // FLUSH_SIZE.
            return Buf.Length < FLUSH_SIZE || Flush();
        }

        /// <summary>
        /// Appends text and flushes when the buffer is full; WriteLine adds the platform newline.
        /// </summary>
        protected bool Write(string Str)
        {
            Buf.Append(Str);
            return CheckFlush();
        }

        protected bool WriteLine(string Str)
        {
            Buf.Append(Str);
            Buf.Append(Environment.NewLine);
            return CheckFlush();
        }

        public bool WriteData(Dataset DataSet)
        {
            Data = DataSet;
            Messages = new List<string>();
            Warnings = new List<string>();
            // A capacity 10% above FLUSH_SIZE leaves room for the row that crosses the threshold
            // before it is flushed.
            Buf = new StringBuilder((int)(FLUSH_SIZE * 1.1));
            if (CreateOrTruncate())
            {
                bool Ret = false;
                switch (Format)
                {
                    case FileFormats.Asy:
                        Ret = WriteAsyFile();
                        break;
                    case FileFormats.CsvData:
                        Ret = WriteCsvDataFile();
                        break;
                    case FileFormats.CsvDB:
                        Ret = WriteCsvDBFile();
                        break;
                    case FileFormats.Mtr:
                        Ret = WriteMtrFile();
                        break;
                    case FileFormats.Mtx:
                        Ret = WriteMtxFile();
                        break;
                    case FileFormats.Html:
                        Ret = WriteHtmlFile();
                        break;
                    default:
                        Messages.Add("Unknown output data format: " + (int)Format);
                        break;
                }
                // On success Messages is replaced by Warnings, so callers read warnings from
                // Messages; on failure it keeps the errors.
                if (Ret)
                    Messages = Warnings;
                return Ret;
            }
            return false;
        }

        protected bool WriteAsyFile()
        {
            return true;
        }

        protected bool WriteCsvDataFile()
        {
            // Writes one line per row with values separated by ', ', and a blank line after each
            // plate, which the reader's blank-line detection uses to split plates.
            for (int iPl = 0; iPl < Data.NumPlates; iPl++)
            {
                for (int iRow = 0; iRow < Data.NumRows; iRow++)
                {
                    for (int iCol = 0; iCol < Data.NumColumns; iCol++)
                    {
                        if (iCol > 0)
                            Buf.Append(", ");
                        Buf.Append(Data[iPl, iRow, iCol].ToString(NumFormat, CultureInfo.InvariantCulture));
                    }
                    Buf.AppendLine();
                    if (!CheckFlush())
                        return false;
                }
                Buf.AppendLine();
            }
            return Flush();
        }

        protected bool WriteCsvDBFile()
        {
            // Header names match those ProcessCsvDBFile requires once lower-cased; indices are
            // written 1-based.
            Buf.AppendLine("Plate, Row, Column, Value");
            for (int iPl = 0; iPl < Data.NumPlates; iPl++)
            {
                for (int iRow = 0; iRow < Data.NumRows; iRow++)
                    for (int iCol = 0; iCol < Data.NumColumns; iCol++)
                    {
                        Buf.Append((iPl + 1).ToString()).Append(", ");
                        Buf.Append((iRow + 1).ToString()).Append(", ");
                        Buf.Append((iCol + 1).ToString()).Append(", ");
                        Buf.AppendLine(Data[iPl, iRow, iCol].ToString(NumFormat, CultureInfo.InvariantCulture));
                    }
                // Checked once per plate here rather than once per row.
                if (!CheckFlush())
                    return false;
            }
            Buf.AppendLine();
            return Flush();
        }

        protected bool WriteMtrFile()
        {
            Buf.Append(Data.NumPlates.ToString()).Append(" ");
            Buf.Append(Data.NumRows.ToString()).Append(" ");
            // Every line ends with a newline and none follows the last, so the file has exactly
            // 1 + rows*columns lines.
            Buf.Append(Data.NumColumns.ToString()).AppendLine();
            // Column outer, row inner, plates across each line: the same column-major order that
            // ProcessMtrFile maps back with its modulo and division.
            for (int iCol = 0; iCol < Data.NumColumns; iCol++)
            {
                for (int iRow = 0; iRow < Data.NumRows; iRow++)
                {
                    for (int iPl = 0; iPl < Data.NumPlates; iPl++)
                    {
                        if (iPl > 0)
                            Buf.Append("\t");
                        Buf.Append(Data[iPl, iRow, iCol].ToString(NumFormat, CultureInfo.InvariantCulture));
                    }
                    Buf.AppendLine();
                    if (!CheckFlush())
                        return false;
                }
            }
            return Flush();
        }

        protected bool WriteMtxFile()
        {
            // Both 'colums' and 'columns' carry the column count; the reader's pattern accepts
            // either spelling.
            Buf.AppendFormat("<ASSAY plates=\"{0}\" rows=\"{1}\" colums=\"{2}\" columns=\"{2}\">", Data.NumPlates, Data.NumRows, Data.NumColumns);
            Buf.AppendLine().AppendLine();
            for (int iPl = 0; iPl < Data.NumPlates; iPl++)
            {
                // Each plate gets an explicit 1-based 'no', so the reader does not depend on plate
                // order; its grid ends at the '<' of '</Plate>'.
                Buf.AppendLine("<Plate name=\"" + (iPl + 1).ToString() + "\" no=\"" + (iPl + 1).ToString() + "\">");
                for (int iRow = 0; iRow < Data.NumRows; iRow++)
                {
                    for (int iCol = 0; iCol < Data.NumColumns; iCol++)
                    {
                        if (iCol > 0)
                            Buf.Append("\t");
                        Buf.Append(Data[iPl, iRow, iCol].ToString(NumFormat, CultureInfo.InvariantCulture));
                    }
                    Buf.AppendLine();
                    if (!CheckFlush())
                        return false;
                }
                Buf.AppendLine("</Plate>").AppendLine();
            }
            Buf.Append("</ASSAY>").AppendLine().AppendLine();
            return Flush();
        }

        protected bool WriteHtmlFile()
        {
            Buf.Append("<html>").AppendLine();
            Buf.Append("<head>").AppendLine();
            Buf.Append("<style>").AppendLine();
            Buf.Append("  .pltclass { font-family: Arial, Helvetica; font-size: 12pt; font-weight: bold; }").AppendLine();
            Buf.Append("  .tblclass { font-family: Arial, Helvetica; font-size: 11pt; border: 1px solid #777777; }").AppendLine();
            Buf.Append("  .hdrclass { font-family: Arial, Helvetica; font-size: 11pt; border: 1px solid #777777; font-weight: bold; background-color: #F0F0F0; text-align: center; padding-left: 8pt; padding-right: 8pt;}").AppendLine();
            Buf.Append("  .cellclass { font-family: Arial, Helvetica; font-size: 11pt; border: 1px solid #777777; text-align: center; padding-left: 3pt; padding-right: 3pt; }").AppendLine();
            Buf.Append("</style>").AppendLine();
            Buf.Append("</head>").AppendLine();
            Buf.Append("<body>").AppendLine();
            Buf.Append("<center>").AppendLine();
            // Writes one table per plate, with a header row of 1-based column numbers and a header
            // cell at the start of each row.
            for (int iPl = 0; iPl < Data.NumPlates; iPl++)
            {
                Buf.AppendLine("<div class=\"pltclass\">Plate " + (iPl + 1).ToString() + "</div>");
                Buf.AppendLine("<table class=\"tblclass\" cellspacing=\"0\">");
                Buf.AppendLine("<tr>");
                Buf.Append("<td class=\"hdrclass\"> # </td>");
                for (int iCol = 0; iCol < Data.NumColumns; iCol++)
                {
                    Buf.Append("<td class=\"hdrclass\"> " + (iCol + 1) + " </td>");
                }
                Buf.AppendLine().AppendLine("</tr>");

                for (int iRow = 0; iRow < Data.NumRows; iRow++)
                {
                    Buf.AppendLine("<tr>");
                    Buf.Append("<td class=\"hdrclass\"> " + (iRow + 1) + " </td>");
                    for (int iCol = 0; iCol < Data.NumColumns; iCol++)
                    {
                        Buf.Append("<td class=\"cellclass\"> ");
                        // Without a CultureInfo, values here follow the current culture, while the
                        // data layouts use the invariant culture.
                        Buf.Append(Data[iPl, iRow, iCol].ToString(NumFormat));
                        Buf.Append(" </td>");
                    }
                    Buf.AppendLine().AppendLine("</tr>");
                    if (!CheckFlush())
                        return false;
                }
                Buf.AppendLine("</table>").AppendLine("<br><br>");
            }
            Buf.Append("</center>");
            Buf.Append("</body>");
            Buf.Append("</html>");
            return Flush();
        }
    }
}
