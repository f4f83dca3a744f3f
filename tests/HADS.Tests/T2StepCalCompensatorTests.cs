using System;
using System.Text;
using Agilent.CommonBaseband.DspLib;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>On the T2 receiver: the step-cal IF correction of the DIF25 compensator, whose
    /// states are IF attenuator step x DIF25/DIF10 path x step gain on/off, measured through the T2
    /// receiver's DIF40 calibration and installed on it for the state the IF route and gains are in.</summary>
    public class T2StepCalCompensatorTests
    {
        /// <summary>No IF route class in src switches between the demodulation paths; the lite route
        /// of the model reports the route of its filters. This one holds the route it is set to, as
        /// the SAAifSignalRoute base does for a board with a DIF10/DIF25 switch.</summary>
        private class DemodRoute : SAAifSignalRoute
        {
            public DemodRoute() { Name = "AifSignalRoute_0"; }
            public override ADCDitherMode AifDitherMode { get; set; }
            public override double AifVarAttenInDB { get; set; }
            public override double IFGainAdjust => 0;
            public override void Bind(HardwareManager hardwareManager) { }
            public override void SetupIFSignalPath(IFPathSelection ifPath, AIFSignalRouteConfig aifConfig) { }
        }

        /// <summary>The DIF40 calibration the T2 receiver gave its receiver API at Init.</summary>
        private static Dif40Calibration Receiver(HardwareManager hwMgr)
        {
            return (Dif40Calibration)((ReceiverApiWrapper)hwMgr.GetHardware("T2ReceiverApiWrapper")).Calibrator;
        }

        [Fact]
        public void T2StepCalMeasuresEveryPathAndStepGainStateAndInstallsTheFilterOfTheRouteInUse()
        {
            HardwareManager hwMgr = Rig.Start("t2stepcal");
            try
            {
                Dif40Calibration cal = Receiver(hwMgr);
                FeldsparT2DIF25FreqRespCompensator comp = (FeldsparT2DIF25FreqRespCompensator)hwMgr.GetHardware("FeldsparT2DIF25FreqRespCompensator");
                SAAifSignalRouteEconUW route = (SAAifSignalRouteEconUW)hwMgr.GetHardware("AifSignalRoute");
                Gain atten = (Gain)hwMgr.GetHardware("AifVarAttenuator");
                Gain stepGain = (Gain)hwMgr.GetHardware("AifStepGain");
                AbortHandler abort = new AbortHandler();
                Assert.Equal(16, comp.CompensatorStates);                  // 4 attenuator steps x 2 paths x step gain on/off

                // Every state is measured; the last one (DIF10, step gain off, 3 dB) stays set up.
                // Its averages follow the headroom: 3 dB + the 10 dB step gain left out, 10^1.3 x 10.
                comp.LoadAdjustment(new double[] { 2.0 });
                Assert.Equal("Executing standard Step Cal.\n", comp.DoStepCal(abort));
                for (int state = 0; state < 16; state++)
                    Assert.Equal(2.0, comp.StepCalFilter(state).StepMagnitude, 12);
                Assert.Equal(Dif40Calibration.Paths.Dif10MHz, cal.Path);
                Assert.True(cal.ReverseFrequency);
                Assert.Equal(3, atten.CurrentValueInDB);
                Assert.Equal(0, stepGain.CurrentValueInDB);
                Assert.Equal(199u, comp.StepCalAverages);
                Assert.Equal(199, cal.StepCalAverages);

                // DIF25 with step gain at 2 dB: the route of the lite board is the wideband demod
                // path, so the hardware reads back as state 2 and its filter goes onto the receiver.
                Assert.Equal(2.0, comp.SetupHardwareFromState(2));
                Assert.Equal(Dif40Calibration.Paths.Dif25MHz, cal.Path);
                Assert.Equal(10, stepGain.CurrentValueInDB);
                comp.DoFreqRespCompensation(false);
                Assert.Same(comp.StepCalFilter(2), cal.CorrectionFilter);
                Assert.True(cal.CorrectionEnabled);

                // The DIF passband (2.5 MHz +-12.5 MHz) is off centre, so the reversed filter is
                // the conjugate of the measured one.
                comp.DoFreqRespCompensation(true);
                StepCalComplexResult measured = comp.StepCalFilter(2);
                Assert.NotSame(measured, cal.CorrectionFilter);
                bool complexTaps = false;
                for (int i = 0; i < measured.Coefficients.Length; i++)
                {
                    Assert.Equal(measured.Coefficients[i].re, cal.CorrectionFilter.Coefficients[i].re);
                    Assert.Equal(-measured.Coefficients[i].im, cal.CorrectionFilter.Coefficients[i].im);
                    complexTaps |= measured.Coefficients[i].im != 0;
                }
                Assert.True(complexTaps);

                // Step gain off adds 2N to the state and its 10 dB to the headroom.
                Assert.Equal(12.0, comp.SetupHardwareFromState(10));
                Assert.Equal(10, comp.GetStateFromHardware());
                // Its path keeps its span: DIF25 is 2.5 MHz +-12.5 MHz, DIF10 (state 14) +-5 MHz.
                Assert.Equal(-10e6, comp.GetFilterStartFrequency(10));
                Assert.Equal(15e6, comp.GetFilterStopFrequency(10));
                Assert.Equal(-2.5e6, comp.GetFilterStartFrequency(14));
                Assert.Equal(7.5e6, comp.GetFilterStopFrequency(14));

                // A route that is neither demod path has no state: the correction is switched off.
                route.AntiAliasFilter = AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow;
                route.IFFilter = AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW;
                Assert.Equal(-1, comp.GetStateFromHardware());
                comp.DoFreqRespCompensation(false);
                Assert.False(cal.CorrectionEnabled);
                Assert.Equal(-1, comp.CurrentState);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void T2StatesDecodeToPathStepGainAndAttenuationAndReadBackFromTheDemodRoute()
        {
            HardwareManager hwMgr = Rig.Build("t2stepcal");
            StringBuilder errors = new StringBuilder();
            hwMgr.RemoveHardware(new[] { "AifSignalRoute_0" }, errors);
            DemodRoute route = new DemodRoute();
            hwMgr.AddHardware(new LogicalMeasHW[] { route }, errors);
            Assert.Equal("", errors.ToString());
            Rig.Start(hwMgr);
            try
            {
                Dif40Calibration cal = Receiver(hwMgr);
                FeldsparT2DIF25FreqRespCompensator comp = (FeldsparT2DIF25FreqRespCompensator)hwMgr.GetHardware("FeldsparT2DIF25FreqRespCompensator");
                Gain stepGain = (Gain)hwMgr.GetHardware("AifStepGain");

                // Each state sets its path on the route and on the calibration, without dither,
                // and reads back from the hardware as itself.
                route.AifDitherMode = ADCDitherMode.On;
                for (int state = 0; state < 16; state++)
                {
                    bool dif10 = (state / 4) % 2 == 1;
                    comp.SetupHardwareFromState(state);
                    Assert.Equal(dif10 ? AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandDemod : AifSignalRouteEnums.AifSignalRouteSelectEnum.WideBandDemod, route.AifSignalRoute);
                    Assert.Equal(dif10 ? Dif40Calibration.Paths.Dif10MHz : Dif40Calibration.Paths.Dif25MHz, cal.Path);
                    Assert.Equal(state < 8 ? 10 : 0, stepGain.CurrentValueInDB);
                    Assert.Equal(ADCDitherMode.Off, route.AifDitherMode);
                    Assert.Equal(state, comp.GetStateFromHardware());
                    Assert.Equal(state, comp.GetStateFromString(comp.GenerateStringFromState(state)));
                }
                route.AifSignalRoute = AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept4;
                Assert.Equal(-1, comp.GetStateFromHardware());

                // Names: path, attenuation, then STEPGAIN or nothing.
                Assert.Equal(string.Format("DIF10 ATTEN-{0:F1} STEPGAIN", 1.0), comp.GenerateStringFromState(5));
                Assert.Equal(string.Format("DIF25 ATTEN-{0:F1} ", 1.0), comp.GenerateStringFromState(9));
                Assert.Equal("Not Defined", comp.GenerateStringFromState(16));
                Assert.Equal(-1, comp.GetStateFromString(string.Format("ATTEN-{0:F1} STEPGAIN", 1.0)));   // no path
                Assert.Equal(-1, comp.GetStateFromString(string.Format("DIF25 ATTEN-{0:F1}", 4.0)));     // beyond the attenuator
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void AnotherT2CompensatorOnTheReceiverMakesTheFirstWriteItsFilterAgain()
        {
            HardwareManager hwMgr = Rig.Start("t2stepcal");
            try
            {
                Dif40Calibration cal = Receiver(hwMgr);
                FeldsparT2DIF25FreqRespCompensator first = (FeldsparT2DIF25FreqRespCompensator)hwMgr.GetHardware("FeldsparT2DIF25FreqRespCompensator");
                FeldsparT2DIF25FreqRespCompensator second = (FeldsparT2DIF25FreqRespCompensator)hwMgr.GetHardware("SecondT2FreqRespCompensator");
                AbortHandler abort = new AbortHandler();
                first.LoadAdjustment(new double[] { 2.0 });
                first.DoStepCal(abort);
                second.LoadAdjustment(new double[] { 1.0 });
                second.DoStepCal(abort);
                first.SetupHardwareFromState(1);

                // Same state for both; each writes its own filter once the other has run.
                first.DoFreqRespCompensation(false);
                Assert.Same(first.StepCalFilter(1), cal.CorrectionFilter);
                second.DoFreqRespCompensation(false);
                Assert.Same(second.StepCalFilter(1), cal.CorrectionFilter);
                first.DoFreqRespCompensation(false);
                Assert.Same(first.StepCalFilter(1), cal.CorrectionFilter);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
