using System;
using Agilent.Physics;
using Agilent.Physics.HardwareManagerWrapper;
using Agilent.SA.SigAcq;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.DSPSignal;
using Agilent.PhysicsServices;

namespace HADS.SigAcq
{
    /// <summary>
    /// The ToronadoWideBandIQCreator implements ISAIQGenerator. It is responsible for executing the measurement's acquire period.
    /// It uses an ADC generator to acquire raw data from the hardware. It performs a first pass of conversion on the time data to IQ,
    /// and then uses a DDC corrector to conclude the IQ conversion.
    /// </summary>
    public class ToronadoWideBandIQCreator : SacqIQGenerator
    {
		#region constants
        /// <summary>
        /// Starting capacity for the cached ADC and I/Q buffers; they are enlarged in
        /// EarlyConfigure when a request needs more.
        /// </summary>
        private const int sm_DefaultBufferSize = 8004096;

        // Hardware constants
        private const double sm_WideBandIFBWThresholdInHz = 8.0e6;
        /// <summary>
        /// IF bandwidths up to 10 MHz use the medium-band delays and decimation rate 3; anything
        /// wider uses rate 1.
        /// </summary>
        private const double sm_MediumBandIFBWThresholdInHz = 10.0e6;
        private const double sm_WideBandIFBWInHz = 25.0e6;
        private const double sm_WidebandTriggerDelay = 1.4e-6;
		#endregion

		#region member variables
		protected SacqIQResult m_IQResult;
		protected SacqIQConfig m_IQConfig;
		private SacqADCConfig m_AdcConfig;
		private SacqADCResult m_FreshResult;
		protected SacqADCResult m_AdcResult;
		private SacqAdcGenerator m_adcGenerator;
		private IFFreqRespCompensator m_flatnessCompensator;
		private SystemDelayCompensator m_SystemDelayCompensator;
		private ToronadoTrigger m_ToronadoTrigger;
		private HWCapabilitiesContainer m_HWCapabilitiesContainer;
		private ToronadoDmaDriver m_ToronadoDmaDriver;
		private ToronadoMemoryController m_ToronadoMemoryController;
        private double m_DifMediumBandwidthDelay;
        private double m_DifMediumBandwidthVideoTriggerDelayAnalog;
        private double m_DifMediumBandwidthVideoTriggerDelayDigital;
        private double m_DifWideBandwidthDelay;
        private double m_DifWideBandwidthVideoTriggerDelayAnalog;
        private double m_DifWideBandwidthVideoTriggerDelayDigital;
        private double m_ShiftFrequencyInHz;
        private double m_adcAcqSamplePeriod;
		private double m_AmpErrorsIfbwGain;
        private ADCSignal m_CachedAdcSignal;
        private IQSignal m_CachedIqSignal;
		#endregion

		public ToronadoWideBandIQCreator() : base()
		{
			m_AdcConfig = null;
			m_IQConfig = null;
			m_FreshResult = null;
			m_AdcResult = null;
			m_IQResult = null;
            // Default digital shift applied in AutoRetrieval; a value of 0 makes retrieval copy
            // the signal instead of mixing it.
            m_ShiftFrequencyInHz = 22.5e6;
            m_adcAcqSamplePeriod = 1.0 / ToronadoDigitalIf.UndecimatedSampleClockRate;
            m_CachedAdcSignal = null;
            m_CachedIqSignal = null;

			m_AdcConfig = new SacqADCConfig ();
			m_FreshResult = new SacqADCResult ();
			m_AdcResult = new SacqADCResult ();
		}

		#region Virtual Properties
		/// <summary>
        /// Gets or sets the shift frequency to be applied in the time domain. If the acquired data has not been retuned in HW,
        /// the data will need to be shifted in frequency before the FFT.
		/// Get/Set the amount of shift frequency to be performed in the data.
		/// </summary>
		public virtual double ShiftFrequencyInHz
		{
            get { return m_ShiftFrequencyInHz; }
            set { m_ShiftFrequencyInHz = value; }
		}

