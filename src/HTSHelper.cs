/*
 * Drives one run of the tool: reads a plate file into a Dataset, applies one chosen normalisation
 * or conversion, and writes the result. Execute fixes the order: CheckParameters settles the
 * number format and input format, ReadInputFile loads Data and copies back the reader's format,
 * ConfigOutput derives the output format and name from that, the action runs on Data, and
 * WriteOutputFile saves it. Errors and warnings all go through UI, so it must be set before
 * Execute. A null Data is the signal that nothing should be written.
 */
using System;

namespace HTSHelper
{
    /// <summary>
    /// Actions starting with WC_ run well correction and then MEA or PMP; Convert changes no values
    /// and only rewrites the data in the output format.
    /// </summary>
    enum Actions
    {
        Undefined = -1,
        Convert = 0,
        Bscore,
        WC,
        MEA,
        PMP,
        WC_MEA,
        WC_PMP,
        Zscore
    }

    /// <summary>
    /// Auto means decide from a file name or from the input; SameAsInput is resolved only for
    /// output, in ConfigOutput, where Csv is also turned into CsvData before writing.
    /// </summary>
    enum FileFormats
    {
        Unknown = -1,
        Auto = 0,
        Asy,
        Mtr,
        Mtx,
        CsvData,
        CsvDB,
        Html,
        Csv = 99,
        SameAsInput = 999
    }

    class HTSHelper
    {
        public UserInterface UI;
        public string InputFileName;
        public string OutputFileName;
        public FileFormats InputFormat;
        public FileFormats OutputFormat;
        public int PlateRows;
        public int Precision;
        protected Actions Action;
        protected string NumFormat;
        protected Dataset Data;

        public HTSHelper()
        {
            Action = Actions.Undefined;
            InputFileName = "";
            OutputFileName = "";
            InputFormat = FileFormats.Auto;
            OutputFormat = FileFormats.Auto;
            // -1 leaves the reader's own rows-per-plate; only values above zero are passed to it.
            PlateRows = -1;
            Precision = 6;
            // Computed here and again in CheckParameters, so a Precision set after construction
            // still takes effect.
            NumFormat = G.NumFormat(Precision);
        }

        public void SetUI(UserInterface anUI)
        {
            UI = anUI;
        }

        /// <summary>
        /// Comparison ignores case through ToLower; any extension not listed gives Unknown, never
        /// Auto.
        /// </summary>
        public static FileFormats FileFormatFromFileName(string FileName)
        {
            string Fmt = G.FileExtension(FileName).ToLower();
            if (Fmt == "asy")
                return FileFormats.Asy;

            if (Fmt == "mtr")
                return FileFormats.Mtr;

            if (Fmt == "mtx")
                return FileFormats.Mtx;

            if (Fmt == "csv")
                return FileFormats.Csv;

            return FileFormats.Unknown;
        }


        /// <summary>
        /// Csv, CsvData and CsvDB all map to csv; Auto, Unknown and SameAsInput give an empty
        /// string, which AddFormatExtension treats as no extension.
        /// </summary>
        public static string FileFormatExtension(FileFormats Format)
        {
            if (Format == FileFormats.Asy)
                return "asy";

            if (Format == FileFormats.Mtr)
                return "mtr";

            if (Format == FileFormats.Mtx)
                return "mtx";

            if (Format == FileFormats.Html)
                return "html";

            if (Format == FileFormats.CsvDB)
                return "csv";

            if ((Format == FileFormats.Csv) || (Format == FileFormats.CsvData))
                return "csv";

            return "";
        }

        public static string AddFormatExtension(string FileName, FileFormats Format)
        {
            string ext = FileFormatExtension(Format);
            // Appends only when the format has an extension and it differs, ignoring case, from
            // the name's current one; otherwise the name is returned as given.
            if ((ext != "") && (G.FileExtension(FileName).ToLower() != ext))
                FileName = FileName + "." + ext;

            return FileName;
        }

        /// <summary>
        /// The suffix names the action so different runs on one input get distinct names; Undefined
        /// adds no suffix.
        /// </summary>
        public static string BuildOutputFileName(string FileName, Actions Action)
        {
            string FN, Suffix = "";
            FN = G.FileNameWithoutExtension(FileName);
            switch (Action)
            {
                case Actions.Convert: Suffix = "_CONVERTED"; break;
                case Actions.Bscore: Suffix = "_BSCORE"; break;
                case Actions.WC: Suffix = "_WC"; break;
                case Actions.WC_MEA: Suffix = "_WC_MEA"; break;
                case Actions.WC_PMP: Suffix = "_WC_PMP"; break;
                case Actions.MEA: Suffix = "_MEA"; break;
                case Actions.PMP: Suffix = "_PMP"; break;
                case Actions.Zscore: Suffix = "_ZSCORE"; break;
            }

            return FN + Suffix;
        }

