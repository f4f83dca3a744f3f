namespace HADS
{
    using Agilent.Physics;

    public class uWaveSAGainCompensator : SAGainCompensator
    {
        /// <summary>
        /// Uses the microwave preamp gain.
        /// </summary>
        protected override double GetPreampGain()
        {
            double num = 0.0;
            return (num + this.m_UWPreampGain.CurrentValueInDB);
        }
    }
}
