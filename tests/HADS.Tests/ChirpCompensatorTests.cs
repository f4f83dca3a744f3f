using Agilent.CommonBaseband.DspLib;
using Agilent.CommonBaseband.HWControl;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>The chirp-cal IF correction of the wideband digital IF, one filter per IF attenuator step.</summary>
    public class ChirpCompensatorTests
    {
        private static Complex[] Flat(double gain, int bins)
        {
            Complex[] response = new Complex[bins];
            for (int i = 0; i < bins; i++)
                response[i] = new Complex(gain, 0.0);
            return response;
        }

        [Fact]
        public void EachAttenuatorStepInstallsItsOwnInverseFilterOnceEveryStepHasOne()
        {
            HardwareManager hwMgr = Rig.Start("chirpcal");
            try
            {
                FeldsparWBDIFChirpIfFreqRespCompensator comp =
                    (FeldsparWBDIFChirpIfFreqRespCompensator)hwMgr.GetHardware("FeldsparWBDIFChirpIfFreqRespCompensator");
                ReceiverApiWrapper wrapper = (ReceiverApiWrapper)hwMgr.GetHardware("FeldsparWBDIFReceiverApiWrapper");
                Gain atten = (Gain)hwMgr.GetHardware("WideBandAifVarAttenuator");
                IFCalibration cal = new IFCalibration();
                wrapper.Calibrator = cal;

                comp.CurrentFrequencyBand = MixFreqBandRouteSelectEnum.RFBand0;
                comp.CreateCorrectionContainer();
                Assert.Equal(4, comp.NumberOfStates);              // 0 to 6 dB in 2 dB steps
                for (int state = 0; state < 3; state++)
                    comp.SetCorrection(state, comp.CalculateCorrectionFilter(Flat(state + 1.0, 8)));

                // Three of four steps: no correction yet.
                cal.CorrectionEnabled = true;
                comp.DoFreqRespCompensation();
                Assert.False(cal.CorrectionEnabled);
                Assert.Equal(-1, comp.CurrentState);

                comp.SetCorrection(3, comp.CalculateCorrectionFilter(Flat(4.0, 8)));
                atten.CurrentValueInDB = 4;
                comp.DoFreqRespCompensation();
                Assert.True(cal.CorrectionEnabled);
                Assert.Equal(2, comp.CurrentState);
                // A flat gain of 3 is undone by a single tap of 1/3 at half the filter length.
                StepCalComplexResult filter = cal.CorrectionFilter;
                Assert.Equal(4.0, filter.Delay);
                Assert.Equal(1.0 / 3.0, filter.StepMagnitude, 12);
                for (int i = 0; i < 8; i++)
                    Assert.Equal(i == 4 ? 1.0 / 3.0 : 0.0, filter.Coefficients[i].re, 12);

                // A band without corrections of its own falls back to the highest band that has them.
                comp.CurrentFrequencyBand = MixFreqBandRouteSelectEnum.RFBand2;
                Assert.True(comp.ValidCorrections);

                // Switching compensation off takes the filter out at once.
                comp.CompensationState = false;
                Assert.False(cal.CorrectionEnabled);
                Assert.Equal(-1, comp.CurrentState);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
