/*
 * Computes a noise-floor correction in dBm/Hz for each data bucket and each active detector on the
 * RF preselector path. Bind subscribes to per-input cal files whose change events fill two
 * hashtables of NoiseModelParameters keyed by band path, plus scalars for the excess ADC density
 * and the second-input gain offset. Init subscribes to four QPD/RMS detector offset files and
 * loads them into arrays, which LoadOffsetValuesforNegativePolarity can replace once from four
 * other files. CalculateDANL walks buckets from startIdx while their mix band is zero, redoes path
 * setup whenever the filter band changes, sums linear noise terms per bucket, and passes the
 * remaining buckets to the base class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics;

namespace HADS
{
	/// <summary>
	/// Noise Correction Compensator for RFPresel settings
	/// </summary>
	public class RFPreselNoiseCorrectionCompensator : NoiseCorrectionCompensator
	{
		#region Fields

		/// <summary>
		/// RFPresel Rf1 NoiseModelParameters
		/// </summary>
		private Hashtable m_RFPreselRf1NoiseModelParameters;

		/// <summary>
		/// RFPresel Rf2 NoiseModelParameters
		/// </summary>
		private Hashtable m_RFPreselRf2NoiseModelParameters;

		/// <summary>
		/// RFPresel Rf1 excess ADC noise density (nPRU)
		/// </summary>
		private double m_RFPreselRf1ExcessADCNoiseDensityNPRU;

		/// <summary>
		/// RFPresel Rf2 excess ADC noise density (nPRU)
		/// </summary>
		private double m_RFPreselRf2ExcessADCNoiseDensityNPRU ;

        /// <summary>
        /// RFPresel QPD offset values
        /// </summary>
        private double[] m_RFPreselQPDOffsetValuesRF1;
        /// <summary>
        /// The RF2 arrays pair with the RF1 arrays slot by slot. Slot n - 1 holds row n of its cal
        /// file, and CalculateMarkerNoiseCorrectionFromCalFle reads slot k for filter band k, so
        /// band k uses row k + 1.
        /// </summary>
        private double[] m_RFPreselQPDOffsetValuesRF2;

        /// <summary>
        /// RFPresel RMS offset values
        /// </summary>
        private double[] m_RFPreselRMSOffsetValuesRF1;
        /// <summary>
        /// All four offset arrays are sized together from the first QPD file's row count. A change
        /// event for a row past that count falls outside the array.
        /// </summary>
        private double[] m_RFPreselRMSOffsetValuesRF2;
        /// <summary>
        /// Set by the first LoadOffsetValuesforNegativePolarity call and not cleared anywhere in
        /// this class. Later calls therefore leave the arrays, and any values change events have
        /// written into them, as they are.
        /// </summary>
        private bool m_NegativePolarityOffsetsLoaded;

        /// <summary>
        /// Fetched in Bind. CalculateDANL reads its FlatnessCorrections and TemperatureCorrections
        /// switches for every zero-band bucket, so Bind must run before CalculateDANL.
        /// </summary>
        private RFPreselFreqRespCompensator m_RFPreselFreqRespComp ;
        /// <summary>
        /// Filled only by RFPreselSecondRfGainOffsetRowChanged. CalculateDANL copies it into
        /// RfPreselSecondInputOffset when the second input is selected and uses 0 otherwise.
        /// </summary>
        private double m_rfpRf2GainOffset ;        // gain offset when 2nd rf input is selected

		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public RFPreselNoiseCorrectionCompensator()
		{
			// Both tables start empty and gain entries only from the Rf1/Rf2 row-changed handlers.
			// CalculateDANL can find a path only after the cal rows for that path have arrived as
			// events.
			this.m_RFPreselRf1NoiseModelParameters = new Hashtable();
			this.m_RFPreselRf2NoiseModelParameters = new Hashtable();
			// With zero densities the ADC excess term in CalculateDANL adds nothing until an
			// ExcessADCNoiseDensity row arrives.
			this.m_RFPreselRf1ExcessADCNoiseDensityNPRU = 0.0;
			this.m_RFPreselRf2ExcessADCNoiseDensityNPRU = 0.0;
		}

        /// <summary>
        /// Method to Load Offset values For negative polarity
        /// </summary>
        public void LoadOffsetValuesforNegativePolarity()
        {
            // The values are read only once, in place of those Init read. A second call keeps
            // the arrays already filled.
            if (!this.m_NegativePolarityOffsetsLoaded)
            {
                // These four files differ from the ones Init reads, and no handler is attached to
                // them here, so later edits to them do not reach the arrays. Init's handlers write
                // to whatever arrays the fields hold, so edits to Init's files land in the arrays
                // built here.
                BasicCalFile qpdRow1 = AlignDataFactory.Instance.GetCalFile("RFPreselNFEOffsetQPDDetector1stRFInput") as BasicCalFile;
                BasicCalFile qpdRow2 = AlignDataFactory.Instance.GetCalFile("RFPreselNFEOffsetQPDDetector2ndRFInput") as BasicCalFile;
                BasicCalFile rmsRow1 = AlignDataFactory.Instance.GetCalFile("RFPreselNFEOffsetRMSDetector1stRFInput") as BasicCalFile;
                BasicCalFile rmsRow2 = AlignDataFactory.Instance.GetCalFile("RFPreselNFEOffsetRMSDetector2ndRFInput") as BasicCalFile;
                // Rows are read 1-based, so row index + 1 fills slot index. The count comes from
                // the first QPD file alone.
                List<int> indexList = qpdRow1.Indices;
                int count = indexList.Count;
                this.m_RFPreselQPDOffsetValuesRF1 = new double[count];
                this.m_RFPreselQPDOffsetValuesRF2 = new double[count];
                this.m_RFPreselRMSOffsetValuesRF1 = new double[count];
                this.m_RFPreselRMSOffsetValuesRF2 = new double[count];
                for (int index = 0; index < count; index++)
                {
                    this.m_RFPreselQPDOffsetValuesRF1[index] = qpdRow1.GetValue(index + 1);
                    this.m_RFPreselQPDOffsetValuesRF2[index] = qpdRow2.GetValue(index + 1);
                    this.m_RFPreselRMSOffsetValuesRF1[index] = rmsRow1.GetValue(index + 1);
                    this.m_RFPreselRMSOffsetValuesRF2[index] = rmsRow2.GetValue(index + 1);
                }
                // The flag is set only after all four files have been read. A call that throws
                // before this point leaves it false, so the next call reads again.
                this.m_NegativePolarityOffsetsLoaded = true;
            }
        }

        /// <summary>
        /// Method to Calculate Marker Noise Correction From CalFle
        /// </summary>
        /// <param name="parms">NoiseCorrectionCompensatorParams</param>
        /// <param name="index">Index</param>
        /// <param name="MarkerNoiseCorrection">MarkerNoiseCorrection arrary</param>
        /// <param name="RF1">Boolean value</param>
        public void CalculateMarkerNoiseCorrectionFromCalFle(NoiseCorrectionCompensatorParams parms, int index, double[] MarkerNoiseCorrection, bool RF1)
        {
            // Adds the band's stored offset to each matching detector slot of the caller's array
            // in place. index is the filter band cast to int and is used directly as the slot.
            // Example: Detector1 QPD, Detector2 RMS, NumDetectors 2, QPD offset 0.3 and RMS offset
            // -0.2 turn [1.0, 2.0] into [1.3, 1.8].
            double qpdValue;
            double weakValue;
            if (RF1)
            {
                qpdValue = this.m_RFPreselQPDOffsetValuesRF1[index];
                weakValue = this.m_RFPreselRMSOffsetValuesRF1[index];
            }
            else
            {
                qpdValue = this.m_RFPreselQPDOffsetValuesRF2[index];
                weakValue = this.m_RFPreselRMSOffsetValuesRF2[index];
            }

            // Detector1 is tested without a NumDetectors check, so slot 0 takes an offset whenever
            // its mode matches. Slots 1 and 2 also need NumDetectors of at least 2 or 3. A
            // detector in any other mode gets nothing.
            if (parms.Detector1 == DetectorMode.QPD)
            {
                MarkerNoiseCorrection[0] = MarkerNoiseCorrection[0] + qpdValue;
            }

            if (parms.NumDetectors >= 2 && parms.Detector2== DetectorMode.QPD)
            {
                MarkerNoiseCorrection[1] =  MarkerNoiseCorrection[1] + qpdValue;
            }

            if (parms.NumDetectors >= 3 && parms.Detector3 == DetectorMode.QPD)
            {
                MarkerNoiseCorrection[2] = MarkerNoiseCorrection[2]  + qpdValue;
            }

            // Each detector has one mode, so a slot receives either the QPD offset or the RMS
            // offset, never both.
            if (parms.Detector1 == DetectorMode.RMS)
            {
                MarkerNoiseCorrection[0] = MarkerNoiseCorrection[0] + weakValue;
            }

            if (parms.NumDetectors >= 2 && parms.Detector2 == DetectorMode.RMS)
            {
                MarkerNoiseCorrection[1] = MarkerNoiseCorrection[1] + weakValue;
            }

            if (parms.NumDetectors >= 3 && parms.Detector3 == DetectorMode.RMS)
            {
                MarkerNoiseCorrection[2] = MarkerNoiseCorrection[2] + weakValue;
            }
        }

		/// <summary>
		/// Binding for the component
		/// </summary>
		/// <param name="hwMgr">HardwareManager</param>
		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);

            // The 'as' cast gives null when the named hardware is absent or has another type.
            // CalculateDANL dereferences this field for every zero-band bucket.
            this.m_RFPreselFreqRespComp = hwMgr.GetHardware("RFPreselFreqRespCompensator") as RFPreselFreqRespCompensator;

			// Each cal file found gets one handler, and a missing file is skipped without notice,
			// so no entry ever has that file's field set. Each Rf2 file sets one field of
			// m_RFPreselRf2NoiseModelParameters. The excess ADC and gain offset files set scalars
			// instead.
			BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf2InputNoiseDensity") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += this.RFPreselRf2InputNoiseDensityRowChanged;
			}
			calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf2BackEndNoiseDensity") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += this.RFPreselRf2BackEndNoiseDensityRowChanged;
			}
			calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf2FlatInputNoise") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += this.RFPreselRf2FlatInputNoiseRowChanged;
			}
			calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf2InputNoiseSlope") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += this.RFPreselRf2InputNoiseSlopeRowChanged;
			}
			calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf2ExcessADCNoiseDensity") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += this.RFPreselRf2ExcessADCNoiseDensityRowChanged;
			}
			calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf2TempAtTimeOfDANL") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += this.RFPreselRf2TempAtTimeOfDANLRowChanged;
			}
			calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf2TempCoefficient") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += this.RFPreselRf2TempCoefficientRowChanged;
			}
      calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf2LONoiseDensity") as BasicCalFile;
      if (calFile != null)
      {
        calFile.ItemChanged += this.RFPreselRf2LONoiseDensityRowChanged;
      }
			// The Rf1 subscriptions mirror the Rf2 ones file for file and write into the Rf1
			// table.
			calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf1InputNoiseDensity") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += this.RFPreselRf1InputNoiseDensityRowChanged;
			}
			calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf1BackEndNoiseDensity") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += this.RFPreselRf1BackEndNoiseDensityRowChanged;
			}
			calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf1FlatInputNoise") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += this.RFPreselRf1FlatInputNoiseRowChanged;
			}
			calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf1InputNoiseSlope") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += this.RFPreselRf1InputNoiseSlopeRowChanged;
			}
			calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf1ExcessADCNoiseDensity") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += this.RFPreselRf1ExcessADCNoiseDensityRowChanged;
			}
			calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf1TempAtTimeOfDANL") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += this.RFPreselRf1TempAtTimeOfDANLRowChanged;
			}
			calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf1TempCoefficient") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += this.RFPreselRf1TempCoefficientRowChanged;
			}
			calFile = AlignDataFactory.Instance.GetCalFile("RFPreselRf1LONoiseDensity") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += this.RFPreselRf1LONoiseDensityRowChanged;
			}
			// This file sets m_rfpRf2GainOffset, which CalculateDANL uses only while the second
			// input is selected.
			calFile = AlignDataFactory.Instance.GetCalFile("RFPreselSecondRfGainOffset") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += this.RFPreselSecondRfGainOffsetRowChanged;
			}
        }

        /// <summary>
        /// Subscribes to the detector offset cal files and loads their values
        /// </summary>
        public override void Init()
        {
            // Subscribing comes before loading. The handlers write into whichever arrays the
            // fields hold when an event arrives, which includes arrays installed later by
            // LoadOffsetValuesforNegativePolarity.
            BasicCalFile qpdRow1 = AlignDataFactory.Instance.GetCalFile("RFPreselRF1NFEOffsetQPDDetector") as BasicCalFile;
            if (qpdRow1 != null)
            {
              qpdRow1.ItemChanged += this.RFPreselRF1NFEOffsetQPDDetectorRowChanged;
            }
            BasicCalFile qpdRow2 = AlignDataFactory.Instance.GetCalFile("RFPreselRF2NFEOffsetQPDDetector") as BasicCalFile;
            if (qpdRow2 != null)
            {
                qpdRow2.ItemChanged += this.RFPreselRF2NFEOffsetQPDDetectorRowChanged;
            }
            BasicCalFile rmsRow1 = AlignDataFactory.Instance.GetCalFile("RFPreselRF1NFEOffsetRMSDetector") as BasicCalFile;
            if (rmsRow1 != null)
            {
                rmsRow1.ItemChanged += this.RFPreselRF1NFEOffsetRMSDetectorRowChanged;
            }
            BasicCalFile rmsRow2 = AlignDataFactory.Instance.GetCalFile("RFPreselRF2NFEOffsetRMSDetector") as BasicCalFile;
            if (rmsRow2 != null)
            {
                rmsRow2.ItemChanged += this.RFPreselRF2NFEOffsetRMSDetectorRowChanged;
            }

            try
            {
                // Any exception in this block is caught and not rethrown, including one from a
                // missing cal file. If qpdRow1 is missing, all four arrays keep their previous
                // values, which are null on a first call. If a later file fails, the arrays are
                // already allocated and are only partly filled.
                List<int> indexList = qpdRow1.Indices;
                int count = indexList.Count;
                this.m_RFPreselQPDOffsetValuesRF1 = new double[count];
                this.m_RFPreselQPDOffsetValuesRF2 = new double[count];
                this.m_RFPreselRMSOffsetValuesRF1 = new double[count];
                this.m_RFPreselRMSOffsetValuesRF2 = new double[count];
                for (int index = 0; index < count; index++)
                {
                    this.m_RFPreselQPDOffsetValuesRF1[index] = qpdRow1.GetValue(index + 1);
                    this.m_RFPreselQPDOffsetValuesRF2[index] = qpdRow2.GetValue(index + 1);
                    this.m_RFPreselRMSOffsetValuesRF1[index] = rmsRow1.GetValue(index + 1);
                    this.m_RFPreselRMSOffsetValuesRF2[index] = rmsRow2.GetValue(index + 1);
                }
            }
            catch (Exception e)
            {
              string s = e.Message;
            }
        }


        /// <summary>
        /// Calculates the noise correction for the RF preselector buckets
        /// </summary>
        /// <param name="parms">NoiseCorrectionCompensatorParams</param>
        /// <param name="bucketList">list of data buckets</param>
        /// <param name="startIdx">index of the first bucket to correct</param>
        public override void CalculateDANL(NoiseCorrectionCompensatorParams parms, List<DataBucket> bucketList, int startIdx)
        {
            Hashtable modelTable;
            double tempRFMixCorr = 0.0;
            double lowerSideBandLevel = 0.0;
            double upperSideBandLevel = 0.0;
            double lowerSideBandLinear = 0.0;
            double upperSideBandLinear = 0.0;
            double upperWeightedSumLinear = 0.0;
            double lowerBandStopLinear = 0.0;
            double upperBandStopLinear = 0.0;
            double tempAtCorrectionAdj = 0.0;
            double totalCorrection_LND = 0.0;
            double totalCorrection_NPRU = 0.0;
            double attenCorrection = 0.0;
            double flatCorrectionLinear = 0.0;
            double flatCorrectionLevel = 0.0;
            double rfOffset = 0.0;
            double inputResponseVariation = 0.0;
            double attenResponse = 0.0;
            double inputNoiseDensity = 0.0;
            double bandStopFrequency = 0.0;
            double mechElecAttenCorrection = 0.0;

            // A flatness variation above this value, together with a negative back end density,
            // marks the band's path as stopped in the setup below.
            const double flatnessTolerance = 1.0;

            // An empty list returns before the parameter type check, so a wrong params type goes
            // unreported in that case.
            if (bucketList.Count < 1)
            {
                return;
            }

            // The band flatness, AIF attenuation, preamp gain and second-input flag come only from
            // the RF preselector params subtype, so any other params type throws.
            var rfPreselCorrectionParms = parms as RFPreselNoiseCorrectionCompensatorParams;
            if (rfPreselCorrectionParms == null)
            {
                throw new Exception("Not a RFPreselNoiseCorrectionModelParameters");
            }

            // Load parameters specific to this RF path
            if (rfPreselCorrectionParms.RfPreselSecondInputSelected)
            {
                // rf 2 is Selected
                modelTable = m_RFPreselRf2NoiseModelParameters;
                // RfPreselSecondInputOffset enters every bucket's upper sideband level. It is
                // reset to 0 for RF1 so that a value left from an RF2 call does not carry over.
                RfPreselSecondInputOffset = this.m_rfpRf2GainOffset;
            }
            else
            {
                // rf 1 is selected
                modelTable = m_RFPreselRf1NoiseModelParameters;
                RfPreselSecondInputOffset = 0.0;
            }

            // Only element 0, mechanical plus electronic attenuation, is used below. Element 1 is
            // ignored here.
            double[] attenCorrection2 = CalculateAttenuationCorrection(parms);
            // This calls the base version directly, not this class's override that subtracts 0.5
            // for QPD detectors. The result is replaced at the first band change inside the loop.
            double[] markerNoiseCorrection = base.CalculateMarkerNoiseCorrection(parms);

            // With IF step gain off, the selected input's excess ADC density feeds the ADC term;
            // with it on, that term is zero. Example: a density of 0.02 with an upper sideband
            // level of -17 dB adds 0.02 × 0.01995 ≈ 0.0004 nPRU per bucket.
            if (!(parms.IFStepGainState))
            {
                if (rfPreselCorrectionParms.RfPreselSecondInputSelected)
                {
                    tempRFMixCorr = m_RFPreselRf2ExcessADCNoiseDensityNPRU;
                }
                else
                {
                    tempRFMixCorr = m_RFPreselRf1ExcessADCNoiseDensityNPRU;
                }
            }
            else
            {
                tempRFMixCorr = 0.0;
            }

            // Starting at -1 makes the first processed bucket run the per-band setup, provided no
            // bucket carries that band value. After that, setup repeats only when the filter band
            // changes, so consecutive buckets of one band share the path values.
            RFPresel_BandLockEnum currentRfpBand = (RFPresel_BandLockEnum)(-1);
            string tempKey;
            double inputResponseCorrection;
            bool isPathStopped = false;
            int i;
            // i is declared outside the loop so its value after a break marks the first bucket
            // left for the base class. If startIdx is at or past the end, no bucket is touched and
            // the base call below is skipped.
            for (i = startIdx; i < bucketList.Count; i++)
            {
                DataBucket currentBucket = bucketList[i];
                // The first bucket with a nonzero mix band ends the loop, even if later buckets
                // return to band 0.
                if (currentBucket.MixFreqBand != 0)
                {
                    break;
                }

                bool preampOn;
                bool eAttenOn;
                double attenOffsetIndex;
                double referenceIndex;

                if (currentRfpBand != currentBucket.RfPreselFilterBand)
                {
                    currentRfpBand = currentBucket.RfPreselFilterBand;

                    // Used only in the stopped-path test below, not in the bucket level.
                    inputResponseCorrection = rfPreselCorrectionParms.GetRFPreselFlatnessVariation(currentRfpBand);

                    // Determine Rf1 or Rf2 for marker noise correction
                    // The band's offsets go onto a fresh base array, so each band has its own.
                    markerNoiseCorrection = base.CalculateMarkerNoiseCorrection(parms);
                    if (rfPreselCorrectionParms.RfPreselSecondInputSelected)
                    {
                        // The second input reads the RF2 offset arrays and the first input reads
                        // the RF1 arrays, in both cases at the slot given by the band enum cast to
                        // int.
                        this.CalculateMarkerNoiseCorrectionFromCalFle( parms, (int)currentRfpBand, markerNoiseCorrection, false);
                    }
                    else
                    {
                        this.CalculateMarkerNoiseCorrectionFromCalFle(parms, (int)currentRfpBand, markerNoiseCorrection, true);
                    }

                    // AttenCorrection = atten value diff between ref and current bucket atten setting
                    attenOffsetIndex = Math.Ceiling(rfPreselCorrectionParms.GetRFPreselAifAtten(currentRfpBand));
                    // The band's AIF attenuation is rounded up to a whole table index, while the
                    // int cast truncates the reference value. attenResponse is the measured
                    // difference between the two. Example: AIF attenuation 2.3 gives index 3;
                    // measured values of 3.1 at index 3 and 0.05 at the reference give
                    // attenResponse 3.05.
                    referenceIndex = m_GainComp.ReferenceAifAttenValueInDB;
                    attenResponse = (m_GainComp.GetMeasuredAifAttenValueInDB((int)attenOffsetIndex) - m_GainComp.GetMeasuredAifAttenValueInDB((int)referenceIndex));
                    // The same attenuation value applies to every bucket. It is added in dB after
                    // the nPRU sum, not scaled into the linear terms.
                    mechElecAttenCorrection = attenCorrection2[0];

                    // Only the first band stop frequency is used. It divides the bucket frequency
                    // in the sloped term, so it must be nonzero.
                    bandStopFrequency = m_BandStopFrequencies[0];

                    // hash key depends on whether preampOn or not
                    preampOn = rfPreselCorrectionParms.GetRFPreselPreampGain(currentRfpBand) == 0 ? false : true;
                    eAttenOn = rfPreselCorrectionParms.EAttenState;
                    tempKey = BandPathHashKey.BuildRFPreselFilterPathHashKey(currentRfpBand, preampOn, eAttenOn);
                    // A path with no table entry yields null from the Hashtable, and the property
                    // reads below then throw a NullReferenceException. Every band, preamp and
                    // electronic attenuator combination reached here needs its cal rows loaded
                    // first.
                    var preselPathNoiseModelParameters = (NoiseModelParameters)modelTable[tempKey];
                    // input noise density of this path
                    inputNoiseDensity = preselPathNoiseModelParameters.InputNoiseDensity;
                    // back end noise density of this path
                    upperSideBandLinear = preselPathNoiseModelParameters.BackEndNoiseDensity;

                    // upperWeightedSumLinear holds the sloped input density, which is scaled per
                    // bucket by frequency over the band stop frequency.
                    upperWeightedSumLinear = preselPathNoiseModelParameters.SlopedInputNoiseDensity;
                    // flatCorrectionLevel holds the LO density used in the inverse-cube term. The
                    // temperature shift computed next is in dB. Example: current temperature 35,
                    // calibration temperature 25 and slope 0.02 give +0.2, which is added after
                    // the dB conversion.
                    flatCorrectionLevel = preselPathNoiseModelParameters.LONoiseDensity;

                    // temperature adjustment of the noise correction
                    tempAtCorrectionAdj = (m_FreqRespComp.CurrentTemperature - preselPathNoiseModelParameters.TempAtNoiseCorrectionAdj)
                        * preselPathNoiseModelParameters.NoiseCorrectionTempSlope;

                    // The path gain at the 25 MHz IF is subtracted from each bucket's response
                    // variation. A higher gain therefore lowers every linear factor below.
                    rfOffset = m_GainComp.GetRFPreselSystemGainInDBPerPath( preampOn, eAttenOn, currentRfpBand, IFTypes.IF_25MHZ);

                    // flat input noise density
                    flatCorrectionLinear = preselPathNoiseModelParameters.FlatInputNoiseDensity;

                    // add the back end noise to the flat noise when the flatness variation exceeds the tolerance
                    if ((inputResponseCorrection > flatnessTolerance) && (preselPathNoiseModelParameters.BackEndNoiseDensity < 0))
                    {
                        // Adding a negative back end density lowers the flat term, and
                        // isPathStopped drops the back end term for every bucket of this band.
                        // Example: flatness variation 1.5, back end -0.2 and flat 0.5 give a flat
                        // term of 0.3 and no back end term.
                        flatCorrectionLinear += preselPathNoiseModelParameters.BackEndNoiseDensity;
                        isPathStopped = true;
                    }
                    else
                    {
                        // The flag is cleared explicitly because it persists from one band to the
                        // next.
                        isPathStopped = false;
                    }
                }

                // The variation is reset for each bucket, so only the corrections enabled on the
                // RF preselector frequency response compensator count for this bucket.
                inputResponseVariation = 0.0;
                if (m_RFPreselFreqRespComp.FlatnessCorrections)
                {
                    inputResponseVariation += currentBucket.FlatnessCorrection;
                }

                if (m_RFPreselFreqRespComp.TemperatureCorrections)
                {
                      inputResponseVariation += currentBucket.TemperatureCorrection;
                }

                // interim step to minimize conversions
                attenCorrection = inputResponseVariation - rfOffset;

                // Correction value for the LOWER sideband noise (dB)
                lowerSideBandLevel = attenCorrection + attenResponse;

                // Correction value for the UPPER sideband noise (dB)
                upperSideBandLevel = attenCorrection + attenResponse - rfPreselCorrectionParms.GetRFPreselPreampGain(currentRfpBand) + this.RfPreselSecondInputOffset;

                // Parameterize linear values for corrections
                lowerBandStopLinear = Math.Pow(10.0, attenCorrection / 10.0);
                // Worked case: variation 0.5 and rfOffset 20.5 give attenCorrection -20, so
                // lowerBandStopLinear is 0.01. With attenResponse 3 the lower level is -17, about
                // 0.01995 linear. With preamp gain 0 and no second-input offset, the upper level
                // is also -17.
                upperBandStopLinear = Math.Pow(10.0, upperSideBandLevel / 10.0);
                // lowerBandStopLinear leaves out attenResponse and scales only the input density.
                // lowerSideBandLinear includes attenResponse and scales the back end density.
                lowerSideBandLinear = Math.Pow(10.0, lowerSideBandLevel / 10.0);

                // RF path input noise
                double InputNoise = inputNoiseDensity * lowerBandStopLinear;

                // RF path back end noise
                double BackEndNoise = 0.0;
                // A stopped path adds no back end term, because its back end density was already
                // folded into the flat term for this band.
                if (isPathStopped)
                {
                    BackEndNoise = 0.0;
                }
                else
                {
                    // Continuing the worked case, a back end density of 2.0 gives 2.0 × 0.01995 ≈
                    // 0.04 nPRU. In the terms that follow, the sloped density is multiplied by
                    // frequency over the band stop frequency, with frequency floored at 1. The LO
                    // density is divided by the cube of frequency / 1e6, clamped at 0.1: at 2e6 it
                    // is divided by 8, and below 1e5 it is multiplied by 1000.
                    BackEndNoise = upperSideBandLinear * lowerSideBandLinear;
                }

                // flat input noise
                double InputFreqrespError = flatCorrectionLinear;

                // sloped input noise relative to the band stop frequency
                double UpperWindowingFunc = upperWeightedSumLinear * (Math.Max(currentBucket.Frequency, 1.0) / bandStopFrequency);

                // ADC excess noise
                double ADCExcessNoise = tempRFMixCorr * upperBandStopLinear;

                // scaled frequency, limited to 0.1
                double QuantizationNoise = Math.Max(currentBucket.Frequency / 1e6, 0.1);

                // LO noise contribution
                double QuantizationError = flatCorrectionLevel * (1.0 / Math.Pow(QuantizationNoise, 3.0));

                // Noise correction given in linear amplitude factor and convert to units of nPRU
                totalCorrection_NPRU = InputNoise + BackEndNoise + InputFreqrespError + UpperWindowingFunc + ADCExcessNoise + QuantizationError;

                // If ExtUSB is connected
                if (this.m_ExtUsbComp != null)
                {
                    // if no systemNoise calculated use the external noise only
                    if (totalCorrection_NPRU == 0.0)
                    {
                        // When the model sum is exactly zero, only the external device's density
                        // is used. Otherwise 0.005 is taken off, the remainder is divided by the
                        // external preamp power gain, and the external density is added. Example:
                        // sum 1.005, gain 10 and external density 0.2 give 0.3.
                        totalCorrection_NPRU = m_ExtUsbComp.GetNoiseDensity_NPRU(currentBucket.Frequency);
                    }
                    else
                    {
                        // exclude the preamp first then add back after usb is added for only preamped area
                        totalCorrection_NPRU = (totalCorrection_NPRU - 0.005) / m_ExtUsbComp.GetPreampGainAsPower(currentBucket.Frequency)
                                               + m_ExtUsbComp.GetNoiseDensity_NPRU(currentBucket.Frequency);
                    }                       
                }

                // The floor keeps Log10 finite when the external adjustment drives the sum to zero
                // or below. 0.001 nPRU converts to -180 dBm/Hz.
                const double minimumNPRU = 0.001;
                // The conversion below is 10·log10(nPRU) - 150. So 1 nPRU gives -150 dBm/Hz, and
                // the worked case's 0.04 gives about -164.
                totalCorrection_NPRU = Math.Max(totalCorrection_NPRU, minimumNPRU);

                // Convert to units of dBm/Hz
                totalCorrection_LND = (10.0 * Math.Log10(totalCorrection_NPRU)) + -150.0;

                // The temperature shift and attenuation are added in dB after the floor, so the
                // result can fall below -180. Example: -164 + 0.2 + 14.1 = -149.7.
                totalCorrection_LND = totalCorrection_LND + tempAtCorrectionAdj + mechElecAttenCorrection;

                // Add marker correction
                currentBucket.NoiseCorrectionForDetector1 = totalCorrection_LND + markerNoiseCorrection[0];
                // Detector 1 is always written. Detectors 2 and 3 are written only when
                // NumDetectors reaches 2 or 3, and otherwise keep their previous values.
                if (parms.NumDetectors >= 2)
                {
                    currentBucket.NoiseCorrectionForDetector2 = totalCorrection_LND + markerNoiseCorrection[1];
                }
                if (parms.NumDetectors >= 3)
                {
                    currentBucket.NoiseCorrectionForDetector3 = totalCorrection_LND + markerNoiseCorrection[2];
                }
            }

            // Buckets from the first nonzero mix band onward get the base DANL. This call is
            // skipped only when the loop ran to the end.
            if (i < bucketList.Count)
            {
                // basic DANL for the non-zero span buckets
                base.CalculateDANL(parms, bucketList, i);
            }
        }

        #region (device specific) abstract or virtual implementation

        /// <summary>
        /// Calculate attenuation correction
        /// </summary>
        /// <param name="parms">NoiseCorrectionCompensatorParams</param>
        /// <returns>attenuation correction</returns>
        protected override double[] CalculateAttenuationCorrection(NoiseCorrectionCompensatorParams parms)
        {
            // Element 1 is the measured mechanical attenuation alone. Element 0 adds the measured
            // electronic attenuation when it is on. Example: measured 10.2 mechanical and 3.9
            // electronic give [14.1, 10.2] with the electronic attenuator on and [10.2, 10.2] with
            // it off.
            double[] attenCorrection = new double[2];

            double mechAtten = m_GainComp.GetRFPreselMeasuredMechAttenValueInDB(parms.MechAttenSetting);
            attenCorrection[1] = mechAtten;

            if (parms.EAttenState)
            {
                mechAtten += m_GainComp.GetRFPreselMeasuredElecAttenValueInDB(parms.EAttenSetting);
            }
            attenCorrection[0] = mechAtten;

            return attenCorrection;
        }

        /// <summary>
        /// Calculate marker noise correction
        /// </summary>
        /// <param name="parms">NoiseCorrectionCompensatorParams</param>
        /// <returns>markerNoiseCorrection</returns>
        protected override double[] CalculateMarkerNoiseCorrection(NoiseCorrectionCompensatorParams parms)
        {
            // Starts from the base result and lowers each active QPD slot by 0.5, leaving other
            // modes unchanged. Example: [1.0, 2.0] with Detector1 QPD and Detector2 RMS becomes
            // [0.5, 2.0]. CalculateDANL here calls the base version directly, so this adjustment
            // does not reach its zero-band buckets.
            double[] markerNoiseCorrection = base.CalculateMarkerNoiseCorrection(parms);

            if (parms.Detector1 == DetectorMode.QPD)
            {
                markerNoiseCorrection[0] = markerNoiseCorrection[0] - 0.5;
            }
            if (parms.NumDetectors >= 2 && parms.Detector2 == DetectorMode.QPD)
            {
                markerNoiseCorrection[1] = markerNoiseCorrection[1] - 0.5;
            }
            if (parms.NumDetectors >= 3 && parms.Detector3 == DetectorMode.QPD)
            {
               markerNoiseCorrection[2] = markerNoiseCorrection[2] - 0.5;
            }

            return markerNoiseCorrection;
        }

        #endregion

        #region CalFile related interactions

        /// <summary>
        /// Called when RFPreselRF1NFEOffsetQPDDetector item is changed
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">CalFileChangedEventArgs</param>
        private void RFPreselRF1NFEOffsetQPDDetectorRowChanged(object sender, CalFileChangedEventArgs e)
        {
          int index = e.Index;
          double value = e.Value;
          // Index 0 and below are ignored. Rows are 1-based, so row n lands in slot n - 1, as in
          // Init.
          if (index <= 0)
          {
              return;
          }
          // The array must already be allocated by Init or LoadOffsetValuesforNegativePolarity,
          // and a row past its length falls outside it. Once LoadOffsetValuesforNegativePolarity
          // swaps in new arrays, this handler writes into those.
          this.m_RFPreselQPDOffsetValuesRF1[index - 1] = value;
         }

        /// <summary>
        /// Called when RFPreselRF2NFEOffsetQPDDetector item is changed
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">CalFileChangedEventArgs</param>
        private void RFPreselRF2NFEOffsetQPDDetectorRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;
            if (index <= 0)
            {
                return;
            }
            // Uses the same 1-based mapping as the RF1 array: row 3 updates slot 2, which is read
            // for filter band 2.
            this.m_RFPreselQPDOffsetValuesRF2[index - 1] = value;
        }

        /// <summary>
        /// Called when RFPreselRF1NFEOffsetRMSDetector item is changed
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">CalFileChangedEventArgs</param>
        private void RFPreselRF1NFEOffsetRMSDetectorRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;
            if (index <= 0)
            {
                return;
            }
            // This RMS value goes only to detectors in RMS mode on the first input.
            this.m_RFPreselRMSOffsetValuesRF1[index - 1] = value;
        }
        
        /// <summary>
        /// Called when RFPreselRF2NFEOffsetRMSDetector item is changed
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">CalFileChangedEventArgs</param>
        private void RFPreselRF2NFEOffsetRMSDetectorRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;
            if (index <= 0)
            {
                return;
            }
            // Read in place of the RF1 RMS value whenever the second input is selected.
            this.m_RFPreselRMSOffsetValuesRF2[index - 1] = value;
        }

		/// <summary>
		/// Called when RFPresel Rf1 InputNoiseDensity item is changed
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">CalFileChangedEventArgs</param>
		private void RFPreselRf1InputNoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			// Rows of index 0 or less are ignored. The row index alone chooses the key through the
			// one-argument builder. A row reaches CalculateDANL only if that key equals the string
			// built there from band, preamp and electronic attenuator state.
			if (index <= 0)
			{
				return;
			}
			double value = e.Value;
			string tempKey = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);
			// The first handler to see a key creates the entry with only its own field set.
			// Handlers for the other cal files fill the remaining fields of that entry later.
			if (this.m_RFPreselRf1NoiseModelParameters.ContainsKey(tempKey))
			{
				var parms = (NoiseModelParameters)this.m_RFPreselRf1NoiseModelParameters[tempKey];
				parms.InputNoiseDensity = value;
			}
			else
			{
				var parms = new NoiseModelParameters();
				parms.InputNoiseDensity = value;
				this.m_RFPreselRf1NoiseModelParameters.Add(tempKey, parms);
			}
		}

		/// <summary>
		/// Called when RFPresel Rf1 BackEndNoiseDensity item is changed
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">CalFileChangedEventArgs</param>
		private void RFPreselRf1BackEndNoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			if (index <= 0)
			{
				return;
			}
			double value = e.Value;
			string tempKey = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);
			if (this.m_RFPreselRf1NoiseModelParameters.ContainsKey(tempKey))
			{
				var parms = (NoiseModelParameters)this.m_RFPreselRf1NoiseModelParameters[tempKey];
				// A negative value lets CalculateDANL fold this density into the flat term when
				// the band's flatness variation exceeds 1.
				parms.BackEndNoiseDensity = value;
			}
			else
			{
				var parms = new NoiseModelParameters();
				parms.BackEndNoiseDensity = value;
				this.m_RFPreselRf1NoiseModelParameters.Add(tempKey, parms);
			}
		}

		/// <summary>
		/// Called when RFPresel Rf1 FlatInputNoise item is changed
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">CalFileChangedEventArgs</param>
		private void RFPreselRf1FlatInputNoiseRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			if (index <= 0)
			{
				return;
			}
			double value = e.Value;
			string tempKey = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);
			if (this.m_RFPreselRf1NoiseModelParameters.ContainsKey(tempKey))
			{
				var parms = (NoiseModelParameters)this.m_RFPreselRf1NoiseModelParameters[tempKey];
				// Feeds the frequency-independent term of the bucket sum.
				parms.FlatInputNoiseDensity = value;
			}
			else
			{
				var parms = new NoiseModelParameters();
				parms.FlatInputNoiseDensity = value;
				this.m_RFPreselRf1NoiseModelParameters.Add(tempKey, parms);
			}
		}

		/// <summary>
		/// Called when RFPresel Rf1 InputNoiseSlope item is changed
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">CalFileChangedEventArgs</param>
		private void RFPreselRf1InputNoiseSlopeRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			if (index <= 0)
			{
				return;
			}
			double value = e.Value;
			string tempKey = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);
			if (this.m_RFPreselRf1NoiseModelParameters.ContainsKey(tempKey))
			{
				var parms = (NoiseModelParameters)this.m_RFPreselRf1NoiseModelParameters[tempKey];
				// Scaled per bucket in CalculateDANL by frequency over the band stop frequency.
				parms.SlopedInputNoiseDensity = value;
			}
			else
			{
				var parms = new NoiseModelParameters();
				parms.SlopedInputNoiseDensity = value;
				this.m_RFPreselRf1NoiseModelParameters.Add(tempKey, parms);
			}
		}

		/// <summary>
		/// Called when RFPresel Rf1 ExcessADCNoiseDensity item is changed
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">CalFileChangedEventArgs</param>
		private void RFPreselRf1ExcessADCNoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			if (index <= 0)
			{
				return;
			}
			double value = e.Value;
			// Every row with an index above 0 overwrites this single scalar, so when the file has
			// several rows the last one delivered wins. It applies to all RF1 bands, but only
			// while IF step gain is off.
			this.m_RFPreselRf1ExcessADCNoiseDensityNPRU = value;
		}

		/// <summary>
		/// Called when RFPresel Rf1 TempAtTimeOfDANL item is changed
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">CalFileChangedEventArgs</param>
		private void RFPreselRf1TempAtTimeOfDANLRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			if (index <= 0)
			{
				return;
			}
			double value = e.Value;
			string tempKey = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);
			if (this.m_RFPreselRf1NoiseModelParameters.ContainsKey(tempKey))
			{
				var parms = (NoiseModelParameters)this.m_RFPreselRf1NoiseModelParameters[tempKey];
				// CalculateDANL subtracts this value from the current temperature before
				// multiplying by the slope.
				parms.TempAtNoiseCorrectionAdj = value;
			}
			else
			{
				var parms = new NoiseModelParameters();
				parms.TempAtNoiseCorrectionAdj = value;
				this.m_RFPreselRf1NoiseModelParameters.Add(tempKey, parms);
			}
		}

		/// <summary>
		/// Called when RFPresel Rf1 TempCoefficient item is changed
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">CalFileChangedEventArgs</param>
		private void RFPreselRf1TempCoefficientRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			if (index <= 0)
			{
				return;
			}
			double value = e.Value;
			string tempKey = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);
			if (this.m_RFPreselRf1NoiseModelParameters.ContainsKey(tempKey))
			{
				var parms = (NoiseModelParameters)this.m_RFPreselRf1NoiseModelParameters[tempKey];
				// Multiplies the temperature difference to give the dB shift added after
				// conversion.
				parms.NoiseCorrectionTempSlope = value;
			}
			else
			{
				var parms = new NoiseModelParameters();
				parms.NoiseCorrectionTempSlope = value;
				this.m_RFPreselRf1NoiseModelParameters.Add(tempKey, parms);
			}
		}

		/// <summary>
		/// Called when RFPresel Rf1 LONoiseDensity item is changed
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">CalFileChangedEventArgs</param>
		private void RFPreselRf1LONoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			if (index <= 0)
			{
				return;
			}
			double value = e.Value;
			string tempKey = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);
			if (this.m_RFPreselRf1NoiseModelParameters.ContainsKey(tempKey))
			{
				var parms = (NoiseModelParameters)this.m_RFPreselRf1NoiseModelParameters[tempKey];
				// Divided in CalculateDANL by the cube of the scaled bucket frequency, so it
				// dominates at low frequencies.
				parms.LONoiseDensity = value;
			}
			else
			{
				var parms = new NoiseModelParameters();
				parms.LONoiseDensity = value;
				this.m_RFPreselRf1NoiseModelParameters.Add(tempKey, parms);
			}
		}

		/// <summary>
		/// Called when RFPresel Rf2 InputNoiseDensity item is changed
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">CalFileChangedEventArgs</param>
		private void RFPreselRf2InputNoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			if (index <= 0)
			{
				return;
			}
			double value = e.Value;
			string tempKey = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);
			// Mirrors the Rf1 handler but writes the Rf2 table, which is used only when the second
			// input is selected.
			if (this.m_RFPreselRf2NoiseModelParameters.ContainsKey(tempKey))
			{
				var parms = (NoiseModelParameters)this.m_RFPreselRf2NoiseModelParameters[tempKey];
				parms.InputNoiseDensity = value;
			}
			else
			{
				var parms = new NoiseModelParameters();
				parms.InputNoiseDensity = value;
				this.m_RFPreselRf2NoiseModelParameters.Add(tempKey, parms);
			}
		}

		/// <summary>
		/// Called when RFPresel Rf2 BackEndNoiseDensity item is changed
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">CalFileChangedEventArgs</param>
		private void RFPreselRf2BackEndNoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			if (index <= 0)
			{
				return;
			}
			double value = e.Value;
			string tempKey = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);
			if (this.m_RFPreselRf2NoiseModelParameters.ContainsKey(tempKey))
			{
				var parms = (NoiseModelParameters)this.m_RFPreselRf2NoiseModelParameters[tempKey];
				parms.BackEndNoiseDensity = value;
			}
			else
			{
				var parms = new NoiseModelParameters();
				parms.BackEndNoiseDensity = value;
				this.m_RFPreselRf2NoiseModelParameters.Add(tempKey, parms);
			}
		}

		/// <summary>
		/// Called when RFPresel Rf2 FlatInputNoise item is changed
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">CalFileChangedEventArgs</param>
		private void RFPreselRf2FlatInputNoiseRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			if (index <= 0)
			{
				return;
			}
			double value = e.Value;
			string tempKey = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);
			if (this.m_RFPreselRf2NoiseModelParameters.ContainsKey(tempKey))
			{
				var parms = (NoiseModelParameters)this.m_RFPreselRf2NoiseModelParameters[tempKey];
				parms.FlatInputNoiseDensity = value;
			}
			else
			{
				var parms = new NoiseModelParameters();
				parms.FlatInputNoiseDensity = value;
				this.m_RFPreselRf2NoiseModelParameters.Add(tempKey, parms);
			}
		}

		/// <summary>
		/// Called when RFPresel Rf2 InputNoiseSlope item is changed
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">CalFileChangedEventArgs</param>
		private void RFPreselRf2InputNoiseSlopeRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			if (index <= 0)
			{
				return;
			}
			double value = e.Value;
			string tempKey = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);
			if (this.m_RFPreselRf2NoiseModelParameters.ContainsKey(tempKey))
			{
				var parms = (NoiseModelParameters)this.m_RFPreselRf2NoiseModelParameters[tempKey];
				parms.SlopedInputNoiseDensity = value;
			}
			else
			{
				var parms = new NoiseModelParameters();
				parms.SlopedInputNoiseDensity = value;
				this.m_RFPreselRf2NoiseModelParameters.Add(tempKey, parms);
			}
		}

		/// <summary>
		/// Called when RFPresel Rf2 ExcessADCNoiseDensity item is changed
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">CalFileChangedEventArgs</param>
		private void RFPreselRf2ExcessADCNoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			if (index <= 0)
			{
				return;
			}
			double value = e.Value;
			// A single scalar for every RF2 band, so the last positive row delivered wins.
			this.m_RFPreselRf2ExcessADCNoiseDensityNPRU = value;
		}

		/// <summary>
		/// Called when RFPresel Rf2 TempAtTimeOfDANL item is changed
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">CalFileChangedEventArgs</param>
		private void RFPreselRf2TempAtTimeOfDANLRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			if (index <= 0)
			{
				return;
			}
			double value = e.Value;
			string tempKey = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);
			if (this.m_RFPreselRf2NoiseModelParameters.ContainsKey(tempKey))
			{
				var parms = (NoiseModelParameters)this.m_RFPreselRf2NoiseModelParameters[tempKey];
				parms.TempAtNoiseCorrectionAdj = value;
			}
			else
			{
				var parms = new NoiseModelParameters();
				parms.TempAtNoiseCorrectionAdj = value;
				this.m_RFPreselRf2NoiseModelParameters.Add(tempKey, parms);
			}
		}

		/// <summary>
		/// Called when RFPresel Rf2 TempCoefficient item is changed
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">CalFileChangedEventArgs</param>
		private void RFPreselRf2TempCoefficientRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			if (index <= 0)
			{
				return;
			}
			double value = e.Value;
			string tempKey = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);
			if (this.m_RFPreselRf2NoiseModelParameters.ContainsKey(tempKey))
			{
				var parms = (NoiseModelParameters)this.m_RFPreselRf2NoiseModelParameters[tempKey];
				parms.NoiseCorrectionTempSlope = value;
			}
			else
			{
				var parms = new NoiseModelParameters();
				parms.NoiseCorrectionTempSlope = value;
				this.m_RFPreselRf2NoiseModelParameters.Add(tempKey, parms);
			}
		}

        /// <summary>
        /// Called when RFPresel Rf2 LONoiseDensity item is changed
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">CalFileChangedEventArgs</param>
        private void RFPreselRf2LONoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }
            double value = e.Value;
            string tempKey = BandPathHashKey.BuildRFPreselFilterPathHashKey(index);
            if (this.m_RFPreselRf2NoiseModelParameters.ContainsKey(tempKey))
            {
                var parms = (NoiseModelParameters)this.m_RFPreselRf2NoiseModelParameters[tempKey];
                parms.LONoiseDensity = value;
            }
            else
            {
                var parms = new NoiseModelParameters();
                parms.LONoiseDensity = value;
                this.m_RFPreselRf2NoiseModelParameters.Add(tempKey, parms);
            }
        }

        /// <summary>
        /// Called when RFPreselSecondRfGainOffset item is changed
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">CalFileChangedEventArgs</param>
        private void RFPreselSecondRfGainOffsetRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }
            double value = e.Value;
            // Every positive row overwrites the single offset. It is added only to the upper
            // sideband level, which scales only the ADC excess term, so it has no effect while IF
            // step gain is on.
            this.m_rfpRf2GainOffset = value;
        }

        #endregion
        
    }
}
