/*
 * Builds an RF-to-IF flatness correction for the current frequency points and installs it on a
 * receiver. Per-band tables of polynomial correction points are parsed from cal files named
 * TableName_Band0 to TableName_Band6 and sorted. For a centre frequency, the two bracketing points
 * are evaluated and blended linearly. Bind resolves the receiver and subscribes to cal-file
 * changes, and Init sizes the buffer; both must precede Apply. A cal-file change only marks the
 * tables stale, and they reload lazily on the next table request. The installed correction is
 * removed before each recalculation and re-added only on success, with m_correctionValid tracking
 * which state holds.
 */
using System;
using System.Collections;
using System.Text;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    [CompensatorType(CompensatorAttributeType.CompensatorType.RFCompensator, CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class WidebandRFtoIFCompensator : Compensator
    {
        // member parameter to be used with the factory
        public string ReceiverName;
        /// <summary>
        /// Prefix for cal file lookups: table i is requested as TableName_Band{i}, so "X" gives
        /// X_Band0 through X_Band6.
        /// </summary>
        public string TableName;
        public double FrequencyOffsetValue = 0;

        protected ReceiverApiWrapper m_ReceiverApi = null;
        /// <summary>
        /// Eight per-band lists, allocated empty in the constructor so a lookup never returns a
        /// null list. Indices 0-6 serve RFBand0 and UWBand1-6, and index 7 is shared by the ExMx
        /// bands.
        /// </summary>
        protected ArrayList[] correctionValues = new ArrayList[8];
        /// <summary>
        /// Buffer passed to the receiver, sized at twice CorrectionFilterSize by Init. It stays
        /// null until Init runs, and the guards in CompensationState and Clear test for that.
        /// </summary>
        protected double[] m_RfIfCorrection;

        /// <summary>
        /// Set by the constructor and CalFileChanged, cleared by loadAllTables; while true, the
        /// next GetBandCorrectionValues reloads every table.
        /// </summary>
        protected bool m_tablesStale;
        /// <summary>
        /// Width of the region where polynomials are evaluated. CalculateCompensation clamps
        /// offsets to half of it, using the same 1e6 scaling as the offsets. It defaults to 0.
        /// </summary>
        protected double m_FlatBandwidth;

        /// <summary>
        /// True only after a successful calculation has been added to the receiver;
        /// CompensationState uses it to decide whether to re-add.
        /// </summary>
        protected bool m_correctionValid;

        public WidebandRFtoIFCompensator()
        {
            for (int i = 0; i < 8; i++)
            {
                correctionValues[i] = new ArrayList();
            }
            m_tablesStale = true;
            m_FlatBandwidth = 0;
            m_correctionValid = false;
        }

        /// <summary>
        /// Turning off removes the correction. Turning on also removes first and then re-adds only
        /// if the last calculation succeeded, so a failed or missing result is never installed.
        /// </summary>
        public override bool CompensationState
        {
            get
            {
                return m_CompensationState;
            }
            set
            {
                m_CompensationState = value;
                if (m_CompensationState == false)
                {
                    if ((m_ReceiverApi != null) && (m_RfIfCorrection != null))
                    {
                        m_ReceiverApi.RemoveFlatnessCorrection(0, m_RfIfCorrection);
                    }
                }
                else
                {
                    if ((m_ReceiverApi != null) && (m_RfIfCorrection != null))
                    {
                        m_ReceiverApi.RemoveFlatnessCorrection(0, m_RfIfCorrection);
                        if (m_correctionValid)
                        {
                            m_ReceiverApi.AddFlatnessCorrection(0, m_RfIfCorrection);
                        }
                    }
                }
            }
        }

        public double FlatBandwidth
        {
            get { return m_FlatBandwidth; }
            set { m_FlatBandwidth = value; }
        }

        public double[] RfIfCorrection
        {
            get { return m_RfIfCorrection; }
            set { m_RfIfCorrection = value; }
        }

        /// <summary>
        /// Subscribes CalFileChanged to each of the seven band cal files that exist, so later edits
        /// mark the tables stale; missing files are skipped.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            ReBind(hwMgr);

            for (int i = 0; i < 7; i++)
            {
                StringBuilder st = new StringBuilder();
                st.AppendFormat("{0}_Band{1}", TableName, i);
                BasicCalFile file = AlignDataFactory.Instance.GetCalFile(st.ToString()) as BasicCalFile;
                if (file != null)
                {
                    file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(CalFileChanged);
                }
            }
        }

        /// <summary>
        /// Resolves the receiver by ReceiverName; a missing or differently typed entry leaves null
        /// through the as cast. It always returns false.
        /// </summary>
        public override bool ReBind(HardwareManager hardwareManager)
        {
            m_ReceiverApi = hardwareManager.GetHardware(ReceiverName) as ReceiverApiWrapper;
            return false;
        }

        /// <summary>
        /// Dereferences m_ReceiverApi, so it must follow Bind or ReBind. A CorrectionFilterSize of
        /// 64 gives 128 doubles.
        /// </summary>
        public override void Init()
        {
            m_RfIfCorrection = new double[m_ReceiverApi.CorrectionFilterSize * 2];
        }

        /// <summary>
        /// The preamp flag is ignored; this overload only forwards to the band-only Apply.
        /// </summary>
        public virtual bool Apply(double freq, bool preamp, MixFreqBandRouteSelectEnum band, ArraySegment<double> freqPoints)
        {
            return Apply(freq, band, freqPoints);
        }

        public virtual bool Apply(double freq, MixFreqBandRouteSelectEnum band, ArraySegment<double> freqPoints)
        {
            bool retVal = false;

            // For each path/band, these tables store a collection of correction values derived from the RF to IF loadpath for a given center frequency
            // This function establishes the frequency point that we have to interpolate the values for the current freq array
            // then re-creates the interpolated correction function to establish the RFPath Difference values for the current freq points

            if (m_CompensationState)
            {
                // Frequency Compensation
                // Get the table that correspond to the current band
                ArrayList corrections = GetBandCorrectionValues(band);
                // Compensation off or a band without a table returns false and leaves the receiver
                // untouched.
                if (corrections == null)
                {
                    retVal = false;
                }
                else
                {
                    retVal = GenerateCompensation(freq, freqPoints, corrections);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Marks the correction invalid and removes it from the receiver, but only once Init has
        /// allocated the buffer.
        /// </summary>
        public virtual void Clear()
        {
            m_correctionValid = false;
            if (m_RfIfCorrection != null)
            {
                m_ReceiverApi.RemoveFlatnessCorrection(0, m_RfIfCorrection);
            }
        }

        /// <summary>
        /// Only raises the flag; the reload happens on the next table request, not inside the event
        /// handler.
        /// </summary>
        public void CalFileChanged(object sender, CalFileChangedEventArgs e)
        {
            m_tablesStale = true;
        }

        /// <summary>
        /// Returns null while compensation is off, before the stale check, so tables reload only
        /// while compensation is on.
        /// </summary>
        public ArrayList GetBandCorrectionValues(MixFreqBandRouteSelectEnum band)
        {
            if (m_CompensationState)
            {
                // need to update tables?
                if (m_tablesStale)
                {
                    loadAllTables();
                }
                switch (band)
                {
                    case MixFreqBandRouteSelectEnum.RFBand0:
                        return correctionValues[0];
                    case MixFreqBandRouteSelectEnum.UWBand1:
                        return correctionValues[1];
                    case MixFreqBandRouteSelectEnum.UWBand2:
                        return correctionValues[2];
                    case MixFreqBandRouteSelectEnum.UWBand3:
                        return correctionValues[3];
                    case MixFreqBandRouteSelectEnum.UWBand4:
                        return correctionValues[4];
                    case MixFreqBandRouteSelectEnum.UWBand5:
                        return correctionValues[5];
                    case MixFreqBandRouteSelectEnum.UWBand6:
                        return correctionValues[6];

                    // All four ExMx bands share table index 7.
                    case MixFreqBandRouteSelectEnum.ExMxBandX1:
                    case MixFreqBandRouteSelectEnum.ExMxBandX2:
                    case MixFreqBandRouteSelectEnum.ExMxBandX2A:
                    case MixFreqBandRouteSelectEnum.ExMxBandX2B:
                        return correctionValues[7];

                    // Any other band has no table, and Apply then returns false.
                    default:
                        return null;
                }
            }
            return null;
        }

        // given the vaue of center freq and a Correction buffer (which has to be a list of WidebandRfToIfCorrectionPoint )
        // this function will calculate the correction to be applied at each points in the rf to IF path
        public bool CalculateCompensation(double freq, ArraySegment<double> freqPoints, ArrayList corrections, double[] rfToIfCorrections)
        {
            // Probe built from freq alone as the BinarySearch key; the search depends on the
            // default comparer matching the Sort used in loadTable.
            WidebandRfToIfCorrectionPoint newCorrection = new WidebandRfToIfCorrectionPoint(freq);
            int idx;
            WidebandRfToIfCorrectionPoint c1 = null;
            WidebandRfToIfCorrectionPoint c2 = null;
            double deltaCalFreq = 0.0;

            // Zeroing first leaves entries past numPts at 0, and the whole buffer at 0 on a false
            // return.
            for (int i = rfToIfCorrections.Length; i > 0; i--)
            {
                rfToIfCorrections[i - 1] = 0;
            }
            if (corrections.Count == 0)
            {
                return false;
            }
            // With one entry, that polynomial serves every freq unblended, since c1 stays null.
            if (corrections.Count == 1)
            {
                c2 = corrections.ToArray()[0] as WidebandRfToIfCorrectionPoint;
            }
            else
            {
                // BinarySearch returns the match index or the complement of the insertion point.
                // With entries at 1, 2 and 3 GHz and freq 2.4 GHz it returns -3, idx becomes 2, c2
                // is 3 GHz and c1 is 2 GHz.
                idx = corrections.BinarySearch(newCorrection);
                if (idx < 0)
                {
                    // complement of index points to item after freq
                    idx = ~idx;
                    if (idx < corrections.Count)
                    {
                        c2 = corrections.ToArray()[idx] as WidebandRfToIfCorrectionPoint;
                        // idx 0 means freq lies below the first entry, so c1 stays null and c2 is
                        // used alone.
                        if (idx != 0)
                        {
                            // lower bound
                            c1 = corrections.ToArray()[idx - 1] as WidebandRfToIfCorrectionPoint;
                            deltaCalFreq = c2.Frequency - c1.Frequency;
                        }
                    }
                    // upper bound - we will exrapolate here past the points
                    else
                    {
                        // c1 stays null, so the last entry's polynomial is applied as is.
                        c2 = corrections.ToArray()[corrections.Count - 1] as WidebandRfToIfCorrectionPoint;
                    }
                }
                else
                {
                    // exact match
                    c2 = corrections.ToArray()[idx] as WidebandRfToIfCorrectionPoint;
                }
            }

            // Fills only as many points as both the segment and the buffer hold.
            int numPts = Math.Min(freqPoints.Count, rfToIfCorrections.Length);
            int fi;
            for (fi = 0; fi < numPts; fi++)
            {
                // Offset from the centre divided by 1e6, which is MHz when frequencies are in Hz.
                double dSignFreqInMhz = (freqPoints.Array[fi + freqPoints.Offset] - freq) / 1e6, polyVal, v1, v2;
                double xVal = 1;
                v1 = 0;
                v2 = 0;
                // Points outside the flat band take the edge value. With FlatBandwidth 40e6 the
                // clamp is ±20, so a point 25e6 above freq is evaluated at 20. The default of 0
                // evaluates every point at 0, giving only Coefficients[0].
                if (dSignFreqInMhz < FlatBandwidth / -2e6)
                {
                    polyVal = FlatBandwidth / -2e6;
                }
                else { if (dSignFreqInMhz > FlatBandwidth / 2e6) { polyVal = FlatBandwidth / 2e6; } else { polyVal = dSignFreqInMhz; } }
                // Ascending powers: Coefficients[0] + Coefficients[1]*x + Coefficients[2]*x², with
                // x raised one power per term.
                for (int i = 0; i < c2.Coefficients.Length; i++)
                {
                    v1 += c2.Coefficients[i] * xVal;
                    xVal = xVal * polyVal;
                }
                if (c1 != null)
                {
                    xVal = 1;
                    for (int i = 0; i < c1.Coefficients.Length; i++)
                    {
                        v2 += c1.Coefficients[i] * xVal;
                        xVal = xVal * polyVal;
                    }
                    // Linear blend in centre frequency: with c1 at 2 GHz, c2 at 3 GHz and freq 2.4
                    // GHz, the result is 0.4*v1 + 0.6*v2, weighting the nearer c1 value more
                    // heavily.
                    rfToIfCorrections[fi] = (v1 * (freq - c1.Frequency) - v2 * (freq - c2.Frequency)) / deltaCalFreq;
                }
                else
                {
                    rfToIfCorrections[fi] = v1;
                }
            }
            return true;
        }

        /// <summary>
        /// Removing before recalculating means a failed calculation leaves nothing installed and
        /// m_correctionValid false.
        /// </summary>
        public virtual bool GenerateCompensation(double freq, ArraySegment<double> freqPoints, ArrayList corrections)
        {
            m_ReceiverApi.RemoveFlatnessCorrection(0, m_RfIfCorrection);
            m_correctionValid = false;

            bool ret = CalculateCompensation(freq, freqPoints, corrections, m_RfIfCorrection);
            if (ret)
            {
                m_correctionValid = true;
                m_ReceiverApi.AddFlatnessCorrection(0, m_RfIfCorrection);
            }
            return ret;
        }

        // load all the alignment tables
        protected virtual void loadAllTables()
        {
            // Reloads indices 0-6 only. A missing file leaves that band's list unchanged, and the
            // stale flag is still cleared.
            for (int i = 0; i < 7; i++)
            {
                StringBuilder st = new StringBuilder();
                // 7 stages of tables
                st.AppendFormat("{0}_Band{1}", TableName, i);
                BasicCalFile file = AlignDataFactory.Instance.GetCalFile(st.ToString()) as BasicCalFile;
                if (file != null)
                {
                    loadTable(file, correctionValues[i]);
                }
            }
            m_tablesStale = false;

        }

        // implementation of the state machine
        private enum CalFileParseState
        {
            getFreq,
            getOrder,
            getCoefficient
        }

        /// <summary>
        /// Parses a flat table keyed 0, 1, 2 and so on as repeating records: frequency, coefficient
        /// count n, then n coefficients. Keys 0-4 holding 1e9, 3, a, b, c give one point at 1e9
        /// with coefficients [a, b, c]. Parsing stops at the first missing key.
        /// </summary>
        protected void loadTable(BasicCalFile file, ArrayList correctionValue)
        {
            int i = 0;
            CalFileParseState mode = CalFileParseState.getFreq;
            double freq = 0;
            int order = 0;
            int item = 0;
            double[] coefficients = null;
            // Emptying first makes a reload replace the list rather than append to it.
            correctionValue.Clear();
            System.Collections.Generic.Dictionary<int, double> dtable = file.GetTable();
            // Any exception ends parsing silently; points already added are kept and still sorted.
            try
            {
                while (dtable.ContainsKey(i))
                {
                    switch (mode)
                    {
                        case CalFileParseState.getFreq:
                            freq = dtable[i];
                            mode = CalFileParseState.getOrder;
                            break;
                        case CalFileParseState.getOrder:
                            order = (int)dtable[i];
                            coefficients = new double[order];
                            item = 0;
                            mode = CalFileParseState.getCoefficient;
                            break;
                        case CalFileParseState.getCoefficient:
                            // A point is added only once all n coefficients are read, so a
                            // trailing incomplete record is dropped.
                            coefficients[item++] = dtable[i];
                            // Load a WidebandRFtoIFCorrectionPoint every time we have the correct number of coefficient
                            if (item == order)
                            {
                                mode = CalFileParseState.getFreq;
                                WidebandRfToIfCorrectionPoint wbCP = new WidebandRfToIfCorrectionPoint(freq, coefficients);
                                correctionValue.Add(wbCP);
                            }
                            break;
                    }
                    i++;
                }
            }
            catch
            {
            }
            // The sorted order is what lets CalculateCompensation binary-search the list.
            correctionValue.Sort();
        }
    }
}
