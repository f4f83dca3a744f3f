namespace Agilent.Physics
{
    /// <summary>
    /// Hardware setting shared by the HADS objects; the values are the ones the code names.
    /// </summary>
    public enum TriggerModeEnum
    {
        All,
        FMT_Sense_Positive,
        First,
        FirstAndLastDesense,
        FreeRun,
        Immediate,
        ImmediateInternal,
        SelfArmAndGSweepInitiate
    }
}
