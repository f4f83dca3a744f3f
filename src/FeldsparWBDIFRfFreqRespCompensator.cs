/*
 * Reports the receiver bandwidth as channel 0's input sample rate, or 0.0 when the receiver
 * wrapper or its API is not bound.
 */
using Agilent.Physics;
using Agilent.Physics.CoreCal;
using Agilent.PhysicsServices;
using Agilent.PhysicsServices.Utils;
using Agilent.PhysicsServices.Diag;
using System.Xml.Schema;
using Agilent.CommonBaseband.HWControl;
 
namespace HADS
{
    public class FeldsparWBDIFRfFreqRespCompensator : FeldsparRfFreqRespCompensator
    {
        public override double GetBw()
        {
            double retVal = 0.0;

            if ((m_ReceiverApi != null) && (m_ReceiverApi.ReceiverApi != null))
            {
                retVal = m_ReceiverApi.ReceiverApi.Channels[0].InputSampleRate;
            }

            return retVal;
        }
    }
}
