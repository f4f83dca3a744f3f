// Stand-in for the native hardware manager (outside HADS). Build reads the device file and makes one
// simulated latch per <Latch>, one simulated EEPROM per <Eeprom> and one device extension per
// <Device>:
//   <SimulatedDevices>
//     <Latch name="Name_0" bytes="1" elements="1" stream="false" value="0" pciId="0x0D0415AC" address="0x100" serial="16" />
//     <Latch name="Status_0" bytes="1" follows="Name_0" />   (reads what Name_0 holds)
//     <Eeprom name="Name" bytes="118" header="..." hardwareId="..." assembly="..." />
//     <Device name="Name" suffix="0" />
//     <Device name="Trigger" suffix="0" triggers="Name_0" bypass="Latch_0" />   (its trigger output drives the external trigger
//       input of Name_0; while latch Latch_0 holds other than 0 the output carries the raw trigger input instead)
//     <Content name="Name" offset="0x100" hex="0A0B" />   (bytes an EEPROM or latch declared earlier holds at power-up)
//   </SimulatedDevices>
// A device extension opens as the driver path \\.\Name_suffix (GetDevicePathName).
// Handles are numbered on from 1 across every Build, so IntPtr.Zero stays "not found" and a handle
// kept from an earlier build finds nothing instead of another latch.
// <Shell device="Name_suffix" readDimm="A.1.1.1" dimm="Spd_0" imageFlash="Flash_0" /> gives a device
// declared earlier its board shell (SimulatedShell): the version of its readDimm tool and the
// EEPROMs, declared earlier, of its DIMM's SPD and of its FPGA image flash; each attribute but
// device may be left out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Agilent.Physics;

namespace HADS
{
    public static class HardwareManagerWrapper
    {
        private static readonly object m_Sync = new object();
        private static Dictionary<long, object> m_Handles = new Dictionary<long, object>();
        private static long m_LastHandle;
        private static Dictionary<string, IntPtr> m_Latches = new Dictionary<string, IntPtr>();
        private static Dictionary<string, IntPtr> m_Eeproms = new Dictionary<string, IntPtr>();
        private static Dictionary<string, IntPtr> m_Devices = new Dictionary<string, IntPtr>();

