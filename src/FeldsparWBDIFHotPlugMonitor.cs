/*
 * Listens for hot-plug events on a non-transparent-bridge channel and reports each one to a
 * registered delegate. Bind opens the "hotplug" channel, and Monitor wraps its descriptor in an
 * asynchronous FileStream and starts the first read. Each completed read parses the
 * colon-separated event text into the Action, Vendor, Device, Class and subsystem properties, then
 * notifies. The completion callback starts the next read, so monitoring continues until the stream
 * ends or a read fails. The properties hold only the most recent event.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.IO;
using System.Text;
using Agilent.Physics;

namespace HADS
{
    public class FeldsparWBDIFHotPlugMonitor : PcieHotPlugMonitor
    {

        public string DeviceName;

        private ManagedNonTransparentBridgeDeviceInfo devInfo;
        private ManagedNonTransparentBridgeDeviceInfo.NonTransparentBridgeChannel hotPlugChannel;
        private Byte[] m_Buffer;
        private FileStream m_Stream;

        private string m_Action;

        public override string Action
        {
            get { return m_Action; }
        }

        private string m_SubsystemVendor;

        public override string SubsystemVendor
        {
            get { return m_SubsystemVendor; }
        }

        private string m_SubsystemDevice;

        public override string SubsystemDevice
        {
            get { return m_SubsystemDevice; }
        }

        private string m_Class;

        public override string Class
        {
            get { return m_Class; }
        }

        private string m_Vendor;

        public override string Vendor
        {
            get { return m_Vendor; }
        }

        private string m_Device;

        public override string Device
        {
            get { return m_Device; }
        }

        public override EnumeratorType Enumerator
        {
            get { return EnumeratorType.PciNTB; }
        }

        /// <summary>
        /// Bind function, opens the hot plug channel.
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            // Bind must run before Monitor; without it hotPlugChannel stays null and Monitor does
            // nothing.
            devInfo = new ManagedNonTransparentBridgeDeviceInfo(DeviceName, HardwareSuffix);
            m_Buffer = new Byte[1024];
            hotPlugChannel = devInfo.OpenNewChannel("hotplug");
        }

        /// <summary>
        /// Initialization.
        /// </summary>
        public override void Init()
        {
        }

        public override void Monitor(NotifyDelegate delegateIn)
        {
            if(hotPlugChannel != null && !SimulatedHardware)
            {
                // The SafeFileHandle owns the descriptor, so the descriptor is closed when the
                // handle is released.
                SafeFileHandle safeHandle = new SafeFileHandle(hotPlugChannel.Fd(), true);
                if (!safeHandle.IsInvalid)
                {
                    // The stream is opened for asynchronous I/O, so reads complete on a callback
                    // rather than blocking the caller of Monitor.
                    m_Stream = new FileStream(safeHandle, FileAccess.Read, 512, true);
                    // The delegate is stored before the first read starts, so FireNotify finds it
                    // set on this path.
                    m_NotifyDelegate = delegateIn;
                    m_Stream.BeginRead(m_Buffer, 0, 1024, new AsyncCallback(ProcessNotification), this);
                }
            }
        }

        private static void ProcessNotification(IAsyncResult result)
        {

            // The callback is static, so the monitor instance comes back through AsyncState.
            FeldsparWBDIFHotPlugMonitor parent = result.AsyncState as FeldsparWBDIFHotPlugMonitor;

            if (parent != null)
            {

                try
                {
                    int numBytes = parent.m_Stream.EndRead(result);
                    if (numBytes == 0)
                    {
                        // End of stream, nothing more to read.
                        return;
                    }

                    try
                    {
                        parent.ParseBuffer(numBytes);

                        // Notification happens only after a successful parse, on whichever thread
                        // completed the read.
                        parent.FireNotify();
                    }
                    catch (IndexOutOfRangeException)
                    {
                        // Event did not have the expected layout; skip it.
                    }

                    // Start monitoring again.
                    parent.m_Stream.BeginRead(parent.m_Buffer, 0, 1024, new AsyncCallback(ProcessNotification), parent);
                }
                catch (Exception)
                {
                    // The channel can no longer be read; monitoring ends here.
                }
            }
        }


        /// <summary>
        /// Splits the received event into action/ven/dev/subven/subdev.
        /// </summary>
        private void ParseBuffer(int numBytes)
        {
            // Example event:
            // Device Pci Eth 0 : Add : 15b3 : 1005 : 0200 : 15b3 : 1003  
            System.Text.Encoding ascii = System.Text.Encoding.ASCII;

            // Only the numBytes received in this read are decoded, as ASCII.
            string str = ascii.GetString(m_Buffer, 0, numBytes);

            // Fields are separated by colons; surrounding spaces are trimmed. An event with too
            // few fields throws.
            string[] parts = str.Split(':');
            // For the example event, parts[0] is the device description and parts[1..6] give
            // Action Add, Vendor 15b3, Device 1005, Class 0200, SubsystemVendor 15b3 and
            // SubsystemDevice 1003; any further fields are ignored.
            m_Action = parts[1].Trim();
            m_Vendor = parts[2].Trim();
            m_Device = parts[3].Trim();
            m_Class = parts[4].Trim();
            m_SubsystemVendor = parts[5].Trim();
            m_SubsystemDevice = parts[6].Trim();
        }
    }

}
