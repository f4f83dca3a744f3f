// Stand-in for the receiver API's step-calibration compensation (outside HADS): the crosstalk data
// a step calibration takes off its measurement (null when none was measured).
namespace Agilent.CommonBaseband.HWControl
{
    public class StepCalCompensation
    {
        private readonly double[] m_CrosstalkData;

        public StepCalCompensation(double[] crosstalkData)
        {
            m_CrosstalkData = crosstalkData;
        }

        public double[] CrosstalkData
        {
            get { return m_CrosstalkData; }
        }
    }
}
