using System;
using System.Collections;
using System.Xml.Serialization;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.ExternalMixing;
using System.Collections.Generic;

namespace HADS
{
	public abstract class Synthesizer : SweptLogicalMeasHW
	{
		#region Constants

		// 02/01/2007 ExtMixReq: 35412
		// Note: The value of CalFileBandA** and CalFileBandB** Indx are dependent
		//      on the order of the crossover freq cal file entries.Do not change
		//      the order of the crossover freq cal file entries. Any change in the crossover freq cal
		//      file ordering will have to change all the following indx.
		private static class SynthConsts
		{
			/// <summary>
			/// Full band, band A and band B use the same index (0, 1, 2) for start in mixFreqBand
			/// and stop in BandInfo.
			/// </summary>
			public const int MaxExtMixLOBands = 8;	// This is used to size the mixerSetup arrays
			public const int CalFileBandAStartIndx = 4;	// Product cal file indices for Band A start freq
			public const int CalFileBandAStopIndx = 5;	// Product cal file indices for Band A stop freq
			public const int CalFileBandBStartIndx = 6;	// Product cal file indices for Band B start freq
			public const int CalFileBandBStopIndx = 7;	// Product cal file indices for Band B stop freq
			public const int FullBandStartIndx = 0;	// mixFreqBand index for full band start freq
			public const int FullBandStopIndx = 0;	// BandInfo name for full band stop freq
			public const int BandAStartIndx = 1;	// mixFreqBand index for band A start freq
			public const int BandAStopIndx = 1;	// BandInfo name for band A stop freq
			public const int BandBStartIndx = 2;	// mixFreqBand index for band B start freq
			public const int BandBStopIndx = 2;	// BandInfo name for band B stop freq
		}
		#endregion

		/// <summary>
		/// Contains information required for sweeping the synthesizer.
		/// This class is used to adapt to different internal table formats.
		/// </summary>
		protected class InternalTable : IComparable
		{
			/// <summary>
			/// Orders entries by Index so that a sorted list follows the table order. Any other
			/// type throws, and a null argument also fails because GetType is called on it.
			/// </summary>
			public int CompareTo(object obj)
			{
				if (obj.GetType() != typeof(InternalTable)) throw new ArgumentException("object is not a InternalTable");
				InternalTable ind = obj as InternalTable;
				return Index.CompareTo(ind.Index);
			}

			public int Index;
			public int LOHarmonic;
			public int VCOHarmonic;
			public int LOBand;
			public int RFBand;
			public int VCOBand;
			public double MaxSweepRateSLN;	// A-3 only, data acq bandwidth < 120 MHz and/or SLOW
			public double MaxSweepRateSLW;	// A-3 only, data acq bandwidth >= 120 MHz and/or FAST
		}

		#region ExtMixBandInfo
		// This class stores information on tables of YTO LO bands.		
		// The original YTO LO bands are spread out over harmonically 
		// mixed bands.  For instance, the original YTO is band 0.
		// The same YTO is allowed to operate inside of bands 19 and 20,
		// at a reduced power level.  This class is used to setup the
		// LO bands for external mixing.
		protected class ExtMixBandInfo:IComparable
		{
			public double IFreqInfo;

			public Guid BandTableID = Guid.Empty;
			// mixFreqBand
			public Hashtable FreqBandInfo;

			// InternalTables
			public Hashtable IntTableInfo;

			// For permitting crossover mode in external mixer setup since
			// earlier mixer bands can be crossed over with 2X mode in later
			// mixer bandwidths. An InternalTable entry may reference either
			// band table.
			//
			// mixFreqBand
			public Hashtable XModeFreqBandInfo;

			// InternalTables
			public Hashtable XModeIntTableInfo;

			/// <summary>
			/// Sort order: entries without crossover tables come first, then entries missing a main
			/// table, then entries ordered by IF frequency with the GUID as a tie-breaker.
			/// </summary>
			public int CompareTo(object obj)
			{
				if (obj.GetType() != typeof(ExtMixBandInfo)) throw new ArgumentException("object is not a ExtMixBandInfo");

				ExtMixBandInfo bp = obj as ExtMixBandInfo;
				if ((XModeFreqBandInfo == null && bp.XModeFreqBandInfo != null) || (XModeIntTableInfo == null && bp.XModeIntTableInfo != null)) return -1;
				if ((bp.XModeFreqBandInfo == null && XModeFreqBandInfo != null) || (bp.XModeIntTableInfo == null && XModeIntTableInfo != null)) return 1;
				if (FreqBandInfo == null || IntTableInfo == null) return -1;
				if (bp.FreqBandInfo == null || bp.IntTableInfo == null) return 1;
				if (IFreqInfo == bp.IFreqInfo) return BandTableID.CompareTo(bp.BandTableID);
				return IFreqInfo.CompareTo(bp.IFreqInfo);
			}
		}
		#endregion

		#region ExternalMixingSynthVars
		// This class stores information required
		// to setup the mixer and analyzer for
		// external wideband pump signals
		// to carry our specified sweep
		protected class DerivedMixerSetup : MixerSetup
		{
			public DerivedMixerSetup(MixerSetup setup) : base(setup)
			{
			}

			public override int NumBands
			{
				get { return base.NumBands; }
				set { m_NumBands = value; }
			}

			public override MixerSelection MixerID
			{
				get { return base.MixerID; }
				set { m_MixerID = value; }
			}

			public override int[] Harmonic
			{
				get { return base.Harmonic; }
				set { m_Harmonic = value; }
			}

			public int[] HarmonicShadow
			{
				get { return m_HarmonicShadow; }
				set { m_HarmonicShadow = value; }
			}

			public bool[] LODoublerShadow
			{
				get { return m_LODoublerShadow; }
				set { m_LODoublerShadow = value; }
			}

			public override double[] MinFreq
			{
				get { return m_MinFreq; }
				set { m_MinFreq = value; }
			}

			public override double[] MaxFreq
			{
				get { return m_MaxFreq; }
				set { m_MaxFreq = value; }
			}

			public double[] CutoffMinFreq
			{
				get { return m_CutoffMinFreq; }
				set { m_CutoffMinFreq = value; }
			}

			public double[] CutoffMaxFreq
			{
				get { return m_CutoffMaxFreq; }
				set { m_CutoffMaxFreq = value; }
			}

			public double[] LpfMinLoFreq
			{
				get { return m_LpfMinLoFreq; }
				set { m_LpfMinLoFreq = value; }
			}

			public double[] LpfMaxLoFreq
			{
				get { return m_LpfMaxLoFreq; }
				set { m_LpfMaxLoFreq = value; }
			}

			public override double ClipMinFreq
			{
				get	{ return base.ClipMinFreq; }
				set	{ m_ClipMinFreq = value; }
			}

			public override double ClipMaxFreq
			{
				get	{ return base.ClipMaxFreq; }
				set	{ m_ClipMaxFreq = value; }
			}

			public override Guid LOBandID
			{
				get { return base.LOBandID; }
				set { m_LOBandID = value; }
			}

			public override Guid LOBandSigID
			{
				get { return base.LOBandSigID; }
				set { m_LOBandSigID = value; }
			}

			public void SaveSetupArrays()
			{
				for (int indx = 0; indx < MaxBands; ++indx)
				{
					m_HarmonicShadow[indx] = m_Harmonic[indx];
					m_LODoublerShadow[indx] = m_LODoubler[indx];
				}
			}
		}
		#endregion

		#region Protected Members
		protected Hashtable m_bandBreakHt;
        protected Hashtable m_internalTgAttenuatorBreakHt;
		protected Hashtable m_InternalHt;
		protected System.Collections.ArrayList m_InternalArr;
        protected Agilent.Physics.GateMethod m_GateMethod;
        protected Agilent.Physics.GateType m_GateType;
        protected bool m_TGState;						// HW Gate Method, on or off
        protected bool m_InternalTGState;				// SW Gate method, on or off
        protected bool m_ListSweepState;				// Indicates measurements using LOSegList and LOFreqList.
        protected bool m_newInternalTable;
		protected double m_CurrentIFreq;
		protected double m_UserIFBW;					// Fix for SR 4673 - IF flatness in 2nd IF path
		protected LODataAcqSegment[] m_LOSegments;
		protected bool m_SweepAccuracyMode;
        protected Agilent.Physics.AbortHandler m_currentAbortHandler;
		protected StatusReporter m_StatusReporter; // used to convey unlock information
        protected T2ClockDistribution m_Master10MHzClock;
        protected string[] m_Capabilities;
		protected ExtMixBandInfo m_ExtMixBandInfo;

