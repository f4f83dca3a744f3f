/*
 * Holds the analyzer's hardware capability values and answers capability queries for the rest of
 * the program. The constructor sets defaults and derives presence flags from the product family
 * and option strings in PathModelOptions. Bind must run next: it fetches hardware objects from the
 * HardwareManager by name and subscribes to alignment cal file change events, whose handlers then
 * overwrite the scalar fields and fill the five TOI arrays slot by slot. Many getters forward to a
 * bound object and fall back to a fixed default while that object is null. DIF, trigger, LO,
 * window and source-port entries are added by callers and queried by match or copied out as
 * hashtables.
 */
using System;
using System.Collections;
using Agilent.Physics;
using Agilent.PhysicsServices;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData;
using HADS.SigAcq;
using Agilent.SAPhysics.RealTimeSA;

namespace HADS
{
	/// <summary>
	/// HWCapabilitiesContainer
	/// </summary>

	public class HWCapabilitiesContainer : LogicalMeasHW
	{
		#region Constants
		/// <summary>
		/// Length of each TOI array and the most breaks GetTOIData reports; the row handlers'
		/// literal bound of 20 matches this value, so a change here must be made there too.
		/// </summary>
		private const int MAXTOIFREQBREAKS = 20;
		#endregion

		#region Private Data
		//These fields are loaded from the corresponding HAL objects in initialization

		private Gain m_AifStepGain;
		private GainRatio m_BBIQGainI;
		private GainRatio m_BBIQGainQ;

		/// <summary>
		/// Bound by Bind with "as" casts, so each stays null when the hardware manager has no
		/// object of that name and type; the getters check for null before use.
		/// </summary>
		private ToronadoVideoOut     m_ToronadoVideoOut;
		private RFIOControl			 m_RFIOControl;
		private Synthesizer			 m_Synthesizer;
		private AifSignalRoute		 m_NarrowBandAifSignalRoute;
		private AifSignalRoute		 m_MediumBandAifSignalRoute;
		private AifSignalRoute		 m_WideBandAifSignalRoute;
		private ChirpSweepConfig     m_ChirpSweepConfig;
		/// <summary>
		/// Read only through IsIncrementalPowerUpdatesSupported.
		/// </summary>
		private SacqListSeqGenerator m_ListSeqGenerator;
		/// <summary>
		/// Source of the preamp, preselector and FE gain and attenuator values; every forwarding
		/// getter has a fixed fallback for when this is null.
		/// </summary>
		private FECapabilitiesContainer m_FECapabilitiesContainer;
		private FrequencyRefCapabilitiesContainer m_FreqRefCapabilitiesContainer;

		/// <summary>
		/// Frequency, bandwidth, attenuator, preamp, BBIQ and TG fields below are overwritten by
		/// HWCapabilitiesRowChanged when the HWCapabilities cal file reports a row; until then they
		/// hold the constructor's defaults.
		/// </summary>
		private double m_MinFreq;
		private double m_MaxFreq;
		private double m_MinIFBWFlat;
		private double m_MaxIFBWFlat;
		private double m_MaxRFInputLevel;
		private bool m_ACInputCoupling;							//if true, more than one input coupling exists
		/// <summary>
		/// Set only in the constructor, and only when PathModelOptions is available; otherwise it
		/// keeps the default false.
		/// </summary>
		private bool m_DCInputCoupling;		
		private double m_MinMechAtten;
		private double m_MaxMechAtten;
		private double m_MechAttenStep;

		private bool m_EAtten;
		private double m_MinEAtten;
		private double m_MaxEAtten;
		private double m_EAttenStep;
		private double m_EAttenMaxFreq;

		private bool m_RFPreamp;
		private double m_RFPreampMaxFreq;
		private double m_RFPreampMinFreq;
		//option 503 or 507 min freq 
		private double m_RFPreampRFPreselMinFreq;
		private bool m_UWPreamp;
		private double m_UWPreampMaxFreq;

		private bool m_BBIQHwEnabled;
		private double m_MinBBIQ1ChBW;
		private double m_MaxBBIQ1ChBW;

		/// <summary>
		/// Derived from product family in the constructor; Bind may later clear m_MechAttenPresent,
		/// but neither field is ever set from cal data.
		/// </summary>
		private bool m_Trigger2Present;
		private bool m_MechAttenPresent;

		private bool m_InternalTGState;
		private bool m_InternalTGRFOn;
		private double m_MinInternalTGOutputLevel;
		private double m_MaxInternalTGOutputLevel;
		private int m_MinInternalTGAtten;
		private int m_MaxInternalTGAtten;
		private double m_MinInternalTGFreq;
		private double m_MaxInternalTGFreq;
		private double m_MinInternalTGSweepTime;
		private double m_MaxInternalTGSweepTime;
		private int m_MinInternalTGDACValue;
		private int m_MaxInternalTGDACValue;
		private double m_TGCutOffPoint;

		private double m_LOOverSweptLimitFreq;

		private double m_MaxRfPreselFrequency;

		private bool m_AuxIFOutPresent;
		private bool m_TGPresent;
		private bool m_RFPreselectorHWPresent;
		/// <summary>
		/// Set and read only through the RFPreselectorFilterFreqRange property.
		/// </summary>
		private string[] m_RFPreselFilterFreqRange;

		//These fields are loaded from alignment data at initialization
		private ArrayList m_DIFCapabilities;
		/// <summary>
		/// Filled by AddTriggerCapabilities; lookups scan it in insertion order.
		/// </summary>
		private ArrayList m_TrigCapabilities;

		private bool m_fastPowerEnabled;
		private bool m_hwAcceleratedFastPowerEnabled;

		/// <summary>
		/// Five parallel arrays: slot i of each path array belongs to the frequency in
		/// m_TOIFrequencies[i], and GetTOIData interleaves them by slot.
		/// </summary>
		private double[] m_TOIFrequencies;
		private double[] m_TOIRFPathNormal;
		private double[] m_TOIRFPathEAttenOrPreselectorBypass;
		private double[] m_TOIRFPathPreamp;
		private double[] m_TOIRFPathPreampAndPreselectorBypass;

		/// <summary>
		/// Set only by cf124RowChanged; false until that handler receives index 1.
		/// </summary>
		private bool m_NFECalFilesCalibrated;

		/// <summary>
		/// Maps an LO keyword to its string[] description; AddLOCapabilities replaces an existing
		/// entry instead of adding a second.
		/// </summary>
		private Hashtable m_SynthCapabilities;

		#region Realtime SA Windows
		/// <summary>
		/// Each entry is a Hashtable built by AddWindowToArrayList; RTSA entries carry Name and
		/// RBWRatio, FMT entries do not.
		/// </summary>
		private ArrayList m_RtsaWindows;
		private ArrayList m_FmtWindows;
		#endregion