		/// <summary>
		/// Gets or sets the IfBw gain, which is the difference between the dig IF BW and analog IF BW at the center frequency.
		/// Use the ErrorsIfbwCorrector to compute the whole vector value, so that it is consistent with the corrections elsewhere.
		/// </summary>
		public virtual double AmpErrorsIfbwGain
		{
			get { return m_AmpErrorsIfbwGain; }
			set { m_AmpErrorsIfbwGain = value; }
		}

		/// <summary>
		/// Gets the actual value of trigger delay in seconds.
		/// </summary>
		public virtual double ActualTriggerDelayInSecs
		{
			get
			{
				double triggerDelay = 0.0;
				if (m_AdcConfig != null)
				{
					triggerDelay = m_AdcConfig.TriggerDelaySec;
				}
				return triggerDelay;
			}
		}
		#endregion

		#region Static Properties
        /// <summary>
        /// This is the digital IF threshold BW in Hz which turns on a deimation factor of 1.
        /// </summary>
        public static double ToronadoIFBWThresholdInHz
        {
            get { return sm_WideBandIFBWThresholdInHz; }
        }

        /// <summary>
        /// This is the digital IF threshold BW in Hz which turns on a deimation factor of 3.
        /// </summary>
        public static double MediumBandIFBWThresholdInHz
        {
            get { return sm_MediumBandIFBWThresholdInHz; }
        }
		#endregion
#region ILogicalFix

