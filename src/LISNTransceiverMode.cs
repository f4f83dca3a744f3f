namespace HADS
{
    /// <summary>
    /// Use of a user port transceiver: power for the LISN or data lines.
    /// </summary>
    public enum LISNTransceiverMode
    {
        Power,
        Data
    }
}
