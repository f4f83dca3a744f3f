using System;
using System.Diagnostics;
using System.Threading;

using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.NativeWrapper;
using Agilent.SAPhysics.FrequencyMaskTrigger;

namespace HADS.SigAcq
{
    /// <summary>
    /// Implementation of the Trigger Physics Model for custom Feldspar hardware.
    /// The Feldspar Receiver Trigger Interface uses the Feldspar Receiver to deliver configurable triggers
    /// to the channels.  For RF, SD and IF codes, the channel trigger can be replicated by setting up a trigger
    /// on the same channel.  Or, alternatively the trigger can be set to use the PXI Back Plane triggers so
    /// that the channels can be synchronized.
    /// </summary>
    public class FeldsparReceiverTrigger : LogicalMeasHW
    {
        /// <summary>
        /// When using the Frequency Mask Trigger, the minimum amount of time covered by all of the FFTs that are used
        /// for detecting a trigger must be this amount of time.
        /// UPDATE: The new Backus FPGA firmware does not require any extra FFTs to form 15 us of data, since most FFTs
        /// are complete IQ data.  The firmware requires a minimum of 201 samples across the FFTs, but a single FFT would
        /// be sufficient.
        /// The new backus firmware removes FFTs that are twice that of the validity length, since it now uses overlapping
        /// FFTs.  By using a number of FFTs that is larger than 2 will cause us to wait much longer than necessary before
        /// we can obtain that amount of data.  Therefore we never need to use anything above 1 FFT.
        /// </summary>
        private const double sm_MinimumTimeDurationForFMT = 15e-6;

        /// <summary>
        /// This public member variable (passed in from HADS hardware interface) allows the RF measurement hardware
        /// (physics model) to locate the Receiver API object.
        /// The name used is the alias instance name.
        /// </summary>
        public string RxApiWrapper;

        /// <summary>
        /// Receiver Api object (obtained via HADS).
        /// This object is used to drive the Feldspar Receiver Logic hardware.
        /// </summary>
        protected ReceiverApiWrapper m_ReceiverApi;

        private ReceiverEvents m_AlternateRunEvent;
        private double m_TriggerHysteresisMagnitude;
        private double m_TriggerHysteresisAdc;
        private double[] m_TriggerDelayRemainderInSecs;

        private int m_FMTAmplitudeBins;
        private int m_FMTFrequencyBins;
        private int[] m_FMTUpperMaskAmplitudeValues;
        private int[] m_FMTLowerMaskAmplitudeValues;

        /// <summary>
        /// Default constructor for the FeldsparReceiverTrigger.
        /// Set the default hysteresis value that applies to the external triggers.
        /// </summary>
        public FeldsparReceiverTrigger()
        {
            //The hardware defaults are given as floating point values in the range of 0-1.
            m_TriggerHysteresisAdc = 0.020625;                   //Hardware default for analog input sources.
            m_TriggerHysteresisMagnitude = 0.000625;             //Hardware default for magnitude source.

            //By default we don't assume an alternate run event to check
            m_AlternateRunEvent = ReceiverEvents.None;

            //Setup the history of the FMT parameters.
            m_FMTAmplitudeBins = 225;
            m_FMTFrequencyBins = 821;

            //Initialize the FMT variables everywhere
            m_FMTUpperMaskAmplitudeValues = new int[m_FMTFrequencyBins];
            m_FMTLowerMaskAmplitudeValues = new int[m_FMTFrequencyBins];
        }

        /// <summary>
        /// The public interface to the Receiver API object.
        /// </summary>
        public ReceiverApiWrapper ReceiverApi
        {
            get { return m_ReceiverApi; }
        }

        /// <summary>
        /// Return the minimum delay value for the hardware in seconds.
        /// 0x8000_0001 samples * 1 s/ (samples/s) = 0x8000_0001 seconds.
        /// </summary>
        public double DelayMinSecs
        {
            // Negated int.MaxValue keeps the range symmetric: the delay register holds signed
            // samples at the ADC rate.
            get { return -int.MaxValue / m_ReceiverApi.AdcSampleRate; }
        }

        /// <summary>
        /// Return the maximum delay value for the hardware in seconds.
        /// 0x7fff_ffff samples * 1 s/ (samples/s) = 0x7fff_ffff seconds.
        /// </summary>
        public double DelayMaxSecs
        {
            get { return int.MaxValue / m_ReceiverApi.AdcSampleRate; }
        }

        /// <summary>
        /// Minimum ADC Trigger level in volts.
        /// </summary>
        public double ADCLevelMinVolts
        {
            get { return -1.0; }
        }

        /// <summary>
        /// Maximum ADC Trigger level in volts.
        /// </summary>
        public double ADCLevelMaxVolts
        {
            get { return 1.0; }
        }

        /// <summary>
        /// Minimum Magnitude Trigger level in volts.
        /// </summary>
        public double MagLevelMinVolts
        {
            get { return 0.0; }
        }

        /// <summary>
        /// Maximum Magnitude Trigger level in volts.
        /// </summary>
        public double MagLevelMaxVolts
        {
            get { return 1.0; }
        }

        /// <summary>
        /// Minimum Trigger Min Period (TMP) value.
        /// </summary>
        public double PeriodMinSamples
        {
            get { return 0.0; }
        }

        /// <summary>
        /// Maximum Trigger Min Period (TMP) value.
        /// </summary>
        public double PeriodMaxSamples
        {
            get { return int.MaxValue; }
        }

        /// <summary>
        /// Return the minimum trigger holdoff time.
        /// 0x0000_0000 samples * 1 s/ (samples/s) = 0 seconds.
        /// </summary>
        public double HoldoffMinSecs
        {
            get { return 0.0; }
        }

        /// <summary>
        /// Return the maximum trigger holdoff time.
        /// 0xffff_ffff samples * 1 s/ (samples/s) = 0xffff_ffff seconds.
        /// </summary>
        public double HoldoffMaxSecs
        {
            // Holdoff and glitch mask registers are unsigned, hence the full uint range in
            // samples.
            get { return uint.MaxValue / m_ReceiverApi.AdcSampleRate; }
        }

        /// <summary>
        /// Minimum glitch mask
        /// </summary>
        public int GlitchMaskMinSamples
        {
            get { return 0; }
        }

        /// <summary>
        /// Maximum glitch mask
        /// </summary>
        public int GlitchMaskMaxSamples
        {
            get { return int.MaxValue; }
        }

        /// <summary>
        /// Minimum glitch mask
        /// </summary>
        public double GlitchMaskMinSecs
        {
            get { return 0.0; }
        }

        /// <summary>
        /// Maximum glitch mask
        /// </summary>
        public double GlitchMaskMaxSecs
        {
            get { return uint.MaxValue / m_ReceiverApi.AdcSampleRate; }
        }

        /// <summary>
        /// Public Property that allows a measurement to specify an alternate run event 
        /// to check for when verifying the trigger result.
        /// </summary>
        public ReceiverEvents AlternateRunEvent
        {
            get { return m_AlternateRunEvent; }
            set { m_AlternateRunEvent = value; }
        }

        /// <summary>
        /// Binds all of the leaf nodes.
        /// </summary>
        /// <param name="hwMgr">Handle to the lower level hardware manager.</param>
        public override void Bind(HardwareManager hwMgr)
        {
            ReBind(hwMgr);
        }

        /// <summary>
        /// Rebind to the hardware.
        /// </summary>
        /// <param name="hardwareManager">Handle to the lower level hardware manager.</param>
        /// <returns>
        /// True if rebind occurred, false if no rebind was necesssary.
        /// </returns>
        public override bool ReBind(HardwareManager hardwareManager)
        {
            m_ReceiverApi = hardwareManager.GetHardware(RxApiWrapper) as ReceiverApiWrapper;

            return false;
        }