		#region Internal Source capabilities
		private bool   m_InternalSourcePresent;
		private ulong  m_SourceArbMemorySizeBytes;
		private double m_SourceArbSampleRateMaximum;
		private bool   m_SourceListSequence;
		private bool   m_SourcePowerSearch;
		/// <summary>
		/// Maps each output port to a one-entry Hashtable holding "AmplitudeMax".
		/// </summary>
		private Hashtable m_SourceOutputPorts;
		private bool   m_SourceRuntimeScalingSupported;
		#endregion

		/// <summary>
		/// Starts true in the constructor and takes the cal row's value once
		/// HWCapabilitiesRowChanged runs.
		/// </summary>
		private bool m_IsTuneAndListenSupported;
		
		#endregion

		#region Public Properties

		/// <summary>returns a filtered set of SignalInput values, limited to those that we need to support.</summary>
		public virtual SignalInput[] SignalInputValues {
			get {
				// Enum.GetValues returns the members in order of their underlying values, and the
				// filtered list keeps that order; a new array is built on each read.
				SignalInput[]	unfilteredValues = (SignalInput[])Enum.GetValues(typeof(SignalInput));
				ArrayList	    filteredValues = new ArrayList();
				PathModelOptions pathModelOptions = PathModelOptions.Instance;

				foreach	(SignalInput si in unfilteredValues)
				{
					// The six combined-input and reference-mixer members are dropped on every
					// product.
					if (si == SignalInput.PlusOneMinusTwo)
						continue;
					if (si == SignalInput.OneMinusTwo)
						continue;
					if (si == SignalInput.TwoMinusOne)
						continue;
					if (si == SignalInput.TwoMinusOnePlusThree)
						continue;
					if (si == SignalInput.OneMinusTwoplusThree)
						continue;
					if (si == SignalInput.FromReferenceMixer)
						continue;
					//if a preselector is not present, skip it
					if (si == SignalInput.FromRfPreselector && !m_RFPreselectorHWPresent)
						continue;
					//unless the product family is Transportable Signal Analyzers, skip these
					if (!pathModelOptions.ProductFamily.Equals("EXT"))
					{
						if (si == SignalInput.FromElectricalAttenuator)
							continue;
						if (si == SignalInput.FromPreamp)
							continue;
						if (si == SignalInput.FromUWPreamp)
							continue;
					}
						

					filteredValues.Add(si);
				}

				return (SignalInput[])filteredValues.ToArray(typeof(SignalInput));
			}
		}

		public virtual double MinFreq
		{ get { return m_MinFreq; } }
		
		public virtual double MaxFreq
		{ get { return m_MaxFreq; } }

		public virtual int RefTimebaseDACBitness
		{
			get
			{
				// 14 is the bitness reported when no frequency reference container was bound.
				int res = 14;
				if (m_FreqRefCapabilitiesContainer != null)
					res = m_FreqRefCapabilitiesContainer.RefTimebaseDACBitness;
				return res;
			}
		}

		public virtual bool IsExtRefLockBWPathWideAvailable
		{
			get
			{
				bool res = false;
				if (m_FreqRefCapabilitiesContainer != null)
					res = m_FreqRefCapabilitiesContainer.IsExtRefLockBWPathWideAvailable;
				return res;
			}
		}

		/// <summary>
		/// 0 is returned for both ends of the external reference range when no frequency reference
		/// container is bound.
		/// </summary>
		public virtual double MinExtRefFreq
		{
			get { 
				if (m_FreqRefCapabilitiesContainer != null)
					return m_FreqRefCapabilitiesContainer.MinExtRefFreq;
				else
					return 0;
			}
		}

		public virtual double MaxExtRefFreq
		{
			get {
				if (m_FreqRefCapabilitiesContainer != null)
					return m_FreqRefCapabilitiesContainer.MaxExtRefFreq;
				else
					return 0;
			}
		}

		/// <summary>
		/// Returns null, not an empty array, when no frequency reference container is bound, so
		/// callers must check before enumerating.
		/// </summary>
		public virtual FrequencyReferenceType[] FreqRefTypes
		{
			get {
				if (m_FreqRefCapabilitiesContainer != null)
					return m_FreqRefCapabilitiesContainer.RefFreqSource;
				else
					return null;
			}
		}

		public virtual double MinIFBWFlat
		{ get { return m_MinIFBWFlat; } }
		
		public virtual double MaxIFBWFlat
		{ get { return m_MaxIFBWFlat; } }

		public virtual double MaxRFInputLevel   // in dBm
		{ get { return m_MaxRFInputLevel; } }

		public virtual bool ACInputCoupling
		{ get { return m_ACInputCoupling; } }

		public virtual bool DCInputCoupling
		{ get { return m_DCInputCoupling; } }

		public virtual double MechAttenMinInDB  // in dB
		{ get { return m_MinMechAtten; } }

		public virtual double MechAttenMaxInDB  // in dB
		{ get { return m_MaxMechAtten; } }

		public virtual double MechAttenStepInDB
		{ get { return m_MechAttenStep; } }

		public virtual bool ElecAttenPresent
		{ get { return m_EAtten; } }

		public virtual double ElecAttenMinInDB	// in dB
		{ get { return m_MinEAtten; } }

		public virtual double ElecAttenMaxInDB	// in dB
		{ get { return m_MaxEAtten; } }

		public virtual double ElecAttenStepInDB
		{ get { return m_EAttenStep; } }

		public virtual double EAttenMaxFreq
		{ get { return m_EAttenMaxFreq; } }

		public virtual bool RFPreampPresent
		{ get { return m_RFPreamp; } }

		public virtual double RFPreampMaxFreq
        { get { return m_RFPreampMaxFreq; } }

        public virtual double RFPreampMinFreq
        { get { return m_RFPreampMinFreq; } }

        public virtual double RFPreampRFPreselMinFreq
        { get { return m_RFPreampRFPreselMinFreq; } }

		/// <summary>
		/// The three RF preamp values and the three UW preamp values below all read 0.0 when the FE
		/// container is missing.
		/// </summary>
		public virtual double RFPreampMinInDB	// RW, normally -2 dB
		{ get { 
			double retVal = 0.0;
			if (m_FECapabilitiesContainer != null)
				retVal = m_FECapabilitiesContainer.RFPreampMinInDB;
			return retVal;
			} 
		}

		public virtual double RFPreampMaxInDB	// RW, normally 30 dB
		{ get { 
			double retVal = 0.0;
			if (m_FECapabilitiesContainer != null)
				retVal = m_FECapabilitiesContainer.RFPreampMaxInDB;
			return retVal;
			} 
		}

		public virtual double RFPreampStepInDB // RW, normally 32 dB
		{ get { 
			double retVal = 0.0;
			if (m_FECapabilitiesContainer != null)
				retVal = m_FECapabilitiesContainer.RFPreampStepInDB;
			return retVal;
			} 
		}


		public virtual bool UWPreampPresent
		{ get { return m_UWPreamp; } }

		public virtual double UWPreampMaxFreq
		{ get { return m_UWPreampMaxFreq; } }

		public virtual double UWPreampMinInDB	// RW, normally -4 dB
		{ get { 
			double retVal = 0.0;
			if (m_FECapabilitiesContainer != null)
				retVal = m_FECapabilitiesContainer.UWPreampMinInDB;
			return retVal;
			} 
		}

