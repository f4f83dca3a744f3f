using Agilent.Physics;

namespace HADS.SigAcq
{
    /// <summary>
    /// Trigger sources the acquisition generators test a trigger configuration for, as the
    /// TriggerSource values of SacqTriggerConfig.TriggerType.
    /// </summary>
    public static class TriggerType
    {
        public const TriggerSource Video = TriggerSource.Video;
    }
}
