/*
 * Implements a console front end that reads command-line switches, checks them and hands them to
 * an HTSHelper object to run one numbered action. Run prints a banner. ParseParameters then copies
 * each switch's raw text into a *Str field, and ValidateParameters converts those strings into the
 * integer and double fields and checks their ranges. Only if both succeed does ExecuteAction copy
 * the values onto a new HTSHelper and call Execute. The numeric fields start at -1, which marks an
 * option as not supplied, so later steps can tell omitted options from given ones.
 */
using System;

namespace HTSHelper
{
    class CommandLine : UserInterface
    {
        //action parameters
        protected string[] Args;
        /// <summary>
        /// Raw switch values captured by ParseParameters; each stays null when its switch is
        /// absent, which lets ValidateParameters skip the matching check.
        /// </summary>
        protected string ActionStr;
        protected string IFormatStr;
        protected string OFormatStr;
        protected string RowsStr;
        protected string PrecisionStr;
        protected string AlphaStr;

        /// <summary>
        /// Parsed values filled by ValidateParameters; ExecuteAction forwards Alpha only when it is
        /// above 0, and each of the others only when it is above -1.
        /// </summary>
        protected int Action;
        protected string InputFileName;
        protected string OutputFileName;
        protected int IFormat;
        protected int OFormat;
        protected int Rows;
        protected int Precision;
        protected Double Alpha;

        /// <summary>
        /// Created anew in ExecuteAction with this object as its UI, so its messages come back
        /// through the log and error overrides below.
        /// </summary>
        protected HTSHelper HTS;

        public CommandLine(string[] args)
        {
            Args = args;
            // -1 is the not-given sentinel; none of the ranges enforced later include it, so a
            // value above -1 after validation came from the command line.
            Action = -1;
            IFormat = -1;
            OFormat = -1;
            Rows = -1;
            Precision = -1;
            Alpha = -1;
        }

        public override void Run()
        {
            PrintPrompt();

            // && short-circuits, so validation runs only after a clean parse; either failure
            // prints a blank line and the usage text instead of running anything.
            if (ParseParameters() && ValidateParameters())
                ExecuteAction();
            else
            {
                System.Console.Out.WriteLine();
                PrintUsage();
            }
        }

        public override void Abort()
        {
            // Terminates the whole process with exit code 3 rather than returning to Run.
            System.Environment.Exit(3);
        }

        public override void LogWrite(String Text)
        {
            System.Console.Out.Write(Text);
        }

        public override void LogWriteLine(String Text)
        {
            System.Console.Out.WriteLine(Text);
        }

        public override Boolean Warning(String Text)
        {
            System.Console.Out.WriteLine("WARNING: " + Text);
            // Returns false without asking the user; ParseParameters ignores the result and keeps
            // going, so unknown switches are skipped rather than fatal.
            return false;
        }

        public override void Error(String Text)
        {
            // Errors go to standard error while all other messages go to standard output, so
            // redirecting stdout still leaves errors visible.
            System.Console.Error.WriteLine("ERROR: " + Text);
        }


        //****************************************************************************
        // implementation
        //****************************************************************************

        void PrintPrompt()
        {
            System.Console.Out.WriteLine("HTSHelper utility. Version 1.0 / Mar 14, 2012. Written by John Smith.");
            System.Console.Out.WriteLine();
        }

