/*
 * Keeps usage counts for the analyzer's switches, attenuators and relays, along with stored
 * alignment times and temperatures, and turns them into a list of "label,value" strings. Each
 * Increment method raises one counter. ZeroInstrumentStatus clears groups of counters chosen by
 * CardGroups. GetStatsList builds the report, choosing its entries from
 * m_PathModelOptions.ProductFamily and the NF2 option. Some entries are read straight from
 * calibration files obtained through m_AlignDataFactory when the report is built, not from stored
 * fields. Every list builder shares one StringBuilder and clears it before each entry, so each
 * entry's text is copied out before the next one is started.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.IO;

using Agilent.Common.CrossCutting;

using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.HAL.PathDesignXml;

namespace HADS
{
    public class HardwareStatistics : LogicalMeasHW
    {
        /// <summary>
        /// Selects which counters ZeroInstrumentStatus clears. A and B each reset a group of
        /// attenuator-card counters, All resets every counter, and each of the other four values
        /// resets a single switch counter.
        /// </summary>
        public enum CardGroups
        {
            A, B, All,
            LNP, MPB, RFPInput2, RFPBypass
        };

        /// <summary>
        /// Scratch builder reused by every Get...List method. Each entry clears it with Remove(0,
        /// Length), appends the label and the value, then copies the text out with ToString, so the
        /// returned strings do not depend on the builder afterwards.
        /// </summary>
        private StringBuilder m_TheString;
        //2dB Atten
        private int m_CalSwitch;
        private int m_CouplingSwitch;
        private int m_AttenA2dB;
        private int m_AttenB2dB;
        private int m_Atten6dB;
        //10dB Atten
        private int m_Atten10dB;
        private int m_Atten20dB;
        private int m_Atten30dB;
        private int m_Atten40dB;
        private int m_FixedAtten;

        /// <summary>
        /// AuxIF relay counters; of all the CardGroups values, only All clears these two.
        /// </summary>
        private int m_AuxIFOutRelayIF;
        private int m_AuxIFOutRelayLogVideo;

        //for 8.4 GHz Presel
        private int m_PreselectorBypassSwitch;
        private int m_InputSwitchBypassSwitch;
        //for 26.5 GHz Presel
        private int m_Rfpresel2ndInputSwitch;
        private int m_RfpreselBypassSwitch;

        /// <summary>
        /// Overwritten from the RF preselector cal files each time
        /// GetLastRFPreselectorAlignmentDateTimeAndTemp runs. Nothing outside that method sets
        /// them, and they stay at the default 0 until it first runs.
        /// </summary>
        private double m_LastConductedAlignDateTime;
        private double m_LastRadiatedAlignDateTime;
        private double m_LastConductedAlignTemp;
        private double m_LastRadiatedAlignTemp;

        private double m_LastRfPreselCharacterizeDateTime;
        private double m_LastRfPreselCharacterizeAlignTemp;
        private double m_MinTempExtreme;
        private double m_MaxTempExtreme;

        /// <summary>
        /// Write-only inputs, reported verbatim in the non-MXE branch of GetStatsList; each reads 0
        /// in the report until a caller sets it.
        /// </summary>
        private double m_DateTimePreselectorCharacterization;
        private double m_TempPreselectorCharacterization;
        private double m_DateTimeRefClockOutput;
        private double m_TempRefClockOutput;

        #region Construction
        /// <summary>
        /// Starts every counter and stored value at 0; the m_Last... alignment fields are not set
        /// here and keep their default 0.
        /// </summary>
        public HardwareStatistics() : base()
        {
            m_TheString = new StringBuilder();
            this.m_CalSwitch = 0;
            this.m_CouplingSwitch = 0;
            this.m_AttenA2dB = 0;
            this.m_AttenB2dB = 0;
            this.m_Atten6dB = 0;
            this.m_Atten10dB = 0;
            this.m_Atten20dB = 0;
            this.m_Atten30dB = 0;
            this.m_Atten40dB = 0;
            this.m_FixedAtten = 0;
            this.m_AuxIFOutRelayIF = 0;
            this.m_AuxIFOutRelayLogVideo = 0;
            this.m_InputSwitchBypassSwitch = 0;
            this.m_PreselectorBypassSwitch = 0;
            this.m_Rfpresel2ndInputSwitch = 0;
            this.m_RfpreselBypassSwitch = 0;
            this.m_MinTempExtreme = 0;
            this.m_MaxTempExtreme = 0;
            m_DateTimePreselectorCharacterization = 0;
            m_TempPreselectorCharacterization = 0;
            m_DateTimeRefClockOutput = 0;
            m_TempRefClockOutput = 0;
        }
        #endregion

        #region Set Properties

        /// <summary>
        /// Write-only: the value leaves the object only as the "Time Of Last Reference Clock Output
        /// Alignment" entry.
        /// </summary>
        public double DateTimeRefClockOutput
        {
            set { m_DateTimeRefClockOutput = value; }
        }

        /// <summary>
        /// Write-only: reported as the matching temperature entry, right after the time entry.
        /// </summary>
        public double TempRefClockOutput
        {
            set { m_TempRefClockOutput = value; }
        }
        #endregion

        #region Get Properties

        public int CalSwitch
        {
            get { return this.m_CalSwitch; }
        }
        public int CouplingSwitch
        {
            get { return this.m_CouplingSwitch; }
        }
        public int AttenA2dB
        {
            get { return this.m_AttenA2dB; }
        }
        public int AttenB2dB
        {
            get { return this.m_AttenB2dB; }
        }
        public int Atten6dB
        {
            get { return this.m_Atten6dB; }
        }
        public int Atten10dB
        {
            get { return this.m_Atten10dB; }
        }
        public int Atten20dB
        {
            get { return this.m_Atten20dB; }
        }
        public int Atten30dB
        {
            get { return this.m_Atten30dB; }
        }
        public int Atten40dB
        {
            get { return this.m_Atten40dB; }
        }
        public int FixedAtten
        {
            get { return this.m_FixedAtten; }
        }
        public int AuxIFOutRelayIF
        {
            get { return this.m_AuxIFOutRelayIF; }
        }
        public int AuxIFOutRelayLogVideo
        {
            get { return this.m_AuxIFOutRelayLogVideo; }
        }

        public int RFPresel2ndInputSwitch
        {
            get { return this.m_Rfpresel2ndInputSwitch; }
        }
        public int RFPreselBypassSwitch
        {
            get { return this.m_RfpreselBypassSwitch; }
        }

        /// <summary>
        /// Plain stored value; the setter accepts any double without range checks.
        /// </summary>
        public double MinTempExtreme
        {
            get { return m_MinTempExtreme; }
            set { m_MinTempExtreme = value; }
        }
        public double MaxTempExtreme
        {
            get { return m_MaxTempExtreme; }
            set { m_MaxTempExtreme = value; }
        }

        /// <summary>
        /// Write-only: reported as "Time Of Last Characterize Preselector" for families other than
        /// MXE.
        /// </summary>
        public double DateTimePreselectorCharacterization
        {
            set { m_DateTimePreselectorCharacterization = value; }
        }

        public double TemperaturePreselectorCharacterization
        {
            set { m_TempPreselectorCharacterization = value; }
        }
        #endregion

        #region IHardwareObject
        /// <summary>
        /// Nothing to bind here; GetStatsList reads m_PathModelOptions and m_AlignDataFactory,
        /// which are inherited members and are not assigned in this class.
        /// </summary>
        public override void Bind(HardwareManager hardwareManager)
        {
        }
        #endregion

        #region Manipulate the datastructure
        //for 2dB atten
        public void IncrementCalSwitch()
        {
            // Each Increment adds one with plain int addition. Unless checked arithmetic is
            // enabled, a count past int.MaxValue wraps to a negative number.
            this.m_CalSwitch += 1;
        }
        public void IncrementCouplingSwitch()
        {
            this.m_CouplingSwitch += 1;
        }
        public void Increment2dBAttenA()
        {
            this.m_AttenA2dB += 1;
        }
        public void Increment2dBAttenB()
        {
            this.m_AttenB2dB += 1;
        }
        //for 10dB atten
        public void Increment6dBAtten()
        {
            this.m_Atten6dB += 1;
        }
        public void Increment10dBAtten()
        {
            this.m_Atten10dB += 1;
        }
        public void Increment20dBAtten()
        {
            this.m_Atten20dB += 1;
        }
        public void Increment30dBAtten()
        {
            this.m_Atten30dB += 1;
        }
        public void Increment40dBAtten()
        {
            this.m_Atten40dB += 1;
        }
        public void IncrementFixedAtten()
        {
            this.m_FixedAtten += 1;
        }
        public void IncrementAuxIFOutRelayIF()
        {
            this.m_AuxIFOutRelayIF += 1;
        }
        public void IncrementAuxIFOutRelayLogVideo()
        {
            this.m_AuxIFOutRelayLogVideo += 1;
        }

        #region 8.4 GHz Preselector
        //for 8.4 GHz preselector
        public void IncrementPreselectorBypassSwith()
        {
            // Reported as "Preselector Bypass Cycles" in GetAttenList and cleared by
            // CardGroups.MPB or All.
            this.m_PreselectorBypassSwitch += 1;
        }
        public void IncrementInputSwitchBypassSwitch()
        {
            // Reported as "Low Noise Path Cycles" in GetAttenList and cleared by CardGroups.LNP or
            // All.
            this.m_InputSwitchBypassSwitch += 1;
        }
        #endregion

        #region 26.5 GHz Preselector
        //for 26.5 GHz preselector
        public void IncrementRFPresel2ndInputSwitch()
        {
            // Reported only for MXE, as "RFPresel Input2 Switch Cycles"; cleared by RFPInput2 or
            // All.
            this.m_Rfpresel2ndInputSwitch += 1;
        }
        public void IncrementRFPreselBypassSwitch()
        {
            // Reported only for MXE, as "RFPresel Bypass Switch Cycles"; cleared by RFPBypass or
            // All.
            this.m_RfpreselBypassSwitch += 1;
        }
        #endregion

        /// <summary>
        /// Maps each group to its reset helpers. All runs all seven helpers, which makes it the
        /// only group that clears the AuxIF relay counts. A value outside the enum reaches default
        /// and clears nothing. Example: ZeroInstrumentStatus(CardGroups.MPB) sets only the
        /// preselector bypass count to 0 and leaves every attenuator count unchanged.
        /// </summary>
        public void ZeroInstrumentStatus(CardGroups group)
        {
            switch (group)
            {
                case CardGroups.A:
                    ZerroAttenuatorA();
                    break;
                case CardGroups.B:
                    ZerroAttenuatorB();
                    break;
                case CardGroups.LNP:
                    ZeroInputBypassSwitch();
                    break;
                case CardGroups.MPB:
                    ZeroPreselectorBypassSwitch();
                    break;
                case CardGroups.RFPInput2:
                    ZeroRFPresel2ndInputSwitch();
                    break;
                case CardGroups.RFPBypass:
                    ZeroRFPreselBypassSwitch();
                    break;
                case CardGroups.All:
                    ZerroAttenuatorA();
                    ZerroAttenuatorB();
                    ZerroAuxIFOutRelays();
                    ZeroInputBypassSwitch();
                    ZeroPreselectorBypassSwitch();
                    ZeroRFPresel2ndInputSwitch();
                    ZeroRFPreselBypassSwitch();
                    break;

                default:
                    break;
            }
            
        }

        /// <summary>
        /// Handles CardGroups.A: clears the calibrator and AC/DC coupling switch counts and both 2
        /// dB attenuator counts.
        /// </summary>
        private void ZerroAttenuatorA()
        {
            m_CalSwitch = 0;
            m_CouplingSwitch = 0;
            m_AttenA2dB = 0;
            m_AttenB2dB = 0;
        }
        /// <summary>
        /// Handles CardGroups.B: clears the 6, 10, 20, 30 and 40 dB counts and the fixed attenuator
        /// count.
        /// </summary>
        private void ZerroAttenuatorB()
        {
            m_Atten6dB = 0;
            m_Atten10dB = 0;
            m_Atten20dB = 0;
            m_Atten30dB = 0;
            m_Atten40dB = 0;
            m_FixedAtten = 0;
        }
        /// <summary>
        /// Reached only through CardGroups.All.
        /// </summary>
        private void ZerroAuxIFOutRelays()
        {
            m_AuxIFOutRelayIF = 0;
            m_AuxIFOutRelayLogVideo = 0;
        }
        private void ZeroInputBypassSwitch()
        {
            m_InputSwitchBypassSwitch = 0;
        }
        private void ZeroPreselectorBypassSwitch()
        {
            m_PreselectorBypassSwitch = 0;
        }
        private void ZeroRFPresel2ndInputSwitch()
        {
            m_Rfpresel2ndInputSwitch = 0;
        }
        private void ZeroRFPreselBypassSwitch()
        {
            m_RfpreselBypassSwitch = 0;
        }
        #endregion

        #region Generate list entries for the I/O Library

        /// <summary>
        /// Builds the report in a fixed order. The calibrator switch entry always comes first, then
        /// the family-specific entries, then the two noise model entries if option NF2 is present.
        /// Each helper returns its own ArrayList, and AddRange copies it onto the end of the first
        /// list.
        /// </summary>
        public ArrayList GetStatsList()
        {
            ArrayList CalSwitch = GetCalSwitchList();
            string productFamily = m_PathModelOptions.ProductFamily;
            // A CompareTo result of 0 counts as a match. CXA and CXI add the Fixed Atten entry
            // second and then also take the else branch below. That gives 1 + 1 + 1 + 8 + 2 + 2 =
            // 15 entries before NF2.
            if(productFamily.CompareTo("CXA")==0 || productFamily.CompareTo("CXI")==0)
            {
                CalSwitch.AddRange(GetFixedAttenList());
            }
            // MXE gets 1 + 1 + 8 + 1 + 1 + 6 = 18 entries before NF2, and six of them are read
            // from cal files during this call. Families other than MXE, CXA and CXI get 1 + 1 + 8
            // + 2 + 2 = 14.
            if (productFamily.CompareTo("MXE") == 0)
            {
                CalSwitch.AddRange(this.GetCouplingSwitchList());
                CalSwitch.AddRange(this.GetAttenList());
                CalSwitch.AddRange(this.GetRFPresel2ndInputSwitchList());
                CalSwitch.AddRange(this.GetRFPreselBypassSwitchList());

                CalSwitch.AddRange(GetLastRFPreselectorAlignmentDateTimeAndTemp());

            }
            else
            {
                CalSwitch.AddRange(this.GetCouplingSwitchList());
                CalSwitch.AddRange(this.GetAttenList());
                CalSwitch.AddRange(this.GetPreselectorList());
                CalSwitch.AddRange(this.Get10MHzOutputToReferenceInputList());
            }
            // NF2 appends two more entries; for example, an MXE with NF2 returns 20 strings.
            if (m_PathModelOptions.IsOption("NF2"))
            {
                CalSwitch.AddRange(this.GetSystemNoiseModelList());
            }

            return CalSwitch;
        }

        /// <summary>
        /// Eight entries in a fixed order: six mechanical attenuator counts (2 dB #1, 2 dB #2, 6,
        /// 10, 20 and 30 dB), then the Low Noise Path and Preselector Bypass counts.
        /// </summary>
        private ArrayList GetAttenList()
        {
            ArrayList attenList = new ArrayList();

            m_TheString.Remove(0, m_TheString.Length);
            // Each entry is the label, a comma and the count. For example, twelve
            // Increment2dBAttenA calls since the last reset give "2 dB #1 Mechanical Atten
            // Cycles,12".
            m_TheString.Append("2 dB #1 Mechanical Atten Cycles,");
            m_TheString.Append(this.AttenA2dB.ToString());
            attenList.Add(m_TheString.ToString());

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("2 dB #2 Mechanical Atten Cycles,");
            m_TheString.Append(this.AttenB2dB.ToString());
            attenList.Add(m_TheString.ToString());

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("6 dB Mechanical Atten Cycles,");
            m_TheString.Append(this.Atten6dB.ToString());
            attenList.Add(m_TheString.ToString());

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("10 dB Mechanical Atten Cycles,");
            m_TheString.Append(this.Atten10dB.ToString());
            attenList.Add(m_TheString.ToString());

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("20 dB Mechanical Atten Cycles,");
            m_TheString.Append(this.Atten20dB.ToString());
            attenList.Add(m_TheString.ToString());

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("30 dB Mechanical Atten Cycles,");
            m_TheString.Append(this.Atten30dB.ToString());
            attenList.Add(m_TheString.ToString());

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Low Noise Path Cycles,");
            m_TheString.Append(this.m_InputSwitchBypassSwitch.ToString());
            attenList.Add(m_TheString.ToString());

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Preselector Bypass Cycles,");
            m_TheString.Append(this.m_PreselectorBypassSwitch.ToString());
            attenList.Add(m_TheString.ToString());

            return attenList;
        }

        /// <summary>
        /// Wrapped in a one-entry list so GetStatsList can add it with AddRange like the other
        /// sections.
        /// </summary>
        private ArrayList GetFixedAttenList()
        {
            ArrayList list = new ArrayList();

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Fixed Atten Cycles,");
            m_TheString.Append(this.FixedAtten.ToString());
            list.Add(m_TheString.ToString());

            return list;
        }
        private ArrayList GetCouplingSwitchList()
        {
            ArrayList CouplingSwitchList = new ArrayList();

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("AC/DC Switch Cycles,");
            m_TheString.Append(this.CouplingSwitch.ToString());
            CouplingSwitchList.Add(m_TheString.ToString());

            return CouplingSwitchList;
        }
        /// <summary>
        /// Its list becomes the report returned by GetStatsList, so this entry is always the first
        /// one.
        /// </summary>
        private ArrayList GetCalSwitchList()
        {
            ArrayList CalSwitch = new ArrayList();

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Calibrator Switch Cycles,");
            m_TheString.Append(this.CalSwitch.ToString());
            CalSwitch.Add(m_TheString.ToString());

            return CalSwitch;
        }

        private ArrayList GetAuxIFOutRelayIFList()
        {
            ArrayList AuxIFOutRelayIFList = new ArrayList();

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("AuxIFOut Relay Cycles,");
            m_TheString.Append(this.m_AuxIFOutRelayIF.ToString());
            AuxIFOutRelayIFList.Add(m_TheString.ToString());

            return AuxIFOutRelayIFList;
        }
        private ArrayList GetAuxIFOutRelayLogVideoList()
        {
            ArrayList AuxIFOutRelayLogVideoList = new ArrayList();

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("AuxIFOutLogVideo Relay Cycles,");
            m_TheString.Append(this.m_AuxIFOutRelayLogVideo.ToString());
            AuxIFOutRelayLogVideoList.Add(m_TheString.ToString());

            return AuxIFOutRelayLogVideoList;
        }

        private ArrayList GetRFPresel2ndInputSwitchList()
        {
            ArrayList list = new ArrayList();

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("RFPresel Input2 Switch Cycles,");
            m_TheString.Append(this.RFPresel2ndInputSwitch.ToString());
            list.Add(m_TheString.ToString());

            return list;
        }

        private ArrayList GetRFPreselBypassSwitchList()
        {
            ArrayList list = new ArrayList();

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("RFPresel Bypass Switch Cycles,");
            m_TheString.Append(this.RFPreselBypassSwitch.ToString());
            list.Add(m_TheString.ToString());

            return list;
        }

        /// <summary>
        /// Reports the last values passed to DateTimeRefClockOutput and TempRefClockOutput, or 0
        /// for each if never set. double.ToString formats with the current culture, so the decimal
        /// separator in the entry follows the calling thread's culture.
        /// </summary>
        private ArrayList Get10MHzOutputToReferenceInputList()
        {
            ArrayList list = new ArrayList();

            //Time and date of last Reference Clock Output alignment
            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Time Of Last Reference Clock Output Alignment,");
            m_TheString.Append(m_DateTimeRefClockOutput.ToString());
            list.Add(m_TheString.ToString());

            //Temp at Last Reference Clock Output Alignment
            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Temperature Of Last Reference Clock Output Alignment,");
            m_TheString.Append(m_TempRefClockOutput.ToString());
            list.Add(m_TheString.ToString());

            return list;
        }

        /// <summary>
        /// Same pattern for the values set through DateTimePreselectorCharacterization and
        /// TemperaturePreselectorCharacterization.
        /// </summary>
        private ArrayList GetPreselectorList()
        {
            ArrayList list = new ArrayList();

            //Time and date of last preselector charcaterization
            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Time Of Last Characterize Preselector,");
            m_TheString.Append(m_DateTimePreselectorCharacterization.ToString());
            list.Add(m_TheString.ToString());

            //Temp at Last Presel Characterization
            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Temperature Of Last Characterize Preselector,");
            m_TheString.Append(m_TempPreselectorCharacterization.ToString());
            list.Add(m_TheString.ToString());

            return list;
        }

        /// <summary>
        /// Reads index 0 of each cal file as a temperature and index 1 as a date/time. For
        /// conducted and for radiated alignment it compares the DeltaP0 and DeltaP1 files and keeps
        /// the pair whose index 1 is smaller; on a tie the P0 pair stays. Results are also stored
        /// in the m_Last... fields. The method returns six entries: conducted time and temperature,
        /// radiated time and temperature, then characterization time and temperature.
        /// </summary>
        private ArrayList GetLastRFPreselectorAlignmentDateTimeAndTemp()
        {
            ArrayList rfPreselList = new ArrayList();

            BasicCalFile tempCalFile;

            //Get the last alignment date and temp values;
            tempCalFile = m_AlignDataFactory.GetCalFile("RFPreselConductedDeltaP0") as BasicCalFile;
            m_LastConductedAlignTemp = tempCalFile[0];
            m_LastConductedAlignDateTime = tempCalFile[1];

            tempCalFile = m_AlignDataFactory.GetCalFile("RFPreselConductedDeltaP1") as BasicCalFile;
            // Example: P0 has 100 at index 1 and P1 has 90; since 100 > 90, both values are
            // replaced with P1's, giving time 90. If P1 held 110, P0's pair would be kept. Time
            // and temperature are always replaced together, so they always come from the same
            // file.
            if (m_LastConductedAlignDateTime > tempCalFile[1])
            {
                m_LastConductedAlignTemp = tempCalFile[0];
                m_LastConductedAlignDateTime = tempCalFile[1];
            }

            tempCalFile = m_AlignDataFactory.GetCalFile("RFPreselRadiatedDeltaP0") as BasicCalFile;
            m_LastRadiatedAlignTemp = tempCalFile[0];
            m_LastRadiatedAlignDateTime = tempCalFile[1];

            tempCalFile = m_AlignDataFactory.GetCalFile("RFPreselRadiatedDeltaP1") as BasicCalFile;
            if (m_LastRadiatedAlignDateTime > tempCalFile[1])
            {
                m_LastRadiatedAlignTemp = tempCalFile[0];
                m_LastRadiatedAlignDateTime = tempCalFile[1];
            }

            //Time at last Characterization
            tempCalFile = m_AlignDataFactory.GetCalFile("RFPreselFilterRamOffsetVTune1") as BasicCalFile;
            // The characterization pair comes from a single file, with no comparison.
            m_LastRfPreselCharacterizeAlignTemp = tempCalFile[0];
            m_LastRfPreselCharacterizeDateTime = tempCalFile[1];

            //Time of Last Presel Conducted Alignment
            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Time Of Last RFPresel Conducted Alignment,");
            m_TheString.Append(this.m_LastConductedAlignDateTime.ToString());
            rfPreselList.Add(m_TheString.ToString());

            //Temp at Last Presel Alignment
            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Temperature Of Last RFPresel Conducted Alignment,");
            m_TheString.Append(this.m_LastConductedAlignTemp.ToString());
            rfPreselList.Add(m_TheString.ToString());

            //Time of Last Presel Radiated Alignment
            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Time Of Last RFPresel Radiated Alignment,");
            m_TheString.Append(this.m_LastRadiatedAlignDateTime.ToString());
            rfPreselList.Add(m_TheString.ToString());

            //Temp at Last Presel Alignment
            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Temperature Of Last RFPresel Radiated Alignment,");
            m_TheString.Append(this.m_LastRadiatedAlignTemp.ToString());
            rfPreselList.Add(m_TheString.ToString());

            //Time of last Presel Characterization
            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Time Of Last Characterize RF Preselector,");
            m_TheString.Append(this.m_LastRfPreselCharacterizeDateTime.ToString());
            rfPreselList.Add(m_TheString.ToString());

            //Temp at Last Presel Characterization
            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Temperature Of Last Characterize RF Preselector,");
            m_TheString.Append(this.m_LastRfPreselCharacterizeAlignTemp.ToString());
            rfPreselList.Add(m_TheString.ToString());

            return rfPreselList;
        }

        /// <summary>
        /// Returns the noise model time and temperature as two entries. The two GetCalFile calls
        /// sit outside the try, so their exceptions reach the caller; only the index reads are
        /// guarded.
        /// </summary>
        private ArrayList GetSystemNoiseModelList()
        {
            ArrayList SysNoiseModelList = new ArrayList();

            BasicCalFile tempCalFile;
            double sysNoiseModelAlignDateTime;
            double sysNoiseModelAlignTemp;
            //Get the last alignment date and temp values;
            tempCalFile = m_AlignDataFactory.GetCalFile("SystemNoiseModelAlignmentInfo") as BasicCalFile;
            BasicCalFile tempCalFile1 = m_AlignDataFactory.GetCalFile("TempOfSystemNoiseModelAlignment") as BasicCalFile;
            try
            {
                sysNoiseModelAlignDateTime = tempCalFile[0];
                sysNoiseModelAlignTemp = tempCalFile1[0];
            }
            catch
            {
                // If either read throws, both values fall back together to 0 and -275, and the two
                // entries are still added with those values.
                sysNoiseModelAlignDateTime = 0;
                sysNoiseModelAlignTemp = -275;
            }

            //Time of Last System Noise Model Alignment
            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Time Of Last System Noise Model Alignment,");
            m_TheString.Append(sysNoiseModelAlignDateTime.ToString());
            SysNoiseModelList.Add(m_TheString.ToString());

            //Temp at Last System Noise Model Alignment
            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Temperature Of Last System Noise Model Alignment,");
            m_TheString.Append(sysNoiseModelAlignTemp.ToString());
            SysNoiseModelList.Add(m_TheString.ToString());

            return SysNoiseModelList;
        }
        #endregion
    }
}
