namespace Agilent.Physics
{
    /// <summary>
    /// Hardware setting shared by the HADS objects; the values are the ones the code names.
    /// </summary>
    public enum TriggerOutType
    {
        None,
        Default,
        Arm,
        CpuOut,
        Disabled,
        FalseSweptBucket,
        FalseSweptBucket1,
        FalseSweptBucketLSB1,
        Idle0,
        Idle1,
        LocalCpuOutput,
        LocalGateArmNotSynched,
        LocalGateTriggerNotSynched,
        MeasArmIdle,
        MeasEnd,
        MeasPulseEnd,
        MeasPulseIdle,
        MeasPulseStart,
        MeasStart,
        MeasStartNow,
        MeasSync,
        Run0,
        Run1,
        S2wIntervalTrig,
        SoftWare,
        SweepEnd,
        SweepStart,
        SweepTrigIn,
        SyncTrigger,
        Trigger0,
        Trigger1,
        TriggerDisable,
        VideoTrigOut,
        WBIFFreqMaskReached
    }
}
