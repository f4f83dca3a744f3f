// Stand-in for the I/Q pairs library's hardbop table form of the receiver's settings (outside HADS): each
// receiver API enum has a plain value type that a hardbop table entry carries, made from the enum by
// implicit conversion and keeping its number and name.
using Agilent.CommonBaseband.HWControl;

namespace Agilent.SAPhysics.IQPairs
{
    public static class FeldsparHardbopStateHolder
    {
        public struct FeldsparMuxConnectionsEnum
        {
            private readonly int m_Value;
            private readonly string m_Name;

            private FeldsparMuxConnectionsEnum(int value, string name)
            {
                m_Value = value;
                m_Name = name;
            }

            public int Value
            {
                get { return m_Value; }
            }

            public static implicit operator FeldsparMuxConnectionsEnum(MuxConnections value)
            {
                return new FeldsparMuxConnectionsEnum((int)value, value.ToString());
            }

            public override string ToString()
            {
                return m_Name;
            }
        }

        public struct FeldsparReceiverOptionsEnum
        {
            private readonly int m_Value;
            private readonly string m_Name;

            private FeldsparReceiverOptionsEnum(int value, string name)
            {
                m_Value = value;
                m_Name = name;
            }

            public int Value
            {
                get { return m_Value; }
            }

            public static implicit operator FeldsparReceiverOptionsEnum(ReceiverOptions value)
            {
                return new FeldsparReceiverOptionsEnum((int)value, value.ToString());
            }

            public override string ToString()
            {
                return m_Name;
            }
        }

        public struct FeldsparSyncModesEnum
        {
            private readonly int m_Value;
            private readonly string m_Name;

            private FeldsparSyncModesEnum(int value, string name)
            {
                m_Value = value;
                m_Name = name;
            }

            public int Value
            {
                get { return m_Value; }
            }

            public static implicit operator FeldsparSyncModesEnum(SyncModes value)
            {
                return new FeldsparSyncModesEnum((int)value, value.ToString());
            }

            public override string ToString()
            {
                return m_Name;
            }
        }

        public struct FeldsparSyncScopesEnum
        {
            private readonly int m_Value;
            private readonly string m_Name;

            private FeldsparSyncScopesEnum(int value, string name)
            {
                m_Value = value;
                m_Name = name;
            }

            public int Value
            {
                get { return m_Value; }
            }

            public static implicit operator FeldsparSyncScopesEnum(SyncScopes value)
            {
                return new FeldsparSyncScopesEnum((int)value, value.ToString());
            }

            public override string ToString()
            {
                return m_Name;
            }
        }
    }
}
