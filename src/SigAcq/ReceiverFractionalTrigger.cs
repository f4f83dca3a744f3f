/*
 * Drives a receiver pulse stretcher to measure the fractional part of a trigger delay, and reads
 * sync delay values from a receiver API. Bind resolves the receiver API wrapper, two trigger
 * objects and a switch from the hardware manager by name, then binds whichever latches are
 * configured. The other methods return a default or change nothing when their latches or objects
 * are missing or unbound. FindCalModeCalRange measures averaged pulse counts at two cal pulse
 * lengths, and RouteCalInterpolatorTrigger and SetupPulseStretcherForMeas prepare the stretcher.
 * GetPulseStretcherTriggerDelay turns the latest pulse count into a delay using RangeStart,
 * RangeStop and StretchFactor.
 */
using System;
using Agilent.Physics;
using Agilent.Physics.Timing;

namespace HADS.SigAcq
{
    public class ReceiverFractionalTrigger : LogicalMeasHW
    {
        public double AdcClockPeriod;
        public uint FirstCalPulseLength;
        public ManagedLatch ml_PulseCount;
        public ManagedLatch ml_PulseStretchEnable;
        public ManagedLatch ml_PulseStretchLength;
        public ManagedLatch ml_PulseStretchMode;
        public ManagedLatch ml_ReceiverStatus;
        public bool NonWideBandSetup;
        public uint NumStretchFactorMeas;
        public string ReceiverApiWrapper;
        public uint SecondCalPulseLength;
        protected T2DifTrigger m_DifTrigger;
        protected ReceiverApiWrapper m_ReceiverApi;
        protected T2Trigger m_ToronadoTrigger;
        protected BasicSwitch m_TrigInterpMainCounterEnable;
        private const uint m_pulseStretcherDoneBit = 0x400000;
        private uint m_RangeStart;
        private uint m_RangeStop;
        private uint m_StretchFactor;

        /// <summary>
        /// RangeStart, RangeStop and StretchFactor are not assigned in this class;
        /// GetPulseStretcherTriggerDelay reads them.
        /// </summary>
        public uint RangeStart
        {
            get
            {
                return m_RangeStart;
            }
            set
            {
                m_RangeStart = value;
            }
        }

        public uint RangeStop
        {
            get
            {
                return m_RangeStop;
            }
            set
            {
                m_RangeStop = value;
            }
        }

        public uint StretchFactor
        {
            get
            {
                return m_StretchFactor;
            }
            set
            {
                m_StretchFactor = value;
            }
        }

        /// <summary>
        /// ReBind runs first, so the receiver API is resolved from the name in the
        /// ReceiverApiWrapper field; each as-cast leaves its field null when the result is not of
        /// the expected type.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            ReBind(hwMgr);
            m_ToronadoTrigger = hwMgr.GetHardware("ToronadoTrigger") as T2Trigger;
            m_DifTrigger = hwMgr.GetHardware("DifTrigger") as T2DifTrigger;
            m_TrigInterpMainCounterEnable = hwMgr.GetHardware("TrigInterpMainCounterEnable") as BasicSwitch;
            if (ml_PulseStretchEnable != null)
            {
                ml_PulseStretchEnable.Bind(hwMgr);
            }
            if (ml_PulseStretchMode != null)
            {
                ml_PulseStretchMode.Bind(hwMgr);
            }
            if (ml_PulseStretchLength != null)
            {
                ml_PulseStretchLength.Bind(hwMgr);
            }
            if (ml_PulseCount != null)
            {
                ml_PulseCount.Bind(hwMgr);
            }
            if (ml_ReceiverStatus != null)
            {
                ml_ReceiverStatus.Bind(hwMgr);
            }
        }

        public override bool ReBind(HardwareManager hardwareManager)
        {
            // Looks up the wrapper by the configured name and always reports false.
            m_ReceiverApi = hardwareManager.GetHardware(this.ReceiverApiWrapper) as ReceiverApiWrapper;
            return false;
        }

