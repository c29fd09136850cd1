/*
 * Console tests that each build input files in a fresh temporary folder and run CommandLine
 * through TestFiles.RunConsole, which captures everything printed. They then check the printed
 * messages and read the written files back with HTSFileReader. Together they cover format
 * conversion chains, malformed .mtx plates, culture-independent decimals, argument errors, output
 * names and formats derived from the input, and a refused output format.
 */
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace HTSHelper.Tests
{
    public class ConsoleTests
    {
        /// <summary>
        /// Gives every well a distinct value from its plate, row and column, so a misplaced well
        /// shows up: plate 1, row 3, column 4 gives 100 + 30 + 4 + 0.25 = 134.25.
        /// </summary>
        static double Value(int Plate, int Row, int Column)
        {
            return 100 * Plate + 10 * Row + Column + 0.25;
        }

        // Also catches a .mtr file that the program writes and then refuses to read.
        [Fact]
        public void ConversionThroughEveryFormatGivesBackTheData()
        {
            string Folder = TestFiles.NewFolder();
            // The ASSAY header declares 2 plates of 4 x 5 wells; every value has a fractional part
            // of .25, which two decimals write exactly, so the round trip can be compared closely.
            var Mtx = new StringBuilder("<ASSAY plates=\"2\" rows=\"4\" columns=\"5\">\n");
            for (int p = 0; p < 2; p++)
            {
                Mtx.Append("<Plate no=\"" + (p + 1) + "\">\n");
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 5; j++)
                        Mtx.Append(Value(p, i, j).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "\t");
                    Mtx.Append("\n");
                }
                Mtx.Append("</Plate>\n");
            }
            File.WriteAllText(Path.Combine(Folder, "plates.mtx"), Mtx.Append("</ASSAY>\n").ToString());

            // Each step reads the previous step's output, so the data passes through every format
            // in turn; the third entry is the code given to -off with that output name.
            string[][] Steps =
            {
                new[] { "plates.mtx", "a.mtr", "2" },
                new[] { "a.mtr", "b.csv", "4" },
                new[] { "b.csv", "c.csv", "5" },
                new[] { "c.csv", "d.mtx", "3" },
                new[] { "d.mtx", "e.html", "6" }
            };
            foreach (string[] Step in Steps)
            {
                // Action 0 must leave the values unchanged, since d.mtx is later compared with the
                // values first written.
                string Output = TestFiles.RunConsole("-a", "0", "-i", Path.Combine(Folder, Step[0]), "-o", Path.Combine(Folder, Step[1]), "-off", Step[2]);
                Assert.Contains("Action completed.", Output);
            }

            // d.mtx is the last data file in the chain, so it holds the data after every
            // conversion before the HTML step.
            Dataset Data = TestFiles.Read(Path.Combine(Folder, "d.mtx"), FileFormats.Mtx);
            Assert.Equal(2, Data.NumPlates);
            Assert.Equal(4, Data.NumRows);
            Assert.Equal(5, Data.NumColumns);
            for (int p = 0; p < 2; p++)
                for (int i = 0; i < 4; i++)
                    for (int j = 0; j < 5; j++)
                        Assert.Equal(Value(p, i, j), Data[p, i, j], 6);
            string Html = File.ReadAllText(Path.Combine(Folder, "e.html"));
            Assert.Contains("Plate 2", Html);
            // This is the cell for plate index 1, row 3, column 4, whose value 134.25 is written
            // with six decimals.
            Assert.Contains("<td class=\"cellclass\"> 134.250000 </td>", Html);
        }

        // A plate tag followed by an indented closing tag, and a second unnumbered plate in a
        // file that declares one.
        [Theory]
        [InlineData("<Plate name=\"a\">\n1 2 3 4\n5 6 7 8\n9 10 11 12\n13 14 15 16\n  </Plate>\n", "Action completed.")]
        [InlineData("<Plate name=\"a\">\n1 2 3 4\n5 6 7 8\n9 10 11 12\n13 14 15 16\n</Plate>\n<Plate name=\"b\">\n1 2 3 4\n5 6 7 8\n9 10 11 12\n13 14 15 16\n</Plate>\n", "ERROR: More plates than the 1 that the ASSAY tag declares!")]
        public void MtxPlatesAreReadOrRefusedWithAMessage(string Plates, string Expected)
        {
            string Folder = TestFiles.NewFolder();
            string Input = Path.Combine(Folder, "plates.mtx");
            File.WriteAllText(Input, "<ASSAY plates=\"1\" rows=\"4\" columns=\"4\">\n" + Plates + "</ASSAY>\n");
            // Only the printed message is checked; the .csv output name and -off 4 just give the
            // run a place to write.
            Assert.Contains(Expected, TestFiles.RunConsole("-a", "0", "-i", Input, "-o", Path.Combine(Folder, "plates.csv"), "-off", "4"));
        }

        [Fact]
        public void DotDecimalsAreReadAndWrittenWhateverTheCulture()
        {
            string Folder = TestFiles.NewFolder();
            string Input = Path.Combine(Folder, "plates.mtr");
            // 4 x 4 wells, column-major: line k holds k + 0.5 for row k % 4, column k / 4.
            File.WriteAllText(Input, "1 4 4\n" + string.Join("\n", Enumerable.Range(0, 16).Select(k => k + ".5")));
            // de-DE uses a comma as its decimal separator, so a reader or writer that followed the
            // current culture would fail on these dots. The console runs on this same thread, so
            // it sees this culture, and the finally block restores the old one for the following
            // tests.
            var Old = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Contains("Action completed.", TestFiles.RunConsole("-a", "0", "-i", Input, "-o", Path.Combine(Folder, "plates.csv"), "-off", "4"));
                Dataset Data = TestFiles.Read(Path.Combine(Folder, "plates.csv"), FileFormats.CsvData);
                Assert.Equal(2.5, Data[0, 2, 0]);
                Assert.Equal(6.5, Data[0, 2, 1]);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = Old;
            }
        }

        /// <summary>
        /// Each case gives the expected error text first; the remaining arguments go to the
        /// console. The cases are an unknown action code, no -i option at all, and -i with no file
        /// name after it.
        /// </summary>
        [Theory]
        [InlineData("Bad action code: '9'.", "-a", "9", "-i", "plates.csv")]
        [InlineData("Please, specify an input data file!", "-a", "1")]
        [InlineData("Please, specify an input file!", "-a", "1", "-i")]
        public void ArgumentErrorsPrintTheErrorAndTheUsage(string Error, params string[] Args)
        {
            string Output = TestFiles.RunConsole(Args);
            Assert.Contains("ERROR: " + Error, Output);
            Assert.Contains("USAGE:", Output);
        }

        [Fact]
        public void OnePlateCsvFileWithNoBlankLineIsConverted()
        {
            string Folder = TestFiles.NewFolder();
            string Input = Path.Combine(Folder, "plates.csv");
            // The file has no blank line between plates, so the whole file must be read as a
            // single plate of 4 rows and 5 columns.
            File.WriteAllText(Input, "1, 2, 3, 4, 5\n6, 7, 8, 9, 10\n11, 12, 13, 14, 15\n16, 17, 18, 19, 20\n");
            string Output = TestFiles.RunConsole("-a", "0", "-i", Input, "-o", Path.Combine(Folder, "plates.mtx"), "-off", "3");

            Assert.Contains("Action completed.", Output);
            Dataset Data = TestFiles.Read(Path.Combine(Folder, "plates.mtx"), FileFormats.Mtx);
            Assert.Equal(1, Data.NumPlates);
            Assert.Equal(4, Data.NumRows);
            // Row 3, column 4 is the last value in the file, so 20 there shows that every row and
            // column was read in place.
            Assert.Equal(20, Data[0, 3, 4]);
        }

        [Fact]
        public void CsvOutputNameMeansCsvData()
        {
            string Folder = TestFiles.NewFolder();
            string Input = TestFiles.WriteCsv(Path.Combine(Folder, "plates.csv"), new double[,] { { 1, 2, 3, 4 }, { 5, 6, 7, 8 }, { 9, 10, 11, 12 }, { 13, 14, 15, 16 } });
            string Result = Path.Combine(Folder, "result.csv");
            // No -off is given, so the .csv extension of the output name alone must select the CSV
            // data format for writing.
            string Output = TestFiles.RunConsole("-a", "7", "-i", Input, "-o", Result);

            Assert.Contains("Action completed.", Output);
            Assert.Equal(16, TestFiles.Read(Result, FileFormats.CsvData).NumItems);
        }

        [Fact]
        public void WithNoOutputNameNorFormatTheOutputTakesTheInputFormat()
        {
            string Folder = TestFiles.NewFolder();
            string Input = Path.Combine(Folder, "run1.mtx");
            File.WriteAllText(Input, "<ASSAY plates=\"1\" rows=\"4\" columns=\"4\">\n<Plate no=\"1\">\n1 2 3 4\n5 6 7 8\n9 10 11 12\n13 14 15 16\n</Plate>\n</ASSAY>\n");
            // With neither -o nor -off, the output goes next to the input as its name without
            // extension plus "_ZSCORE", keeping the input's .mtx format.
            string Output = TestFiles.RunConsole("-a", "7", "-i", Input);

            Assert.Contains("Action completed.", Output);
            Assert.Equal(16, TestFiles.Read(Path.Combine(Folder, "run1_ZSCORE.mtx"), FileFormats.Mtx).NumItems);
        }

        [Fact]
        public void AsyOutputIsRefusedAndNothingIsWritten()
        {
            string Folder = TestFiles.NewFolder();
            string Input = TestFiles.WriteCsv(Path.Combine(Folder, "plates.csv"), new double[,] { { 1, 2, 3, 4 }, { 5, 6, 7, 8 }, { 9, 10, 11, 12 }, { 13, 14, 15, 16 } });
            string Output = TestFiles.RunConsole("-a", "0", "-i", Input, "-o", Path.Combine(Folder, "out.asy"), "-off", "1");

            Assert.Contains("ERROR: .asy file format is not supported in version 1.0!", Output);
            Assert.DoesNotContain("Action completed.", Output);
            // A refused format must stop the run before any output file is created.
            Assert.False(File.Exists(Path.Combine(Folder, "out.asy")));
        }
    }
}
