using System;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>The noise floor (DANL) per data bucket from the alignment noise model.</summary>
    public class NoiseCorrectionTests
    {
        private static DataBucket Bucket(double freq, MixFreqBandRouteSelectEnum band, double flatness)
        {
            DataBucket bucket = new DataBucket();
            bucket.Frequency = freq;
            bucket.MixFreqBand = band;
            bucket.FlatnessCorrection = flatness;
            bucket.NoiseCorrectionForDetector1 = double.NaN;
            bucket.NoiseCorrectionForDetector2 = double.NaN;
            bucket.NoiseCorrectionForDetector3 = double.NaN;
            return bucket;
        }

        /// <summary>Swept, 1 MHz span, 1001 points, 100 kHz RBW/VBW, Gaussian filter, peak detector
        /// with log averaging (no detector term), dither on, 10 dB mechanical attenuation, AIF
        /// attenuator at 2.1 dB in the low and first high band.</summary>
        private static NoiseCorrectionCompensatorParams Params()
        {
            NoiseCorrectionCompensatorParams parms = new NoiseCorrectionCompensatorParams();
            parms.SweptMode = 0;
            parms.Span = 1e6;
            parms.SweepPoints = 1001;
            parms.SweepTime = 0.01;
            parms.RBW = 1e5;
            parms.VBW = 1e5;
            parms.RBWType = RBWType.Gaussian;
            parms.AvgType = VBWAverageType.Log;
            parms.NumDetectors = 1;
            parms.Detector1 = DetectorMode.Peak;
            parms.ADCDither = ADCDitherMode.On;
            parms.MechAttenSetting = 10;
            double[] aif = new double[(int)MixFreqBandRouteSelectEnum.Mixed];
            aif[0] = 2.1;
            aif[1] = 2.1;
            parms.SetAifAttenValue(aif);
            return parms;
        }

        private static HardwareManager Start(params string[] options)
        {
            return Rig.Start("noisefloor", options);
        }

        // Noise bandwidth term of a Gaussian RBW: 10 log10(1.0559 RBW).
        private static double Nbw(double rbw)
        {
            return 10 * Math.Log10(1.0559 * rbw);
        }

        [Fact]
        public void NoiseFloorPerBucketFollowsTheBandsNoiseModel()
        {
            HardwareManager hwMgr = Start();
            try
            {
                NoiseCorrectionCompensatorBase noise = (NoiseCorrectionCompensatorBase)hwMgr.GetHardware("NoiseCorrectionCompensator");
                DataBucket low = Bucket(1.5e9, MixFreqBandRouteSelectEnum.RFBand0, 0.5);
                low.TemperatureSlopeCorrection = 0.1;
                DataBucket high = Bucket(10e9, MixFreqBandRouteSelectEnum.UWBand1, 0);
                List<DataBucket> buckets = new List<DataBucket> { low, high };

                noise.CalculateDANL(Params(), buckets, 0);

                // Low band (key 00): front end interpolated in dB between 10 nPRU at 1 MHz and 40
                // at 3 GHz, raised by flatness + temperature (0.6 dB); back end 2 + excess ADC 0.5
                // + dither (on, no step gain) 0.3 + prefilter (100 kHz) 0.8, scaled by flatness
                // less the 6.5 dB system gain plus the measured AIF attenuation at 3 dB (3.0);
                // then -150, + (25 - 20) * 0.02 degC slope, + 10.3 dB measured mech attenuation.
                double frontEnd = Math.Pow(10, (10 + (1.5e9 - 1e6) * (10 * Math.Log10(4)) / (3e9 - 1e6)) / 10) * Math.Pow(10, 0.06);
                double backEnd = 3.6 * Math.Pow(10, (0.6 - 6.5 + 3.0) / 10);
                Assert.Equal(10 * Math.Log10(frontEnd + backEnd) - 150 + 0.1 + 10.3 + Nbw(1e5), low.NoiseCorrectionForDetector1, 9);

                // First high band (key 10): flat 50 nPRU front end, back end 3 + 0.25 + 0.3 + 0.8
                // under the 8 dB high band gain, (25 - 22) * 0.04 degC slope.
                backEnd = 4.35 * Math.Pow(10, (0 - 8 + 3.0) / 10);
                Assert.Equal(10 * Math.Log10(50 + backEnd) - 150 + 0.12 + 10.3 + Nbw(1e5), high.NoiseCorrectionForDetector1, 9);
                Assert.True(double.IsNaN(high.NoiseCorrectionForDetector2));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
            // Low band bucket at 1 MHz (front end 10 nPRU, no flatness): back-end sum under the 6.5 dB
        // system gain and the 3.0 dB measured AIF attenuation, + 10.3 dB mech attenuation.
        private static double LowBandFloor(double backEndSum, double tempDb)
        {
            return 10 * Math.Log10(10 + backEndSum * Math.Pow(10, (-6.5 + 3.0) / 10)) - 150 + tempDb + 10.3;
        }

        private static double Danl(NoiseCorrectionCompensatorBase noise, NoiseCorrectionCompensatorParams parms)
        {
            DataBucket bucket = Bucket(1e6, MixFreqBandRouteSelectEnum.RFBand0, 0);
            noise.CalculateDANL(parms, new List<DataBucket> { bucket }, 0);
            return bucket.NoiseCorrectionForDetector1;
        }

        [Fact]
        public void DitherAndPrefilterColumnsFollowTheAdcSettingsAndRbwAndEachDetectorGetsItsOffset()
        {
            HardwareManager hwMgr = Start();
            try
            {
                NoiseCorrectionCompensatorBase noise = (NoiseCorrectionCompensatorBase)hwMgr.GetHardware("NoiseCorrectionCompensator");
                // back end 2; excess ADC 0.5 only without IF step gain; dither column by mode and
                // step gain (Auto: none); prefilter column by RBW (167.36k..411.92k: none).
                var cases = new[]
                {
                    new { Dither = ADCDitherMode.Off, StepGain = false, Rbw = 3e5, Sum = 2 + 0.5 + 0.4 + 0.0 },
                    new { Dither = ADCDitherMode.Off, StepGain = true, Rbw = 5e5, Sum = 2 + 0.0 + 0.2 + 1.0 },
                    new { Dither = ADCDitherMode.Auto, StepGain = false, Rbw = 4008.0, Sum = 2 + 0.5 + 0.0 + 0.4 },
                    new { Dither = ADCDitherMode.On, StepGain = true, Rbw = 28816.0, Sum = 2 + 0.0 + 0.1 + 0.6 },
                };
                foreach (var c in cases)
                {
                    NoiseCorrectionCompensatorParams parms = Params();
                    parms.ADCDither = c.Dither;
                    parms.IFStepGainState = c.StepGain;
                    parms.RBW = c.Rbw;
                    Assert.Equal(LowBandFloor(c.Sum, 0.1) + Nbw(c.Rbw), Danl(noise, parms), 9);
                }

                // Three detectors: peak with log averaging adds nothing, auto peak above 70.7 kHz
                // 6.770 - 6.4 dB, sample with log averaging its swept-span term; two detectors
                // leave the third as it was.
                NoiseCorrectionCompensatorParams three = Params();
                three.NumDetectors = 3;
                three.Detector2 = DetectorMode.AutoPeak;
                three.Detector3 = DetectorMode.Sample;
                DataBucket bucket = Bucket(1e6, MixFreqBandRouteSelectEnum.RFBand0, 0);
                noise.CalculateDANL(three, new List<DataBucket> { bucket }, 0);
                double floor = LowBandFloor(3.6, 0.1) + Nbw(1e5);
                Assert.Equal(floor, bucket.NoiseCorrectionForDetector1, 9);
                Assert.Equal(floor + 0.37, bucket.NoiseCorrectionForDetector2, 9);
                double sample = 0.79099 + 1.35 * 1e6 * 1 / (1e5 * 1000);
                Assert.Equal(floor + 10 * Math.Log10(-Math.Log(1 - 1 / (2 * sample))), bucket.NoiseCorrectionForDetector3, 9);

                three.NumDetectors = 2;
                bucket.NoiseCorrectionForDetector3 = double.NaN;
                noise.CalculateDANL(three, new List<DataBucket> { bucket }, 0);
                Assert.True(double.IsNaN(bucket.NoiseCorrectionForDetector3));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void AlignmentRowsGateTheModelAndANewTimeStampReloadsIt()
        {
            HardwareManager hwMgr = Start();
            BasicCalFile info = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("SystemNoiseModelAlignmentInfo");
            BasicCalFile backEnd = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("SystemNoiseModelBackEndNoiseDensity");
            try
            {
                NoiseCorrectionCompensatorBase noise = (NoiseCorrectionCompensatorBase)hwMgr.GetHardware("NoiseCorrectionCompensator");
                double aligned = LowBandFloor(3.6, 0.1) + Nbw(1e5);

                // Not aligned: a warning, and the buckets keep what they held.
                HadsErrorBuilder.Instance.Clear();
                info[(int)NoiseModelAlg_Item.Alignment_Complete] = 0;
                Assert.True(double.IsNaN(Danl(noise, Params())));
                Assert.Equal(ReportEnumType.W_16, Assert.Single(HadsErrorBuilder.Instance.Reports).Key);
                // The row handler takes any value from 1 up as complete.
                info[(int)NoiseModelAlg_Item.Alignment_Complete] = 2;
                Assert.Equal(aligned, Danl(noise, Params()), 9);

                // Temperature correction left off: the slope term drops out.
                info[(int)NoiseModelAlg_Item.Not_Apply_TemperatureCorrection] = 1;
                Assert.Equal(aligned - 0.1, Danl(noise, Params()), 9);
                info[(int)NoiseModelAlg_Item.Not_Apply_TemperatureCorrection] = 0;

                // A model table edited without a new alignment is not read; a later time stamp
                // reloads every table.
                backEnd.SetValue(0, 4.0, false);
                Assert.Equal(aligned, Danl(noise, Params()), 9);
                info[(int)NoiseModelAlg_Item.Alignment_Timestamp] = 20240102;
                Assert.Equal(LowBandFloor(5.6, 0.1) + Nbw(1e5), Danl(noise, Params()), 9);
            }
            finally
            {
                backEnd.SetValue(0, 2.0, false);
                info[(int)NoiseModelAlg_Item.Alignment_Complete] = 1;
                info[(int)NoiseModelAlg_Item.Not_Apply_TemperatureCorrection] = 0;
                info[(int)NoiseModelAlg_Item.Alignment_Timestamp] = 20240101;
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void PreselectorBypassAddsItsSlopeAndAnExternalUsbPreampTakesOverTheFloor()
        {
            HardwareManager hwMgr = Start("MPB");
            try
            {
                NoiseCorrectionCompensatorBase noise = (NoiseCorrectionCompensatorBase)hwMgr.GetHardware("NoiseCorrectionCompensator");
                // With the preselector bypass the slope is 0.02 + 0.01 dB/degC over 5 degC.
                double floor = LowBandFloor(3.6, 0.15);
                Assert.Equal(floor + Nbw(1e5), Danl(noise, Params()), 9);

                // After a rebind the external USB preamp is found: the floor less 0.005 nPRU is
                // referred through its 20 dB gain and its own noise (NF 5 dB at 25.0 degC) added,
                // before the temperature and attenuation terms.
                hwMgr.ReBindHardware();
                double internalFloor = Math.Pow(10, (floor - 0.15 - 10.3 + 150) / 10);
                double preampNoise = Math.Pow(10, (5 - 173.98 + 150) / 10);
                double expected = 10 * Math.Log10((internalFloor - 0.005) / 100 + preampNoise) - 150 + 0.15 + 10.3;
                Assert.Equal(expected + Nbw(1e5), Danl(noise, Params()), 9);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
            private static HardwareManager StartRfp()
        {
            return Rig.Start("preselnoisefloor");
        }

        private static double Lin(double db)
        {
            return Math.Pow(10, db / 10);
        }

        private static double Db(double npru)
        {
            return 10 * Math.Log10(npru) - 150;
        }

        [Fact]
        public void StandardModelTakesTheBandPathRowsBandStopEAttenStepGainAndFlatnessFold()
        {
            HardwareManager hwMgr = StartRfp();
            try
            {
                NoiseCorrectionCompensatorBase noise = (NoiseCorrectionCompensatorBase)hwMgr.GetHardware("NoiseCorrectionCompensator");
                // Low band nominal path (row 1): input 1.0 under the mixer gain (0.5 dB flatness
                // less the 6.5 dB system gain); back end 2.0 and excess ADC 0.5 under the mixer gain
                // and the AIF attenuation against its 4 dB reference (3.0 - 4.1 dB); flat 0.3; sloped
                // 0.4 at the 3.6 GHz band stop (MixingBandBreaks row 1); (25 - 20) * 0.02 degC.
                double mixer = 0.5 - 6.5, aif = 3.0 - 4.1;
                double sum = 1.0 * Lin(mixer) + 2.0 * Lin(mixer + aif) + 0.3 + 0.4 * (1.8e9 / 3.6e9) + 0.5 * Lin(mixer + aif);
                DataBucket low = Bucket(1.8e9, MixFreqBandRouteSelectEnum.RFBand0, 0.5);
                noise.CalculateDANL(Params(), new List<DataBucket> { low }, 0);
                Assert.Equal(Db(sum) + 0.1 + 10.3 + Nbw(1e5), low.NoiseCorrectionForDetector1, 9);

                // IF step gain on: no excess ADC noise.
                NoiseCorrectionCompensatorParams parms = Params();
                parms.IFStepGainState = true;
                noise.CalculateDANL(parms, new List<DataBucket> { low }, 0);
                Assert.Equal(Db(sum - 0.5 * Lin(mixer + aif)) + 0.1 + 10.3 + Nbw(1e5), low.NoiseCorrectionForDetector1, 9);

                // Electronic attenuator on (4 dB): the e-atten path row 2 (input 1.5) under its 5 dB
                // system gain, and in the low band its measured 4.2 dB on top of the mechanical.
                parms = Params();
                parms.EAttenState = true;
                parms.EAttenSetting = 4;
                mixer = 0.5 - 5;
                sum = 1.5 * Lin(mixer) + 2.5 * Lin(mixer + aif) + 0.3 + 0.4 * (1.8e9 / 3.6e9);
                noise.CalculateDANL(parms, new List<DataBucket> { low }, 0);
                Assert.Equal(Db(sum) + 0.1 + 10.3 + 4.2 + Nbw(1e5), low.NoiseCorrectionForDetector1, 9);

                // First high band (row 5) with more than 1 dB flatness variation and a negative
                // back-end density: the density is folded into the flat term once and the back-end
                // term drops; band stop 8.4 GHz (row 4); 8 dB system gain; mechanical attenuation
                // only, even with the electronic attenuator on.
                parms.SetFlatnessVariation(MixFreqBandRouteSelectEnum.UWBand1, 2);
                DataBucket high = Bucket(6e9, MixFreqBandRouteSelectEnum.UWBand1, 0);
                noise.CalculateDANL(parms, new List<DataBucket> { high }, 0);
                mixer = -8;
                sum = 2.0 * Lin(mixer) + (0.2 - 0.5) + 0.6 * (6e9 / 8.4e9) + 0.5 * Lin(mixer + aif);
                Assert.Equal(Db(sum) + 0.1 + 10.3 + Nbw(1e5), high.NoiseCorrectionForDetector1, 9);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        private static DataBucket RfpBucket(double freq, RFPresel_BandLockEnum band)
        {
            DataBucket bucket = Bucket(freq, MixFreqBandRouteSelectEnum.RFBand0, 0);
            bucket.RfPreselFilterBand = band;
            return bucket;
        }

        [Fact]
        public void RFPreselectorBucketsTakeTheInputsTablesAndBandOffsetsAndTheRestGoToTheStandardModel()
        {
            HardwareManager hwMgr = StartRfp();
            BasicCalFile qpd1 = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("RFPreselRF1NFEOffsetQPDDetector");
            try
            {
                NoiseCorrectionCompensatorBase standard = (NoiseCorrectionCompensatorBase)hwMgr.GetHardware("NoiseCorrectionCompensator");
                NoiseCorrectionCompensatorBase rfp = (NoiseCorrectionCompensatorBase)hwMgr.GetHardware("RFPreselNoiseCorrectionCompensator");
                Assert.Throws<Exception>(() => rfp.CalculateDANL(Params(), new List<DataBucket> { RfpBucket(1e9, RFPresel_BandLockEnum.A_TO_BBand2) }, 0));

                RFPreselNoiseCorrectionCompensatorParams parms = new RFPreselNoiseCorrectionCompensatorParams();
                parms.CopyNoiseCorrParams(Params());
                parms.SetAifAttenValue(new double[] { 2.1, 2.1 });
                parms.SetRFPreselAifAttenValue(new double[(int)RFPresel_BandLockEnum.A_TO_BBand3 + 1]);
                parms.Detector1 = DetectorMode.QPD;
                List<DataBucket> buckets = new List<DataBucket>
                {
                    RfpBucket(1e9, RFPresel_BandLockEnum.A_TO_BBand2),
                    RfpBucket(2e9, RFPresel_BandLockEnum.A_TO_BBand3),
                    Bucket(6e9, MixFreqBandRouteSelectEnum.UWBand1, 0),
                    Bucket(7e9, MixFreqBandRouteSelectEnum.UWBand1, 0),
                };
                rfp.CalculateDANL(parms, buckets, 0);

                // First input, filter band 2 (row 1): input 1.0, back end 2.0 and excess ADC 0.25
                // under the AIF attenuation against its 4 dB reference (attenuator at 0 dB: -4.1),
                // LO 0.8 falling with the cube of the frequency in MHz; the band's quasi-peak offset.
                double aif = 0 - 4.1;
                double sum = 1.0 + 2.0 * Lin(aif) + 0.25 * Lin(aif) + 0.8 / Math.Pow(1000, 3);
                Assert.Equal(Db(sum) + Nbw(1e5) + 1.5, buckets[0].NoiseCorrectionForDetector1, 9);
                // Filter band 3 (row 4): input 3.0 and its own offset only.
                sum = 3.0 + 2.0 * Lin(aif) + 0.25 * Lin(aif) + 0.8 / Math.Pow(2000, 3);
                Assert.Equal(Db(sum) + Nbw(1e5) + 2.5, buckets[1].NoiseCorrectionForDetector1, 9);

                // The mixing-band buckets get the standard model, with this class's attenuation (the
                // preselector path's measured table, not loaded without an RF preselector: 0 dB in
                // place of 10.3) and the quasi-peak detector 0.5 dB lower.
                List<DataBucket> same = new List<DataBucket> { Bucket(6e9, MixFreqBandRouteSelectEnum.UWBand1, 0), Bucket(7e9, MixFreqBandRouteSelectEnum.UWBand1, 0) };
                standard.CalculateDANL(parms, same, 0);
                Assert.Equal(same[0].NoiseCorrectionForDetector1 - 10.3 - 0.5, buckets[2].NoiseCorrectionForDetector1, 9);
                Assert.Equal(same[1].NoiseCorrectionForDetector1 - 10.3 - 0.5, buckets[3].NoiseCorrectionForDetector1, 9);
                // A mixing-band bucket that is the last of the list gets the standard model too.
                List<DataBucket> last = new List<DataBucket> { RfpBucket(1e9, RFPresel_BandLockEnum.A_TO_BBand2), Bucket(6e9, MixFreqBandRouteSelectEnum.UWBand1, 0) };
                rfp.CalculateDANL(parms, last, 0);
                Assert.Equal(buckets[2].NoiseCorrectionForDetector1, last[1].NoiseCorrectionForDetector1, 9);

                // An edited offset row reaches its filter band (row n+1 for band value n).
                qpd1[(int)RFPresel_BandLockEnum.A_TO_BBand2 + 1] = 1.75;
                rfp.CalculateDANL(parms, buckets, 0);
                sum = 1.0 + 2.0 * Lin(aif) + 0.25 * Lin(aif) + 0.8 / Math.Pow(1000, 3);
                Assert.Equal(Db(sum) + Nbw(1e5) + 1.75, buckets[0].NoiseCorrectionForDetector1, 9);

                // Second input: its own tables (input 5.0, no excess ADC), its quasi-peak offset,
                // and in the mixing bands the excess ADC noise raised by its 3 dB gain offset.
                parms.RfPreselSecondInputSelected = true;
                rfp.CalculateDANL(parms, buckets, 0);
                Assert.Equal(Db(5.0) + Nbw(1e5) - 1.0, buckets[0].NoiseCorrectionForDetector1, 9);
                // First high band of the standard model (input 2.0, back end -0.5 and excess ADC 0.5
                // under 8 dB gain and AIF -1.1 dB, flat 0.2, sloped 0.6 to 8.4 GHz): the excess ADC
                // term is raised by the second input's 3 dB gain offset.
                double mixer = -8, aifHigh = 3.0 - 4.1;
                double high = 2.0 * Lin(mixer) - 0.5 * Lin(mixer + aifHigh) + 0.2 + 0.6 * (6e9 / 8.4e9);
                Assert.Equal(Db(high + 0.5 * Lin(mixer + aifHigh + 3)) + 0.1 + Nbw(1e5) - 0.5, buckets[2].NoiseCorrectionForDetector1, 9);
                Assert.Equal(Db(high + 0.5 * Lin(mixer + aifHigh)) + 0.1 + 10.3 + Nbw(1e5), same[0].NoiseCorrectionForDetector1, 9);

                // Negative polarity: its own offset files replace those Init read (row 1: 0.75).
                RFPreselNoiseCorrectionCompensator offsets = (RFPreselNoiseCorrectionCompensator)rfp;
                offsets.LoadOffsetValuesforNegativePolarity();
                double[] marker = new double[1];
                offsets.CalculateMarkerNoiseCorrectionFromCalFle(parms, 0, marker, true);
                Assert.Equal(0.75, marker[0]);
            }
            finally
            {
                qpd1[(int)RFPresel_BandLockEnum.A_TO_BBand2 + 1] = 1.5;
                hwMgr.ShutdownHardware();
            }
        }
            [Fact]
        public void BypassedSecondInputTakesItsOwnTablesAndTheSecondInputGainOffset()
        {
            HardwareManager hwMgr = StartRfp();
            try
            {
                NoiseCorrectionCompensatorBase bypass = (NoiseCorrectionCompensatorBase)hwMgr.GetHardware("RFPreselBypassRf2NoiseCorrectionCompensator");
                DataBucket low = Bucket(1.8e9, MixFreqBandRouteSelectEnum.RFBand0, 0.5);
                bypass.CalculateDANL(Params(), new List<DataBucket> { low }, 0);
                // Its own rows (input 4.0, back end 1.0, excess ADC 0.5; no flat, sloped or
                // temperature rows) under the mixer gain and AIF attenuation, the excess ADC term
                // raised by the 3 dB second-input gain offset; band stop from MixingBandBreaks row 1.
                double mixer = 0.5 - 6.5, aif = 3.0 - 4.1;
                double sum = 4.0 * Lin(mixer) + 1.0 * Lin(mixer + aif) + 0.5 * Lin(mixer + aif + 3);
                Assert.Equal(Db(sum) + 10.3 + Nbw(1e5), low.NoiseCorrectionForDetector1, 9);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