		public virtual double UWPreampMaxInDB	// RW, normally 28 dB
		{ get { 
			double retVal = 0.0;
			if (m_FECapabilitiesContainer != null)
				retVal = m_FECapabilitiesContainer.UWPreampMaxInDB;
			return retVal;
			} 
		}

		public virtual double UWPreampStepInDB // RW, normally 32 dB
		{ get { 
			double retVal = 0.0;
			if (m_FECapabilitiesContainer != null)
				retVal = m_FECapabilitiesContainer.UWPreampStepInDB;
			return retVal;
			} 
		}


		/// <summary>
		/// With no AifStepGain bound, the range reads 0 to 10 dB with a 10 dB step.
		/// </summary>
		public virtual double IFGainMinInDB
		{ get { 
			double retVal = 0.0;
			if (m_AifStepGain != null)
				retVal = m_AifStepGain.MinValueInDB; 
			return retVal;
			}
		}

		public virtual double IFGainMaxInDB
		{ get {
			double retVal = 10;
			if (m_AifStepGain != null)
				retVal = m_AifStepGain.MaxValueInDB; 
			return retVal;
			} 
		}

		public virtual double IFGainStepInDB
		{
			get {
				double retVal = 10;
				if (m_AifStepGain != null)
					retVal = m_AifStepGain.StepValueInDB; 
				return retVal;
			} 
		}


		/// <summary>
		/// On simulated hardware the answer comes from the "MPB" option string instead of the FE
		/// container; on real hardware a missing container yields false.
		/// </summary>
		public virtual bool PreselectorBypassPresent
		{
			get { 
				bool retVal = false;
				if (SimulatedHardware)
				{
					PathModelOptions pathOptions = PathModelOptions.Instance;
					retVal = pathOptions.IsOption("MPB");
				}
				else
				{
					if (m_FECapabilitiesContainer != null)
						retVal = m_FECapabilitiesContainer.PreselectorBypassPresent;
				}
				return retVal;
			}
		}

		public virtual bool PreselectorPresent
		{
			get 
			{ 
				bool retVal = false;
				if (m_FECapabilitiesContainer != null)
					retVal = m_FECapabilitiesContainer.PreselectorPresent;
				return retVal;
			}
		}

		public virtual bool LowBandSwitchBypassPresent
		{
			get 
			{ 
				bool	retVal = false;
				// Since the cf031 is not present in simulator, hard code the values here, otherwise it would
				//return as false we are trying to simulate.
				if (SimulatedHardware)
				{
					PathModelOptions pathOptions = PathModelOptions.Instance;
					retVal = pathOptions.IsOption("LNP");
				}
				else if (m_FECapabilitiesContainer != null)
					retVal = m_FECapabilitiesContainer.LowBandSwitchBypassPresent;

				return retVal;
			}
		}

		/// <summary>
		/// Fixed at false; no hardware or cal data is consulted.
		/// </summary>
		public virtual bool MechanicalAttenuatorBypassPresent
		{
			get 
			{ 
				bool retVal = false;
				return retVal;
			}
		}

		/// <summary>
		/// AutoFeGainPresent, AutoRfRangePresent and FeElectAttenuatorPresent read false when the
		/// FE container is missing, while the numeric gain and attenuator values below fall back to
		/// fixed numbers.
		/// </summary>
		public virtual bool AutoFeGainPresent
		{
			get 
			{ 
				bool retVal = false;
				if (m_FECapabilitiesContainer != null)
					retVal = m_FECapabilitiesContainer.AutoFeGainPresent;
				return retVal;
			}
		}

		public virtual double AutoFeGainStepInDB
		{ get { 
			double retVal = 0.0;
			if (m_FECapabilitiesContainer != null)
				retVal = m_FECapabilitiesContainer.AutoFeGainStepInDB;
			return retVal;
			}
		}

		/// <summary>
		/// Fallback range with no FE container: -44 to 12 dB.
		/// </summary>
		public virtual double AutoFeGainMax
		{ get {
			  double retVal = 12.0;
			  if (m_FECapabilitiesContainer != null)
				retVal = m_FECapabilitiesContainer.AutoFeGainMax;
			  return retVal;
			}
		}

		public virtual double AutoFeGainMin
		{ get {
			  double retVal = -44.0;
			  if (m_FECapabilitiesContainer != null)
				retVal = m_FECapabilitiesContainer.AutoFeGainMin;
			  return retVal;
			}
		}

		public virtual bool AutoRfRangePresent
		{
			get 
			{ 
				bool retVal = false;
				if (m_FECapabilitiesContainer != null)
					retVal = m_FECapabilitiesContainer.AutoRfRangePresent;
				return retVal;
			}
		}

		public virtual bool FeElectAttenuatorPresent
		{
			get 
			{ 
				bool retVal = false;
				if (m_FECapabilitiesContainer != null)
					retVal = m_FECapabilitiesContainer.FeElectAttenuatorPresent;
				return retVal;
			}
		}

        /// <summary>
        /// Fallbacks with no FE container: 1 dB step, -34 maximum and -3 minimum.
        /// </summary>
        public virtual double FeElectAttenuatorStepInDB
        { get { 
		        double retVal = 1.0;
		        if (m_FECapabilitiesContainer != null)
			        retVal = m_FECapabilitiesContainer.FeElectAttenuatorStepInDB;
		        return retVal;
		        }
        }

        public virtual double FeElectAttenuatorMax
        { get {
		        double retVal = -34.0;
		        if (m_FECapabilitiesContainer != null)
			        retVal = m_FECapabilitiesContainer.FeElectAttenuatorMax;
		        return retVal;
		        }
        }

        public virtual double FeElectAttenuatorMin
        { get {
		        double retVal = -3.0;
		        if (m_FECapabilitiesContainer != null)
			        retVal = m_FECapabilitiesContainer.FeElectAttenuatorMin;
		        return retVal;
		        }
        }

		public virtual bool AuxIFOutPresent
		{ 
			get { return m_AuxIFOutPresent; } 
			set	{ m_AuxIFOutPresent = true; }
		}

		/// <summary>
		/// Depends only on whether a ToronadoVideoOut object was bound, not on any property of it.
		/// </summary>
		public virtual bool AnalogOutPresent
		{
			get
			{
				bool retVal = false;
				if (m_ToronadoVideoOut != null)
				{
					retVal = true;
				}
				return retVal;
			}
		}

		/// <summary>
		/// True only when the video output is bound and is not T2 hardware; an unbound output reads
		/// false.
		/// </summary>
		public virtual bool SVideoOnlyAvailable
		{
			get
			{
				bool retVal = false;
				if (m_ToronadoVideoOut != null)
				{
					retVal = !m_ToronadoVideoOut.isT2Hardware;
				}
				return retVal;
			}
		}

		public virtual bool ExternalMixingSupported
		{
			get 
			{
				bool retVal = false;
				if (m_Synthesizer != null)
					retVal = m_Synthesizer.ExternalMixingSupported;

				return retVal;
			}
		}

