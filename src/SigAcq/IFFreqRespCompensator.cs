using System;

namespace HADS.SigAcq
{
    /// <summary>
    /// Compensator of the IF frequency response, found under the name "IFFreqRespCompensator".
    /// The switching-gain alignments keep it to hold its correction still while they measure.
    /// </summary>
    public abstract class IFFreqRespCompensator : Compensator
    {
    }
}
