using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

// The console tests redirect Console, the t-test level is shared by all plates and the window
// tests share one display, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HTSHelper.Tests
{
    static class TestFiles
    {
        public static string NewFolder()
        {
            string Folder = Path.Combine(Path.GetTempPath(), "HTSHelperTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            return Folder;
        }

        /// <summary>
        /// Writes the plates as a .csv data file: comma-separated rows, a blank line after each
        /// plate but the last.
        /// </summary>
        public static string WriteCsv(string FileName, params double[][,] Plates)
        {
            File.WriteAllText(FileName, string.Join(Environment.NewLine + Environment.NewLine, Plates.Select(PL =>
                string.Join(Environment.NewLine, Enumerable.Range(0, PL.GetLength(0)).Select(i =>
                    string.Join(", ", Enumerable.Range(0, PL.GetLength(1)).Select(j => PL[i, j].ToString("R", CultureInfo.InvariantCulture))))))));
            return FileName;
        }

        /// <summary>
        /// Runs the console tool and returns what it printed, errors included.
        /// </summary>
        public static string RunConsole(params string[] Args)
        {
            var Out = new StringWriter();
            TextWriter OldOut = Console.Out, OldError = Console.Error;
            Console.SetOut(Out);
            Console.SetError(Out);
            try
            {
                new CommandLine(Args).Run();
            }
            finally
            {
                Console.SetOut(OldOut);
                Console.SetError(OldError);
            }
            return Out.ToString();
        }

        public static Dataset Read(string FileName, FileFormats Format)
        {
            Dataset Data = new HTSFileReader(FileName, Format).ReadData();
            Assert.NotNull(Data);
            return Data;
        }
    }
}