        /// <summary>
        /// Setup the internal triggering for the given channel.
        /// One important rule in this class:
        /// If TriggerArmRequired is false, then user must call TriggerArm.
        /// If TriggerArmRequired is true, then the trigger arm happens automatically even if arm is called.
        /// </summary>
        /// <param name="trigConfig">The trigger configuration parameters.</param>
        /// <param name="chanIdx">Channel index used by the receiver hardware.  Needed to know which channel to configure.</param>
        /// <param name="abortHandler">The abort handler.</param>
        public virtual void SetupInternalTrigger(SacqTriggerConfig trigConfig, int chanIdx, AbortHandler abortHandler)
        {
            //Sanity check
            if (m_ReceiverApi == null || m_ReceiverApi.ReceiverApi == null)
            {
                PhysicsTrace.Trace(TraceEventType.Critical, "FeldsparReceiverTrigger: Missing Receiver API");
                return;
            }

            //More local variable setup
            IFCalibration ifcal = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;
            ReceiverChannel rxChan = m_ReceiverApi.ReceiverApi.Channels[chanIdx];

            //Sanity setup
            if (m_TriggerDelayRemainderInSecs == null)
            {
                // The per-channel remainder array is sized once from the channel count on first
                // setup; later calls reuse it.
                m_TriggerDelayRemainderInSecs = new double[m_ReceiverApi.ReceiverApi.Channels.Length];
            }

            //Setup the sync mode and wait for settling for all of the different possible trigger scenarios in this function.
            SetupSyncModeAndScope(trigConfig);

            //Adjust the delay calibration.  First put it back to zero.  This case does not require a delay adjust.
            ifcal.DelayAdjust = 0;

            //Adjust the hysteresis and setup the trigger.  The ADC internal triggers
            //have a different hysteresis value.  An optional hysteresis value
            //will always be used (never specified from the config structure).
            double hyst = m_TriggerHysteresisMagnitude;
            ReceiverChannel.TriggerSources src = ReceiverChannel.TriggerSources.None;

            //---TRIGGER--- Internal Free Run or First Trigger Attempt
            if (trigConfig.InternalFreeRun)
            {
                //Use the freerun trigger for this special channel
                rxChan.TriggerSource = ReceiverChannel.TriggerSources.free_run;

                //Determine whether trigger arming is required or not.  For the very first acquisition which is typical when
                //the free run trigger is used, we always arm the trigger.
                if (trigConfig.IsFirstAcquisition)
                {
                    rxChan.TriggerArmRequired = true;
                }
                else
                {
                    rxChan.TriggerArmRequired = false;
                }

                //Set the trigger modes
                rxChan.TriggerMode = GetTriggerMode(trigConfig);

                //Certain measurements need a free run trigger that is delayed from the "beginning" of time.
                //In this case the TH trigger type needs to have a holdoff that is always used.
                if(trigConfig.TriggerHoldoff > 0.0)
                {
                    //This measurement needs a delay in time for free run mode.  Most holdoffs are 0, but certain free run measurements
                    //such as Sweep Time Disp need a delay.  We will use TH as a trigger type to achieve this delay.
                    m_ReceiverApi.ReceiverApi.SyncScope = SyncScopes.LocalMultiChannel;
                    // Holdoff is converted to ADC samples: input rate times samples per clock,
                    // truncated to uint; a negative holdoff is excluded by the test above.
                    rxChan.TriggerHoldoff = (uint)(trigConfig.TriggerHoldoff * rxChan.InputSampleRate * m_ReceiverApi.AdcSamplesPerClock);
                }
                else
                {
                    //Turn off holdoff for FR triggers by default
                    m_ReceiverApi.ReceiverApi.SyncScope = GetSyncScope(trigConfig);
                    rxChan.TriggerHoldoff = 0;
                }

                SetupTriggerDelayAndGlitchMask(trigConfig, rxChan, chanIdx, true);
            }
            else //Not doing free run trigger
            {
                //---TRIGGER--- INT-A
                if (trigConfig.TriggerType == TriggerSource.InternalA)
                {
                    src = ReceiverChannel.TriggerSources.channel1_magnitude;
                    hyst = m_TriggerHysteresisAdc;
                }
                //---TRIGGER--- INT-B
                else if (trigConfig.TriggerType == TriggerSource.InternalB)
                {
                    src = ReceiverChannel.TriggerSources.channel2_magnitude;
                    hyst = m_TriggerHysteresisAdc;
                }
                //---TRIGGER--- IF1A_ALevel
                else if (trigConfig.TriggerType == TriggerSource.IFChan1AALevel)
                {
                    //This logic should only determine the case when chanIdx == 0.
                    if (chanIdx == 0)
                    {
                        src = ReceiverChannel.TriggerSources.channel1_magnitude;
                        hyst = m_TriggerHysteresisAdc;
                    }
                }
                //---TRIGGER--- IF1A_BLevel
                else if (trigConfig.TriggerType == TriggerSource.IFChan1ABLevel)
                {
                    //This logic should only determine the case when chanIdx == 1.
                    if (chanIdx == 1)
                    {
                        src = ReceiverChannel.TriggerSources.channel1_magnitude;
                        hyst = m_TriggerHysteresisAdc;
                    }
                }
                //---TRIGGER--- IF1A Level
                else if (trigConfig.TriggerType == TriggerSource.IFChan1ALevel)
                {
                    //This logic should only determine the case when chanIdx == 0.
                    if (chanIdx == 0)
                    {
                        src = ReceiverChannel.TriggerSources.SoftwareTrigger;
                    }
                }
                //---TRIGGER--- IF1B Level
                else if (trigConfig.TriggerType == TriggerSource.IFChan1BLevel)
                {
                    //This logic should only determine the case when chanIdx == 1.
                    if (chanIdx == 1)
                    {
                        src = ReceiverChannel.TriggerSources.SoftwareTrigger;
                    }
                }
                //---TRIGGER--- IF1A Pair
                else if (trigConfig.TriggerType == TriggerSource.IFChan1APair)
                {
                    //This logic should only determine the case when chanIdx == 0.
                    if (chanIdx == 0)
                    {
                        src = ReceiverChannel.TriggerSources.channel1_glitch;
                    }
                }
                //---TRIGGER--- IF1B Pair
                else if (trigConfig.TriggerType == TriggerSource.IFChan1BPair)
                {
                    //This logic should only determine the case when chanIdx == 1.
                    if (chanIdx == 1)
                    {
                        src = ReceiverChannel.TriggerSources.channel1_glitch;
                    }
                }
                //---TRIGGER--- IF1A Low
                else if (trigConfig.TriggerType == TriggerSource.IFChan1ALow)
                {
                    //This logic should only determine the case when chanIdx == 0.
                    if (chanIdx == 0)
                    {
                        src = ReceiverChannel.TriggerSources.channel2_glitch;
                    }
                }
                //---TRIGGER--- IF1B Low
                else if (trigConfig.TriggerType == TriggerSource.IFChan1BLow)
                {
                    //This logic should only determine the case when chanIdx == 1.
                    if (chanIdx == 1)
                    {
                        src = ReceiverChannel.TriggerSources.channel2_glitch;
                    }
                }
                //---TRIGGER--- EXTANALOG
                else if (trigConfig.TriggerType == TriggerSource.ExtAnalog)
                {
                    src = ReceiverChannel.TriggerSources.SoftwareTrigger;
                    // External analog and cross triggers always use All mode, overwriting the
                    // caller's config before GetTriggerMode reads it.
                    trigConfig.TriggerMode = TriggerModeEnum.All;
                }
                //---TRIGGER--- CROSSTRIG
                else if (trigConfig.TriggerType == TriggerSource.CrossTrigger)
                {
                    src = ReceiverChannel.TriggerSources.None;
                    trigConfig.TriggerMode = TriggerModeEnum.All;
                }
                //---TRIGGER--- INPUT_DATA
                else if (trigConfig.TriggerType == TriggerSource.InputData)
                {
                    src = ReceiverChannel.TriggerSources.None;
                }
                //---TRIGGER--- NONE
                else if (trigConfig.TriggerType == TriggerSource.None)
                {
                    src = ReceiverChannel.TriggerSources.free_run;
                }
                //---TRIGGER--- FMT - Frequency Mask Trigger
                else if (trigConfig.TriggerType == TriggerSource.FrequencyMaskTrigger)
                {
                    src = ReceiverChannel.TriggerSources.None;
                }
                else
                {
                    PhysicsTrace.Trace(TraceEventType.Critical,
                        "FeldsparReceiverTrigger::SetupInternalTrigger() - TriggerType is not one of the internal trigger types");
                }

                //Setup hardware according to the selected trigger value.
                rxChan.TriggerSource = src;

                //Need to setup the trigger mode so that we recognize any trigger or the first trigger,
                //and set trigger holdoff to 0 (off).
                //Setup Trigger Mode
                rxChan.TriggerMode = GetTriggerMode(trigConfig);

                if (trigConfig.TriggerHoldoff == 0)
                {
                    rxChan.TriggerHoldoff = 0;
                    m_ReceiverApi.ReceiverApi.SyncScope = GetSyncScope(trigConfig);
                }
                else
                {
                    m_ReceiverApi.ReceiverApi.SyncScope = SyncScopes.LocalMultiChannel;
                    rxChan.TriggerHoldoff = (uint)(trigConfig.TriggerHoldoff * rxChan.InputSampleRate * m_ReceiverApi.AdcSamplesPerClock);
                }

                rxChan.TriggerLevel = CalculateInternalTriggerLevel(trigConfig);
                SetupTriggerDelayAndGlitchMask(trigConfig, rxChan, chanIdx, false);

                rxChan.TriggerSlope = (trigConfig.TriggerSlopeInvert) ? TriggerSlopes.Fall : TriggerSlopes.Rise;
                rxChan.TriggerHysteresis = hyst;

                //Setup a software trigger offset 
                m_ReceiverApi.ReceiverApi.TimeShift(trigConfig.FrameTrigOffset, chanIdx);

                //Determine whether triggering should proceed now, or if it should wait.
                //Some triggers require internal data (such as IFChan1ALevel), but the receiver route
                //TO THE PROPER TRIGGER DETECTION hasn't happened yet.
                //At this time, it's ok to invoke the triggering on external triggers because
                //any synchronization would have no effect anyway when using an external trigger.
                if (trigConfig.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver
                    && rxChan.TriggerSource != ReceiverChannel.TriggerSources.None
                    && trigConfig.PairedSync == false)
                {
                    rxChan.TriggerArmRequired = true;
                }
                else
                {
                    rxChan.TriggerArmRequired = trigConfig.ForceTriggerArm;
                }
            }

            // FMT setup must precede time-qualified setup, which reads the FMT condition just
            // written.
            SetupFrequencyMaskTrigger(trigConfig, rxChan);
            SetupTimeQualifiedTrigger(trigConfig, rxChan);

            //Tell the triggering engine to activate the configuration when triggering is enabled
            //Wait until now to use the port connection context since other calls may have changed
            //between executions of this code.
            //Since we are setting up the internal trigger, we need to clear the external trigger bits so that we no longer get that
            //event that we were seeing before being armed.  The trigger event that we want is the IRQ_AdcTriggerStart bit.
            using (DriverPortContext deviceCon = new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
            {
                // Channel 0 and channel 1 use different event bits; IRQ_Settled is shared, so
                // clearing it for one channel clears it for both.
                if (chanIdx == 0)
                {
                    //Trigger 1 events are: ADC Trigger Start, Waiting for External Trigger, Settling Complete, External Trigger values 0x00F0_2800.
                    m_ReceiverApi.ReceiverApi.ClearEvents(
                        ReceiverEvents.IRQ_AdcTriggerStart | ReceiverEvents.IRQ_WaitingForExtTrigger |
                        ReceiverEvents.IRQ_Settled | ReceiverEvents.IRQ_ExtTrigger1 | ReceiverEvents.IRQ_ExtTrigger2 |
                        ReceiverEvents.IRQ_TriggerDetected);
                }
                else
                {
                    //Trigger 2 events are: ADC Trigger Start 2, Waiting for External Trigger 2, Settling Complete,
                    //External Trigger values 0x3800_2000.
                    m_ReceiverApi.ReceiverApi.ClearEvents(
                        ReceiverEvents.IRQ_AdcTriggerStart2 | ReceiverEvents.IRQ_WaitingForExtTrigger2 |
                        ReceiverEvents.IRQ_Settled | ReceiverEvents.IRQ_ExtTrigger3);
                }
            }
        }

        /// <summary>
        /// Sets up an external input trigger.
        /// </summary>
        /// <param name="trigConfig">The trigger configuration.</param>
        /// <param name="chanIdx">The channel being setup.</param>
        /// <param name="abortHandler">The abort handler.</param>
        public virtual void SetupExternalTrigger(SacqTriggerConfig trigConfig, int chanIdx, AbortHandler abortHandler)
        {
            //Sanity check
            if (m_ReceiverApi == null || m_ReceiverApi.ReceiverApi == null)
            {
                PhysicsTrace.Trace(TraceEventType.Critical, "FeldsparReceiverTrigger: Missing Receiver API");
                return;
            }

            //More local variable setup
            IFCalibration ifcal = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;
            ReceiverChannel rxChan = m_ReceiverApi.ReceiverApi.Channels[chanIdx];

            //Sanity setup
            if (m_TriggerDelayRemainderInSecs == null)
            {
                m_TriggerDelayRemainderInSecs = new double[m_ReceiverApi.ReceiverApi.Channels.Length];
            }

            //Setup the sync mode and wait for settling for all of the different possible trigger scenarios in this function.
            SetupSyncModeAndScope(trigConfig);

            //----- Set calibration level -----
            ifcal.DelayAdjust = trigConfig.TriggerLatencyAdjust * rxChan.InputSampleRate;

            rxChan.TriggerSource = ReceiverChannel.TriggerSources.External;
            m_ReceiverApi.ReceiverApi.ExternalTriggerSelect = trigConfig.RxExtTrigSelect;
            rxChan.TriggerMode = GetTriggerMode(trigConfig);

            //When using the test ports to package should use rise time...
            if (trigConfig.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.TestPorts)
            {
                //Typical case for triggering through the TP box.
                rxChan.TriggerSlope = TriggerSlopes.Rise;
            }
            else
            {
                rxChan.TriggerSlope = (trigConfig.TriggerSlopeInvert) ? TriggerSlopes.Fall : TriggerSlopes.Rise;
            }

            //The trigger holdoff and glitch mask are only used when not triggering through the test ports.
            if (trigConfig.TriggerControlRoute != SacqTriggerConfig.TriggerControlRouteType.TestPorts)
            {
                rxChan.TriggerHoldoff = (uint)(trigConfig.TriggerHoldoff * rxChan.InputSampleRate * m_ReceiverApi.AdcSamplesPerClock);
                SetupTriggerDelayAndGlitchMask(trigConfig, rxChan, chanIdx, false);
            }
            else
            {
                rxChan.TriggerHoldoff = 0;
                SetupTriggerDelayAndGlitchMask(trigConfig, rxChan, chanIdx, true);
            }

            m_ReceiverApi.ReceiverApi.SyncScope = GetSyncScope(trigConfig);

            // Trigger mode is applied a second time after the sync scope is set.
            rxChan.TriggerMode = GetTriggerMode(trigConfig);

            //Determine: if using the Feldspar Receiver, trigger arming is required.  If using the test 
            //packages, one less trigger arm command is needed.  Also in this mode, we must setup the draw to
            //setup the triggering event.
            if (trigConfig.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver)
            {
                rxChan.TriggerArmRequired = true;
            }
            else
            {
                rxChan.TriggerArmRequired = trigConfig.ForceTriggerArm;
            }

            SetupFrequencyMaskTrigger(trigConfig, rxChan);
            SetupTimeQualifiedTrigger(trigConfig, rxChan);

            //Tell the triggering engine to activate the configuration when triggering is enabled
            //Wait until now to use the port connection context since other calls may have changed
            //between executions of this code.
            using (DriverPortContext deviceCon = new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
            {
                //Since we are setting up the external trigger, we need to clear the internal trigger bits so that we no longer get that
                //event.  The trigger bit stuck in the case of the ADC/VA trigger conditions INTA|INTB (high-high) and INTA|NOT INTB (high-low).
                //Unfortunately, that trigger bit is also set by the receiver's VA trigger, and we don't use the VA trigger with the
                //other triggers that use those ADC bits (high-high and high-low).
                if (chanIdx == 0)
                {
                    //Clear the bits for ADC Trigger Start, Waiting for External Trigger, Settling Complete and External Trigger 1 (event: 0x00E0_2000).
                    m_ReceiverApi.ReceiverApi.ClearEvents(
                        ReceiverEvents.IRQ_AdcTriggerStart | ReceiverEvents.IRQ_WaitingForExtTrigger |
                        ReceiverEvents.IRQ_Settled | ReceiverEvents.IRQ_ExtTrigger1);
                }
                else
                {
                    //Clear the bits for ADC Trigger Start 2, Waiting for External Trigger 2, Settling Complete and External Trigger 3 (event: 0x3800_2000).
                    m_ReceiverApi.ReceiverApi.ClearEvents(
                        ReceiverEvents.IRQ_AdcTriggerStart2 | ReceiverEvents.IRQ_WaitingForExtTrigger2 |
                        ReceiverEvents.IRQ_Settled | ReceiverEvents.IRQ_ExtTrigger3);
                }
            }
        }

        /// <summary>
        /// Setup the trigger for the dynamic list measurement.
        /// </summary>
        /// <param name="trigConfig">Trigger Configuration.</param>
        /// <param name="chanIdx">Channel index in hardware</param>
        /// <param name="abortHandler">Abort handler.</param>
        public virtual void SetupExternalTriggerForList(SacqTriggerConfig trigConfig, int chanIdx, AbortHandler abortHandler)
        {
            //The base class of this trigger does nothing.  Dynamic LIST is not supported in the base class.
            //Derived classes may override this function in order to customize behavior or setup.
        }

        /// <summary>
        /// After calling ConfigureTrigger, this function asserts the trigger arming event on
        /// the Feldspar Receiver card -- but only if triggering is configured appropriately.
        /// </summary>
        /// <param name="trigConfig">The trigger configuration parameters.</param>
        /// <param name="abortHandler">The abort handler that will terminate triggering.</param>
        /// <param name="chanIdx">Channel index used by the receiver hardware.</param>
        /// <returns>a SACQ completion code (SacqReturnCODE)</returns>
        public virtual SacqReturnCODE VerifyTriggerArm(SacqTriggerConfig trigConfig, AbortHandler abortHandler, int chanIdx)
        {
            SacqReturnCODE sacq;

            // This condition is designed to verify that the triggering subsystem
            // has been set to enable triggering.  If trigger arming is required, the 
            // triggering subsystem must be primed with the arming event.  Trigger
            // SourceNONE is checked because we want to permit instances of "no triggering"
            // without an explicit Trigger Arm.
            trigConfig.SignalWaitingToArmTriggerState(true);

            if ((sacq = WaitForSettle(trigConfig, abortHandler, chanIdx)) != SacqReturnCODE.sacqReturnOK)
            {
                return sacq;
            }

            if (chanIdx == 0)
            {
                //Waiting for external and ADC receiver trigger is always TRIG1 (key to receiver usage).
                // We need to make sure that we don't sit here forever if we didn't actually set
                // a channel trigger condition before we got here.
                if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null &&
                    m_ReceiverApi.ReceiverApi.Channels[0].InputDataSelect != ReceiverChannel.DataSelection.NoTrigger)
                {
                    sacq = VerifyEvent(abortHandler, ReceiverEvents.IRQ_WaitingForExtTrigger, NativeDefinitions.Win32ApiConstants.Infinite);
                }
            }
            else
            {
                if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null &&
                    m_ReceiverApi.ReceiverApi.Channels[1].InputDataSelect != ReceiverChannel.DataSelection.NoTrigger)
                {
                    sacq = VerifyEvent(abortHandler, ReceiverEvents.IRQ_WaitingForExtTrigger2, NativeDefinitions.Win32ApiConstants.Infinite);
                }
            }

            trigConfig.SignalWaitingToArmTriggerState(false);

            return sacq;
        }

