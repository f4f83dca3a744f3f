namespace HADS
{
    /// <summary>
    /// Entries of a first LO's capability strings (Synthesizer.m_Capabilities): the control code
    /// revision and phase-noise grade ("VCO_PN1"), the LO power modes ("FixedTuned,Swept") and the
    /// LO sweep modes ("SLW,SLN").
    /// </summary>
    public enum Capabilities
    {
        LOControlCodeRevision = 0,
        LOPowerMode = 1,
        LOSweepMode = 2
    }
}
