/*
 * Drives the tracking generator through its latches and keeps its calibration values current as
 * tables change. The band, attenuator and ALC setters write their hardware, either directly or
 * through the TrackingGeneratorFrequency and TrackingGeneratorAmplitude objects, and queue a
 * settling delay taken from the settle-time table. The interrupt members arm one PLL edge at a
 * time, hold SRQ off around every change and swap to the opposite edge each time one fires.
 * RebuildTGSegment merges a sweep piece into the piece after it, and ProgramTGController spreads
 * an array of pieces across parallel per-element latches. Calibration changes arrive as index and
 * value pairs and are decoded per table into fields, a hashtable or TemperatureCoefficient rows.
 */
using System;
using System.Collections;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS.TrackingGeneratorEnums;

namespace HADS
{
    /// <summary>
    /// The state of the tracking generator (band lock, band, attenuator, ALC level, RF and state
    /// flags), its status interrupt, the programming of its sweep controller, and the handlers that
    /// take its calibration tables. The handlers follow one rule: the static TrackingGenerator_DataChanged_*
    /// handler of a table hands the change on to the instance bound first (sm_DataTableEventsConnecter),
    /// whose *RowChanged handler stores it; Bind subscribes the *RowChanged handlers directly.
    /// Amplitude limits, attenuator breaks, temperature coefficients and the temperature-range
    /// limits are static, shared by every instance; settle times and the minimum sweep time are
    /// held by the instance bound first.
    /// </summary>
    public partial class TrackingGeneratorLite : SweptLogicalMeasHW
    {
        /// <summary>The temperature ranges that have coefficients of their own.</summary>
        public enum TemperatureRange
        {
            /// <summary>
            /// Matches the coefficients TGTemperatureCoefficientOfCurrent picks when the raw sensor
            /// reading is at or below sm_LowTemperatureLimit. The lookup itself uses the per-range
            /// fields, not these numbers.
            /// </summary>
            LowTemperature = 0,
            /// <summary>
            /// The default range: any reading strictly between the two limits, and every reading
            /// while the TGTemperatureCoefficient table has not set them.
            /// </summary>
            NormalTemperature = 1,
            /// <summary>
            /// Matches the coefficients picked when the reading is at or above
            /// sm_HighTemperatureLimit. A reading equal to either limit counts as outside the
            /// normal range, not inside it.
            /// </summary>
            HighTemperature = 2
        }

        /// <summary>
        /// Bit masks shared by three registers: the status read through InterruptRegister, the
        /// clear latch written by InterruptClear, and the software mask kept in m_SRQnMask. A bit
        /// means the same event in each, so a status value can be masked and written straight back
        /// to clear it.
        /// </summary>
        private static class TGInterrupts
        {
            /// <summary>
            /// Bit 0 of the status marks that the generator raised the SRQ. StatusInterrupt acts
            /// only when it is set. InterruptClear and InterruptEnableMask strip it, so it is never
            /// written to the clear latch or kept in the mask.
            /// </summary>
            public const ushort SRQEnable = 1;
            public const ushort PLLUnlock = 2;
            /// <summary>
            /// Lock and unlock are separate bits, so the mask can watch one edge while the other is
            /// ignored. StatusInterrupt swaps between them each time one fires.
            /// </summary>
            public const ushort PLLLock = 4;
            /// <summary>
            /// Both PLL bits together (4 | 2 = 6). InterruptEnableMask writes this to clear any
            /// stale lock or unlock status before it arms a new edge.
            /// </summary>
            public const ushort PLLStatus = PLLLock | PLLUnlock;
        }

        /// <summary>
        /// Temperature-sensor readings that bound the normal range (entries 0 and 1 of
        /// TGTemperatureCoefficient): at or below the first the low-temperature coefficients
        /// apply, at or above the second the high-temperature ones. Without the table every
        /// reading is normal.
        /// </summary>
        private static double sm_LowTemperatureLimit = double.MinValue;
        /// <summary>
        /// The raw reading is a UInt16 (0 to 65535) and the limits are doubles. MinValue and
        /// MaxValue therefore put every possible reading in the normal range until entries 0 and 1
        /// of TGTemperatureCoefficient arrive.
        /// </summary>
        private static double sm_HighTemperatureLimit = double.MaxValue;

        /// <summary>
        /// Only the band lock is set here. All other state keeps its field initial values until the
        /// setters or the calibration handlers change it.
        /// </summary>
        public TrackingGeneratorLite()
            : base()
        {
            // Starts with no band held, so each sweep piece uses its own band until
            // InternalTGBandLock is set.
            m_InternalTGBandLock = BandLockState.NotBandLocked;
        }

        /// <summary>
        /// The attenuator breaks (AttenuatorBreakInfo keyed "0", "1", ...: the amplitude range of
        /// each attenuator band), shared with the sweep pieces that look up their band.
        /// </summary>
        internal static Hashtable AttenuatorBreaks
        {
            // Returns the live table, not a copy. Entries can change while a caller reads them, so
            // a reader should lock on the table, as AttenuatorBreaksRowChanged does when it
            // writes.
            get { return m_AttenuatorBreaksHt; }
        }

