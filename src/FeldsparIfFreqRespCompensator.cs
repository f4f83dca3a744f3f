/*
 * Calibrates and applies an IF frequency-response correction for a receiver whose hardware can be
 * in several compensator states. Two zoomed step measurements (up and down) plus a validation
 * measurement are combined through IFCalibration into an adjustment model, and its agreement with
 * the validation model is recorded as an error figure. With a valid adjustment model loaded,
 * DoStepCal measures each state, or lets an interpolator measure a subset and fill in the rest,
 * storing one correction filter per state in a table. DoFreqRespCompensation then reads the
 * current state from hardware and pushes the matching filter into IFCalibration only when it has
 * changed. Bind and Init must run before measuring, and m_ReceiverApi must be non-null, because
 * almost every method dereferences it.
 */
using System;
using System.Xml.Serialization;
using System.Text;
using Agilent.CommonBaseband.DspLib;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics.HardwareManagerWrapper;
using HADS.SigAcq;
using System.Collections.Generic;
using System.IO;

namespace HADS
{
    /// <summary>
    /// Abstract base: derived classes supply per-state filter edge frequencies and usually override
    /// the state mapping and hardware setup hooks, which here default to a single state 0 labelled
    /// "All".
    /// </summary>
    [CompensatorType(CompensatorAttributeType.CompensatorType.IFCompensator,
        CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public abstract class FeldsparIfFreqRespCompensator : Compensator
    {
        /// <summary>
        /// Wrapper whose ReceiverApi.Calibration is cast to IFCalibration for every measurement;
        /// DevicePort scopes each measurement and ValidHardware gates MeasureStepCalSignal.
        /// </summary>
        protected ReceiverApiWrapper m_ReceiverApi;
        /// <summary>
        /// Optional; when null, every measurement path skips the settle wait and measures
        /// immediately.
        /// </summary>
        protected FeldsparReceiverTrigger m_ReceiverTrigger;
        /// <summary>
        /// Built in Init and passed to every WaitForSettle call, so Init must run before any
        /// measurement that has a trigger.
        /// </summary>
        protected SacqTriggerConfig m_TriggerConfig;

        /// <summary>
        /// Hardware-manager key looked up in Bind; left null, no fallback interpolator exists and
        /// DoStepCal rethrows overloads instead of falling back.
        /// </summary>
        public String FallBackInterpolatorName;
        public String InterpolatorName;
        /// <summary>
        /// Gates ChangeMechAtten; when false that method returns the signal loss unchanged and
        /// leaves the attenuator alone.
        /// </summary>
        public bool ChangeAttenuator;

        /// <summary>
        /// Averages for the up, down and validation model steps, kept separate from the per-state
        /// averages below.
        /// </summary>
        protected uint m_adjustmentAverages;
        /// <summary>
        /// Per-state averages; set through StepCalAverages and rescaled by NormalizedAverages
        /// before every per-state measurement when normalization is on.
        /// </summary>
        protected uint m_stepCalAverages;
        /// <summary>
        /// Sample rate handed to the interpolators when they create or check coefficients.
        /// </summary>
        protected double m_stepCalSampleRate;
        protected double m_startFreq;	//Start Frequency index for Step Cal
        protected double m_stopFreq; 	//Stop Frequency index for Step Cal
        /// <summary>
        /// Number of states; sizes the filter table in Init and bounds the StepCalFilter getter.
        /// </summary>
        protected int m_compensatorStates;
        /// <summary>
        /// True when the current filter has not yet been written into IFCalibration; cleared after
        /// the write in DoFreqRespCompensation.
        /// </summary>
        protected bool m_StepCalFilterDataStale;
        protected bool m_normalizeAverages;
        /// <summary>
        /// Unscaled average count that NormalizedAverages multiplies up; StepCalAverages writes it
        /// together with m_stepCalAverages.
        /// </summary>
        protected uint m_baseAverages;

        /// <summary>
        /// Real-valued model expanded to complex form by IFCalibration.LoadAdjustment; required
        /// before any per-state step cal can run.
        /// </summary>
        protected double[] m_AdjustmentModel;
        /// <summary>
        /// Output of DoStepCalAdjustment from the up and down steps; the validation model comes
        /// from the validation and down steps.
        /// </summary>
        protected double[] m_CalculatedAdjustmentModel;
        protected double[] m_ValidationModel;
        protected double[] m_StoredAdjustmentModel;
        /// <summary>
        /// Only meaningful together with m_AdjustmentModel; AdjustmentModel returns null while this
        /// is false.
        /// </summary>
        private bool m_AdjustmentModelValid;
        /// <summary>
        /// One correction filter per state, indexed by state number; entries stay null until that
        /// state has been measured or interpolated.
        /// </summary>
        private StepCalComplexResult[] m_stepCalFilterTable;
        /// <summary>
        /// Expanded adjustment refreshed on each per-state step cal that passes the validity check.
        /// </summary>
        private Complex[] m_CalAdjustment;

        private bool m_StepCalFilterDataValid; //	Sata for step cal filter is valid.

        private bool m_alignAllStates;
        private double m_mechAttenValue;
        private bool m_autoRange;
        private double m_mechAttenAutorangeStart;
        /// <summary>
        /// Ratio of up-step to down-step magnitude from the last DoStepCalAdjustment.
        /// </summary>
        private double m_AdjustmentModelStepRatio;
        private bool m_saveAdjustmentResult;
        private DateTime m_TimeOfLastAdjustment; //should also be stored in persistant storage to be accurate between program sessions
        private double m_AdjustmentExpirationInterval; //in hours
        private double m_AdjustmentValidationThreshold; //in dB
        private bool m_StoredStepCalAdjustmentIsValid; //indicates if the stored Step Cal modle is really a Step Cal model
        /// <summary>
        /// Starts true, is set again by LoadAdjustment, and is cleared only when DoStandardStepCal
        /// finishes, so it reports whether the table reflects the current model.
        /// </summary>
        private bool m_AdjustmentModelStale;
        private bool m_ForceAdjustmentModel;
        private double m_AdjustmentModelValidationError; //result of last validation test
        private int m_ValidationRetryCount;
        private bool m_forceFallBack;
        private FilterInterpolatorManager m_fallBackInterpolator;
        private FilterInterpolatorManager m_interpolator;
        private FESignalRoute m_FESignalRoute;
        /// <summary>
        /// Multiplier in NormalizedAverages: 1 for standard step cal, the interpolator's
        /// AverageAdjust when an interpolator picks the states.
        /// </summary>
        private int m_baseAverageAdjust;
        /// <summary>
        /// Result of the zoomed-up first step; DoStepCalAdjustment divides its step magnitude by
        /// respDown's.
        /// </summary>
        private StepCalComplexResult respUp = new StepCalComplexResult();
        private StepCalComplexResult respDown = new StepCalComplexResult();
        /// <summary>
        /// Set by DoFirstModelStep(1) and cleared by DoFirstModelStep(0), so the validation step
        /// must follow the first step.
        /// </summary>
        private StepCalComplexResult respValidation = new StepCalComplexResult();

        /// <summary>
        /// Filter for the state last selected, possibly conjugated, ready to be written into
        /// IFCalibration.
        /// </summary>
        private StepCalComplexResult currentStepCalFilter = new StepCalComplexResult();
        private StringBuilder m_stepCalMessage;

        /// <summary>
        /// Cache key for the applied filter; -1 means none, forcing the next
        /// SetCurrentCorrectionFilter call to rebuild even for the same state.
        /// </summary>
        private int m_currentState;
        /// <summary>
        /// Direction used when the current filter was built; a change rebuilds it just as a state
        /// change does.
        /// </summary>
        private bool m_currentFilterFlip;
        private bool m_StoreRawStepCalResults;
        /// <summary>
        /// Filled only while StoreRawStepCalResults is true; a repeated state replaces its earlier
        /// entry.
        /// </summary>
        private Dictionary<int, RawStepResult> m_RawStepCalResults; //<state, RawStepResult>

        /// <summary>
        /// Defaults: one state, 1e8 sample rate, 10 dB attenuator, 10000 base averages, model stale
        /// and no filter applied (state -1).
        /// </summary>
        public FeldsparIfFreqRespCompensator()
        {
            m_compensatorStates = 1;
            m_stepCalSampleRate = 1e8;
            m_mechAttenValue = 10.0;
            m_autoRange = false;
            m_mechAttenAutorangeStart = 22.0;
            m_alignAllStates = true;
            m_normalizeAverages = false;
            m_baseAverages = 10000;
            m_saveAdjustmentResult = false;
            m_AdjustmentModelStale = true;
            m_ValidationRetryCount = 3;
            m_forceFallBack = false;
            m_currentState = -1;
            m_StoreRawStepCalResults = false;
        }

        public bool AdjustmentModelValid
        {
            get { return m_AdjustmentModelValid; }
            // Setting true is kept only when a non-empty model is loaded; for example, setting
            // true while m_AdjustmentModel is null leaves the flag false.
            set { m_AdjustmentModelValid = (value == true) ?
                (m_AdjustmentModel != null && m_AdjustmentModel.Length > 0) : false; }
        }
        public double[] AdjustmentModel
        {
            // Hides the model whenever the validity flag is false, even if the array is still
            // held.
            get {
                return (m_AdjustmentModelValid == true) ? m_AdjustmentModel : null; }
        }
        /// <summary>
        /// Expands the raw model through the receiver's IFCalibration on every read, so it needs
        /// m_ReceiverApi bound and returns null when no model is held.
        /// </summary>
        public Complex[] LoadedAdjustment
        {
            get
            {
                if (m_AdjustmentModel != null)
                {
                    IFCalibration ifCal = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;
                    return ifCal.LoadAdjustment(m_AdjustmentModel);
                }

                return null;
            }
        }
        /// <summary>
        /// Same expansion as LoadedAdjustment, applied to the validation model built by
        /// DoStepCalAdjustment.
        /// </summary>
        public Complex[] ValidationAdjustment
        {
            get
            {
                if (m_ValidationModel != null)
                {
                    IFCalibration ifCal = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;
                    return ifCal.LoadAdjustment(m_ValidationModel);
                }

                return null;
            }
        }
        /// <summary>
        /// Expands the stored model set by StoredAdjustmentModel.
        /// </summary>
        public Complex[] StoredAdjustment
        {
            get
            {
                if (m_StoredAdjustmentModel != null)
                {
                    IFCalibration ifCal = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;
                    return ifCal.LoadAdjustment(m_StoredAdjustmentModel);
                }

                return null;
            }
        }
        /// <summary>
        /// Expands the calculated model from the most recent DoStepCalAdjustment.
        /// </summary>
        public Complex[] CalculatedAdjustment
        {
            get
            {
                if (m_CalculatedAdjustmentModel != null)
                {
                    IFCalibration ifCal = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;
                    return ifCal.LoadAdjustment(m_CalculatedAdjustmentModel);
                }

                return null;
            }
        }
        public int CompensatorStates
        {
            get { return m_compensatorStates; }
        }

        public bool AlignAllStates
        {
            get { return m_alignAllStates; }
            set { m_alignAllStates = value; }
        }
        public uint StepCalAverages
        {
            get { return m_stepCalAverages; }
            // Writes both base and current averages, so normalization later scales from this
            // value.
            set { m_baseAverages = m_stepCalAverages = value; }
        }
        public double SampleRate
        {
            get { return m_stepCalSampleRate; }
        }
        public double MechAttenValue
        {
            get { return m_mechAttenValue; }
            set { m_mechAttenValue = value; }
        }
        public bool Autorange
        {
            get { return m_autoRange; }
            set { m_autoRange = value; }
        }
        public double MechAttenAutorangeStart
        {
            get { return m_mechAttenAutorangeStart; }
            set { m_mechAttenAutorangeStart = value; }
        }

        public bool NormalizeAverages
        {
            get { return m_normalizeAverages; }
            set { m_normalizeAverages = value; }
        }
        public virtual bool ForceFallBack
        {
            get { return m_forceFallBack; }
            set { m_forceFallBack = value; }
        }

        public uint AdjustmentAverages
        {
            get { return m_adjustmentAverages; }
            set { m_adjustmentAverages = value; }
        }
        public override bool CompensationState
        {
            // Disabling turns the receiver correction off at once; enabling only records the flag,
            // and DoFreqRespCompensation turns correction on later.
            set
            {
                m_CompensationState = value;
                if (m_CompensationState == false)
                {
                    if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
                    {
                        IFCalibration ifCal = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;
                        ifCal.CorrectionEnabled = false;
                    }
                }
            }
            get { return m_CompensationState; }
        }
        public double AdjustmentModelStepRatio
        {
            get { return m_AdjustmentModelStepRatio; }
        }
        public bool SaveAdjustmentResult
        {
            get { return m_saveAdjustmentResult; }
            set { m_saveAdjustmentResult = value; }
        }
        public DateTime TimeOfLastAdjustment
        {
            get { return m_TimeOfLastAdjustment; }
            set { m_TimeOfLastAdjustment = value; }
        }
        public double AdjustmentExpirationInterval
        {
            get { return m_AdjustmentExpirationInterval; }
            set { m_AdjustmentExpirationInterval = value; }
        }
        public double AdjustmentValidationThreshold
        {
            get { return m_AdjustmentValidationThreshold; }
            set { m_AdjustmentValidationThreshold = value; }
        }
        public bool StoredStepCalAdjustmentIsValid
        {
            get { return m_StoredStepCalAdjustmentIsValid; }
            set { m_StoredStepCalAdjustmentIsValid = value; }
        }
        /// <summary>
        /// Usable only when flagged valid and its length equals the hardware term count N; for
        /// example, with N = 8 a stored model of 7 entries is rejected.
        /// </summary>
        public bool StoredStepCalAdjustmentIsUseable
        {
            get
            {
                int state, terms;
                GetAdjustmentParams(out state, out terms);
                if (StoredStepCalAdjustmentIsValid &&
                    StoredAdjustmentModel != null &&
                    StoredAdjustmentModel.Length == terms) return true;
                else return false;
            }
        }
        public double[] StoredAdjustmentModel
        {
            get { return m_StoredAdjustmentModel; }
            set { m_StoredAdjustmentModel = value; }
        }
        public bool AdjustmentModelHasExpired
        {
            get {
                // Expired once last time plus the interval in hours is at or before now; for
                // example, last adjustment at 10:00 with a 24-hour interval expires from 10:00 the
                // next day. With both left at their defaults, DateTime.MinValue plus 0 hours, it
                // always reports expired.
                DateTime expireDate = TimeOfLastAdjustment.AddHours(AdjustmentExpirationInterval);
                if (DateTime.Compare(expireDate, DateTime.Now) <= 0)
                    return true;
                else
                    return false; }
        }
       
        public bool AdjustmentModelStale
        {
            get { return m_AdjustmentModelStale; }
        }
        public int ValidationRetryCount
        {
            get { return m_ValidationRetryCount; }
            set { m_ValidationRetryCount = value; }
        }
        public bool ForceAdjustmentModel
        {
            //if model is setup out of band, i.e. stored adjusment loaded, then force this variable to true will
            // cause the step cal dll to only use the adjustment model
            get { return m_ForceAdjustmentModel; }
            set { m_ForceAdjustmentModel = value; }
        }
        public double AdjustmentModelValidationError
        {
            get { return m_AdjustmentModelValidationError; }
        }
        public double[] CalculatedAdjustmentModel
        {
            get { return m_CalculatedAdjustmentModel; }
        }
        public StepCalComplexResult RespUp
        {
            get { return respUp; }
        }
        public StepCalComplexResult RespDown
        {
            get { return respDown; }
        }

        public StepCalComplexResult[] StepCalFilterTable
        {
            get { return this.m_stepCalFilterTable;}
        }
        public int CurrentState
        {
            get { return m_currentState; }
            set { m_currentState = value; }
        }

        public bool StoreRawStepCalResults
        {
            get { return m_StoreRawStepCalResults; }
            set { m_StoreRawStepCalResults = value; }
        }
        [XmlIgnore]
        public Dictionary<int, RawStepResult> RawStepCalResults
        {
            get { return m_RawStepCalResults; }
        }
        #region abstractMethods

        /// <summary>
        /// Return Start Freqency for State
        /// </summary>
        /// <param name="state">State</param>
        /// <returns>StartFreq(Hz)</returns>
        public abstract double GetFilterStartFrequency(int state);
        /// <summary>
        /// Return Stop Freqency for State
        /// </summary>
        /// <param name="state">State</param>
        /// <returns>StopFreq(Hz)</returns>
        public abstract double GetFilterStopFrequency(int state);
        #endregion


        /// <summary>
        /// Invalidates the model and filter data and marks the filter stale, so the next
        /// compensation pass must reapply. Named lookups use "as", leaving a field null when the
        /// hardware is missing or of another type.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            this.m_AdjustmentModelValid = false;
            this.m_StepCalFilterDataValid = false;
            this.m_StepCalFilterDataStale = true;
            if (this.FallBackInterpolatorName != null)
            {
                m_fallBackInterpolator = hwMgr.GetHardware(this.FallBackInterpolatorName) as FilterInterpolatorManager;
            }
            if (this.InterpolatorName != null)
            {
                 m_interpolator = hwMgr.GetHardware(this.InterpolatorName) as FilterInterpolatorManager;
            }
            m_FESignalRoute = hwMgr.GetHardware("FESignalRoute") as FESignalRoute;
        }

        /// <summary>
        /// Allocates the table from m_compensatorStates as it stands now; if a derived class
        /// changes the state count afterwards, Init must run again or indexing past the old size
        /// throws.
        /// </summary>
        public override void Init()
        {
            m_stepCalFilterTable = new StepCalComplexResult[m_compensatorStates];
            m_TriggerConfig = new SacqTriggerConfig();
            m_TriggerConfig.TriggerType = Agilent.Physics.TriggerSource.triggerSourceFeldsparSigAcqNow;
            m_TriggerConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
        }
        public StepCalComplexResult StepCalFilter(int state)
        {
            // Out-of-range states give null instead of throwing; for example, with one state,
            // state 1 returns null.
            if (!(state < 0 || state >= m_compensatorStates))
            {
                return m_stepCalFilterTable[state];
            }
            return null;
        }
        /// <summary>
        /// Indexes the table directly, so an out-of-range state throws; resetting m_currentState
        /// forces the new filter to be reapplied even if that state is already current.
        /// </summary>
        public void StepCalFilter(int state, StepCalComplexResult dataIn) {
            m_stepCalFilterTable[state] = dataIn;
            m_currentState = -1;
        }

        public double GetFrequency(StepCalFrequency which)
        {
            IFCalibration hwModel = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;
            // Returned unchanged when the calibration is not an IFCalibration or the enum value
            // has no case.
            double f = 1e9;//default unuseable frequency

            // Zero, so every subtraction below leaves the frequency unchanged.
            const double attenuator = 0;//use center frequency
            if (hwModel != null)
            {
                // For example, with IfFreqShift 5e6 and AdjFreqShift 1e6: setup 5e6, first model
                // 6e6, second model 4e6, validation 0.
                switch (which)
                {
                    case StepCalFrequency.setupFrequency:
                        f = hwModel.IfFreqShift - attenuator;
                        break;
                    case StepCalFrequency.firstModelFrequency:
                        f = hwModel.AdjFreqShift + hwModel.IfFreqShift - attenuator;
                        break;
                    case StepCalFrequency.secondModelFrequency:
                        f = -hwModel.AdjFreqShift + hwModel.IfFreqShift - attenuator;
                        break;
                    case StepCalFrequency.validationFrequency:
                        f = -attenuator;
                        break;
                }
            }
            return f;
        }

        /// <summary>
        /// which = 0 stores the zoomed-up result as respUp and discards any validation result;
        /// which = 1 stores it as respValidation; other values measure and then drop the result.
        /// </summary>
        public void DoFirstModelStep(int which,AbortHandler abortHandler)
        {
            IFCalibration hwModel = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;
            CalOptions calOpts = CalOptions.compensatorStepIncludeFilters |
                                 CalOptions.compensatorStepUseRawFlag |
                                 CalOptions.compensatorStepZoomUp;
            // Starts empty, so if the abort fires during measurement an empty result, not a stale
            // one, is stored and serialized.
            StepCalComplexResult respCalResult = new StepCalComplexResult();

            hwModel.SetUpStepCal(m_ReceiverApi.ReceiverApi, (int)m_adjustmentAverages, calOpts);

            try
            {
                bool abortEvent = false;
                if (m_ReceiverTrigger != null)
                {
                    // A failed settle returns early; the finally block still releases the abort
                    // event.
                    if (m_ReceiverTrigger.WaitForSettle(m_TriggerConfig, abortHandler, 0) != SacqReturnCODE.sacqReturnOK)
                        return;//probably a abort command, but if its an error let the condition recover
                }

                using (new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
                {
                    // getAbortEvent hands the measurement an event and sets abortEvent, which
                    // decides whether the filter is calculated.
                    RawStepResult rawStepCalResult = hwModel.MeasureStep(m_ReceiverApi.ReceiverApi, (int)m_adjustmentAverages, calOpts,
                        abortHandler.getAbortEvent(ref abortEvent));
                    //Again sync to the abort event, in this case in case this is a long averaging step cal
                    if (!abortEvent)
                    {
                        respCalResult = hwModel.CalculateCorrectionFilter(rawStepCalResult, calOpts);
                    }
                    StreamWriter correction;
                    XmlSerializer mySerializer;
                    // Writes the raw step data and the response as XML files named from
                    // CorrectionName in the current directory, replacing files of the same name.
                    if (m_saveAdjustmentResult)
                    {
                        mySerializer = new XmlSerializer(typeof(Complex[]));
                        correction = new StreamWriter(CorrectionName + "_FistStepData.xml");
                        mySerializer.Serialize(correction, rawStepCalResult.StepData);
                        correction.Close();

                        mySerializer = new XmlSerializer(typeof(StepCalComplexResult));
                        correction = new StreamWriter(CorrectionName + "_FistStepResp.xml");
                        mySerializer.Serialize(correction, respCalResult);
                        correction.Close();
                    }
                    switch (which)
                    {
                        case 0:
                            respUp = respCalResult;
                            respValidation = null;
                            break;
                        case 1:
                            respValidation = respCalResult;
                            break;
                    }
                }
            }
            finally
            {
                abortHandler.releaseAbortEvent();
            }
        }
        /// <summary>
        /// Zoomed-down counterpart of the first step; respDown is replaced only when no abort
        /// fired, so an aborted run keeps the previous value.
        /// </summary>
        public void DoSecondModelStep(AbortHandler abortHandler)
        {
            IFCalibration hwModel = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;
            //don't zoom in so as to factor out any errors common to both steps
            CalOptions calOpts = CalOptions.compensatorStepIncludeFilters | 
                                 CalOptions.compensatorStepUseRawFlag | 
                                 CalOptions.compensatorStepZoomDown;
            hwModel.SetUpStepCal(m_ReceiverApi.ReceiverApi, (int) m_adjustmentAverages, calOpts);

            try
            {
                bool abortEvent = false;
                if (m_ReceiverTrigger != null)
                {
                    if (m_ReceiverTrigger.WaitForSettle(m_TriggerConfig, abortHandler, 0) != SacqReturnCODE.sacqReturnOK)
                        return;//probably a abort command, but if its an error let the condition recover
                }

                using (new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
                {
                    RawStepResult rawStepCalResult = hwModel.MeasureStep(m_ReceiverApi.ReceiverApi, (int)m_adjustmentAverages, calOpts,
                        abortHandler.getAbortEvent(ref abortEvent));
                    //Again sync to the abort event, in this case in case this is a long averaging step cal
                    if (!abortEvent)
                    {
                        respDown = hwModel.CalculateCorrectionFilter(rawStepCalResult, calOpts);

                        // Saving happens only for a completed measurement, unlike the first step,
                        // which saves even after an abort.
                        if (m_saveAdjustmentResult)
                        {
                            XmlSerializer mySerializer = new XmlSerializer(typeof(Complex[]));
                            StreamWriter correction = new StreamWriter(CorrectionName + "_SecondStepData.xml");
                            mySerializer.Serialize(correction, rawStepCalResult.StepData);
                            correction.Close();

                            mySerializer = new XmlSerializer(typeof(StepCalComplexResult));
                            correction = new StreamWriter(CorrectionName + "_SecondStepResp.xml");
                            mySerializer.Serialize(correction, respDown);
                            correction.Close();
                        }
                    }
                }
            }
            finally
            {
                abortHandler.releaseAbortEvent();
            }
        }
        /// <summary>
        /// Needs respUp and respValidation from DoFirstModelStep(0) then (1), and respDown from
        /// DoSecondModelStep, because step 0 sets respValidation to null.
        /// </summary>
        public bool DoStepCalAdjustment(AbortHandler abortHandler)
        {
            IFCalibration hwModel = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;

            // For example, up magnitude 2.0 and down magnitude 1.0 give a ratio of 2.0.
            m_AdjustmentModelStepRatio = respUp.StepMagnitude / respDown.StepMagnitude;

            hwModel.CreateAdjustment(respUp.Coefficients, respDown.Coefficients, out m_CalculatedAdjustmentModel); //first step model
            // Any NaN term returns false, leaving the partly computed model fields in place and
            // the validation error from the previous run.
            for (int i = 0; i < m_CalculatedAdjustmentModel.Length; i++)
            {
                if (Double.IsNaN(m_CalculatedAdjustmentModel[i])) return false;
            }

            hwModel.CreateAdjustment(respValidation.Coefficients, respDown.Coefficients, out m_ValidationModel); //validation model
            for (int i = 0; i < m_ValidationModel.Length; i++)
            {
                if (Double.IsNaN(m_ValidationModel[i])) return false;
            }

            // Only records the maximum deviation in AdjustmentModelValidationError; no threshold
            // is compared here.
            this.ValidateAdjustmentModel(m_CalculatedAdjustmentModel, m_ValidationModel);
            return true;
        }

        public String DoStepCal(AbortHandler abortHandler)
        {
            // Collects progress lines that the private helpers append, so they can only run within
            // this call while the builder is non-null.
            m_stepCalMessage = new StringBuilder();
            try
            {
                // A forced fallback takes the same path as a real overload, from
                // ApplicationException up to the catch below.
                if (m_forceFallBack)
                {
                    throw new ApplicationException("StepCal Overload");
                }
                this.DoStandardStepCal(abortHandler);
            }
            catch (ApplicationException overload)
            {
                // Falls back only when the fallback interpolator is bound and valid; otherwise the
                // overload propagates to the caller.
                if (m_fallBackInterpolator != null && m_fallBackInterpolator.Valid)
                {
                    m_stepCalMessage.Append("Executing fallback interpolator.\n");
                    DoInterpolateStepCal(abortHandler, m_fallBackInterpolator);
                }
                else
                {
                    throw overload;
                }
            }
            // Hands back the text and drops the builder, so the next call starts with an empty
            // message.
            StringBuilder retVal = m_stepCalMessage;
            m_stepCalMessage = null;
            return retVal.ToString();
        }

        public void DoCleanup()
        {
            try
            {
                // Applies settings then stops the receiver; if either throws ApplicationException
                // the settings object is reset instead.
                m_ReceiverApi.ReceiverApi.Apply(true);
                m_ReceiverApi.ReceiverApi.Stop();
            }
            catch (ApplicationException)
            {
                ((ReceiverSettings)m_ReceiverApi.ReceiverApi).Reset();
            }

        }

        public virtual void DoFreqRespCompensation(bool doReverseFilter)
        {
            /*called per freq switch change.  Applies the step cal
             *correction filter for the current hardware state, or
             *turns the correction off if none exists.*/

            if (m_CompensationState)
            {
                if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
                {
                    IFCalibration ifCal = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;
                    // The hardware state picks the table entry; SetCurrentCorrectionFilter
                    // rebuilds only when state or direction changed, which is what marks the data
                    // stale.
                    int state = this.GetStateFromHardware();
                    SetCurrentCorrectionFilter(state, doReverseFilter, StepCalFilter(state));//sets data to step cal complex result
                    if (m_StepCalFilterDataValid)
                    {//data for StepCalComplex Result is setup correctly, do correction
                        // Writing the filter only when stale avoids reloading identical
                        // coefficients on every frequency switch.
                        if (m_StepCalFilterDataStale)
                        {
                            ifCal.SetCorrectionFilter(currentStepCalFilter);
                            m_StepCalFilterDataStale = false; //just did it
                        }
                        ifCal.CorrectionEnabled = true;
                    }
                    else
                    {
                        ifCal.CorrectionEnabled = false; //make sure we turn it off on error
                    }
                }
            }
            else
            {//turn off correction only if you can)
                // When compensation is off, correction is disabled only while the filter data is
                // stale.
                if (m_StepCalFilterDataStale)
                {
                    IFCalibration ifCal = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;
                    ifCal.CorrectionEnabled = false;
                }
            }
        }
        /// <summary>
        /// Returns the attenuation in dB for the state, which NormalizedAverages uses; the base
        /// value 0.0 gives a scale of 10^0 = 1.
        /// </summary>
        public virtual double SetupHardwareFromState(int state)
        {
             return 0.0;
        }

        public void SetupHighestSNRState()
        {
            int highSNRState;
            // Prefers the main interpolator, then the fallback, then state 0, and configures
            // hardware for the state chosen.
            if (m_interpolator != null && m_interpolator.Valid)
            {
                highSNRState = m_interpolator.GetHighestSNRState(m_compensatorStates);
            }
            else if (m_fallBackInterpolator != null && m_fallBackInterpolator.Valid)
            {
                highSNRState = m_fallBackInterpolator.GetHighestSNRState(m_compensatorStates);
            }
            else
            {
                highSNRState = 0; //backup if no valid interpolator provided.
            }

            this.SetupHardwareFromState(highSNRState);
        }

        public virtual String GenerateStringFromState(int state)
        {
            /*returns a string representation for this state.*/
            return "All";
        }

        public virtual int GetStateFromString(String state)
        {
            /*returns a state based on a string.  -1 means error or no state*/
            if (String.Equals(state, "All")) return 0;
            // Case-sensitive match: "All" maps to 0, anything else, including null, to -1.
            return -1;
        }

        public virtual int GetStateFromHardware()
        {
            /*Grabs the appropriate state variable from H/W*/
            return 0;
        }

        public StepCalValidationHelper ValidateStepCalSignal(StepCalFrequency frequencyEnum, StepCalValidationLimits limits, AbortHandler abortHandler)
        {
            //1. Test for absense of step cal signal with preliminary single trace
            //2. If present, test for excessive jitter with 100 step cal averages

            StepCalValidationHelper helper = MeasureStepCalSignal(frequencyEnum, 1, abortHandler);

            // A measurement error from the first pass is returned as is, with no magnitude or
            // jitter check.
            if (helper.IsStepCalError == false)
            {
                if (helper.StepMagnitude < limits.StepMagnitudeLimit)
                {
                    helper.Result = StepCalValidationResult.stepCalTooLow;
                }
                else
                {
                    // The 100-average pass runs only when the single trace shows a large enough
                    // step; its data feeds the jitter ratio.
                    StepCalValidationHelper helper2 = MeasureStepCalSignal(frequencyEnum, 100, abortHandler);
                    if (helper2.IsStepCalError == true)
                    {
                        helper.Result = helper2.Result;
                    }
                    else
                    {
                        helper.SetStepCalJitterData(helper2.StepCalMagnitudeData);

                        // A jitter ratio below the limit marks jitter; otherwise the result stays
                        // stepCalOkay from construction.
                        if (helper.JitterRatio < limits.JitterRatioLimit)
                        {
                            helper.Result = StepCalValidationResult.stepCalJitter;
                        }
                    }


                }

            }
            return helper;
        }

        public StepCalValidationHelper MeasureStepCalSignal(StepCalFrequency frequencyEnum, int averages, AbortHandler abortHandler)
        {
            bool abortEvent = false; //Used for poll which is really not needed
            StepCalValidationHelper helper = new StepCalValidationHelper(StepCalValidationResult.stepCalOkay);
            IFCalibration hwModel = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;
            // Omits FIR taps, unlike the model steps; zoom is added only for the two model
            // frequencies, so setup and validation frequencies run unzoomed.
            CalOptions calOpts = CalOptions.compensatorStepOmitFirTaps | CalOptions.compensatorStepIncludeFilters | CalOptions.compensatorStepUseRawFlag;

            switch (frequencyEnum)
            {                
                case StepCalFrequency.firstModelFrequency:
                    calOpts = calOpts | CalOptions.compensatorStepZoomUp;
                    break;
                case StepCalFrequency.secondModelFrequency:
                    calOpts = calOpts | CalOptions.compensatorStepZoomDown;
                    break;
                case StepCalFrequency.setupFrequency:
                    break;
            }
            // Checked before the try block, so this return skips SetUpStepCal and the abort-event
            // release.
            if (m_ReceiverApi.ValidHardware == false)
            {
                helper.Result = StepCalValidationResult.stepCalBadHardware;
                return helper;
            }
            try
            {
                hwModel.SetUpStepCal(m_ReceiverApi.ReceiverApi, averages, calOpts);
                using (new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
                {
                    if (m_ReceiverTrigger != null)
                    {
                        SacqReturnCODE retVal = SacqReturnCODE.sacqReturnOK;
                        // An aborted settle maps to stepCalAbort, any other failure to
                        // stepCalMeasurementError; the finally block still runs.
                        if ((retVal = m_ReceiverTrigger.WaitForSettle(m_TriggerConfig, abortHandler, 0)) != SacqReturnCODE.sacqReturnOK)
                        {
                            if (retVal == SacqReturnCODE.sacqReturnABORTED)
                            {
                                helper.Result = StepCalValidationResult.stepCalAbort;
                            }
                            else
                            {
                                helper.Result = StepCalValidationResult.stepCalMeasurementError;
                            }
                            return helper; //probably a abort command, but if its an error let the condition recover
                        }
                    }
                    RawStepResult rawStepCalResult = hwModel.MeasureStep(m_ReceiverApi.ReceiverApi, averages, calOpts, abortHandler.getAbortEvent(ref abortEvent));
                    helper.SetStepCalMagnitudeData(rawStepCalResult.StepData);
                }
            }
            catch (ApplicationException)
            {
                // ApplicationException from setup or measurement is reported as overload; any
                // other exception is a measurement error, so nothing escapes this method.
                helper.Result = StepCalValidationResult.stepCalOverload;
            }
            catch
            {
                helper.Result = StepCalValidationResult.stepCalMeasurementError;
            }
            finally
            {
                abortHandler.releaseAbortEvent();
            }
            return helper;
        }
        #region helper functions
        /// <summary>
        /// attempts to override a previously calulated compensation filter with an adjusment model.  also
        /// sets the staleness flag since we know this.
        /// </summary>
        /// <param name="newAdjustment">Step Cal Adjusment.</param>
        public void LoadAdjustment(double[] newAdjustment)
        {
            // Sets the validity flag directly without the non-empty check of the
            // AdjustmentModelValid setter; marking the model stale records that the filter table
            // no longer matches it.
            m_AdjustmentModel = newAdjustment;
            m_AdjustmentModelStale = true;
            m_AdjustmentModelValid = true;
        }
        /// <summary>
        /// Set compensator correction based on frequency and direction
        /// </summary>
        /// <param name="state">Compenstor state.  Used by overloaded FrequencyTranslateFilter</param>
        /// <param name="doReverseFilter">Filter direction.  TRUE means use correction as is.  Otherwise use conj.</param>
        /// <param name="correction">Step Cal Correction dependant upon state</param>
        protected void SetCurrentCorrectionFilter(int state, bool doReverseFilter, StepCalComplexResult correction)
        {
            /*sets the correct correction filter given the currently attached SAttenGroup*/
            if (correction != null && (state != m_currentState || m_currentFilterFlip != doReverseFilter) )
            {//only do it if we need it.
                // For example, two calls in a row with state 2 and false: the first rebuilds and
                // marks stale, the second changes nothing, so the filter is not pushed again.
                m_currentState = state;  //Set Current state.  Makes getCorrection alway return most recent state.
                m_currentFilterFlip = doReverseFilter;
                // As the code runs, doReverseFilter true with a nonzero offset gives a conjugated
                // copy; otherwise the table entry itself is used.
                currentStepCalFilter = FrequencyTranslateFilter(doReverseFilter, state, correction);
                m_StepCalFilterDataValid = true;
                m_StepCalFilterDataStale = true; //if it changed
            }
            if (correction == null)
            {
                // A missing filter clears validity and resets the state to -1, so
                // DoFreqRespCompensation disables correction and the next non-null filter is
                // always rebuilt.
                currentStepCalFilter = null;//clear anyway
                m_StepCalFilterDataValid = false;
                m_currentState = -1;
            }
        }


        /// <summary>
        /// This function changes the Mech attenuation to compensate for a change in signal amplitude.
        /// </summary>
        /// <param name="signalLoss">Signal Loss</param>
        /// <returns>Change in Attenuation setting</returns>
        protected double ChangeMechAtten(double signalLoss)
        {
            double mechChange = 0;//Change in Mechanical attenurator

            if (ChangeAttenuator)
            {
                // Rounds the loss down to a multiple of 2 dB; for example, a loss of 7 dB gives a
                // 6 dB change.
                mechChange = Math.Floor(signalLoss / 2.0) * 2.0;
                double mechAtten = MechAttenValue - mechChange;

                const double MECH_ATTEN_MIN = 6.0;                
                // Continuing the example: 10 dB minus 6 dB is 4 dB, below the 6 dB floor, so the
                // change shrinks to 4 dB, hardware is set to 6 dB, and 3 dB of loss is returned.
                if (mechAtten < MECH_ATTEN_MIN)//Mech attenuator has a 6dB min value
                {
                    mechChange = MechAttenValue - MECH_ATTEN_MIN;
                }

                // Writes only the hardware route; the MechAttenValue property is not updated, so
                // later calls start from the same base value.
                m_FESignalRoute.MechAttenValueInDB = MechAttenValue - mechChange;
            }

            return signalLoss - mechChange;
        }

        /// <summary>
        /// Performs Step Cal on all states specified in the framework
        /// </summary>
        /// <param name="abortHandler">Abort Handler instance</param>
        private void DoStandardStepCal(AbortHandler abortHandler)
        {
            List<int> alignedStates;
            ///////Step cal region
            if (m_interpolator == null || !m_interpolator.Valid || m_alignAllStates)
            {
                //either no valid interpolators exist or the user given align all states.
                m_stepCalMessage.Append("Executing standard Step Cal.\n");
                alignedStates = new List<int>();
                m_baseAverageAdjust = 1;//because some programs seem to call this with out setting the averages first...
                for (int i = 0; i < m_compensatorStates; i++)
                {
                    alignedStates.Add(i); //add all states
                    this.DoStepCal(i, abortHandler);
                }

            }
            else
            {
                //we have a valid interpolator and alignment is off.
                m_stepCalMessage.Append("Executing Interpolator.\n");
                alignedStates = DoInterpolateStepCal(abortHandler, m_interpolator);
            }
            // Both interpolators rebuild coefficients from the whole table and the list of
            // measured states, whichever branch ran.
            if (m_interpolator != null && m_interpolator.Valid)
            {
                m_interpolator.CreateCoeffs(this.m_stepCalFilterTable, alignedStates, this.SampleRate);
            }
            if (m_fallBackInterpolator != null && m_fallBackInterpolator.Valid)
            {
                m_fallBackInterpolator.CreateCoeffs(this.m_stepCalFilterTable, alignedStates, this.SampleRate);
            }
            // Cleared only after measurement and coefficient creation finish; an exception thrown
            // before this point leaves the model marked stale.
            m_AdjustmentModelStale = false;
        }
        /// <summary>
        /// Runs a perfomance check on the interpolator states.  returns a list of states aligned by either
        /// landing on interpolator base states.
        /// </summary>
        /// <param name="abortHandler">Abort Handler instance to handle BenchLink A/B switching.</param>
        /// <param name="interpolator">A valid interpolator.</param>
        /// <returns>The states that were ran.</returns>
        private List<int> DoInterpolateStepCal(AbortHandler abortHandler, FilterInterpolatorManager interpolator)
        {
            List<int> alignedStates = new List<int>();
            // Uses the interpolator's averaging multiplier for every state it measures.
            m_baseAverageAdjust = interpolator.AverageAdjust;
            //first we do the base state for the interpolator
            int[] stateTable = interpolator.GetRequiredStates(this.m_compensatorStates);
            // Base states are always measured first, because the health check and interpolation
            // read them from the table.
            for (int i = 0; i < stateTable.Length; i++)
            {
                alignedStates.Add(stateTable[i]);
                this.DoStepCal(stateTable[i], abortHandler);
            }

            //next we sample the interpolator and determine its healhiness.
            if (interpolator.Healthy && interpolator.CheckTestStates(m_stepCalFilterTable, SampleRate))
            {
                //use the interpolator
                m_stepCalMessage.AppendFormat("Normal interpolator execution -- {0:F4} dB.\n",interpolator.Error);
                interpolator.Interpolate(m_stepCalFilterTable);
            }
            else
            {
                //loaded interpolator too old, unhealthy.  Fix it!
                m_stepCalMessage.AppendFormat("Creating interpolator coefficients -- {0:F4} dB.\n",interpolator.Error);
                
                //only need to call output states.
                stateTable = interpolator.GetOutputStates(this.m_compensatorStates);
                // Otherwise the output states are measured directly and added to the list, so
                // coefficient creation sees real data for them.
                for (int i = 0; i < stateTable.Length; i++)
                {
                    this.DoStepCal(stateTable[i], abortHandler);
                    alignedStates.Add(stateTable[i]);
                }
            }
            return alignedStates;
        }


        private void DoStepCal(int state, AbortHandler abortHandler)
        {
            IFCalibration hwModel = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;
            // No options: no zoom, filters or raw flag, unlike the model steps.
            CalOptions calOpts = 0;
            // Hardware is set for the state and averages normalized even when the validity check
            // below then skips measuring.
            this.NormalizedAverages(SetupHardwareFromState(state));
            if (!this.m_AdjustmentModelValid)
            {
                // Without a valid adjustment model the table entry for this state is left
                // unchanged.
                return; //we can't do step cal without any adjustment
            }
            //load adjustmentsn
            m_CalAdjustment = hwModel.LoadAdjustment(m_AdjustmentModel);

            hwModel.SetUpStepCal(m_ReceiverApi.ReceiverApi, (int)m_stepCalAverages, calOpts);
            try
            {
                bool abortEvent = false;
                if (m_ReceiverTrigger != null)
                {
                    if (m_ReceiverTrigger.WaitForSettle(m_TriggerConfig, abortHandler, 0) != SacqReturnCODE.sacqReturnOK)
                        return; //probably a abort command, but if its an error let the condition recover
                }

                using (new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
                {
                    RawStepResult rawStepCalResult = hwModel.MeasureStep(m_ReceiverApi.ReceiverApi, (int)m_stepCalAverages, calOpts, abortHandler.getAbortEvent(ref abortEvent));
                    if (m_StoreRawStepCalResults)
                    {
                        if (m_RawStepCalResults == null)
                        {
                            m_RawStepCalResults = new Dictionary<int, RawStepResult>();
                        }
                        // Removing first lets Add replace an earlier raw result for the same state
                        // without a duplicate-key exception.
                        if (m_RawStepCalResults.ContainsKey(state))
                        {
                            m_RawStepCalResults.Remove(state);
                        }
                        m_RawStepCalResults.Add(state, rawStepCalResult);
                    }
                    // The filter is stored only if no abort was requested; resetting
                    // m_currentState makes the next compensation pass reapply it.
                    if (!abortHandler.abortRequested())
                    {
                        StepCalComplexResult filter = hwModel.CalculateCorrectionFilter(rawStepCalResult, calOpts);
                        m_stepCalFilterTable[state] = filter;
                        m_currentState = -1;
                    }
                }
            }
            finally
            {
                abortHandler.releaseAbortEvent();
            }
        }


        private void NormalizedAverages(double attenuation)
        {
            if (m_normalizeAverages)
            {
                // Attenuation is capped at 40 dB; for example, 20 dB with 10000 base averages and
                // multiplier 1 gives 100 × 10000 = 1000000 averages, and 40 dB gives 100000000.
                double attenuationBounded = Math.Min(attenuation, 40.0);
                m_stepCalAverages = (uint)(Math.Pow(10.0, attenuationBounded / 10.0) * m_baseAverages * m_baseAverageAdjust);
            }
        }
        /// <summary>
        /// Determines the Max Error between the currently stored step cal adjustment and the verify adjustment
        /// </summary>
        private bool ValidateAdjustmentModel(double[] newModel, double[] validationModel)
        {
            Complex[] adjustedFilter;
            Complex[] testFilter;


            IFCalibration ifCal = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;
            int passbandTaps, terms;
            // Only the passband point count ncor is used; the term count is overwritten below as
            // the loop index.
            GetAdjustmentParams(out passbandTaps, out terms);

            adjustedFilter = ifCal.LoadAdjustment(newModel);//Load port frequency response 2
            testFilter = ifCal.LoadAdjustment(validationModel);//Load port frequency response 1           

            double deltaError;
            double maxError = 0;
            terms = 0;
            for (; terms < passbandTaps; terms++)
            {
                // Points whose real parts sum to zero are skipped; the error is the largest
                // absolute difference of real parts, for example 1.02 against 0.99 gives 0.03.
                if (adjustedFilter[terms].re + testFilter[terms].re != 0)
                {

                    deltaError = Math.Abs(adjustedFilter[terms].re - testFilter[terms].re);
                    if (deltaError > maxError)
                    {
                        maxError = deltaError;
                    }
                }
            }

            // Stored for AdjustmentModelValidationError; the return value does not depend on the
            // size of the error.
            m_AdjustmentModelValidationError = maxError;
            return true;
        }

        private void GetAdjustmentParams(out int passbandValidationPoints, out int requiredAdjustmentTerms)
        {
            IFCalibration hwModel = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;

            // ncor bounds the validation comparison, and N is the model length
            // StoredStepCalAdjustmentIsUseable requires.
            passbandValidationPoints = hwModel.ncor;
            requiredAdjustmentTerms = hwModel.N;
        }

        private StepCalComplexResult FrequencyTranslateFilter(bool doReverseFilter, int state, StepCalComplexResult correction)
        {
            StepCalComplexResult tempCorrection = correction;
            // Negated sum of the state's filter edges; for example, edges at -5e6 and 5e6 Hz give
            // 0, so no copy is made even when reversing.
            double offSet = -(GetFilterStartFrequency(state) + GetFilterStopFrequency(state));

            if (doReverseFilter == true&&offSet!=0)
            {
                // A new object keeps the table entry unmodified; the coefficients are conjugated
                // one by one while magnitude and delay are copied over.
                tempCorrection = new StepCalComplexResult();
                tempCorrection.Coefficients = new Complex[correction.Coefficients.Length];
                tempCorrection.StepMagnitude = correction.StepMagnitude;
                tempCorrection.Delay = correction.Delay;
                for (int i = 0; i < tempCorrection.Coefficients.Length; i++)
                {
                    tempCorrection.Coefficients[i] = correction.Coefficients[i].Conj();
                }
             }
            return tempCorrection;
         }
        #endregion //helper Functions
    }
}
