using System;
using System.Diagnostics;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.BBIQ;
using Agilent.SAPhysics.Interfaces19;
using System.Threading;
using Agilent.CommonBaseband.HWControl; //circular reference btwn this and HW
using BBIQInputRouteEnum = HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum;
using BBIQInputEnum = HADS.BBIQSignalRouteEnums.BBIQInputEnum;

namespace HADS
{
    /// <summary>
    /// This class defines the signal route for BB IQ signals.
    /// </summary>
    public class BBIQSignalRoute : LogicalMeasHW, IBBIQSignalRoute
    {
        #region latches
        public ManagedLatch PositiveTerminationControlLatch;
        public ManagedLatch NegativeTerminationControlLatch;
        public ManagedLatch IQPositive50PathControlLatch;
        public ManagedLatch IQNegative50PathControlLatch;
        public ManagedLatch IPositiveInputControlLatch;
        public ManagedLatch QPositiveInputControlLatch;
        public ManagedLatch NegativeInputControlLatch;
        public ManagedLatch IAttenuatorControlLatch;
        public ManagedLatch IAttenuatorBypassControlLatch;

        // The following latches are the drive signals to
        // the LEDs on the Arkansas panel that indicate the
        // current active input route.
        public ManagedLatch IOnLedLatch;
        public ManagedLatch QOnLedLatch;
        public ManagedLatch IBarOnLedLatch;
        public ManagedLatch QBarOnLedLatch;

        // The following latch is the drive signal
        // that indicates calibration is active.
        public ManagedLatch CalOnLedLatch;
        #endregion

        //Input Channel Signals
        protected ReceiverApiWrapper m_ReceiverApi;
        protected BBIQInputRouteEnum m_InputMode;
        protected InputConfigEnum[] m_InputConfiguration;
        protected InputImpedanceEnum[] m_InputImpedance;
        protected CalOutputEnum m_CalibratorOut;
        protected int m_NumberOfInputs;

        //device instances
        private BasicSwitch m_BBIQMuxIEnable = null;
        private BasicSwitch m_BBIQMuxQEnable = null;
        private BasicMux m_BBIQMuxI = null;
        private BasicMux m_BBIQMuxQ = null;
        private Dac16Bit m_BBIQVoltageThresholdPosDac = null;
        private Dac16Bit m_BBIQVoltageThresholdNegDac = null;

        //Current input mode and configuration
        private InputConfigEnum m_inputConfigurationState;

        //Calibrator settling variable
        private int m_CalibratorSettlingInMilliSecs;


        /// <summary>
        /// CTOR
        /// </summary>
        public BBIQSignalRoute()
        {
            m_NumberOfInputs = 2;

            PhysicsTrace.Trace(TraceEventType.Information, "Constructing BBIQSignalRoute object");
            m_InputConfiguration = (InputConfigEnum[])Array.CreateInstance(typeof(InputConfigEnum), m_NumberOfInputs);
            m_InputImpedance = (InputImpedanceEnum[])Array.CreateInstance(typeof(InputImpedanceEnum), m_NumberOfInputs);
            // These defaults are the state Init pushes to hardware through SetupInputSignalRoute,
            // so they decide the power-up configuration.
            for (int ii = 0; ii < m_NumberOfInputs; ii++)
            {
                m_InputConfiguration[ii] = InputConfigEnum.Differential;	// should match what is in Init()
                m_InputImpedance[ii] = InputImpedanceEnum.Z50;								// should match what is in Init()
            }
            PhysicsTrace.Trace(TraceEventType.Information, "Exit constructing BBIQSignalRoute object");
            return;
        }


        #region Properties

        /// <summary>
        /// Returns the current input mode.
        /// </summary>
        public BBIQInputRouteEnum InputMode
        {
            get { return m_InputMode; }
        }

        /// <summary>
        /// Returns the current input configuration setting.
        /// </summary>
        public InputConfigEnum[] InputConfiguration
        {
            // This returns the live array, not a copy, so a caller that writes into it changes
            // this object's state without touching hardware.
            get { return m_InputConfiguration; }
        }

        /// <summary>
        /// Returns the current input impedance setting.
        /// </summary>
        public InputImpedanceEnum[] InputImpedance
        {
            get { return m_InputImpedance; }
        }

