/*
 * Routes the two inputs of the B2 receiver by writing bit patterns to two relay control latches
 * and a set of LED latches, and also defines the Probe data record. Bind must run first to bind
 * the latches and resolve the receiver objects from the HardwareManager. Init then forces a full
 * write of the both-inputs route, and later SetupInputSignalRoute calls compare each request
 * against shadow copies of the latch values and the stored mode, impedance and configuration
 * arrays. Each relay word is built from per-input lookup tables masked so that Input1 and Input2
 * fill disjoint bits, and any change of route queues a hardware settling delay.
 */
#pragma warning disable 1591
namespace HADS
{
    using System;
    using System.Linq;
    using System.Diagnostics;
    using Agilent.Physics;
    using Agilent.Physics.HardwareModels;
    using Agilent.Physics.Logging;
    using Agilent.Physics.DataModels;
    using Agilent.Physics.CorrectionModels;
    using Agilent.Physics.TickServices;
    using Agilent.Physics.SettlingTraceService;
    using Agilent.SAPhysics.BBIQ;
    using System.Data.SqlClient;
    using Agilent.PhysicsServices;                                      // For the GarbageCollectionInterface.

    /// <summary>
    /// for HADS named BBIQSignalRouteRev1
    /// </summary>
    public class BBIQSignalRouteRev1 : BBIQSignalRoute
    {
        #region Private Constants

        //      relay bit    : 12 11 10 9 8 7 6 5 4 3 2 1 0
        //      fault on     : Q  Q  Q  Q Q Q Q Q Q I I I I I
        private const int m_relayValueClearI = 284;               // Clear Only I goes to Fault 000100011100

        /// <summary>
        /// Mask ANDed with the Input1 value from GetRelayValue, so Input1 can only set bits 0, 1, 5
        /// and 6. The 284 mask keeps Input2 to bits 2, 3, 4 and 8, so the two ORed halves never
        /// overlap.
        /// </summary>
        private const int m_relayValueClearQ = 99;               // Clear Only Q goes to Fault 0001100011

        // Different bit numbers from above for 1360
        //      relay bit    : 14 13 12 11 10 9 8 7 6 5 4 3 2 1 0
        //      fault on      : Q Q Q Q Q  Q Q Q Q Q I I I I I I
        private const int m_spiRelayValueClearI = 3312;       // Clear Only I goes to Fault 110011110000

        /// <summary>
        /// Mask for the Input1 SPI pattern, keeping bits 0 to 3, 8 and 9. The 3312 mask keeps
        /// Input2 to bits 4 to 7, 10 and 11, so neither input's SPI bits can land on the other's.
        /// </summary>
        private const int m_spiRelayValueClearQ = 783;        // Clear Only Q goes to Fault 01100001111

        #endregion

        #region Public Fields
        /// <summary>
        /// Must be assigned before Bind, which binds it with no null check. Write it only through
        /// SetupInputSignalRoute so the shadow value stays in step with the hardware.
        /// </summary>
        public ManagedLatch RelayControlLatch;
        /// <summary>
        /// Same lifecycle as RelayControlLatch. It is written in the same call, right after the
        /// first latch.
        /// </summary>
        public ManagedLatch SpiRelayControlLatch;
        #endregion

        #region Private Fields

        /// <summary>
        /// Resolved by name in Bind and may be null. When it is null, route changes simply skip the
        /// receiver init and shutdown calls.
        /// </summary>
        private SigAcq.B2Receiver m_B2Receiver;
        /// <summary>
        /// Last word written to RelayControlLatch. It is used both to skip redundant writes and as
        /// one half of the transition value written before the new word.
        /// </summary>
        private int m_CurrentRelayControlLatchValue; // Shadow Copy of current latch value.
        /// <summary>
        /// Last word written to SpiRelayControlLatch, used the same way as the relay shadow above.
        /// </summary>
        private int m_CurrentSpiRelayControlLatchValue; // Shadow Copy of current latch value.

        /// <summary>
        /// Delay queued after every detected route change. It is stored in milliseconds and
        /// converted to whole microseconds when queued.
        /// </summary>
        private double m_RouteSettlingTimeInMilliSecs;

        #endregion

        #region Public Constructor

