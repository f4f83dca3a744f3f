namespace Agilent.Physics
{
    /// <summary>
    /// Hardware setting shared by the HADS objects; the values are the ones the code names.
    /// </summary>
    public enum SharedCardCageTrigger
    {
        None,
        UNKNOWN,
        CCTRIG1,
        CCTRIG2,
        CT01,
        CT02,
        CardCageTrigger1,
        CardCageTrigger2,
        Destination,
        NoLine,
        SCCT_1,
        SCCT_2,
        SCCT_NONE,
        Source,
        TRIG_1,
        TRIG_2,
        Trigger1,
        Trigger1Out,
        Trigger2,
        Trigger2Out
    }
}
