// Stand-in for the receiver API's step-calibration result (outside HADS): the complex correction
// filter taps measured for one state, with the size of the calibration step and the filter delay.
using Agilent.CommonBaseband.DspLib;

namespace Agilent.CommonBaseband.HWControl
{
    public class StepCalComplexResult
    {
        private Complex[] m_Coefficients;
        private double m_StepMagnitude;
        private double m_Delay;

        public StepCalComplexResult()
        {
            m_Coefficients = new Complex[0];
        }

        public StepCalComplexResult(Complex[] coefficients, double stepMagnitude, double delay)
        {
            m_Coefficients = coefficients;
            m_StepMagnitude = stepMagnitude;
            m_Delay = delay;
        }

        public Complex[] Coefficients
        {
            get { return m_Coefficients; }
            set { m_Coefficients = value; }
        }

        public double StepMagnitude
        {
            get { return m_StepMagnitude; }
            set { m_StepMagnitude = value; }
        }

        /// <summary>Delay of the filter, in samples.</summary>
        public double Delay
        {
            get { return m_Delay; }
            set { m_Delay = value; }
        }
    }
}