        // capability construct is L_BC24_W;x,x,x;8,8,HIGH|MED
		// label sweepmode (or bandwidth) loBW,scanBW,DACRes
		public const double NarrowBandIFreq = 322.5e6;
		public const double FortyMHzIFBWIFFreq = 250.0e6;
		public const double WideBandIFreq = 300e6;			 // narrow band = 322.5e6, wide band = 300e6
		public const double UltraWideBandIFreq = 750e6;
		public const double DualUltraWideBandIFreq = 877.1484375e6;
		public const double SecondLOFreq = 4800e6;			 // this is used to calculate LO center frequency

		// these values are used to setup the lookup table below
		public const double SweptMinYTOLOFreq = 3750e6;	// Minimum sweeping LO frequency, also for externally mixed band table

		// THIS ONE CHANGED FOR A4
		public const double SweptMaxYTOLOFreq = 8722.5e6;	// Maximum sweeping LO frequency, for A-4

		// 02/01/2007 ExtMixReq: 35412
		// Note: For CalFileBandA**Indx, the order of the crossover freq products of the 
		//       cal file must be maintained. Any change will invalid the value of 
		//       the indices.
		// Default start frequency of the LO crossover bands
		protected static double[] sm_WaimeaDoublerMinYTOLOFreq = { 3.90e9, 3.90e9, 5.125e9};
		// Default end frequency of the LO crossover bands 284,285,286
		protected static double[] sm_WaimeaDoublerMaxYTOLOFreq = { 7.05e9, 5.175e9, 7.05e9 };

		// Indicates instrument has PRE+AMPLIFIER option
		protected static bool sm_Waimea2FrontEnd = false;

		private bool m_LONullingSupported;
		private bool m_SuppressUnlockReporting;
		private bool m_ExternalMixingSupported;
		#endregion

		#region DataBoundMembers
		private bool m_SpecifyLOFreqs;
		private bool m_ReverseMixingMode;
		private bool m_SpecifyPSFreqs;
		private bool m_RFPreselStepMode;
		private double m_RFPreselDwellTime;
		#endregion

		#region Domain Members
		private Agilent.Physics.SignalInput m_SignalInput;
		private Agilent.SAPhysics.ExternalMixing.MixerSetup m_MixerSetup;
		#endregion

		#region abstract members
		public abstract void PreviewFullSweep(System.Collections.ArrayList segments);

		public abstract int MapLOBandToHarmonicBand(int bandBreakIndex);

		protected abstract void BindDataTables();

		protected abstract int FirstIndexForRFBand(int rfBand);

		protected abstract int LastIndexForRFBand(int rfBand);

		protected abstract Hashtable BandBreaksHt(double IFFreq);

		public abstract void Tune(double centerFrequency, Agilent.Physics.LOMode loMode);
		#endregion

        #region constructor
        public Synthesizer()
            : base()
        {
            m_CurrentIFreq = NarrowBandIFreq;	// sets the IF frequency
            m_UserIFBW = 0;

            // We are always building a hashtable for the internal table. 
            // This is treated as a private member and only the accessors 
            // should be used for any retrieval or setting values.
            m_InternalHt = null;
            m_InternalArr = null;
            m_newInternalTable = false;
            m_StatusReporter = null;

            m_SpecifyLOFreqs = true;
            m_currentAbortHandler = null;
            m_Master10MHzClock = null;

            m_ListSweepState = false;	// All measurements use preview sweep process.
            // Three entries, matching CapabilityVal.CapabilityLength.
            m_Capabilities = new string[] { "", "", "" };
        }
        #endregion

        /// <summary>
        /// The first synthesizer bound connects the cal files that all synthesizers share: the
        /// names of the external-mixer tables and the LO doubler crossover bands. Only that one
        /// disconnects them again in Shutdown.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            if (null == sm_DataTableEventsConnecter)
            {
                sm_DataTableEventsConnecter = this;
                sm_MixerTableNames = new Hashtable();

                StringValueCalFile names = Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("MixerTableNames") as StringValueCalFile;
                if (null != names)
                    names.ItemChanged += sm_MixerTableNameHandler = new StringValueCalFile.ItemChangedEventHandler(MixerTableNameChanged);
                BasicCalFile bandWidth = Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("ExtMix2XBandWidth") as BasicCalFile;
                if (null != bandWidth)
                    bandWidth.ItemChanged += sm_ExtMix2XBandWidthHandler = new BasicCalFile.ItemChangedEventHandler(ExtMix2XBandWidthRowChanged);
            }
        }

        public override void Shutdown()
        {
            if (this == sm_DataTableEventsConnecter)
            {
                StringValueCalFile names = Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("MixerTableNames") as StringValueCalFile;
                if (null != names && null != sm_MixerTableNameHandler)
                    names.ItemChanged -= sm_MixerTableNameHandler;
                BasicCalFile bandWidth = Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("ExtMix2XBandWidth") as BasicCalFile;
                if (null != bandWidth && null != sm_ExtMix2XBandWidthHandler)
                    bandWidth.ItemChanged -= sm_ExtMix2XBandWidthHandler;
                sm_MixerTableNameHandler = null;
                sm_ExtMix2XBandWidthHandler = null;
                sm_DataTableEventsConnecter = null;
            }
            base.Shutdown();
        }

		public bool LONullingSupported
		{ get  { return m_LONullingSupported; } }

		public bool ExternalMixingSupported
		{ get  { return m_ExternalMixingSupported; } }

		public bool ReverseMixingMode
		{ get { return m_ReverseMixingMode; } }

		public LODataAcqSegment [] LOSegments
		{ get  { return m_LOSegments; } set  { m_LOSegments = value; } }

		public Agilent.Physics.GateMethod GateMethod
		{ get { return m_GateMethod; } set { m_GateMethod = value; } }

		public Agilent.Physics.GateType GateType
		{ get { return m_GateType; } set { m_GateType = value; } }

		public bool TGState
		{ get { return m_TGState; } set { m_TGState = value; } }

		public bool InternalTGState
		{ get { return m_InternalTGState; } set { m_InternalTGState = value; } }

        /// <summary>
        /// Called from the Application to indicate list mode spectrum measurements will occur with the help of
        /// LO Segments and LO Freq Lists from the analyzer.
        /// This property invokes LO Seg and LO Freq List measurement and capability inquirey functions using the analyzer's LO Segment
        /// and LO Freq List monitor and command functions.  The LO Segment definitions and LO Freqs defined by the Application's
        /// measurements are used as the data acquisition segments for achieving the desired performance.</summary>
        public bool ListSweepState
        {
            get
            {
                return m_ListSweepState;
            }
            set
            {
                m_ListSweepState = value;
            }
        }

        /// <summary>
        /// Returns container of capabilty strings; only reflects YTO capability.
        /// Capability strings take the form LO_Band;Sweep_End_freq;no_of_bands;YTO/ADC/STEP'
        /// LO_Band reflects array index of the LO_BC hashtbl
        /// Agilent.Physics.SweepModeReg is passed as non-member reference
        /// begSwEndFreq is passed as member array
        ///     To be consistent, begSwEndFreq[0] = 2nd-IF (21.4MHz) and
        ///                       begSwEndFreq[N] = begSwEndFreq[N-1] + BWspan
        ///  Access to pointer elements:
        ///				swpMode[i]		:  0 = LO band index,
        ///								   1 = Sweep mode,
        ///							       2 = YTO | ADC | Step, update|measurement|settling respectively
        ///  Access to beginning and end of sweep:
		///				begSwEndFreq[i]	: counter of sweeping breaks
		///									  begSwEndFreq[i]-begSwEndFreq[i-1] gives order of sweep span
		///                          : N is a number less than 20 and represents the number of sweep segments/sweep breaks.
		///                          : It is also used to denote the index of the last sweep segment.
		///				
		///                   Note:  Change in signature of Get_Sweep_Limits to include InstIFBW + IF_Freq.
		///				Combinations of IF's and ranges
		///					A: IF (2nd)		Analyzer Range:    2nd  LO_Freq Conv.Ranges, overall sweep range (3rd)
		///					1:	21.4MHz			3Hz - 21.4MHz:             3Hz - 21.4MHz, 2.5GHz  - 6.5GHz(Earlier LO bands) 
		///					2:	21.4MHz return  160 Hz - 21.4 MHz:      160 Hz - 21.4 MHz, 2.5GHz  - 6.5GHz
		///					4:	21.4MHz 				1 MHz  - 21.4 MHz:      	  1 MHz - 21.4MHz, 2.5GHz  - 6.5 GHz
		///					6:	21.4MHz return	   10 kHz  - 21.4 MHz:          10 kHz -21.4MHz, 2.5GHz  - 6.5GHz. 
		///					7: 	21.4MHz return    100 kHz  - 21.4 MHz:         100 kHz -21.4MHz, 2.5GHz  - 6.5GHz.
		///					
		///					C:	03MHz			  10 MHz - 2.96 GHz:		   10 MHz - 2.96 GHz, 2.8625GHz - 6.8625GHz
		///					
		///					B:	75MHz			   7.5GHz - 17.5 GHz:	 	   7.5 GHz - 17.5 GHz, 5.4  GHz - 14.4 GHz	
		///					D:	75MHz Doubler __	5.3 GHz - 7.3 GHz		   		   		b/w 6.9 and 7.3 GHz,5.40 GHz - 7.20 GHz,		
		/// </summary>
		public string[] LOCapabilityContainer
		{ get { return m_Capabilities; } }

