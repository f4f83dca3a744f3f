/*
 * Supplies gain, noise figure and overload settings for an external USB preamplifier. Bind fetches
 * the preamp hardware, and Init, which must follow it, loads frequency, gain and noise figure
 * tables from calibration files plus a fixed set of overload limits. Row-change events on three of
 * those files only set a dirty flag; the next RF or noise figure lookup reloads all three tables
 * before interpolating with FreqRespUtility. Temperature terms come live from the hardware.
 * SetupOverloadThreshold combines the stored limits with the current attenuator and path settings
 * to program the preamp's overload detector.
 */
namespace HADS
{
    using Agilent.Physics;
    using Agilent.SAPhysics.AlignData;
    using Agilent.SAPhysics.AlignData.CalFiles;
    using HADS.CompensatorAttributeType;
    using System;
    using System.Collections;
    using System.Collections.Generic;

    [CompensatorType(CompensatorAttributeType.CompensatorType.ExternalUsbPreampCompensator, CompensatorImplementationType.SoftwareCompensation)]
    public class ExternalUsbPreampCompensator : CompensatorHw
    {
        /// <summary>
        /// Tables start marked dirty; Init loads them and clears the flag.
        /// </summary>
        public ExternalUsbPreampCompensator()
        {
            this.m_Expired = true;
            this.m_NumPoints = 0;
            this.m_CorrectionsDirty = true;
        }

        public override void Bind(HardwareManager hwMgr)
        {
            this.m_ExternalUsbPreamp = hwMgr.GetHardware("ExternalUsbPreamp") as ExternalUsbPreamp;
        }

        public override void Dismiss()
        {
        }

        /// <summary>
        /// Reloads the tables if a calibration row has changed, then interpolates the noise figure
        /// table at freq over the stored frequencies.
        /// </summary>
        public double GetNFCorAtFreq(double freq)
        {
            if (this.m_CorrectionsDirty)
            {
                this.GetCorrectionsFromCalFiles();
            }
            return FreqRespUtility.Instance.DetermineValue(this.m_CorrFreqs, this.m_NFAmps, freq);
        }

        public double GetNFTempCompAtFreq(double freq)
        {
            return this.m_ExternalUsbPreamp.GetNFTempCorrection(freq);
        }

        /// <summary>
        /// Adds the table and temperature noise figure to -173.98 and converts the sum to linear
        /// with a +150 offset. A 5 dB noise figure gives -168.98, then 10^(-18.98/10) ≈ 0.0126.
        /// </summary>
        public double GetNoiseDensity_NPRU(double frequency)
        {
            double thermalNoise = -173.98;
            double noiseFigure = this.GetNFCorAtFreq(frequency) + this.GetNFTempCompAtFreq(frequency);
            double noiseDensity = noiseFigure + thermalNoise;
            return Math.Pow(10.0, (noiseDensity + 150.0) / 10.0);
        }

        public double GetPreampGainAsPower(double freq)
        {
            // Both helpers negate their values, so gainDb is the gain-table value plus the
            // hardware flatness temperature correction; 20 dB gives a factor of 100.
            double gainDb = -(this.GetRFCorAtFreq(freq) + this.GetRFTempCompAtFreq(freq));
            return Math.Pow(10.0, gainDb / 10.0);
        }

        public double GetRFCorAtFreq(double freq)
        {
            if (this.m_CorrectionsDirty)
            {
                this.GetCorrectionsFromCalFiles();
            }
            // The gain table value is returned negated, turning preamp gain into a correction that
            // removes it.
            return -FreqRespUtility.Instance.DetermineValue(this.m_CorrFreqs, this.m_CorrAmps, freq);
        }

        public double GetRFTempCompAtFreq(double freq)
        {
            return -this.m_ExternalUsbPreamp.GetFlatnessTempCorrection(freq);
        }

