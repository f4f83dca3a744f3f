using Agilent.Physics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.ExternalMixing;

namespace HADS
{
	public class DDSSynthesizer:Synthesizer
	{
		/// <exclude/>
		protected class LOControlConsts
		{
			public const int NumDdsBands = 4;
			public const int NumGateControlPairs = 3;

			public const int DefaultedRefSelect = 1;
			public const int WBPLLW_SweepRateIndex = 0;
			public const int WBPLLW_GateSweepRateIndex = 1;
			public const int WBPLLN_SweepRateIndex = 2;
			public const int WBPLLN_GateSweepRateIndex = 3;
			public const int XOnly_SweepRateIndex = 4;
			public const int XOnly_GateSweepRateIndex = 5;
			/// <summary>
			/// Slope shares value 5 with XOnly_GateSweepRateIndex; the two index different cal
			/// files, so the overlap is harmless.
			/// </summary>
			public const int PretuneDACDefaultSlopeIndex = 5;
			public const int PretuneDACDefaultOffsetIndex = PretuneDACDefaultSlopeIndex + 1;
			/// <summary>
			/// Pretune indices run 5, 6, 7 in the DDSYTOPretuneCal file.
			/// </summary>
			public const int SlopeDeviationLimitIndex = PretuneDACDefaultOffsetIndex + 1;	

			// I/o interface protocol consts
			public const int DebugLOModeMin = -1; // Always default to internal choice
			public const int DebugLOModeMax = (int)LOMode.WBPLLN_ZS;
			public const int DebugLOModeIndex = 0;
			public const int XModeClkHarmIndex = 1;
			public const int MaxClkHarmIndex = 2;
			public const int DefeatPLLShortDelayIndex = 3;
			public const int SpurBWIndexWBPLLW = 8;
			public const int SpurBWIndexWBPLLN = 9;
			public const int SpurBWIndexLNPLL = 10;
			public const int SpurBWIndexXOnly = 11;
			public const int SpurSpanIndex = 12;
			public const int DitherState = 13;
			public const int DEMPermute = 14;
			public const int Ref2400MHzLBWSettleTime = 15;	// M9500A only
			public const int DefeatPLLShortDelayDefault = 0;
			/// <summary>
			/// Field order inside each 5-value customer spur row; ElementCount must match the
			/// number of fields.
			/// </summary>
			public const int LoLimitField = 0;
			public const int HiLimitField = 1;
			public const int DdsHarmField = 2;
			public const int ClkHarmField = 3;
			public const int AvoidXField = 4;
			public const int ElementCount = 5;

			public const int CustomerSpurControlIndex = 0;
			public const int CustomerSpurControlDefault = 0;
			/// <summary>
			/// Negative control means use every customer spur row.
			/// </summary>
			public const int CustomerSpurControlUseAll = -1;
		}

		protected enum FreqRef2400MHzLBWModes
		{
			Wide,	// always use microWide setting
			Narrow,	// Always use microNarrow setting
		}
		public enum ExportedLOConsts
		{
			DebugLOModeDefault = -1,
		}

		public const double RefDivideX2Freq = 1600e6;

		/// <summary>
		/// Need to be global so all DDSSynthesizer instances can be kept in synch with
		/// cal data table.
		/// </summary>
		protected static double sm_PreSweepTime_WBPLL_WLBW = 75e-6;
		protected static double sm_PreSweepTime_WBPLL_NLBW = 750e-6;
		protected static double sm_PreSweepTime_XOnly = 5e-6;
		/// <summary>
		/// Cleared by ClearSpurData, which also sets the offset to double.MaxValue to mean no spur
		/// in use.
		/// </summary>
		protected static Agilent.SAPhysics.AlignData.CalFiles.DDSStandardSpurDataCalRow sm_SavedSpurData = null; // preserved spur data for calculateIF
		protected static int sm_DefeatShortDelay = 0;
		protected static double sm_MaxSweepRate_WBPLLW = 2e12;
		protected static double sm_MaxGatedLOSweepRate_WBPLLW = 1e12;
		protected static double sm_MaxSweepRate_WBPLLN = 2e11;
		protected static double sm_MaxGatedLOSweepRate_WBPLLN = 2e11;
		protected static double sm_MaxSweepRate_XOnly = 5e12;
		protected static double sm_MaxGatedLOSweepRate_XOnly = 1e12;
		protected static double sm_DefaultYTOPretuneSlope = .384;
		protected static double sm_DefaultYTOPretuneOffset = 2992.3;
		protected static double sm_SlopeDeviationLimit = 0.002;
		protected static int sm_DebugLOMode = (int)ExportedLOConsts.DebugLOModeDefault;
		protected static int sm_InitDitherState = 1;	// default to ON
		protected static int sm_InitDEMPermuteState = 0;	// default to OFF
		
		protected static double sm_ClipMinLOFreq = 3.5e9;
		protected static double sm_ClipMaxLOFreq = 9e9;
		protected static double sm_SavedSpurBW;
		protected static double sm_SavedSpurOffset;
		protected static int sm_XModeClkHarmSpurLimit = 120;
		protected static int sm_CustomerSpurControl = LOControlConsts.CustomerSpurControlDefault;
		protected static int sm_MaxClkHarmonic = 2400;
		protected static int sm_MinRValue = 6;
		protected static int sm_MaxRValue = 44;
		protected static int sm_SavedR;
		protected static int sm_SavedN;
		protected static double sm_MinRefFreq = 50e6;	// Hz
		protected static double sm_MaxRefFreq = 150e6;	// Hz
		protected static double sm_SpurEffectiveBW_WBPLLW = 10e6;	// Hz
		protected static double sm_SpurEffectiveBW_WBPLLN = 1e6;	// Hz
		protected static double sm_SpurEffectiveBW_LNPLL = 15e6;	// Hz
		/// <summary>
		/// Overwritten by the UserIFBW setter with half the IFBW.
		/// </summary>
		protected static double sm_SpurEffectiveBW_XOnly = 0;	// Hz before x2
		protected static double sm_ZeroSpanSpurSpan = 100e3;	// Hz, span for zero span spur avoidance

		protected static double sm_Ref2400MHzLBWSettleTime = 100e-6;	// sec
		protected const double SSM_CLK = 50e6;
		protected const double MinYTOLOFreq = 3.5e9;
		protected const double MaxYTOLOFreq = 9000e6;

		protected LOMode m_currLOMode = LOMode.WBPLLW;
		protected Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler m_GriffinInfoHandler = null;
		protected Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler m_ConfigOptionHandler;
		private readonly double[] DdsXBandMinExtMixLOFreq = new double[]{3.75e9, 4.5e9, 5.7e9, 7.2e9};
		private readonly double[] DdsXBandMaxExtMixLOFreq = new double[]{4.6e9, 5.8e9, 7.3e9, 8.7225e9};
		private readonly double[] WaimeaDoublerMinExtMixLOFreq = new double[]{3.9e9, 4.5e9, 5.7e9};
		private readonly double[] WaimeaDoublerMaxExtMixLOFreq = new double[]{4.6e9, 5.8e9, 7.05e9};
		private static double[] sm_GateMaxStepSize = null;
		private static double[] sm_GateStepDelay = null;

		private static DDSSynthesizer sm_DataTableEventsConnecter = null;
		private static System.Collections.Hashtable sm_LOXBandBreaksHt = null;
		private static System.Collections.Hashtable sm_LOXBandFactorsHt = null;
		private static System.Collections.Hashtable sm_LOYTOBandBreaksHt = null;
		private static System.Collections.Hashtable sm_LOYTOBandFactorsHt = null;
		private static System.Collections.Hashtable sm_NBIFXBandBreaksHt = null;
		private static System.Collections.Hashtable sm_MBIFXBandBreaksHt = null;
		private static System.Collections.Hashtable sm_WBIFXBandBreaksHt = null;
		private static System.Collections.Hashtable sm_UWBIFXBandBreaksHt = null;
		private static System.Collections.Hashtable sm_DualUWBIFXBandBreaksHt = null;
		private static System.Collections.Hashtable sm_XBandFactorsHt = null;
		private static System.Collections.Hashtable sm_NBIFYTOBandBreaksHt = null;
		private static System.Collections.Hashtable sm_MBIFYTOBandBreaksHt = null;
		private static System.Collections.Hashtable sm_WBIFYTOBandBreaksHt = null;
		private static System.Collections.Hashtable sm_UWBIFYTOBandBreaksHt = null;
		private static System.Collections.Hashtable sm_DualUWBIFYTOBandBreaksHt = null;
		private static System.Collections.Hashtable sm_YTOBandFactorsHt = null;
		private static System.Collections.Hashtable sm_ExternalMixingBandTableHt = null;
		private static System.Collections.Hashtable sm_StandardSpursToAvoid = null;
		private static System.Collections.Hashtable sm_CustomerSpursToAvoid = null;
		private static List<DDSStandardSpurDataCalRow> sm_DDSSpursToAvoid = null;
		private static List<DDSStandardSpurDataCalRow> sm_PLLSpursToAvoid = null;

		/// <summary>
		/// Constructor : default no parameter constructor
		/// </summary>
		public DDSSynthesizer():base()
		{
			// Initialize Hashtable Element on First Use

			if(sm_LOXBandBreaksHt == null)
				sm_LOXBandBreaksHt = new System.Collections.Hashtable();

			if(sm_LOXBandFactorsHt == null)
				sm_LOXBandFactorsHt = new System.Collections.Hashtable();

			if(sm_LOYTOBandBreaksHt == null)
				sm_LOYTOBandBreaksHt = new System.Collections.Hashtable();

			if(sm_LOYTOBandFactorsHt == null)
				sm_LOYTOBandFactorsHt = new System.Collections.Hashtable();

			if(sm_NBIFXBandBreaksHt == null)
				sm_NBIFXBandBreaksHt = new System.Collections.Hashtable();

			if(sm_MBIFXBandBreaksHt == null)
				sm_MBIFXBandBreaksHt = new System.Collections.Hashtable();

			if(sm_WBIFXBandBreaksHt  == null)
				sm_WBIFXBandBreaksHt = new System.Collections.Hashtable();

			if(sm_UWBIFXBandBreaksHt  == null)
				sm_UWBIFXBandBreaksHt = new System.Collections.Hashtable();

			if(sm_DualUWBIFXBandBreaksHt == null)
				sm_DualUWBIFXBandBreaksHt = new System.Collections.Hashtable();

			if(sm_XBandFactorsHt == null)
				sm_XBandFactorsHt = new System.Collections.Hashtable();

			if(sm_NBIFYTOBandBreaksHt == null)
				sm_NBIFYTOBandBreaksHt = new System.Collections.Hashtable();

			if(sm_MBIFYTOBandBreaksHt == null)
				sm_MBIFYTOBandBreaksHt = new System.Collections.Hashtable();

			if(sm_WBIFYTOBandBreaksHt == null)
				sm_WBIFYTOBandBreaksHt = new System.Collections.Hashtable();

			if(sm_UWBIFYTOBandBreaksHt == null)
				sm_UWBIFYTOBandBreaksHt = new System.Collections.Hashtable();

			if(sm_DualUWBIFYTOBandBreaksHt == null)
				sm_DualUWBIFYTOBandBreaksHt = new System.Collections.Hashtable();

			if(sm_YTOBandFactorsHt == null)
				sm_YTOBandFactorsHt = new System.Collections.Hashtable();

			if(sm_StandardSpursToAvoid == null)
				sm_StandardSpursToAvoid = new System.Collections.Hashtable();

			if (sm_CustomerSpursToAvoid == null)
				sm_CustomerSpursToAvoid = new System.Collections.Hashtable();

			// Hardware Capabilities
			m_Capabilities[Capability.Drivers] = "DDS_EP1";
			m_Capabilities[Capability.BandwidthOptimizations] = "FixedTuned,Swept";
			m_Capabilities[Capability.LOPaths] = "SLW,SLN,DLW,DLN";
		}

