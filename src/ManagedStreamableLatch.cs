/*
 * Wraps a ManagedLatch so each write takes one of two paths. When the shared SourceApiWrapper
 * reports control stream mode, the value goes through AddToStream as a SlugBus write on the
 * TxFpga. Otherwise it is set directly on the latch, optionally skipping writes that would not
 * change it. Bind must run before any Set: it fetches the SourceApiWrapper once for all instances
 * and binds the inner latch. Each Set holds the stream mode lock from the mode check until after
 * the write, so the mode cannot change in between.
 */
using System;

namespace HADS
{
    public class ManagedStreamableLatch
    { 
        private string m_Name;
        private ManagedLatch m_Latch;
        /// <summary>
        /// Static, so the first Bind of any instance sets it, and later Bind calls keep it even
        /// when given another HardwareManager.
        /// </summary>
        private static SourceApiWrapper m_sourceApi;
        /// <summary>
        /// The inner latch exists from construction, but Set throws NullReferenceException until
        /// some instance has called Bind.
        /// </summary>
        public ManagedStreamableLatch()
        {
            m_Latch = new ManagedLatch();
        }

        public void Bind(HardwareManager hwMgr)
        {
            if (m_sourceApi == null)
            {
                m_sourceApi = (SourceApiWrapper)hwMgr.GetHardware("SourceApiWrapper");
            }
            m_Latch.Bind(hwMgr);
        }

        /// <summary>
        /// forceWrite has no default in this byte overload, while the other Set overloads default
        /// it to true.
        /// </summary>
        public void Set(Byte val, bool forceWrite)
        {
            try
            {
                m_sourceApi.LockControlStreamMode();

                // In stream mode forceWrite is ignored and the value always goes to AddToStream.
                if (m_sourceApi.GetCurrentControlStreamMode())
                {
                    AddToStream((UInt32)val);
                }
                else
                {
                    // With forceWrite false, the latch's current value is read back first. For
                    // example, old 5 and val 5 writes nothing, while old 5 and val 6 writes 6.
                    if (!forceWrite)
                    {
                        byte old = 0;
                        m_Latch.Get(ref old);
                        if (old != val)
                            m_Latch.Set(val);
                    }
                    else
                    {
                        m_Latch.Set(val);
                    }

                }
            }
            finally
            {
                // Releases the lock on every exit, including when AddToStream or the latch throws.
                m_sourceApi.UnlockControlStreamMode();
            }
        }

        /// <summary>
        /// Same flow as the byte overload for 16-bit values; in stream mode they are widened to
        /// UInt32.
        /// </summary>
        public void Set(ushort val, bool forceWrite = true)
        {
            try
            {
                m_sourceApi.LockControlStreamMode();

                if (m_sourceApi.GetCurrentControlStreamMode())
                {
                    AddToStream((UInt32)val);
                }
                else
                {
                    if (!forceWrite)
                    {
                        UInt16 old = 0;
                        m_Latch.Get(ref old);
                        if (old != val)
                            m_Latch.Set(val);
                    }
                    else
                    {
                        m_Latch.Set(val);
                    }

                }
            }
            finally
            {
                m_sourceApi.UnlockControlStreamMode();
            }
        }

        /// <summary>
        /// Same flow for 32-bit values.
        /// </summary>
        public void Set(uint val, bool forceWrite = true)
        {
            try
            {
                m_sourceApi.LockControlStreamMode();

                if (m_sourceApi.GetCurrentControlStreamMode())
                {
                    AddToStream((UInt32)val);
                }
                else
                {
                    if (!forceWrite)
                    {
                        UInt32 old = 0;
                        m_Latch.Get(ref old);
                        if (old != val)
                            m_Latch.Set(val);
                    }
                    else
                    {
                        m_Latch.Set(val);
                    }
                }
            }
            finally
            {
                m_sourceApi.UnlockControlStreamMode();
            }
        }

        /// <summary>
        /// Casting a negative int keeps its bit pattern, so -1 streams as 0xFFFFFFFF.
        /// </summary>
        public void Set(int val, bool forceWrite = true)
        {
            try
            {
                m_sourceApi.LockControlStreamMode();

                if (m_sourceApi.GetCurrentControlStreamMode())
                {
                    AddToStream((UInt32)val);
                }
                else
                {
                    if (!forceWrite)
                    {
                        int old = 0;
                        m_Latch.Get(ref old);
                        if (old != val)
                            m_Latch.Set(val);
                    }
                    else
                    {
                        m_Latch.Set(val);
                    }
                }
            }
            finally
            {
                m_sourceApi.UnlockControlStreamMode();
            }
        }

        /// <summary>
        /// The ulong overload streams through the 64-bit AddToStream, which accepts only
        /// CRFSPresto64 latches.
        /// </summary>
        public void Set(ulong val, bool forceWrite = true)
        {
            try
            {
                m_sourceApi.LockControlStreamMode();

                if (m_sourceApi.GetCurrentControlStreamMode())
                {
                    AddToStream(val);
                }
                else
                {
                    if (!forceWrite)
                    {
                        ulong old = 0;
                        m_Latch.Get(ref old);
                        if (old != val)
                            m_Latch.Set(val);
                    }
                    else
                    {
                        m_Latch.Set(val);
                    }
                }
            }
            finally
            {
                m_sourceApi.UnlockControlStreamMode();
            }
        }

        /// <summary>
        /// Get never checks stream mode or takes the lock; it returns whatever the inner latch
        /// reports.
        /// </summary>
        public void Get(ref Byte val)
        {
            m_Latch.Get(ref val);
        }