        /// <summary>
        /// Reads the preamp stored by Bind for its self overload limit. Overload keys 2 to 9 supply
        /// eight limits, each cast to int, so fractional parts are dropped.
        /// </summary>
        public override void Init()
        {
            this.m_ExtUsbFrequenciesFile = AlignDataFactory.Instance.GetCalFile("ExternalUsbPreampFrequencies") as BasicCalFile;
            this.m_ExtUsbGainFile = AlignDataFactory.Instance.GetCalFile("ExternalUsbPreampGain") as BasicCalFile;
            this.m_ExtUsbMatchFile = AlignDataFactory.Instance.GetCalFile("ExternalUsbPreampMatch") as BasicCalFile;
            this.m_ExtUsbNoiseFigureFile = AlignDataFactory.Instance.GetCalFile("ExternalUsbPreampNoiseFigure") as BasicCalFile;
            this.m_ExtUsbFrequenciesFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.ExternalUsbFrequenciesFileChanged);
            this.m_ExtUsbGainFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.ExternalUsbGainFileChanged);
            this.m_ExtUsbNoiseFigureFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.ExternalUsbNFFileChanged);
            BasicCalFile overloadFile = AlignDataFactory.Instance.GetCalFile("ExternalUsbPreampOverloadLimits") as BasicCalFile;
            Dictionary<int, double> overloadTable = overloadFile.GetTable();
            this.m_PreampSelfOLLimit = (int)this.m_ExternalUsbPreamp.OverloadLimit;
            this.m_OLLowBandNominal = (int)overloadTable[2];
            this.m_OLLowBandPreamp = (int)overloadTable[3];
            this.m_OLLowBandEAtten = (int)overloadTable[4];
            this.m_OLHiBandNominal = (int)overloadTable[5];
            this.m_OLHiBandPreamp = (int)overloadTable[6];
            this.m_OLHiBandLnp = (int)overloadTable[7];
            this.m_OLHiBandMpb = (int)overloadTable[8];
            this.m_OLDetectorSensitivity = (int)overloadTable[9];
            this.GetCorrectionsFromCalFiles();
        }

        /// <summary>
        /// Changes on row 0 are ignored; any other row marks the tables for reload on the next
        /// lookup.
        /// </summary>
        private void ExternalUsbFrequenciesFileChanged(object sender, CalFileChangedEventArgs e)
        {
            if (e.Index > 0)
            {
                this.m_CorrectionsDirty = true;
            }
        }

        /// <summary>
        /// Same rule as the frequencies file, applied to the gain table.
        /// </summary>
        private void ExternalUsbGainFileChanged(object sender, CalFileChangedEventArgs e)
        {
            if (e.Index > 0)
            {
                this.m_CorrectionsDirty = true;
            }
        }

        /// <summary>
        /// Same rule as the frequencies file, applied to the noise figure table.
        /// </summary>
        private void ExternalUsbNFFileChanged(object sender, CalFileChangedEventArgs e)
        {
            if (e.Index > 0)
            {
                this.m_CorrectionsDirty = true;
            }
        }

        /// <summary>
        /// Key 1 holds the point count N and keys 2 to N+1 hold the values, with the same keys in
        /// all three files: with N = 3 the frequencies are keys 2, 3 and 4. A gain or noise figure
        /// file with fewer rows makes the dictionary lookup throw. New arrays are allocated on each
        /// reload, so arrays handed out earlier keep their old values.
        /// </summary>
        protected void GetCorrectionsFromCalFiles()
        {
            int keyNum = 2;
            Dictionary<int, double> table = this.m_ExtUsbFrequenciesFile.GetTable();
            this.m_CorrectionPoints = (int)table[1];
            this.m_CorrFreqs = new double[this.m_CorrectionPoints];
            for (int i = 0; i < this.m_CorrectionPoints; i++)
            {
                this.m_CorrFreqs[i] = table[i + keyNum];
            }
            Dictionary<int, double> gainTable = this.m_ExtUsbGainFile.GetTable();
            this.m_CorrAmps = new double[this.m_CorrectionPoints];
            for (int j = 0; j < this.m_CorrectionPoints; j++)
            {
                this.m_CorrAmps[j] = gainTable[j + keyNum];
            }
            Dictionary<int, double> noiseFigureTable = this.m_ExtUsbNoiseFigureFile.GetTable();
            this.m_NFAmps = new double[this.m_CorrectionPoints];
            for (int k = 0; k < this.m_CorrectionPoints; k++)
            {
                this.m_NFAmps[k] = noiseFigureTable[k + keyNum];
            }
            this.m_CorrectionsDirty = false;
            // Min and max come from the first and last frequency, so the table is taken to be in
            // ascending order; an empty table reports -1 for both.
            if (this.m_CorrectionPoints > 0)
            {
                this.m_MaxFreq = this.m_CorrFreqs[this.m_CorrectionPoints - 1];
                this.m_MinFreq = this.m_CorrFreqs[0];
            }
            else
            {
                this.m_MaxFreq = -1.0;
                this.m_MinFreq = -1.0;
            }
        }

        /// <summary>
        /// Returns false and programs nothing if Bind found no preamp. The limit is the smallest of
        /// the limits that apply to the bands and paths in use, raised by the mechanical
        /// attenuation, floored at the detector sensitivity and capped at the preamp's own limit.
        /// </summary>
        public bool SetupOverloadThreshold(ArrayList flatnessBands, List<bool> preamp, int MechAttenSetting, int EAttenSetting, bool lowNoisePath, bool preselectorBypass)
        {
            if (this.m_ExternalUsbPreamp == null)
            {
                return false;
            }
            bool hasLowBand = false;
            bool hasHighBand = false;
            foreach (FreqRespBand band in flatnessBands)
            {
                // Any band other than FIRST_BAND counts as high band, so a mix of bands applies
                // both sets of limits.
                if (band.MixingBand == MixingBand.FIRST_BAND)
                {
                    hasLowBand = true;
                }
                else
                {
                    hasHighBand = true;
                }
            }
            int limit = int.MaxValue;
            if (hasLowBand)
            {
                // Any preamp flag set to true counts as preamp on.
                if (preamp.Contains(true))
                {
                    limit = Math.Min(limit, this.m_OLLowBandPreamp);
                }
                // EAttenSetting -1 selects the nominal low-band limit; 0 or more adds the setting
                // to the electronic attenuator limit, capped at 20. Other negative values apply
                // neither limit.
                if (EAttenSetting == -1)
                {
                    limit = Math.Min(limit, this.m_OLLowBandNominal);
                }
                if (EAttenSetting >= 0)
                {
                    int eAttenLimit = Math.Min(this.m_OLLowBandEAtten + EAttenSetting, 20);
                    limit = Math.Min(limit, eAttenLimit);
                }
            }
            if (hasHighBand)
            {
                limit = Math.Min(limit, this.m_OLHiBandNominal);
                if (preamp.Contains(true))
                {
                    limit = Math.Min(limit, this.m_OLHiBandPreamp);
                }
                if (lowNoisePath)
                {
                    limit = Math.Min(limit, this.m_OLHiBandLnp);
                }
                if (preselectorBypass)
                {
                    limit = Math.Min(limit, this.m_OLHiBandMpb);
                }
            }
            // Worked example: low band only, preamp on, with limits of -10 for the preamp and -5
            // nominal, gives -10. Adding 10 of mechanical attenuation gives 0, a -30 sensitivity
            // leaves 0, and a self limit of -5 sends -5 to the detector.
            limit += MechAttenSetting;
            int overloadLimit = Math.Max(limit, this.m_OLDetectorSensitivity);
            int detectorLimit = Math.Min(overloadLimit, this.m_PreampSelfOLLimit);
            this.m_ExternalUsbPreamp.SetOverloadDetector(detectorLimit);
            return true;
        }

        /// <summary>
        /// Overwritten by each table reload.
        /// </summary>
        public double MaxFreq
        {
            get
            {
                return this.m_MaxFreq;
            }
            set
            {
                this.m_MaxFreq = value;
            }
        }

        public double MinFreq
        {
            get
            {
                return this.m_MinFreq;
            }
            set
            {
                this.m_MinFreq = value;
            }
        }

        /// <summary>
        /// Returns the array built by the last reload; a later reload replaces it with a new array
        /// rather than changing this one.
        /// </summary>
        public double[] CorrectionFrequencies
        {
            get
            {
                return this.m_CorrFreqs;
            }
        }

        public double[] RFCorrections
        {
            get
            {
                return this.m_CorrAmps;
            }
        }

        public double[] NFCorrections
        {
            get
            {
                return this.m_NFAmps;
            }
        }

        /// <summary>
        /// Set true in the constructor and otherwise changed only by callers; reloads are driven by
        /// m_CorrectionsDirty instead.
        /// </summary>
        public bool Expired
        {
            get
            {
                return this.m_Expired;
            }
            set
            {
                this.m_Expired = value;
            }
        }

        public int NumPoints
        {
            get
            {
                return this.m_NumPoints;
            }
            set
            {
                this.m_NumPoints = value;
            }
        }

        private bool m_CorrectionsDirty;
        private double[] m_CorrAmps;
        private int m_CorrectionPoints;
        private double[] m_CorrFreqs;
        private bool m_Expired;
        private double m_MaxFreq;
        private double m_MinFreq;
        private int m_NumPoints;
        private double[] m_NFAmps;
        private int m_OLDetectorSensitivity;
        private int m_OLHiBandLnp;
        private int m_OLHiBandMpb;
        private int m_OLHiBandNominal;
        private int m_OLHiBandPreamp;
        private int m_OLLowBandEAtten;
        private int m_OLLowBandNominal;
        private int m_OLLowBandPreamp;
        private int m_PreampSelfOLLimit;
        private BasicCalFile m_ExtUsbFrequenciesFile;
        private BasicCalFile m_ExtUsbGainFile;
        private BasicCalFile m_ExtUsbMatchFile;
        private BasicCalFile m_ExtUsbNoiseFigureFile;
        private ExternalUsbPreamp m_ExternalUsbPreamp;
    }
}