		#region Properties
		/// <summary>
		/// DDS synthesizers don't have band locks
		/// </summary>
		public override int LOBandLock
		{
			// Any assignment forces -1, so a band lock can never be set on this synthesizer.
			set{base.LOBandLock = -1;}
			get {return base.LOBandLock;}
		}

		public override double UserIFBW
		{
			set
			{
				// These synths work in X1 and X2 -- Ee.x1 measures IFBW just as it is set so must double spur effective BW
				// measurement.
				m_UserIFBW = value;
				// x1 measures the IFBW as set, so the X-only spur width is half of it. Example: 4
				// MHz IFBW gives 2 MHz.
				sm_SpurEffectiveBW_XOnly = value / 2.0;	// value is what x1 IFBW will measure
			}
		}

		/// <summary>
		/// RF band of the last entry in the current internal table
		/// </summary>
		private int HighestFreqBand
		{
			get
			{
				// Assumes keys "0".."Count-1" with no gaps; an empty table gives key "-1", a
				// failed lookup and a null dereference.
				int lastIndex = m_InternalHt.Count - 1;
				InternalTable it = (InternalTable)m_InternalHt[lastIndex.ToString()];
				return it.RFBand;
			}
		}

		#endregion

		#region Static Properties
		public static double MinLOFreq
		{get{return sm_ClipMinLOFreq;}}

		public static double MaxLOFreq
		{get{return sm_ClipMaxLOFreq;}}

		public static double MinRefFreq
		{get{return sm_MinRefFreq;}}

		public static double MaxRefFreq
		{get{return sm_MaxRefFreq;}}

		public static int MinRValue
		{get{return sm_MinRValue;}}

		public static int MaxRValue
		{get{return sm_MaxRValue;}}

		/// <summary>
		/// Largest value a 16-bit unsigned step count can hold.
		/// </summary>
		public static uint MaxStepCount
		{get{return 65535;}}

		public static double SsmClockFreq
		{get {return SSM_CLK;}}

		public static double WBPLLW_EffectiveBW
		{get{return sm_SpurEffectiveBW_WBPLLW;}}

		public static double WBPLLN_EffectiveBW
		{get{return sm_SpurEffectiveBW_WBPLLN;}}

		public static double LNPLL_EffectiveBW
		{get{return sm_SpurEffectiveBW_LNPLL;}}

		public static double XOnly_EffectiveBW
		{get{return sm_SpurEffectiveBW_XOnly;}}

		// public properties used for script callback
		/// <exclude/>
		protected override System.Collections.Hashtable ExternalMixingBandTables {get{return sm_ExternalMixingBandTableHt;}}
		#endregion


		#region public methods

		/// <summary>
		/// Binds yto cal files
		/// </summary>
		/// <param name="hwMgr"></param>
		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);
			// Only the first instance to bind wires the cal file events, since the tables they
			// fill are static and a second subscription would run each update twice.
			if (sm_DataTableEventsConnecter == null)
			{
				sm_DataTableEventsConnecter = this;
				// The external mixing table is created only when supported; lock and unlock
				// methods tolerate it being null.
				if (ExternalMixingSupported)
					sm_ExternalMixingBandTableHt = new Hashtable();
				// Wire up all the Cal Data Table handlers
				// Get the Singleton instance of the csv-backed Cal File manager.
				AlignDataFactory dataFileMgr = AlignDataFactory.Instance;

				BasicCalFile LOXBBMgr  = dataFileMgr.GetCalFile("DDSBandBreaksLOXBand") as BasicCalFile;
				if (LOXBBMgr != null)
					LOXBBMgr.ItemChanged +=  new BasicCalFile.ItemChangedEventHandler(LOXBandBreaksRowChanged);

				SynthCalFile LOXBFMgr = dataFileMgr.GetCalFile("DDSInternalFactorsLOXBand") as SynthCalFile;
				if (LOXBFMgr != null)
					LOXBFMgr.ItemChanged +=  new SynthCalFile.ItemChangedEventHandler(LOXBandFactorsRowChanged);

				LOXBBMgr = dataFileMgr.GetCalFile("LO_DLoopBandBreaksLOFreq") as BasicCalFile;
				if (LOXBBMgr != null)
					LOXBBMgr.ItemChanged +=  new BasicCalFile.ItemChangedEventHandler(LOYTOBandBreaksRowChanged);

				LOXBFMgr = dataFileMgr.GetCalFile("LO_DLoopSynthInternalLOFreq") as SynthCalFile;
				if (LOXBFMgr != null)
					LOXBFMgr.ItemChanged +=  new SynthCalFile.ItemChangedEventHandler(LOYTOBandFactorsRowChanged);

				LOXBBMgr = dataFileMgr.GetCalFile("DDSBandBreaksNBIFXBand") as BasicCalFile;
				if (LOXBBMgr != null)
					LOXBBMgr.ItemChanged +=  new BasicCalFile.ItemChangedEventHandler(NBIFXBandBreaksRowChanged);

				LOXBBMgr = dataFileMgr.GetCalFile("DDSBandBreaksMBIFXBand") as BasicCalFile;
				if (LOXBBMgr != null)
					LOXBBMgr.ItemChanged +=  new BasicCalFile.ItemChangedEventHandler(MBIFXBandBreaksRowChanged);

				LOXBBMgr = dataFileMgr.GetCalFile("DDSBandBreaksWBIFXBand") as BasicCalFile;
				if (LOXBBMgr != null)
					LOXBBMgr.ItemChanged +=  new BasicCalFile.ItemChangedEventHandler(WBIFXBandBreaksRowChanged);

				LOXBBMgr = dataFileMgr.GetCalFile("DDSBandBreaksUWBIFXBand") as BasicCalFile;
				if (LOXBBMgr != null)
					LOXBBMgr.ItemChanged +=  new BasicCalFile.ItemChangedEventHandler(UWBIFXBandBreaksRowChanged);

				LOXBBMgr = dataFileMgr.GetCalFile("DDSBandBreaksDualUWBIFXBand") as BasicCalFile;
				if (LOXBBMgr != null)
					LOXBBMgr.ItemChanged +=  new BasicCalFile.ItemChangedEventHandler(DualUWBIFXBandBreaksRowChanged);

				LOXBFMgr = dataFileMgr.GetCalFile("DDSInternalFactorsXBand") as SynthCalFile;
				if (LOXBFMgr != null)
					LOXBFMgr.ItemChanged +=  new SynthCalFile.ItemChangedEventHandler(XBandFactorsRowChanged);

				LOXBBMgr = dataFileMgr.GetCalFile("LO_DLoopNarrowIFBandBreaks") as BasicCalFile;
				if (LOXBBMgr != null)
					LOXBBMgr.ItemChanged += new BasicCalFile.ItemChangedEventHandler(NBIFYTOBandBreaksRowChanged);

				LOXBBMgr = dataFileMgr.GetCalFile("LO_DLoop40MHzIFBWBandBreaks") as BasicCalFile;
				if (LOXBBMgr != null)
					LOXBBMgr.ItemChanged += new BasicCalFile.ItemChangedEventHandler(MBIFYTOBandBreaksRowChanged);

				LOXBBMgr = dataFileMgr.GetCalFile("LO_DLoopWideIFBandBreaks") as BasicCalFile;
				if (LOXBBMgr != null)
					LOXBBMgr.ItemChanged += new BasicCalFile.ItemChangedEventHandler(WBIFYTOBandBreaksRowChanged);

				LOXBBMgr = dataFileMgr.GetCalFile("LO_DLoopUltraWideIFBandBreaks") as BasicCalFile;
				if (LOXBBMgr != null)
					LOXBBMgr.ItemChanged += new BasicCalFile.ItemChangedEventHandler(UWBIFYTOBandBreaksRowChanged);

				LOXBBMgr = dataFileMgr.GetCalFile("LO_DLoopDualUltraWideIFBandBreaks") as BasicCalFile;
				if (LOXBBMgr != null)
					LOXBBMgr.ItemChanged += new BasicCalFile.ItemChangedEventHandler(DualUWBIFYTOBandBreaksRowChanged);

				LOXBFMgr = dataFileMgr.GetCalFile("LO_DLoopSynthInternalFactors") as SynthCalFile;
				if (LOXBFMgr != null)
					LOXBFMgr.ItemChanged += new SynthCalFile.ItemChangedEventHandler(YTOBandFactorsRowChanged);

				// Sweep/Tune timings
				BasicCalFile LOControlTable = dataFileMgr.GetCalFile("DDSPreSweepTime") as BasicCalFile;
				if (LOControlTable != null)
					LOControlTable.ItemChanged += new BasicCalFile.ItemChangedEventHandler(PreSweepTimeRowChanged);

				LOControlTable = dataFileMgr.GetCalFile("DDSMaxSweepRates") as BasicCalFile;
				if (LOControlTable != null)
					LOControlTable.ItemChanged += new BasicCalFile.ItemChangedEventHandler(MaxSweepRatesRowChanged);

				LOControlTable = dataFileMgr.GetCalFile("DDSYTOPretuneCal") as BasicCalFile;
				if (LOControlTable != null)
					LOControlTable.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YTOPretuneDACRowChanged);

