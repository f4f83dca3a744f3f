/*
 * Classifies compensators by the stage they correct, and by whether hardware or software applies
 * the correction.
 */
namespace HADS.CompensatorAttributeType
{
    #region Enumerations

    public enum CompensatorType
    {
        RFCompensator = 0,      // 0, 0x00
        IFCompensator = 1,      // 1, 0x01
        GainCompensator = 2,    // 2, 0x02
        DelayCompensator = 3,   // 3, 0x03
        TransformCompensator = 4, //4, 0x04   
        ExternalMixCompensator = 5, //5, 0x05
        AdcCompensator = 6,  //6, 0x06
        ExternalUsbPreampCompensator = 7,  //7, 0x07
        /// <summary>
        /// UnknownCompensator is the last value, 8; the trailing comments give each value in
        /// decimal and hex.
        /// </summary>
        UnknownCompensator = 8,    // 8, 0x08
    }


    public enum CompensatorImplementationType
    {
        HardwareCompensation = 0,     
        SoftwareCompensation = 1,
        UnknownCompensation = 2,
    }
    #endregion
}