        public static void Build(string deviceFile, string[] options, bool simulated, HardwareDiscoveryRequirementsFactory requirementsFactory, int debugLevel)
        {
            XElement root = XDocument.Load(deviceFile).Root;
            Dictionary<long, object> handles = new Dictionary<long, object>();
            Dictionary<string, IntPtr> latches = new Dictionary<string, IntPtr>();
            Dictionary<string, IntPtr> eeproms = new Dictionary<string, IntPtr>();
            Dictionary<string, IntPtr> devices = new Dictionary<string, IntPtr>();
            Dictionary<SimulatedDevice, string> triggers = new Dictionary<SimulatedDevice, string>();
            Dictionary<SimulatedDevice, string> bypasses = new Dictionary<SimulatedDevice, string>();
            foreach (XElement e in root.Elements())
            {
                string name = (string)e.Attribute("name");
                switch (e.Name.LocalName)
                {
                    case "Shell":
                        IntPtr board;
                        if (!devices.TryGetValue((string)e.Attribute("device") ?? "", out board))
                            throw new Exception("HardwareManagerWrapper.Build() - Shell names no earlier device: " + (string)e.Attribute("device"));
                        SimulatedLatch dimm = Find((string)e.Attribute("dimm"), eeproms, handles);
                        SimulatedLatch imageFlash = Find((string)e.Attribute("imageFlash"), eeproms, handles);
                        if ((dimm == null && e.Attribute("dimm") != null) || (imageFlash == null && e.Attribute("imageFlash") != null))
                            throw new Exception("HardwareManagerWrapper.Build() - Shell names no earlier EEPROM: " + e);
                        new SimulatedShell((SimulatedDevice)handles[(long)board], (string)e.Attribute("readDimm"), dimm, imageFlash);
                        break;
                    case "Latch":
                        SimulatedLatch latch = new SimulatedLatch(name, Int("bytes", e, 4), Int("elements", e, 1),
                            (bool?)e.Attribute("stream") ?? false, e.Attribute("pciId") == null ? (uint?)null : (uint)Number((string)e.Attribute("pciId")), null,
                            e.Attribute("follows") == null ? null : Followed((string)e.Attribute("follows"), Int("bytes", e, 4) * Int("elements", e, 1), latches, handles));
                        if (e.Attribute("value") != null)
                            latch.Write(0, Number((string)e.Attribute("value")));
                        if (e.Attribute("address") != null)
                            latch.RegisterAddress = (int)Number((string)e.Attribute("address"));
                        if (e.Attribute("serial") != null)
                            latch.SerialType = SerialType((string)e.Attribute("serial"));
                        latches.Add(name, Add(handles, latch));
                        break;
                    case "Eeprom":
                        eeproms.Add(name, Add(handles, new SimulatedLatch(name, 1, Int("bytes", e, 256), false, null,
                            new ManagedEepromHeader((string)e.Attribute("header") ?? "", (string)e.Attribute("hardwareId") ?? "", (string)e.Attribute("assembly") ?? ""))));
                        break;
                    case "Content":
                        SimulatedLatch target = Find(name, eeproms, handles) ?? Find(name, latches, handles);
                        byte[] content = Convert.FromHexString((string)e.Attribute("hex"));
                        int offset = Int("offset", e, 0);
                        if (target == null || offset + content.Length > target.Memory.Length)
                            throw new Exception("HardwareManagerWrapper.Build() - Content names no earlier EEPROM or latch that holds its bytes: " + name);
                        Buffer.BlockCopy(content, 0, target.Memory, offset, content.Length);
                        break;
                    case "Device":
                        SimulatedDevice device = new SimulatedDevice(name, (string)e.Attribute("suffix") ?? "");
                        devices.Add(DeviceKey(name, (string)e.Attribute("suffix")), Add(handles, device));
                        if (e.Attribute("triggers") != null)
                            triggers.Add(device, (string)e.Attribute("triggers"));
                        if (e.Attribute("bypass") != null)
                            bypasses.Add(device, (string)e.Attribute("bypass"));
                        break;
                    default:
                        throw new Exception("HardwareManagerWrapper.Build() - Unknown element in " + deviceFile + ": " + e.Name.LocalName);
                }
            }
            foreach (KeyValuePair<SimulatedDevice, string> trigger in triggers)
            {
                IntPtr target;
                if (!devices.TryGetValue(trigger.Value, out target))
                    throw new Exception("HardwareManagerWrapper.Build() - Unknown device triggered in " + deviceFile + ": " + trigger.Value);
                trigger.Key.TriggerTarget = (SimulatedDevice)handles[(long)target];
            }
            foreach (KeyValuePair<SimulatedDevice, string> bypass in bypasses)
            {
                bypass.Key.TriggerBypass = Find(bypass.Value, latches, handles);
                if (bypass.Key.TriggerBypass == null)
                    throw new Exception("HardwareManagerWrapper.Build() - Unknown bypass latch in " + deviceFile + ": " + bypass.Value);
            }
            lock (m_Sync)
            {
                m_Handles = handles;
                m_Latches = latches;
                m_Eeproms = eeproms;
                m_Devices = devices;
            }
        }

        public static Dictionary<string, IntPtr> GetLatches()
        {
            lock (m_Sync)
                return new Dictionary<string, IntPtr>(m_Latches);
        }

        public static IntPtr GetLatch(string name)
        {
            IntPtr handle;
            lock (m_Sync)
                return name != null && m_Latches.TryGetValue(name, out handle) ? handle : IntPtr.Zero;
        }

        public static IntPtr GetEepromLatch(string name)
        {
            IntPtr handle;
            lock (m_Sync)
                return name != null && m_Eeproms.TryGetValue(name, out handle) ? handle : IntPtr.Zero;
        }

        /// <summary>
        /// The identity headers of the EEPROMs that have one (header or hardwareId in the device
        /// file), in device-file order.
        /// </summary>
        public static ArrayList GetEepromHeaders()
        {
            ArrayList headers = new ArrayList();
            lock (m_Sync)
            {
                foreach (object o in m_Handles.Values)
                {
                    SimulatedLatch eeprom = o as SimulatedLatch;
                    if (eeprom != null && eeprom.Header != null && (eeprom.Header.HeaderString != "" || eeprom.Header.HardwareIdString != ""))
                        headers.Add(eeprom.Header);
                }
            }
            return headers;
        }