				// Gate arrays are allocated before their handler is attached so the handler never
				// writes to null arrays.
				sm_GateMaxStepSize = new double[LOControlConsts.NumGateControlPairs];
				sm_GateStepDelay = new double[LOControlConsts.NumGateControlPairs];
				LOControlTable = dataFileMgr.GetCalFile("DDSGateControl") as BasicCalFile;
				if (LOControlTable != null)
					LOControlTable.ItemChanged += new BasicCalFile.ItemChangedEventHandler(GateControlRowChanged);

				// Spur tables
				DDSLOSpurDataCalFile LOSpurDataTable = dataFileMgr.GetCalFile("DDSStandardSpurData") as DDSLOSpurDataCalFile;
				if (LOSpurDataTable != null)
				{
					LOSpurDataTable.ItemChanged += new DDSLOSpurDataCalFile.ItemChangedEventHandler(DDSStandardSpurDataRowChanged);
				}

				LOControlTable = dataFileMgr.GetCalFile("DDSCustomerSpurData") as BasicCalFile;
				if (LOControlTable != null)
					LOControlTable.ItemChanged += new BasicCalFile.ItemChangedEventHandler(DDSCustomerSpurDataRowChanged);
			}

			// DDS hardware does not know that the first IF is the band1 IF, 
			// so it needs to be told it is not using specified LO frequencies
			SpecifyLOFreqs = false;
		}

		/// <summary>
		/// Initializes yto
		/// </summary>
		public override void Init()
		{
			BandLock = -1;
			LOBandLock = -1;
			GateMethod = Agilent.Physics.GateMethod.Source;
			GateType = Agilent.Physics.GateType.Blanking;
			TGState = false;
			RFPreselStepMode = false;

			// Debug LO mode is reset on every Init, both in memory and in the debug cal file, so a
			// debug override does not outlive the next initialisation.
			if (-1 != sm_DebugLOMode)
			{
				// Disallow crossover while in debug mode
				sm_DebugLOMode = -1;
				BasicCalFile cfm = AlignDataFactory.Instance.GetCalFile("DDSDebugControl") as BasicCalFile;
				cfm[LOControlConsts.DebugLOModeIndex] = (double)sm_DebugLOMode;
			}

			if (0 != sm_DefeatShortDelay)
			{
                sm_DefeatShortDelay = 0;
                BasicCalFile dcf = AlignDataFactory.Instance.GetCalFile("DDSDebugControl") as BasicCalFile;
                dcf[LOControlConsts.DefeatPLLShortDelayIndex] = (double)sm_DefeatShortDelay;
			}

			if (0 != sm_CustomerSpurControl)
			{
				// Reset to default
				sm_CustomerSpurControl = LOControlConsts.CustomerSpurControlDefault;
				BasicCalFile cf = AlignDataFactory.Instance.GetCalFile("DDSCustomerSpurData") as BasicCalFile;
				cf[LOControlConsts.CustomerSpurControlIndex] = (double)sm_CustomerSpurControl;
			}

			// Make sure our lists are built up and masterHw has the most recent copy since it may have been
			// reinitialized with new cal file.
			if (sm_DDSSpursToAvoid == null || sm_PLLSpursToAvoid == null)
			{
				sm_DDSSpursToAvoid = new List<DDSStandardSpurDataCalRow>();
				sm_PLLSpursToAvoid = new List<DDSStandardSpurDataCalRow>();
				BuildDDSSpurList();
			}
		}

		///<summary>
		/// Shuts down the synthesizer
		///</summary>
		public override void Shutdown()
		{
			// Clearing the connector lets the next Bind re-attach handlers; earlier subscriptions
			// stay attached.
			sm_DataTableEventsConnecter = null;

			base.Shutdown();
		}

		/// <summary>
		/// Calculates the cababilities of the line operating mode, and only has to be done once for each mode.
		/// Stores these capabilities in the structure LOProperties.  
		/// Properly sets the PLL reference and does not use any band crossings.
		/// </summary>
		/// <param name="mode">LO mode : LOMode </param>
		/// <param name="preamp">PreAmp information : PreAmpMode</param>
		/// <returns>Returns the LOProperties structure.</returns>
		public override double[] CalculateCapability(LOMode mode, PreAmpMode preamp)
		{
			// Do we have to recalculate any properties?
			if (mode != m_currLOMode || (-1 != sm_DebugLOMode && sm_DebugLOMode != (int)m_currLOMode))
			{
				// Is this override in effect for testing?
				if (-1 != sm_DebugLOMode)
				{
					// Then override the true settings with this:
					mode = (LOMode)sm_DebugLOMode;
				}

				m_currLOMode = mode;
				BindDataTables();
				m_newInternalTable = true;
			}

			// The base call gets the caller's mode only if no override applied; otherwise it gets
			// the debug mode assigned above.
			return base.CalculateCapability(mode, preamp);
		}


		/// <summary>
		/// Maps a local oscillator band index to a harmonic band index
		/// For DDS this is as simple as returning the input or a band lock (0-3) if there is one
		/// </summary>
		/// <param name="bandBreakIndex">The band index to map.</param>
		/// <returns>The harmonic band index.</returns>
		public override int MapLOBandToHarmonicBand(int bandBreakIndex)
		{
			int retVal = -1;
			if (-1 == BandLock)
			{
				// A negative band break index maps to no harmonic band.
				if (bandBreakIndex < 0)
				{
					retVal = -1;
				}
				else if (ExternalMixingEnabled && m_ExtMixBandInfo != null)
				{
					try
					{
						InternalTable it;
						if (UseMultiplier())
							it = (InternalTable)m_ExtMixBandInfo.XModeIntTableInfo[bandBreakIndex.ToString()];
						else
							it = (InternalTable)m_ExtMixBandInfo.IntTableInfo[bandBreakIndex.ToString()];

						retVal = it.RFBand;
					}
					catch
					{
						retVal = -1;
					}
				}
				else
				{
					
					// We assume that there are no band locks, that all the DDSs are highest harmonic, and
					// that there are no negative harmonics.
					for (int ix = 0; ix <= HighestFreqBand; ix++)
					{
						if (bandBreakIndex <= LastIndexForRFBand(ix))
						{
							retVal = ix;
							break;
						}
					}
				}
			}
			else
			{
				retVal = BandLock;
			}
			return retVal;
		}

		/// <summary>
		/// Plans the LO for each sweep segment: the internal table row of the segment's band break
		/// gives the LO harmonic and band, and the segment becomes one DDS acquisition segment over
		/// its span and sweep time, under the current gating, applied so that the R and N (or the
		/// X-only spur check) are chosen.
		/// </summary>
		/// <param name="segments">SweepSegmentInfo entries; each gets its LO segment added.</param>
		/// <exception cref="Exception">A segment's band break index has no internal table row.</exception>
		public override void PreviewFullSweep(ArrayList segments)
		{
			if (m_newInternalTable)
				UpdateInternalFactors(ref m_InternalArr);

			for (int i = 0; i < segments.Count; i++)
			{
				SweepSegmentInfo segment = (SweepSegmentInfo)segments[i];
				InternalTable it = (null == m_InternalHt) ? null : (InternalTable)m_InternalHt[segment.BandBreakIndex.ToString()];
				if (null == it)
					throw new Exception(String.Format("DDSSynthesizer::PreviewFullSweep(): no LO band for band break {0}", segment.BandBreakIndex));

				// Specified LO frequencies need no mixer equation; the low band mixes up through
				// the second LO.
				double ifFreq = 0.0;
				if (!SpecifyLOFreqs)
				{
					ifFreq = m_CurrentIFreq;
					if (0 == it.LOHarmonic)
						ifFreq += SecondLOFreq;
				}

				DDSSynthLODataAcqSegment loSegment = new DDSSynthLODataAcqSegment(segment.NBuckets, ifFreq, it.LOHarmonic, it.LOBand, segment.LOMode);
				loSegment.SegmentType = SegmentType.Acquisition;
				loSegment.RFBand = it.RFBand;
				loSegment.BandLock = (-1 != BandLock);
				loSegment.GateMethod = GateMethod;
				loSegment.GateType = GateType;
				loSegment.TGState = TGState;
				loSegment.RFPreselStepMode = RFPreselStepMode;
				loSegment.GateLengthUISecs = segment.GateLengthSecs;
				loSegment.ResBw = segment.ResBw;
				double maxSweepRate = MaximumDDSSweepRate(GateMethod, segment.LOMode);
				if (0 < maxSweepRate)
					loSegment.MaximumSweepRate = maxSweepRate;

				loSegment.DataAcqStart.Freq = segment.StartFreq;
				loSegment.DataAcqStop.Freq = segment.StopFreq;
				loSegment.DataAcqSweepTime = segment.SweepTime;

				loSegment.Apply();
				segment.LOSegments.Add(loSegment);
			}
		}

		/// <summary>
		/// This synthesizer does not support a sweep method without explicitly mapping LOs
		/// </summary>
		/// <param name="startFreq"></param>
		/// <param name="stopFreq"></param>
		/// <param name="sweepTime"></param>
		/// <param name="nBuckets"></param>
		/// <exception cref="Exception">This synthesizer does not support a sweep method without explicitly mapping LOs</exception>
		public override void SetupSweep(Double startFreq, Double stopFreq, Double sweepTime, int nBuckets)
		{
			throw new Exception("DDSSynthesizer::SetupSweep() Cannot execute on this object");
		}
		/// <summary>
		/// This synthesizer inherited overload is not supported.
		/// </summary>
		/// <param name="freq"></param>
		/// <exception cref="Exception">Calling this method results in an exception being thrown.</exception>
		public override void Tune(double freq)
		{
			throw new Exception("DDSSynthesizer::Tune() Cannot execute on this object");
		}

		/// <summary>
		/// returns system parameter value used to wait after step just for sweeping (but not gating)
		/// </summary>
		/// <param name="loMode">current LO mode</param>
		public static double GetPreSweepTime(LOMode loMode)
		{
			double retVal = 0.0;
			switch (loMode)
			{
				case LOMode.WBPLLW:
				case LOMode.WBPLLW_ZS:
				case LOMode.WBPLLW_RTZSP:
				case LOMode.XOnlyAutoCorr: 
				case LOMode.WBPLLW_RTZSP_DYNPS:
					retVal = sm_PreSweepTime_WBPLL_WLBW;
					break;
				case LOMode.XOnly:
					retVal = sm_PreSweepTime_XOnly;
					break;
				case LOMode.WBPLLN:
				case LOMode.WBPLLN_ZS:
					retVal = sm_PreSweepTime_WBPLL_NLBW;
					break;
			}
			return retVal;
		}

		/// <summary>
		/// Since this could be overridden, declare as virtual.
		/// </summary>
		/// <param name="refFreq"></param>
		/// <exception cref="Exception">Call throws an Exception.</exception>
		public virtual void SetRefFrequency(double refFreq)
		{
			throw new Exception("DDSSynthesizer::SetRefFrequency() Cannot execute on this object");
		}


		/// <summary>
		/// Since this could be overridden, declare as virtual.
		/// </summary>
		/// <exception cref="Exception">Call throws an Exception</exception>
		public virtual double[] AlignYTOPretuneDAC()
		{
			throw new Exception("DDSSynthesizer::AlignYTOPretuneDAC() Cannot execute on this object");
		}

		/// <summary>
		/// Since this could be overridden, declare as virtual.
		/// </summary>
		/// <exception cref="Exception">Call throws an Exception.</exception>
		public virtual void InitGriffin()
		{
			throw new Exception("DDSSynthesizer::InitGriffin() Cannot execute on this object");
		}

		/// <summary>
		/// Since this could be overridden, declare as virtual.
		/// </summary>
		/// <exception cref="Exception">Call throws an Exception.</exception>
		public virtual int[] InitGriffinFastPort()
		{
			throw new Exception("DDSSynthesizer::InitGriffinFastPort() Cannot execute on this object");
		}

		/// <summary>
		/// Since this could be overridden, declare as virtual.
		/// </summary>
		/// <exception cref="Exception">Call throws an Exception.</exception>
		public virtual void SetGriffinDither(int onOff)
		{
			throw new Exception("DDSSynthesizer::SetGriffinDither() Cannot execute on this object");
		}

		/// <summary>
		/// Since this could be overridden, declare as virtual.
		/// </summary>
		/// <exception cref="Exception">Call throws an Exception.</exception>
		public virtual void SetGriffinDEMPermute(int onOff)
		{
			throw new Exception("DDSSynthesizer::SetGriffinDEMPermute() Cannot execute on this object");
		}

		/// <summary>
		/// Since this could be overridden, declare as virtual.
		/// </summary>
		/// <param name="freq"></param>
		/// <param name="loMode"></param>
		/// <exception cref="Exception">Call throws an Exception.</exception>
		public override void Tune(double freq, LOMode loMode)
		{
			throw new Exception("DDSSynthesizer::Tune() Cannot execute on this object");
		}

		/// <summary>
		/// Since this could be overridden, declare as virtual.
		/// </summary>
		/// <param name="startFreq">The LO startFreq. :  in Hz</param>
		/// <param name="stopFreq">The LO stopFreq. :  in Hz</param>
		/// <param name="sweepTime">The sweepTime : in seconds</param>
		/// <param name="loMode">sets the loMode. :  </param>
		/// <exception cref="Exception">Call throws an Exception.</exception>
		public virtual void Sweep(double startFreq, double stopFreq, double sweepTime, LOMode loMode)
		{
			throw new Exception("DDSSynthesizer::Sweep() Cannot execute on this object");
		}
		#endregion

		#region public static methods

		/// <summary>
		/// Returns the start frequency of the X Band Local Oscillator
		/// </summary>
		public static double XBandLOStartFreq(int index)
		{
			// Unknown index returns 0 Hz.
			if (sm_LOXBandBreaksHt.ContainsKey(index.ToString()))
			{
				BandBreakInfo bbi = (BandBreakInfo)sm_LOXBandBreaksHt[index.ToString()];
				return bbi.Start;
			}
			return 0.0;
		}
		/// <summary>
		/// Returns the stop frequency of the X Band Local Oscillator
		/// </summary>
		/// <returns>freq : in Hz</returns>
		public static double XBandLOStopFreq(int index)
		{
			if (sm_LOXBandBreaksHt.ContainsKey(index.ToString()))
			{
				BandBreakInfo bbi = (BandBreakInfo)sm_LOXBandBreaksHt[index.ToString()];
				return bbi.Stop;
			}
			return 0.0;
		}

		/// <summary>
		/// Returns maximum allowable (safe) step size for this LOMode
		/// </summary>
		/// <param name="loMode">Local oscillator mode.</param>
		/// <returns>Step size in Hz.</returns>
		public static double MaxStepSize(LOMode loMode)
		{

			double retVal = 0.0;
			switch (loMode)
			{
				case LOMode.WBPLLW:
				case LOMode.WBPLLW_ZS:
				case LOMode.WBPLLW_RTZSP:
					// Slot order matches GateControlRowChanged pairs: 0 wide PLL, 1 narrow PLL, 2
					// X-only auto corr; other modes return 0. Throws before the first Bind.
					retVal = sm_GateMaxStepSize[0];
					break;
				case LOMode.WBPLLN:
				case LOMode.WBPLLN_ZS:
					retVal = sm_GateMaxStepSize[1];
					break;
				case LOMode.XOnlyAutoCorr:
					retVal = sm_GateMaxStepSize[2];
					break;
			}
			return retVal;
		}

		/// <summary>
		/// determines if specified effectiveBW and spurData indicate the spur should be
		/// avoided
		/// </summary>
		/// <param name="effectiveBW">Spurious Effective Bandwidth</param>
		/// <param name="spurData">Dual Loop Spur Data Row</param>
		/// <returns>bool</returns>
		public static bool DDSSpurToAvoid(double effectiveBW, DDSStandardSpurDataCalRow spurData)
		{
			bool retVal = false;

			// Throws if Init has not yet built the list, since lock on null is not allowed.
			lock(sm_DDSSpursToAvoid)
			{
				DDSStandardSpurDataCalRow cRow = null;

				for (int ix = 0; ix < sm_DDSSpursToAvoid.Count; ix++)
				{
					cRow = sm_DDSSpursToAvoid[ix];
					// The stored spur band is widened by effectiveBW on each side. Example: stored
					// 100-110 MHz with 10 MHz BW tests against 90-120 MHz.
					double testLimit1 = cRow.SpurLoLimitDdsFreq - effectiveBW;
					double testLimit2 = cRow.SpurHiLimitDdsFreq + effectiveBW;
					// Candidate limits are reordered so a row with reversed low and high limits
					// still gives a valid interval.
					double spurLoLimit = Math.Min(spurData.SpurLoLimitDdsFreq, spurData.SpurHiLimitDdsFreq);
					double spurHiLimit = Math.Max(spurData.SpurHiLimitDdsFreq, spurData.SpurLoLimitDdsFreq);
					// Overlap test: intervals intersect unless one lies wholly above the other.
					// Touching edges count as overlap.
					if (!(testLimit1 > spurHiLimit || testLimit2 < spurLoLimit))
					{
						// The loop keeps scanning after a hit; the result only records whether any
						// row overlapped.
						retVal = true;
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// determines if specified effectiveBW and spurData indicate the spur should be
		/// avoided
		/// </summary>
		/// <param name="effectiveBW">Spurious Effective Bandwidth</param>
		/// <param name="spurData">Dual Loop Spur Data Row</param>
		/// <returns>bool</returns>
		public static bool PLLSpurToAvoid(double effectiveBW, DDSStandardSpurDataCalRow spurData)
		{
			bool retVal = false;

			// Locks the DDS list on purpose: it is the one monitor shared with BuildDDSSpurList
			// for both lists.
			lock(sm_DDSSpursToAvoid)
			{
				for (int ix = 0; ix < sm_PLLSpursToAvoid.Count; ix++)
				{
					DDSStandardSpurDataCalRow cRow = sm_PLLSpursToAvoid[ix];
					// Only PLL spurs sharing the DDS harmonic or the clock harmonic with the
					// candidate are tested for overlap.
					if (cRow.SpurDdsHarm == spurData.SpurDdsHarm || cRow.SpurClkHarm == spurData.SpurClkHarm)
					{
						double testLimit1 = cRow.SpurLoLimitDdsFreq - effectiveBW;
						double testLimit2 = cRow.SpurHiLimitDdsFreq + effectiveBW;
						double spurLoLimit = Math.Min(spurData.SpurLoLimitDdsFreq, spurData.SpurHiLimitDdsFreq);
						double spurHiLimit = Math.Max(spurData.SpurHiLimitDdsFreq, spurData.SpurLoLimitDdsFreq);
						if (!(testLimit1 > spurHiLimit || testLimit2 < spurLoLimit))
						{
							retVal = true;
						}
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// Saves the spur data being used for the segment being programmed
		/// (for use by CalculateIF for NBIF control)
		/// </summary>
		/// <param name="spurData">The DDS spur data calibration row in use</param>
		/// <param name="effectiveBW">The spur bandwidth being used</param>
		/// <param name="spurOffset">The frequency from DDS loop harmonic at which spur occurs</param>
		public static void SaveSegmentSpurData(DDSStandardSpurDataCalRow spurData, double effectiveBW, double spurOffset)
		{
			// Static, so the last segment programmed by any instance wins.
			sm_SavedSpurData = spurData;
			sm_SavedSpurBW = effectiveBW;
			sm_SavedSpurOffset = spurOffset;
		}

		/// <summary>
		/// Clears the saved spur data to indicate that no data is to be used for 
		/// CalculateIF calculations.
		/// </summary>
		public static void ClearSpurData()
		{
			sm_SavedSpurData = null;
			sm_SavedSpurBW = 0;
			sm_SavedSpurOffset = double.MaxValue;
		}

		/// <summary>
		/// Saves the R and R*2400 MHz values in use (for use by CalculateIF)
		/// </summary>
		/// <param name="r">R value in use</param>
		/// <param name="n">R times 2400 MHz value in use</param>
		public static void SaveRN(int r, int n)
		{
			sm_SavedR = r;
			sm_SavedN = n;
		}
		/// <summary>
		/// XMode DDS Plus CLKHarm spur alloance limit, in Hz
		/// </summary>
		public static int XModeClkHarmSpurLimit() {return sm_XModeClkHarmSpurLimit;}
		/// <summary>
		/// ZeroSpan 'effective' (different than real) Effective SpurSpan , in Hz
		/// </summary>
		public static double ZeroSpanEffectiveSpurSpan() { return sm_ZeroSpanSpurSpan;}
		/// <summary>
		/// CLK Harm spur search limit, for all formulas (X, Dual, Single)
		/// </summary>
		public static int MaxClkHarmonic() {return sm_MaxClkHarmonic;}
		/// <summary>
		/// Test support method, access none IO I/F
		/// </summary>
		public static int DebugLoMode() { return sm_DebugLOMode;}
		#endregion

		#region protected methods
        /// <summary>
        /// Selects the band break and internal tables for the current LO mode and IF
        /// </summary>
		protected override void BindDataTables()
		{
			// Determine which mode we are using.
			bool xMode = UseMultiplier();

			// With LO frequencies specified, the LO tables are used regardless of IF or external
			// mixing.
			if (SpecifyLOFreqs) // X mode
			{
				if (xMode)
				{
					m_bandBreakHt = sm_LOXBandBreaksHt;
					m_InternalHt = sm_LOXBandFactorsHt;
				}
				else
				{
					m_bandBreakHt = sm_LOYTOBandBreaksHt;
					m_InternalHt = sm_LOYTOBandFactorsHt;
				}
				return;
			}

			if (ExternalMixingEnabled)
			{
				// If no mixer table is found, the current band break and internal tables are left
				// unchanged.
				ExtMixBandInfo bandInfo = RetrieveMixerBandTable (ExternalMixerSetup, CurrentIFreq, ReverseMixingMode);
				if (bandInfo != null)
				{
					m_ExtMixBandInfo = bandInfo;
					if (xMode)
					{
						m_bandBreakHt = m_ExtMixBandInfo.XModeFreqBandInfo;
						m_InternalHt = m_ExtMixBandInfo.XModeIntTableInfo;
					}
					else
					{
						m_bandBreakHt = m_ExtMixBandInfo.FreqBandInfo;
						m_InternalHt = m_ExtMixBandInfo.IntTableInfo;
					}
					return;
				}				
			}
			else
			{
				// Preselector LO control -- all tables must have bandInfo
				if (xMode)
				{
					m_InternalHt = sm_XBandFactorsHt;
				}
				else
				{
					m_InternalHt = sm_YTOBandFactorsHt;
				}

				// An IF matching none of the known values leaves the band break table unchanged
				// while the internal table is switched.
				if (NarrowBandIFreq == m_CurrentIFreq)
				{
					if (xMode)
					{
						m_bandBreakHt = sm_NBIFXBandBreaksHt;
					}
					else
					{
						m_bandBreakHt = sm_NBIFYTOBandBreaksHt;
					}
				}
				else if (FortyMHzIFBWIFFreq == m_CurrentIFreq)
				{
					if (xMode)
					{
						m_bandBreakHt = sm_MBIFXBandBreaksHt;
					}
					else
					{
						m_bandBreakHt = sm_MBIFYTOBandBreaksHt;
					}
				}
				else if(WideBandIFreq == m_CurrentIFreq)
				{
					if (xMode)
					{
						m_bandBreakHt = sm_WBIFXBandBreaksHt;
					}
					else
					{
						m_bandBreakHt = sm_WBIFYTOBandBreaksHt;
					}

				}
				else if (UltraWideBandIFreq == m_CurrentIFreq)
				{
					if (xMode)
					{
						m_bandBreakHt = sm_UWBIFXBandBreaksHt;
					}
					else
					{
						m_bandBreakHt = sm_UWBIFYTOBandBreaksHt;
					}

				}
				else if (DualUltraWideBandIFreq  == m_CurrentIFreq)
				{
					if (xMode)
					{
						m_bandBreakHt = sm_DualUWBIFXBandBreaksHt;
					}
					else
					{
						m_bandBreakHt = sm_DualUWBIFYTOBandBreaksHt;
					}
				}
			}
		}

		/// <summary>
		/// called to find index of table for particular rfband (switch control) when 'c' of 'a/b/c' is driven
		/// by other than derived table via mixer script or via script override using ExternalMixingEnabled property
		/// </summary>
		/// <param name="rfBand">rfband code identifying a switch</param>
		/// <returns>index</returns>
		/// <exception>No exception thrown.</exception>
		protected override int FirstIndexForRFBand(int rfBand)
		{
			int retVal = -1;
			// Assumes keys "0".."Count-1"; returns -1 if no entry has this band.
			for (int ix = 0; ix < m_InternalHt.Count; ix++)
			{
				InternalTable it =  (InternalTable)m_InternalHt[ix.ToString()];
				if (rfBand == it.RFBand)
				{
					retVal = ix;
					break;
                }
            }
			return retVal;
		}

		/// <summary>
		/// called to find index for a model required variation of DDS LO heterodyne scheme involving rfband 'a/b/c'
		/// when 'c' is driven from other than derived table via mixer script or via script override using ExternalMixingEnabled property
		/// </summary>
		/// <param name="rfBand">rfband code identifying a switch</param>
		/// <returns>index</returns>
		/// <exception>No exception thrown.</exception>
		protected override int LastIndexForRFBand(int rfBand)
		{
			int retVal = -1;
			// Scans from the end so the highest index for the band is returned.
			for (int ix = m_InternalHt.Count - 1; ix >= 0; ix--)
			{
				InternalTable it =  (InternalTable)m_InternalHt[ix.ToString()];
				if (rfBand == it.RFBand)
				{
					retVal = ix;
					break;
                }
            }
			return retVal;
		}

		/// <summary>
		/// Returns a hash table needed for search algorithm, but must return our implementation
		/// insanity which depends upon ExternalMixingEnabled property setting;
		/// </summary>
		/// <param name="IFFreq"></param>
		/// <returns>Hashtable</returns>
		protected override System.Collections.Hashtable BandBreaksHt(double IFFreq)
		{
			Hashtable retHt = null;
			bool xMode = UseMultiplier();
			if (ExternalMixingEnabled)
			{
				// Stays null when external mixing is on but no mixer table is loaded.
				if (m_ExtMixBandInfo != null)
				{
					// Must conform to SAConsts.MIXER_NOT_FOUND_OVERRIDE_VAL -- see comments there
					if (xMode)
						retHt = m_ExtMixBandInfo.XModeFreqBandInfo;
					else
						retHt = m_ExtMixBandInfo.FreqBandInfo;
				}
			}
			else if (IFFreq == NarrowBandIFreq)
			{
				if (xMode)
				{
					retHt = sm_NBIFXBandBreaksHt;
				}
				else
				{
					retHt = sm_NBIFYTOBandBreaksHt;
				}
			}
			else if (IFFreq == FortyMHzIFBWIFFreq)
			{
				if (xMode)
				{
					retHt = sm_MBIFXBandBreaksHt;
				}
				else
				{
					retHt = sm_MBIFYTOBandBreaksHt;
				}
			}
			else if(IFFreq == WideBandIFreq)
			{
				if (xMode)
				{
					retHt = sm_WBIFXBandBreaksHt;
				}
				else
				{
					retHt = sm_WBIFYTOBandBreaksHt;
				}
			}
			else if (IFFreq == UltraWideBandIFreq)
			{
				if (xMode)
				{
					retHt = sm_UWBIFXBandBreaksHt;
				}
				else
				{
					retHt = sm_UWBIFYTOBandBreaksHt;
				}
			}
			else if (IFFreq == DualUltraWideBandIFreq)
			{
				if (xMode)
				{
					retHt = sm_DualUWBIFXBandBreaksHt;
				}
				else
				{
					retHt = sm_DualUWBIFYTOBandBreaksHt;
				}
			}

			return retHt;
		}

        /// <summary>
        /// Checks whether a band break entry is usable with the installed options
        /// </summary>
		/// <param name="index"></param>
		/// <param name="tableName"></param>
		protected override bool CheckBandBreaksAgainstOptions(int index, string tableName)
		{
			bool retVal = true;
			PathModelOptions opts = PathModelOptions.Instance;

			if (string.Compare(tableName,"LO_DLoopNarrowIFBandBreaks") == 0 ||
				string.Compare(tableName,"LO_DLoop40MHzIFBWBandBreaks") == 0 ||
				string.Compare(tableName,"LO_DLoopWideIFBandBreaks") == 0 ||
				string.Compare(tableName,"LO_DLoopUltraWideIFBandBreaks") == 0 ||
				string.Compare(tableName,"LO_DLoopDualUltraWideIFBandBreaks") == 0)
			{
				// Do not build a band table if it belongs to another band,
                //where x2 harmonics detracts from performance
				if (opts.IsOption("550"))				//BW=1600M, Opt 532(BW<80)
					retVal = (index <= 7);
				else if (opts.IsOption("526"))			//BW=1300M, Opt BWX(BW<80)
					retVal = (index <= 5);
				else if ((opts.IsOption("513")) || 
					(opts.IsOption("514")))				//BW=800,400, Opt B8X,B4X
					retVal = (index <= 3);
				else if ((opts.IsOption("508")) || 
					(opts.IsOption("507")) ||
					(opts.IsOption("506")))				//BW=40,80,160 	Opt B1X,B3X,B7X
					retVal = (index <= 2);
				else if ((opts.IsOption("503")) || 
					(opts.IsOption("504")))				// 503(dig IF BW, <20)
					retVal = (index <= 1);
				else
					retVal = (index <= 7);
			}
			else if (string.Compare(tableName,"DDSBandBreaksNBIFXBand") == 0 ||
				string.Compare(tableName,"DDSBandBreaksMBIFXBand") == 0 ||
				string.Compare(tableName,"DDSBandBreaksWBIFXBand") == 0 ||
				string.Compare(tableName,"DDSBandBreaksUWBIFXBand") == 0)
			{
				if (opts.IsOption("550"))				//BW=1600M, Opt 532(BW<80), 
					retVal = (index <= 20);
				else if (opts.IsOption("526"))			//BW=1300M, Opt BWX(BW<80)
					retVal = (index <= 15);
				else if ((opts.IsOption("513")) || 
					(opts.IsOption("514")))				//BW=800,400, Opt B8X,B4X
					retVal = (index <= 10);
				else if ((opts.IsOption("508")) || 
					(opts.IsOption("507")) ||
					(opts.IsOption("506")))				//BW=40,80,160 	Opt B1X,B3X,B7X
					retVal = (index <= 7);
				else if ((opts.IsOption("503")) || 
					(opts.IsOption("504"))) 			// 503(dig IF BW, <20)
					retVal = (index <= 3);
				else
					retVal = (index <= 19);		//BW=2000M,all opt
			}
			return retVal;
		}

        /// <summary>
        /// Adjusts the priority of a band break entry while a band lock is in effect
        /// </summary>
		/// <param name="index"></param>
		/// <param name="priority"></param>
		protected override int SetPriority(int index, int priority)
		{
			int retVal = priority;
			if ((BandLock != BandLockState.NotBandLocked) && (!ExternalMixingEnabled))
			{
				// If the band lock is in effect, then these priorities need to be set such
				// that adjacent bands work and extend into the stop by SSM_CLK.
				if (BandLock > 0 && index == LastIndexForRFBand(BandLock - 1))
				{
					if (index == priority)
					{
						retVal = priority + 1;
					}
				}
				else if (BandLock < HighestFreqBand && index == LastIndexForRFBand(BandLock))
				{
					if (index == priority + 1)
					{
						retVal = priority - 1;
					}
				}
			}
			return retVal;
		}

        /// <summary>
        /// Extra stop frequency for a band break entry while a band lock is in effect
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
		protected override double BandLockAdjustStopHz(int index)
		{
			// We don't simply want a band lock to put us into rf, so we must walk off the end of this
			// breakpoint (I had to deal with BandLock not being -1 above so we're guaranteed not to 
			// adjust the end of the last breakpoint).
			double retVal = 0.0;
			if ((BandLock != BandLockState.NotBandLocked) && (!ExternalMixingEnabled))
			{
				// The locked band's last entry is stretched by SSM_CLK past its stop, except for
				// the highest band.
				if (BandLock < HighestFreqBand && index == LastIndexForRFBand(BandLock))
				{
					retVal = SSM_CLK;
				}
			}
			return retVal;
		}

        /// <summary>
        /// Extra start frequency for a band break entry while a band lock is in effect
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
		protected override double BandLockAdjustStartHz(int index)
		{
			double retVal = 0.0;
			if ((BandLock != BandLockState.NotBandLocked) && (!ExternalMixingEnabled))
			{
				if (BandLock == 0)
				{
					retVal = 0.0;
				}
				else if (BandLock == 1)
				{
					// Handle warmup spur for second band, where the first entry in the breakpoint has an adjustment
					if (index == FirstIndexForRFBand(BandLock))
						retVal = 100e6;
				}
				else if (index == FirstIndexForRFBand(BandLock))
				{
					// On all other bands, extend the start of the first entry by SSM_CLK.
 					retVal = SSM_CLK;
				}
			}
			return retVal;
		}

        /// <summary>
        /// Extra reach beyond the band limits, depending on the installed options
        /// </summary>
        /// <returns></returns>
		protected override double ExtraReachForOption()
		{
			double retVal = 0.0;
			if (!ExternalMixingEnabled)
			{
				// Give 700 MHz of extra fudge to avoid overlooking a harmonic. The oscillator drivers
				// should clip back to the actual YTO cal file settings
				retVal = 0.7e9;
				PathModelOptions opts = PathModelOptions.Instance;
				if ((opts.IsOption("526")) || (opts.IsOption("550")))
				{
					// Allow a bit more for pad at top of YTO tuning range
					retVal = 1.2e9;
				}
				else if ((opts.IsOption("513")) || (opts.IsOption("514")))
				{
					retVal = 2e8;
				}
				// NOTE: For BW = 4 MHz, 1600 LOX2 spur exists at X = 1.0857 GHz, 
				// So add 100 MHz extra fudge to avoid overlooking a harmonic.
				else if ((opts.IsOption("508")) || 
					(opts.IsOption("503")) || (opts.IsOption("504")))
				{
					retVal = 1e8;
				}
			}
			return retVal;
		}

        /// <summary>
        /// Builds the band tables for an external mixer
        /// </summary>
		/// <param name="mixerSetup"></param>
		/// <param name="ifFreq"></param>
		/// <param name="reverseMixing"></param>
		protected override ExtMixBandInfo BuildExternalMixerBandTable(DerivedMixerSetup mixerSetup, double ifFreq, bool reverseMixing)
		{
			ExtMixBandInfo retVal = new ExtMixBandInfo();
			retVal.IFreqInfo = ifFreq;
			retVal.FreqBandInfo = new Hashtable();
			retVal.IntTableInfo = new Hashtable();
			retVal.XModeFreqBandInfo = new Hashtable();
			retVal.XModeIntTableInfo = new Hashtable();
			// Mixer setup defaults are applied before either table is built, so both see the same
			// filled-in values.
			GetDefaultedMixerSetup(mixerSetup);

			// First build the default mode YTO/PLL band table. Default mode can never have sm_ClipMinLOFreq/4.0 lowband YIG filters in
			// line.  If/When some mixer requires that, this code will have to be generalized to use
			// the appropriate DDS multiplier and YIG band limits.
			BuildYTOPLLBandTables(mixerSetup, retVal, reverseMixing);

			// Then build up the x mode table
			BuildDDSXModeBandTables(mixerSetup, retVal, reverseMixing);
			return retVal;
		}

		protected override void LockExternalMixingBandTables()
		{
			// Enter and Exit must be called in pairs on the same non-null table; if it is null
			// neither takes effect.
			if (sm_ExternalMixingBandTableHt != null)
				Monitor.Enter(sm_ExternalMixingBandTableHt);
		}
		
		protected override void UnlockExternalMixingBandTables()
		{
			if (sm_ExternalMixingBandTableHt != null)
				Monitor.Exit(sm_ExternalMixingBandTableHt);
		}

		#endregion

		#region private methods

		/// <summary>
		/// Method used to preserve binary compatibility of protected methods or properties.
		/// </summary>
		/// <param name="loMode"></param>
		protected static double StepDelay(LOMode loMode)
		{
			double retVal = 0.0;
			switch (loMode)
			{
				case LOMode.WBPLLW:
				case LOMode.WBPLLW_ZS:
				case LOMode.WBPLLW_RTZSP:
					retVal = sm_GateStepDelay[0];
					break;
				case LOMode.WBPLLN:
				case LOMode.WBPLLN_ZS:
					retVal = sm_GateStepDelay[1];
					break;
				case LOMode.XOnlyAutoCorr:
					retVal = sm_GateStepDelay[2];
					break;
			}
			return retVal;
		}

		/// <summary>
		/// Determines if the X-Mode multiplier should be used based on the current LOMode.
		/// </summary>
		private bool UseMultiplier()
		{
			// Determine which mode we are using.
			if (m_currLOMode == LOMode.XOnly || m_currLOMode == LOMode.XOnlyAutoCorr)
            {
                return true;
            }
            return false;
        }

		private void BuildDDSXModeBandTables(DerivedMixerSetup mixerSetup, ExtMixBandInfo bandInfo, bool reverseMixing)
		{
			double startFreq = 0.0, stopFreq = 0.0;

			// Since this can also be called from Spectrum Calculations, as well as in response to a config event,
			// I need to ensure all global values are reset.
			int priority = 0, ltls = 0, ltlsEnd = 0, harm = 0, narrower1 = 0, narrower2 = 0, ix = 0, end = 0, endAt = -1;
			double lastStop = 0;

			// Build RF band table for X mode
			endAt = mixerSetup.NumBands - 1;
			for (ix = 0; ix <= endAt; ix++)
			{
				harm = (int)mixerSetup.Harmonic[ix];
				// A zero harmonic cannot form a band and aborts the whole build.
				if (harm == 0)
				{
					throw new Exception("Invalid MixerSetup Harmonic");
				}
				if (reverseMixing)
					harm *= -1;

				// Determine how many entries will be in this breaktable
				if (mixerSetup.LODoubler[ix])
				{
					// On Waimea 1.0, LO2 right, and two 2-4 HUS transfer switches, there is no restriction
					// on where the YTO can be tuned to get higher multiplier on gun 3. On LO2 left, and three 
					// 2-4 HUS transfer switches, an important discovery was made. When using the stacked multipliers,
					// the YTO needs to also be in 2-4 for the same band that gun 3 is in!!! 
					// If this restriction is not observed, doubler gun 3 will not tune.
					// Similarly, for Waimea 2.0 rev A0, doubler LO2 left, De-Mux LO2, LO 2-4, we have discovered
					// that gun 3 will not tune properly unless 2-4 HUS is switched to the line that selects band 3.
					// So this restriction is implemented here.
					harm *= 2;
					// Doubler front ends use three LO ranges (0-2); otherwise four (0-3), matching
					// the array lengths.
					ltlsEnd = 2;
					if (sm_Waimea2FrontEnd)
					{
						end = 1;
					}
					else
					{
						end = 0;
					}
				}
				else
				{
					ltlsEnd = 3;
					end = 0;
				}
				narrower1 = -1;
				narrower2 = end;

				ltls = 0;
				while (ltls <= ltlsEnd)
				{
					if (mixerSetup.LODoubler[ix])
					{
						// The Doubler chart says that Wineux can mix NOT across any of the YIG V/2 breaks, however,
						// on Waimea 1.0, we can use band 3 on gun 3 if we are sure the YIG 2-4 switch is set properly.
						startFreq = WaimeaDoublerMinExtMixLOFreq[ltls];
						stopFreq = WaimeaDoublerMaxExtMixLOFreq[ltls];

						if (sm_Waimea2FrontEnd)
						{
							// Waimea 2: We must skip selecting the wrong gun3 if the de-mux is in the wrong state!!!
							// If we haven't found a narrower range...
							if (0 > narrower1 && sm_WaimeaDoublerMaxYTOLOFreq[end] < stopFreq)
							{
								// Then we have gone past the narow range we need to map into. Do so:
								narrower1 = ltls;
								stopFreq = sm_WaimeaDoublerMaxYTOLOFreq[end];
								narrower2++;
							}
							else if (ltls == narrower1 && sm_WaimeaDoublerMinYTOLOFreq[narrower2] > startFreq)
							{
								// We are now on the second range of interest, incorrect gun 3: step past
								// the last settling process entry.
								end++;
								startFreq = sm_WaimeaDoublerMinYTOLOFreq[end];
							}
						}
					}
					else
					{
						// When not using a doubler front end, the choice of x port is up to us.
						startFreq = DdsXBandMinExtMixLOFreq[ltls];
						stopFreq = DdsXBandMaxExtMixLOFreq[ltls];
					}

					// Now, compare this to any cutoff router entries
					if (mixerSetup.LpfMinLoFreq[ix] > startFreq)
					{
						startFreq = mixerSetup.LpfMinLoFreq[ix];
					}
					if (mixerSetup.LpfMaxLoFreq[ix] > 0 && mixerSetup.LpfMaxLoFreq[ix] < stopFreq)
					{
						stopFreq = mixerSetup.LpfMaxLoFreq[ix];
					}

					//Set up the bands to only those portions that overlap between the specified
					// clip and cutoffs
					double testStopHigh = Math.Abs(bandInfo.IFreqInfo - (double)Math.Abs(harm) * stopFreq);
					if (!(0 < mixerSetup.ClipMinFreq && testStopHigh <= mixerSetup.ClipMinFreq))
					{
						if ((testStopHigh < mixerSetup.MaxFreq[ix]) || ((ix == endAt) && (testStopHigh < mixerSetup.ClipMaxFreq)))
							testStopHigh = Math.Abs(bandInfo.IFreqInfo + (double)harm * stopFreq);
						if (0 < mixerSetup.CutoffMaxFreq[ix] && testStopHigh > mixerSetup.CutoffMaxFreq[ix])
						{
							testStopHigh = mixerSetup.CutoffMaxFreq[ix];	// crop to max
						}
				
						// Example: IF 322.5 MHz, harmonic 2, start 4 GHz gives 8.3225 GHz.
						double testStartLow = bandInfo.IFreqInfo + Math.Abs(harm) * startFreq;
						if (1 == ix && mixerSetup.MixerID == MixerSelection.External1 &&  0 < mixerSetup.MinFreq[ix] && testStartLow > mixerSetup.MinFreq[ix])
						{
							// In special case with ExternalMixer 1, the YTO will have a trough near top which we needed to 
							// consider but now we must push range limit to top of mixer1 when doubler in mix path
							testStartLow = mixerSetup.MinFreq[ix];
						}
						if (!(0 < mixerSetup.ClipMaxFreq && testStartLow >= mixerSetup.ClipMaxFreq))
						{
							if (0 < mixerSetup.MinFreq[ix] && testStartLow > mixerSetup.MinFreq[ix])
							{
								testStartLow = Math.Abs(bandInfo.IFreqInfo + harm * startFreq);
							}
							if (mixerSetup.CutoffMinFreq[ix] > testStartLow)
							{
								testStartLow = mixerSetup.CutoffMinFreq[ix];	// crop to min
							}
							if (0 != ix && testStartLow < mixerSetup.MinFreq[ix])
							{
								// Band must not be out of range for this mixer!!
								testStartLow = mixerSetup.MinFreq[ix];	// crop to min
							}
							if (ix < endAt && 0 != mixerSetup.MaxFreq[ix] && testStopHigh > mixerSetup.MaxFreq[ix])
							{
								testStopHigh = mixerSetup.MaxFreq[ix];	// crop to max
							}
							// After the first band, entries ending below the previous band's stop
							// are skipped.
							if (!(0 < ix && testStopHigh < lastStop))
							{
								BandBreakInfo bbi = new BandBreakInfo();
								InternalTable it = new InternalTable();
								bbi.Start = testStartLow;
								bbi.Stop = testStopHigh;
								bbi.Priority = priority;
								it.Index = priority;
								it.LOHarmonic = harm;
								it.LOBand = ltls;
								if (mixerSetup.LODoubler[ix])
								{
									switch (end)
									{
										case 0:
											it.RFBand = (int)rfBand.GridX2YIG2_4_2_0;
											break;
										case 1:
											it.RFBand = (int)rfBand.GridX2YIG2_4_0_0;
											break;
										case 2:
											it.RFBand = (int)rfBand.GridX2YIG2_4_0_2;
											break;
									}
								}
								else
								{
									it.RFBand = (int)rfBand.GridOut2_4_HighUnused;
								}
								string key = priority.ToString();
								bandInfo.XModeFreqBandInfo.Add(key, bbi);
								bandInfo.XModeIntTableInfo.Add(key, it);
								priority++;
								// Repeat this LO band while the grid is being stepped to the narrower range
								if (end != narrower2)
									continue;
							}
						}
					}
					ltls++;
				}
				// Remembers the stop of the last entry so the next band can drop overlapping
				// entries.
				if (0 < priority)
				{
					string key = (priority - 1).ToString();
					BandBreakInfo bbi = (BandBreakInfo)bandInfo.XModeFreqBandInfo[key];
					lastStop = bbi.Stop;
				}
			}
		}

		private void BuildDDSSpurList()
		{
			// Protect shared classwide resource
			if (sm_DDSSpursToAvoid != null && sm_PLLSpursToAvoid != null)
			{
				// Both lists are guarded by the DDS list's monitor; DDSSpurToAvoid and
				// PLLSpurToAvoid lock the same object so readers never see a half-rebuilt pair.
				lock(sm_DDSSpursToAvoid)
				{
					sm_DDSSpursToAvoid.Clear();
					sm_PLLSpursToAvoid.Clear();

					// Do a AvoidXSpurList always
					for (int ix = 0; ix < sm_StandardSpursToAvoid.Count; ix++)
					{
						DDSStandardSpurDataCalRow cRow = sm_StandardSpursToAvoid[ix.ToString()] as DDSStandardSpurDataCalRow;
						// if the row is valid and has one or more avoid spurs ...
						if (cRow != null && this.SpurDataValid(cRow))
						{
							// A row can land in both lists: in the DDS list when AvoidXOnly is
							// set, in the PLL list when it has a DDS or clock harmonic.
							if (cRow.AvoidXOnly != 0 && !sm_DDSSpursToAvoid.Contains(cRow))
							{
								sm_DDSSpursToAvoid.Add(cRow);
							}

							if (cRow.SpurDdsHarm != 0 || cRow.SpurClkHarm != 0)
							{
								if (!sm_PLLSpursToAvoid.Contains(cRow))
								{
									sm_PLLSpursToAvoid.Add(cRow);
								}
							}
						}
					}

					int start = 0, end = 0;
					// Range of customer rows to include: all rows when control is negative, the
					// single row control-1 when control is positive and that many rows exist,
					// otherwise an empty range.
					if (0 > sm_CustomerSpurControl)
					{
						start = 0;
						end = sm_CustomerSpursToAvoid.Count;
					}
					else if (0 < sm_CustomerSpurControl && sm_CustomerSpursToAvoid.Count >= sm_CustomerSpurControl)
					{
						// Example: control 3 with at least 3 rows loaded selects only row key "2".
						start = sm_CustomerSpurControl - 1;
						end = sm_CustomerSpurControl;
					}
					else
					{
						// With control zero, or a positive control larger than the row count,
						// start equals end and no customer rows are added.
						start = end = sm_CustomerSpurControl;
					}

					for (int ix = start; ix < end; ix++)
					{
						DDSStandardSpurDataCalRow cRow = sm_CustomerSpursToAvoid[ix.ToString()] as DDSStandardSpurDataCalRow;
						// if the row is valid and has one or more avoid spurs ...
						if (cRow != null && this.SpurDataValid(cRow))
						{
							if (cRow.AvoidXOnly != 0 && !sm_DDSSpursToAvoid.Contains(cRow))
							{
								sm_DDSSpursToAvoid.Add(cRow);
							}

							if (cRow.SpurDdsHarm != 0 || cRow.SpurClkHarm != 0)
							{
								if (!sm_PLLSpursToAvoid.Contains(cRow))
								{
									sm_PLLSpursToAvoid.Add(cRow);
								}
							}
						}
					}
				}
			}
		}

		private bool SpurDataValid(DDSStandardSpurDataCalRow spurData)
		{
			bool retVal = false;
			// A row is usable only with a positive low limit no greater than its high limit, and
			// at least one avoid flag or harmonic set; all-zero rows created by partial customer
			// writes are skipped.
			if (spurData.SpurLoLimitDdsFreq > 0.0 && spurData.SpurLoLimitDdsFreq <= spurData.SpurHiLimitDdsFreq)
			{
				if (spurData.AvoidXOnly != 0 || spurData.SpurClkHarm != 0 || spurData.SpurDdsHarm != 0)
				{
					retVal = true;
				}
			}
			return retVal;
		}


		private double MaximumDDSSweepRate(GateMethod gateMethod, LOMode loMode)
		{
			double retVal = 0;
			// LO gating uses its own lower rate limits; unlisted modes return 0.
			if (GateMethod.LO == gateMethod)
			{
				// Special handling
				switch(loMode)
				{
					case LOMode.WBPLLW:
					case LOMode.WBPLLW_ZS:
					case LOMode.WBPLLW_RTZSP:
					case LOMode.XOnlyAutoCorr:
					case LOMode.WBPLLW_RTZSP_DYNPS:
						retVal = sm_MaxGatedLOSweepRate_WBPLLW;
						break;
					case LOMode.WBPLLN:
					case LOMode.WBPLLN_ZS:
						retVal = sm_MaxGatedLOSweepRate_WBPLLN;
						break;
					case LOMode.XOnly:
						retVal = sm_MaxGatedLOSweepRate_XOnly;
						break;
				}
			}
			else
			{
				switch(loMode)
				{
					case LOMode.WBPLLW:
					case LOMode.WBPLLW_ZS:
					case LOMode.WBPLLW_RTZSP:
					case LOMode.XOnlyAutoCorr:
					case LOMode.WBPLLW_RTZSP_DYNPS:
						retVal = sm_MaxSweepRate_WBPLLW;
						break;
					case LOMode.WBPLLN:
					case LOMode.WBPLLN_ZS:
						retVal = sm_MaxSweepRate_WBPLLN;
						break;
					case LOMode.XOnly:
						retVal = sm_MaxSweepRate_XOnly;
						break;
				}
			}
			return retVal;
		}

		// Hashtable data driven
		private void LOXBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
		{
			// Rows for the X-mode band break table are indexed freely with no deleted band.
			BandBreaksRowChanged(sm_LOXBandBreaksHt, e, "DDSBandBreaksLOXBand", true, -1);
		}
		private void LOXBandFactorsRowChanged(object sender, SynthCalFileChangedEventArgs e)
		{
			SynthFactorsRowChanged(sm_LOXBandFactorsHt, e, -1);
		}

		private void LOYTOBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
		{
			// Band break rows are 5 fields wide; field 0 and 1 of every row also update the static
			// clip limits, so the last row written wins.
			switch(e.Index % 5)
			{
				case 0:	// minimum LO frequency field
					sm_ClipMinLOFreq = e.Value;
					break;
				case 1:	// maximum LO frequency field
					sm_ClipMaxLOFreq = e.Value;
					break;
			}
			BandBreaksRowChanged(sm_LOYTOBandBreaksHt, e, "LO_DLoopBandBreaksLOFreq", true, -1);
		}
		private void LOYTOBandFactorsRowChanged(object sender, SynthCalFileChangedEventArgs e)
		{
			SynthFactorsRowChanged(sm_LOYTOBandFactorsHt, e, -1);
		}

		private void NBIFXBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
		{
			// Null driven banks based on configuration
			BandBreaksRowChanged((Hashtable)sm_NBIFXBandBreaksHt, e, "DDSBandBreaksNBIFXBand", false, LONullingSupported ? -1 : 0);
		}

		private void MBIFXBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
		{
			// Null driven banks based on configuration
			BandBreaksRowChanged((Hashtable)sm_MBIFXBandBreaksHt, e, "DDSBandBreaksMBIFXBand", false, LONullingSupported ? -1 : 0);
		}


		private void WBIFXBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
		{
			// Null driven banks based on configuration
			BandBreaksRowChanged((Hashtable)sm_WBIFXBandBreaksHt, e, "DDSBandBreaksWBIFXBand", false, LONullingSupported ? -1 : 0);
		}

		private void UWBIFXBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
		{
			// Null driven banks based on configuration
			BandBreaksRowChanged((Hashtable)sm_UWBIFXBandBreaksHt, e, "DDSBandBreaksUWBIFXBand", false, LONullingSupported ? -1 : 0);
		}

		private void DualUWBIFXBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
		{
			// Null driven banks based on configuration
			BandBreaksRowChanged((Hashtable)sm_DualUWBIFXBandBreaksHt, e, "DDSBandBreaksDualUWBIFXBand", false, LONullingSupported ? -1 : 0);
		}

		private void XBandFactorsRowChanged(object sender, SynthCalFileChangedEventArgs e)
		{
			// Null driven factors based on configuration
			SynthFactorsRowChanged((Hashtable)sm_XBandFactorsHt, e, LONullingSupported ? -1 : 0);
		}

		private void NBIFYTOBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
		{
			// Null driven banks based on configuration
			BandBreaksRowChanged((Hashtable)sm_NBIFYTOBandBreaksHt, e, "LO_DLoopNarrowIFBandBreaks", false, LONullingSupported ? -1 : 0);
		}

		private void MBIFYTOBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
		{
			// Null driven banks based on configuration
			BandBreaksRowChanged((Hashtable)sm_MBIFYTOBandBreaksHt, e, "LO_DLoop40MHzIFBWBandBreaks", false, LONullingSupported ? -1 : 0);
		}

		private void WBIFYTOBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
		{
			// Null driven banks based on configuration
			BandBreaksRowChanged((Hashtable)sm_WBIFYTOBandBreaksHt, e, "LO_DLoopWideIFBandBreaks", false, LONullingSupported ? -1 : 0);
		}

		private void UWBIFYTOBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
		{
			// Null driven banks based on configuration
			BandBreaksRowChanged((Hashtable)sm_UWBIFYTOBandBreaksHt, e, "LO_DLoopUltraWideIFBandBreaks", false, LONullingSupported ? -1 : 0);
		}

		private void DualUWBIFYTOBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
		{
			// Null driven banks based on configuration
			BandBreaksRowChanged((Hashtable)sm_DualUWBIFYTOBandBreaksHt, e, "LO_DLoopDualUltraWideIFBandBreaks", false, LONullingSupported ? -1 : 0);
		}

		private void YTOBandFactorsRowChanged(object sender, SynthCalFileChangedEventArgs e)
		{
			// Null driven factors based on configuration
			SynthFactorsRowChanged((Hashtable)sm_YTOBandFactorsHt, e, LONullingSupported ? -1 : 0);
		}

		private void SynthFactorsRowChanged(Hashtable ht, SynthCalFileChangedEventArgs e, int deleteBand)
		{
			int indexReal = e.Index;
			// Handle delete band lock case
			if (deleteBand != indexReal)
			{
				if (0 <= deleteBand && indexReal > deleteBand)
				{
					indexReal--;
				}
				string indexString = indexReal.ToString();
				InternalTable cdr = null;
				if (ht.ContainsKey(indexString))
					cdr = (InternalTable)ht[indexString];
				else
				{
					cdr = new InternalTable();
					ht.Add(indexString, cdr);
					cdr.Index = indexReal;
				}
				cdr.LOHarmonic = e.Value.getLOHarmonic();
				cdr.RFBand = e.Value.getRFBand();
				// A row whose LO band cannot be read or converted defaults to LO band 0 instead of
				// failing the whole update.
				try
				{
					cdr.LOBand = (int)e.Value.getLOBand();
				}
				catch
				{
					cdr.LOBand = 0;
				}

				// Flags the base class to rebuild its derived tables on next use.
				m_newInternalTable = true;
			}
		}
		
		private void PreSweepTimeRowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			int index = e.Index;
			double value = e.Value;
			switch(index)
			{	
				case LOControlConsts.WBPLLW_SweepRateIndex: sm_PreSweepTime_WBPLL_WLBW = value; break;
				// Index 1 sets the X-only time even though the named constant for 1 is the WBPLLW
				// gate sweep index; the pre-sweep file has its own layout.
				case 1: sm_PreSweepTime_XOnly = value; break;
				// Index 2 is the narrow loop bandwidth time; other indices are ignored.
				case LOControlConsts.WBPLLN_SweepRateIndex: sm_PreSweepTime_WBPLL_NLBW = value; break;
			}
		}

		private void MaxSweepRatesRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			double value = e.Value;
			switch(index)
			{	
				case LOControlConsts.WBPLLW_SweepRateIndex:			sm_MaxSweepRate_WBPLLW = value;			break;
				case LOControlConsts.WBPLLW_GateSweepRateIndex:		sm_MaxGatedLOSweepRate_WBPLLW = value;	break;
				case LOControlConsts.WBPLLN_SweepRateIndex:			sm_MaxSweepRate_WBPLLN = value;			break;
				case LOControlConsts.WBPLLN_GateSweepRateIndex:		sm_MaxGatedLOSweepRate_WBPLLN = value;	break;
				case LOControlConsts.XOnly_SweepRateIndex:			sm_MaxSweepRate_XOnly = value;			break;
				case LOControlConsts.XOnly_GateSweepRateIndex:		sm_MaxGatedLOSweepRate_XOnly = value;	break;
			}
		}

		private void YTOPretuneDACRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			double value = e.Value;
			switch (index)
			{
				case LOControlConsts.PretuneDACDefaultSlopeIndex:
					sm_DefaultYTOPretuneSlope = value;
					break;
				case LOControlConsts.PretuneDACDefaultOffsetIndex:
					sm_DefaultYTOPretuneOffset = value;
					break;
				case LOControlConsts.SlopeDeviationLimitIndex:
					sm_SlopeDeviationLimit = value;
					break;

			}
		}

		private void GateControlRowChanged(object sender, CalFileChangedEventArgs e)
		{
			// Only the first NumGateControlPairs*2 entries map onto the arrays allocated in Bind;
			// these arrays exist only after the first Bind, so this handler must not fire before
			// it.
			if (6 > e.Index ) 
			{
				// Calibration entries come in pairs per gate control slot: even index is max step
				// size, odd index is step delay. Example: index 3 goes to slot 1 as step delay,
				// index 4 goes to slot 2 as max step size. Indices 6 and above are ignored so the
				// three-element arrays are never overrun.
				int arrIdx =  e.Index / 2;
				int subIdx = e.Index % 2;
				double value = e.Value;
				if (0 == subIdx)
				{
					sm_GateMaxStepSize[arrIdx] = value;
				}
				else
				{
					sm_GateStepDelay[arrIdx] = value;
				}
			}
		}


		private void DDSStandardSpurDataRowChanged(object sender, DDSLOSpurDataChangedEventArgs e)
		{
			DDSStandardSpurDataCalRow spurRow = null;
			int rowIndex = e.Index;
			string rowIndexStr = rowIndex.ToString();
			// Existing rows are updated in place so references already in the avoid lists stay
			// valid.
			if(sm_StandardSpursToAvoid.ContainsKey(rowIndexStr))
			{
				spurRow = (DDSStandardSpurDataCalRow)sm_StandardSpursToAvoid[rowIndexStr];
				spurRow.SpurLoLimitDdsFreq = e.Value.SpurLoLimitDdsFreq;
				spurRow.SpurHiLimitDdsFreq = e.Value.SpurHiLimitDdsFreq;
				spurRow.SpurDdsHarm = e.Value.SpurDdsHarm;
				spurRow.SpurClkHarm = e.Value.SpurClkHarm;
				// AvoidXOnly is copied straight across, so both row types must use the same
				// values.
				spurRow.AvoidXOnly = e.Value.AvoidXOnly; // assumes enum compatibility!!!!
			}
			else
			{
				spurRow = new DDSStandardSpurDataCalRow(e.Value.SpurLoLimitDdsFreq, e.Value.SpurHiLimitDdsFreq,  
					e.Value.SpurDdsHarm,
					e.Value.SpurClkHarm,
					e.Value.AvoidXOnly);
				sm_StandardSpursToAvoid.Add(rowIndexStr, spurRow);
			}

			// If the lists already exist, rebuild them
			if (sm_DDSSpursToAvoid != null && sm_PLLSpursToAvoid != null)
			{
				BuildDDSSpurList();
			}


		}

		/// <summary>
		/// get the DDS standard spur data row at the specified index of the customer supplied tabel
		/// </summary>
		private void DDSCustomerSpurDataRowChanged(object sender, CalFileChangedEventArgs e)
		{
			DDSStandardSpurDataCalRow spurRow = null;
			int rowIndex = e.Index;
			double rowValue = e.Value;

			// Index 0 is the customer spur control word, not spur data: negative selects every
			// customer row, zero selects none, a positive n selects only row n-1.
			if (0 == rowIndex)
			{
				int val = (int)rowValue;
				// Any negative value collapses to CustomerSpurControlUseAll so BuildDDSSpurList
				// only has to test the sign.
				if (0 > val)
				{
					sm_CustomerSpurControl = LOControlConsts.CustomerSpurControlUseAll;
				}
				else
				{
					sm_CustomerSpurControl = val;
				}
			}
			else
			{
				// for rowIndex 1 - MAX_SYSDRIV_SIZE*5, where each set of five entries comprises
				// a cumulative element, a 5-tuple spec of the LO spur
				int spurTableRow = (rowIndex - 1) / LOControlConsts.ElementCount;
				int spurTableField = (rowIndex -1) % LOControlConsts.ElementCount;
				string spurTableRowStr = spurTableRow.ToString();

				// Get the row at the index (could be empty)
				if(sm_CustomerSpursToAvoid.ContainsKey(spurTableRowStr))
				{
					spurRow = (DDSStandardSpurDataCalRow)sm_CustomerSpursToAvoid[spurTableRowStr];
				}
				else
				{
					spurRow = new DDSStandardSpurDataCalRow();
					// A row is created on its first field write; until all fields arrive it may
					// fail SpurDataValid and be skipped.
					sm_CustomerSpursToAvoid.Add(spurTableRowStr, spurRow);
				}

				// Set the appropriate field (in the 5-tuple spec)
				switch (spurTableField)
				{
					case LOControlConsts.LoLimitField:
						spurRow.SpurLoLimitDdsFreq = rowValue;
						break;
					case LOControlConsts.HiLimitField:
						spurRow.SpurHiLimitDdsFreq = rowValue;
						break;
					case LOControlConsts.DdsHarmField:
						spurRow.SpurDdsHarm = (int)rowValue;
						break;
					case LOControlConsts.ClkHarmField:
						spurRow.SpurClkHarm = (int)rowValue;
						break;
					case LOControlConsts.AvoidXField:
						spurRow.AvoidXOnly = (int)rowValue;
						break;
				}
			}

			// If the lists already exist, rebuild them
			if (sm_DDSSpursToAvoid != null && sm_PLLSpursToAvoid != null)
			{
				BuildDDSSpurList();
			}
		}
		#endregion
	}
}
