using System;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class CRFSCalDBIndexing
    {
        /// <summary>
        /// Linear interpolation at fractional index x over the first tableLength entries. x is
        /// clamped to [0, tableLength - 1], so there is no extrapolation. Example: x = 2.25 with
        /// entries 10 and 20 at indices 2 and 3 gives 12.5.
        /// </summary>
        public static double Interpolate(double x, CalFileBasicArray data, int tableLength)
        {
            // Check bounds of target index
            if (x <= 0) { return data.GetValue(0); }
            if (x >= tableLength - 1) { return data.GetValue(tableLength - 1); }

            double lowValue = data.GetValue((int)Math.Floor(x));
            // For an integral x, floor and ceiling are the same, the remainder is 0 and the stored
            // value is returned exactly.
            double highValue = data.GetValue((int)Math.Ceiling(x));

            double remainder = x - Math.Floor(x);
            return (highValue - lowValue) * remainder + lowValue;
        }

        /// <summary>
        /// Data is row-major, with row y starting at y * rowLength. Example: rowLength 5, y 2,
        /// targetIndex 1.5 reads elements 11 and 12 and returns their midpoint.
        /// </summary>
        public static double Interpolate2D(double targetIndex, int y, int rowLength,
                                   CalFileBasicArray data)
        {
            // Check bounds of target index
            if (targetIndex <= 0)
            {
                int index = y * rowLength;
                double value = data.GetValue(index);
                return value;
            }
            if (targetIndex >= rowLength - 1)
            {
                int index = y * rowLength + (rowLength - 1);
                double value = data.GetValue(index);
                return value;
            }
            else // Normal case
            {
                double intPart = Math.Floor(targetIndex);
                int index = y * rowLength + (int)intPart;
                double lowValue = data.GetValue(index);
                // index + 1 stays inside row y because targetIndex < rowLength - 1 in this branch.
                double highValue = data.GetValue(index + 1);

                double remainder = targetIndex - intPart;
                double value = (highValue - lowValue) * remainder + lowValue;
                return value;
            }
        }

        /// <summary>
        /// Used to convert a target frequency to a floating
        /// point index into a table of frequency data.
        /// </summary>
        /// <param name="targetFreqkHz">A target frequency expressed in kHz</param>
        /// <param name="freqTable">The frequency table to be used to assist in the calculation</param>
        /// <param name="tableLength"> The size of the frequency table</param>
        /// <returns>A floating point value representing an index into the frequency table</returns>
        public static double FreqIndexFromTargetFrequency(int targetFreqkHz, CalFileBasicArray freqTable, int tableLength)
        {
            int count;
            // Assumes freqTable is ascending. The search stops at the last entry, so a target
            // above every entry extrapolates past tableLength - 1. Example: {100, 200, 400} with
            // 500 gives 2.5.
            for (count = 0; count < tableLength - 1; count++)
            {
                if (freqTable.GetValue(count) >= targetFreqkHz)
                {
                    break;
                }
            }

            int LowIndex = 0;
            double remainder = 0;

            // Targets at or below the first entry give index 0.
            if (count > 0)
            {
                LowIndex = count - 1;

                double lowfreq = freqTable.GetValue(LowIndex);
                double Rng = freqTable.GetValue(count) - lowfreq;
                double Off = targetFreqkHz - lowfreq;
                // Equal neighbouring frequencies would divide by zero; a remainder of 1 selects
                // the upper entry instead.
                remainder = (Rng != 0) ? (Off / Rng) : 1;
            }

            return LowIndex + remainder;
        }
    }
}
