/*
 * Holds the native device pointer that subclasses pass to their wrappers, taken either directly or
 * from HardwareManagerWrapper by device name and suffix; DeviceFound reports whether that pointer
 * is non-zero.
 */
using System;

namespace HADS
{
    public class ManagedDeviceInfo
    {
        protected readonly IntPtr m_UnmanagedPtr;
        
        public ManagedDeviceInfo (IntPtr unmanagedPtrIn)
        {
            m_UnmanagedPtr = unmanagedPtrIn;
        }

        public ManagedDeviceInfo(string deviceName, string suffix)
        {
            m_UnmanagedPtr = HardwareManagerWrapper.GetDeviceExtensionPointer(deviceName, suffix);
        }

        public bool DeviceFound
        {
            get 
            {
                return (m_UnmanagedPtr != IntPtr.Zero); 
            }            
        }
    }   
}