        #region State

        /// <summary>Band the generator is held in; -1 lets each piece use its own band.</summary>
        public int InternalTGBandLock
        {
            // Returns the stored value; no latch is read.
            get { return m_InternalTGBandLock; }
            // Only stored; no latch is written, so the lock has effect only where other code reads
            // it.
            set { m_InternalTGBandLock = value; }
        }

        /// <summary>Whether the tracking generator is in use.</summary>
        public bool InternalTGState
        {
            get { return m_InternalTGState; }
            // Only stored. ProgramTGController decides whether to enable the sweep from the first
            // piece's own InternalTGState, not from this field.
            set { m_InternalTGState = value; }
        }

        /// <summary>RF output on or off; off puts the generator into its safe state.</summary>
        public bool InternalTGRFOn
        {
            get { return m_InternalTGRFOn; }
            set
            {
                // The field is updated before the latch. The latch is written on every set, even
                // when the value is unchanged, and no settling is queued for it.
                m_InternalTGRFOn = value;
                // Inverted: true (RF on) writes 0 to leave the safe state, and false writes 1 to
                // enter it.
                SafeStateLatch.Set((byte)(value ? 0 : 1));
            }
        }

        /// <summary>Whether the ALC codes are corrected for the temperature range.</summary>
        public bool InternalTGTemperatureGainSwitch
        {
            get { return m_InternalTGTemperatureGainSwitch; }
            // Only stored. TGTemperatureCoefficientOfCurrent does not read it, so the range lookup
            // runs whether or not this switch is on.
            set { m_InternalTGTemperatureGainSwitch = value; }
        }

        /// <summary>Track delay (s) the user set; carried into every sweep piece.</summary>
        public double ManualTrackDelayTime
        {
            get { return m_ManualTrackDelayTime; }
            // Only stored here; no hardware is written.
            set { m_ManualTrackDelayTime = value; }
        }

        /// <summary>Frequency band of the generator, switched through TrackingGeneratorFrequency.</summary>
        public FrequencyBandEnum FrequencyBand
        {
            // Returns the band cached here, not a value read back from the band-select latch.
            get { return m_FrequencyBand; }
            set
            {
                // Settling is queued only on a real change: setting band 2 twice in a row queues
                // one band settle time, not two.
                if (m_FrequencyBand != value)
                {
                    m_FrequencyBand = value;
                    // Uses the band settle time from entry 3 of TGSettleTime. A time of zero or
                    // less queues nothing.
                    QueueSettling(m_TGFrequencyBandSettleTime);
                }
                // The band object is written on every set, even when the value cached here did not
                // change. It keeps its own cache, so the two copies can differ. For example, if
                // the band was set while the object was absent and is later set again to the same
                // value, no settling is queued here but the latch is still written there.
                if (m_TrackingGeneratorFrequency != null)
                {
                    // That setter writes the latch only when its own copy changes, and never for
                    // InvalidBand. Setting InvalidBand here therefore queues settling but writes
                    // no hardware.
                    m_TrackingGeneratorFrequency.FrequencyBand = value;
                }
            }
        }

        /// <summary>Output attenuator code, set through TrackingGeneratorAmplitude.</summary>
        public int AttenuatorValue
        {
            // Returns the code cached here, not a read-back from the attenuator.
            get { return m_AttenuatorValue; }
            set
            {
                // As with FrequencyBand, settling is queued only on a change: setting code 3 right
                // after code 3 queues nothing.
                if (m_AttenuatorValue != value)
                {
                    m_AttenuatorValue = value;
                    // Uses the attenuator settle time from entry 1 of TGSettleTime.
                    QueueSettling(m_TGAttenuatorSettleTime);
                }
                // Forwarded on every set, even an unchanged one, so the amplitude object sees each
                // write.
                if (m_TrackingGeneratorAmplitude != null)
                {
                    // The code goes out as uint. For any non-negative code, such as 10, the cached
                    // int here and the object's value stay equal.
                    m_TrackingGeneratorAmplitude.AttValue = (uint)value;
                }
            }
        }

        /// <summary>ALC level DAC code (16 bits), read back from the latch.</summary>
        public int ALCLevelDacValue
        {
            get
            {
                UInt16 value = 0;
                // Reads the latch rather than a cached field, so the result is whatever the latch
                // reports, even after other code has written it.
                ALCLevelLatch.Get(ref value);
                // Widened from UInt16, so the result is always 0 to 65535.
                return value;
            }
            set
            {
                // Only the low 16 bits are kept: 70000 is written as 4464 (70000 - 65536), and -1
                // as 65535.
                ALCLevelLatch.Set((UInt16)value);
                // Unlike band and attenuator, settling is queued on every write, even when the
                // code equals the previous one. It uses entry 0 of TGSettleTime.
                QueueSettling(m_TGALCSettleTime);
            }
        }

        /// <summary>Shortest sweep time (s) of the generator, from TGMinSweepTime.</summary>
        public double TGMinSweepTime
        {
            // Set only through entry 0 of the TGMinSweepTime table, via TGMinSweepTimeRowChanged;
            // there is no setter.
            get { return m_TGMinSweepTime; }
        }