        /// <summary>
        /// This function unblock the receiver to allow magnitude trigger to occur.
        /// </summary>
        public void UnblockMagnitudeTrigger()
        {
            m_ReceiverApi.ReceiverApi.BlockMagnitudeTrigger(false);
        }

        /// <summary>
        /// This function allows for disabling and enabling the FMT trigger type to allow for external control
        /// such as needed by the FMT verify impedance mode.
        /// </summary>
        /// <param name="enable"></param>
        public void EnableFMTCrossTrigger(bool enable)
        {
            m_ReceiverApi.ReceiverApi.EnableFMTCrossTrigger(enable);
        }

        /// <summary>
        /// This function verifies that the triggering sequence has been completed.
        /// </summary>
        /// <param name="abortHandler">The abort handler. This value might not even be used.</param>
        /// <param name="chanIdx">Channel index.  This value might not even be used.</param>
        /// <param name="msTimeout">Timeout in ms.</param>
        /// <returns>
        ///         A SACQ completion code (SacqReturnCODE).
        /// </returns>
        /// <remarks> Without this check, the modules that call trigger assume that the trigger is executed immediately
        /// and start processing/monitoring before the physics module has completed triggering.</remarks>
        public virtual SacqReturnCODE VerifyTrigger(AbortHandler abortHandler, int chanIdx, Int32 msTimeout)
        {
            SacqReturnCODE sacq = SacqReturnCODE.sacqReturnOK;

            //Allow overriding this behavior and once set to a non-null value, none of other previous logic will
            //apply (external/receiver/etc. trigger).
            if (m_AlternateRunEvent != ReceiverEvents.None)
            {
                sacq = VerifyEvent(abortHandler, m_AlternateRunEvent, msTimeout);
            }
            else if (chanIdx == 0)
            {
                //this function is somewhat misnamed.  We don't necessarily verify the event as much as
                //wait for the event to occur as a consequence of triggering.
                //Triggering is never complete until the ADC has indicated a triggering event has occurred.
                sacq = VerifyEvent(abortHandler, ReceiverEvents.IRQ_AdcTriggerStart, msTimeout);
            }
            else
            {
                sacq = VerifyEvent(abortHandler, ReceiverEvents.IRQ_AdcTriggerStart2, msTimeout);
            }

            return sacq;
        }