        /// <summary>
        /// Returns the number of inputs.
        /// </summary>
        public int NumberOfInputs
        {
            get { return m_NumberOfInputs; }
        }

        /// <summary>
        /// Returns the number input ports.
        /// </summary>
        public int NumberOfInputPorts
        {
            // Each input has a positive and a negative connector, so 2 inputs give 4 ports.
            get { return (2 * m_NumberOfInputs); }
        }


        /// <summary>
        /// Gets/sets the calibrator amplitude and pass= printing if new value is different.
        /// </summary>
        public CalOutputEnum CalibratorOut
        {
            get { return m_CalibratorOut; }
            set
            {
                //only configure hardware if sync, or the new value is 
                //different from the latched value
                if (value != m_CalibratorOut || m_sync)
                {
                    // If the receiver API or the cal LED latch is not available, the hardware is
                    // left alone but m_CalibratorOut is still updated below, so the property can
                    // report a state that was never applied.
                    if( m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null && 
                        CalOnLedLatch != null && CalOnLedLatch.Bound ) 
                    {
                        // Off and DCReference both write a period of 0. They differ only in the
                        // LED, which is lit for DC so the panel shows calibration as active.
                        switch (value)
                        {
                            case CalOutputEnum.Off:
                                (m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).CalOutPeriod = 0u;
                                CalOnLedLatch.Set((int)BBIQLED.Off);
                                break;
                            case CalOutputEnum.AmplitudeReference50MHz:
                                (m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).CalOutPeriod = 50000u;
                                CalOnLedLatch.Set((int)BBIQLED.On);
                                break;
                            case CalOutputEnum.ResponseReference26500MHz:
                                (m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).CalOutPeriod = 901u;
                                CalOnLedLatch.Set((int)BBIQLED.On);
                                break;
                            case CalOutputEnum.ResponseReference30MHz:
                                (m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).CalOutPeriod = 200u;
                                CalOnLedLatch.Set((int)BBIQLED.On);
                                break;
                            case CalOutputEnum.DCReference:
                                (m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).CalOutPeriod = 0u;
                                CalOnLedLatch.Set((int)BBIQLED.On);
                                break;
                            default:
                                break;
                        }//switch

                        // need to manually call Apply() because calOutPeriod is a "silent" property
                        m_ReceiverApi.ReceiverApi.Apply(true);

                        // This blocks the calling thread for the whole settling time on every
                        // change. A value of 0 skips the wait; a negative value other than
                        // Timeout.Infinite makes Thread.Sleep throw.
                        Thread.Sleep(m_CalibratorSettlingInMilliSecs);
                    }
                    m_CalibratorOut = value;
                }//if
             
            }
        }


