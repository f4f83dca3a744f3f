namespace HADS
{
    /// <summary>
    /// Second LO of the lite boards: a PLL synthesizer programmed through a command latch that
    /// takes one command word per write, plus the diagnostic ADC mux of the second LO. It has no
    /// DRO, output amplifiers or ALC pots, so it binds only the command latch and the diagnostic
    /// latches; the PLL controllers derived from it program the synthesizer in Init and in
    /// SetupSecondLOFreq. It is a SecondLO, so the objects that look up "SecondLO" tune it too.
    /// </summary>
    public class SecondLOLite : SecondLO
    {
        /// <summary>Command word latch of the PLL synthesizer.</summary>
        public ManagedLatch RFSecondLOPLLCommandLatch;

        public SecondLOLite()
        {
        }

        public override void Bind(HardwareManager hwMgr)
        {
            RFSecondLOPLLCommandLatch.Bind(hwMgr);
            DiagMuxLatch.Bind(hwMgr);
            DiagADCChan1Latch.Bind(hwMgr);
            DiagADCChan3Latch.Bind(hwMgr);
        }
    }
}
