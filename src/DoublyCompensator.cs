/*
 * Applies preselector flatness ("doubly") corrections in software, using rows from a tuning-curve
 * calibration file on a 10 MHz grid, split into overlapping bands. Bind must run before Init: Bind
 * fetches the calibration files and the preselector, and Init reads the peaking limits, subscribes
 * to row changes and seeds m_DoublyCompensations from the file. GetDoublyCorrections builds a
 * sorted row table for a frequency range and caches the rows it reads. FindBestIndex picks the row
 * whose age times frequency distance is smallest. UseDoublyPeak uses that row to choose peak or
 * center adjustment and when it expires. Calibration-file events update the flags, the row cache
 * and the band-break cache that these methods read.
 */
using System;
using System.Collections.Generic;
using Agilent.Physics;
using System.Linq;
using System.IO;
using System.Text;
using Timing = Agilent.Physics.Timing;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.Interfaces11;

namespace HADS
{
    [CompensatorType(CompensatorAttributeType.CompensatorType.RFCompensator,
       CompensatorAttributeType.CompensatorImplementationType.SoftwareCompensation)]
    public class DoublyCompensator : CompensatorHw
    {
        #region Constructors...
        /// <summary>
        /// Correction starts switched on, but DoublyCompensationEnabled stays false until the
        /// calibrated flag arrives through EnabledCalFileChanged.
        /// </summary>
        public DoublyCompensator()
        {
            m_DoublyCorrectionEnabled = true;
            m_DoublyFlatnessDataCalibrated = false;
            m_DoublyCompensations = new SortedDictionary<Tuple<double, int>, DoublyFlatnessCalRow>();
        }

        #endregion

        #region Properties...
        public override bool CompensationState
        {
            get { return m_DoublyCorrectionEnabled; }
            set { m_DoublyCorrectionEnabled = value; }
        }

        public bool DoublyCompensationEnabled
        {
            // The calibrated flag is required in every case. The override can enable compensation
            // even when CompensationState has been set to false.
            get { return (m_DoublyCorrectionEnabled || m_DoublyCalFlatnessOverride) && m_DoublyFlatnessDataCalibrated; }
        }

        public bool InvalidData
        {
            // Set by YtfDoublyTuningCurveAlignFileChanged. It is cleared only when
            // GetDoublyCorrections is called with clearFlag true.
            get { return m_DoublyFlatnessDataChanged; }
        }

        #endregion

        #region Methods...

        /// <summary>
        /// Calibration files are looked up by name and cast with as, so a file of another type
        /// gives null. Only the enabled file and the band-break file are checked before their
        /// events are hooked.
        /// </summary>
        public override void Bind(HardwareManager hwManager)
        {
            m_MeasurementCalFile = AlignDataFactory.Instance.GetCalFile("YtfDoublyFlatnessValues") as DoublyFlatnessCalFile;
            BasicCalFile doublyEnabled = AlignDataFactory.Instance.GetCalFile("YtfDoublyCalibrated") as BasicCalFile;

            if (doublyEnabled != null)
            {
                doublyEnabled.ItemChanged += this.EnabledCalFileChanged;
            }

            m_DcfBandBreaksCalFile = AlignDataFactory.Instance.GetCalFile("YtfDoublyCalBandBreaks") as BasicCalFile;

            if (m_DcfBandBreaksCalFile != null)
            {
                m_DcfBandBreaksCalFile.ItemChanged += this.DcfBandBreaksCalFileChanged;
            }

            // The concrete preselector type decides m_PreselMaxFreq in Init, and the preselector
            // supplies temperature drift and bandwidth to the uncertainty helpers.
            m_Preselector = hwManager.GetHardware("Preselector") as Ytf;
        }

        public override void Init()
        {
            // Entries 1 to 6 of the limits file supply the span, age, weight, tuning, 3 dB and
            // amplitude-uncertainty limits that UseDoublyPeak and the uncertainty helpers compare
            // against.
            BasicCalFile doublyTuningCurvePeakLimits = AlignDataFactory.Instance.GetCalFile("YtfDoublyPeakLimits") as BasicCalFile;
            m_SpanLimit = doublyTuningCurvePeakLimits[1];
            m_AlignAgeLimit = doublyTuningCurvePeakLimits[2];
            m_AdjustedAgeFreqLimit = doublyTuningCurvePeakLimits[3];
            m_TuningUncertaintyFactor = doublyTuningCurvePeakLimits[4];
            m_Ytf3dbFactor = doublyTuningCurvePeakLimits[5];
            m_AmpUncertaintyLimit = doublyTuningCurvePeakLimits[6];

            // Hooking this here means each later row change sets InvalidData and replaces the
            // cached row for that frequency and band.
            m_MeasurementCalFile.ItemChanged += this.YtfDoublyTuningCurveAlignFileChanged;

            // The maximum tuning frequency scales the tuning error with frequency in
            // CalculateAmpUncertainty and CalcMaxTempDeltaForUncertainty.
            if (m_Preselector is mmWaveYtf)
            {
                m_PreselMaxFreq = 50.0e9;
            }
            else
            {
                m_PreselMaxFreq = 26.5e9;
            }

            // Create a SortedDictionary from the cal file's frequency index table
            m_DoublyCompensations = new SortedDictionary<Tuple<double, int>, DoublyFlatnessCalRow>(m_MeasurementCalFile.GetFreqIndexTable());
        }

