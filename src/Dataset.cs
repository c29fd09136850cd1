/*
 * Holds a screen as an ordered list of plates that share one row and column size, and runs
 * statistics and normalisations on it by passing each call to every plate in turn. Values are
 * reached per plate or by plate, row and column, and can be enumerated over the whole dataset or
 * down one well position across all plates. WellCorrection is the one operation that works across
 * plates, going position by position instead of plate by plate.
 */
using System;
using System.Collections.Generic;

namespace HTSHelper
{
    class Dataset : HTSData
    {
        protected int Rows;
        protected int Columns;
        protected List<Plate> Plates;

        /// <summary>
        /// Leaves Rows, Columns and Plates unset, so Plates stays null until a derived class
        /// assigns it; every member below uses Plates.
        /// </summary>
        protected Dataset() { }

        /// <summary>
        /// Starts with no plates; the stored size is what AddPlate() uses for each plate it creates
        /// later.
        /// </summary>
        public Dataset(int NRows, int NColumns)
        {
            Rows = NRows;
            Columns = NColumns;
            Plates = new List<Plate>();
        }

        /// <summary>
        /// Creates NPlates empty plates of NRows by NColumns, with the list capacity set up front
        /// because the count is known.
        /// </summary>
        public Dataset(int NPlates, int NRows, int NColumns)
        {
            Rows = NRows;
            Columns = NColumns;
            Plates = new List<Plate>(NPlates);
            for (int p = 0; p < NPlates; p++)
            {
                Plates.Add(new Plate(NRows, NColumns));
            }
        }

        /// <summary>
        /// Zero-based plate index; the setter replaces the plate object at that position.
        /// </summary>
        public Plate this[int plate]
        {
            get { return Plates[plate]; }
            set { Plates[plate] = value; }
        }

        public double this[int Plate, int Row, int Column]
        {
            get { return Plates[Plate][Row, Column]; }
            set { Plates[Plate][Row, Column] = value; }
        }

        /// <summary>
        /// Counts every plate as Rows by Columns, so three 8 by 12 plates give 288 items.
        /// </summary>
        public override int NumItems
        {
            get { return Plates.Count * Rows * Columns; }
        }

        public int NumRows
        {
            get { return Rows; }
        }

        public int NumColumns
        {
            get { return Columns; }
        }

        public int NumPlates
        {
            get { return Plates.Count; }
        }


        /// <summary>
        /// Yields plate by plate, and within a plate row by row, left to right: for two 2 by 2
        /// plates, plate 0 gives (0,0), (0,1), (1,0), (1,1), then plate 1 does the same.
        /// </summary>
        public override IEnumerable<Double> AllItems()
        {
            foreach (Plate PL in Plates)
            {
                for (int i = 0; i < Rows; i++)
                {
                    for (int j = 0; j < Columns; j++)
                    {
                        yield return PL[i, j];
                    }
                }
            }
        }

        /// <summary>
        /// Gives one value per plate for the same row and column, in plate order.
        /// </summary>
        public IEnumerable<Double> WellItems(int Row, int Column)
        {
            for (int p = 0; p < Plates.Count; p++)
            {
                yield return Plates[p][Row, Column];
            }
        }

        public IEnumerable<Plate> AllPlates()
        {
            for (int p = 0; p < Plates.Count; p++)
            {
                yield return Plates[p];
            }
        }

        public void AddPlate(Plate aPlate)
        {
            Plates.Add(aPlate);
        }

        /// <summary>
        /// Returns the new plate so the caller can fill it after it is already in the dataset.
        /// </summary>
        public Plate AddPlate()
        {
            Plate newPlate = new Plate(Rows, Columns);
            Plates.Add(newPlate);
            return newPlate;
        }

        /// <summary>
        /// Returns null when the dataset has no plates.
        /// </summary>
        public Plate LastPlate()
        {
            if (Plates.Count > 0)
                return Plates[Plates.Count - 1];
            else
                return null;
        }


        public override double CalcSum()
        {
            double sum = 0;
            foreach (Plate PL in Plates)
            {
                sum += PL.CalcSum();
            }
            return sum;
        }

        /// <summary>
        /// Sums each plate's CalcVariance for one shared Mean, rather than using a separate mean
        /// for each plate.
        /// </summary>
        public override double CalcVariance(double Mean)
        {
            double sum = 0;
            foreach (Plate PL in Plates)
            {
                sum += PL.CalcVariance(Mean);
            }
            return sum;
        }

        public override void Add(double X)
        {
            foreach (Plate PL in Plates)
            {
                PL.Add(X);
            }
        }

        public override void Mul(double X)
        {
            foreach (Plate PL in Plates)
            {
                PL.Mul(X);
            }
        }

        public override void Div(double X)
        {
            foreach (Plate PL in Plates)
            {
                PL.Div(X);
            }
        }

        public override void SubDiv(double A, double X)
        {
            foreach (Plate PL in Plates)
            {
                PL.SubDiv(A, X);
            }
        }

        public override void Zscore()
        {
            foreach (Plate PL in Plates)
            {
                PL.Zscore();
            }
        }

        public void Bscore()
        {
            foreach (Plate PL in Plates)
            {
                PL.Bscore();
            }
        }

        /// <summary>
        /// For each row and column it builds a WellData over this dataset at that position and
        /// z-scores it, which is why it loops over positions rather than plates.
        /// </summary>
        public void WellCorrection()
        {
            for (int r = 0; r < Rows; r++)
            {
                for (int c = 0; c < Columns; c++)
                {
                    WellData Wdat = new WellData(this, r, c);
                    Wdat.Zscore();
                }
            }
        }

        public void MEA()
        {
            foreach (Plate PL in Plates)
            {
                PL.MEA();
            }
        }

        public void PMP()
        {
            foreach (Plate PL in Plates)
            {
                PL.PMP();
            }
        }
    }
}
