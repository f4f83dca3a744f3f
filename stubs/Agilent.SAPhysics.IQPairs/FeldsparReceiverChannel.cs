// Stand-in for the I/Q pairs library's hardbop table form of a receiver channel's settings (outside HADS): each
// receiver API enum has a plain value type that a hardbop table entry carries, made from the enum by
// implicit conversion and keeping its number and name.
using Agilent.CommonBaseband.HWControl;

namespace Agilent.SAPhysics.IQPairs
{
    public static class FeldsparReceiverChannel
    {
        public struct FeldsparDataSelectionEnum
        {
            private readonly int m_Value;
            private readonly string m_Name;

            private FeldsparDataSelectionEnum(int value, string name)
            {
                m_Value = value;
                m_Name = name;
            }

            public int Value
            {
                get { return m_Value; }
            }

            public static implicit operator FeldsparDataSelectionEnum(ReceiverChannel.DataSelection value)
            {
                return new FeldsparDataSelectionEnum((int)value, value.ToString());
            }

            public override string ToString()
            {
                return m_Name;
            }
        }

        public struct FeldsparDataTypesEnum
        {
            private readonly int m_Value;
            private readonly string m_Name;

            private FeldsparDataTypesEnum(int value, string name)
            {
                m_Value = value;
                m_Name = name;
            }

            public int Value
            {
                get { return m_Value; }
            }

            public static implicit operator FeldsparDataTypesEnum(ReceiverChannel.DataTypes value)
            {
                return new FeldsparDataTypesEnum((int)value, value.ToString());
            }

            public override string ToString()
            {
                return m_Name;
            }
        }

        public struct FeldsparDataSizesEnum
        {
            private readonly int m_Value;
            private readonly string m_Name;

            private FeldsparDataSizesEnum(int value, string name)
            {
                m_Value = value;
                m_Name = name;
            }

            public int Value
            {
                get { return m_Value; }
            }

            public static implicit operator FeldsparDataSizesEnum(ReceiverChannel.DataSizes value)
            {
                return new FeldsparDataSizesEnum((int)value, value.ToString());
            }

            public override string ToString()
            {
                return m_Name;
            }
        }

        public struct FeldsparTriggerSlopesEnum
        {
            private readonly int m_Value;
            private readonly string m_Name;

            private FeldsparTriggerSlopesEnum(int value, string name)
            {
                m_Value = value;
                m_Name = name;
            }

            public int Value
            {
                get { return m_Value; }
            }

            public static implicit operator FeldsparTriggerSlopesEnum(TriggerSlopes value)
            {
                return new FeldsparTriggerSlopesEnum((int)value, value.ToString());
            }

            public override string ToString()
            {
                return m_Name;
            }
        }

        public struct FeldsparTriggerSourcesEnum
        {
            private readonly int m_Value;
            private readonly string m_Name;

            private FeldsparTriggerSourcesEnum(int value, string name)
            {
                m_Value = value;
                m_Name = name;
            }

            public int Value
            {
                get { return m_Value; }
            }

            public static implicit operator FeldsparTriggerSourcesEnum(ReceiverChannel.TriggerSources value)
            {
                return new FeldsparTriggerSourcesEnum((int)value, value.ToString());
            }

            public override string ToString()
            {
                return m_Name;
            }
        }

        public struct FeldsparTriggerModesEnum
        {
            private readonly int m_Value;
            private readonly string m_Name;

            private FeldsparTriggerModesEnum(int value, string name)
            {
                m_Value = value;
                m_Name = name;
            }

            public int Value
            {
                get { return m_Value; }
            }

            public static implicit operator FeldsparTriggerModesEnum(ReceiverChannel.TriggerModes value)
            {
                return new FeldsparTriggerModesEnum((int)value, value.ToString());
            }

            public override string ToString()
            {
                return m_Name;
            }
        }
    }
}
