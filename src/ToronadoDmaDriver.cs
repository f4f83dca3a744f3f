/*
 * Programs a capture buffer and its DMA engine through register latches, then reads the captured
 * samples from a device driver with overlapped I/O while waiting on driver interrupt signals. Bind
 * attaches the latches to the hardware manager, looks up the memory controller and opens the I/O
 * session unless the hardware is simulated. SetupCapture caches the CaptureConfig, sizes the
 * buffer, picks a DMA mode from the config and sets capture enable as its last step. GetData
 * relies on the flags SetupCapture left behind to decide which interrupts to arm, then loops on
 * the read, raising incremental updates and gate callbacks until the read ends. CaptureConfig
 * holds per-capture bucket counts and derives point counts (times channels) and byte sizes (times
 * point size) from them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Agilent.Common;
using Agilent.Common.MemoryManager;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.HardwareManagerWrapper;
using Agilent.Physics.ExtMixerUSBMonitor;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics.BasicMath;
using Agilent.CBNS.HWControl.HWResourceRepository;
using NativeDefinitions = Agilent.Physics.NativeWrapper.NativeDefinitions;

namespace HADS
{
    namespace SigAcq
    {
        /// <summary>
        /// Each register is reached through a public ManagedLatch field that starts null, so every
        /// field must be assigned before Bind calls Bind on it. Mode flags and the cached config
        /// set by SetupCapture stay in fields that GetData and CalculateDmaBuckets read, so
        /// SetupCapture has to run before each GetData.
        /// </summary>
        public class ToronadoDmaDriver : LogicalMeasHW
        {
            #region ManagedLatch Objects
            // driver settings
            public ManagedLatch ml_Dma0TrkUseBufAdr = null;
            /// <summary>
            /// Set to 1 only in the continuous tracking branch of SetupCapture; each other branch
            /// writes 0.
            /// </summary>
            public ManagedLatch ml_ContinuousCapture = null;
            /// <summary>
            /// Read by CalculateDmaBuckets as a byte count still to transfer, which it turns into
            /// remaining buckets.
            /// </summary>
            public ManagedLatch ml_Dma0Remain = null;
            /// <summary>
            /// Bound in Bind but not written or read by the methods here.
            /// </summary>
            public ManagedLatch ml_Dma0Control = null;
            public ManagedLatch ml_Dma0BufferAddress = null;
            public ManagedLatch ml_Dma0Type = null;
            /// <summary>
            /// Holds the AcqSource value as a number; TriggerOffset reads it back to pick the point
            /// size for its division.
            /// </summary>
            public ManagedLatch ml_CbSource = null;
            public ManagedLatch ml_ActiveBuffer = null;
            /// <summary>
            /// Set to 1 for continuous tracking and pre-trigger packet capture, 0 otherwise.
            /// </summary>
            public ManagedLatch ml_PreTrigger = null;
            public ManagedLatch ml_CaptureChannel = null;
            /// <summary>
            /// Written 1 as the last step of SetupCapture and cleared on timeout or abort in
            /// GetData.
            /// </summary>
            public ManagedLatch ml_CaptureEnable = null;
            /// <summary>
            /// Always pulsed 1 then 0, after capture enable has been cleared.
            /// </summary>
            public ManagedLatch ml_CaptureReset = null;

            /// <summary>
            /// Both skip latches come from AutoDiscardedCount; a zero count clears enable and count
            /// together.
            /// </summary>
            public ManagedLatch ml_BucketSkipEnable = null;
            public ManagedLatch ml_BucketSkipCount = null;

            // capture buffer registers
            public ManagedLatch ml_Cb0Base = null;
            /// <summary>
            /// Written with the end address that GetCaptureBufferEnd computes.
            /// </summary>
            public ManagedLatch ml_Cb0End = null;
            public ManagedLatch ml_Cb1End = null;
            /// <summary>
            /// Written with post-trigger plus discarded points plus the burst padding, after
            /// GetCaptureBufferEnd may have lowered those counts.
            /// </summary>
            public ManagedLatch ml_Cb0Count = null;
            public ManagedLatch ml_Cb0Current = null;
            /// <summary>
            /// Read together with ml_Cb0Base by TriggerOffset.
            /// </summary>
            public ManagedLatch ml_Cb0Trigger = null;

            // DMA interrupt registers
            public ManagedLatch ml_IntBuckets = null;
            /// <summary>
            /// SetupCapture writes 1 to the clear latches before arming anything, so interrupts
            /// left over from an earlier capture do not satisfy the new waits.
            /// </summary>
            public ManagedLatch ml_IntClearBucket = null;
            public ManagedLatch ml_IntClearGateEnd = null;
            public ManagedLatch ml_IntClearCountDone = null;
            public ManagedLatch ml_Dma0State = null;
            public ManagedLatch ml_IntClearCBDone = null;
            public ManagedLatch ml_LatchTrig = null;
            #endregion

            #region Constants

            /// <summary>
            /// 30 MHz sample clock; UpdateInterval times this gives samples per update, and
            /// SweepLength divided by it gives the sweep time used for the capture timeout.
            /// </summary>
            private const double TORONADO_SAMPLE_CLOCK_RATE = 30.0 * 1000000.0;
            /// <summary>
            /// Bucket interrupt thresholds are rounded up to a multiple of this; also exposed
            /// through MinDMABurst.
            /// </summary>
            private const int TORONADO_MIN_DMA_BURST = 32;
            private const int CB0_CNT_MIN = 2;
            /// <summary>
            /// SDRAMSize times this gives the byte limit handed to GetCaptureBufferEnd.
            /// </summary>
            private const int RAM_SIZE_BYTE_FACTOR = 1024 * 1024;
            /// <summary>
            /// Upper bound on the bytes requested by one read; GetData lowers count to this divided
            /// by four when exceeded.
            /// </summary>
            private const uint MAX_READ_COUNT_BYTES = 67076035;
            /// <summary>
            /// Interrupt masks passed to the interrupt-signal control call: bucket in tracking
            /// modes, capture-buffer-done in a plain waited capture, gate done in gate-controlled
            /// modes.
            /// </summary>
            private const UInt32 BUCKET_INTERRUPT_BIT = 0x1;
            private const UInt32 CAPTURE_BUFFER_DONE_INTERRUPT_BIT = 0x10;
            /// <summary>
            /// GetCaptureBufferEnd also uses this value, 0x40 or 64, as its byte step, matching the
            /// 64-byte rounding done there.
            /// </summary>
            private const UInt32 GATE_DONE_INTERRUPT_BIT = 0x40;

            #endregion

            #region Enums

            /// <summary>
            /// The value is written to ml_CbSource; SizeOfPoint gives 2 bytes for FastADCAcq and 4
            /// bytes for the others.
            /// </summary>
            public enum AcqSource
            {
                BktAcq = 0,
                IQAcq = 1,
                ADCAcq = 2,
                FastADCAcq = 3
            }

            #endregion

            #region Private fields and data structures

            /// <summary>
            /// Found by name in Bind; SetupCapture reads its SDRAMSize, so Bind must have located
            /// it.
            /// </summary>
            private ToronadoMemoryController m_ToronadoMemoryController;
            /// <summary>
            /// Bind appends HardwareSuffix and opens the session under the result; each Bind call
            /// appends the suffix again.
            /// </summary>
            public string DriverName;
            /// <summary>
            /// Stays null when the hardware is simulated or opening failed; ValidHardware reports
            /// this and GetData returns false at once.
            /// </summary>
            private IOSession m_ToronadoIOSession;

            /// <summary>
            /// The object passed to SetupCapture, held by reference, so count changes made by
            /// GetCaptureBufferEnd reach the caller and CalculateDmaBuckets sees the same values.
            /// </summary>
            private CaptureConfig m_Config;

            /// <summary>
            /// Called on each gate-end interrupt in GetData before the gate wait is rearmed.
            /// </summary>
            private GateControlDelegate m_GateControlMethod;

            /// <summary>
            /// Capture buffer start written to ml_Cb0Base; the constructor and SetupCapture both
            /// set it to 0.
            /// </summary>
            private uint m_BufferBase;
            /// <summary>
            /// In seconds; zero makes GetData wait without limit for capture-buffer-done.
            /// </summary>
            private double m_CaptureTimeout;
            private bool m_PreTriggerEnabled;
            /// <summary>
            /// True when SetupCapture took the tracking branch: continuous capture, a positive
            /// update interval, TG or RF preselector step mode.
            /// </summary>
            private bool m_TrackingDMA;
            private bool m_SoftwareGateControl;
            private bool m_TGState;
            /// <summary>
            /// True only when TG is on and the TG trigger type is Bus.
            /// </summary>
            private bool m_BusTGState;
            private bool m_RFPreselStepMode;

            /// <summary>
            /// Index returned by EndIO when the I/O itself completes; a wait handle at list
            /// position i comes back as i + 1, which is why rearming replaces position event - 1.
            /// </summary>
            private int m_IOCompletionEvent;
            /// <summary>
            /// Recomputed on every GetData call from whether an abort handler was given.
            /// </summary>
            private int m_AbortEvent;
            private int m_BucketEvent;
            private int m_GateEndEvent;
            /// <summary>
            /// Compared with EndIO's result only in the capture-buffer-done wait; the read wait
            /// uses an infinite timeout.
            /// </summary>
            private int m_TimeoutEvent;
            #endregion

            #region Events

            public delegate void IncrementalUpdateHandler(object sender, IncrementalUpdateEventArgs args);
            /// <summary>
            /// Raised on GetData's thread inside its wait loop with the running interrupt number,
            /// the new bucket count and the whole buffer; the bucket wait is rearmed only after
            /// handlers return.
            /// </summary>
            public event IncrementalUpdateHandler OnIncrementalUpdate;

            #endregion

            /// <summary>
            /// Touches no hardware; Bind must run before SetupCapture or GetData.
            /// </summary>
            public ToronadoDmaDriver()
            {
                m_BufferBase = 0;
                m_GateControlMethod = null;
                m_Config = new CaptureConfig();

                m_IOCompletionEvent = 0;
                m_TimeoutEvent = 258; // WAIT_TIMEOUT
            }

            /// <summary>
            /// Closes the I/O session when the object is finalized.
            /// </summary>
            ~ToronadoDmaDriver()
            {
                if (m_ToronadoIOSession != null)
                {
                    m_ToronadoIOSession.Dispose();
                }
            }

            public static int MinDMABurst
            {
                get
                {
                    return TORONADO_MIN_DMA_BURST;
                }
            }

            /// <summary>
            /// The getter returns false when the latch is null or not bound, and treats any value
            /// but 1 as off; the setter writes without those checks, so it needs a bound latch.
            /// </summary>
            public virtual bool CaptureEnable
            {
                get
                {
                    bool bCaptureEnable = false;

                    if ((ml_CaptureEnable != null) && ml_CaptureEnable.Bound)
                    {
                        int iCaptureEnable = 0;
                        ml_CaptureEnable.Get(ref iCaptureEnable);
                        bCaptureEnable = (iCaptureEnable == 1) ? true : false;
                    }

                    return bCaptureEnable;
                }
                set
                {
                    if (value == true)
                    {
                        ml_CaptureEnable.Set(1);
                    }
                    else
                    {
                        ml_CaptureEnable.Set(0);
                    }
                }
            }

            /// <summary>
            /// True only when Bind opened the I/O session.
            /// </summary>
            public bool ValidHardware
            {
                get
                {
                    return m_ToronadoIOSession != null;
                }
            }

            /// <summary>
            /// True only after SetupCapture chose pre-trigger packet capture, that is no tracking
            /// and PreTriggerCount above zero.
            /// </summary>
            public bool PreTriggerEnabled
            {
                get
                {
                    return m_PreTriggerEnabled;
                }
            }

            /// <summary>
            /// Distance from buffer base to trigger address divided by the point size; for example
            /// base 0, trigger 4000 and BktAcq (4 bytes) give 1000.
            /// </summary>
            public uint TriggerOffset
            {
                get
                {
                    uint cb0Base = 0;
                    uint cb0Trigger = 0;
                    uint acqSource = 0;

                    // Read registers
                    ml_Cb0Base.Get(ref cb0Base);
                    ml_Cb0Trigger.Get(ref cb0Trigger);
                    ml_CbSource.Get(ref acqSource);

                    // Calculate trigger offset in buckets
                    uint triggerOffset = (cb0Trigger - cb0Base) / SizeOfPoint((AcqSource)acqSource);

                    return triggerOffset;
                }
            }

            /// <summary>
            /// Binds the latches, finds the memory controller and opens the driver session; binding
            /// happens even for simulated hardware, only the session is skipped.
            /// </summary>
            public override void Bind(HardwareManager hardwareManager)
            {
                // DMA control
                ml_Dma0TrkUseBufAdr.Bind(hardwareManager);
                ml_ContinuousCapture.Bind(hardwareManager);
                ml_Dma0Remain.Bind(hardwareManager);
                ml_Dma0Control.Bind(hardwareManager);
                ml_Dma0BufferAddress.Bind(hardwareManager);
                ml_Dma0Type.Bind(hardwareManager);

                // Capture buffer registers
                ml_Cb0Base.Bind(hardwareManager);
                ml_Cb0End.Bind(hardwareManager);
                ml_Cb1End.Bind(hardwareManager);
                ml_Cb0Count.Bind(hardwareManager);
                ml_Cb0Current.Bind(hardwareManager);
                ml_Cb0Trigger.Bind(hardwareManager);
                ml_CbSource.Bind(hardwareManager);
                ml_ActiveBuffer.Bind(hardwareManager);
                ml_PreTrigger.Bind(hardwareManager);
                ml_CaptureChannel.Bind(hardwareManager);
                ml_CaptureEnable.Bind(hardwareManager);
                ml_CaptureReset.Bind(hardwareManager);

                ml_BucketSkipEnable.Bind(hardwareManager);
                ml_BucketSkipCount.Bind(hardwareManager);

                // DMA interrupt registers
                ml_IntBuckets.Bind(hardwareManager);
                ml_IntClearBucket.Bind(hardwareManager);
                ml_IntClearGateEnd.Bind(hardwareManager);
                ml_IntClearCountDone.Bind(hardwareManager);
                ml_Dma0State.Bind(hardwareManager);
                ml_IntClearCBDone.Bind(hardwareManager);
                ml_LatchTrig.Bind(hardwareManager);

                // Get reference to memory controller
                m_ToronadoMemoryController = hardwareManager.GetHardware("ToronadoMemoryController") as ToronadoMemoryController;

                // Cleared first so a simulated or failed bind leaves no session from an earlier
                // call.
                m_ToronadoIOSession = null;
                DriverName += HardwareSuffix;
                if (!this.SimulatedHardware)
                {
                    // Any exception from opening is swallowed and leaves the session null.
                    try
                    {
                        m_ToronadoIOSession = new IOSession(DriverName, FileAccess.ReadWrite, FileShare.ReadWrite, true);
                    }
                    catch
                    {
                        m_ToronadoIOSession = null;
                    }
                }
            }

            /// <summary>
            /// Programs the capture registers for one acquisition and returns false when
            /// GetCaptureBufferEnd had to shrink the capture; the registers are still written,
            /// using the reduced counts, and the config object is changed in place. With
            /// setCaptureTimeout false GetData waits for capture-buffer-done without limit.
            /// </summary>
            public bool SetupCapture(CaptureConfig config, bool setCaptureTimeout)
            {
                bool sizesValid = true;
                uint padBurstBytes = 0;

                // Cache inputs
                m_Config = config;
                // The base is fixed at zero here, so Cb0Base and the end address start from
                // address 0.
                m_BufferBase = 0;

                // Calculate padding at end of DMA burst (to handle 32 byte alignment)
                if ((config.TGState == false) &&
                    (config.RFPreselStepMode == false) &&
                    ((config.PostTriggerPoints + config.DiscardedPoints) < (config.Channels * 2)))
                {
                    // Pads the burst up to two points per channel; for example 4 channels,
                    // PostTriggerCount 1 and no discards give 4 points, below 8, so the pad is 4
                    // points. The value counts points, since it is later multiplied by the point
                    // size and added to Cb0Count.
                    padBurstBytes = (config.Channels * 2) - config.PostTriggerPoints - config.DiscardedPoints;
                }

                // Setup driver parameters
                ml_CaptureChannel.Set(config.Channels);
                // Buffer selection and base are written before the end address that depends on
                // them.
                ml_ActiveBuffer.Set(0);
                ml_Cb0Base.Set(m_BufferBase);

                // For the 4-channel example with BktAcq, TotalSize is 16 bytes and the pad adds 4
                // x 4 = 16, giving 32 bytes.
                uint totalCaptureSize = config.TotalSize + padBurstBytes * SizeOfPoint(config.AcqType);

                uint captureEnd;
                // Runs before ml_Cb0Count is written, so that register sees any counts reduced
                // here; totalCaptureSize itself is not recomputed.
                sizesValid = GetCaptureBufferEnd(out captureEnd, m_BufferBase, totalCaptureSize, (uint)(RAM_SIZE_BYTE_FACTOR * m_ToronadoMemoryController.SDRAMSize), config);

                ml_Cb0End.Set(captureEnd);
                ml_Cb0Count.Set(config.PostTriggerPoints + config.DiscardedPoints + padBurstBytes);
                ml_CbSource.Set((uint)config.AcqType);

                // For a continuous capture after the first one, enable and reset are left alone so
                // the running buffers keep filling; otherwise capture is disabled and reset before
                // reprogramming.
                if (config.ContinuousCapture && !config.IsFirstAcquisition)
                {
                    // In AM ping pong mode only reset buffers when the capture enable bit is off
                }
                else
                {
                    // Default enable and reset state
                    ml_CaptureEnable.Set(0);
                    ml_CaptureReset.Set(1);
                    ml_CaptureReset.Set(0);
                }
                // Clears capture-buffer-done on every setup, whichever branch ran above.
                ml_IntClearCBDone.Set(1);

                // Default DMA state
                m_TrackingDMA = false;
                // Defaults for non-tracking modes; the tracking branch overwrites the threshold
                // and clears again.
                ml_IntBuckets.Set(0);
                ml_IntClearBucket.Set(1);
                m_SoftwareGateControl = false;
                m_TGState = config.TGState;
                m_BusTGState = (m_TGState && config.TGTriggerType == SourceTriggerSource.Bus);
                m_RFPreselStepMode = config.RFPreselStepMode;

                // Clear gate interrupt and acq done interrupt.
                ml_IntClearGateEnd.Set(1);
                ml_IntClearCountDone.Set(1);

                // Default trigger state 
                m_PreTriggerEnabled = false;

                // Configure capture buffer for tracking DMA
                if (config.ContinuousCapture || (config.UpdateInterval > 0) || m_TGState || m_RFPreselStepMode)
                {
                    // Configure number of buckets to trigger DMA interrupt
                    double bucketIntervalTime = config.UpdateInterval * TORONADO_SAMPLE_CLOCK_RATE;
                    if (config.BucketLength > 0)
                    {
                        bucketIntervalTime /= (double)config.BucketLength;
                    }
                    bucketIntervalTime *= config.Channels;

                    // Round up to multiple of 32 (driver interrupt threshold must be multiple of 32 buckets)
                    uint bucketInterruptCount = (uint)Math.Ceiling(bucketIntervalTime / TORONADO_MIN_DMA_BURST);
                    // Example: UpdateInterval 0.01 gives 300000 samples, BucketLength 1000 gives
                    // 300, 2 channels give 600, 600 / 32 = 18.75 rounds up to 19, so the threshold
                    // is 608.
                    uint roundedBucketInterruptCount = bucketInterruptCount * TORONADO_MIN_DMA_BURST;

                    // AM ping pong interrupts once per full buffer, counted in points; otherwise
                    // the rounded update threshold is used.
                    if (config.ContinuousCapture && config.UpdateInterval == 0)
                    {
                        // AM ping pong
                        // Configure for interrupt when current buffer is filled
                        ml_IntBuckets.Set(totalCaptureSize / SizeOfPoint(config.AcqType));
                    }
                    else
                    {
                        // Continuous capture or incremental update
                        ml_IntBuckets.Set(roundedBucketInterruptCount);
                    }

                    // With TG or RF step mode and no update interval, the threshold becomes all
                    // post-trigger points, for example 2 channels x 500 = 1000, and GetData treats
                    // that bucket interrupt as the end of the capture.
                    if (m_TGState || m_RFPreselStepMode)
                    {
                        if ((config.UpdateInterval == 0))
                        {
                            ml_IntBuckets.Set(config.Channels * config.PostTriggerCount);
                        }
                    }

                    // Configure for tracking DMA
                    ml_Dma0Type.Set(0);
                    // DMA type 0 is used for every tracking capture; continuous capture also arms
                    // pre-trigger and makes DMA follow the capture buffer address, the other cases
                    // start DMA at address 0.
                    if (config.ContinuousCapture)
                    {
                        //
                        // Track DMA with pre-trigger
                        //

                        // Get ready for pre-trigger
                        ml_PreTrigger.Set(1);
                        ml_ContinuousCapture.Set(1);

                        // Start DMA at current capture buffer address
                        ml_Dma0TrkUseBufAdr.Set(1);
                    }
                    else
                    {
                        //
                        // Track DMA without pre-trigger
                        //
                        ml_Dma0BufferAddress.Set(0);
                        ml_PreTrigger.Set(0);
                        ml_ContinuousCapture.Set(0);

                        // Start DMA at designated data buffer address
                        ml_Dma0TrkUseBufAdr.Set(0);
                    }

                    // Enable interrupt logic
                    m_TrackingDMA = true;
                    // Clears the bucket interrupt again after the threshold is final, before
                    // GetData arms its wait.
                    ml_IntClearBucket.Set(1);

                    // Clear gate done interrupt when handling software gate control
                    m_SoftwareGateControl = config.SoftwareGateCtrl;
                    // The gate interrupt is cleared in just those modes in which GetData arms a
                    // gate-done wait.
                    if ((m_SoftwareGateControl == true) || (m_BusTGState == true) || (m_RFPreselStepMode == true))
                    {
                        ml_IntClearGateEnd.Set(1);
                    }
                }
                else if (config.PreTriggerCount > 0)
                {
                    //
                    // Do pre-trigger packet capture
                    //
                    ml_Dma0Type.Set(2);
                    // Pre-trigger packet capture uses DMA type 2 without tracking, and is the only
                    // branch that sets m_PreTriggerEnabled.
                    ml_Dma0BufferAddress.Set(0);
                    ml_PreTrigger.Set(1);

                    // Don't track DMA
                    ml_ContinuousCapture.Set(0);
                    ml_Dma0TrkUseBufAdr.Set(0);

                    // Enable pre-trigger logic
                    m_PreTriggerEnabled = true;
                }
                else
                {
                    //
                    // Do post-trigger packet capture
                    //
                    ml_Dma0Type.Set(5);
                    // Post-trigger packet capture uses DMA type 5 and no tracking or pre-trigger.
                    ml_Dma0BufferAddress.Set(0);
                    ml_PreTrigger.Set(0);

                    // Don't track DMA
                    ml_ContinuousCapture.Set(0);
                    ml_Dma0TrkUseBufAdr.Set(0);
                }

                // Set up bucket skipping at start of capture buffer
                if (config.AutoDiscardedCount > 0)
                {
                    ml_BucketSkipEnable.Set(1);
                    ml_BucketSkipCount.Set(config.AutoDiscardedCount);
                }
                else
                {
                    ml_BucketSkipEnable.Set(0);
                    ml_BucketSkipCount.Set(0);
                }

                // Calculate capture timeout value
                if (setCaptureTimeout)
                {
                    // Sweep time plus 20 seconds; for example SweepLength 3000000 gives 0.1 + 20 =
                    // 20.1 s, which GetData rounds up to 20100 ms.
                    m_CaptureTimeout = ((double)config.SweepLength / TORONADO_SAMPLE_CLOCK_RATE);
                    m_CaptureTimeout += 20;
                }
                else
                {
                    // Zero means no timeout for the capture-buffer-done wait.
                    m_CaptureTimeout = 0;
                }

                // Enable acquisition process
                ml_CaptureEnable.Set(1);

                // Capture enable has already been set, so hardware is capturing even when false is
                // returned.
                return sizesValid;
            }

            /// <summary>
            /// Reads count 32-bit values into buffer, waiting on driver interrupts as the mode from
            /// SetupCapture requires. Returns true when the read completes, or when a TG capture
            /// with no update interval reaches its bucket threshold; abort, timeout, request
            /// failure or an unknown wait result return false. The abort event is released on every
            /// path.
            /// </summary>
            public bool GetData(ArraySegmentEx<int> buffer, uint count, bool waitForCompletion, AbortHandler abortHandler)
            {
                // Exit if:
                //  1. No IO session
                if (m_ToronadoIOSession == null)
                {
                    return false;
                }

                // Declare local variables
                bool success = false;
                bool abort = false;
                bool retry = false;
                // Running total of buckets already reported, passed to CalculateDmaBuckets so each
                // update reports only new ones.
                uint dmaBuckets = 0;
                int numDmaInterrupts = 0;

                try
                {
                    // Setup OVERLAPPED list and event ids for GetOverlappedResult
                    List<WaitHandle> waitHandleList = new List<WaitHandle>();
                    IOResult interruptBufferResult = null;
                    IOResult waitBucketResult = null;
                    IOResult gateEndResult = null;
                    IOResult readResult = null;

                    // Get wait handle list index for interrupt results. (Driver functions will be called to ensure 
                    // that the event handles must be fired in the expected order.)
                    m_AbortEvent = (abortHandler == null) ? 0 : m_IOCompletionEvent + 1;
                    // List layout with an abort handler is abort, bucket, gate as events 1, 2, 3;
                    // without one it is bucket, gate as 1, 2 and m_AbortEvent is 0. The Add calls
                    // below must follow this order.
                    m_BucketEvent = m_AbortEvent + 1;
                    m_GateEndEvent = m_BucketEvent + 1;

                    // Added event the list of overlapped event objects for the IOControl call
                    if (abortHandler != null)
                    {
                        // getAbortEvent also reports an abort already requested; returning here
                        // still releases the event in finally.
                        waitHandleList.Add(abortHandler.getAbortEvent(ref abort));
                        if (abort)
                        {
                            return false;
                        }
                    }

                    //
                    // Initialize driver for interrupt handling
                    //
                    if ((waitForCompletion == true) && (m_TrackingDMA == false) && (m_TGState == false) && (m_RFPreselStepMode == false))
                    {
                        // Attach driver interrupt to user mode event
                        interruptBufferResult = m_ToronadoIOSession.BeginControl(NativeDefinitions.DeviceDriverControlCodes.Agilent_Pci_Ioctrl_Interrupt_Signal, new SafePinnedObject(CAPTURE_BUFFER_DONE_INTERRUPT_BIT, 0, 0), new SafePinnedObject(null, 0, 0), null);

                        // Only for a waited plain capture: the capture-buffer-done interrupt is
                        // awaited before the read is started, bounded by the capture timeout.
                        if (interruptBufferResult.IOPending == true)
                        {
                            // Wait for the DMA to complete
                            int iTimeout = (int)Math.Ceiling(m_CaptureTimeout * 1000.0);
                            // A zero timeout, from setCaptureTimeout false, becomes an infinite
                            // wait.
                            iTimeout = (iTimeout > 0) ? iTimeout : NativeDefinitions.Win32ApiConstants.Infinite;
                            int eventId = m_ToronadoIOSession.EndIO(interruptBufferResult, waitHandleList, iTimeout);

                            // Any result but completion fails; timeout or abort cancel the request
                            // and disable and reset the capture, any other result is logged and
                            // cancelled.
                            if (eventId != m_IOCompletionEvent)
                            {
                                // DMA should have completed before m_CaptureTimeout, but it didn't
                                if ((eventId == m_TimeoutEvent) || (eventId == m_AbortEvent))
                                {
                                    if (eventId == m_TimeoutEvent)
                                    {
                                        Agilent.Physics.Logging.PhysicsTrace.Trace(TraceEventType.Critical, "ToronadoDmaDriver.GetData() - Device I/O control request timed out");
                                    }

                                    // A failed cancel is only logged; the capture is still
                                    // disabled and reset.
                                    if (m_ToronadoIOSession.CancelIO() == false)
                                    {
                                        int lastError = m_ToronadoIOSession.GetLastError();
                                        Agilent.Physics.Logging.PhysicsTrace.Trace(TraceEventType.Critical, "ToronadoDmaDriver.GetData() - Device I/O control request cancellation failed with error: " + lastError.ToString());
                                    }

                                    // Abort acquisition control event
                                    ml_CaptureEnable.Set(0);
                                    ml_CaptureReset.Set(1);
                                    ml_CaptureReset.Set(0);

                                    return false;
                                }
                                else
                                {
                                    Agilent.Physics.Logging.PhysicsTrace.Trace(TraceEventType.Critical, "ToronadoDmaDriver.GetData() - Unknown failure occurred while waiting for device I/O control request to complete");
                                    m_ToronadoIOSession.CancelIO();
                                }

                                return false;
                            }
                        }
                        else if (((IAsyncResult)interruptBufferResult).CompletedSynchronously == false)
                        {
                            // Not pending and not completed synchronously means the request
                            // failed; a synchronous completion means the interrupt had already
                            // fired, so the read starts straight away.
                            Agilent.Physics.Logging.PhysicsTrace.Trace(TraceEventType.Critical, "ToronadoDmaDriver.GetData() - Device I/O control request failed with error: " + interruptBufferResult.ErrorCode.ToString());

                            return false;
                        }
                    }

                    // Attach active driver DMA bucket interrupt to user mode event
                    if ((m_TrackingDMA == true) || (m_TGState == true) || (m_RFPreselStepMode == true))
                    {
                        // Tracking, TG and RF modes arm the bucket interrupt before the read so
                        // bucket events are seen while it is pending.
                        waitBucketResult = m_ToronadoIOSession.BeginControl(NativeDefinitions.DeviceDriverControlCodes.Agilent_Pci_Ioctrl_Interrupt_Signal, new SafePinnedObject(BUCKET_INTERRUPT_BIT, 0, 0), new SafePinnedObject(null, 0, 0), null);
                        if (waitBucketResult.IOPending == false && ((IAsyncResult)waitBucketResult).CompletedSynchronously == false)
                        {
                            Agilent.Physics.Logging.PhysicsTrace.Trace(TraceEventType.Critical, "ToronadoDmaDriver.GetData() - Device I/O control request failed with error: " + waitBucketResult.ErrorCode.ToString());

                            return false;
                        }
                        // Added right after the abort handle so its position matches m_BucketEvent
                        // - 1.
                        waitHandleList.Add(((IAsyncResult)waitBucketResult).AsyncWaitHandle);

                        if ((m_SoftwareGateControl == true) || (m_BusTGState == true) || (m_RFPreselStepMode == true))
                        {
                            // The gate wait is armed only in gate-controlled modes, and only after
                            // the bucket wait, matching m_GateEndEvent.
                            gateEndResult = m_ToronadoIOSession.BeginControl(NativeDefinitions.DeviceDriverControlCodes.Agilent_Pci_Ioctrl_Interrupt_Signal, new SafePinnedObject(GATE_DONE_INTERRUPT_BIT, 0, 0), new SafePinnedObject(null, 0, 0), null);
                            if (gateEndResult.IOPending == false && ((IAsyncResult)gateEndResult).CompletedSynchronously == false)
                            {
                                Agilent.Physics.Logging.PhysicsTrace.Trace(TraceEventType.Critical, "ToronadoDmaDriver.GetData() - Device I/O control request failed with error: " + gateEndResult.ErrorCode.ToString());

                                return false;
                            }
                            waitHandleList.Add(((IAsyncResult)gateEndResult).AsyncWaitHandle);
                        }
                    }

                    //
                    // Read the acquisition data from the driver (might block until data is available depending on acquistion type)
                    //
                    uint bytesToRead = count * sizeof(int);
                    if (bytesToRead > MAX_READ_COUNT_BYTES)
                    {
                        insertWarning(ReportEnumType.GenericReport, "ToronadoDmaDriver.GetData() - Reached maximum amount to be read at once from driver; acquisition truncated");
                        // The shorter count is used for the read request below.
                        count = MAX_READ_COUNT_BYTES / sizeof(int);
                    }

                    // Wraps the buffer's inner array with its length and lower bound; the read
                    // below asks for count x 4 bytes into it.
                    SafePinnedObject safeBuffer = new SafePinnedObject(buffer.InnerArray(), buffer.Length, buffer.InnerLowerBound);
                    readResult = m_ToronadoIOSession.BeginRead(safeBuffer, count * sizeof(int), null);

                    // A pending read enters the wait loop; one completed synchronously skips to
                    // the final branch.
                    if (readResult.IOPending == true)
                    {
                        // Each pass waits without limit on the read and the armed handles; only
                        // gate-end and incremental bucket events set retry, every other result
                        // ends the loop.
                        do
                        {
                            retry = false;

                            // Check on transfer completion
                            int eventId = m_ToronadoIOSession.EndIO(readResult, waitHandleList, NativeDefinitions.Win32ApiConstants.Infinite);

                            if (eventId == m_IOCompletionEvent)
                            {
                                // Get rid of pending wait on driver signal for completion since we're done capturing
                                if ((m_TrackingDMA == true) || (m_SoftwareGateControl == true) || (m_TGState == true) || (m_RFPreselStepMode == true))
                                {
                                    // Cancels the interrupt waits still pending, since the read
                                    // has finished.
                                    m_ToronadoIOSession.CancelIO();
                                }

                                // "Capture buffer process has completed
                                success = true;
                            }
                            else if (eventId == m_AbortEvent)
                            {
                                // User cancelation occurred
                                if (m_ToronadoIOSession.CancelIO() == false)
                                {
                                    // Cancel failure is only logged; success stays false.
                                    int lastError = m_ToronadoIOSession.GetLastError();
                                    Agilent.Physics.Logging.PhysicsTrace.Trace(TraceEventType.Critical, "ToronadoDmaDriver.GetData() - Read request cancellation failed with error: " + lastError.ToString());
                                }
                            }
                            else if (eventId == m_GateEndEvent)
                            {
                                // Call driver to inform it that software-based trigger generation is complete (for incremental updates or non-cached continuous capture)
                                if ((m_SoftwareGateControl == true) || (m_BusTGState == true) || (m_RFPreselStepMode == true))
                                {
                                    // The callback runs before the gate wait is rearmed, so a
                                    // gate-end interrupt it causes is caught by the next wait.
                                    if (m_GateControlMethod != null)
                                    {
                                        m_GateControlMethod(abortHandler);
                                    }

                                    // Each gate-done request fires once, so it is reissued after
                                    // every gate event.
                                    gateEndResult = m_ToronadoIOSession.BeginControl(NativeDefinitions.DeviceDriverControlCodes.Agilent_Pci_Ioctrl_Interrupt_Signal, new SafePinnedObject(GATE_DONE_INTERRUPT_BIT, 0, 0), new SafePinnedObject(null, 0, 0), null);
                                    if (gateEndResult.IOPending == false && ((IAsyncResult)gateEndResult).CompletedSynchronously == false)
                                    {
                                        Agilent.Physics.Logging.PhysicsTrace.Trace(TraceEventType.Critical, "ToronadoDmaDriver.GetData() - Device I/O control request failed with error: " + gateEndResult.ErrorCode.ToString());

                                        return false;
                                    }
                                    // The new handle replaces the old one at the same position so
                                    // the event index stays the same.
                                    int arrayIndex = m_GateEndEvent - 1;
                                    waitHandleList.RemoveAt(arrayIndex);
                                    waitHandleList.Insert(arrayIndex, ((IAsyncResult)gateEndResult).AsyncWaitHandle);

                                    retry = true;
                                }
                            }
                            else if (eventId == m_BucketEvent)
                            {
                                // Actively tracking DMA buckets (ContinuousCapture, tracking with no PreTrigger, or UpdateInterval > 0)
                                if (m_TrackingDMA == true && ((m_TGState == false) || (((m_TGState == true) || (m_RFPreselStepMode == true)) && (m_Config.UpdateInterval > 0.0))))
                                {
                                    // Determine incremental update bucket count
                                    uint dmaBucketCount = CalculateDmaBuckets(dmaBuckets);

                                    // With TG off this branch takes every bucket interrupt; with
                                    // TG on only when UpdateInterval is positive.
                                    // CalculateDmaBuckets gives the new buckets since the last
                                    // update.
                                    dmaBuckets = dmaBuckets + dmaBucketCount;
                                    numDmaInterrupts++;

                                    // Notify application that partial acquisition data is available
                                    if (OnIncrementalUpdate != null)
                                    {
                                        // Carries the 1-based interrupt count, this update's
                                        // bucket count and the buffer being filled.
                                        IncrementalUpdateEventArgs args = new IncrementalUpdateEventArgs(numDmaInterrupts, (int)dmaBucketCount, buffer);
                                        OnIncrementalUpdate(this, args);
                                    }

                                    // Reset interrupt
                                    waitBucketResult = m_ToronadoIOSession.BeginControl(NativeDefinitions.DeviceDriverControlCodes.Agilent_Pci_Ioctrl_Interrupt_Signal, new SafePinnedObject(BUCKET_INTERRUPT_BIT, 0, 0), new SafePinnedObject(null, 0, 0), null);
                                    if (waitBucketResult.IOPending == false && ((IAsyncResult)waitBucketResult).CompletedSynchronously == false)
                                    {
                                        Agilent.Physics.Logging.PhysicsTrace.Trace(TraceEventType.Critical, "ToronadoDmaDriver.GetData() - Device I/O control request failed with error: " + waitBucketResult.ErrorCode.ToString());

                                        return false;
                                    }
                                    // Same index-preserving swap as for the gate wait.
                                    int arrayIndex = m_BucketEvent - 1;
                                    waitHandleList.RemoveAt(arrayIndex);
                                    waitHandleList.Insert(arrayIndex, ((IAsyncResult)waitBucketResult).AsyncWaitHandle);

                                    retry = true;
                                }
                                else if ((m_TrackingDMA == true) && ((m_TGState == false) || (((m_TGState == true) || (m_RFPreselStepMode == true)) && (m_Config.UpdateInterval == 0.0))))
                                {
                                    // Reached only with TG on and UpdateInterval zero, where the
                                    // threshold equals all post-trigger points, so this interrupt
                                    // ends the capture and pending requests are cancelled.
                                    if ((m_TrackingDMA == true) || (m_SoftwareGateControl == true) || (m_TGState == true) || (m_RFPreselStepMode == true))
                                    {
                                        m_ToronadoIOSession.CancelIO();
                                    }

                                    // Capture buffer process has completed
                                    success = true;
                                }

                            }
                            else
                            {
                                // Wait for completion failed
                                Agilent.Physics.Logging.PhysicsTrace.Trace(TraceEventType.Critical, "ToronadoDmaDriver.GetData() - Unknown failure occurred while waiting for read request to complete");
                                // The loop ends with success false.
                                m_ToronadoIOSession.CancelIO();
                            }

                        } while (retry == true);
                    }
                    else if (((IAsyncResult)readResult).CompletedSynchronously == false)
                    {
                        // The read was neither pending nor completed, so it failed.
                        Agilent.Physics.Logging.PhysicsTrace.Trace(TraceEventType.Critical, "ToronadoDmaDriver.GetData() - Read request failed with error: " + readResult.ErrorCode.ToString());

                        return false;
                    }
                    else
                    {
                        // Get rid of pending wait on driver signal for completion since we're done capturing
                        if ((m_TrackingDMA == true) || (m_SoftwareGateControl == true) || (m_TGState == true) || (m_RFPreselStepMode == true))
                        {
                            // The read completed at once; interrupt waits still pending are
                            // cancelled as in the loop's completion case.
                            m_ToronadoIOSession.CancelIO();
                        }

                        // Capture buffer process has completed
                        success = true;
                    }
                }
                finally
                {
                    // Release Abort Event, if it exists
                    if (abortHandler != null)
                    {
                        // Runs on every return inside the try, including early failures.
                        abortHandler.releaseAbortEvent();
                    }
                }

                return success;
            }

            /// <summary>
            /// A null callback skips the call, but GetData still rearms the gate wait on each gate
            /// event.
            /// </summary>
            public void SetGateControlMethod(GateControlDelegate callback)
            {
                m_GateControlMethod = callback;
            }

            /// <summary>
            /// Unknown enum values fall back to 4 bytes like the 32-bit sources.
            /// </summary>
            protected static uint SizeOfPoint(AcqSource acqType)
            {
                switch (acqType)
                {
                    case AcqSource.BktAcq:
                    case AcqSource.IQAcq:
                    case AcqSource.ADCAcq:
                        return sizeof(int);

                    case AcqSource.FastADCAcq:
                        return sizeof(UInt16);

                    default:
                        return (sizeof(int));
                }
            }

            /// <summary>
            /// Rounds requiredSize up to 64 bytes and, if that exceeds maxSize, trims config counts
            /// in 64-byte steps and returns false. Continuous capture ends at maxSize; otherwise
            /// the end is base + rounded - 64, for example 128 rounded bytes from base 0 give 64.
            /// StaleDataCount is written back as buckets the rounding added beyond pre-trigger,
            /// post-trigger and discarded counts.
            /// </summary>
            protected virtual bool GetCaptureBufferEnd(out uint captureEnd, uint bufferBase, uint requiredSize, uint maxSize, CaptureConfig config)
            {
                bool success = true;

                // Round requiredSize to a multiple of 64 bytes
                uint roundedUpBytes;
                // requiredSize is rounded up to a multiple of 64 bytes. For example, 100 bytes
                // becomes 128.
                roundedUpBytes = MathFunctions.RoundToNearestMultiple(requiredSize, 0x40);

                // Each step removes 64 bytes and trims discarded, then pre-trigger, then
                // post-trigger counts; with 2 channels of 4-byte points one step takes 64 / 8 = 8
                // buckets.
                if (roundedUpBytes > maxSize)
                {
                    // Initial # of points too big. Make capture smaller, starting with discarded and pretrigger points.
                    do
                    {
                        roundedUpBytes -= GATE_DONE_INTERRUPT_BIT;

                        if (config.DiscardedSize >= GATE_DONE_INTERRUPT_BIT)
                        {
                            config.DiscardedCount -= GATE_DONE_INTERRUPT_BIT / (config.Channels * SizeOfPoint(config.AcqType));
                        }
                        else if (config.PreTriggerSize >= GATE_DONE_INTERRUPT_BIT)
                        {
                            config.PreTriggerCount -= GATE_DONE_INTERRUPT_BIT / (config.Channels * SizeOfPoint(config.AcqType));
                        }
                        else if (config.PostTriggerSize >= GATE_DONE_INTERRUPT_BIT)
                        {
                            config.PostTriggerCount -= GATE_DONE_INTERRUPT_BIT / (config.Channels * SizeOfPoint(config.AcqType));
                        }
                    } while (roundedUpBytes > maxSize);
                    // False tells SetupCapture the capture was trimmed to fit.
                    success = false;
                }

                // Calculate result

                if (config.ContinuousCapture)
                {
                    // A continuous capture will fill the entire sdram so set the capture end to the max.
                    captureEnd = maxSize;

                }
                else
                {
                    // For single capture we just need enough to hold the capture
                    captureEnd = bufferBase + roundedUpBytes - GATE_DONE_INTERRUPT_BIT;
                }

                // Register back stale data points
                config.StaleDataCount = (((roundedUpBytes) / (config.Channels * SizeOfPoint(config.AcqType))) - config.PreTriggerCount - config.PostTriggerCount - config.DiscardedCount);

                // Stale example: 1 channel, BktAcq, 25 post-trigger buckets give 100 bytes,
                // rounded to 128, which is 32 buckets, so 7 are stale.
                return success;
            }

            /// <summary>
            /// Returns buckets newly transferred since the last update. Remaining DMA bytes become
            /// remaining buckets, which are taken from pre + post - discarded; for example 2400
            /// bytes with 2 channels of 4 bytes is 300, so post 1000 gives 700 processed, and 500
            /// already sent leaves 200.
            /// </summary>
            private uint CalculateDmaBuckets(uint totalIncrementalBucketsSent)
            {
                uint remainingBytes = 0;
                uint processedIncrementalBuckets;
                uint dmaBucketCount; // Read HW to get # of DMA buckets between last read and now.
                uint deltaIncrementalBuckets;

                // Get current position in capture buffer
                ml_Dma0Remain.Get(ref remainingBytes);

                // Calculate incremental DMA buckets available to user
                // Configured data burst count in buckets
                dmaBucketCount = (uint)Math.Ceiling((double)(remainingBytes / (m_Config.Channels * SizeOfPoint(m_Config.AcqType))));

                // Total incremental buckets
                processedIncrementalBuckets = m_Config.PreTriggerCount + m_Config.PostTriggerCount - (m_Config.DiscardedCount + dmaBucketCount);

                // In continuous capture one bucket is held back so the last DMA burst can finish,
                // turning 700 into 699 in the example.
                if (m_Config.ContinuousCapture)
                {
                    // AM ping pong.  Need to back off one capture cycle in order to allow last DMA burst to complete.
                    if (processedIncrementalBuckets > 0)
                    {
                        processedIncrementalBuckets--;
                    }
                }

                // Difference in incremental buckets available to user
                deltaIncrementalBuckets = processedIncrementalBuckets - totalIncrementalBucketsSent;

                // The caller adds this to its running total before the next call.
                return deltaIncrementalBuckets;
            }

            /// <summary>
            /// Per-capture settings in buckets; points multiply by Channels and sizes multiply
            /// points by SizeOfPoint. SetupCapture and GetCaptureBufferEnd change the counts of the
            /// instance passed in.
            /// </summary>
            public class CaptureConfig
            {
                #region Private data

                private AcqSource m_AcqType;
                private bool m_SoftwareGateCtrl;
                private uint m_PreTriggerCount;
                private uint m_PostTriggerCount;
                private uint m_DiscardedCount;
                /// <summary>
                /// Written by GetCaptureBufferEnd, not by the caller's setup.
                /// </summary>
                private uint m_StaleDataCount;
                /// <summary>
                /// Drives the hardware bucket skip at the start of the buffer.
                /// </summary>
                private uint m_AutoDiscardedCount;
                /// <summary>
                /// Divides byte sizes in GetCaptureBufferEnd and CalculateDmaBuckets, so it must
                /// not be zero.
                /// </summary>
                private uint m_Channels;
                /// <summary>
                /// Zero means no incremental updates; positive values set the bucket interrupt
                /// threshold.
                /// </summary>
                private double m_UpdateInterval;
                /// <summary>
                /// Divides the update sample count only when positive.
                /// </summary>
                private uint m_BucketLength;
                /// <summary>
                /// Sample count used for the capture timeout.
                /// </summary>
                private ulong m_SweepLength;

                // Target generation properties
                private bool m_TGState;
                /// <summary>
                /// Compared only against Bus to set the bus TG state.
                /// </summary>
                private SourceTriggerSource m_TGTriggerType;

                private bool m_ContinuousCapture;
                /// <summary>
                /// SetupCapture skips the buffer reset only when this is false during continuous
                /// capture; nothing here clears it.
                /// </summary>
                private bool m_IsFirstAcquisition;

                private bool m_RFPreselStepMode;

                #endregion

                /// <summary>
                /// Defaults match Reset: one channel, bucket acquisition, every count zero, first
                /// acquisition.
                /// </summary>
                public CaptureConfig()
                {
                    m_AcqType = AcqSource.BktAcq;
                    m_SoftwareGateCtrl = false;
                    m_PreTriggerCount = 0;
                    m_PostTriggerCount = 0;
                    m_DiscardedCount = 0;
                    m_StaleDataCount = 0;
                    m_AutoDiscardedCount = 0;
                    m_Channels = 1;
                    m_UpdateInterval = 0;
                    m_BucketLength = 0;
                    m_SweepLength = 0;

                    // Target generation
                    m_TGState = false;
                    m_TGTriggerType = 0;

                    m_ContinuousCapture = false;
                    m_IsFirstAcquisition = true;

                    m_RFPreselStepMode = false;
                }

                #region Properties

                public AcqSource AcqType
                {
                    get { return m_AcqType; }
                    set { m_AcqType = value; }
                }

                public bool SoftwareGateCtrl
                {
                    get { return m_SoftwareGateCtrl; }
                    set { m_SoftwareGateCtrl = value; }
                }

                public uint PreTriggerCount
                {
                    get { return m_PreTriggerCount; }
                    set { m_PreTriggerCount = value; }
                }

                public uint PostTriggerCount
                {
                    get { return m_PostTriggerCount; }
                    set { m_PostTriggerCount = value; }
                }

                public uint DiscardedCount
                {
                    get { return m_DiscardedCount; }
                    set { m_DiscardedCount = value; }
                }

                public uint StaleDataCount
                {
                    get { return m_StaleDataCount; }
                    set { m_StaleDataCount = value; }
                }

                public uint AutoDiscardedCount
                {
                    get { return m_AutoDiscardedCount; }
                    set { m_AutoDiscardedCount = value; }
                }

                public uint Channels
                {
                    get { return m_Channels; }
                    set { m_Channels = value; }
                }

                public double UpdateInterval
                {
                    get { return m_UpdateInterval; }
                    set { m_UpdateInterval = value; }
                }

                public uint BucketLength
                {
                    get { return m_BucketLength; }
                    set { m_BucketLength = value; }
                }

                public ulong SweepLength
                {
                    get { return m_SweepLength; }
                    set { m_SweepLength = value; }
                }

                /// <summary>
                /// Example: PreTriggerCount 100 with 2 channels is 200 points.
                /// </summary>
                public uint PreTriggerPoints
                {
                    get { return m_PreTriggerCount * m_Channels; }
                }

                public uint PostTriggerPoints
                {
                    get { return m_PostTriggerCount * m_Channels; }
                }

                public uint DiscardedPoints
                {
                    get { return m_DiscardedCount * m_Channels; }
                }

                public uint StaleDataPoints
                {
                    get { return m_StaleDataCount * m_Channels; }
                }

                /// <summary>
                /// Example: 200 points of FastADCAcq are 400 bytes.
                /// </summary>
                public uint PreTriggerSize
                {
                    get { return PreTriggerPoints * SizeOfPoint(m_AcqType); }
                }

                public uint PostTriggerSize
                {
                    get { return PostTriggerPoints * SizeOfPoint(m_AcqType); }
                }

                public uint DiscardedSize
                {
                    get { return DiscardedPoints * SizeOfPoint(m_AcqType); }
                }

                /// <summary>
                /// Includes StaleDataCount, which GetCaptureBufferEnd writes back, so a reused
                /// config carries that value into the next TotalSize.
                /// </summary>
                public uint TotalCount
                {
                    get { return m_PostTriggerCount + m_PreTriggerCount + m_DiscardedCount + m_StaleDataCount; }
                }

                public uint TotalPoints
                {
                    get { return TotalCount * m_Channels; }
                }

                /// <summary>
                /// Used by SetupCapture as the base capture size before padding.
                /// </summary>
                public uint TotalSize
                {
                    get { return TotalPoints * SizeOfPoint(m_AcqType); }
                }

                public bool TGState
                {
                    get { return m_TGState; }
                    set { m_TGState = value; }
                }

                public SourceTriggerSource TGTriggerType
                {
                    get { return m_TGTriggerType; }
                    set { m_TGTriggerType = value; }
                }

                public bool RFPreselStepMode
                {
                    get { return m_RFPreselStepMode; }
                    set { m_RFPreselStepMode = value; }
                }

                public bool ContinuousCapture
                {
                    get { return m_ContinuousCapture; }
                    set { m_ContinuousCapture = value; }
                }

                public bool IsFirstAcquisition
                {
                    get { return m_IsFirstAcquisition; }
                    set { m_IsFirstAcquisition = value; }
                }

                #endregion

                #region Public methods

                /// <summary>
                /// Restores the constructor defaults, including IsFirstAcquisition true.
                /// </summary>
                public void Reset()
                {
                    m_AcqType = AcqSource.BktAcq;
                    m_SoftwareGateCtrl = false;
                    m_PreTriggerCount = 0;
                    m_PostTriggerCount = 0;
                    m_DiscardedCount = 0;
                    m_StaleDataCount = 0;
                    m_AutoDiscardedCount = 0;
                    m_Channels = 1;
                    m_UpdateInterval = 0;
                    m_BucketLength = 0;
                    m_SweepLength = 0;

                    // Target generation
                    m_TGState = false;
                    m_TGTriggerType = 0;

                    m_ContinuousCapture = false;
                    m_IsFirstAcquisition = true;

                    m_RFPreselStepMode = false;

                }

                #endregion
            }
        }
    }
}