		public bool SpecifyLOFreqs
		{
			get { return m_SpecifyLOFreqs; }
			set
			{
				// Rebinding and the new-table flag happen only on an actual change, to avoid
				// rebuilding tables on repeated writes.
				if (m_SpecifyLOFreqs != value)
				{
					m_SpecifyLOFreqs = value;

					// Bind Data
					BindDataTables();

					// Create new internal table.
					m_newInternalTable = true;
				}
			}
		}

		public bool SpecifyPSFreqs
		{
			get { return m_SpecifyPSFreqs; }
			set
			{
				if (m_SpecifyPSFreqs != value)
				{
					m_SpecifyPSFreqs = value;

					// Bind Data
					BindDataTables();

					// Create new internal table.
					m_newInternalTable = true;
				}
			}
		}

		public bool RFPreselStepMode
		{
			get { return m_RFPreselStepMode; }
			set { m_RFPreselStepMode = value; }
		}

		public double RFPreselDwellTime
		{
			get { return m_RFPreselDwellTime; }
			set { m_RFPreselDwellTime = value; }
		}

		// This was provided since FRC when something is
		// required.  There should, in truth, be an IFFrequency
		// and Specify Preselector field in MeasInfo.
		public bool PSFreqsInEffect
		{ get { return SpecifyPSFreqs; } }

		public double CurrentIFreq
		{
			get { return m_CurrentIFreq; }
			set
			{
                if (m_CurrentIFreq != value)
                {
                    m_CurrentIFreq = value;
                    // Bind Data
                    BindDataTables();

                    // Create new internal table.
                    m_newInternalTable = true;
                }
            }
        }

        public virtual double UserIFBW
        {
            set
            {
                m_UserIFBW = value;
            }
        }

        public MixerSetup ExternalMixerSetup
        { get { return m_MixerSetup; } }

        public bool SweepAccuracyMode
        {
			get { return m_SweepAccuracyMode; }
			set { m_SweepAccuracyMode = value; }
        }

		// Public property so that PhysicsLogicalHardware
		// can set it when needed
		public Agilent.Physics.AbortHandler CurrentAbortHandler
		{
			set 
			{
				System.Threading.Monitor.Enter(this);
				m_currentAbortHandler = value; 
				System.Threading.Monitor.Exit(this);
			}
		}

		public bool SuppressUnlockReporting
		{
			get { return m_SuppressUnlockReporting; }
			set { m_SuppressUnlockReporting = value; }
		}

		[XmlIgnore]
		public Hashtable BandBreaks
		{
			get { return m_bandBreakHt; }
		}

		[XmlIgnore]
		public Hashtable InternalTGAttenuatorBreaks
		{
			get { return m_internalTgAttenuatorBreakHt; }
		}

		public override int BandLock
		{
			set {
                // With external mixing enabled, the lock is always -1 whatever value is requested.
                if (value >= 0 && !ExternalMixingEnabled) // Negative value not permitted for YTO line
                    base.BandLock = value;
                else
                    base.BandLock = -1;
            }
			get { return base.BandLock; }
		}

		// This one uses this.SignalInput; no arguments can be passed
		public bool ExternalMixingEnabled
		{
            get { return (Agilent.Physics.SignalInput.ExternalMixing == SignalInput && ExternalMixingSupported); }
		}

		public virtual bool HwAccListIqConfigSupported
		{
			get { return false; }
		}

		protected virtual System.Collections.Hashtable ExternalMixingBandTables
		{
			get { return null; }
		}

		protected Agilent.Physics.SignalInput SignalInput
		{ get { return m_SignalInput; } }

		// A-3 sweep optimization (START COUNTER): Some configurations do not try to optimize this setting.
		// A-3 update this region for supporting SSC. Depeding on the channel path, define channel freq and
		// set zero stop counter (for certain channels mainly 1GHz+) and reset the stop counter for the dwell
		// time for other channels.
		protected virtual bool StartCounterNeedsReset
		{
			get 
			{ 
				bool needsReset = false;
				// The counter is reset if any segment is stepped or uses hardware list sweep.
				// LOSegments must be set before this is read.
				for(int i = 0; i < LOSegments.Length; i++)
				{
					LODataAcqSegment curSeg = this.LOSegments[i];
					needsReset |= (curSeg.SweepMode == LOSweepMode.Stepped);
					needsReset |= curSeg.HwAccListSweep;
				}
				return needsReset; 
			}
		}

		#region protectedmethods
		// This method is called in order to return true 
		// if the attached synthesizer supports a dual
		// loop (YIG/YTO or Enhanced YTO) synthesizer.
		public virtual bool DualLoopCapable()
		{ return false; }

		/// <summary>Sets LO lock light red</summary>
		protected void ReportUnlock()
		{ if (!SuppressUnlockReporting && (m_StatusReporter != null) ) m_StatusReporter.SetLOUnlock(); }

		/// <summary>Clears LO lock light red</summary>
		protected void ReportClearUnlock()
		{ if (!SuppressUnlockReporting && (m_StatusReporter != null) ) m_StatusReporter.ClearLOUnlock(); }
		#endregion

		public void SimulatedLOUnlock(bool unlock)
		{
			if (m_StatusReporter != null)
			{
				if (unlock)
					m_StatusReporter.SetLOUnlock();
				else
					m_StatusReporter.ClearLOUnlock();
			}
		}

		#region yto, pre sel, yto preselector, preselector yto methods

        /// <summary>
        /// A DerivedMixerSetup has its band table IDs cleared directly. Any other setup goes
        /// through a NumBands round trip that depends on the MixerSetup NumBands setter. The count
        /// is written back, so the number of bands is unchanged.
        /// </summary>
        private void ClearMixerSetupGuids(MixerSetup setup)
		{
			if (null != setup as DerivedMixerSetup)
			{
				setup.LOBandID = Guid.Empty;
				setup.LOBandSigID = Guid.Empty;
			}
			else if (null != setup)
			{
				int nb = setup.NumBands;
				setup.NumBands = 0;
				setup.NumBands = nb;
			}
		}

		/// <summary> This method will be used to hide
		///	the changing of the internal mixing
		/// tables based on the input IFFrequency.</summary>
		/// <param name="ifFreq"> IFFrequency used with the mixer LO band</param>
		public MixerSetup ConfigureMixerSetup(double ifFreq, MixerSetup mixerSetup)
		{
            Hashtable bandTables = ExternalMixingBandTables;

            if (!ExternalMixingSupported || bandTables == null)
                return mixerSetup;

            LockExternalMixingBandTables();
            try
            {
                if (true == mixerSetup.SetupArraysChanged())
                {
                    ClearMixerSetupGuids(mixerSetup);
                }
                // The forward table (LOBandID) and the reverse table (LOBandSigID) are built as a
                // pair for one IF. If their IFs differ, the pair is stale and both entries are
                // removed. If they match the requested IF, the existing setup is returned as is.
                if (Guid.Empty != mixerSetup.LOBandID && bandTables.ContainsKey(mixerSetup.LOBandID) &&
                    Guid.Empty != mixerSetup.LOBandSigID && bandTables.ContainsKey(mixerSetup.LOBandSigID))
                {
                    ExtMixBandInfo bandInfo = (ExtMixBandInfo)bandTables[mixerSetup.LOBandID];
                    double oldIfFreq = bandInfo.IFreqInfo;
                    bandInfo = (ExtMixBandInfo)bandTables[mixerSetup.LOBandSigID];
                    double newIfFreq = bandInfo.IFreqInfo;
                    if (oldIfFreq != newIfFreq)
                    {
                        bandTables.Remove(mixerSetup.LOBandID);
                        bandTables.Remove(mixerSetup.LOBandSigID);
                    }
                    else if (oldIfFreq == ifFreq)
                    {
                        // This early return must release the lock itself because it skips the
                        // unlock after the try block.
                        UnlockExternalMixingBandTables();
                        return mixerSetup;
                    }
                }
                else if (Guid.Empty != mixerSetup.LOBandID && bandTables.ContainsKey(mixerSetup.LOBandID))
                    bandTables.Remove(mixerSetup.LOBandID);
                else if (Guid.Empty != mixerSetup.LOBandSigID && bandTables.ContainsKey(mixerSetup.LOBandSigID))
                    bandTables.Remove(mixerSetup.LOBandSigID);
                // else bandtables are already cleared
                ClearMixerSetupGuids(mixerSetup);
            }
            catch
            {
                ClearMixerSetupGuids(mixerSetup);
            }
            // Each configuration adds two entries, so more than MaxExtMixLOBands (8) entries
            // discards the whole cache rather than evicting selectively.
            if (bandTables.Count > SynthConsts.MaxExtMixLOBands) bandTables.Clear();
            UnlockExternalMixingBandTables();

			// Create new tables
			DerivedMixerSetup derivedSetup = new DerivedMixerSetup(mixerSetup);
			return SetupExternalMixerLOBands(ifFreq, derivedSetup, bandTables);
        }