        /// <summary>
        /// The temperature coefficients (frequency points, double[] by FrequencyPointEnum) of the
        /// range the temperature sensor now reads.
        /// </summary>
        public ArrayList TGTemperatureCoefficientOfCurrent
        {
            get
            {
                UInt16 reading = 0;
                // The sensor is read on every access, so two reads in a row can land in different
                // ranges.
                TemperatureSensorLatch.Get(ref reading);
                // Normal is the default and is kept when the reading lies strictly between the two
                // limits.
                TemperatureCoefficient coefficients = m_TGTemperatureCoefficientsOfNormalTemperature;
                // Raw sensor codes are compared with the limits, so the limits are in the sensor's
                // units, not degrees. With limits 1200 and 2800, a reading of 1150 or 1200 picks
                // low, 2800 picks high, and 2000 stays normal.
                if (reading <= sm_LowTemperatureLimit)
                {
                    coefficients = m_TGTemperatureCoefficientsOfLowTemperature;
                }
                else if (reading >= sm_HighTemperatureLimit)
                {
                    // Reached only when the low test failed. If the limits overlap (low at or
                    // above high), a reading that meets both picks the low range.
                    coefficients = m_TGTemperatureCoefficientsOfHighTemperature;
                }
                // The new ArrayList copies the list of points but not the points themselves. Each
                // double[] stays shared with the TemperatureCoefficient, so a later SetItem on
                // that table shows through the copy, and writing into an element changes the
                // table.
                m_TGTemperatureCoefficientOfCurrent = new ArrayList(coefficients.FrequencyPoints);
                // The copy is also kept in m_TGTemperatureCoefficientOfCurrent, which is replaced
                // on each call.
                return m_TGTemperatureCoefficientOfCurrent;
            }
        }

        /// <summary>
        /// Shared by the band, attenuator and ALC setters. Turns a settle time in seconds into a
        /// wait on the hardware settling queue.
        /// </summary>
        private static void QueueSettling(double seconds)
        {
            // Zero or negative times queue nothing.
            if (seconds > 0)
            {
                // Seconds become microseconds and the fraction is cut off: 0.0125 s gives 12500
                // us, 2.5e-6 s gives 2 us, and anything under 1 us gives 0.
                HadsHardwareSettling.Instance.QueueSettlingTimeuSec((uint)(seconds * 1.0e6));
            }
        }

        #endregion

        #region Interrupts

        /// <summary>
        /// The raw status register: the PLL bits and bit 0 (SRQEnable) as the hardware reports
        /// them, with no mask applied.
        /// </summary>
        protected ushort InterruptRegister
        {
            get
            {
                ushort status = 0;
                InterruptsStatusLatch.Get(ref status);
                return status;
            }
        }

        /// <summary>
        /// Zero clears whatever is pending: the status register is read and those bits are written
        /// back; nothing is written when nothing is pending.
        /// </summary>
        protected ushort InterruptClear
        {
            // Write-only; the value only says which bits to clear.
            set
            {
                // Bit 0 is never written to the clear latch, whichever path is taken below.
                value &= unchecked((ushort)(~TGInterrupts.SRQEnable));
                // Zero, or a value holding only bit 0, means clear everything pending.
                if (value == 0)
                {
                    // Clears exactly what the status shows: a status of 7 (SRQ, unlock and lock)
                    // gives 6, and a status of 1 gives 0.
                    value = (ushort)(InterruptRegister & (~TGInterrupts.SRQEnable));
                    // When nothing is pending, the latch is not written at all.
                    if (value != 0)
                    {
                        InterruptsClearLatch.Set(value);
                    }
                }
                else
                {
                    // Explicit bits are written as given, whether or not the status shows them
                    // pending. StatusInterrupt uses this path to clear just the edge it handled.
                    InterruptsClearLatch.Set(value);
                }
            }
        }

        /// <summary>
        /// SRQ is held off while the mask changes and pending PLL status is cleared; only one of
        /// lock and unlock is armed (unlock when both are given); SRQ is enabled again at the end.
        /// </summary>
        protected ushort InterruptEnableMask
        {
            // The mask as last stored by the setter, without bit 0.
            get { return m_SRQnMask; }
            set
            {
                // SRQ is held off first, so no request fires while the mask and the edge enables
                // are half changed.
                SRQ_EnableLatch.Set((ushort)0);
                // Stored before the stale status is cleared. StatusInterrupt ignores every SRQ
                // while this is 0.
                m_SRQnMask = (ushort)(value & (~TGInterrupts.SRQEnable));
                // The value is nonzero, so InterruptClear writes 6 directly. Both PLL bits are
                // cleared even if not pending, so an edge seen before this change cannot fire
                // under the new mask.
                InterruptClear = TGInterrupts.PLLStatus;
                if ((m_SRQnMask & TGInterrupts.PLLLock) != 0)
                {
                    PLLLock_EnableLatch.Set(1u);
                    PLLUnlock_EnableLatch.Set(0u);
                }
                // Checked after the lock test, so a value of 6 (both bits) ends with unlock armed
                // and lock disarmed. For 0, neither branch runs and the two enable latches keep
                // whatever they held before.
                if ((m_SRQnMask & TGInterrupts.PLLUnlock) != 0)
                {
                    PLLLock_EnableLatch.Set(0u);
                    PLLUnlock_EnableLatch.Set(1u);
                }
                // SRQ is enabled again even when the mask is 0; StatusInterrupt then returns at
                // once for any request.
                SRQ_EnableLatch.Set((ushort)1);
            }
        }

