namespace Agilent.Physics
{
    /// <summary>
    /// Hardware setting shared by the HADS objects; the values are the ones the code names.
    /// </summary>
    public enum GateMethod
    {
        None,
        Internal,
        AutoGate,
        Backup,
        Continuous,
        GateMethodFree,
        GateMethodQualified,
        Gated,
        HardwareGate,
        LO,
        LoGating,
        ManualGate,
        Pulsed,
        Software,
        Source,
        Sweep,
        Ungated,
        gateMethodEdge,
        // The gated count of the frequency counter names the edge-triggered gate this way.
        GateMethodOn = gateMethodEdge,
        // The default of a gate configuration, which the alignments keep: no gating, which the
        // digital IF gate sets up as GateMethodFree.
        Analog = GateMethodFree
    }
}
