using System;

namespace HADS
{
    public class CRFSCalIndexing
    {
        /// <summary>
        /// Clamps x like the double overload, but rounds the result half away from zero: 2.5
        /// becomes 3 and -2.5 becomes -3. The arithmetic is done in float.
        /// </summary>
        public static int OneDimensionInterpolate(float  x, int[] data)
        {
            // Check bounds of target index
            if (x <= 0) { return data[0]; }
            if (x >= data.Length - 1) { return data[data.Length - 1]; }

            float lowValue = data[(int)Math.Floor(x)];
            float highValue = data[(int)Math.Ceiling(x)];

            float remainder = (float)(x - Math.Floor(x));
            return (int)Math.Round(((highValue - lowValue) * remainder + lowValue),
                                   MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Clamps x to [0, data.Length - 1]. An empty array throws IndexOutOfRangeException.
        /// </summary>
        public static double OneDimensionInterpolate(float  x, double[] data)
        {
            // Check bounds of target index
            if (x <= 0) { return data[0]; }
            if (x >= data.Length - 1) { return data[data.Length - 1]; }

            double lowValue  = data[(int)Math.Floor(x)];
            double highValue = data[(int)Math.Ceiling(x)];

            double remainder = x - Math.Floor(x);
            return (highValue - lowValue) * remainder + lowValue;
        }

        /// <summary>
        /// Row y of the flattened table spans data[y * rowLength] to data[y * rowLength + rowLength
        /// - 1]. An x at or past the last column returns that last element.
        /// </summary>
        public static int OneDimensionInterpolate(float  x, int y, int rowLength, int[] data)
        {
            if (x >= rowLength - 1) { return data[y * rowLength + rowLength - 1]; }

            float lowValue = data[y * rowLength + (int)Math.Floor(x)];
            float highValue = data[y * rowLength + (int)Math.Ceiling(x)];

            float remainder = (float)(x - Math.Floor(x));
            return (int)Math.Round(((highValue - lowValue) * remainder + lowValue),
                                   MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Used to convert a target frequency to a floating
        /// point index into a table of frequency data.
        /// </summary>
        /// <param name="targetFreqkHz">A target frequency expressed in kHz</param>
        /// <param name="freqIndex">The frequency table to be used to assist in the calculation</param>
        /// <returns>A floating point value representing an index into the frequency table</returns>
        public static float FreqIndexFromTargetFrequency(int targetFreqkHz, int[] freqIndex)
        {
            int tableSize = freqIndex.Length;
            int HighIndex = 0;
            int count;
            // Example: {100, 200, 400} with target 300 stops at 2 and returns 1 + 100/200 = 1.5. A
            // target below 100 returns 0, and one above 400 returns more than 2.
            for (count = 0; count < tableSize - 1; count++) {
                if (freqIndex[count] >= targetFreqkHz) { break; }
            }
            HighIndex = count;

            int LowIndex = 0;
            float remainder = 0;
            if (HighIndex > 0) {

                LowIndex = HighIndex - 1;
                float Rng = (float)freqIndex[HighIndex] - (float)freqIndex[LowIndex];
                float Off = (float)targetFreqkHz - (float)freqIndex[LowIndex];
                // Equal neighbours give Rng 0; 1 selects the upper entry instead of dividing by
                // zero.
                remainder = (Rng != 0) ? (Off / Rng) : 1;
            }

            return LowIndex + remainder;
        }

    }
}
