/*
 * Tests for ReceiverApiWrapper: the limits on its sample rate, how channel filter ensembles reach
 * the receiver channel, flatness correction turned into an input FIR, input filter ownership per
 * channel, and DriverPort access to registers, FIFOs and events. Most tests take the wrapper named
 * "FeldsparWBDIFReceiverApiWrapper" from the "receiverapi" rig. One test instead uses the model
 * rig's "BBIQReceiverApiWrapper_0" wrapper. Every test shuts the hardware down in finally.
 */
using System;
using Agilent.CommonBaseband.DspLib;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>The wideband receiver API wrapper: sample rate, channel and input filters, flatness.</summary>
    public class ReceiverTests
    {
        /// <summary>The wrapper whose receiver API the wideband receiver made at Init.</summary>
        private static ReceiverApiWrapper Wrapper(HardwareManager hwMgr)
        {
            // Each call looks the wrapper up again by name, so every test gets the instance from
            // its own rig.
            return (ReceiverApiWrapper)hwMgr.GetHardware("FeldsparWBDIFReceiverApiWrapper");
        }

        [Fact]
        public void ReceiverTakesLimitedRateChannelFilterAndFlatnessFilter()
        {
            HardwareManager hwMgr = Rig.Start("receiverapi");
            try
            {
                ReceiverApiWrapper wrapper = Wrapper(hwMgr);
                ReceiverChannel channel = wrapper.ReceiverApi.Channels[0];

                // The rate is held between the slower of the sandbox and Feldspar clocks and the
                // input rate / 2^24.
                wrapper.SetSampleRate(0, 1e9);
                Assert.Equal(250e6, wrapper.GetSampleRate(0));
                Assert.Equal(400e6 / 16777216, wrapper.MinSampleRate);
                wrapper.SetSampleRate(0, 1);
                Assert.Equal(400e6 / 16777216, wrapper.GetSampleRate(0));

                // A 31-tap Gaussian channel filter goes to the receiver as custom taps centred on tap 15.
                wrapper.ChannelFilters(0).SetChannelSettings(0.2, 0.1, ChannelFilterShapeEnum.gaussian, 31, Filter.FilterModes.REAL, 0, null);
                wrapper.ApplyChannelFilter(0);
                Assert.Equal(Filter.FilterShapes.CUSTOM, channel.ChannelFilter.Shape);
                Assert.Equal(31, channel.ChannelFilter.TapCount);
                Assert.Equal(15.0, channel.ChannelFilter.Delay);
                // The wrapper keeps the ensemble's own Filter object as the last channel filter,
                // not a copy of it.
                Assert.Same(wrapper.ChannelFilters(0).Filter, wrapper.LastChannelFilter(0));

                // A flat 6 dB correction becomes a 512-tap flatness FIR, written by SetupInputFilter,
                // with unity gain at the centre and the 6 dB kept as the video shift.
                double[] flat6dB = new double[wrapper.CorrectionFilterSize * 2];
                for (int i = 0; i < flat6dB.Length; i++)
                    flat6dB[i] = 6.0;
                Assert.False(wrapper.AddFlatnessCorrection(0, new double[100]));
                Assert.True(wrapper.AddFlatnessCorrection(0, flat6dB));
                // Applying the flatness clears CorrectionFilterStale, while the receiver's input
                // filter is written only by SetupInputFilter afterwards.
                Assert.True(wrapper.ApplyFlatness(0, false));
                Assert.False(wrapper.CorrectionFilterStale);
                wrapper.SetupInputFilter(0);

                Assert.Equal(Filter.FilterShapes.CUSTOM, channel.InputFilter.Shape);
                Assert.Equal(Filter.FilterModes.WBW, channel.InputFilter.Mode);
                Assert.Equal(512, channel.InputFilter.TapCount);
                // The delay is 512 / 2 = 256; the constant 6 dB is moved into FlatnessVideoShift,
                // so the FIR's centre tap is 1.0.
                Assert.Equal(256.0, channel.InputFilter.Delay);
                Assert.Equal(6.0, wrapper.FlatnessVideoShift);
                Assert.Equal(1.0, wrapper.ResultantFinalFlatness[256], 9);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void ChannelFilterNeedsResetIsLimitedTo256TapsAndFallsBackWhenOwnedElsewhere()
        {
            HardwareManager hwMgr = Rig.Start("receiverapi");
            try
            {
                ReceiverApiWrapper wrapper = Wrapper(hwMgr);
                Filter receiverFilter = wrapper.ReceiverApi.Channels[0].ChannelFilter;
                FeldsparFilterEnsemble ensemble = wrapper.ChannelFilters(0);

                // 400 custom taps centred on 200 keep the 256 around the centre: taps 72..327, delay 128.
                double[] ramp = new double[400];
                for (int i = 0; i < ramp.Length; i++)
                    ramp[i] = i;
                ensemble.SetChannelSettings(0, 0, ChannelFilterShapeEnum.custom, 400, Filter.FilterModes.REAL, 200, ramp);
                wrapper.ApplyChannelFilter(0);
                Assert.Equal(256, receiverFilter.TapCount);
                Assert.Equal(128.0, receiverFilter.Delay);
                Assert.Equal(72.0, wrapper.LastChannelFilter(0).Coef[0]);
                Assert.Equal(327.0, wrapper.LastChannelFilter(0).Coef[255]);

                // Applying again without new settings (no Reset) is refused.
                Assert.Throws<FeldsparFilterEnsembleException>(() => wrapper.ApplyChannelFilter(0));

                // An ensemble another receiver implemented is not written: the channel falls back to Gaussian.
                ensemble.SetChannelSettings(0, 0, ChannelFilterShapeEnum.custom, 3, Filter.FilterModes.REAL, 1, new double[] { 0, 1, 0 });
                // Marking the ensemble as implemented by another owner makes the wrapper skip it,
                // set a Gaussian filter and clear its last channel filter.
                ensemble.SetImplemented(true, new object());
                wrapper.ApplyChannelFilter(0);
                Assert.Equal(Filter.FilterShapes.GAUSSIAN, receiverFilter.Shape);
                Assert.Null(wrapper.LastChannelFilter(0));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void OneInputFilterPerChannelIsWrittenOnlyWhenStaleAndNoneBypasses()
        {
            HardwareManager hwMgr = Rig.Start("receiverapi");
            try
            {
                ReceiverApiWrapper wrapper = Wrapper(hwMgr);
                Filter receiverFilter = wrapper.ReceiverApi.Channels[1].InputFilter;

                // With no input filter made for channel 1, SetupInputFilter writes a bypass
                // filter.
                wrapper.SetupInputFilter(1);
                Assert.Equal(Filter.FilterShapes.BYPASS, receiverFilter.Shape);

                ReceiverInputFilter mine = wrapper.InputFilterFactory();
                mine.SetShape(1, Filter.FilterShapes.KAISER);
                mine.SetTapCount(1, 64);
                wrapper.SetupInputFilter(1);
                Assert.Equal(Filter.FilterShapes.KAISER, receiverFilter.Shape);
                Assert.Equal(64, receiverFilter.TapCount);

                // Unchanged settings are not written again.
                receiverFilter.TapCount = 1;
                wrapper.SetupInputFilter(1);
                Assert.Equal(1, receiverFilter.TapCount);

                // A second factory filter active on the same channel makes SetupInputFilter throw
                // with this exact message.
                ReceiverInputFilter other = wrapper.InputFilterFactory();
                other.SetShape(1, Filter.FilterShapes.GAUSSIAN);
                Exception e = Assert.Throws<Exception>(() => wrapper.SetupInputFilter(1));
                Assert.Equal("Too many active input filters", e.Message);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void DriverPortReachesTheRegisterLatchThatHoldsTheAddress()
        {
            HardwareManager hwMgr = Rig.Start("receiverapi");
            try
            {
                ReceiverApiWrapper wrapper = (ReceiverApiWrapper)hwMgr.GetHardware("FeldsparWBDIFReceiverApiWrapper");
                // The latch list combines three register banks, and Finish is called before the
                // port is given the list.
                ReceiverLatchList list = new ReceiverLatchList();
                list.Add(wrapper.ReceiverRegisters);
                list.Add(wrapper.FeldsparControlRegisters);
                list.Add(wrapper.FeldsparFilt1Registers);
                list.Finish();
                DriverPort port = wrapper.DevicePort;
                port.SetLatchList(list);

                // 0x208 is word 2 of the control registers at 0x200; the device bits are stripped.
                port.WriteRegister(Port.BuildTarget(1, 0, 0x208), 7);
                uint[] control = new uint[3];
                wrapper.FeldsparControlRegisters.Get(3, control, 0);
                Assert.Equal(new uint[] { 0, 0, 7 }, control);
                Assert.Equal(7, port.ReadRegister(Port.BuildTarget(1, 0, 0x208)));

                // Block writes land word by word from the addressed word on.
                port.Write(Port.BuildTarget(1, 0, 0x404), 2, new int[] { 11, -1 });
                int[] filt = new int[3];
                port.Read(Port.BuildTarget(1, 0, 0x400), 3, filt);
                Assert.Equal(new[] { 0, 11, -1 }, filt);

                // Only devices 1 and 3 are written; an address no latch holds is an error.
                port.WriteRegister(Port.BuildTarget(2, 0, 0x208), 9);
                Assert.Equal(7, port.ReadRegister(Port.BuildTarget(1, 0, 0x208)));
                Assert.Throws<Exception>(() => port.ReadRegister(Port.BuildTarget(1, 0, 0x900)));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void DirectDriverPortWritesFromTheOffsetAndHandsBackAnEventThatIsWaiting()
        {
            HardwareManager hwMgr = Rig.StartModel();
            try
            {
                ReceiverApiWrapper wrapper = (ReceiverApiWrapper)hwMgr.GetHardware("BBIQReceiverApiWrapper_0");
                DriverPort port = wrapper.DevicePort;

                // Device 2 of the target writes through DMA channel 2, which a read of channel A reads.
                port.WriteFifo(Port.BuildTarget(2, 0, 0), 2, new[] { 1, 2, 3, 4 }, 2, 0, null);
                int[] back = new int[2];
                port.ReadFifo(Port.BuildTarget(1, 2, 0), 2, back, 0);
                Assert.Equal(new[] { 3, 4 }, back);

                // An event word already waiting completes the interrupt wait at once.
                ManagedNonTransparentBridgeDeviceInfo info = new ManagedNonTransparentBridgeDeviceInfo(wrapper.DeviceName, wrapper.HardwareSuffix);
                // The event word 5 is placed on the interrupt channel before waiting, so
                // WaitForEvent returns 5 without running into the 100 timeout.
                info.WriteToDevice(info.OpenNewChannel("interrupt"), new sbyte[] { 5, 0, 0, 0 }, 4, 0, IntPtr.Zero);
                Assert.Equal(5, port.WaitForEvent(0xFF, 100, null));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void EarlyQuasarRunsTwoSamplesPerClockAndEventsOfAnyBitSubscribe()
        {
            HardwareManager hwMgr = Rig.Start("receiverapi");
            try
            {
                ReceiverApiWrapper wrapper = (ReceiverApiWrapper)hwMgr.GetHardware("FeldsparWBDIFReceiverApiWrapper");
                // Version 0x0202 gives one ADC sample per clock, and 0x0201 gives two.
                wrapper.VersionLatch.Set((UInt16)0x0202);
                wrapper.InstantiateReceiverApi(HardwareType.QUASAR);
                Assert.Equal(1, wrapper.AdcSamplesPerClock);
                wrapper.VersionLatch.Set((UInt16)0x0201);
                wrapper.InstantiateReceiverApi(HardwareType.QUASAR);
                Assert.Equal(2, wrapper.AdcSamplesPerClock);

                // Events are single bits of the event register, high ones included.
                AbortHandler abort = new AbortHandler();
                // Subscribing again after the callback for the same event and handler must not
                // throw; that is the only thing this part of the test checks.
                wrapper.EventSubscribe(ReceiverEvents.AcquisitionDone, abort, true);
                wrapper.EventCallback(wrapper.ReceiverApi, new ReceiverEventArgs(ReceiverEvents.AcquisitionDone));
                wrapper.EventSubscribe(ReceiverEvents.AcquisitionDone, abort, true);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
