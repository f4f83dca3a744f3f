using System;
using System.Linq;
using System.Threading;
using HADS.SigAcq;
using Agilent.SAPhysics;
using Agilent.Physics;
using Agilent.Physics.BasicMath;
using Agilent.Physics.ProgramSettings;
using Agilent.Physics.Timing;
using Agilent.Physics.PiecewiseLinear;
using Agilent.Physics.DataSignal;
using Agilent.SAPhysics.DSPSignal;

namespace HADS
{
    /// <summary>
    /// Represents the Toronado Analog Demodulation Channel
    /// </summary>
    public class ToronadoAnalogDemodControl : LogicalMeasHW
    {
        #region Constants

        /// <summary>
        /// The dB increment that corresponds to a single PreVbwMuxOffset count
        /// </summary>
        protected const double DB_PER_PREVBWOFFSET_COUNT = 
            0.005879492;

        /// <summary>
        /// Value representing the amount (in dB) that the maximum allowable 
        /// IF power (200% of full-scale) airs above "full scale" power
        /// </summary>
        protected const double OVERRANGE_200_PCT_IN_DB = 9.542;
        

        #endregion

        #region Private data members

        /// <summary>
        /// private member that holds the AnalogDemodType
        /// </summary>
        private AnalogDemod.DemodType m_DemodType;

        /// <summary>
        /// private member that determines if DeEmphasis is enabled
        /// </summary>
        private bool m_DeEmphasisEnable;

        /// <summary>
        /// private member for the DeEmphasis value
        /// </summary>
        private double m_DeEmphasis;

        /// <summary>
        /// Is the demod enabled?
        /// </summary>
        private bool m_DemodStatus;

        /// <summary>
        /// private member for the HPF rate
        /// </summary>
        private AnalogDemod.HPF m_HPF;

        /// <summary>
        /// private member for the LPF rate
        /// </summary>
        private AnalogDemod.LPF m_LPF;

        /// <summary>
        /// private member holding the calculated user frequency error
        /// </summary>
        private double m_FrequencyError;

        /// <summary>
        /// private member holding the calculated signal strength error
        /// </summary>
        private double m_SignalStrength;

        /// <summary>
        /// Whether or not the synchronization should occur
        /// </summary>
        private bool m_Sync;

        /// <summary>
        /// Should the task be aborted?
        /// </summary>
        private bool m_abortRequested;

        /// <summary>
        /// The amount of gain requested by the user for this channel
        /// </summary>
        private double m_UserGain;

        /// <summary>
        /// Scale factor to convert normalized values to desired dB/V
        /// </summary>
        private double m_ScaleFactor;

        /// <summary>
        /// cached validity of the HW associated with this LHW object
        /// </summary>
        private bool m_ValidHardware;

        /// <summary>
        /// private member holding the Demod video BW
        /// </summary>
        private double m_DemodBW;

        /// <summary>
        /// private member holding the system gain deficit
        /// </summary>
        private double m_GainDeficit;

        /// <summary>
        /// private member holding the IF BW
        /// </summary>
        private double m_IfBW;

        /// <summary>
        /// private member holding the IF BW type
        /// </summary>
        private IfBwTypeSELECT m_IfBWType;

        /// <summary>
        /// Number of cycles the phase is changing per d clock
        /// </summary>
        private double m_phase_per_clock_in_cycles;

        /// <summary>
        /// The phase offset (in radians) from one demodulator output to the next
        /// </summary>
        private double m_phaseOffsetInRadians;

        /// <summary>
        /// member variable representing if the phase is currently wrapping
        /// </summary>
        private bool m_isWrapping;

        /// <summary>
        /// For use in AnalogDemodSparrowControl PM/FM code
        /// </summary>
        private BucketSignal m_result;

        /// <summary>
        /// Sync object
        /// </summary>
        private object m_SyncObject;

        /// <summary>
        /// Cached digital IF hardware
        /// </summary>
        private HADS.SigAcq.ToronadoDigitalIf m_toronadoDigitalIF;
    
        private ToronadoAudioControl m_toronadoAudioControl;

        private HADS.SigAcq.SacqBucketGenerator m_BucketGenerator;

        private HADS.SigAcq.ChirpSweepConfig m_ChirpSweepConfig;

        private SegmentedMemoryPool<double> m_SegmentedMemoryPool;
        
        private double m_DifTos_dB;

        #endregion

        /// <summary>
        /// Default constructor for an AnalogDemod isntance
        /// </summary>
        public ToronadoAnalogDemodControl()
        {
            m_SyncObject = new object();
            m_SegmentedMemoryPool = new SegmentedMemoryPool<double>(MemoryManager.ArrayManagerDouble);
        }

        #region Properties

        /// <summary>
        /// Gets or sets the AnalogDemodType
        /// </summary>
        public AnalogDemod.DemodType AnalogDemodType
        {
            get { return m_DemodType; }
            set { m_DemodType = value; }
        }

