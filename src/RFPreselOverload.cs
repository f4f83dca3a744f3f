/*
 * Keeps the RF preselector overload DAC calibration for two RF inputs and turns it into a DAC
 * setting between 0 and 255, corrected for temperature. Bind subscribes to cal file change events.
 * The handlers write each alignment row into per-input raw tables, slope tables and reference
 * temperatures, and mark the raw data as changed. GenerateOverloadDacValue regroups changed raw
 * rows into per-band frequency/DAC lists, GetInterpolatedOverloadDAC reads those lists, and
 * CalculatedOverloadDacValueWithTempCoeff scales the result by ten to the power of (temperature
 * change times slope). The input 2 tables are used only while m_Rf2OverloadDataValid is true;
 * otherwise the input 1 tables serve both inputs.
 */
using System;
using System.Collections;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData;
using Agilent.Physics;

namespace HADS
{
    #region BandPath Utilities

    /// <summary>
    /// All tables start empty and are filled only through the event handlers hooked up in Bind, so
    /// the class returns defaults until cal data has been delivered.
    /// </summary>
    public class RFPreselOverload : LogicalMeasHW
    {
        #region InputPortSelection Enum
        // Input Port select constants
        public enum InputPortSelectEnum
        {
            /// <summary>
            /// Code below compares the port against the literal 0 to mean input 1, so RFInput1 must
            /// keep the value 0.
            /// </summary>
            RFInput1 = 0,
            RFInput2 = 1,
        };
        #endregion

        #region Constructors
        /// <summary>
        /// The changed flags start false, so nothing is regrouped until a row arrives. Input 2 is
        /// taken as valid until row 0 of the RFPreselRf2OverloadDAC file says otherwise. The
        /// temperature is 25 until row 2 of SystemTemperature arrives.
        /// </summary>
        public RFPreselOverload()
        {

            m_Rf1OverloadDataChange = false;
            m_Rf2OverloadDataChange = false;

            m_currentTemperature = 25.0; // defaultTemp

            m_Rf2OverloadDataValid = true;

            m_Rf1OverloadHashTable = new Hashtable();
            m_Rf2OverloadHashTable = new Hashtable();
            m_Rf1RFPreselOverloadTempSlopeHt = new Hashtable();
            m_Rf2RFPreselOverloadTempSlopeHt = new Hashtable();

            m_Rf1FreqDacHashTable = new Hashtable();
            m_Rf2FreqDacHashTable = new Hashtable();
        }
        #endregion Constructors


        #region members
        /// <summary>
        /// These reference temperatures stay at the field default of 0.0 until row 1 of the
        /// matching TempAtTimeOfOverload file arrives, so a missing file makes the whole current
        /// temperature count as the change.
        /// </summary>
        protected double m_Rf1RadiatedTempAtTimeOfOverloadAdjustmentInDegC;
        protected double m_Rf1ConductedTempAtTimeOfOverloadAdjustmentInDegC;
        protected double m_Rf2RadiatedTempAtTimeOfOverloadAdjustmentInDegC;
        protected double m_Rf2ConductedTempAtTimeOfOverloadAdjustmentInDegC;
        /// <summary>
        /// Values are the slopes as delivered. They are written by the slope handlers and read by
        /// CalculatedOverloadDacValueWithTempCoeff under band.ToString().
        /// </summary>
        protected Hashtable m_Rf1RFPreselOverloadTempSlopeHt; //This is for conducted and radiated data, key value will be the filterband
        protected Hashtable m_Rf2RFPreselOverloadTempSlopeHt; //This is for conducted and radiated data, key value will be the filterband
        /// <summary>
        /// Updated only from row 2 of the SystemTemperature cal file.
        /// </summary>
        protected double m_currentTemperature;
        /// <summary>
        /// Set from row 0 of the RFPreselRf2OverloadDAC file: a zero there sends every input 2
        /// request to the input 1 tables.
        /// </summary>
        protected bool m_Rf2OverloadDataValid;