        public void Get(ref UInt16 val)
        {
            m_Latch.Get(ref val);
        }

        public void Get(ref UInt32 val)
        {
            m_Latch.Get(ref val);
        }

        public void Get(ref Int32 val)
        {
            m_Latch.Get(ref val);
        }

        public void Get(ref UInt64 val)
        {
            m_Latch.Get(ref val);
        }

        /// <summary>
        /// Setting Name also names the inner latch, so the two stay matched.
        /// </summary>
        public string Name 
        {
            get { return m_Name;}
            set 
            {
                m_Name = value;
                m_Latch.Name = value;
            }
        }

        /// <summary>
        /// Under the active port's mutex, reads the latch's bus address and register type, marks
        /// the latch as streaming and sets the value. It then reads back the shadow value and
        /// writes it with the width that matches the type.
        /// </summary>
        private void AddToStream(UInt32 val)
        {
            try
            {
                byte b0 = 0;
                ushort w0;
                UInt32 d0 = 0, d1 = 0;
                m_sourceApi.SourceApi.ActivePort.Mutex.WaitOne();
                UInt32 AddressA = (UInt32)(m_Latch.Ctrl(NativeDefinitions.GlobalControlCodes.IoRegisterCtrl));
                int ltype = (m_Latch.Ctrl(NativeDefinitions.GlobalControlCodes.CRFSSerialRegisterType));
                int setStreamState = 1;
                // The stream state is 1 only while m_Latch.Set runs and the bus write is made; the
                // finally block sets it back to 0.
                m_Latch.Ctrl(NativeDefinitions.GlobalControlCodes.CRFSSerialStreamState, ref setStreamState);
                m_Latch.Set(val);

                if (ltype == NativeDefinitions.GlobalControlCodes.CRFSSerial8)
                {
                    // The bus gets the shadow value masked to the register width, so a shadow of
                    // 0x1234 is written as 0x34 in 8 bits.
                    m_Latch.Ctrl(NativeDefinitions.GlobalControlCodes.GetShadowVal, ref d1);
                    b0 = (byte)(d1 & 0xFF);
                    m_sourceApi.SourceApi.TxFpga.SlugBus.Write((UInt32)AddressA, (UInt32)b0, 8);
                }
                else if (ltype == NativeDefinitions.GlobalControlCodes.CRFSSerial16)
                {
                    m_Latch.Ctrl(NativeDefinitions.GlobalControlCodes.GetShadowVal, ref d1);
                    w0 = (ushort)(d1 & 0xFFFF);
                    m_sourceApi.SourceApi.TxFpga.SlugBus.Write((UInt32)AddressA, (UInt32)w0, 16);
                }
                else if (ltype == NativeDefinitions.GlobalControlCodes.CRFSSerial32)
                {
                    m_Latch.Ctrl(NativeDefinitions.GlobalControlCodes.GetShadowVal, ref d0);
                    m_sourceApi.SourceApi.TxFpga.SlugBus.Write((UInt32)AddressA, d0, 32);
                }
                else if (ltype == NativeDefinitions.GlobalControlCodes.CRFSPresto)
                {
                    // Presto latches also send the low 16 bits, but through WritePresto instead of
                    // a sized Write.
                    m_Latch.Ctrl(NativeDefinitions.GlobalControlCodes.GetShadowVal, ref d1);
                    w0 = (ushort)(d1 & 0xFFFF);
                    m_sourceApi.SourceApi.TxFpga.SlugBus.WritePresto(AddressA, (UInt32)w0);
                }
                else
                {
                    // Any other type throws after m_Latch.Set has already run; the finally still
                    // clears the stream state and releases the mutex.
                    throw new System.Exception("Bad latch type in addToStream");
                }
            }
            finally
            {
                // Lock order is the stream mode lock taken in Set, then this port mutex; the mutex
                // is released first.
                int setStreamState = 0;
                m_Latch.Ctrl(NativeDefinitions.GlobalControlCodes.CRFSSerialStreamState, ref setStreamState);
                m_sourceApi.SourceApi.ActivePort.Mutex.ReleaseMutex();
            }
        }

        private void AddToStream(UInt64 val)
        {
            try
            {
                m_sourceApi.SourceApi.ActivePort.Mutex.WaitOne();
                UInt32 AddressA = (UInt32)(m_Latch.Ctrl(NativeDefinitions.GlobalControlCodes.IoRegisterCtrl));
                int ltype = (m_Latch.Ctrl(NativeDefinitions.GlobalControlCodes.CRFSSerialRegisterType));
                int setStreamState = 1;
                m_Latch.Ctrl(NativeDefinitions.GlobalControlCodes.CRFSSerialStreamState, ref setStreamState);
                m_Latch.Set(val);

                if (ltype == NativeDefinitions.GlobalControlCodes.CRFSPresto64)
                {
                    // The shadow value is read back into val itself and replaces the argument
                    // before WritePresto64.
                    m_Latch.Ctrl(NativeDefinitions.GlobalControlCodes.GetShadowVal, ref val);
                    m_sourceApi.SourceApi.TxFpga.SlugBus.WritePresto64(AddressA, val);
                }
                else
                {
                    throw new System.Exception("Bad latch type in addToStream");
                }
            }
            finally
            {
                int setStreamState = 0;
                m_Latch.Ctrl(NativeDefinitions.GlobalControlCodes.CRFSSerialStreamState, ref setStreamState);
                m_sourceApi.SourceApi.ActivePort.Mutex.ReleaseMutex();
            }
        }

    }
}