        /// <summary>
        /// Only an Auto input format is checked; an explicitly chosen format is accepted as given.
        /// A false result has already been reported through UI and stops Execute before any file is
        /// read.
        /// </summary>
        public bool CheckParameters()
        {
            NumFormat = G.NumFormat(Precision);

            if (InputFormat == FileFormats.Auto)
            {
                InputFormat = FileFormatFromFileName(InputFileName);
                if ((InputFormat == FileFormats.Unknown) || (InputFormat == FileFormats.Auto))
                {
                    UI.Error("Unknown input file format!");
                    return false;
                }

                if (InputFormat == FileFormats.Asy)
                {
                    UI.Error(".asy file format is not supported in version 1.0!");
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Must run after ReadInputFile, because SameAsInput and the Auto fallback copy
        /// InputFormat, which the reader may have replaced.
        /// </summary>
        protected bool ConfigOutput()
        {
            if (OutputFormat == FileFormats.SameAsInput)
                OutputFormat = InputFormat;
            else
            {
                if (OutputFormat == FileFormats.Unknown)
                    OutputFormat = FileFormats.Auto;

                // With no output name and no explicit format, the output takes the input's format.
                if (OutputFormat == FileFormats.Auto)
                    OutputFormat = (OutputFileName != "") ? FileFormatFromFileName(OutputFileName) : InputFormat;
            }

            // Checked after resolution, so an output inferred from an .asy name or input is
            // rejected too.
            if (OutputFormat == FileFormats.Asy)
            {
                UI.Error(".asy file format is not supported in version 1.0!");
                return false;
            }

            // Writing is always given CsvData for plain Csv, never Csv itself.
            if (OutputFormat == FileFormats.Csv)
                OutputFormat = FileFormats.CsvData;

            // Without a chosen name the output is built from the input name plus the action
            // suffix.
            if (OutputFileName == "")
                OutputFileName = BuildOutputFileName(InputFileName, Action);

            OutputFileName = AddFormatExtension(OutputFileName, OutputFormat);
            return true;
        }

        /// <summary>
        /// Returns true only when the output file was written; every failing step reports through
        /// UI and leads to false.
        /// </summary>
        public bool Execute(Actions anAction)
        {
            Action = anAction;
            if (CheckParameters())
            {
                if (ReadInputFile())
                {
                    if (Data != null)
                    {
                        if (!ConfigOutput())
                            return false;
                        switch (Action)
                        {
                            case Actions.Convert: break;
                            case Actions.Bscore: DoBscore(); break;
                            case Actions.Zscore: DoZscore(); break;
                            case Actions.MEA: DoMEA(); break;
                            case Actions.PMP: DoPMP(); break;
                            case Actions.WC: DoWC(); break;
                            case Actions.WC_MEA: DoWCandMEA(); break;
                            case Actions.WC_PMP: DoWCandPMP(); break;
                            // Clearing Data makes the check below skip writing, so an unsupported
                            // action leaves no output file.
                            default: UI.Error("Unknown/Unsupported action requested!"); Data = null; break;
                        }
                    }
                }

                // Also reached when reading failed, in which case Data is null and nothing is
                // written.
                if (Data != null)
                    return WriteOutputFile();
            }

            return false;
        }

        protected bool ReadInputFile()
        {
            HTSFileReader HFR;

            HFR = new HTSFileReader(InputFileName, InputFormat);
            if (PlateRows > 0)
                HFR.RowsPerPlate = PlateRows;

            Data = HFR.ReadData();
            // Copies the reader's Format back into InputFormat, which ConfigOutput later uses for
            // SameAsInput and Auto.
            InputFormat = HFR.Format;

            // On failure the reader's messages become errors, or a generic error when it gave
            // none; on success any messages are shown only as warnings.
            if (Data == null)
            {
                if ((HFR.Messages == null) || (HFR.Messages.Count == 0))
                    UI.Error("Failed to read the input data!");
                else
                {
                    foreach (string Msg in HFR.Messages)
                    {
                        UI.Error(Msg);
                    }
                }
            }
            else
            {
                if (HFR.Messages != null)
                {
                    foreach (string Msg in HFR.Messages)
                    {
                        UI.Warning(Msg);
                    }
                }
            }

            return (Data != null);
        }

        protected bool WriteOutputFile()
        {
            HTSFileWriter HFW;

            HFW = new HTSFileWriter(OutputFileName, OutputFormat);
            // NumFormat reflects Precision as it was when CheckParameters last ran.
            HFW.SetNumFormat(NumFormat);
            // Same reporting as reading: writer messages are errors on failure and warnings on
            // success.
            if (!HFW.WriteData(Data))
            {
                if ((HFW.Messages == null) || (HFW.Messages.Count == 0))
                    UI.Error("Failed to write the output data!");
                else
                {
                    foreach (string Msg in HFW.Messages)
                    {
                        UI.Error(Msg);
                    }
                }

                return false;
            }

            if (HFW.Messages != null)
            {
                foreach (string Msg in HFW.Messages)
                {
                    UI.Warning(Msg);
                }
            }

            return true;
        }

        protected void DoBscore()
        {
            Data.Bscore();
        }

        protected void DoZscore()
        {
            Data.Zscore();
        }

        protected void DoMEA()
        {
            Data.MEA();
        }

        protected void DoPMP()
        {
            Data.PMP();
        }

        protected void DoWC()
        {
            Data.WellCorrection();
        }

        /// <summary>
        /// Well correction runs first so MEA works on values already corrected across plates;
        /// DoWCandPMP keeps the same order.
        /// </summary>
        protected void DoWCandMEA()
        {
            Data.WellCorrection();
            Data.MEA();
        }

        protected void DoWCandPMP()
        {
            Data.WellCorrection();
            Data.PMP();
        }


    }
}
