// Stand-in for the I/Q pairs library's hardbop table form of a channel's accumulation (outside HADS): each
// receiver API enum has a plain value type that a hardbop table entry carries, made from the enum by
// implicit conversion and keeping its number and name.
using Agilent.CommonBaseband.HWControl;

namespace Agilent.SAPhysics.IQPairs
{
    public static class FeldsparAccumulation
    {
        public struct FeldsparAccumulationModeEnum
        {
            private readonly int m_Value;
            private readonly string m_Name;

            private FeldsparAccumulationModeEnum(int value, string name)
            {
                m_Value = value;
                m_Name = name;
            }

            public int Value
            {
                get { return m_Value; }
            }

            public static implicit operator FeldsparAccumulationModeEnum(AccumulationModes value)
            {
                return new FeldsparAccumulationModeEnum((int)value, value.ToString());
            }

            public override string ToString()
            {
                return m_Name;
            }
        }
    }
}
