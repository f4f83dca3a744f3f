/*
 * DESCRIPTION: Parent Physics Driver for Multi Mode Physics Code
 */
using System;
using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// Worker Class to emulate the Seasilite.DLL
    /// </summary>
	public abstract class Preselector : SweptLogicalMeasHW
	{
        // Not in the xml
        public abstract PreselectorRouteSelectEnum PreselectorRoute { get; set; }
        public abstract double UserCenterFrequencyInHz { get; set; }
        public abstract double UserSpanInHz { get; set; }
        public abstract bool ParkPreselector { get; set; }
        public abstract double PreselectorAdjustInHz { get; set; }
        public abstract double PreselectorCurrentTemperatureInDegC { get; set; }
        public abstract bool PreselectorBypassPresent { get; }
        public abstract PreselectorSweepAccuracyModeEnum PreselectorSweepAccuracyMode { get; set; }
        public abstract UInt32 FreqReg { get; set; }
        public abstract double FreqStep { set; }

        // we need to expose this piece of information since we know that UserCenterFrequency/RFPreselFreqStep won't result in
        // a increasing freqReg which we need for typewriter event and step interfaces
        public abstract double RFPreselFreqStep { set; }
        /// <summary>
        /// Initialization Methods
        /// </summary>
        abstract public void PreviewFullSweep(SweepSegmentInfo[] segments);
        abstract public void InitializeFullSweep(SweepSegmentInfo[] segments);
        abstract public void SetupSweep(SweepSegmentInfo segment);
        abstract public double GetScanUpTimeForESCInSecs(double tgStartFreq, double tgStopFreq);
        abstract public double MaximumSweepRate(SweepSegmentInfo[] segments);

        /// <summary>
        /// The default BFC span limit is 600 kHz. The sweep-rate table starts empty and is filled
        /// by derived classes.
        /// </summary>
        public Preselector()
        {
            m_ExternalMixingBypass = false;
            m_BfcSpanLimit = 600e3;
            m_SavedMaxSweepRates = new System.Collections.Hashtable();
            m_enableDebugOutput = false;
        }
        
        // Debug output flag - set to true to print clock counts to debug stream
        public bool EnableDebugOutput
        {
            get { return m_enableDebugOutput; }
            set {m_enableDebugOutput = value;}
        }

        // Global Variables
        protected PreselectorSegment[] m_PreselectorSegments; //Analyzer should set this with extra mixer data, but this can be set for direct checks
        public PreselectorSegment[] PreselectorSegments
        {
            get { return m_PreselectorSegments; }
            set { m_PreselectorSegments = value; }
        }

        protected double m_UserStartFrequency;
        protected double m_UserStopFrequency;
        protected double m_BfcSpanLimit;
        protected bool m_ExternalMixingBypass;
        protected double m_firstIfFrequency;
        protected bool m_WidebandFilterRoute;
        protected System.Collections.Hashtable m_SavedMaxSweepRates;
        protected bool m_enableDebugOutput;

        // External Mixing Bypass
        public bool ExternalMixingBypass
        {
            get { return m_ExternalMixingBypass; }
            set { m_ExternalMixingBypass = value; }
        }
        //Preselecter low noise
        public virtual bool PreselectorLowNoise
        {
            get { return false; }
            set { }
        }
        // Delay from preselector DAC to analyzer detection
        public virtual double SystemDelay
        {
            get { return 0.0; }
        }
        
        // User Frequency Settings
        public virtual double UserStartFrequency
        {
            get { return m_UserStartFrequency; }
            set { m_UserStartFrequency = value; }
        }

        public virtual double UserStopFrequency
        {
            get { return m_UserStopFrequency; }
            set { m_UserStopFrequency = value; }
        }
        public virtual double BfcSpanLimit
        {
            get { return m_BfcSpanLimit; }
            set { m_BfcSpanLimit = value; }
        }

        public double FirstIfFrequency
        {
            get { return m_firstIfFrequency; }
            set { m_firstIfFrequency = value; }
        }

        /// <summary>
        /// This method comes from Olympus B1280 project where the real preselector max sweep rate
        /// depends on DSP scan time - which depends on different user sweep features.
        /// In Bluebird, however, simply using the saved value in GetMaximumSweepRate suffices to return
        /// correct max sweep rate in each of the configurations (because clamping preselector to lower 
        /// sweep rates only happen in low noise mode which is never used in EMI and software
        /// already clamps swp'd sweep rate in the min function when calling GetMaximumSweepRate + Preselector)
        /// </summary>
        public double GetMaximumSweepRate(int bandLock, bool accyMode, bool gatedMode, double stopFrequency, bool preselectorRouted)
        {
            // COMMON_DSP_PEAK_SCAN_RATE means the rate is unlimited when the preselector is
            // bypassed.
            double maximumSweepRate = 0.0;
            const double COMMON_DSP_PEAK_SCAN_RATE = double.MaxValue;

            if (preselectorRouted)
            {
                // Check for valid saved sweeprate
                int hashKey = AssembleMaximumSweepRatesHashKey(bandLock, accyMode, gatedMode);
                // The unboxing cast throws if no rate was saved for this key, because a missing
                // Hashtable entry is null.
                double maxSweepRate = (double)m_SavedMaxSweepRates[hashKey];

                maximumSweepRate = clampPreselectorSweepRate(maxSweepRate, accyMode, gatedMode, stopFrequency);
            }
            else
            {
                maximumSweepRate = COMMON_DSP_PEAK_SCAN_RATE;
            }

            return maximumSweepRate;
        }

        /// <summary>
        /// This method coerced calculated maximum sweep rate according to the current preselector
        /// sweepfeatures, which sometimes lower max sweep rate.  Only B1280 Olympus has such functions implemented to
        /// take advantage of 'slower' sweep scenarios to coerce a possible higher maximum sweep rate
        /// </summary>
        /// <param name="sweepRate">maximum sweep rate previously calculated based on preselector normal feature</param>
        /// <param name="accyMode">is sweep accuracy on?</param>
        /// <param name="gatedMode">is it gated sweep?</param>
        /// <param name="stopFrequency">stop frequency of the current sweep</param>
        /// <returns></returns>
        protected virtual double clampPreselectorSweepRate(double sweepRate, bool accyMode, bool gatedMode, double stopFrequency)
        {
            return sweepRate;
        }

        /// <summary>
        /// Band, accuracy and gated flags are packed into one key. For example, band 3 with
        /// accuracy and gating gives 1103. This stays unique only while band indices are below 100.
        /// </summary>
        protected int AssembleMaximumSweepRatesHashKey(int mixingBand, bool accuracyMode, bool gatedMode)
        {
            int key = mixingBand;

            // If gated and/or accymode add a number to push it out of valid band index range
            if (accuracyMode)
            {
                key += 100;
            }

            // This should not be an issue since the peak rate saved in the rates table is the same for normal and gated
            if (gatedMode)
            {
                key += 1000;
            }

            return key;
        }

        // if this device is routed (mixer<16Ghz, lowBand), abort processes, disable states machines, etc. We need to be physically sure that the device logic is reset when we abort a sweep,
        // so there are no revival sweeps because of some quirk in this device.
        public abstract void DisableStateMachine();

        // Compute the freqCount4 frequency register value from a frequency value in hertz.  THe defined base classes
        // need this for their own use.
        protected abstract void LimitFreq(ref UInt32 freq);
        protected abstract UInt32 ComputeFreqCount4Register(double freqInHz);

        public enum PreselectorSweepAccuracyModeEnum
        {
            NormalSweepAccuracyMode,
            AccuracySweepAccuracyMode,
            AlignmentSweepAccuracyMode
        }

        public enum PreselectorRouteSelectEnum
        {
            Presel,
            PreselBypass
        }
    }
}
