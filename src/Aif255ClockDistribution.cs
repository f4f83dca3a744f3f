/*
 * Drives the AIF-25.5 clock distribution hardware through managed latches. It enables and selects
 * one of three clock sources, sets the AD5160 ALC value, the prescaler and the AD4360 synthesizer,
 * programs the AD9510 and AD9518 distribution chips, and checks V6 and S6 lock bits read from a
 * diagnostics object. Bind must run first to attach every latch and build the indexed AD9510 latch
 * arrays. Init then sets the hardware-valid flag, and only after that does Initialize run its
 * fixed sequence: source enable, source select, ALC, prescaler, AD9510 setup, DCM reset and lock
 * check. Most latch accesses go through properties or indexed helpers that retry up to ten times
 * and log every failure, while the AD9518 and a few control latches are written once directly.
 */
using System;

using Agilent.Physics.NativeWrapper;
using Agilent.Physics.Timing;

namespace HADS
{
    /// <summary>
    /// This class manages AIF-25.5 clock distribution related hardware. 
    /// </summary>
    public class Aif255ClockDistribution : LogicalMeasHW
    {
        //- Constants: From hardware spec's and schematics
        private const int AD9510_NUM_OUTPUTS_DIVIDERS = 8;
        /// <summary>
        /// Counts status reads, not time. SetupStepGeneratorClock polls the AD9518 PLL status latch
        /// with no pause between reads and gives up on the read made when its counter reaches this
        /// value, so at most 501 reads happen before the timeout error is logged.
        /// </summary>
        private const int AD9518_VCO_CAL_MAX_TRIES    = 500;
        /// <summary>
        /// The three AD4360 words are written whole, in the order R counter, control, then N
        /// counter, and only by Setup2400MHzSynthesizer; nothing in this class builds them from
        /// separate fields.
        /// </summary>
        private const UInt32 AD4360_RCOUNTER_SETTING  = 0x340021;
        private const UInt32 AD4360_NCOUNTER_SETTING  = 0x003002;
        private const UInt32 AD4360_CTRL_SETTING      = 0x0FE128;
        /// <summary>
        /// Written as the whole PrescalerControl value before the load bits are ORed in, so the
        /// latch holds 0x0301 after the second step if the first write read back unchanged.
        /// </summary>
        private const UInt16 PRESCALER_DIV_BY_2        = 0x0001;
        private const UInt16 PRESCALER_LOAD_BITMASK    = 0x0300;
        /// <summary>
        /// S6 real-time status bits: bit 1 is the one VerifyClockSource checks for the
        /// FrequencyReference source and bit 7 the one it checks for OnboardBackup, while
        /// ReadClockStatus accepts either.
        /// </summary>
        private const UInt16 S6_LOCKED_TO_FREQREF_CLK  = 0x0002;
        private const UInt16 S6_LOCKED_TO_ONBOARD_CLK  = 0x0080;
        /// <summary>
        /// Tested as a multi-bit mask after AD9518 setup: (status &amp; 0x0074) must equal 0x0074,
        /// so bits 2, 4, 5 and 6 must all be set, and any one clear logs the setup error.
        /// </summary>
        private const UInt16 STEP_SYNTH_STATUS_OK      = 0x0074;
        /// <summary>
        /// Bit 7 of the V6 clock status; VerifyClockSource and ReadClockStatus both require it
        /// whichever source was selected.
        /// </summary>
        private const byte V6_LOCKED_TO_CLK_SRC        = 0x80;
        /// <summary>
        /// These four masks live in two latches: the path and source select bits (bit 2, bit 1) and
        /// the oscillator enable bit (bit 0) belong to ClockCalibratorSignalControl, and the
        /// synthesizer enable bit (bit 4) belongs to SerialICResetPowerDownControl. Bits are
        /// cleared with hand-written complements such as 0xFD, 0xFB, 0xFE and 0xEF rather than
        /// ~mask, so changing a mask means changing those literals too.
        /// </summary>
        private const byte SEL_CLK_PATH_BITMASK        = 0x04;
        private const byte SEL_CLK_SRC_BITMASK         = 0x02;
        private const byte BCKP_CLK_OSC_EN_BITMASK     = 0x01;
        private const byte BCKP_CLK_SYNTH_EN_BITMASK   = 0x10;
        /// <summary>
        /// The CW and step output values are written to the AD9510 LVPECL output latches and read
        /// back for checking. Both enable values are 0x08 and both disable values are 0x0A, and
        /// some of them also fill entries of the output level tables below.
        /// </summary>
        private const byte CW_SYNTH_CLK_EN             = 0x08;
        private const byte CW_SYNTH_CLK_DISABLE        = 0x0A;
        /// <summary>
        /// Bit 2 of SerialICResetPowerDownControl. EnableStepGeneratorClock clears it through 0xFB
        /// when enabling and sets it when disabling. It has the same value 0x04 as
        /// SEL_CLK_PATH_BITMASK but belongs to a different latch.
        /// </summary>
        private const byte STEP_SYNTH_EN_BITMASK       = 0x04;
        private const byte STEP_SYNTH_CLK_EN           = 0x08;
        private const byte STEP_SYNTH_CLK_DISABLE      = 0x0A;
        /// <summary>
        /// Both phase reference bits are in ClockPhaseAlignmentControl: enabling the sync signal
        /// sets bit 0 and clears bit 1, and disabling only sets bit 1.
        /// </summary>
        private const byte PHASE_REF_FANOUT_EN_BITMASK = 0x01;
        private const byte PHASE_REF_EN_BITMASK        = 0x02;
        /// <summary>
        /// Written to the AD5160 latch by Setup2400MHzALC. The default value serves the
        /// OnboardBackup and FrequencyReference sources; zero is written for External and during
        /// DisableClockPath.
        /// </summary>
        private const byte ALC_REF_VOLTAGE_DEFAULT     = 0x80;
        private const byte ALC_REF_VOLTAGE_ISOLATION   = 0x00;
        /// <summary>
        /// Bit 6 of the AD9518 PLL status; the calibration loop stops as soon as a read shows it
        /// set.
        /// </summary>
        private const byte AD9518_VCO_CAL_DONE         = 0x40;
        /// <summary>
        /// Written to the AD9510 clock control latch and read back. Any other read-back value makes
        /// EnableAD9510(true) return false before any output or divider latch is touched.
        /// </summary>
        private const byte AD9510_SEL_CLK2_INPUT       = 0x1A;
        /// <summary>
        /// Every AD9510 write sequence in this class ends by writing this value to the update
        /// latch, including the error paths.
        /// </summary>
        private const byte AD9510_STROBE_UPDATE_REG    = 0x01;
        private const byte ALL_ONES                    = 0xFF;
        //-

        //- Level, Cycle Controls, Sync Values are arrays to make writes easy -
        private readonly byte[] AD9510_OUTPUT_LEVELS_ENABLE =
        {
            /* CLK 0 */ CW_SYNTH_CLK_EN,
            /* CLK 1 */ CW_SYNTH_CLK_DISABLE,
            /* CLK 2 */ CW_SYNTH_CLK_DISABLE,
            /* CLK 3 */ CW_SYNTH_CLK_DISABLE,
            /* CLK 4 */ 0x02,
            /* CLK 5 */ 0x02,
            /* CLK 6 */ 0x02,
            /* CLK 7 */ 0x03
        };

        /// <summary>
        /// Entry i of the level tables goes to ClockOutput{i}Level through
        /// ml_AD9510ClockOutputLevels, so the table order must match the order Bind uses to build
        /// that array. EnableAD9510(true) uses the enable table and EnableAD9510(false) uses this
        /// disable table.
        /// </summary>
        private readonly byte[] AD9510_OUTPUT_LEVELS_DISABLE =
        {
            /* CLK 0 */ STEP_SYNTH_CLK_DISABLE,
            /* CLK 1 */ CW_SYNTH_CLK_DISABLE,
            /* CLK 2 */ CW_SYNTH_CLK_DISABLE,
            /* CLK 3 */ CW_SYNTH_CLK_DISABLE,
            /* CLK 4 */ 0x03,
            /* CLK 5 */ 0x03,
            /* CLK 6 */ 0x03,
            /* CLK 7 */ 0x03
        };

        /// <summary>
        /// Written in index order to the eight AD9510 divider cycle control latches by
        /// EnableAD9510(true), each read back before moving on. ReadClockStatus reports the live
        /// register values, not this table.
        /// </summary>
        private readonly byte[] AD9510_DIVIDER_VALUES =
        {
            /* Divider 0 */ 0x00,
            /* Divider 1 */ 0x55,
            /* Divider 2 */ 0x55,
            /* Divider 3 */ 0x55,
            /* Divider 4 */ 0x55,
            /* Divider 5 */ 0x11,
            /* Divider 6 */ 0x11,
            /* Divider 7 */ 0x11
        };

        /// <summary>
        /// Written with read-back to the latches named NoSync through ml_AD9510DividerSyncValues in
        /// EnableAD9510(true); all eight entries are 0x01.
        /// </summary>
        private readonly byte[] AD9510_DIVIDER_SYNC_VALUES =
        {
            /* Divider 0 */ 0x01,
            /* Divider 1 */ 0x01,
            /* Divider 2 */ 0x01,
            /* Divider 3 */ 0x01,
            /* Divider 4 */ 0x01,
            /* Divider 5 */ 0x01,
            /* Divider 6 */ 0x01,
            /* Divider 7 */ 0x01
        };

        //- Managed Latches -
        public ManagedLatch ml_ClockCalibratorSignalControl;
        /// <summary>
        /// Every public latch field must already hold an object when Bind runs, since Bind calls
        /// Bind on each one without a null check. Init then confirms each is non-null and bound.
        /// </summary>
        public ManagedLatch ml_ClockPhaseAlignmentControl;
        public ManagedLatch ml_SerialICResetPowerDownControl;
        public ManagedLatch ml_PrescalerControl;
        /// <summary>
        /// Written once with 0x00 at the end of SetupStepGeneratorClock, after the AD9518 outputs
        /// are configured and before the S6 status is read.
        /// </summary>
        public ManagedLatch ml_ParallelToSerialPclkDcmReset;
        /// <summary>
        /// Written with 1, only by ResetDCMs. Initialize calls that after a successful AD9510 setup
        /// and before the lock check.
        /// </summary>
        public ManagedLatch ml_V6SoftReset;
        /// <summary>
        /// Set directly, with no retry loop and the result ignored: 0 for the OnboardBackup and
        /// FrequencyReference sources, 1 for External.
        /// </summary>
        public ManagedLatch ml_V6ClockSelection;
        /// <summary>
        /// Reached only through the write-only AD5160 property, which retries the write but never
        /// reads the latch back.
        /// </summary>
        public ManagedLatch ml_AD5160;
        public ManagedLatch ml_AD4360Control;
        public ManagedLatch ml_AD4360RCounter;
        public ManagedLatch ml_AD4360NCounter;