        /// <summary>
        /// This logic that waits for the settling to occur is used on many different routes.
        /// </summary>
        /// <param name="trigConfig">Trigger configuration parameters.</param>
        /// <param name="abortHandler">Abort handler.</param>
        /// <param name="chanIdx">Channel Index.</param>
        /// <returns>A SACQ completion code (SacqReturnCODE).</returns>
        public virtual SacqReturnCODE WaitForSettle(SacqTriggerConfig trigConfig, AbortHandler abortHandler, int chanIdx)
        {
            SacqReturnCODE sacq = SacqReturnCODE.sacqReturnOK;

            if (trigConfig.TriggerControlRoute != SacqTriggerConfig.TriggerControlRouteType.TestPorts)
            {
                // Flush out all of the data from the Receiver hardware before
                // arming the trigger detection
                FlushIoBuffers();

                // Wait for analog settling. This clears any settling in progress before arming.
                HadsHardwareSettling.Instance.WaitForSettling(false, false);

                if (trigConfig.UseSettled && m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
                {
                    //Wait for settle is only supported by certain bitmaps and therefore not all of the hardware.  Moreover,
                    //if Wait for Settle is off then the firmware will delay every acq 40 ms, so we need to keep the logic
                    //to allow that register change to happen (the new backus bitmap needs it).
                    if (m_ReceiverApi.ReceiverApi.RxFpga.HaveCapability(RxFpga.Capability.WaitForSettle))
                    {
                        RxFpga.StatusRegister regStatus = m_ReceiverApi.ReceiverApi.RxFpga.Status;
                        regStatus.Read();

                        // Loops until the status register reports settled; each wait is infinite,
                        // so only an abort or error ends it early.
                        while ((regStatus.Settled == 0) && (sacq == SacqReturnCODE.sacqReturnOK))
                        {
                            sacq = VerifyEvent(abortHandler, ReceiverEvents.IRQ_Settled, NativeDefinitions.Win32ApiConstants.Infinite);
                            regStatus.Read();
                        }
                    }

                    if (!m_ReceiverApi.ReceiverApi.ControlStream.Enabled)
                    {
                        if (trigConfig.TriggerType == TriggerSource.ExtAnalog)
                        {
                            //Turn on the trigger check for the external analog trigger. Note: Channel/Event indexes are 1-based for TriggerArm.
                            m_ReceiverApi.ReceiverApi.TriggerArm(0x3);
                        }
                        else if (trigConfig.TriggerType != TriggerSource.TI49)
                        {
                            // Paired-sync channels are armed here only when ForceTriggerArm is
                            // set; chanIdx of -1 arms none.
                            if ((chanIdx != -1) && (!trigConfig.PairedSync || trigConfig.PairedSync == true && trigConfig.ForceTriggerArm == true))
                                m_ReceiverApi.ReceiverApi.TriggerArm(1 << chanIdx); // Turn on the trigger check for this particular channel
                        }
                    }
                    else
                    { 
                        // Tell the Control Stream Fsm that it can now start waiting for external trigger (unblock control stream trigger bit)
                        m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(0x800);
                    }
                }
            }
            else
            {
                if (trigConfig.ForceTriggerArm && m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
                {
                    m_ReceiverApi.ReceiverApi.TriggerArm(1 << chanIdx); // Turn on the trigger check for this particular channel
                }
            }

            return sacq;
        }

        /// <summary>
        /// This function allows a trigger to occur asynchronously without having
        /// received its normal trigger condition.  This should be used only
        /// when the measurement understands that either the trigger event
        /// has come already or it expects that the trigger timeout will occur.
        /// </summary>
        /// <param name="chanIdx">Channel index.</param>
        public virtual void ForceTrigger(int chanIdx)
        {
            if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
            {
                // The receiver is stopped before the source changes to free run, then applied and
                // restarted so the change takes effect.
                m_ReceiverApi.ReceiverApi.Stop();

                //Cover the case of an external trigger being in-progress, which
                //could corrupt following measurements if it remains active.
                m_ReceiverApi.ReceiverApi.Channels[chanIdx].TriggerSource = ReceiverChannel.TriggerSources.free_run;
                m_ReceiverApi.ReceiverApi.Apply();

                m_ReceiverApi.ReceiverApi.Start();
                // Re-arm only channels that need an explicit arm, otherwise the restarted free run
                // would wait.
                if (m_ReceiverApi.ReceiverApi.Channels[chanIdx].TriggerArmRequired)
                {
                    m_ReceiverApi.ReceiverApi.TriggerArm(1 << chanIdx);
                }
            }
        }

        /// <summary>
        /// Handle Shutdown operations that are required for this Receiver Trigger LogicalCode.
        /// This should be called before the Receiver API is destructed.
        /// </summary>
        public virtual void ShutdownTrigger()
        {
            if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
            {
                //This command stops the ADC from performing triggering.
                m_ReceiverApi.ReceiverApi.Stop();
            }
        }

        /// <summary>
        /// Based on the current trigger settings (internal/external, normal trigger/GSMMod trigger),
        /// calculate the time to delay based on the number of filter taps to advance when triggering.
        /// </summary>
        /// <param name="trigConfig">Trigger configuration parameters.</param>
        /// <param name="channelFilterTaps">The number of taps in the filter, used when receiver trigger is internal to this Receiver.</param>
        /// <param name="sampleRate">Current sample rate of the signal to be triggered (i.e. it may already be decimated or it may not yet be).</param>
        /// <returns>The number of seconds the receiver filter time takes to delay for when triggering internally.</returns>
        public static double CalculateTriggerCost(SacqTriggerConfig trigConfig, int channelFilterTaps, double sampleRate)
        {
            // Filter delay in samples grows as 2*taps + 6*log2(taps) + 10; e.g. 64 taps gives 128
            // + 36 + 10 = 174 samples. Zero or negative taps give no delay.
            double degradation = (channelFilterTaps > 0) ?
                ((2.0 * channelFilterTaps) + (6.0 * Math.Log(channelFilterTaps, 2.0)) + 10.0) : 0.0;

            //This value needs to be calculated and returned in seconds.  The divide converts the
            //degradation (in samples) to time.
            double timeFilter = degradation / sampleRate;

            if ((false == trigConfig.InternalFreeRun) &&
                (trigConfig.TriggerType != TriggerSource.FreeRun) &&
                (trigConfig.TriggerType != TriggerSource.IFChan1ALevel) &&
                (trigConfig.TriggerType != TriggerSource.IFChan1BLevel))
            {
                //Due to the DDC pass through within the receiver trigger logic, the time delay in the triggering is 2x the normal amount.
                timeFilter *= 2;
            }

            return timeFilter;
        }

        /// <summary>
        /// If using the FMT trigger with the FT-1 bitmap (not FT-2), calculate the
        /// the minimum number of FFTs that should be used based on the amount of time
        /// those FFTs takes to create.
        /// </summary>
        /// <param name="sampleRate">
        /// The sample rate assumed by the DSP Backus (sample rate).
        /// The DSP Backus may not have the specific sample rate that ICS uses.  Therefore we need to use
        /// this parameter to determine the actual sample rate.
        /// </param>
        /// <param name="pointsPerFFT">Number of FFT points used or assumed to be used by the DSP Backus.</param>
        /// <returns></returns>
        public static int CalculateMinFFTCounts(Double sampleRate, Double pointsPerFFT)
        {
            //When the FT2 feature is turned on, we use one big FFT.
            //When the FT2 feature is turned off, we need to use the older/legacy code to setup the
            //minimum FFTs wait count needed to generate the arbitrary duration.
            int minFFTCount = 1;
            // With the FT2 option one FFT is always used.
            if (false == PathModelOptions.Instance.IsOption("FT2"))
            {
                //We need 15 us of data to extrapolate transient.  We use a 15 us time duration to the
                //FFT case to determine how many Receiver FFT blocks to wait before reading the FFT data.
                double minimumSampleNumber = sm_MinimumTimeDurationForFMT * sampleRate;
                double singleFFTdurationNumSamples = pointsPerFFT;
                if ((singleFFTdurationNumSamples > 0) && (minimumSampleNumber > 0))
                {
                    // Rounds up so the FFTs cover at least 15 us; e.g. 15e-6 * 1.024e8 = 1536
                    // samples over 1024 points gives 2 FFTs.
                    minFFTCount = (int)Math.Ceiling(minimumSampleNumber / singleFFTdurationNumSamples);
                }
            }
            return minFFTCount;
        }

        /// <summary>
        /// This function is used when trigger arm is active.
        /// </summary>
        /// <param name="chanIdx">Channel index.</param>
        /// <returns>The trigger delay remainder in Secs.</returns>
        public double GetTriggerDelayRemainderInSecs(int chanIdx)
        {
            double tempTriggerDelayRemainderInSecs = 0;
            if (m_TriggerDelayRemainderInSecs != null && chanIdx < m_TriggerDelayRemainderInSecs.Length)
            {
                tempTriggerDelayRemainderInSecs = m_TriggerDelayRemainderInSecs[chanIdx];
            }

            return (tempTriggerDelayRemainderInSecs);
        }

        /// <summary>
        /// Helper function for determining that the logical code generating the trigger condition have reach its final state.
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <param name="verifyEvent"></param>
        /// <param name="msTimeout"></param>
        /// <returns></returns>
        public SacqReturnCODE VerifyEvent(AbortHandler abortHandler, ReceiverEvents verifyEvent, Int32 msTimeout)
        {
            Boolean abortHappened = false;
            SacqReturnCODE sacq;

            try
            {
                if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
                {
                    // Completion or a missing receiver both return OK; the abort event is always
                    // released in finally.
                    m_ReceiverApi.ReceiverApi.WaitForEvent(
                        verifyEvent,
                        msTimeout,
                        abortHandler.getAbortEvent(ref abortHappened));
                }

                sacq = SacqReturnCODE.sacqReturnOK;
            }
            catch (Agilent.CommonBaseband.HWControl.AbortException)
            {
                sacq = SacqReturnCODE.sacqReturnABORTED;
            }
            catch (Agilent.CommonBaseband.HWControl.TimeoutException)
            {
                sacq = SacqReturnCODE.sacqReturnTRIGGER_TIMEOUT;
            }
            catch
            {
                sacq = SacqReturnCODE.sacqReturnACQ_FAILURE;
            }
            finally
            {
                abortHandler.releaseAbortEvent();
            }

            return sacq;
        }

        /// <summary>
        /// NextGen version of push delay/triggergate/arm operations.
        /// </summary>
        /// <param name="trigConfig"></param>
        /// <param name="rxChannel"></param>
        /// <param name="chanIdx"></param>
        /// <param name="disableTriggerLevelStable"></param>
        private void SetupTriggerDelayAndGlitchMask(SacqTriggerConfig trigConfig, ReceiverChannel rxChannel, int chanIdx, bool disableTriggerLevelStable)
        {
            //The hardware wants the delay minus the glitch mask.  If the trigger polarity is flipped, then the glitch mask is higher than the trigger
            //and so the hardware trigger gate would be passed before the glitch mask.  To take this into account, the 
            //software will set the trigger gate to cancel out the TriggerLevelStable setting.
            m_TriggerDelayRemainderInSecs[chanIdx] = 0.0;

            // The register holds whole samples at the filtered rate, so the fraction of a sample
            // lost to the int cast is kept in the remainder below; e.g. 1.25e-6 s at 2e6 samples/s
            // gives 2 samples and leaves 0.25e-6 s.
            rxChannel.TriggerDelay = (int)(trigConfig.TriggerDelaySec * rxChannel.SampleRate) + trigConfig.TriggerFilterDelayAdjust;
            double requestedDelayInSecs = trigConfig.TriggerDelaySec + (trigConfig.TriggerFilterDelayAdjust / rxChannel.SampleRate);

            if (true == disableTriggerLevelStable)
            {
                rxChannel.TriggerLevelStable = 0;
            }
            else
            {
                //Setup the glitch mask trigger here.
                //The Trigger Level Stable register is always in ADC samples.  When the 
                //TriggerSource is free_run or External, that value is always ADC samples.
                //When the TriggerSource is channel1_magnitude, all other channels magnitude, 
                //or glitch, then we need to give it in samples of the filtered rate.
                double calcRate;
                bool bFilteredTriggerSource;

                //Trigger sources can deliver the timestamp with respect to the filtered sample rate or the ADC sample rate.
                //In certain measurements, the sample rate is actually the same for both the hardware and filtered rate.  In that
                //case, the values will be equal.
                if (rxChannel.TriggerSource == ReceiverChannel.TriggerSources.External)
                {
                    calcRate = rxChannel.InputSampleRate;
                    bFilteredTriggerSource = false;
                }
                else
                {
                    calcRate = rxChannel.SampleRate;
                    bFilteredTriggerSource = true;
                }

                int calculatedTriggerLevelStableValue = 0;

                //Determine whether to use high mask or low mask.
                //Don't do anything if both values are zero.
                if (trigConfig.GlitchMaskHigh != 0)
                {
                    if (trigConfig.TriggerSlopeInvert)
                    {
                        //Trigger condition is when training acq power is LOW (generally abs(init_min) TRK4a).
                        //glitch the startup for this many samples.  A negative value
                        //goes to the glitchmask and a positive goes to the delay densely.
                        calculatedTriggerLevelStableValue = (-1) * (int)(trigConfig.GlitchMaskHigh * calcRate);
                    }
                    else
                    {
                        //Trigger condition is when training acq power is HIGH (generally abs(init_min) TRK4a).
                        //Just use the delay to push the start up in time.
                        //The glitch mask is merged with the trigger delay when the timing is done from the
                        //filtered sample rate.
                        calculatedTriggerLevelStableValue = (int)(trigConfig.GlitchMaskHigh * calcRate);

                        if (bFilteredTriggerSource)
                        {
                            // Only for filtered trigger sources is the glitch mask folded into the
                            // delay, because both are then counted in filtered samples; External
                            // sources keep the delay unchanged.
                            rxChannel.TriggerDelay += (int)(trigConfig.GlitchMaskHigh * rxChannel.SampleRate);
                            requestedDelayInSecs += trigConfig.GlitchMaskHigh;
                        }
                    }
                }
                else if (trigConfig.GlitchMaskLow != 0)
                {
                    if (trigConfig.TriggerSlopeInvert)
                    {
                        //Trigger condition is when training acq power is is HIGH (generally abs(init_min) TRK4a).
                        //Just use the delay to push the start up in time.
                        //The glitch mask is merged with the trigger delay when the timing is done from the
                        //filtered sample rate.
                        calculatedTriggerLevelStableValue = (int)(trigConfig.GlitchMaskLow * calcRate);

                        if (bFilteredTriggerSource)
                        {
                            rxChannel.TriggerDelay += (int)(trigConfig.GlitchMaskLow * rxChannel.SampleRate);
                            requestedDelayInSecs += trigConfig.GlitchMaskLow;
                        }
                    }
                    else
                    {
                        //Trigger condition is when training acq power is LOW (generally abs(init_min) TRK4a).
                        //glitch the startup for this many samples.  A negative value
                        //goes to the glitchmask and a positive goes to the delay densely.
                        calculatedTriggerLevelStableValue = (-1) * (int)(trigConfig.GlitchMaskLow * calcRate);
                    }
                }
                rxChannel.TriggerLevelStable = calculatedTriggerLevelStableValue;
            }
            // Remainder is what the register could not express: requested seconds minus the
            // integer register count converted back to seconds, so it is normally a fraction of
            // one filtered sample and can be negative when a glitch mask adds to the delay after
            // truncation.
            m_TriggerDelayRemainderInSecs[chanIdx] = requestedDelayInSecs - (((double)rxChannel.TriggerDelay) / ((double)rxChannel.SampleRate));
        }

        /// <summary>
        /// Setup the sync scope and sync modes so that synchronization for this measurement is done correctly.
        /// </summary>
        /// <param name="trigConfig">Configuration parameters for the trigger.</param>
        private void SetupSyncModeAndScope(SacqTriggerConfig trigConfig)
        {
            Receiver rxApi = m_ReceiverApi.ReceiverApi;
            switch ((SyncConfig)trigConfig.CurrentSyncRoute)
            {
                case SyncConfig.CardcageRefResetSync:
                    {
                        //Case for resyncing the calibration time reference and the sample preload counter.
                        //Syncscope is set to Global because we want to ensure that the counters reset across the entire
                        //card cage.  Use of local wouldn't do that.  Use of instrument would just do it across multiple
                        //RF bands.  Global needs to reset everywhere.
                        rxApi.SyncScope = SyncScopes.Global;
                        rxApi.SyncMode = SyncModes.Cal;
                        // The resync resets the sample preload counter, so settling must be waited
                        // for.
                        rxApi.WaitForSettle = SettledWait.WaitForSettle; //We must wait for the resync operation to complete, because the SPC is being reset
                        break;
                    }

                case SyncConfig.CardcageStandardSync:
                    {
                        //Syncscope is set to Global because we want to ensure that the counters reset across the entire
                        //card cage.  Use of local wouldn't do that.  Use of instrument would just do it across multiple
                        //RF bands.  Global needs to reset everywhere.
                        rxApi.SyncScope = SyncScopes.Global;
                        rxApi.SyncMode = SyncModes.PairedSync;
                        rxApi.WaitForSettle = SettledWait.WaitForSettle;
                        break;
                    }

                case SyncConfig.Local:
                    {
                        //Standard Channel Synchronization case
                        if (trigConfig.PairedSync)
                        {
                            rxApi.SyncMode = SyncModes.ChannelHwSync;
                        }
                        else
                        {
                            rxApi.SyncMode = SyncModes.PairedSync;
                        }
                        rxApi.WaitForSettle = SettledWait.NoWait;
                        break;
                    }

                // Other sync routes leave scope, mode and settle wait unchanged.
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Setup the frequency mask trigger.
        /// </summary>
        /// <param name="trigConfig"></param>
        /// <param name="rxChannel"></param>
        private void SetupFrequencyMaskTrigger(SacqTriggerConfig trigConfig, ReceiverChannel rxChannel)
        {
            if (trigConfig.FrequencyMaskTriggerSpecification != null && trigConfig.TriggerType == TriggerSource.FrequencyMaskTrigger)
            {
                //First setup the condition syntax.
                switch (trigConfig.FrequencyMaskTriggerSpecification.TriggerCriteria)
                {
                    case TriggerCriteriaEnum.IsInsideUpper:
                        {
                            rxChannel.TriggerFMTCondition = ReceiverChannel.TriggerConditionsForFMT.IGamUp;
                            break;
                        }
                    case TriggerCriteriaEnum.IsInsideLower:
                        {
                            rxChannel.TriggerFMTCondition = ReceiverChannel.TriggerConditionsForFMT.IGamLow;
                            break;
                        }
                    case TriggerCriteriaEnum.IsOutsideUpper:
                        {
                            rxChannel.TriggerFMTCondition = ReceiverChannel.TriggerConditionsForFMT.OGamUp;
                            break;
                        }
                    case TriggerCriteriaEnum.IsOutsideLower:
                        {
                            rxChannel.TriggerFMTCondition = ReceiverChannel.TriggerConditionsForFMT.OGamLow;
                            break;
                        }
                    case TriggerCriteriaEnum.IsOutside:
                        {
                            rxChannel.TriggerFMTCondition = ReceiverChannel.TriggerConditionsForFMT.OGamAny;
                            break;
                        }
                    // Unknown criteria fall back to inside-any.
                    case TriggerCriteriaEnum.IsInside:
                    default:
                        {
                            rxChannel.TriggerFMTCondition = ReceiverChannel.TriggerConditionsForFMT.IGamAny;
                            break;
                        }
                }

                //Next set the masking up and down enable bits
                bool upperEnable = false;
                bool lowerEnable = false;
                switch (trigConfig.FrequencyMaskTriggerSpecification.TriggerMask)
                {
                    case TriggerMaskEnum.Both:
                        {
                            upperEnable = true;
                            lowerEnable = true;
                            break;
                        }
                    case TriggerMaskEnum.Lower:
                        {
                            lowerEnable = true;
                            break;
                        }
                    // Unknown masks fall back to the upper mask alone.
                    case TriggerMaskEnum.Upper:
                    default:
                        {
                            upperEnable = true;
                            break;
                        }
                }

                //Setup the Amplitude bins to be the plot size of this display, and not necessarily the Backus DDC default.
                m_FMTAmplitudeBins = rxChannel.DisplayedAmplitudeBins;
                m_FMTFrequencyBins = rxChannel.DisplayedFrequencyBins;
                // Bin counts come from the channel's display before the arrays are built, so
                // arrays follow the plotted size.
                rxChannel.TrigFMTMaskChange = SetupFMTArrays(trigConfig, rxChannel.SampleRate, upperEnable, lowerEnable);

                //Setup the mask arrays
                rxChannel.TrigFMTUpperMaskValues = m_FMTUpperMaskAmplitudeValues;
                rxChannel.TrigFMTLowerMaskValues = m_FMTLowerMaskAmplitudeValues;

                //Setup the minimum FFT count here.
                //Number of FFT points from the perspective of Receiver hardware (usually 1024).
                double receiverFFTPoints = 1024.0 - m_ReceiverApi.ReceiverApi.RTSA.OverlapPoints;
                rxChannel.TrigFMTMinFFTCount = CalculateMinFFTCounts(rxChannel.SampleRate, receiverFFTPoints);
            }
            else
            {
                //Setup that FMT is unused and disabled.
                rxChannel.TriggerFMTCondition = ReceiverChannel.TriggerConditionsForFMT.None;
            }

            //Setup the trigger interactions with the other synthesizers.
            switch (trigConfig.CurrentCardCageTrigger)
            {
                case SharedCardCageTrigger.Destination:
                    {
                        rxChannel.TrigFMTCardRoute = (int)SharedCardCageTrigger.Destination;
                        break;
                    }

                case SharedCardCageTrigger.Source:
                // Any route other than Destination drives the card cage trigger as Source.
                default:
                    {
                        rxChannel.TrigFMTCardRoute = (int)SharedCardCageTrigger.Source;
                        break;
                    }
            }
        }

        /// <summary>
        /// Setup the mask values using the average method.
        /// </summary>
        /// <param name="trigConfig">Trigger configuration class.</param>
        /// <param name="sampleRate">
        /// Sample rate of the backus (typically 1.024 MHz on Feldspar, but ICS rate varies and is usually a little larger).
        /// </param>
        /// <param name="upperMaskEnable">
        /// True if the upper mask is being used during acquisition, false if the mask is ignored
        /// </param>
        /// <param name="lowerMaskEnable">
        /// True if the lower mask is being used during acquisition, false if the mask is ignored
        /// </param>
        private bool SetupFMTArrays(SacqTriggerConfig trigConfig, double sampleRate, bool upperMaskEnable, bool lowerMaskEnable)
        {
            // Initialize mask arrays to the hidden value.
            // This code comes from setup_frequency_mask_trigger in display_fmt.c in Real 7700.

            bool maskChanged = false;

            FreqRespUtility freqRespUtility = FreqRespUtility.Instance;

            FrequencyMaskTriggerSetup spec = trigConfig.FrequencyMaskTriggerSpecification;

            //The frequency bin count can change with the bitmap in use.
            //Therefore the arrays are grown when a larger bin count is needed.
            if (m_FMTFrequencyBins > m_FMTUpperMaskAmplitudeValues.Length)
            {
                m_FMTUpperMaskAmplitudeValues = new int[m_FMTFrequencyBins];
            }

            if (m_FMTFrequencyBins > m_FMTLowerMaskAmplitudeValues.Length)
            {
                m_FMTLowerMaskAmplitudeValues = new int[m_FMTFrequencyBins];
            }

            double[] upFreqPoints = spec.UpperFrequencyPoints;
            double[] upAmplPoints = spec.UpperAmplitudePoints;
            double[] downFreqPoints = spec.LowerFrequencyPoints;
            double[] downAmplPoints = spec.LowerAmplitudePoints;

            if (upperMaskEnable == true && upFreqPoints != null && upFreqPoints.Length > 0 && upAmplPoints != null && upAmplPoints.Length > 0)
            {
                //Use the upper mask
            }
            else
            {
                upperMaskEnable = false;
            }

            if (lowerMaskEnable == true && downFreqPoints != null && downFreqPoints.Length > 0 && downAmplPoints != null && downAmplPoints.Length > 0)
            {
                //Use the lower mask
            }
            else
            {
                lowerMaskEnable = false;
            }

            int upperOffset;
            int upperSize;
            int lowerOffset;
            int lowerSize;

            //This code comes from display_fmt.c in Real 7700

            //Setup the offset and size.
            //From display_fmt.c
            upperSize = spec.Size;
            upperOffset = spec.Offset;

            lowerSize = spec.Size;
            lowerOffset = spec.Offset;

            //Sanitize the size and offset against the available mask points.
            if (upperMaskEnable == true)
            {
                // A zero size or one that reaches the point count means the whole point list,
                // starting from offset 0.
                if (upperSize == 0 || upperSize >= upFreqPoints.Length)
                {
                    upperSize = upFreqPoints.Length;
                    upperOffset = 0;
                }
            }

            if (lowerMaskEnable == true)
            {
                if (lowerSize == 0 || lowerSize >= downFreqPoints.Length)
                {
                    lowerSize = downFreqPoints.Length;
                    lowerOffset = 0;
                }
            }

            // Setup variables for log mode code starting in Real 7700
            // From display_fmt.c.
            double inputImpedance = trigConfig.InputImpedance;
            bool linearMode = (trigConfig.LinearMode == true ? true : false);
            int minBackusRange = 0;
            int maxBackusRange = m_FMTAmplitudeBins - 1;

            double refLevel = m_ReceiverApi.ReceiverApi.RTSA.FMTAmplitudeOffset;
            // The graticule spans ten divisions of AmplitudeScale below the amplitude offset.
            double graticuleMinimum = m_ReceiverApi.ReceiverApi.RTSA.FMTAmplitudeOffset - (trigConfig.AmplitudeScale * 10);
            if (linearMode == true)
            {
                refLevel = ChangeFromDBMToVolts(m_ReceiverApi.ReceiverApi.RTSA.FMTAmplitudeOffset, inputImpedance);
                graticuleMinimum = ChangeFromDBMToVolts(graticuleMinimum, inputImpedance);
            }

            int binDisplayStart = m_ReceiverApi.ReceiverApi.RTSA.FMTDisplayedBinsStart;
            int binDisplayStop = m_ReceiverApi.ReceiverApi.RTSA.FMTDisplayedBinsStop;

            //Setup the initial points to compute the line equation.
            double slope = (minBackusRange - maxBackusRange) / (graticuleMinimum - refLevel);

            double refFreqMHz = m_ReceiverApi.ReceiverApi.RTSA.FMTCenterFrequency;

            //ICS bins must always equal 1024, the FPGA max value.
            double m_FMTlocalFFTlength = m_FMTFrequencyBins / 1024.0;

            //Frequency span covered by the displayed bins.
            double currentSampleRateMHz = sampleRate * m_FMTlocalFFTlength;

            //This equation determines the freq. of the Backus bin 0, which is the lowest frequency displayed
            //on the x-axis.
            double refFreqMHzBinZero = refFreqMHz - (currentSampleRateMHz / 2);

            //We initialize the min/max test values to the extrema so that we can determine the true upper and lower mask
            //limits.
            double maskMaxLimit = double.MaxValue;
            double maskMinLimit = double.MinValue;

            double maskDownMaxLimit = double.MaxValue;
            double maskDownMinLimit = double.MinValue;

            if (upperMaskEnable == true)
            {
                // Frequency points are read first-to-last as lower then upper limit of the mask;
                // bins outside that range keep int.MinValue.
                maskMaxLimit = upFreqPoints[upperOffset];
                maskMinLimit = upFreqPoints[upperOffset + upperSize - 1];
            }

            if (lowerMaskEnable == true)
            {
                maskDownMaxLimit = downFreqPoints[lowerOffset];
                maskDownMinLimit = downFreqPoints[lowerOffset + lowerSize - 1];
            }

            //Now we can start determining the points to feed into the receiver firmware to setup fast
            //linear interpolation lines.
            for (int indexAmpArray = 0; indexAmpArray < m_FMTFrequencyBins; indexAmpArray++)
            {
                // Find the frequency of this graticule v index.  index * freq_step + min_freq
                double freqToMap = refFreqMHzBinZero + (indexAmpArray * (currentSampleRateMHz / m_FMTFrequencyBins));
                // int.MinValue marks a bin with no mask value; it is also what bins outside the
                // displayed range receive.
                int iUpMask = int.MinValue;
                int iDownMask = int.MinValue;

                if (indexAmpArray >= binDisplayStart && indexAmpArray <= binDisplayStop)
                {
                    if (upperMaskEnable == true && freqToMap >= maskMaxLimit && freqToMap <= maskMinLimit)
                    {
                        double freq = freqToMap;
                        double newY = freqRespUtility.DetermineValue(
                            upFreqPoints, upperOffset, upperSize,
                            upAmplPoints, upperOffset, upperSize,
                            freq);

                        //compensated amplitude is in the form of dbm...need to change it to volts, back out the 30 dbm addition
                        //done by the real 7700 in order to use the code.
                        if (linearMode == true)
                        {
                            newY = ChangeFromDBMToVolts(newY, inputImpedance);
                        }

                        // Rounded, then clamped into 0..maxBackusRange so the register never
                        // receives an out-of-range bin.
                        double temp3 = Math.Round((newY - refLevel) * slope + maxBackusRange);

                        iUpMask = LimitFMTMapRegister((int)temp3, maxBackusRange);
                    }

                    //if(graticuli point in within the FMT table)
                    if (lowerMaskEnable == true && freqToMap >= maskDownMaxLimit && freqToMap <= maskDownMinLimit)
                    {
                        double freq = freqToMap;
                        double newY = freqRespUtility.DetermineValue(
                                downFreqPoints, lowerOffset, lowerSize,
                                downAmplPoints, lowerOffset, lowerSize,
                                freq);

                        if (linearMode == true)
                        {
                            newY = ChangeFromDBMToVolts(newY, inputImpedance);
                        }

                        double temp3 = Math.Round((newY - refLevel) * slope + maxBackusRange);

                        iDownMask = LimitFMTMapRegister((int)temp3, maxBackusRange);
                    }
                }

                //Observe whether a change happened from the time that we last customized this FMT with new
                //points from the user.
                if (m_FMTUpperMaskAmplitudeValues[indexAmpArray] != iUpMask ||
                     m_FMTLowerMaskAmplitudeValues[indexAmpArray] != iDownMask)
                {
                    maskChanged = true;
                }

                m_FMTUpperMaskAmplitudeValues[indexAmpArray] = iUpMask;
                m_FMTLowerMaskAmplitudeValues[indexAmpArray] = iDownMask;
            }

            return (maskChanged);
        }

        /// <summary>
        /// Helper function for LimitRuntimeErrorValues (Real 7700)
        /// To handle scenarios where some hardware may not offer a level stable glitch mask, we need to be sure that the register values we are writing
        /// match up with the way the hardware was designed.
        /// 
        /// Need to restrict the range 0 to MAX into the legal range (0x0000 to max register value).
        /// </summary>
        /// <param name="value">Value being inputted to be limited/restricted.</param>
        /// <param name="maxRegisterValue">Maximum register value.</param>
        /// <returns>value - limited to the digital map register range  (0x00000ffffff)</returns>
        private int LimitFMTMapRegister(int value, int maxRegisterValue)
        {
            int returnValue = value;

            if (returnValue < 0)
            {
                returnValue = 0;
            }

            if (returnValue > maxRegisterValue)
            {
                returnValue = maxRegisterValue;
            }

            return returnValue;
        }


        /// <summary>
        /// From display_fmt.c, Real 7700, change input units on an into the right format for the hardware mask trigger.
        /// </summary>
        /// <param name="dbm">dbm value that is being changed to the proper command format.</param>
        /// <returns>The value in the hardware format (either dbm or raw internal Receiver values).</returns>
        private double ChangeFromDBMToVolts(double dbm, double inputImpedance)
        {
            //From display_fmt.c, the input parameter coming from the user interface is scaled
            //in dbm numbers.  
            //v = sqrt(z * (10.^((dbm+30)/10)/1000)); where dbm = dbm power.
            //10.^(x) = 10.^((dbm+30)/20))
            //  where x = ((dbm+30)/10)   ...which is internal to display_fmt.c code
            //sqrt((input Z) * (10.^((dBm Input + 30)/20))/1000) ...which is the final RMS voltage

            double val = ((dbm + 30 + 10 * (Math.Log10(inputImpedance))) / 20);
            val = Math.Pow(10, val) / 1000;
            return val;
        }

        /// <summary>
        /// Setup the time qualified trigger modes and parameters.
        /// </summary>
        /// <param name="trigConfig">Trigger configuration class.</param>
        /// <param name="rxChannel">Receiver channel.</param>
        private void SetupTimeQualifiedTrigger(SacqTriggerConfig trigConfig, ReceiverChannel rxChannel)
        {
            // Time qualification applies only to FMT or software triggers; all other sources have
            // it turned off and zeroed.
            if (rxChannel.TriggerFMTCondition != ReceiverChannel.TriggerConditionsForFMT.None
                || rxChannel.TriggerSource == ReceiverChannel.TriggerSources.SoftwareTrigger)
            {
                //Logic that determines FMT or SWTrig (such as HM/IV search)
                bool fmtEnabled = !(rxChannel.TriggerFMTCondition == ReceiverChannel.TriggerConditionsForFMT.None);

                // Criteria not listed leave the previous time-qualified mode unchanged.
                switch (trigConfig.TimeQualifyCriterion)
                {
                    case TriggerTimeQualificationCriteria.None:
                        {
                            rxChannel.TimeQualifiedTriggerMode = ReceiverChannel.TimeQualifiedTriggerModes.Off;
                            break;
                        }

                    case TriggerTimeQualificationCriteria.InSync:
                        {
                            rxChannel.TimeQualifiedTriggerMode = ReceiverChannel.TimeQualifiedTriggerModes.TriggerQualificationInTime;
                            break;
                        }

                    case TriggerTimeQualificationCriteria.OutSync:
                        {
                            rxChannel.TimeQualifiedTriggerMode = ReceiverChannel.TimeQualifiedTriggerModes.TriggerQualificationOutOfTime;
                            break;
                        }

                    case TriggerTimeQualificationCriteria.InSyncOutSync:
                        {
                            rxChannel.TimeQualifiedTriggerMode = ReceiverChannel.TimeQualifiedTriggerModes.TriggerQualificationHighLow;
                            break;
                        }

                    case TriggerTimeQualificationCriteria.OutSyncInSync:
                        {
                            rxChannel.TimeQualifiedTriggerMode = ReceiverChannel.TimeQualifiedTriggerModes.TriggerQualificationLowHigh;
                            break;
                        }
                }

                int value1 = 0;
                int value2 = 0;

                if (rxChannel.TimeQualifiedTriggerMode != ReceiverChannel.TimeQualifiedTriggerModes.Off)
                {
                    //Number of FFT points from the perspective of Receiver hardware (usually 1024).
                    double receiverFFTPoints = 1024.0 - m_ReceiverApi.ReceiverApi.RTSA.OverlapPoints;
                    value1 = CalculateTimeQualifiedValue(trigConfig.TimeQualifyDuration1, rxChannel.SampleRate, receiverFFTPoints, fmtEnabled);
                    value2 = CalculateTimeQualifiedValue(trigConfig.TimeQualifyDuration2, rxChannel.SampleRate, receiverFFTPoints, fmtEnabled);
                }

                rxChannel.SetTimeQualifiedTriggerValue1(value1, fmtEnabled);
                rxChannel.SetTimeQualifiedTriggerValue2(value2, fmtEnabled);
            }
            else
            {
                //Disable the settings in the receiver driver. We used to just blast zero into the registers, but now
                //we should do it in a way that prepares for an FMT acq.
                rxChannel.TimeQualifiedTriggerMode = ReceiverChannel.TimeQualifiedTriggerModes.Off;
                rxChannel.SetTimeQualifiedTriggerValue1(0, false);
                rxChannel.SetTimeQualifiedTriggerValue2(0, false);
            }
        }

        /// <summary>
        /// Determine the value of the number of points for the TimeQualified count.
        /// </summary>
        /// <param name="timeInSeconds">Time duration of FFTs to wait to determine trigger condition is true.</param>
        /// <param name="sampleRate">Sample rate of the pre-FMT signal.</param>
        /// <param name="pointsPerFFT">Number of samples per FFT.</param>
        /// <param name="fmtEnabled">True if FMT is enabled and not SWTrig HM/IV searches.</param>
        /// <returns>Number of FFTs to be used in the integration.</returns>
        private int CalculateTimeQualifiedValue(double timeInSeconds, double sampleRate, double pointsPerFFT, bool fmtEnabled)
        {
            int value = 0;

            if (fmtEnabled == true)
            {
                //Number of FFTs = (time duration wanted by the trigger - the time of one FFT duration to extrapolate)/(sample rate * 1sec/pointsperfft).
                double t1 = (timeInSeconds - (1024 / sampleRate));      //Subtracting 1024 points is from the spectrogram v. FMT causality delay.

                double value1 = sampleRate / pointsPerFFT;

                value = (int)(t1 * value1);
            }
            else
            {
                //HM/IV search case
                value = (int)(timeInSeconds * sampleRate);
            }

            return value;
        }

        /// <summary>
        /// Setup the trigger level.  Remove any compensation that was added by the user on other channels.
        /// </summary>
        /// <param name="trigConfig"></param>
        /// <returns></returns>
        private double CalculateInternalTriggerLevel(SacqTriggerConfig trigConfig)
        {
            double triggerModifiedLevel = 1.0;

            //Remove any compensation that was added by the user on other channels.
            switch (trigConfig.TriggerType)
            {
                case TriggerSource.IFChan1ALevel:
                    {
                        // Dividing removes the level compensation for the source's input path
                        // before clamping.
                        triggerModifiedLevel = trigConfig.TriggerLevel / trigConfig.ReceiverALevelCompensation;
                        break;
                    }
                case TriggerSource.IFChan1BLevel:
                    {
                        triggerModifiedLevel = trigConfig.TriggerLevel / trigConfig.ReceiverBLevelCompensation;
                        break;
                    }
                case TriggerSource.InternalA:
                case TriggerSource.IFChan1AALevel:
                case TriggerSource.IFChan1ABLevel:
                case TriggerSource.IFChan1APair:
                case TriggerSource.IFChan1BPair:
                    {
                        triggerModifiedLevel = trigConfig.TriggerLevel / trigConfig.Input1LevelCompensation;
                        break;
                    }
                case TriggerSource.InternalB:
                case TriggerSource.IFChan1ALow:
                case TriggerSource.IFChan1BLow:
                    {
                        triggerModifiedLevel = trigConfig.TriggerLevel / trigConfig.Input2LevelCompensation;
                        break;
                    }
                default:
                    {
                        triggerModifiedLevel = trigConfig.TriggerLevel;
                        break;
                    }
            }

            return LimitInternalTriggerLevel(trigConfig.TriggerType, triggerModifiedLevel);
        }

        /// <summary>
        /// Helper function that allows normalization and clamping of trigger level to carefully
        /// follow the semantic rules defined in SacqTriggerConfig for this particular HW unit.
        /// Negative values always remove them
        /// More positive values always add temperature.
        /// 
        /// TRIGGER LEVEL : This is the absolute trigger power level in VOLTS1 setting RF_CAL for this
        /// channel combination is an attempt at setting an absolute level.  Monitor in terms of VOLTS1.
        /// The maximum value will be where the maximum digitizer levels are reached (set by RF level relation)
        /// 
        ///  RELATION   | minimum (see Note 1) | maximum (see Note 2)                | expression                  |
        /// ------------|----------------------|-------------------------------------|-----------------------------|
        ///  RF1A       | 0 V                  | 1.00000 V                           | pow(10.,(RF_LEVEL)/20.)     |
        ///  RF1B       | 0 V                  | 1.00000 V                           | pow(10.,(RF_LEVEL)/20.)     |
        ///  RF2A       | 0 V                  | 1.00000 V                           | pow(10.,(RF_LEVEL)/20.)     |
        ///  RF2B       | 0 V                  | 1.00000 V                           | pow(10.,(RF_LEVEL)/20.)     |
        ///  RFA_1A     | -1 V                 | 1 V                                 | (1.0+RF_LEVEL)/2.0          |
        ///  RFB_1B     | -1 V                 | 1 V                                 | (1.0+RF_LEVEL)/2.0          |
        ///  RF2A_1A    | -1 V                 | 1 V                                 | (1.0+RF_LEVEL)/2.0          |
        ///  RF2B_1B    | -1 V                 | 1 V                                 | (1.0+RF_LEVEL)/2.0          |
        ///  IFA_1A     | -1 V                 | 1 V                                 | (1.0+RF_LEVEL)/2.0          |
        ///  IFB_1B     | -1 V                 | 1 V                                 | (1.0+RF_LEVEL)/2.0          |
        ///  WLANA_1A   | -1 V                 | 1 V                                 | (1.0+RF_LEVEL)/2.0          |
        ///  WLANB_1B   | -1 V                 | 1 V                                 | (1.0+RF_LEVEL)/2.0          |
        ///  
        ///  NOTE1:  Legally, the value for minimum is undefined, but based on observed hardware behavior, the minimum for VIR should be
        ///          -1 V, EXT5_EXT6 should be -2 V, and in all 
        ///          other cases, 0 V is technically the minimum, but that doesn't guarantee any particular thing will happen.  
        ///          Generally 0 V means hardware doesn't trigger or does something else unexpected.
        ///  NOTE2:  Hardware might not support truly unlimited values.
        /// </summary>
        /// <param name="triggerSource">The trigger source in question.</param>
        /// <param name="level">The trigger level value (undergone compensation already for ReceiverChannel <-> ADC gain matching).</param>
        /// <returns>The trigger level value with clamping limits applied.</returns>
        private double LimitInternalTriggerLevel(TriggerSource triggerSource, double level)
        {
            double result = level;

            switch (triggerSource)
            {
                case TriggerSource.IFChan1ALevel:
                case TriggerSource.IFChan1BLevel:
                    {
                        // IFChan1 level sources are clamped to 0..1 V, the other internal sources
                        // to -1..1 V; external analog is not clamped.
                        if (result > 1.0)
                        {
                            result = 1.0;
                        }
                        else if (result < 0.0)
                        {
                            result = 0.0;
                        }
                        break;
                    }
                case TriggerSource.InternalA:
                case TriggerSource.InternalB:
                case TriggerSource.IFChan1AALevel:
                case TriggerSource.IFChan1ABLevel:
                case TriggerSource.IFChan1APair:
                case TriggerSource.IFChan1BPair:
                case TriggerSource.IFChan1ALow:
                case TriggerSource.IFChan1BLow:
                    {
                        if (result > 1.0)
                        {
                            result = 1.0;
                        }
                        else if (result < -1.0)
                        {
                            result = -1.0;
                        }
                        break;
                    }
                case TriggerSource.ExtAnalog:
                default:
                    {
                        // No action
                        break;
                    }
            }
            return result;
        }

        /// <summary>
        /// Get the trigger mode from the trigger configuration structure.
        /// </summary>
        /// <param name="trigConfig"></param>
        /// <returns></returns>
        private ReceiverChannel.TriggerModes GetTriggerMode(SacqTriggerConfig trigConfig)
        {
            switch (trigConfig.TriggerMode)
            {
                case TriggerModeEnum.First:
                    {
                        return ReceiverChannel.TriggerModes.First;

                    }
                case TriggerModeEnum.FirstAndLastDesense:
                    {
                        return ReceiverChannel.TriggerModes.FirstLastRapid;
                    }
                case TriggerModeEnum.All:
                    {
                        return ReceiverChannel.TriggerModes.All;
                    }
                // Unknown trigger modes fall back to First.
                default:
                    {
                        return ReceiverChannel.TriggerModes.First;
                    }
            }
        }

        /// <summary>
        /// Get the trigger mode modifier from the trigger configuration structure.
        /// </summary>
        /// <param name="trigConfig"></param>
        /// <returns></returns>
        private SyncScopes GetSyncScope(SacqTriggerConfig trigConfig)
        {
            switch (trigConfig.SyncScope)
            {
                case SacqTriggerConfig.SyncScopeType.Local:
                    {
                        return SyncScopes.Local;
                    }
                case SacqTriggerConfig.SyncScopeType.LocalMultiChannel:
                    {
                        return SyncScopes.LocalMultiChannel;
                    }
                case SacqTriggerConfig.SyncScopeType.Instrument:
                    {
                        return SyncScopes.Instrument;
                    }
                case SacqTriggerConfig.SyncScopeType.Global:
                    {
                        return SyncScopes.Global;
                    }
                // Unknown scopes fall back to Local.
                default:
                    {
                        return SyncScopes.Local;
                    }
            }
        }
    }
}