        /// <summary>
        /// Nonzero when the SRQ line reports a request. StatusInterrupt reads it only after its
        /// mask test passes.
        /// </summary>
        protected ushort SRQStatus
        {
            get
            {
                ushort status = 0;
                SRQ_StatusLatch.Get(ref status);
                return status;
            }
        }

        /// <summary>
        /// Raised from the bus SRQn event: after a lock only unlock is watched, after an unlock
        /// only lock; SRQ is off while the status is handled.
        /// </summary>
        public virtual void StatusInterrupt(object obj, EventArgs ev)
        {
            // The && short-circuits, so the SRQ status latch is not read at all while the mask is
            // 0.
            if (m_SRQnMask != 0 && SRQStatus != 0)
            {
                // The status is read once. Both edge tests below use this snapshot, not a fresh
                // read.
                ushort status = InterruptRegister;
                // Without bit 0 the request is not treated as the generator's, and nothing is
                // touched, SRQ enable included.
                if ((status & TGInterrupts.SRQEnable) != 0)
                {
                    // SRQ is held off while the edges are swapped.
                    SRQ_EnableLatch.Set((ushort)0);
                    // Only watched edges count. A lock bit seen while only unlock is watched is
                    // ignored and left pending.
                    status = (ushort)(status & m_SRQnMask);
                    // Example with mask 4 (lock) and status 5: the masked status is 4, lock is
                    // cleared and the mask becomes 2, so the next request comes on unlock.
                    if ((status & TGInterrupts.PLLLock) != 0)
                    {
                        InterruptClear = TGInterrupts.PLLLock;
                        // This setter itself turns SRQ off and on and clears both PLL bits, so any
                        // unlock already pending is cleared before the new mask takes effect.
                        InterruptEnableMask = TGInterrupts.PLLUnlock;
                    }
                    // Tested on the snapshot, so both branches can run. With mask 6 and status 7,
                    // the lock branch runs first and then this one, ending with lock watched.
                    if ((status & TGInterrupts.PLLUnlock) != 0)
                    {
                        InterruptClear = TGInterrupts.PLLUnlock;
                        InterruptEnableMask = TGInterrupts.PLLLock;
                    }
                    // Restores SRQ. When a branch ran, InterruptEnableMask has already enabled it,
                    // and this writes 1 again.
                    SRQ_EnableLatch.Set((ushort)1);
                }
            }
        }

        #endregion

        #region Sweep controller

        /// <summary>
        /// Folds the piece first into the piece second that follows it: second then starts where
        /// first started and takes its time, buckets and clocks; first is left with no clocks.
        /// </summary>
        protected void RebuildTGSegment(InternalTGSegment first, InternalTGSegment second)
        {
            // The merged piece begins at first's start frequency and keeps its own stop. A piece
            // from 1 to 2 GHz followed by one from 2 to 3 GHz gives 1 to 3 GHz.
            second.InternalTGFrequencyStart = first.InternalTGFrequencyStart;
            // The amplitude and ALC starts also come from first. second keeps its own stop values
            // and its own InternalTGALCStep.
            second.InternalTGAmplitudeStart = first.InternalTGAmplitudeStart;
            second.InternalTGALCStart = first.InternalTGALCStart;
            // Time and buckets add: 10 ms and 25 ms give 35 ms.
            second.InternalTGSweepTime += first.InternalTGSweepTime;
            second.InternalTGBuckets += first.InternalTGBuckets;
            // Recomputed from the new start: in the example above, 3 - 1 = 2 GHz.
            second.InternalTGFrequencySpan = second.InternalTGFrequencyStop - second.InternalTGFrequencyStart;
            // Absolute, since amplitude may fall across a piece: a start of -10 and a stop of -30
            // give a span of 20.
            second.InternalTGAmplitudeSpan = Math.Abs(second.InternalTGAmplitudeStop - second.InternalTGAmplitudeStart);
            // Clock totals add before the clock number is worked out again.
            second.InternalTGClockTotal += first.InternalTGClockTotal;
            // Recomputed last, after every merged field is in place, by second's own
            // GetInternalTGClockNumber.
            second.InternalTGClockNumber = second.GetInternalTGClockNumber();
            // first is zeroed so the combined clocks are held once, by second, and not counted
            // twice if both pieces are programmed.
            first.InternalTGClockTotal = 0;
            first.InternalTGClockNumber = 0;
        }

