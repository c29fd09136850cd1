using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Statistics;

namespace HTSHelper
{
    /// <summary>
    /// One plate of Rows x Columns wells, with the corrections that work within a plate: B-score,
    /// and T-test detection of rows and columns with systematic error followed by Matrix Error
    /// Amendment or Partial Mean Polish.
    /// </summary>
    class Plate : HTSData
    {
        /// <summary>
        /// Probability level of the t-test, shared by all plates; 0.1 is the window's default.
        /// </summary>
        public static double TTest_Alpha = 0.1;

        protected int Rows;
        protected int Columns;
        protected double[,] Wells;

        public Plate(int NRows, int NColumns)
        {
            Rows = NRows;
            Columns = NColumns;
            Wells = new double[NRows, NColumns];
        }

        public double this[int Row, int Column]
        {
            get { return Wells[Row, Column]; }
            set { Wells[Row, Column] = value; }
        }

        public override int NumItems
        {
            get { return Rows * Columns; }
        }

        public int NumRows
        {
            get { return Rows; }
        }

        public int NumColumns
        {
            get { return Columns; }
        }

        /// <summary>
        /// Yields row by row, as Dataset does for each plate.
        /// </summary>
        public override IEnumerable<double> AllItems()
        {
            for (int i = 0; i < Rows; i++)
            {
                for (int j = 0; j < Columns; j++)
                {
                    yield return Wells[i, j];
                }
            }
        }

        public override void Add(double X)
        {
            for (int i = 0; i < Rows; i++)
                AddToLine(false, i, X);
        }

        public override void Mul(double X)
        {
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    Wells[i, j] *= X;
        }

        /// <summary>
        /// The wells of row Index, or of column Index when ByColumn is set.
        /// </summary>
        protected IEnumerable<double> Line(bool ByColumn, int Index)
        {
            for (int k = 0; k < (ByColumn ? Rows : Columns); k++)
                yield return ByColumn ? Wells[k, Index] : Wells[Index, k];
        }

        protected void AddToLine(bool ByColumn, int Index, double X)
        {
            for (int k = 0; k < (ByColumn ? Rows : Columns); k++)
            {
                if (ByColumn)
                    Wells[k, Index] += X;
                else
                    Wells[Index, k] += X;
            }
        }

        /// <summary>
        /// Takes Shift of its wells off each of the given rows (or columns) and returns the largest
        /// shift taken, in absolute value.
        /// </summary>
        protected double Polish(bool ByColumn, IEnumerable<int> Indices, Func<IEnumerable<double>, double> Shift)
        {
            double Largest = 0;
            foreach (int k in Indices)
            {
                double S = Shift(Line(ByColumn, k));
                AddToLine(ByColumn, k, -S);
                Largest = Math.Max(Largest, Math.Abs(S));
            }
            return Largest;
        }

        /// <summary>
        /// Two-way median polish, at most 10 rounds, then the residuals divided by their MAD. A MAD
        /// of at most ZSCORE_EPSILON leaves the residuals, as Zscore does with a near-zero SD.
        /// </summary>
        public void Bscore()
        {
            for (int Round = 0; Round < 10; Round++)
            {
                double Largest = Polish(false, Enumerable.Range(0, Rows), Statistics.Median);
                Largest = Math.Max(Largest, Polish(true, Enumerable.Range(0, Columns), Statistics.Median));
                if (Largest <= ZSCORE_EPSILON)
                    break;
            }
            double Median = AllItems().Median();
            double MAD = AllItems().Select(X => Math.Abs(X - Median)).Median();
            if (MAD > ZSCORE_EPSILON)
                Div(MAD);
        }

