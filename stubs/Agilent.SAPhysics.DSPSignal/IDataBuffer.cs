// Stand-in for the DSP signal library's data buffer view (outside HADS): the backing array of a
// signal and the run of it that holds the signal's points.
using System;

namespace Agilent.SAPhysics.DSPSignal
{
    public interface IDataBuffer
    {
        Array Buffer { get; }

        int Offset { get; }

        int Length { get; }

        /// <summary>The element type of Buffer.</summary>
        DataType DataType { get; }
    }
}
