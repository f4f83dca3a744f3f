namespace Agilent.Physics
{
    /// <summary>
    /// Hardware setting shared by the HADS objects; the values are the ones the code names.
    /// </summary>
    public enum FrequencyReferenceLockStatus
    {
        FREQ_REF_LOCK_STATUS_NOT_CALIBRATED,
        FREQ_REF_LOCK_STATUS_TIMEOUT,
        FREQ_REF_LOCK_STATUS_UNLOCKED,
        Locked,
        SecondLO4800MHzLocked,
        SecondLO4800MHzUnlocked,
        Unlocked,
        VCXO100MHzLocked,
        VCXO100MHzUnlocked
    }
}
