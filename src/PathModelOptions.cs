/*
 * Keeps one shared record of the analyzer's model, product family, installed options, serial
 * number and path, and uses the options to widen the hardware capabilities held in the
 * HWCapabilities cal file. Build stores the model data and creates an empty option table. Bind
 * fetches the OptionMap hardware object. Init fills the table with one OptionMap value per known
 * option code, applies each installed option to the capability row, then writes the row back. The
 * calls must come in that order: Init with no prior Build changes nothing, and Init before Bind
 * fails when FillHashTable reads the missing OptionMap.
 */
namespace HADS
{
    #region Namespaces

    using System;
    using System.Collections;
    using Agilent.PhysicsServices;
    using Agilent.Physics;
    using Agilent.SAPhysics.AlignData;
    using Agilent.SAPhysics.AlignData.CalFiles;
    #endregion

    /// <summary>
    /// This class holds the path and model overrride buildup information for the Spectrum Analyzer
    /// </summary>
    public class PathModelOptions
    {
        /// <summary>
        /// The single shared instance, created on the first use of Instance; m_SyncRoot guards that
        /// creation.
        /// </summary>
        private static PathModelOptions m_Instance = null;
        private static object m_SyncRoot = new object();

        string m_HadsPath;
        string m_ProductFamily;
        string m_FamilyModel;
        string m_Model;
        /// <summary>
        /// Installed option codes as passed to Build; IsOption and Init search it with exact,
        /// case-sensitive matches.
        /// </summary>
        string[] m_Options;
        /// <summary>
        /// Maps each known option code to its OptionMap value, which is a limit or a flag;
        /// FillHashTable reloads it on each Init.
        /// </summary>
        Hashtable m_OptionKeys;
        OptionMap m_OptionMap;
        string m_SerialNumber;

        private PathModelOptions() { }

