using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

using Agilent.Physics;

/// <summary>
/// Data structures for storing and managing object instantiations, data linking, session/wband relationships, state monitoring
/// </summary>
namespace HADS 
{
    /// <summary>
    /// The Hardware Manager
    /// </summary>
    public sealed class HardwareManager
    {
        // Whether DLLs should wait to shut down until the full server is stopped
        // Static since it is written by server, and read by other DLLs
        static bool m_DeferShutdown;
        bool m_HardwareVerified;

        // note that put these in here causes the corresponding object to be serialized too.
        // Must be careful only to put in things that we want serialized
        private bool m_SimulatedHardware; // tells DLLs to use method to communicate with hardware
        private HardwareElementList<ManagedLatch> m_Latches;
        private HardwareElementList<LogicalMeasHW> m_LogicalHardwareObjects;
        private RegistryAccess m_RegistryAccess = RegistryAccess.Instance;
        private string m_DefaultSuffix; // suffix to use for getting hardware objects from the hashtable

        // <summary>
        // The Hardware Builds the list of objects that communicate directly with the electrical systems
        // </summary>
        public HardwareManager()
        {
            m_SimulatedHardware = false;
            m_HardwareVerified = false;
            m_Latches = new HardwareElementList<ManagedLatch>();
            m_LogicalHardwareObjects = new HardwareElementList<LogicalMeasHW>();
        }

        /// <summary>
        /// Tell DLLs if they should wait to shutdown until full server is stopped.
        /// </summary>
        public static bool DeferShutdown
        {
            get { return m_DeferShutdown; }
            set { m_DeferShutdown = value; }
        }

        /// <summary>
        /// The latches managed by the hardware manager.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public HardwareElementList<ManagedLatch> Latches
        {
            get { return m_Latches; }
        }

        /// <summary>
        /// Required for discoverying and interacting with hardware
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public HardwareElementList<LogicalMeasHW> LogicalHardwareObjects
        {
            get { return m_LogicalHardwareObjects; }
        }

        /// <summary>
        /// Hardware verification status - data type must not be IDispatchSerializable, or server will crash
        /// </summary>
        public bool HardwareVerified
        {
            get { return m_HardwareVerified; }
            set { m_HardwareVerified = value; }
        }

        /// <summary>
        /// Tells LHWOs if the hardware is simulated.
        /// </summary>
        public bool SimulatedHardware
        {
            get { return m_SimulatedHardware; }
        }

        #region LHWO and Latch management

        /// <summary>
        /// place LHWOs in arguments into internal vectors for easaier searching
        /// </summary>
        /// <param name="path"></param>
        /// <param name="model"></param>
        /// <param name="options"></param>
        /// <param name="requirementsFactory"></param>
        /// <param name="debugLevel"></param>
        public void BuildHardware(String path, String model, String[] options, HardwareDiscoveryRequirementsFactory requirementsFactory, Int32 debugLevel)
        {
            // The registry flag is read on every build, so it decides both which device file is
            // loaded and what every object is told at bind time.
            m_SimulatedHardware = m_RegistryAccess.GetBoolSAPhysicsRegistryValue("SimulatedHardware");

            // determine which xml file to use depending on whether simulation is enabled in the registry
            if (m_SimulatedHardware)
                path = path + "simulatedDevices." + model + ".xml";
            else
                path = path + "devices." + model + ".xml";

            // The latch table is only filled after the wrapper has built the hardware, so
            // UpdateHardware must stay after Build.
            HardwareManagerWrapper.Build(path, options, m_SimulatedHardware, requirementsFactory, debugLevel);
            UpdateHardware();
        }

        /// <summary>
        /// This gets called by analyzer.dll and others to perform discovery.
        /// </summary>
        public void BindHardware()
        {
            StringBuilder errors = new StringBuilder();

            // Get array of ILB controller LHWOs and pass the array to the static LHWO so they can be accessed by other lhwos
            LogicalMeasHW[] ilbControllers = GetHardwareArray("ILBControl");
            LogicalMeasHW.SetILBs(ilbControllers);

            // One failing object does not stop the rest; every failure is gathered and thrown as
            // one exception once all have been tried.
            foreach (LogicalMeasHW lhwo in m_LogicalHardwareObjects)
            {
                try
                {
                    // GetHardware(name) uses this suffix, so while an object binds, a lookup
                    // without a suffix finds the sibling with the same suffix as that object.
                    m_DefaultSuffix = lhwo.Suffix;
                    lhwo.SimulatedHardware = m_SimulatedHardware;
                    lhwo.Bind(this);
                }
                catch (Exception e)
                {
                    errors.Append(lhwo.Name);
                    errors.Append(": ");
                    errors.Append(e.Message);
                    errors.Append(",");
                }
            }

            // send back a list of all failed bindings
            if (errors.Length > 0)
                throw (new Exception(errors.ToString()));
        }

