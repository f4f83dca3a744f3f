using System;

namespace HADS
{
    /// <summary>
    /// One frequency register of the DDS sweep state machine (segment start, stop, post-stop,
    /// step or increment): a frequency becomes a 48-bit tuning word of the DDS reference (clock),
    /// signed for increments and steps (two's complement over 64 bits).
    /// </summary>
    public class DDSFrequency : LogicalMeasHW
    {
        /// <summary>Fractional bits of the tuning word: a word of 2^48 is the reference.</summary>
        public static readonly decimal TwoRaisedTo48D = decimal.Parse("281474976710656");

        public ManagedLatch FrequencyLatch;

        private double m_RefFreq = 7.2e9;

        public override void Bind(HardwareManager hwMgr)
        {
            FrequencyLatch.Bind(hwMgr);
        }

        /// <summary>DDS reference (Hz) the tuning words are fractions of.</summary>
        public double RefFreq
        {
            get { return m_RefFreq; }
            set { m_RefFreq = value; }
        }

        /// <summary>Smallest frequency step (Hz): one LSB of the tuning word.</summary>
        public decimal GetMinFreqIncrement()
        {
            return (decimal)m_RefFreq / TwoRaisedTo48D;
        }

        /// <summary>Writes the tuning word of a frequency (Hz), rounded to the nearest LSB.</summary>
        public void Set(decimal freq)
        {
            long word = (long)Math.Round(freq / (decimal)m_RefFreq * TwoRaisedTo48D);
            FrequencyLatch.Set(unchecked((ulong)word));
        }
    }
}
