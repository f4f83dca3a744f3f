namespace Agilent.Physics
{
    /// <summary>
    /// Hardware setting shared by the HADS objects; the values are the ones the code names.
    /// The RFIO8 code uses the value as a port number 0..7; INVALID (-1) names no port.
    /// </summary>
    public enum ExternalSignalInput
    {
        INVALID = -1
    }
}
