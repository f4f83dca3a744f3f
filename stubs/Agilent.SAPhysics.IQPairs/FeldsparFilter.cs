// Stand-in for the I/Q pairs library's hardbop table form of a filter's settings (outside HADS): each
// receiver API enum has a plain value type that a hardbop table entry carries, made from the enum by
// implicit conversion and keeping its number and name.
using Agilent.CommonBaseband.HWControl;

namespace Agilent.SAPhysics.IQPairs
{
    public static class FeldsparFilter
    {
        public struct FeldsparFilterModeEnum
        {
            private readonly int m_Value;
            private readonly string m_Name;

            private FeldsparFilterModeEnum(int value, string name)
            {
                m_Value = value;
                m_Name = name;
            }

            public int Value
            {
                get { return m_Value; }
            }

            public static implicit operator FeldsparFilterModeEnum(Filter.FilterModes value)
            {
                return new FeldsparFilterModeEnum((int)value, value.ToString());
            }

            public override string ToString()
            {
                return m_Name;
            }
        }

        public struct FeldsparFilterShapeEnum
        {
            private readonly int m_Value;
            private readonly string m_Name;

            private FeldsparFilterShapeEnum(int value, string name)
            {
                m_Value = value;
                m_Name = name;
            }

            public int Value
            {
                get { return m_Value; }
            }

            public static implicit operator FeldsparFilterShapeEnum(Filter.FilterShapes value)
            {
                return new FeldsparFilterShapeEnum((int)value, value.ToString());
            }

            public override string ToString()
            {
                return m_Name;
            }
        }
    }
}
