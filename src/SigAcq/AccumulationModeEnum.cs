using Agilent.CommonBaseband.HWControl;

namespace HADS.SigAcq
{
    /// <summary>
    /// Accumulation modes as the acquisition configs name them: the receiver channel's own modes,
    /// where None and Off both mean that no accumulation is done.
    /// </summary>
    public static class AccumulationModeEnum
    {
        public const AccumulationModes None = AccumulationModes.Off;
        public const AccumulationModes Off = AccumulationModes.Off;
    }
}
