using System;

namespace HADS.SigAcq
{
    /// <summary>
    /// Result of an EMC monitor-spectrum acquisition: the I/Q data of the spectrum plus one meter
    /// reading and one bar reading (in dB) per detector slot. Slots with no detector hold MinValue.
    /// The reading of a voltage-average detector is turned back into log video by
    /// VoltAvgDetAverage: the mean, in dB, of the last MaxAvgCount readings handed to it
    /// (CurrAvgCount readings are held so far, CurrAvgIndex is the slot the next one takes).
    /// </summary>
    public class SacqEMCMonitorSpectrumResult : SacqIQResult
    {
        private const double sm_MinValue = -999.0;

        private readonly double[] m_MeterReadings;
        private readonly double[] m_BarReadings;
        private readonly double[] m_AvgHistory;
        private int m_MaxAvgCount = 1;
        private int m_CurrAvgCount;
        private int m_CurrAvgIndex;

        public SacqEMCMonitorSpectrumResult()
        {
            m_MeterReadings = new double[SacqEMCTimeDomainConfig.MaxNumDetectors];
            m_BarReadings = new double[SacqEMCTimeDomainConfig.MaxNumDetectors];
            for (int i = 0; i < m_MeterReadings.Length; i++)
            {
                m_MeterReadings[i] = sm_MinValue;
                m_BarReadings[i] = sm_MinValue;
            }
            m_AvgHistory = new double[16];
        }

        /// <summary>Value of a reading that holds no detector, in dB.</summary>
        public double MinValue
        {
            get { return sm_MinValue; }
        }

        /// <summary>Held (meter) reading of each detector slot, in dB.</summary>
        public double[] MeterReadings
        {
            get { return m_MeterReadings; }
        }

        /// <summary>Present (bar) reading of each detector slot, in dB.</summary>
        public double[] BarReadings
        {
            get { return m_BarReadings; }
        }

        /// <summary>Readings the voltage-average conversion averages over (1 to 16).</summary>
        public int MaxAvgCount
        {
            get { return m_MaxAvgCount; }
            set { m_MaxAvgCount = Math.Max(1, Math.Min(m_AvgHistory.Length, value)); }
        }

        /// <summary>Readings held for the voltage-average conversion so far.</summary>
        public int CurrAvgCount
        {
            get { return m_CurrAvgCount; }
            set { m_CurrAvgCount = value; }
        }

        /// <summary>Slot the next reading of the voltage-average conversion takes.</summary>
        public int CurrAvgIndex
        {
            get { return m_CurrAvgIndex; }
            set { m_CurrAvgIndex = value; }
        }

        /// <summary>
        /// Takes a voltage-average reading (dB) into the last MaxAvgCount readings and gives their
        /// log-video average: the mean of the held readings in dB.
        /// </summary>
        public double VoltAvgDetAverage(double reading)
        {
            m_AvgHistory[m_CurrAvgIndex % m_MaxAvgCount] = reading;
            m_CurrAvgIndex = (m_CurrAvgIndex + 1) % m_MaxAvgCount;
            m_CurrAvgCount = Math.Min(m_CurrAvgCount + 1, m_MaxAvgCount);

            double sum = 0.0;
            for (int i = 0; i < m_CurrAvgCount; i++)
            {
                sum += m_AvgHistory[i];
            }
            return sum / m_CurrAvgCount;
        }
    }
}