        public double FindCalModeCalRange()
        {
            double calRange = 0;
            // All three stretcher latches must be configured and bound; otherwise the result is 0.
            if (ml_PulseStretchMode != null &&
                ml_PulseStretchLength != null &&
                ml_PulseStretchEnable != null &&
                ml_PulseStretchMode.Bound &&
                ml_PulseStretchLength.Bound &&
                ml_PulseStretchEnable.Bound)
            {
                // Any exception during measurement is swallowed and the result stays 0. The
                // finally block always sets the stretcher enable and mode back to 0, and in the
                // non-wideband case it disables the receiver trigger interpolator.
                try
                {
                    if (NonWideBandSetup && m_ToronadoTrigger != null)
                        m_ToronadoTrigger.EnableReceiverTriggerInterpolator(true, 4);

                    // Mode 1 is held for both measurements, which differ only in the pulse length
                    // written.
                    ml_PulseStretchMode.Set(1);
                    ml_PulseStretchLength.Set(FirstCalPulseLength);
                    double firstMeasCount = CalMeasurementLoop();
                    ml_PulseStretchLength.Set(SecondCalPulseLength);
                    double secondMeasCount = CalMeasurementLoop();
                    // The cal range is the difference of the two averaged counts; for example, 100
                    // at the first length and 340 at the second give 240.
                    calRange = secondMeasCount - firstMeasCount;

                }
                catch (System.Exception)
                {
                }
                finally
                {
                    ml_PulseStretchEnable.Set(0);
                    ml_PulseStretchMode.Set(0);
                    if (NonWideBandSetup && m_ToronadoTrigger != null)
                        m_ToronadoTrigger.EnableReceiverTriggerInterpolator(false, 0);
                }
            }
            return calRange;
        }

        public double GetPulseStretcherTriggerDelay()
        {
            double trigDelay = 0;
            // A StretchFactor of 0 returns 0.
            if (StretchFactor != 0)
            {
                uint measCount = (uint)ReadPulseCount();
                // The count is clamped to RangeStart..RangeStop, so the unsigned subtraction below
                // stays non-negative only while RangeStart is not above RangeStop.
                if (measCount < RangeStart)
                {
                    measCount = RangeStart;
                }
                if (measCount > RangeStop)
                {
                    measCount = RangeStop;
                }
                // Example: RangeStart 100, RangeStop 400, StretchFactor 50, count 350 and
                // AdcClockPeriod 10 give (250 / 50) * 10 = 50.
                trigDelay = ((double)(measCount - RangeStart) / (double)StretchFactor) * AdcClockPeriod;
            }
            return trigDelay;
        }

        public double GetSyncTriggerDelay(bool magTrigDelay)
        {
            double delayMsec = 0;

            if (this.m_ReceiverApi != null && this.m_ReceiverApi.ReceiverApi != null)
            {
                // GetTriggerAdjustments is called once for each value read.
                int occumUsed = m_ReceiverApi.ReceiverApi.GetTriggerAdjustments().SyncTrigDelay;
                int packedVal = m_ReceiverApi.ReceiverApi.GetTriggerAdjustments().AdcPackingDelay;
                double left_digital_post = m_ReceiverApi.ReceiverApi.GetTriggerAdjustments().AbsMeasTrigDelay0;
                double right_digital_post =
                    this.m_ReceiverApi.ReceiverApi.Channels[0].SampleRate;
                double left_digital_pre =
                    this.m_ReceiverApi.ReceiverApi.Channels[0].InputSampleRate;

                // An InputSampleRate of 0 leaves the result 0. With magTrigDelay,
                // AbsMeasTrigDelay0 is returned directly; otherwise a non-zero SyncTrigDelay less
                // half the packing delay is scaled by SampleRate/InputSampleRate. Example: 10, 4,
                // 50e6 and 100e6 give (10 - 2) * 0.5 = 4.
                if (left_digital_pre != 0)
                {
                    if (magTrigDelay)
                    {
                        delayMsec = left_digital_post;
                    }
                    else if (occumUsed != 0)
                    {
                        delayMsec = (occumUsed - 0.5 * packedVal) * right_digital_post /
                        left_digital_pre;
                    }
                }
            }
            return delayMsec;
        }

