/*
 * Builds and serves a process-wide cache of flatness correction pieces keyed by
 * FlatnessParameters. BuildFlatnessPieces expands range and list strings into keys of four kinds,
 * FlatnessType 0 reference, 1 relative, 2 port and 3 coupling, and registers them with a value of
 * 0. ConfigureRFFlatnessCompensaton walks a key array supplied through setFlatnessPiecesHTKeys and
 * picks the keys that match the current setup. For each match, AddCorrectionFactor loads or reuses
 * the data under a Cache-flagged key copy and appends it, trimmed at band edges, to the caller's
 * vector. The table and load counter are static and shared.
 */
using System;
using System.Collections.Generic;
using Agilent.SAPhysics.AlignData;
using System.Collections;

namespace HADS
{
    public class FlatnessPieces
    {
        #region data

        /// <summary>
        /// The check is strictly greater than, so up to 101 loaded pieces accumulate before the
        /// next AddCorrectionFactor clears the cache first.
        /// </summary>
        private const int MaxCacheSize = 100;
        /// <summary>
        /// Being static, one table is shared by every instance and by the static methods. Each
        /// value is either 0 for a piece not yet loaded, or the loaded ArrayList, which may be
        /// null.
        /// </summary>
        static private Hashtable m_FlatnessDataHT = new Hashtable();
        /// <summary>
        /// Counts Cache-flagged entries added since the last clear. Only AddCorrectionFactor
        /// increments it and only ClearFlatnessPiecesHT resets it.
        /// </summary>
        static int m_CurCacheSize = 0;

        /// <summary>
        /// References and Relatives are range strings in the form ParsePath reads. Couplings and
        /// Ports are '|'-separated name=value lists.
        /// </summary>
        protected string m_sRefs;
        protected string m_sRels;
        protected string m_sCouplings;
        protected string m_sPorts;
        /// <summary>
        /// Must be set through setFlatnessPiecesHTKeys before ConfigureRFFlatnessCompensaton runs;
        /// while it is null, that method's loop throws NullReferenceException.
        /// </summary>
        static private System.Array m_FlatnessDataHTKeys;
        #endregion

        #region Constructor

        /// <summary>
        /// The shared table is only recreated when it is null, so every new instance reuses the
        /// existing table and its entries.
        /// </summary>
        public FlatnessPieces()
        {
            if (m_FlatnessDataHT == null)
            {
                m_FlatnessDataHT = new Hashtable();
            }
        }
        #endregion

        #region Properties

        public string References
        {
            get { return m_sRefs; }
            set { m_sRefs = value; }
        }

        public string Relatives
        {
            get { return m_sRels; }
            set { m_sRels = value; }
        }

        public string Ports
        {
            get { return m_sPorts; }
            set { m_sPorts = value; }
        }

        public string Couplings
        {
            get { return m_sCouplings; }
            set { m_sCouplings = value; }
        }
        #endregion

        #region FlatnessPieces

