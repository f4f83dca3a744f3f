namespace HADS
{
    /// <summary>
    /// Instrument hardware type
    /// </summary>
    public enum SweepConfig
    {
        /// <summary>
        /// Implicit values. Normal is 0 and therefore the default.
        /// </summary>
        Normal,
        RAM
    }

    /// <summary>
    /// Synchronization mode
    /// </summary>
    public enum Sync
    {
        Auto,
        IntSweep,
        /// <summary>
        /// The segment runs without waiting for a sync.
        /// </summary>
        None,
        /// <summary>
        /// The segment syncs on the reset of the FracN dither.
        /// </summary>
        Dither
    }

    /// <summary>
    /// Sweep segment type
    /// </summary>
    public enum SegmentType
    {
        DataAcq,
        Transition,
        Retrace,
        Test,
        SetupDual,
        DataOutput,
        /// <summary>
        /// Names the LO families give the data-taking segment; all are DataAcq.
        /// </summary>
        Acquisition = DataAcq,
        DataAcquisition = DataAcq,
        Normal = DataAcq,
        Data = DataAcq,
        Timer = DataAcq
    }

    /// <summary>
    /// Implicit values 0 to 5. sGenUNKNOWN is last, so the known methods are those below it.
    /// </summary>
    public enum SacqGenTYPE
	 {
      sGenMEAS,    // scalar method
      sGenCAL,    // vector subtract method
      sGenSA,   // spectrum analyzer-based method
      sGenPISA,    // PISA digital IF measurement method (no calibration)
      sGenFreqCount,   // frequency counter method
      sGenUNKNOWN
	 };

   /// <summary>
   /// Update file type selection
   /// </summary>
	public enum UpdateDevice
	{
	   /// <summary>
	   /// Implicit values. XilinxPROM is 0 and therefore the default.
	   /// </summary>
	   XilinxPROM,     // Select to update Configuration PROM
		PSoC3Flash        // Select to update ESA PSoC3 internal Flash   
	}

    /// <summary>
    /// A default struct has active false and both hints 0.
    /// </summary>
    public struct TimeCorrParms
    {
       public bool active;        // allows enable/disable of algorithms by pointer w/o destroying user constructor values
       /// <summary>
       /// tailHint is a portion of this length, so it is expected not to exceed fftLenHint.
       /// </summary>
       public int fftLenHint;     // desired length of auto-correlation
       public int tailHint;       // portion of above to use in time delay estimation
    };

}//HADS namespace
