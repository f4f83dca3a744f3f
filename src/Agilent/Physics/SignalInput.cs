namespace Agilent.Physics
{
    /// <summary>
    /// Hardware setting shared by the HADS objects; the values are the ones the code names.
    /// </summary>
    public enum SignalInput
    {
        BESFixedFrequency,
        CalChoppingDifferenced,
        CalChoppingSensitivity,
        Calibrator,
        DirectIFInput250,
        ExternalMixing,
        FromElectricalAttenuator,
        FromPreamp,
        FromReferenceMixer,
        FromRfPreselector,
        FromUWPreamp,
        INPUT_7GHZLOPATH,
        INPUT_IFNOLO,
        INPUT_LO_IF_DIRECTOR,
        INPUT_RFPLUSPRESELECTOR,
        Input,
        Intern,
        IqInput,
        OneMinusTwo,
        OneMinusTwoplusThree,
        PlusOneMinusTwo,
        RFIO1,
        RFIO1Input,
        RFIO2,
        RFIO8Input,
        RFIO8RxInput,
        RFInput1,
        RFInputOutput2,
        RF_INPUT_NoNec,
        TwoMinusOne,
        TwoMinusOnePlusThree
    }
}
