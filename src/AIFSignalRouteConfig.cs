/*
 * Holds a plain copy of IF path, prefilter, ADC dither, trigger, gate and FFT window settings for
 * lower-level VSA code to read, with no checks or calculations of its own. The constructor fills
 * in starting values, each property reads or writes its backing field directly, and CopyFrom
 * overwrites every field from another instance. Dif40SignalRoute.SetupIFSignalPath reads IFGain
 * from an instance passed to it. Because the class is Serializable, every private field here is
 * part of its serialized form.
 */
using System;

using Agilent.Physics;
using Agilent.SAPhysics.RealTimeSA;
using Agilent.SAPhysics.IQPairs;

using HADS;


namespace HADS
{
    #region Classes

    /// <summary>
    /// Summary of class AIFSSignalRouteConfig
    /// This class is used primarily to store VSA measurement settings so that the lower level API can
    /// perform any necessary VSA math having to do with IF settings, as well as supporting the 
    /// filter manager.  This class is not expected to contain any intelligence, just a copy of all
    /// settings necessary for the lower level to handle VSA math, such as Reveal and removal of leading trigger delay, etc. 
    /// </summary>
    [Serializable]
    public class AIFSignalRouteConfig
    {
        #region "Private"
        /// <summary>
        /// Each field backs exactly one public property of the same name without the m_ prefix.
        /// Apart from that property, only the constructor and CopyFrom touch the field.
        /// </summary>
        private IFTypes m_IFType;
        private bool m_IFWide;
        private bool m_IFACPFilter;
        private PreFilterEnable m_PrefilterMode;
        private double m_PrefilterBW;
        private double m_IFBW;
        private RBWType m_IFBWShape;
        private double m_IFGain;
        private ADCDitherMode m_DitherMode;
        private TriggerSource m_TriggerSourceSetting;
        private GateSource m_GateTrigSource;
        private PeriodTrigSyncSource m_PeriodTrigSyncSource;
        private bool m_EMCTimeDomainMode;
        private bool m_IsDualAcquisition;
        private double m_SamplePeriod;
        private FFTWindowType m_FFTWindowType;
        private int m_FFTWindowLength;
        #endregion

        /// <summary>
        /// Default constructor
        /// </summary>
        public AIFSignalRouteConfig()
        {
            // Instantiate 
            m_IFType = IFTypes.NarrowIFPath;
            // The constructor sets twelve of the seventeen fields. m_IFACPFilter, m_IFBW,
            // m_IFBWShape, m_IsDualAcquisition and m_SamplePeriod keep their type defaults, so the
            // bools read false and the doubles read 0.0 until they are set or copied.
            m_IFWide = true;
            m_PrefilterMode = PreFilterEnable.Auto;
            m_PrefilterBW = 0.0;
            m_IFGain = 0.0;
            m_DitherMode = ADCDitherMode.DitherOff;
            m_TriggerSourceSetting = TriggerSource.Free;
            m_GateTrigSource = GateSource.Free;
            m_PeriodTrigSyncSource = PeriodTrigSyncSource.External;
            m_EMCTimeDomainMode = false;

            // Default FFT window.
            m_FFTWindowType = FFTWindowType.BlackmanHarris;
            // Zero is only the starting value. No property here checks or replaces it, so what a
            // zero length means is decided by the code that reads FFTWindowLength.
            m_FFTWindowLength = 0;
        }

        #region Get/set functions
        /// <summary>
        /// Like every property in this region, the setter stores the value with no range check and
        /// has no effect on any other field.
        /// </summary>
        public IFTypes IFType
        {
            get
            {
                return m_IFType;
            }
            set
            {
                m_IFType = value;
            }
        }

        public bool IFWide
        {
            get
            {
                return m_IFWide;
            }
            set
            {
                m_IFWide = value;
            }
        }

        public bool IsDualAcquisition
        {
            get
            {
                return m_IsDualAcquisition;
            }
            set
            {
                m_IsDualAcquisition = value;
            }
        }

        public double SamplePeriod
        {
            get
            {
                return m_SamplePeriod;
            }
            set
            {
                m_SamplePeriod = value;
            }
        }

        public bool IFACPFilter
        {
            get
            {
                return m_IFACPFilter;
            }
            set
            {
                m_IFACPFilter = value;
            }
        }