        /// <summary>
        /// Returns the peak or center gain of the row FindBestIndex picks for this frequency and
        /// band, or 0 dB when the preselector is off, no table was given, or no row qualifies.
        /// </summary>
        public double GetDoublyCorrectionForPoint(double freq, bool usePeaking, bool usePreselector, DoublyFlatnessCalRow[] doublyTable, int band)
        {
            // If preselection is disable return 0 dB
            if (!usePreselector || doublyTable == null)
            {
                return 0.0;
            }

            int index = FindBestIndex(freq, doublyTable, band);

            if (index >= 0)
            {
                return (usePeaking == true) ? doublyTable[index].PeakGain : doublyTable[index].CenterGain;
            }

            return 0.0;
        }

        public DoublyFlatnessCalRow[] GetDoublyCorrections(double startFreq, double stopFreq, bool usePreselector)
        {
            return this.GetDoublyCorrections(startFreq, stopFreq, usePreselector, false);
        }

        /// <summary>
        /// Returns null when the preselector is off, compensation is disabled, or the range lies
        /// wholly below MINDATAFREQ. Otherwise it walks the 10 MHz grid between m_LowerFreq and
        /// m_UpperFreq set by CalculateMinMaxBuffer and adds one row per band covering each step.
        /// Example with the 200 MHz search range: start 5.005e9 and stop 5.015e9 give 4.8e9 to
        /// 5.22e9, 43 grid steps, if the file reaches that high.
        /// </summary>
        public DoublyFlatnessCalRow[] GetDoublyCorrections(double startFreq, double stopFreq, bool usePreselector, bool clearFlag)
        {
            DoublyFlatnessCalRow[] rows = null;
            List<DoublyFlatnessCalRow> listRows = null;

            if (usePreselector == false || DoublyCompensationEnabled == false)
            {
                return rows;
            }

            if (this.CalculateMinMaxBuffer(startFreq, stopFreq))
            {
                // Passing true marks the current data as consumed, so InvalidData no longer forces
                // UseDoublyPeak or NeedNewData to refetch.
                if (clearFlag)
                {
                    m_DoublyFlatnessDataChanged = false;
                }

                listRows = new List<DoublyFlatnessCalRow>();

                DoublyFlatnessCalRow aRow;

                // A step inside an overlap of two bands yields two rows, one per band.
                for (double freq = m_LowerFreq; freq <= m_UpperFreq; freq += 1.0e7)
                {
                    double roundedFreq = freq;
                    int[] bands = this.FindBandsForFreq(roundedFreq);

                    if (bands.Length > 0)
                    {
                        // On a cache miss, the row is read from the calibration file and stored
                        // under its own CenterFreq and the band. Later calls for the same step
                        // then reuse it.
                        if (!m_DoublyCompensations.ContainsKey(new Tuple<double, int>(roundedFreq, bands[0])))
                        {
                            aRow = m_MeasurementCalFile[this.FindAlignTableIndex(freq, bands[0])];
                            m_DoublyCompensations.Add(new Tuple<double, int>(aRow.CenterFreq, bands[0]), aRow);
                            listRows.Add(aRow);
                        }
                        else
                        {
                            listRows.Add(m_DoublyCompensations[new Tuple<double, int>(roundedFreq, bands[0])]);
                        }
                    }

                    // Second band, present only where FindBandsForFreq found the frequency inside
                    // an overlap.
                    if (bands.Length > 1)
                    {
                        if (!m_DoublyCompensations.ContainsKey(new Tuple<double, int>(roundedFreq, bands[1])))
                        {
                            aRow = m_MeasurementCalFile[this.FindAlignTableIndex(freq, bands[1])];
                            m_DoublyCompensations.Add(new Tuple<double, int>(aRow.CenterFreq, bands[1]), aRow);
                            listRows.Add(aRow);
                        }
                        else
                        {
                            listRows.Add(m_DoublyCompensations[new Tuple<double, int>(roundedFreq, bands[1])]);
                        }
                    }
                }
            }

            if (listRows != null)
            {
                rows = listRows.ToArray();
                // Rows are ordered by the row type's own comparison, as Array.Sort requires.
                Array.Sort(rows);
            }

            return rows;
        }