        /// <summary>
        /// Each string is optional, and a null one adds nothing. Keys are only registered here with
        /// value 0; no data is loaded.
        /// </summary>
        public virtual void BuildFlatnessPieces(FlatnessParameters parameters)
        {

            if (m_sRefs != null)
            {
                // The count is 1 plus the whole steps from start to stop, and a zero step gives
                // only the start. Example: '0~25:10' parses to 0, 25, 10, giving 1 + 25/10 = 3
                // pieces at 0, 10 and 20. '10~0:10' gives 1 + (-10)/10 = 0 pieces.
                int counter1 = 1;
                int[] references = ParsePath(m_sRefs);
                if (references[2] != 0)
                {
                    counter1 = counter1 + (references[1] - references[0]) / references[2];
                }

                for (int i = 0; i < counter1; i++)
                {
                    int refAttenValue = System.Convert.ToInt32(references[0] + references[2] * i);
                    BuildReferencePieces(parameters, refAttenValue);
                }
            }

            if (m_sRels != null)
            {
                // Same expansion as the reference range, here producing relative pieces.
                int counter1 = 1;
                int[] relatives = ParsePath(m_sRels);
                if (relatives[2] != 0)
                {
                    counter1 = counter1 + (relatives[1] - relatives[0]) / relatives[2];
                }

                for (int j = 0; j < counter1; j++)
                {
                    int attenValue = System.Convert.ToInt32(relatives[0] + relatives[2] * j);
                    BuildRelativePieces(parameters, attenValue);
                }
            }

            if (m_sCouplings != null)
            {
                // An entry without '=' is skipped, and the value after '=' must parse as an
                // integer or Convert.ToInt32 throws. Example: 'AC=10|DC=0' registers an AC piece
                // at 10 and a DC piece at 0.
                string[] sCouplings = m_sCouplings.Split("|".ToCharArray());
                for (int i = 0, arraylen = sCouplings.Length; i < arraylen; i++)
                {
                    int j = sCouplings[i].IndexOf('=');
                    if (j != -1)
                    {
                        string sPart = sCouplings[i].Substring(0, j);
                        int iPart = System.Convert.ToInt32(sCouplings[i].Substring(j + 1));
                        BuildCouplingPieces(parameters, iPart, sPart);
                    }
                }
            }

            if (m_sPorts != null)
            {
                // Parsed like the couplings list, for example 'RFInput1=10', where the number
                // becomes the port piece's mechanical attenuation.
                string[] sPorts = m_sPorts.Split("|".ToCharArray());
                for (int i = 0, arraylen = sPorts.Length; i < arraylen; i++)
                {
                    int j = sPorts[i].IndexOf('=');
                    if (j != -1)
                    {
                        string sPart = sPorts[i].Substring(0, j);
                        int iPart = System.Convert.ToInt32(sPorts[i].Substring(j + 1));
                        BuildPortPieces(parameters, iPart, sPart);
                    }
                }
            }
        }

        /************************************************************************/

        public static void ConfigureRFFlatnessCompensaton(FlatnessParameters parameters, CorrectionVector theFlatness, FreqRespBand refBand, FreqRespBand currentBand, System.Collections.ArrayList refCalFileVector, System.Collections.ArrayList relCalFileVector, System.Collections.ArrayList couplingCalFileVector, System.Collections.ArrayList portCalFileVector)
        {
            // Sorts the cached pieces that match the current setup into the four caller-supplied
            // vectors, one per FlatnessType. It iterates the key array from
            // setFlatnessPiecesHTKeys rather than the live table, so AddCorrectionFactor can
            // change the table during the loop without disturbing the iteration.
            FlatnessParameters tempFlatParams;
            FlatnessParameters blParams = new FlatnessParameters(parameters);
            FlatnessParameters tempParams = new FlatnessParameters(parameters);
            // Relative keys are built with EAtten off and Preselector on (see
            // BuildRelativePieces), so blParams takes that shape for matching, while tempParams
            // drops Preselector for the reference match.
            if (parameters.EAtten)
            {
                blParams.EAtten = false;
                blParams.Preselector = true;
                tempParams.Preselector = false;
            }

            for (int index = 0; index < m_FlatnessDataHTKeys.Length; index++)
            {
                tempFlatParams = m_FlatnessDataHTKeys.GetValue(index) as FlatnessParameters;
                switch (tempFlatParams.FlatnessType)
                {
                    // For reference pieces in manual mode, an EAtten key needs the same electronic
                    // value; otherwise the mechanical values must match, and 99 on either side
                    // matches any value. In auto front-end gain mode, only the gain values have to
                    // match.
                    case 0:
                        if (tempFlatParams.MajorEquals(tempParams))
                        {
                            if (!tempFlatParams.AutoFeGainMode)
                            {
                                if ((tempFlatParams.EAtten && tempFlatParams.EAttenValue == parameters.EAttenValue)
                                    || (!tempFlatParams.EAtten && ((tempFlatParams.MAttenValue == 99)
                                    || (parameters.MAttenValue == 99)
                                    || (tempFlatParams.MAttenValue == parameters.MAttenValue))))
                                    AddCorrectionFactor(tempFlatParams, refBand, currentBand, refCalFileVector);
                            }
                            else
                            {
                                if (tempFlatParams.AutoFeGain == parameters.AutoFeGain)
                                    AddCorrectionFactor(tempFlatParams, refBand, currentBand, refCalFileVector);
                            }
                        }
                        break;
                    // Relative pieces match the adjusted setup plus the exact mechanical value.
                    case 1:
                        if (tempFlatParams.MajorEquals(blParams) && tempFlatParams.MAttenValue == parameters.MAttenValue)
                            AddCorrectionFactor(tempFlatParams, refBand, currentBand, relCalFileVector);
                        break;
                    // Port pieces match the adjusted setup and the selected input port, and feed
                    // the port vector.
                    case 2:
                        if (tempFlatParams.MajorEquals(blParams) && tempFlatParams.Port == parameters.Port)
                            AddCorrectionFactor(tempFlatParams, refBand, currentBand, portCalFileVector);
                        break;
                    // Coupling pieces are compared against the unadjusted parameters and must
                    // agree on AC coupling.
                    case 3:
                        if (tempFlatParams.MajorEquals(parameters) && tempFlatParams.ACCoupling == parameters.ACCoupling)
                            AddCorrectionFactor(tempFlatParams, refBand, currentBand, couplingCalFileVector);
                        break;
                    // Keys of any other type are ignored.
                    default:
                        break;
                }
            }
        }