        /// <summary>
        /// Same gather-then-throw pattern as BindHardware, but the ILB list is not handed out again
        /// and SimulatedHardware is not set again.
        /// </summary>
        public void ReBindHardware()
        {
            StringBuilder errors = new StringBuilder();

            foreach (LogicalMeasHW lhwo in m_LogicalHardwareObjects)
            {
                try
                {
                    m_DefaultSuffix = lhwo.Suffix;
                    lhwo.ReBindObject(this);
                }
                catch (Exception e)
                {
                    errors.Append(lhwo.Name);
                    errors.Append(": ");
                    errors.Append(e.Message);
                    errors.Append(",");
                }
            }

            // send back a list of all failed re-bindings
            if (errors.Length > 0)
                throw (new Exception(errors.ToString()));
        }

        public void PreInitHardware()
        {
            StringBuilder errors = new StringBuilder();

            foreach (LogicalMeasHW lhwo in m_LogicalHardwareObjects)
            {
                try
                {
                    // The error builder is passed in so an object can report problems without
                    // throwing; anything it appends also makes this method throw at the end.
                    lhwo.PreInitObject(errors);
                }
                catch (Exception e)
                {
                    errors.Append(lhwo.Name);
                    errors.Append(": ");
                    errors.Append(e.Message);
                    errors.Append(",");
                }
            }

            // send back a list of all failed initialization
            if (errors.Length > 0)
                throw (new Exception(errors.ToString()));
        }

        /// <summary>
        /// This gets called by analyzer.dll and others to initialize hardware structures.
        /// </summary>
        public void InitHardware()
        {
            StringBuilder errors = new StringBuilder();

            foreach (LogicalMeasHW lhwo in m_LogicalHardwareObjects)
            {
                try
                {
                    lhwo.InitObject(errors);
                }
                catch (Exception e)
                {
                    errors.Append(lhwo.Name);
                    errors.Append(": ");
                    errors.Append(e.Message);
                    errors.Append(",");
                }
            }

            // send back a list of all failed initialization
            if (errors.Length > 0)
                throw (new Exception(errors.ToString()));
        }

        /// <summary>
        /// This gets called by analyzer.dll and others to shutdown the hardware interface.
        /// </summary>
        public void ShutdownHardware()
        {
            StringBuilder errors = new StringBuilder();
            try
            {
                // Pending I/O is aborted first so objects do not shut down with transfers still in
                // flight; a failure here is ignored so shutdown always goes on.
                HardwareManagerWrapper.AbortIo();
            }
            catch
            {
            }

            foreach (LogicalMeasHW lhwo in m_LogicalHardwareObjects)
            {
                try
                {
                    lhwo.Shutdown();
                }
                catch (Exception e)
                {
                    errors.Append(lhwo.Name);
                    errors.Append(": ");
                    errors.Append(e.Message);
                    errors.Append(",");
                }
            }

            // send back a list of all failed shutdown objects
            if (errors.Length > 0)
                throw (new Exception(errors.ToString()));
        }