        // Find the Cal File Index for the Given Arguments
        public int FindAlignTableIndex(double freq, int band)
        {
            // Must be multiple of 10 MHz
            if ((Math.Floor(freq / 1.0e7) * 1.0e7 != freq))
            {
                // Off-grid frequencies get no index. For example, 5.005e9 floors to 5.00e9, which
                // differs, so the result is -1.
                return -1;
            }

            // The calibration file maps the grid frequency and band to its own row index.
            return m_MeasurementCalFile.GetIndexForFreqBand(freq, band);
        }

        // originally made for mmWave applications.  can apply to regular doubly in the future, or not.
        public PeakAndPreselAdjust UseDoublyPeak(double freq, double span, PeakAndPreselAdjust previous)
        {
            // Defaults to allowing peaking, so only the span, age, weight and uncertainty tests
            // can force center adjustment.
            return this.UseDoublyPeak(freq, span, previous, false);
        }

        /// <summary>
        /// Reuses the previous result when frequency and span match, the data is still valid, and
        /// any peaking it chose has not expired. Otherwise it rebuilds the table over freq ± span/2
        /// and decides again.
        /// </summary>
        public PeakAndPreselAdjust UseDoublyPeak(double freq, double span, PeakAndPreselAdjust previous, bool forceCenter)
        {
            bool getNewInfo = (previous == null) || (previous.CenterFreq != freq) || (previous.Span != span) || (this.InvalidData);

            if (!getNewInfo)
            {
                // Center-only results never expire by time or temperature. Force-peak calibration
                // mode also skips the expiry test.
                if (previous.UsePeak && !m_DoublyCalForcePeakForCalibration)
                {
                    getNewInfo = this.HasPeakingExpired(previous);
                }
            }

            if (getNewInfo)
            {
                // clearFlag is false, so InvalidData stays set for other callers to see.
                DoublyFlatnessCalRow[] doublyTable = this.GetDoublyCorrections(freq - span / 2, freq + span / 2, true, false);
                return this.UseDoublyPeak(freq, span, doublyTable, forceCenter);
            }
            else
            {
                return previous;
            }
        }


        public PeakAndPreselAdjust UseDoublyPeak(double freq, double span, DoublyFlatnessCalRow[] doublyTable)
        {
            return this.UseDoublyPeak(freq, span, doublyTable, false);
        }


        /// <summary>
        /// Returns a default result (UsePeak false, zero adjustments, CenterFreq and Span zero)
        /// when there is no table, the frequency is below MINDATAFREQ, or compensation is disabled.
        /// </summary>
        public PeakAndPreselAdjust UseDoublyPeak(double freq, double span, DoublyFlatnessCalRow[] doublyTable, bool forceCenter)
        {
            PeakAndPreselAdjust retValue = new PeakAndPreselAdjust();

            if (doublyTable == null || doublyTable.Length < 1 ||
                freq < MINDATAFREQ || this.DoublyCompensationEnabled == false)
            {
                return retValue;
            }

            retValue.CenterFreq = freq;
            retValue.Span = span;

            // With band -1, FindBestIndex searches the first band covering freq.
            int best = FindBestIndex(freq, doublyTable);
            DateTime now = DateTime.Now;

            bool usePeak = false;
            double tempDeltaPeak = 0.0;
            double tempDeltaCenter = 0.0;

            if (best != -1)
            {
                DateTime calTime = doublyTable[best].AlignmentTime.CalFileEntryToDateTime();
                // The weight grows with age plus 20 s and with distance plus 30 MHz. Example: a
                // row aligned 100 s ago and 10 MHz away gives 120 × 4e7 = 4.8e9.
                double freqWeight = ((now.AddSeconds(20.0) - calTime).TotalSeconds) *
                    (Math.Abs(doublyTable[best].CenterFreq - freq) + 3.0e7);

                usePeak = true;
                tempDeltaPeak = doublyTable[best].DeltaPeak;
                tempDeltaCenter = doublyTable[best].DeltaCenter;

                // Falls back to center adjustment if any one test fails: span over the limit,
                // forceCenter, alignment older than m_AlignAgeLimit, weight over
                // m_AdjustedAgeFreqLimit, or predicted amplitude uncertainty over its limit.
                // Force-peak calibration mode bypasses every test.
                if (m_DoublyCalForcePeakForCalibration == false &&
                    ((span > m_SpanLimit)
                    || forceCenter
                    || ((now.AddSeconds(-m_AlignAgeLimit)) > doublyTable[best].AlignmentTime.CalFileEntryToDateTime())
                    || (freqWeight > m_AdjustedAgeFreqLimit)
                    || (CalculateAmpUncertainty(doublyTable[best].CenterFreq) > m_AmpUncertaintyLimit)))
                {
                    usePeak = false;
                }
                else
                {
                    // Computes two expiry times. One is the alignment time plus the age limit. The
                    // other is when the weight would reach m_AdjustedAgeFreqLimit: alignment time
                    // − 20 s + limit/(|Δf| + 30 MHz), built from tick zero. Example: limit 4.8e9
                    // at 10 MHz away gives 120 s, so expiry is 100 s after alignment.
                    DateTime fromRealPeak = doublyTable[best].AlignmentTime.CalFileEntryToDateTime().AddSeconds(m_AlignAgeLimit);
                    DateTime fromFreqAdjPeak = new DateTime(0);
                    fromFreqAdjPeak = fromFreqAdjPeak.Add(TimeSpan.FromSeconds(
                        m_AdjustedAgeFreqLimit / (Math.Abs(doublyTable[best].CenterFreq - freq) + 3.0e7) +
                        (doublyTable[best].AlignmentTime.CalFileEntryToDateTime().AddSeconds(-20.0) - fromFreqAdjPeak).TotalSeconds));

                    // The earlier of the two expiry times wins, so peaking lapses as soon as
                    // either limit is reached.
                    if (fromRealPeak > fromFreqAdjPeak)
                    {
                        retValue.LatestPeakTime = fromFreqAdjPeak;
                    }
                    else
                    {
                        retValue.LatestPeakTime = fromRealPeak;
                    }

                    // HasPeakingExpired compares this drift limit against the preselector's
                    // temperature change since alignment.
                    retValue.MaxTempDelta = this.CalcMaxTempDeltaForUncertainty(doublyTable[best].CenterFreq);

                    // In force-peak calibration mode the peak adjustment is zeroed, but UsePeak
                    // stays true.
                    if (m_DoublyCalForcePeakForCalibration)
                    {
                        // override for cal
                        tempDeltaPeak = 0.0;
                    }
                }

                // A wide span zeroes both adjustments whether or not peaking was chosen.
                if (span > m_SpanLimit)
                {
                    // do not adjust any corrections as the span is too wide, s.a. more than 2x of the BW of Preselector
                    tempDeltaPeak = 0.0;
                    tempDeltaCenter = 0.0;
                }
            }

            retValue.UsePeak = usePeak;
            retValue.PeakAdjust = tempDeltaPeak;
            retValue.CenterAdjust = tempDeltaCenter;

            return retValue;

        }