        /// <summary>
        /// Raw rows keyed "0", "1", ... (file row index minus one), each holding an OverloadDACData
        /// that is built up field by field as the three files arrive.
        /// </summary>
        private Hashtable m_Rf1OverloadHashTable;
        private Hashtable m_Rf2OverloadHashTable;
        /// <summary>
        /// Grouped results of ExtractFreqDacPairsData, keyed by band name with an ArrayFreqDacPairs
        /// value. They are rebuilt from scratch on each regroup.
        /// </summary>
        private Hashtable m_Rf1FreqDacHashTable;
        private Hashtable m_Rf2FreqDacHashTable;
        /// <summary>
        /// True while the raw table holds rows that have not been regrouped yet. Set by the row
        /// handlers and by a failed lookup, and cleared after a successful regroup.
        /// </summary>
        private bool m_Rf1OverloadDataChange;
        private bool m_Rf2OverloadDataChange;

        /// <summary>
        /// Shared evaluator that computes a value between bracketing points in the zero-span case.
        /// </summary>
        private FreqRespUtility m_Evaluator = FreqRespUtility.Instance;

        /// <summary>
        /// Exposes the input 1 changed flag, so callers can see that GenerateOverloadDacValue still
        /// has work to do.
        /// </summary>
        public bool Rf1OverloadDACDataChanged
        {
            get { return m_Rf1OverloadDataChange; }
        }

        public bool Rf2OverloadDACDataChanged
        {
            get { return m_Rf2OverloadDataChange; }
        }
        #endregion members

        #region MemberFunctions
        /// <summary>
        /// Hooks one handler to each of 15 cal files: the system temperature plus seven files per
        /// RF input. A file the factory does not return, or that is not a BasicCalFile, is skipped,
        /// and its data then stays at the defaults.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            // bind the System Temperature events
            BasicCalFile calFile;

            // Only row 2 of this file is used, as the current temperature.
            calFile = AlignDataFactory.Instance.GetCalFile("SystemTemperature") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(this.SystemTemperatureRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselOverloadFilterPath") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(this.RFPreselOverloadFilterPathRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselOverloadFrequency") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(this.RFPreselOverloadFrequencyRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselOverloadDAC") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(this.RFPreselOverloadDACRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselConductedOverloadTempSlope") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(this.RFPreselConductedOverloadTempSlopeRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRadiatedOverloadTempSlope") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(this.RFPreselRadiatedOverloadTempSlopeRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselConductedTempAtTimeOfOverload") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(this.RFPreselConductedTempAtTimeOfOverloadRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRadiatedTempAtTimeOfOverload") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(this.RFPreselRadiatedTempAtTimeOfOverloadRowChanged);
            }

