namespace HADS
{
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Text;

/// <summary>
/// CorrectionVector is used to combine different correction factors together.
/// </summary>
public class CorrectionVector
{
    #region Constructor Methods
    /// <summary>
    /// Constructor
    /// </summary>
    public CorrectionVector()
    {
        m_ReferenceCorrectionFreq = new ArrayList();
        m_ReferenceCorrectionAmp = new ArrayList();
        m_RelativeCorrectionFreq = new ArrayList();
        m_RelativeCorrectionAmp = new ArrayList();
        m_CouplingCorrectionFreq = new ArrayList();
        m_CouplingCorrectionAmp = new ArrayList();
        m_PortCorrectionFreq = new ArrayList();
        m_PortCorrectionAmp = new ArrayList();
        m_TemperatureCompensation = new ArrayList();
        m_DeltaPAA = new ArrayList();
        m_RFPreselThruPathCorrectionFreq = new ArrayList();
        m_RFPreselThruPathCorrectionAmp = new ArrayList();
        m_RFPreselRadiatedBandCorrectionFreq = new ArrayList();
        m_RFPreselRadiatedBandCorrectionAmp = new ArrayList();
        m_RFPreselReferenceEAttenCorrectionFreq = new ArrayList();
        m_RFPreselReferenceEAttenCorrectionAmp = new ArrayList();
        m_RFPreselRelativeEAttenCorrectionFreq = new ArrayList();
        m_RFPreselRelativeEAttenCorrectionAmp = new ArrayList();
        m_RFIOLoopbackCorrectionFreq = new ArrayList();
        m_RFIOLoopbackCorrectionAmp = new ArrayList();
        m_Frequency = new ArrayList();
        m_Amplitude = new ArrayList();
        m_ConstructionFrequencyList = new ArrayList();
        m_ConstructionFrequencyList2 = new ArrayList();
        m_Evaluator = FreqRespUtility.Instance;
    }
    #endregion

    #region Public Properties
    /// <summary>
    /// Property for the frequencies relevant to this correction vector.
    /// </summary>
    public ArrayList FrequencyList
    {
        get
        {
            return m_Frequency;
        }
        set
        {
            m_Frequency = value;
        }
    }

    /// <summary>
    /// Property for amplitudes relevant to this correction vector
    /// </summary>
    public ArrayList AmplitudeList
    {
        get
        {
            return m_Amplitude;
        }
    }

    /// <summary>
    /// Property for the reference correction frequencies relevant to this correction vector.
    /// </summary>
    public ArrayList ReferenceCorrectionFreq
    {
        get
        {
            return m_ReferenceCorrectionFreq;
        }
        set
        {
            m_ReferenceCorrectionFreq = value;
        }
    }

    /// <summary>
    /// Property for the reference correction amplitudes relevant to this correction vector.
    /// </summary>
    public ArrayList ReferenceCorrectionAmp
    {
        get
        {
            return m_ReferenceCorrectionAmp;
        }
        set
        {
            m_ReferenceCorrectionAmp = value;
        }
    }

    /// <summary>
    /// Property for the relative correction frequencies relevant to this correction vector.
    /// </summary>
    public ArrayList RelativeCorrectionFreq
    {
        get
        {
            return m_RelativeCorrectionFreq;
        }
        set
        {
            m_RelativeCorrectionFreq = value;
        }
    }

    /// <summary>
    /// Property for the relative correction amplitudes relevant to this correction vector.
    /// </summary>
    public ArrayList RelativeCorrectionAmp
    {
        get
        {
            return m_RelativeCorrectionAmp;
        }
        set
        {
            m_RelativeCorrectionAmp = value;
        }
    }

    /// <summary>
    /// Property for the coupling correction frequencies relevant to this correction vector.
    /// </summary>
    public ArrayList CouplingCorrectionFreq
    {
        get
        {
            return m_CouplingCorrectionFreq;
        }
        set
        {
            m_CouplingCorrectionFreq = value;
        }
    }

    /// <summary>
    /// Property for the coupling correction amplitudes relevant to this correction vector.
    /// </summary>
    public ArrayList CouplingCorrectionAmp
    {
        get
        {
            return m_CouplingCorrectionAmp;
        }
        set
        {
            m_CouplingCorrectionAmp = value;
        }
    }

    /// <summary>
    /// Property for the port correction frequencies relevant to this correction vector.
    /// </summary>
    public ArrayList PortCorrectionFreq
    {
        get
        {
            return m_PortCorrectionFreq;
        }
        set
        {
            m_PortCorrectionFreq = value;
        }
    }

    /// <summary>
    /// Property for the port correction amplitudes relevant to this correction vector.
    /// </summary>
    public ArrayList PortCorrectionAmp
    {
        get
        {
            return m_PortCorrectionAmp;
        }
        set
        {
            m_PortCorrectionAmp = value;
        }
    }
    
    /// <summary>
    /// Property for the temperature compensations.
    /// </summary>
    public ArrayList TempCompensation
    {
        get
        {
            return m_TemperatureCompensation;
        }
        set
        {
            m_TemperatureCompensation = value;
        }
    }

    /// <summary>
    /// Property for the PAA Delta between Closed And Open calibration paths.
    /// </summary>
    public ArrayList DeltaPAACompensation
    {
        get
        {
            return m_DeltaPAA;
        }
        set
        {
            m_DeltaPAA = value;
        }
    }

    /// <summary>
    /// Property for the Preselector Input Through path amp correction value
    /// </summary>
    public ArrayList RFPreselThruPathCorrectionAmp
    {
        get
        {
            return m_RFPreselThruPathCorrectionAmp;
        }
        set
        {
            m_RFPreselThruPathCorrectionAmp = value;
        }
    }

    /// <summary>
    /// Property for the Preselector Input Through path freq correction value
    /// </summary>
    public ArrayList RFPreselThruPathCorrectionFreq
    {
        get
        {
            return m_RFPreselThruPathCorrectionFreq;
        }
        set
        {
            m_RFPreselThruPathCorrectionFreq = value;
        }
    }

    /// <summary>
    /// Property for the Preselector Radiated Band amp correction value
    /// </summary>
    public ArrayList RFPreselRadiatedBandCorrectionAmp
    {
        get
        {
            return m_RFPreselRadiatedBandCorrectionAmp;
        }
        set
        {
            m_RFPreselRadiatedBandCorrectionAmp = value;
        }
    }

    /// <summary>
    /// Property for the Preselector Radiated Band freq correction value
    /// </summary>
    public ArrayList RFPreselRadiatedBandCorrectionFreq
    {
        get
        {
            return m_RFPreselRadiatedBandCorrectionFreq;
        }
        set
        {
            m_RFPreselRadiatedBandCorrectionFreq = value;
        }
    }

    /// <summary>
    /// Property for the Preselector E-Atten reference freq correction value
    /// </summary>
    public ArrayList RFPreselReferenceEAttenCorrectionFreq
    {
        get
        {
            return m_RFPreselReferenceEAttenCorrectionFreq;
        }
        set
        {
            m_RFPreselReferenceEAttenCorrectionFreq = value;
        }
    }

    /// <summary>
    /// Property for the Preselector E-Atten reference amp correction value
    /// </summary>
    public ArrayList RFPreselReferenceEAttenCorrectionAmp
    {
        get
        {
            return m_RFPreselReferenceEAttenCorrectionAmp;
        }
        set
        {
            m_RFPreselReferenceEAttenCorrectionAmp = value;
        }
    }

    /// <summary>
    /// Property for the Preselector E-Atten relative freq correction value
    /// </summary>
    public ArrayList RFPreselRelativeEAttenCorrectionFreq
    {
        get
        {
            return m_RFPreselRelativeEAttenCorrectionFreq;
        }
        set
        {
            m_RFPreselRelativeEAttenCorrectionFreq = value;
        }
    }

