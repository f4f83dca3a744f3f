/*
 * Holds the settings of an I/Q acquisition request on top of the common settings of
 * SacqBaseConfig. The constructor stamps the I/Q request type, and each property is a plain get
 * and set over its private field, with no checks or range limits. copyFrom copies the base
 * settings from any config, then copies the I/Q fields only when the source is itself an I/Q
 * config or derives from one. A new config starts with corrections on, Automatic bit packing,
 * unknown digital IF hardware, no channel filter shape, the NoDecimation filter mode, accumulation
 * off and no band-hopping control.
 */
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.SAPhysics.IQPairs;

namespace HADS.SigAcq
{
    /// <summary>
    /// I/Q acquisition request: the base settings with the request type of an I/Q capture, the
    /// number of points, the front-end gain, the channel filter and the capture options. Derived
    /// configs (streaming, hardware FFT, chirp cal, ...) set their own request type.
    /// </summary>
    public class SacqIQConfig : SacqBaseConfig
    {
        /// <summary>
        /// Besides this class's own copy, SacqADCConfig.copyFrom reads this delay when it copies
        /// from an I/Q config, so an ADC capture taken for an I/Q request keeps the I/Q trigger
        /// delay.
        /// </summary>
        private double m_TriggerDelaySec;
        private bool m_ExtendIfFlatness;
        private bool m_DeepCapture;
        private bool m_CalFilterAutoScaling;
        private bool m_ArbitrarySampleRate;
        private bool m_SpectralInversion;
        /// <summary>
        /// Defaults to true, so a new config asks for corrections unless a caller clears the flag.
        /// copyFrom replaces it with the source's value.
        /// </summary>
        private bool m_UseCorrections = true;
        private double m_RfFlatnessAtCenter;
        private int m_CompLeadDelayForChirp;
        private int m_CompLagDelayForChirp;
        /// <summary>
        /// Starts as Automatic. Only copyFrom or the setter change it.
        /// </summary>
        private CaptureBitPackingEnum m_BitPacking = CaptureBitPackingEnum.Automatic;
        private DIFHwTypes m_DIFHwType = DIFHwTypes.UnknownHW;
        private int m_AccumulationCount;
        private double m_AccumulationPeriod;
        private double m_ChannelFilterAlpha;
        private double m_ChannelFilterBandwidth;
        private ChannelFilterShapeEnum m_ChannelFilterShape = ChannelFilterShapeEnum.None;
        private int m_ChannelFilterTapCount;
        private double m_ChannelFilterDelay;
        /// <summary>
        /// Held by reference. The setter stores the caller's array, so later changes to that
        /// array's elements show up in this config.
        /// </summary>
        private double[] m_ChannelFilterTaps;
        private Filter.FilterModes m_ChannelFilterMode = Filter.FilterModes.NoDecimation;
        private AccumulationModes m_AccumulationMode = AccumulationModes.Off;
        /// <summary>
        /// Held by reference, and null means no band-hopping request. copyFrom hands the same
        /// object to the copy.
        /// </summary>
        private FeldsparHardbopControl m_HardbopControl;

        public SacqIQConfig()
        {
            // Set only here and by derived constructors. The base copyFrom never copies the
            // request type, so a derived config that copies from a plain I/Q config keeps its own
            // type.
            m_SacqReqType = SacqReqTypes.IQAcq;
        }

        /// <summary>Delay from the trigger to the first point, in seconds; negative is pre-trigger.</summary>
        public double TriggerDelaySec
        {
            get { return m_TriggerDelaySec; }
            set { m_TriggerDelaySec = value; }
        }

        public bool ExtendIfFlatness
        {
            get { return m_ExtendIfFlatness; }
            set { m_ExtendIfFlatness = value; }
        }

        public bool DeepCapture
        {
            get { return m_DeepCapture; }
            set { m_DeepCapture = value; }
        }

        public bool CalFilterAutoScaling
        {
            get { return m_CalFilterAutoScaling; }
            set { m_CalFilterAutoScaling = value; }
        }

        /// <summary>True when the sample time need not be one of the decimated ADC rates.</summary>
        public bool ArbitrarySampleRate
        {
            get { return m_ArbitrarySampleRate; }
            set { m_ArbitrarySampleRate = value; }
        }

        public bool SpectralInversion
        {
            get { return m_SpectralInversion; }
            set { m_SpectralInversion = value; }
        }

        public bool UseCorrections
        {
            get { return m_UseCorrections; }
            set { m_UseCorrections = value; }
        }

        /// <summary>RF flatness correction at the center frequency, in dB.</summary>
        public double RfFlatnessAtCenter
        {
            get { return m_RfFlatnessAtCenter; }
            set { m_RfFlatnessAtCenter = value; }
        }

        public int CompLeadDelayForChirp
        {
            get { return m_CompLeadDelayForChirp; }
            set { m_CompLeadDelayForChirp = value; }
        }

        public int CompLagDelayForChirp
        {
            get { return m_CompLagDelayForChirp; }
            set { m_CompLagDelayForChirp = value; }
        }

