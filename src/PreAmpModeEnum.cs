namespace HADS
{
    /// <summary>
    /// Preamp mode of a sweep segment as the economy gain compensator reads it; the numbers are
    /// those of the segment's PreAmpMode.
    /// </summary>
    public enum PreAmpModeEnum
    {
        PreAmpDisabled = (int)Agilent.Physics.PreAmpMode.Off
    }
}
