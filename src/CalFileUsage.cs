namespace HADS
{
    /// <summary>
    /// Cal file numbers the mmWave front end reads and writes through its own EEPROM records
    /// (the mmWave numbers that SAFrontEnd itself does not handle).
    /// </summary>
    public enum CalFileUsage
    {
        MixerBias = 294,
        LOPower = 295,
        LOFreqDefaults = 296,
        FEGainMultiplier = 297
    }
}