        public double GetTriggerAdjustmentsForSync()
        {
            double val = 0;
            if (this.m_ReceiverApi != null && this.m_ReceiverApi.ReceiverApi != null)
            {
                double right_digital_post = this.m_ReceiverApi.ReceiverApi.Channels[0].SampleRate;
                double left_digital_pre = this.m_ReceiverApi.ReceiverApi.Channels[0].InputSampleRate;
                int packedVal = m_ReceiverApi.ReceiverApi.GetTriggerAdjustments().AdcPackingDelay;
                double sumPreAndPost = (m_ReceiverApi.ReceiverApi.GetTriggerAdjustments().MeasTrigDelay0 + m_ReceiverApi.ReceiverApi.GetTriggerAdjustments().FeldsparDelay0);
                int occumUsed = m_ReceiverApi.ReceiverApi.GetTriggerAdjustments().SyncTrigDelay;
                // Sum of MeasTrigDelay0 and FeldsparDelay0 scaled by SampleRate/InputSampleRate;
                // InputSampleRate is not checked here, so 0 makes the double division give
                // infinity or NaN instead of throwing.
                val = sumPreAndPost * right_digital_post / left_digital_pre;
            }
            return val;
        }

        public double GetTriggerAlignmentRatioForDecimatedClocks(int receiverChannel)
        {
            double ch1Val = 0, ch2Val = 0;
            double val = 0;
            if (this.m_ReceiverApi != null && this.m_ReceiverApi.ReceiverApi != null)
            {
                // Without a receiver API, both outputs stay 0.
                this.m_ReceiverApi.ReceiverApi.GetTriggerAdjustments(out ch1Val, out ch2Val);
            }
            // Channel 0 selects the first value, and any other channel number selects the second.
            if (receiverChannel == 0)
            {
                val = ch1Val;
            }
            else
            {
                val = ch2Val;
            }
            return val;
        }

        public int ReadPulseCount()
        {
            uint measCount = 0u;
            uint reg = 0u;
            int timeOut = 0;
            // Unless both latches are bound, the count is 0.
            if (ml_ReceiverStatus != null && ml_PulseCount != null && ml_ReceiverStatus.Bound && ml_PulseCount.Bound)
            {
                // Calls SystemTimer.Tarry(0.0001) before each status read until bit 0x400000 is
                // set or 100 reads have passed; the count is read either way, so a timeout returns
                // whatever the count latch holds.
                do
                {
                    SystemTimer.Tarry(0.0001);
                    ml_ReceiverStatus.Get(ref reg);
                    ++timeOut;
                }
                while ((reg & 0x400000) != 0x400000 && timeOut < 100);
                ml_PulseCount.Get(ref measCount);
            }
            // The unsigned count is cast to int, which turns values above int.MaxValue negative.
            return (int)measCount;
        }