        void PrintUsage()
        {
            System.Console.Out.WriteLine("USAGE:");
            System.Console.Out.WriteLine("HTSHelper -a ACTION -i INPUT_FILE [-o OUTPUT_FILE] [other parameters ...]");
            System.Console.Out.WriteLine("  [-a ACTION] Specifies an action to be performed");
            System.Console.Out.WriteLine("     -a 0: None, convert data from one format to another.");
            System.Console.Out.WriteLine("     -a 1: BScore method.");
            System.Console.Out.WriteLine("     -a 2: Well Correction method.");
            System.Console.Out.WriteLine("     -a 3: T-test + Matrix Error Amendment method.");
            System.Console.Out.WriteLine("     -a 4: T-test + Partial Mean Polish method.");
            System.Console.Out.WriteLine("     -a 5: Well Correction + T-test + Matrix Error Amendment method.");
            System.Console.Out.WriteLine("     -a 6: Well Correction + T-test + Partial Mean Polish method.");
            System.Console.Out.WriteLine("     -a 7: Z-score normalization method.");
            System.Console.Out.WriteLine("  [-i INPUT_FILE] Specifies the name of the input file");
            System.Console.Out.WriteLine("  [-o OUTPUT_FILE] Specifies the name of the output file. ");
            System.Console.Out.WriteLine("  [-iff FILE_FORMAT] Specifies the format of the input file. ");
            System.Console.Out.WriteLine("     -iff 2: .mtr file format.");
            System.Console.Out.WriteLine("     -iff 3: .mtx file format.");
            System.Console.Out.WriteLine("     -iff 4: .csv data file format.");
            System.Console.Out.WriteLine("     -iff 5: .csv database file format.");
            System.Console.Out.WriteLine("  [-off FILE_FORMAT] Specifies the format of the output file. ");
            System.Console.Out.WriteLine("     -off 2: .mtr file format.");
            System.Console.Out.WriteLine("     -off 3: .mtx file format.");
            System.Console.Out.WriteLine("     -off 4: .csv data file format.");
            System.Console.Out.WriteLine("     -off 5: .csv database file format.");
            System.Console.Out.WriteLine("     -off 6: .html file format.");
            System.Console.Out.WriteLine("  [-rows N] Specifies the number of rows per plate. Used with -iff 4 option.");
            System.Console.Out.WriteLine("  [-pre N] Specifies the real number precision. 1 < N < 16.");
            System.Console.Out.WriteLine("  [-tta X] Specifies T-test probability level, actions 3,4,5 or 6. 0.00001<=X<1");
            System.Console.Out.WriteLine();
        }

        /// <summary>
        /// Walks Args once, treating each recognised switch as taking the next argument as its
        /// value; i is advanced inside the branch so the value is consumed and not re-read as a
        /// switch. A missing value stops parsing at once with an error. Repeated switches overwrite
        /// earlier ones, so the last occurrence wins. Example: '-a 1 -i data.mtx -x' sets ActionStr
        /// to '1' and InputFileName to 'data.mtx', and warns about '-x'.
        /// </summary>
        Boolean ParseParameters()
        {
            //read command line
            for (int i = 0; i < Args.Length; i++)
            {
                if (Args[i] == "-a")
                {
                    i++;
                    // i == Args.Length catches a switch given last with no value; the StartsWith
                    // test also means a value beginning with '-', such as a negative number, is
                    // reported as missing.
                    if (i == Args.Length || Args[i].StartsWith("-"))
                    {
                        Error("Please, specify an action!");
                        return false;
                    }
                    ActionStr = Args[i];
                }
                else
                    if (Args[i] == "-i")
                    {
                        i++;
                        if (i == Args.Length || Args[i].StartsWith("-"))
                        {
                            Error("Please, specify an input file!");
                            return false;
                        }
                        InputFileName = Args[i];
                    }
                    else
                        if (Args[i] == "-o")
                        {
                            i++;
                            if (i == Args.Length || Args[i].StartsWith("-"))
                            {
                                Error("Please, specify an output file!");
                                return false;
                            }
                            OutputFileName = Args[i];
                        }
                        else
                            if (Args[i] == "-iff")
                            {
                                i++;
                                if (i == Args.Length || Args[i].StartsWith("-"))
                                {
                                    Error("Please, specify an input file format!");
                                    return false;
                                }
                                IFormatStr = Args[i];
                            }
                            else
                                if (Args[i] == "-off")
                                {
                                    i++;
                                    if (i == Args.Length || Args[i].StartsWith("-"))
                                    {
                                        Error("Please, specify an output file format!");
                                        return false;
                                    }
                                    OFormatStr = Args[i];
                                }
                                else
                                    if (Args[i] == "-rows")
                                    {
                                        i++;
                                        if (i == Args.Length || Args[i].StartsWith("-"))
                                        {
                                            Error("Please, specify the number of rows per plate!");
                                            return false;
                                        }
                                        RowsStr = Args[i];
                                    }
                                    else
                                        if (Args[i] == "-pre")
                                        {
                                            i++;
                                            if (i == Args.Length || Args[i].StartsWith("-"))
                                            {
                                                Error("Please, specify the output precision!");
                                                return false;
                                            }
                                            PrecisionStr = Args[i];
                                        }
                                        else
                                            if (Args[i] == "-tta")
                                            {
                                                i++;
                                                if (i == Args.Length || Args[i].StartsWith("-"))
                                                {
                                                    Error("Please, specify T-test probability level!");
                                                    return false;
                                                }
                                                AlphaStr = Args[i];
                                            }
                                            else
                                                Warning("Unknown/ignored parameter: '" + Args[i] + "'.");
            }

            return true;
        }

