/*
 * Finds signal sources and opens or closes drivers for the one the caller picks. Internal sources
 * (a tracking generator or a CRFS source) are built from EEPROM header strings, and external ones
 * come from SourceInfoUtility. Bind must run first to fetch the hardware references, then Init to
 * create the driver list. OpenSource reuses a cached driver that matches the selected source, or
 * creates one and caches it. CloseSource closes every cached driver and empties the cache.
 * m_SyncObject guards the cache in the find, create and close paths.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.SAPhysics;
using Agilent.SAPhysics.ExternalSourceDriver;
using System.Threading;
using System.Xml.Serialization;

namespace HADS
{
    public class SourceCheck : LogicalMeasHW
    {
        /// <summary>
        /// Set by OpenSource even when no driver is created, and reset to null by CloseSource.
        /// </summary>
        protected CompatibleSource    m_SelectedSource    = null;
        /// <summary>
        /// Comes from the driver when one exists, otherwise from SourceInfoUtility. CloseSource
        /// does not clear it, so it keeps the last opened source's capability.
        /// </summary>
        protected SourceCapability    m_SourceCapability;
        /// <summary>
        /// Stays null for the simulated tracking generator models. CreateNewSourceDriver also
        /// assigns it as a side effect.
        /// </summary>
        protected BaseSourceDriver    m_SourceDriver      = null;
        /// <summary>
        /// Created in Init, so it is null until Init runs. CloseSource and CreateNewSourceDriver
        /// add to it or clear it while holding m_SyncObject.
        /// </summary>
        protected ArrayList           m_SourceDriverArrayList;          // List of source driver objects we have created
        /// <summary>
        /// Both references come from "as" casts in Bind, so each is null when the HardwareManager
        /// has no matching object. ScanInternalSources uses null to skip that kind of source.
        /// </summary>
        protected TrackingGeneratorLite m_TrackingGeneratorLite = null;
        protected CRFSSlug            m_CRFSSlug = null;
        /// <summary>
        /// OpenSource checks its SimulatedHardware flag to decide whether a failed driver creation
        /// is swallowed or rethrown.
        /// </summary>
        protected HWCapabilitiesContainer m_HwCapabilities;
        protected Object              m_SyncObject;
        private   HardwareManager     m_hwMgr;

        public SourceCheck()
        {
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing SourceCheck object");
            m_SyncObject = new Object();
        }

        /// <summary>
        /// Accessor for the active source object
        /// </summary>
        [XmlIgnore]
        public virtual SourceCapability SourceCapability
        {
            get
            {
                return m_SourceCapability; 
            }
        }

        /// <summary>
        /// Returns the header strings, not the header objects, of EEPROM headers that contain the
        /// given model string. Each call builds a new list, which is empty when nothing matches.
        /// </summary>
        [XmlIgnore]
        public virtual ArrayList TrackingGeneratorHeaders
        {
            get
            {
                ArrayList filteredTGList = new ArrayList();
                ArrayList tgList = HardwareManagerWrapper.GetEepromHeaders();
                for (int i = 0; i < tgList.Count; i++)
                {
                    ManagedEepromHeader eepromHeader = (ManagedEepromHeader) tgList[i];
                    String eepromHeaderString = eepromHeader.HeaderString;
                    if (eepromHeaderString.Contains("N900066402"))
                    {
                        filteredTGList.Add(eepromHeaderString);
                    }
                }
                return filteredTGList;
            }
        }

        /// <summary>
        /// Called at HADS start-up time  to bind actual hardware to our logical hardware objects
        /// This is where we get our references to the physical drivers. The physical drivers
        /// have already been created for us by the HardwareManager.. so we can just ask for them
        /// This function is called (by HardwareManager) after all the physical hardware
        /// has been Bound.
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            m_hwMgr = hwMgr;
            // A missing or differently typed object yields null here rather than an exception.
            m_TrackingGeneratorLite = hwMgr.GetHardware("TrackingGenerator") as TrackingGeneratorLite;
            m_CRFSSlug = hwMgr.GetHardware("CRFSSlug") as CRFSSlug;
            m_HwCapabilities = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
        }

        /// <summary>
        /// Called at HADS start-up time after all the hardware has been bound together. 
        /// Use this function to initialize your hardware (otherwise don't modify your
        /// hardware here).
        /// </summary>
        public override void Init()
        {
            // Replaces any earlier list, so drivers cached before a second Init are no longer
            // tracked.
            m_SourceDriverArrayList = new ArrayList();
        }

        #region "Public Methods"
        /// <summary>Get all compatible sources</summary>
        public virtual CompatibleSource[] GetCompatibleSources() 
        {
            // Returns the known list without probing anything. ScanInternalSources compares header
            // model numbers against it.
            return SourceInfoUtility.AllCompatibleSources;
        }

        /// <summary>Scan all compatible sources</summary>
        public virtual CompatibleSource[] ScanCompatibleSources()
        {
            return ScanCompatibleSources(false);
        }

        /// <summary>Scan all compatible sources</summary>
        public virtual CompatibleSource[] ScanCompatibleSources(bool internalOnly)
        {
            CompatibleSource [] tmpScanSources;
            ArrayList internalSources;

            ArrayList allSourcesList = new ArrayList();

            // Scan all internal sources
            internalSources = ScanInternalSources();

            if (internalSources != null)
            {
                for (int j = 0; j < internalSources.Count; j++)
                {
                    CompatibleSource cs = (CompatibleSource)internalSources[j];
                    allSourcesList.Add(cs);
                }
            }

            // Returns before any external scan, which skips SourceInfoUtility.ScanSources
            // entirely.
            if (internalOnly)
            {
                return (CompatibleSource[])allSourcesList.ToArray(typeof(CompatibleSource));
            }

            // Scan all external sources
            tmpScanSources = SourceInfoUtility.ScanSources;

            // A null result from the external scan is treated as no external sources.
            if (tmpScanSources != null)
            {
                for (int i = 0; i < tmpScanSources.Length; i++)
                {
                  allSourcesList.Add(tmpScanSources[i]);
                }
            }

            // ToArray with a type gives a typed array, which is empty when nothing was found.
            CompatibleSource [] allSources = (CompatibleSource[])allSourcesList.ToArray(typeof(CompatibleSource));
            return allSources; 
        }

        /// <summary>
        /// Check 'visaAddress' as to whether it is a compatible source supported in this HADS
        /// If supported, return the associated compatible source.
        /// <summary>
        public virtual CompatibleSource CheckCompatibleSource(String visaAddress)
        {
            // The prefix is the enum name "ILB". ScanInternalSources builds internal addresses as
            // "ILB::" plus the alias, so an address like "ILB::alias" triggers a fresh internal
            // scan and an exact Equals match. A null address throws here.
            if (visaAddress.StartsWith(Enum.GetName(typeof(VisaInterfaceType), VisaInterfaceType.ILB)))
            {
                ArrayList internalSources = ScanInternalSources();

                for (int j = 0; j < internalSources.Count; j++)
                {
                    CompatibleSource cs = (CompatibleSource)internalSources[j];
                    if((cs != null) && (cs.VisaAddress.Equals(visaAddress)))
                        return cs;
                }
            }
            else
            {
                // Every address without the ILB prefix is handled by SourceInfoUtility.
                return SourceInfoUtility.CheckCompatibleSource(visaAddress); 
            }
            // Reached only when an ILB-prefixed address matches no internal source.
            return null;
        }

        /// <summary>Scan all compatible internal sources solely</summary>
        public virtual CompatibleSource[] ScanCompatibleInternalSources()
        {
            // This empty list is replaced at once by the scan result.
            ArrayList internalSources = new ArrayList();
            internalSources = ScanInternalSources();
            return (CompatibleSource[])internalSources.ToArray(typeof(CompatibleSource));
        }

        /// <summary>Scan all compatible USB sources</summary>
        public virtual CompatibleSource[] ScanCompatibleUSBSources()
        {
            CompatibleSource [] tmpScanSources = SourceInfoUtility.ScanUSBSources();
            return tmpScanSources; 
        }

        /// <summary>Scan all compatible GPIB sources</summary>
        public virtual CompatibleSource[] ScanCompatibleGpibSources()
        {
            CompatibleSource [] tmpScanSources = SourceInfoUtility.ScanGpibSources();
            return tmpScanSources; 
        }

        /// <summary>Scan all compatible LAN sources</summary>
        public virtual CompatibleSource[] ScanCompatibleLanSources()
        {
            CompatibleSource [] tmpScanSources = SourceInfoUtility.ScanLanSources();
            return tmpScanSources; 
        }

        /// <summary>Opens the 'selectedSource' source for an active analyzer session</summary>
        public virtual BaseSourceDriver OpenSource(CompatibleSource selectedSource)
        {
            if (selectedSource == null)
            {
                // Throws a plain Exception, not an ArgumentNullException.
                throw new Exception("'selectedSource' parameter cannot be null");
            }

            // These model prefixes return a null driver, with capability taken from
            // SourceInfoUtility. Callers must accept a null return.
            if (selectedSource.Model.StartsWith("N900066402"))
            {
                // New TG in simulation mode
                m_SourceDriver = null;
                m_SourceCapability = SourceInfoUtility.GetSourceCapability(selectedSource);
            }
            else if (selectedSource.Model.StartsWith("W131260081") | selectedSource.Model.StartsWith("W131263081") | selectedSource.Model.StartsWith("W131263150"))
            {
                // Shared TG service in simulation mode
                m_SourceDriver = null;
                m_SourceCapability = SourceInfoUtility.GetSourceCapability(selectedSource);
            }
            else
            {
                // Reuses a cached driver whose SourceInfo equals the selected source. An empty
                // cache skips the search, so m_SourceDriver keeps its current value into the null
                // check below.
                if (m_SourceDriverArrayList.Count != 0)
                {
                    m_SourceDriver = FindSelectedSourceDriver(selectedSource);
                }

                if (m_SourceDriver == null)
                {
                    // A creation failure is swallowed only on simulated hardware. There the driver
                    // stays null and capability comes from SourceInfoUtility.
                    try
                    {
                        m_SourceDriver = CreateNewSourceDriver(selectedSource);
                    }
                    catch(Exception ex)
                    {
                        // Mark it NULL if HwCapabilities has TG, but in simulation mode and service is not running.
                        if (m_HwCapabilities.SimulatedHardware)
                        {
                            m_SourceDriver = null;
                            m_SourceCapability = SourceInfoUtility.GetSourceCapability(selectedSource);
                        }
                        else
                        {
                            // Only the message is carried over, so the original exception type and
                            // stack trace are lost to callers.
                            throw new Exception(ex.Message);
                        }
                    }
                } 
                // A real driver's capability overrides any value set earlier in this call.
                if(m_SourceDriver != null)
                {
                    m_SourceCapability = m_SourceDriver.SourceCapability; 
                }
            }

            // Recorded even when the returned driver is null.
            m_SelectedSource = selectedSource;
            return m_SourceDriver;
        }


        /// <summary>Closes the 'selectedSource' source under an active analyzer session</summary>
        public virtual void  CloseSource()
        {
            // The lock is held for the whole loop. Each driver's CloseSource failure is swallowed,
            // so the remaining drivers still get closed.
            BaseSourceDriver sourceDriver = null;
            Monitor.Enter(this.m_SyncObject);
            try
            {
                try
                {
                    IEnumerator myEnumerator = m_SourceDriverArrayList.GetEnumerator(); 
                    while(myEnumerator.MoveNext())
                    {
                        try
                        {
                            sourceDriver = myEnumerator.Current as BaseSourceDriver;
                            if (sourceDriver != null)
                            {
                                sourceDriver.CloseSource();
                                sourceDriver = null;
                            }
                        }
                        catch(Exception )
                        {
                        }
                    }
                }
                catch (Exception e)
                {
                    // Also logs the NullReferenceException that occurs when CloseSource runs
                    // before Init, since the list is then null.
                    PhysicsTrace.Trace(TraceEventType.Critical, String.Format("** ERROR SourceCheck::CloseSource() exception: {0}", e.Message));
                }
            }
            finally
            {
                // The null check lets the finally block run before Init without a second
                // exception.
                if (m_SourceDriverArrayList != null && m_SourceDriverArrayList.Count != 0)
                {
                    m_SourceDriverArrayList.Clear();
                }    
                
                Monitor.Exit(this.m_SyncObject);
                // These two fields are cleared after the lock is released.
                m_SourceDriver = null;
                m_SelectedSource = null;
            }

        }


        #endregion "Public Methods"



        #region "Protected Methods"
        /// <summary>Scan all internal analyzers</summary>
        protected virtual ArrayList ScanInternalSources()
        {
            // Always returns a list, possibly empty, and never null.
            ArrayList allSourcesList = new ArrayList();
            bool isTrackingGenEnabled = false;
            bool isCRFSSourceEnabled = false;
            if(m_TrackingGeneratorLite != null)
            {
                isTrackingGenEnabled = true;
            }
            if(m_CRFSSlug != null)
            {
                isCRFSSourceEnabled = true;
            }

            // Each tracking generator header is read as comma-separated fields: serial,
            // compatibility flag, model number, alias, then more text. At least four commas are
            // needed, because a missing comma gives IndexOf -1 and Substring(0, -1) throws
            // ArgumentOutOfRangeException. For example, "S,F,M,A,x" gives serial "S", flag "F",
            // model "M" and alias "A".
            if (isTrackingGenEnabled)
            {
                //confirm prescence of TG - construct and add a simulated tracking generator
                //  if the prescense is confirmed

                //The visa address is blank here, until this is queried from  the instrumentation service
                ArrayList TGList = this.TrackingGeneratorHeaders;
                if(TGList != null)
                {
                    string eepromHeaderString;
                    for (int i = 0; i < TGList.Count; i++)
                    {
                        eepromHeaderString = (string)TGList[i];
                        int commaIndex = eepromHeaderString.IndexOf(",");
                        String tmpSN = eepromHeaderString.Substring(0, commaIndex);
                        eepromHeaderString = eepromHeaderString.Substring(commaIndex + 1);
                        commaIndex = eepromHeaderString.IndexOf(",");
                        String tmpIsCompatible = eepromHeaderString.Substring(0, commaIndex);
                        eepromHeaderString = eepromHeaderString.Substring(commaIndex + 1);
                        commaIndex = eepromHeaderString.IndexOf(",");
                        String tmpmodelNumber = eepromHeaderString.Substring(0, commaIndex);
                        eepromHeaderString = eepromHeaderString.Substring(commaIndex + 1);
                        commaIndex = eepromHeaderString.IndexOf(",");
                        String tmpaliasName = eepromHeaderString.Substring(0, commaIndex);

                        //Get all compatible sources, so we can determine if this is for a source or an analyzer
                        CompatibleSource[] compatibleSourceArray = GetCompatibleSources();

                        // No break here, so the header adds one entry for each element of the
                        // compatible list whose Model equals the parsed model.
                        for (int j = 0; j < compatibleSourceArray.Length; j++)
                        {
                            if (tmpmodelNumber.CompareTo(compatibleSourceArray[j].Model) == 0)
                            {
                                VisaInterfaceType[] InterfaceType = {VisaInterfaceType.ILB};
                                // The "ILB::alias" form is what CheckCompatibleSource matches
                                // exactly.
                                String visaAddress = InterfaceType[0].ToString() + "::" + tmpaliasName;
                                allSourcesList.Add(new CompatibleSource("Agilent", tmpmodelNumber, "TrackingGenerator", InterfaceType, visaAddress, tmpaliasName));
                            }
                        }
                    }
                }//if(TGList != null)
            }//if (isTrackingGenEnabled)

            if (isCRFSSourceEnabled)
            {
                ManagedEepromHeader eepromHeader; 
                eepromHeader = m_CRFSSlug.SourceHeaderInfo;
                // An empty or null header string adds no CRFS source.
                if (!String.IsNullOrEmpty(eepromHeader.HeaderString))
                {
                    char[] headerSeparator = { ',' };
                    // Fields 2 and 3 are used as serial and alias. A header with fewer than four
                    // fields throws IndexOutOfRangeException. The model number comes from
                    // AssemblyName, not from the header string.
                    String[] eepromHeaderStrings = eepromHeader.HeaderString.Split(headerSeparator);

                    String tmpSN = eepromHeaderStrings[2];
                    String tmpaliasName = eepromHeaderStrings[3];
                    String tmpmodelNumber = eepromHeader.AssemblyName;

                    CompatibleSource[] compatibleSourceArray = GetCompatibleSources();
                    bool isCompatible = false;

                    // Stops at the first match, so the CRFS source adds at most one entry.
                    for (int j = 0; j < compatibleSourceArray.Length; j++)
                    {
                        if(tmpmodelNumber.CompareTo(compatibleSourceArray[j].Model) == 0)
                        {
                            isCompatible = true;
                            break;
                        }
                    }

                    if (isCompatible)
                    {
                        VisaInterfaceType[] InterfaceType = { VisaInterfaceType.ILB };
                        String visaAddress = InterfaceType[0].ToString() + "::" + tmpaliasName;
                        allSourcesList.Add(new CompatibleSource("Agilent", tmpSN, "CRFSource", InterfaceType, visaAddress, tmpaliasName));
                    }//if(tmpModelNumber is a tracking generator)
                } // if(! eepromHeader.HeaderString.IsNullOrEmpty()) 
            }//if (isCRFSSourceEnabled)

            return allSourcesList;
        }




        /// <summary>
        /// Search for our matching source driver
        /// </summary>
        /// <param name="selectedSource"></param>
        /// <returns></returns>
        protected BaseSourceDriver FindSelectedSourceDriver(CompatibleSource selectedSource)
        {
            // Linear search under the lock. Returns the first driver whose SourceInfo equals the
            // selected source, using CompatibleSource.Equals, or null when none does.
            BaseSourceDriver sourceDriver = null;
            Monitor.Enter(this.m_SyncObject);
            try
            {
                IEnumerator myEnumerator = m_SourceDriverArrayList.GetEnumerator(); 
                while(myEnumerator.MoveNext())
                {
                    BaseSourceDriver candidate = myEnumerator.Current as BaseSourceDriver;
                    if (candidate != null && selectedSource.Equals(candidate.SourceInfo))
                    {
                        sourceDriver = candidate;
                        break;
                    }
                }
            }
            finally
            {
                Monitor.Exit(this.m_SyncObject);
            }

            return sourceDriver;
        }

        /// <summary>
        /// Create a new source driver specific to the selected source
        /// </summary>
        /// <param name="selectedSource"></param>
        /// <returns></returns>
        protected BaseSourceDriver CreateNewSourceDriver(CompatibleSource selectedSource)
        {
             //Map the selectedSource to an supported generator driver
            if (string.Compare(selectedSource.Manufacturer, "Rohde&Schwarz") == 0)
            {
                // An exact, case-sensitive match on the manufacturer picks the R&S driver, and
                // every other manufacturer gets EsgPsgMxgSourceDriver. If a constructor throws,
                // nothing is added to the list.
                m_SourceDriver = new RSSMRDriver(selectedSource);
            }
            else
            {
                m_SourceDriver = new EsgPsgMxgSourceDriver(selectedSource);
            }
  
            // Now add to the driver to our active driver list
            Monitor.Enter(this.m_SyncObject);
            try
            {
                // No duplicate check here. OpenSource calls this only after
                // FindSelectedSourceDriver found no match.
                m_SourceDriverArrayList.Add(m_SourceDriver);
            }
            finally
            {
                Monitor.Exit(this.m_SyncObject);
            }

            return m_SourceDriver;
        }

        #endregion "Protected Methods"
    }
}