        /************************************************************************/

        public static Hashtable getFlatnessPiecesHT()
        {
            // Returns the shared table itself, so callers see and can change the live cache.
            return m_FlatnessDataHT;
        }

        /// <summary>
        /// The array is stored as given, so keys added to the table afterward are not visited by
        /// ConfigureRFFlatnessCompensaton until this is called again.
        /// </summary>
        public static void setFlatnessPiecesHTKeys(System.Array arg)
        {
            m_FlatnessDataHTKeys = arg;
        }

        /************************************************************************/

        public static void ClearFlatnessPiecesHT()
        {

            // Collects loaded entries first, then replaces each one with an unloaded key and a 0
            // value once the enumeration is done.
            IDictionaryEnumerator enumerator;
            FlatnessParameters tempFlatParams;
            List<FlatnessParameters> cachedKeys = new List<FlatnessParameters>();

            // Does nothing when no pieces have been loaded since the last clear.
            if (m_CurCacheSize > 0)
            {
                enumerator = m_FlatnessDataHT.GetEnumerator();
                // Keys are only gathered during enumeration because changing a Hashtable while
                // enumerating it makes MoveNext throw InvalidOperationException.
                while (enumerator.MoveNext())
                {
                    DictionaryEntry de = (DictionaryEntry)(enumerator.Current);

                    //Reset the data if the cache flag is true.
                    tempFlatParams = de.Key as FlatnessParameters;
                    if (tempFlatParams.Cache == true)
                    {
                        cachedKeys.Add(tempFlatParams);
                    }
                }
                // Dropping each entry releases its loaded vector, while the unflagged copy keeps
                // the piece registered for the next configuration.
                foreach (FlatnessParameters cachedKey in cachedKeys)
                {
                    m_FlatnessDataHT.Remove(cachedKey);
                    FlatnessParameters resetParams = new FlatnessParameters(cachedKey);
                    resetParams.Cache = false;
                    m_FlatnessDataHT[resetParams] = 0;
                }
                m_CurCacheSize = 0;
            }
        }

        /************************************************************************/

