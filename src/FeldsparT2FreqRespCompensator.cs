namespace HADS
{
    using Agilent.CommonBaseband.HWControl;

    public abstract class FeldsparT2FreqRespCompensator : FeldsparIfFreqRespCompensator
    {
        /// <summary>
        /// Shared across every T2 compensator, so a switch from one instance to another is noticed.
        /// </summary>
        private static FeldsparT2FreqRespCompensator lastUsed = null;

        /// <summary>
        /// For some reason, visual studio gets mad when I create child instances unless the default constructor is explicit.
        /// </summary>
        public FeldsparT2FreqRespCompensator()
        {
            //use the desireable defaults for T2...no point in testing MECH atten control
            Autorange = true;
            // Defaults applied to every T2 compensator when it is constructed.
            m_adjustmentAverages = 10000;
            m_stepCalAverages = 10;
            m_baseAverages = 10;
            m_normalizeAverages = true;
        }


        /// <summary>
        /// Initializes member variables 
        /// </summary>
        /// <param name="hwMgr">HardwareManager object with the testlist.</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // The receiver API and trigger are looked up before base.Bind is called.
            m_ReceiverApi = hwMgr.GetHardware("T2ReceiverApiWrapper") as ReceiverApiWrapper;
            m_ReceiverTrigger = hwMgr.GetHardware("T2FeldsparReceiverTrigger") as SigAcq.FeldsparReceiverTrigger;
            
            //now we have everything we need for the base binding...
            base.Bind(hwMgr);
        }


        /// <summary>
        /// Do Frequency Response Compensation
        /// </summary>
        /// <param name="doReverseFilter">Only used for the DIF 25, if true, turn off the 25 MHz filter</param>
        public override void DoFreqRespCompensation(bool doReverseFilter)
        {
            //Note! we restart the step cal data collection if we changed calibrators since we don't know if T1 changed
            //state when we were busy doing a T2 calibration and vise verse
            if (lastUsed != this)
            {
                // Another instance has run since this one last did, so the step cal filter data is
                // marked stale before the base compensation runs.
                lastUsed = this;
                m_StepCalFilterDataStale = true;
            }
            base.DoFreqRespCompensation(doReverseFilter);
        }
    }
}