        /// <summary>
        /// Each AD9518 latch is written once with Set, with no retries or read-back, and only from
        /// SetupStepGeneratorClock. The one AD9518 latch that is read is ml_AD9518PllStatus.
        /// </summary>
        public ManagedLatch ml_AD9518ControlConfiguration;
        public ManagedLatch ml_AD9518PfdCpControl;
        public ManagedLatch ml_AD9518RCounterLSB;
        public ManagedLatch ml_AD9518RCounterMSB;
        public ManagedLatch ml_AD9518ACounter;
        public ManagedLatch ml_AD9518BCounterLSB;
        public ManagedLatch ml_AD9518BCounterMSB;
        public ManagedLatch ml_AD9518PllControl1;
        public ManagedLatch ml_AD9518PllControl2;
        public ManagedLatch ml_AD9518PllControl3;
        public ManagedLatch ml_AD9518PllControl4;
        public ManagedLatch ml_AD9518PllControl5;
        public ManagedLatch ml_AD9518PllControl6;
        public ManagedLatch ml_AD9518PllControl7;
        public ManagedLatch ml_AD9518PllControl8;
        public ManagedLatch ml_AD9518UpdateRegisters;
        public ManagedLatch ml_AD9518VcoDivider;
        public ManagedLatch ml_AD9518InputClks;
        /// <summary>
        /// Polled by the VCO calibration loop for AD9518_VCO_CAL_DONE. The loop ignores the bool
        /// from Get and zeroes the value before each poll, so a read that leaves the value
        /// untouched counts as not done.
        /// </summary>
        public ManagedLatch ml_AD9518PllStatus;
        public ManagedLatch ml_AD9518LvPeclOutput0;
        public ManagedLatch ml_AD9518LvPeclOutput1;
        public ManagedLatch ml_AD9518LvPeclOutput2;
        public ManagedLatch ml_AD9518LvPeclOutput3;
        public ManagedLatch ml_AD9518LvPeclOutput4;
        public ManagedLatch ml_AD9518LvPeclOutput5;
        public ManagedLatch ml_AD9518Divider0Control2;
        public ManagedLatch ml_AD9518Divider1Cycles;
        public ManagedLatch ml_AD9518Divider1Control1;
        public ManagedLatch ml_AD9518Divider1Control2;
        public ManagedLatch ml_AD9518Divider2Cycles;
        public ManagedLatch ml_AD9518Divider2Control1;
        public ManagedLatch ml_AD9518Divider2Control2;

        /// <summary>
        /// Read back in EnableAD9510(true) to gate the rest of the setup, and copied into
        /// ClockStatus by ReadClockStatus.
        /// </summary>
        public ManagedLatch ml_AD9510ClockControl;
        public ManagedLatch ml_AD9510ClockOutput0Level;
        public ManagedLatch ml_AD9510ClockOutput1Level;
        public ManagedLatch ml_AD9510ClockOutput2Level;
        public ManagedLatch ml_AD9510ClockOutput3Level;
        public ManagedLatch ml_AD9510ClockOutput4Level;
        public ManagedLatch ml_AD9510ClockOutput5Level;
        public ManagedLatch ml_AD9510ClockOutput6Level;
        public ManagedLatch ml_AD9510ClockOutput7Level;
        /// <summary>
        /// The eight cycle control latches are also read by ReadClockStatus, through
        /// ml_AD9510DividerCycleControls.
        /// </summary>
        public ManagedLatch ml_AD9510Divider0CycleControl;
        public ManagedLatch ml_AD9510Divider1CycleControl;
        public ManagedLatch ml_AD9510Divider2CycleControl;
        public ManagedLatch ml_AD9510Divider3CycleControl;
        public ManagedLatch ml_AD9510Divider4CycleControl;
        public ManagedLatch ml_AD9510Divider5CycleControl;
        public ManagedLatch ml_AD9510Divider6CycleControl;
        public ManagedLatch ml_AD9510Divider7CycleControl;
        /// <summary>
        /// These eight latches are the ones the divider sync helpers read and write, by index
        /// through ml_AD9510DividerSyncValues.
        /// </summary>
        public ManagedLatch ml_AD9510Divider0NoSync;
        public ManagedLatch ml_AD9510Divider1NoSync;
        public ManagedLatch ml_AD9510Divider2NoSync;
        public ManagedLatch ml_AD9510Divider3NoSync;
        public ManagedLatch ml_AD9510Divider4NoSync;
        public ManagedLatch ml_AD9510Divider5NoSync;
        public ManagedLatch ml_AD9510Divider6NoSync;
        public ManagedLatch ml_AD9510Divider7NoSync;
        /// <summary>
        /// LVPECL output 1 is driven by EnableStepGeneratorClock and output 2 by
        /// EnableCwGeneratorClock, both with read-back.
        /// </summary>
        public ManagedLatch ml_AD9510LvPeclOutput1;
        public ManagedLatch ml_AD9510LvPeclOutput2;
        /// <summary>
        /// Pulsed 1 then 0 by PhaseSyncAD9510Outputs, with an update strobe after each edge.
        /// </summary>
        public ManagedLatch ml_AD9510SoftSync;
        /// <summary>
        /// Written with AD9510_STROBE_UPDATE_REG directly, with no retry, after every AD9510 write
        /// sequence.
        /// </summary>
        public ManagedLatch ml_AD9510UpdateRegisters;

        /// <summary>
        /// Built by Bind from the individual level, cycle control and sync latches in index order 0
        /// to 7. The indexed Get and Set helpers use these arrays, so those helpers throw
        /// NullReferenceException before Bind and IndexOutOfRangeException for an index outside 0
        /// to 7.
        /// </summary>
        public ManagedLatch[] ml_AD9510ClockOutputLevels;
        public ManagedLatch[] ml_AD9510DividerCycleControls;
        public ManagedLatch[] ml_AD9510DividerSyncValues;

        //- Global and Onboard Reference hardware -
        GenovaFrequencyReferencePerf m_FrequencyReference;
        /// <summary>
        /// Supplies the V6 clock status and S6 real-time status used in every lock check. Bind
        /// fetches it and m_FrequencyReference by name with an as cast, so either is null when the
        /// hardware manager returns nothing or another type, and Init then leaves the hardware
        /// marked invalid.
        /// </summary>
        Aif255Diagnostics m_Aif255Diagnostics;

        //- Member variables -
        private bool m_Initialized;
        /// <summary>
        /// Raised only by Init, when every latch and both helper objects are present, and never
        /// lowered afterwards. Initialize writes no hardware while it is false.
        /// </summary>
        private bool m_ValidHardware;
        /// <summary>
        /// Follows only the last call to EnableStepGeneratorClock. An enable sets it true even if
        /// the AD9518 setup or a read-back logged errors.
        /// </summary>
        private bool m_StepGeneratorClockEnabled;

        //-- Constructor --
        /// <summary>
        /// Constructor for Aif255ClockDistribution
        /// </summary>
        public Aif255ClockDistribution()
        {
            // All flags start false, so Initialize fails and StepGeneratorClockEnabled reports
            // false until Init and the matching setup calls have run.
            m_Initialized  = false;
            m_ValidHardware = false ;
            m_StepGeneratorClockEnabled = false;
        }
        /// <summary>
        /// Get individual divider output latch values
        /// </summary>
        /// <param name="whichOutput">Latch value to read.</param>
        /// <returns>Byte value.</returns>
        public byte GetAD9510ClockOutputLevel(int whichOutput)
        {
            // Starts at zero, so a caller gets 0x00 when every attempt fails and Get leaves the
            // value untouched.
            byte readValue    = 0x00;
            int totalTries      = 0;
            int maxLatchTries   = 10;
            
            // Up to ten attempts. A successful read breaks out at once with no delay, while each
            // failure logs ERR_DEVICEFAIL and waits 0.25 s, so a dead latch costs about 2.5 s and
            // ten error reports.
            while (totalTries < maxLatchTries)
            {
                // whichOutput indexes the array Bind built and must be 0 to 7.
                bool sucessfullyReadLatch = ml_AD9510ClockOutputLevels[whichOutput].Get(ref readValue);
                if (sucessfullyReadLatch == true)
                {
                    break;
                }
                else
                {
                    insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, string.Format("Aif255ClockDistribution.GetAD9510ClockOutputLevel() - Clock output level register {0} latch read failed", whichOutput.ToString()));
                }
                SystemTimer.Tarry(0.250);
                totalTries++;
            }
            