        /// <summary>
        /// Gets or sets the value determining if DeEmphasis is enabled
        /// </summary>
        public bool DeEmphasisEnable
        {
            get { return m_DeEmphasisEnable; }
            set
            {
                m_DeEmphasisEnable = value;
                // Disabling de-emphasis also zeroes the frequency detector bandwidth. The setter
                // needs Bind to have run first.
                if (m_DeEmphasisEnable == false)
                {
                    m_toronadoDigitalIF.FreqDetBW = 0;
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of DeEmphasis
        /// </summary>
        public double DeEmphasis
        {
            get { return m_DeEmphasis; }
            set { m_DeEmphasis = value; }
        }

        /// <summary>
        /// Get the valid hardware state of this analog demod
        /// </summary>
        public bool ValidHardware
        {
            get { return m_ValidHardware; }
        }

        /// <summary>
        /// Gets or sets HPF
        /// </summary>
        public AnalogDemod.HPF HPF
        {
            get { return m_HPF; }
            set { m_HPF = value; }
        }

        /// <summary>
        /// Gets or sets LPF
        /// </summary>
        public AnalogDemod.LPF LPF
        {
            get { return m_LPF; }
            set { m_LPF = value; }
        }
        /// <summary>
        /// Gets the Demod video BW
        /// </summary>
        public double DemodBW
        {
            get { return m_DemodBW; }
        }

        /// <summary>
        /// Gets or sets the IF BW
        /// </summary>
        public double IfBW
        {
            get { return m_IfBW; }
            set { m_IfBW = value; }
        }

        /// <summary>
        /// Gets or sets the IF BW type
        /// </summary>
        public IfBwTypeSELECT IfBWType
        {
            get { return m_IfBWType; }
            set { m_IfBWType = value; }
        }

        /// <summary>
        /// Gets or sets the frequency error 
        /// </summary>
        public double FrequencyError
        {
            get { return m_FrequencyError; }
            set { m_FrequencyError = value; }
        }
        /// <summary>
        /// Gets or sets the sync
        /// </summary>
        public bool ADemodSync
        {
            set { m_Sync = value; }
            get { return m_Sync; }
        }

        /// <summary>
        /// Sets the Demodulation signal amplitude
        /// </summary>
        public double SignalStrength
        {
            set { m_SignalStrength = value; }
        }

        /// <summary>
        /// If true, then fetch operation should be aborted.
        /// </summary>
        public bool AbortRequested
        {
            // Reading returns the flag and clears it under the lock, so each abort request is seen
            // by only one read.
            get
            {
                bool temp = false;
                // Enter and Exit are not in try/finally. Nothing in the shown body throws between
                // them.
                Monitor.Enter(m_SyncObject);
                if (m_abortRequested == true)
                {
                    temp = m_abortRequested;
                    m_abortRequested = false;
                }
                Monitor.Exit(m_SyncObject);
                return temp;
            }
            set
            {
                Monitor.Enter(m_SyncObject);
                m_abortRequested = value;
                Monitor.Exit(m_SyncObject);
            }
        }

        /// <summary>
        /// Gets or sets the user gain
        /// </summary>
        public double UserGain
        {
            get { return m_UserGain; }
            set { m_UserGain = value; }
        }

        /// <summary>
        /// Gets or sets the scale factor
        /// </summary>
        public double ScaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = value; }
        }

        /// <summary>
        /// Gets the system gain deficit
        /// </summary>
        public double GainDeficit
        {
            get { return m_GainDeficit; }
        }

        /// <summary>
        /// Gets or sets the TOS dB adjust in dB to use when calculating Gain
        /// </summary>
        public double DifTos_dB
        {
            get { return m_DifTos_dB; }
            set { m_DifTos_dB = value; }
        }

        #endregion

        #region LHW methods

        /// <summary>
        /// Binds to the HW
        /// </summary>
        /// <param name="hwMgr"> Reference to the Hardware Manager </param>
        public override void Bind(HardwareManager hwMgr)
        {
            m_toronadoDigitalIF = hwMgr.GetHardware("ToronadoDigitalIf") as HADS.SigAcq.ToronadoDigitalIf;
            m_toronadoAudioControl = hwMgr.GetHardware("DIFAudioControl") as ToronadoAudioControl;
            m_BucketGenerator = hwMgr.GetHardware("SacqBucketGenerator") as SacqBucketGenerator;
            m_ChirpSweepConfig = hwMgr.GetHardware("ChirpSweepConfig") as ChirpSweepConfig;

            // ChirpSweepConfig is not required here. calculateFreqDetectorBandWidth dereferences
            // it without checking.
            bool validLhw = (m_toronadoDigitalIF != null) &&
                            (m_toronadoAudioControl != null) &&
                            (m_BucketGenerator != null);

            if (validLhw == true)
            {
                m_ValidHardware = true;
            }
            else
            {
                m_ValidHardware = false;
                // The valid flag is cleared before the throw, so Init does nothing after a failed
                // bind.
                throw new Exception("ToronadoAnalogDemodControl::Bind - HW validation error: LHWO's and/or latches failed to bind");
            }
        }

        /// <summary>
        /// Initialize this AnalogDemodTornado
        /// </summary>
        public override void Init()
        {
            if (m_ValidHardware == true)
            {
                AnalogDemodType = AnalogDemod.DemodType.AM;
                // StopDemod runs even though the demod may already be off, so every register
                // starts from a known state.
                StopDemod();
                m_Sync = false;
                AbortRequested = false;
                DeEmphasisEnable = false;
                DeEmphasis = 0;

            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Starts the demodulation
        /// </summary>
        public void StartDemod()
        {
            switch (m_DemodType)
            {
                case AnalogDemod.DemodType.AM:
                    StartDemodAM();
                    break;

                case AnalogDemod.DemodType.FM:
                    StartDemodFM();
                    break;

                case AnalogDemod.DemodType.PM:
                    StartDemodPM();
                    break;

                default:
                    break;
            }

            // Reconstructed IF is enabled after the mode-specific setup, so the mode registers are
            // programmed first.
            m_toronadoDigitalIF.SetupReconstructedIF(true, true);
            ADemodSync = true; // Force an update at next sweep

            m_DemodStatus = true;
        }

        /// <summary>
        /// Updates the demodulation for a change in FFTW or Decimation
        /// </summary>
        public void UpdateDemodDecimation()
        {
            // Decimation and gain updates apply only while demod is running. Gain is only
            // recomputed for AM.
            if (m_DemodStatus == false)
                return;

            switch (m_DemodType)
            {
                case AnalogDemod.DemodType.AM:
                    AdjustForDecimationAM();
                    break;

                case AnalogDemod.DemodType.FM:
                    AdjustForDecimationFM();
                    break;

                case AnalogDemod.DemodType.PM:
                    AdjustForDecimationPM();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Updates the demodulation for a change in Signal Amplitude
        /// </summary>
        public void UpdateDemodGain()
        {
            if (m_DemodStatus == false)
                return;

            switch (m_DemodType)
            {
                case AnalogDemod.DemodType.AM:
                    AdjustForGainAM();
                    break;
            }
        }

        /// <summary>
        /// Disables the Demodulation channel
        /// </summary>
        public void StopDemod()
        {
            m_toronadoAudioControl.AudioEnable = false;
            m_toronadoDigitalIF.SetupReconstructedIF(false, true);
            m_toronadoAudioControl.ReconstructedIfEnabled = false;
            m_toronadoDigitalIF.PreDist1 = 0;                 // distribution is to ADC
            m_toronadoDigitalIF.PostDist1 = 0;                // disable post-cordic distribution
            m_toronadoDigitalIF.PreVbw1 = 0;                  // disable pre-vbw operation
            m_toronadoDigitalIF.CarrierTrack = 0;             // turn off Carrier Tracking
            // ClearFreqLock is pulsed 1 then 0 so the clear acts once and then releases.
            m_toronadoDigitalIF.ClearFreqLock = 1;                  // Send a clear
            m_toronadoDigitalIF.ClearFreqLock = 0;                  // Send a clear
            m_toronadoDigitalIF.PhaseWrap1 = 0;                   // disable operation
            m_toronadoDigitalIF.PreVbwGain1 = 0;                  // set gain to zero
            m_toronadoDigitalIF.PreVbwMuxOffset1 = 0;             // turn on filter mux
            ProgramFreqOffsetRegister(0.0);                   // turn off FW Offset
            ADemodSync = true; // Force an update at next sweep
            m_DemodStatus = false;
        }

        #endregion

        #region Private Methods

        #region Start/Stop helpers

        /// <summary>
        /// Programs the Demodulation channel for tuner instrument mode
        /// </summary>
        private void StartDemodAM()
        {
            // AM demodulation (set PreVbw1, PostDist1, and/or PostDist1 registers)
            AdjustForGainAM();
            m_toronadoDigitalIF.PreVbwGain1 = 0;                   // set postcordic GAIN to one
            m_toronadoDigitalIF.PreDist1 = 2;                      // distribution is to HP-Filter  
            m_toronadoDigitalIF.PostDist1 = 0;                     // disable post-cordic distribution

            // The gain offset is programmed before decimation.
            AdjustForDecimationAM();
            m_toronadoDigitalIF.PreVbw1 = 0;                        // disable pre-vbw operation
            m_toronadoDigitalIF.PhaseWrap1 = 0;                     // disable operation

            SetLPF(false);                                    // Set the LPF

            m_toronadoDigitalIF.ClearFreqLock = 1;                        // Send a clear
            m_toronadoDigitalIF.CarrierTrack = 0;                   // turn off Carrier Tracking
            m_toronadoDigitalIF.ClearFreqLock = 0;                        // Send a clear
        }

        /// <summary>
        /// Programs the Demodulation channels for the AM Analog Demodulation for the current decimation
        /// </summary>
        private void AdjustForGainAM()
        {
            // The offset counts are the dB distance below full scale, less the signal strength and
            // the 200% overrange margin, divided by the dB per count. For example, 1 dB is about
            // 170 counts.
            double voltsOffFS_in_dB = DifTos_dB - (m_UserGain +
                                                   m_toronadoDigitalIF.IQNetGainInDecibels);
            double magicUnitOffFS_in_db = voltsOffFS_in_dB - m_SignalStrength - OVERRANGE_200_PCT_IN_DB;
            double numberOfCountsOffFS_in_db = magicUnitOffFS_in_db / DB_PER_PREVBWOFFSET_COUNT;
            // A negative count is held at zero before the cast to uint.
            uint offset = (uint)Math.Max(0.0, numberOfCountsOffFS_in_db);
            m_toronadoDigitalIF.PreVbwMuxOffset1 = offset;
        }

        /// <summary>
        /// Programs the Demodulation channels for the AM Analog Demodulation for the current decimation
        /// </summary>
        private void AdjustForDecimationAM()
        {
            double interpGain = CalculateInterpolatorGain();
            double interpOutGain = 0.75 / interpGain;
            // This input offset is fixed for AM, which is not center-referenced, and scales with
            // the interpolator gain.
            double inputOffset = (-131072.0 / 12.0) * interpGain;

            SetDacCtrl(interpOutGain, inputOffset, false);
        }

        /// <summary>
        /// Programs the Demodulation channels for the PM Analog Demodulation for the current decimation
        /// </summary>
        private void StartDemodPM()
        {
            // PM demodulation (set PreVbw1, PostDist1, and/or PostDist1 registers)
            m_toronadoDigitalIF.PreVbwMuxOffset1 = 0;                   // no signal adjust offset
            m_toronadoDigitalIF.PreVbwGain1 = 0;                   // set postcordic GAIN to one
            m_toronadoDigitalIF.PreDist1 = 0;                      // distribution is to Pre-VBW
            m_toronadoDigitalIF.PostDist1 = 0;                     // disable post-cordic distribution

            AdjustForDecimationPM();                          // Set up the video BW
            m_toronadoDigitalIF.PreVbw1 = 1;                        // enable pre-vbw operation 
            m_toronadoDigitalIF.PhaseWrap1 = 0;                     // disable operation

            SetLPF(false);                                    // Set the LPF
            SetHPF(true);                                     // Set the dynamic HPF
        }

        /// <summary>
        /// Programs the Demodulation channels for the PM Analog Demodulation for the current decimation
        /// </summary>
        private void AdjustForDecimationPM()
        {
            double interpGain = CalculateInterpolatorGain();
            double interpOutGain = 1.0 / interpGain;
            double inputOffset = CalculateInterpolatorOffset(interpGain);

            SetDacCtrl(interpOutGain, inputOffset, true);
        }

        /// <summary>
        /// Programs the Demodulation channels for the FM Analog Demodulation for the current decimation
        /// </summary>
        private void StartDemodFM()
        {
            // FM demodulation (set PreVbw1, PostDist1, and/or PostDist1 registers)
            m_toronadoDigitalIF.PreVbwMuxOffset1 = 0;                   // no signal adjust offset
            m_toronadoDigitalIF.PreDist1 = 1;                      // distribution is to Pre-VBW
            m_toronadoDigitalIF.PostDist1 = 0;                     // disable post-cordic distribution

            AdjustForDecimationFM();                          // Set up the video BW and FM scale
            m_toronadoDigitalIF.PreVbw1 = 2;                        // enable pre-vbw operation 
            m_toronadoDigitalIF.PhaseWrap1 = 0;                     // disable operation

            // Only FM passes the de-emphasis setting to SetLPF. AM and PM always pass false.
            SetLPF(this.DeEmphasisEnable);                    // Set the LPF 
            SetHPF(false);                                    // Set HPF to HDW option

            this.ADemodSync = true;
        }

        /// <summary>
        /// Programs the Demodulation channels for FM Analog Demodulation for the current decimation
        /// </summary>
        private void AdjustForDecimationFM()
        {
            double interpGain = CalculateInterpolatorGain();

            // Algorithm used with modulator, DACCTRL, Gain, and Offset registers
            uint decRatio = m_toronadoDigitalIF.DecRatio;
            double sampleClockRate = 15.0e6;
            double systemRBW = sampleClockRate / (double)decRatio;
            double interpRBW = systemRBW;
            // The required gain is the scale factor times the sample rate, divided by IfBW. The
            // sample rate is 15 MHz divided by DecRatio, so a DecRatio of zero or an IfBW of zero
            // gives infinity.
            double gainRequired = ScaleFactor * interpRBW / IfBW;

            double desiredGainIndex = MathFunctions.logTwo(gainRequired);     // Calculate log2 of desired gain for the Normalized Frequency TES client
            // log2 of the gain is clamped to 0..15 to fit the PreVbwGain register. Rounding down
            // leaves a residual of 1 up to 2, which goes to the interpolator gain.
            double currMagic = MathFunctions.Bound(desiredGainIndex, 0.0, 15.0);     // Calculate log2 of desired gain with current magic scale
            double newMagic = Math.Floor(currMagic);               // For now, round magic DOWN to be conservative
            m_toronadoDigitalIF.PreVbwGain1 = (uint)newMagic;             // Set up the new magic
            // For example, a required gain of 10 gives log2 of 3.32, so the register is set to 3
            // and the residual gain is 10/8 = 1.25.
            double newGainReq = gainRequired / (1 << (int)newMagic);          // Normalize signal amplitude with TES gain
            double interpOutGain = newGainReq / interpGain;                 // Calculated gain required out of interpolator
            double inputOffset = CalculateInterpolatorOffset(interpGain);   // Make sure to adjust offset for non-unity interpolator gain

            SetDacCtrl(interpOutGain, inputOffset, true);   // Set DacCtrl gain and offset
        }

        /// <summary>
        /// The DacCtrl Offset value needs to be calculated in Center Referenced mode
        /// </summary>
        /// <param name="interpolatorGain"></param>
        /// <returns></returns>
        private static double CalculateInterpolatorOffset(double interpolatorGain)
        {
            // The center-referenced offset is 16384 times (gain - 1). For example, a gain of 1.5
            // gives 8192, and unity gain gives zero.
            double inputOffset = ((1 << 14) * (interpolatorGain - 1.0));
            return inputOffset;
        }

        #endregion

        #region Modulator options

        /// <summary>
        /// Sets the high pass filter used by AM and FM
        /// </summary>
        private void SetHPF(bool phaseLock)
        {
            double phaseLockBW; // phase lock bw (Hz)
            double freqLockBW; // freq lock bw (Hz)

            #region Lock Bandwidths

            switch (HPF)
            {
                case AnalogDemod.HPF.HPF_HDW:
                    phaseLockBW = 20;
                    break;
                case AnalogDemod.HPF.HPF_50Hz:
                    phaseLockBW = 50; // phase lock bw (Hz)
                    break;
                case AnalogDemod.HPF.HPF_300Hz:
                    phaseLockBW = 300;// phase lock bw (Hz)
                    break;
                case AnalogDemod.HPF.HPF_20kHz:
                    phaseLockBW = 3000; // phase lock bw (Hz)s
                    break;
                case AnalogDemod.HPF.HPF_Dynamic:
                    // Dynamic HPF locks at 5 Hz in phase-lock mode and is off otherwise. A zero
                    // bandwidth later disables carrier tracking.
                    phaseLockBW = phaseLock ? 5 : 0; 
                    break;
                default:
                    throw new NotImplementedException("Unhandled value for HPF in TornadoAnalogDemod::SetHPF()");
            }

            #endregion

            // With phase lock, the frequency loop uses the phase bandwidth divided by √2.
            freqLockBW = phaseLock ? (phaseLockBW / Math.Sqrt(2.0)) : phaseLockBW;
            
            uint decVideo = m_toronadoDigitalIF.DecRatio;
            double systemRBW = 15.0e6 / (double)decVideo;
            double interpRBW = systemRBW;

            if (phaseLock == true)
            {
                const uint extraBits = 3;
                // The register is log2 of rate/(2π·BW) less 3 guard bits, rounded and clamped to
                // 0..15. For example, 15 MHz/1000 rate at 5 Hz gives log2(477), about 8.9, minus
                // 3, which is 6.
                var tmp = MathFunctions.logTwo(interpRBW / (2.0 * Math.PI * freqLockBW)) - extraBits;
                m_toronadoDigitalIF.PhaseLockBW = (uint)MathFunctions.Bound(Math.Round(tmp), 0, 15);
                m_toronadoDigitalIF.PhaseLockEnable = 1;
            }
            else
            {
                m_toronadoDigitalIF.PhaseLockBW = 0;
                m_toronadoDigitalIF.PhaseLockEnable = 0;
            }

            if (freqLockBW != 0)
            { 
                const uint extraBits = 9;
                // Same formula with 9 guard bits and a 0..7 range, because this register field is
                // narrower.
                var tmp = MathFunctions.logTwo(interpRBW / (2.0 * Math.PI * freqLockBW)) - extraBits;
                m_toronadoDigitalIF.FreqLockBW = (uint)MathFunctions.Bound(Math.Round(tmp), 0, 7);
                SetCarrierTrack(true);
            }
            else
            {
                m_toronadoDigitalIF.FreqLockBW = 0;
                SetCarrierTrack(false);
            }
        }

        /// <summary>
        /// Sets the carrier tracking mode.
        /// </summary>
        /// <param name="value"></param>
        private void SetCarrierTrack(bool value)
        {
            m_toronadoDigitalIF.ClearFreqLock = 1;
            m_toronadoDigitalIF.CarrierTrack = (uint)(value ? 1 : 0);
            m_toronadoDigitalIF.ClearFreqLock = 0;
        }

        /// <summary>
        /// Sets the low pass filter used by FM and PM
        /// <para>Explanations of some of the cutoffs:</para>
        /// <para>DAC = LPF_HDW        is 5MHz, done because the DACQ xpoint has diff filters</para>
        /// <para>20kHz = DAC          is TRK_DEV_SY (Strange)</para>
        /// <para>10kHz = LBW_MAX_Y_FM (Used in Autocouple?)</para>
        /// <para>20kHz = HPF_20kHZ    && PM modulation</para>
        /// </summary>
        private void SetLPF(bool deEmphasisEnable)
        {
            double lowpassCutOff;

            // Do not let the cutoff exceed the 3kHz cutoff when the HPF = 20 kHz
            if (HPF == AnalogDemod.HPF.HPF_20kHz)
                lowpassCutOff = 10000;

            // NOT gearshifted mode and not FM = use 5 MHz
            else if (LPF == AnalogDemod.LPF.OFF)
                lowpassCutOff = 5e6;
        
            // otherwise, just use the LPF selection
            else
                lowpassCutOff = (int)this.LPF;

            if (deEmphasisEnable)
            {
                // tau is the de-emphasis time constant and is passed to SetVideoBandwidth in place
                // of a bandwidth in hertz. A DeEmphasis of zero makes tau infinite.
                double tau = 1 / (2 * Math.PI * this.DeEmphasis);

                uint currDecimation = m_toronadoDigitalIF.DecRatio;

                // log2 is truncated and then reduced by one. If the log is below 1, the result is
                // held at zero.
                uint freqLockBandWidth = (uint)Math.Max(0.0, Math.Truncate(Math.Log(30e6 / (Math.PI * lowpassCutOff * currDecimation), 2)) - 1);

                m_toronadoDigitalIF.SetVideoBandwidth(tau, 1, 1, VBWAverageType.Path, true);

                m_toronadoDigitalIF.FreqDetBW = freqLockBandWidth;
            }
            else
            {
                m_toronadoDigitalIF.SetVideoBandwidth(lowpassCutOff, 1, 1, VBWAverageType.Path, true);
                m_toronadoDigitalIF.FreqDetBW = 0;
            }
        }

        #endregion

        #region Shared Preprogram methods

        /// <summary>
        /// Programs the DAC Controller gain and input offset
        /// </summary>
        /// <param name="postInterpResGainReq">Requested gain out of interpolator in terms of arbitrary gain units</param>
        /// <param name="inputOffset">Value to apply to the input of the interpolator</param>
        /// <param name="centerReferenced">True if setting up for center referenced modulation (i.e. FM, PM)</param>
        private void SetDacCtrl(double postInterpResGainReq, double inputOffset, bool centerReferenced)
        {
            double dacCtrlGain = SetUnbalancedDacCtrlGain(postInterpResGainReq);
            double reconGainReq = postInterpResGainReq / dacCtrlGain;

            double reconGain = SetReconstructionGain(reconGainReq);
            // The deficit is the part of the requested gain that the 8-bit reconstruction register
            // could not reach. It is 1 when the request is met exactly.
            m_GainDeficit = reconGainReq / reconGain;

            // Take all the DAC gain out of hardware for Atum
            double totalReconstructionGain;

           
            // On T2 the reconstruction gain stays in the reconstruction stage. On other hardware
            // it is folded into dacCtrlGain and the reconstruction term is taken as 1.
            if (m_toronadoDigitalIF.isT2Hardware)
            {
                totalReconstructionGain = reconGain;
            }
            else
            {
                totalReconstructionGain = 1.0;
                dacCtrlGain *= reconGain;
                
            }
            
     
            double newOffset;
            if (centerReferenced)
            {
                newOffset = ((dacCtrlGain - 1.0) / dacCtrlGain) * 16384.0;
            }
            else
            {
                newOffset = ((1.0 - totalReconstructionGain) / (dacCtrlGain * totalReconstructionGain)) * 16384.0;
            }

            double result = inputOffset + newOffset;
            // The offset is clamped to the signed 16-bit range and rounded half up. A negative
            // result is written as the uint of its two's-complement form.
            result = MathFunctions.Bound(result, -32768.0, 32767.0) + 0.5;
            int resultInt = (int)Math.Floor(result);
            
            m_toronadoDigitalIF.DacOffs1 = (uint)resultInt;

        }

        /// <summary>
        /// Programs the DAC Controller unbalanced gain by shifting and attenuating the input signal when possible
        /// </summary>
        /// <param name="gainReq">Gain requested</param>
        /// <returns>Final setting of the DAC Controller gain</returns>
        private double SetUnbalancedDacCtrlGain(double gainReq)
        {
            double gain = 1.0;
            double shifted = 0;

            // Small requests are doubled with shift 3 and reported as gain 0.5. Large requests are
            // halved with shift 1 and reported as gain 2. The middle band from 1.1 to 2.2 is
            // unshifted.
            if (gainReq < 1.1)
            {
                m_toronadoDigitalIF.DacShift1 = 3;
                shifted = gainReq * 2;
                gain *= 0.5;
            }
            else if (gainReq > 2.2)
            {
                m_toronadoDigitalIF.DacShift1 = 1;
                shifted = gainReq / 2;
                gain *= 2;
            }
            else
            {
                m_toronadoDigitalIF.DacShift1 = 0; // No shift
                shifted = gainReq;
            }

            // The attenuator adds a further 1.5 when the shifted request is above 1.65. For
            // example, a request of 3.6 becomes 1.8 after halving, so the returned gain is 2 × 1.5
            // = 3.
            if (shifted > 1.65)
            {
                m_toronadoDigitalIF.DacAttn = 1;
                gain *= 1.5;
            }
            else
            {
                m_toronadoDigitalIF.DacAttn = 0; // Low Power
            }
        

            return gain;
        }

        /// <summary>
        /// Programs the reconstruction channel gain
        /// </summary>
        /// <param name="gainReq">Gain that should be programmed</param>
        /// <returns>Final value the gain was set to</returns>
        private double SetReconstructionGain(double gainReq)
        {
            // saturation at reg=255
            // inverted: 0.0603 dB=(255-ReconAFGain4)*15.3220815=1.067 X

            double gainRegDoub = (403.16 * (gainReq - 1.067));
            double gainRegBound = MathFunctions.Bound(Math.Floor(gainRegDoub + 0.5), 0, 255);
            double finalGain = gainRegBound / 403.16 + 1.067;

            uint finalGainReg;
            if (m_toronadoDigitalIF.isT2Hardware)
            {
                // T2 hardware takes the inverted register value.
                finalGainReg = (255 - (uint)gainRegBound);
            }
            else
            {
                finalGainReg = (uint)gainRegBound;
            }
            m_toronadoAudioControl.ReconGain = finalGainReg;
            return finalGain;
        }

        /// <summary>
        /// Clears the memory in the Interpolator function
        /// </summary>
        private void ClearInterpolator()
        {
            m_toronadoDigitalIF.ClearInterpolator();
        }
        #endregion
        /// <summary>
        /// Returns the demodulation state.
        /// Used by unit test
        /// </summary>
        /// <returns>demodulation state</returns>
        public bool GetDemodStatus()
        {
            return m_DemodStatus;
        }
        /// <summary>
        /// Calculates the gain of a single stage of the interpolator
        /// </summary>
        /// <returns></returns>
        private double CalculateInterpolatorGain()
        {
            // The interpolator gain is (DecFine+1)² divided by 2^InterpScale. For example, a
            // DecFine of 3 with a scale of 4 gives 16/16 = 1.
            double scale = 1 << (int)m_toronadoDigitalIF.InterpScale;
            double coarse = (m_toronadoDigitalIF.DecFine + 1) * (m_toronadoDigitalIF.DecFine + 1);
            double finalInterpolatorGain = coarse / scale;

            return finalInterpolatorGain;
        }

        private void DemodStatus(bool arg, AbortHandler abortHandler)
        {
            double bandWidth = 100;
            m_DemodStatus = arg;

            if (arg == true)
            {
                if (m_toronadoDigitalIF.isT2Hardware)
                {
                    // The ReconGain register is inverted on T2 hardware, so 255 here matches 0 on
                    // other hardware; SetReconstructionGain uses the same mapping.
                    m_toronadoAudioControl.ReconGain = 255;
                }
                else
                {
                    m_toronadoAudioControl.ReconGain = 0;
                }
                
                m_toronadoAudioControl.ReconstructedIfEnabled = true;
                m_toronadoDigitalIF.SetupDemod(m_SignalStrength);
                m_toronadoDigitalIF.CarrierTrack = 0;
                m_toronadoDigitalIF.ClearFreqLock = 0;
                m_toronadoDigitalIF.PhaseWrap1 = 0;
                ProgramFreqOffsetRegister(0);


                // FM returns early through StartDemod, skipping the final SetupReconstructedIF and
                // sync lines below; StartDemod performs both itself.
                if (m_DemodType == AnalogDemod.DemodType.FM)
                {
                    StartDemod();
                    return;
                }

                else if (m_DemodType == AnalogDemod.DemodType.PM)
                {
                    m_toronadoDigitalIF.PreVbwMuxOffset1 = 0;                    // turn on filter mux - scale at postCordic instead (for full rbw range)            
                    m_toronadoDigitalIF.PreVbwGain1 = 0;                   // set baseband postcordic GAIN, scaling in normalized frequency TES client
                    m_toronadoDigitalIF.PreVbw1 = 1;                        // enable pre-vbw operation, currently using modulator offset register
                    m_toronadoDigitalIF.PreDist1 = 1;
                    m_toronadoDigitalIF.PostDist1 = 0;
                    // PhaseWrap1 is written 0 then 1, so the wrap logic always sees a fresh enable
                    // edge.
                    m_toronadoDigitalIF.PhaseWrap1 = 0;
                    m_toronadoDigitalIF.PhaseWrap1 = 1;                     // enable operation
                    m_toronadoDigitalIF.FreqDetBW = 0;                    // disable operation

                    if (HPF == AnalogDemod.HPF.HPF_20kHz)
                        bandWidth = 20;
                    else if (HPF == AnalogDemod.HPF.HPF_HDW)
                        bandWidth = 20;
                    else if (HPF == AnalogDemod.HPF.HPF_50Hz)
                        bandWidth = 50;
                    else if (HPF == AnalogDemod.HPF.HPF_300Hz)
                        bandWidth = 300;
                    else
                        bandWidth = -1;

                    if (HPF == AnalogDemod.HPF.HPF_Dynamic)
                    {
                        m_toronadoDigitalIF.FreqLockBW = 0;                 // disable frequency tracking before programming new frequency offset, freqLockBW, and carrier track
                        m_toronadoDigitalIF.ClearFreqLock = 1;                    // Clear FreqLock
                        m_toronadoDigitalIF.ClearFreqLock = 0;                    // Turn OFF Clear FreqLock
                        m_toronadoDigitalIF.CarrierTrack = 0;               // turn off Carrier Tracking
                    }
                    else
                    {
                        m_toronadoDigitalIF.FreqLockBW = calculateFreqLockBandWidth(bandWidth); // disable frequency tracking before programming new frequency offset, freqLockBW, and carrier track
                        m_toronadoDigitalIF.ClearFreqLock = 1;                    // Clear FreqLock
                        m_toronadoDigitalIF.ClearFreqLock = 0;                    // Turn OFF Clear FreqLock
                        m_toronadoDigitalIF.CarrierTrack = 0;               // turn off Carrier Tracking
                    }

                    calculatePhasePerDecimatedClock(FrequencyError);

                    ///////////////////////////////////////////////////////////////////////
                    // Calculations for biasing the PM Demodding.						 //
                    // These calculations are dependant on the hardware specifics.       //
                    // These values has to be recalculated if the implementation of      //
                    // hardware has occured.                                             //
                    ///////////////////////////////////////////////////////////////////////

                    m_toronadoDigitalIF.ClearFreqLock = 1;                    // Clear FreqLock
                    m_toronadoDigitalIF.ClearFreqLock = 0;                    // Turn OFF Clear FreqLock
                    m_toronadoDigitalIF.CarrierTrack = 1;               // turn on Carrier Tracking

                    // The settle time is ten time constants of the lock loop. For example,
                    // bandWidth 20 gives 10/(2π·20), about 0.08 s, which is at most 0.09 and so
                    // becomes 0.5. The -1 value for dynamic HPF gives a negative time, which also
                    // becomes 0.5.
                    double tarryTime = 10.0 * (1.0 / (2.0 * Math.PI * bandWidth));
                    if (tarryTime <= 0.09)
                    {
                        tarryTime = 0.5;
                    }
                    SystemTimer.Tarry(tarryTime);

                    int cntr = 0;

                    bool done = false;
                    // Below -65 the bias loop is skipped entirely, and the demodulator keeps the
                    // offsets already programmed above.
                    if (m_SignalStrength < (-65.0))
                    {
                        done = true;
                    }
                    int looptimes = 0;

                    // Runs at most while cntr stays below 2 and looptimes below 2, and stops as
                    // soon as an abort is seen. Reading AbortRequested clears the flag, so each
                    // abort request ends only one loop.
                    while (cntr < 2 && done == false && looptimes < 2 && AbortRequested == false)
                    {

                        doAcquisitionViaGenerator(abortHandler);

                        correctForPhaseWrap();

                        // After a wrap, the carrier tracker is cleared and restarted with the
                        // corrected offset, then a fresh acquisition is checked for wrapping
                        // again.
                        if (m_isWrapping == true)
                        {
                            // reset both rotators at 15000:1 in linear phase state to remove discriminator values
                            calculateDeltaPhasePerSecond();

                            // Tracking is turned off before the frequency accumulator is cleared.
                            // ClearFreqLock is pulsed 1 then 0 so the clear acts once and then
                            // releases.
                            m_toronadoDigitalIF.CarrierTrack = 0;               // Disable freq tracking when clearing freq accumulator
                            m_toronadoDigitalIF.ClearFreqLock = 1;                    // Clear FreqLock
                            m_toronadoDigitalIF.ClearFreqLock = 0;                    // Turn OFF Clear FreqLock

                            // The fixed 50 ms wait comes before tracking is re-enabled, as the
                            // line's own comment states for convergence at 20 Hz.
                            SystemTimer.Tarry(.05);               // depends on bandwidth- selected to guarantee convergence for 20Hz

                            m_toronadoDigitalIF.CarrierTrack = 1;               // turn on Carrier Tracking
                            SystemTimer.Tarry(tarryTime);

                            doAcquisitionViaGenerator(abortHandler);

                            correctForPhaseWrap();
                        }

                        if (m_isWrapping == false)
                        {
                            // adjustBias reads the same m_result that correctForPhaseWrap just
                            // edited in place.
                            done = adjustBias();
                            if (done == false)
                            {

                                // reset both rotators at 15000:1 in linear phase state to remove discriminator values
                                calculateDeltaPhasePerSecond();

                                m_toronadoDigitalIF.CarrierTrack = 0;               // turn off Carrier Tracking
                                m_toronadoDigitalIF.ClearFreqLock = 1;                    // Clear FreqLock
                                m_toronadoDigitalIF.ClearFreqLock = 0;                    // Turn OFF Clear FreqLock
                                SystemTimer.Tarry(0.05);              // depends on bandwidth- selected to guarantee convergence for 20Hz
                                m_toronadoDigitalIF.CarrierTrack = 1;               // turn on Carrier Tracking
                                SystemTimer.Tarry(tarryTime);

                                doAcquisitionViaGenerator(abortHandler);

                                correctForPhaseWrap();
                                if (m_isWrapping == true)
                                {
                                    done = false;
                                }
                            }
                            else
                            {
                                done = true;
                            }

                            // A pass only counts toward cntr when it ends without wrapping. A
                            // wrapping pass raises looptimes instead, so two wrapping passes end
                            // the loop.
                            if (m_isWrapping == false)
                            {
                                cntr = cntr + 1;
                            }
                        }
                        else
                        {
                            looptimes = looptimes + 1;
                        }
                    }

                    ADemodSync = false;
                }
            

                else
                {
                    //////////////////// Perform Amplitude demod, set Postdistribution to HPFilter///////////////////////

                    m_toronadoDigitalIF.PhaseWrap1 = 0;              // disable operation
                    m_toronadoDigitalIF.PreVbw1 = 0;              // disable pre-vbw operation
                    m_toronadoDigitalIF.PreDist1 = 2;             // distribution is to HP-Filter  
                    m_toronadoDigitalIF.PostDist1 = 0;             // disable post-cordic distribution
                    m_toronadoDigitalIF.PhaseWrap1 = 0;              // disable operation
                    m_toronadoDigitalIF.ClearFreqLock = 1;                 // Send a clear
                    m_toronadoDigitalIF.CarrierTrack = 0;            // turn off Carrier Tracking
                    m_toronadoDigitalIF.ClearFreqLock = 0;                 // Send a clear
                    m_toronadoDigitalIF.PreVbwGain1 = 0;                   // set gain to zero

                    uint offsetReg1 = 0;
                    double nDbQuant1 = 0.0;
                    double lvl1 = 0.0;

                    nDbQuant1 = -153.0;
                    lvl1 = 2000.0;
                    // The offset is -153 counts per unit of signal strength plus 2000. For
                    // example, a strength of 10 gives 470. A result below zero wraps to a large
                    // uint through the cast.
                    offsetReg1 = (uint)(int)(nDbQuant1 * m_SignalStrength + lvl1);

                    // The register is zeroed before it is written with the new offset.
                    m_toronadoDigitalIF.PreVbwMuxOffset1 = 0;
                    m_toronadoDigitalIF.PreVbwMuxOffset1 = offsetReg1;

                    ClearInterpolator();
                }

                m_toronadoDigitalIF.SetupReconstructedIF(true, true);
                ADemodSync = true; // Force an update at next sweep
            }
            else
            {
                StopDemod();
            }

            // m_DemodStatus is assigned again here because StopDemod clears it, and it must end up
            // equal to arg.
            m_DemodStatus = arg;
        }

        #region Demodulation and Analysis BW helpers

        /// <summary>
        /// Change the video bandwidth based on whether we're currently demodulating or not.
        /// </summary>
        /// <param name="demodStatus"></param>
        public void SetupDemodBW(bool demodStatus)
        {
            double bandWidth = 0;

            // get LPF or HPF bw, smaller takes precedence
            if (demodStatus == true)
            {
                // HPF at 20 kHz sets 20 kHz, otherwise the LPF setting is used. The 5 kHz default
                // applies when LPF is off or demod is off.
                if (HPF == AnalogDemod.HPF.HPF_20kHz)
                {
                    bandWidth = 20e3;
                }
                else if (HPF != AnalogDemod.HPF.HPF_20kHz && LPF != AnalogDemod.LPF.OFF)
                {
                    bandWidth = (int)LPF;
                }
                else if (HPF != AnalogDemod.HPF.HPF_20kHz && LPF == AnalogDemod.LPF.OFF)
                {
                    bandWidth = 5000;
                }
            }
            else
            {
                bandWidth = 5000;
            }

            m_DemodBW = bandWidth;

            // Set the video BW
            m_toronadoDigitalIF.SetVideoBandwidth(bandWidth, 1, 1, VBWAverageType.Path, true);
        }

        #endregion

        #region PM/FM helpers
        private double convertLog10Tolog2(double arg)
        {
            // Multiplies by log2(10), about 3.32.
            double temp = arg * Math.Log(10, 2);
            return temp;
        }

        private int decimalToBinaryFloat(double dec, int totalBit, int intBit, bool signBitExist)
        {
            int temp = 0;
            int tempShift = 0;
            if (signBitExist == true)
            {
                tempShift = totalBit - intBit - 1;
            }
            else
            {
                tempShift = totalBit - intBit;
            }
            if (dec > 0)
            {
                // In C#, ^ is XOR, not power, so these bounds and scales are bitwise XOR values.
                // The result is then masked to 12 bits.
                temp = (int)((dec * (2 ^ (tempShift))) + 0.5);
                if (temp > (2 ^ totalBit - 1 - 1))
                {
                    temp = (2 ^ totalBit - 1 - 1);
                }
            }
            else
            {
                temp = (int)((dec * (2 ^ (tempShift))) - 0.5);
                if (temp < (-2 ^ totalBit - 1))
                {
                    temp = (-2 ^ totalBit - 1);
                }
            }
            temp = temp & 0xfff;
            return temp;
        }

        private void ProgramFreqOffsetRegister(double dec)
        {
            // The offset is truncated toward zero through int. A negative offset is written as its
            // two's-complement uint. The wait only follows positive values.
            uint newRegVal = (uint)(int)dec;
            m_toronadoDigitalIF.ml_freqOff_freqOffs.Set(newRegVal);     // reset register
            if (dec > 0)
            {
                SystemTimer.Tarry(0.01);                  // depends on bandwidth
            }
        }
       
        private uint calculateFreqLockBandWidth(double arg)
        {
            double systemSampleRate = HADS.SigAcq.ToronadoDigitalIf.SampleClockRate;

            uint decCoarse = m_toronadoDigitalIF.DecCoarse;
            uint decFine = m_toronadoDigitalIF.DecFine;
            uint decVideo = m_toronadoDigitalIF.DecVideo;

            // The word rate is the sample clock divided by the product of the three decimation
            // stages, each plus one.
            double dWordRate = systemSampleRate / ((decCoarse + 1) * (decFine + 1) * (decVideo + 1));

            double systemRBW = dWordRate / (Math.PI * arg);     // system RBW

            // log2 is truncated, and 10 is subtracted with a floor of zero. For example, an RBW of
            // 5000 gives log2 of 12.3, so the result is 12 - 10 = 2.
            uint tempValue = (uint)(Math.Log10(systemRBW) / Math.Log10(2));
            if (tempValue < 10)
            {
                tempValue = 0;
            }
            else
            {
                tempValue = tempValue - 10;
            }
            return tempValue;
        }

        private uint calculateFreqDetectorBandWidth(double arg)
        {
            double systemSampleRate = HADS.SigAcq.ToronadoDigitalIf.SampleClockRate;

            uint decCoarse = m_toronadoDigitalIF.DecCoarse;
            uint decFine = m_toronadoDigitalIF.DecFine;
            uint decVideo = m_toronadoDigitalIF.DecVideo;

            double dWordRate;
            if (m_ChirpSweepConfig.UseChirpFilter)
            {
                dWordRate = systemSampleRate / m_ChirpSweepConfig.DecimationRatio;
            }
            else
            {
                dWordRate = systemSampleRate / ((decCoarse + 1) * (decFine + 1) * (decVideo + 1));
            }


            double systemRBW = dWordRate / (Math.PI * arg);     // system RBW

            uint tempValue = (uint)(Math.Log10(systemRBW) / Math.Log10(2));

            // If the log truncates to 0, the uint subtraction wraps.
            tempValue -= 1;

            return tempValue;
        }

        private void calculatePhasePerDecimatedClock(double arg)
        {
            uint decCoarse = m_toronadoDigitalIF.DecCoarse;
            uint decFine = m_toronadoDigitalIF.DecFine;
            uint decVideo = m_toronadoDigitalIF.DecVideo;

            m_phase_per_clock_in_cycles = 0;

            double integratorDivisor = (decCoarse + 1) * (decFine + 1) * (decVideo + 1);

            // The offset per decimated clock equals the frequency error divided by 15 MHz, times
            // 2^19, times the decimation product. For example, 100 Hz with a product of 1 gives
            // about 3.5, which rounds to 3.
            m_phase_per_clock_in_cycles = (arg / 15.0E6) * (Math.Pow(2, 19)) * integratorDivisor;

            m_phase_per_clock_in_cycles = Math.Round(m_phase_per_clock_in_cycles);

            ProgramFreqOffsetRegister(m_phase_per_clock_in_cycles);

        }

        private void calculateDeltaPhasePerSecond()
        {
            uint decCoarse = m_toronadoDigitalIF.DecCoarse;
            uint decFine = m_toronadoDigitalIF.DecFine;
            uint decVideo = m_toronadoDigitalIF.DecVideo;
            double integratorDivisor = (decCoarse + 1) * (decFine + 1) * (decVideo + 1);
            // The correction is 20 times the measured phase offset in cycles, converted through
            // the same 2^19 and 15 MHz scaling. It is subtracted from the base offset.
            double deltaPhase = (-1.0 * m_phaseOffsetInRadians) / (2.0 * Math.PI);
            deltaPhase *= 20.0;
            deltaPhase = ((deltaPhase * integratorDivisor) * Math.Pow(2, 19));
            deltaPhase /= 15.0E6;

            ProgramFreqOffsetRegister(m_phase_per_clock_in_cycles - deltaPhase);
        }

        /// <summary>
        /// Unwraps the PM discriminator trace held in the last acquisition in place. A step between
        /// neighbours larger than the mean absolute step plus half the peak-to-peak swing counts as
        /// a wrap. Sets m_isWrapping when any such step is found. Always sets
        /// m_phaseOffsetInRadians, to sumCalc minus pi, so with no wrap it becomes minus pi.
        /// </summary>
        private void correctForPhaseWrap()
        {
            m_isWrapping = false;

            double max = -99;
            double min = 99;
            double currentValue = 0;
            double nextValue = 0;
            double averageDelta = 0;          // average delta phase in discriminator units per sample
            double sumCalc = 0;               // summation of all thetas

            // With no acquisition yet, m_phaseOffsetInRadians is left unchanged and m_isWrapping
            // stays false.
            if (m_result != null)
            {
                int[] delta = new int[m_result.Data.Length];                // changes information
                int i;
                for (i = 0; i < delta.Length; i++)
                {
                    delta[i] = 0;
                }

                double[] data = (double[])m_result.Data.Buffer;
                int off = m_result.Data.Offset;
                // The last sample is only read as nextValue, so max and min never include it.
                for (i = 0; i < (m_result.Data.Length - 1); i++)
                {
                    currentValue = (double)data[off + i];
                    nextValue = (double)data[off + (i + 1)];
                    if (nextValue > currentValue)
                    {
                        averageDelta += nextValue - currentValue;
                    }
                    else
                    {
                        averageDelta += (currentValue - nextValue);
                    }

                    if (currentValue > max)              // find max of discriminator
                    {
                        max = currentValue;
                    }
                    if (currentValue < min)              // find min of discriminator
                    {
                        min = currentValue;
                    }                    
                }

                // The sum covers Length-1 steps but is divided by Length, so the mean is slightly
                // low. For example, four steps of 0.1 over five samples give 0.08, not 0.1.
                averageDelta /= (double)m_result.Data.Length;
                // The threshold is the mean step plus half the swing. For example, samples from -3
                // to 3 with a mean step of 0.1 give a threshold of 3.1, so only a near full-range
                // jump is marked.
                averageDelta += (max - min) * 0.5;       // amount the phase has to change to find a wrap
                bool negativejump = false;
                bool positivejump = false;

                for (i = 0; i < (m_result.Data.Length - 1); i++)
                {
                    currentValue = (double)data[off + i];
                    nextValue = (double)data[off + (i + 1)];
                    if (nextValue > currentValue)
                    {
                        if (nextValue - currentValue > averageDelta)
                        {
                            // A rising jump is marked -1, a falling jump +1. Entries between jumps
                            // copy the previous mark, so delta holds a run-length map of the
                            // segments.
                            delta[i + 1] = -1; ;       // -1 corresponds to a jump from 3.14 to -3.14
                            negativejump = true;
                        }
                        else
                        {
                            // delta[1] is never copied from delta[0], which is always 0. Index 0
                            // therefore never starts a run.
                            if (i != 0)
                            {
                                delta[i + 1] = (int)delta[i];
                            }
                        }
                    }
                    else
                    {
                        if (currentValue - nextValue > averageDelta)
                        {
                            delta[i + 1] = 1;             // 1 corresponds to a jump from -3.14 to 3.14
                            positivejump = true;
                        }
                        else
                        {
                            if (i != 0)
                            {
                                delta[i + 1] = (int)delta[i];
                            }
                        }
                    }
                }

                if (positivejump || negativejump)
                {
                    m_isWrapping = true;

                    bool cancel = false;
                    int a1 = 0;

                    // (a1)      - first phase wrap found
                    // (a1,a2)   - second phase wrap found
                    // (a2,a3)   - first phase wrap found 
                    // (a3,a4)   - present at start and end
                    while (cancel == false)
                    {
                        // This loop has no length check. It relies on the wrap flag above, which
                        // guarantees at least one nonzero entry in delta.
                        if ((int)delta[a1] == 1)
                        {
                            cancel = true;
                        }
                        else
                        {
                            if ((int)delta[a1] == -1)
                            {
                                cancel = true;
                            }
                            else
                            {
                                a1 += 1;
                            }
                        }
                    }

                    int a2 = a1;
                    int initialvalue = (int)delta[a1];
                    cancel = false;
                    // Walks to the end of the first marked run. It stops at the last index if the
                    // run never changes, so a3 can equal the last index.
                    while (cancel == false)              // this detects the second phase wrap
                    {
                        if ((int)delta[a1] != initialvalue)
                        {
                            cancel = true;
                        }
                        else
                        {
                            if (a1 == ((int)delta.Length - 1))
                            {
                                cancel = true;
                            }
                            else
                            {
                                a1 += 1;
                            }
                        }
                    }

                    int a3 = a1;
                    int secondphasevalue = (int)delta[a1];
                    cancel = false;
                    // Walks to the end of the second run, or stops at the last index, giving a4.
                    while (cancel == false)
                    {
                        if ((int)delta[a1] != secondphasevalue)
                        {
                            cancel = true;
                        }
                        else
                        {
                            if (a1 == ((int)delta.Length - 1))
                            {
                                cancel = true;
                            }
                            else
                            {
                                a1 += 1;
                            }
                        }
                    }
                    int a4 = a1;

                    // modifies the part of the curve that produces the wrap- a2 thru a3
                    if ((int)(a3 - a2) < (int)(a4 - a3))
                    {
                        if (delta[a2] == 1)
                        {
                            for (int i2 = (int)a2; i2 < (int)a3; i2++)
                            {
                                data[off + i2] = (double)data[off + i2] + (2.0 * ((max - min) / 2.0));
                            }
                        }
                        else
                        {
                            for (int i2 = (int)a2; i2 < (int)a3; i2++)
                            {
                                data[off + i2] = (double)data[off + i2] - (2.0 * ((max - min) / 2.0));
                            }
                        }

                    }
                    else
                    {
                        if (delta[a3] == 1)
                        {
                            for (int i2 = (int)a3; i2 < (int)a4; i2++)
                            {
                                data[off + i2] = (double)data[off + i2] +
                                    (2.0 * ((max - min) / 2.0));
                            }
                        }
                        else
                        {
                            for (int i2 = (int)a3; i2 < (int)a4; i2++)
                            {
                                data[off + i2] = (double)data[off + i2] -
                                    (2.0 * ((max - min) / 2.0));
                            }
                        }
                   }            

                    // maxdelt is computed but never read.
                    double maxdelt = Math.Abs((double)(((2.0 * Math.PI) / (max + min))));


                    // Averages only the samples from a2 up to a4. The raw register values are cast
                    // through int to uint before conversion, so negative samples reach
                    // convertToRadians as two's-complement values.
                    for (int i2 = (int)a2; i2 < (int)a4; i2++)
                    {
                        sumCalc += convertToRadians((uint)(int)data[off + i2]);
                    }
                    // Averages over a4 minus a2 samples. If a4 equals a2 this divides by zero, and
                    // the double division yields NaN or infinity.
                    sumCalc /= a4 - a2;                 // theta in rad/sec/15000000 = dWordClockRate
                    sumCalc *= 1000;                    // theta in rad/m_sec/15000
                    // Values below minus two pi are divided by two pi rather than wrapped, so the
                    // result is scaled, not reduced modulo two pi.
                    if (sumCalc < (-2.0 * Math.PI))
                    {
                        sumCalc = sumCalc / (2 * Math.PI);
                    }
                }

                m_phaseOffsetInRadians = sumCalc - Math.PI;
            }
        }

        /// <summary>
        /// Treats the low 16 bits of arg as a fraction of a full cycle and returns radians. Each
        /// set bit i, counted from the least significant bit, contributes 2^(i-16). For example,
        /// 0x4000 gives 0.25 cycle, which is pi/2.
        /// </summary>
        private double convertToRadians(uint arg)
        {
            double finalValue = 0;
            int tempValue = 0;
            uint dummy = 0;
            dummy = (uint)arg;
            int signvalue = 1;

            // masks the output so that only the appropriate bits
            // are being evaluated. 
            // this is more accurate.
            dummy &= 0x00ffff;

            // Codes from 0xF000 up are read as negative: minus one, then invert, then mask. For
            // example, 0xFFFF becomes 1, so the result is -2π/65536. Codes from 0x8000 to 0xEFFF
            // stay positive.
            if (dummy >= 0xf000)
            {
                dummy = dummy - 1;
                dummy = ~dummy;
                dummy &= 0x00ffff;
                signvalue = -1;
            }

            for (int i = -16; i < 0; i++)
            {
                tempValue = (int)(dummy % 2);
                dummy >>= 1;

                if (tempValue == 1)
                {
                    finalValue += Math.Pow(2, i);
                }
            }
            finalValue = finalValue * 2.0 * Math.PI * signvalue;
            return finalValue;
        }

        // for configuring and acquiring via bucket generator
        private void doAcquisitionViaGenerator(AbortHandler abortHandler)
        {
          
            bool result = true;

            // Only FeGain is carried over from the generator's current config. All other settings
            // are fixed for this short two-detector capture.
            SacqBucketConfig curConfig = m_BucketGenerator.CurrentConfig as SacqBucketConfig;

            SacqBucketConfig config = new SacqBucketConfig();

            // fill in hard-coded values we need
            config.AcquisitionPoints = 500;
            config.AdcDitherMode = ADCDitherMode.currentAdc;
            config.BucketLengthCount = 30;
            config.PostSweepCapture = 1;
            config.CompLagDelay = 1;
            config.CompLeadDelay = 3;
            config.DetectionModes[0] = DetectorMode.Normal;
            config.DetectionModes[1] = DetectorMode.Normal;
            config.DiscardBuckets = 1;
            config.IfBw = IfBW; 
            config.IfBwType = IfBwTypeSELECT.ifbwFLATTOP;
            config.IfWideMax = false;
            config.Interpolating = false;
            config.NumDetectors = 2;
            config.PostSweepCapture = 1;
            config.SegSweeptime = 1e-3;
            config.SweepLength = 30212;
            config.VideoBandwidths[0] = IfBW;
            config.VideoBandwidths[1] = DemodBW;
            config.VideoBandwidths[2] = 0;
            config.VideoDecimation = 1;
            config.VideoDecimationMode = AutoManual.Manual;
            config.UseCorrections = true;
            config.TriggerDelaySec = 0;
            config.TriggerConfig.TriggerType = TriggerSource.NONE;
            config.TriggerConfig.UseSettled = false;
            config.TriggerConfig.AutoTrigger = 0;
            config.AnalogOutType = AnalogOutType.averageOf2Traces;
            config.AnalogOutZeroSpanState = AnalogOutZeroSpanState.MaxAveraged;
          

            if (curConfig != null)
            {
                config.FeGain = curConfig.FeGain;
            }

            SacqBucketResult buckets = new SacqBucketResult();
        
            buckets.Signals[0] = new BucketSignal(config.AcquisitionPoints, m_SegmentedMemoryPool);
            buckets.Signals[1] = new BucketSignal(config.AcquisitionPoints, m_SegmentedMemoryPool);

            // result collects the success of each step, but it is never read. The acquisition
            // continues after a failed step and m_result is still replaced.
            result &= m_BucketGenerator.EarlyConfigure(config, buckets);

            result &= m_BucketGenerator.LateConfigureForAnalogDemod(
                abortHandler);

            result &= (m_BucketGenerator.SetupTrigger(
                    abortHandler) == SacqReturnCODE.sacqReturnOK);

            result &= (m_BucketGenerator.ArmTrigger(
                    abortHandler) == SacqReturnCODE.sacqReturnOK);

            result &= (m_BucketGenerator.VerifyTrigger(
                    abortHandler) == SacqReturnCODE.sacqReturnOK);

            result &= m_BucketGenerator.AutoRetrieval(
                abortHandler);
 

            result &= m_BucketGenerator.DoneWithHw();

            result &= m_BucketGenerator.FinalPostProcess();

            // Only the second detector's signal is kept for the PM analysis.
            m_result = buckets.Signals[1];
            
        }

        // adjusts for proper biasing of the PM Demodulation
        // assume no instrument wrap at this point
        private bool adjustBias()
        {
            bool done = false;
            double[] convertedArray = new double[m_result.Data.Length];
            uint valueInOutputRegs = 0;
            double[] data = (double[])m_result.Data.Buffer;
            int offset = m_result.Data.Offset;
            for (int i = 0; i < m_result.Data.Length; i++)
            {
                valueInOutputRegs = (uint)(int)data[offset + i];
                convertedArray[i] = convertToRadians(valueInOutputRegs);
            }

            uint decFine = m_toronadoDigitalIF.DecFine;
            uint InterpScale = m_toronadoDigitalIF.InterpScale;

            double temp = Math.Log((decFine + 1), 2);

            double offset2 = 0;
            double average = convertedArray[0];
            int index = 0;
            for (index = 0; index < convertedArray.Length; index++)
            {
                offset2 += convertedArray[index];
            }
            // After the loop, index equals Length, so this is the mean. An empty trace would make
            // it NaN, and the convertedArray[0] read above would throw first.
            offset2 /= index;
            // The mean is scaled by 1000/(2π) and compared with -π/2 within ±π/10. On a miss, the
            // signed difference becomes the next phase correction.
            offset2 *= 1000;
            offset2 /= (2.0 * Math.PI);

            double value = -Math.PI / 2.0;          // radians between carrier and linear phase
            double closenessvalue = Math.PI / 10.0;        // closeness of desired answer

            if ((offset2 >= (value - closenessvalue)) && (offset2 <= (value + closenessvalue)))
            {
                done = true;
            }
            else if (value > offset2)
            {
                m_phaseOffsetInRadians = offset2 - value;
            }
            else
            {
                m_phaseOffsetInRadians = (-1.0) * (value - offset2);
            }
            return done;
        }

        #endregion
        #endregion
    }
}