		/// <summary>
        /// Binds children logical hardware.
		/// Acquires and stores references to the generators and correctors needed to perform the IQ acquisition.
        /// Registers event handlers for alignment constant changes.
		/// </summary>
		/// <param name="hwMgr">Hardware manager</param>
		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind (hwMgr);
			m_adcGenerator = hwMgr.GetHardware("SacqAdcGenerator") as SacqAdcGenerator;
			m_flatnessCompensator = hwMgr.GetHardware("IFFreqRespCompensator") as IFFreqRespCompensator;
            m_SystemDelayCompensator = hwMgr.GetHardware("SystemDelayCompensator") as SystemDelayCompensator;
			m_ToronadoTrigger = hwMgr.GetHardware("ToronadoTrigger") as ToronadoTrigger;
			m_HWCapabilitiesContainer = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
			m_ToronadoDmaDriver = hwMgr.GetHardware("ToronadoDmaDriver") as ToronadoDmaDriver;
			m_ToronadoMemoryController = hwMgr.GetHardware("ToronadoMemoryController") as ToronadoMemoryController;
            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("DigitalIfPathDelays") as BasicCalFile;
            if (calFile != null)
            {
                // The delay fields are filled only through these handlers; if a cal file is
                // missing, its delays stay 0.
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(DigitalIfPathDelaysRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("DigitalIfPathVideoTriggerDelaysAnalog") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(DigitalIfPathVideoTriggerDelaysAnalogRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("DigitalIfPathVideoTriggerDelaysDigital") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(DigitalIfPathVideoTriggerDelaysDigitalRowChanged);
            }
		}

		/// <summary>
		/// Initializes this object and configure capabilities needed for this mode.
		/// </summary>
		public override void Init()
		{
			PathModelOptions options = PathModelOptions.Instance;
			if (options != null)
			{
				// Capabilities are registered only when one of these options is present; otherwise
				// this creator publishes none.
				if (options.IsOption("B25") || options.IsOption("S40"))
				{
					DifCapabilitiesContainer diom = m_HWCapabilitiesContainer.GetNewDifCapabilityContainer();
					string[] acqRequests = new string[] { "IQPairs" };
					string[] filterShape = new string[] { "Flattop" };
					diom.Name = "ToronadoWidebandIQ";
					diom.MaxIFBw = sm_WideBandIFBWInHz;
					diom.MaxIQPoints = ToronadoDigitalIf.MaxSamples;
					diom.MaxCaptureSamples = m_ToronadoMemoryController.MaxCaptureSamples;
					diom.MaxSampleRate = ToronadoDigitalIf.MaxWidebandSampleRate;
					// Min and max are equal because the wideband path runs at one fixed sample
					// rate.
					diom.MinSampleRate = diom.MaxSampleRate;
					diom.IFType = "NarrowBandIF";
					diom.IFWideMax = true;
					diom.DigitalIQOutputBus = "LVDS";
					diom.SupportedAcquisitionRequests = acqRequests;
					diom.SupportedFilterShapes = filterShape;
					diom.FastCaptureSize = 0;

					// The same capability is registered a second time under the DIF25MHz IF type,
					// so lookups by either type find it.
					diom = m_HWCapabilitiesContainer.GetNewDifCapabilityContainer();
					diom.Name = "ToronadoWidebandIQ";
					diom.MaxIFBw = sm_WideBandIFBWInHz;
					diom.MaxIQPoints = ToronadoDigitalIf.MaxSamples;
					diom.MaxCaptureSamples = m_ToronadoMemoryController.MaxCaptureSamples;
					diom.MaxSampleRate = ToronadoDigitalIf.MaxWidebandSampleRate;
					diom.MinSampleRate = diom.MaxSampleRate;
					diom.IFType = "DIF25MHz";
					diom.IFWideMax = true;
					diom.DigitalIQOutputBus = "LVDS";
					diom.SupportedAcquisitionRequests = acqRequests;
					diom.SupportedFilterShapes = filterShape;
					diom.FastCaptureSize = 0;
				}
			}
		}

		/// <summary>
		/// Query method to determine if the configuration is supported by this logical hardware.
		/// </summary>
		/// <param name="config">The acquisition configuration to be supported.</param>
		/// <returns>True if acquisition config supported by this logical hardware, false if not supported.</returns>
		public override bool SupportedAcquisition(SacqBaseConfig config)
		{
			// Always false, so this creator is never picked by a configuration query.
			return false;
		}
#endregion

#region IChainOfCommandIQ

		/// <summary>
		/// Early configuration code, executed by the data acquisition control system.
		/// This routine performs the functions in the early configuration
		/// state common to IQ generators.  It verifies the configuration object,
		/// gets the configuration parameters and saves away local copies of
		/// them, acquires the ADC result buffer and sets up the configuration
		/// for calling the acquisition execution function. The caller is
		/// responsible for setting up the static cal data in the result structure
		/// before calling this function.
		/// </summary>
		/// <param name="iqConfig">The IQ acquisition configuration</param>
		/// <param name="iqResult">The IQ acquisition result</param>
		/// <returns>true for success, false for failure</returns>
		/// <exception cref="SCPI_InvalidParameterRange">
		/// if a parameter (like span) is outside of the hardware measurement range
		/// </exception>
		/// <exception cref="SCPI_AgilentHardwareInitFailed">
		/// if the hardware setup didn't complete correctly
		/// </exception>
		public override bool EarlyConfigure(SacqBaseConfig iqConfig, SacqBaseResult iqResult)
		{
			bool returnVal = true;

			try
			{
				// The as operator never throws InvalidCastException; on a type mismatch these
				// fields become null instead.
				m_IQConfig = iqConfig as SacqIQConfig;
				m_IQResult = iqResult as SacqIQResult;
			}
			catch (InvalidCastException)
			{
			    returnVal = false;
			}

			// Copy first, then override the fields this path always controls.
			m_AdcConfig.copyFrom(iqConfig);
            m_AdcConfig.UseRamp = false;
			m_AdcConfig.ADCFormat = SacqADCConfig.ADCFormatType.ADCVolts;
			m_AdcConfig.DecimationRatio = PreviewDecRate(iqConfig.IfBw, iqConfig.IfWideMax);
			// Acquires enough extra raw points to cover the video decimation; the configured
			// decimation is multiplied by 2 on the wideband path.
			m_AdcConfig.AcquisitionPoints *= m_IQConfig.VideoDecimation * PreviewVideoDecRate(m_IQConfig.IfBw, m_IQConfig.IfWideMax);
			if (m_flatnessCompensator.CompensationState || m_flatnessCompensator.FilterSignal)
			{
				// The flatness filter uses additional pairs beyond the requested span, so they are
				// added to the acquisition.
				m_AdcConfig.AcquisitionPoints += IFFreqRespCompensator.CalculateExtraPairsRequired(PreviewIfBandwidth(m_IQConfig.IfBw, m_IQConfig.IFType));
			}
			m_AdcResult.copyFrom (m_FreshResult, SacqCopyType.ShallowNoSignal);

            // The cached signals are reused across acquisitions and only ever grow, which avoids
            // reallocating about 8M samples on each run.
            if (m_CachedAdcSignal == null)
            {
                m_CachedAdcSignal = new ADCSignal(sm_DefaultBufferSize);
            }
            if (m_CachedAdcSignal.Data.Length < m_AdcConfig.AcquisitionPoints)
            {
                m_CachedAdcSignal.Resize(m_AdcConfig.AcquisitionPoints);
            }
            if (m_CachedIqSignal == null)
            {
                m_CachedIqSignal = new IQSignal(sm_DefaultBufferSize);
            }
            // I/Q needs two doubles per point, so the check compares against twice the point
            // count.
            if (m_CachedIqSignal.Data.Length < 2 * m_AdcConfig.AcquisitionPoints)
            {
                m_CachedIqSignal.Resize(m_AdcConfig.AcquisitionPoints);
            }
			m_AdcResult.Signal = m_CachedAdcSignal;

			m_AdcResult.Signal.NumberOfPoints = m_AdcConfig.AcquisitionPoints;
		    m_CachedIqSignal.NumberOfPoints = m_AdcConfig.AcquisitionPoints;

			m_IQResult.DecimationRatio = PreviewIQDecRate(m_IQConfig.IfBw, m_IQConfig.IfWideMax, PreviewVideoDecRate(m_IQConfig.IfBw, m_IQConfig.IfWideMax));
			m_AdcResult.DecimationRatio = m_AdcConfig.DecimationRatio;

			// On a failed cast the ADC generator is never configured.
			if (returnVal)
			{
				return m_adcGenerator.EarlyConfigure(m_AdcConfig, m_AdcResult);
			}
			else
			{
				return returnVal;
			}
		}

		/// <summary>
		/// Late configuration code, executed by the data acquisition control system.
		/// This routine performs the functions in the late configuration state.
		/// First it refines acquisition parameters (such as span based IF BW) to
		/// match hardware capabilities.  Then it calls the late configuration method of
		/// the ADC generator to set up the acquisition hardware for sweep then calls
		/// the frequency response detection routine to get the actual value of
		/// trigger delay which was set by the ADC generator and then calls the
		/// frequency response detection routine.
		/// </summary>
		/// <param name="abortHandler">Object for confirming measurement has not been aborted early by the user</param>
		/// <returns>true for success, false for failure</returns>
		/// <exception cref="SCPI_DeviceExecutionError">
		/// if any hardware function fails
		/// </exception>
		public override bool LateConfigure(AbortHandler abortHandler)
		{
			// Guard against a zero decimation ratio
			if (m_AdcConfig.DecimationRatio == 0)
			{
				// DecimationRatio is used as a divisor just below; replacing 0 with 1 avoids an
				// infinite sample rate.
				m_AdcConfig.DecimationRatio = 1;
			}
			// Calculate extra trigger delay required for this measurement
			double apca = ToronadoDigitalIf.UndecimatedSampleClockRate / m_AdcConfig.DecimationRatio;
			double triggerDelay = this.CalculateExtraTriggerDelay(m_IQConfig, apca);
            // With the aux delay enabled, the computed correction is added to the requested delay;
            // otherwise any positive delay is replaced by the master/slave post-trigger delay.
            if (m_IQConfig.TriggerConfig.EnableAuxTriggerDelay)
            {
                m_AdcConfig.TriggerDelaySec += triggerDelay;
            }
            else if( m_AdcConfig.TriggerDelaySec > 0.0)
            {
                m_AdcConfig.TriggerDelaySec = m_ToronadoTrigger.GetMasterSlavePostTriggerDelay(m_IQConfig.TriggerConfig.TriggerType);
            }

			m_IQResult.AuxTriggerDelayInSecs = triggerDelay - m_ToronadoTrigger.GetMasterSlaveTriggerDelayWide(m_IQConfig.TriggerConfig.TriggerType);
			// Stored so AutoRetrieval can confirm the hardware ran at the expected rate before
			// using the data.
			m_adcAcqSamplePeriod = 1.0 / apca;

			// Reset on every configure, so the mixer and scaling in AutoRetrieval see a 0 dB IF-BW
			// term unless it is set afterwards.
			m_AmpErrorsIfbwGain = 0.0;
			
			m_IQResult.ActualIFBW = PreviewIfBandwidth(m_IQConfig.IfBw, m_IQConfig.IFType);
			m_IQResult.ActualIFType = IFTypes.NarrowMax;
			m_IQResult.ActualVideoDecimation = m_IQConfig.VideoDecimation * PreviewVideoDecRate(m_IQConfig.IfBw, m_IQConfig.IfWideMax);

			bool returnVal = m_adcGenerator.LateConfigure(abortHandler);
			// Read after the ADC late configure, because that call is what produces SweepLength.
			m_IQResult.SweepLength = m_AdcResult.SweepLength;

	        return returnVal;
		}

		/// <summary>
		/// Retrieval code, executed by the data acquisition control system.
		/// Performs adc generator auto retrieval, and then converts that data
		/// from ADC units to I/Q units.
		/// </summary>
		/// <param name="abortHandler">Object for confirming measurement has not been aborted early by the user</param>
		/// <returns>true for success, false for failure</returns>
		/// <exception cref="SCPI_DeviceExecutionError">
		/// if any hardware or measurement function fails
		/// </exception>
		public override bool AutoRetrieval(AbortHandler abortHandler)
		{
			bool returnVal = m_adcGenerator.AutoRetrieval(abortHandler);
			m_IQResult.ADCOverRange = m_AdcResult.ADCOverRange;
			m_IQResult.TriggerInterpTimeInSecs = m_AdcResult.TriggerInterpTimeInSecs;
			m_IQResult.TriggerDelayRemainderInSecs = m_AdcResult.TriggerDelayRemainderInSecs;
			
			// An exact floating-point comparison: if the actual period differs at all, conversion
			// is skipped and false is returned.
			if (returnVal && m_AdcResult != null && m_AdcResult.Signal.Data != null && m_adcAcqSamplePeriod == m_AdcResult.ActualSamplePeriod)
			{
				// Number of doubles in the interleaved I/Q buffer, which is two per ADC sample.
				int points = m_AdcResult.AcquiredPoints * 2;
                
				// Removes the IF-BW gain from the data; for example, a 1 dB gain gives a factor of
				// about 0.891.
				double twiddle = Math.Pow(10, -m_AmpErrorsIfbwGain / 20.0);
                
				if (m_ShiftFrequencyInHz != 0)
				{
					int[] adcRaw = (int[]) m_AdcResult.Signal.Data.Buffer;
					int adcOffset = m_AdcResult.Signal.Data.Offset;
					double[] iqData = (double[]) m_CachedIqSignal.Data.Buffer;
					int iqOffset = m_CachedIqSignal.Data.Offset;
                    double scale = m_AdcResult.Signal.ScaleValue;

					const double twopi = 2 * Math.PI;

					for (int k=0, j=0;k<points;k+=2, j++)
					{
						// Real samples are mixed with a complex exponential at the shift frequency
						// to produce I/Q; the phase is the sample index times 2π f T.
						double oldReal = adcRaw[adcOffset + j] * scale;
						double newReal = oldReal * twiddle;
						double ampCos = Math.Cos(twopi * m_ShiftFrequencyInHz * m_adcAcqSamplePeriod * (k/2));
						double ampSin = Math.Sin(twopi * m_ShiftFrequencyInHz * m_adcAcqSamplePeriod * (k/2));

						iqData[iqOffset + k] = newReal * ampCos;
						iqData[iqOffset + k + 1] = newReal * ampSin;
					}
				}
				else
				{
                    m_CachedIqSignal.CopyFrom(m_AdcResult.Signal);
				}

				// If full flatness compensation declines, the lowpass filter is still applied so
				// out-of-band images are removed.
				if ( !m_flatnessCompensator.Compensate(m_CachedIqSignal, points))
				{
					m_flatnessCompensator.LowpassFilterOnly(m_CachedIqSignal, points);
				}

				// Output is written only when enough samples were captured for the requested
				// points after decimation; otherwise AcquiredPoints is left unchanged.
				if (m_AdcResult.AcquiredPoints >= m_IQConfig.AcquisitionPoints * m_IQResult.ActualVideoDecimation)
				{
					double [] target = (double []) m_IQResult.Signal.Data.Buffer;
					int _target = m_IQResult.Signal.Data.Offset;
					double [] source = (double []) m_CachedIqSignal.Data.Buffer;
					int _source = m_CachedIqSignal.Data.Offset;
					int dec = m_IQResult.ActualVideoDecimation;
					if (m_IQConfig.SpectralInversion)
					{
						for (int I=0; I < m_IQConfig.AcquisitionPoints*2; I+=2)
						{
							int j=I*dec;
							target[_target + I] = source[_source + j];
							target[_target + I + 1] = source[_source + j + 1];
						}
					}
					else
					{
						// Q is negated when SpectralInversion is false, so the branch names are
						// opposite to what they do.
						for (int I=0; I < m_IQConfig.AcquisitionPoints*2; I+=2)
						{
							int j=I*dec;
							target[_target + I] = source[_source + j];
							target[_target + I + 1] = -source[_source + j + 1];
						}
					}
					
					m_IQResult.AcquiredPoints = m_IQConfig.AcquisitionPoints;
				}

				m_IQResult.ActualSamplePeriod = m_AdcResult.ActualSamplePeriod * m_IQResult.ActualVideoDecimation;
				m_IQResult.Signal.SamplePeriod = m_IQResult.ActualSamplePeriod;

				double combinedRfIfSigPathGain = m_AdcConfig.FeGain + m_AmpErrorsIfbwGain;
				double dataScale = m_adcGenerator.DeriveScaling(combinedRfIfSigPathGain);
				// The full-path gain, including front-end gain, goes into the cal datum, while the
				// ADC compensation below also removes the RF flatness at center.
				SetCalFileDatum(dataScale);

				double adcIfbwPathGain = m_AdcConfig.FeGain + m_AmpErrorsIfbwGain - m_IQConfig.RfFlatnessAtCenter;
				m_IQResult.ReceiverGainCompensation = m_adcGenerator.DeriveADCScaling(adcIfbwPathGain);
			}
			else
			{
				returnVal = false;
			}
			return returnVal;
		}

		/// <summary>
		/// This routine previews the settings that would be programmed into hardware for a given set
		/// of configuration settings.
		/// </summary>
		/// <param name="iqConfig">The acquisition configuration</param>
		/// <param name="iqResult">The acquisition result</param>
		/// <returns>true for success, false for failure</returns>
		public override bool PreviewSetupData(SacqBaseConfig iqConfig, SacqBaseResult iqResult)
		{
			SacqADCConfig tempAdcConfig = new SacqADCConfig();
			tempAdcConfig.copyFrom(iqConfig);
			tempAdcConfig.ADCFormat = SacqADCConfig.ADCFormatType.ADCVolts;
			SacqIQResult tempIQResult = new SacqIQResult();
			tempAdcConfig.DecimationRatio = PreviewDecRate(tempAdcConfig.IfBw, tempAdcConfig.IfWideMax);
			bool returnVal = m_adcGenerator.PreviewSetupData(tempAdcConfig, tempIQResult);
			// Worked on a throwaway config and result, so a preview never touches the live
			// acquisition state.
			tempIQResult.ActualIFBW = PreviewIfBandwidth(tempAdcConfig.IfBw, iqConfig.IFType);
			tempIQResult.ActualIFType = iqConfig.IFType;
            tempIQResult.ActualVideoDecimation = PreviewVideoDecRate(tempAdcConfig.IfBw, tempAdcConfig.IfWideMax);
            tempIQResult.ActualVideoDecimation *= iqConfig.VideoDecimation;
            tempIQResult.ActualSamplePeriod *= tempIQResult.ActualVideoDecimation;
            tempIQResult.DecimationRatio *= tempIQResult.ActualVideoDecimation;
			SacqBaseResult iqGenResult = iqResult;
			iqGenResult.copyFrom(tempIQResult, SacqCopyType.ShallowNoSignal);
			
			return returnVal;
		}
#endregion

        public double PreviewIfBandwidth(double requestBw, IFTypes ifType)
        {
            // Requests at or below 8 MHz also report 10 MHz, because the fallback equals the
            // medium-band value.
            double returnVal = sm_MediumBandIFBWThresholdInHz;

            DifCapabilitiesContainer diom = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(ifType));

            double wideBWThreshold = sm_WideBandIFBWThresholdInHz;

            if (requestBw > wideBWThreshold &&
                requestBw <= sm_MediumBandIFBWThresholdInHz)
            {
                returnVal = sm_MediumBandIFBWThresholdInHz;
            }
            else if (requestBw > sm_MediumBandIFBWThresholdInHz)
            {
                // Above 10 MHz the maximum for the IF type is used; this needs a registered
                // capability, otherwise diom is null.
                returnVal = diom.MaxIFBw;
            }
            return returnVal;
        }