        /// <summary>
        /// Same lookup as GetDoublyCorrectionForPoint but without the preselector check; returns 0
        /// when FindBestIndex finds nothing.
        /// </summary>
        public double CalculateGain(double freq, DoublyFlatnessCalRow[] doublyTable, bool peaking, int band)
        {
            double correction = 0.0;

            int best = this.FindBestIndex(freq, doublyTable, band);

            if (best != -1)
            {
                correction = (peaking == true) ? doublyTable[best].PeakGain : doublyTable[best].CenterGain;
            }

            return correction;
        }

        public int FindBestIndex(double freq, DoublyFlatnessCalRow[] doublyTable)
        {
            return FindBestIndex(freq, doublyTable, -1);
        }

        /// <summary>
        /// Returns -1 for an empty or missing table, a frequency below MINDATAFREQ, disabled
        /// compensation, or no aligned row in the window. Otherwise it estimates the row for the 10
        /// MHz grid frequency, opens a window of ±m_SearchCorrectionFreqRange around it, trims that
        /// window to the right band and overlap, and returns the aligned row with the smallest age
        /// × distance weight.
        /// </summary>
        public int FindBestIndex(double freq, DoublyFlatnessCalRow[] doublyTable, int band)
        {
            int initialFreqIndex = -1;

            if (doublyTable == null || doublyTable.Length < 1 ||
                freq < MINDATAFREQ || this.DoublyCompensationEnabled == false)
            {
                return initialFreqIndex;
            }

            double freqRounded = Math.Floor(freq / 1.0e7) * 1.0e7;
            double freqStart = doublyTable[0].CenterFreq;

            int[] freqTargetBands = this.FindBandsForFreq(freqRounded);

            // The first estimate assumes contiguous 10 MHz rows from the table start; it is then
            // corrected once by the offset found at that row. Example: start 4.0e9 and freq
            // 5.123e9 round to 5.12e9, giving index 112. If row 112 holds 5.11e9, the index
            // becomes 113.
            int quickFIndex = (int)((freqRounded - freqStart) / 1.0e7);

            if (quickFIndex >= 0 && quickFIndex < doublyTable.Length)
            {
                if (doublyTable[quickFIndex].CenterFreq != freqRounded)
                {
                    quickFIndex += (int)((freqRounded - doublyTable[quickFIndex].CenterFreq) / 1.0e7);
                }
            }

            if (quickFIndex >= doublyTable.Length)
            {
                quickFIndex = doublyTable.Length - 1;
            }
            else if (quickFIndex < 0)
            {
                quickFIndex = 0;
            }

            // Window half-width in rows; the default 200 MHz gives 20.
            int searchFreqIndex = (int)(m_SearchCorrectionFreqRange / 1.0e7);
            int lowerIndex, upperIndex;

            // With no band requested, the first band covering the frequency is used. When the
            // estimate was clamped to a table end, the window shrinks by how far the frequency
            // lies beyond that end.
            if (band == -1)
            {
                if (quickFIndex != 0 && quickFIndex != doublyTable.Length - 1)
                {
                    lowerIndex = Math.Max(0, quickFIndex - searchFreqIndex);
                    upperIndex = Math.Min(doublyTable.Length - 1, quickFIndex + searchFreqIndex);
                }
                else if (quickFIndex == 0 && freqRounded < doublyTable[quickFIndex].CenterFreq)
                {
                    lowerIndex = quickFIndex;
                    // Example: a frequency 80 MHz below the first row leaves 20 − 8 = 12 rows
                    // above it.
                    int upperOffset = searchFreqIndex - (int)((doublyTable[quickFIndex].CenterFreq - freqRounded) / 1.0e7);
                    upperIndex = Math.Min(doublyTable.Length - 1, quickFIndex + upperOffset);
                }
                else if (quickFIndex == doublyTable.Length - 1 && freqRounded > doublyTable[quickFIndex].CenterFreq)
                {
                    upperIndex = quickFIndex;
                    int lowerOffset = searchFreqIndex - (int)((freqRounded - doublyTable[quickFIndex].CenterFreq) / 1.0e7);
                    lowerIndex = Math.Max(0, quickFIndex - lowerOffset);
                }
                else
                {
                    lowerIndex = Math.Max(0, quickFIndex - searchFreqIndex);
                    upperIndex = Math.Min(doublyTable.Length - 1, quickFIndex + searchFreqIndex);
                }

                // Move both window ends inward until they sit on rows of the target band.
                while (doublyTable[lowerIndex].Band != freqTargetBands[0])
                {
                    lowerIndex++;
                }

                while (doublyTable[upperIndex].Band != freqTargetBands[0])
                {
                    upperIndex--;
                }

                // Inside an overlap, the lower end moves up to the second band's start frequency.
                if (freqTargetBands.Length == 2)
                {
                    while (doublyTable[lowerIndex].CenterFreq < this.GetDcfBandBreaks()[freqTargetBands[1]].Item1)
                    {
                        lowerIndex++;
                    }
                }
            }
            else if (doublyTable[quickFIndex].Band == band)
            {
                // The estimate already lies in the requested band, so a symmetric window is used.
                lowerIndex = Math.Max(0, quickFIndex - searchFreqIndex);
                upperIndex = Math.Min(doublyTable.Length - 1, quickFIndex + searchFreqIndex);
            }
            else if (doublyTable[quickFIndex].Band == band - 1)
            {
                // The estimate lies in the band below. Step forward to the first row of the
                // requested band at or above the frequency; -1 if the table ends first.
                while (quickFIndex < doublyTable.Length && (doublyTable[quickFIndex].CenterFreq < freqRounded || doublyTable[quickFIndex].Band != band))
                {
                    quickFIndex++;
                }

                if (quickFIndex >= doublyTable.Length)
                {
                    return -1;
                }

                if (doublyTable[quickFIndex].CenterFreq > freqRounded && doublyTable[quickFIndex].Band == band)
                {
                    lowerIndex = quickFIndex;
                    int upperOffset = searchFreqIndex - (int)((doublyTable[quickFIndex].CenterFreq - freqRounded) / 1.0e7);
                    upperIndex = Math.Min(doublyTable.Length - 1, quickFIndex + upperOffset);
                }
                else
                {
                    lowerIndex = Math.Max(0, quickFIndex - searchFreqIndex);
                    upperIndex = Math.Min(doublyTable.Length - 1, quickFIndex + searchFreqIndex);
                }
            }
            else if (doublyTable[quickFIndex].Band == band + 1)
            {
                // The mirror case: the estimate lies in the band above, so step backward to the
                // last requested-band row at or below the frequency.
                while (quickFIndex >= 0 && (doublyTable[quickFIndex].CenterFreq > freqRounded || doublyTable[quickFIndex].Band != band))
                {
                    quickFIndex--;
                }

                if (quickFIndex < 0)
                {
                    return -1;
                }

                if (doublyTable[quickFIndex].CenterFreq < freqRounded && doublyTable[quickFIndex].Band == band)
                {
                    upperIndex = quickFIndex;
                    int lowerOffset = searchFreqIndex - (int)((freqRounded - doublyTable[quickFIndex].CenterFreq) / 1.0e7);
                    lowerIndex = Math.Max(0, quickFIndex - lowerOffset);
                }
                else
                {
                    lowerIndex = Math.Max(0, quickFIndex - searchFreqIndex);
                    upperIndex = Math.Min(doublyTable.Length - 1, quickFIndex + searchFreqIndex);
                }
            }
            else
            {
                // The estimate is two or more bands away from the one requested.
                return -1;
            }

            if (band != -1)
            {
                // Trim the window to the requested band. In an overlap, also limit it to the
                // overlap itself, from the higher band's start to the lower band's stop.
                while (doublyTable[lowerIndex].Band != band)
                {
                    lowerIndex++;
                }

                while (doublyTable[upperIndex].Band != band)
                {
                    upperIndex--;
                }

                if (freqTargetBands.Length == 2)
                {
                    int selectedBand = (freqTargetBands[0] == band) ? freqTargetBands[1] : freqTargetBands[0];
                    int band1 = selectedBand;
                    int band2 = band;

                    if (band > selectedBand)
                    {
                        band1 = band;
                        band2 = selectedBand;
                    }

                    double lowerFreq = this.GetDcfBandBreaks()[band1].Item1;
                    double upperFreq = this.GetDcfBandBreaks()[band2].Item2;

                    while (doublyTable[lowerIndex].CenterFreq < lowerFreq)
                    {
                        lowerIndex++;
                    }

                    while (doublyTable[upperIndex].CenterFreq > upperFreq)
                    {
                        upperIndex--;
                    }
                }
            }

            double freqWeightMin = Double.MaxValue;
            DateTime now = DateTime.Now;

            for (int i = lowerIndex; i <= upperIndex; ++i)
            {
                // Rows with a zero alignment time are skipped. With the strict less-than below,
                // the earliest row wins a tie.
                if (doublyTable[i].AlignmentTime != 0)
                {
                    DateTime calTime = doublyTable[i].AlignmentTime.CalFileEntryToDateTime();
                    double freqWeight = ((now.AddSeconds(20) - calTime).TotalSeconds) *
                        (Math.Abs(doublyTable[i].CenterFreq - freq) + 3.0e7);

                    if (freqWeight < freqWeightMin)
                    {
                        freqWeightMin = freqWeight;
                        initialFreqIndex = i;
                    }
                }
            }

            return initialFreqIndex;
        }

