using System.Collections;
using HADS.TrackingGeneratorEnums;

namespace HADS
{
    /// <summary>
    /// The temperature coefficients of the tracking generator for one temperature range: a list of
    /// frequency points, each the ALC DAC change (DeltaDACValue) that holds the output level at
    /// that frequency in this range. The cal table holds the points row after row, each row
    /// FrequencyPointEnum.ElementCount entries long; a point is a double[] indexed by
    /// FrequencyPointEnum.
    /// </summary>
    public class TemperatureCoefficient
    {
        private readonly uint m_TableID;
        private readonly int m_TemperatureRange;
        private readonly ArrayList m_FrequencyPoints = new ArrayList();

        /// <summary>
        /// Coefficients kept under the table entry tableID for the range temperatureRange, with
        /// lengthOfFrequencyPoints points (zero-filled) until the table sets them.
        /// </summary>
        public TemperatureCoefficient(uint tableID, uint lengthOfFrequencyPoints, int temperatureRange)
        {
            m_TableID = tableID;
            m_TemperatureRange = temperatureRange;
            for (uint i = 0; i < lengthOfFrequencyPoints; i++)
                m_FrequencyPoints.Add(new double[(int)FrequencyPointEnum.ElementCount]);
        }

        public uint TableID
        {
            get { return m_TableID; }
        }

        /// <summary>The range (a TrackingGeneratorLite.TemperatureRange value) the points are for.</summary>
        public int TemperatureRange
        {
            get { return m_TemperatureRange; }
        }

        /// <summary>The points in table order.</summary>
        public ArrayList FrequencyPoints
        {
            get { return m_FrequencyPoints; }
        }

        /// <summary>Takes one changed table entry: entry i is column i % 2 of point i / 2.</summary>
        public void SetItem(int index, double value)
        {
            int columns = (int)FrequencyPointEnum.ElementCount;
            int point = index / columns;
            lock (m_FrequencyPoints)
            {
                while (m_FrequencyPoints.Count <= point)
                    m_FrequencyPoints.Add(new double[columns]);
                ((double[])m_FrequencyPoints[point])[index % columns] = value;
            }
        }
    }
}