        public void RouteCalInterpolatorTrigger(bool enable)
        {
            // Every trigger object and stretcher latch must be present and bound; otherwise
            // nothing changes.
            if (m_DifTrigger != null && m_TrigInterpMainCounterEnable != null && m_ToronadoTrigger != null &&
                ml_PulseStretchMode != null && ml_PulseStretchLength != null && ml_PulseStretchEnable != null &&
                ml_PulseStretchMode.Bound && ml_PulseStretchLength.Bound && ml_PulseStretchEnable.Bound)
            {
                if (enable)
                {
                    if (NonWideBandSetup && m_ToronadoTrigger != null)
                        m_ToronadoTrigger.EnableReceiverTriggerInterpolator(true, 4);

                    // The stretcher gets mode 0 and length FirstCalPulseLength - 1, each locked,
                    // and stays disabled while the trigger path is routed; FirstCalPulseLength is
                    // unsigned, so 0 would wrap to uint.MaxValue.
                    ml_PulseStretchMode.Set(0);
                    ml_PulseStretchMode.Lock = true;
                    ml_PulseStretchLength.Set(FirstCalPulseLength - 1);
                    ml_PulseStretchLength.Lock = true;
                    ml_PulseStretchEnable.Set(0);
                    // The sweep-trigger routing and counter-enable switch are changed and locked
                    // only when both routing latches are bound; the stretcher is enabled and
                    // locked last.
                    if (m_DifTrigger.ml_ExtSweepTrigMux != null && m_DifTrigger.ml_ExtSweepTrigMux.Bound &&
                        m_ToronadoTrigger.ml_SweepTrigToIntSwp != null && m_ToronadoTrigger.ml_SweepTrigToIntSwp.Bound)
                    {
                        // cal the interpolator.
                        m_DifTrigger.ml_ExtSweepTrigMux.Set((ushort)7);
                        m_TrigInterpMainCounterEnable.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                        m_ToronadoTrigger.ml_SweepTrigToIntSwp.Set(1);
                        m_DifTrigger.ml_ExtSweepTrigMux.Lock = true;
                        m_TrigInterpMainCounterEnable.SwitchLatch.Lock = true;
                        m_ToronadoTrigger.ml_SweepTrigToIntSwp.Lock = true;
                    }
                    ml_PulseStretchEnable.Set(1);
                    ml_PulseStretchEnable.Lock = true;
                }
                else
                // disable
                {
                    // Disabling releases each lock before that latch is written again. The
                    // counter-enable switch is opened and the interpolator disabled even when the
                    // routing latches were not bound.
                    ml_PulseStretchEnable.Lock = false;
                    ml_PulseStretchEnable.Set(0);
                    if (m_DifTrigger.ml_ExtSweepTrigMux != null && m_DifTrigger.ml_ExtSweepTrigMux.Bound &&
                        m_ToronadoTrigger.ml_SweepTrigToIntSwp != null && m_ToronadoTrigger.ml_SweepTrigToIntSwp.Bound)
                    {
                        m_ToronadoTrigger.ml_SweepTrigToIntSwp.Lock = false;
                        m_TrigInterpMainCounterEnable.SwitchLatch.Lock = false;
                        m_DifTrigger.ml_ExtSweepTrigMux.Lock = false;
                    }
                    m_TrigInterpMainCounterEnable.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                    if (m_ToronadoTrigger.ml_SweepTrigToIntSwp != null)
                        m_ToronadoTrigger.ml_SweepTrigToIntSwp.Set(0);
                    ml_PulseStretchLength.Lock = false;
                    ml_PulseStretchMode.Lock = false;
                    ml_PulseStretchMode.Set(0);
                    if (NonWideBandSetup && m_ToronadoTrigger != null)
                        m_ToronadoTrigger.EnableReceiverTriggerInterpolator(false, 0);
                }
            }
        }

        public void SetupPulseStretcherForMeas(bool enable)
        {
            if (ml_PulseStretchMode != null &&
                ml_PulseStretchLength != null &&
                ml_PulseStretchEnable != null &&
                ml_PulseStretchMode.Bound &&
                ml_PulseStretchLength.Bound &&
                ml_PulseStretchEnable.Bound)
            {
                // Same stretcher setup as RouteCalInterpolatorTrigger, but without trigger routing
                // or locks.
                if (enable)
                {
                    if (NonWideBandSetup && m_ToronadoTrigger != null)
                        m_ToronadoTrigger.EnableReceiverTriggerInterpolator(true, 4);

                    ml_PulseStretchMode.Set(0);
                    ml_PulseStretchLength.Set(FirstCalPulseLength - 1);
                    ml_PulseStretchEnable.Set(1);
                }
                else
                {
                    ml_PulseStretchEnable.Set(0);
                    ml_PulseStretchMode.Set(0);
                    if (NonWideBandSetup && m_ToronadoTrigger != null)
                        m_ToronadoTrigger.EnableReceiverTriggerInterpolator(false, 0);
                }
            }
        }

        protected double CalMeasurementLoop()
        {
            double measCount = 0;
            if (ml_PulseStretchEnable != null && ml_PulseStretchEnable.Bound)
            {
                // Each pass toggles the enable to 0 then 1 before reading, and the counts are
                // averaged over NumStretchFactorMeas passes; with NumStretchFactorMeas 0 the loop
                // is skipped and 0/0 gives NaN.
                for (uint i = 0u; i < NumStretchFactorMeas; i++)
                {
                    ml_PulseStretchEnable.Set(0);
                    ml_PulseStretchEnable.Set(1);
                    measCount += (double)ReadPulseCount();
                }
                measCount /= NumStretchFactorMeas;
            }
            return measCount;
        }

        public ReceiverFractionalTrigger()
        {
        }
    }
}