        /// <summary>
        /// Loads the controller's piece table, one latch element per piece (ALC start and step,
        /// updates, clocks per update, clocks, and on the last piece of each sweep segment its
        /// piece count and clocks), with the sweep disabled; the sweep is enabled again when the
        /// first piece has the generator and its RF on.
        /// </summary>
        protected void ProgramTGController(InternalTGSegment[] segments)
        {
            // Disabled before anything else, so the controller never runs from a half-loaded
            // table. An empty array leaves it disabled.
            TGSweepEnableLatch.Set((byte)0);
            int count = segments.Length;
            if (count == 0)
            {
                // No latch arrays are written for an empty array.
                return;
            }
            // Capacity is checked against the ALC start latch only; the other latches are taken to
            // have at least as many elements. On the throw the sweep stays disabled and no arrays
            // are written.
            if (count > ALCStartLatch.NumberOfElements)
            {
                throw new Exception("TrackingGeneratorLite::ProgramTGController(): more pieces than the controller holds");
            }
            // One array per latch, with element i holding piece i. New arrays start at zero.
            UInt32[] alcStart = new UInt32[count];
            UInt32[] alcStep = new UInt32[count];
            UInt32[] clockNumber = new UInt32[count];
            UInt32[] clockStep = new UInt32[count];
            UInt64[] clockTotal = new UInt64[count];
            UInt32[] segmentCounter = new UInt32[count];
            UInt64[] segmentClockTotal = new UInt64[count];
            for (int i = 0; i < count; i++)
            {
                InternalTGSegment piece = segments[i];
                alcStart[i] = (UInt32)piece.InternalTGALCStart;
                // unchecked lets a negative step (a falling level) go out as its two's-complement
                // bits: -3 is written as 0xFFFFFFFD.
                alcStep[i] = unchecked((UInt32)piece.InternalTGALCStep);
                clockNumber[i] = piece.InternalTGClockNumber;
                clockStep[i] = piece.InternalTGClockStep;
                clockTotal[i] = piece.InternalTGClockTotal;
                // Only the last piece of a sweep segment carries the segment's piece count and
                // clock total; the others stay 0 from the array initialisation. With three pieces
                // and a counter of 3 on the last, the array written is [0, 0, 3].
                if (piece.InternalTGLastSegment)
                {
                    segmentCounter[i] = (UInt32)piece.InternalTGSegmentCounter;
                    segmentClockTotal[i] = piece.InternalTGSegmentClockTotal;
                }
            }
            // All seven arrays are written while the sweep is still disabled, each in one Set
            // call.
            ALCStartLatch.Set(alcStart);
            ALCStepLatch.Set(alcStep);
            ClockNumberLatch.Set(clockNumber);
            ClockStepLatch.Set(clockStep);
            // The clock totals go out as 64-bit elements; the other per-piece values are 32-bit.
            ClockTotalLatch.Set(clockTotal);
            SegmentCounterLatch.Set(segmentCounter);
            SegmentClockTotalLatch.Set(segmentClockTotal);
            // Enabled only when the first piece has both the generator and RF on. Otherwise the
            // sweep stays off from the first write.
            if (segments[0].InternalTGState && segments[0].InternalTGRFOn)
            {
                TGSweepEnableLatch.Set((byte)1);
            }
        }

        #endregion

        #region Calibration data handlers

        /// <summary>
        /// Each attenuator break takes three consecutive entries: start, stop and priority.
        /// </summary>
        private void AttenuatorBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Integer division groups three entries per break: index 7 gives key "2", and since 7
            // % 3 = 1, it sets that break's Stop.
            string key = (e.Index / 3).ToString();
            // Locks the shared table, so a reader that also locks it never sees an entry half
            // added.
            lock (m_AttenuatorBreaksHt)
            {
                AttenuatorBreakInfo breakInfo = m_AttenuatorBreaksHt[key] as AttenuatorBreakInfo;
                // The first of a break's three entries to arrive creates the break. The fields not
                // yet sent keep their defaults.
                if (breakInfo == null)
                {
                    breakInfo = new AttenuatorBreakInfo();
                    m_AttenuatorBreaksHt[key] = breakInfo;
                }
                switch (e.Index % 3)
                {
                    case 0:
                        breakInfo.Start = e.Value;
                        break;
                    case 1:
                        breakInfo.Stop = e.Value;
                        break;
                    case 2:
                        // The priority arrives as a double and is cut toward zero: 2.9 becomes 2.
                        breakInfo.Priority = (int)e.Value;
                        break;
                }
            }
        }

