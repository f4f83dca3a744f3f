namespace HADS
{
    /// <summary>
    /// LISN line (phase) selected through the user port.
    /// </summary>
    public enum UserPortLine
    {
        None,
        Neg,
        Pos,
        PosAndNeg,
        PosAndNeg2
    }
}
