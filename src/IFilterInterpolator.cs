/*
 * Contract for a filter interpolator fed with step-calibration complex results. It interpolates or
 * builds coefficients for a sample rate Fs, checks test states, and reports output and coefficient
 * states, model error and the worst state.
 */
using System.Collections.Generic;
using Agilent.CommonBaseband.HWControl;

namespace HADS
{
    public interface IFilterInterpolator
    {
        List<int> GetOutputStates();

        List<int> GetCoeffGenStates();

        double GetModelError();

        int GetWorstErrorState();

        void SetZoneSize(int zoneSize);

        void Interpolate(StepCalComplexResult[] stepCalFilterTable);

        double CreateCoeffs(StepCalComplexResult[] stepCalFilterTable, double Fs);

        double CheckTestStates(StepCalComplexResult[] stepCalFilterTable, double Fs);
    }
}
