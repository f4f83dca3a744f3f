/*
 * Drives a stream-storage device over an RPC channel and reads a saved capture back out of the
 * device's user directory. Bind must run first, because it builds the channel from the device
 * info's path name, and ValidHardware, Setup and GetCaptures all depend on that channel.
 * ValidHardware tests the connection once and caches the answer. Setup opens the device and keeps
 * its handle, base address, range and window address in fields. GetCaptures calls Setup itself
 * when the device is not yet open, then parses the directory bytes into a capture.
 */
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.Common.MemoryManager;
using HADS.SigAcq;
using Agilent.SAPhysics.CapturePlayback;
using System.IO;
using System.Security;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace HADS
{
    public class ConduantStorageArray:CaptureManagerClient
    {
        public string DeviceName;
        /// <summary>
        /// Created in Bind from DeviceName and HardwareSuffix; its path name selects the RPC driver
        /// the channel talks to.
        /// </summary>
        ManagedNonTransparentBridgeDeviceInfo devInfo;

        private HADS.StreamStore.ConduantStreamStoreRpc m_Channel;
        /// <summary>
        /// False until ValidHardware first runs the connection test; after that m_HardwareValid
        /// holds the cached answer.
        /// </summary>
        private bool m_HardwareTested;
        private bool m_HardwareValid;
        /// <summary>
        /// Set by Setup from the open call's result; GetCaptures checks it to decide whether it
        /// must open the device first.
        /// </summary>
        private bool m_Opened;
        /// <summary>
        /// Handle from the open call, stored only when the open succeeds, and passed to each
        /// directory read.
        /// </summary>
        private HADS.StreamStore.SSHandle XlrDeviceHandle;
        private uint m_PhysicalAddress;
        private uint m_PhysicalSize;
        private uint m_UserAddress;
        private uint m_RecordSize;

        public ConduantStorageArray()
        {
            m_HardwareTested = false;
            m_Opened = false;
        }

        #region External Properties

        /// <summary>
        /// TestConnection runs on the first read only, and nothing here resets the tested flag, so
        /// later reads return the same answer for the life of the instance.
        /// </summary>
        public bool ValidHardware
        {
            get 
            {
                if (!m_HardwareTested)
                {
                    m_HardwareValid = m_Channel.TestConnection();
                    m_HardwareTested = true;
                }
                return m_HardwareValid; 
            }
        }

        public uint PhysicalRecorderAddress
        {
            get
            {
                return (m_PhysicalAddress);
            }
        }

        public uint PhysicalRecorderSize
        {
            get
            {
                return (m_PhysicalSize);
            }
        }

        public uint RecordSize
        {
            get
            {
                return m_RecordSize;
            }
        }
        #endregion

        #region External Methods

        override public void Bind(HardwareManager hwMgr)
        {
            devInfo = new ManagedNonTransparentBridgeDeviceInfo(DeviceName, HardwareSuffix);
            string driverClassName = devInfo.GetPathname();
            m_Channel = new HADS.StreamStore.ConduantStreamStoreRpc(driverClassName);

        }

        override public void Init()
        {
        }

        /// <summary>
        /// When the hardware test fails nothing is opened and the address fields and handle keep
        /// their previous values.
        /// </summary>
        public void Setup(Agilent.Physics.AbortHandler abortHandler)
        {
            if (ValidHardware)
            {
                HADS.StreamStore.SSHandle handleWhenOpen;
                // Opens device index 1; the base address, range and window address are read only
                // when this returns true.
                m_Opened = m_Channel.XLROpen(1, out handleWhenOpen);
                if (m_Opened)
                {
                    m_PhysicalAddress = m_Channel.XLRGetBaseAddr(handleWhenOpen);
                    m_PhysicalSize = m_Channel.XLRGetBaseRange(handleWhenOpen);
                    m_UserAddress = m_Channel.XLRGetWindowAddr(handleWhenOpen);
                    XlrDeviceHandle = handleWhenOpen;
                }
            }
        }

        public bool StartRecording()
        {
            return false;
        }

        public bool StopRecording()
        {
            return false;
        }

        /// <summary>
        /// Returns an empty list when the hardware test or the directory read fails, and otherwise
        /// a list with one entry.
        /// </summary>
        public override List<Capture> GetCaptures()
        {
            List<Capture> caps = new List<Capture>();
            if (!m_Opened)
                Setup(null);
            if (ValidHardware)
            {
                // The directory length sizes the buffer so the whole directory is read in one call
                // starting at offset 0.
                uint size = m_Channel.XLRGetUserDirLength(XlrDeviceHandle);
                byte[] dirBytes = new byte[size];
                if (m_Channel.XLRGetUserDir(XlrDeviceHandle, size, 0, dirBytes))
                {
                    MemoryStream dirStream = new MemoryStream(dirBytes);
                    BinaryReader dirReader = new BinaryReader(dirStream);
                    // The directory starts with two 32-bit lengths, the algorithm block's and then
                    // the capture's, followed by those blocks in that order; for example lengths 8
                    // and 500 put the capture bytes at offsets 16 to 515.
                    int algoLen = dirReader.ReadInt32();
                    int captureLen = dirReader.ReadInt32();
                    byte[] algorithm = dirReader.ReadBytes(algoLen);
                    byte[] savedCapture = dirReader.ReadBytes(captureLen);
                    MD5 md5 = MD5.Create();
                    md5.ComputeHash(savedCapture);
                    BinaryFormatter bf = new BinaryFormatter();
                    MemoryStream capSerial = new MemoryStream(savedCapture);
                    // The capture block holds a BinaryFormatter stream; the as cast gives null if
                    // the object is not a Capture, and that null is still added to the list.
                    Capture cap = bf.Deserialize(capSerial) as Capture;
                    caps.Add(cap);
                }
            }
            return caps;
        }

        public override void StoreCapture(Capture cap)
        {
            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream dirStream = new MemoryStream();
            MD5 md5 = MD5.Create();

            bf.Serialize(dirStream, cap);
            md5.ComputeHash(dirStream);
            byte[] result = dirStream.ToArray();


            return;

        }
        public virtual void ReadCapture(CapturePlaybackSettings settings,
            CapturePlaybackResults results, ArraySegmentEx<int> arraySegment)
        {
        }

        #endregion
    }
}
