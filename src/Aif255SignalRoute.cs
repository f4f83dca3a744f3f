/*
 * Drives the signal routing of the AIF255 hardware. Bind looks up the latches and named hardware
 * objects, Init records whether all of them were found, and Initialize then puts the path in
 * maximum isolation or reports an error. SetupIFSignalPath chooses single or dual acquisition from
 * the route config, selects the matching IF and DSP output mode, and programs one or two mixer
 * NCOs. It then switches the IF input into the signal path. Each route and calibrator source
 * property reads or writes one byte through a managed latch and casts it to its enum.
 */
using Agilent.Physics;

namespace HADS
{
    // **************Class Aif255SignalRoute****************
    public class Aif255SignalRoute : AifSignalRoute
    {
        /// <summary>
        /// Looked up in Bind under the name WideBandAifVarAttenuator and null until then, so
        /// AifVarAttenInDB and SetupMaximumIsolationToAdc depend on Bind having run.
        /// </summary>
        private Gain m_Aif255VarAttenuator;
        private Aif255DataReceiver m_Aif255DataReceiver;
        private Aif255NCOControl m_LowMixerControl;
        private Aif255NCOControl m_HighMixerControl;
        /// <summary>
        /// Copied from the route config by SetupIFSignalPath and exposed through IFGainAdjust; it
        /// stays 0.0 until the first setup.
        /// </summary>
        private double m_IFGainAdjustment;
        /// <summary>
        /// Set true by Init only when every latch is bound and all four hardware objects exist;
        /// nothing in this class sets it back to false.
        /// </summary>
        private bool m_ValidHardware;
        /// <summary>
        /// The IF route uses two latches: IfSignalRoute reads through this one and writes through
        /// ml_SignalPathModeWrite.
        /// </summary>
        public ManagedLatch ml_SignalPathModeQuery;
        public ManagedLatch ml_SignalPathModeWrite;
        public ManagedLatch ml_RfOutputSourceSelect;
        public ManagedLatch ml_IfCalibratorSourceSelect;
        public ManagedLatch ml_RfCalibratorSourceSelect;

        public Aif255SignalRoute() : base()
        {
            m_IFGainAdjustment = 0.0;
            m_ValidHardware = false;
        }
        
        public override double AifVarAttenInDB
        {
            get { return m_Aif255VarAttenuator.CurrentValueInDB; }
            set { m_Aif255VarAttenuator.CurrentValueInDB = value; }
        }

        public override double IFGainAdjust
        {
            get { return m_IFGainAdjustment; }
        }

        public Aif255IfSignalRoutes IfSignalRoute
        {
            get
            {
                byte I_route = 0;
                ml_SignalPathModeQuery.Get(ref I_route);
                // The byte is cast straight to the enum with no range check, so an unexpected byte
                // gives an enum value with no named member.
                return (Aif255IfSignalRoutes)I_route;
            }
            set
            {
                ml_SignalPathModeWrite.Set((byte)value);
            }
        }

        public Aif255RfOutputSignalRoutes RfOutputSignalRoute
        {
            get
            {
                byte route = 0;
                ml_RfOutputSourceSelect.Get(ref route);
                return (Aif255RfOutputSignalRoutes)route;
            }
            set
            {
                ml_RfOutputSourceSelect.Set((byte)value);
            }
        }

        public Aif255CalibratorSources IfCalibratorSource
        {
            get
            {
                byte source = 0;
                ml_IfCalibratorSourceSelect.Get(ref source);
                return (Aif255CalibratorSources)source;
            }
            set
            {
                ml_IfCalibratorSourceSelect.Set((byte)value);
            }
        }

        public Aif255CalibratorSources RfCalibratorSource
        {
            get
            {
                byte source = 0;
                ml_RfCalibratorSourceSelect.Get(ref source);
                return (Aif255CalibratorSources)source;
            }
            set
            {
                ml_RfCalibratorSourceSelect.Set((byte)value);
            }
        }

        
        /// <summary>
        /// Must run before Init. Each latch field is dereferenced here, so all five must already be
        /// assigned. The lookups use 'as', so a missing or wrongly typed object leaves its field
        /// null, which Init then catches.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            ml_SignalPathModeQuery.Bind(hwMgr);
            ml_SignalPathModeWrite.Bind(hwMgr);
            ml_RfOutputSourceSelect.Bind(hwMgr);
            ml_IfCalibratorSourceSelect.Bind(hwMgr);
            ml_RfCalibratorSourceSelect.Bind(hwMgr);
                       
            m_Aif255VarAttenuator = hwMgr.GetHardware("WideBandAifVarAttenuator") as Gain;
            m_Aif255DataReceiver = hwMgr.GetHardware("Aif255DataReceiver") as Aif255DataReceiver;
            m_LowMixerControl = hwMgr.GetHardware("Aif255LowMixerNCOControl") as Aif255NCOControl;
            m_HighMixerControl = hwMgr.GetHardware("Aif255HighMixerNCOControl") as Aif255NCOControl;
        }

