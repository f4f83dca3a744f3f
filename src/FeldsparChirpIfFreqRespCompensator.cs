/*
 * Base for a hardware IF frequency-response compensator that loads chirp-derived correction
 * filters into an IFCalibration supplied by the subclass. Corrections are held per mixing band
 * and, within a band, per state number; subclasses define the state count and map the current
 * setup to a state. The current band selects the working table, falling back to the highest band
 * present. DoFreqRespCompensation then enables the filter for the current state, or disables
 * correction when the table is incomplete, the state has no entry or compensation is off. Band
 * changes are refused while the lock is set.
 */
namespace HADS
{
    using Agilent.CommonBaseband.DspLib;
    using Agilent.CommonBaseband.HWControl;
    using Agilent.Physics;
    using Agilent.SAPhysics.IPCTypes;
    using Agilent.SAPhysics.RVCommonTypes;
    using HADS.CompensatorAttributeType;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [CompensatorType(CompensatorAttributeType.CompensatorType.IFCompensator, CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public abstract class FeldsparChirpIfFreqRespCompensator : Compensator
    {
        /// <summary>
        /// Starts with no band, state -1 (no filter loaded) and the lock off.
        /// </summary>
        public FeldsparChirpIfFreqRespCompensator()
        {
            this.m_Corrections = new ConcurrentDictionary<MixFreqBandRouteSelectEnum, ConcurrentDictionary<int, ChirpCalResult>>();
            this.m_CurrentFrequencyBand = MixFreqBandRouteSelectEnum.InvalidBand;
            this.m_CurrentState = -1;
            this.m_CompensatorLock = false;
        }

        public override void Bind(HardwareManager hardwareManager)
        {
        }

        /// <summary>
        /// Delegates the filter design to the calibration object with a true flag and wraps the
        /// resulting chirp in a result.
        /// </summary>
        public virtual ChirpCalResult CalculateCorrectionFilter(Complex[] frequencyResponse)
        {
            ChirpSignal chirp = this.Calibration.CalculateCorrectionFilter(frequencyResponse, true);
            return new ChirpCalResult(chirp);
        }

        /// <summary>
        /// Needed before storing corrections for a new band: until the band has its own table,
        /// CurrentCorrections hands back the highest band's table, so SetCorrection and
        /// SetCorrections would write there.
        /// </summary>
        public void CreateCorrectionContainer()
        {
            if (!this.m_Corrections.ContainsKey(this.m_CurrentFrequencyBand))
            {
                this.m_Corrections.TryAdd(this.m_CurrentFrequencyBand, new ConcurrentDictionary<int, ChirpCalResult>());
            }
        }

        /// <summary>
        /// Corrections apply only when the current table holds exactly NumberOfStates entries and
        /// compensation is on. A null result for the state disables the filter; CurrentState
        /// records the loaded state, or -1 when none is loaded.
        /// </summary>
        public virtual void DoFreqRespCompensation()
        {
            if (this.ValidCorrections && this.CompensationState)
            {
                int state = this.GetState();
                ChirpCalResult result = this.CurrentCorrections[state];
                if (result != null)
                {
                    this.Calibration.SetCorrectionFilter(result.ChirpResult);
                    this.Calibration.CorrectionEnabled = true;
                    this.m_CurrentState = state;
                }
                else
                {
                    this.Calibration.CorrectionEnabled = false;
                    this.m_CurrentState = -1;
                }
            }
            else
            {
                this.Calibration.CorrectionEnabled = false;
                this.m_CurrentState = -1;
            }
        }

        public abstract Agilent.CommonBaseband.HWControl.IFCalibration Calibration { get; }
        public virtual double AdcSampleRate
        {
            get
            {
                return this.Calibration.AdcSampleRate;
            }
        }

        public override bool CompensationState
        {
            get
            {
                return this.m_CompensationState;
            }
            // Turning compensation off disables the hardware filter at once; turning it on loads
            // nothing until DoFreqRespCompensation runs.
            set
            {
                this.m_CompensationState = value;
                if (!this.m_CompensationState)
                {
                    this.Calibration.CorrectionEnabled = false;
                    this.m_CurrentState = -1;
                }
            }
        }

        /// <summary>
        /// Searches linearly for the current band. If it is absent, the table of the band with the
        /// highest enum value above InvalidBand is used, and null is returned when there is none.
        /// </summary>
        [XmlIgnore]
        public ConcurrentDictionary<int, ChirpCalResult> CurrentCorrections
        {
            get
            {
                ConcurrentDictionary<int, ChirpCalResult> corrections = null;
                bool found = false;
                foreach (KeyValuePair<MixFreqBandRouteSelectEnum, ConcurrentDictionary<int, ChirpCalResult>> pair in this.m_Corrections)
                {
                    if (pair.Key == this.m_CurrentFrequencyBand)
                    {
                        corrections = pair.Value;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    MixFreqBandRouteSelectEnum highestBand = MixFreqBandRouteSelectEnum.InvalidBand;
                    foreach (KeyValuePair<MixFreqBandRouteSelectEnum, ConcurrentDictionary<int, ChirpCalResult>> pair2 in this.m_Corrections)
                    {
                        if (pair2.Key > highestBand)
                        {
                            highestBand = pair2.Key;
                        }
                    }
                    if (highestBand != MixFreqBandRouteSelectEnum.InvalidBand)
                    {
                        corrections = this.m_Corrections[highestBand];
                    }
                }
                return corrections;
            }
        }

        public int CurrentState
        {
            get
            {
                return this.m_CurrentState;
            }
            set
            {
                this.m_CurrentState = value;
            }
        }

        public abstract int NumberOfStates { get; }

        /// <summary>
        /// m_ReceiverApiWrapper is not assigned in this class, so it must be set before this is
        /// read; the result is twice its correction filter size.
        /// </summary>
        public virtual int NumberOfTaps
        {
            get
            {
                int taps = this.m_ReceiverApiWrapper.CorrectionFilterSize * 2;
                return taps;
            }
        }

        public bool IsBaseband
        {
            get
            {
                return this.Calibration.IsBaseband;
            }
        }

        public bool ReverseFrequency
        {
            get
            {
                bool reverseFrequency = this.Calibration.ReverseFrequency;
                return reverseFrequency;
            }
        }

        public bool ValidCorrections
        {
            get
            {
                bool valid = false;
                if ((this.CurrentCorrections != null) && (this.CurrentCorrections.Count == this.NumberOfStates))
                {
                    valid = true;
                }
                return valid;
            }
        }

        public bool CompensatorLock
        {
            get
            {
                return this.m_CompensatorLock;
            }
            set
            {
                this.m_CompensatorLock = value;
            }
        }

        public MixFreqBandRouteSelectEnum CurrentFrequencyBand
        {
            get
            {
                return this.m_CurrentFrequencyBand;
            }
            // Ignored while CompensatorLock is true, so the band and the table chosen by
            // CurrentCorrections stay fixed.
            set
            {
                if (!this.m_CompensatorLock)
                {
                    this.m_CurrentFrequencyBand = value;
                }
            }
        }
        public abstract int GetState();
        public abstract int GetState(double atten);
        /// <summary>
        /// Returns null when there is no table or no entry for the state.
        /// </summary>
        public ChirpCalResult GetCorrection(int state)
        {
            ChirpCalResult result = null;
            ConcurrentDictionary<int, ChirpCalResult> currentCorrections = this.CurrentCorrections;
            if ((currentCorrections != null) && currentCorrections.ContainsKey(state))
            {
                result = currentCorrections[state];
            }
            return result;
        }

        /// <summary>
        /// Values come in the dictionary's enumeration order, which is not sorted by state; the
        /// result is null when no table exists.
        /// </summary>
        public ChirpCalResult[] GetCorrections()
        {
            ChirpCalResult[] resultArray = null;
            ConcurrentDictionary<int, ChirpCalResult> currentCorrections = this.CurrentCorrections;
            if (currentCorrections != null)
            {
                resultArray = new ChirpCalResult[currentCorrections.Count];
                IEnumerator<KeyValuePair<int, ChirpCalResult>> enumerator = currentCorrections.GetEnumerator();
                int index = 0;
                while (enumerator.MoveNext())
                {
                    KeyValuePair<int, ChirpCalResult> current = enumerator.Current;
                    resultArray[index++] = current.Value;
                }
            }
            return resultArray;
        }

        /// <summary>
        /// Replaces any existing entry by removing it and then adding; does nothing when no table
        /// exists.
        /// </summary>
        public void SetCorrection(int state, ChirpCalResult correction)
        {
            ConcurrentDictionary<int, ChirpCalResult> currentCorrections = this.CurrentCorrections;
            if (currentCorrections != null)
            {
                if (currentCorrections.ContainsKey(state))
                {
                    ChirpCalResult result;
                    currentCorrections.TryRemove(state, out result);
                }
                currentCorrections.TryAdd(state, correction);
            }
        }

        /// <summary>
        /// The incoming set is copied only if its count equals NumberOfStates, otherwise the
        /// current table is left unchanged. Clearing first drops any state not in the new set.
        /// </summary>
        public void SetCorrections(ConcurrentDictionary<int, ChirpCalResult> corrections)
        {
            ConcurrentDictionary<int, ChirpCalResult> currentCorrections = this.CurrentCorrections;
            if ((currentCorrections != null) && (corrections.Count == this.NumberOfStates))
            {
                currentCorrections.Clear();
                IEnumerator<KeyValuePair<int, ChirpCalResult>> enumerator = corrections.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    KeyValuePair<int, ChirpCalResult> current = enumerator.Current;
                    currentCorrections.TryAdd(current.Key, current.Value);
                }
            }
        }

        /// <summary>
        /// Saves only the on/off state, as a one-element array under Name; Hashtable.Add throws if
        /// that name is already in the table.
        /// </summary>
        public override void SaveState(Hashtable stateTable)
        {
            bool[] state = new bool[] { this.CompensationState };
            stateTable.Add(this.Name, state);
        }

        /// <summary>
        /// Restores through the property, so restoring off also disables the hardware filter; a
        /// missing entry leaves the state unchanged.
        /// </summary>
        public override void RecallState(Hashtable stateTable)
        {
            if (stateTable.ContainsKey(this.Name))
            {
                bool[] state = stateTable[this.Name] as bool[];
                this.CompensationState = state[0];
            }
        }
        protected ReceiverApiWrapper m_ReceiverApiWrapper;
        protected Gain m_IfStepAttenuator;
        /// <summary>
        /// Maps each band to its state-to-result table; both levels are concurrent dictionaries.
        /// </summary>
        private ConcurrentDictionary<MixFreqBandRouteSelectEnum, ConcurrentDictionary<int, ChirpCalResult>> m_Corrections;
        private MixFreqBandRouteSelectEnum m_CurrentFrequencyBand;
        protected int m_CurrentState;
        private bool m_CompensatorLock;
    }
}