        /// <summary>
        /// Calls the storage object's public method to add an LHWO inside.
        /// </summary>
        /// <param name="items">LHWOs to add to storage object</param>
        /// <param name="errorList">List of error messages to append to</param>
        public void AddHardware(LogicalMeasHW[] items, StringBuilder errorList)
        {
            for (int ii = 0; ii < items.Length; ++ii)
            {
                // A duplicate name is reported and skipped, never overwritten, so the object
                // already stored stays in place.
                if (m_LogicalHardwareObjects.Contains(items[ii].Name))
                {
                    errorList.AppendLine("HardwareManager.AddHardware() - Duplicate logical hardware object found: " + items[ii].Name);
                }
                else
                {
                    try
                    {
                        m_LogicalHardwareObjects.Add(items[ii].Name, items[ii]);
                    }
                    catch (Exception e)
                    {
                        errorList.AppendLine("HardwareManager.AddHardware() - Exception occurred while adding logical hardware object: " + items[ii].Name);
                        errorList.AppendLine(e.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// The opposite of AddHardware, removes some LHWOs from the LHWO storage object.
        /// </summary>
        /// <param name="names">LHWO names to remove.</param>
        /// <param name="errorList">List of error messages to append to</param>
        public void RemoveHardware(string[] names, StringBuilder errorList)
        {
            for (int ii = 0; ii < names.Length; ++ii)
            {
                // A missing name is reported and not treated as fatal; the other names are still
                // removed.
                if (!m_LogicalHardwareObjects.Contains(names[ii]))
                {
                    errorList.AppendLine("HardwareManager.RemoveHardware() - Could not find and remove logical hardware object: " + names[ii]);
                }
                else
                {
                    try
                    {
                        m_LogicalHardwareObjects.Remove(names[ii]);
                    }
                    catch (Exception e)
                    {
                        errorList.AppendLine("HardwareManager.RemoveHardware() - Exception occurred while removing logical hardware object: " + names[ii]);
                        errorList.AppendLine(e.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Get the latches from HardwareManagerWrapper.
        /// </summary>
        public void UpdateHardware()
        {
            // Get the latches and store them in the ManagedLatch hash table.
            m_Latches.Clear();
            // The latch table is cleared and rebuilt from scratch, so any ManagedLatch held from
            // before this call is no longer in the table.
            Dictionary<String, IntPtr> latches = HardwareManagerWrapper.GetLatches();

            string key;
            IntPtr value;
            foreach (KeyValuePair<string, IntPtr> item in latches)
            {
                key = item.Key;
                value = item.Value;
                m_Latches.Add(key, new ManagedLatch(key, value));
            }
        }
        #endregion

        #region Accessor, mutator, and misc functions
        /// <summary>
        /// Get a reference to the hardware contaned within a hash table storage with the default suffix
        /// </summary>
        /// <param name="name"> name of hardware in hash table </param>
        /// <returns></returns>
        public LogicalMeasHW GetHardware(string name)
        {
            LogicalMeasHW lhwo = m_LogicalHardwareObjects.Get(name, m_DefaultSuffix);
            return lhwo;
        }

        /// <summary>
        /// Get a reference to the hardware contaned within a hash table storage with a specific suffix
        /// </summary>
        /// <param name="name"> name of hardware in hash table </param>
        /// <param name="suffix"> suffix of hardware in hash table </param>
        /// <returns></returns>
        public LogicalMeasHW GetHardware(string name, string suffix)
        {
            return m_LogicalHardwareObjects.Get(name, suffix);
        }

        /// <summary>
        /// Get list of references to the hardware contaned within a hash table storage
        /// </summary>
        /// <typeparam name="T">Type of objects in list</typeparam>
        /// <param name="name">Name of hardware in hash table</param>
        /// <returns>List of LHWOs</returns>
        public List<T> GetHardwareList<T>(string name) where T : LogicalMeasHW
        {
            // Returns null, not an empty list, when the name is unknown; a known name whose
            // objects are all of another type gives an empty list.
            List<LogicalMeasHW> list = m_LogicalHardwareObjects.GetList(name);
            if (list != null)
            {
                List<T> list2 = new List<T>();
                foreach (LogicalMeasHW lhwo in list)
                    if (lhwo is T)
                        list2.Add(lhwo as T);
                return list2;
            }
            else return null;
        }

        /// <summary>
        /// Get a sorted array of references to the hardware contaned within a hash table storage
        /// Sorting is based upon the Bus-Slot-Subchannel information found in the LHWO suffixes (must be 4 digits)
        /// </summary>
        /// <param name="name"> name of hardware in hash table </param>
        /// <returns></returns>
        public LogicalMeasHW[] GetHardwareArray(string name)
        {
            LogicalMeasHW[] lhwoArray = null;
            List<LogicalMeasHW> lhwoList = new List<LogicalMeasHW>();
            List<UInt32> keyList = new List<UInt32>();
            UInt32 keyValue = 0;

            foreach (LogicalMeasHW lhwo in m_LogicalHardwareObjects)
            {
                keyValue = 0;

                // An exact name match returns just that one object and ends the search, even if
                // suffixed objects with this base name were already collected.
                if (String.Compare(lhwo.Name, name) == 0)
                {
                    lhwoList.Insert((int)keyValue, lhwo);
                    break; // can only be one object with this name, we are done
                }
                else
                {
                    // obtain the base name
                    Regex nameRegex = new Regex(@"^(?<prefix>\w+)_(?<suffix>\w+)");
                    if (nameRegex.IsMatch(lhwo.Name))
                    {
                        string prefix = nameRegex.Match(lhwo.Name).Result("${prefix}");

                        if (String.Compare(prefix, name) == 0)
                        {
                            // obtain the bus-slot-subchannel information from the LHWO's 4-digit suffix
                            keyValue = GetBusAddressValue(lhwo, nameRegex);

                            // insert into a sorted list based upon the key
                            int ii = 0;
                            for (; ii < keyList.Count; ++ii)
                            {
                                if (keyValue < (keyList[ii]))
                                {
                                    break;
                                }
                            }
                            keyList.Insert(ii, keyValue);
                            lhwoList.Insert(ii, lhwo);
                        }
                    }
                }
            }

            // Returns null, not an empty array, when nothing matches.
            if (lhwoList.Count > 0)
                lhwoArray = lhwoList.ToArray();

            return lhwoArray;
        }

        /// <summary>
        /// Get a reference to the ILB controller for the electrical path based upon the input suffix
        /// </summary>
        /// <param name="suffix">Suffix used to determine ilb controller</param>
        /// <returns></returns>
        public LogicalMeasHW GetIlbController(string suffix)
        {
            ILBControl ilbCont = null;

            // Only a 4-character suffix is handled; any other length, or null, returns null.
            if (suffix != null && m_LogicalHardwareObjects != null
                && suffix.Length == 4)
            {
                // Only the first digit, the bus, is used; the controller whose own suffix equals
                // that digit is returned.
                Regex suffixRegex = new Regex(@"^(?<bus>\d)(?<card>\w\w)(?<subaddr>\w)");
                string bus = suffixRegex.Match(suffix).Result("${bus}");
                foreach (LogicalMeasHW lhwo in m_LogicalHardwareObjects)
                {
                    if ((ilbCont = lhwo as ILBControl) != null)
                    {
                        if (String.Compare(ilbCont.Suffix, bus) == 0)
                            break;
                        else
                            ilbCont = null;
                    }
                }
            }
            return ilbCont;
        }

        /// <summary>
        ///  Public interface to get the latch with the given name.
        /// </summary>
        /// <param name="latchName">Name of the latch to get.</param>
        /// <returns>The latch; throws if the name is invalid.</returns>
        public ManagedLatch GetLatch(string latchName)
        {
            // An unknown name gives an empty string, which is then looked up again; the exception
            // is raised only when that second lookup also finds nothing.
            ManagedLatch tcml = m_Latches.Get(CheckLatchName(latchName), null);
            if (tcml != null)
                return tcml;
            throw (new Exception("HardwareManager.GetLatch() - Invalid latch name \" " + latchName + " \""));
        }

        /// <summary>
        ///  Public interface to get back the latchname passed in if it is in the right format.
        /// </summary>
        /// <param name="latchName">Latch name to check.</param>
        /// <returns>"" - if it's invalid.  Otherwise, returns latchName.</returns>
        public string CheckLatchName(string latchName)
        {
            string retVal = "";
            ManagedLatch tcml = m_Latches.Get(latchName, null);
            if (tcml != null)
                retVal = tcml.Name;
            return retVal;
        }

        /// <summary>
        /// Returns an array of names of all the logical hardware objects stored in the HWM.
        /// </summary>
        public string[] GetHardwareNames()
        {
            int ii = 0;
            string[] names = new string[m_LogicalHardwareObjects.Count];
            foreach (LogicalMeasHW lhwo in m_LogicalHardwareObjects)
                names[ii++] = lhwo.Name;
            return names;
        }

        // Returns an array of the full typenames of all LHWOs within the SA hardware manager's hashtable.
        public string[] GetHardwareTypesAsStrings()
        {
            int ii = 0;
            string[] typeNames = new string[m_LogicalHardwareObjects.Count];
            foreach (LogicalMeasHW lhwo in m_LogicalHardwareObjects)
                typeNames[ii++] = lhwo.GetType().FullName;
            return typeNames;
        }

        /// <summary>
        /// Debug print latch routine that prints latch name followed by latch values to the specified file.
        /// </summary>
        /// <param name="outFile">The file to print to</param>
        public void PrintLatches(string outFile)
        {
            StringBuilder buff = new StringBuilder();
            foreach (ManagedLatch mLatch in Latches)
            {
                // Single-element latches print their scalar Value; multi-element latches are read
                // into 64-bit words.
                if (mLatch.NumberOfElements <= 1)
                {
                    buff.AppendLine(string.Format("{0},{1}", mLatch.Name, mLatch.Value));
                }
                else if (mLatch.ContinuousDataStream)
                {
                    // Byte count rounded up to whole 64-bit words, e.g. 9 bytes gives (9+7)/8 = 2
                    // words.
                    UInt64[] innerValue = new UInt64[(mLatch.NumberOfBytes + 7) / 8];
                    mLatch.Get(innerValue);
                    if (1 == innerValue.Length)
                    {
                        buff.AppendLine(string.Format("{0},{1}", mLatch.Name, innerValue[0]));
                    }
                    else
                    {
                        buff.Append(mLatch.Name);
                        foreach (UInt64 val in innerValue)
                        {
                            buff.Append("," + val);
                        }
                        buff.AppendLine();
                    }
                }
                else
                {
                    UInt64[] innerValue = new UInt64[mLatch.NumberOfElements];
                    mLatch.Get(innerValue);
                    if (1 == innerValue.Length)
                    {
                        buff.AppendLine(string.Format("{0},{1}", mLatch.Name, innerValue[0]));
                    }
                    else
                    {
                        buff.Append(mLatch.Name);
                        foreach (UInt64 val in innerValue)
                        {
                            buff.Append("," + val);
                        }
                        buff.AppendLine();
                    }
                }
            }

            // Write errors are swallowed, so a bad path gives no file and no error.
            try
            {
                using (StreamWriter debOut = new StreamWriter(outFile))
                {
                    debOut.Write(buff.ToString());
                }
            }
            catch (System.Exception)
            {
            }
        }
        #endregion

        #region "Private methods"
        /// <summary>
        /// Build a single key value for sorting purposes by determining the bus-slot-subchannel information from the suffix and lhwo name
        /// </summary>
        /// <param name="lhwo"> LHWO object containing the Bus-Slot-Subchannel information</param>
        /// <param name="regex"> Regex used to parse the Bus-Slot-Subchannel information
        ///                      must pass regex so other regex's are not destroyed</param>
        /// <returns></returns>
        private UInt32 GetBusAddressValue(LogicalMeasHW lhwo, Regex regex)
        {
            UInt32 keyValue;

            // get suffix from the lhwo
            string osuffix = regex.Match(lhwo.Name).Result("${suffix}");

            // A 4-digit suffix is bus(1 digit), slot(2), subchannel(1); e.g. "1052" gives
            // (1<<8)|(5<<3)|2 = 256+40+2 = 298.
            if (osuffix.Length == 4)
            {
                // mutate regex from what it was to get the desired string group
                regex = new Regex(@"^(?<prefix>\w+)_(?<bus>\d)(?<slot>\w\w)(?<subchnl>\w)");
                string bus = regex.Match(lhwo.Name).Result("${bus}");
                string slot = regex.Match(lhwo.Name).Result("${slot}");
                string subchnl = regex.Match(lhwo.Name).Result("${subchnl}");

                // Parse throws if the slot or subchannel is not decimal, even though the regex
                // accepts any word character.
                keyValue = ((UInt32)UInt32.Parse(bus) << (int)BusAddressConstants.BusUpshift)
                    | ((UInt32)UInt32.Parse(slot) << (int)BusAddressConstants.SlotUpshift)
                    | ((UInt32)UInt32.Parse(subchnl));
            }
            else if (osuffix.Length == 1)
            {
                // A 1-digit suffix holds only the bus, e.g. "2" gives 2<<8 = 512, so it sorts
                // before every slot on that bus.
                keyValue = ((UInt32)UInt32.Parse(osuffix) << (int)BusAddressConstants.BusUpshift);
            }
            else
                throw (new Exception("HardwareManager.GetBusAddressValue() - Invalid suffix length for LHWO"));

            return keyValue;
        }
        #endregion

        // identifers to for the maximum allowed value and shifting the suffix info for the new key lookup
        private enum BusAddressConstants : int
        {
            MaxSuffixValue = 4095,
            BusUpshift = 8,
            SlotUpshift = 3
        }
    }
}
