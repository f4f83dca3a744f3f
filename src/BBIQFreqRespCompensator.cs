namespace HADS
{
  #region imports
  using System;
  using System.Diagnostics;
  using System.Collections;
  using System.Threading;
  using BP = Agilent.Physics;
  using CB = Agilent.CommonBaseband.HWControl;
  using SAPhysics=Agilent.SAPhysics;
  using Agilent.Physics.Logging;
  using Agilent.SAPhysics.BBIQ;
  using Agilent.SAPhysics.Interfaces.DigDemod;
  using Agilent.SAPhysics.Interfaces.DDC;
  using Agilent.SAPhysics.AlignData;
  using Agilent.SAPhysics.AlignData.CalFiles;
  using BBIQInputEnum = HADS.BBIQSignalRouteEnums.BBIQInputEnum;
  #endregion

  /// <summary>
  /// The attribute tags this as a hardware-implemented IF compensator; the correction itself runs
  /// in the receiver driver, which gets its filters through SetCorrectionFilter.
  /// </summary>
  [CompensatorType(
    CompensatorAttributeType.CompensatorType.IFCompensator,
    CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)
  ]
  public class BBIQFreqRespCompensator : Compensator
  {
    /// <summary>
    /// Fixed sizes given to callers through the static DefaultFilterTapsLength and
    /// CrosstalkDataLength properties.
    /// </summary>
    private const int sm_DefaultFilterTapsLength     = 512;
    private const int sm_CrosstalkDataLength         = 1802;

    #region Private and Protected Members

    /// <summary>
    /// Hardware handles filled by Bind with "as" casts, so each is null when the hardware manager
    /// returns nothing or an object of another type; every method checks for null before use.
    /// </summary>
    private ReceiverApiWrapper m_ReceiverApi;
    private GainRatio m_BBIQGainI;
    private GainRatio m_BBIQGainQ;
    private IBBIQSignalRoute m_BBIQSignalRoute;
    private ProbeManager m_BBIQProbeManager;

    /// <summary>
    /// Three tables keyed by the int path key from FindHashKeyParametersAndGenerate: coefficient
    /// arrays, boxed double filter delays, and crosstalk arrays. Lookups cast back with "as
    /// double[]" or "(double)".
    /// </summary>
    private Hashtable m_filterCoefficientsPerPathHT;
    private Hashtable m_filterDelayPerPathHT;
    private Hashtable m_crosstalkDataPerPathHT;
    /// <summary>
    /// Holds every BBIQInputEnum value; CompensateCurrentPaths uses each element's position as the
    /// probe port index, so that order must match the probe manager's port order.
    /// </summary>
    private BBIQInputEnum[] m_inputEnumSelections;

    // step calibration control values
    private int m_defaultAlignmentNumberOfAverages;
    /// <summary>
    /// The per-gain counts keep the constructor default until the cal file raises
    /// StepCalibrationConstantRowChanged for rows 2 to 5.
    /// </summary>
    private int m_numberOfAveragesGain1;
    private int m_numberOfAveragesGain2;
    private int m_numberOfAveragesGain4;
    private int m_numberOfAveragesGain8;
    /// <summary>
    /// Used instead of any gain-based count whenever a probe is connected to the input being
    /// aligned.
    /// </summary>
    private int m_numberOfAveragesProbes;
    /// <summary>
    /// When false, AlignCurrentPath passes the option value 32 to the driver instead of 0.
    /// </summary>
    private bool m_AlignmentErrorVerification;
    #endregion

    #region			Constructors and Destructors

    /// <summary>
    /// Starts with empty path tables, every average count at 20000 and error verification on; the
    /// tables fill only through alignment or InitializeFilterCoefficientsTableEntry.
    /// </summary>
    public BBIQFreqRespCompensator()
    {
      PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information,
        "Constructing BBIQFreqRespCompensator object");
      m_filterCoefficientsPerPathHT = new Hashtable();
      m_filterDelayPerPathHT = new Hashtable();
      m_crosstalkDataPerPathHT = new Hashtable();

      // Enum.GetValues returns the values sorted by their underlying numeric value, which fixes
      // the loop order in CompensateCurrentPaths.
      m_inputEnumSelections = (BBIQInputEnum[])System.Enum.GetValues(
        typeof(BBIQInputEnum));

      m_defaultAlignmentNumberOfAverages = 20000;
      m_numberOfAveragesGain1 = m_defaultAlignmentNumberOfAverages;
      m_numberOfAveragesGain2 = m_defaultAlignmentNumberOfAverages;
      m_numberOfAveragesGain4 = m_defaultAlignmentNumberOfAverages;
      m_numberOfAveragesGain8 = m_defaultAlignmentNumberOfAverages;
      m_numberOfAveragesProbes = 20000;
      m_AlignmentErrorVerification = true;
    }
    #endregion		// Constructors and Destructors

    #region			Properties

    public static int DefaultFilterTapsLength
    {
      get
      {
       return sm_DefaultFilterTapsLength;
      }
    }

    public static int CrosstalkDataLength
    {
      get
      {
        return sm_CrosstalkDataLength;
      }
    }

    /// <summary>
    /// Reads and writes the driver's CorrectionEnabled flag directly. With no receiver, the getter
    /// returns false and the setter does nothing.
    /// </summary>
    public override bool CompensationState
    {
      get
      {
        bool compensatorEnabled = false;
        if (this.m_ReceiverApi != null &&
            this.m_ReceiverApi.ReceiverApi!=null)
        {
          compensatorEnabled =
            ((CB.BbiqCalibration)
              this.m_ReceiverApi.ReceiverApi.Calibration).CorrectionEnabled;
        }
        return compensatorEnabled;
      }
      set
      {
        if (this.m_ReceiverApi != null &&
            this.m_ReceiverApi.ReceiverApi!=null)
        {
          ((CB.BbiqCalibration)
              this.m_ReceiverApi.ReceiverApi.Calibration).CorrectionEnabled =
                value;
        }
      }
    }

    public bool AlignmentErrorVerification
    {
      get
      {
        return this.m_AlignmentErrorVerification;
      }
      set
      {
        this.m_AlignmentErrorVerification = value;
      }
    }
    #endregion		// Properties

    #region			Methods
    /// <summary>
    /// The cal-file subscription comes first, so later row changes update the average counts. Each
    /// hardware lookup may leave its field null, and later methods skip that hardware's step.
    /// </summary>
    public override void Bind(HardwareManager hwMgr)
    {
      // A missing cal file leaves all counts at their constructor defaults of 20000.
      BasicCalFile cf =
          AlignDataFactory.Instance.GetCalFile(
              "BBIQ_StepCalibrationConstant")
              as BasicCalFile;
      if (cf != null)
      {
        cf.ItemChanged += new
            BasicCalFile.ItemChangedEventHandler(
                StepCalibrationConstantRowChanged);
      }

      this.m_ReceiverApi = hwMgr.GetHardware("BBIQReceiverApiWrapper")
        as ReceiverApiWrapper;

      this.m_BBIQGainI = hwMgr.GetHardware("BBIQGainI") as GainRatio;
      this.m_BBIQGainQ = hwMgr.GetHardware("BBIQGainQ") as GainRatio;

      this.m_BBIQSignalRoute = hwMgr.GetHardware("BBIQSignalRoute")
        as IBBIQSignalRoute;

      this.m_BBIQProbeManager = hwMgr.GetHardware("ProbeManager")
        as ProbeManager;
    }

    /// <summary>
    /// Turns on driver correction with m_sync held true for the duration and reset to false
    /// afterwards.
    /// </summary>
    public override void Init()
    {
      m_sync = true;
      if ((this.m_ReceiverApi != null && this.m_ReceiverApi.ReceiverApi != null))
      {
        ((CB.BbiqCalibration)this.m_ReceiverApi.ReceiverApi.Calibration).CorrectionEnabled = true;
      }
      m_sync = false;
    }

    /// <summary>
    /// Empty hook that subclasses can override to prepare the receiver before alignment.
    /// </summary>
    public virtual void SetupReceiverForAlignment()
    {}

    /// <summary>
    /// Runs one calibration on driver input 0 with no step compensation, then stores the result's
    /// Coefficients as I-path crosstalk and AuxData as Q-path crosstalk. Returns the driver result
    /// even when aborted, or null when there is no receiver.
    /// </summary>
    public virtual CB.StepCalResult GetRawDataForCrosstalkCorrection(
      InputConfigEnum inputConfig,
      BP.AbortHandler abortHandler)
    {
      int alignmentNumberOfAverages = this.m_defaultAlignmentNumberOfAverages;

      if (FindImpedanceFromInput(BBIQInputEnum.I_Input)
                  == 50.0)
      {
        switch ((int)FindGainFromInput(BBIQInputEnum.I_Input))
        {
          case 1:
            alignmentNumberOfAverages =
              this.m_numberOfAveragesGain1;
            break;
          case 2:
            alignmentNumberOfAverages =
              this.m_numberOfAveragesGain2;
            break;
          case 4:
            alignmentNumberOfAverages =
              this.m_numberOfAveragesGain4;
            break;
          case 8:
            alignmentNumberOfAverages =
              this.m_numberOfAveragesGain8;
            break;
          default:
            break;
        }
      }

      CB.BbiqInput inputType = (CB.BbiqInput)0;
      int calibrationOptionsBitMask = 1 | 32;

      CB.CalOptions CalOpt = (CB.CalOptions)calibrationOptionsBitMask;

      AutoResetEvent calAbortEvent = null;
      CB.StepCalResult result= null;
      bool AbortEventReceived = false;

        if (this.m_ReceiverApi != null &&
            this.m_ReceiverApi.ReceiverApi != null)
        {
          try
          {
            // The port context wraps only the driver call and is disposed before the finally
            // block. The finally block releases the abort event even if calibration throws.
            using (DriverPortContext driverContext = new DriverPortContext(
                this.m_ReceiverApi.DevicePort, abortHandler))
            {
              if (abortHandler != null)
              {
                calAbortEvent =
                  abortHandler.getAbortEvent(ref AbortEventReceived);
              }

              result = CB.BbiqCalibration.CalibrateFrequencyResponse(
                this.m_ReceiverApi.ReceiverApi,
                inputType,
                alignmentNumberOfAverages,
                CalOpt,
                null,
                calAbortEvent);
            }
          }
          finally
          {
            if (abortHandler != null)
            {
              abortHandler.releaseAbortEvent();
            }
          }
        }
      // getAbortEvent gets AbortEventReceived by ref; when it ends up true, nothing is stored, but
      // the result is still returned to the caller.
      if (!AbortEventReceived && result != null)
      {
        double[] CrossTalkDataI = result.Coefficients;
        double[] CrossTalkDataQ = result.AuxData;
        if (CrossTalkDataI != null)
        {
          BBIQInputEnum input = BBIQInputEnum.I_Input;
          // In a differential setup the data is stored under the IBar and Q-Bar keys, which
          // AlignCurrentPath then looks up for those inputs.
          if (inputConfig == InputConfigEnum.Differential)
          {
            input = BBIQInputEnum.IBar_Input;
          }

          // The key includes the current gain and impedance, so crosstalk data only applies to the
          // hardware setting in force when it was taken. Existing data for that key is
          // overwritten.
          int hashStorageKey = FindHashKeyParametersAndGenerate(input);
          if(m_crosstalkDataPerPathHT.Contains(hashStorageKey))
          {
            m_crosstalkDataPerPathHT[hashStorageKey] = CrossTalkDataI;
          }
          else
          {
            m_crosstalkDataPerPathHT.Add(hashStorageKey, CrossTalkDataI);
          }
        }
        if (CrossTalkDataQ != null)
        {
          BBIQInputEnum input = BBIQInputEnum.Q_Input;
          if (inputConfig == InputConfigEnum.Differential)
          {
            input = BBIQInputEnum.QBar_Input;
          }

          int hashStorageKey = FindHashKeyParametersAndGenerate(input);
          if (m_crosstalkDataPerPathHT.Contains(hashStorageKey))
          {
            m_crosstalkDataPerPathHT[hashStorageKey] = CrossTalkDataQ;
          }
          else
          {
            m_crosstalkDataPerPathHT.Add(hashStorageKey, CrossTalkDataQ);
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Calibrates one input with step compensation built from its stored crosstalk. Results are
    /// saved only for a cabled path with no probe attached. Returns null without calibrating when
    /// an attached probe's impedance differs from the route's impedance.
    /// </summary>
    public virtual CB.StepCalResult AlignCurrentPath(
      BBIQInputEnum input, bool unidentifiedProbe,
      BP.AbortHandler abortHandler)
    {
      CB.BbiqInput inputType = (CB.BbiqInput)0;

      // changes the input type based on the BBIQInputEnum
      int probeInputIndex = 0;
      switch (input)
      {
        case BBIQInputEnum.I_Input:
          inputType = (CB.BbiqInput)0;
          probeInputIndex = 0;
          break;
        case BBIQInputEnum.IBar_Input:
          inputType = (CB.BbiqInput)1;
          probeInputIndex = 1;
          break;
        case BBIQInputEnum.Q_Input:
          inputType = (CB.BbiqInput)2;
          probeInputIndex = 2;
          break;
        case BBIQInputEnum.QBar_Input:
          inputType = (CB.BbiqInput)3;
          probeInputIndex = 3;
          break;
      }
      int alignmentNumberOfAverages = this.m_defaultAlignmentNumberOfAverages;

      if (FindImpedanceFromInput(input) == 50.0)
      {
        switch ((int)FindGainFromInput(input))
        {
          case 1:
            alignmentNumberOfAverages =
              this.m_numberOfAveragesGain1;
            break;
          case 2:
            alignmentNumberOfAverages =
              this.m_numberOfAveragesGain2;
            break;
          case 4:
            alignmentNumberOfAverages =
              this.m_numberOfAveragesGain4;
            break;
          case 8:
            alignmentNumberOfAverages =
              this.m_numberOfAveragesGain8;
            break;
          default:
            break;
        }
      }
      // A connected probe must match the route's impedance (50 or 1e6 ohm). If it does, the probe
      // average count replaces the gain-based one.
      if (m_BBIQProbeManager != null &&
          m_BBIQProbeManager.ConnectedProbesPerInputPort[probeInputIndex] != null)
      {
        if (m_BBIQProbeManager.ConnectedProbesPerInputPort[
            probeInputIndex].Impedance != FindImpedanceFromInput(input))
        {
          return null;
        }
        alignmentNumberOfAverages = this.m_numberOfAveragesProbes;
      }

      int hashStorageKeyToLookUpCrosstalkData =
        FindHashKeyParametersAndGenerate(input);

      // The Hashtable indexer returns null for a missing key, so crosstalkData is null when
      // GetRawDataForCrosstalkCorrection has not run for this path's current gain and impedance.
      double[] crosstalkData = m_crosstalkDataPerPathHT[
        hashStorageKeyToLookUpCrosstalkData] as double[];

      CB.StepCalCompensation stepResponseCompensation
        = new CB.StepCalCompensation(crosstalkData);

      CB.CalOptions c_CalOptions = (CB.CalOptions)0;

      if (!m_AlignmentErrorVerification)
      {
        c_CalOptions = (CB.CalOptions)32;
      }

      // Flush IO buffers and wait for hardware settling (ADC/LO settling)
      FlushIoBuffers();

      // Hardware settling is awaited after the flush and before the abort event is taken.
      HadsHardwareSettling.Instance.WaitForSettling(false, false);
      AutoResetEvent calAbortEvent = null;
      CB.StepCalResult result = null;
      bool AbortEventReceived = false;

        if (this.m_ReceiverApi != null &&
            this.m_ReceiverApi.ReceiverApi != null)
        {
          try
          {
            using (DriverPortContext dpc = new DriverPortContext(
              this.m_ReceiverApi.DevicePort, abortHandler))
            {
              if (abortHandler != null)
              {
                calAbortEvent = abortHandler.getAbortEvent(
                  ref AbortEventReceived);
              }

              result = CB.BbiqCalibration.CalibrateFrequencyResponse(
                this.m_ReceiverApi.ReceiverApi,
                inputType,
                alignmentNumberOfAverages,
                c_CalOptions,
                stepResponseCompensation,
                calAbortEvent);
            }
          }
          finally
          {
            if (abortHandler != null)
            {
              abortHandler.releaseAbortEvent();
            }
          }
        }
      // Storage needs a result that was not aborted and a probe that was identified. It also needs
      // a non-null probe manager with nothing on this port, so probe runs and runs without a probe
      // manager return the result without touching any table.
      if (!AbortEventReceived && result != null && !unidentifiedProbe)
      {
        if (m_BBIQProbeManager != null &&
            m_BBIQProbeManager.ConnectedProbesPerInputPort[probeInputIndex] == null)
        {
          // store the results in the dictionary based on the path (input, impedance, gain)
          double[] Coeffs = result.Coefficients;
          double stepMagnitude = result.StepMagnitude;
          double delay = result.Delay;

          if (Coeffs != null)
          {
            int hashValue = FindHashKeyParametersAndGenerate(input);

            // Re-aligning a path overwrites its earlier coefficients and delay, which
            // CompensateCurrentPaths then picks up.
            if (m_filterCoefficientsPerPathHT.Contains(hashValue))
            {
              m_filterCoefficientsPerPathHT[hashValue] = Coeffs;
            }
            else
            {        
              m_filterCoefficientsPerPathHT.Add(hashValue, Coeffs);
            }

            if (m_filterDelayPerPathHT.Contains(hashValue))
            {
              m_filterDelayPerPathHT[hashValue] = delay;
            }
            else
            {        
              m_filterDelayPerPathHT.Add(hashValue, delay);
            }

            if (m_BBIQProbeManager != null)
            {
              // The step magnitude goes to the probe manager under the same path key as the
              // coefficients.
              m_BBIQProbeManager.StoreCableCalStepMagnitude(
                hashValue, stepMagnitude);
            }
          }
        }
      }
      return result;
    }

    public virtual void CompensateCurrentPaths()
    {
      if (m_ReceiverApi != null &&
          m_ReceiverApi.ReceiverApi != null &&
          ((CB.BbiqCalibration)m_ReceiverApi.ReceiverApi.Calibration).CorrectionEnabled)
      {
        if (m_BBIQSignalRoute != null)
        {
          switch (m_BBIQSignalRoute.InputConfiguration[0])
          {
            case InputConfigEnum.Differential:
              ((CB.BbiqCalibration)m_ReceiverApi.ReceiverApi.Calibration).InputConfigI = (CB.InputConfig)1;
              break;
            case InputConfigEnum.SingleEnded:
            default:
              ((CB.BbiqCalibration)m_ReceiverApi.ReceiverApi.Calibration).InputConfigI = (CB.InputConfig)0;
              break;
          }
          switch (m_BBIQSignalRoute.InputConfiguration[1])
          {
            case InputConfigEnum.Differential:
              ((CB.BbiqCalibration)m_ReceiverApi.ReceiverApi.Calibration).InputConfigQ = (CB.InputConfig)1;
              break;
            case InputConfigEnum.SingleEnded:
            default:
              ((CB.BbiqCalibration)m_ReceiverApi.ReceiverApi.Calibration).InputConfigQ = (CB.InputConfig)0;
              break;
          }
        }

        for (int i = 0; i < m_inputEnumSelections.Length; i++)
        {
          double[] filterCoeffsForPath = null;

          // set a default of 128
          double filterDelayForPath = 128;
          // if we have a calibrated probe, use the probe's correction data

          if (m_BBIQProbeManager != null &&
              m_BBIQProbeManager.ConnectedProbesPerInputPort[i] != null &&
              m_BBIQProbeManager.ConnectedProbesPerInputPort[i].Calibrated != 0.0)
          {
            // A probe counts as calibrated when its Calibrated value is nonzero; its data is
            // looked up by port index i with the route's current impedance and gain.
            filterCoeffsForPath
              = m_BBIQProbeManager.GetCalibrationData(i,
                                      FindImpedanceFromInput(
                                        m_inputEnumSelections[i]),
                                      FindGainFromInput(
                                        m_inputEnumSelections[i]));

            filterDelayForPath = m_BBIQProbeManager.GetProbeCorrectionFilterDelay(
                                      i,
                                      FindImpedanceFromInput(
                                        m_inputEnumSelections[i]),
                                      FindGainFromInput(
                                        m_inputEnumSelections[i]));
          }
          else
          {
            // if we don't have a probe path, use the tables
            int lookUpKey
              = FindHashKeyParametersAndGenerate(m_inputEnumSelections[i]);

            // If a key is missing, the coefficients stay null and the delay stays 128, and both go
            // to the driver as they are.
            if (m_filterCoefficientsPerPathHT.Contains(lookUpKey))
            {
              filterCoeffsForPath
                = m_filterCoefficientsPerPathHT[lookUpKey] as double[];
            }
            if (m_filterDelayPerPathHT.Contains(lookUpKey))
            {
              filterDelayForPath = (double)m_filterDelayPerPathHT[lookUpKey];
            }

          }

          // The delay is truncated to int, so a stored 130.7 becomes 130. m_ReceiverApi is
          // non-null here because of the outer check.
          switch (m_inputEnumSelections[i])
          {
            case BBIQInputEnum.I_Input:
              ((CB.BbiqCalibration)m_ReceiverApi.ReceiverApi.Calibration).SetCorrectionFilter(
                (CB.BbiqInput)0, filterCoeffsForPath,
                (int)filterDelayForPath);
              break;
            case BBIQInputEnum.IBar_Input:
              ((CB.BbiqCalibration)m_ReceiverApi.ReceiverApi.Calibration).SetCorrectionFilter(
                (CB.BbiqInput)1, filterCoeffsForPath,
                (int)filterDelayForPath);
              break;
            case BBIQInputEnum.Q_Input:
              ((CB.BbiqCalibration)m_ReceiverApi.ReceiverApi.Calibration).SetCorrectionFilter(
                (CB.BbiqInput)2, filterCoeffsForPath,
                (int)filterDelayForPath);
              break;
            case BBIQInputEnum.QBar_Input:
              ((CB.BbiqCalibration)m_ReceiverApi.ReceiverApi.Calibration).SetCorrectionFilter(
                (CB.BbiqInput)3, filterCoeffsForPath,
                (int)filterDelayForPath);
              break;
            default:
              break;
          }
        }
      }
    }

    /// <summary>
    /// Converts correction filter coefficients to a frequency response through the static driver
    /// routine, but only when the receiver is present; otherwise returns null.
    /// </summary>
    public virtual double[] GetFilterFreqResponse(double[] filterCoeffs)
    {
      double[] freqResp = null;
      if (m_ReceiverApi != null &&
          m_ReceiverApi.ReceiverApi != null)
      {
        freqResp = CB.BbiqCalibration.CorrectionToFrequencyResponse(filterCoeffs);
      }
      return freqResp;
    }

    /// <summary>
    /// Preloads a path from explicit impedance and gain instead of the current hardware state.
    /// Hashtable.Add throws ArgumentException if the key already exists, so each path can be loaded
    /// this way only once, and only before alignment has stored it.
    /// </summary>
    public virtual void InitializeFilterCoefficientsTableEntry(
      BBIQInputEnum input,
      InputImpedanceEnum impedance,
      double gain,
      double[] filterCoefficients,
      double stepMagnitude,
      double delay)
    {
      int hashStorageKey = GenerateHashKey(input, impedance, gain);

      m_filterCoefficientsPerPathHT.Add(hashStorageKey, filterCoefficients);
      m_filterDelayPerPathHT.Add(hashStorageKey, delay);

      // store the step magnitude with the probe manager
      if (m_BBIQProbeManager != null)
      {
        m_BBIQProbeManager.StoreCableCalStepMagnitude(
          hashStorageKey, stepMagnitude);
      }
    }

    /// <summary>
    /// Converts arg[0] (I) and arg[1] (Q) from nanoseconds into ADC clock periods when AdcClockRate
    /// is in hertz. For example, 0.5 ns at 100 MHz gives 0.5e-9 × 1e8 = 0.05. The array needs at
    /// least two elements.
    /// </summary>
    public virtual void SetBBIQSkew(double[] arg)
    {
      if (m_ReceiverApi != null &&
          m_ReceiverApi.ReceiverApi != null)
      {
        ((CB.BbiqCalibration)m_ReceiverApi.ReceiverApi.Calibration).SkewI
          = (arg[0]) * (1.0E-9) * m_ReceiverApi.AdcClockRate;
        ((CB.BbiqCalibration)m_ReceiverApi.ReceiverApi.Calibration).SkewQ
          = (arg[1]) * (1.0E-9) * m_ReceiverApi.AdcClockRate;
      }
    }
    #endregion		// Methods

    protected int FindHashKeyParametersAndGenerate(BBIQInputEnum input)
    {
      int lookUpKey = -1;
      if (m_BBIQSignalRoute != null)
      {
        double gain = FindGainFromInput(input);
        int whichQorI = 0;

        switch (input)
        {
          case BBIQInputEnum.I_Input:
          case BBIQInputEnum.IBar_Input:
            whichQorI = 0;
            break;
          case BBIQInputEnum.Q_Input:
          case BBIQInputEnum.QBar_Input:
            whichQorI = 1;
            break;
          default:
            break;
        }

        lookUpKey = GenerateHashKey(input,
          m_BBIQSignalRoute.InputImpedance[whichQorI],gain);
      }
      return lookUpKey;
    }

    /// <summary>
    /// Returns 50.0 unless the route reports HighZ, in which case it returns 1.0E+6. With no route
    /// the impedance stays at enum value 0 and the result is 50.0.
    /// </summary>
    protected double FindImpedanceFromInput(BBIQInputEnum input)
    {
      InputImpedanceEnum inputImpedance = (InputImpedanceEnum)0;
      double inputRes = 50.0;
      if (m_BBIQSignalRoute != null)
      {
        switch (input)
        {
          case BBIQInputEnum.I_Input:
          case BBIQInputEnum.IBar_Input:
            inputImpedance = m_BBIQSignalRoute.InputImpedance[0];
            break;
          case BBIQInputEnum.Q_Input:
          case BBIQInputEnum.QBar_Input:
            inputImpedance = m_BBIQSignalRoute.InputImpedance[1];
            break;
          default:
            break;
        }
      }
      if (inputImpedance == InputImpedanceEnum.HighZ)
      {
        inputRes = 1.0E+6;
      }

      return inputRes;
    }

    /// <summary>
    /// Returns 0.0 unless both gain controls are bound; a 0.0 gain falls through to the default
    /// average count in the alignment switches.
    /// </summary>
    protected double FindGainFromInput(BBIQInputEnum input)
    {
      double inputGain = 0.0;
      if (m_BBIQGainQ != null &&
          m_BBIQGainI != null)
      {
        switch (input)
        {
          case BBIQInputEnum.I_Input:
          case BBIQInputEnum.IBar_Input:
            inputGain = m_BBIQGainI.CurrentValue;
            break;
          case BBIQInputEnum.Q_Input:
          case BBIQInputEnum.QBar_Input:
            inputGain = m_BBIQGainQ.CurrentValue;
            break;
          default:
            break;
        }
      }

      return inputGain;
    }

    /// <summary>
    /// Delegates to the signal route and returns 0 when there is no route.
    /// </summary>
    protected int GenerateHashKey(BBIQInputEnum input, InputImpedanceEnum impedance, double gain)
    {
      int dictionaryKey = 0;
      if (m_BBIQSignalRoute != null)
      {
        dictionaryKey= m_BBIQSignalRoute.GenerateHashKey(input, impedance, gain);
      }
      return dictionaryKey;
    }

    
      
      #region Configuration File Events

     /// <summary>
     /// Synchronizes cal file changes with the alignment averaging settings.
     /// </summary>
      private void StepCalibrationConstantRowChanged(
          object sender, CalFileChangedEventArgs e)
      {
          // e.Index is the cal file row. Row 0 or below is the header and is ignored, and rows
          // above 6 are ignored too.
          int index = e.Index;
  
          if (index <= 0)
          {
              return; // header line
          }
  
          double value = e.Value;
          // Values are truncated, so 15000.7 becomes 15000. Row 1 changes only the default used
          // for high-Z paths and gains other than 1, 2, 4 and 8. It does not reset the per-gain
          // counts, which were copied from the default only in the constructor.
          switch (index)
          {
              case 1:
                  m_defaultAlignmentNumberOfAverages = (int)value;
                  break;
  
              case 2:
                  m_numberOfAveragesGain1 = (int)value;
                  break;
  
              case 3:
                  m_numberOfAveragesGain2 = (int)value;
                  break;
  
              case 4:
                  m_numberOfAveragesGain4 = (int)value;
                  break;
  
              case 5:
                  m_numberOfAveragesGain8 = (int)value;
                  break;
  
              case 6:
                  m_numberOfAveragesProbes = (int)value;
                  break;
  
              default:
                  break;
          }
      }
      #endregion
  }
}