		public virtual bool FastPowerEnabled
		{
			get
			{
				return m_fastPowerEnabled;
			}
		}

		public virtual bool HwAcceleratedFastPowerEnabled
		{
			get
			{
				return m_hwAcceleratedFastPowerEnabled;
			}
		}
	
		#region BBIQ capabilities

		public virtual bool BBIQHwEnabled
		{ get { return m_BBIQHwEnabled; } }

		/// <summary>
		/// All three conditions are needed, so a bound gain pair with BBIQ disabled in cal data
		/// still reads false.
		/// </summary>
		public virtual bool BBIQHWPresent
		{ get { return (m_BBIQGainI != null && m_BBIQGainQ != null && m_BBIQHwEnabled); } }

		public virtual double BBIQGainIMin
		{ get { 
			double retVal = 0.0;
			if (m_BBIQGainI != null)
				retVal = m_BBIQGainI.MinValue;
			return retVal;
			} 
		}

		public virtual double BBIQGainIMax
		{ get { 
			double retVal = 0.0;
			if (m_BBIQGainI != null)
				retVal = m_BBIQGainI.MaxValue;
			return retVal;
			} 
		}

		public virtual double BBIQGainIMultiplier
		{ get { 
			double retVal = 0.0;
			if (m_BBIQGainI != null)
				retVal = m_BBIQGainI.Multiplier;
			return retVal;
			} 
		}

		public virtual double BBIQGainQMin
		{ get { 
			double retVal = 0.0;
			if (m_BBIQGainQ != null)
				retVal = m_BBIQGainQ.MinValue;
			return retVal;
			} 
		}

		public virtual double BBIQGainQMax
		{ get { 
			double retVal = 0.0;
			if (m_BBIQGainQ != null)
				retVal = m_BBIQGainQ.MaxValue;
			return retVal;
			} 
		}

		public virtual double BBIQGainQMultiplier
		{ get { 
			double retVal = 0.0;
			if (m_BBIQGainQ != null)
				retVal = m_BBIQGainQ.Multiplier;
			return retVal;
			} 
		}


		public virtual double MinBBIQ1ChBW
		{ get { return m_MinBBIQ1ChBW; } }
		
		public virtual double MaxBBIQ1ChBW
		{ get { return m_MaxBBIQ1ChBW; } }

		#endregion

		#region Internal TG specific properties
		public virtual bool InternalTGState
		{ get { return m_InternalTGState; } }

		public virtual bool InternalTGRFOn
		{ get { return m_InternalTGRFOn; } }

		public virtual double MinInternalTGOutputLevel
		{ get { return m_MinInternalTGOutputLevel; } }

		public virtual double MaxInternalTGOutputLevel
		{ get { return m_MaxInternalTGOutputLevel; } }

		public virtual int MinInternalTGAtten
		{ get { return m_MinInternalTGAtten; } }

		public virtual int MaxInternalTGAtten
		{ get { return m_MaxInternalTGAtten; } }

		public virtual double MinInternalTGFreq
		{ get { return m_MinInternalTGFreq; } }

		public virtual double MaxInternalTGFreq
		{ get { return m_MaxInternalTGFreq; } }

		public virtual double MinInternalTGSweepTime
		{ get { return m_MinInternalTGSweepTime; } }

		public virtual double MaxInternalTGSweepTime
		{ get { return m_MaxInternalTGSweepTime; } }

		public virtual int MinInternalTGDACValue
		{ get { return m_MinInternalTGDACValue; } }

		public virtual int MaxInternalTGDACValue
		{ get { return m_MaxInternalTGDACValue; } }

		public virtual double TGCutOffPoint
		{ get { return m_TGCutOffPoint; } }

		public virtual double LOOverSweptLimitFreq
		{ get { return m_LOOverSweptLimitFreq; } }

		#endregion

		#region Other existence properties
		
		public virtual bool Trigger2Present
		{ get { return m_Trigger2Present; } }
		
		public virtual bool MechAttenPresent
		{ get { return m_MechAttenPresent; } }

		public virtual bool TGPresent
		{
			get { return m_TGPresent; }
			set { m_TGPresent = value; }
		}

		public virtual bool RFIOControlPresent
		{ get { return (m_RFIOControl != null); } }

		#endregion

		#region RFPreselector Capabilities
		public virtual bool RFPreselectorHWPresent
		{
			get {return m_RFPreselectorHWPresent; }
			set {m_RFPreselectorHWPresent = value; }
		}
		public virtual string[] RFPreselectorFilterFreqRange
		{
			get {return m_RFPreselFilterFreqRange; }
			set {m_RFPreselFilterFreqRange = value; }
		}
		public virtual double MaxRfPreselFrequency {
			get {return m_MaxRfPreselFrequency; }
		}
		#endregion RFPreselector Capabilities

		#region Alignment status
		public virtual bool NFECalFilesCalibrated
		{
			get
			{
				return m_NFECalFilesCalibrated;
			}
		}
		#endregion

		#region FrequencyRefCapabilities Properties
		
		public FrequencyRefCapabilitiesContainer FrequencyRefCapabilities
		{
			get { return m_FreqRefCapabilitiesContainer; }
		}
		#endregion

		#region Realtime SA windows
		public ArrayList RTSAWindows
		{
			get { return m_RtsaWindows; }
		}

		public ArrayList FMTWindows
		{
			get { return m_FmtWindows; }
		}
		#endregion

		#region chirp sweep properties

		/// <summary>
		/// Reads false when no chirp config is bound, and the setter does nothing in that case, so
		/// a write of true may not read back as true.
		/// </summary>
		public virtual bool ChirpSweepEnabled
		{
			get
			{
				bool retVal = false;
				if (m_ChirpSweepConfig != null)
					retVal = m_ChirpSweepConfig.UseChirpFilter;

				return retVal;
			}
			set
			{
				if (m_ChirpSweepConfig != null)
					m_ChirpSweepConfig.UseChirpFilter = value;
			}
		}

		#endregion

		#region Internal Source capability properties
		public virtual bool InternalSourcePresent
		{
			get {return m_InternalSourcePresent; }
			set {m_InternalSourcePresent = value; }
		}

		public virtual ulong SourceArbMemorySizeBytes
		{
			get {return m_SourceArbMemorySizeBytes; }
			set {m_SourceArbMemorySizeBytes = value; }
		}

		public virtual double SourceArbSampleRateMaximum
		{
			get {return m_SourceArbSampleRateMaximum; }
			set {m_SourceArbSampleRateMaximum = value; }
		}

		public virtual bool SourceListSequence
		{
			get {return m_SourceListSequence; }
			set {m_SourceListSequence = value; }
		}

		public virtual bool SourcePowerSearch
		{
			get {return m_SourcePowerSearch; }
			set {m_SourcePowerSearch = value; }
		}

		public virtual bool SourceRuntimeScalingSupported
		{
			get {return m_SourceRuntimeScalingSupported; }
			set {m_SourceRuntimeScalingSupported = value; }
		}

