// Stand-in for the framework's register of connected USB devices (outside framework, not part of
// HADS): keeps the description table of each device under its id until it is removed.
using System.Collections;
using System.Collections.Generic;

namespace Agilent.Physics
{
    public class UsbDevicesContainer
    {
        private static readonly UsbDevicesContainer m_Instance = new UsbDevicesContainer();
        private readonly Dictionary<string, Hashtable> m_Devices = new Dictionary<string, Hashtable>();

        public static UsbDevicesContainer Instance
        {
            get { return m_Instance; }
        }

        public void AddUsbDevicesInfo(string id, Hashtable info)
        {
            lock (m_Devices)
                m_Devices[id] = info;
        }

        public void RemoveUsbDevicesInfo(string id)
        {
            lock (m_Devices)
                m_Devices.Remove(id);
        }

        /// <summary>The tables of the devices now connected.</summary>
        public Hashtable[] GetUsbDevicesInfo()
        {
            lock (m_Devices)
                return new List<Hashtable>(m_Devices.Values).ToArray();
        }
    }
}