		/// <summary>Set state of mixer in use</summary>
		/// <param name="sigInput"> externalMixer or internal preselector, etc</param>
		public void SetMixerParameters(
			Agilent.Physics.SignalInput sigInput,
			MixerSetup mixerSetup, 
			bool reverseMixingMode)
		{
			if (ExternalMixingSupported)
			{
				if (Agilent.Physics.SignalInput.ExternalMixing == sigInput)
				{
                    if (sigInput != m_SignalInput ||
						reverseMixingMode != m_ReverseMixingMode ||
						null == m_MixerSetup || false == m_MixerSetup.Equals(mixerSetup))
					{
						// Check setup -
						if (null == mixerSetup ||
							mixerSetup.MixerID == MixerSelection.Undefined ||
							MixerSelection.USER == mixerSetup.MixerID &&
							(0 >= (mixerSetup.NumBands) ||
							 0 == mixerSetup.Harmonic[0]))
						{
							throw new Exception("Unsupportable MixerSetup Parameter");
                        }
                        // save original settings in case of setup failure
                        Agilent.Physics.SignalInput origSignalInput = m_SignalInput;
                        bool origReverseMixingMode = m_ReverseMixingMode;
						MixerSetup origMixerSetup = m_MixerSetup;

                        try
                        {
							string warn = string.Empty;
							m_SignalInput = sigInput;
							m_ReverseMixingMode = reverseMixingMode;
							m_MixerSetup = mixerSetup;

							// bind the tables using the setup
							BindDataTables();
							if (false == MixerSetupBandsValid(m_MixerSetup, ref warn))
							{
								// invalid mixer setup; restore original settings;
								// re-bind the orignal tables
								m_SignalInput = origSignalInput;
								m_ReverseMixingMode = origReverseMixingMode;
								m_MixerSetup = origMixerSetup;
								BindDataTables();
								throw new Exception(warn);
							}

                            m_newInternalTable = true;
                            // band lock setup should be changed by BindDataTables() so
                            // the call below might be redundant
                            base.BandLock = -1;
                        }
                        catch (Exception e)
                        {
                            // restore original settings
                            m_SignalInput = origSignalInput;
                            m_ReverseMixingMode = origReverseMixingMode;
							m_MixerSetup = origMixerSetup;
                            throw e;
                        }
					}
				}
				else if (Agilent.Physics.SignalInput.ExternalMixing == m_SignalInput)
				{
					m_SignalInput = sigInput;
					// clear mixer setup
					m_MixerSetup = null;
					BindDataTables();
					m_newInternalTable = true;
				}
			}
		}

		// use this method to build the external mixing band tables
		// from the mixer setup and the IF frequency of the band info.
		protected void BuildYTOPLLBandTables(DerivedMixerSetup mixerSetup,
			ExtMixBandInfo bandInfo, bool reverseMixing)
		{
            double MinYTOFreq, MaxYTOFreq, LoFreqLimit, LoFreqReq;
			int LOHarmonic, vcoStart, vcoStop;
			int lastBand = mixerSetup.NumBands - 1;
			int freqBandIndx = 0;
			// Each mixer band yields one table entry. A doubled band on the two-front-end hardware
			// yields two entries (VCO segments 1 and 2), because the do/while loop runs from
			// vcoStart to vcoStop.
			for (int i = 0; i <= lastBand; ++i)
			{
				vcoStart = vcoStop = 0;
				LOHarmonic = mixerSetup.Harmonic[i];
				if (0 == LOHarmonic) throw new Exception("Invalid MixerSetup Harmonic");
				// Reverse mixing only negates the harmonic. The limits below mostly use its
				// absolute value, so the sign matters only in the crossover formulas that multiply
				// by LOHarmonic directly.
				if (true == reverseMixing) LOHarmonic *= -1;
				if (mixerSetup.LODoubler[i])
				{
					LOHarmonic *= 2;
					if (sm_Waimea2FrontEnd)
					{
						vcoStart = 1;
						vcoStop = 2;
					}
				}
				do
				{
					// build internal table for reverse mixing mode
					BandBreakInfo freqBand = new BandBreakInfo();
					InternalTable intTable = new InternalTable();
					intTable.Index = freqBandIndx;
					if (mixerSetup.LODoubler[i])
					{
						if (mixerSetup.LpfMinLoFreq[i] > sm_WaimeaDoublerMinYTOLOFreq[vcoStart])
							MinYTOFreq = mixerSetup.LpfMinLoFreq[i];
						else MinYTOFreq = sm_WaimeaDoublerMinYTOLOFreq[vcoStart];
						// The second doubler segment uses a signed-harmonic limit when the gap
						// between the adjacent crossover VCO ranges, scaled by the harmonic, is
						// within twice the IF.
						if (vcoStart > 0 && vcoStart == vcoStop &&
							Math.Abs((sm_WaimeaDoublerMaxYTOLOFreq[vcoStart - 1] - sm_WaimeaDoublerMinYTOLOFreq[vcoStart]) * LOHarmonic) <= (2 * bandInfo.IFreqInfo))
							LoFreqLimit = Math.Abs(bandInfo.IFreqInfo + (LOHarmonic * MinYTOFreq));
						else LoFreqLimit = bandInfo.IFreqInfo + ((Math.Abs(LOHarmonic) * MinYTOFreq));
						if (mixerSetup.LpfMaxLoFreq[i] > 0 &&
							mixerSetup.LpfMaxLoFreq[i] < sm_WaimeaDoublerMaxYTOLOFreq[vcoStart])
							MaxYTOFreq = mixerSetup.LpfMaxLoFreq[i];
						else MaxYTOFreq = sm_WaimeaDoublerMaxYTOLOFreq[vcoStart];
						// This is the same gap test for the first of two segments, applied to its
						// upper limit.
						if (vcoStart < vcoStop &&
							Math.Abs((sm_WaimeaDoublerMaxYTOLOFreq[vcoStart] - sm_WaimeaDoublerMinYTOLOFreq[vcoStart+1]) * LOHarmonic) <= (2 * bandInfo.IFreqInfo))
							LoFreqReq = Math.Abs(bandInfo.IFreqInfo + (LOHarmonic * MaxYTOFreq));
						else LoFreqReq = Math.Abs(bandInfo.IFreqInfo - ((Math.Abs(LOHarmonic) * MaxYTOFreq)));
						// The RF band number encodes the doubler segment: 23 for a single doubled
						// segment and 24 or 25 for the two split segments.
						switch (vcoStart)
						{
							case 0 : { intTable.RFBand = 23; break; }
							case 1 : { intTable.RFBand = 24; break; }
							case 2 : { intTable.RFBand = 25; break; }
							default : break;
						}
					}
					else
					{
						if (mixerSetup.LpfMinLoFreq[i] > SweptMinYTOLOFreq)
							MinYTOFreq = mixerSetup.LpfMinLoFreq[i];
						else MinYTOFreq = SweptMinYTOLOFreq;
						// Worked example with harmonic 2, IF 322.5 MHz and the YTO limits 3750 to
						// 8722.5 MHz. The start is 322.5e6 + 2 × 3750e6 = 7822.5 MHz and the stop
						// is |322.5e6 − 2 × 8722.5e6| = 17122.5 MHz.
						LoFreqLimit = bandInfo.IFreqInfo + ((Math.Abs(LOHarmonic) * MinYTOFreq));

						// this assumes that the mixer setup is type DSX0x20x only
						// and takes a shortcut; the native hw setup ought to require that
						// the band 3->4 transition always occurs on the X2 middle segment
						// because the X3 band ends below the 21 GHz band breaks, and the
						// X2 segments have no min/max frequency overrides, which are
						// generally not retrievable from the analyzer anyway
						// therefore this hack should be alright
						if ((i == 1) && (mixerSetup.MixerID == Agilent.SAPhysics.ExternalMixing.MixerSelection.USER500) &&
							(mixerSetup.MinFreq[i] > 0) && (LoFreqLimit > mixerSetup.MinFreq[i]))
							LoFreqLimit = mixerSetup.MinFreq[i];

						if (mixerSetup.LpfMaxLoFreq[i] > 0 && mixerSetup.LpfMaxLoFreq[i] < SweptMaxYTOLOFreq)
							MaxYTOFreq = mixerSetup.LpfMaxLoFreq[i];
						else MaxYTOFreq = SweptMaxYTOLOFreq;

						LoFreqReq = Math.Abs(bandInfo.IFreqInfo - ((Math.Abs(LOHarmonic) * MaxYTOFreq)));
						intTable.RFBand = 22;   // Preserved for YTO and DSX bands
					}

					// Override calculated min/max limits if specified
					if (mixerSetup.CutoffMinFreq[i] > LoFreqLimit) LoFreqLimit = mixerSetup.CutoffMinFreq[i];
					if (mixerSetup.CutoffMaxFreq[i] > 0 && mixerSetup.CutoffMaxFreq[i] < LoFreqReq) LoFreqReq = mixerSetup.CutoffMaxFreq[i];

					intTable.LOHarmonic = LOHarmonic;

					// Clipping limits: minimum from the first mixer band,
					// maximum from the last segment of the last mixer band
					if (0 == i)
					{
						// The clip minimum comes only from the first segment of band 0. The clip
						// maximum comes only from the last segment of the last band.
						if (0 == vcoStart || vcoStart < vcoStop)
						{
							// Band A
							mixerSetup.ClipMinFreq = LoFreqLimit;
						}
					}
					if (lastBand == i && vcoStart == vcoStop) mixerSetup.ClipMaxFreq = LoFreqReq;

					// Allow user specified bands to restrict then or YTO bands
					if (0 == mixerSetup.MinFreq[i]) mixerSetup.MinFreq[i] = LoFreqLimit;
					else if (0 != i && 0 != mixerSetup.MinFreq[i] && LoFreqLimit < mixerSetup.MinFreq[i])
						LoFreqLimit = mixerSetup.MinFreq[i];

					// MaxFreq is filled only on the final VCO segment of a band, so that a split
					// band reports its overall stop.
					if (0 == mixerSetup.MaxFreq[i] && vcoStart == vcoStop)
						mixerSetup.MaxFreq[i] = LoFreqReq;
					else if (lastBand > i && 0 != mixerSetup.MaxFreq[i] && LoFreqReq > mixerSetup.MaxFreq[i])
						LoFreqReq = mixerSetup.MaxFreq[i];

					// Fill Mix Info Hashtable and InternalTable Hashtable
					freqBand.Start = LoFreqLimit;
					freqBand.Stop = LoFreqReq;
					freqBand.Priority = freqBandIndx;
					string indx = freqBandIndx.ToString();
					// The keys are consecutive indices as strings across all bands. Add throws on
					// duplicates, so the two band info tables must be empty when this method is
					// called.
					bandInfo.FreqBandInfo.Add(indx, freqBand);
					bandInfo.IntTableInfo.Add(indx, intTable);

					++freqBandIndx;
				} while (++vcoStart <= vcoStop);
			}
		}

