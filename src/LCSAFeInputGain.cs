namespace HADS
{
    /// <summary>
    /// Input attenuator of the low-cost front end, set in dB through Gain; the dB to latch code
    /// map comes from the hardware description (ValueMap).
    /// </summary>
    public class LCSAFeInputGain : Gain
    {
        /// <summary>Attenuation in dB, as the front-end route sets it.</summary>
        public double Gain
        {
            get { return CurrentValueInDB; }
            set { CurrentValueInDB = value; }
        }
    }
}
