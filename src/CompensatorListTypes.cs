namespace HADS
{
    public enum CompensatorListTypes
    {
        /// <summary>
        /// ElectricalAndMechanicalCompensation
        /// </summary>
        RFCompensation = 0,

        /// <summary>
        /// IF Compensation
        /// </summary>
        IFCompensation = 1,

        /// <summary>
        /// Gain Compensation
        /// </summary>
        GainCompensation = 2,

        /// <summary>
        /// Delay Compensation
        /// </summary>
        DelayCompensation = 3,

        /// <summary>
        /// TransformationCompensation
        /// </summary>
        TransformCompensation = 4,

        /// <summary>
        /// ExternalMixCompensation
        /// </summary>
        ExternalMixCompensation = 5,

        /// <summary>
        /// AdcCompensation
        /// </summary>
        AdcCompensation = 6,


        /// <summary>
        /// These members are 7 and 8. AllCompensation is a plain value above the others, not a
        /// combination of bits.
        /// </summary>
        ExternalUsbPreampCompensation = 7,
        AllCompensation = 8,

    }
}