		public virtual void InitNewSweep(SweepSegmentInfo sweepSegment)
		{
			if (sweepSegment.Index == 0) ReportClearUnlock(); // clear at beginning of sweep
			PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume, "Synthesizer.SetupSweep");
		}

		public virtual int GetBandBreakIndex(SweepSegmentInfo unnamedParameter1, int breakCount)
		{
			return breakCount;
		}

        public virtual double MaximumSweepRate(SweepSegmentInfo[] segments)
        {
            // Returns Double.MaxValue when there are no segments.
            double maxSweepRate = Double.MaxValue;
            for (int n = 0; n < segments.Length; ++n)
            {
                SweepSegmentInfo segment = segments[n];

                for (int i = 0; i < segment.LOSegments.Count; ++i)
                {
                    LODataAcqSegment loData = (LODataAcqSegment)segment.LOSegments[i];
                    maxSweepRate = Math.Min(loData.MaximumSweepRate, maxSweepRate);
                }
            }
            return maxSweepRate;
        }
        #endregion end of yto, pre sel, yto preselector, preselector yto methods

		#region synthesizer capabilities methods

		public virtual double[] CalculateCapability(Agilent.Physics.LOMode placeholder, 
            Agilent.Physics.PreAmpMode preamp)
		{
			double[] bands;

			System.Collections.ArrayList breakpoints = new System.Collections.ArrayList();

			// Band breaks are keyed "0" to "Count-1". The first start is always added, followed by
			// one stop or crossover point per break, or only the final stop when both band locks
			// are set.
			for (int i = 0; i < m_bandBreakHt.Count; ++i)
			{
				BandBreakInfo curBreak = (BandBreakInfo)m_bandBreakHt[i.ToString()];

				if (i == 0) breakpoints.Add(curBreak.Start);
				if ((-1 != BandLock) && (-1 != LOBandLock))
				{
					if (i == (m_bandBreakHt.Count - 1))
						breakpoints.Add(curBreak.Stop + BandLockAdjustStopHz((int)i));
				}
				else
				{
					int priority = curBreak.Priority;

					// When the user span fits within this break and also reaches into the next
					// one, priority decides whether the transition is at this break's stop or the
					// next break's start.
					if (UserStartCenterFreq >= (curBreak.Start - BandLockAdjustStartHz((int)i)) &&
						UserStopCenterFreq <= (curBreak.Stop + BandLockAdjustStopHz((int)i)))
					{
						if (i < (m_bandBreakHt.Count - 1))
						{
							BandBreakInfo nextBreak = (BandBreakInfo)m_bandBreakHt[(i + 1).ToString()];
							// band crossover is possible
							if (UserStartCenterFreq >= (nextBreak.Start - BandLockAdjustStartHz(i + 1)) &&
								UserStopCenterFreq <= (curBreak.Stop + BandLockAdjustStopHz((int)i)))
							{
								//SR 4669
								if (-1 != BandLock) priority = SetPriority((int)i, priority);
								else if ((Agilent.Physics.PreAmpMode.Amplifier == preamp) &&
										 (0 == (int)GetMixFreqBandRoute(MapLOBandToHarmonicBand(i))) &&
										 (priority != i))
									--priority;
								if (priority == i)
									breakpoints.Add(curBreak.Stop + BandLockAdjustStopHz((int)i));
								else breakpoints.Add(nextBreak.Start - BandLockAdjustStartHz(i + 1));
							}
							else breakpoints.Add(curBreak.Stop + BandLockAdjustStopHz((int)i));
						}
						else breakpoints.Add(curBreak.Stop + BandLockAdjustStopHz((int)i));
					}
					else
					{
						priority = curBreak.Priority;
						//SR 4669
						if (-1 != BandLock) priority = SetPriority((int)i, priority);
						BandBreakInfo nextBreak;
						if (i < (m_bandBreakHt.Count - 1)) nextBreak = (BandBreakInfo)m_bandBreakHt[(i + 1).ToString()];
						else nextBreak = null;
						if (priority == i || i == (m_bandBreakHt.Count - 1))
						{
							if (null != nextBreak &&
								UserStartCenterFreq >= (nextBreak.Start - BandLockAdjustStartHz(i + 1)) &&
								UserStopCenterFreq <= (nextBreak.Stop + BandLockAdjustStopHz(i + 1)))
								breakpoints.Add(nextBreak.Start - BandLockAdjustStartHz(i + 1));
							else
								breakpoints.Add(curBreak.Stop + BandLockAdjustStopHz((int)i));
						}
						else breakpoints.Add(nextBreak.Start - BandLockAdjustStartHz(i + 1));
					}
				}
			}

			bands = (double[])breakpoints.ToArray(typeof(double));
			// FIRST PASS approx DR 14641
			// In case of option H99, we need to extend the Analyzer reach 
			// beyond the stop of the present cal table.
			bands[bands.Length - 1] = bands[bands.Length - 1] + ExtraReachForOption();

			return bands;
		}
		#endregion

		#region static methods

		/// <summary>Static convenience function to get RF Mixing band start frequencies.</summary>
		public static double RFBandStartFreq(int band, double IFFreq)
		{
			double FreqValue = 0;
			if (thisLO != null)
			{
				int firstIndex = thisLO.FirstIndexForRFBand(band);
				if (firstIndex >= 0)
				{
					Hashtable FreqBandTable = thisLO.BandBreaksHt(IFFreq);
					if (FreqBandTable != null)
					{
						BandBreakInfo breakInfo = (BandBreakInfo)FreqBandTable[firstIndex.ToString()];
						FreqValue = breakInfo.Start;
					}
				}
			}
			return FreqValue;
		}

		/// <summary>Static convenience function to get RF Mixing band stop frequencies.</summary>
		public static double RFBandStopFreq(int band, double IFFreq)
		{
			double FreqValue = 0;
			if (thisLO != null)
			{
				int lastIndex = thisLO.LastIndexForRFBand(band);
				if (lastIndex >= 0)
				{
					Hashtable FreqBandTable = thisLO.BandBreaksHt(IFFreq);
					if (FreqBandTable != null)
					{
						// Searches downward from the last index to find the nearest key present,
						// because the table may not contain every index.
						for (int i = lastIndex; i > -1; i--)
						{
							if (FreqBandTable.ContainsKey(i.ToString()))
							{
								BandBreakInfo breakInfo = (BandBreakInfo)FreqBandTable[i.ToString()];
								FreqValue = breakInfo.Stop;
								break;
							}
						}
					}
				}
			}

			return FreqValue;
		}

		#endregion 

		#region Static Methods
		/// <summary>Static convenience function to map MixFreqBandRouteSelect enum to band number.</summary>
		public static int MapBandEnumToBandNumber(MixFreqBandRouteSelectEnum band)
		{
            int bandnum;
            string bandStr = String.Format("{0}", band);

            // To support accessor functions when the band enums have old and new names
            if (0 == String.Compare("RFBand1", bandStr) ||
                0 == String.Compare("RFBand2", bandStr) ||
                0 == String.Compare("RFBand3", bandStr))
                band = MixFreqBandRouteSelectEnum.RFBand0;

			if ((int)band >= (int)MixFreqBandRouteSelectEnum.RFBand0 &&
				(int)band <= (int)MixFreqBandRouteSelectEnum.RFBand23)
				bandnum = (int)band;

			else
				bandnum = -99;

			return bandnum;
		}
		#endregion

		#region protected
		protected static class CapabilityVal
		{
			// SR 07/17/2006 RO 8:
			// Specific Capability Extension to Support I/Q Zero Span
			// data acquisition.
			public const int LabelIndex = 0;
			public const int SweepModeIndex = 1;
			public const int ModesIndex = 2;
			public const int CapabilityLength = 3;
		}

		/// <summary>
		/// dual loop assumes YIG loop.  Note that enhanced YTO is dual
		/// loop, but doesn't need to accept a Preselector.
		/// </summary>
		/// <returns>dual loop yes or no</returns>
		public static bool DualLoop(Agilent.Physics.LOMode mode)
		{
			bool refreq = false;
			if (Agilent.Physics.LOMode.YtoPreselector == mode ||
				Agilent.Physics.LOMode.YigPreselector == mode ||
				Agilent.Physics.LOMode.MixerPreselector == mode ||
				Agilent.Physics.LOMode.EyotoPreselector == mode ||
				Agilent.Physics.LOMode.DualLoopNarrow == mode ||
				Agilent.Physics.LOMode.DualLoopWide == mode) refreq = true;
			return refreq;
		}

		/// <summary>
		/// Rules for each band: Min &lt; Max; each band starts no higher than the previous band's
		/// max (contiguous); and both Min and Max strictly increase. For example, bands 1–5 and 4–8
		/// pass, while 1–5 and 6–8 fail as not contiguous. Only the first failure is reported in
		/// warn.
		/// </summary>
		public bool MixerSetupBandsValid(MixerSetup setup, ref string warn)
		{
			bool good = true;
			if (0 >= (setup.NumBands))
			{
				good = false;
				warn = "Invalid Min & Max Frequencies";
			}
			else
			{
				for (int i = 0; i < setup.NumBands; ++i)
				{
					if (setup.MinFreq[i] >= setup.MaxFreq[i])
					{
						good = false;
						warn = "Min Frequency >= Max Frequency";
						break;
					}
					if (0 < i)
					{
						if (setup.MinFreq[i] > setup.MaxFreq[i - 1])
						{
							good = false;
							warn = "Frequency Bands Not Contiguous";
							break;
						}
						if (setup.MinFreq[i] <= setup.MinFreq[i - 1])
						{
							good = false;
							if (setup.MaxFreq[i] <= setup.MaxFreq[i - 1])
							{
								warn = "Invalid Min & Max Frequencies";
								break;
							}
							else
							{
								warn = "Invalid Min Frequency";
								break;
							}
						}
						if (setup.MaxFreq[i] <= setup.MaxFreq[i - 1])
						{
							good = false;
							if (setup.MinFreq[i] <= setup.MinFreq[i - 1])
							{
								warn = "Invalid Min & Max Frequencies";
								break;
							}
							else
							{
								warn = "Invalid Max Frequency";
								break;
							}
						}
					}
				}
			}
			return good;
		}

        #region swept limits
        /// <summary>
        /// Fetches the start and stop frequency values as it correlates to a band break and LO band,
        /// if there is none, it will return the 0 LO band's frequencies.
        /// </summary>
        /// <param name="loBand">
        /// Specified LO band to get break frequencies.
        /// </param>
        /// <param name="lowerFreq">
        /// Frequency boundary at the first RF band; only one RF band
        /// is represented here.
        /// </param>
        /// <param name="upperFreq">
        /// Frequency boundary at the last RF band; only one RF band
        /// is represented here.
        /// </param>
        public void GetSweptFrequencyExtremesForRfBand(int loBand, out double lowerFreq, out double upperFreq)
        {
            lowerFreq = Synthesizer.RFBandStartFreq(MapLOBandToHarmonicBand(loBand), Synthesizer.NarrowBandIFreq);
            upperFreq = Synthesizer.RFBandStopFreq(MapLOBandToHarmonicBand(loBand), Synthesizer.NarrowBandIFreq);

            // BandLock is set temporarily because the adjust methods may depend on the current
            // lock. The previous value is restored through the same setter, which forces -1 when
            // external mixing is enabled.
            int previousBandLock = BandLock;
            BandLock = MapLOBandToHarmonicBand(loBand);
            lowerFreq -= BandLockAdjustStartHz(loBand);
            upperFreq += BandLockAdjustStopHz(loBand);
            BandLock = previousBandLock;
        }
        #endregion

        // this stuff really doesn't seem to have anything to do with
        // a LogicalHardware interface, for A3 it could just have been some
        // global methods or properties
        public virtual void PostPreviewFullSweep(SweepSegmentInfo[] segments)
        {
            throw new Exception("Synthesizer::PostPreviewFullSweep()");
        }

        public virtual void InitializeFullSweep(SweepSegmentInfo [] segments)
        {
            throw new Exception("Synthesizer::InitializeFullSweep()");
        }

        public virtual void DisableSSM()
        {
            throw new Exception("Synthesizer::DisableSSM()");
        }

        public virtual void EnableSSM()
        {
            throw new Exception("Synthesizer::EnableSSM()");
        }

        public virtual void ResetStartCounter()
        {
            throw new Exception("Synthesizer::ResetStartCounter()");
        }

        public virtual void SoftwareGateControlBackupStep()
        {
            throw new Exception("Synthesizer::SoftwareGateControlBackupStep()");
        }

        public virtual int GetBandBreakByCenterFreqForInternalTG(double centerFrequency)
        {
            return 0;
        }

        public virtual bool ReCalcTransitionSegmentsAfterAifFlatnessAlignment()
        {
            return false;
        }
        #endregion

		#region private

		/// <summary>
		/// Update the hash tables when an entry is changed in cal file data.
		/// The cal file entries consist of start and stop frequency and priority value for each band.
		/// The band index starts at 0 for the first band cal file entry.
		/// This and ShiftBeginFreq/ShiftEndFreq/SetPriority must be called for each mode setting
		/// as part of SetLOBand()/SetMaxBand() since the calculated band break table index is saved.
		///
		/// This function wrapup base cal file index calculation and common code from derived class
		/// BandBreaksRowChanged. 
		/// </summary>
		/// <param name="ht"> : Band break hash table of the down converter band break entry.</param>
		/// <param name="e"> : Cal file event args containing data index and changed value </param>
		protected void 
		BandBreaksRowChanged(Hashtable ht, CalFileChangedEventArgs e, string tableName, bool LoFreqsInUse, int deleteBreak)
		{
			int dataIndx = e.Index;
			double rowVal = e.Value;

			// only called once every band (in addition to LO BC introduction)
			int index = dataIndx / 3;  // 3sets/dataAcqBand [raw data num per band = 3, num of bands = 10]

			// Rows for breaks that the installed options reject are ignored. Tables whose names
			// contain "WithPS" are checked by the preselector rule instead, and that check applies
			// even when LO frequencies are in use.
			if ((!LoFreqsInUse && !CheckBandBreaksAgainstOptions(index, tableName) && !tableName.Contains("WithPS")) ||
				(tableName.Contains("WithPS") && !CheckPSBandBreaksAgainstOptions(index)))
				return;

			int findx = dataIndx % 3;     // starttime (indx 0), stoptime (1), priority (2)
            // When a break is deleted, every later band moves down one key and its priority is
            // lowered by one so that it still names the same band.
            int adjust = ((0 <= deleteBreak) && (index > deleteBreak)) ? 1 : 0;
            // Example with deleteBreak = 2: rows for band 3 are written to key "2". The deleted
            // band's own stop row is dropped, while band 3's start and priority rows are dropped.
            // Key "2" therefore keeps the deleted band's start and priority and takes band 3's
            // stop, merging the two bands.
            if (0 <= deleteBreak)
            {
                if (index > deleteBreak)
                {
                    --index;
                    if ((deleteBreak == index))
                    {
                        if (0 == findx || 2 == findx)
                            return;
                    }
                }
                else if (deleteBreak == index)
                {
                    if (1 == findx)
                        return;
                }
            }
            string key = index.ToString();
            BandBreakInfo thisBreak;
            // Rows can arrive in any order, so the first row seen for a band creates its entry and
            // the other fields are filled in later.
            if (ht.ContainsKey(key))
            {
                thisBreak = (BandBreakInfo)ht[key];
            }
            else
            {
                thisBreak = new BandBreakInfo();
                ht.Add(key, thisBreak);
            }

            switch (findx)
			{
				case 0:
					thisBreak.Start = rowVal;
					break;
				case 1:
					thisBreak.Stop = rowVal;
					break;
                case 2:
                    thisBreak.Priority = (int)rowVal - adjust;
					break;
                default:
					break;
			}
        }

		/// <summary>
		/// Update the internal hash table.
		/// The function builds a sorted list from the hash table retrieved from the instance of the interface.
		/// This table (m_InternalArr) is accessed by the external mixer to update the overlapping segment for
		/// 3.0-4.0 GHz LO band and by the sweep.
		/// </summary>
		protected void UpdateInternalFactors(ref System.Collections.ArrayList intArrPtr)
		{
			// The array is rebuilt from the hashtable values and then sorted by
			// InternalTable.Index. Rebuilding also clears the pending new-table flag, so this must
			// run after every rebind.
			if (m_InternalHt != null)
			{
				if (intArrPtr == null)
				{
					intArrPtr = new System.Collections.ArrayList(m_InternalHt.Values);
				}
				else
				{
					intArrPtr.Clear();
					intArrPtr.AddRange(m_InternalHt.Values);
				}
				intArrPtr.Sort();
				m_newInternalTable = false;
			}
			else throw new Exception("Synthesizer::UpdateInternalFactors(); invalid pointer");
		}

		/// <summary>Check if a measurment has been aborted</summary>
		/// <returns>true if measurement has been aborted (pending abort)</returns>
		protected bool AbortPending()
		{
			bool abortPending = false;
			// This lock is the same one taken by the CurrentAbortHandler setter, so the handler
			// cannot be replaced during the check. An exception from the handler is reported as no
			// abort.
			System.Threading.Monitor.Enter(this);
			if(m_currentAbortHandler != null)
			{
				try
				{
					abortPending = m_currentAbortHandler.abortRequested();
				}
				catch
				{
					abortPending = false;
				}
			}
			System.Threading.Monitor.Exit(this);
			return abortPending;
		}

		#region methods simulating external mixing (for now)
		/// <summary> This method will be used to hide
		///	the changing of the internal mixing
		/// tables based on the input IFFrequency
		/// (and DataAcq value to ensure that correct
		/// external mixer tables are accessed -
		/// these are called "Extra factors.")</summary>
		/// <param name="ifFreq"> IFFrequency used with the mixer LO band</param>
		/// <param name="mixerSetup">a structure containing parameters defining the mixing setup</param>
		/// <returns>band table info for the mixer setup</returns>
		protected ExtMixBandInfo RetrieveMixerBandTable(
			MixerSetup mixerSetup,
            double ifFreq, bool reverseMixing)
		{
			ExtMixBandInfo bandInfo = null;

            if (ExternalMixingSupported)
            {
                if (mixerSetup.SetupArraysChanged())
                    ClearMixerSetupGuids(mixerSetup);
                Hashtable bandTables = ExternalMixingBandTables;

                if (null != bandTables)
                {
                    LockExternalMixingBandTables();
                    if (true == reverseMixing)
                    {
                        if (Guid.Empty != mixerSetup.LOBandSigID &&
                            bandTables.ContainsKey(mixerSetup.LOBandSigID))
                            bandInfo = (ExtMixBandInfo)bandTables[mixerSetup.LOBandSigID];
                    }
                    else
                    {
                        if (Guid.Empty != mixerSetup.LOBandID &&
                            bandTables.ContainsKey(mixerSetup.LOBandID))
                            bandInfo = (ExtMixBandInfo)bandTables[mixerSetup.LOBandID];
                    }
                    UnlockExternalMixingBandTables();
                }

                // A cached table is reused only when its IF matches. A rebuilt table is returned
                // without being stored. Build failures yield null.
                if (null == bandInfo || ifFreq != bandInfo.IFreqInfo)
                {
                    // Create new tables
                    try
                    {
                        bandInfo = BuildExternalMixerBandTable(
                            new DerivedMixerSetup(mixerSetup), ifFreq, reverseMixing);
                    }
                    catch
                    {
                        // Just doesn't know about external mixing;
                        // perhaps it doesn't need to
                        bandInfo = null;
                    }
                }
            }

			return bandInfo;
		}

		// Populate DerivedMixerSetup object given the its constructor's
		// MixerID value, which will not be Undefined or USER
		protected void GetDefaultedMixerSetup(DerivedMixerSetup mixerSetup)
		{
			if (mixerSetup.MixerID != Agilent.SAPhysics.ExternalMixing.MixerSelection.Undefined &&
				mixerSetup.MixerID != Agilent.SAPhysics.ExternalMixing.MixerSelection.USER)
			{
				// Setup to match one of the named mixers
				int ix = (int)mixerSetup.MixerID;
                if (sm_MixerTableNames != null && sm_MixerTableNames.ContainsKey(ix))
                {
                    string MixerSetupSegFileName = (string)sm_MixerTableNames[ix];
                    // A named mixer whose table is missing or unreadable falls back to USER and is
                    // then checked under the USER rules.
                    if (null == MixerSetupSegFileName || !SetupMixerFromTable(MixerSetupSegFileName, mixerSetup))
                    {
                        // Can't find it.
                        mixerSetup.MixerID = Agilent.SAPhysics.ExternalMixing.MixerSelection.USER;
                    }
                }
                else
                {
                    mixerSetup.MixerID = Agilent.SAPhysics.ExternalMixing.MixerSelection.USER;
                }
			}

			if (Agilent.SAPhysics.ExternalMixing.MixerSelection.USER == mixerSetup.MixerID)
			{
				if (0 >= mixerSetup.NumBands || 0 == mixerSetup.Harmonic[0])
				{
					mixerSetup.MixerID = Agilent.SAPhysics.ExternalMixing.MixerSelection.Undefined;
				}
				else
				{
					// Normalize the number of bands (not harmonic-dependent)
					for (int i = 0; i < mixerSetup.NumBands; ++i)
					{
						// Detect end of harmonics
						if (0 == mixerSetup.Harmonic[i])
						{
							mixerSetup.NumBands = i;
							break;
						}
					}
					// User setups discard every frequency override so that the build derives all
					// limits itself.
					for ( int i = 0; i < mixerSetup.MaxBands; ++i )
					{
						mixerSetup.MinFreq[i] = 0.0;
						mixerSetup.MaxFreq[i] = 0.0;
						mixerSetup.CutoffMinFreq[i] = 0.0;
						mixerSetup.CutoffMaxFreq[i] = 0.0;
						mixerSetup.LpfMinLoFreq[i] = 0.0;
						mixerSetup.LpfMaxLoFreq[i] = 0.0;
					}
					mixerSetup.LOBandID = Guid.Empty;
					mixerSetup.LOBandSigID = Guid.Empty;
				}
			}

			if (mixerSetup.MixerID == Agilent.SAPhysics.ExternalMixing.MixerSelection.Undefined)
			{
				mixerSetup.Clear();
				throw new Exception("Unsupportable MixerSetup MixerID");
			}
		}

		// index is the number of break point
		// priority is the nominal priority of the transition
		protected virtual bool CheckBandBreaksAgainstOptions(int index, string tableName)
		{ return true; }

		protected virtual bool CheckPSBandBreaksAgainstOptions(int index)
		{ return true; }

		protected virtual int SetPriority(int index, int priority)
		{ return priority; }

		protected virtual double BandLockAdjustStopHz(int index)
		{ return 0.0; }

		protected virtual double BandLockAdjustStartHz(int index)
		{ return 0.0; }

        /// <summary>
        /// Override sweep stop freq to ensure complete coverage of all DACs (H99).
        /// </summary>
		protected virtual double ExtraReachForOption()
		{ return 0.0; }

		/// <summary> This method will be used to hide
		///	the changing of the internal mixing
		/// tables based on the input IFFrequency
		/// (and DataAcq value to ensure that correct
		/// external mixer tables are accessed -
		/// these are called "Extra factors.")</summary>
		/// <param name="mixerSetup">a structure containing parameters defining the mixing setup</param>
		/// <param name="ifFreq"> IFFrequency used with the mixer LO band</param>
		protected virtual ExtMixBandInfo BuildExternalMixerBandTable(
			DerivedMixerSetup mixerSetup, double ifFreq, bool reverseMixing)
		{
			return null;
		}

		protected virtual void LockExternalMixingBandTables()
		{ }

		protected virtual void UnlockExternalMixingBandTables()
		{ }

		// Create new External Mixing bands entries for given mode
		private MixerSetup SetupExternalMixerLOBands(
			double ifFreq, DerivedMixerSetup mixerSetup, Hashtable bandTables)
		{
			// The reverse-mixing table is built first and its ID is stored as LOBandSigID. The
			// forward table's ID is stored as LOBandID. ConfigureMixerSetup and
			// RetrieveMixerBandTable depend on that pairing. Hashtable.Add throws if either GUID
			// is already a key.
			ExtMixBandInfo bandInfo = BuildExternalMixerBandTable(
				mixerSetup, ifFreq, true);
			Guid bandTableID = Guid.NewGuid();
			bandInfo.BandTableID = bandTableID;
			LockExternalMixingBandTables();
			bandTables.Add(bandInfo.BandTableID, bandInfo);

			bandInfo = BuildExternalMixerBandTable(mixerSetup, ifFreq, false);
			mixerSetup.LOBandSigID = bandTableID;
			mixerSetup.LOBandID = Guid.NewGuid();
			bandInfo.BandTableID = mixerSetup.LOBandID;
			bandTables.Add(bandInfo.BandTableID, bandInfo);

			UnlockExternalMixingBandTables();
			// The shadow arrays record the harmonic and doubler settings the tables were built
			// from, so later changes to the setup arrays can be detected.
			mixerSetup.SaveSetupArrays();
			// SR 5907 !!! THIS IS NECESSARY TO PREVENT USER FROM
			// SR 5907 !!! CHANGING PARAMETERS *AFTER* THE FACT!!!
			return new MixerSetup(mixerSetup);
		}

        private bool SetupMixerFromTable(string tableName,
            DerivedMixerSetup mixerSetup)
        {
            bool retVal = true;
            try
            {
                int numBands = 0;
                MixerCalFile mixerFile = Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.
                    GetCalFile(tableName) as MixerCalFile;
                if (null != mixerFile)
                {
                    numBands = mixerFile.Indices.Count;
                    // The number of bands is capped at MaxBands. Any exception while reading makes
                    // the method return false.
                    if (numBands > mixerSetup.MaxBands)
                        numBands = mixerSetup.MaxBands;

                    for (int bandIndx = 0; bandIndx < numBands; ++bandIndx)
                    {
                        mixerSetup.Harmonic[bandIndx] =
                            (int)mixerFile[bandIndx, MixerCalFile.MixerColumn.Harmonic];
                        mixerSetup.LODoubler[bandIndx] =
                            (0 == mixerFile[bandIndx, MixerCalFile.MixerColumn.LoMultiplier]) ? false : true;
                        mixerSetup.MinFreq[bandIndx] =
                            mixerFile[bandIndx, MixerCalFile.MixerColumn.MinFreq];
                        mixerSetup.MaxFreq[bandIndx] =
                            mixerFile[bandIndx, MixerCalFile.MixerColumn.MaxFreq];
                        mixerSetup.CutoffMinFreq[bandIndx] =
                            mixerFile[bandIndx, MixerCalFile.MixerColumn.CutoffMinFreq];
                        mixerSetup.CutoffMaxFreq[bandIndx] =
                            mixerFile[bandIndx, MixerCalFile.MixerColumn.CutoffMaxFreq];
                        mixerSetup.LpfMinLoFreq[bandIndx] =
                            mixerFile[bandIndx, MixerCalFile.MixerColumn.LpfMinLoFreq];
                        mixerSetup.LpfMaxLoFreq[bandIndx] =
                            mixerFile[bandIndx, MixerCalFile.MixerColumn.LpfMaxLoFreq];
                    }
                    mixerSetup.NumBands = numBands;
                    mixerSetup.LOBandID = Guid.Empty;
                    mixerSetup.LOBandSigID = Guid.Empty;
                }
                else
                    retVal = false;
            }
            catch
            {
                retVal = false;
            }
            return retVal;
        }

        private void MixerTableNameChanged(object sender, StringValueCalFileChangedEventArgs e)
        {
            int ix = e.Index;
            if (null != e.Value)
            {
                string value = e.Value;
                // Empty names are ignored, so the last non-empty name for the index is kept.
                if (value.Length > 0 && null != sm_MixerTableNames)
                {
                    if (sm_MixerTableNames.ContainsKey(ix))
                    {
                        sm_MixerTableNames[ix] = value;
                    }
                    else
                    {
                        sm_MixerTableNames.Add(ix, value);
                    }
                }
            }
        }

        private void ExtMix2XBandWidthRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int dataIndx = e.Index;
            double rowVal = e.Value;

            switch (dataIndx)
            {
                // Cal file rows hold doubled (RF) frequencies and are stored halved as YTO
                // frequencies. For example, a row value of 9e9 is stored as 4.5e9. The band A
                // start is clamped to no lower than twice the full-band minimum (7.8e9 by
                // default).
                case SynthConsts.CalFileBandAStartIndx:
                    {
                        if (rowVal < sm_WaimeaDoublerMinYTOLOFreq[0] * 2) rowVal = sm_WaimeaDoublerMinYTOLOFreq[0] * 2;
                        sm_WaimeaDoublerMinYTOLOFreq[1] = rowVal / 2;
                        break;
                    }
                case SynthConsts.CalFileBandAStopIndx:
                    {
                        sm_WaimeaDoublerMaxYTOLOFreq[1] = rowVal / 2;
                        break;
                    }
                case SynthConsts.CalFileBandBStartIndx:
                    {
                        sm_WaimeaDoublerMinYTOLOFreq[2] = rowVal / 2;
                        break;
                    }
                // The band B stop is clamped to no higher than twice the full-band maximum (14.1e9
                // by default).
                case SynthConsts.CalFileBandBStopIndx:
                    {
                        if (rowVal > sm_WaimeaDoublerMaxYTOLOFreq[0] * 2) rowVal = sm_WaimeaDoublerMaxYTOLOFreq[0] * 2;
                        sm_WaimeaDoublerMaxYTOLOFreq[2] = rowVal / 2;
                        break;
                    }
            }
        }

		// Used by the external mixer to get a reference to the synth
		protected static Synthesizer thisLO = null;

		private static Synthesizer sm_DataTableEventsConnecter = null;
		private static StringValueCalFile.ItemChangedEventHandler
			sm_MixerTableNameHandler = null;
        private static BasicCalFile.ItemChangedEventHandler
            sm_ExtMix2XBandWidthHandler = null;
		// Target this to an instance of Hashtable.
		private static Hashtable sm_MixerTableNames = null;
		#endregion
		#endregion
	}
}
