namespace HADS.SigGen
{
    /// <summary>Commands to the source play engine.</summary>
    public enum SourceCommand
    {
        Stop
    }
}