        public override void Init()
        {
            // All five latches must be non-null and bound, and all four looked-up objects
            // non-null; if any one is missing, m_ValidHardware stays false and Initialize only
            // reports an error.
            if ((ml_SignalPathModeQuery != null &&  ml_SignalPathModeQuery.Bound) &&
                (ml_SignalPathModeWrite != null && ml_SignalPathModeWrite.Bound) &&
                (ml_RfOutputSourceSelect != null && ml_RfOutputSourceSelect.Bound) &&
                (ml_IfCalibratorSourceSelect != null && ml_IfCalibratorSourceSelect.Bound) &&
                (ml_RfCalibratorSourceSelect != null && ml_RfCalibratorSourceSelect.Bound) &&
                (m_Aif255DataReceiver != null) &&
                (m_Aif255VarAttenuator != null) &&
                (m_LowMixerControl != null) &&
                (m_HighMixerControl != null))
            {
                m_ValidHardware = true;
            }            
        }


        
        public override void SetupIFSignalPath(IFPathSelection ifPath, AIFSignalRouteConfig aifConfig)
        {
            if (aifConfig.IsDualAcquisition)
            {
                ifPath.SetCurrentIfFrequency((int)IF_ENUM.If2);

                // Configure DSP to route I and Q to different DMA channels
                m_Aif255DataReceiver.ConfigureDspOutput(DspOutputSettings.TwoChannels);

                // Configure dual acquistion NCO control
                SetupNCOs(ifPath, aifConfig);

            }
            else
            {
                ifPath.SetCurrentIfFrequency((int)IF_ENUM.If1);
                m_Aif255DataReceiver.ConfigureDspOutput(DspOutputSettings.DownsampleAndFilter);

                // NCO frequency used in both single and dual acquisition samples
                m_LowMixerControl.SetFrequency(ifPath.FirstIFFrequency);
            }

            // Done in both modes after the frequencies are set; the gain is stored last, so
            // IFGainAdjust reflects the most recent setup.
            IfSignalRoute = Aif255IfSignalRoutes.IfInputToSignalPath;
            m_IFGainAdjustment = aifConfig.IFGain;
        }

        private void SetupNCOs(IFPathSelection ifPath, AIFSignalRouteConfig aifConfig)
        {
            double mixerPhaseDeltaFactor = 0;

            // The bin offset and the phase factor both depend only on the FFT window length; for
            // example, 1024 gives 217 bins and a factor of 0.
            double mixerFreqOffsetBins = MixerFFTWindowFactor(aifConfig.FFTWindowLength,
                                                               out mixerPhaseDeltaFactor);

            // convert bins to Hz
            double mixerFreqOffset = mixerFreqOffsetBins / (512.0 * aifConfig.SamplePeriod * 2);


            // Setup lower mixer NCO
            m_LowMixerControl.SetFrequency(ifPath.FirstIFFrequency - mixerFreqOffset);
            // The two NCOs sit symmetrically at the first IF minus and plus the offset. For
            // example, 217 bins with SamplePeriod 1e-6 gives 217 / 0.001024 ≈ 211914, so
            // DeltaFrequency is -211914 here and +211914 on the high mixer.
            m_LowMixerControl.DeltaFrequency = -mixerFreqOffset;
            // Both mixers get the same reference bin, twice the bin offset (434 for 217), and the
            // same phase factor.
            m_LowMixerControl.ReferenceBin = 2 * mixerFreqOffsetBins;
            m_LowMixerControl.PhaseDeltaFactor = mixerPhaseDeltaFactor;
            


            // Setup upper mixer NCO
            m_HighMixerControl.SetFrequency(ifPath.FirstIFFrequency + mixerFreqOffset);
            m_HighMixerControl.DeltaFrequency = mixerFreqOffset;
            m_HighMixerControl.ReferenceBin = 2 * mixerFreqOffsetBins;
            m_HighMixerControl.PhaseDeltaFactor = mixerPhaseDeltaFactor;
            
        }

        /// <summary>
        /// Returns the mixer offset in bins and passes out a phase factor. A length of 32 gives 169
        /// and -10867, and 64 gives 209 and -9936.0125. Every other length, listed or not, gives
        /// 217 and 0.
        /// </summary>
        private double MixerFFTWindowFactor(int fftWindowLength, out double phaseDeltaFactor)
        {
            double mixerFreqOffsetBins = 217; // Default for fft window length 1024
            phaseDeltaFactor = 0;
            switch (fftWindowLength)
            {
                case 32:
                    mixerFreqOffsetBins = 169;
                    phaseDeltaFactor = -10867;
                    break;
                case 64:
                    mixerFreqOffsetBins = 209;
                    phaseDeltaFactor = -9936.0125;
                    break;
                case 128:
                case 256:
                case 512:
                case 1024:
                default:
                    mixerFreqOffsetBins = 217;
                    phaseDeltaFactor = 0;
                    break;
            }

            return mixerFreqOffsetBins;
        }
        /// <summary>
        /// Selects the maximum isolation route and drives the attenuator to its hardware maximum;
        /// the attenuator must have been found by Bind.
        /// </summary>
        public void SetupMaximumIsolationToAdc()
        {
            IfSignalRoute = Aif255IfSignalRoutes.MaxIsolationToAdc;
            m_Aif255VarAttenuator.CurrentValueInDB = m_Aif255VarAttenuator.HwMaxValueInDB;
        }

        public void Initialize()
        {
            // Relies on Init having run after Bind; if it has not, m_ValidHardware is still false
            // and only the error is reported.
            if (!m_ValidHardware)
            {
                insertError(ReportEnumType.ReportError, "Aif255SignalRoute.Initialize() - Initialization failed. Required hardware does not exist");
                return;
            }
            SetupMaximumIsolationToAdc();
        }


    }
}
