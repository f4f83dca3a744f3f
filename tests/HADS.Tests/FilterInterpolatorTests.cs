using System;
using System.Collections.Generic;
using Agilent.CommonBaseband.DspLib;
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>The IF correction-filter model that derives unmeasured attenuator states from measured ones.</summary>
    public class FilterInterpolatorTests
    {
        // The model (IFFilterInterpolatorModel): one zone of 4 states, one linear interpolator
        // making states 1 and 2 from states 0 and 3 with weights (0.5, 0.5) and (0.25, 0.75).
        private static readonly Complex[] A = Taps(1.0, 0.4, -0.2, 0.1, 0.05, -0.3, 0.2, 0.6);
        private static readonly Complex[] B = Taps(0.2, -0.7, 0.9, 0.3, -0.1, 0.4, 0.8, -0.5);

        private static Complex[] Taps(params double[] re)
        {
            Complex[] c = new Complex[re.Length];
            for (int i = 0; i < re.Length; i++)
                c[i] = new Complex(re[i], 0.3 * re[(i + 3) % re.Length]);
            return c;
        }

        private static Complex[] Mix(Complex wa, Complex wb)
        {
            Complex[] c = new Complex[A.Length];
            for (int i = 0; i < c.Length; i++)
                c[i] = A[i] * wa + B[i] * wb;
            return c;
        }

        private static StepCalComplexResult[] Table(Complex[] s1, Complex[] s2)
        {
            return new StepCalComplexResult[]
            {
                new StepCalComplexResult(A, 0.7, 3.0),
                new StepCalComplexResult(s1, 0, 0),
                new StepCalComplexResult(s2, 0, 0),
                new StepCalComplexResult(B, 0.9, 4.0),
            };
        }

        private static void AssertTaps(Complex[] expected, Complex[] actual)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++)
            {
                Assert.Equal(expected[i].re, actual[i].re, 9);
                Assert.Equal(expected[i].im, actual[i].im, 9);
            }
        }

        [Fact]
        public void ModelDerivesUnmeasuredStatesAndIsRefittedFromMeasuredOnes()
        {
            HardwareManager hwMgr = Rig.Start("filterinterp");
            FilterInterpolatorManager model = (FilterInterpolatorManager)hwMgr.GetHardware("IFFilterInterpolator");
            Assert.True(model.Valid);
            Assert.True(model.Healthy);
            Assert.Equal(new[] { 0, 3 }, model.GetRequiredStates(4));
            Assert.Equal(new[] { 1, 2 }, model.GetOutputStates(4));
            Assert.Equal(3, model.GetHighestSNRState(4));
            int[] inputs = null, outputs = null;                      // the helper hands the same indices back
            FilterInterpolatorHelper.SetZoneSize(4, 0, new[] { 0, 0 }, new[] { 0, 3 }, ref inputs, new[] { 0, 0 }, new[] { 1, 2 }, ref outputs);
            Assert.Equal(new[] { 0, 3 }, inputs);
            Assert.Equal(new[] { 1, 2 }, outputs);

            StepCalComplexResult[] table = Table(null, null);
            model.Interpolate(table);
            AssertTaps(Mix(new Complex(0.5, 0), new Complex(0.5, 0)), table[1].Coefficients);
            AssertTaps(Mix(new Complex(0.25, 0), new Complex(0.75, 0)), table[2].Coefficients);
            Assert.Equal(0.7, table[2].StepMagnitude);               // taken from the first input state
            Assert.Equal(3.0, table[2].Delay);

            // Measured states made with other (complex) weights: the least-squares fit finds them,
            // and the next interpolation uses them.
            Complex w1 = new Complex(0.3, 0.1), w2 = new Complex(0.6, -0.2);
            double error = model.CreateCoeffs(Table(Mix(w1, w2), Mix(w2, w1)), new List<int> { 0, 1, 2, 3 }, 1.0);
            Assert.True(error < 1e-6);
            StepCalComplexResult[] again = Table(null, null);
            model.Interpolate(again);
            AssertTaps(Mix(w1, w2), again[1].Coefficients);
            AssertTaps(Mix(w2, w1), again[2].Coefficients);
            BasicCalFile file = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("IFFilterInterpolatorModel");
            Assert.Equal(DateTime.Today.Year, (int)file[1]);
            Assert.Equal(0.3, file[25 + 13 + 8 + 3], 9);              // first weight of output 1, written back

            // Without every state of the fit measured, nothing is refitted.
            Assert.Equal(model.Error, model.CreateCoeffs(Table(Mix(w2, w2), Mix(w2, w2)), new List<int> { 0, 3 }, 1.0));

            // Put the model of the file back.
            model.CreateCoeffs(Table(Mix(new Complex(0.5, 0), new Complex(0.5, 0)), Mix(new Complex(0.25, 0), new Complex(0.75, 0))),
                               new List<int> { 0, 1, 2, 3 }, 1.0);
            Assert.Equal(0.5, file[25 + 13 + 8 + 3], 9);
        }

        [Fact]
        public void HealthFollowsTheErrorBudgetAndTheAgeOfTheModel()
        {
            HardwareManager hwMgr = Rig.Start("filterinterp");
            FilterInterpolatorManager model = (FilterInterpolatorManager)hwMgr.GetHardware("IFFilterInterpolator");
            BasicCalFile file = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("IFFilterInterpolatorModel");
            double error = file[6], year = file[1], interval = file[4];
            try
            {
                file[6] = 0.5;                                        // error must stay below the budget (0.5)
                Assert.False(model.Healthy);
                file[6] = 0.49;
                Assert.True(model.Healthy);
                file[1] = DateTime.Today.Year - 2;
                file[4] = 365;                                        // model older than its interval
                Assert.False(model.Healthy);
                file[7] = 0;                                          // no budget: always healthy
                Assert.True(model.Healthy);
                Assert.True(model.CheckTestStates(Table(null, null), 1.0));
                file[7] = 0.5;

                // An interpolator type the manager does not know stops the rebuild. (The first
                // subscriber to the shared file throws; that may be a manager of an earlier test.)
                file[21] = 7;
                Exception e = Assert.Throws<Exception>(() => file[5] = 1);
                Assert.Contains("unknown filter type", e.Message);
            }
            finally
            {
                file[21] = 0;
                file[5] = 1;
                file[6] = error;
                file[1] = year;
                file[4] = interval;
                file[7] = 0.5;
            }
            Assert.True(model.Valid);
        }
    }
}
