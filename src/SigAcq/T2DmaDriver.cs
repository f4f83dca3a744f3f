/*
 * Sets up the Toronado DMA engine for this board and sizes each capture buffer. Bind must run
 * before InitHardware, because InitHardware writes through the latches that Bind attaches.
 * GetCaptureBufferEnd turns a requested byte count into a whole number of 32-byte DMA blocks. When
 * the blocks do not fit, it trims sample counts from the capture config. It then reports the
 * buffer end address and how many extra samples the rounding adds.
 */
namespace HADS.SigAcq
{
    using T2 = HADS;
    using Agilent.Physics;
    using Agilent.Physics.BasicMath;
    using Agilent.Physics.Tools;
    using Agilent.Physics.SignalAcquisitionHardware;

    public class T2DmaDriver : ToronadoDmaDriver
    {
        public ManagedLatch ml_Dma0Command;
        public ManagedLatch ml_Dma0ScatterGather;

        /// <summary>
        /// The base class binds its own latches first, then the two latches this class adds are
        /// attached to the same hardware manager.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            ml_Dma0Command.Bind(hwMgr);
            ml_Dma0ScatterGather.Bind(hwMgr);
        }

        /// <summary>
        /// The command latch is written before the control, type and scatter-gather latches, so the
        /// other settings go in after the command write.
        /// </summary>
        public void InitHardware()
        {
			ml_Dma0Command.Set(0x7);  // reset state machine

            ml_Dma0Control.Set(8442);
            ml_Dma0Type.Set(0x6);
            ml_Dma0ScatterGather.Set(0x1);
        }

        /// <summary>
        /// Returns false when the capture had to be trimmed to fit maxSize, and true otherwise;
        /// config is updated in place either way.
        /// </summary>
        protected override bool GetCaptureBufferEnd(out uint captureEnd, uint bufferBase, uint requiredSize, uint maxSize, CaptureConfig config)
        {
            const int BlockSize = 32;        // DMA writes in 32-byte blocks

            bool status = true;

            // round up to the nearest block
            uint captureSize = MathFunctions.RoundToNearestMultiple(requiredSize, BlockSize);

            // Worked example: with captureSize 160 and maxSize 100, the loop runs twice (128, then
            // 96). With 2 channels of 2-byte points, each pass removes 32 / 4 = 8 points.
            if (captureSize > maxSize)
            {
                // Capture size exceeds buffer size.
                // Truncate data. Cut from the end.

                do
                {
                    captureSize -= BlockSize;
                    // Each pass trims from only one category, checked in order: discarded data,
                    // then pre-trigger, then post-trigger. If none holds a full block, the size
                    // still shrinks but no count changes.
                    if (config.DiscardedSize >= BlockSize)
                    {
                        // throw some discardd away
                        config.DiscardedCount -= (uint)(BlockSize / (config.Channels * SizeOfPoint(config.AcqType)));
                    }
                    else if (config.PreTriggerSize >= BlockSize)
                    {
                        // throw some pretrigger away
                        config.PreTriggerCount -= (uint)(BlockSize / (config.Channels * SizeOfPoint(config.AcqType)));
                    }
                    else if (config.PostTriggerSize >= BlockSize)
                    {
                        // throw some posttrigger away
                        config.PostTriggerCount -= (uint)(BlockSize / (config.Channels * SizeOfPoint(config.AcqType)));
                    }
                } while (captureSize > maxSize);

                status = false;
            }

            if (config.ContinuousCapture)
            {
                // real ending address is irrelevant for continuous capture
                captureEnd = maxSize;
            }
            else
            {
                // Points at the start of the last 32-byte block, so base 0x1000 with 96 bytes
                // gives 0x1040.
                captureEnd = bufferBase + captureSize - BlockSize;
            }

            // how many samples do we get for free
            config.StaleDataCount = (captureSize / (config.Channels * SizeOfPoint(config.AcqType)))
                    - config.PreTriggerCount
                    - config.PostTriggerCount
                    - config.DiscardedCount;

            return status;
        }
    }
}
