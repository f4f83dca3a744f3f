namespace HADS
{
    /// <summary>
    /// Settings of the digital IF's analog demodulator: the demodulation, and the high and low
    /// pass filters of the demodulated audio. A low pass filter's value is its cutoff in Hz; OFF
    /// leaves the full 5 MHz.
    /// </summary>
    public static class AnalogDemod
    {
        public enum DemodType
        {
            AM,
            FM,
            PM
        }

        /// <summary>
        /// High pass: the hardware filter, fixed corners, or the dynamic carrier-tracking loop.
        /// </summary>
        public enum HPF
        {
            HPF_HDW,
            HPF_50Hz,
            HPF_300Hz,
            HPF_20kHz,
            HPF_Dynamic
        }

        public enum LPF
        {
            OFF = 0,
            LPF_3kHz = 3000,
            LPF_15kHz = 15000,
            LPF_150kHz = 150000
        }
    }
}