        public virtual bool GoIntoWideBandMode(double IFBW, bool ifWideMax)
        {
            const double wideBWThreshold = sm_WideBandIFBWThresholdInHz;
            
            return ifWideMax || IFBW > wideBWThreshold;
        }


		/// <summary>
		/// Given an IF bandwidth and the option to use IfWideMax, 
		/// preview the configuration and return the correct decimation rate.
		/// </summary>
		/// <param name="ifbw">The IF bandwidth desired.</param>
		/// <param name="ifWideMax">True to turn on IfWideMax.</param>
		/// <returns>The decimation rate to be programmed into hardware.</returns>
		private int PreviewDecRate(double ifbw, bool ifWideMax)
		{
            // Must stay consistent with the rate-1 test in DeriveScaling and with the thresholds
            // in PreviewVideoDecRate.
            return ifWideMax || ifbw > sm_MediumBandIFBWThresholdInHz ? 1 : 3;
		}

		/// <summary>
        /// Given an IF bandwidth, the option to use IfWideMax and the video decimation,
        /// preview the configuration and return the correct decimation rate.
		/// </summary>
		/// <param name="ifbw">The IF bandwidth desired.</param>
        /// <param name="ifWideMax">True to turn on IfWideMax.</param>
        /// <param name="vDec">The video decimation ratio.</param>
		/// <returns>The decimation rate to be programmed into hardware.</returns>
		private int PreviewIQDecRate(double ifbw, bool ifWideMax, int vDec)
		{
		    return PreviewDecRate(ifbw, ifWideMax) * vDec;
		}