        /// <summary>
        /// Gets or sets the calibrator Settling time in milliseconds.  Written as part of quality.
        /// </summary>
        public int CalibratorSettlingInMilliSecs
        {
            get { return m_CalibratorSettlingInMilliSecs; }
            set { m_CalibratorSettlingInMilliSecs = value; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// BIND method for binding the object with the hardware manager. This method 
        /// is implemented by all logical hardware objects in the LogicalHardware project.
        /// This is the entry point for physics code and will pass handles to logical objects.
        /// </summary>
        /// <param name="hwMgr">The ref to the hardware manager.</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // Bind the ManagedLatches - Assign the latch to hardware.
            PositiveTerminationControlLatch.Bind(hwMgr);
            NegativeTerminationControlLatch.Bind(hwMgr);
            IQPositive50PathControlLatch.Bind(hwMgr);
            IQNegative50PathControlLatch.Bind(hwMgr);
            IPositiveInputControlLatch.Bind(hwMgr);
            QPositiveInputControlLatch.Bind(hwMgr);
            NegativeInputControlLatch.Bind(hwMgr);
            IAttenuatorControlLatch.Bind(hwMgr);
            IAttenuatorBypassControlLatch.Bind(hwMgr);
            IOnLedLatch.Bind(hwMgr);
            QOnLedLatch.Bind(hwMgr);
            IBarOnLedLatch.Bind(hwMgr);
            QBarOnLedLatch.Bind(hwMgr);
            CalOnLedLatch.Bind(hwMgr);


            // Get the objects from the Logical_Hardware.dll

            m_BBIQMuxIEnable = hwMgr.GetHardware("BBIQMuxIEnable") as BasicSwitch;
            m_BBIQMuxQEnable = hwMgr.GetHardware("BBIQMuxQEnable") as BasicSwitch;
            m_BBIQMuxI = hwMgr.GetHardware("BBIQMuxI") as BasicMux;
            m_BBIQMuxQ = hwMgr.GetHardware("BBIQMuxQ") as BasicMux;

            m_BBIQVoltageThresholdPosDac = hwMgr.GetHardware("BBIQVoltageThresholdPosDac") as Dac16Bit;
            m_BBIQVoltageThresholdNegDac = hwMgr.GetHardware("BBIQVoltageThresholdNegDac") as Dac16Bit;
            m_ReceiverApi = hwMgr.GetHardware("BBIQReceiverApiWrapper") as ReceiverApiWrapper;
        }


        /// <summary>
        /// INIT method for initiating the object state.
        /// </summary>
        public override void Init()
        {
            // sync is used for futureproofing in the event that
            // we need to resync hardware state in code.
            m_sync = true;

            if (m_BBIQVoltageThresholdPosDac != null)
            {
                m_BBIQVoltageThresholdPosDac.CurrentDacValue = 28544;
            }
            if (m_BBIQVoltageThresholdNegDac != null)
            {
                m_BBIQVoltageThresholdNegDac.CurrentDacValue = 21632;
            }

            // Both 50 ohm path latches are set to 1 here; SetImpedanceLatches then sets them from
            // the impedances below.
            if (IQPositive50PathControlLatch != null && IQPositive50PathControlLatch.Bound)
            {
                IQPositive50PathControlLatch.Set(1);
            }
            if (IQNegative50PathControlLatch != null && IQNegative50PathControlLatch.Bound)
            {
                IQNegative50PathControlLatch.Set(1);
            }

            // Set initial signal route
            SetupInputSignalRoute(
                BBIQInputRouteEnum.BothInputs,
                m_InputConfiguration,
                m_InputImpedance
                );

            // Set calibrator output off
            CalibratorOut = CalOutputEnum.Off;

            // Done with sync
            m_sync = false;
        }


        /// <summary>
        /// This method is used by the BBIQ object to configure the signal route hardware, according to the InputModeEnum
        /// and InputConfigEnum that have been passed into the method.
        /// </summary>
        /// <param name="inputMode">An array of inputMode for ports I & Q.</param>
        /// <param name="inputConfiguration">An array of input configuration for ports I & Q.</param>
        /// <param name="inputImpedance">An array of input impedance for ports I & Q.</param>
        /// <returns>True if able to setup the input signal route.</returns>
        public bool SetupInputSignalRoute(
            InputModeEnum[] inputMode,
            InputConfigEnum[] inputConfiguration,
            InputImpedanceEnum[] inputImpedance)
        {
            int inputModeAllChan = 0;
            if (inputMode != null && inputMode.Length >= m_NumberOfInputs)
            {
                for (int chan = 0; chan < m_NumberOfInputs; chan++)
                {
                    if (inputMode[chan] == InputModeEnum.InMode_Off)
                    {
                        inputModeAllChan = (int)BBIQInputRouteEnum.NoInputs;
                        break;
                    }
                    else if (inputMode[chan] == InputModeEnum.InMode_I)
                    {
                        inputModeAllChan |= (int)BBIQInputRouteEnum.Input1;
                    }
                    else if (inputMode[chan] == InputModeEnum.InMode_Q)
                    {
                        inputModeAllChan |= (int)BBIQInputRouteEnum.Input2;
                    }
                }
            }
            // The cast does not check that the value is a defined route. SetInputLatches sends any
            // value it has no case for to the default branch, which turns both inputs off.
            BBIQInputRouteEnum inputRoute = (BBIQInputRouteEnum)inputModeAllChan;

            return this.SetupInputSignalRoute(inputRoute, inputConfiguration, inputImpedance);
        }

        /// <summary>
        /// This method is used by the BBIQ object to configure the signal route hardware, 
        /// according to the BBIQInputRouteEnum and InputConfigEnum that have been passed
        /// into the method.
        /// </summary>
        /// <param name="inputRoute">A BBIQInputRouteEnum method.</param>
        /// <param name="inputConfiguration">An array of input configuration for ports I & Q.</param>
        /// <param name="inputImpedance">An array of input impedance for ports I & Q.</param>
        /// <returns>True if able to setup the input signal route.</returns>
        public virtual bool SetupInputSignalRoute(
            BBIQInputRouteEnum inputRoute,
            InputConfigEnum[] inputConfiguration,
            InputImpedanceEnum[] inputImpedance
           )
        {
            bool success = false;

            // BBIQMux configuration.
            if (m_BBIQMuxIEnable != null &&
                m_BBIQMuxQEnable != null &&
                m_BBIQMuxI != null &&
                m_BBIQMuxQ != null
                )
            {
                m_BBIQMuxIEnable.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                m_BBIQMuxI.CurrentMuxValue = 3; // Position 3 selects the IOut to the BBSamplers.

                m_BBIQMuxQEnable.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                m_BBIQMuxQ.CurrentMuxValue = 3; // Position 3 selects the QOut to the BBSamplers.
            }

            if (PositiveTerminationControlLatch != null &&
                PositiveTerminationControlLatch.Bound &&
                NegativeTerminationControlLatch != null &&
                NegativeTerminationControlLatch.Bound
                )
            {
                // Enable the termination at both front panel connectors.
                // These switches provide a ground return path for the input terminals.
                // Added delay to be sure the change takes effect.
                PositiveTerminationControlLatch.Set((int)PositiveInputTermination.On);
                NegativeTerminationControlLatch.Set((int)NegativeInputTermination.On);
                // A 1 ms wait so the termination change takes effect before the input latches are
                // switched.
                Thread.Sleep(1);
            }

            // These calls must run in this order. SetInputLatches and SetDifferentialLatch update
            // m_InputMode and m_inputConfigurationState, and SetLedLatches reads those cached
            // fields rather than the arguments. If a latch group is not bound, its field is not
            // updated and the LEDs show the previous state.
            SetInputLatches(inputRoute);
            SetDifferentialLatch(inputConfiguration);
            SetImpedanceLatches(inputImpedance);
            SetLedLatches(m_InputMode, m_inputConfigurationState);

            // The attenuator is turned off and bypassed for now
            // This is because the attenuator is now part of the PreFilter assembly
            if (IAttenuatorControlLatch != null &&
                IAttenuatorControlLatch.Bound &&
                IAttenuatorBypassControlLatch != null &&
                IAttenuatorBypassControlLatch.Bound)
            {
                IAttenuatorControlLatch.Set((int)BBAttenuatorControl.Off);
                IAttenuatorBypassControlLatch.Set((int)BBAttenuatorBypassControl.Bypass);
            }
            // This always returns true, even when some or all of the hardware was skipped because
            // it was unbound or missing.
            success = true;

            return success;
        }

        /// <summary>
        /// Generates a "unique" hash key based on the passed in values.
        /// </summary>
        /// <param name="input">Indicates which input is included.</param>
        /// <param name="impedance">Indicates the input impedance.</param>
        /// <param name="gain">Indicates the gain.</param>
        /// <returns>Returns a "unique" hash key based on the passed in values.</returns>
        public int GenerateHashKey(
            BBIQInputEnum input,
            InputImpedanceEnum impedance,
            double gain
           )
        {
            // The input sits in bit 0 and above, the impedance in bit 2 and above, and the gain in
            // bit 3 and above. The gain is truncated toward zero before shifting. For example,
            // gain 2.7, impedance 1 and input 1 give (2<<3)|(1<<2)|1 = 16|4|1 = 21. The key is
            // only unique if input fits in 2 bits and impedance in 1 bit; wider values overlap the
            // next field.
            int key = ((int)gain << 3) |
                      ((int)impedance << 2) |
                      (int)input;
            return key;
        }

        #region Private Methods

        /// <summary>
        /// Sets/activates the appropriate latch(es) meant to control signal routing for the input.
        /// </summary>
        /// <param name="inputRoute">Indicates the input route to be used.</param>
        private void SetInputLatches(BBIQInputRouteEnum inputRoute)
        {
            if (IPositiveInputControlLatch != null &&
                IPositiveInputControlLatch.Bound &&
                QPositiveInputControlLatch != null &&
                QPositiveInputControlLatch.Bound
                )
            {
                // The latches are only rewritten when the route changes or during sync.
                // m_InputMode only changes when the latches are bound, so an unbound call leaves
                // the old route cached.
                if (inputRoute != m_InputMode || m_sync)
                {
                    switch (inputRoute)
                    {
                        case BBIQInputRouteEnum.BothInputs:
                            IPositiveInputControlLatch.Set((int)BBIQInputSigExtControl.On);
                            QPositiveInputControlLatch.Set((int)BBIQInputSigExtControl.On);
                            break;
                        case BBIQInputRouteEnum.Input1:
                            IPositiveInputControlLatch.Set((int)BBIQInputSigExtControl.On);
                            QPositiveInputControlLatch.Set((int)BBIQInputSigExtControl.Off);
                            break;
                        case BBIQInputRouteEnum.Input2:
                            IPositiveInputControlLatch.Set((int)BBIQInputSigExtControl.Off);
                            QPositiveInputControlLatch.Set((int)BBIQInputSigExtControl.On);
                            break;
                        case BBIQInputRouteEnum.NoInputs:
                        default:
                            IPositiveInputControlLatch.Set((int)BBIQInputSigExtControl.Off);
                            QPositiveInputControlLatch.Set((int)BBIQInputSigExtControl.Off);
                            break;
                    }
                    m_InputMode = inputRoute;
                }
            }
        }

        /// <summary>
        /// This method is used by the BBIQ object to configure the differential latch hardware, 
        /// according to the differential enum that have been passed into the method.
        /// </summary>
        /// <param name="inputConfiguration"></param>
        private void SetDifferentialLatch(InputConfigEnum[] inputConfiguration)
        {
            if (NegativeInputControlLatch != null &&
                NegativeInputControlLatch.Bound
                )
            {
                // Zero is used as the single-ended value here. If any channel is Differential the
                // whole input becomes differential, because there is a single shared
                // negative-input latch. A null or short array selects the zero value.
                InputConfigEnum inputConfigAll = 0;
                if (inputConfiguration != null && inputConfiguration.Length >= m_NumberOfInputs)
                {
                    for (int chan = 0; chan < m_NumberOfInputs; chan++)
                    {
                        if (inputConfiguration[chan] == InputConfigEnum.Differential)
                        {
                            inputConfigAll = InputConfigEnum.Differential;
                            break;
                        }
                    }
                }
                if (inputConfigAll != m_inputConfigurationState || m_sync)
                {
                    if (inputConfigAll == InputConfigEnum.Differential)
                    {
                        NegativeInputControlLatch.Set((int)BBIQInputSigExtControl.On);
                    }
                    else
                    {
                        NegativeInputControlLatch.Set((int)BBIQInputSigExtControl.Off);
                    }
                    m_inputConfigurationState = inputConfigAll;
                    // After a change, every channel's cached configuration is overwritten with the
                    // shared state, so a mixed request is stored as all Differential.
                    for (int chan = 0; chan < m_NumberOfInputs; chan++)
                    {
                        m_InputConfiguration[chan] = m_inputConfigurationState;
                    }
                }
            }
        }


        /// <summary>
        /// This method is used by the BBIQ object to configure the impedance latch hardware, 
        /// according to the impedance enum that have been passed into the method.
        /// </summary>
        /// <param name="inputImpedance">Array of input impedances.</param>
        private void SetImpedanceLatches(InputImpedanceEnum[] inputImpedance)
        {
            if (IQPositive50PathControlLatch != null &&
                IQPositive50PathControlLatch.Bound &&
                IQNegative50PathControlLatch != null &&
                IQNegative50PathControlLatch.Bound &&
                inputImpedance != null &&
                inputImpedance.Length >= m_NumberOfInputs
                )
            {
                // The two 50 ohm path latches serve both inputs, so the 50 ohm path (1) is kept
                // only while every input asks for 50 ohm.
                int path50 = 1;
                for (int chan = 0; chan < m_NumberOfInputs; chan++)
                {
                    // If the array is null or shorter than the number of inputs, the whole update
                    // is skipped and the old impedances are kept.
                    if (inputImpedance[chan] != m_InputImpedance[chan] || m_sync)
                    {
                        m_InputImpedance[chan] = inputImpedance[chan];
                    }
                    if (m_InputImpedance[chan] != InputImpedanceEnum.Z50)
                    {
                        path50 = 0;
                    }
                }
                IQPositive50PathControlLatch.Set(path50);
                IQNegative50PathControlLatch.Set(path50);
            }
        }

        /// <summary>
        /// This method is used by the BBIQ object to configure the LED latch hardware, 
        /// according to the input mode, config and impedence that have been passed
        /// into the method.
        /// </summary>
        /// <param name="inputMode">Input mode (inputs "on").</param>
        /// <param name="inputConfiguration">Input configuration single-ended v differential.</param>
        private void SetLedLatches(BBIQInputRouteEnum inputMode, InputConfigEnum inputConfiguration)
        {
            // All five LED latches must be bound, including CalOnLedLatch even though it is not
            // written here. Otherwise no LED is updated.
            if (IOnLedLatch != null &&
                IOnLedLatch.Bound &&
                QOnLedLatch != null &&
                QOnLedLatch.Bound &&
                IBarOnLedLatch != null &&
                IBarOnLedLatch.Bound &&
                QBarOnLedLatch != null &&
                QBarOnLedLatch.Bound &&
                CalOnLedLatch != null &&
                CalOnLedLatch.Bound
               )
            {
                switch (inputMode)
                {
                    case BBIQInputRouteEnum.BothInputs:
                        IOnLedLatch.Set((int)BBIQLED.On);
                        QOnLedLatch.Set((int)BBIQLED.On);
                        // An input's bar LED is lit only when that input is on and the
                        // configuration is differential. A configuration value other than these
                        // two leaves the bar LEDs unchanged.
                        switch (inputConfiguration)
                        {
                            case InputConfigEnum.Differential:
                                IBarOnLedLatch.Set((int)BBIQLED.On);
                                QBarOnLedLatch.Set((int)BBIQLED.On);
                                break;
                            case InputConfigEnum.SingleEnded:
                                IBarOnLedLatch.Set((int)BBIQLED.Off);
                                QBarOnLedLatch.Set((int)BBIQLED.Off);
                                break;
                        }
                        break;
                    case BBIQInputRouteEnum.Input1:
                        IOnLedLatch.Set((int)BBIQLED.On);
                        QOnLedLatch.Set((int)BBIQLED.Off);
                        switch (inputConfiguration)
                        {
                            case InputConfigEnum.Differential:
                                IBarOnLedLatch.Set((int)BBIQLED.On);
                                QBarOnLedLatch.Set((int)BBIQLED.Off);
                                break;
                            case InputConfigEnum.SingleEnded:
                                IBarOnLedLatch.Set((int)BBIQLED.Off);
                                QBarOnLedLatch.Set((int)BBIQLED.Off);
                                break;
                        }
                        break;
                    case BBIQInputRouteEnum.Input2:
                        IOnLedLatch.Set((int)BBIQLED.Off);
                        QOnLedLatch.Set((int)BBIQLED.On);
                        switch (inputConfiguration)
                        {
                            case InputConfigEnum.Differential:
                                IBarOnLedLatch.Set((int)BBIQLED.Off);
                                QBarOnLedLatch.Set((int)BBIQLED.On);
                                break;
                            case InputConfigEnum.SingleEnded:
                                IBarOnLedLatch.Set((int)BBIQLED.Off);
                                QBarOnLedLatch.Set((int)BBIQLED.Off);
                                break;
                        }
                        break;
                    case BBIQInputRouteEnum.NoInputs:
                    default:
                        IOnLedLatch.Set((int)BBIQLED.Off);
                        QOnLedLatch.Set((int)BBIQLED.Off);
                        switch (inputConfiguration)
                        {
                            case InputConfigEnum.Differential:
                                IBarOnLedLatch.Set((int)BBIQLED.Off);
                                QBarOnLedLatch.Set((int)BBIQLED.Off);
                                break;
                            case InputConfigEnum.SingleEnded:
                                IBarOnLedLatch.Set((int)BBIQLED.Off);
                                QBarOnLedLatch.Set((int)BBIQLED.Off);
                                break;
                        }
                        break;
                }
            }
        }
        #endregion
        #endregion
    }
}
