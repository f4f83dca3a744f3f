namespace HADS
{
    /// <summary>
    /// Signal the IF mux routes to its RF burst trigger output, written as the mux select code.
    /// The callers name the off state and the two card-cage lines in several ways; each spelling
    /// of one state is the same code.
    /// </summary>
    public enum IFMuxRFBurstTrigOut
    {
        Off = 0,
        DISABLED = Off,
        CardCageTrigger1 = 1,
        MuxOutTrigger1 = CardCageTrigger1,
        CARDCAGE_PIN1_OUT = CardCageTrigger1,
        CardCageTrigger2 = 2,
        MuxOutTrigger2 = CardCageTrigger2,
        CARDCAGE_PIN5_OUT = CardCageTrigger2,
        SweepGateTrigOut = 3
    }
}