            // No failure flag is returned; EnableAD9510 detects trouble only by comparing this
            // value with the one it wrote.
            return readValue;
        }
        /// <summary>
        /// Set individual divider output latch values
        /// </summary>
        /// <param name="whichOutput">Clock output selector</param>
        /// <param name="arg">Value to be written</param>
        public void SetAD9510ClockOutputLevel(int whichOutput, byte arg)
        {
            // Same ten-try, quarter-second retry as the getter. After the tenth failure the method
            // returns quietly, so the logged errors and any later read-back mismatch are the only
            // trace.
            int totalTries      = 0;
            int maxLatchTries   = 10;
            while (totalTries < maxLatchTries)
            {
                bool sucessfullyWroteLatch = ml_AD9510ClockOutputLevels[whichOutput].Set(arg);
                if (sucessfullyWroteLatch == true)
                {
                    break;
                }
                else
                {
                    // The output index is put into the message so a failure can be tied to one of
                    // the eight outputs.
                    insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, string.Format("Aif255ClockDistribution.SetAD9510ClockOutputLevel() - Clock output level register {0} latch write failed", whichOutput.ToString()));
                }
                SystemTimer.Tarry(0.250);
                totalTries++;
            }
        }
        /// <summary>
        ///  Get divider cycle control latch value in AD9510 chip
        /// </summary>
        /// <param name="whichDivider">whichDivider Which divider register to read.</param>
        /// <returns>Byte value.</returns>
        public byte GetAD9510DividerCycleControl(int whichDivider)
        {
            // Zero-initialised and retried exactly like the output level getter; whichDivider must
            // be 0 to 7.
            byte readValue    = 0x00;
            int totalTries      = 0;
            int maxLatchTries   = 10;
            
            while (totalTries < maxLatchTries)
            {
                bool sucessfullyReadLatch = ml_AD9510DividerCycleControls[whichDivider].Get(ref readValue);
                if (sucessfullyReadLatch == true)
                {
                    break;
                }
                else
                {
                    // Logged once per failed attempt, so a dead divider register produces ten
                    // reports before 0x00 is returned.
                    insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, string.Format("Aif255ClockDistribution.GetAD9510DividerCycleControl() - Divider cycle control register {0} latch read failed", whichDivider.ToString()));
                }
                SystemTimer.Tarry(0.250);
                totalTries++;
            }
            
            // ReadClockStatus stores this value directly, so a failed read shows up there as a
            // zero divider byte.
            return readValue;
        }
        /// <summary>
        /// Set divider cycle control latch values in AD9510 chip
        /// </summary>
        /// <param name="whichDivider">whichDivider Which divider register to modify</param>
        /// <param name="arg">Value to be written</param>
        public void SetAD9510DividerCycleControl(int whichDivider, byte arg)
        {
            // Each failed attempt logs an error and waits 0.25 s; the eleventh iteration never
            // runs, so a stuck latch gives up after about 2.5 s.
            int totalTries      = 0;
            int maxLatchTries   = 10;
            
            while (totalTries < maxLatchTries)
            {
                // Writes to the divider whose index matches the position in AD9510_DIVIDER_VALUES
                // when called from EnableAD9510.
                bool sucessfullyWroteLatch = ml_AD9510DividerCycleControls[whichDivider].Set(arg);
                if (sucessfullyWroteLatch == true)
                {
                    break;
                }
                else
                {
                    insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, string.Format("Aif255ClockDistribution.SetAD9510DividerCycleControl() - Divider cycle control register {0} latch write failed", whichDivider.ToString()));
                }
                SystemTimer.Tarry(0.250);
                totalTries++;
            }
        }
        /// <summary>
        /// Get divider output sync values in AD9510 chip
        /// </summary>
        /// <param name="whichDivider">whichResource Which divider register to read.</param>
        /// <returns>Byte value.</returns>
        public byte GetAD9510DividerSync(int whichDivider)
        {
            // Reads the latch named Divider{i}NoSync through the sync array; a failed read yields
            // zero, which never matches the 0x01 the setup expects.
            byte readValue    = 0x00;
            int totalTries      = 0;
            int maxLatchTries   = 10;
            
            while (totalTries < maxLatchTries)
            {
                bool sucessfullyReadLatch = ml_AD9510DividerSyncValues[whichDivider].Get(ref readValue);
                if (sucessfullyReadLatch == true)
                {
                    break;
                }
                else
                {
                    // The divider index is included so the message shows which of the eight sync
                    // latches failed.
                    insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, string.Format("Aif255ClockDistribution.GetAD9510DividerSync() - Divider sync register {0} latch read failed", whichDivider.ToString()));
                }
                SystemTimer.Tarry(0.250);
                totalTries++;
            }
            
            return readValue;
        }
        /// <summary>
        /// Set divider sync latch values in AD9510 chip
        /// </summary>
        /// <param name="whichDivider">whichResource Which divider register to modify.</param>
        /// <param name="arg">Value to be written</param>
        public void SetAD9510DividerSync(int whichDivider, byte arg)
        {
            // Retries like the other indexed setters; nothing here reads the value back, so
            // EnableAD9510 calls GetAD9510DividerSync afterwards to confirm it.
            int totalTries      = 0;
            int maxLatchTries   = 10;
            while (totalTries < maxLatchTries)
            {
                bool sucessfullyWroteLatch = ml_AD9510DividerSyncValues[whichDivider].Set(arg);
                if (sucessfullyWroteLatch == true)
                {
                    break;
                }
                else
                {
                    // Logged for each failed attempt, not once per call.
                    insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, string.Format("Aif255ClockDistribution.SetAD9510DividerSync() - Divider sync register {0} latch write failed", whichDivider.ToString()));
                }
                SystemTimer.Tarry(0.250);
                totalTries++;
            }
        }
        /// <summary>
        /// Get clock calibrator signal control register
        /// </summary>
        /// <returns>Byte value.</returns>
        public byte ClockCalibratorSignalControl
        {
            // Each read retries like the indexed helpers. Callers use |= and &= on this property,
            // so each such statement does a full retried read and then a full retried write of the
            // latch, and bits not named in the mask are kept from the read.
            get 
            {
                byte readValue    = 0x00;
                int totalTries      = 0;
                int maxLatchTries   = 10;
                while (totalTries < maxLatchTries)
                {
                    bool sucessfullyReadLatch = ml_ClockCalibratorSignalControl.Get(ref readValue);
                    if (sucessfullyReadLatch == true)
                    {
                        break;
                    }
                    else
                    {
                        // A failed read still returns after ten tries, so a later |= or &= would
                        // then build its new value on the zero start value.
                        insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, "Aif255ClockDistribution.ClockCalibratorSignalControl() - Latch read failed");
                    }
                    SystemTimer.Tarry(0.250);
                    totalTries++;
                }

                return readValue;
            }
            // Writes through the same retry loop with no read-back; none of the callers verifies
            // this latch afterwards.
            set
            {
                int totalTries      = 0;
                int maxLatchTries   = 10;
                while (totalTries < maxLatchTries)
                {
                    bool sucessfullyWroteLatch = ml_ClockCalibratorSignalControl.Set(value);
                    if (sucessfullyWroteLatch == true)
                    {
                        break;
                    }
                    else
                    {
                        insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, "Aif255ClockDistribution.ClockCalibratorSignalControl() - Latch write failed");
                    }
                    SystemTimer.Tarry(0.250);
                    totalTries++;
                }
            }
        }
        /// <summary>
        /// Get clock phase alignment control register
        /// </summary>
        /// <returns>Byte value.</returns>
        public byte ClockPhaseAlignmentControl
        {
            // Used only by EnablePhaseSyncSignal through |= and &=, so this read supplies the bits
            // that method does not change.
            get 
            {
                byte readValue    = 0x00;
                int totalTries      = 0;
                int maxLatchTries   = 10;
                while (totalTries < maxLatchTries)
                {
                    bool sucessfullyReadLatch = ml_ClockPhaseAlignmentControl.Get(ref readValue);
                    if (sucessfullyReadLatch == true)
                    {
                        break;
                    }
                    else
                    {
                        insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, "Aif255ClockDistribution.ClockPhaseAlignmentControl() - Latch read failed");
                    }
                    SystemTimer.Tarry(0.250);
                    totalTries++;
                }

                return readValue;
            }
            // Each assignment from EnablePhaseSyncSignal lands here once per operator, so enabling
            // makes two writes.
            set
            {
                int totalTries      = 0;
                int maxLatchTries   = 10;
                while (totalTries < maxLatchTries)
                {
                    bool sucessfullyWroteLatch = ml_ClockPhaseAlignmentControl.Set(value);
                    if (sucessfullyWroteLatch == true)
                    {
                        break;
                    }
                    else
                    {
                        insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, "Aif255ClockDistribution.ClockPhaseAlignmentControl() - Latch write failed");
                    }
                    SystemTimer.Tarry(0.250);
                    totalTries++;
                }
            }
        }
        /// <summary>
        /// Get serial IC reset and Power Down control register
        /// </summary>
        /// <returns>Byte value.</returns>
        public byte SerialICResetPowerDownControl
        {
            // Read before every bit change made with &= or |=, so bits belonging to other paths,
            // bit 4 for the backup synthesizer and bit 2 for the step synthesizer, are kept when
            // one of them changes.
            get 
            {
                byte readValue    = 0x00;
                int totalTries      = 0;
                int maxLatchTries   = 10;
                while (totalTries < maxLatchTries)
                {
                    bool sucessfullyReadLatch = ml_SerialICResetPowerDownControl.Get(ref readValue);
                    if (sucessfullyReadLatch == true)
                    {
                        break;
                    }
                    else
                    {
                        insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, "Aif255ClockDistribution.SerialICResetPowerDownControl() - Latch read failed");
                    }
                    SystemTimer.Tarry(0.250);
                    totalTries++;
                }

                return readValue;
            }
            // Written by EnableClockSource and EnableStepGeneratorClock; the value is always the
            // result of a read just before it.
            set
            {
                int totalTries      = 0;
                int maxLatchTries   = 10;
                while (totalTries < maxLatchTries)
                {
                    bool sucessfullyWroteLatch = ml_SerialICResetPowerDownControl.Set(value);
                    if (sucessfullyWroteLatch == true)
                    {
                        break;
                    }
                    else
                    {
                        insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, "Aif255ClockDistribution.SerialICResetPowerDownControl() - Latch write failed");
                    }
                    SystemTimer.Tarry(0.250);
                    totalTries++;
                }
            }
        }
        /// <summary>
        /// Get clock control register in AD9510 device.
        /// </summary>
        /// <returns>Byte value.</returns>
        public byte AD9510ClockControl
        {
            // Called right after the setter in EnableAD9510 to check the write, and by
            // ReadClockStatus.
            get 
            {
                byte readValue    = 0x00;
                int totalTries      = 0;
                int maxLatchTries   = 10;
                while (totalTries < maxLatchTries)
                {
                    bool sucessfullyReadLatch = ml_AD9510ClockControl.Get(ref readValue);
                    if (sucessfullyReadLatch == true)
                    {
                        break;
                    }
                    else
                    {
                        insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, "Aif255ClockDistribution.AD9510ClockControl() - Latch read failed");
                    }
                    SystemTimer.Tarry(0.250);
                    totalTries++;
                }

                return readValue;
            }
            // A write that fails all ten tries is caught by the read-back in EnableAD9510, which
            // then returns false.
            set
            {
                int totalTries      = 0;
                int maxLatchTries   = 10;
                while (totalTries < maxLatchTries)
                {
                    bool sucessfullyWroteLatch = ml_AD9510ClockControl.Set(value);
                    if (sucessfullyWroteLatch == true)
                    {
                        break;
                    }
                    else
                    {
                        insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, "Aif255ClockDistribution.AD9510ClockControl() - Latch write failed");
                    }
                    SystemTimer.Tarry(0.250);
                    totalTries++;
                }
            }
        }
        /// <summary>
        /// Get LVPECL output register 1 in AD9510 device.
        /// </summary>
        /// <returns>Byte value.</returns>
        public byte AD9510LvPeclOutput1
        {
            // Read back straight after each write in EnableStepGeneratorClock and compared with
            // the value just written.
            get 
            {
                byte readValue    = 0x00;
                int totalTries      = 0;
                int maxLatchTries   = 10;
                while (totalTries < maxLatchTries)
                {
                    bool sucessfullyReadLatch = ml_AD9510LvPeclOutput1.Get(ref readValue);
                    if (sucessfullyReadLatch == true)
                    {
                        break;
                    }
                    else
                    {
                        insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, "Aif255ClockDistribution.AD9510LvPeclOutput1() - Latch read failed");
                    }
                    SystemTimer.Tarry(0.250);
                    totalTries++;
                }

                return readValue;
            }
            // No update strobe is sent here; EnableStepGeneratorClock writes the AD9510 update
            // latch itself after the read-back.
            set
            {
                int totalTries      = 0;
                int maxLatchTries   = 10;
                while (totalTries < maxLatchTries)
                {
                    bool sucessfullyWroteLatch = ml_AD9510LvPeclOutput1.Set(value);
                    if (sucessfullyWroteLatch == true)
                    {
                        break;
                    }
                    else
                    {
                        insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, "Aif255ClockDistribution.AD9510LvPeclOutput1() - Latch write failed");
                    }
                    SystemTimer.Tarry(0.250);
                    totalTries++;
                }
            }
        }
        /// <summary>
        /// Get LVPECL output register 2 in AD9510 device.
        /// </summary>
        /// <returns>Byte value.</returns>
        public byte AD9510LvPeclOutput2
        {
            // Read back straight after each write in EnableCwGeneratorClock and compared with the
            // value just written.
            get 
            {
                byte readValue    = 0x00;
                int totalTries      = 0;
                int maxLatchTries   = 10;
                while (totalTries < maxLatchTries)
                {
                    bool sucessfullyReadLatch = ml_AD9510LvPeclOutput2.Get(ref readValue);
                    if (sucessfullyReadLatch == true)
                    {
                        break;
                    }
                    else
                    {
                        insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, "Aif255ClockDistribution.AD9510LvPeclOutput2() - Latch read failed");
                    }
                    SystemTimer.Tarry(0.250);
                    totalTries++;
                }

                return readValue;
            }
            // The caller sends the AD9510 update strobe after this write, whether or not the
            // read-back matched.
            set
            {
                int totalTries      = 0;
                int maxLatchTries   = 10;
                while (totalTries < maxLatchTries)
                {
                    bool sucessfullyWroteLatch = ml_AD9510LvPeclOutput2.Set(value);
                    if (sucessfullyWroteLatch == true)
                    {
                        break;
                    }
                    else
                    {
                        insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, "Aif255ClockDistribution.AD9510LvPeclOutput2() - Latch write failed");
                    }
                    SystemTimer.Tarry(0.250);
                    totalTries++;
                }
            }
        }
        /// <summary>
        /// Get prescaler control register
        /// </summary>
        /// <returns>Short value.</returns>
        public UInt16 PrescalerControl
        {
            // A 16-bit latch, so this uses the UInt16 overload of Get. Setup2400MHzPrescaler reads
            // it through |= and &= to change some bits and keep the rest.
            get 
            {
                UInt16 readValue    = 0x00;
                int totalTries      = 0;
                int maxLatchTries   = 10;
                while (totalTries < maxLatchTries)
                {
                    bool sucessfullyReadLatch = ml_PrescalerControl.Get(ref readValue);
                    if (sucessfullyReadLatch == true)
                    {
                        break;
                    }
                    else
                    {
                        insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, "Aif255ClockDistribution.PrescalerControl() - Latch read failed");
                    }
                    SystemTimer.Tarry(0.250);
                    totalTries++;
                }

                return readValue;
            }
            // Each of the three prescaler steps ends in one retried write through here.
            set
            {
                int totalTries      = 0;
                int maxLatchTries   = 10;
                while (totalTries < maxLatchTries)
                {
                    bool sucessfullyWroteLatch = ml_PrescalerControl.Set(value);
                    if (sucessfullyWroteLatch == true)
                    {
                        break;
                    }
                    else
                    {
                        insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, "Aif255ClockDistribution.PrescalerControl() - Latch write failed");
                    }
                    SystemTimer.Tarry(0.250);
                    totalTries++;
                }
            }
        }
        /// <summary>
        /// Set AD5160 register
        /// </summary>
        public byte AD5160
        {
            // Write-only property: with no getter, callers can only assign a whole byte, and the
            // value cannot be read back or combined with |=.
            set
            {
                int totalTries      = 0;
                int maxLatchTries   = 10;
                while (totalTries < maxLatchTries)
                {
                    bool sucessfullyWroteLatch = ml_AD5160.Set(value);
                    if (sucessfullyWroteLatch == true)
                    {
                        break;
                    }
                    else
                    {
                        insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, "Aif255ClockDistribution.AD5160() - Latch write failed");
                    }
                    SystemTimer.Tarry(0.250);
                    totalTries++;
                }
            }
        }
        /// <summary>
        /// Set AD4360 control register.
        /// </summary>
        public UInt32 AD4360Control
        {
            // Write-only 32-bit latch; Setup2400MHzSynthesizer writes it between the R counter and
            // the N counter.
            set
            {
                int totalTries      = 0;
                int maxLatchTries   = 10;
                while (totalTries < maxLatchTries)
                {
                    bool sucessfullyWroteLatch = ml_AD4360Control.Set(value);
                    if (sucessfullyWroteLatch == true)
                    {
                        break;
                    }
                    else
                    {
                        insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, "Aif255ClockDistribution.AD4360Control() - Latch write failed");
                    }
                    SystemTimer.Tarry(0.250);
                    totalTries++;
                }
            }
        }
        /// <summary>
        /// Set AD4360 R counter register
        /// </summary>
        public UInt32 AD4360RCounter
        {
            // Written first in the synthesizer sequence, before the control word and the 20 ms
            // wait.
            set
            {
                int totalTries      = 0;
                int maxLatchTries   = 10;
                while (totalTries < maxLatchTries)
                {
                    bool sucessfullyWroteLatch = ml_AD4360RCounter.Set(value);
                    if (sucessfullyWroteLatch == true)
                    {
                        break;
                    }
                    else
                    {
                        insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, "Aif255ClockDistribution.AD4360RCounter() - Latch write failed");
                    }
                    SystemTimer.Tarry(0.250);
                    totalTries++;
                }
            }
        }
        /// <summary>
        /// Set AD4360 N counter register
        /// </summary>
        public UInt32 AD4360NCounter
        {
            // Written last in the synthesizer sequence, after the 20 ms wait that follows the R
            // counter and control writes.
            set
            {
                int totalTries      = 0;
                int maxLatchTries   = 10;
                while (totalTries < maxLatchTries)
                {
                    bool sucessfullyWroteLatch = ml_AD4360NCounter.Set(value);
                    if (sucessfullyWroteLatch == true)
                    {
                        break;
                    }
                    else
                    {
                        insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, "Aif255ClockDistribution.AD4360NCounter() - Latch write failed");
                    }
                    SystemTimer.Tarry(0.250);
                    totalTries++;
                }
            }
        }
        /// <summary>
        /// Get if the Aif25.5 Clock is initialized.
        /// </summary>
        public bool Initialized { get { return m_Initialized; } }
        /// <summary>
        /// Get if the step generator clock is enabled.
        /// </summary>
        public bool StepGeneratorClockEnabled { get { return m_StepGeneratorClockEnabled; } }
        /// <summary>
        /// Bind to LogicalHardware
        /// </summary>
        /// <param name="hardwareManager">Hardware Manager Object</param>
        public override void Bind(HardwareManager hardwareManager)
        {
            //Pre-binding
            ml_ClockCalibratorSignalControl.Bind(hardwareManager);
            ml_ClockPhaseAlignmentControl.Bind(hardwareManager);
            ml_SerialICResetPowerDownControl.Bind(hardwareManager);
            ml_PrescalerControl.Bind(hardwareManager);
            ml_ParallelToSerialPclkDcmReset.Bind(hardwareManager);
            ml_V6SoftReset.Bind(hardwareManager);
            ml_V6ClockSelection.Bind(hardwareManager);
            ml_AD5160.Bind(hardwareManager);
            ml_AD4360Control.Bind(hardwareManager);
            ml_AD4360RCounter.Bind(hardwareManager);
            ml_AD4360NCounter.Bind(hardwareManager);
            ml_AD9518ControlConfiguration.Bind(hardwareManager);
            ml_AD9518PfdCpControl.Bind(hardwareManager);
            ml_AD9518RCounterLSB.Bind(hardwareManager);
            ml_AD9518RCounterMSB.Bind(hardwareManager);
            ml_AD9518ACounter.Bind(hardwareManager);
            ml_AD9518BCounterLSB.Bind(hardwareManager);
            ml_AD9518BCounterMSB.Bind(hardwareManager);
            ml_AD9518PllControl1.Bind(hardwareManager);
            ml_AD9518PllControl2.Bind(hardwareManager);
            ml_AD9518PllControl3.Bind(hardwareManager);
            ml_AD9518PllControl4.Bind(hardwareManager);
            ml_AD9518PllControl5.Bind(hardwareManager);
            ml_AD9518PllControl6.Bind(hardwareManager);
            ml_AD9518PllControl7.Bind(hardwareManager);
            ml_AD9518PllControl8.Bind(hardwareManager);
            ml_AD9518UpdateRegisters.Bind(hardwareManager);
            ml_AD9518VcoDivider.Bind(hardwareManager);
            ml_AD9518InputClks.Bind(hardwareManager);
            ml_AD9518PllStatus.Bind(hardwareManager);
            ml_AD9518LvPeclOutput0.Bind(hardwareManager);
            ml_AD9518LvPeclOutput1.Bind(hardwareManager);
            ml_AD9518LvPeclOutput2.Bind(hardwareManager);
            ml_AD9518LvPeclOutput3.Bind(hardwareManager);
            ml_AD9518LvPeclOutput4.Bind(hardwareManager);
            ml_AD9518LvPeclOutput5.Bind(hardwareManager);
            ml_AD9518Divider0Control2.Bind(hardwareManager);
            ml_AD9518Divider1Cycles.Bind(hardwareManager);
            ml_AD9518Divider1Control1.Bind(hardwareManager);
            ml_AD9518Divider1Control2.Bind(hardwareManager);
            ml_AD9518Divider2Cycles.Bind(hardwareManager);
            ml_AD9518Divider2Control1.Bind(hardwareManager);
            ml_AD9518Divider2Control2.Bind(hardwareManager);
            ml_AD9510ClockControl.Bind(hardwareManager);
            ml_AD9510ClockOutput0Level.Bind(hardwareManager);
            ml_AD9510ClockOutput1Level.Bind(hardwareManager);
            ml_AD9510ClockOutput2Level.Bind(hardwareManager);
            ml_AD9510ClockOutput3Level.Bind(hardwareManager);
            ml_AD9510ClockOutput4Level.Bind(hardwareManager);
            ml_AD9510ClockOutput5Level.Bind(hardwareManager);
            ml_AD9510ClockOutput6Level.Bind(hardwareManager);
            ml_AD9510ClockOutput7Level.Bind(hardwareManager);
            ml_AD9510Divider0CycleControl.Bind(hardwareManager);
            ml_AD9510Divider1CycleControl.Bind(hardwareManager);
            ml_AD9510Divider2CycleControl.Bind(hardwareManager);
            ml_AD9510Divider3CycleControl.Bind(hardwareManager);
            ml_AD9510Divider4CycleControl.Bind(hardwareManager);
            ml_AD9510Divider5CycleControl.Bind(hardwareManager);
            ml_AD9510Divider6CycleControl.Bind(hardwareManager);
            ml_AD9510Divider7CycleControl.Bind(hardwareManager);
            ml_AD9510Divider0NoSync.Bind(hardwareManager);
            ml_AD9510Divider1NoSync.Bind(hardwareManager);
            ml_AD9510Divider2NoSync.Bind(hardwareManager);
            ml_AD9510Divider3NoSync.Bind(hardwareManager);
            ml_AD9510Divider4NoSync.Bind(hardwareManager);
            ml_AD9510Divider5NoSync.Bind(hardwareManager);
            ml_AD9510Divider6NoSync.Bind(hardwareManager);
            ml_AD9510Divider7NoSync.Bind(hardwareManager);
            ml_AD9510LvPeclOutput1.Bind(hardwareManager);
            ml_AD9510LvPeclOutput2.Bind(hardwareManager);
            ml_AD9510SoftSync.Bind(hardwareManager);
            ml_AD9510UpdateRegisters.Bind(hardwareManager);

            // The arrays are built only after the individual latches are bound, in index order, so
            // ml_AD9510ClockOutputLevels[i] is ClockOutput{i}Level and the value tables at the top
            // of the class line up with it.
            ml_AD9510ClockOutputLevels = new ManagedLatch[] 
            { 
                ml_AD9510ClockOutput0Level, 
                ml_AD9510ClockOutput1Level, 
                ml_AD9510ClockOutput2Level, 
                ml_AD9510ClockOutput3Level, 
                ml_AD9510ClockOutput4Level, 
                ml_AD9510ClockOutput5Level, 
                ml_AD9510ClockOutput6Level, 
                ml_AD9510ClockOutput7Level
            };

            ml_AD9510DividerCycleControls = new ManagedLatch[] 
            { 
                ml_AD9510Divider0CycleControl, 
                ml_AD9510Divider1CycleControl, 
                ml_AD9510Divider2CycleControl, 
                ml_AD9510Divider3CycleControl, 
                ml_AD9510Divider4CycleControl, 
                ml_AD9510Divider5CycleControl, 
                ml_AD9510Divider6CycleControl, 
                ml_AD9510Divider7CycleControl
            };

            ml_AD9510DividerSyncValues = new ManagedLatch[] 
            { 
                ml_AD9510Divider0NoSync,
                ml_AD9510Divider1NoSync,
                ml_AD9510Divider2NoSync,
                ml_AD9510Divider3NoSync,
                ml_AD9510Divider4NoSync,
                ml_AD9510Divider5NoSync,
                ml_AD9510Divider6NoSync,
                ml_AD9510Divider7NoSync
            };
            //Onboard Reference and Global Reference hardware
            m_FrequencyReference = hardwareManager.GetHardware("FrequencyReference") as GenovaFrequencyReferencePerf;
            // An as cast returns null for a missing or differently typed object. Bind reports
            // nothing here; Init catches it by leaving m_ValidHardware false.
            m_Aif255Diagnostics = hardwareManager.GetHardware("Aif255Diagnostics") as Aif255Diagnostics;
        }
        /// <summary>
        /// Initialize
        /// </summary>
        public override void Init()
        {
            // Check if hardware is available or not.
            if (this.ml_ClockCalibratorSignalControl != null && this.ml_ClockCalibratorSignalControl.Bound
                && this.ml_ClockPhaseAlignmentControl != null && this.ml_ClockPhaseAlignmentControl.Bound
                && this.ml_SerialICResetPowerDownControl != null && this.ml_SerialICResetPowerDownControl.Bound
                && this.ml_PrescalerControl != null && this.ml_PrescalerControl.Bound
                && this.ml_ParallelToSerialPclkDcmReset != null && this.ml_ParallelToSerialPclkDcmReset.Bound
                && this.ml_V6SoftReset != null && this.ml_V6SoftReset.Bound
                && this.ml_V6ClockSelection != null && this.ml_V6ClockSelection.Bound
                && this.ml_AD5160 != null && this.ml_AD5160.Bound
                && this.ml_AD4360Control != null && this.ml_AD4360Control.Bound
                && this.ml_AD4360RCounter != null && this.ml_AD4360RCounter.Bound
                && this.ml_AD4360NCounter != null && this.ml_AD4360NCounter.Bound
                && this.ml_AD9518ControlConfiguration != null && this.ml_AD9518ControlConfiguration.Bound
                && this.ml_AD9518PfdCpControl != null && this.ml_AD9518PfdCpControl.Bound
                && this.ml_AD9518RCounterLSB != null && this.ml_AD9518RCounterLSB.Bound
                && this.ml_AD9518RCounterMSB != null && this.ml_AD9518RCounterMSB.Bound
                && this.ml_AD9518ACounter != null && this.ml_AD9518ACounter.Bound
                && this.ml_AD9518BCounterLSB != null && this.ml_AD9518BCounterLSB.Bound
                && this.ml_AD9518BCounterMSB != null && this.ml_AD9518BCounterMSB.Bound
                && this.ml_AD9518PllControl1 != null && this.ml_AD9518PllControl1.Bound
                && this.ml_AD9518PllControl2 != null && this.ml_AD9518PllControl2.Bound
                && this.ml_AD9518PllControl3 != null && this.ml_AD9518PllControl3.Bound
                && this.ml_AD9518PllControl4 != null && this.ml_AD9518PllControl4.Bound
                && this.ml_AD9518PllControl5 != null && this.ml_AD9518PllControl5.Bound
                && this.ml_AD9518PllControl6 != null && this.ml_AD9518PllControl6.Bound
                && this.ml_AD9518PllControl7 != null && this.ml_AD9518PllControl7.Bound
                && this.ml_AD9518PllControl8 != null && this.ml_AD9518PllControl8.Bound
                && this.ml_AD9518UpdateRegisters != null && this.ml_AD9518UpdateRegisters.Bound
                && this.ml_AD9518VcoDivider != null && this.ml_AD9518VcoDivider.Bound
                && this.ml_AD9518InputClks != null && this.ml_AD9518InputClks.Bound
                && this.ml_AD9518PllStatus != null && this.ml_AD9518PllStatus.Bound
                && this.ml_AD9518LvPeclOutput0 != null && this.ml_AD9518LvPeclOutput0.Bound
                && this.ml_AD9518LvPeclOutput1 != null && this.ml_AD9518LvPeclOutput1.Bound
                && this.ml_AD9518LvPeclOutput2 != null && this.ml_AD9518LvPeclOutput2.Bound
                && this.ml_AD9518LvPeclOutput3 != null && this.ml_AD9518LvPeclOutput3.Bound
                && this.ml_AD9518LvPeclOutput4 != null && this.ml_AD9518LvPeclOutput4.Bound
                && this.ml_AD9518LvPeclOutput5 != null && this.ml_AD9518LvPeclOutput5.Bound
                && this.ml_AD9518Divider0Control2 != null && this.ml_AD9518Divider0Control2.Bound
                && this.ml_AD9518Divider1Cycles != null && this.ml_AD9518Divider1Cycles.Bound
                && this.ml_AD9518Divider1Control1 != null && this.ml_AD9518Divider1Control1.Bound
                && this.ml_AD9518Divider1Control2 != null && this.ml_AD9518Divider1Control2.Bound
                && this.ml_AD9518Divider2Cycles != null && this.ml_AD9518Divider2Cycles.Bound
                && this.ml_AD9518Divider2Control1 != null && this.ml_AD9518Divider2Control1.Bound
                && this.ml_AD9518Divider2Control2 != null && this.ml_AD9518Divider2Control2.Bound
                && this.ml_AD9510ClockControl != null && this.ml_AD9510ClockControl.Bound
                && this.ml_AD9510ClockOutput0Level != null && this.ml_AD9510ClockOutput0Level.Bound
                && this.ml_AD9510ClockOutput1Level != null && this.ml_AD9510ClockOutput1Level.Bound
                && this.ml_AD9510ClockOutput2Level != null && this.ml_AD9510ClockOutput2Level.Bound
                && this.ml_AD9510ClockOutput3Level != null && this.ml_AD9510ClockOutput3Level.Bound
                && this.ml_AD9510ClockOutput4Level != null && this.ml_AD9510ClockOutput4Level.Bound
                && this.ml_AD9510ClockOutput5Level != null && this.ml_AD9510ClockOutput5Level.Bound
                && this.ml_AD9510ClockOutput6Level != null && this.ml_AD9510ClockOutput6Level.Bound
                && this.ml_AD9510ClockOutput7Level != null && this.ml_AD9510ClockOutput7Level.Bound
                && this.ml_AD9510Divider0CycleControl != null && this.ml_AD9510Divider0CycleControl.Bound
                && this.ml_AD9510Divider1CycleControl != null && this.ml_AD9510Divider1CycleControl.Bound
                && this.ml_AD9510Divider2CycleControl != null && this.ml_AD9510Divider2CycleControl.Bound
                && this.ml_AD9510Divider3CycleControl != null && this.ml_AD9510Divider3CycleControl.Bound
                && this.ml_AD9510Divider4CycleControl != null && this.ml_AD9510Divider4CycleControl.Bound
                && this.ml_AD9510Divider5CycleControl != null && this.ml_AD9510Divider5CycleControl.Bound
                && this.ml_AD9510Divider6CycleControl != null && this.ml_AD9510Divider6CycleControl.Bound
                && this.ml_AD9510Divider7CycleControl != null && this.ml_AD9510Divider7CycleControl.Bound
                && this.ml_AD9510Divider0NoSync != null && this.ml_AD9510Divider0NoSync.Bound
                && this.ml_AD9510Divider1NoSync != null && this.ml_AD9510Divider1NoSync.Bound
                && this.ml_AD9510Divider2NoSync != null && this.ml_AD9510Divider2NoSync.Bound
                && this.ml_AD9510Divider3NoSync != null && this.ml_AD9510Divider3NoSync.Bound
                && this.ml_AD9510Divider4NoSync != null && this.ml_AD9510Divider4NoSync.Bound
                && this.ml_AD9510Divider5NoSync != null && this.ml_AD9510Divider5NoSync.Bound
                && this.ml_AD9510Divider6NoSync != null && this.ml_AD9510Divider6NoSync.Bound
                && this.ml_AD9510Divider7NoSync != null && this.ml_AD9510Divider7NoSync.Bound
                && this.ml_AD9510LvPeclOutput1 != null && this.ml_AD9510LvPeclOutput1.Bound
                && this.ml_AD9510LvPeclOutput2 != null && this.ml_AD9510LvPeclOutput2.Bound
                && this.ml_AD9510SoftSync != null && this.ml_AD9510SoftSync.Bound
                && this.ml_AD9510UpdateRegisters != null && this.ml_AD9510UpdateRegisters.Bound
                && m_FrequencyReference != null
                && m_Aif255Diagnostics != null)
            {
                // The only place the flag is raised. If any latch is missing or unbound, or either
                // helper object is null, the flag keeps its earlier value, which is false unless
                // an earlier Init succeeded.
                m_ValidHardware = true; //valid hardware
            }
        }
        /// <summary>
        /// Initalize the 2400MHz clock generator within the AIF 25.5 unless locked to less 
        /// optimal clock source such as external clock, frequency reference.
        /// </summary>
        /// <param name="clockSource">clockSource  - Desired clock source.</param>
        public void Initialize(Aif255ClockSources clockSource)
        {
            //Step 0:  Set default initialization status as "false".
            m_Initialized = false;
            
            //"Pre-check" to ensure everything is connected properly.
            if (m_ValidHardware == false)
            {
                // With invalid hardware nothing is written. m_Initialized also stays false, so the
                // general failure below is logged as well and the caller sees two reports.
                insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, "Aif255ClockDistribution.Initialize() - Initialization failed. Required hardware does not exist");
                //return as false, since device is not initialized.
            }
            else
            {
                //Step 1:  Enable the desired clock source.
                EnableClockSource(clockSource, true);
                
                //Step 2:  Select the desired clock source by writing to the clock 
                //         calibrator signal control latch register.
                SelectClockSource(clockSource);
                
                //Step 3:  Setup the ALC for 2.4 GHz.
                Setup2400MHzALC(clockSource);
                
                //Step 4:Setup the pre-scaler to divide by 1 for 2.4 GHz 
                //       (clock range of 2.4 GHz to to 2.6 GHz).
                Setup2400MHzPrescaler();
                
                //Step 5:Setup the distribution chip #1  (AD9510 – Output= 2400 MHz, 
                //       2400 MHz, 200 MHz, 200 MHz,200 MHz,20MHz,20MHz,20MHz) 
                //       by calling the function EnableAD9510.
                
                //Enable the AD9510
                if (EnableAD9510(true) == true)
                {
                    //Step 6:Reset all DCMs by setting bit 0 of the latch register 
                    //       V6SoftReset to hex 1.
                    ResetDCMs();

                    //Step 7:Verify the selected clock source is locked using the function
                    //       VerifyClockSource, and set the local variable m_Initialized to 
                    //       true if maintained lock to the desired clock.
                    if (VerifyClockSource(clockSource) == true)
                    {
                        // Success needs both a checked AD9510 setup and a V6/S6 lock. When
                        // EnableAD9510 returns false, the DCM reset and the lock check are skipped
                        // entirely.
                        m_Initialized = true;
                    }
                }
            }

            //Check initialize status.
            if (m_Initialized == false)
            {
                // Logged whenever m_Initialized is still false. Every path that reaches here with
                // a failure has already logged its own more specific error.
                insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, "Aif255ClockDistribution.Initialize() - Initialization failed. One or more components failed to initialize");
            }
        }
        /// <summary>
        /// Enable individual clock generator paths.
        /// </summary>
        /// <param name="clockSource">Desired clock source</param>
        /// <param name="enabled">Enable/Disable clock</param>
        public void EnableClockSource(Aif255ClockSources clockSource, bool enabled)
        {
            // Enabling one source does not turn the others off, except External, which switches
            // off the frequency reference output and the onboard backup oscillator and
            // synthesizer. Any other enum value changes nothing.
            switch (clockSource)
            {
                case Aif255ClockSources.OnboardBackup:
                    if (enabled == true)
                    {
                        // Sets bit 0 of the calibrator latch by reading it, ORing in 0x01 and
                        // writing the result back.
                        ClockCalibratorSignalControl |= BCKP_CLK_OSC_EN_BITMASK;
                        // 0xEF is the complement of BCKP_CLK_SYNTH_EN_BITMASK and clears only bit
                        // 4, so 0x14 becomes 0x04. In this latch enable clears the bit and disable
                        // sets it, the opposite of the calibrator latch.
                        SerialICResetPowerDownControl &= 0xEF;
                        // The AD4360 synthesizer is programmed only on this path, after its enable
                        // bits change; the other sources never reprogram it.
                        Setup2400MHzSynthesizer();
                    }
                    else
                    {
                        // 0xFE clears bit 0, the complement of BCKP_CLK_OSC_EN_BITMASK, and the OR
                        // below sets bit 4, undoing both changes of the enable branch.
                        ClockCalibratorSignalControl &= 0xFE;
                        SerialICResetPowerDownControl |= BCKP_CLK_SYNTH_EN_BITMASK;
                    }
                    break;
                case Aif255ClockSources.FrequencyReference:
                    if (enabled == true)
                    {
                        // This source only switches the reference object's 2400 MHz output; no
                        // latch of this class changes.
                        m_FrequencyReference.Ref2400MHzOutput = true;
                    }
                    else
                    {
                        m_FrequencyReference.Ref2400MHzOutput = false;
                    }                
                    break;
                case Aif255ClockSources.External:
                    if (enabled == true)
                    {
                        // Selecting External turns off both other sources: the reference output
                        // goes off, and the same two bit changes as in the OnboardBackup disable
                        // branch follow.
                        m_FrequencyReference.Ref2400MHzOutput = false;
                        ClockCalibratorSignalControl &= 0xFE;
                        SerialICResetPowerDownControl |= BCKP_CLK_SYNTH_EN_BITMASK;
                    }
                    else
                    {
                        //NOTE:  Do nothing to disable external source.
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Select V6 clock source.
        /// </summary>
        /// <param name="clockSource">Clock source </param>
        public void SelectClockSource(Aif255ClockSources clockSource)
        {
            // Each case makes two read-modify-writes of ClockCalibratorSignalControl and then sets
            // the V6 selection latch directly. OnboardBackup clears bit 1 and sets bit 2,
            // FrequencyReference sets both, and External clears both and writes 1 to the V6 latch.
            // Example: from 0x01, OnboardBackup gives 0x01 & 0xFD = 0x01, then 0x01 | 0x04 = 0x05.
            switch (clockSource)
            {
                case Aif255ClockSources.OnboardBackup:
                    ClockCalibratorSignalControl &= 0xFD;  //SEL_CLK_SRC_BITMASK
                    ClockCalibratorSignalControl |= SEL_CLK_PATH_BITMASK;
                    // Direct Set with no retry and its bool result discarded, so a failed write
                    // here goes unreported.
                    ml_V6ClockSelection.Set(0);
                    break;
                case Aif255ClockSources.FrequencyReference:
                    ClockCalibratorSignalControl |= SEL_CLK_SRC_BITMASK;
                    ClockCalibratorSignalControl |= SEL_CLK_PATH_BITMASK;
                    ml_V6ClockSelection.Set(0);
                    break;
                case Aif255ClockSources.External:
                    ClockCalibratorSignalControl &= 0xFD;  //SEL_CLK_SRC_BITMASK
                    ClockCalibratorSignalControl &= 0xFB;  //SEL_CLK_PATH_BITMASK
                    // External is the only source that writes 1 to the V6 selection latch.
                    ml_V6ClockSelection.Set(1);
                    break;
                // An unknown enum value leaves all selection bits and the V6 latch as they were.
                default:
                    break;
            }
        }
        /// <summary>
        /// Verify the the desired clock source has locked
        /// </summary>
        /// <param name="clockSource">Clock Source to verify</param>
        /// <returns>true/ false is the clock source is locked.</returns>
        public bool VerifyClockSource(Aif255ClockSources clockSource)
        {
            bool clockLocked  = false;
            bool s6Locked     = false;
            bool v6Locked     = false;
            
            //Check V6 status
            v6Locked = (m_Aif255Diagnostics.V6ClockStatus & V6_LOCKED_TO_CLK_SRC) == V6_LOCKED_TO_CLK_SRC;
            // The V6 bit is read once, before the switch, and the S6 bit checked depends on the
            // source. An enum value outside the three cases leaves s6Locked false, so the call
            // returns false and logs the S6 error.
            switch (clockSource)
            {
                case Aif255ClockSources.OnboardBackup:
                    s6Locked = (m_Aif255Diagnostics.S6RealTimeStatus & S6_LOCKED_TO_ONBOARD_CLK) == S6_LOCKED_TO_ONBOARD_CLK;
                    break;
                case Aif255ClockSources.FrequencyReference:
                    s6Locked = (m_Aif255Diagnostics.S6RealTimeStatus & S6_LOCKED_TO_FREQREF_CLK) == S6_LOCKED_TO_FREQREF_CLK;
                    break;
                // For External the result therefore depends on the V6 bit alone.
                case Aif255ClockSources.External:
                    s6Locked = true;  //Do nothing - No s6 status bit that can be checked here
                    break;
            }

            //Is everything locked?
            clockLocked = (v6Locked == true) && (s6Locked == true);
            // Each failing side gets its own error, so a double failure logs two reports.
            if (clockLocked == false)
            {
                if (v6Locked == false)
                {
                    insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, "Aif255ClockDistribution.VerifyClockSource() - V6 FPGA did not successfully lock to clock source");
                }
                if (s6Locked == false)
                {
                    insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, "Aif255ClockDistribution.VerifyClockSource() - S6 FPGA did not successfully lock to clock source");
                }
            }
            
            return clockLocked;
        }
        /// <summary>
        /// Enable or Disable the AD9510 chip. 
        /// 
        /// This function is broken up into two main section, of which the second main section is broken up into 
        /// two minor sections. The first main section enables the AD9510 by programming it to select CLK2 (the 
        /// 2400 MHz clock source) as the distribution chip's input clock. The second main section disables 
        /// the AD9510 and then within this second section it is broken up into two smaller sections that first 
        /// setup the output divider for operation and lastly uses the sync function of the AD9510 to keep the 
        /// multiple dividers synchronized.
        /// </summary>
        /// <param name="enable">Enable or Disable AD9510</param>
        /// <returns>True if all register writes were verified.</returns>
        public bool EnableAD9510(bool enable)
        {
            // success starts true and is cleared by the first read-back mismatch, and the loops
            // stop at that mismatch.
            bool success = true;
            byte readValue = 0;

            if (enable == true)
            {
                //// Enable AD9510 (Main Section #1) //
                AD9510ClockControl = AD9510_SEL_CLK2_INPUT;
                // Read back through the retrying getter. A mismatch ends the enable path at once,
                // with no divider writes, no update strobe and no phase sync.
                readValue = AD9510ClockControl;
                if (readValue != AD9510_SEL_CLK2_INPUT)
                {
                    insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, string.Format("Aif255ClockDistribution.SetupAD9510ClockControl() - Write to AD9510 clock control register failed. Set value is {0}. Read back value is {1}", AD9510_SEL_CLK2_INPUT.ToString(), readValue.ToString()));
                    success = false;
                }
                else
                {
                    // Set up Divider Sections (Main Section #2) //
                    for (int i=0; i<AD9510_NUM_OUTPUTS_DIVIDERS; ++i)
                    {
                        //Section 2A - Set up Divider Clock Outputs
                        SetAD9510ClockOutputLevel(i, AD9510_OUTPUT_LEVELS_ENABLE[i]);
                        // Each output is configured in the order level, cycle control, sync, each
                        // step checked before the next, and output i is finished before output i+1
                        // starts. A mismatch breaks the loop and leaves the higher-numbered
                        // outputs unwritten.
                        readValue = GetAD9510ClockOutputLevel(i);
                        if (readValue != AD9510_OUTPUT_LEVELS_ENABLE[i])
                        {
                            insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, string.Format("Aif255ClockDistribution.SetupAD9510ClockOutputs() - Clock output {0} level register latch write failed. Set value is {1}. Read back value is {2}", i.ToString(), AD9510_OUTPUT_LEVELS_ENABLE[i].ToString(), readValue.ToString()));
                            success = false;
                            break;
                        }

                        //Section 2B - Set up Divider Cycle Controls
                        SetAD9510DividerCycleControl(i, AD9510_DIVIDER_VALUES[i]);
                        // Compared with the table entry; a read that failed all ten tries returns
                        // zero, which counts as a mismatch for every entry except divider 0, whose
                        // table value is 0x00.
                        readValue = GetAD9510DividerCycleControl(i);
                        if (readValue != AD9510_DIVIDER_VALUES[i])
                        {
                            insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, string.Format("Aif255ClockDistribution.SetupAD9510ClockOutputs() - Divider {0} cycle control register latch write failed. Set value is {1}. Read back value is {2}", i.ToString(), AD9510_DIVIDER_VALUES[i].ToString(), readValue.ToString()));
                            success = false;
                            break;
                        }

                        //Section 2C - Set up Divider Sync
                        SetAD9510DividerSync(i, AD9510_DIVIDER_SYNC_VALUES[i]);
                        readValue = GetAD9510DividerSync(i);
                        if (readValue != AD9510_DIVIDER_SYNC_VALUES[i])
                        {
                            insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, string.Format("Aif255ClockDistribution.SetupAD9510ClockOutputs() - Divider {0} sync register latch write failed. Set value is {1}. Read back value is {2}", i.ToString(), AD9510_DIVIDER_SYNC_VALUES[i].ToString(), readValue.ToString()));
                            success = false;
                            break;
                        }
                    }
                    // Runs even after the loop broke early, so whatever was written before the
                    // mismatch is strobed and then phase-synced, while the false result still
                    // reaches the caller.
                    ml_AD9510UpdateRegisters.Set(AD9510_STROBE_UPDATE_REG);
                    PhaseSyncAD9510Outputs();
                }
            }
            else
            {
                // Disable AD9510 (Main Section #1 - AD9510 disable portion) //
                for (int j=0; j<AD9510_NUM_OUTPUTS_DIVIDERS; ++j)
                {
                    // Disabling writes only the eight output levels from the disable table; clock
                    // control, divider and sync latches keep their values.
                    SetAD9510ClockOutputLevel(j, AD9510_OUTPUT_LEVELS_DISABLE[j]);
                    readValue = GetAD9510ClockOutputLevel(j);
                    if (readValue != AD9510_OUTPUT_LEVELS_DISABLE[j])
                    {
                        insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, string.Format("Aif255ClockDistribution.SetupAD9510ClockOutputs() - Clock output {0} level register latch write failed. Set value is {1}. Read back value is {2}", j.ToString(), AD9510_OUTPUT_LEVELS_DISABLE[j].ToString(), readValue.ToString()));
                        success = false;
                        break;
                    }
                }
                // Strobed even when a read-back mismatch stopped the loop early.
                ml_AD9510UpdateRegisters.Set(AD9510_STROBE_UPDATE_REG);
            }

            // DisableClockPath ignores this result, and Initialize uses it to decide whether to
            // reset DCMs and check lock.
            return success;
        }
        /// <summary>
        /// Since the step synthesizer uses the AD9510 as its reference, the subsequent 
        /// steps fail. The PhaseSyncAD9510Outputs function fixes that problem by doing 
        /// a phase sync on the AD9510 output divider chip.
        /// </summary>
        public void PhaseSyncAD9510Outputs()
        {
            // Pulses the soft sync latch: set to 1 and strobed, held for 10 ms, then cleared and
            // strobed again. All four writes are direct, with no retry and their results ignored.
            ml_AD9510SoftSync.Set(1);
            ml_AD9510UpdateRegisters.Set(AD9510_STROBE_UPDATE_REG);
            //Delay for a few ms
            SystemTimer.Tarry(0.010);
            ml_AD9510SoftSync.Set(0);
            ml_AD9510UpdateRegisters.Set(AD9510_STROBE_UPDATE_REG);
        }
        /// <summary>
        /// Setups 2400MHz pre-scaler ("divide by 2" assuming A15 on...) 
        /// to supply a 2.4GHz reference to the 2400MHz PLL
        /// </summary>
        public void Setup2400MHzPrescaler()
        {
            // Three steps with 100 ms waits: write the division value, OR in the load bits (0x0001
            // | 0x0300 = 0x0301 if the first write read back unchanged), then AND the value with
            // 0x03FF. The |= and &= each do a retried read and a retried write of the 16-bit
            // latch.
            PrescalerControl = PRESCALER_DIV_BY_2; //All other bits "don't care"
            //Delay for a 100ms
            SystemTimer.Tarry(0.100);
            PrescalerControl |= PRESCALER_LOAD_BITMASK; //Load prescaler current state
            //Delay for a 100ms
            SystemTimer.Tarry(0.100);
            PrescalerControl &= 0x03FF; //clear load bits (ones, for default control bit setting)
        }
        /// <summary>
        /// Setup AD5160 which is a variable resistor in the EVAL-CN0150SDPZ board. 
        /// It is used for setting the control voltage value of the VCO within the evaluation board.
        /// </summary>
        /// <param name="clockSource">clockSource - Desired clock source</param>
        public void Setup2400MHzALC(Aif255ClockSources clockSource)
        {
            // OnboardBackup and FrequencyReference share the default value, External writes
            // ALC_REF_VOLTAGE_ISOLATION, and any other value writes nothing.
            switch (clockSource)
            {
                case Aif255ClockSources.OnboardBackup:
                case Aif255ClockSources.FrequencyReference:
                    AD5160 = (Byte)ALC_REF_VOLTAGE_DEFAULT;
                    break;
                case Aif255ClockSources.External:
                    AD5160 = (Byte)ALC_REF_VOLTAGE_ISOLATION;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// This function first writes the R divider and control register values (in this order) 
        /// for the 2.4 GHz synthesizer, which is internal to the AIF25.5. Once the R counter 
        /// registers are written to, the function delays for 20ms then it writes the N divider value.
        /// </summary>
        public void Setup2400MHzSynthesizer()
        {
            // Called only from EnableClockSource when the onboard backup is enabled. Each
            // assignment goes through a write-only retrying setter, so nothing is read back.
            AD4360RCounter = AD4360_RCOUNTER_SETTING;
            AD4360Control = AD4360_CTRL_SETTING;
            SystemTimer.Tarry(0.020); //Delay for a 20ms
            AD4360NCounter = AD4360_NCOUNTER_SETTING;
        }
        /// <summary>
        /// Reset all DLLs/DCMs in the design.
        /// </summary>
        public void ResetDCMs()
        {
            // A single direct Set with no retry and the bool result discarded.
            ml_V6SoftReset.Set(1);
        }
        /// <summary>
        /// Disable Clock Path
        /// </summary>
        public void DisableClockPath()
        {
            //- It's important to do this first since we need to set DLLs/DCMs in reset
            EnableAD9510(false);
            // After the AD9510 outputs are off, the path switches to External selection (both
            // select bits cleared, V6 latch 1), the AD5160 gets the isolation value, and both
            // internal sources are disabled. External needs no disabling because its disable
            // branch does nothing.
            SelectClockSource(Aif255ClockSources.External);
            Setup2400MHzALC(Aif255ClockSources.External); //minimize RFin leakage
            // Disabling OnboardBackup clears bit 0 of the calibrator latch and sets bit 4 of the
            // power-down latch; disabling FrequencyReference turns off the reference's 2400 MHz
            // output.
            EnableClockSource(Aif255ClockSources.OnboardBackup, false);
            EnableClockSource(Aif255ClockSources.FrequencyReference, false);
        }
        /// <summary>
        /// Enable Phase sync signal
        /// </summary>
        /// <param name="enabled">Enable/ Disable phase align signal</param>
        public void EnablePhaseSyncSignal(bool enabled)
        {
            if (enabled == true)
            {
                // Two separate read-modify-writes, bit 0 set and then bit 1 cleared. Example: 0x02
                // becomes 0x03, then 0x01.
                ClockPhaseAlignmentControl |= PHASE_REF_FANOUT_EN_BITMASK;
                ClockPhaseAlignmentControl &= 0xFD;  // PHASE_REF_EN_BITMASK
            }
            else
            {
                // Disable only sets bit 1 and leaves bit 0 as it was, so 0x01 becomes 0x03.
                ClockPhaseAlignmentControl |= PHASE_REF_EN_BITMASK;
            }
        }
        /// <summary>
        /// Enable cw generator clock
        /// </summary>
        /// <param name="enabled">Enable/disable cw generator clock</param>
        public void EnableCwGeneratorClock(bool enabled)
        {
            if (enabled == true)
            {    
                // Write, read back, compare, then strobe the AD9510 update latch. The strobe
                // happens even after a mismatch, and failure shows only in the logged error since
                // the method returns nothing.
                AD9510LvPeclOutput2 = (Byte)CW_SYNTH_CLK_EN;
                byte readValue = AD9510LvPeclOutput2;
                if (readValue != CW_SYNTH_CLK_EN)
                {
                    insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, string.Format("Aif255ClockDistribution.EnableCwGeneatorClock() - Write to AD9510 LVPECL output register 2 failed. Set value is {0}. Read back value is {1}", CW_SYNTH_CLK_EN.ToString(), readValue.ToString()));
                }
                ml_AD9510UpdateRegisters.Set(AD9510_STROBE_UPDATE_REG);
            }
            else
            {
                // Mirrors the enable path with CW_SYNTH_CLK_DISABLE and, again, strobes whatever
                // the read-back showed.
                AD9510LvPeclOutput2 = CW_SYNTH_CLK_DISABLE;
                byte readValue = AD9510LvPeclOutput2;
                if (readValue != CW_SYNTH_CLK_DISABLE)
                {
                    insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, string.Format("Aif255ClockDistribution.EnableCwGeneatorClock() - Write to AD9510 LVPECL output register 2 failed. Set value is {0}. Read back value is {1}", CW_SYNTH_CLK_DISABLE.ToString(), readValue.ToString()));
                }
                ml_AD9510UpdateRegisters.Set(AD9510_STROBE_UPDATE_REG);
            }
        }
        /// <summary>
        /// This function selects the step generator-specific hardware.
        /// </summary>
        /// <param name="enabled">Enable/Disable step generator clock</param>
        public void EnableStepGeneratorClock(bool enabled)
        {
            if (enabled == true)
            {    
                // Enable order: AD9510 output 1 on and strobed, then bit 2 of the power-down latch
                // cleared, then the AD9518 programmed. Disable runs the first two steps in reverse
                // order and does not touch the AD9518.
                AD9510LvPeclOutput1 = STEP_SYNTH_CLK_EN;
                byte readValue = AD9510LvPeclOutput1;
                if (readValue != STEP_SYNTH_CLK_EN)
                {
                    insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, string.Format("Aif255ClockDistribution.EnableStepGeneratorClock() - Write to AD9510 LVPECL output register 1 failed. Set value is {0}. Read back value is {1}", STEP_SYNTH_CLK_EN.ToString(), readValue.ToString()));
                }
                ml_AD9510UpdateRegisters.Set(AD9510_STROBE_UPDATE_REG);

                // 0xFB clears only bit 2, the complement of STEP_SYNTH_EN_BITMASK, and keeps the
                // other bits read from the latch.
                SerialICResetPowerDownControl &= 0xFB; //STEP_SYNTH_EN_BITMASK

                // AD9518 Set up
                SetupStepGeneratorClock();
                
                // Set regardless of outcome: read-back mismatches and AD9518 setup errors are only
                // logged.
                m_StepGeneratorClockEnabled = true;
            }
            else
            {
                // Sets bit 2 before the AD9510 output is turned off, the reverse of the enable
                // order.
                SerialICResetPowerDownControl |=  STEP_SYNTH_EN_BITMASK;
                AD9510LvPeclOutput1 = STEP_SYNTH_CLK_DISABLE;
                byte readValue = AD9510LvPeclOutput1;
                if (readValue != STEP_SYNTH_CLK_DISABLE)
                {
                    insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, string.Format("Aif255ClockDistribution.EnableStepGeneratorClock() - Write to AD9510 LVPECL output register 1 failed. Set value is {0}. Read back value is {1}", STEP_SYNTH_CLK_DISABLE.ToString(), readValue.ToString()));
                }
                ml_AD9510UpdateRegisters.Set(AD9510_STROBE_UPDATE_REG);
                
                // Cleared even if the read-back of the disable value did not match.
                m_StepGeneratorClockEnabled = false;
            }
        }
        /// <summary>
        /// This function configures the AD9518 PLL based upon hex values derived 
        /// using the devices evaluation board software, which is used to explore 
        /// the full capabilities of the device.
        /// </summary>
        public void SetupStepGeneratorClock()
        {
            // Top-level setup //
            ml_AD9518ControlConfiguration.Set(0x99);
            // Every AD9518 write here is a single Set with no retry and its result ignored. The
            // register values are fixed bytes, and failures show up only through the calibration
            // timeout and the lock status check at the end.
            ml_AD9518PfdCpControl.Set(0x7C);
            ml_AD9518RCounterLSB.Set(0x0A); //R counter
            ml_AD9518RCounterMSB.Set(0x00);
            ml_AD9518ACounter.Set(0x06); //A counter
            ml_AD9518BCounterLSB.Set(0x12); //B counter
            ml_AD9518BCounterMSB.Set(0x00);
            ml_AD9518PllControl1.Set(0x04); //B delay
            ml_AD9518PllControl2.Set(0xAC); //R delay
            ml_AD9518PllControl4.Set(0x00);
            ml_AD9518PllControl5.Set(0x00);
            ml_AD9518PllControl6.Set(0xA5); //M1 swing
            ml_AD9518PllControl7.Set(0x01); //M1 mode
            ml_AD9518PllControl8.Set(0x00);
            // PllControl3 is written last in this group, after all counters and delays, and is
            // rewritten with 0x05 in the calibration block; the update latch is strobed between
            // the two writes.
            ml_AD9518PllControl3.Set(0x04); //power down PLL
            ml_AD9518UpdateRegisters.Set(0x01);

            // VCO calibrate //
            ml_AD9518VcoDivider.Set(0x01);
            ml_AD9518InputClks.Set(0x02);
            ml_AD9518PllControl3.Set(0x05); //power up PLL
            // The calibration poll starts only after this second strobe.
            ml_AD9518UpdateRegisters.Set(0x01);

            //VCO calibration loop
            int totalTries = 0;
            byte ad9518PllStatus = 0x00;
            // Tight loop with no wait, capped at AD9518_VCO_CAL_MAX_TRIES + 1 reads, so the time
            // it takes depends only on latch access speed. On timeout an error is logged and setup
            // goes on with the final block anyway.
            while (true)
            {
                ad9518PllStatus = 0;
                ml_AD9518PllStatus.Get(ref ad9518PllStatus);
                if ((ad9518PllStatus & AD9518_VCO_CAL_DONE) == AD9518_VCO_CAL_DONE)
                {
                    break;
                }

                if (totalTries >= AD9518_VCO_CAL_MAX_TRIES)
                {
                    insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, "Aif255ClockDistribution.SetupStepGeneratorClock() - AD9518 VCO calibration failed to complete within allotted time limit");
                    break;
                }

                totalTries ++;
            }

            // Final setup //
            ml_AD9518LvPeclOutput0.Set(0x03);
            ml_AD9518LvPeclOutput1.Set(0x03);
            ml_AD9518LvPeclOutput2.Set(0x08);
            ml_AD9518LvPeclOutput3.Set(0x03);
            ml_AD9518LvPeclOutput4.Set(0x03);
            ml_AD9518LvPeclOutput5.Set(0x08);
            ml_AD9518Divider0Control2.Set(0x03); //Bypass sync for divider 0
            ml_AD9518Divider1Cycles.Set(0x11);
            ml_AD9518Divider1Control1.Set(0x40);
            ml_AD9518Divider1Control2.Set(0x03); //Bypass sync for divider 1
            ml_AD9518Divider2Cycles.Set(0x11);
            ml_AD9518Divider2Control1.Set(0x40);
            ml_AD9518Divider2Control2.Set(0x03); //Bypass sync for divider 2
            // The final group is strobed before the S6 DCM reset latch is written and the status
            // is read.
            ml_AD9518UpdateRegisters.Set(0x01);

            //Reset DCM in S6 to trigger DCM lock mechanism
            ml_ParallelToSerialPclkDcmReset.Set(0x00);

            //Verify AD9518 locked?
            S6Status s6Status = m_Aif255Diagnostics.ReadS6Status();
            // The S6 status is read once, with no wait after the DCM reset, and bits 2, 4, 5 and 6
            // must all be set. Example: 0x0074 and 0x00F6 pass, while 0x0064 fails because bit 4
            // is clear.
            if ((s6Status.RealTimeStatus & (UInt16)STEP_SYNTH_STATUS_OK) != STEP_SYNTH_STATUS_OK)
            {
                insertError(Agilent.Physics.ReportEnumType.ERR_DEVICEFAIL, "Aif255ClockDistribution.SetupStepGeneratorClock() - AD9518 setup failed");
            }
        }
        /// <summary>
        /// Read clock status.
        /// </summary>
        /// <returns>Clock status class.</returns>
        public ClockStatus ReadClockStatus()
        {
            // Builds a snapshot: the eight AD9510 output levels and divider cycle controls, the
            // clock control byte, and two lock flags. Each register read goes through the retrying
            // getters, so a dead latch adds about 2.5 s per register and shows as 0x00 if Get
            // leaves the value untouched.
            ClockStatus status = new ClockStatus();
            //- AD9510 -
            status.AD9510ClockOutputLevels = new byte[AD9510_NUM_OUTPUTS_DIVIDERS];
            status.AD9510ClockDividerValues = new byte[AD9510_NUM_OUTPUTS_DIVIDERS];
            // Both arrays are filled in the same pass, one output and one divider per index.
            for (int i=0; i<AD9510_NUM_OUTPUTS_DIVIDERS; ++i)
            {
                status.AD9510ClockOutputLevels[i] = GetAD9510ClockOutputLevel(i);
                status.AD9510ClockDividerValues[i] = GetAD9510DividerCycleControl(i);
            }
            
            // Uses the retrying property getter, the same read EnableAD9510 uses to check its
            // write.
            status.AD9510ClockControl = AD9510ClockControl;

            //Get pass/fail status
            status.V6Locked = ((m_Aif255Diagnostics.V6ClockStatus & V6_LOCKED_TO_CLK_SRC) == V6_LOCKED_TO_CLK_SRC);
            // S6Locked is true if either the frequency-reference bit or the onboard bit is set,
            // whichever source was selected, so it can differ from VerifyClockSource. The status
            // property is read twice, so the two bits may come from different reads.
            status.S6Locked = (( m_Aif255Diagnostics.S6RealTimeStatus & S6_LOCKED_TO_FREQREF_CLK) == S6_LOCKED_TO_FREQREF_CLK) ||
                (( m_Aif255Diagnostics.S6RealTimeStatus & S6_LOCKED_TO_ONBOARD_CLK) == S6_LOCKED_TO_ONBOARD_CLK);

            // A new ClockStatus is returned on each call, and this class keeps no reference to it.
            return status;
        }
    }   
}