		/// <summary>
		/// False when no list sequence generator is bound.
		/// </summary>
		public virtual bool IsIncrementalPowerUpdatesSupported
		{
			get
			{
				bool retVal = false;
				if (m_ListSeqGenerator != null)
					retVal = m_ListSeqGenerator.IsIncrementalPowerUpdatesSupported;


				return retVal;
			}
		}

		public virtual bool IsTuneAndListenSupported
		{
			get {return m_IsTuneAndListenSupported; }
		}
		#endregion

		#endregion

		#region Public methods

		/// <summary>
		/// Order matters: these defaults and family-derived flags must exist before Bind, which may
		/// clear m_MechAttenPresent, and before cal file events overwrite the scalar fields.
		/// </summary>
		public HWCapabilitiesContainer() : base()
		{
			// we	need	to know what product we are.
			// We could have got this by qualifying the instance name in XML in the HW Mgr,
			// but since it's available elsewhere, and would anyway require maintenance hooks in the product family,
			// better to get it from known mechanisms.

			PathModelOptions pathModelOptions = PathModelOptions.Instance;

			m_MinFreq = 0.0;
			m_MaxFreq = 0.0;
			m_MinIFBWFlat = 0.0;
			m_MaxIFBWFlat = 0.0;
			m_MaxRFInputLevel = 0.0;
			m_ACInputCoupling = true;
			m_EAtten = false;
			m_EAttenMaxFreq = 0.00;
			m_RFPreamp = false;
			m_RFPreampMaxFreq = 0.0;
			m_RFPreampMinFreq = 0.0;
			m_RFPreampRFPreselMinFreq = 0.0;

			m_UWPreamp = false;
			m_UWPreampMaxFreq = 0.0;

			m_BBIQHwEnabled = false;
			m_MinBBIQ1ChBW = 0.0;
			m_MaxBBIQ1ChBW = 0.0;

			m_InternalTGState = false;
			m_InternalTGRFOn = false;
			m_MinInternalTGOutputLevel = 0.0;
			m_MaxInternalTGOutputLevel = 0.0;
			m_MinInternalTGAtten = 0;
			m_MaxInternalTGAtten = 0;
			m_MinInternalTGFreq = 0.0;
			m_MaxInternalTGFreq = 0.0;
			m_MinInternalTGSweepTime = 0.0;
			m_MaxInternalTGSweepTime = 0.0;
			m_MinInternalTGDACValue = 0;
			m_MaxInternalTGDACValue = 0;
			m_TGCutOffPoint = 0.0;

			m_LOOverSweptLimitFreq = 0.0;

			m_MaxRfPreselFrequency = 0.0;

			m_AuxIFOutPresent = false;
			m_TGPresent = false;

			m_RFPreselectorHWPresent = false;
			m_fastPowerEnabled = false;
			m_hwAcceleratedFastPowerEnabled = false;
			m_IsTuneAndListenSupported = true;

			m_DIFCapabilities = new ArrayList();
			m_TrigCapabilities = new ArrayList();

			if (pathModelOptions != null)
			{
				// Family "CXA" gets a mechanical attenuator only with option 513, 514 or 526 and
				// never gets a second trigger; "CXI" gets neither; every other family gets both.
				if (pathModelOptions.ProductFamily.Equals("CXA"))
				{
					if (pathModelOptions.IsOption("513") ||
						pathModelOptions.IsOption("514") ||
						pathModelOptions.IsOption("526"))
					{
						m_MechAttenPresent = true;
					}
					else
					{
						m_MechAttenPresent = false;
					}

					m_Trigger2Present = false;
				}
				else if (pathModelOptions.ProductFamily.Equals("CXI"))
				{
					m_Trigger2Present = false;
					m_MechAttenPresent = false;
				}
				else
				{
					m_Trigger2Present = true;
					m_MechAttenPresent = true;
				}

				// Any one of these five option strings turns AC coupling off; without them it
				// stays on.
				if (pathModelOptions.IsOption("550")			||
					pathModelOptions.IsOption("544")			||
					pathModelOptions.IsOption("543")			||
					pathModelOptions.IsOption("540")			||
					pathModelOptions.IsOption("532"))
				{
					m_ACInputCoupling = false;
				}
				else
				{
					m_ACInputCoupling = true;
				}

				// For "CXA" and "CXI", DC coupling follows the same three options as the CXA
				// mechanical attenuator rule; all other families always have it.
				if (pathModelOptions.ProductFamily.Equals("CXA") ||
					pathModelOptions.ProductFamily.Equals("CXI"))
				{
					if (pathModelOptions.IsOption("513") ||
						pathModelOptions.IsOption("514") ||
						pathModelOptions.IsOption("526"))
					{
						m_DCInputCoupling = true;
					}
					else
					{
						m_DCInputCoupling = false;
					}
				}
				else
				{
					m_DCInputCoupling = true;
				}

				// FP1 and FP2 are checked separately, so either fast power flag can be set without
				// the other.
				if (pathModelOptions.IsOption("FP1"))
				{
					m_fastPowerEnabled = true;
				}

				if (pathModelOptions.IsOption("FP2"))
				{
					m_hwAcceleratedFastPowerEnabled = true;
				}
			}

			// The TOI arrays start all zero; until a TOI cal file fills them, GetTOIData finds
			// slot 1 equal to slot 0 and reports a single break.
			m_TOIFrequencies = new double[MAXTOIFREQBREAKS];
			m_TOIRFPathNormal = new double[MAXTOIFREQBREAKS];
			m_TOIRFPathEAttenOrPreselectorBypass = new double[MAXTOIFREQBREAKS];
			m_TOIRFPathPreamp = new double[MAXTOIFREQBREAKS];
			m_TOIRFPathPreampAndPreselectorBypass = new double[MAXTOIFREQBREAKS];

			// Initial capacities only; both tables grow as entries are added.
			m_SynthCapabilities = new Hashtable(2);

			m_RtsaWindows = new ArrayList();
			m_FmtWindows = new ArrayList();

			m_SourceOutputPorts = new Hashtable(8);
		}

		#region LogicalMeasHW overrides