    /// <summary>
    /// Property for the Preselector E-Atten relative amp correction value
    /// </summary>
    public ArrayList RFPreselRelativeEAttenCorrectionAmp
    {
        get
        {
            return m_RFPreselRelativeEAttenCorrectionAmp;
        }
        set
        {
            m_RFPreselRelativeEAttenCorrectionAmp = value;
        }
    }

    /// <summary>
    /// Property for the RFIO Loopback freq correction value
    /// </summary>
    public ArrayList RFIOLoopbackCorrectionFreq
    {
        get
        {
            return m_RFIOLoopbackCorrectionFreq;
        }
        set
        {
            m_RFIOLoopbackCorrectionFreq = value;
        }
    }

    /// <summary>
    /// Property for the RFIO Loopback amp correction value
    /// </summary>
    public ArrayList RFIOLoopbackCorrectionAmp
    {
        get
        {
            return m_RFIOLoopbackCorrectionAmp;
        }
        set
        {
            m_RFIOLoopbackCorrectionAmp = value;
        }
    }
	
	/// <summary>
    /// Property to validate contents of Correction Vector
    /// </summary>
	public bool ValidCorrectionVector
    {
        get
        {
            bool isValid = true;

            // Special case for Reference Correction
            if (m_ReferenceCorrectionFreq != null)
            {
                // The reference table needs at least two points, enough to interpolate between; a
                // null or shorter table counts as invalid.
                if (m_ReferenceCorrectionFreq.Count < 2)
                {
                    isValid = false;
                }
            }
            else
            {
                isValid = false;
            }

            // If doing RFPreselFull, allow NULL Reference Correction
            if ((m_RFPreselThruPathCorrectionFreq != null) &&
                (m_RFPreselThruPathCorrectionFreq.Count > 2))
            {
                isValid = true;
            }

            return isValid;
        }
    }
    #endregion

    #region Public Operations
    /// <summary>
    /// This method merges different corrections into a full correction vector.
    /// </summary>
    public void CreateFlatnessCorrection()
    {
        // All eight reference, relative, coupling and port lists must be non-null, otherwise the
        // whole reference/relative/coupling/port merge is skipped and m_Frequency and m_Amplitude
        // keep their previous contents.
        if ((m_ReferenceCorrectionFreq != null) && (m_ReferenceCorrectionAmp != null) 
            && (m_RelativeCorrectionFreq != null) && (m_RelativeCorrectionAmp != null) 
            && (m_CouplingCorrectionFreq != null) && (m_CouplingCorrectionAmp != null)
            && (m_PortCorrectionFreq != null) && (m_PortCorrectionAmp != null))
        {
            // The order matters. Amplitudes are computed against the merged frequency list,
            // coupling points are inserted into that list, and only then is the list cloned into
            // the port construction list. Moving AddPortFactorsToFrequencyList ahead of
            // ContributeCouplingFactors would drop the coupling-only frequencies from the result.
            GenerateFrequencyList();
            GenerateCorrespondingAmplitudes();
            ContributeCouplingFactors();
            AddPortFactorsToFrequencyList();
            ContributePortFactors();
        }

        // The loopback step reads m_ConstructionFrequencyList and pairs it with m_Amplitude. Those
        // two line up when the port step above rebuilt the amplitudes over that list, so this
        // block depends on having run after it.
        if ((m_RFIOLoopbackCorrectionFreq != null) && (m_RFIOLoopbackCorrectionAmp != null))
        {
            AddRFIOLoopbackToFrequencyList();
            ContributeRFIOLoopbackToAmplitudes();
        }
    
    }

        /// <summary>
        /// This method merges different corrections into a full correction vector.
        /// </summary>
        public void CreateRFPreselFlatnessCorrection()
        {
            // The preselector path needs the through-path and relative E-Atten tables in addition
            // to reference, relative and coupling. Port and loopback data take no part here.
            if ((m_ReferenceCorrectionFreq != null) && (m_ReferenceCorrectionAmp != null)
                && (m_RelativeCorrectionFreq != null) && (m_RelativeCorrectionAmp != null)
                && (m_CouplingCorrectionFreq != null) && (m_CouplingCorrectionAmp != null)

                && (m_RFPreselThruPathCorrectionFreq != null)
                && (m_RFPreselThruPathCorrectionAmp != null)

                && (m_RFPreselRelativeEAttenCorrectionFreq != null)
                && (m_RFPreselRelativeEAttenCorrectionAmp != null))
            {
                // Steps run in a fixed order. The through path snapshots the list before adding
                // its own frequencies, the E-Atten relative points are then inserted one by one,
                // and the radiated band snapshots last. Each stage builds on the table the
                // previous stage left behind.
                GenerateFrequencyList();
                GenerateCorrespondingAmplitudes();
                ContributeCouplingFactors();
                ContributeRFPreselInputThroughFactors();
                ContributeRFPreselEAttenRelativeFactors();
                ContributeRFPreselRBandCompensationFactors();
            }
        }


    /// <summary>
    /// Override for the ToString method that prints the current correction list in an acceptable
    /// format for the SCPI Driver
    /// </summary>
    /// <returns>The formatted string that holds all of the frequency and amplitude points</returns>
    public override string ToString()
    {
        // An empty table or mismatched lists produce an error text instead of throwing. Callers
        // receive a string in either case, so they cannot tell the two apart by type.
        if ((m_Frequency.Count != m_Amplitude.Count) ||
            (m_Frequency.Count <= 0) ||
            (m_Amplitude.Count <= 0))
        {
            return "Error: The length of Frequency NOT equal to the lengh of Amplitude in CorrectionVector!";
        }

        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < m_Frequency.Count; i++)
        {
            // Each point is written as frequency, a tab, amplitude and CRLF, in list order. For
            // example 1000 and 0.5 become "1000\t0.5\r\n". Values use the invariant culture's
            // default number format.
            sb.Append(String.Format(CultureInfo.InvariantCulture, "{0}\t{1}\r\n", m_Frequency[i], m_Amplitude[i]));
        }

        return sb.ToString();
    }
    /// <summary>
    /// This method calcluates the temperature compensation value for a given frequency and the current route and temp
    /// </summary>
    /// <param name="currentTemp">Current instrument temp</param>
    /// <param name="freq">Given freq</param>
    /// <param name="band">Signal generator route</param>
    /// <returns>The temperature slope compensation value</returns>
    public double GetTemperatureSlopeCompensation(double currentTemp, double freq, MixFreqBandRouteSelectEnum band,bool PAAflag)
    {
        // Returns 0 when no temperature compensation entry exists for the route.
        double tempSlope = 0.0;
        TemperatureCompensation tComp;

        tComp = FindTempComp(band);

        if (null != tComp)
        {
            // Get the data for the temp slope for the current route
            if (PAAflag)
            {
                tempSlope = tComp.CalculateTemperatureSlopeCompensationPAA(currentTemp, freq);

            }
            else
            {
                tempSlope = tComp.CalculateTemperatureSlopeCompensation(currentTemp, freq);
            }
        }

        return tempSlope;
    }