        public PreFilterEnable PrefilterMode
        {
            get
            {
                return m_PrefilterMode;
            }
            set
            {
                m_PrefilterMode = value;
            }
        }

        public double PrefilterBW
        {
            get
            {
                return m_PrefilterBW;
            }
            set
            {
                m_PrefilterBW = value;
            }
        }

        public double IFBW
        {
            get
            {
                return m_IFBW;
            }
            set
            {
                m_IFBW = value;
            }
        }

        public RBWType IFBWShape
        {
            get
            {
                return m_IFBWShape;
            }
            set
            {
                m_IFBWShape = value;
            }
        }

        /// <summary>
        /// The value is stored as given. Dif40SignalRoute.SetupIFSignalPath copies it into its own
        /// IF gain adjustment and then reports it through IFGainAdjust.
        /// </summary>
        public double IFGain
        {
            get
            {
                return m_IFGain;
            }
            set
            {
                m_IFGain = value;
            }
        }

        public ADCDitherMode DitherMode
        {
            get
            {
                return m_DitherMode;
            }
            set
            {
                m_DitherMode = value;
            }
        }

        public TriggerSource TriggerSourceSetting
        {
            get
            {
                return m_TriggerSourceSetting;
            }
            set
            {
                m_TriggerSourceSetting = value;
            }
        }

        public GateSource GateTrigSource
        {
            get
            {
                return m_GateTrigSource;
            }
            set
            {
                m_GateTrigSource = value;
            }
        }

        public PeriodTrigSyncSource PeriodTrigSyncSource
        {
            get
            {
                return m_PeriodTrigSyncSource;
            }
            set
            {
                m_PeriodTrigSyncSource = value;
            }
        }

        public bool EMCTimeDomainMode
        {
            get
            {
                return m_EMCTimeDomainMode;
            }
            set
            {
                m_EMCTimeDomainMode = value;
            }
        }

        public FFTWindowType FFTWindowType
        {
            get
            {
                return m_FFTWindowType;
            }
            set
            {
                m_FFTWindowType = value;
            }
        }

        public int FFTWindowLength
        {
            get
            {
                return m_FFTWindowLength;
            }
            set
            {
                m_FFTWindowLength = value;
            }
        }
        #endregion

        /// <summary>
        ///     Copy config from source (parameter) to this config object 
        /// </summary>
        /// <param name="sourceConfig"></param>
        public void CopyFrom(AIFSignalRouteConfig sourceConfig)
        {
            // A null source is ignored. The method returns before any assignment, so this object
            // is left unchanged and no exception is thrown.
            if (sourceConfig == null) { return; }
            // The source's private fields are read directly, which C# allows within the same
            // class. This means the property setters are bypassed, and any logic placed in a
            // setter does not run during a copy.
            m_IFType = sourceConfig.m_IFType;
            m_IFWide = sourceConfig.m_IFWide;
            m_IFACPFilter = sourceConfig.m_IFACPFilter;
            m_PrefilterMode = sourceConfig.m_PrefilterMode;
            m_PrefilterBW = sourceConfig.m_PrefilterBW;
            m_IFBW = sourceConfig.m_IFBW;
            m_IFBWShape = sourceConfig.m_IFBWShape;
            m_IFGain = sourceConfig.m_IFGain;
            m_IsDualAcquisition = sourceConfig.m_IsDualAcquisition;
            m_SamplePeriod = sourceConfig.m_SamplePeriod;
            m_DitherMode = sourceConfig.m_DitherMode;
            m_TriggerSourceSetting = sourceConfig.m_TriggerSourceSetting;
            m_GateTrigSource = sourceConfig.m_GateTrigSource;
            m_PeriodTrigSyncSource = sourceConfig.m_PeriodTrigSyncSource;
            m_EMCTimeDomainMode = sourceConfig.m_EMCTimeDomainMode;
            m_FFTWindowType = sourceConfig.m_FFTWindowType;
            // After this line all seventeen fields equal the source's, including the five the
            // constructor leaves at defaults. A field added to the class must also be added here,
            // or a copy keeps the target's old value for it.
            m_FFTWindowLength = sourceConfig.m_FFTWindowLength;
        }
    }
    #endregion
}