		/// <summary>
		/// Resolves each hardware object by name with an "as" cast, so a missing or differently
		/// typed object leaves its field null rather than throwing.
		/// </summary>
		public override void Bind(HardwareManager	hwMgr)
		{
			m_AifStepGain = hwMgr.GetHardware("AifStepGain") as Gain;
			m_BBIQGainI   = hwMgr.GetHardware("BBIQGainI") as GainRatio;
			m_BBIQGainQ   = hwMgr.GetHardware("BBIQGainQ") as GainRatio;

			m_RFIOControl         = hwMgr.GetHardware("RFIOControl")         as RFIOControl;
			m_ListSeqGenerator    = hwMgr.GetHardware("SacqListSeqGenerator") as SacqListSeqGenerator;
			m_ToronadoVideoOut    = hwMgr.GetHardware("ToronadoVideoOut") as ToronadoVideoOut;
			m_FECapabilitiesContainer    = hwMgr.GetHardware("FECapabilitiesContainer") as FECapabilitiesContainer;
			m_FreqRefCapabilitiesContainer = hwMgr.GetHardware("FrequencyRefCapabilitiesContainer") as FrequencyRefCapabilitiesContainer;
			m_Synthesizer		  = hwMgr.GetHardware("Synthesizer") as Synthesizer;
			m_NarrowBandAifSignalRoute = hwMgr.GetHardware("AifSignalRoute") as AifSignalRoute;
			m_MediumBandAifSignalRoute = hwMgr.GetHardware("MediumBandAifSignalRoute") as AifSignalRoute;
			m_WideBandAifSignalRoute  = hwMgr.GetHardware("WideBandAifSignalRoute") as AifSignalRoute;
			m_ChirpSweepConfig    = hwMgr.GetHardware("ChirpSweepConfig") as ChirpSweepConfig;

			// Clears the flag when no mechanical attenuator object exists, even where the
			// constructor's family rule set it; it never sets the flag to true.
			if (null == hwMgr.GetHardware("MechAttenuator"))
			{
				m_MechAttenPresent = false;
			}


			// Only subscribes here; the capability fields change when each cal file raises
			// ItemChanged, and a cal file that is not found is skipped, leaving its fields at the
			// constructor defaults.
			Agilent.SAPhysics.AlignData.CalFiles.HwCapabilitiesCalFile capCalFile = AlignDataFactory.Instance.GetCalFile("HWCapabilities") as Agilent.SAPhysics.AlignData.CalFiles.HwCapabilitiesCalFile;
			if (capCalFile != null)
				capCalFile.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.HwCapabilitiesCalFile.ItemChangedEventHandler(HWCapabilitiesRowChanged);

			Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile tmpCalFile = AlignDataFactory.Instance.GetCalFile("TOIFrequencies") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile;
			if (tmpCalFile != null)
				tmpCalFile.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(TOIFrequenciesRowChanged);

			// The four TOI path files feed their own arrays; every handler writes only the slot
			// named by the event index.
			tmpCalFile = AlignDataFactory.Instance.GetCalFile("TOIRFPathNormal") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile;
			if (tmpCalFile != null)
				tmpCalFile.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(TOIRFPathNormalRowChanged);

			tmpCalFile = AlignDataFactory.Instance.GetCalFile("TOIRFPathEAttenOrPreselectorBypass") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile;
			if (tmpCalFile != null)
				tmpCalFile.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(TOIRFPathEAttenOrPreselectorBypassRowChanged);

			tmpCalFile = AlignDataFactory.Instance.GetCalFile("TOIRFPathPreamp") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile;
			if (tmpCalFile != null)
				tmpCalFile.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(TOIRFPathPreampRowChanged);

			tmpCalFile = AlignDataFactory.Instance.GetCalFile("TOIRFPathPreampAndPreselectorBypass") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile;
			if (tmpCalFile != null)
				tmpCalFile.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(TOIRFPathPreampAndPreselectorBypassRowChanged);

			// This file drives only m_NFECalFilesCalibrated, through cf124RowChanged.
			tmpCalFile = AlignDataFactory.Instance.GetCalFile("cf124") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile;
			if (tmpCalFile != null)
				tmpCalFile.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(cf124RowChanged);
		}

		/// <summary>
		/// Returns one hashtable per trigger in insertion order; each is a shallow Hashtable.Clone,
		/// so adding or removing keys does not touch the container, but shared values are not
		/// copied.
		/// </summary>
		public Hashtable[] GetAllTriggerCapabilities()
		{
			int i = 0;
			Hashtable [] retVal = new Hashtable[m_TrigCapabilities.Count];
			IEnumerator e = m_TrigCapabilities.GetEnumerator();
			while(e.MoveNext()) 
			{ 
				TriggerCapabilitiesContainer curr = (TriggerCapabilitiesContainer)e.Current;
				retVal[i++] = curr.GetTriggerCapabilitiesHashTable().Clone() as Hashtable;
			}
			return retVal; 
		}

		/// <summary>
		/// Returns the first trigger whose name equals the argument by ordinal comparison, or null
		/// when none matches.
		/// </summary>
		public TriggerCapabilitiesContainer GetTriggerCapabilitiesByName(string name)
		{
			TriggerCapabilitiesContainer retVal = null;
			IEnumerator e = m_TrigCapabilities.GetEnumerator();
			while(e.MoveNext()) 
			{ 
				// If no trigger name matches, retVal stays null.
				TriggerCapabilitiesContainer curr = (TriggerCapabilitiesContainer)e.Current;
				if (String.Equals(curr.GetTriggerName() , name))
				{
					retVal = curr;
					break;
				}
			}
			return retVal;
		}

		public void AddTriggerCapabilities(TriggerCapabilitiesContainer trigCapability)
		{
			m_TrigCapabilities.Add(trigCapability);
		}

		/// <summary>Get the Diven capability container given the type of Dif</summary>
		public DifCapabilitiesContainer GetDifCapabilitiesContainer(DifCapabilitiesSpecifier which)
		{
			// Scans the whole list even after a match so that a second match can be detected.
			DifCapabilitiesContainer curr = null;
			DifCapabilitiesContainer retVal = null;
			IEnumerator e = m_DIFCapabilities.GetEnumerator();
			while(e.MoveNext()) 
			{ 
				curr = (DifCapabilitiesContainer)e.Current;
				if (which.Matches(curr))
				{
					if (retVal == null)
					{
						retVal = curr;
					}
					else
					{
						// More than one match throws, as does no match at all below; callers get
						// exactly one container or an exception, never null.
						throw new Exception("Ambiguous match for DIF capability");
					}
				}
			}

			if (retVal == null)
			{
				throw new Exception("Match failure for DIF capability");
			}

			return retVal; 
		}

		public DifCapabilitiesContainer[] GetAllDifsByType(IFTypes ifType)
		{
			// Auto is searched as Analysis; the comparison is against the enum member's name as a
			// string.
			IFTypes searchIFType = ifType;
			if(searchIFType == IFTypes.Auto)
            {
				searchIFType = IFTypes.Analysis;
            }
			ArrayList selectedDifs = new ArrayList();

			IEnumerator difEnumeror = m_DIFCapabilities.GetEnumerator();
			while(difEnumeror.MoveNext())
			{
				DifCapabilitiesContainer difs = (DifCapabilitiesContainer)difEnumeror.Current;
				// The exact type test leaves out swept DIF containers held in the same list; with
				// no match the result is an empty array.
				if (difs.GetType() == typeof(DifCapabilitiesContainer) &&
                    String.Equals(difs.IFType, searchIFType.ToString()))
				{
					selectedDifs.Add(difs);
				}
			}

            return selectedDifs.ToArray(typeof(DifCapabilitiesContainer)) as DifCapabilitiesContainer[];
		}