        /// <summary>
        /// Constructor for BBIQSignalRouteRev1  object
        /// </summary>
        public BBIQSignalRouteRev1()
        {
            // No hardware is touched here. The latches are assigned from outside and only become
            // usable after Bind.
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing BBIQSignalRouteRev1 object");
            PhysicsTrace.Trace(TraceEventType.Information, "Exit constructing BBIQSignalRouteRev1 object");
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns what this object last wrote, not a readback from the hardware.
        /// </summary>
        public int CurrentRelayControlLatchValue
        {
            get { return m_CurrentRelayControlLatchValue; } 
        }

        public int CurrentSpiRelayControlLatchValue
        {
            get { return m_CurrentSpiRelayControlLatchValue; } 
        }
        
        /// <summary>
        /// Read when a route change is queued, so a new value affects only later route changes.
        /// </summary>
        public double RouteSettlingTimeInMilliSecs
        {
            get { return m_RouteSettlingTimeInMilliSecs; }
            set { m_RouteSettlingTimeInMilliSecs = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Binds both relay latches and the LED latches to the hardware manager.
        /// SetupInputSignalRoute and SetLedLatches do nothing unless their latches report Bound.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            RelayControlLatch.Bind(hwMgr);
            SpiRelayControlLatch.Bind(hwMgr);

            IOnLedLatch.Bind(hwMgr);
            QOnLedLatch.Bind(hwMgr);

            IBarOnLedLatch.Bind(hwMgr);
            QBarOnLedLatch.Bind(hwMgr);

            CalOnLedLatch.Bind(hwMgr);
       
            // The as casts yield null when no object of the expected type is registered under the
            // name, instead of throwing.
            m_ReceiverApi = hwMgr.GetHardware("BBIQReceiverApiWrapper") as ReceiverApiWrapper;
            m_B2Receiver = hwMgr.GetHardware("B2Receiver") as SigAcq.B2Receiver;          

        } // End Bind

        /// <summary>
        /// init method
        /// </summary>
        public override void Init()
        {
            // Sync mode makes SetupInputSignalRoute write both latches even if the shadow values
            // already match, and it stops the receiver from being initialised or shut down.
            m_sync = true;

            // Reapplies the stored per-input configuration and impedance with both inputs enabled.
            // This needs m_InputConfiguration and m_InputImpedance to hold at least two entries.
            SetupInputSignalRoute(BBIQSignalRouteEnums.BBIQInputRouteEnum.BothInputs,
                                  m_InputConfiguration, m_InputImpedance);
            CalibratorOut = CalOutputEnum.None;

            // Sync is cleared afterwards, so later calls write only on change and may start or
            // stop the receiver.
            m_sync = false;

        } // End Init()

        /// <summary>
        /// Set's up the specified signal route for the B2 receiver.
        /// </summary>
        /// <param name="inputRoute"></param>
        /// <param name="inputConfiguration">Input Configuration</param>
        /// <param name="inputImpedance"></param>
        /// <returns></returns>
        public override bool SetupInputSignalRoute(BBIQSignalRouteEnums.BBIQInputRouteEnum inputRoute,
                                                   InputConfigEnum[] inputConfiguration,
                                                   InputImpedanceEnum[] inputImpedance)
        {
            // Stays false only when either relay latch is null or unbound, and then nothing is
            // written or recorded.
            bool success = false;

            if ((RelayControlLatch != null) && RelayControlLatch.Bound && (SpiRelayControlLatch != null) && SpiRelayControlLatch.Bound)
            {

                int relayValue = 0;
                int spiRelayValue = 0;

                switch (inputRoute)
                {
                    case BBIQSignalRouteEnums.BBIQInputRouteEnum.NoInputs:
                        // NoInputs keeps the current relay words, so no relay moves and both
                        // shadow comparisons below find no change.
                        relayValue = m_CurrentRelayControlLatchValue;  // Should leave it as-is
                        spiRelayValue = m_CurrentSpiRelayControlLatchValue;

                        // Shutdown happens only on the transition from an active route to
                        // NoInputs, and never during Init's sync pass.
                        if ((m_B2Receiver != null) && m_InputMode != BBIQSignalRouteEnums.BBIQInputRouteEnum.NoInputs && !m_sync)
                        {
                            m_B2Receiver.ShutDownHardware();
                        }
                        break;
                    case BBIQSignalRouteEnums.BBIQInputRouteEnum.Input1:
                    case BBIQSignalRouteEnums.BBIQInputRouteEnum.Input2:
                    case BBIQSignalRouteEnums.BBIQInputRouteEnum.BothInputs:

                        // The receiver is brought up only when leaving NoInputs. Switching between
                        // Input1, Input2 and BothInputs leaves it running.
                        if ((m_B2Receiver != null) && (m_InputMode == BBIQSignalRouteEnums.BBIQInputRouteEnum.NoInputs) && !m_sync)
                        {
                            m_B2Receiver.InitHardware();
                            m_B2Receiver.InitApi();
                        }

                        // Input1 and Input2 are both programmed from elements 0 and 1 whatever the
                        // route, so both arrays need at least two entries. Example: Input1 Fifty
                        // Differential gives 34 & 99 = 34, and Input2 Fifty SingleEnded gives 8 &
                        // 284 = 8, so relayValue = 42.
                        relayValue = m_relayValueClearQ & GetRelayValue(BBIQSignalRouteEnums.BBIQInputRouteEnum.Input1, inputImpedance[0], inputConfiguration[0]);
                        relayValue |= m_relayValueClearI & GetRelayValue(BBIQSignalRouteEnums.BBIQInputRouteEnum.Input2, inputImpedance[1], inputConfiguration[1]);
                        // The SPI word is built the same way from GetSpiRelayValue with the 783
                        // and 3312 masks.
                        spiRelayValue = m_spiRelayValueClearQ & GetSpiRelayValue(BBIQSignalRouteEnums.BBIQInputRouteEnum.Input1, inputImpedance[0], inputConfiguration[0]);
                        spiRelayValue |= m_spiRelayValueClearI & GetSpiRelayValue(BBIQSignalRouteEnums.BBIQInputRouteEnum.Input2, inputImpedance[1], inputConfiguration[1]);
                        break;
                }

                // Writes happen only when the word changes or during sync, so a repeated identical
                // request causes no latch traffic.
                if ((m_CurrentRelayControlLatchValue != relayValue) || m_sync)
                {
                    // The first write is the OR of the old and new words, so bits set in both stay
                    // set throughout and bits present only in the old word drop at the second
                    // write. Example: old 42, new 36 writes 46 first, then 36.
                    int tempLatch = (m_CurrentRelayControlLatchValue | relayValue); // Clear the latch
                    RelayControlLatch.Set(tempLatch);
                    m_CurrentRelayControlLatchValue = relayValue;
                    RelayControlLatch.Set(m_CurrentRelayControlLatchValue);         // Now with the new relay configuration
                }
                // Same two-step transition for the SPI latch, done after the relay latch has
                // reached its final value.
                if ((m_CurrentSpiRelayControlLatchValue != spiRelayValue) || m_sync)
                {
                    int tempLatch = (m_CurrentSpiRelayControlLatchValue | spiRelayValue); // Clear the latch
                    SpiRelayControlLatch.Set(tempLatch);
                    m_CurrentSpiRelayControlLatchValue = spiRelayValue;
                    SpiRelayControlLatch.Set(m_CurrentSpiRelayControlLatchValue);         // Now with the new SPI relay configuration
                }

                // Check to see if we need to queue up a settling time
                bool queueSettlingTime = false;

                // A settling delay is needed whenever the route itself changes, even if the relay
                // words came out the same.
                if (m_InputMode != inputRoute)
                {
                    queueSettlingTime = true;
                }
                else
                {
                    // Input mode the same, need to check each of the inputs
                    for (int i = 0; i < m_NumberOfInputs; i++)
                    {
                        // The loop stops at the first input whose impedance or configuration
                        // differs, so queueSettlingTime ends true if any input changed. It reads
                        // inputImpedance and inputConfiguration up to m_NumberOfInputs, so both
                        // arrays must be at least that long.
                        queueSettlingTime = !(m_InputImpedance[i] == inputImpedance[i]);
                        if (queueSettlingTime) break;

                        queueSettlingTime = !(m_InputConfiguration[i] == inputConfiguration[i]);
                        if (queueSettlingTime) break;
                    }
                }

                if (queueSettlingTime)
                {
                    // LEDs are updated only when a change is detected, so during Init they reflect
                    // the route only if it differs from the stored state.
                    SetLedLatches(inputRoute, inputConfiguration);
                    // The milliseconds are scaled to microseconds and truncated by the UInt32
                    // cast. For example, 2.5 ms queues 2500 µs.
                    HadsHardwareSettling.Instance.QueueSettlingTimeuSec((UInt32) (m_RouteSettlingTimeInMilliSecs*1000));
                    
                    // Update the state info
                    m_InputMode = inputRoute;

                    // The stored mode, impedance and configuration change only here. An unchanged
                    // request leaves them untouched, and later calls compare against these copies.
                    for(int i = 0; i < m_NumberOfInputs; i++)
                    {
                        m_InputImpedance[i] = inputImpedance[i];
                        m_InputConfiguration[i] = inputConfiguration[i];
                    }

                }

                // True means the latches were available, not that any relay actually changed.
                success = true;

            }
            
            return success;

        } // End SetupInputSignalRoute


        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the relay value for the specified inputRoute, impedance, and inputConfiguration.
        /// </summary>
        /// <param name="inputRoute"></param>
        /// <param name="impedance"></param>
        /// <param name="inputConfiguration"></param>
        /// <returns></returns>
        private int GetRelayValue(BBIQSignalRouteEnums.BBIQInputRouteEnum inputRoute, InputImpedanceEnum impedance, InputConfigEnum inputConfiguration)
        {
            // Any impedance or configuration not listed below leaves the value at 0, so that input
            // contributes no relay bits.
            int relayValue = 0;

            switch (inputRoute)
            {
                // Input1 codes: Fifty gives 32 (single-ended) or 34 (differential), and
                // UnNormalized gives 1 or 65. All of these fit inside the 99 mask used by the
                // caller.
                case BBIQSignalRouteEnums.BBIQInputRouteEnum.Input1:
                    switch (impedance)
                    {
                        case InputImpedanceEnum.Fifty:
                            switch (inputConfiguration)
                            {
                                case InputConfigEnum.SingleEnded:
                                    relayValue = 32;
                                    break;
                                case InputConfigEnum.Differential:
                                    relayValue = 34;
                                    break;
                            }
                            break;
                        case InputImpedanceEnum.UnNormalized:
                            switch (inputConfiguration)
                            {
                                case InputConfigEnum.SingleEnded:
                                    relayValue = 1;
                                    break;
                                case InputConfigEnum.Differential:
                                    relayValue = 65;
                                    break;
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                // Input2 codes: Fifty gives 8 or 264, and UnNormalized gives 4 or 20. All of these
                // fit inside the 284 mask.
                case BBIQSignalRouteEnums.BBIQInputRouteEnum.Input2:
                    switch (impedance)
                    {
                        case InputImpedanceEnum.Fifty:
                            switch (inputConfiguration)
                            {
                                case InputConfigEnum.SingleEnded:
                                    relayValue = 8;
                                    break;
                                case InputConfigEnum.Differential:
                                    relayValue = 264;
                                    break;
                            }
                            break;
                        case InputImpedanceEnum.UnNormalized:
                            switch (inputConfiguration)
                            {
                                case InputConfigEnum.SingleEnded:
                                    relayValue = 4;
                                    break;
                                case InputConfigEnum.Differential:
                                    relayValue = 20;
                                    break;
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    relayValue = 0;
                    break;

            }

            return relayValue;

        } // End GetRelayValue

         /// <summary>
        /// Gets the SPI relay value for the specified inputRoute, impedance, and inputConfiguration.
        /// </summary>
        /// <param name="inputMode"></param>
        /// <param name="impedance"></param>
        /// <param name="inputConfiguration"></param>
        /// <returns></returns>
        private int GetSpiRelayValue(BBIQSignalRouteEnums.BBIQInputRouteEnum inputMode, InputImpedanceEnum impedance, InputConfigEnum inputConfiguration)
        {
            // Returns 0 for unknown routes or unlisted impedance and configuration values. The
            // caller then masks the result, so only bits inside that input's mask reach the latch.
            int relayValue = 0;

            switch (inputMode)
            {
                case BBIQSignalRouteEnums.BBIQInputRouteEnum.Input1:
                    switch (impedance)
                    {
                        case InputImpedanceEnum.Fifty:
                            switch (inputConfiguration)
                            {
                                case InputConfigEnum.SingleEnded:
                                    // The sum here is 682. After the caller's AND with 783, 522
                                    // reaches the latch.
                                    relayValue = 528 + 128 + 16 + 8 + 2;
                                    break;
                                case InputConfigEnum.Differential:
                                    relayValue = 128 + 32 + 8 + 2;
                                    break;
                            }
                            break;
                        case InputImpedanceEnum.UnNormalized:
                            switch (inputConfiguration)
                            {
                                case InputConfigEnum.SingleEnded:
                                    relayValue = 512 + 128 + 32 + 8 + 1;
                                    break;
                                case InputConfigEnum.Differential:
                                    relayValue = 0 + 128 + 32 + 4 + 1;
                                    break;
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                case BBIQSignalRouteEnums.BBIQInputRouteEnum.Input2:
                    switch (impedance)
                    {
                        case InputImpedanceEnum.Fifty:
                            switch (inputConfiguration)
                            {
                                case InputConfigEnum.SingleEnded:
                                    // The sum here is 2218. After the caller's AND with 3312, 2208
                                    // reaches the latch.
                                    relayValue = 2048 + 128 + 32 + 8 + 2;
                                    break;
                                case InputConfigEnum.Differential:
                                    relayValue = 128 + 32 + 8 + 2;
                                    break;
                            }
                            break;
                        case InputImpedanceEnum.UnNormalized:
                            switch (inputConfiguration)
                            {
                                case InputConfigEnum.SingleEnded:
                                    relayValue = 2048 + 128 + 16 + 8 + 2;
                                    break;
                                case InputConfigEnum.Differential:
                                    relayValue = 0 + 64 + 16 + 8 + 2;
                                    break;
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    relayValue = 0;
                    break;

            }

            return relayValue;

        } // End GetSpiRelayValue

        /// <summary>
        /// Sets the LED latches.
        /// </summary>
        /// <param name="inputMode"></param>
        /// <param name="inputConfiguration"></param>
        private void SetLedLatches(BBIQSignalRouteEnums.BBIQInputRouteEnum inputMode,
                                   InputConfigEnum[] inputConfiguration)
        {
            // If any of the five LED latches is null or unbound, no LED changes at all, even
            // though this method sets only four of them.
            if ((IOnLedLatch != null) && IOnLedLatch.Bound && 
                (QOnLedLatch != null) && QOnLedLatch.Bound &&
                (IBarOnLedLatch != null) && IBarOnLedLatch.Bound && 
                (QBarOnLedLatch != null) && QBarOnLedLatch.Bound && 
                (CalOnLedLatch != null) && CalOnLedLatch.Bound)

            {
                switch (inputMode)
                {
                    case BBIQSignalRouteEnums.BBIQInputRouteEnum.BothInputs:
                        IOnLedLatch.Set((int) LedLatchControlEnum.ON);
                        QOnLedLatch.Set((int) LedLatchControlEnum.ON);
                        // With both inputs active, the IBar LED follows element 0 and the QBar LED
                        // follows element 1. A configuration value outside the two cases leaves
                        // that LED as it was.
                        switch (inputConfiguration[0])
                        {
                            case InputConfigEnum.Differential:
                                IBarOnLedLatch.Set((int) LedLatchControlEnum.ON);
                                break;
                            case InputConfigEnum.SingleEnded:
                                IBarOnLedLatch.Set((int) LedLatchControlEnum.OFF);
                                break;
                        }
                        switch (inputConfiguration[1])
                        {
                            case InputConfigEnum.Differential:
                                QBarOnLedLatch.Set((int) LedLatchControlEnum.ON);
                                break;
                            case InputConfigEnum.SingleEnded:
                                QBarOnLedLatch.Set((int) LedLatchControlEnum.OFF);
                                break;
                        }

                        break;
                    case BBIQSignalRouteEnums.BBIQInputRouteEnum.Input1:
                        IOnLedLatch.Set((int) LedLatchControlEnum.ON);
                        QOnLedLatch.Set((int) LedLatchControlEnum.OFF);
                        // Only element 0 is consulted for Input1, and QBar is forced off in both
                        // cases.
                        switch (inputConfiguration[0])
                        {
                            case InputConfigEnum.Differential:
                                IBarOnLedLatch.Set((int) LedLatchControlEnum.ON);
                                QBarOnLedLatch.Set((int) LedLatchControlEnum.OFF);
                                break;
                            case InputConfigEnum.SingleEnded:
                                IBarOnLedLatch.Set((int) LedLatchControlEnum.OFF);
                                QBarOnLedLatch.Set((int) LedLatchControlEnum.OFF);
                                break;
                        }

                        break;
                    case BBIQSignalRouteEnums.BBIQInputRouteEnum.Input2:
                        IOnLedLatch.Set((int) LedLatchControlEnum.OFF);
                        QOnLedLatch.Set((int) LedLatchControlEnum.ON);
                        // Only element 1 is consulted for Input2, and IBar is forced off in both
                        // cases.
                        switch (inputConfiguration[1])
                        {
                            case InputConfigEnum.Differential:
                                IBarOnLedLatch.Set((int) LedLatchControlEnum.OFF);
                                QBarOnLedLatch.Set((int) LedLatchControlEnum.ON);
                                break;
                            case InputConfigEnum.SingleEnded:
                                IBarOnLedLatch.Set((int) LedLatchControlEnum.OFF);
                                QBarOnLedLatch.Set((int) LedLatchControlEnum.OFF);
                                break;
                        }

                        break;
                    case BBIQSignalRouteEnums.BBIQInputRouteEnum.NoInputs:
                    // NoInputs and any unrecognised route turn off all four input LEDs, whatever
                    // the configuration array holds.
                    default:
                        IOnLedLatch.Set((int) LedLatchControlEnum.OFF);
                        QOnLedLatch.Set((int) LedLatchControlEnum.OFF);
                        IBarOnLedLatch.Set((int) LedLatchControlEnum.OFF);
                        QBarOnLedLatch.Set((int) LedLatchControlEnum.OFF);
                        break;

                }
            }
        }
        #endregion
    }

    #region Public Data Models

    /// <summary>
    /// Public-field record of one probe's identity and calibration parameters, with a full
    /// constructor, a copy constructor, a placeholder default and a field-wise comparison.
    /// </summary>
    public class Probe
    {
        #region Public Static Fields

        public const int InvalidProbeOffsetDac = -99999999;

        #endregion
        /// <summary>
        /// May be null, as the default constructor sets it. Equals compares it with the static
        /// object.Equals, which accepts nulls on either side.
        /// </summary>
        public Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters Key; // not usually used - but give it for now
        public int Id;
        public string Model;
        public string SerialNumber;
        public double NominalAttenuation;
        public double Attenuation;
        public string Coupling;
        public bool Differential;
        public double Impedance;
        public bool OffsetEnabled;
        public double Offset;
        public double Calibrated;
        public string Description;

        #region Public Constructors

        public Probe(Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key, int id, string model, string serialNumber,
                     double nominalAttenuation, double attenuation, string coupling,
                     bool differential, double impedance, bool offsetEnabled,
                     double offset, double calibrated, string description)
        {
            Key = key;   // not usually used - but give it for now
            Id = id;
            Model = model;
            SerialNumber = serialNumber;
            NominalAttenuation = nominalAttenuation;
            Attenuation = attenuation;
            Coupling = coupling;
            Differential = differential;
            Impedance = impedance;
            OffsetEnabled = offsetEnabled;
            Offset = offset;
            Calibrated = calibrated;
            Description = description;
        }

        /// <summary>
        /// Assigns each of the thirteen fields from the source probe one by one. The source must
        /// not be null.
        /// </summary>
        public Probe(Probe input)
        {
            Key = input.Key;
            Id = input.Id;
            Model = input.Model;
            SerialNumber = input.SerialNumber;
            NominalAttenuation = input.NominalAttenuation;
            Attenuation = input.Attenuation;
            Coupling = input.Coupling;
            Differential = input.Differential;
            Impedance = input.Impedance;
            OffsetEnabled = input.OffsetEnabled;
            Offset = input.Offset;
            Calibrated = input.Calibrated;
            Description = input.Description;
        }

        /// <summary>
        /// Placeholder probe: numbers are zero, strings are "None" and Key is null, so Equals can
        /// call Coupling and Description without hitting a null.
        /// </summary>
        public Probe()
        {
            Key = null;
            Id = 0;
            Model = "None";
            SerialNumber = "None";
            NominalAttenuation = 0;
            Attenuation = 0;
            Coupling = "None";
            Differential = false;
            Impedance = 0;
            OffsetEnabled = false;
            Offset = 0;
            Calibrated = 0;
            Description = "None";
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// An overload, not an override of object.Equals(object), so collections and calls typed as
        /// object do not use it. It throws if input is null or if input's Coupling or Description
        /// is null.
        /// </summary>
        public virtual bool Equals(Probe input)
        {
            // Id, Model and SerialNumber are not compared, so two physical probes with identical
            // settings count as equal. Doubles are compared exactly.
            bool answer = Equals(input.Key, Key) &&
                          (input.NominalAttenuation == NominalAttenuation) &&
                          (input.Attenuation == Attenuation) &&
                          (input.Coupling.Equals(Coupling)) &&
                          (input.Differential == Differential) &&
                          (input.Impedance == Impedance) &&
                          (input.OffsetEnabled == OffsetEnabled) &&
                          (input.Offset == Offset) &&
                          (input.Calibrated == Calibrated) &&
                          (input.Description.Equals(Description));
            return answer;
        }

        #endregion
    }

    #endregion // PublicDataModels
}
