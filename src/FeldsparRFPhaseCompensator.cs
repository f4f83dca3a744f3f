using System;
using Agilent.CommonBaseband.HWControl;

namespace HADS
{
    [CompensatorType(CompensatorAttributeType.CompensatorType.RFCompensator, CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class FeldsparRfPhaseCompensator : Compensator
    {
        // definition of the named attribute that defines which instance of the ReceiverApi in question (eg. SourceReceiver or SCOReceiver)
        public string ReceiverApiName;

        protected bool m_ValidCorrectionData;

        private ReceiverApiWrapper m_ReceiverApi;

        /// <summary>
        /// provides a copy of this data member for efficiency reasons
        /// </summary>
        private double[] m_RfPhase;

        /// <summary>
        /// Constructor for THis Object
        /// </summary>
        public FeldsparRfPhaseCompensator()
        {
            m_ValidCorrectionData = false;
        }

        #region Compensator Interface

        public override bool CompensationState
        {
            get
            {
                return m_CompensationState;
            }
            set
            {
                m_CompensationState = value;
                if (m_CompensationState)
                {
                    // Hardware is touched only when a receiver is bound and valid phase data is
                    // held.
                    if ((m_ReceiverApi != null) && (m_ValidCorrectionData))
                    {
                        // Removing before adding keeps the phase correction from being stacked
                        // when compensation is switched on while already on.
                        m_ReceiverApi.RemovePhaseCorrection(0, m_RfPhase);
                        m_ReceiverApi.AddPhaseCorrection(0, m_RfPhase);
                    }
                }
                else
                {
                    // remove compensation
                    if ((m_ReceiverApi != null) && (m_ValidCorrectionData))
                    {
                        m_ReceiverApi.RemovePhaseCorrection(0, m_RfPhase);
                    }
                }
            }
        }

        public virtual System.ArraySegment<Double> RfPhase
        {
            get
            {
                // Throws if no phase correction has ever been set, since the array is still null.
                return new ArraySegment<double>(m_RfPhase, 0, m_RfPhase.Length);
            }
            set
            {
                // clear the old RF Frequency Response Compensation

                m_ReceiverApi.RemovePhaseCorrection(0, m_RfPhase);
                // An empty segment leaves compensation cleared and marks the data invalid.
                if (value.Count == 0)
                {
                    // no new compensation to set
                    m_ValidCorrectionData = false;
                    return;
                }

                // copy in the new data; do not have app retain memory that app gives us
                if ((m_RfPhase == null) || (m_RfPhase.Length != value.Count))
                {
                    m_RfPhase = new Double[value.Count];
                }

                Array.Copy(value.Array, value.Offset, m_RfPhase, 0, value.Count);

                m_ValidCorrectionData = true;
                // apply the new compensation if appropriate
                if (m_CompensationState && m_RfPhase != null)
                {
                    // apply to hw
                    m_ReceiverApi.AddPhaseCorrection(0, m_RfPhase);
                }
            }
        }

        /// <summary>
        /// Bind this object to all external hardware required by this HAL driver 
        /// </summary>
        /// <param name="hwMgr">Reference to the HardwareManager object for this instrument</param>
        public override void Bind(HardwareManager hwMgr)
        {
            ReBind(hwMgr);
        }

        /// <summary>
        /// Binds/Rebinds all external hardware required by this HAL driver
        /// </summary>
        /// <param name="hardwareManager">Reference to HardwareManager object for this instrument</param>
        /// <returns>true if successfully, false otherwise</returns>
        public override bool ReBind(HardwareManager hardwareManager)
        {
            //get required hardware from the HWManager
            m_ReceiverApi = hardwareManager.GetHardware(ReceiverApiName) as ReceiverApiWrapper;

            // for now short-hand is to always return false
            return false;
        }

        /// <summary>
        /// Initializes the hardware
        /// </summary>
        public override void Init()
        {
            // Unlike the flatness compensator, phase compensation starts enabled, so the first
            // RfPhase assignment goes straight to hardware.
            m_CompensationState = true;
        }

        public virtual void Invalidate()
        {
            // The correction is removed before the data is marked invalid, so a later
            // CompensationState change does not act on it.
            m_ReceiverApi.RemovePhaseCorrection(0, m_RfPhase);
            m_ValidCorrectionData = false;
        }

        #endregion

    }
}
