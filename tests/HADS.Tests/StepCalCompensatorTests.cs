using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Agilent.CommonBaseband.DspLib;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>The step-cal IF correction of the wideband digital IF: the adjustment model from
    /// two zoomed steps, one measured correction filter per IF attenuator step, installed on the
    /// receiver's IF calibration.</summary>
    public class StepCalCompensatorTests
    {
        /// <summary>The wideband IF calibration the wideband receiver gave its receiver API at Init.</summary>
        private static WbdifCalibration Receiver(HardwareManager hwMgr)
        {
            return (WbdifCalibration)((ReceiverApiWrapper)hwMgr.GetHardware("FeldsparWBDIFReceiverApiWrapper")).Calibrator;
        }

        // Magnitude of a filter's response at FFT bin k.
        private static double Gain(StepCalComplexResult filter, int k)
        {
            int n = filter.Coefficients.Length;
            double re = 0, im = 0;
            for (int i = 0; i < n; i++)
            {
                double a = -2 * Math.PI * k * i / n;
                re += filter.Coefficients[i].re * Math.Cos(a) - filter.Coefficients[i].im * Math.Sin(a);
                im += filter.Coefficients[i].re * Math.Sin(a) + filter.Coefficients[i].im * Math.Cos(a);
            }
            return Math.Sqrt(re * re + im * im);
        }

        [Fact]
        public void StepCalMeasuresEachAttenuatorStateAndInstallsItsFilterOnTheReceiver()
        {
            HardwareManager hwMgr = Rig.Start("stepcal");
            try
            {
                WbdifCalibration cal = Receiver(hwMgr);
                FeldsparWBDIFIfFreqRespCompensator comp = (FeldsparWBDIFIfFreqRespCompensator)hwMgr.GetHardware("FeldsparWBDIFIfFreqRespCompensator");
                Gain atten = (Gain)hwMgr.GetHardware("WideBandAifVarAttenuator");
                AbortHandler abort = new AbortHandler();
                Assert.Equal(4, comp.CompensatorStates);                   // 0 to 6 dB in 2 dB steps

                // Adjustment model: zoomed-up step, zoomed-down step, validation step. The ideal
                // path gives equal steps: a flat model (1, 0, ...) that validates exactly.
                comp.DoFirstModelStep(0, abort);
                comp.DoSecondModelStep(abort);
                comp.DoFirstModelStep(1, abort);
                Assert.True(comp.DoStepCalAdjustment(abort));
                Assert.Equal(1.0, comp.AdjustmentModelStepRatio, 12);
                Assert.Equal(1.0, comp.CalculatedAdjustmentModel[0], 12);
                Assert.Equal(0.0, comp.CalculatedAdjustmentModel[1], 12);
                Assert.Equal(0.0, comp.AdjustmentModelValidationError, 12);

                comp.LoadAdjustment(comp.CalculatedAdjustmentModel);
                Assert.Equal("Executing standard Step Cal.\n", comp.DoStepCal(abort));
                Assert.Equal(6, atten.CurrentValueInDB);                   // left at the last state
                for (int state = 0; state < 4; state++)
                {
                    StepCalComplexResult filter = comp.StepCalFilter(state);
                    Assert.Equal(256.0, filter.Delay);
                    Assert.Equal(1.0, filter.StepMagnitude, 12);
                    Assert.Equal(1.0, filter.Coefficients[256].re, 12);
                }

                // The filter of the attenuator's state goes onto the receiver.
                atten.CurrentValueInDB = 2;
                comp.DoFreqRespCompensation(false);
                Assert.Same(comp.StepCalFilter(1), cal.CorrectionFilter);
                Assert.True(cal.CorrectionEnabled);
                Assert.Equal(1, comp.CurrentState);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
            [Fact]
        public void LoadedAdjustmentShapesTheFiltersAndOnlyChangedFiltersAreRewritten()
        {
            HardwareManager hwMgr = Rig.Start("stepcal");
            string dir = Path.Combine(Path.GetTempPath(), "StepCal" + Guid.NewGuid().ToString("N"));
            string cwd = Environment.CurrentDirectory;
            try
            {
                WbdifCalibration cal = Receiver(hwMgr);
                FeldsparWBDIFIfFreqRespCompensator comp = (FeldsparWBDIFIfFreqRespCompensator)hwMgr.GetHardware("FeldsparWBDIFIfFreqRespCompensator");
                Gain atten = (Gain)hwMgr.GetHardware("WideBandAifVarAttenuator");
                AbortHandler abort = new AbortHandler();

                // No adjustment model: the states are set up but nothing is measured.
                comp.DoStepCal(abort);
                Assert.Null(comp.StepCalFilter(0));
                comp.DoFreqRespCompensation(false);
                Assert.False(cal.CorrectionEnabled);

                // An adjustment of 2 over the 64 passband bins: each filter doubles the passband
                // (0 Hz included) and leaves the rest of the band alone.
                comp.LoadAdjustment(new double[] { 2.0 });
                comp.DoStepCal(abort);
                StepCalComplexResult filter = comp.StepCalFilter(3);
                Assert.Equal(2.0, filter.StepMagnitude, 12);
                Assert.Equal(2.0, Gain(filter, 31), 9);
                Assert.Equal(1.0, Gain(filter, 100), 9);

                // Written once per state change; switched on again on every call.
                atten.CurrentValueInDB = 6;
                comp.DoFreqRespCompensation(false);
                Assert.Same(filter, cal.CorrectionFilter);
                cal.SetCorrectionFilter(null);
                cal.CorrectionEnabled = false;
                comp.DoFreqRespCompensation(false);
                Assert.Null(cal.CorrectionFilter);
                Assert.True(cal.CorrectionEnabled);
                comp.CompensationState = false;
                Assert.False(cal.CorrectionEnabled);

                // States by name: the attenuation of the step.
                Assert.Equal(string.Format("ATTEN-{0:F1}", 4.0), comp.GenerateStringFromState(2));
                Assert.Equal(2, comp.GetStateFromString(comp.GenerateStringFromState(2)));
                Assert.Equal("Not Defined", comp.GenerateStringFromState(4));
                Assert.Equal(-1, comp.GetStateFromString("ATTEN-8"));

                // An overload with no fallback interpolator stops the step cal.
                comp.ForceFallBack = true;
                Assert.Throws<ApplicationException>(() => comp.DoStepCal(abort));
                comp.ForceFallBack = false;

                // When debugging, the two model steps are written beside the correction's name.
                Directory.CreateDirectory(dir);
                Environment.CurrentDirectory = dir;
                comp.SaveAdjustmentResult = true;
                comp.DoFirstModelStep(0, abort);
                comp.DoSecondModelStep(abort);
                foreach (string name in new[] { "_FistStepData", "_FistStepResp", "_SecondStepData", "_SecondStepResp" })
                    Assert.True(File.Exists(Path.Combine(dir, "WBDIFIf" + name + ".xml")), name);
                using (StreamReader reader = new StreamReader(Path.Combine(dir, "WBDIFIf_FistStepResp.xml")))
                {
                    StepCalComplexResult saved = (StepCalComplexResult)new XmlSerializer(typeof(StepCalComplexResult)).Deserialize(reader);
                    Assert.Equal(comp.RespUp.Delay, saved.Delay);
                    Assert.Equal(comp.RespUp.Coefficients.Length, saved.Coefficients.Length);
                }
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void InterpolatedStepCalMeasuresOnlyTheRequiredStatesAndTheExtendedBandRecomputesThem()
        {
            HardwareManager hwMgr = Rig.Start("stepcal");
            try
            {
                WbdifCalibration cal = Receiver(hwMgr);
                cal.AdcSampleRate = 4e8;
                cal.SetFlatBw(1.4e8);
                FeldsparWBDIFIfFreqRespCompensator standard = (FeldsparWBDIFIfFreqRespCompensator)hwMgr.GetHardware("FeldsparWBDIFIfFreqRespCompensator");
                FeldsparWBDIFExtendedIfFreqRespCompensator comp = (FeldsparWBDIFExtendedIfFreqRespCompensator)hwMgr.GetHardware("FeldsparWBDIFExtendedIfFreqRespCompensator");
                AbortHandler abort = new AbortHandler();

                // With a healthy interpolator (states 1 and 2 made from 0 and 3) only states 0 and
                // 3 are measured.
                comp.AlignAllStates = false;
                comp.StoreRawStepCalResults = true;
                comp.LoadAdjustment(new double[] { 2.0 });
                FilterInterpolatorManager model = (FilterInterpolatorManager)hwMgr.GetHardware("IFFilterInterpolator");
                Assert.Equal("Executing Interpolator.\n" + string.Format("Normal interpolator execution -- {0:F4} dB.\n", model.Error), comp.DoStepCal(abort));
                Assert.Equal(new[] { 0, 3 }, new List<int>(comp.RawStepCalResults.Keys).ToArray());
                for (int state = 0; state < 4; state++)
                    Assert.Equal(2.0, comp.StepCalFilter(state).StepMagnitude, 9);
                // 140 MHz flat at 400 MHz: 179 of 512 bins adjusted; bin 100 is outside.
                Assert.Equal(1.0, Gain(comp.StepCalFilter(0), 100), 9);

                // Extended to 200 MHz (256 bins) the stored steps are recomputed, the flat bandwidth
                // is put back and the raw steps are used up.
                comp.CurrentState = 0;
                Assert.True(comp.ExtendStepCal(comp.RawStepCalResults));
                Assert.Equal(2.0, Gain(comp.StepCalFilter(3), 100), 9);
                Assert.Equal(-1, comp.CurrentState);
                Assert.Equal(1.4e8, cal.GetFlatBw());
                Assert.Empty(comp.RawStepCalResults);

                // The extended model comes from the standard compensator's model steps, only while
                // it validated within its threshold.
                standard.DoFirstModelStep(0, abort);
                standard.DoSecondModelStep(abort);
                standard.DoFirstModelStep(1, abort);
                standard.DoStepCalAdjustment(abort);
                standard.AdjustmentValidationThreshold = -0.1;
                Assert.False(comp.ExtendAdjustmentModel(standard));
                Assert.Null(comp.CalculatedAdjustmentModel);
                standard.AdjustmentValidationThreshold = 0;
                Assert.True(comp.ExtendAdjustmentModel(standard));
                Assert.Equal(1.0, comp.CalculatedAdjustmentModel[0], 12);
                Assert.Equal(1.4e8, cal.GetFlatBw());
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
