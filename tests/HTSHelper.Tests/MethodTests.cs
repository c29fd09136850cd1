/*
 * Checks the corrections two ways: through the console tool, by writing plates to a .csv file in a
 * new temporary folder, running one numbered action and reading the output back, and directly on
 * Plate objects built in memory. The inputs are built so the expected results can be worked out by
 * hand. Tests that change the static Plate.TTest_Alpha put it back in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace HTSHelper.Tests
{
    public class MethodTests
    {
        /// <summary>
        /// 8 x 12 wells of 10 plus noise in which every row and every column holds the same values,
        /// so that no row or column stands out.
        /// </summary>
        static double[,] NoisePlate()
        {
            // Each row of 12 holds every noise value three times and each column of 8 holds it
            // twice, so every line has mean 10 and the same spread; Welch's test then gives T = 0
            // and a p-value of 1.
            double[] Noise = { -1, -0.5, 0.5, 1 };
            var PL = new double[8, 12];
            for (int i = 0; i < 8; i++)
                for (int j = 0; j < 12; j++)
                    PL[i, j] = 10 + Noise[(i + j) % 4];
            return PL;
        }

        /// <summary>
        /// Runs one action of the console tool on a file and returns the name of its .csv output.
        /// </summary>
        static string RunOnFile(string Action, string Input)
        {
            // The output goes beside the input and is named after the action, so several runs in
            // one folder write to different files.
            string Output = Path.Combine(Path.GetDirectoryName(Input), "result" + Action + ".csv");
            Assert.Contains("Action completed.", TestFiles.RunConsole("-a", Action, "-i", Input, "-o", Output, "-off", "4", "-pre", "12", "-tta", "0.05"));
            return Output;
        }

        static Dataset RunAction(string Action, params double[][,] Plates)
        {
            string Input = TestFiles.WriteCsv(Path.Combine(TestFiles.NewFolder(), "plates.csv"), Plates);
            return TestFiles.Read(RunOnFile(Action, Input), FileFormats.CsvData);
        }

        static Plate MakePlate(double[,] Values)
        {
            // Building the plate in memory skips the console, so a Plate.TTest_Alpha set by the
            // test is the level MEA and PMP use.
            var PL = new Plate(Values.GetLength(0), Values.GetLength(1));
            for (int i = 0; i < PL.NumRows; i++)
                for (int j = 0; j < PL.NumColumns; j++)
                    PL[i, j] = Values[i, j];
            return PL;
        }

        [Fact]
        public void BscoreGivesTheResidualsOverTheirMAD()
        {
            // Each row and column of the residuals holds -4, -2, 0, 2 and 4: medians 0, MAD 2.
            double[] Residual = { -4, -2, 0, 2, 4 };
            // Row i's median is 100 + RowEffect[i], so the row polish leaves just the residuals,
            // whose column medians are 0; the absolute deviations 4, 2, 0, 2, 4 give the MAD of 2.
            double[] RowEffect = { 0, 5, -3, 2, 7 };
            var PL = new double[5, 5];
            for (int i = 0; i < 5; i++)
                for (int j = 0; j < 5; j++)
                    PL[i, j] = 100 + RowEffect[i] + Residual[(i + j) % 5];

            Dataset Data = RunAction("1", PL);
            for (int i = 0; i < 5; i++)
                for (int j = 0; j < 5; j++)
                    Assert.Equal(Residual[(i + j) % 5] / 2, Data[0, i, j], 9);
        }

        [Fact]
        public void WellCorrectionScoresEachWellAcrossPlates()
        {
            // Every well holds 1, 2 and 3 on the three plates, plus an offset of its own.
            var Plates = new double[3][,];
            for (int p = 0; p < 3; p++)
            {
                Plates[p] = new double[4, 4];
                for (int i = 0; i < 4; i++)
                    for (int j = 0; j < 4; j++)
                        Plates[p][i, j] = p + 1 + 10 * i + j;
            }

            // Each well's three values are its offset plus 1, 2 and 3: mean offset + 2 and sample
            // SD 1, so plate p scores p - 1 whatever the offset.
            Dataset Data = RunAction("2", Plates);
            for (int p = 0; p < 3; p++)
                Assert.All(Data[p].AllItems(), X => Assert.Equal(p - 1, X, 9));
        }

        [Theory]
        [InlineData("3")]
        [InlineData("4")]
        public void ShiftedRowAndColumnComeBackToTheMeanOfTheOthers(string Action)
        {
            double[,] Input = NoisePlate();
            for (int i = 0; i < 8; i++)
                for (int j = 0; j < 12; j++)
                    if (i == 2 || j == 5)
                        Input[i, j] += 5;
            // Mu is taken over the 77 wells outside row 2 and column 5; well (2, 5) was raised by
            // 5 only once.
            double Mu = Enumerable.Range(0, 8).Where(i => i != 2).SelectMany(i => Enumerable.Range(0, 12).Where(j => j != 5).Select(j => Input[i, j])).Average();

            Plate PL = RunAction(Action, Input)[0];
            Assert.Equal(Mu, Enumerable.Range(0, 12).Average(j => PL[2, j]), 5);
            Assert.Equal(Mu, Enumerable.Range(0, 8).Average(i => PL[i, 5]), 5);
            for (int i = 0; i < 8; i++)
                for (int j = 0; j < 12; j++)
                    if (i != 2 && j != 5)
                        Assert.Equal(Input[i, j], PL[i, j], 9);
        }

        /// <summary>
        /// Action 5 gives what action 3 gives on the output of action 2, and 6 what 4 gives.
        /// </summary>
        [Theory]
        [InlineData("5", "3")]
        [InlineData("6", "4")]
        public void WellCorrectionThenCorrectionOfThePlates(string Action, string PlateAction)
        {
            // Random wells, with row 2 of the first plate raised: well correction turns it into
            // row error on every plate.
            var Rnd = new Random(7);
            var Plates = new double[3][,];
            for (int p = 0; p < 3; p++)
            {
                Plates[p] = new double[8, 12];
                for (int i = 0; i < 8; i++)
                    for (int j = 0; j < 12; j++)
                        Plates[p][i, j] = 10 + p + Rnd.NextDouble() + (p == 0 && i == 2 ? 5 : 0);
            }
            string Input = TestFiles.WriteCsv(Path.Combine(TestFiles.NewFolder(), "plates.csv"), Plates);
            // result2.csv, the plate action's output on it and the combined action's output on the
            // raw input all land in the same folder under different names.
            string WCOutput = RunOnFile("2", Input);
            Dataset WC = TestFiles.Read(WCOutput, FileFormats.CsvData);
            Dataset Expected = TestFiles.Read(RunOnFile(PlateAction, WCOutput), FileFormats.CsvData);

            Dataset Data = TestFiles.Read(RunOnFile(Action, Input), FileFormats.CsvData);
            // One well differing by over 0.1 from the well-corrected data shows that the plate
            // step did change something.
            Assert.Contains(WC.AllItems().Zip(Data.AllItems(), (A, B) => Math.Abs(A - B)), D => D > 0.1);
            // Zip pairs wells by position, so both files must hold the same plates in the same
            // order; every pair must agree to within 1e-9.
            Assert.All(Expected.AllItems().Zip(Data.AllItems(), (A, B) => Math.Abs(A - B)), D => Assert.True(D < 1e-9));
        }

        [Fact]
        public void ZscoreScoresEachPlateOnItsOwn()
        {
            var Plates = new double[2][,];
            for (int p = 0; p < 2; p++)
            {
                Plates[p] = new double[4, 4];
                for (int i = 0; i < 16; i++)
                    Plates[p][i / 4, i % 4] = 100 * p + i + 1;
            }

            // Values 1 to 16 (and 101 to 116): mean 8.5 (108.5), sample SD sqrt(340 / 15).
            Dataset Data = RunAction("7", Plates);
            // Plate 1 is plate 0 plus 100, so equal scores on both show the mean and SD are taken
            // per plate.
            for (int p = 0; p < 2; p++)
                for (int i = 0; i < 16; i++)
                    Assert.Equal((i + 1 - 8.5) / Math.Sqrt(340.0 / 15), Data[p, i / 4, i % 4], 9);
        }

        [Fact]
        public void RowIsFlaggedBelowTheLevelAndNotAbove()
        {
            // Row 3 raised by 0.6 against the rest: t = 2.37 on 14 degrees of freedom, a two-sided
            // p-value of 0.033.
            double[,] Input = NoisePlate();
            for (int j = 0; j < 12; j++)
                Input[3, j] += 0.6;

            double Old = Plate.TTest_Alpha;
            try
            {
                Plate.TTest_Alpha = 0.025;
                Plate PL = MakePlate(Input);
                // At 0.025 the p-value of 0.033 is not below the level and no line is found, so
                // MEA returns before changing a well, hence the exact comparison.
                PL.MEA();
                Assert.Equal(Input[3, 0], PL[3, 0]);

                Plate.TTest_Alpha = 0.05;
                // At 0.05 row 3 alone is flagged; Mu is the mean 10 of the other rows, and the one
                // shift solved is row 3's mean less Mu, 0.6.
                PL.MEA();
                Assert.Equal(Input[3, 0] - 0.6, PL[3, 0], 9);
            }
            finally
            {
                Plate.TTest_Alpha = Old;
            }
        }

        [Fact]
        public void PlateWithNothingFlaggedIsLeftAsItIs()
        {
            double[,] Input = NoisePlate();
            Plate ByMEA = MakePlate(Input), ByPMP = MakePlate(Input);
            ByMEA.MEA();
            ByPMP.PMP();
            // Input.Cast<double>() reads the array row by row, the order in which Plate.AllItems
            // yields the wells.
            Assert.Equal(Input.Cast<double>(), ByMEA.AllItems());
            Assert.Equal(Input.Cast<double>(), ByPMP.AllItems());
        }

        [Fact]
        public void BscoreWithZeroMADLeavesTheResiduals()
        {
            // Only row and column effects: every residual, and so the MAD, is 0.
            var Input = new double[4, 5];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 5; j++)
                    Input[i, j] = 3 * i + j * j;
            Plate PL = MakePlate(Input);
            // Row i is 3i + j*j: taking off its median 3i + 4 leaves -4, -3, 0, 5, 12 in every
            // row, the column polish then leaves 0 everywhere, and with a MAD of 0 nothing is
            // divided.
            PL.Bscore();
            Assert.All(PL.AllItems(), X => Assert.Equal(0, X, 9));
        }
    }
}
