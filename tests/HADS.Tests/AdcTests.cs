/*
 * Drives the ADC dither, the noise-source interrupt and the overload detector of a rig started
 * from the "t2adc" set. Results are checked through latches the hardware manager exposes by name,
 * and through the StatusReporter singleton. Each test starts its own manager with Rig.Start and
 * shuts it down in finally, so a failed assert still releases the hardware.
 * StatusReporter.Instance is cleared or set by hand before each check that reads it, because its
 * flags are read through a singleton rather than through the manager.
 */
using System;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HADS.Tests
{
    /// <summary>ADC dither, the ADC board's noise-source interrupts and overload reporting.</summary>
    public class AdcTests
    {
        [Fact]
        public void DitherModeSetsTheDacLevelFromTheDitherLevelRowsAndTheModeLatch()
        {
            HardwareManager hwMgr = Rig.Start("t2adc");
            try
            {
                T2AdcDither dither = (T2AdcDither)hwMgr.GetHardware("AdcDither");
                BasicCalFile levels = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("DitherLevel");
                levels.CopyFrom(levels.GetTable());          // the rows arrive as an alignment writes them

                dither.Dither = ADCDitherMode.High;
                // High writes DAC level 90 and mode 1. Its level fraction of 0.8 gives
                // 20·log10(0.8) ≈ −1.94 dB.
                Assert.Equal(90ul, hwMgr.GetLatch("AdcDitherGainDac_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("AdcDitherMode_0").Value);
                Assert.Equal(20 * Math.Log10(0.8), dither.CurrentDitherLevelFractionInDB, 12);

                dither.Dither = ADCDitherMode.Low;            // takes the medium row's DAC level
                Assert.Equal(40ul, hwMgr.GetLatch("AdcDitherGainDac_0").Value);
                // The medium row's fraction of 0.95 gives 20·log10(0.95) ≈ −0.45 dB.
                Assert.Equal(20 * Math.Log10(0.95), dither.CurrentDitherLevelFractionInDB, 12);

                dither.Dither = ADCDitherMode.SigmaDelta;     // not supported: turned off
                // The unsupported mode reads back as Off. Both latches go to 0 and the level in dB
                // is exactly 0.
                Assert.Equal(ADCDitherMode.Off, dither.Dither);
                Assert.Equal(0ul, hwMgr.GetLatch("AdcDitherGainDac_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("AdcDitherMode_0").Value);
                Assert.Equal(0.0, dither.CurrentDitherLevelFractionInDB);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void NoiseSourceInterruptIsArmedForTheNextChangeFromFirmware0x47()
        {
            HardwareManager hwMgr = Rig.Start("t2adc");
            try
            {
                T2AdcSystem adc = (T2AdcSystem)hwMgr.GetHardware("T2AdcSystem");

                // Init found the noise source plugged and listens for its removal (bit 2).
                Assert.True(adc.SNSisConnected());
                Assert.True(StatusReporter.Instance.GetSNSConnected());
                // 5 is bits 0 and 2 of the enable latch, bit 2 being the removal interrupt.
                Assert.Equal(5ul, hwMgr.GetLatch("AdcIntEnable_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("AdcSyncClockSource_0").Value);

                // Real-time status 0 makes the source read as unplugged. Interrupt status 5 says
                // bits 0 and 2 fired, so the handler reports the removal.
                hwMgr.GetLatch("AdcRealTimeStatus_0").Set((UInt16)0);
                hwMgr.GetLatch("AdcIntStatus_0").Set((UInt16)5);
                adc.StatusInterrupt(null, EventArgs.Empty);
                Assert.False(StatusReporter.Instance.GetSNSConnected());
                // The fired bits are written back to the clear latch. Then bit 2 is swapped for
                // bit 1 in the enable latch (5 → 3), so the next interrupt is the opposite change.
                Assert.Equal(5ul, hwMgr.GetLatch("AdcIntClear_0").Value);
                Assert.Equal(3ul, hwMgr.GetLatch("AdcIntEnable_0").Value);

                // Older firmware: Init leaves every interrupt disabled.
                hwMgr.GetLatch("AdcIlbVersion_0").Set((UInt16)0x46);
                // Init is run again against firmware 0x46, one below 0x47.
                adc.Init();
                Assert.Equal(0ul, hwMgr.GetLatch("AdcIntEnable_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void OverloadIsReportedWhenItStartsAndClearedWhenItEnds()
        {
            HardwareManager hwMgr = Rig.Start("t2adc");
            try
            {
                OverloadDetector detector = (OverloadDetector)hwMgr.GetHardware("OverloadDetector");
                // Cleared first, so the asserts below see only what ReportStatus sets.
                StatusReporter.Instance.ClearAdcOverload();

                detector.Arm();
                // Arming writes 1 to the overload clear latch.
                Assert.Equal(1ul, hwMgr.GetLatch("AdcOverloadClear_0").Value);
                hwMgr.GetLatch("AdcOverloadRequest_0").Set((byte)1);
                detector.ReportStatus();
                Assert.True(detector.Overloaded);
                Assert.True(StatusReporter.Instance.GetAdcOverload());

                // Only changes are reported: a lasting overload is not set again.
                StatusReporter.Instance.ClearAdcOverload();
                // The request is still 1, so there is no change since the last call and the
                // cleared flag stays false.
                detector.ReportStatus();
                Assert.False(StatusReporter.Instance.GetAdcOverload());

                StatusReporter.Instance.SetAdcOverload();
                hwMgr.GetLatch("AdcOverloadRequest_0").Set((byte)2);   // only exactly 1 is an overload
                detector.ReportStatus();
                // Value 2 counts as no overload, and this change from overloaded clears the flag
                // set by hand just above.
                Assert.False(detector.Overloaded);
                Assert.False(StatusReporter.Instance.GetAdcOverload());

                // Without hardware the status set from outside counts, and the latch does not.
                detector.UseHardware = false;
                // The latch holds 1 again, but with UseHardware false it is ignored and Overloaded
                // stays false.
                hwMgr.GetLatch("AdcOverloadRequest_0").Set((byte)1);
                detector.ReportStatus();
                Assert.False(detector.Overloaded);
                // UpdatedStatus takes the latch's place: true here makes the next report set the
                // overload flag.
                detector.UpdatedStatus = true;
                detector.ReportStatus();
                Assert.True(StatusReporter.Instance.GetAdcOverload());
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