		public DifCapabilitiesContainer GetNewDifCapabilityContainer()
		{
			// The new container is registered before it is returned, so the caller fills in its
			// values afterward and later lookups see them.
			DifCapabilitiesContainer newCapabilities = new DifCapabilitiesContainer(this);
			m_DIFCapabilities.Add(newCapabilities);
			return newCapabilities;
		}

		public SweptDifCapabilitiesContainer GetNewSweptDifCapabilityContainer()
		{
			// Stored in the same list as the base containers; GetSweptDifCapabilityContainer finds
			// it by type.
			SweptDifCapabilitiesContainer newCapabilities = new SweptDifCapabilitiesContainer(this);
			m_DIFCapabilities.Add(newCapabilities);
			return newCapabilities;
		}

		public Hashtable[] GetDifCapabilities()
		{
			Hashtable[] difCapabilities = new Hashtable[m_DIFCapabilities.Count];
			int i = 0;
			IEnumerator e = m_DIFCapabilities.GetEnumerator();
			while(e.MoveNext()) 
			{ 
				DifCapabilitiesContainer curr = (DifCapabilitiesContainer)e.Current;
				// Shallow clone per container, in the list's insertion order.
				difCapabilities[i++] = curr.hashTable.Clone() as Hashtable; 
			}
			return difCapabilities; 
		}

		/// <summary>Retrieve an array of capabilities.</summary>
		public DifCapabilitiesContainer[] GetDifCapabilitiesContainers()
		{
			// Unlike GetDifCapabilities, these are the live container objects, not copies.
			DifCapabilitiesContainer[] difCapabilities = new DifCapabilitiesContainer[m_DIFCapabilities.Count];
			int i = 0;
			IEnumerator e = m_DIFCapabilities.GetEnumerator();
			while(e.MoveNext()) 
			{ 
				difCapabilities[i++] = (DifCapabilitiesContainer)e.Current;
			}
			return difCapabilities; 
		}

		/// <summary>
		/// Returns the first swept container in insertion order, or null when none was created.
		/// </summary>
		public SweptDifCapabilitiesContainer GetSweptDifCapabilityContainer()
		{
			SweptDifCapabilitiesContainer newCapabilities = null;
			IEnumerator e = m_DIFCapabilities.GetEnumerator();
			while(e.MoveNext()) 
			{ 
				newCapabilities = e.Current as SweptDifCapabilitiesContainer;
				if (newCapabilities != null)
					break;
			}
			return	newCapabilities;
		}
		#endregion

		/// <summary>encapsulate the definitions of the IF path for the requested IFType in a single struct</summary>
		public IFPathSelection GetIFPathSelection(IFTypes ifType)
		{
			IFPathSelection retVal = null;

			DifCapabilitiesContainer difCapabilities = null;
			AifSignalRoute aifSignalRoute = null;

			// Wideband uses the wideband route, MedRes the medium band route, and every other IF
			// type, Auto included, the narrow band route.
			switch (ifType) 
			{
				case IFTypes.Wideband:
					aifSignalRoute = m_WideBandAifSignalRoute;
					break;
				case IFTypes.MedRes: 
					aifSignalRoute = m_MediumBandAifSignalRoute;
					break;
				case IFTypes.Analysis: 
				case IFTypes.Auto:
				case IFTypes.Fast: 
				case IFTypes.Special: 
				default:
					aifSignalRoute = m_NarrowBandAifSignalRoute;
					break;
			}

			// No match or an ambiguous match throws here, so a null result from this method comes
			// only from the selected route not having been bound.
			difCapabilities = 	GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(ifType));

			if (aifSignalRoute != null && difCapabilities != null)
			{
				retVal = new IFPathSelection(aifSignalRoute, difCapabilities.IFFreq, difCapabilities.IFFreqList);
			}

			return retVal;
		}

		public double[] GetTOIData()
		{
			// The break count is the first index whose frequency equals the one before it, or 20
			// when none does. Example: frequencies 1e9, 2e9, 2e9, ... stop at index 2, giving
			// Count 2; all zeros stop at index 1, giving Count 1.
			int NumTOIBreaks = 1;
			for (; NumTOIBreaks < MAXTOIFREQBREAKS; NumTOIBreaks++)
			{
				// the TOI frequency breaks are guaranteed to be ascending
				if (m_TOIFrequencies[NumTOIBreaks] == m_TOIFrequencies[NumTOIBreaks - 1])
				{
					break;
				}
			}
			// NumTOIBreaks is now either 20 or the index of the first element that is the same as its predecessor
			int Count = NumTOIBreaks;
			// Five values per break, in this order: frequency, normal path, EAtten or preselector
			// bypass path, preamp path, preamp with preselector bypass path. Count 2 yields 10
			// values.
			double[] TOIData = new double[Count * 5];
			int i = 0;
			int j = 0;
			for (; i < Count; i++)
			{
				TOIData[j++] = m_TOIFrequencies[i];
				TOIData[j++] = m_TOIRFPathNormal[i];
				TOIData[j++] = m_TOIRFPathEAttenOrPreselectorBypass[i];
				TOIData[j++] = m_TOIRFPathPreamp[i];
				TOIData[j++] = m_TOIRFPathPreampAndPreselectorBypass[i];
			}

			return TOIData;
		}

		#region GetCapabilities overrides
		/// <summary>Add or replace the LO capabilities for the given LO keyword</summary>
		public void AddLOCapabilities(string key, string[] loInfo)
		{
			// An existing key has its value replaced, so each LO keyword keeps a single entry.
			if (m_SynthCapabilities.ContainsKey(key))
				m_SynthCapabilities[key] = loInfo;
			else
				m_SynthCapabilities.Add (key, loInfo);
		}

		/// <summary>Get the LO capabilities keyed by LO keyword</summary>
		public System.Collections.Hashtable GetLOCapabilities()
		{
			// Returns the internal table itself; caller changes show up in later calls.
			return m_SynthCapabilities;
		}


		public System.Collections.Hashtable[] GetUSBDevicesInfo()
		{
			return UsbDevicesContainer.Instance.GetUsbDevicesInfo();
		}

		#endregion GetUSBDevices Capabilities
		#region chirp

		/// <summary>
		/// Returns null when no chirp config is bound; a C# using statement accepts a null resource
		/// and simply skips the dispose.
		/// </summary>
		public IDisposable SuspendChirpFiltering()
		{
			if (m_ChirpSweepConfig != null)
				return m_ChirpSweepConfig.SuspendChirpFiltering();
			else
				return null;
		}

		#endregion

		#region Realtime SA windows
		public void AddRtsaWindow(string Name, FFTWindowType TheType, int windowLength, double rbwRatio, double maxIFBW)
		{
			// RTSA entries always include a name, so the helper stores maxIFBW under "MaxIFBW".
			AddWindowToArrayList(m_RtsaWindows, Name, TheType, windowLength, rbwRatio, maxIFBW);
		}

		public void AddFmtWindow(FFTWindowType TheType, int windowLength, double maxSampleRate)
		{
			// A null name and double.MinValue as the ratio make the helper omit "Name" and
			// "RBWRatio" and store the limit under "MaxSampleRate".
			AddWindowToArrayList(m_FmtWindows, null, TheType, windowLength, double.MinValue, maxSampleRate);
		}
		#endregion