    /// <summary>
    /// This method calcluates the PAA Delta correction value for a given frequency and the current route
    /// </summary>
    /// <param name="freq">Given freq</param>
    /// <param name="band">Given band</param>
    /// <returns>The PAA correction value for CS Flattness</returns>
    public double GetDeltPAACompensation(double freq, MixFreqBandRouteSelectEnum band)
    {
        // Returns 0 when the PAA option is absent or when no delta points exist for the band.
        double DeltaPAA = 0;
        PathModelOptions instance = PathModelOptions.Instance;
        if (instance.IsOption("PAA") == true)
        {
            double temp1Freq;
            double temp2Freq;
            double temp1Amp;
            double temp2Amp;
            PAACompensationPointInformation[] DeltaPAApieces
                = (PAACompensationPointInformation[])m_DeltaPAA.ToArray(typeof(PAACompensationPointInformation));
            ArrayList DeltaPAAList = new ArrayList();

            int i;
            // Only points whose Band equals the numeric value of the requested route are kept.
            // Their stored order is used as is, so they must already be in ascending frequency
            // order for the search below.
            for (i = 0; i < m_DeltaPAA.Count; i++)
            {
                if (DeltaPAApieces[i].Band == (int)band)
                {
                    DeltaPAAList.Add(DeltaPAApieces[i]);
                }
            }
            PAACompensationPointInformation[] DeltaPAApieces2 = (PAACompensationPointInformation[])DeltaPAAList.ToArray(typeof(PAACompensationPointInformation));

            for (int j = 0; j < DeltaPAAList.Count; j++)
            {
                // Below the first point or above the last, the nearest end value is held constant
                // rather than extrapolated.
                if (DeltaPAApieces2[0].Frequency > freq)
                {
                    DeltaPAA = DeltaPAApieces2[0].AmplitudeDelta;
                    return DeltaPAA;
                }
                else if (DeltaPAApieces2[DeltaPAAList.Count - 1].Frequency < freq)
                {
                    DeltaPAA = DeltaPAApieces2[DeltaPAAList.Count - 1].AmplitudeDelta;
                    return DeltaPAA;
                }
                else if (DeltaPAApieces2[j].Frequency == freq)
                {
                    DeltaPAA = DeltaPAApieces2[j].AmplitudeDelta;
                    return DeltaPAA;
                }
                else if ((DeltaPAApieces2[j].Frequency < freq) && (DeltaPAApieces2[j + 1].Frequency > freq))
                {
                    temp1Freq = DeltaPAApieces2[j].Frequency;
                    temp2Freq = DeltaPAApieces2[j + 1].Frequency;
                    temp1Amp = DeltaPAApieces2[j].AmplitudeDelta;
                    temp2Amp = DeltaPAApieces2[j + 1].AmplitudeDelta;
                    double slope = (temp2Amp - temp1Amp) / (temp2Freq - temp1Freq);
                    double DeltaPAATemp = ((freq - temp1Freq) * slope) + temp1Amp;
                    DeltaPAA = DeltaPAATemp;
                    return DeltaPAA;
                }
            }
        }
        return DeltaPAA;
    }