            // The input 2 files mirror the input 1 set above, each routed to the Rf2 tables and
            // fields.
            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf2OverloadFilterPath") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(this.RFPreselRf2OverloadFilterPathRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf2OverloadFrequency") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(this.RFPreselRf2OverloadFrequencyRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf2OverloadDAC") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(this.RFPreselRf2OverloadDACRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf2ConductedOverloadTempSlope") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(this.RFPreselRf2ConductedOverloadTempSlopeRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf2RadiatedOverloadTempSlope") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(this.RFPreselRf2RadiatedOverloadTempSlopeRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf2ConductedTempAtTimeOfOverload") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(this.RFPreselRf2ConductedTempAtTimeOfOverloadRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf2RadiatedTempAtTimeOfOverload") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(this.RFPreselRf2RadiatedTempAtTimeOfOverloadRowChanged);
            }

        }

        /// <summary>
        /// Nothing to prepare here: the tables are made in the constructor and filled by the
        /// handlers bound in Bind.
        /// </summary>
        public override void Init()
        {
        }

        #region Conversion

        /// <summary>
        /// Convert the Physics enum to the enum used in the AlignData for filter bandpass, 
        /// They both are synced with each other.
        /// </summary>
        /// <param name="enumIdx"></param>
        /// <returns></returns>
        public RFPresel_BandLockEnum MapPhysicsEnumToFilterBand(int enumIdx)
        {
            // Physics index to band, one case per index from 0 to 25. For example, index 3 gives
            // bandlock2LoConducted and index 23 gives bandlockWBOff.
            RFPresel_BandLockEnum bandpass = RFPresel_BandLockEnum.RfpResultMsmtBand;
            switch (enumIdx)
            {
                case 0:
                    bandpass = RFPresel_BandLockEnum.bandlock3Lo;
                    break;
                case 1:
                    bandpass = RFPresel_BandLockEnum.bandlock3Hi;
                    break;
                case 2:
                    bandpass = RFPresel_BandLockEnum.bandlock2LoRadiated;
                    break;
                case 3:
                    bandpass = RFPresel_BandLockEnum.bandlock2LoConducted;
                    break;
                case 4:
                    bandpass = RFPresel_BandLockEnum.bandlock2HiRadiated;
                    break;
                case 5:
                    bandpass = RFPresel_BandLockEnum.bandlock2HiConducted;
                    break;
                case 6:
                    bandpass = RFPresel_BandLockEnum.bandlock1Lo;
                    break;
                case 7:
                    bandpass = RFPresel_BandLockEnum.bandlock1LoK;
                    break;
                case 8:
                    bandpass = RFPresel_BandLockEnum.bandlock1HiK;
                    break;
                case 9:
                    bandpass = RFPresel_BandLockEnum.bandlock1LoQ;
                    break;
                case 10:
                    bandpass = RFPresel_BandLockEnum.bandlock1HiQ;
                    break;
                case 11:
                    bandpass = RFPresel_BandLockEnum.bandlock1LoU;
                    break;
                case 12:
                    bandpass = RFPresel_BandLockEnum.bandlock1HiU;
                    break;
                case 13:
                    bandpass = RFPresel_BandLockEnum.bandlock1LoV;
                    break;
                case 14:
                    bandpass = RFPresel_BandLockEnum.bandlock1HiV;
                    break;
                case 15:
                    bandpass = RFPresel_BandLockEnum.bandlock1LoE;
                    break;
                case 16:
                    bandpass = RFPresel_BandLockEnum.bandlock1HiE;
                    break;
                case 17:
                    bandpass = RFPresel_BandLockEnum.bandlock1LoW;
                    break;
                case 18:
                    bandpass = RFPresel_BandLockEnum.bandlock1HiW;
                    break;
                case 19:
                    bandpass = RFPresel_BandLockEnum.bandlock1LoF;
                    break;
                case 20:
                    bandpass = RFPresel_BandLockEnum.bandlock1HiF;
                    break;
                case 21:
                    bandpass = RFPresel_BandLockEnum.bandlock1LoD;
                    break;
                case 22:
                    bandpass = RFPresel_BandLockEnum.bandlock1HiD;
                    break;
                case 23:
                    bandpass = RFPresel_BandLockEnum.bandlockWBOff;
                    break;
                case 24:
                    bandpass = RFPresel_BandLockEnum.bandlock1LoJ;
                    break;
                case 25:
                    bandpass = RFPresel_BandLockEnum.bandlock1HiJ;
                    break;
                // Any index outside 0 to 25 falls back to RfpResultMsmtBand, the same value a raw
                // entry has before its filter path row arrives.
                default:
                    bandpass = RFPresel_BandLockEnum.RfpResultMsmtBand;
                    break;
            }

            return bandpass;
        }
        #endregion 

        #region Input Port selection
        /// <summary>
        /// Must run after cal rows have arrived and before GetInterpolatedOverloadDAC, because the
        /// lookup reads only the grouped tables this method fills. When no rows have changed since
        /// the last regroup, it returns at once.
        /// </summary>
        public void GenerateOverloadDacValue(InputPortSelectEnum rfPort)
        {
            // Input 2 is served from its own tables only while its data is valid; any other case,
            // including RFInput2 with invalid data, regroups the input 1 tables.
            if (rfPort == InputPortSelectEnum.RFInput2 && m_Rf2OverloadDataValid)
            {
                if (m_Rf2OverloadDataChange == false)
                    return;
                ExtractFreqDacPairsData(m_Rf2OverloadHashTable, m_Rf2FreqDacHashTable);
                // The flag is cleared only after the regroup returns. If ExtractFreqDacPairsData
                // throws, the flag stays true and the next call tries again.
                m_Rf2OverloadDataChange = false;
            }
            else
            {
                if (m_Rf1OverloadDataChange == false)
                    return;
                ExtractFreqDacPairsData(m_Rf1OverloadHashTable, m_Rf1FreqDacHashTable);
                m_Rf1OverloadDataChange = false;
            }
        }
        #endregion

        #region Linear Interpolation for Calculation of Overload DAC

        /// <summary>
        /// Calculate the interpolated value of DAC.
        /// </summary>
        /// <param name="band"></param>
        /// <param name="frequency"></param>
        /// <returns></returns>
        public double GetInterpolatedOverloadDAC(RFPresel_BandLockEnum band, double frequency, bool zeroSpan, InputPortSelectEnum rfPort, double defaultDacValue)
        {
            // Returns defaultDacValue unless the band's grouped list exists and holds data. In
            // zero span it gives a value for the exact frequency; otherwise it uses the band's
            // first stored DAC.
            double overloadDAC = defaultDacValue;
            Hashtable overloadHashTable = new Hashtable();
            try
            {
                if (rfPort == InputPortSelectEnum.RFInput2 && m_Rf2OverloadDataValid)
                {
                    // Hashtable.Clone is shallow, so the ArrayFreqDacPairs objects are shared with
                    // the stored table. The ToArray copies below keep the sort from reordering the
                    // stored lists.
                    overloadHashTable = m_Rf2FreqDacHashTable.Clone() as Hashtable;
                }
                else
                {
                    overloadHashTable = m_Rf1FreqDacHashTable.Clone() as Hashtable;
                }

                // A band with no grouped entry gives null here, and the next line then throws into
                // the catch block.
                ArrayFreqDacPairs arrayPairs = (ArrayFreqDacPairs)overloadHashTable[band.ToString()];

                int numOfData = arrayPairs.FrequencyArray.Count;

                if (zeroSpan)
                {
                    // The two arrays are parallel: index i of each comes from the same alignment
                    // row.
                    double[] freqData = (double[])arrayPairs.FrequencyArray.ToArray(typeof(double));
                    double[] dacData = (double[])arrayPairs.OverloadDacArray.ToArray(typeof(double));
                    SortByAccending(freqData, dacData);

                    double interpDAC = 0;
                    // Frequencies outside the measured range take the DAC at the nearest end. With
                    // points at 1 GHz and 3 GHz, 5 GHz uses the 3 GHz DAC and 0.5 GHz uses the 1
                    // GHz DAC.
                    if (frequency > freqData[freqData.Length - 1])
                    {
                        interpDAC = dacData[freqData.Length - 1];
                    }
                    else if (frequency < freqData[0])
                    {
                        interpDAC = dacData[0];
                    }
                    else
                    {
                        // Only in-range frequencies reach the evaluator, with the arrays already
                        // sorted by frequency.
                        interpDAC = m_Evaluator.DetermineValue(freqData, dacData, frequency);

                    }
                    // The value is rounded to a whole DAC step but kept as a double. For example,
                    // 127.6 becomes 128.0.
                    overloadDAC = (int)Math.Round(interpDAC);

                }
                else
                {// Simply take the first DAC value.
                    // For a swept span the frequency is ignored and the first DAC in row order is
                    // used, because ExtractFreqDacPairsData appends in row order and nothing here
                    // is sorted.
                    overloadDAC = Convert.ToDouble(arrayPairs.OverloadDacArray[0]);
                }
            }
            catch
            {
                // Any failure, such as a missing band or an empty list, marks the matching input
                // as changed, so the next GenerateOverloadDacValue rebuilds its grouped table
                // instead of returning early.
                if (rfPort == InputPortSelectEnum.RFInput2 && m_Rf2OverloadDataValid)
                {
                    m_Rf2OverloadDataChange = true;
                }
                else
                {
                    m_Rf1OverloadDataChange = true;
                }

                return defaultDacValue;
            }
            return overloadDAC;
        }


        /// <summary>
        /// Gets the overload DAC for the band, then scales it by the temperature change since
        /// alignment. A start equal to the stop counts as zero span, and the start is then used as
        /// the interpolation frequency. The result is rounded and clamped to the range 0 to 255.
        /// </summary>
        public virtual int CalculatedOverloadDacValueWithTempCoeff(RFPresel_BandLockEnum band, double startFrequency, double stopFrequency, InputPortSelectEnum rfPort, double rbw, RFPresel_BandLockEnum bandlock)
        {
            double dacDelta = 0.0;
            double tempAtTimeOfOverloadAdjustment = 0.0;
            // 255 is also the default passed to the lookup, so missing data yields 255 before any
            // scaling.
            double interPolatedOverloadDAC = 255.0;
            double tempCoeff = 0.0;

            if (startFrequency == stopFrequency)   //zero span
            {
                interPolatedOverloadDAC = GetInterpolatedOverloadDAC(band, startFrequency, true, rfPort, 255);
            }
            else
            {
                interPolatedOverloadDAC = GetInterpolatedOverloadDAC(band, 0.0, false, rfPort, 255);
            }

            string str_band = band.ToString();
            // The band name decides between radiated and conducted reference temperatures. rfPort
            // == 0 is RFInput1, and input 2 falls back to the input 1 temperature while its data
            // is invalid.
            if (str_band.Contains("Radiated") && rfPort == 0)
            {
                tempAtTimeOfOverloadAdjustment = m_Rf1RadiatedTempAtTimeOfOverloadAdjustmentInDegC;
            }
            else if (str_band.Contains("Radiated") && rfPort == InputPortSelectEnum.RFInput2 && m_Rf2OverloadDataValid == true)
            {
                tempAtTimeOfOverloadAdjustment = m_Rf2RadiatedTempAtTimeOfOverloadAdjustmentInDegC;
            }
            else if (str_band.Contains("Radiated") && rfPort == InputPortSelectEnum.RFInput2 && m_Rf2OverloadDataValid == false)
            {
                tempAtTimeOfOverloadAdjustment = m_Rf1RadiatedTempAtTimeOfOverloadAdjustmentInDegC;
            }
            else if (str_band.Contains("Conducted") && rfPort == 0)
            {
                tempAtTimeOfOverloadAdjustment = m_Rf1ConductedTempAtTimeOfOverloadAdjustmentInDegC;
            }
            else if (str_band.Contains("Conducted") && rfPort == InputPortSelectEnum.RFInput2 && m_Rf2OverloadDataValid == true)
            {
                tempAtTimeOfOverloadAdjustment = m_Rf2ConductedTempAtTimeOfOverloadAdjustmentInDegC;
            }
            else if (str_band.Contains("Conducted") && rfPort == InputPortSelectEnum.RFInput2 && m_Rf2OverloadDataValid == false)
            {
                tempAtTimeOfOverloadAdjustment = m_Rf1ConductedTempAtTimeOfOverloadAdjustmentInDegC;
            }
            else
            {
                // Bands whose names contain neither "Radiated" nor "Conducted" leave here with
                // 255, and the interpolated DAC is not used.
                return 255;
            }

            // The slope table is looked up by band.ToString(). The keys produced by
            // BandPathHashKey in the slope handlers must therefore equal these enum names; a band
            // without a slope row gets no temperature correction.
            if (rfPort == InputPortSelectEnum.RFInput2 && m_Rf2OverloadDataValid == true)
            {
                tempCoeff = Convert.ToDouble(m_Rf2RFPreselOverloadTempSlopeHt[str_band]);
            }
            else
            {
                tempCoeff = Convert.ToDouble(m_Rf1RFPreselOverloadTempSlopeHt[str_band]);
            }

            // Example: current 35 °C, reference 25 °C and slope 0.002 give dacDelta = 10 × 0.002 =
            // 0.02.
            dacDelta = (m_currentTemperature - tempAtTimeOfOverloadAdjustment) * tempCoeff;

            // The delta is applied as a power of ten. Continuing the example, 200 × 10^0.02 ≈ 200
            // × 1.0471 = 209.4, which rounds to 209.
            int finalOverloadDAC = (int)Math.Round(interPolatedOverloadDAC * Math.Pow(10, dacDelta));
            // Example: 250 × 10^0.05 ≈ 280.5 rounds to 281 and is clamped to 255. A negative slope
            // with a large temperature change only shrinks the value, so the lower clamp catches
            // anything below zero.
            if (finalOverloadDAC > 255)
            {
                finalOverloadDAC = 255; // maximum Unsigned char value
            }
            else if (finalOverloadDAC < 0) // Double check we are byte packing properly
            {
                finalOverloadDAC = 0;
            }

            return finalOverloadDAC;
        }


        /// <summary>
        /// The entire array of data is extracted into a Hashtable, with key as 
        /// RfPreselFilterBand and value as ArrayFreqDacPairs.
        /// </summary>
        private void ExtractFreqDacPairsData(System.Collections.Hashtable allData, Hashtable resultPairs)
        {
            // The raw keys must run unbroken from "0" to Count - 1. A gap makes the lookup return
            // null, the field access throws, and the catch rethrows. The result table is cleared
            // first, so a failure leaves it partly filled.
            int numOfData = allData.Count;
            resultPairs.Clear();
            try
            {
                for (int b = 0; b < numOfData; b++)
                {
                    // Rows are visited in index order, so each band's lists keep the file's row
                    // order, which the swept-span lookup depends on.
                    OverloadDACData rfpData = (OverloadDACData)allData[b.ToString()];
                    string overloadbpKey = rfpData.RfPreselFilterBand.ToString();
                    double freq = rfpData.Frequency;
                    double overloaddac = rfpData.OverloadDAC;

                    ArrayFreqDacPairs freqPairsArrayList;

                    // Rows with the same band are appended to one pair of lists, and both lists
                    // always grow together, so they stay the same length.
                    if (resultPairs.Contains(overloadbpKey))
                    {
                        freqPairsArrayList = (ArrayFreqDacPairs)resultPairs[overloadbpKey];
                        freqPairsArrayList.FrequencyArray.Add(freq);
                        freqPairsArrayList.OverloadDacArray.Add(overloaddac);
                    }
                    else
                    {
                        freqPairsArrayList = new ArrayFreqDacPairs();
                        freqPairsArrayList.FrequencyArray.Add(freq);
                        freqPairsArrayList.OverloadDacArray.Add(overloaddac);
                        resultPairs[overloadbpKey] = freqPairsArrayList;
                    }
                }

            }
            catch
            {
                // The original exception is replaced by this generic one. The caller's changed
                // flag stays set, because GenerateOverloadDacValue clears it only after a normal
                // return.
                throw new Exception("Exception in Extract Overload Frequency and Dac value");
            }
        }
        #endregion

        #region Event Handlers

        private void SystemTemperatureRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Other rows of the temperature file are ignored.
            if (e.Index == 2)
            {
                m_currentTemperature = e.Value;
            }
        }

        /// <summary>
        /// Bubble sort with n - 1 passes that moves each DAC together with its frequency. Example:
        /// freqs {3, 1, 2} with dacs {30, 10, 20} become {1, 2, 3} with {10, 20, 30}.
        /// </summary>
        private void SortByAccending(double[] freqs, double[] dacs)
        {
            int datalen = freqs.Length;
            for (int interator = 0; interator < datalen - 1; interator++)
            {
                for (int j = 0; j < datalen - 1; j++)
                {
                    // The strict comparison leaves rows with equal frequencies in their original
                    // order.
                    if (freqs[j] > freqs[j + 1])
                    {
                        double freqTemp = freqs[j + 1];
                        freqs[j + 1] = freqs[j];
                        freqs[j] = freqTemp;
                        double dacTemp = dacs[j + 1];
                        dacs[j + 1] = dacs[j];
                        dacs[j] = dacTemp;
                    }
                }

            }
        }

        /// <summary>
        /// The entry of one alignment point. Its filter path, frequency and DAC come in three
        /// files, in whatever order they are delivered; the first row of any of them makes the
        /// entry (band not yet named, frequency and DAC 0) and the others fill it in.
        /// </summary>
        private static OverloadDACData OverloadEntry(Hashtable table, string key)
        {
            // A Hashtable indexer gives null for a missing key, and that null is what triggers
            // creation of the entry.
            OverloadDACData data = (OverloadDACData)table[key];
            if (data == null)
            {
                data = new OverloadDACData();
                table[key] = data;
            }
            return data;
        }

        private void RFPreselOverloadFilterPathRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            // Row 0 is the reference row and is skipped. Data row n is stored under key n - 1, so
            // row 1 becomes "0", as ExtractFreqDacPairsData expects.
            if (index <= 0)
            {
                return;
            }
            string key = (index - 1).ToString();
            // The row value is cast to int and mapped to a band; for example, 6 becomes
            // bandlock1Lo.
            OverloadEntry(m_Rf1OverloadHashTable, key).RfPreselFilterBand = MapPhysicsEnumToFilterBand((int)e.Value);
            m_Rf1OverloadDataChange = true;

        }

        private void RFPreselRf2OverloadFilterPathRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }
            string key = (index - 1).ToString();
            // Same as the input 1 handler, but it writes to the input 2 raw table and flag.
            OverloadEntry(m_Rf2OverloadHashTable, key).RfPreselFilterBand = MapPhysicsEnumToFilterBand((int)e.Value);
            m_Rf2OverloadDataChange = true;

        }

        private void RFPreselOverloadFrequencyRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }
            string key = (index - 1).ToString();
            // Only the frequency field is written, so the band and DAC of the entry stay as the
            // other files set them.
            OverloadEntry(m_Rf1OverloadHashTable, key).Frequency = e.Value;
            m_Rf1OverloadDataChange = true;
        }

        private void RFPreselRf2OverloadFrequencyRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }
            string key = (index - 1).ToString();
            // Input 2 counterpart of the frequency handler.
            OverloadEntry(m_Rf2OverloadHashTable, key).Frequency = e.Value;
            m_Rf2OverloadDataChange = true;
        }

        private void RFPreselOverloadDACRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }
            string key = (index - 1).ToString();
            // The value is stored as a double; rounding happens only in the zero-span lookup and
            // the final scaling.
            OverloadEntry(m_Rf1OverloadHashTable, key).OverloadDAC = e.Value;
            m_Rf1OverloadDataChange = true;
        }

        private void RFPreselRf2OverloadDACRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            // Unlike the other row handlers, row 0 of this file carries data: it decides whether
            // input 2 has its own calibration.
            if (index == 0)
            {
                // false unless a value exists != 0
                m_Rf2OverloadDataValid = (e.Value == 0 ? false : true);
                return;
            }
            string key = (index - 1).ToString();
            // Data rows are stored under index minus one, as in the other handlers.
            OverloadEntry(m_Rf2OverloadHashTable, key).OverloadDAC = e.Value;
            m_Rf2OverloadDataChange = true;
        }

        private void RFPreselConductedOverloadTempSlopeRowChanged(object sender, CalFileChangedEventArgs e)
        {//overload temp changes for conducted
            int index = e.Index;
            if (index <= 0)     // Reference Row
            {
                return;
            }

            // Data row n gives its slope to the conducted band path key for n - 1. Delivering a
            // row again overwrites the earlier slope.
            string conductedPathKey = BandPathHashKey.GetConductedBandPathKey(index - 1);
            m_Rf1RFPreselOverloadTempSlopeHt[conductedPathKey] = e.Value;
        }

        private void RFPreselRf2ConductedOverloadTempSlopeRowChanged(object sender, CalFileChangedEventArgs e)
        {//overload temp changes for conducted
            int index = e.Index;
            if (index <= 0)     // Reference Row
            {
                return;
            }

            string conductedPathKey = BandPathHashKey.GetConductedBandPathKey(index - 1);
            // Input 2 counterpart; it writes to the Rf2 slope table.
            m_Rf2RFPreselOverloadTempSlopeHt[conductedPathKey] = e.Value;
        }


        private void RFPreselRadiatedOverloadTempSlopeRowChanged(object sender, CalFileChangedEventArgs e)
        {//overload temp changes for radiated
            int index = e.Index;
            if (index <= 0)     // Reference Row
            {
                return;
            }

            // Radiated rows go to the same table as conducted ones, and only the key function
            // tells them apart.
            string radiatedPathKey = BandPathHashKey.GetRadiatedBandPathKey(index - 1);
            m_Rf1RFPreselOverloadTempSlopeHt[radiatedPathKey] = e.Value;
        }

        private void RFPreselRf2RadiatedOverloadTempSlopeRowChanged(object sender, CalFileChangedEventArgs e)
        {//overload temp changes for radiated
            int index = e.Index;
            if (index <= 0)     // Reference Row
            {
                return;
            }

            string radiatedPathKey = BandPathHashKey.GetRadiatedBandPathKey(index - 1);
            // Input 2 counterpart for radiated slopes.
            m_Rf2RFPreselOverloadTempSlopeHt[radiatedPathKey] = e.Value;
        }

        private void RFPreselConductedTempAtTimeOfOverloadRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            // Only row 1 holds the reference temperature; other rows are ignored.
            if (index == 1)
            {
                m_Rf1ConductedTempAtTimeOfOverloadAdjustmentInDegC = (double)e.Value;
            }


        }

        private void RFPreselRf2ConductedTempAtTimeOfOverloadRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index == 1)
            {
                // Input 2 conducted reference, used only while input 2 data is valid.
                m_Rf2ConductedTempAtTimeOfOverloadAdjustmentInDegC = (double)e.Value;
            }


        }

        private void RFPreselRadiatedTempAtTimeOfOverloadRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index == 1)
            {
                // Radiated reference for input 1, also used for input 2 when its data is invalid.
                m_Rf1RadiatedTempAtTimeOfOverloadAdjustmentInDegC = (double)e.Value;
            }


        }

        private void RFPreselRf2RadiatedTempAtTimeOfOverloadRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index == 1)
            {
                // Input 2 radiated reference.
                m_Rf2RadiatedTempAtTimeOfOverloadAdjustmentInDegC = (double)e.Value;
            }


        }
        #endregion

        #endregion MemberFunctions
    }

    #region Overload Data Container
    /// <summary>
    /// This object OverloadDACData maintains the filterpath, the frequency and the DAC value for the overload DAC calibration
    /// </summary>
    public class OverloadDACData : IComparable
    {
        /// <summary>
        /// The band stays RfpResultMsmtBand until a filter path row sets it, so a row whose path
        /// file never arrives is grouped under that name.
        /// </summary>
        public OverloadDACData()
        {
            m_rfpFilterBand = RFPresel_BandLockEnum.RfpResultMsmtBand;
        }
        /// <summary>
        /// The int DAC widens to the double property.
        /// </summary>
        public OverloadDACData(RFPresel_BandLockEnum filterPath, double freq, int dac)
        {
            RfPreselFilterBand = filterPath;
            Frequency = freq;
            OverloadDAC = dac;
        }

        #region members
        public double m_Frequency;
        public double m_OverloadDAC;
        public RFPresel_BandLockEnum m_rfpFilterBand;
        #endregion members

        #region properties
        public double Frequency
        {
            get { return m_Frequency; }
            set { m_Frequency = value; }
        }
        public double OverloadDAC
        {
            get { return m_OverloadDAC; }
            set { m_OverloadDAC = value; }
        }

        public RFPresel_BandLockEnum RfPreselFilterBand
        {
            get { return m_rfpFilterBand; }
            set { m_rfpFilterBand = value; }
        }
        #endregion properties

        #region memberfunctions
        /// <summary>
        /// Implementation of CompareTo for IComparable interface 
        /// </summary>
        public int CompareTo(object obj)
        {
            // Only the exact type is accepted; a subclass instance fails this test and reaches the
            // throw.
            if (obj.GetType() == typeof(OverloadDACData))
            {
                OverloadDACData pairsObj = obj as OverloadDACData;
                // Ordering uses frequency alone, so two entries for different bands at the same
                // frequency compare equal.
                return Frequency.CompareTo(pairsObj.Frequency);
            }

            throw new ArgumentException("object is not a OverloadDACData");
        }
        #endregion memberfunctions
    }

    /// <summary>
    /// This Object is to hold the frequency and DAC value as two separate array lists. 
    /// This Naming convention has been kept same as IF compensation.
    /// </summary>
    public class ArrayFreqDacPairs
    {
        /// <summary>
        /// Both lists start empty and are meant to stay parallel: element i of each is one
        /// frequency/DAC pair.
        /// </summary>
        public ArrayFreqDacPairs()
        {
            m_frequency = new ArrayList();
            m_dacValue = new ArrayList();

        }

        #region members
        public ArrayList m_frequency;
        public ArrayList m_dacValue;
        #endregion members

        #region properties
        /// <summary>
        /// Elements are boxed doubles; GetInterpolatedOverloadDAC turns them into double[] with
        /// ToArray(typeof(double)).
        /// </summary>
        public ArrayList FrequencyArray
        {
            get { return m_frequency; }
            set { m_frequency = value; }
        }

        public ArrayList OverloadDacArray
        {
            get { return m_dacValue; }
            set { m_dacValue = value; }
        }
        #endregion properties
    }

    #endregion

    #endregion
}