		#region Internal Source capability methods
		public void AddSourceOutputPort(CRFSourceRFIO outputPort, double maxAmplitude)
		{
			Hashtable table = new Hashtable(1);
			table.Add("AmplitudeMax", maxAmplitude);
			// Hashtable.Add throws on a port that is already present, so each port can be added
			// only once.
			m_SourceOutputPorts.Add(outputPort, table);
		}

		public Hashtable GetSourceOutputPorts()
		{
			return m_SourceOutputPorts;
		}
		#endregion
		#endregion

		#region Realtime SA windows private helpers
		protected void AddWindowToArrayList(ArrayList list, string Name, FFTWindowType TheType, int windowLength, double  rbwRatio, double maxValue)
		{
			Hashtable	windowDescription = new Hashtable();

			// A null name marks an FMT window: the name is left out and the limit is stored under
			// "MaxSampleRate" instead of "MaxIFBW".
			if (Name != null)
				windowDescription.Add("Name", Name);

			windowDescription.Add("Enum", TheType);
			windowDescription.Add("Length", windowLength);

			// double.MinValue means no ratio, so an RTSA call that passes that exact value also
			// gets no "RBWRatio" entry.
			if (rbwRatio != double.MinValue)
				windowDescription.Add("RBWRatio", rbwRatio);

			if (Name != null)
				windowDescription.Add("MaxIFBW", maxValue);
			else
				windowDescription.Add("MaxSampleRate", maxValue);

			list.Add(windowDescription);
		}
	
		#endregion


		#region Private methods
		///<summary>event handler invoked when the HWCapabilities file is updated. Reloads data members from the file.</summary>
		private void HWCapabilitiesRowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.HwCapabilitiesChangedEventArgs e)
		{
			// A null argument is ignored. Otherwise every cal-driven scalar is overwritten from
			// the row in one pass; the coupling, trigger and mechanical attenuator presence flags
			// are not in the row and keep their constructor or Bind values.
			if (e != null)
			{
				m_MinFreq = e.Row.MinFreq;
				m_MaxFreq = e.Row.MaxFreq;
				m_MinIFBWFlat = e.Row.MinIFBW;
				m_MaxIFBWFlat = e.Row.MaxIFBW;
				m_MaxRFInputLevel = e.Row.MaxRFInputLevel;
				m_MinMechAtten = e.Row.MinMechAtten;
				m_MaxMechAtten = e.Row.MaxMechAtten;
				m_MechAttenStep = e.Row.MechAttenStep;
				m_MinEAtten = e.Row.MinEAtten;
				m_MaxEAtten = e.Row.MaxEAtten;
				m_EAtten = e.Row.EAtten;
				m_EAttenMaxFreq = e.Row.EAttenMaxFreq;
				m_EAttenStep = e.Row.EAttenStep;
				m_RFPreamp = e.Row.RFPreamp;
				m_RFPreampMaxFreq = e.Row.RFPreampMaxFreq;
				m_UWPreamp = e.Row.UWPreamp;
				m_UWPreampMaxFreq = e.Row.UWPreampMaxFreq;
				m_BBIQHwEnabled = e.Row.BBIQHwEnabled;
				m_MinBBIQ1ChBW = e.Row.MinBBIQ1ChBW;
				m_MaxBBIQ1ChBW = e.Row.MaxBBIQ1ChBW;
				m_InternalTGState = e.Row.InternalTGState;
				m_InternalTGRFOn = e.Row.InternalTGRFOn;
				m_MinInternalTGOutputLevel = e.Row.MinInternalTGOutputLevel;
				m_MaxInternalTGOutputLevel = e.Row.MaxInternalTGOutputLevel;
				m_MinInternalTGAtten = e.Row.MinInternalTGAtten;
				m_MaxInternalTGAtten = e.Row.MaxInternalTGAtten;
				m_MinInternalTGFreq = e.Row.MinInternalTGFreq;
				m_MaxInternalTGFreq = e.Row.MaxInternalTGFreq;
				m_MinInternalTGSweepTime = e.Row.MinInternalTGSweepTime;
				m_MaxInternalTGSweepTime = e.Row.MaxInternalTGSweepTime;
				m_MinInternalTGDACValue = e.Row.MinInternalTGDACValue;
				m_MaxInternalTGDACValue = e.Row.MaxInternalTGDACValue;
				m_TGCutOffPoint = e.Row.TGCutOffPoint;
				m_LOOverSweptLimitFreq = e.Row.LOOverSweptLimitFreq;
				m_RFPreampMinFreq = e.Row.RFPreampMinFreq;
                m_RFPreampRFPreselMinFreq = e.Row.RFPreampRFPreselMinFreq;

				m_MaxRfPreselFrequency = e.Row.MaxRFPreselFreq;
				m_IsTuneAndListenSupported = e.Row.IsTuneAndListenSupported;
			}
		}

		private void TOIFrequenciesRowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			// Cal file indexes are 1-based: index 1 goes to slot 0 and index 20 to slot 19; index
			// 0, negative indexes and indexes above 20 are ignored.
			int row = e.Index;
			if (row <= 0 || row > 20)
			{
				return;
			}
			row--;
			double val = e.Value;

			m_TOIFrequencies[row] = val;
		}

		private void TOIRFPathNormalRowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			// Same 1-based mapping and range check as the frequency handler; each array fills
			// independently, so GetTOIData pairs values only by slot.
			int row = e.Index;
			if (row <= 0 || row > 20)
			{
				return;
			}
			row--;
			double val = e.Value;

			m_TOIRFPathNormal[row] = val;
		}

		private void TOIRFPathEAttenOrPreselectorBypassRowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			// Same index rule, for the EAtten or preselector bypass column.
			int row = e.Index;
			if (row <= 0 || row > 20)
			{
				return;
			}
			row--;
			double val = e.Value;

			m_TOIRFPathEAttenOrPreselectorBypass[row] = val;
		}

		private void TOIRFPathPreampRowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			// Same index rule, for the preamp column.
			int row = e.Index;
			if (row <= 0 || row > 20)
			{
				return;
			}
			row--;
			double val = e.Value;

			m_TOIRFPathPreamp[row] = val;
		}


		private void TOIRFPathPreampAndPreselectorBypassRowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			// Same index rule, for the preamp with preselector bypass column.
			int row = e.Index;
			if (row <= 0 || row > 20)
			{
				return;
			}
			row--;
			double val = e.Value;

			m_TOIRFPathPreampAndPreselectorBypass[row] = val;
		}

		private void cf124RowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			// Only index 1 is used, and other indexes leave the flag unchanged. A value of exactly
			// 1.0 sets the flag; any other value, 0.999 for example, clears it.
			int index = e.Index;
			if (index == 1)
			{
				double val = e.Value;
				if (val == 1.0)
				{
					m_NFECalFilesCalibrated = true;
					return;
				}

				m_NFECalFilesCalibrated = false;
			}
		}

		#endregion
	}
}