        public static IntPtr GetDeviceExtensionPointer(string deviceName, string suffix)
        {
            IntPtr handle;
            lock (m_Sync)
                return m_Devices.TryGetValue(DeviceKey(deviceName, suffix), out handle) ? handle : IntPtr.Zero;
        }

        /// <summary>The driver path of a device extension, or null when the device file has none.</summary>
        public static string GetDevicePathName(string deviceName, string suffix)
        {
            SimulatedDevice d = Find<SimulatedDevice>(GetDeviceExtensionPointer(deviceName, suffix));
            return d == null ? null : d.PathName;
        }

        /// <summary>The device extension opened by its driver path, or null.</summary>
        internal static SimulatedDevice FindDevice(string pathName)
        {
            lock (m_Sync)
                foreach (object o in m_Handles.Values)
                {
                    SimulatedDevice d = o as SimulatedDevice;
                    if (d != null && d.PathName == pathName)
                        return d;
                }
            return null;
        }

        /// <summary>Hands out a handle for an object made at run time (an opened channel).</summary>
        internal static IntPtr Register(object o)
        {
            lock (m_Sync)
                return Add(m_Handles, o);
        }

        /// <summary>Aborts every pending driver wait.</summary>
        public static void AbortIo()
        {
            lock (m_Sync)
            {
                foreach (object o in m_Handles.Values)
                {
                    SimulatedLatch latch = o as SimulatedLatch;
                    if (latch != null)
                        latch.Abort.Set();
                }
            }
        }

        internal static T Find<T>(IntPtr handle) where T : class
        {
            object o;
            lock (m_Sync)
                return m_Handles.TryGetValue(handle.ToInt64(), out o) ? o as T : null;
        }

        private static IntPtr Add(Dictionary<long, object> table, object o)
        {
            long handle = System.Threading.Interlocked.Increment(ref m_LastHandle);
            table.Add(handle, o);
            return new IntPtr(handle);
        }

        /// <summary>
        /// follows="Name": the memory of latch Name, declared earlier and of the same size, which
        /// this latch reads (a board status that follows its command at once).
        /// </summary>
        private static byte[] Followed(string name, int size, Dictionary<string, IntPtr> latches, Dictionary<long, object> handles)
        {
            SimulatedLatch followed = Find(name, latches, handles);
            if (followed == null || followed.Memory.Length != size)
                throw new Exception("HardwareManagerWrapper.Build() - follows names no earlier latch of the same size: " + name);
            return followed.Memory;
        }

        private static SimulatedLatch Find(string name, Dictionary<string, IntPtr> table, Dictionary<long, object> handles)
        {
            IntPtr handle;
            object o;
            return name != null && table.TryGetValue(name, out handle) && handles.TryGetValue(handle.ToInt64(), out o) ? o as SimulatedLatch : null;
        }

        /// <summary>serial="8", "16", "32", "presto" or "presto64": the register type on the source serial bus.</summary>
        private static int SerialType(string text)
        {
            switch (text)
            {
                case "8": return Agilent.Physics.RawHardware.NativeDefinitions.GlobalControlCodes.CRFSSerial8;
                case "16": return Agilent.Physics.RawHardware.NativeDefinitions.GlobalControlCodes.CRFSSerial16;
                case "32": return Agilent.Physics.RawHardware.NativeDefinitions.GlobalControlCodes.CRFSSerial32;
                case "presto": return Agilent.Physics.RawHardware.NativeDefinitions.GlobalControlCodes.CRFSPresto;
                case "presto64": return Agilent.Physics.RawHardware.NativeDefinitions.GlobalControlCodes.CRFSPresto64;
                default: throw new Exception("HardwareManagerWrapper.Build() - Unknown serial register type: " + text);
            }
        }

        private static string DeviceKey(string name, string suffix)
        {
            return string.IsNullOrEmpty(suffix) ? name : name + "_" + suffix;
        }

        private static int Int(string attribute, XElement e, int defaultValue)
        {
            XAttribute a = e.Attribute(attribute);
            return a == null ? defaultValue : (int)Number(a.Value);
        }

        private static ulong Number(string text)
        {
            text = text.Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return ulong.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return ulong.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