        // returns true if peak adjust has expired and should be reset.
        public bool HasPeakingExpired(PeakAndPreselAdjust info)
        {
            // Expired when peaking was not in use, LatestPeakTime has passed, or the preselector's
            // temperature drift since alignment exceeds MaxTempDelta.
            if (!info.UsePeak)
            {
                return true;
            }

            if (info.LatestPeakTime < DateTime.Now)
            {
                return true;
            }

            if (info.MaxTempDelta < Math.Abs(m_Preselector.YtfTempDeltaSinceAlign))
            {
                return true;
            }

            return false;
        }

        public bool NeedNewData(double freq, DoublyFlatnessCalRow[] doublyTable)
        {
            return this.NeedNewData(freq, freq, doublyTable);
        }

        /// <summary>
        /// True when the table is empty, the data is invalid, the range is below MINDATAFREQ, or
        /// the buffered range reaches past the table's first or last center frequency. Example: a
        /// table spanning 4.8e9 to 5.22e9 and a request for 5.1e9 buffer to 4.9e9 to 5.3e9, so new
        /// data is needed.
        /// </summary>
        public bool NeedNewData(double startFreq, double stopFreq, DoublyFlatnessCalRow[] doublyTable)
        {
            bool needNewData = false;

            if (doublyTable.Length < 1)
            {
                return true;
            }

            double freqStart = doublyTable[0].CenterFreq;
            double freqStop = doublyTable[doublyTable.Length - 1].CenterFreq;

            if (this.InvalidData)
            {
                needNewData = true;
            }
            else if (this.CalculateMinMaxBuffer(startFreq, stopFreq))
            {
                if (m_LowerFreq < freqStart || m_UpperFreq > freqStop)
                {
                    needNewData = true;
                }
            }
            else
            {
                needNewData = true;
            }

            return needNewData;
        }