		/// <summary>
		/// Given an IF bandwidth and the option to use IfWideMax, 
        /// preview the configuration and return the correct VideoWideRatio.
		/// </summary>
		/// <param name="ifbw">The IF bandwidth desired.</param>
		/// <param name="ifWideMax">True to turn on IfWideMax.</param>
		/// <returns>The VideoWideRatio value to be programmed into hardware.</returns>
		private int PreviewVideoDecRate(double ifbw, bool ifWideMax)
		{
			const double wideBWThreshold = sm_MediumBandIFBWThresholdInHz;

            // The wideband path doubles video decimation, giving an ADC rate of 1 with video ratio
            // 2.
            return ifWideMax || ifbw > wideBWThreshold ? 2 : 1;
		}

        /// <summary>
        /// Calculate the extra trigger delay required for this measurement.
        /// The extra delay is needed to take into account the group delay of 
        /// the low-pass filter and the 10.02 MHz sample clock.
        /// </summary>
        /// <param name="iqConfig">the IQ acquisition config</param>
        /// <param name="adcSampleRate">the ADC sample rate</param>
        /// <returns>extra trigger delay needed</returns>
        private double CalculateExtraTriggerDelay(SacqBaseConfig iqConfig, double adcSampleRate)
        {
            double extraTriggerDelay = 0.0;
			TriggerSource masterTriggerSource = iqConfig.TriggerConfig.TriggerType;

			// Frame and periodic triggers are resolved to their sync source, so the path delay of
			// the real trigger is applied.
			if (masterTriggerSource == TriggerSource.Frame || masterTriggerSource == TriggerSource.Periodic)
			{
				switch (iqConfig.TriggerConfig.FrameSyncMode)
				{
					case PeriodTrigSyncSource.Frame_Mask:
						masterTriggerSource = TriggerSource.Mask;
						break;
					case PeriodTrigSyncSource.Frame_LineTrigger:
						masterTriggerSource = TriggerSource.LineTrigger;
						break;
					case PeriodTrigSyncSource.Frame_GPIO:
						masterTriggerSource = TriggerSource.Ext1;
						break;
					case PeriodTrigSyncSource.Frame_Video:
						masterTriggerSource = TriggerSource.Video;
						break;
				}
			}

            // Moves the trigger earlier by the flatness filter's delay, given in samples and
            // converted to seconds at the current rate.
            extraTriggerDelay -= m_flatnessCompensator.IfFlatnessDelayCount / adcSampleRate;

            // Apply system path delay when required
			if (ToronadoTrigger.SystemPathDelayCompRequired(masterTriggerSource))
			{
				extraTriggerDelay += m_SystemDelayCompensator.GetSystemDelay(masterTriggerSource);
			}

            // Choose the correct path delay for the given hardware state
            if (iqConfig.IfBw <= sm_MediumBandIFBWThresholdInHz)
            {
                if (masterTriggerSource == TriggerSource.Video)
                {
                    extraTriggerDelay += m_DifMediumBandwidthVideoTriggerDelayAnalog;
                    // Digital video-trigger delays are given in samples, so they depend on the
                    // rate; analog delays are given in seconds.
                    extraTriggerDelay += m_DifMediumBandwidthVideoTriggerDelayDigital / adcSampleRate;
                }
                else
                {
                    extraTriggerDelay += m_DifMediumBandwidthDelay;
                }
            }
            else
            {
                if (masterTriggerSource == TriggerSource.Video)
                {
                    extraTriggerDelay += m_DifWideBandwidthVideoTriggerDelayAnalog;
                    extraTriggerDelay += m_DifWideBandwidthVideoTriggerDelayDigital / adcSampleRate;
                }
                else
                {
                    extraTriggerDelay += m_DifWideBandwidthDelay;
                }
            }

            return extraTriggerDelay;
        }

        private void DigitalIfPathDelaysRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            // Row 0 and below are ignored; only rows 2 (medium band) and 4 (wide band) are used.
            if (index <= 0)
                return;
            double value = e.Value;

            switch (index) 
            {
                case 2:
                    m_DifMediumBandwidthDelay = value;
                    break;
                case 4:
                    m_DifWideBandwidthDelay = value;
                    break;
                default:
                    break;
            }
        }

        private void DigitalIfPathVideoTriggerDelaysAnalogRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
                return;
            double value = e.Value;

            switch (index)
            {
                case 2:
                    m_DifMediumBandwidthVideoTriggerDelayAnalog = value;
                    break;
                case 4:
                    m_DifWideBandwidthVideoTriggerDelayAnalog = value;
                    break;
                default:
                    break;
            }
        }

        private void DigitalIfPathVideoTriggerDelaysDigitalRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
                return;
            double value = e.Value;

            switch (index)
            {
                case 2:
                    m_DifMediumBandwidthVideoTriggerDelayDigital = value;
                    break;
                case 4:
                    m_DifWideBandwidthVideoTriggerDelayDigital = value;
                    break;
                default:
                    break;
            }
        }
	}
}
