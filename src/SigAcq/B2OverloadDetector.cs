namespace HADS.SigAcq
{
    //! B2 specific implementation of OverloadDetector.
    public class B2OverloadDetector : LogicalMeasHW
    {
        private bool m_AdcOverload;

        // Constructor
        public B2OverloadDetector()
        {
            m_AdcOverload = false;
        }

        // Accessors
        public bool AdcOverload { get { return m_AdcOverload; } }

	    //! Override LogicalMeasHW - get the status reporter object for reporting
	    public override void Bind(HardwareManager hwMgr)
	    {
		    // Base Bind is not called; the status reporter singleton is the only dependency taken
		    // here.
		    bh = StatusReporter.Instance;
	    }

	    //! Override LogicalMeasHW - Reset the OverloadDetector
	    public override void Init()
	    {
		    m_sync = true;
		    m_sync = false;
	    }

	    //! Call this method to update overload status in the Black Hole subsystem
        //! and any others that care to be aware of it (e.g., Input, MeasDataMgr)
        public void ReportAdcOverloadStatus(bool overload)
        {
	        // The reporter is only called when the state changes. Repeated reports of the same
	        // state make no further calls, so each set is paired with at most one clear.
	        if(overload)
	        {
		        if(!m_AdcOverload)
		        {
			        bh.SetAdcOverload();
			        m_AdcOverload = true;
		        }
	        }
	        else
	        {
		        if(m_AdcOverload)
		        {
			        bh.ClearAdcOverload();
			        m_AdcOverload = false;
		        }
	        }
        }
    } // End of B2OverloadDetector

} // namespace
