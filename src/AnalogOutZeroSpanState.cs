namespace HADS
{
    /// <summary>
    /// How the analog output behaves in zero span: driven as usual (Default), driven after a
    /// clean restart (Limited), not driven (Zero), or the state the analog demodulator sets up
    /// for its averaged output (MaxAveraged).
    /// </summary>
    public enum AnalogOutZeroSpanState
    {
        Default,
        Limited,
        Zero,
        MaxAveraged
    }
}