        public static System.Collections.ArrayList TrimFlatnessData(System.Collections.ArrayList RefVector, FreqRespBand refBand, System.Collections.ArrayList tempVector, FreqRespBand tempBand)
        {
            // Joins a new segment onto the accumulated one; both are flat lists of frequency,
            // value pairs sorted by frequency. The front of tempVector is cut to begin at
            // tempBand.Start, and the end of RefVector is cut in place to stop at refBand.Stop.
            bool keepGoing = true;
            double startF, stopF, tempF, tempIF;
            int badVectorLen, endLoc;

            FreqRespUtility FRU = FreqRespUtility.Instance;

            // With nothing accumulated yet, the new segment is returned untouched, so the first
            // piece keeps its full span.
            if (RefVector.Count == 0)
                return tempVector;

            // The front trim only runs on an even count of at least four (two or more pairs), and
            // stops once a single pair is left.
            if (tempVector.Count >= 4 && (tempVector.Count % 2) == 0)
            {
                keepGoing = true;
                endLoc = 0;
                while (keepGoing && tempVector.Count >= 4)
                {
                    startF = System.Convert.ToDouble(tempVector[endLoc]);
                    stopF = System.Convert.ToDouble(tempVector[endLoc + 2]);
                    if (tempBand.Start == startF)
                    {
                        keepGoing = false;
                        //nothing left to do                        
                    }
                    else
                        if (tempBand.Start < startF)
                        {
                            // this can happen when stop = start
                            keepGoing = false;
                        }
                        else
                            if (tempBand.Start > startF && tempBand.Start < stopF)
                            {
                                // Example: tempVector [1, a, 3, b, 5, c] with Start 2 lies between
                                // 1 and 3, so the first pair becomes (2, the value interpolated
                                // between a and b). With Start 4, the first pair is dropped and
                                // (3, b) is tested next.
                                tempF = System.Convert.ToDouble(tempVector[endLoc + 1]);
                                tempIF = System.Convert.ToDouble(tempVector[endLoc + 3]);

                                // Both interpolation calls pass the stop frequency, start
                                // frequency, value at stop, value at start, then the target
                                // frequency.
                                double temp = FRU.GetInterpolatedValue(stopF, startF, tempIF, tempF, tempBand.Start);
                                tempVector[endLoc + 1] = temp;
                                tempVector[endLoc] = tempBand.Start;
                                keepGoing = false;
                            }
                            else
                            {
                                // Start is at or beyond the next frequency here, so the whole
                                // first pair lies before the band and is removed.
                                tempVector.RemoveRange(endLoc, 2);
                            }
                }//while
            }//if

            // Works back from the last pair. An exact match with refBand.Stop, or a last frequency
            // below it, ends the loop with nothing changed.
            if (RefVector.Count >= 4 && (tempVector.Count % 2) == 0)
            {
                keepGoing = true;
                while (keepGoing && RefVector.Count >= 4)
                {
                    badVectorLen = RefVector.Count - 2;
                    stopF = System.Convert.ToDouble(RefVector[badVectorLen]);
                    startF = System.Convert.ToDouble(RefVector[badVectorLen - 2]);
                    if (refBand.Stop == stopF)
                    {
                        keepGoing = false;
                        //we do nothing in this case 
                    }
                    else
                        if (stopF < refBand.Stop)
                        {
                            keepGoing = false;
                        }
                        else
                            if (stopF > refBand.Stop && startF < refBand.Stop)
                            {
                                // Example: RefVector [1, a, 3, b, 5, c] with refBand.Stop 4 has 5
                                // above and 3 below, so the last pair becomes (4, the value
                                // interpolated between b and c).
                                tempF = System.Convert.ToDouble(RefVector[badVectorLen + 1]);
                                tempIF = System.Convert.ToDouble(RefVector[badVectorLen - 1]);

                                //assume this is sorted low---> high frequency
                                //now do the interpolation
                                double temp = FRU.GetInterpolatedValue(stopF, startF, tempF, tempIF, refBand.Stop);

                                RefVector[badVectorLen + 1] = temp;
                                RefVector[badVectorLen] = refBand.Stop;
                                keepGoing = false;
                            }
                            else
                            {
                                // Both of the last two frequencies are at or above the stop, so
                                // the last pair is removed and the one before it is tested.
                                RefVector.RemoveRange(badVectorLen, 2);
                            }

                }
            }

            // Only tempVector is returned. RefVector's trimming reaches the caller through the
            // same list object it passed in.
            return tempVector;

        }