        public CaptureBitPackingEnum BitPacking
        {
            get { return m_BitPacking; }
            set { m_BitPacking = value; }
        }

        public DIFHwTypes DIFHwType
        {
            get { return m_DIFHwType; }
            set { m_DIFHwType = value; }
        }

        /// <summary>Captures accumulated per block.</summary>
        public int AccumulationCount
        {
            get { return m_AccumulationCount; }
            set { m_AccumulationCount = value; }
        }

        public double AccumulationPeriod
        {
            get { return m_AccumulationPeriod; }
            set { m_AccumulationPeriod = value; }
        }

        public double ChannelFilterAlpha
        {
            get { return m_ChannelFilterAlpha; }
            set { m_ChannelFilterAlpha = value; }
        }

        public double ChannelFilterBandwidth
        {
            get { return m_ChannelFilterBandwidth; }
            set { m_ChannelFilterBandwidth = value; }
        }

        public ChannelFilterShapeEnum ChannelFilterShape
        {
            get { return m_ChannelFilterShape; }
            set { m_ChannelFilterShape = value; }
        }

        public int ChannelFilterTapCount
        {
            get { return m_ChannelFilterTapCount; }
            set { m_ChannelFilterTapCount = value; }
        }

        public double ChannelFilterDelay
        {
            get { return m_ChannelFilterDelay; }
            set { m_ChannelFilterDelay = value; }
        }

        public double[] ChannelFilterTaps
        {
            get { return m_ChannelFilterTaps; }
            set { m_ChannelFilterTaps = value; }
        }

        public Filter.FilterModes ChannelFilterMode
        {
            get { return m_ChannelFilterMode; }
            set { m_ChannelFilterMode = value; }
        }

        /// <summary>How the receiver accumulates the captures of a block (Off: none).</summary>
        public AccumulationModes AccumulationMode
        {
            get { return m_AccumulationMode; }
            set { m_AccumulationMode = value; }
        }

        /// <summary>The client's hardware band-hopping request, called at the acquisition's steps; null for none.</summary>
        public FeldsparHardbopControl HardbopControl
        {
            get { return m_HardbopControl; }
            set { m_HardbopControl = value; }
        }

        /// <summary>
        /// Copies the base settings, then the I/Q settings when source is an I/Q config. The
        /// channel filter taps are shared, not copied.
        /// </summary>
        public override void copyFrom(SacqBaseConfig source)
        {
            // The base settings go first and apply for any source type. The source must not be
            // null, because the base method reads its fields directly.
            base.copyFrom(source);
            // Null when source is not an I/Q config, for example a SacqADCConfig or
            // SacqFreqCountConfig. In that case only the base settings change and every I/Q field
            // here keeps its value. Derived I/Q configs pass this cast, so their I/Q fields are
            // copied as well.
            SacqIQConfig s = source as SacqIQConfig;
            if (s != null)
            {
                // This is a signed delay, so a pre-trigger value such as -0.001 s carries over to
                // the copy unchanged.
                m_TriggerDelaySec = s.m_TriggerDelaySec;
                m_ExtendIfFlatness = s.m_ExtendIfFlatness;
                m_DeepCapture = s.m_DeepCapture;
                m_CalFilterAutoScaling = s.m_CalFilterAutoScaling;
                m_ArbitrarySampleRate = s.m_ArbitrarySampleRate;
                m_SpectralInversion = s.m_SpectralInversion;
                m_UseCorrections = s.m_UseCorrections;
                m_RfFlatnessAtCenter = s.m_RfFlatnessAtCenter;
                m_CompLeadDelayForChirp = s.m_CompLeadDelayForChirp;
                m_CompLagDelayForChirp = s.m_CompLagDelayForChirp;
                m_BitPacking = s.m_BitPacking;
                m_DIFHwType = s.m_DIFHwType;
                m_AccumulationCount = s.m_AccumulationCount;
                m_AccumulationPeriod = s.m_AccumulationPeriod;
                m_ChannelFilterAlpha = s.m_ChannelFilterAlpha;
                m_ChannelFilterBandwidth = s.m_ChannelFilterBandwidth;
                m_ChannelFilterShape = s.m_ChannelFilterShape;
                // The tap count is copied as a plain number. It stays whatever the source held,
                // whatever the length of the taps array.
                m_ChannelFilterTapCount = s.m_ChannelFilterTapCount;
                m_ChannelFilterDelay = s.m_ChannelFilterDelay;
                // This copies the reference, not the array. After the copy, both configs point at
                // one taps array, so writing an element through either config changes the filter
                // of both.
                m_ChannelFilterTaps = s.m_ChannelFilterTaps;
                m_ChannelFilterMode = s.m_ChannelFilterMode;
                m_AccumulationMode = s.m_AccumulationMode;
                // Both configs now share one band-hopping object, and a null source value clears
                // this config's control.
                m_HardbopControl = s.m_HardbopControl;
            }
        }
    }
}
