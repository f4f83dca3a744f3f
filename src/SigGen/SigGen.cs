using System.Threading;


using Agilent.PhysicsServices;
using Agilent.SAPhysics;
using System.Collections.Generic;


namespace HADS.SigGen
{
    #region Enums

    /// <summary>
    /// Signal Generator
    /// </summary>
    public enum SigGenTransactionType
    {
        /// <summary>
        /// Implicit values 0 to 2.
        /// </summary>
        MXGEmulation,          // Exact emulation of MXG
        ListSequence,          // List Sequence
        PowerSearch,           // Power Search
    }

    public enum SigGenReturnCode
    {
        /// <summary>
        /// Success is 0, so a zero-initialised return code reads as success.
        /// </summary>
        Success,
        Failure,
        Aborted,
        Timeout,
        ResourceMissing,
        TransactionIdInvalid,
    }
    #endregion
} // namespace HADS.SigGen