        /// <summary>
        /// Two-sided p-value of Welch's two-sample t-test. With no spread in either sample, equal
        /// means give 1 and different means 0.
        /// </summary>
        protected static double WelchPValue(List<double> A, List<double> B)
        {
            double MeanA, SDA, MeanB, SDB;
            CalcMeanAndSD(A, out MeanA, out SDA);
            CalcMeanAndSD(B, out MeanB, out SDB);
            double VA = SDA * SDA / A.Count;
            double VB = SDB * SDB / B.Count;
            if (VA + VB <= 0)
                return MeanA == MeanB ? 1 : 0;
            double T = (MeanA - MeanB) / Math.Sqrt(VA + VB);
            double DF = (VA + VB) * (VA + VB) / (VA * VA / (A.Count - 1) + VB * VB / (B.Count - 1));
            return 2 * StudentT.CDF(0, 1, DF, -Math.Abs(T));
        }

        /// <summary>
        /// The rows (or columns) that hold systematic error: each is tested against the wells of all
        /// the others and is kept when its p-value is below TTest_Alpha.
        /// </summary>
        protected List<int> DetectErrors(bool ByColumn)
        {
            int Count = ByColumn ? Columns : Rows;
            var Found = new List<int>();
            for (int k = 0; k < Count; k++)
            {
                var Others = new List<double>();
                for (int l = 0; l < Count; l++)
                {
                    if (l != k)
                        Others.AddRange(Line(ByColumn, l));
                }
                if (WelchPValue(Line(ByColumn, k).ToList(), Others) < TTest_Alpha)
                    Found.Add(k);
            }
            return Found;
        }

        /// <summary>
        /// Finds the rows R and columns C with systematic error, and Mu, the mean of the wells in
        /// neither. False, and nothing to correct, when none is found or no well is left outside.
        /// </summary>
        protected bool FindErrors(out List<int> R, out List<int> C, out double Mu)
        {
            R = DetectErrors(false);
            C = DetectErrors(true);
            var Clean = new List<double>();
            for (int i = 0; i < Rows; i++)
            {
                for (int j = 0; j < Columns; j++)
                {
                    if (!R.Contains(i) && !C.Contains(j))
                        Clean.Add(Wells[i, j]);
                }
            }
            Mu = CalcMean(Clean);
            return (R.Count + C.Count > 0) && (Clean.Count > 0);
        }

        /// <summary>
        /// Matrix Error Amendment: solves for one shift per row of R and per column of C such that,
        /// once they are taken off, every row of R and column of C has the mean Mu.
        /// </summary>
        public void MEA()
        {
            List<int> R, C;
            double Mu;
            if (!FindErrors(out R, out C, out Mu))
                return;
            int N = R.Count + C.Count;
            var A = Matrix<double>.Build.Dense(N, N);
            var B = Vector<double>.Build.Dense(N);
            for (int a = 0; a < R.Count; a++)
            {
                A[a, a] = Columns;
                for (int b = 0; b < C.Count; b++)
                    A[a, R.Count + b] = A[R.Count + b, a] = 1;
                B[a] = Line(false, R[a]).Sum() - Columns * Mu;
            }
            for (int b = 0; b < C.Count; b++)
            {
                A[R.Count + b, R.Count + b] = Rows;
                B[R.Count + b] = Line(true, C[b]).Sum() - Rows * Mu;
            }
            var Shifts = A.Solve(B);
            for (int a = 0; a < R.Count; a++)
                AddToLine(false, R[a], -Shifts[a]);
            for (int b = 0; b < C.Count; b++)
                AddToLine(true, C[b], -Shifts[R.Count + b]);
        }

        /// <summary>
        /// Partial Mean Polish: takes (mean - Mu) off each row of R, then each column of C, until
        /// the largest shift is at most ZSCORE_EPSILON, at most 100 rounds.
        /// </summary>
        public void PMP()
        {
            List<int> R, C;
            double Mu;
            if (!FindErrors(out R, out C, out Mu))
                return;
            for (int Round = 0; Round < 100; Round++)
            {
                double Largest = Polish(false, R, X => CalcMean(X) - Mu);
                Largest = Math.Max(Largest, Polish(true, C, X => CalcMean(X) - Mu));
                if (Largest <= ZSCORE_EPSILON)
                    break;
            }
        }
    }
}
