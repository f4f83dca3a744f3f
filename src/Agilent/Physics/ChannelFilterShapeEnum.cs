namespace Agilent.Physics
{
    /// <summary>
    /// Hardware setting shared by the HADS objects; the values are the ones the code names.
    /// </summary>
    public enum ChannelFilterShapeEnum
    {
        None,
        Butterworth,
        Bypass,
        Custom,
        FIRUser,
        Gaussian,
        NoFilter,
        custom,
        flat,
        gaussian,
        kaiser,
        none,
        raisedCosine,
        rectangular,
        rootRaisedCosine
    }
}
