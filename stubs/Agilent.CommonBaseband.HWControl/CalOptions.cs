// Stand-in for the receiver API's step-calibration options (outside HADS). Bit 32 (no name) skips
// the check of the measured step against its limits.
using System;

namespace Agilent.CommonBaseband.HWControl
{
    [Flags]
    public enum CalOptions
    {
        compensatorStepUseRawFlag = 1,
        compensatorStepIncludeFilters = 2,
        compensatorStepZoomUp = 4,
        compensatorStepZoomDown = 8,
        compensatorStepOmitFirTaps = 16
    }
}
