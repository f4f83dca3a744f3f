using System.Collections;
using Agilent.Physics;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>
    /// RF flatness with an RF preselector: the preselector's flatness compensator reads the RFFlatness rows
    /// of the filter path each band is locked to, adds the preselector temperature terms, the
    /// radiated-band (R-band) factors and, above range 0, the compensator's range 1 correction.
    /// </summary>
    public class RFPreselFlatnessTests
    {
        /// <summary>
        /// Starts the preselflatness model with an empty table of flatness pieces, as a new process has it
        /// (the table is static; pieces another test loaded would otherwise stand in it twice).
        /// </summary>
        private static HardwareManager Start()
        {
            FlatnessPieces.getFlatnessPiecesHT().Clear();
            return Rig.Start("preselflatness");
        }

        /// <summary>One zero-span point, mechanical attenuator and the electronic setting at 10 dB, RF1, preselected.</summary>
        private static CorrectionVector Point(RFPreselFreqRespCompensator frc, double frequency, MixFreqBandRouteSelectEnum band,
            RFPresel_BandLockEnum filter, bool coupling, int sweptMode, ArrayList rBandFactors)
        {
            return frc.GetRFFlatnessCorrection(frequency, true, false, 10, 10, false, coupling, false, band, false,
                SignalInput.RF_INPUT_NoNec, false, false, false, true, filter, rBandFactors, sweptMode);
        }

        private static CorrectionVector Point(RFPreselFreqRespCompensator frc, double frequency, MixFreqBandRouteSelectEnum band,
            RFPresel_BandLockEnum filter)
        {
            return Point(frc, frequency, band, filter, false, (int)SweepMode.Linear, new ArrayList());
        }

        private static void AssertPoints(double[] frequencies, double[] amplitudes, CorrectionVector correction)
        {
            Assert.Equal(frequencies, (double[])correction.FrequencyList.ToArray(typeof(double)));
            Assert.Equal(amplitudes.Length, correction.AmplitudeList.Count);
            for (int i = 0; i < amplitudes.Length; i++)
                Assert.Equal(amplitudes[i], (double)correction.AmplitudeList[i], 12);
        }

        [Fact]
        public void PreselectedFlatnessJoinsTheFilterRowsAndThePreselectorTemperatures()
        {
            HardwareManager hwMgr = Start();
            try
            {
                RFPreselFreqRespCompensator frc = (RFPreselFreqRespCompensator)hwMgr.GetHardware("RFPreselFreqRespCompensator");

                // Radiated 70-150 MHz filter at 100 MHz: its reference row (0.5, 0.7 at 30 and
                // 150 MHz) plus the 10 dB row (0.1, 0.2, 0.3 at 30, 90, 150 MHz) interpolated into
                // each other, then the DC-coupling row (-0.05, -0.15 at 50 and 150 MHz).
                CorrectionVector correction = Point(frc, 100e6, MixFreqBandRouteSelectEnum.RFBand0, RFPresel_BandLockEnum.Radiated70MHz150MHz);
                AssertPoints(new[] { 30e6, 50e6, 90e6, 150e6 },
                    new[] { 0.6, 0.6 + 0.2 * 20 / 60 - 0.05, 0.8 - 0.09, 1.0 - 0.15 }, correction);

                // Temperature: the RF1 path's flatness slope (-0.003 dB/degC per GHz, aligned at
                // 24 degC) over 1 GHz less the 50 MHz reference, and the system gain compensator's
                // RF preselector slope for RF1 (-0.02 dB/degC) from its alignment at 27 degC.
                Assert.Equal(11 * 0.95 * -0.003, correction.GetTemperatureSlopeCompensation(35, 1e9, MixFreqBandRouteSelectEnum.RFBand0, false), 12);
                Assert.Equal(8 * -0.02, correction.GetTemperatureOffsetCompensation(35, MixFreqBandRouteSelectEnum.RFBand0, false), 12);

                // The same point comes from the cache; another center frequency is its own entry.
                Assert.Same(correction, Point(frc, 100e6, MixFreqBandRouteSelectEnum.RFBand0, RFPresel_BandLockEnum.Radiated70MHz150MHz));
                CorrectionVector other = Point(frc, 120e6, MixFreqBandRouteSelectEnum.RFBand0, RFPresel_BandLockEnum.Radiated70MHz150MHz);
                Assert.NotSame(correction, other);
                Assert.Equal(correction.AmplitudeList, other.AmplitudeList);

                // The caller's coupling flag is inverted: AC coupling asked for reads the 97 row
                // (0.04 from 70 MHz) in place of the 98 row.
                AssertPoints(new[] { 30e6, 70e6, 90e6, 150e6 },
                    new[] { 0.6, 0.6 + 0.2 * 40 / 60 + 0.04, 0.84, 1.04 },
                    Point(frc, 100e6, MixFreqBandRouteSelectEnum.RFBand0, RFPresel_BandLockEnum.Radiated70MHz150MHz, true, (int)SweepMode.Linear, new ArrayList()));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void BandLockPicksTheRowsAndRangeOneTakesTheCompensatorsCorrection()
        {
            HardwareManager hwMgr = Start();
            try
            {
                RFPreselFreqRespCompensator frc = (RFPreselFreqRespCompensator)hwMgr.GetHardware("RFPreselFreqRespCompensator");

                // The low SPA filter's row counts only where it overlaps the bypass (1.8-5.5 MHz)
                // in a linear sweep; otherwise the whole row counts.
                AssertPoints(new[] { 1e6, 2e6, 5e6, 8e6 }, new[] { 0, 0.4, 0.5, 0 },
                    Point(frc, 3e6, MixFreqBandRouteSelectEnum.RFBand0, RFPresel_BandLockEnum.LowSPA));
                AssertPoints(new[] { 1e6, 2e6, 5e6, 8e6 }, new[] { 0.3, 0.4, 0.5, 0.6 },
                    Point(frc, 3e6, MixFreqBandRouteSelectEnum.RFBand0, RFPresel_BandLockEnum.LowSPA, false, 1, new ArrayList()));

                // A filter with only an unpaired row has no correction.
                Assert.Empty(Point(frc, 200e6, MixFreqBandRouteSelectEnum.RFBand0, RFPresel_BandLockEnum.Radiated150MHz300MHz).FrequencyList);

                // A sweep stops at the second of two bypassed bands: the bypass row stays whole.
                ArrayList bands = new ArrayList
                {
                    new FreqRespBand(MixFreqBandRouteSelectEnum.RFBand0, 10e6, 50e6),
                    new FreqRespBand(MixFreqBandRouteSelectEnum.RFBand0, 50e6, 100e6)
                };
                ArrayList filters = new ArrayList
                {
                    new RFPreselFreqRespBand(RFPresel_BandLockEnum.Bypass, MixFreqBandRouteSelectEnum.RFBand0, 10e6, 50e6),
                    new RFPreselFreqRespBand(RFPresel_BandLockEnum.Bypass, MixFreqBandRouteSelectEnum.RFBand0, 50e6, 100e6)
                };
                AssertPoints(new[] { 10e6, 100e6 }, new[] { 0.2, 0.3 },
                    frc.GetRFFlatnessCorrection(true, 10, 10, false, false, false, bands, new bool[2], false, SignalInput.RF_INPUT_NoNec,
                        false, new bool[2], false, true, filters, new ArrayList(), (int)SweepMode.Linear, 55e6));

                // Above range 0 the compensator's own flatness (band 1 at 10 dB) is the
                // correction, also when the same point is asked again.
                for (int i = 0; i < 2; i++)
                    AssertPoints(new[] { 3.6e9, 8e9 }, new[] { 0.2, 0.4 },
                        Point(frc, 5e9, MixFreqBandRouteSelectEnum.UWBand1, RFPresel_BandLockEnum.Bypass));

                // A sweep over both ranges appends range 1 to the preselected range 0 data.
                bands = new ArrayList
                {
                    new FreqRespBand(MixFreqBandRouteSelectEnum.RFBand0, 30e6, 150e6),
                    new FreqRespBand(MixFreqBandRouteSelectEnum.UWBand1, 3.6e9, 8e9)
                };
                filters = new ArrayList
                {
                    new RFPreselFreqRespBand(RFPresel_BandLockEnum.Radiated70MHz150MHz, MixFreqBandRouteSelectEnum.RFBand0, 30e6, 150e6),
                    new RFPreselFreqRespBand(RFPresel_BandLockEnum.Bypass, MixFreqBandRouteSelectEnum.UWBand1, 3.6e9, 8e9)
                };
                CorrectionVector both = frc.GetRFFlatnessCorrection(true, 10, 10, false, false, false, bands, new bool[2], false,
                    SignalInput.RF_INPUT_NoNec, false, new bool[2], false, true, filters, new ArrayList(), (int)SweepMode.Linear, 55e6);
                AssertPoints(new[] { 30e6, 50e6, 90e6, 150e6, 3.6e9, 8e9 },
                    new[] { 0.6, 0.6 + 0.2 * 20 / 60 - 0.05, 0.71, 0.85, 0.2, 0.4 }, both);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void RBandFactorsFollowThePassbandAndCountOnlyWhenEnabled()
        {
            HardwareManager hwMgr = Start();
            try
            {
                RFPreselFreqRespCompensator frc = (RFPreselFreqRespCompensator)hwMgr.GetHardware("RFPreselFreqRespCompensator");

                // 100 MHz is in the first passband (30-200 MHz, RBW 120 kHz, 1e-6 dB/Hz about
                // 100.01 MHz): 80 % of the 200 kHz span is clipped to +-60 kHz, in 10 kHz steps
                // with five points held on each side.
                ArrayList factors = frc.ComputeRBandCompensationFactors(100e6, 200e3, 20);
                Assert.Equal(0, frc.RBandIndex);
                Assert.Equal(48, factors.Count);
                Assert.Equal(99.89e6, (double)factors[0]);
                Assert.Equal(0.07, (double)factors[1], 9);
                int center = factors.IndexOf(100e6);
                Assert.Equal(0.01, (double)factors[center + 1], 9);
                Assert.Equal(100.22e6, (double)factors[46]);
                Assert.Equal(-0.06, (double)factors[47], 9);

                // 500 MHz is in the second passband; below the first border there are none.
                Assert.NotEmpty(frc.ComputeRBandCompensationFactors(500e6, 400e3, 20));
                Assert.Equal(1, frc.RBandIndex);
                Assert.Empty(frc.ComputeRBandCompensationFactors(20e6, 200e3, 20));

                // The factors add to the correction only while R-band correction is on.
                CorrectionVector on = Point(frc, 100e6, MixFreqBandRouteSelectEnum.RFBand0, RFPresel_BandLockEnum.Radiated70MHz150MHz, false, 1, factors);
                Assert.Equal(4 + 24, on.FrequencyList.Count);
                Assert.Equal(0.71 + 0.14 * 10 / 60 + 0.01, (double)on.AmplitudeList[on.FrequencyList.IndexOf(100e6)], 9);
                frc.RBandCorrectionState = false;
                CorrectionVector off = Point(frc, 100e6, MixFreqBandRouteSelectEnum.RFBand0, RFPresel_BandLockEnum.Radiated70MHz150MHz, false, 1, factors);
                Assert.Equal(new ArrayList { 30e6, 50e6, 90e6, 150e6 }, off.FrequencyList);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
