/*
 * Returns the current gain in dB of m_UWPreampGain, added to a zero base.
 */
namespace HADS
{
    using Agilent.Physics;

    public class uWaveSAGainCompensator : SAGainCompensator
    {
        protected override double GetPreampGain()
        {
            double preampGain = 0.0;
            return (preampGain + this.m_UWPreampGain.CurrentValueInDB);
        }
    }
}
