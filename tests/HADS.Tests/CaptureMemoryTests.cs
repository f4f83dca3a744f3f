/*
 * Tests the capture path of the acquisition hardware: a memory controller that sizes the SDRAM
 * from a DIMM's SPD table and programs its timing latches, and a DMA driver that turns a capture
 * configuration into latch settings and reads captured words back. Each test gets a
 * HardwareManager from Rig, reaches devices by name through GetHardware and checks results through
 * the Latch helper. Spd builds SPD tables with a valid checksum, and Config builds IQ capture
 * settings. In the trimming test the memory controller is set up before the DMA is configured,
 * because the trim follows the SDRAM size set up just before.
 */
using System;
using System.Threading;
using Agilent.Common.MemoryManager;
using Agilent.Physics;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HADS.Tests
{
    /// <summary>Capture memory controller and DMA of the acquisition data.</summary>
    public class CaptureMemoryTests
    {
        [Fact]
        public void MemoryControllerSetsUpFromSpd()
        {
            HardwareManager hwMgr = Rig.Start("capturememory");
            ToronadoMemoryController memory = (ToronadoMemoryController)hwMgr.GetHardware("ToronadoMemoryController");
            // Both sizes checked here give one sample per 16 bytes of SDRAM: 256 MB is 268435456
            // bytes, and dividing by 16 gives 16 * 1048576 samples.
            memory.mel_SpdTable.Set(64, new byte[64]);          // a blank SPD table is taken as 256 MB
            memory.SetupMemoryController();
            Assert.Equal(256u, memory.SDRAMSize);
            Assert.Equal(16.0 * 1048576, memory.MaxSamplesAllowedByMemory);
            // Rank code 1 is two ranks, so with the 0x80 density byte the 1024 MB checked below is
            // 2 x 512 MB, and 1024 MB / 16 bytes gives 64 * 1048576 samples.
            memory.mel_SpdTable.Set(64, Spd(1, 0x80));
            memory.SetupMemoryController();
            // InitMemCtrl runs after SetupMemoryController, so the timing and geometry latches
            // below reflect the two-rank table just loaded.
            memory.InitMemCtrl();
            Assert.Equal(1024u, memory.SDRAMSize);               // two ranks of 512 MB
            Assert.Equal(64.0 * 1048576, memory.MaxSamplesAllowedByMemory);
            Assert.Equal(new ulong[] { 5, 2, 7, 16, 977, 5, 2, 1, 2, 2 }, new[] {
                Latch(hwMgr, "ToronadoMemCtrltRAS_0"), Latch(hwMgr, "ToronadoMemCtrltRCD_0"), Latch(hwMgr, "ToronadoMemCtrltRC_0"),
                Latch(hwMgr, "ToronadoMemCtrltRFC_0"), Latch(hwMgr, "ToronadoMemCtrlRefPeriod_0"), Latch(hwMgr, "ToronadoMemCtrlColBits_0"),
                Latch(hwMgr, "ToronadoMemCtrlRowBits_0"), Latch(hwMgr, "ToronadoMemCtrlBankBits_0"), Latch(hwMgr, "ToronadoMemCtrltWTR_0"),
                Latch(hwMgr, "ToronadoMemCtrlRTT_0") });
            // After the init sequence the setup enable is left at 1 while the init latch has
            // returned to 0.
            Assert.Equal(1ul, Latch(hwMgr, "ToronadoMemCtrlSetupEnable_0"));
            Assert.Equal(0ul, Latch(hwMgr, "ToronadoMemCtrlInit_0"));
        }

        [Fact]
        public void StartModelWidebandReceiverSetsUpItsMemoryControllerFromTheBoardsDimmTool()
        {
            HardwareManager hwMgr = Rig.StartModel();
            try
            {
                // The board's own tuning: CAS latency 5, the on-die terminations and the start-up
                // count; the timings come from the DIMM's SPD, read through the board's readDimm
                // tool, at 5 ns clocks (tRAS 45 ns, tRC 60 ns, tRFC 127 ns).
                Assert.Equal(new ulong[] { 5, 1, 2, 1, 2, 60000, 1, 1 }, new[] {
                    Latch(hwMgr, "WBDIFMemCtrlCASlat_0"), Latch(hwMgr, "WBDIFMemCtrlOdtRdCs0_0"), Latch(hwMgr, "WBDIFMemCtrlOdtRdCs1_0"),
                    Latch(hwMgr, "WBDIFMemCtrlOdtWrCs0_0"), Latch(hwMgr, "WBDIFMemCtrlOdtWrCs1_0"), Latch(hwMgr, "WBDIFMemCtrlStartup_0"),
                    Latch(hwMgr, "WBDIFMemCtrlTwoT_0"), Latch(hwMgr, "WBDIFMemCtrlTwoTSelCycle_0") });
                // The timings are whole 5 ns clocks rounded up: 45 / 5 = 9 and 60 / 5 = 12, and
                // 127 / 5 = 25.4 becomes 26.
                Assert.Equal(new ulong[] { 9, 12, 26, 28, 1 }, new[] { Latch(hwMgr, "WBDIFMemCtrltRAS_0"), Latch(hwMgr, "WBDIFMemCtrltRC_0"),
                    Latch(hwMgr, "WBDIFMemCtrltRFC_0"), Latch(hwMgr, "WBDIFMemCtrltXSNR_0"), Latch(hwMgr, "WBDIFMemCtrlSetupEnable_0") });
                // The controller from the model reports 2048 MB available.
                Assert.Equal(2048ul, ((FeldsparWBDIFMemoryController)hwMgr.GetHardware("FeldsparWBDIFMemoryController")).AvailableMemoryInMegaBytes);
            }
            finally
            {
                // Model-started rigs are shut down even when an assertion fails, so the next test
                // starts from fresh hardware.
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void StartModelDmaReadsTheCaptureWordsTheDeviceHolds()
        {
            HardwareManager hwMgr = Rig.StartModel();
            try
            {
                T2DmaDriver dma = (T2DmaDriver)hwMgr.GetHardware("ToronadoDmaDriver");
                Assert.True(dma.ValidHardware);

                // Eight words, 100 to 107, are placed at byte addresses 0, 4, ... 28 of the device
                // model so the DMA has known data to read.
                CrfsSerialDeviceInfo captureMemory = new CrfsSerialDeviceInfo("ToronadoDma", "0");
                for (uint i = 0; i < 8; i++)
                    captureMemory.WriteRegister(4 * i, (uint)(100 + i));
                ToronadoDmaDriver.CaptureConfig config = new ToronadoDmaDriver.CaptureConfig();
                config.AcqType = ToronadoDmaDriver.AcqSource.IQAcq;
                config.Channels = 2;
                config.PostTriggerCount = 4;
                // With two channels and four post-trigger points, the capture fits and setup
                // returns true.
                Assert.True(dma.SetupCapture(config, true));
                Assert.Equal(5ul, Latch(hwMgr, "ToronadoDmaDma0Type_0"));         // post-trigger packet capture
                Assert.True(dma.CaptureEnable);

                int[] data = new int[10];
                // The segment starts at index 1 and covers 8 elements, so data[0] and data[9] are
                // outside it.
                ArraySegmentEx<int> buffer = new ArraySegmentEx<int>(data, 1, 8);
                AbortHandler abort = new AbortHandler();
                Assert.True(dma.GetData(buffer, 8, true, abort));
                // The zeros at both ends show that GetData writes only inside the segment, in
                // device order.
                Assert.Equal(new[] { 0, 100, 101, 102, 103, 104, 105, 106, 107, 0 }, data);

                bool aborted = false;
                ((EventWaitHandle)abort.getAbortEvent(ref aborted)).Set();
                Assert.False(dma.GetData(buffer, 8, true, abort));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void CaptureIsTrimmedToTheSdramAndTheDmaModeFollowsTheTriggerSetup()
        {
            HardwareManager hwMgr = Rig.Start("capturememory");
            ToronadoMemoryController memory = (ToronadoMemoryController)hwMgr.GetHardware("ToronadoMemoryController");
            // Rank code 0 and density 0x20 give a single 128 MB rank, the memory the capture below
            // is trimmed to.
            memory.mel_SpdTable.Set(64, Spd(0, 0x20));
            memory.SetupMemoryController();
            Assert.Equal(128u, memory.SDRAMSize);
            T2DmaDriver dma = (T2DmaDriver)hwMgr.GetHardware("ToronadoDmaDriver");

            // 168 MB asked of 128 MB: the discarded points go first, then post-trigger points,
            // one 32-byte block a pass; the end is the last block.
            ToronadoDmaDriver.CaptureConfig config = Config(2, 0, 20000000, 1000000);
            // Two channels of 20000000 post-trigger and 1000000 discarded points at 4 bytes each
            // need 168000000 bytes, so the discarded points are dropped first and setup returns
            // false.
            Assert.False(dma.SetupCapture(config, false));
            // 128 MB is 134217728 bytes, which is 33554432 IQ points; split over two channels that
            // leaves 16777216 post-trigger points each.
            Assert.Equal(new uint[] { 0, 16777216, 0 }, new[] { config.DiscardedCount, config.PostTriggerCount, config.StaleDataCount });
            // The end address is the start of the last 32-byte block: 134217728 - 32 = 134217696.
            Assert.Equal(134217696ul, Latch(hwMgr, "ToronadoDmaCb0End_0"));
            Assert.Equal(33554432ul, Latch(hwMgr, "ToronadoDmaCb0Count_0"));

            // Fewer points than a burst: padded to Channels * 2 points, the rest of the block is stale.
            config = Config(2, 0, 1, 0);
            Assert.True(dma.SetupCapture(config, false));
            // One point on two channels is padded to 4 points, so the count is 4 and the end is
            // the first block at 0.
            Assert.Equal(new ulong[] { 0, 4 }, new[] { Latch(hwMgr, "ToronadoDmaCb0End_0"), Latch(hwMgr, "ToronadoDmaCb0Count_0") });
            Assert.Equal(3u, config.StaleDataCount);

            config = Config(2, 4, 4, 0);
            // The automatic discard count shows up as the bucket skip count, with skipping
            // enabled.
            config.AutoDiscardedCount = 5;
            dma.SetupCapture(config, false);
            Assert.True(dma.PreTriggerEnabled);
            Assert.Equal(new ulong[] { 2, 1, 1, 5 }, new[] { Latch(hwMgr, "ToronadoDmaDma0Type_0"), Latch(hwMgr, "ToronadoDmaPreTrigger_0"),
                Latch(hwMgr, "ToronadoDmaBucketSkipEnable_0"), Latch(hwMgr, "ToronadoDmaBucketSkipCount_0") });
            hwMgr.GetLatch("ToronadoDmaCb0Trigger_0").Set(40u);
            // The trigger latch holds a byte offset: 40 bytes / 4 bytes per IQ point = 10 points.
            Assert.Equal(10u, dma.TriggerOffset);                 // IQ points of 4 bytes

            // Ping pong: track DMA from the live buffer address, interrupt when the buffer is full.
            config = Config(2, 0, 4, 0);
            config.ContinuousCapture = true;
            dma.SetupCapture(config, false);
            // The interrupt comes after 2 channels x 4 points = 8 buckets, and the end is the
            // whole 134217728-byte SDRAM.
            Assert.Equal(new ulong[] { 0, 1, 1, 8, 134217728 }, new[] { Latch(hwMgr, "ToronadoDmaDma0Type_0"), Latch(hwMgr, "ToronadoDmaContinuousCapture_0"),
                Latch(hwMgr, "ToronadoDmaDma0TrkUseBufAdr_0"), Latch(hwMgr, "ToronadoDmaIntBuckets_0"), Latch(hwMgr, "ToronadoDmaCb0End_0") });
            // A continuous capture without pre-trigger points turns the pre-trigger flag off
            // again.
            Assert.False(dma.PreTriggerEnabled);

            // Bus-triggered tracking generator: interrupt once every channel's post-trigger points are in.
            config = Config(2, 0, 6, 0);
            config.TGState = true;
            config.TGTriggerType = SourceTriggerSource.Bus;
            dma.SetupCapture(config, false);
            // The interrupt bucket count is 2 channels x 6 post-trigger points = 12, and
            // continuous capture is off.
            Assert.Equal(new ulong[] { 0, 0, 12 }, new[] { Latch(hwMgr, "ToronadoDmaDma0Type_0"), Latch(hwMgr, "ToronadoDmaContinuousCapture_0"),
                Latch(hwMgr, "ToronadoDmaIntBuckets_0") });
        }

        /// <summary>
        /// Builds an IQ acquisition config with the given channel and point counts and leaves every
        /// other field at its default.
        /// </summary>
        private static ToronadoDmaDriver.CaptureConfig Config(uint channels, uint preTrigger, uint postTrigger, uint discarded)
        {
            ToronadoDmaDriver.CaptureConfig config = new ToronadoDmaDriver.CaptureConfig();
            config.AcqType = ToronadoDmaDriver.AcqSource.IQAcq;
            config.Channels = channels;
            config.PreTriggerCount = preTrigger;
            config.PostTriggerCount = postTrigger;
            config.DiscardedCount = discarded;
            return config;
        }

        /// <summary>An SPD table of a DDR2 DIMM with the given rank code and rank density.</summary>
        private static byte[] Spd(byte ranks, byte density)
        {
            // Bytes not set below stay zero, and only the first 64 bytes of an SPD table are
            // built.
            byte[] spd = new byte[64];
            spd[3] = 13;        // row bits
            spd[4] = 10;        // column bits
            spd[5] = ranks;
            spd[12] = 0x82;     // 7.8 us refresh (bit 7 ignored)
            spd[17] = 8;        // banks
            spd[22] = 3;
            spd[27] = 0x3C;     // tRP 15 ns
            spd[28] = 0x28;     // tRRD 10 ns
            spd[29] = 0x3D;     // tRCD 15.25 ns
            spd[30] = 40;       // tRAS 40 ns
            spd[31] = density;
            spd[36] = 0x3C;     // tWR 15 ns
            spd[37] = 0x1E;     // tWTR 7.5 ns
            spd[38] = 0x1E;     // tRTP 7.5 ns
            spd[40] = 0x30;     // tRC + 0.5 ns
            spd[41] = 55;       // tRC 55 ns
            spd[42] = 127;      // tRFC 127 ns
            byte sum = 0;
            for (int i = 0; i < 63; i++)
                sum += spd[i];
            // Byte 63 holds the 8-bit sum of bytes 0 to 62; the byte additions wrap modulo 256, so
            // the sum is the SPD checksum.
            spd[63] = sum;
            return spd;
        }

        /// <summary>
        /// Reads a latch's current value by name, so each assertion can compare a register with a
        /// number.
        /// </summary>
        private static ulong Latch(HardwareManager hwMgr, string name)
        {
            return hwMgr.GetLatch(name).Value;
        }
    }
}