        /***************************************************************/

        public static bool VectorIsNonZero(System.Collections.ArrayList theVector)
        {
            // Reads only even indexes, the first slot of each pair. An empty list, or one whose
            // even slots are all 0.0, returns false, and AddCorrectionFactor then appends nothing.
            for (int i = 0; i < theVector.Count; i += 2)
            {
                if (0.0 != System.Convert.ToDouble(theVector[i]))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region helper

        /// <summary>
        /// Parses 'start', 'start~stop' or 'start~stop:step' into [start, stop, step], with missing
        /// parts left 0: '5' gives [5, 0, 0] and '0~20:5' gives [0, 20, 5]. A null string gives all
        /// zeros. A ':' placed before '~' makes Substring throw, and a ':' with no '~' sends the
        /// whole string to Convert.ToInt32.
        /// </summary>
        protected int[] ParsePath(string arg)
        {
            int[] iPaths = new int[3];
            for (int i = 0; i < 3; i++)
            {
                iPaths[i] = 0;
            }

            if (arg != null)
            {
                int start_index = arg.IndexOf('~');

                int step_index = arg.IndexOf(':');

                if (start_index != -1)
                {
                    iPaths[0] = System.Convert.ToInt32(arg.Substring(0, start_index));

                    if (step_index != -1)
                    {
                        iPaths[1] = System.Convert.ToInt32(arg.Substring(start_index + 1, step_index - start_index - 1));
                        iPaths[2] = System.Convert.ToInt32(arg.Substring(step_index + 1));
                    }
                    else
                    {
                        // With no ":" present, the text after "~" is the stop and the step
                        // stays 0.
                        iPaths[1] = System.Convert.ToInt32(arg.Substring(start_index + 1));
                    }
                }
                else
                {
                    iPaths[0] = System.Convert.ToInt32(arg);
                }//if
            }//if

            return iPaths;
        }

        /***************************************************************/

        protected virtual void BuildReferencePieces(FlatnessParameters parameters, int refAttenValue)
        {
            // Works on a copy so the caller's template is unchanged. The value goes into the field
            // that the type 0 match compares: AutoFeGain in auto mode, otherwise MAttenValue or
            // EAttenValue depending on EAtten.
            FlatnessParameters tempParams = new FlatnessParameters(parameters);
            tempParams.FlatnessType = 0;

            if (parameters.AutoFeGainMode)
            {
                tempParams.AutoFeGain = refAttenValue;
            }
            else
            {
                if (!parameters.EAtten)
                {
                    tempParams.MAttenValue = refAttenValue;
                }
                else
                {
                    tempParams.EAttenValue = refAttenValue;
                }
            }

            AddFlatnessDataToHastTable(tempParams);
        }

        /***************************************************************/

        protected virtual void BuildRelativePieces(FlatnessParameters parameters, int attenValue)
        {
            // The value always goes into MAttenValue. An electronic-attenuation setup is recast as
            // EAtten off with Preselector on, the same shape blParams takes when matching.
            FlatnessParameters tempParams = new FlatnessParameters(parameters);
            tempParams.FlatnessType = 1;
            tempParams.MAttenValue = attenValue;

            if (tempParams.EAtten)
            {
                tempParams.EAtten = false;
                tempParams.Preselector = true;
            }

            AddFlatnessDataToHastTable(tempParams);
        }

        /***************************************************************/

        protected virtual void BuildCouplingPieces(FlatnessParameters parameters, int attenValue, string sCoupling)
        {

            FlatnessParameters tempParams = new FlatnessParameters(parameters);
            tempParams.FlatnessType = 3;
            if (!parameters.EAtten)
            {
                tempParams.MAttenValue = attenValue;
            }
            else
            {
                tempParams.EAttenValue = attenValue;
            }

            // Names are compared case-insensitively. Any name other than AC or DC leaves
            // ACCoupling as copied from parameters.
            if (String.Compare(sCoupling, "AC", true) == 0)
                tempParams.ACCoupling = true;
            else
                if (String.Compare(sCoupling, "DC", true) == 0)
                    tempParams.ACCoupling = false;

            AddFlatnessDataToHastTable(tempParams);
        }

        /***************************************************************/

        protected virtual void BuildPortPieces(FlatnessParameters parameters, int attenValue, string sPort)
        {
            FlatnessParameters tempParams = new FlatnessParameters(parameters);
            tempParams.FlatnessType = 2;
            // Port pieces always use mechanical attenuation, so EAtten is cleared and the value
            // goes into MAttenValue.
            tempParams.EAtten = false;
            tempParams.MAttenValue = attenValue;
            // Only RFInput1 and RFInputOutput2 are recognized, case-insensitively; any other name
            // keeps the copied Port.
            if (System.String.Compare(sPort, "RFInput1", true) == 0)
            {
                tempParams.Port = Agilent.Physics.SignalInput.RFInput1;
            }
            else
                if (System.String.Compare(sPort, "RFInputOutput2", true) == 0)
                    tempParams.Port = Agilent.Physics.SignalInput.RFInputOutput2;


            AddFlatnessDataToHastTable(tempParams);
        }

        /***************************************************************/

        protected void AddFlatnessDataToHastTable(FlatnessParameters parameters)
        {
            // Hashtable.Add throws ArgumentException on a duplicate key, so existing keys are left
            // alone and new ones get 0 as the not-loaded marker.
            if (!m_FlatnessDataHT.ContainsKey(parameters))
            {
                m_FlatnessDataHT.Add(parameters, 0);
            }//if
        }

        /************************************************************************/

        protected static System.Collections.ArrayList GetFlatnessPiece(FlatnessParameters parameters)
        {
            // Loading is delegated to CompensatorHw, and the returned list is what
            // AddCorrectionFactor caches.
            return CompensatorHw.GetFlatnessData(parameters);
        }

        /// <summary>
        /// Fetches one piece's data, loading it once and reusing the cached list afterward, then
        /// appends it to refVector after TrimFlatnessData joins it to what is already there.
        /// </summary>
        protected static void AddCorrectionFactor(FlatnessParameters parameters, FreqRespBand refBand, FreqRespBand currentBand, System.Collections.ArrayList refVector)
        {
            System.Collections.ArrayList tempVector = new System.Collections.ArrayList();
            FlatnessParameters cachedParams = new FlatnessParameters(parameters);
            cachedParams.Cache = true;
            // The size check runs before the lookup, so a clear here can drop the entry about to
            // be requested and force it to reload.
            if (m_CurCacheSize > MaxCacheSize)
            {
                ClearFlatnessPiecesHT();
            }
            // Loaded data lives under a Cache-flagged copy of the key, and the plain key is
            // removed so the piece is not held under both.
            if (!m_FlatnessDataHT.ContainsKey(cachedParams))
            {
                tempVector = GetFlatnessPiece(parameters);
                //we need to remove one for the upcoming add.
                m_FlatnessDataHT.Remove(parameters);
                //then add the item with a cache flag;
                m_FlatnessDataHT.Add(cachedParams, tempVector);
                // A null result from GetFlatnessPiece is cached and counted like any other, so it
                // is not fetched again before the next clear.
                ++m_CurCacheSize;
            }
            else
            {
                tempVector = (m_FlatnessDataHT[cachedParams]) as ArrayList;
            }

            if (tempVector != null && VectorIsNonZero(tempVector))
            {
                // The clone keeps TrimFlatnessData's removals and value replacements off the
                // cached list, so later hits get untrimmed data.
                refVector.AddRange(TrimFlatnessData(refVector, refBand, tempVector.Clone() as System.Collections.ArrayList, currentBand));
            }
        }

        #endregion

    }
}
