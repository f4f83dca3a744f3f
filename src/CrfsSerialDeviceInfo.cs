/*
 * Wraps a native device object as a managed class. The base constructor looks the object up by
 * name and suffix, and every method passes the stored pointer and its arguments straight to
 * CRFSSerialDeviceInfoWrapper. Register access comes in byte, ushort and uint forms chosen by
 * overload, and Presto access comes in uint and ulong forms.
 */
using System;

namespace HADS
{
    public class CrfsSerialDeviceInfo : ManagedDeviceInfo
    {
        /// <summary>
        /// The pointer may be zero when no device matches Name and suffix. Nothing here checks it,
        /// so callers can test DeviceFound before using the other methods.
        /// </summary>
        public CrfsSerialDeviceInfo(string Name, string suffix): base (Name, suffix)
        {
        }

        public void SetLockHandle(IntPtr lockHandleIn)
        {
            CRFSSerialDeviceInfoWrapper.SetLockHandle(m_UnmanagedPtr, lockHandleIn);
        }

        #region Read/WriteRegister SerialBus Rigel

        /// <summary>
        /// The type of the retVal variable picks the matching wrapper overload for the same
        /// address, so a byte, ushort or uint variable each selects a different call.
        /// </summary>
        public void ReadRegister(uint address, ref byte retVal)
        {
            CRFSSerialDeviceInfoWrapper.ReadRegister(m_UnmanagedPtr, address, ref retVal);
        }  

        public void WriteRegister(uint address, byte value)
        {
            CRFSSerialDeviceInfoWrapper.WriteRegister(m_UnmanagedPtr, address, value);
        }

        public void ReadRegister(uint address, ref ushort retVal)
        {
            CRFSSerialDeviceInfoWrapper.ReadRegister(m_UnmanagedPtr, address, ref retVal);
        }      

        public void WriteRegister(uint address, ushort value)
        {
            CRFSSerialDeviceInfoWrapper.WriteRegister(m_UnmanagedPtr, address, value);
        }

        public void ReadRegister(uint address, ref uint retVal)
        {
            CRFSSerialDeviceInfoWrapper.ReadRegister(m_UnmanagedPtr, address, ref retVal);
        }

        public void WriteRegister(uint address, uint value)
        {
            CRFSSerialDeviceInfoWrapper.WriteRegister(m_UnmanagedPtr, address, value);
        }

        #endregion Read/WriteRegister SerialBus Rigel

        #region Read/WritePresto SerialBus Presto

        public uint ReadPresto(uint address)
        {
            return CRFSSerialDeviceInfoWrapper.ReadPresto(m_UnmanagedPtr, address);
        }

        public void WritePresto(uint address, uint data)
        {
            CRFSSerialDeviceInfoWrapper.WritePresto(m_UnmanagedPtr, address, data);
        }

        public ulong ReadPresto64(uint address)
        {
            return CRFSSerialDeviceInfoWrapper.ReadPresto64(m_UnmanagedPtr, address);
        }

        public void WritePresto64(uint address, ulong value)
        {
            CRFSSerialDeviceInfoWrapper.WritePresto64(m_UnmanagedPtr, address, value);
        }
        #endregion //Read/WritePresto SerialBus Presto
    }
}