    /// <summary>
    /// This method calcluates the DC Offset correction value for the current instrument temp and route
    /// </summary>
    /// <param name="currentTemp">Current instrument temp</param>
    /// <param name="band">Current signal generator route</param>
    /// <returns>Returns the DC offset correction value for a given temp</returns>
    public double GetTemperatureOffsetCompensation(double currentTemp, MixFreqBandRouteSelectEnum band, bool PAAflag)
    {
        // Returns 0 when no temperature compensation entry exists for the route. The PAA flag
        // selects the PAA offset variant.
        double dcOffset = 0.0;
        TemperatureCompensation tComp;

        tComp = FindTempComp(band);

        if (null != tComp)
        {
            // Get the data for the dc offset for the current route
            if (PAAflag)
            {
                dcOffset = tComp.CalculateTemperatureOffsetCompensationPAA(currentTemp);

            }
            else
            { 
                dcOffset = tComp.CalculateTemperatureOffsetCompensation(currentTemp);
            }
        }

        return dcOffset;
    }
    /// <summary>
    /// Override of the Equals method.  This method looks for total equality inbetween two correction vectors which is
    /// both amplitudes and frequencies.  This equality check looks to see if correction vectors are equal within 0.0001
    /// </summary>
    /// <param name="peer">The peer to compare to</param>
    /// <returns>True if both correction vectors are equal within the tolerance</returns>
    override public bool Equals(object peer)
    {
        CorrectionVector peercv = peer as CorrectionVector;
        if (peercv == null)
            return false;
        // Both vectors must have equal frequency and amplitude counts, and this vector's two lists
        // must match each other, before any values are compared.
        bool result = this.FrequencyList.Count == peercv.FrequencyList.Count && this.AmplitudeList.Count == peercv.AmplitudeList.Count && this.FrequencyList.Count == this.AmplitudeList.Count;
        if (result == false)
            return false;
        for (int i = 0; i < this.FrequencyList.Count; i++)
        {
            // Points are compared pairwise by position, so the same points stored in a different
            // order are not equal. Each frequency and each amplitude must differ by less than
            // 0.0001.
            result = result && Math.Abs(Convert.ToDouble(this.FrequencyList[i]) - Convert.ToDouble(peercv.FrequencyList[i])) < .0001;
            result = result && Math.Abs(Convert.ToDouble(this.AmplitudeList[i]) - Convert.ToDouble(peercv.AmplitudeList[i])) < .0001;
            if (result == false)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Override of the GetHashCode method.  This method is a checksum of all the frequency and amplitude values.  Rounding
    /// to four decimal places is used to account for slight numerical differences.
    /// </summary>
    /// <returns>The hashcode</returns>
    override public int GetHashCode()
    {
        int hashcode;
        int count = this.FrequencyList.Count;
        int countHash, freqHash, ampHash;
        countHash = count.GetHashCode();
        freqHash = this.FrequencyList.Count.GetHashCode();
        ampHash = this.AmplitudeList.Count.GetHashCode();
        // The count hashes seed the value, and a count mismatch returns right away without looking
        // at the values.
        hashcode = freqHash ^ ampHash;

        if (this.FrequencyList.Count != this.AmplitudeList.Count)
            return hashcode;

        for (int i = 0; i < this.FrequencyList.Count; i++)
        {
            // Values are rounded to 4 decimals before hashing. XOR makes the hash independent of
            // point order, and a value that appears twice cancels itself out. The direct cast to
            // double throws if a list holds any other boxed type.
            hashcode ^= Math.Round((double)this.FrequencyList[i],4).GetHashCode();
            hashcode ^= Math.Round((double)this.AmplitudeList[i], 4).GetHashCode();
        }

        return hashcode;
    }
    #endregion

    #region Private Operations
    /// <summary>
    /// This method generates the frequency list for the RF and relative gain flatness corrections.
    /// </summary>
    private void GenerateFrequencyList()
    {
        // The list is cloned so the caller's reference list is never altered. The relative
        // frequencies are then unioned in without duplicates.
        m_Frequency = (ArrayList)ReferenceCorrectionFreq.Clone();
        ArrayList rf = RelativeCorrectionFreq;
        for (int i = 0; i < rf.Count; i++)
        {
            // Contains uses exact boxed-double equality, so 1000.0 and 1000.0000001 are kept as
            // two separate points.
            if (!m_Frequency.Contains(rf[i]))
            {
                m_Frequency.Add(rf[i]);
            }
        }

        // An ascending sort is required, because every later FindIndex and DetermineValue call
        // assumes a sorted frequency list.
        m_Frequency.Sort();
    }

    /// <summary>
    /// This method adds port factors to frequency list that would otherwise be dropped because of no
    /// view through or cross port association.
    /// </summary>
    private void AddPortFactorsToFrequencyList()
    {
        ArrayList pc = PortCorrectionFreq;
        // Works on a copy, so m_Frequency still matches m_Amplitude until ContributePortFactors
        // replaces the list.
        m_ConstructionFrequencyList = (ArrayList)m_Frequency.Clone();
        // With no port points the construction list is a plain copy of m_Frequency.
        if (pc.Count > 0)
        {
            for (int i = 0; i < pc.Count; i++)
            {
                if (!m_ConstructionFrequencyList.Contains(pc[i]))
                {
                    // if we do not have a view through or port in Index perform cross port assocation
                    m_ConstructionFrequencyList.Add(pc[i]);
                }
            }

            m_ConstructionFrequencyList.Sort();
        }
    }

    /// <summary>
    /// This method generates the corresponding amplitude list of RF and relative gain flatness corrections.
    /// </summary>
    private void GenerateCorrespondingAmplitudes()
    {
        // The ToArray casts require every element to be a boxed double. An int or float element
        // throws InvalidCastException.
        double[] rfFCF = (double[])ReferenceCorrectionFreq.ToArray(typeof(double));
        double[] relF = (double[])RelativeCorrectionFreq.ToArray(typeof(double));
        double[] rfA = (double[])ReferenceCorrectionAmp.ToArray(typeof(double));
        double[] relA = (double[])RelativeCorrectionAmp.ToArray(typeof(double));

        // Amplitudes are rebuilt from scratch, one for each m_Frequency entry, so both lists keep
        // the same length and index alignment.
        m_Amplitude.Clear();

        for (int i = 0; i < m_Frequency.Count; i++)
        {
            // When a frequency appears in both tables, the reference and relative values are
            // summed directly.
            if (rfFCF.Contains((double)m_Frequency[i]) && relF.Contains((double)m_Frequency[i]))
            {
                m_Amplitude.Add(rfA[Array.IndexOf(rfFCF, m_Frequency[i])] + relA[Array.IndexOf(relF, m_Frequency[i])]);
            }
            else if (rfFCF.Contains((double)m_Frequency[i]))
            {
                // For a reference-only frequency, relative data is added only when the frequency
                // falls strictly inside the relative table. Outside that table the reference value
                // is used alone.
                int indexRel = m_Evaluator.FindIndex(relF, Convert.ToDouble(m_Frequency[i]));
                if (indexRel == relF.Length)
                {
                    // we are at the last or beyond the last related relative flatness data
                    m_Amplitude.Add(rfA[Array.IndexOf(rfFCF, m_Frequency[i])]);
                }
                else if (indexRel == 0)
                {
                    // we are before the first related relative flatness data
                    m_Amplitude.Add(rfA[Array.IndexOf(rfFCF, m_Frequency[i])]);
                }
                else
                {
                    double rfAmp = rfA[Array.IndexOf(rfFCF, m_Frequency[i])];
                    double relAmp = m_Evaluator.DetermineValue(relF, relA, Convert.ToDouble(m_Frequency[i]));
                    m_Amplitude.Add(rfAmp + relAmp);
                }
            }
            else if (relF.Contains((double)m_Frequency[i]))
            {
                // For a relative-only frequency above the last reference point, the last reference
                // amplitude is held and the relative value is added to it.
                if ((rfFCF.Length > 0) &&
                    (Convert.ToDouble(m_Frequency[i]) > rfFCF[rfFCF.Length - 1]))
                {
                    m_Amplitude.Add(rfA[rfA.Length - 1] + relA[Array.IndexOf(relF, m_Frequency[i])]);
                }
                else
                {
                    // For a relative-only frequency at or below the start of the reference range,
                    // the point becomes 0.0 instead of carrying the relative value.
                    int indexRef = m_Evaluator.FindIndex(rfFCF, Convert.ToDouble(m_Frequency[i]));
                    if (indexRef == rfFCF.Length)
                    {
                        // we are at the last or beyond the last searched index
                        m_Amplitude.Add(0.0);
                    }
                    else if (indexRef == 0)
                    {
                        // we are at before the first searched index
                        m_Amplitude.Add(0.0);
                    }
                    else
                    {
                        m_Amplitude.Add(relA[Array.IndexOf(relF, m_Frequency[i])] +
                                        m_Evaluator.DetermineValue(rfFCF, rfA, Convert.ToDouble(m_Frequency[i])));
                    }
                }
            }
            else
            {
                // A frequency missing from both tables cannot occur after GenerateFrequencyList,
                // so this 0.0 branch only guards the list alignment.
                m_Amplitude.Add(0.0);
            }
        }
    }

    /// <summary>
    /// This method adds the coupling factors to the frequency and amplitude lists.
    /// </summary>
    private void ContributeCouplingFactors()
    {


        // Coupling is skipped when its amplitudes look like a reference state, meaning the table
        // is empty or its minimum or maximum is exactly zero. It is also skipped when there is no
        // aligned, non-empty table to add to.
        if ((!isReferenceStateCouplingFactors()) && m_Frequency.Count == m_Amplitude.Count && m_Frequency.Count > 0 && m_Amplitude.Count > 0)
        {

            int j;
            int tmpindex;
            for (j = 0; j < m_CouplingCorrectionFreq.Count; j++)
            {
                // A coupling frequency that already exists gets its amplitude added in place at
                // that index.
                if (m_Frequency.Contains(m_CouplingCorrectionFreq[j]))
                {
                    int index = m_Frequency.IndexOf(m_CouplingCorrectionFreq[j]);
                    m_Amplitude[index] = Convert.ToDouble(m_Amplitude[index]) + Convert.ToDouble(m_CouplingCorrectionAmp[j]);
                    continue;
                }
                // This position keeps m_Frequency sorted when the new coupling frequency is
                // inserted.
                tmpindex = m_Evaluator.FindIndex((double[])m_Frequency.ToArray(typeof(double)), Convert.ToDouble(m_CouplingCorrectionFreq[j]));
                if (tmpindex == 0)
                {// front-lead
                    // Before the first point, the new point copies the current first amplitude and
                    // adds the coupling value. Index 0 is read before the insert shifts it.
                    m_Frequency.Insert(tmpindex, Convert.ToDouble(m_CouplingCorrectionFreq[j]));
                    m_Amplitude.Insert(tmpindex, Convert.ToDouble(m_Amplitude[tmpindex]) + Convert.ToDouble(m_CouplingCorrectionAmp[j]));
                    continue;
                }
                if (tmpindex == m_Frequency.Count)
                {// tail
                    // After the last point, the new point copies the last amplitude and adds the
                    // coupling value.
                    m_Frequency.Insert(tmpindex, Convert.ToDouble(m_CouplingCorrectionFreq[j]));
                    m_Amplitude.Insert(tmpindex, Convert.ToDouble(m_Amplitude[tmpindex - 1]) + Convert.ToDouble(m_CouplingCorrectionAmp[j]));
                    continue;

                }
                // The amplitude is inserted first. Its arguments are evaluated beforehand, so
                // DetermineValue interpolates over the unmodified lists, and the frequency insert
                // that follows restores alignment.
                m_Amplitude.Insert(tmpindex, Convert.ToDouble(m_CouplingCorrectionAmp[j]) + m_Evaluator.DetermineValue(
                    (double[])m_Frequency.ToArray(typeof(double)),
                    (double[])m_Amplitude.ToArray(typeof(double)),
                    Convert.ToDouble(m_CouplingCorrectionFreq[j])));
                m_Frequency.Insert(tmpindex, Convert.ToDouble(m_CouplingCorrectionFreq[j]));
            }
            ArrayList sortFreq = new ArrayList();
            ArrayList sortAmp = new ArrayList();
            ArrayList sortIndex = new ArrayList();
            int i;

            // Builds a frequency-sorted copy of the coupling points, together with each point's
            // current index in m_Frequency, so the pass below can walk neighbouring coupling
            // points.
            for (i = 0; i < m_CouplingCorrectionFreq.Count; i++)
            {
                //find the this element on amp list
                int indexAmp = m_Frequency.IndexOf(m_CouplingCorrectionFreq[i]);
                //insert element to fit the sorted array
                int indexth = m_Evaluator.FindIndex((double[])sortFreq.ToArray(typeof(double)), Convert.ToDouble(m_CouplingCorrectionFreq[i]));
                sortFreq.Insert(indexth, Convert.ToDouble(m_CouplingCorrectionFreq[i]));
                sortAmp.Insert(indexth, Convert.ToDouble(m_CouplingCorrectionAmp[i]));
                sortIndex.Insert(indexth, indexAmp);
            }
            //linear interpolation for in-between factors (in the current graph, not the position in amp list)
            double slope = 0.0;

            // Points lying strictly between two neighbouring coupling frequencies receive a
            // linearly interpolated coupling value. With coupling 1 at 100 and 3 at 300, a point
            // at 200 gets 1 + 0.01 * 100 = 2 added. Points outside the coupling range get nothing
            // from this pass, and the coupling points themselves are skipped because they were
            // already corrected above.
            for (i = 0; i < sortFreq.Count - 1; i++)
            {
                slope = (Convert.ToDouble(sortAmp[i + 1]) - Convert.ToDouble(sortAmp[i])) / (Convert.ToDouble(sortFreq[i + 1]) - Convert.ToDouble(sortFreq[i]));
                for (j = Convert.ToInt32(sortIndex[i]) + 1; j < Convert.ToInt32(sortIndex[i + 1]); j++)
                {
                    m_Amplitude[j] = Convert.ToDouble(m_Amplitude[j]) + Convert.ToDouble(sortAmp[i])
                        + slope * (Convert.ToDouble(m_Frequency[j]) - Convert.ToDouble(sortFreq[i]));
                }
            }

        }
    }

    /// <summary>
    /// This method sums the data and merges port factors into master lists.
    /// </summary>
    private void ContributePortFactors()
    {
        // These snapshots are taken before m_Amplitude is cleared, because the merge below reads
        // the old amplitudes from ampList.
        double[] freqList = (double[])FrequencyList.ToArray(typeof(double));
        double[] portFreq = (double[])PortCorrectionFreq.ToArray(typeof(double));
        double[] cFreqList = (double[])m_ConstructionFrequencyList.ToArray(typeof(double));
        double[] ampList = (double[])AmplitudeList.ToArray(typeof(double));
        double[] portAmp = (double[])PortCorrectionAmp.ToArray(typeof(double));

        // Without port data the method returns early, so the amplitudes and m_Frequency stay
        // untouched and the construction list never becomes the frequency list.
        if (portFreq.Length > 0)
        {
            // We have associated port correction data, recreate amplitudes
            m_Amplitude.Clear();
        }
        else
        {
            // No associated port correction data
            return;
        }

        for (int i = 0; i < m_ConstructionFrequencyList.Count; i++)
        {
            // Same merge rules as GenerateCorrespondingAmplitudes, with the flatness table as base
            // and port data as addend. The port values are summed on exact matches and
            // interpolated strictly inside the port range.
            if (freqList.Contains((double)m_ConstructionFrequencyList[i]) && portFreq.Contains((double)m_ConstructionFrequencyList[i]))
            {
                m_Amplitude.Add(ampList[Array.IndexOf(freqList, m_ConstructionFrequencyList[i])] + portAmp[Array.IndexOf(portFreq, m_ConstructionFrequencyList[i])]);
            }
            else if (freqList.Contains((double)m_ConstructionFrequencyList[i]))
            {
                int indexPort = m_Evaluator.FindIndex(portFreq, Convert.ToDouble(m_ConstructionFrequencyList[i]));
                if (indexPort == portFreq.Length)
                {
                    // we are at the last or beyond the last related port correction data
                    m_Amplitude.Add(ampList[Array.IndexOf(freqList, m_ConstructionFrequencyList[i])]);
                }
                else if (indexPort == 0)
                {
                    // we are before the first related port correction data
                    m_Amplitude.Add(ampList[Array.IndexOf(freqList, m_ConstructionFrequencyList[i])]);
                }
                else
                {
                    m_Amplitude.Add(ampList[Array.IndexOf(freqList, m_ConstructionFrequencyList[i])] +
                                    m_Evaluator.DetermineValue(portFreq, portAmp, Convert.ToDouble(m_ConstructionFrequencyList[i])));
                }
            }
            else if (portFreq.Contains((double)m_ConstructionFrequencyList[i]))
            {
                // A port-only frequency above the last flatness point holds the last flatness
                // amplitude and adds the port value. At or below the start it becomes 0.0.
                if ((freqList.Length > 0) &&
                    (Convert.ToDouble(m_ConstructionFrequencyList[i]) > freqList[freqList.Length - 1]))
                {
                    m_Amplitude.Add(ampList[ampList.Length - 1] + portAmp[Array.IndexOf(portFreq, m_ConstructionFrequencyList[i])]);
                }
                else
                {
                    int indexFreq = m_Evaluator.FindIndex(freqList, Convert.ToDouble(m_ConstructionFrequencyList[i]));
                    if (indexFreq == freqList.Length)
                    {
                        // we are at the last or beyond the last searched index
                        m_Amplitude.Add(0.0);
                    }
                    else if (indexFreq == 0)
                    {
                        // we are at before the first searched index
                        m_Amplitude.Add(0.0);
                    }
                    else
                    {
                        m_Amplitude.Add(portAmp[Array.IndexOf(portFreq, m_ConstructionFrequencyList[i])] +
                                        m_Evaluator.DetermineValue(freqList, ampList, Convert.ToDouble(m_ConstructionFrequencyList[i])));
                    }
                }
            }
            else
            {
                m_Amplitude.Add(0.0);
            }
        }

        // Update Frequency list to use
        FrequencyList = m_ConstructionFrequencyList;
    }

    /// <summary>
    /// This method adds the RF Preselector Input Through path factors to the master lists.
    /// </summary>
    private void ContributeRFPreselInputThroughFactors()
    {
        // These snapshots keep the base table as it was before the through-path frequencies are
        // added, and the amplitude merge reads from them.
        double[] freqList = (double[])m_Frequency.ToArray(typeof(double));
        double[] ampList = (double[])m_Amplitude.ToArray(typeof(double));
        double[] rfselFreq = (double[])m_RFPreselThruPathCorrectionFreq.ToArray(typeof(double));
        double[] rfselAmp = (double[])m_RFPreselThruPathCorrectionAmp.ToArray(typeof(double));

        // Unequal through-path frequency and amplitude counts, or an empty table, leave the vector
        // unchanged.
        if ((rfselFreq.Length == rfselAmp.Length) &&
            (rfselFreq.Length > 0) && (rfselAmp.Length > 0))
        {
            // We have associated thru path, recreate amplitudes
            m_Amplitude.Clear();
        }
        else
        {
            // No associated thru path correction data
            return;
        }

        // Insert new frequencies before Amplitude calculations, to prevent contributing
        // amplitude more than once.
        for (int i = 0; i < m_RFPreselThruPathCorrectionFreq.Count; i++)
        {
            if (!m_Frequency.Contains(rfselFreq[i]))
            {
                // Add new frequency
                m_Frequency.Add(rfselFreq[i]);
            }

            m_Frequency.Sort();
        }

        for (int i = 0; i < m_Frequency.Count; i++)
        {
            if (m_RFPreselThruPathCorrectionFreq.Contains(m_Frequency[i]) &&
                freqList.Contains((double)m_Frequency[i]))
            {
                // Add amplitudes
                m_Amplitude.Add(ampList[Array.IndexOf(freqList, m_Frequency[i])] +
                                    rfselAmp[Array.IndexOf(rfselFreq, m_Frequency[i])]);
            }
            else if (freqList.Contains((double)m_Frequency[i]))
            {
                // Insert amplitude interpolation of RFPsel-Thru path amplitudes
                int index = m_Evaluator.FindIndex(rfselFreq, Convert.ToDouble(m_Frequency[i]));
                // A base point above the last through-path frequency holds the last through-path
                // amplitude. Below the first one, only the base value is kept.
                if ((rfselFreq.Length > 0) &&
                    (Convert.ToDouble(m_Frequency[i]) > rfselFreq[rfselFreq.Length - 1]))
                {
                    m_Amplitude.Add(rfselAmp[rfselAmp.Length - 1] +
                                    ampList[Array.IndexOf(freqList, m_Frequency[i])]);
                }
                else if (index == 0)
                {
                    // At first found value, so just add the base RF flatness value
                    m_Amplitude.Add(ampList[Array.IndexOf(freqList, m_Frequency[i])]);
                }
                else
                {
                    // Interpolate between two RF Preselector values and add to RF value
                    m_Amplitude.Add(ampList[Array.IndexOf(freqList, m_Frequency[i])] +
                                    m_Evaluator.DetermineValue(rfselFreq, rfselAmp, Convert.ToDouble(m_Frequency[i])));
                }
            }
            else if (m_RFPreselThruPathCorrectionFreq.Contains(m_Frequency[i]))
            {
                // A through-path-only frequency above the last base point takes the through-path
                // amplitude alone, with no base value held, which differs from the port and
                // loopback merges.
                if ((freqList.Length > 0) &&
                    (Convert.ToDouble(m_Frequency[i]) > freqList[freqList.Length - 1]))
                {
                    // Beyond the last frequency, so simply use the rfsel amplitude value
                    m_Amplitude.Add(rfselAmp[Array.IndexOf(rfselFreq, m_Frequency[i])]);
                }
                else
                {
                    // Outside the base range at either end, the through-path value is used alone.
                    // Inside it, the base amplitude is interpolated and added.
                    int index = m_Evaluator.FindIndex(freqList, Convert.ToDouble(m_Frequency[i]));
                    if (index == freqList.Length)
                    {
                        // we are at the last or beyond the last searched index
                        m_Amplitude.Add(rfselAmp[Array.IndexOf(rfselFreq, m_Frequency[i])]);
                    }
                    else if (index == 0)
                    {
                        // we are at before the first searched index
                        m_Amplitude.Add(rfselAmp[Array.IndexOf(rfselFreq, m_Frequency[i])]);
                    }
                    else
                    {
                        // Interpolate within first and last freqList values and then
                        // add the interpolated value to the rfsel amplitude value
                        m_Amplitude.Add(rfselAmp[Array.IndexOf(rfselFreq, m_Frequency[i])] +
                                        m_Evaluator.DetermineValue(freqList, ampList, Convert.ToDouble(m_Frequency[i])));
                    }
                }
            }
            else
            {
                m_Amplitude.Add(0.0);
            }
        }
    }

    /// <summary>
    /// This method adds the RF Preselector E-Atten Reference factors to the frequency and amplitude lists.
    /// NOTE:  This assumes that all arrays are in sorted order!
    /// </summary>
    private void ContributeRFPreselEAttenReferenceFactors()
    {
        // Same insertion scheme as the coupling step, but with no between-point interpolation
        // pass: only exact or inserted frequencies get the E-Atten value. The lists must be
        // sorted.
        if (m_Frequency.Count == m_Amplitude.Count && m_Frequency.Count > 0 && m_Amplitude.Count > 0)
        {
            int tmpindex;
            for (int i = 0; i < m_RFPreselReferenceEAttenCorrectionFreq.Count; i++)
            {
                if (m_Frequency.Contains(m_RFPreselReferenceEAttenCorrectionFreq[i]))
                {
                    int index = m_Frequency.IndexOf(m_RFPreselReferenceEAttenCorrectionFreq[i]);
                    m_Amplitude[index] = Convert.ToDouble(m_Amplitude[index]) + Convert.ToDouble(m_RFPreselReferenceEAttenCorrectionAmp[i]);
                    continue;
                }

                tmpindex = m_Evaluator.FindIndex((double[])m_Frequency.ToArray(typeof(double)), Convert.ToDouble(m_RFPreselReferenceEAttenCorrectionFreq[i]));
                // The new first point copies the existing first amplitude before adding the
                // correction value.
                if (tmpindex == 0)
                {
                    m_Frequency.Insert(tmpindex, Convert.ToDouble(m_RFPreselReferenceEAttenCorrectionFreq[i]));
                    m_Amplitude.Insert(tmpindex, Convert.ToDouble(m_Amplitude[tmpindex]) + Convert.ToDouble(m_RFPreselReferenceEAttenCorrectionAmp[i]));
                    continue;
                }

                if (tmpindex == m_Frequency.Count)
                {
                    m_Frequency.Insert(tmpindex, Convert.ToDouble(m_RFPreselReferenceEAttenCorrectionFreq[i]));
                    m_Amplitude.Insert(tmpindex, Convert.ToDouble(m_Amplitude[tmpindex - 1]) + Convert.ToDouble(m_RFPreselReferenceEAttenCorrectionAmp[i]));
                    continue;
                }
                // The amplitude is computed from the lists before either insert happens, which
                // keeps the two lists index-aligned.
                m_Amplitude.Insert(tmpindex, Convert.ToDouble(m_RFPreselReferenceEAttenCorrectionAmp[i]) + m_Evaluator.DetermineValue(
                    (double[])m_Frequency.ToArray(typeof(double)),
                    (double[])m_Amplitude.ToArray(typeof(double)),
                    Convert.ToDouble(m_RFPreselReferenceEAttenCorrectionFreq[i])));
                m_Frequency.Insert(tmpindex, Convert.ToDouble(m_RFPreselReferenceEAttenCorrectionFreq[i]));
            }
        }
    }

    /// <summary>
    /// This method adds the RF Preselector E-Atten Relative factors to the frequency and amplitude lists.
    /// </summary>
    private void ContributeRFPreselEAttenRelativeFactors()
    {
        // Each relative E-Atten point either corrects an existing frequency or is inserted in
        // sorted position. Frequencies between the E-Atten points receive no contribution.
        if (m_Frequency.Count == m_Amplitude.Count && m_Frequency.Count > 0 && m_Amplitude.Count > 0)
        {
            int tmpindex;
            for (int i = 0; i < m_RFPreselRelativeEAttenCorrectionFreq.Count; i++)
            {
                if (m_Frequency.Contains(m_RFPreselRelativeEAttenCorrectionFreq[i]))
                {
                    int index = m_Frequency.IndexOf(m_RFPreselRelativeEAttenCorrectionFreq[i]);
                    m_Amplitude[index] = Convert.ToDouble(m_Amplitude[index]) + Convert.ToDouble(m_RFPreselRelativeEAttenCorrectionAmp[i]);
                    continue;
                }

                // The search runs over the current list, which includes earlier insertions, so
                // sortedness must hold after each step.
                tmpindex = m_Evaluator.FindIndex((double[])m_Frequency.ToArray(typeof(double)), Convert.ToDouble(m_RFPreselRelativeEAttenCorrectionFreq[i]));
                if (tmpindex == 0)
                {
                    m_Frequency.Insert(tmpindex, Convert.ToDouble(m_RFPreselRelativeEAttenCorrectionFreq[i]));
                    m_Amplitude.Insert(tmpindex, Convert.ToDouble(m_Amplitude[tmpindex]) + Convert.ToDouble(m_RFPreselRelativeEAttenCorrectionAmp[i]));
                    continue;
                }

                if (tmpindex == m_Frequency.Count)
                {
                    m_Frequency.Insert(tmpindex, Convert.ToDouble(m_RFPreselRelativeEAttenCorrectionFreq[i]));
                    m_Amplitude.Insert(tmpindex, Convert.ToDouble(m_Amplitude[tmpindex - 1]) + Convert.ToDouble(m_RFPreselRelativeEAttenCorrectionAmp[i]));
                    continue;
                }
                // The amplitude is inserted before the frequency, so the interpolation sees the
                // lists without the new point.
                m_Amplitude.Insert(tmpindex, Convert.ToDouble(m_RFPreselRelativeEAttenCorrectionAmp[i]) + m_Evaluator.DetermineValue(
                    (double[])m_Frequency.ToArray(typeof(double)),
                    (double[])m_Amplitude.ToArray(typeof(double)),
                    Convert.ToDouble(m_RFPreselRelativeEAttenCorrectionFreq[i])));
                m_Frequency.Insert(tmpindex, Convert.ToDouble(m_RFPreselRelativeEAttenCorrectionFreq[i]));
            }
        }
    }

    /// <summary>
    /// This method adds the RF Preselector Radiated Band compensation factors to the master lists.
    /// </summary>
    private void ContributeRFPreselRBandCompensationFactors()
    {
        // These snapshots are taken before the radiated band frequencies are added. The amplitude
        // merge reads the old table from them.
        double[] freqList = (double[])m_Frequency.ToArray(typeof(double));
        double[] ampList = (double[])m_Amplitude.ToArray(typeof(double));
        double[] rfRBndFreq = (double[])m_RFPreselRadiatedBandCorrectionFreq.ToArray(typeof(double));
        double[] rfRBndAmp = (double[])m_RFPreselRadiatedBandCorrectionAmp.ToArray(typeof(double));

        // Unequal or empty radiated band tables leave the vector unchanged.
        if ((rfRBndFreq.Length == rfRBndAmp.Length) &&
            (rfRBndFreq.Length > 0) && (rfRBndAmp.Length > 0))
        {
            // We have associated radiated band data, recreate amplitudes
            m_Amplitude.Clear();
        }
        else
        {
            // No associated radiated band correction data
            return;
        }

        // Insert new frequencies before Amplitude calculations, to prevent contributing
        // amplitude more than once.
        for (int i = 0; i < m_RFPreselRadiatedBandCorrectionFreq.Count; i++)
        {
            if (!m_Frequency.Contains(rfRBndFreq[i]))
            {
                // Add new frequency
                m_Frequency.Add(rfRBndFreq[i]);
            }

            m_Frequency.Sort();
        }

        for (int i = 0; i < m_Frequency.Count; i++)
        {
            if (m_RFPreselRadiatedBandCorrectionFreq.Contains(m_Frequency[i]) &&
                freqList.Contains((double)m_Frequency[i]))
            {
                // Add amplitudes
                m_Amplitude.Add(ampList[Array.IndexOf(freqList, m_Frequency[i])] +
                                    rfRBndAmp[Array.IndexOf(rfRBndFreq, m_Frequency[i])]);
            }
            else if (freqList.Contains((double)m_Frequency[i]))
            {
                // Insert amplitude interpolation of RFPsel-ERBand path amplitudes
                int index = m_Evaluator.FindIndex(rfRBndFreq, Convert.ToDouble(m_Frequency[i]));
                // A base point above the last radiated band frequency holds the last band
                // amplitude. Below the first one, only the base value is kept.
                if ((rfRBndFreq.Length > 0) &&
                    (Convert.ToDouble(m_Frequency[i]) > rfRBndFreq[rfRBndFreq.Length - 1]))
                {
                    m_Amplitude.Add(rfRBndAmp[rfRBndAmp.Length - 1] +
                                    ampList[Array.IndexOf(freqList, m_Frequency[i])]);
                }
                else if (index == 0)
                {
                    // At first found value, so just add the base RF flatness value
                    m_Amplitude.Add(ampList[Array.IndexOf(freqList, m_Frequency[i])]);
                }
                else
                {
                    // Interpolate between two RF Preselector values and add to RF value
                    m_Amplitude.Add(ampList[Array.IndexOf(freqList, m_Frequency[i])] +
                                    m_Evaluator.DetermineValue(rfRBndFreq, rfRBndAmp, Convert.ToDouble(m_Frequency[i])));
                }
            }
            else if (m_RFPreselRadiatedBandCorrectionFreq.Contains(m_Frequency[i]))
            {
                // A band-only frequency beyond the base range, at either end, takes the band
                // amplitude alone.
                if ((freqList.Length > 0) &&
                    (Convert.ToDouble(m_Frequency[i]) > freqList[freqList.Length - 1]))
                {
                    // Beyond the last frequency, so simply use the Radiated band amplitude value
                    m_Amplitude.Add(rfRBndAmp[Array.IndexOf(rfRBndFreq, m_Frequency[i])]);
                }
                else
                {
                    int index = m_Evaluator.FindIndex(freqList, Convert.ToDouble(m_Frequency[i]));
                    if (index == freqList.Length)
                    {
                        // we are at the last or beyond the last searched index
                        m_Amplitude.Add(rfRBndAmp[Array.IndexOf(rfRBndFreq, m_Frequency[i])]);
                    }
                    else if (index == 0)
                    {
                        // we are at before the first searched index
                        m_Amplitude.Add(rfRBndAmp[Array.IndexOf(rfRBndFreq, m_Frequency[i])]);
                    }
                    else
                    {
                        // Interpolate within first and last freqList values and then
                        // add the interpolated value to the Radiated band amplitude value
                        m_Amplitude.Add(rfRBndAmp[Array.IndexOf(rfRBndFreq, m_Frequency[i])] +
                                        m_Evaluator.DetermineValue(freqList, ampList, Convert.ToDouble(m_Frequency[i])));
                    }
                }
            }
            else
            {
                m_Amplitude.Add(0.0);
            }
        }
    }

    /// <summary>
    /// This method adds RFIO frequency factors that would otherwise be dropped because 
    /// no source data is available.
    /// </summary>
    private void AddRFIOLoopbackToFrequencyList()
    {
        ArrayList loop = RFIOLoopbackCorrectionFreq;
        // Starts from the port construction list, not from m_Frequency, so loopback points extend
        // the port-corrected set.
        m_ConstructionFrequencyList2 = (ArrayList)m_ConstructionFrequencyList.Clone();
        if (loop.Count > 0)
        {
            for (int i = 0; i < loop.Count; i++)
            {
                if (!m_ConstructionFrequencyList2.Contains(loop[i]))
                {
                    m_ConstructionFrequencyList2.Add(loop[i]);
                }
            }

            m_ConstructionFrequencyList2.Sort();
        }
    }

    /// <summary>
    /// This method sums the data and merges RF loopback factors into master lists.
    /// </summary>
    private void ContributeRFIOLoopbackToAmplitudes()
    {
        // freqList is the port construction list, which is expected to match m_Amplitude index for
        // index. If it does not, the lookups below pick unrelated amplitudes.
        double[] freqList = (double[])m_ConstructionFrequencyList.ToArray(typeof(double));
        double[] loopbackFreq = (double[])m_RFIOLoopbackCorrectionFreq.ToArray(typeof(double));
        double[] freqList2 = (double[])m_ConstructionFrequencyList2.ToArray(typeof(double));
        double[] ampList = (double[])m_Amplitude.ToArray(typeof(double));
        double[] loopbackAmp = (double[])m_RFIOLoopbackCorrectionAmp.ToArray(typeof(double));

        // Without loopback data the method returns early, and FrequencyList stays as the port step
        // left it.
        if (loopbackFreq.Length > 0)
        {
            // We have associated RFIO loopback correction, recreate amplitudes
            m_Amplitude.Clear();
        }
        else
        {
            // No associated loopback correction data
            return;
        }

        for (int i = 0; i < m_ConstructionFrequencyList2.Count; i++)
        {
            // Same merge rules as the port step, with loopback values added on exact matches and
            // interpolated strictly inside the loopback range.
            if (freqList.Contains((double)m_ConstructionFrequencyList2[i]) && loopbackFreq.Contains((double)m_ConstructionFrequencyList2[i]))
            {
                m_Amplitude.Add(ampList[Array.IndexOf(freqList, m_ConstructionFrequencyList2[i])] + loopbackAmp[Array.IndexOf(loopbackFreq, m_ConstructionFrequencyList2[i])]);
            }
            else if (freqList.Contains((double)m_ConstructionFrequencyList2[i]))
            {
                int indexLoopback = m_Evaluator.FindIndex(loopbackFreq, Convert.ToDouble(m_ConstructionFrequencyList2[i]));
                if (indexLoopback == loopbackFreq.Length)
                {
                    // we are at the last or beyond the last related loopback correction data
                    m_Amplitude.Add(ampList[Array.IndexOf(freqList, m_ConstructionFrequencyList2[i])]);
                }
                else if (indexLoopback == 0)
                {
                    // we are before the first related loopback correction data
                    m_Amplitude.Add(ampList[Array.IndexOf(freqList, m_ConstructionFrequencyList2[i])]);
                }
                else
                {
                    m_Amplitude.Add(ampList[Array.IndexOf(freqList, m_ConstructionFrequencyList2[i])] +
                                    m_Evaluator.DetermineValue(loopbackFreq, loopbackAmp, Convert.ToDouble(m_ConstructionFrequencyList2[i])));
                }
            }
            else if (loopbackFreq.Contains((double)m_ConstructionFrequencyList2[i]))
            {
                // A loopback-only frequency above the last base point holds the last base
                // amplitude and adds the loopback value. At or below the start it becomes 0.0.
                if ((freqList.Length > 0) &&
                    (Convert.ToDouble(m_ConstructionFrequencyList2[i]) > freqList[freqList.Length - 1]))
                {
                    m_Amplitude.Add(ampList[ampList.Length - 1] + loopbackAmp[Array.IndexOf(loopbackFreq, m_ConstructionFrequencyList2[i])]);
                }
                else
                {
                    int indexFreq = m_Evaluator.FindIndex(freqList, Convert.ToDouble(m_ConstructionFrequencyList2[i]));
                    if (indexFreq == freqList.Length)
                    {
                        // we are at the last or beyond the last searched index
                        m_Amplitude.Add(0.0);
                    }
                    else if (indexFreq == 0)
                    {
                        // we are at before the first searched index
                        m_Amplitude.Add(0.0);
                    }
                    else
                    {
                        m_Amplitude.Add(loopbackAmp[Array.IndexOf(loopbackFreq, m_ConstructionFrequencyList2[i])] +
                                        m_Evaluator.DetermineValue(freqList, ampList, Convert.ToDouble(m_ConstructionFrequencyList2[i])));
                    }
                }
            }
            else
            {
                m_Amplitude.Add(0.0);
            }
        }

        // Update Frequency list to use
        FrequencyList = m_ConstructionFrequencyList2;
    }

    /// <summary>
    /// This method determines if the coupling factors are the reference state
    /// </summary>
    /// <returns>Returns true if the reference throughs are percieved to be at the reference level</returns>
    private bool isReferenceStateCouplingFactors()
    {
        // Sorts a clone so the caller's coupling amplitude order, which pairs with the
        // frequencies, is left intact.
        ArrayList sortArray = (ArrayList)CouplingCorrectionAmp.Clone();
        sortArray.Sort();

        if (sortArray.Count == 0)
        {
            return true;
        }

        // Returns false only when both the smallest and the largest amplitude are non-zero. For
        // example {-0.5, 0, 0.3} counts as reference state, while {0.1, 0.4} does not.
        if (0 != Convert.ToDouble(sortArray[sortArray.Count - 1]) && 0 != Convert.ToDouble(sortArray[0]))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// This method is used to find the temperature compensation that matches a given band
    /// </summary>
    /// <param name="band">The band to find</param>
    /// <returns>The temp comp for a given band</returns>
    private TemperatureCompensation FindTempComp(MixFreqBandRouteSelectEnum band)
    {
        // An empty compensation list returns null. The first entry whose Band matches stops the
        // search.
        TemperatureCompensation tComp = null;
        bool found = false;
        int index = 0;

        // Find the tComp that matches the route    
        while (!found && (index < m_TemperatureCompensation.Count))
        {
            // The cast throws if an element is not a TemperatureCompensation.
            tComp = (TemperatureCompensation)m_TemperatureCompensation[index];
            if (tComp.Band == band)
            {
                found = true;
            }
            else
            {
                index++;
            }
        }

        return found ? tComp : null;
    }

    #endregion

    #region Private Data

    /// <summary>
    /// Hold a reference to the Frequency Response Utility
    /// </summary>
    private FreqRespUtility m_Evaluator;

    /// <summary>
    /// The reference correction frequencies relevant to this correction vector.
    /// </summary>
    private ArrayList m_ReferenceCorrectionFreq;
    /// <summary>
    /// The reference correction amplitudes relevant to this correction vector.
    /// </summary>
    private ArrayList m_ReferenceCorrectionAmp;
    /// <summary>
    /// The relative correction frequencies relevant to this correction vector.
    /// </summary>
    private ArrayList m_RelativeCorrectionFreq;
    /// <summary>
    /// The relative correction amplitudes relevant to this correction vector.
    /// </summary>
    private ArrayList m_RelativeCorrectionAmp;
    /// <summary>
    /// The coupling correction frequencies relevant to this correction vector.
    /// </summary>
    private ArrayList m_CouplingCorrectionFreq;
    /// <summary>
    /// The coupling correction amplitudes relevant to this correction vector.
    /// </summary>
    private ArrayList m_CouplingCorrectionAmp;
    /// <summary>
    /// The port correction frequencies relevant to this correction vector.
    /// </summary>
    private ArrayList m_PortCorrectionFreq;
    /// <summary>
    /// The port correction amplitudes relevant to this correction vector.
    /// </summary>
    private ArrayList m_PortCorrectionAmp;
    /// <summary>
    /// Temperature compensation for all route available.  Each TC is used to
    /// choose the proper offset sign to the DC offset and future temperature compensations
    /// </summary>
    private ArrayList m_TemperatureCompensation;
    /// <summary>
    /// Holds external atten calibration Delta PAA values for generating
    /// the Delta PAA correction data point list for a given port
    /// </summary>
    private ArrayList m_DeltaPAA;
    /// <summary>
    /// Flatness correction arrays for preselected path through factors
    /// </summary>
    private ArrayList m_RFPreselThruPathCorrectionFreq;
    private ArrayList m_RFPreselThruPathCorrectionAmp;
    /// <summary>
    /// Flatness correction arrays for Preselector Radiated Band factors
    /// </summary>
    private ArrayList m_RFPreselRadiatedBandCorrectionFreq;
    private ArrayList m_RFPreselRadiatedBandCorrectionAmp;
    /// <summary>
    /// Flatness correction arrays for Preselector EBand Atten Absolute factors
    /// </summary>
    private ArrayList m_RFPreselReferenceEAttenCorrectionFreq;
    private ArrayList m_RFPreselReferenceEAttenCorrectionAmp;
    /// <summary>
    /// Flatness correction arrays for Preselector EBand Atten Relative factors
    /// </summary>
    private ArrayList m_RFPreselRelativeEAttenCorrectionFreq;
    private ArrayList m_RFPreselRelativeEAttenCorrectionAmp;
    /// <summary>
    /// Flatness correction arrays for RFIO Loopback factors
    /// </summary>
    private ArrayList m_RFIOLoopbackCorrectionFreq;
    private ArrayList m_RFIOLoopbackCorrectionAmp;
    /// <summary>
    /// The frequencies relevant to this correction vector.
    /// </summary>
    private ArrayList m_Frequency;
    /// <summary>
    /// The amplitudes relevant to this correction vector.
    /// </summary>
    private ArrayList m_Amplitude;
    /// <summary>
    /// This array is used for port corrected frequency points.
    /// </summary>
    private ArrayList m_ConstructionFrequencyList;
    /// <summary>
    /// This array is used for RFIO loopback corrected frequency points.
    /// </summary>
    private ArrayList m_ConstructionFrequencyList2;
    #endregion
}
}