        /// <summary>
        /// Checks for an instance both before and inside the lock, so two threads arriving together
        /// still create only one, and later calls skip locking.
        /// </summary>
        public static PathModelOptions Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    System.Threading.Monitor.Enter(m_SyncRoot);
                    if (m_Instance == null)
                    {
                        m_Instance = new PathModelOptions();
                    }
                    System.Threading.Monitor.Exit(m_SyncRoot);
                }
                return m_Instance;
            }
        }

        public string Path
        {
            get { return m_HadsPath; }
        }

        public string ProductFamilyModel
        {
            get { return m_FamilyModel; }
        }

        public string ProductFamily
        {
            get { return m_ProductFamily; }
        }

        public string Model
        {
            get { return m_Model; }
        }

        public string[] Options
        {
            get { return m_Options; }
        }

        public string SerialNumber
        {
            get { return m_SerialNumber; }
        }

        ///<summary>
        /// This function is called from the Physics program after reading all the information
        /// from the model override xml. This sets all the override information required for running
        /// path buildup or physics. It sets the hads path, model family information and options
        ///<param name="hadsPath"> This is a string value for the the HADS model override path.</param>
        ///<param name="family"> This is a string value for the the Family model.</param>
        ///<param name="model"> This is a string value for the the model information.</param>
        ///<param name="options"> This is a string value for the the spectrum analyzer options.</param>
        ///</summary>
        public void Build(string hadsPath, string family, string model, string[] options, string serialnumber)
        {
            // Values are stored as given, without checks, and replace those from any earlier
            // Build.
            m_HadsPath = hadsPath;
            m_FamilyModel = family;
            m_Model = model;
            m_Options = options;
            m_SerialNumber = serialnumber;
            // The physics path is filled in only when nothing has set it yet, so an existing path
            // wins over hadsPath.
            if (PhysicsPath.Instance.Path == null)
            {
                PhysicsPath.Instance.Path = hadsPath;
            }

            // The product family is derived from the family model string; LongChassis and the EXA
            // rules in Init compare against it.
            m_ProductFamily = PhysicsModelFamilyConverter.Instance.GetFamilyFromModel(m_FamilyModel);            
            // A fresh, empty table that Init fills; until Build has run, Init does nothing.
            m_OptionKeys = new Hashtable();
        }

        public void Bind(HardwareManager hwMgr)
        {
            // The as cast gives null if the hardware named OptionMap is not an OptionMap.
            m_OptionMap = hwMgr.GetHardware("OptionMap") as OptionMap;
        }

        /// <summary>
        /// This function intializes the options hashtables and parses the options arrary of 
        /// string. based upon the options provided the hardware capabilities are 
        /// adjusted.
        /// </summary>
        public void Init()
        {
            // Reloads the option table from the current OptionMap values before they are applied.
            FillHashTable();

            if (m_OptionKeys != null && m_Options != null)
            {
                // If the cal file is missing or no row is found, hwcap stays null and the loop
                // below never runs.
                HwCapabilitiesCalFile file = AlignDataFactory.Instance.GetCalFile("HWCapabilities") as HwCapabilitiesCalFile;
                HwCapabilitiesCalFile.HwCapabilitiesRow hwcap = null;

                if (file != null && file.GetRow().RowFound)
                {
                    hwcap = file.GetRow();
                }

                for (int i = 0; hwcap != null && i < m_Options.Length; i++)
                {
                    // Options with no table entry are ignored.
                    if (m_OptionKeys.ContainsKey(m_Options[i].ToString()))
                    {
                        // Frequency options only raise MaxFreq, so the largest of the existing
                        // value and all installed options wins. For example, with MaxFreq at 10
                        // and options whose values are 4 and 26, MaxFreq ends at 26.
                        if (IsFrequencyBreakOption(m_Options[i].ToString()))
                        {
                            if (hwcap.MaxFreq < Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]))
                            {
                                hwcap.MaxFreq = Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]);
                            }
                            continue;
                        }
                        else if (IsIFBwOption(m_Options[i].ToString()))
                        {
                            if (hwcap.MaxIFBW < Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]))
                            {
                                hwcap.MaxIFBW = Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]);
                            }
                            if (hwcap.MaxBBIQ1ChBW < Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]))
                            {
                                hwcap.MaxBBIQ1ChBW = Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]);
                            }
                            continue;
                        }
                        else if (IsBBIQBwOption(m_Options[i].ToString()))
                        {
                            if (hwcap.MaxBBIQ1ChBW < Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]))
                            {
                                hwcap.MaxBBIQ1ChBW = Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]);    
                            }

                            if (hwcap.MaxIFBW < Convert.ToDouble(m_OptionKeys["B25"]))
                            {
                                hwcap.MaxIFBW = Convert.ToDouble(m_OptionKeys["B25"]);
                            }
                            continue;
                        }
                        else if (IsRFPreampOption(m_Options[i].ToString()))
                        {
                            hwcap.RFPreamp = true;
                            if (hwcap.RFPreampMaxFreq < Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]))
                            {
                                hwcap.RFPreampMaxFreq = Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]);
                            }
                            continue;
                        }
                        else if (IsUWPreampOption(m_Options[i].ToString()))
                        {
                            hwcap.RFPreamp = true;
                            hwcap.UWPreamp = true;
                            if (hwcap.RFPreampMaxFreq == 0)
                            {
                                hwcap.RFPreampMaxFreq = Convert.ToDouble(m_OptionKeys["P03"]);
                            }

                            // The EXA has special 13.6 GHz preamp.  PXA option P07 is that option.
                            if (ProductFamily.CompareTo("EXA") == 0
                                && m_Options[i].ToString().CompareTo("P07") == 0)
                            {
                                // On an EXA, P07 assigns the P08 value to the microwave preamp
                                // limit instead of raising it, so this field depends on where P07
                                // falls in the option order.
                                hwcap.UWPreampMaxFreq = Convert.ToDouble(m_OptionKeys["P08"]);
                            }
                            else if (hwcap.UWPreampMaxFreq < Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]))
                            {
                                hwcap.UWPreampMaxFreq = Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]);
                            }
                            continue;
                        }
                        else if (IsElecAttenOption(m_Options[i].ToString()))
                        {
                            // EA3 turns on the electronic attenuator and raises its top frequency.
                            hwcap.EAtten = true;
                            if (hwcap.EAttenMaxFreq < Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]))
                            {
                                hwcap.EAttenMaxFreq = Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]);
                            }
                            continue;
                        }
                        else if (IsFineStepAttenuator(m_Options[i].ToString()))
                        {
                            // The fine step attenuator sets the mechanical attenuator step to 2.0
                            // without reading the table value.
                            hwcap.MechAttenStep = 2.0;
                        }
                        else if (IsBbiqOption(m_Options[i].ToString()))
                        {
                            // BBA only switches on the baseband IQ hardware.
                            hwcap.BBIQHwEnabled = true;
                        }
                        else if (IsExtFreqRefOption(m_Options[i].ToString()))
                        {
                            // The external reference limit is assigned, not raised;
                            // IsExtFreqRefOption passes R13 only on an EXA.
                            hwcap.MaxExtRefFreq = Convert.ToDouble(m_OptionKeys[m_Options[i].ToString()]);
                        }
                        else if (IsLowNoisePathOption(m_Options[i].ToString()))
                        {   
                            // The LNP table value is converted to a bool and sets the low band
                            // switch bypass directly.
                            hwcap.LowBandSwitchBypass = Convert.ToBoolean(m_OptionKeys[m_Options[i].ToString()]);   
                        }
                    }
                }
                // The row is written back whenever one was found, unchanged if no installed option
                // matched a code.
                if (hwcap != null)
                {
                    file.SetRow(hwcap);
                }
            }
        }

        /// <summary>
        /// Linear, case-sensitive search of the installed options; a null query returns false.
        /// </summary>
        public bool IsOption(string queryOption)
        {
            bool found = false;
            if (queryOption != null)
            {
                foreach (string option in m_Options)
                {
                    if (queryOption.Equals(option))
                    {
                        found = true;
                        break;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// returns true for long chassis products
        /// </summary>
        /// <returns></returns>
        public bool LongChassis()
        {
            bool longChassis = false;
            // Only the PXA family counts as long chassis; CompareTo returns 0 only on an exact
            // match.
            if (m_ProductFamily.CompareTo("PXA") == 0)
            {
                longChassis = true;
            }
            return longChassis;
        }


        /// <summary>
        /// Each predicate returns false for null and matches exact option codes. Init tests them in
        /// a fixed order, and the first match decides how an option is applied.
        /// </summary>
        private bool IsFrequencyBreakOption(string option)
        {
            bool ret = false;
            if (option != null)
            {
                // Codes whose table values are frequency limits applied to MaxFreq.
                ret = option.Equals("503")
                        || option.Equals("504")
                        || option.Equals("506")
                        || option.Equals("507")
                        || option.Equals("508")
                        || option.Equals("513")
                        || option.Equals("514")
                        || option.Equals("526")
                        || option.Equals("532")
                        || option.Equals("540")
                        || option.Equals("543")
                        || option.Equals("544")
                        || option.Equals("550");
            }
            return ret;
        }

        private bool IsIFBwOption(string option)
        {
            bool ret = false;
            if (option != null)
            {
                ret = option.Equals("B25")
                    || option.Equals("B40");
            }
            return ret;
        }

        private bool IsBBIQBwOption(string option)
        {
            bool ret = false;
            if (option != null)
            {
                ret = option.Equals("S40");
            }
            return ret;
        }

        private bool IsRFPreampOption(string option)
        {
            bool ret = false;
            if (option != null)
            {
                ret = option.Equals("P03");
            }
            return ret;
        }

        private bool IsUWPreampOption(string option)
        {
            bool ret = false;
            if (option != null)
            {
                ret = option.Equals("P06")
                    || option.Equals("P07")
                    || option.Equals("P08")
                    || option.Equals("P13")
                    || option.Equals("P26")
                    || option.Equals("P32")
                    || option.Equals("P40")
                    || option.Equals("P43")
                    || option.Equals("P44")
                    || option.Equals("P50");
            }
            return ret;
        }

        private bool IsElecAttenOption(string option)
        {
            bool ret = false;
            if (option != null)
            {
                ret = option.Equals("EA3");
            }
            return ret;
        }

        private bool IsFineStepAttenuator(string option)
        {
            bool ret = false;
            if (option != null)
            {
                ret = option.Equals("FSA");
            }
            return ret;
        }

        private bool IsBbiqOption(string option)
        {
            bool ret = false;
            if (option != null)
            {
                ret = option.Equals("BBA");
            }
            return ret;
        }

        /// <summary>
        /// ProductFamily must have been set by Build before a non-null option reaches this test.
        /// </summary>
        private bool IsExtFreqRefOption(string option)
        {
            bool ret = false;
            if (option != null)
            {
                // MaxR13 is a valid option for the PXA and the EXA but on the EXA, 
                // it is ALWAYS installed.  PXA doesn't want it to have an affect on the HWCaps.
                ret = option.Equals("R13") && ProductFamily.Equals("EXA");
            }
            return ret;
        }
        private bool IsLowNoisePathOption(string option)
        {
            bool ret = false;
            if (option != null)
            {
                ret = option.Equals("LNP");
            }
            return ret;
        }
        /// <summary>
        /// Clears and reloads the table so repeated Init calls do not throw on duplicate keys; if
        /// Build has not created the table, nothing is loaded. A code tested by the predicates but
        /// missing here is skipped by Init.
        /// </summary>
        private void FillHashTable()
        {
            if (m_OptionKeys != null)
            {
                m_OptionKeys.Clear();

                m_OptionKeys.Add("503", m_OptionMap.Max503);
                m_OptionKeys.Add("504", m_OptionMap.Max504);
                m_OptionKeys.Add("506", m_OptionMap.Max506);
                m_OptionKeys.Add("507", m_OptionMap.Max507);
                m_OptionKeys.Add("508", m_OptionMap.Max508);
                m_OptionKeys.Add("513", m_OptionMap.Max513);
                m_OptionKeys.Add("514", m_OptionMap.Max513);
                m_OptionKeys.Add("526", m_OptionMap.Max526);
                m_OptionKeys.Add("532", m_OptionMap.Max532);
                m_OptionKeys.Add("540", m_OptionMap.Max540);
                m_OptionKeys.Add("543", m_OptionMap.Max543);
                m_OptionKeys.Add("544", m_OptionMap.Max544);
                m_OptionKeys.Add("550", m_OptionMap.Max550);
                // B25 is also read directly by the S40 branch of Init.
                m_OptionKeys.Add("B25", m_OptionMap.MaxB25);
                m_OptionKeys.Add("B40", m_OptionMap.MaxB40);
                m_OptionKeys.Add("S40", m_OptionMap.MaxS40);
                // P03 and P08 are also read directly by the microwave preamp branch of Init.
                m_OptionKeys.Add("P03", m_OptionMap.MaxP03);
                m_OptionKeys.Add("P06", m_OptionMap.MaxP06);
                m_OptionKeys.Add("P07", m_OptionMap.MaxP07);
                m_OptionKeys.Add("P08", m_OptionMap.MaxP08);
                m_OptionKeys.Add("P13", m_OptionMap.MaxP13);
                m_OptionKeys.Add("P26", m_OptionMap.MaxP26);
                m_OptionKeys.Add("P32", m_OptionMap.MaxP32);
                m_OptionKeys.Add("P40", m_OptionMap.MaxP40);
                m_OptionKeys.Add("P43", m_OptionMap.MaxP43);
                m_OptionKeys.Add("P44", m_OptionMap.MaxP44);
                m_OptionKeys.Add("P50", m_OptionMap.MaxP50);
                m_OptionKeys.Add("EA3", m_OptionMap.MaxEA3);
                // FSA, BBA and LNP hold flags rather than limits; Init ignores the FSA and BBA
                // values and converts LNP to a bool.
                m_OptionKeys.Add("FSA", m_OptionMap.FSA);
                m_OptionKeys.Add("BBA", m_OptionMap.BBA);
                m_OptionKeys.Add("R13", m_OptionMap.MaxR13);
                m_OptionKeys.Add("LNP", m_OptionMap.LNP);
            }
        }
    }
}
