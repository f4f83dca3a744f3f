/*
 * Sends start and stop commands to a device as small byte packets. A flag makes sure a start is
 * written only while idle and a stop only while a start is outstanding. Bind must run first, since
 * it builds the device info and clears the flag.
 */
using System;
using System.Text;
using Agilent.Physics;

namespace HADS
{
    public class FastIoControl : LogicalMeasHW
    {
        public string DeviceName;
        ManagedNonTransparentBridgeDeviceInfo devInfo;
        private bool m_dmaActive;



        public override void Bind(HardwareManager hwMgr)
        {
            devInfo = new ManagedNonTransparentBridgeDeviceInfo(DeviceName, HardwareSuffix);
            m_dmaActive = false;
        }

        public override void Init()
        {
        }
        public void StartSending(uint physicalAddress, uint physicalSize, uint captureLength)
        {

            // Packet layout: command byte, payload length 12, then physical address, size and
            // capture length as 4 bytes each in the machine's byte order at offsets 2, 6 and 10,
            // so 14 bytes are written.
            sbyte[] arrayCmd = new sbyte[20];
            arrayCmd[0] = 9;   //Command
            arrayCmd[1] = 12; //length in bytes
            Buffer.BlockCopy(BitConverter.GetBytes(physicalAddress), 0, arrayCmd, 2, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(physicalSize), 0, arrayCmd, 6, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(captureLength), 0, arrayCmd, 10, 4);

            // A repeated start is dropped without writing, so new arguments take effect only after
            // StopSending.
            if (!m_dmaActive)
            {
                devInfo.WriteToDevice(devInfo.GetChannel(), arrayCmd, 14, -1, System.IntPtr.Zero);
                m_dmaActive = true;
            }
        }

        public void StopSending()
        {

            sbyte[] arrayCmd = new sbyte[20];
            arrayCmd[0] = 10;  //Command
            arrayCmd[1] = 0;

            if (m_dmaActive)
            {
                devInfo.WriteToDevice(devInfo.GetChannel(), arrayCmd, 2, -1, System.IntPtr.Zero);
                m_dmaActive = false;
            }
        }
    }
}
