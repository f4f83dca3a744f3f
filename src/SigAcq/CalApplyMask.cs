using System;

namespace HADS.SigAcq
{
    /// <summary>
    /// What a changed calibration needs to apply, as flags: the spectrum settings, or only the
    /// filter taps.
    /// </summary>
    [Flags]
    public enum CalApplyMask
    {
        SpectrumSettings = 0x1,
        AppliesToApplyTapsOnly = 0x2
    }
}
