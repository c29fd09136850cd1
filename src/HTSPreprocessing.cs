/*
 * HTSData computes the sum, mean and sample standard deviation of the values a subclass exposes
 * through NumItems and AllItems, and changes them in place through Add and Mul, on which Sub, Div
 * and SubDiv are built. Zscore chains the two halves: it first measures mean and SD, then centers
 * and scales. WellData binds these operations to one Row and Column position across every plate of
 * a Dataset, so a z-score normalizes that well over the plates. The static overloads give the same
 * statistics for any sequence.
 */
using System;
using System.Collections.Generic;

namespace HTSHelper
{
    abstract class HTSData
    {
        /// <summary>
        /// Below this SD, Zscore only subtracts the mean, so constant or near-constant data is not
        /// divided by a tiny number.
        /// </summary>
        protected const double ZSCORE_EPSILON = 1E-6;

        public abstract int NumItems { get; }
        public abstract IEnumerable<double> AllItems();
        public abstract void Add(double X);
        public abstract void Mul(double X);

        public virtual double CalcSum()
        {
            double Result = 0;
            foreach (double P in AllItems())
            {
                Result = Result + P;
            }
            return Result;
        }

        public virtual double CalcMean()
        {
            if (NumItems > 0)
                return CalcSum() / NumItems;
            else
                return 0;
        }

        /// <summary>
        /// Returns the plain sum of squared deviations, not divided by any count. CalcSD divides it
        /// by NumItems - 1, e.g. 1, 2, 3 with mean 2 gives 2, and the SD is sqrt(2 / 2) = 1.
        /// </summary>
        public virtual double CalcVariance(double Mean)
        {
            double Result = 0;
            foreach (double P in AllItems())
            {
                double D = P - Mean;
                Result = Result + D * D;
            }
            return Result;
        }

        public virtual double CalcSD()
        {
            // With zero or one item the sample SD is undefined, so 0 is returned.
            if (NumItems > 1)
                return Math.Sqrt(CalcVariance(CalcMean()) / (NumItems - 1));
            else
                return 0;
        }

        public virtual void CalcMeanAndSD(out double Mean, out double SD)
        {
            Mean = CalcMean();
            if (NumItems > 1)
                SD = Math.Sqrt(CalcVariance(Mean) / (NumItems - 1));
            else
                SD = 0;
        }

        /// <summary>
        /// These static versions work on any sequence and count items while enumerating instead of
        /// using NumItems.
        /// </summary>
        public static double CalcSum(IEnumerable<double> Set)
        {
            double Result = 0;
            foreach (double P in Set)
            {
                Result = Result + P;
            }
            return Result;
        }

        public static double CalcMean(IEnumerable<double> Set)
        {
            double Result = 0;
            int Count = 0;
            foreach (double P in Set)
            {
                Count++;
                Result = Result + P;
            }
            if (Count > 0)
                return Result / Count;
            else
                return 0;
        }

        public static double CalcVariance(IEnumerable<double> Set, double Mean)
        {
            double Result = 0;
            foreach (double P in Set)
            {
                double D = P - Mean;
                Result = Result + D * D;
            }
            return Result;
        }

        public static double CalcSD(IEnumerable<double> Set, double Mean)
        {
            double Result = 0;
            int Count = 0;
            foreach (double P in Set)
            {
                Count++;
                double D = P - Mean;
                Result = Result + D * D;
            }
            if (Count > 1)
                return Math.Sqrt(Result / (Count - 1));
            else
                return 0;
        }

        /// <summary>
        /// Set is enumerated twice, once per call, so it must yield the same values on each pass.
        /// </summary>
        public static void CalcMeanAndSD(IEnumerable<double> Set, out double Mean, out double SD)
        {
            Mean = CalcMean(Set);
            SD = CalcSD(Set, Mean);
        }

        public virtual void Sub(double X)
        {
            Add(-X);
        }

        public virtual void Div(double X)
        {
            // X of zero gives an infinite factor rather than an exception.
            Mul(1.0 / X);
        }

        /// <summary>
        /// Subtracting before dividing makes the result (v - A) / X.
        /// </summary>
        public virtual void SubDiv(double A, double X)
        {
            Sub(A);
            Div(X);
        }

        public virtual void Zscore()
        {
            double Mean, SD;
            // E.g. plate values 2, 4, 6 give mean 4 and SD 2, so they become -1, 0, 1.
            CalcMeanAndSD(out Mean, out SD);
            if (SD > ZSCORE_EPSILON)
                SubDiv(Mean, SD);
            else
                Sub(Mean);
        }
    }

    class WellData : HTSData
    {
        /// <summary>
        /// Add, Mul and SubDiv write through Data's indexer, so they change the values stored in
        /// this Dataset.
        /// </summary>
        protected Dataset Data;
        protected int Row;
        protected int Column;

        public WellData(Dataset DSet, int aRow, int aColumn)
        {
            Data = DSet;
            Row = aRow;
            Column = aColumn;
        }

        public override int NumItems
        {
            get { return Data.NumPlates; }
        }

        /// <summary>
        /// The first index is the plate, so this yields the one well's value from each plate in
        /// order.
        /// </summary>
        public override IEnumerable<double> AllItems()
        {
            for (int i = 0; i < Data.NumPlates; i++)
                yield return Data[i, Row, Column];
        }

        public override void Add(double X)
        {
            for (int i = 0; i < Data.NumPlates; i++)
                Data[i, Row, Column] = Data[i, Row, Column] + X;
        }

        public override void Mul(double X)
        {
            for (int i = 0; i < Data.NumPlates; i++)
                Data[i, Row, Column] = Data[i, Row, Column] * X;
        }

        /// <summary>
        /// Does the subtraction and division in a single pass per plate, dividing directly rather
        /// than multiplying by a reciprocal as the base Div does.
        /// </summary>
        public override void SubDiv(double A, double X)
        {
            for (int i = 0; i < Data.NumPlates; i++)
                Data[i, Row, Column] = (Data[i, Row, Column] - A) / X;
        }
    }
}
