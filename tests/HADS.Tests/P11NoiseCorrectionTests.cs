using System;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>J27: the noise floor (DANL) per data bucket from the alignment noise model.</summary>
    public class P11NoiseCorrectionTests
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

        /// <summary>The start raises the cal rows before Init makes the measured IF attenuator table;
        /// raised again, as an edited cal file raises them, they reach it.</summary>
        private static HardwareManager Start(params string[] options)
        {
            HardwareManager hwMgr = Rig.Start("j27", options);
            AlignDataFactory.Instance.GetCalFile("AifAttenMeasuredAttenuation").DoNotify();
            return hwMgr;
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
    }
}
