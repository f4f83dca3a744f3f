/*
 * Drives a calibration signal source through hardware latches. The CalSignalState setter sends
 * each on or off request, keyed by CalSignalSelection, to one of three helpers. Each helper sets
 * the output and switch latches and the alignment sequence generator, and sets a settling time
 * that the setter then queues. Drive levels pass straight through latches, which read 0 and ignore
 * writes when missing or unbound, while signals this class does not drive answer -1. Bind binds
 * the latches, finds the sequence generator and subscribes to two cal files whose row changes
 * update levels and targets, and Init then forces a no-signal state.
 */
using System;

using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// Summary description for CalSignalsLite.
    /// </summary>
    public class CalSignalsLite : CalSignals
    {
        /// <summary>
        /// Volts per ADC count: a full-scale count of 4095 gives 4095 × 0.00122073 ≈ 4.999 V, and
        /// 2048 gives about 2.5 V.
        /// </summary>
        private const double DiagMuxCal50ALCVoltageScaling	= 0.00122073;// 12 bit, 0-5V
        /// <summary>
        /// Mux selection that ReadDiagADC sets before reading the ALC drive voltage; the detector
        /// uses 27 below with the same scale.
        /// </summary>
        private const int DiagMuxCal50ALCLatchValue			= 31;

        private const double DiagMuxCal50DetVoltageScaling	= 0.00122073; // 12 bit, 0-5V
        private const int DiagMuxCal50DetLatchValue			= 27;

        /// <summary>
        /// Latches bound by this class's Bind, all except DiagADCChan3Latch, which only the derived
        /// ReadDiagADC reads; only Cal50or22pt5SwitchLatch and the drive-level latch are
        /// null-checked before use.
        /// </summary>
        public ManagedLatch Cal22pt5ALCDriveLevelLatch;
        public ManagedLatch Cal50or22pt5SwitchLatch;
        public ManagedLatch Cal50OutputLatch;
        public ManagedLatch DiagADCChan3Latch;
        public ManagedLatch DiagADCChan0Latch;

        /// <summary>
        /// Last requested on/off state; the CalSignalState setter compares against it and skips
        /// repeat writes unless m_sync is set.
        /// </summary>
        private bool m_CalSignalState               = false;
        /// <summary>
        /// Drive target taken from row 1 of the 50 MHz cal file and pushed again by Init; it stays
        /// 0 until that row is reported.
        /// </summary>
        private int m_Cal50ALCDriveLevelTarget;
        /// <summary>
        /// Queued after every on/off change; the helpers set it to 8 and the CalNoSignal case sets
        /// 0 before the setter reads it.
        /// </summary>
        private uint m_CalSwitchSettlingTimeInMilliSecs = 8;
        /// <summary>
        /// Amplitude targets start at 45.0 until row 2 of the matching cal file reports a value.
        /// </summary>
        private double m_Cal50MHzAmplitudeTarget    = 45.0;
        private double m_Cal22Pt5MHzAmplitudeTarget = 45.0;

        /// <summary>
        /// Set by Bind through an as cast, so it is null when no SequenceGenerator of this type
        /// exists; every use here checks for null.
        /// </summary>
        protected AlignmentSequenceGenerator m_alignmentSequenceGenerator = null;

        #region Properties
        /// <summary>
        /// Writes hardware only when the state changes or m_sync forces it. The helper runs before
        /// the queue call so that it can set CalSwitchSettlingTimeInMilliSecs first. With this
        /// class's helpers that queues 0 ms for CalNoSignal and 8 ms for the handled signal types.
        /// </summary>
        public override bool CalSignalState
        {
            get { return m_CalSignalState; }
            set
            {
                if (m_CalSignalState != value || m_sync)
                {
                    m_CalSignalState = value;
                    if (m_CalSignalState)
                    {
                        // enable the signal
                        enableCalSignal(CalSignalSelection);
                        HadsHardwareSettling.Instance.QueueSettlingTimemSec(CalSwitchSettlingTimeInMilliSecs);
                    }
                    else
                    {
                        disableCalSignal(CalSignalSelection);
                        HadsHardwareSettling.Instance.QueueSettlingTimemSec(CalSwitchSettlingTimeInMilliSecs);
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 when the latch is missing or unbound. The setter writes 0 and pauses via
        /// SystemTimer.Tarry(2e-6) before writing the new value, so the latch passes through zero
        /// on every change.
        /// </summary>
        public virtual int Cal22pt5CombDriveLevel
        {
            get
            {
                int b = 0;
                if ((Cal22pt5ALCDriveLevelLatch != null) && (Cal22pt5ALCDriveLevelLatch.Bound))
                {
                    Cal22pt5ALCDriveLevelLatch.Get(ref b);
                }
                return b;
            }
            set
            {
                if ((Cal22pt5ALCDriveLevelLatch != null) && (Cal22pt5ALCDriveLevelLatch.Bound))
                {
                    Cal22pt5ALCDriveLevelLatch.Set(0);
                    SystemTimer.Tarry(2e-6);
                    Cal22pt5ALCDriveLevelLatch.Set(value);
                }
            }
        }

        public override UInt32 CalSwitchSettlingTimeInMilliSecs
        {
            get { return m_CalSwitchSettlingTimeInMilliSecs; }
            set { m_CalSwitchSettlingTimeInMilliSecs = value; }
        }

        /// <summary>
        /// Same null and Bound guards as the 22.5 MHz level, but the new value is written directly
        /// without the intermediate zero.
        /// </summary>
        public override int Cal50ALCDriveLevel
        {
            get
            {
                int b = 0;
                if ((Cal50ALCDriveLevelLatch != null) && (Cal50ALCDriveLevelLatch.Bound))
                {
                    Cal50ALCDriveLevelLatch.Get(ref b);
                }
                return b;
            }
            set
            {
                if ((Cal50ALCDriveLevelLatch != null) && (Cal50ALCDriveLevelLatch.Bound))
                {
                    Cal50ALCDriveLevelLatch.Set(value);
                }
            }
        }

        /// <summary>
        /// Read-only here; it changes only when the 50 MHz cal file reports row 1.
        /// </summary>
        public override int Cal50ALCDriveLevelTarget
        {
            get { return m_Cal50ALCDriveLevelTarget; }
        }

        /// <summary>
        /// Values this class does not provide return -1 from their getters, and their setters
        /// discard writes.
        /// </summary>
        public override double Cal322CombDriveVoltage
        {
            get { return -1; }
        }

        public override double Cal4800ALCDriveVoltage
        {
            get { return -1; }
        }

        public override double Cal4800DetVoltage
        {
            get { return -1; }
        }

        /// <summary>
        /// Selects mux input 31 and scales the channel 0 count; ReadDiagADC sets the mux before it
        /// reads.
        /// </summary>
        [AnalogDebugTestpointAttribute("Cal50ALCDriveVolts")]
        public override double Cal50ALCDriveVoltage
        {
            get { return (ReadDiagADC(DiagMuxCal50ALCLatchValue, DiagMuxCal50ALCVoltageScaling)); }
        }

        [AnalogDebugTestpointAttribute("Cal50DetVolts")]
        public override double Cal50DetVoltage
        {
            get { return (ReadDiagADC(DiagMuxCal50DetLatchValue, DiagMuxCal50DetVoltageScaling)); }
        }

        public override double CalDCDriveVoltage
        {
            get { return -1; }
        }

        public override double CalDCSenseVoltage
        {
            get { return -1; }
        }

        /// <summary>
        /// Carries the same debug test-point attribute as the 50 MHz voltages but returns -1, as no
        /// hardware is read for it here.
        /// </summary>
        [AnalogDebugTestpointAttribute("Cal22pt5DetVolts")]
        public virtual double Cal22pt5DetVoltage
        {
            get { return -1; }
        }

        public override int Cal322CombDriveLevel
        {
            get { return -1; }
            set {}
        }

        public override int Cal4800ALCDriveLevel
        {
            get { return -1; }
            set {}
        }

        public override int CalDCDriveLevel
        {
            get { return -1; }
            set {}
        }

        public override int Cal322CombDriveLevelTarget
        {
            get { return -1; }
        }

        public override int Cal4800ALCDriveLevelTarget
        {
            get { return -1; }
        }

        public override int CalDCDriveLevelTarget
        {
            get { return -1; }
        }

        public override double CurrentTemperature
        {
            get { return -1; }
            set {}
        }

        public override double Cal4800DriftDBperDegC
        {
            get { return -1; }
            set {}
        }

        public override double Cal4800TempCompensation
        {
            get { return -1; }
        }

        public override double Cal4800MHzAmplitudeTarget
        {
            get { return -1; }
            set {}
        }

        /// <summary>
        /// The inequality check only skips storing an equal value; changing the target touches no
        /// hardware.
        /// </summary>
        public override double Cal50MHzAmplitudeTarget
        {
            get { return m_Cal50MHzAmplitudeTarget;  }
            set
            {
                if (m_Cal50MHzAmplitudeTarget != value)
                {
                    m_Cal50MHzAmplitudeTarget = value;
                }
            }
        }

        public virtual double Cal22Pt5MHzAmplitudeTarget
        {
            get { return m_Cal22Pt5MHzAmplitudeTarget; }
            set
            {
                if (m_Cal22Pt5MHzAmplitudeTarget != value)
                {
                    m_Cal22Pt5MHzAmplitudeTarget = value;
                }
            }
        }
        #endregion

        #region overrides
        /// <summary>
        /// Binds the latches, then subscribes the row handlers to the two calibrator cal files; a
        /// file that is missing or not a BasicCalFile gives null and is skipped. Calling Bind twice
        /// would add each handler twice.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            Cal50ALCDriveLevelLatch.Bind(hwMgr);
            Cal22pt5ALCDriveLevelLatch.Bind(hwMgr);
            Cal50or22pt5SwitchLatch.Bind(hwMgr);
            Cal50OutputLatch.Bind(hwMgr);
            DiagMuxLatch.Bind(hwMgr);
            DiagADCChan0Latch.Bind(hwMgr);
            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("CalibratorLevel50MHz") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += this.CalibratorLevel50MHzRowChanged;
            }
            calFile = AlignDataFactory.Instance.GetCalFile("CalibratorLevel22Pt5MHz") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += this.CalibratorLevel22Pt5MHzRowChanged;
            }
            m_alignmentSequenceGenerator = hwMgr.GetHardware("SequenceGenerator") as AlignmentSequenceGenerator;
        }

        /// <summary>
        /// Raising m_sync makes setters that check it, such as CalSignalState, write hardware even
        /// when the value is unchanged. Init then selects no signal and pushes the stored 50 MHz
        /// drive target. Lowering m_sync afterwards brings back change-only writes.
        /// </summary>
        public override void Init()
        {
            m_sync = true;

            CalSignalSelection = CalSignalTypes.CalNoSignal;
            Cal50ALCDriveLevel = Cal50ALCDriveLevelTarget;

            m_sync = false;
        }
        #endregion

        #region helper methods
        /// <summary>
        /// Sets the 50 MHz output latch to 1 or 0, and when present forces Cal50or22pt5SwitchLatch
        /// to 0 in both cases, then sets the 8 ms settling time that the CalSignalState setter
        /// queues next.
        /// </summary>
        protected virtual void cal50MHzControl(bool state)
        {
            if (state == true)
            {
                Cal50OutputLatch.Set(0x01);
            }
            else
            {
                Cal50OutputLatch.Set(0x00);
            }

            if( Cal50or22pt5SwitchLatch != null )
            {
                Cal50or22pt5SwitchLatch.Set(0x00);  
            }

            CalSwitchSettlingTimeInMilliSecs = 8;
        }

        /// <summary>
        /// Enabling selects the default alignment sequence before enabling the generator and sets
        /// the switch latch to 1. Disabling stops the generator and returns the switch to 0. The 50
        /// MHz output latch is cleared either way, so that output is off whenever this path runs.
        /// </summary>
        protected virtual void cal22pt5MHzCombControl(bool state)
        {
            if( state == true )
            {
                if (m_alignmentSequenceGenerator != null)
                {
                    m_alignmentSequenceGenerator.AlignmentSequence = AlignmentSequenceGenerator.AlignmentSequenceTypes.DefaultAlignmentSeq;
                    m_alignmentSequenceGenerator.EnableAlignmentSequence = true;
                }

                if( Cal50or22pt5SwitchLatch != null )
                {
                    Cal50or22pt5SwitchLatch.Set(0x01);
                }
            }
            else
            {
                if (m_alignmentSequenceGenerator != null)
                {
                    m_alignmentSequenceGenerator.EnableAlignmentSequence = false;
                }

                if (Cal50or22pt5SwitchLatch != null)
                {
                    Cal50or22pt5SwitchLatch.Set(0x00);
                }
            }

            Cal50OutputLatch.Set(0x00);
            CalSwitchSettlingTimeInMilliSecs = 8;
        }

        /// <summary>
        /// Same steps as cal22pt5MHzCombControl, except that enabling keeps the generator's current
        /// AlignmentSequence instead of selecting the default one.
        /// </summary>
        protected virtual void cal22pt5MHzCombForAlignControl(bool state)
        {
            if (state == true)
            {
                if( m_alignmentSequenceGenerator != null)
                {
                    m_alignmentSequenceGenerator.EnableAlignmentSequence = true;
                }

                if( Cal50or22pt5SwitchLatch != null )
                {
                    Cal50or22pt5SwitchLatch.Set(0x01);
                }
            }
            else
            {
                if( m_alignmentSequenceGenerator != null)
                {
                    m_alignmentSequenceGenerator.EnableAlignmentSequence = false;
                }

                if( Cal50or22pt5SwitchLatch != null )
                {
                    Cal50or22pt5SwitchLatch.Set(0x00);
                }
            }
            Cal50OutputLatch.Set(0x00);
            CalSwitchSettlingTimeInMilliSecs = 8;
        }

        /// <summary>
        /// The two 50 MHz types share one helper, and the two 322 MHz comb types share the
        /// for-align comb helper. CalNoSignal only sets the settling time to 0. Any other value
        /// does nothing and leaves the settling time as it was.
        /// </summary>
        protected override
            void enableCalSignal(CalSignalTypes whichCalSignal)
        {
            switch( whichCalSignal )
            {
                case CalSignalTypes.CalNoSignal:
                    CalSwitchSettlingTimeInMilliSecs = 0;
                    break;
                
                case CalSignalTypes.Cal50MHzCw:
                case CalSignalTypes.Cal50MHzCwECal:
                    cal50MHzControl(true);
                    break;
                
                case CalSignalTypes.Cal22pt5MHzComb:
                    cal22pt5MHzCombControl(true);
                    break;
                
                case CalSignalTypes.Cal322MHzCombForAlign:
                case CalSignalTypes.Cal322MHzCombECal:
                    cal22pt5MHzCombForAlignControl(true);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Calls the same helpers as enableCalSignal with false. The CalSignalState setter passes
        /// the current CalSignalSelection, so the path turned off belongs to the selection at the
        /// time of the call.
        /// </summary>
        protected override
            void disableCalSignal(CalSignalTypes whichCalSignal)
        {
            switch(whichCalSignal)
            {
                case CalSignalTypes.CalNoSignal:
                    CalSwitchSettlingTimeInMilliSecs = 0;
                    break;

                case CalSignalTypes.Cal50MHzCw:
                case CalSignalTypes.Cal50MHzCwECal:
                    cal50MHzControl(false);
                    break;

                case CalSignalTypes.Cal22pt5MHzComb:
                    cal22pt5MHzCombControl(false);
                    break;

                case CalSignalTypes.Cal322MHzCombForAlign:
                case CalSignalTypes.Cal322MHzCombECal:
                    cal22pt5MHzCombForAlignControl(false);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// The mux is set first so that the channel 0 read comes from the selected input; the raw
        /// count is then scaled, so 1000 counts at 0.00122073 give about 1.221 V.
        /// </summary>
        protected virtual
            double ReadDiagADC(int diagMuxSelection, double scalingValue)
        {
            double volts = 0.0;
            uint reading = 0;

            DiagMuxLatch.Set(diagMuxSelection);
            DiagADCChan0Latch.Get(ref reading);
            volts = reading * scalingValue;

            return volts;
        }
        #endregion
        #region event handler methods
        /// <summary>
        /// Row 1 becomes the drive target, truncated to int (123.9 gives 123), and goes to the
        /// hardware at once. Row 2 sets the amplitude target, and other rows are ignored.
        /// </summary>
        void CalibratorLevel50MHzRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int idx = e.Index;
            double value = e.Value;

            switch(idx)
            {
                case 1:
                    m_Cal50ALCDriveLevelTarget = (int)value;
                    Cal50ALCDriveLevel = m_Cal50ALCDriveLevelTarget;
                    break;
                case 2:
                    Cal50MHzAmplitudeTarget = value;
                    break;
            }
        }

        /// <summary>
        /// Row 1 goes straight to the comb drive level and is not stored as a target, so Init does
        /// not apply it again; row 2 sets the amplitude target, and other rows are ignored.
        /// </summary>
        void CalibratorLevel22Pt5MHzRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int idx = e.Index;
            // The value is truncated to int for the drive level. The amplitude target from row 2
            // reads e.Value directly and keeps its fraction.
            int value = (int)e.Value;

            switch(idx)
            {
                case 1: // drive level
                    Cal22pt5CombDriveLevel = value;
                    break;
                case 2: // amplitude level target
                    Cal22Pt5MHzAmplitudeTarget = e.Value;
                    break;
            }
        }
        #endregion
    }
}