        /// <summary>
        /// Checks in a fixed order and stops at the first failure, so one run reports at most one
        /// error. Action and input file are required; every other option is checked only when its
        /// string was supplied.
        /// </summary>
        Boolean ValidateParameters()
        {
            //fail on undefined action
            if (ActionStr == null){
                Error("Please, specify an action!");
                return false;
            }

            // A non-numeric action falls back to -1 and so fails the 0..7 range check; '-a x'
            // gives 'Bad action code'.
            Action = G.ParseInt(ActionStr, -1);
            if (Action < 0 || Action > 7)
            {
                Error("Bad action code: '" + ActionStr + "'.");
                return false;
            }

            //fail on no input file
            if (InputFileName == null)
            {
                Error("Please, specify an input data file!");
                return false;
            }

            //parse and validate input file format
            if (IFormatStr != null)
            {
                IFormat = G.ParseInt(IFormatStr);
                if (IFormat < 1 || IFormat > 5)
                {
                    Error("Bad input file format: '" + IFormatStr + "'.");
                    return false;
                }
            }

            //parse and validate output file format
            if (Action == 0 && OFormatStr == null)
            {
                Error("You should specify an output file format.");
                return false;
            }
            if (OFormatStr != null)
            {
                OFormat = G.ParseInt(OFormatStr);
                if (OFormat < 1 || OFormat > 6)
                {
                    Error("Bad output file format: '" + OFormatStr + "'.");
                    return false;
                }
            }

            //parse and validate precision parameter
            if (PrecisionStr != null)
            {
                // An unparsable precision becomes -1 and fails the lower bound of 1.
                Precision = G.ParseInt(PrecisionStr, -1);
                if (Precision < 1 || Precision > 15)
                {
                    Error("Bad numeric precision specified: '" + PrecisionStr + "'. A number between 1 and 15 is expected.");
                    return false;
                }
            }

            //parse and validate Rows parameter
            if (RowsStr != null)
            {
                // Rows must lie between 4 and 1000 inclusive; an unparsable value becomes -1 and
                // is rejected.
                Rows = G.ParseInt(RowsStr, -1);
                if (Rows < 4 || Rows > 1000)
                {
                    Error("Bad number or rows per plate specified: '" + RowsStr + "'. A number between 4 and 1000 is expected.");
                    return false;
                }
            }

            //parse and validate Alpha parameter
            if (AlphaStr != null)
            {
                // The range is 0.00001 inclusive to 1.0 exclusive; an unparsable value becomes -1
                // and fails the lower bound.
                Alpha = G.ParseDouble(AlphaStr, -1);
                if (Alpha < 0.00001 || Alpha >= 1.0)
                {
                    Error("Bad number T-test probability level specified: '" + AlphaStr + "'. A number between 0.00001 and 1.0 is expected.");
                    return false;
                }
            }


            return true;
        }

        /// <summary>
        /// Copies only the options that were supplied onto a fresh HTSHelper, so it keeps its own
        /// settings for the rest, then runs the chosen action.
        /// </summary>
        void ExecuteAction()
        {
            HTS = new HTSHelper();
            HTS.UI = this;

            if (InputFileName == null)
                InputFileName = "";
            HTS.InputFileName = InputFileName;

            // An omitted -o reaches HTSHelper as an empty string, not null.
            if (OutputFileName == null)
                OutputFileName = "";
            HTS.OutputFileName = OutputFileName;

            if (IFormat > -1)
            {
                // The validated integer is cast directly to FileFormats, so the option numbers
                // must equal that enum's underlying values.
                HTS.InputFormat = (FileFormats)IFormat;
            }

            if (OFormat > -1)
            {
                HTS.OutputFormat = (FileFormats)OFormat;
            }

            if (Rows > -1)
            {
                HTS.PlateRows = Rows;
            }

            if (Precision > -1)
            {
                HTS.Precision = Precision;
            }

            // Alpha is compared with 0 rather than -1; after validation any supplied value is at
            // least 0.00001, so this still means the option was given. It is set on Plate, not on
            // HTS.
            if (Alpha > 0)
            {
                Plate.TTest_Alpha = Alpha;
            }

            // Action was range-checked to 0..7 and is cast to Actions the same way the formats are
            // cast, so those numbers must equal the enum's values.
            Boolean Result = HTS.Execute((Actions)Action);

            // 'Action completed.' appears only when Execute returns true, but 'Bye.' is printed
            // either way.
            if (Result)
                System.Console.WriteLine("Action completed.");

            System.Console.WriteLine("Bye.");
        }
    }
}