        /// <summary>Entries 0 to 4: ALC, attenuator, channel, frequency band and PLL settle times (s).</summary>
        private void TGSettleTimeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Indexes outside 0 to 4 are ignored. The values are seconds, which QueueSettling
            // turns into microseconds.
            switch (e.Index)
            {
                case 0:
                    // Used by ALCLevelDacValue on every write.
                    m_TGALCSettleTime = e.Value;
                    break;
                case 1:
                    // Used by AttenuatorValue when the code changes.
                    m_TGAttenuatorSettleTime = e.Value;
                    break;
                case 2:
                    m_TGChannelSettleTime = e.Value;
                    break;
                case 3:
                    // Used by FrequencyBand when the band changes.
                    m_TGFrequencyBandSettleTime = e.Value;
                    break;
                case 4:
                    m_TGPLLSettleTime = e.Value;
                    break;
            }
        }

        private void TGMinSweepTimeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Other indexes of this table are ignored.
            if (e.Index == 0)
            {
                m_TGMinSweepTime = e.Value;
            }
        }

        /// <summary>Entries 0 and 1: the sensor readings that bound the normal temperature range.</summary>
        private void TGTemperatureCoefficientRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // The limits are static, so a change here moves the ranges of every instance at once.
            // Indexes beyond 1 are ignored.
            if (e.Index == 0)
            {
                // Readings at or below this value select the low-temperature coefficients.
                sm_LowTemperatureLimit = e.Value;
            }
            else if (e.Index == 1)
            {
                // Readings at or above this value select the high-temperature coefficients.
                sm_HighTemperatureLimit = e.Value;
            }
        }

        /// <summary>
        /// SetItem splits the index into point and column and appends zero-filled points as needed.
        /// With two columns, index 5 is column 1 of point 2, and a list of two points first grows
        /// to three.
        /// </summary>
        private void TGTemperatureCoefficientsOfLowTemperatureRowChanged(object sender, CalFileChangedEventArgs e) { m_TGTemperatureCoefficientsOfLowTemperature.SetItem(e.Index, e.Value); }
        /// <summary>
        /// The normal-range table, which TGTemperatureCoefficientOfCurrent also uses for every
        /// reading between the limits.
        /// </summary>
        private void TGTemperatureCoefficientsOfNormalTemperatureRowChanged(object sender, CalFileChangedEventArgs e) { m_TGTemperatureCoefficientsOfNormalTemperature.SetItem(e.Index, e.Value); }
        /// <summary>
        /// The high-range entries, read when the sensor is at or above the high limit.
        /// </summary>
        private void TGTemperatureCoefficientsOfHighTemperatureRowChanged(object sender, CalFileChangedEventArgs e) { m_TGTemperatureCoefficientsOfHighTemperature.SetItem(e.Index, e.Value); }

        /// <summary>Amplitude limits: each table fills its own CalibrationDataInfo.</summary>
        private void TGCalDataOfRFBand0AttBand0UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfRFBand0AttBand0UpperLimit.SetItem(e.Index, e.Value); }
        /// <summary>
        /// The upper and lower limits of one band pair are separate tables, each with its own
        /// handler and CalibrationDataInfo.
        /// </summary>
        private void TGCalDataOfRFBand0AttBand0LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfRFBand0AttBand0LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfRFBand0AttBand1UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfRFBand0AttBand1UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfRFBand0AttBand1LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfRFBand0AttBand1LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfRFBand0AttBand2UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfRFBand0AttBand2UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfRFBand0AttBand2LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfRFBand0AttBand2LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfRFBand0AttBand3UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfRFBand0AttBand3UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfRFBand0AttBand3LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfRFBand0AttBand3LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfRFBand0AttBand4UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfRFBand0AttBand4UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfRFBand0AttBand4LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfRFBand0AttBand4LowerLimit.SetItem(e.Index, e.Value); }
        /// <summary>
        /// RF band 0 has attenuator bands 0 to 9, with an upper and a lower handler for each.
        /// </summary>
        private void TGCalDataOfRFBand0AttBand5UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfRFBand0AttBand5UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfRFBand0AttBand5LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfRFBand0AttBand5LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfRFBand0AttBand6UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfRFBand0AttBand6UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfRFBand0AttBand6LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfRFBand0AttBand6LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfRFBand0AttBand7UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfRFBand0AttBand7UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfRFBand0AttBand7LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfRFBand0AttBand7LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfRFBand0AttBand8UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfRFBand0AttBand8UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfRFBand0AttBand8LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfRFBand0AttBand8LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfRFBand0AttBand9UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfRFBand0AttBand9UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfRFBand0AttBand9LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfRFBand0AttBand9LowerLimit.SetItem(e.Index, e.Value); }
        /// <summary>
        /// Microwave bands 1 to 4 follow, each with the same ten attenuator bands: 100 limit
        /// handlers in all, 20 for RF band 0 and 80 for the microwave bands.
        /// </summary>
        private void TGCalDataOfUWBand1AttBand0UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand1AttBand0UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand1AttBand0LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand1AttBand0LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand1AttBand1UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand1AttBand1UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand1AttBand1LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand1AttBand1LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand1AttBand2UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand1AttBand2UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand1AttBand2LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand1AttBand2LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand1AttBand3UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand1AttBand3UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand1AttBand3LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand1AttBand3LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand1AttBand4UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand1AttBand4UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand1AttBand4LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand1AttBand4LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand1AttBand5UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand1AttBand5UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand1AttBand5LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand1AttBand5LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand1AttBand6UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand1AttBand6UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand1AttBand6LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand1AttBand6LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand1AttBand7UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand1AttBand7UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand1AttBand7LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand1AttBand7LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand1AttBand8UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand1AttBand8UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand1AttBand8LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand1AttBand8LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand1AttBand9UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand1AttBand9UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand1AttBand9LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand1AttBand9LowerLimit.SetItem(e.Index, e.Value); }
        /// <summary>
        /// Microwave band 2: upper then lower limit for attenuator bands 0 to 9.
        /// </summary>
        private void TGCalDataOfUWBand2AttBand0UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand2AttBand0UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand2AttBand0LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand2AttBand0LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand2AttBand1UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand2AttBand1UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand2AttBand1LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand2AttBand1LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand2AttBand2UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand2AttBand2UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand2AttBand2LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand2AttBand2LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand2AttBand3UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand2AttBand3UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand2AttBand3LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand2AttBand3LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand2AttBand4UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand2AttBand4UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand2AttBand4LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand2AttBand4LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand2AttBand5UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand2AttBand5UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand2AttBand5LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand2AttBand5LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand2AttBand6UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand2AttBand6UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand2AttBand6LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand2AttBand6LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand2AttBand7UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand2AttBand7UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand2AttBand7LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand2AttBand7LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand2AttBand8UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand2AttBand8UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand2AttBand8LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand2AttBand8LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand2AttBand9UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand2AttBand9UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand2AttBand9LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand2AttBand9LowerLimit.SetItem(e.Index, e.Value); }
        /// <summary>
        /// Microwave band 3, in the same order.
        /// </summary>
        private void TGCalDataOfUWBand3AttBand0UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand3AttBand0UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand3AttBand0LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand3AttBand0LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand3AttBand1UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand3AttBand1UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand3AttBand1LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand3AttBand1LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand3AttBand2UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand3AttBand2UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand3AttBand2LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand3AttBand2LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand3AttBand3UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand3AttBand3UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand3AttBand3LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand3AttBand3LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand3AttBand4UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand3AttBand4UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand3AttBand4LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand3AttBand4LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand3AttBand5UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand3AttBand5UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand3AttBand5LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand3AttBand5LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand3AttBand6UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand3AttBand6UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand3AttBand6LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand3AttBand6LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand3AttBand7UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand3AttBand7UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand3AttBand7LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand3AttBand7LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand3AttBand8UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand3AttBand8UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand3AttBand8LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand3AttBand8LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand3AttBand9UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand3AttBand9UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand3AttBand9LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand3AttBand9LowerLimit.SetItem(e.Index, e.Value); }
        /// <summary>
        /// Microwave band 4, the last band.
        /// </summary>
        private void TGCalDataOfUWBand4AttBand0UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand4AttBand0UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand4AttBand0LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand4AttBand0LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand4AttBand1UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand4AttBand1UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand4AttBand1LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand4AttBand1LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand4AttBand2UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand4AttBand2UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand4AttBand2LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand4AttBand2LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand4AttBand3UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand4AttBand3UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand4AttBand3LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand4AttBand3LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand4AttBand4UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand4AttBand4UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand4AttBand4LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand4AttBand4LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand4AttBand5UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand4AttBand5UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand4AttBand5LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand4AttBand5LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand4AttBand6UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand4AttBand6UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand4AttBand6LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand4AttBand6LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand4AttBand7UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand4AttBand7UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand4AttBand7LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand4AttBand7LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand4AttBand8UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand4AttBand8UpperLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand4AttBand8LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand4AttBand8LowerLimit.SetItem(e.Index, e.Value); }
        private void TGCalDataOfUWBand4AttBand9UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand4AttBand9UpperLimit.SetItem(e.Index, e.Value); }
        /// <summary>
        /// The index and value go to SetItem unchanged; this handler does no decoding of its own.
        /// </summary>
        private void TGCalDataOfUWBand4AttBand9LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { m_TGCalDataOfUWBand4AttBand9LowerLimit.SetItem(e.Index, e.Value); }

        /// <summary>Static handlers: the change goes to the instance bound first, if any.</summary>
        private static void TrackingGenerator_DataChanged_TrackingGeneratorAttenuatorBreaks(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.AttenuatorBreaksRowChanged(sender, e); }
        /// <summary>
        /// Each forwarder passes sender and e on unchanged. While no instance has bound,
        /// sm_DataTableEventsConnecter is null and the change is dropped, not queued, so only
        /// changes made after the first bind are stored this way.
        /// </summary>
        private static void TrackingGenerator_DataChanged_TGSettleTime(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGSettleTimeRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGMinSweepTime(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGMinSweepTimeRowChanged(sender, e); }
        /// <summary>
        /// The temperature limits go through here into the static limits, which every instance
        /// reads.
        /// </summary>
        private static void TrackingGenerator_DataChanged_TGTemperatureCoefficient(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGTemperatureCoefficientRowChanged(sender, e); }
        /// <summary>
        /// The three range tables are forwarded separately, so each lands in its own
        /// TemperatureCoefficient.
        /// </summary>
        private static void TrackingGenerator_DataChanged_TGTemperatureCoefficientsOfLowTemperature(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGTemperatureCoefficientsOfLowTemperatureRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGTemperatureCoefficientsOfNormalTemperature(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGTemperatureCoefficientsOfNormalTemperatureRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGTemperatureCoefficientsOfHighTemperature(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGTemperatureCoefficientsOfHighTemperatureRowChanged(sender, e); }
        /// <summary>
        /// The 100 limit forwarders follow in the same order as the instance handlers: RF band 0,
        /// then microwave bands 1 to 4, each covering attenuator bands 0 to 9 with upper then
        /// lower.
        /// </summary>
        private static void TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand0UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfRFBand0AttBand0UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand0LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfRFBand0AttBand0LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand1UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfRFBand0AttBand1UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand1LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfRFBand0AttBand1LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand2UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfRFBand0AttBand2UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand2LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfRFBand0AttBand2LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand3UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfRFBand0AttBand3UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand3LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfRFBand0AttBand3LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand4UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfRFBand0AttBand4UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand4LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfRFBand0AttBand4LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand5UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfRFBand0AttBand5UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand5LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfRFBand0AttBand5LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand6UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfRFBand0AttBand6UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand6LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfRFBand0AttBand6LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand7UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfRFBand0AttBand7UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand7LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfRFBand0AttBand7LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand8UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfRFBand0AttBand8UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand8LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfRFBand0AttBand8LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand9UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfRFBand0AttBand9UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfRFBand0AttBand9LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfRFBand0AttBand9LowerLimitRowChanged(sender, e); }
        /// <summary>
        /// The microwave band 1 forwarders start here.
        /// </summary>
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand0UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand1AttBand0UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand0LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand1AttBand0LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand1UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand1AttBand1UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand1LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand1AttBand1LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand2UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand1AttBand2UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand2LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand1AttBand2LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand3UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand1AttBand3UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand3LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand1AttBand3LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand4UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand1AttBand4UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand4LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand1AttBand4LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand5UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand1AttBand5UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand5LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand1AttBand5LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand6UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand1AttBand6UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand6LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand1AttBand6LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand7UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand1AttBand7UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand7LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand1AttBand7LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand8UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand1AttBand8UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand8LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand1AttBand8LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand9UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand1AttBand9UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand1AttBand9LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand1AttBand9LowerLimitRowChanged(sender, e); }
        /// <summary>
        /// Microwave band 2.
        /// </summary>
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand0UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand2AttBand0UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand0LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand2AttBand0LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand1UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand2AttBand1UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand1LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand2AttBand1LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand2UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand2AttBand2UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand2LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand2AttBand2LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand3UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand2AttBand3UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand3LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand2AttBand3LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand4UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand2AttBand4UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand4LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand2AttBand4LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand5UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand2AttBand5UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand5LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand2AttBand5LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand6UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand2AttBand6UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand6LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand2AttBand6LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand7UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand2AttBand7UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand7LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand2AttBand7LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand8UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand2AttBand8UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand8LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand2AttBand8LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand9UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand2AttBand9UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand2AttBand9LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand2AttBand9LowerLimitRowChanged(sender, e); }
        /// <summary>
        /// Microwave band 3.
        /// </summary>
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand0UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand3AttBand0UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand0LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand3AttBand0LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand1UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand3AttBand1UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand1LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand3AttBand1LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand2UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand3AttBand2UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand2LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand3AttBand2LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand3UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand3AttBand3UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand3LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand3AttBand3LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand4UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand3AttBand4UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand4LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand3AttBand4LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand5UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand3AttBand5UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand5LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand3AttBand5LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand6UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand3AttBand6UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand6LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand3AttBand6LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand7UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand3AttBand7UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand7LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand3AttBand7LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand8UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand3AttBand8UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand8LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand3AttBand8LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand9UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand3AttBand9UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand3AttBand9LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand3AttBand9LowerLimitRowChanged(sender, e); }
        /// <summary>
        /// Microwave band 4.
        /// </summary>
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand0UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand4AttBand0UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand0LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand4AttBand0LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand1UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand4AttBand1UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand1LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand4AttBand1LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand2UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand4AttBand2UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand2LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand4AttBand2LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand3UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand4AttBand3UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand3LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand4AttBand3LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand4UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand4AttBand4UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand4LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand4AttBand4LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand5UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand4AttBand5UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand5LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand4AttBand5LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand6UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand4AttBand6UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand6LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand4AttBand6LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand7UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand4AttBand7UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand7LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand4AttBand7LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand8UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand4AttBand8UpperLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand8LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand4AttBand8LowerLimitRowChanged(sender, e); }
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand9UpperLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand4AttBand9UpperLimitRowChanged(sender, e); }
        /// <summary>
        /// The last forwarder. Every table in this file has one static forwarder and one instance
        /// handler, paired by name.
        /// </summary>
        private static void TrackingGenerator_DataChanged_TGCalDataOfUWBand4AttBand9LowerLimit(object sender, CalFileChangedEventArgs e) { if (sm_DataTableEventsConnecter != null) sm_DataTableEventsConnecter.TGCalDataOfUWBand4AttBand9LowerLimitRowChanged(sender, e); }

        #endregion
    }
}
