/*
 * Tests the board diagnostics, thermometers, hardware statistics and noise source control. Each
 * test starts a rig from a named hardware configuration, fetches devices by name and sets
 * simulated latch values. It then asserts the converted readings and the latches the devices write
 * back. The Table helper builds the BasicCalFile records that the EEPROM tests write, read and
 * compare.
 */
using System;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>Board diagnostics, thermometers, lifetime statistics and the noise source control.</summary>
    public class DiagnosticsTests
    {
        [Fact]
        public void DiagnosticsReturnVoltagesTemperaturesAndStatistics()
        {
            HardwareManager hwMgr = Rig.Start("diagnostics");
            SAAifDiagnostics aif = (SAAifDiagnostics)hwMgr.GetHardware("AifDiagnostics");
            hwMgr.GetLatch("AifDiagAdcTemp_0").Set((ushort)410);
            hwMgr.GetLatch("AifDiagAdcVminus_0").Set((ushort)1000);
            // Counts are divided by 1638.4 and then scaled, so 410 counts give 0.2502 × 100.024,
            // about 25.03 °C.
            Assert.Equal(410 / 1638.4 * 100.02442002442002, aif.AifTemperatureCelsius, 9);
            // The same division, scaled and shifted: 1000 counts give 0.6104 × 4.1489 - 10, about
            // -7.47 V.
            Assert.Equal(1000 / 1638.4 * 4.14889845530514 - 10.0, aif.AifMinus5VRegulatorVolts, 9);
            Assert.Equal(0ul, hwMgr.GetLatch("RFDetectorSwitch_0").Value);      // Init opened it
            aif.RFDetectorEnabled = true;
            Assert.Equal(1ul, hwMgr.GetLatch("RFDetectorSwitch_0").Value);

            Aif140Diagnostics aif140 = (Aif140Diagnostics)hwMgr.GetHardware("Aif140Diagnostics");
            hwMgr.GetLatch("Aif140AdcTemp_0").Set((ushort)410);
            // This board divides by 2048 after a 1.25 factor, so the same 410 counts give the same
            // 0.2502 and about 25.03 °C.
            Assert.Equal(410 * 1.25 / 2048 * 100.02442002442002, aif140.Aif140TemperatureCelsius, 9);

            // The Rev4 board reads mux 56-71 on ADC channel 7, 72-79 on channel 4, and leaves the
            // rest to the Rev3 read (channel 7).
            SAFecDiagnosticsRev4 fec = (SAFecDiagnosticsRev4)hwMgr.GetHardware("SAFecDiagnostics");
            // Both ADC channels are preloaded because the reads below pick the channel from the
            // mux entry of each property.
            hwMgr.GetLatch("FecDiagAdcChan4_0").Set((ushort)1000);
            hwMgr.GetLatch("FecDiagAdcChan7_0").Set((ushort)2000);
            Assert.Equal(1000 * 0.00122073 * 2.0, fec.Plus3vRegVolts, 9);
            // The mux latch keeps the last selection, so checking it after a read shows which
            // input the read chose.
            Assert.Equal(72ul, hwMgr.GetLatch("FecDiagMux_0").Value);
            Assert.Equal(2000 * 0.00122073 * -3.0, fec.Neg5_2vfVolts, 9);
            Assert.Equal(2000 * 0.00122073, fec.RelayFaultDet, 9);
            // Mux 38 is below 56, so this read went through the Rev3 path on channel 7.
            Assert.Equal(38ul, hwMgr.GetLatch("FecDiagMux_0").Value);

            Thermometer strobed = (Thermometer)hwMgr.GetHardware("StrobedThermometer");
            // The high byte 0x1A is 26 and the 0x80 fraction is dropped; reading also raises the
            // strobe latch to 1.
            hwMgr.GetLatch("StrobedThermValue_0").Set((ushort)0x1A80);
            Assert.Equal(26.0, strobed.TemperatureReading);                      // whole degrees
            Assert.Equal(1ul, hwMgr.GetLatch("StrobedThermStrobe_0").Value);
            hwMgr.GetLatch("RemoteThermValue_0").Set((ushort)500);
            // 500 counts read 50.0, a tenth of the count.
            Assert.Equal(50.0, ((Thermometer)hwMgr.GetHardware("RemoteThermometer")).TemperatureReading, 9);

            HardwareStatistics stats = (HardwareStatistics)hwMgr.GetHardware("HardwareStatistics");
            stats.IncrementCalSwitch();
            stats.Increment6dBAtten();
            // Each entry is "name,value", and the order matters because list[0] is checked
            // directly.
            string[] list = (string[])stats.GetStatsList().ToArray(typeof(string));
            Assert.Equal("Calibrator Switch Cycles,1", list[0]);
            Assert.Contains("6 dB Mechanical Atten Cycles,1", list);
            Assert.Contains("Time Of Last Characterize Preselector,0", list);
            Assert.DoesNotContain("Fixed Atten Cycles,0", list);
            // Under this configuration the list has 14 entries and leaves out the fixed
            // attenuator.
            Assert.Equal(14, list.Length);
        }

        [Fact]
        public void StartModelNoiseSourceControlSwitchesTheDiodeSourceAndReportsNoSmartSource()
        {
            HardwareManager hwMgr = Rig.StartModel();
            try
            {
                ToronadoNoiseSourceControl noise = (ToronadoNoiseSourceControl)hwMgr.GetHardware("ToronadoNoiseSourceControl");
                // The T2 ADC system is found, so the control is valid; no smart source is plugged in.
                Assert.True(noise.ValidHardware);
                Assert.Empty(noise.getSNSCalData());
                Assert.Equal(0.0, noise.SNSTemperature);

                // The mode is chosen before power is switched on, so the power setting drives the
                // DNS power latch.
                noise.NoiseSourceMode = Agilent.SAPhysics.NoiseSource.NoiseSourceType.DNS;
                noise.PowerOn = true;
                Assert.True(noise.PowerOn);
                Assert.Equal(1ul, hwMgr.GetLatch("NoiseSourceDNSPower_0").Value);
                noise.PowerOn = false;
                Assert.Equal(0ul, hwMgr.GetLatch("NoiseSourceDNSPower_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void DigitalThermometerDecodesItsRegisterAndChecksInclusiveLimits()
        {
            HardwareManager hwMgr = Rig.Start("diagnostics");
            DigitalThermometer therm = (DigitalThermometer)hwMgr.GetHardware("DigitalThermometer");
            ManagedLatch data = hwMgr.GetLatch("DigitalThermData_0");
            ManagedLatch config = hwMgr.GetLatch("DigitalThermConfig_0");
            Assert.Equal(0xE4ul, config.Value);                 // quarter degree, continuous

            // The high byte is whole degrees and 0x80 adds half a degree: 0x19 is 25, giving 25.5.
            data.Set((ushort)0x1980);
            Assert.Equal(25.5, therm.TemperatureReading);
            // 0xF6 read as a signed byte is -10; with the half degree that gives -9.5.
            data.Set((ushort)0xF680);                            // -10 plus half a degree
            Assert.Equal(-9.5, therm.TemperatureReading);
            // 0xC8 signed is -56, under the minimum, so the reading becomes the invalid marker.
            data.Set((ushort)0xC800);                            // -56: under the minimum limit
            Assert.Equal(Thermometer.INVALID_TEMPERATURE_READING, therm.TemperatureReading);

            double reading = 0;
            // Limits above 120 are clamped to 120.
            therm.MaxTemperatureLimit = 150;
            Assert.Equal(120, therm.MaxTemperatureLimit);
            therm.MaxTemperatureLimit = 30;
            data.Set((ushort)0x1E00);
            // 0x1E00 is exactly 30, and the limit trips at 30, so the check is inclusive.
            Assert.True(therm.CheckTemperatureLimits(false, ref reading));   // the invalid reading is read again
            Assert.Equal(30, reading);
            data.Set((ushort)0x1000);
            // Passing false reuses the last valid reading; the new register value 16 is ignored.
            Assert.True(therm.CheckTemperatureLimits(false, ref reading));   // the cached reading is kept
            Assert.Equal(30, reading);
            // Passing true reads the register again, and 16 is under 30, so the check passes.
            Assert.False(therm.CheckTemperatureLimits(true, ref reading));   // continuous: the register is read
            Assert.Equal(16, reading);

            // One-shot mode sets the low bit of the configuration, turning 0xE4 into 0xE5.
            therm.OperationMode = DigitalThermometer.OperationModes.OneShot;
            Assert.Equal(0xE5ul, config.Value);
            data.Set((ushort)0x2000);
            Assert.True(therm.CheckTemperatureLimits(true, ref reading));
            Assert.Equal(32, reading);
            // The check set bit 0x10 to start a conversion, then read 0x2000, which is 32 and over
            // the limit.
            Assert.Equal(0xF5ul, config.Value);                 // the conversion was started
        }

        [Fact]
        public void BctGainCurveComesBackFromEepromAndABadRecordIsRefused()
        {
            HardwareManager hwMgr = Rig.Start("diagnostics");
            SAAifDiagnostics aif = (SAAifDiagnostics)hwMgr.GetHardware("AifDiagnostics");

            // Record 407 holds five values; each one comes back in its own stored precision.
            aif.WriteCalFile(407, Table(45000.25, 1.23, -1.2346, 0.2222, -100.7));
            BasicCalFile back = Table(0, 0, 0, 0, 0);
            aif.ReadCalFile(407, back);
            Assert.Equal(45000.25, back.GetValue(0));
            Assert.Equal(1.23, back.GetValue(1), 9);
            Assert.Equal(-1.235, back.GetValue(2), 9);          // thousandths, rounded away from zero
            Assert.Equal(0.2222, back.GetValue(3), 9);
            // -100.7 becomes -100: the fraction is cut toward zero, not rounded.
            Assert.Equal(-100, back.GetValue(4));                // the DAC value is truncated

            aif.ReadCalFile(999, back);                          // unsupported: traced, not thrown
            // A table with two values is refused before anything is written.
            Assert.Contains("count error", Assert.Throws<Exception>(() => aif.WriteCalFile(407, Table(0, 1))).Message);

            ManagedEepromLatch eeprom = aif.AIFBCTGainCurveDataLatch;
            byte[] raw = new byte[18];
            eeprom.Get(18, raw);
            // Flipping one bit in byte 12 of the 18-byte record breaks its checksum.
            raw[12] ^= 1;
            eeprom.Set(18, raw);
            BasicCalFile untouched = Table(7, 7, 7, 7, 7);
            Assert.Contains("Checksum failure", Assert.Throws<Exception>(() => aif.ReadCalFile(407, untouched)).Message);
            // A refused read leaves the caller's table as it was.
            Assert.Equal(7, untouched.GetValue(2));
        }

        [Fact]
        public void RelayCyclesAreAddedToTheEepromCountsWhenBoardStatsAreWritten()
        {
            HardwareManager hwMgr = Rig.Start("diagnostics");
            SAFecDiagnosticsRev4 fec = (SAFecDiagnosticsRev4)hwMgr.GetHardware("SAFecDiagnostics");
            BasicCalFile stats = Table(0, 0, 0);
            // A freshly blank record reads without error because an all-zero checksum matches.
            fec.ReadCalFile(283, stats);                         // blank record: checksum 0 is valid
            stats.SetValue(0, 45000.5, false);
            stats.SetValue(1, 100, false);
            stats.SetValue(2, 7, false);
            fec.IncrementAuxIFOutRelayIF();
            fec.IncrementAuxIFOutRelayIF();
            fec.IncrementAuxIFOutRelayLogVideo();
            // The relay counts are added only when WriteBdStats runs: two IF cycles take 100 to
            // 102 and one log-video cycle takes 7 to 8.
            fec.WriteBdStats();

            BasicCalFile back = Table(0, 0, 0);
            fec.ReadCalFile(283, back);
            Assert.Equal(new[] { 45000.5, 102, 8 }, new[] { back.GetValue(0), back.GetValue(1), back.GetValue(2) });

            byte[] raw = new byte[26];
            fec.m_IFMuxAuxIFOutStatsLatch.Get(26, raw);
            // Byte 20 of the 26-byte statistics record is corrupted so the next read fails its
            // checksum.
            raw[20] ^= 1;
            fec.m_IFMuxAuxIFOutStatsLatch.Set(26, raw);
            // A bad record is rewritten from the file given, then refused.
            Assert.Contains("Checksum failure", Assert.Throws<Exception>(() => fec.ReadCalFile(283, Table(1, 2, 3))).Message);
            fec.ReadCalFile(283, back);
            // The rewritten record reads 1, 2 + 2 and 3 + 1, so the relay cycles counted earlier
            // are added to the given values again.
            Assert.Equal(new[] { 1.0, 4, 4 }, new[] { back.GetValue(0), back.GetValue(1), back.GetValue(2) });
        }

        [Fact]
        public void StatisticsListFollowsTheProductFamilyAndOptionNF2()
        {
            HardwareManager hwMgr = Rig.Start("diagnostics");
            HardwareStatistics stats = (HardwareStatistics)hwMgr.GetHardware("HardwareStatistics");
            // The model and option set are rebuilt on the running rig, and GetStatsList follows
            // them without a restart.
            PathModelOptions.Instance.Build(Rig.ConfigPath, "MXE-1", "diagnostics", new[] { "NF2" }, "");

            string[] list = (string[])stats.GetStatsList().ToArray(typeof(string));
            Assert.Contains("RFPresel Bypass Switch Cycles,0", list);
            Assert.DoesNotContain("Time Of Last Characterize Preselector,0", list);
            // Of the two conducted files the older date is reported, with its temperature.
            Assert.Contains("Time Of Last RFPresel Conducted Alignment,2000", list);
            Assert.Contains("Temperature Of Last RFPresel Conducted Alignment,26.5", list);
            Assert.Contains("Time Of Last RFPresel Radiated Alignment,4000", list);
            Assert.Contains("Temperature Of Last Characterize RF Preselector,29.5", list);
            // The noise model alignment: its time stamp and temperature (row 0 of each file).
            Assert.Equal("Time Of Last System Noise Model Alignment,20240101", list[list.Length - 2]);
            // The noise model alignment entries are the last two in the list.
            Assert.Equal("Temperature Of Last System Noise Model Alignment,20", list[list.Length - 1]);

            // With a CXA model and no options, the list gains the fixed attenuator and the
            // reference clock output entries.
            PathModelOptions.Instance.Build(Rig.ConfigPath, "CXA-1", "diagnostics", new string[0], "");
            list = (string[])stats.GetStatsList().ToArray(typeof(string));
            Assert.Equal("Fixed Atten Cycles,0", list[1]);
            Assert.Contains("Time Of Last Reference Clock Output Alignment,0", list);
        }

        /// <summary>
        /// Stores each argument at its own index, starting at 0, so Table(a, b, c) fills rows 0 to
        /// 2.
        /// </summary>
        private static BasicCalFile Table(params double[] values)
        {
            BasicCalFile file = new BasicCalFile();
            for (int i = 0; i < values.Length; i++)
                file.SetValue(i, values[i], false);
            return file;
        }
    }
}
