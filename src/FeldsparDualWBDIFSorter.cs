/*
 * Works out which receiver board is cabled as the primary channel and, when that disagrees with
 * the _0/_1 numbering of the hardware objects, re-registers those objects with the two suffixes
 * swapped. Bind must run first to fetch the receiver wrappers and the Aif255DataReceiver from the
 * hardware manager. FindPrimary runs whenever a NewAction handler is added, but it does work only
 * once the data receiver is initialized, and only until one run completes. For each receiver it
 * compares the role stored in byte 0 of an ID EEPROM ('P' or 'S') with the role found by a test
 * acquisition, and rewrites the EEPROM when they differ. After a rebind, subscribers receive the
 * Sort action.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.CommonBaseband.HWControl;

namespace HADS
{
    public class FeldsparDualWBDIFSorter : LogicalMeasHW, ILogicalHardwareDiscovery
    {
        public string ReceiverApiName;
        public string IdEeprom;

        /// <summary>
        /// Set when FindPrimary runs to its end, so detection and EEPROM writes happen at most once
        /// per instance.
        /// </summary>
        private bool m_PrimaryFound;
        private Regex m_BoardNameRegex;
        private List<ReceiverApiWrapper> m_ReceiverApi;
        private HardwareManager m_HwMgr;
        private Aif255DataReceiver m_Aif255DataReceiver;

        private Action<LogicalHardwareDiscoveryAction> m_ActionHandler = null;
        /// <summary>
        /// Adding a handler calls FindPrimary after the lock is released, so the new subscriber can
        /// be invoked with Sort before the subscription returns.
        /// </summary>
        public event Action<LogicalHardwareDiscoveryAction> NewAction
        {
            add
            {
                lock (this)
                {
                    m_ActionHandler += value;
                }
                FindPrimary();
            }
            remove
            {
                lock (this)
                {
                    m_ActionHandler -= value;
                }
            }
        }

        public FeldsparDualWBDIFSorter()
        {
            m_PrimaryFound = false;
            // \w includes underscore and the prefix is greedy, so the split falls at the last
            // underscore: "Dif_Board_0" gives prefix "Dif_Board" and suffix "0".
            m_BoardNameRegex = new Regex("^(?<prefix>\\w+)_(?<suffix>\\w+)");
        }

        /// <summary>
        /// If "Aif255DataReceiver" is missing or of another type, the as-cast yields null and
        /// FindPrimary returns at once.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_HwMgr = hwMgr;
            m_ReceiverApi = hwMgr.GetHardwareList<ReceiverApiWrapper>(ReceiverApiName);
            m_Aif255DataReceiver = hwMgr.GetHardware("Aif255DataReceiver") as Aif255DataReceiver;
        }

        public void FindPrimary()
        {
            bool rebind = false;

            // Returning here leaves m_PrimaryFound false, so a later subscription retries once the
            // receiver is initialized.
            if (m_Aif255DataReceiver == null || !m_Aif255DataReceiver.Initialized) return;

            if (m_PrimaryFound) return;

            foreach(ReceiverApiWrapper receiverApiWrapper in m_ReceiverApi)
            {
                DifType stored = GetEepromValue(receiverApiWrapper);
                DifType detected = DetectChannel1(receiverApiWrapper);
                // Detection yields only primary or secondary, so an EEPROM holding neither letter
                // always counts as a mismatch and gets rewritten.
                if (stored != detected)
                {
                    // A rebind is needed when the detected primary is not at suffix 0 or a
                    // detected secondary is; for example, a primary detected on suffix 1 sets
                    // rebind.
                    if (detected == DifType.primary && receiverApiWrapper.Suffix != "0") rebind = true;
                    else if (detected == DifType.secondary && receiverApiWrapper.Suffix == "0") rebind = true;
                    UpdateEepromValue(receiverApiWrapper, detected);
                }
            }

            /*
             * if control changes, we need to rebind their object boards
             * then we save the ordered list back to the hardware manager
             */
            if (rebind)
            {
                // processed keeps a prefix group from being handled twice, since each group member
                // is met again in the loop. The two lists let the hardware manager be changed only
                // after the loop over its objects ends.
                List<string> processed = new List<string>();
                List<string> removeList = new List<string>();
                List<LogicalMeasHW> replaceList = new List<LogicalMeasHW>();

                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, "Hardware cable route change rebind needed");
                foreach (LogicalMeasHW lhwo in m_HwMgr.LogicalHardwareObjects)
                {
                    // Only objects with the "custom" construction policy whose CustomConstructor
                    // text contains IdEeprom take part.
                    if (lhwo.ConstructionPolicy != null && lhwo.ConstructionPolicy == "custom" && lhwo.CustomConstructor != null && lhwo.CustomConstructor.Contains(IdEeprom))
                    {
                        string hardwareName = lhwo.Name;
                        Match m = m_BoardNameRegex.Match(lhwo.Name);
                        // The group name is the prefix; a name that does not match is used whole.
                        if (m.Success) hardwareName = m.Result("${prefix}");
                        if (!processed.Contains(hardwareName))
                        {
                            // Every object under the prefix is queued for removal under its
                            // current name before any rename, so the removal below uses the old
                            // names.
                            List<LogicalMeasHW> candidates = new List<LogicalMeasHW>(m_HwMgr.GetHardwareList<LogicalMeasHW>(hardwareName));
                            foreach (LogicalMeasHW c in candidates)
                            {
                                removeList.Add(c.Name);
                            }

                            /* rename (if necessary) */
                            List<LogicalMeasHW> newHwObjects = new List<LogicalMeasHW>();
                            foreach (LogicalMeasHW c in candidates)
                            {
                                Match m2 = m_BoardNameRegex.Match(c.Name);
                                if (m2.Success)
                                {
                                    // Suffixes 0 and 1 swap: the old _0 becomes _1 and is
                                    // appended, and the old _1 becomes _0 and is put at the front,
                                    // so the new _0 comes first. Other names keep their order.
                                    if (m2.Result("${suffix}") == "0")
                                    {
                                        /* primary found at wrong position */
                                        c.Name = m2.Result("${prefix}") + "_1";
                                        newHwObjects.Add(c);
                                    }
                                    else if (m2.Result("${suffix}") == "1")
                                    {
                                        /* secondary found at wrong position */
                                        c.Name = m2.Result("${prefix}") + "_0";
                                        newHwObjects.Insert(0, c);
                                    }
                                    else
                                    {
                                        newHwObjects.Add(c);
                                    }
                                }
                                else
                                {
                                    newHwObjects.Add(c);
                                }
                            }
                            replaceList.AddRange(newHwObjects);
                            processed.Add(hardwareName);
                        }
                    }
                }
                // Removing by the old names, then adding the renamed objects, re-registers them
                // under the new names. The StringBuilder arguments are not kept afterwards.
                m_HwMgr.RemoveHardware(removeList.ToArray(), new StringBuilder());
                m_HwMgr.AddHardware(replaceList.ToArray(), new StringBuilder());
                if (m_ActionHandler != null) m_ActionHandler(LogicalHardwareDiscoveryAction.Sort);
            }
            // Set even when no rebind was needed, so later subscriptions skip the acquisition and
            // EEPROM access.
            m_PrimaryFound = true;
        }

        enum DifType
        {
            primary,
            secondary,
            unknown
        }
        /// <summary>
        /// The latch name is IdEeprom, then "_", then the hardware suffix. A failed read or any
        /// first byte other than 'P' or 'S' gives unknown.
        /// </summary>
        private DifType GetEepromValue(LogicalMeasHW hw)
        {
            ManagedEepromLatch eeprom = new ManagedEepromLatch(IdEeprom, HardwareManagerWrapper.GetEepromLatch(IdEeprom + "_" + hw.HardwareSuffix));
            byte[] devBuffer = new byte[eeprom.NumberOfBytes];
            if (eeprom.Get(devBuffer.Length, devBuffer))
            {
                if (devBuffer[0] == Convert.ToByte('P')) return DifType.primary;
                else if (devBuffer[0] == Convert.ToByte('S')) return DifType.secondary;
            }
            return DifType.unknown;
        }

        /// <summary>
        /// The buffer spans the whole EEPROM with zeros after byte 0, so writing it replaces every
        /// other byte as well as the role letter.
        /// </summary>
        private void UpdateEepromValue(LogicalMeasHW hw, DifType newValue)
        {
            ManagedEepromLatch eeprom = new ManagedEepromLatch(IdEeprom, HardwareManagerWrapper.GetEepromLatch(IdEeprom + "_" + hw.HardwareSuffix));
            byte[] devBuffer = new byte[eeprom.NumberOfBytes];
            if (newValue == DifType.primary) devBuffer[0] = Convert.ToByte('P');
            else if (newValue == DifType.secondary) devBuffer[0] = Convert.ToByte('S');
            eeprom.Set(devBuffer.Length, devBuffer);
        }

        /// <summary>
        /// Counts a receiver as primary when channel 0, internally triggered with block size 1024,
        /// gets through Start and the BlockDone wait. Any exception from either call counts as
        /// secondary.
        /// </summary>
        private DifType DetectChannel1(ReceiverApiWrapper hw)
        {
            /* configure receiver alignment path */
            hw.ReceiverApi.Channels[0].TriggerSource = ReceiverChannel.TriggerSources.Internal;
            hw.ReceiverApi.Channels[0].BlockSize = 1024;
            hw.ReceiverApi.Channels[0].AutoDataOutput = false;

            // Apply sits outside the try, so an exception from it propagates out of FindPrimary
            // instead of counting as secondary.
            hw.ReceiverApi.Apply();

            /* acquire data */
            try
            {
                hw.ReceiverApi.Start();
                hw.ReceiverApi.WaitForEvent(ReceiverEvents.BlockDone, 100, null);
            }
            catch
            {
                return DifType.secondary;
            }
            finally
            {
                // Stop runs on both outcomes, including the early return from the catch.
                hw.ReceiverApi.Stop();
            }

            return DifType.primary;
        }
    }
}