        /// <summary>
        /// Built lazily and cached until DcfBandBreaksCalFileChanged clears it.
        /// </summary>
        public Dictionary<int, Tuple<double, double>> GetDcfBandBreaks()
        {
            if (m_BandBreaks == null)
            {
                m_BandBreaks = new Dictionary<int, Tuple<double, double>>();
                int count = m_DcfBandBreaksCalFile.Indices.Count;

                // File values come in triples: start frequency, stop frequency, then the band
                // number used as the key.
                for (int i = 0; i + 2 <= count; i += 3)
                {
                    m_BandBreaks[(int)m_DcfBandBreaksCalFile[i + 2]] = new Tuple<double, double>(m_DcfBandBreaksCalFile[i], m_DcfBandBreaksCalFile[i + 1]);
                }
            }

            return m_BandBreaks;
        }

        #region QANTools

        /// <summary>
        /// Dumps the cached rows in key order, frequency then band, under a tab-separated header
        /// using each row's ToString; an empty cache yields just the type name.
        /// </summary>
        public virtual string CompensationsToString()
        {
            if (m_DoublyCompensations.Count == 0)
            {
                return this.GetType().ToString();
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("CenterFreq\tDeltaCenter\tCenterGain\tDeltaPeak\tPeakGain\tCalTime\n");

            SortedDictionary<Tuple<double, int>, DoublyFlatnessCalRow>.Enumerator itr = m_DoublyCompensations.GetEnumerator();

            while (itr.MoveNext())
            {
                sb.Append(itr.Current.Value);
            }

            return sb.ToString();
        }

        #endregion

        #endregion

        #region Helper methods
        /// <summary>
        /// Turns temperature drift into tuning error, scales it by curFreq / m_PreselMaxFreq, and
        /// squares it against a curve set by the 3 dB factor and bandwidth: (ΔT·k·f/fmax)² ·
        /// 3/(factor·BW/2)².
        /// </summary>
        protected double CalculateAmpUncertainty(double curFreq)
        {
            double tempDelta = Math.Abs(m_Preselector.YtfTempDeltaSinceAlign); // in degC
            double tuningUncertainty = tempDelta * m_TuningUncertaintyFactor; // in MHz
            double freqUncertainty = tuningUncertainty * curFreq / m_PreselMaxFreq; // in Hz
            double bandwidthQ = (m_Preselector.ExpectedBandwidthInHz(curFreq)) / 1.0e6; // in MHz
            double ampUncertainty = 3.0 / Math.Pow(m_Ytf3dbFactor * bandwidthQ / 2, 2);
            double actualAmpUncertainty = freqUncertainty * freqUncertainty * ampUncertainty;

            return actualAmpUncertainty;
        }

        /// <summary>
        /// Inverts CalculateAmpUncertainty: solves for the temperature drift at which the predicted
        /// uncertainty equals m_AmpUncertaintyLimit.
        /// </summary>
        protected double CalcMaxTempDeltaForUncertainty(double curFreq)
        {
            double bandwidthQ = m_Preselector.ExpectedBandwidthInHz(curFreq) / 1.0e6; // in MHz
            double ampUncertainty = 3.0 / Math.Pow(m_Ytf3dbFactor * bandwidthQ / 2, 2);
            double freqUncertainty = Math.Sqrt(m_AmpUncertaintyLimit / ampUncertainty);
            double tuningUncertainty = freqUncertainty / (curFreq / m_PreselMaxFreq); // already converted to Hz
            double tempDelta = tuningUncertainty / m_TuningUncertaintyFactor;

            return tempDelta;
        }

        /// <summary>
        /// Snaps the range outward to the 10 MHz grid, widens it by the search range, and clamps it
        /// to MINDATAFREQ and the last calibration-file row. The result goes into shared fields
        /// that callers read right after. Returns false only when upperFreq is below MINDATAFREQ.
        /// </summary>
        private bool CalculateMinMaxBuffer(double lowerFreq, double upperFreq)
        {
            if (upperFreq < MINDATAFREQ)
            {
                return false;
            }

            int upperIndex = m_MeasurementCalFile.Indices.Count; 
            double maxFileFreq = m_MeasurementCalFile[upperIndex].CenterFreq;

            m_LowerFreq = Math.Max(MINDATAFREQ, Math.Floor((lowerFreq) / 1.0e7) * 1.0e7 - m_SearchCorrectionFreqRange);
            m_UpperFreq = Math.Min(maxFileFreq, Math.Ceiling((upperFreq) / 1.0e7) * 1.0e7 + m_SearchCorrectionFreqRange);

            return true;
        }

        /// <summary>
        /// Takes the first enumerated band whose range contains freq and adds band + 1 when freq
        /// also reaches that band's start. Out-of-range frequencies map to the first enumerated
        /// band if below it, otherwise to the last enumerated band. Returns null when there are no
        /// band breaks.
        /// </summary>
        private int[] FindBandsForFreq(double freq)
        {
            int[] bands = null;
            Dictionary<int, Tuple<double, double>>.Enumerator itr = this.GetDcfBandBreaks().GetEnumerator();

            int band = -1;
            bool twoBands = false;

            // Find specific band for freq
            while (itr.MoveNext())
            {
                if (freq >= itr.Current.Value.Item1 && freq <= itr.Current.Value.Item2)
                {
                    band = itr.Current.Key;
                    break;
                }
            }

            // Check for second band
            if (band != -1 && this.GetDcfBandBreaks().ContainsKey(band + 1) && freq >= this.GetDcfBandBreaks()[band + 1].Item1)
            {
                twoBands = true;
            }

            if (band != -1)
            {
                if (twoBands)
                {
                    bands = new[] { band, band + 1 };
                }
                else
                {
                    bands = new[] { band };
                }
            }
            else
            {
                // Check for out of range
                itr = this.GetDcfBandBreaks().GetEnumerator();

                if (itr.MoveNext())
                {
                    if (freq < itr.Current.Value.Item1)
                    {
                        bands = new[] { itr.Current.Key };
                    }
                    else
                    {
                        band = -1;
                        while (itr.MoveNext())
                        {
                            band = itr.Current.Key;
                        }

                        bands = new[] { band };
                    }
                }
            }

            return bands;
        }

        #endregion

        #region Event Handlers...
        /// <summary>
        /// Index 1 counts any nonzero value as calibrated. Indices 3 and 5 need exactly 1.0. Index
        /// 4 replaces the search range in Hz. Other indices are ignored.
        /// </summary>
        private void EnabledCalFileChanged(object sender, CalFileChangedEventArgs e)
        {
            switch (e.Index)
            {
                case /*"YtfDoublyCalibrated"*/ 1:
                    m_DoublyFlatnessDataCalibrated = (e.Value != 0) ? true : false;
                    break;

                case /*"YtfDoublyCalFlatnessOverride"*/ 3:
                    m_DoublyCalFlatnessOverride = (e.Value == 1.0);
                    break;

                case /*"YtfDoublyCalSearchFreqRange"*/ 4:
                    m_SearchCorrectionFreqRange = e.Value;
                    break;

                case /*"YtfDoublyCalForcePeakForCalibration"*/ 5:
                    m_DoublyCalForcePeakForCalibration = e.Value == 1.0;
                    break;
            }
        }

        /// <summary>
        /// Marking data changed forces UseDoublyPeak and NeedNewData to refetch. The changed row
        /// replaces any cached one for the same frequency and band, and a null row only sets the
        /// flag.
        /// </summary>
        private void YtfDoublyTuningCurveAlignFileChanged(object sender, DoublyFlatnessCalFileChangedEventArgs e)
        {
            if (e != null)
            {
                // Set data changed flag to filter which will result in data being re-requested
                m_DoublyFlatnessDataChanged = true;

                if (e.Value == null)
                {
                    return;
                }

                Tuple<double, int> tuple = new Tuple<double, int>(e.Value.CenterFreq, e.Value.Band);

                // If data already exists for why did they tell us there was new data
                if (m_DoublyCompensations.ContainsKey(tuple))
                {
                    m_DoublyCompensations.Remove(tuple);
                }

                m_DoublyCompensations.Add(tuple, e.Value);
            }
        }

        /// <summary>
        /// The next GetDcfBandBreaks call rebuilds the breaks from the file.
        /// </summary>
        private void DcfBandBreaksCalFileChanged(object sender, CalFileChangedEventArgs e)
        {
            m_BandBreaks = null;
        }

        #endregion


        #region Data Members...

        /// <summary>
        /// Minimum frequency where correction data exists.  Below this it is not safe.
        /// </summary>
        public const double MINDATAFREQ = 3.5e9;

        // We need a new form of tuple for storing different freq/band combos
        protected SortedDictionary<Tuple<double, int>, DoublyFlatnessCalRow> m_DoublyCompensations;

        /// <summary>
        /// Half-width of the row search, 200 MHz by default (20 grid steps); replaced through
        /// EnabledCalFileChanged index 4.
        /// </summary>
        protected double m_SearchCorrectionFreqRange = 2.0e8;
        /// <summary>
        /// Scratch bounds written by CalculateMinMaxBuffer and read right after by
        /// GetDoublyCorrections and NeedNewData.
        /// </summary>
        protected double m_LowerFreq;
        protected double m_UpperFreq;
        protected double m_PreselMaxFreq;

        protected bool m_DoublyCorrectionEnabled;
        protected bool m_DoublyCalFlatnessOverride;
        protected bool m_DoublyCalForcePeakForCalibration;
        protected bool m_DoublyFlatnessDataCalibrated;
        /// <summary>
        /// Set on any tuning-curve change; cleared only through GetDoublyCorrections with
        /// clearFlag.
        /// </summary>
        protected bool m_DoublyFlatnessDataChanged;

        // mmw peaking stuff
        protected double m_SpanLimit;
        protected double m_AlignAgeLimit;           // seconds
        protected double m_AdjustedAgeFreqLimit;    // frequency difference weight in seconds
        protected double m_TuningUncertaintyFactor; // Hz per degree C
        protected double m_Ytf3dbFactor;
        protected double m_AmpUncertaintyLimit;     // amplitude uncertainty in ppm

        // Band dependent data
        protected Dictionary<int, Tuple<double, double>> m_BandBreaks;

        /// <summary>
        /// Both files are assigned in Bind; the measurement file must be non-null before Init
        /// subscribes to it.
        /// </summary>
        protected DoublyFlatnessCalFile m_MeasurementCalFile;
        protected BasicCalFile m_DcfBandBreaksCalFile;
        protected Ytf m_Preselector;
        #endregion
    }
}
