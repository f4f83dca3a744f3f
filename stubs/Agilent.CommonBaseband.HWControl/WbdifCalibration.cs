// Stand-in for the receiver API's wideband digital IF calibration (outside HADS): the IF
// calibration of the wideband receiver, whose corrections and adjustment cover a flat bandwidth
// that can be set; the passband bins of the adjustment are the step measurement's bins within it.
using System;

namespace Agilent.CommonBaseband.HWControl
{
    public class WbdifCalibration : IFCalibration
    {
        private double m_FlatBw;

        public void SetFlatBw(double flatBw)
        {
            m_FlatBw = flatBw;
        }

        public double GetFlatBw()
        {
            return m_FlatBw;
        }

        /// <summary>Bins within the flat bandwidth, once it and the sample rate are known.</summary>
        public override int ncor
        {
            get
            {
                if (m_FlatBw > 0.0 && AdcSampleRate > 0.0)
                    return Math.Min(StepPoints, (int)Math.Round(StepPoints * m_FlatBw / AdcSampleRate));
                return base.ncor;
            }
        }
    }
}
