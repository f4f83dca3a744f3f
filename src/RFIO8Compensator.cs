/*
 * Works out receive losses, and transmit attenuator steps for each port of an eight-port external
 * I/O box, from its cal data. Bind looks up the sibling hardware objects and the option flags.
 * Init initializes the control and EEPROM objects, latches a temperature reading and subscribes
 * the calibrator callback to a fixed list of cal items; Dismiss detaches it again.
 * GetTxResultAndLossmdB picks a bias attenuator step and fills per-port temperature corrections.
 * It then has GetTxComp balance every on port against the lossiest one and gives off ports a
 * neighbour's step. Temperature readings are rate limited and shared by the receive and transmit
 * paths.
 */
using System;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class RFIO8Compensator : LogicalMeasHW
    {
        /// <summary>
        /// Port count assumed by every per-port loop and array here; the cross-reference tables in
        /// GetTxOffStep cover exactly these eight ports.
        /// </summary>
        public const int MAX_PORTS = 8;
        /// <summary>
        /// Exclusive upper bound of the step search in GetTxComp.
        /// </summary>
        private const int MAX_ATTEN_STEPS = 128;
        /// <summary>
        /// Per-port diagnostic traces are emitted only when the physics trace level is at least
        /// this.
        /// </summary>
        private const int VERBOSE_TRACE_LEVEL = 7;
        /// <summary>
        /// The option flags are static, so every instance and the static
        /// LimitExternalTxAmpCorrection share them; each constructor call resets them and Bind sets
        /// them from the installed options.
        /// </summary>
        static bool m_OptionPB1 = false;
        static bool m_OptionPB2 = false;
        /// <summary>
        /// These starting instances are replaced by whatever the hardware manager returns in Bind;
        /// the cal data keeps this instance only when no EEPROM access object is found.
        /// </summary>
        private RFIO8EepromAccess m_RFIO8EepromAccess = new RFIO8EepromAccess();
        private RFIO8Control m_RFIO8Control = new RFIO8Control();
        private RFIO8CalData m_calData = new RFIO8CalData();
        /// <summary>
        /// Assigned only in Bind, and every temperature read goes through it, so
        /// GetTempTickSnapShot needs Bind to have run.
        /// </summary>
        private RFIO8PwrDetector m_RFIO8PwrDetector;
        private DelayTimer m_DelayTimer =new DelayTimer();
        /// <summary>
        /// May be null; every call to its callback checks for that first.
        /// </summary>
        private CRFSCalibrator m_CRFSCalibrator;
        /// <summary>
        /// Kept so that Dismiss can detach exactly the delegate Init attached; null means nothing
        /// is attached.
        /// </summary>
        BasicCalFile.ItemChangedEventHandler m_dbChanged;
        /// <summary>
        /// Per-port loss in mdB at the bias step, written by the first pass of GetTxComp and used
        /// to pick the golden port; off ports hold 0.
        /// </summary>
        private double[] m_biasLoss;
        /// <summary>
        /// Per-port transmit temperature correction in mdB, refilled by UpdateTempCompArray before
        /// GetTxComp reads it.
        /// </summary>
        private double[] m_tempCompmDb;
        /// <summary>
        /// Latest raw sensor reading, refreshed at most once per delay period unless forced; the
        /// receive correction uses it directly.
        /// </summary>
        private ushort m_TempSensorTick;
        /// <summary>
        /// Reading used by the transmit corrections; it moves only when UpdateTxTemperature sees a
        /// change of more than 6 ticks or is forced, so small drifts don't make the port deltas
        /// rebuild.
        /// </summary>
        private ushort m_TxCurrentTempSensorTick;
        /// <summary>
        /// Init sets these two flags directly, which skips the side effects of the properties.
        /// </summary>
        private bool m_txTempCompOn;
        private bool m_rxTempCompOn;
        // this is the list of database items that affect a CRFSCalibrationResult
        private readonly int[] m_dbChangedItems = {
                                              5010, 5011, 5012, 5013, 5014, 5015, 5016, 5017, 5018,
                                              5219, 5209,
                                              5220, 5221, 5222, 5223, 5224, 5225,
                                              5230, 5231, 5232, 5233, 5234, 5235, 5236, 5237
                                          };
            
        public RFIO8Compensator()
        {
            // Both arrays are indexed by port 0..7 in GetTxComp and UpdateTempCompArray.
            m_biasLoss = new double[MAX_PORTS];
            m_tempCompmDb = new double[MAX_PORTS];
            m_DelayTimer = new DelayTimer();
            // Resetting the shared static flags affects LimitExternalTxAmpCorrection for all
            // callers until Bind runs again.
            m_OptionPB1 = false;
            m_OptionPB2 = false;
        }

        public bool TxTempCompOn
        {
            get { return m_txTempCompOn; }
            set {
                m_txTempCompOn = value;
                // Turning compensation on forces a fresh reading, which in turn asks the
                // calibrator to rebuild its port deltas; turning it off asks directly, so results
                // drop the temperature term at once.
                if(value)
                    UpdateTxTemperature(true);
                else
                {
                    if (m_CRFSCalibrator != null)
                        m_CRFSCalibrator.Rfio8DatbaseChangeCallback(null, null);
                }
            }
        }
        
        public bool RxTempCompOn
        {
            get { return m_rxTempCompOn; }
            set { 
                m_rxTempCompOn = value;
                // Only refreshes the reading, and that refresh is rate limited; GetRxLoss reads
                // the flag on its next call.
                if(value)
                    UpdateRxTemperature();
            }
        }
        public bool OptionPB1
        {
            get
            {
                return m_OptionPB1;
            }
        }

        public bool OptionPB2
        {
            get
            {
                return m_OptionPB2;
            }
        }
        /// <summary>
        /// Clamp the amp corrections of the ports that are on.
        /// Max 20 dB (100 dB with PB2), min 0 dB.
        /// Max delta to the biggest correction 20 dB (8 dB with PB1).
        /// Returns false if anything had to be limited.
        /// </summary>
        /// <param name="externalTxOn"></param>
        /// <param name="externalTxAmpCorrection"></param>
        public static bool LimitExternalTxAmpCorrection(bool[] externalTxOn, double[] externalTxAmpCorrection)
        {
            // Stays true unless a clamp happens; a null correction array also returns true.
            bool limited = true;
            const double kMinAmpCorrectionON = 0;
            double kMaxAmpCorrection = 20;
            double kMaxPortDelta = 20;
            // PB1 wins if both options are set: it narrows the allowed delta to 8 dB and keeps the
            // 20 dB ceiling, while PB2 only raises the ceiling to 100 dB.
            if (m_OptionPB1)
                kMaxPortDelta = 8;
            else if (m_OptionPB2)
                kMaxAmpCorrection = 100;
            // Ports that are off, or past the end of externalTxOn, are left alone. Example with
            // PB1 and on ports at 3, 15 and 25 dB: the first pass clamps 25 to 20, making 20 the
            // highest; the second pass lifts 3 to 12 because 20 - 3 = 17 exceeds 8, leaves 15, and
            // the method returns false.
            if (externalTxAmpCorrection != null)
            {
                double highestAmpCorrection = kMinAmpCorrectionON;
                int numPorts = externalTxAmpCorrection.Length;
                // first clamp everything in absolute terms
                for (int i = 0; i < numPorts; i++)
                {
                    if (GetFromArraySafely(externalTxOn, i, false))
                    {
                        if (externalTxAmpCorrection[i] > kMaxAmpCorrection)
                        {
                            externalTxAmpCorrection[i] = kMaxAmpCorrection;
                            limited = false;
                        }
                        else if (externalTxAmpCorrection[i] < kMinAmpCorrectionON)
                        {
                            externalTxAmpCorrection[i] = kMinAmpCorrectionON;
                            limited = false;
                        }
                        if (externalTxAmpCorrection[i] > highestAmpCorrection)
                            highestAmpCorrection = externalTxAmpCorrection[i];
                    }
                }
                // then clamp relative to the biggest correction
                for (int i = 0; i < numPorts; i++)
                {
                    if (GetFromArraySafely(externalTxOn, i, false))
                    {
                        // The difference in amp correction cannot be more than the max port delta
                        if (Math.Abs(highestAmpCorrection - externalTxAmpCorrection[i]) > kMaxPortDelta)
                        {
                            // After the first pass no on port is above the highest, so this lifts
                            // a low port to exactly the allowed delta below it.
                            externalTxAmpCorrection[i] = highestAmpCorrection - kMaxPortDelta;
                            limited = false;
                        }
                    }                  
                }
            }
            return limited;
        }


        /// <summary>
        /// Look in the datafiles for information we need.
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            // The options are read first and stored in the static fields, so they apply to every
            // instance from here on.
            PathModelOptions options = PathModelOptions.Instance;
            m_OptionPB1 = options.IsOption("PB1");
            m_OptionPB2 = options.IsOption("PB2");
            // Cal data comes from the EEPROM object when one is found; otherwise the instance from
            // the field initializer stays.
            m_RFIO8EepromAccess = (RFIO8EepromAccess)hwMgr.GetHardware("RFIO8EepromAccess");
            if (m_RFIO8EepromAccess != null)
            {
                m_calData = m_RFIO8EepromAccess.GetCalData();
            }          
            // The calibrator may be absent. GetRxLoss uses the control object and every
            // temperature read uses the power detector, so both are expected to be found here.
            m_CRFSCalibrator = (CRFSCalibrator)hwMgr.GetHardware("CRFSCalibrator");
            m_RFIO8Control = (RFIO8Control)hwMgr.GetHardware("RFIO8Control");
            m_RFIO8PwrDetector = (RFIO8PwrDetector)hwMgr.GetHardware("RFIO8PwrDetector");
        }

        public override void Init()
        {
            m_RFIO8Control.DoOrderedInit();
            m_RFIO8EepromAccess.DoOrderedInit();
            // A marker file turns both transmit and receive temperature compensation off; the
            // fields are set directly, so no reading or calibrator callback happens at this point.
            bool disableRxComp = System.IO.File.Exists(@"E:\AlignDataStorage\MPATempCompOff.txt");
            m_txTempCompOn = !disableRxComp;
            m_rxTempCompOn = !disableRxComp;

            // A second marker file enables a one-off text report of cal deltas and compensator
            // results; any exception while building or writing it is traced and swallowed, so Init
            // carries on.
            if(System.IO.File.Exists(@"E:\AlignDataStorage\gubbins.txt"))
            {
                try
                {
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "Doing RFIO8 Cal Report");
                    System.Text.StringBuilder builder = new System.Text.StringBuilder();

                    builder.AppendLine("Tx Deltas 60e6 to 3.8e9 Hz");
                    m_calData.DumpTxAllPortDeltas(builder, 60e6, 3.8e9, 100, 450);

                    builder.AppendLine("------------------------------");
                    builder.AppendLine("Test Compensator zero user deltas");
                    // Each TxReport run goes through GetTxResultAndLossmdB. The -52 runs are below
                    // its -50 threshold and so take the low-power bias step selection.
                    // portDeltaType 1 gives port i a correction of 0.5*i dB.
                    TxReport(builder, 0, 100e6, 3.8e9, 100e6, 0);
                    builder.AppendLine("------------------------------");
                    builder.AppendLine("Test Compensator .5 user deltas");
                    TxReport(builder, 0, 100e6, 3.8e9, 100e6, 1);
                    builder.AppendLine("------------------------------");
                    builder.AppendLine("Test Compensator low power, zero user deltas");
                    TxReport(builder, -52, 100e6, 3.8e9, 100e6, 0);
                    builder.AppendLine("------------------------------");
                    builder.AppendLine("Test Compensator low power, .5 user deltas");
                    TxReport(builder, -52, 100e6, 3.8e9, 100e6, 1);
                    builder.AppendLine("------------------------------");

                    builder.AppendLine("Dump normal bias step data");
                    // Fixed steps 8 and 72 are passed here rather than the bias steps read from
                    // the cal data.
                    TxReportStep(builder, 8, 100e6, 3.8e9, 100e6);
                    builder.AppendLine("------------------------------");
                    builder.AppendLine("Dump low power bias step data");
                    TxReportStep(builder, 72, 100e6, 3.8e9, 100e6);
                    builder.AppendLine("------------------------------");
                    
                    RFIO8Logger logger = new RFIO8Logger();
                    logger.CreateLog(@"E:\AlignDataStorage\RFIO8Report.txt", false);
                    logger.Write(builder.ToString(), System.Diagnostics.TraceEventType.Information);
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "Finished RFIO8 cal Report");
                }
                catch (Exception err)
                {
                    PhysicsTrace.TraceException("RFIO8Compensator error creating cal log report", err);
                }
            }
            // A forced read latches the transmit reading and restarts the rate-limit delay, so
            // later transmit corrections start from a real reading.
            m_TxCurrentTempSensorTick = GetTempTickSnapShot(true);
            if (m_CRFSCalibrator != null)
            {
                // whenever any of these get changed in the caldata, ask for the port deltas to be made again
                m_dbChanged = new BasicCalFile.ItemChangedEventHandler(m_CRFSCalibrator.Rfio8DatbaseChangeCallback);
                // Every listed cal item gets the same handler, so a change to any of them makes
                // the calibrator rebuild its results.
                for (int i = 0; i < m_dbChangedItems.Length; i++)
                {
                    BasicCalFile cf = m_calData.GetCalFile(m_dbChangedItems[i]);
                    cf.ItemChanged += m_dbChanged;
                }
                // but do it once now for any already altered items
                m_CRFSCalibrator.Rfio8DatbaseChangeCallback(null,null);
            }
        }

        public override void Dismiss()
        {
            // Handlers are detached with the same delegate Init stored. Because the field is then
            // nulled, a second Dismiss skips this loop, and so does a Dismiss after an Init that
            // had no calibrator.
            if(m_dbChanged != null)
            {
                for(int i = 0; i < m_dbChangedItems.Length; i++)
                {
                    BasicCalFile cf = m_calData.GetCalFile(m_dbChangedItems[i]);
                    if(cf != null)
                        cf.ItemChanged -= m_dbChanged;
                }
                m_dbChanged = null;
            }
            m_RFIO8EepromAccess.DoUnplug();
            // After this GetCalData returns null, and the loss methods need cal data set again
            // before use.
            m_calData = null;
        }

        /// <summary>
        /// This will find the appropriate receive compensation given the instrument state and frequency.
        /// The loss is the path loss, the cable loss, the temperature correction and the
        /// system alignment / preamp corrections added together.
        /// </summary>
        /// <param name="frequency">in Hz</param>
        /// <param name="inputPath">the input path</param>
        /// <param name="mpaPaOn">the MPA preamp state</param>
        /// <param name="fePreampOn">the front end preamp state</param>
        /// <param name="doSysAlignPreAmpCorr">add the system alignment preamp correction</param>
        /// <returns>the loss in dB</returns>
        public double GetRxLoss(double frequency, ExternalSignalInput inputPath, bool mpaPaOn, bool fePreampOn, bool doSysAlignPreAmpCorr)
        {
            double net = 0;
            // An INVALID input path returns 0 dB without touching the cal data.
            if (inputPath != ExternalSignalInput.INVALID)
            {
                // Frequency is truncated to whole kHz, so 1.5e9 Hz becomes 1500000. The path loss
                // uses a fractional table index; the other terms use the kHz value.
                int freqkHz = (int)(frequency / 1e3);
                double freqIndex = m_calData.GetRxFreqTargetIndex(freqkHz);
                double pathLoss = m_calData.GetRxPathLossmDb(freqIndex, inputPath, mpaPaOn);
                double cableLoss = m_calData.GetCableLossmDb(freqkHz);
                double sysPreAmp = 0;
                double paOffAlignment = 0;
                // On this hardware type the PA-off alignment is always added and the system
                // alignment term follows the MPA preamp state, so doSysAlignPreAmpCorr has no
                // effect; other types add only the system alignment term, and only when the caller
                // asks.
                if (m_RFIO8Control.GetRFIO8HwType() == RFIO8Control.Rfio8HwTypeEnum.RFIO8_MAKINEN)
                {
                    paOffAlignment = m_calData.GetMpaPreampOffAlignmDb(freqkHz);
                    if (mpaPaOn)
                        sysPreAmp = m_calData.GetRxSysAlignCorrmDb(freqkHz, inputPath, fePreampOn);
                }
                else 
                {
                    if (doSysAlignPreAmpCorr)
                        sysPreAmp = m_calData.GetRxSysAlignCorrmDb(freqkHz, inputPath, fePreampOn);
                }
                double rxTemp = 0;
                // The receive term uses m_TempSensorTick, the latest rate-limited reading, not the
                // transmit latch.
                if (m_rxTempCompOn)
                {
                    double slope = m_calData.GetRxTempSlope(freqkHz, mpaPaOn);
                    rxTemp = m_calData.GetRxTempCorrection(slope, inputPath, m_TempSensorTick);
                }
                // Every term is in mdB, so the division gives dB: for example 3000 + 500 + 120 mdB
                // gives 3.62 dB.
                net = (pathLoss + cableLoss + rxTemp + sysPreAmp + paOffAlignment) / 1000;
            }
            return net;
        }

        /// <summary>
        /// Returns true if we are to add an amount in a sys align
        /// </summary>
        /// <param name="preampOn"></param>
        /// <param name="mechAtten"></param>
        /// <param name="eAtenBypass"></param>
        /// <returns></returns>
        public bool SysAlignPreAmpCorr(bool preampOn, int mechAtten, bool eAtenBypass)
        {
            // True only when all three hold: preamp on, zero mechanical attenuation and the
            // electronic attenuator bypassed.
            if (preampOn && mechAtten == 0)
            {
                return eAtenBypass;
            }
            return false;
        }

        /// <summary>
        /// Take a new temperature reading. If it has moved far enough, or if forced,
        /// keep it and ask for the port deltas to be made again.
        /// </summary>
        /// <param name="force"></param>
        /// <returns>true if the temperature moved far enough</returns>
        public bool UpdateTxTemperature(bool force)
        {
            // Without force this may return the cached tick from the current 900 delay period.
            ushort tempTick = GetTempTickSnapShot(force);
            // Both sides are promoted to int, so subtracting 6 from a small tick can't wrap.
            // Example: with 100 latched, a reading of 107 or 93 counts as changed, while 106 or 94
            // does not.
            bool changed = tempTick > m_TxCurrentTempSensorTick + 6 || tempTick < m_TxCurrentTempSensorTick - 6;
            if (changed || force)
            {
                // A forced call relatches and triggers the rebuild even for a small change, yet
                // still returns false then.
                m_TxCurrentTempSensorTick = tempTick;
                if (m_CRFSCalibrator != null)
                    m_CRFSCalibrator.Rfio8DatbaseChangeCallback(null, null);
            }
            return changed;
        }

        public void UpdateRxTemperature()
        {
            // Refreshes only m_TempSensorTick, subject to the rate limit; the transmit latch and
            // the calibrator are left alone.
            GetTempTickSnapShot(false);
        }

        public RFIO8CalData GetCalData()
        {
            return m_calData;
        }

        /// <summary>
        /// Get the external amp atten steps given the VSG RFIO form.
        /// This is not for just a frequency change, but for all other changes that
        /// would change the correction needed.  I would include temp comp changes.
        /// </summary>
        /// <param name="result"></param>
        /// <param name="requestedState"></param>
        /// <param name="foundBiasPort"></param>
        public int GetTxResultAndLossmdB(CRFSCalibrationResult result, CWSourceSegmentInfo requestedState, ref int foundBiasPort)
        {
            bool diagTrace = (int)PhysicsTrace.TraceLevel >= VERBOSE_TRACE_LEVEL;
            // GPS-out requests skip bias selection and port balancing, report bias port 0 and
            // leave the attenuator steps in result as they were.
            if (result.UseExternalGpsOut)
            {
                foundBiasPort = 0;
                return GetTxGpsOutResultAndLossmdB(result, requestedState);
            }
            // Frequency truncated to whole kHz for all cal lookups below.
            int freq = (int)(result.Frequency / 1e3);
            double freqIndex = m_calData.GetTxFreqTargetIndex(freq);
            // Starts from the normal bias step, which is replaced only when the requested
            // amplitude is below -50.
            int finalAttenStep = m_calData.GetNormalPowerBiasStep();
            if (result.UserAmplitude < -50)
            {
                // With PB2 the low-power path is flagged and the bias step may rise above the
                // normal one; the flag is cleared again only if the external correction can't be
                // taken up by bias steps.
                if (m_OptionPB2)
                {
                    // if all of the amp corrections are <= 8 dB, then stay low power.
                    double biggestAmp = GetBiggestTxAmpCorrection(requestedState.ExternalTxOutOn, requestedState.ExternalTxAmpCorrection);
                    // With no more than 8 dB of external correction, the plain low-power step is
                    // used.
                    if (biggestAmp <= 8)
                    {
                        finalAttenStep = m_calData.GetLowPowerBiasStep();
                        result.ExternalTxLowPowerPath = true;
                    }
                    else
                    {
                        result.ExternalTxLowPowerPath = true; // tentative - see below
                        int startingFinalAttenStep = finalAttenStep;
                        // find the biggest amp correction delta - which is distance from the biggest amp correction
                        double biggestDelta = GetBiggestDeltaTxAmpCorrection(requestedState.ExternalTxOutOn, requestedState.ExternalTxAmpCorrection, biggestAmp);
                        // The low-power step is converted to dB at 4 steps per dB and reduced by
                        // how far the biggest delta exceeds 8 dB. Example: low-power step 72 and a
                        // 12 dB delta give 18 - 4 = 14 dB, so step 56; the result never goes below
                        // the normal step.
                        if (biggestDelta > 8)
                        {
                            // Find out how many steps we can lose before swapping to low power.
                            int tentativeFinalAttenStep = m_calData.GetLowPowerBiasStep();
                            const double maxDeltaSameBand = 8;
                            double tentativeDoOverhang = (tentativeFinalAttenStep / 4.0) - (biggestDelta - maxDeltaSameBand);
                            int tentativeFinalAttenStepTrunc = (int)(tentativeDoOverhang * 4);
                            finalAttenStep = tentativeFinalAttenStepTrunc;
                            if (finalAttenStep < startingFinalAttenStep)
                            {
                                // never go below the normal power bias step
                                finalAttenStep = startingFinalAttenStep;
                            }
                        }
                        else
                        {
                            finalAttenStep = m_calData.GetLowPowerBiasStep();
                        }

                        // Attenuator loss at the chosen step, from the low-power table, converted
                        // from mdB to dB with a fixed 1 dB added.
                        double lowPowerAttenLoss = m_calData.GetTxAttenLossmDb(freqIndex, 0, finalAttenStep, ExternalSignalInput.INVALID, true) * 0.001 + 1.0;
                        // calculate what the external output would be in low power
                        // and compare it to the low power to high power range.
                        const double LP_TO_HP_RANGE = -10.0;
                        const double AMP_STEPS_PER_DB = 4;
                        double lowPowerExternalAmplitude = result.UserAmplitude + biggestAmp + lowPowerAttenLoss;
                        // If the external output in low power would reach -10 or more, the excess
                        // comes off the bias step at 4 steps per dB. Example: -55 user, 20 dB
                        // biggest correction and 30 dB loss give -5, a 5 dB excess, so 20 steps
                        // come off 56 to give 36; that is kept only if it is not below the normal
                        // step.
                        if (lowPowerExternalAmplitude >= LP_TO_HP_RANGE)
                        {
                            int stepCutForExternal = (int)((lowPowerExternalAmplitude - LP_TO_HP_RANGE) * AMP_STEPS_PER_DB);
                            int finalNoExternal = finalAttenStep - stepCutForExternal;
                            if (finalNoExternal >= startingFinalAttenStep)
                            {
                                // We can actually run low power here with no external amplitude correction bias steps.
                                finalAttenStep = finalNoExternal;
                            }
                            else
                            {
                                // if we can't allow external low power due to bias steps, then we can't run low power
                                result.ExternalTxLowPowerPath = false;
                                
                                // guess we have to recalculate and take the external useramp steps again.
                                lowPowerAttenLoss = m_calData.GetTxAttenLossmDb(freqIndex, 0, finalAttenStep, ExternalSignalInput.INVALID, false) * 0.001 + 1.0;
                                lowPowerExternalAmplitude = result.UserAmplitude + biggestAmp + lowPowerAttenLoss;

                                // The same cut is tried with the normal-power loss. If it would
                                // fall below the normal step the normal step is used, and if the
                                // output is now under -10 the step found above is kept.
                                if (lowPowerExternalAmplitude >= LP_TO_HP_RANGE)
                                {
                                    stepCutForExternal = (int)((lowPowerExternalAmplitude - LP_TO_HP_RANGE) * AMP_STEPS_PER_DB);
                                    finalNoExternal = finalAttenStep - stepCutForExternal;
                                    if (finalNoExternal >= startingFinalAttenStep)
                                    {
                                        finalAttenStep = finalNoExternal;
                                    }
                                    else
                                    {
                                        finalAttenStep = startingFinalAttenStep;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without PB2, up to 10 dB of external correction selects the low-power step.
                    // Only PB1 flags the low-power path, and GetTxComp uses the low-power table
                    // only under PB2.
                    double biggestAmp = GetBiggestTxAmpCorrection(requestedState.ExternalTxOutOn, requestedState.ExternalTxAmpCorrection);
                    if (biggestAmp <= 10)
                    {
                        finalAttenStep = m_calData.GetLowPowerBiasStep();
                        if (m_OptionPB1)
                            result.ExternalTxLowPowerPath = true;
                    }
                }
            }
            // Cable and delta loss depend only on frequency and are added once, to the golden
            // port's loss, in GetTxComp.
            double cableLoss = m_calData.GetCableLossmDb(freq);
            double deltaLoss = m_calData.GetTxDeltaLossmDb(freq);
            double sysLoss = (cableLoss + deltaLoss);

            // Must run before GetTxComp, which reads m_tempCompmDb for each port.
            UpdateTempCompArray(result, freq, m_tempCompmDb, diagTrace);

            double closestRangeGp = 0;
            int net = 0;
            
            // As a first shot, try for the bias port...
            net = GetTxComp(result, requestedState, finalAttenStep, sysLoss, freqIndex, diagTrace, 
                ref foundBiasPort, ref closestRangeGp);
            // If the worst port is more than 200 mdB from the golden port, bias steps one to three
            // higher are tried, stopping at the first under 200 mdB. If the original step was
            // still better, GetTxComp runs again at it so the steps in result and foundBiasPort
            // match that step; closestRangeGp ends holding the error of the step left in result.
            if (closestRangeGp > 200)
            {
                // can we see if adding a bit bias helps the balance?
                double newParceComp = 0;
                for (int i = 1; i < 4; i++)
                {
                    net = GetTxComp(result, requestedState, finalAttenStep + i, sysLoss, freqIndex, diagTrace,
                        ref foundBiasPort, ref newParceComp);
                    if (newParceComp < 200)
                        break;
                }
                if (closestRangeGp < newParceComp)
                    net = GetTxComp(result, requestedState, finalAttenStep, sysLoss, freqIndex, diagTrace, 
                        ref foundBiasPort, ref newParceComp);
                closestRangeGp = newParceComp;
            }

            // OK, just set the off steps in case they get left at last valid..
            for (int i = 0; i < MAX_PORTS; i++)
            {
                // Off ports take the step of a nearby on port from GetTxOffStep instead of the
                // bias step GetTxComp gave them.
                if (!result.ExternalTxOutOn[i])
                {
                    result.ExternalTxAttenStep[i] = GetTxOffStep(i, result);
                }
            }
            return net;
        }

        public int GetTxGpsOutResultAndLossmdB(CRFSCalibrationResult result, CWSourceSegmentInfo requestedState)
        {
            // Sum of the GPS-out attenuator loss and the cable loss at the truncated kHz
            // frequency, truncated to whole mdB; no port steps are computed.
            int freq = (int)(result.Frequency / 1e3);
            double gpsAttenuatorLoss = m_calData.GetTxGpsOutAttenLossmDb(freq);
            double cableLoss = m_calData.GetCableLossmDb(freq);
            double sysLoss = (gpsAttenuatorLoss + cableLoss);
            return (int) sysLoss;
        }
        private static double GetBiggestTxAmpCorrection(bool[] externalTxOn, double[] externalTxAmpCorrection)
        {
            // Starts at 0, so all-negative corrections, all ports off or a null array give 0;
            // ports past the end of externalTxOn count as off.
            double biggestAmpCorrection = 0;
            if (externalTxAmpCorrection != null)
            {
                int numPorts = externalTxAmpCorrection.Length;
                for (int i = 0; i < numPorts; i++)
                {
                    if (GetFromArraySafely(externalTxOn, i, false) && externalTxAmpCorrection[i] > biggestAmpCorrection)
                        biggestAmpCorrection = externalTxAmpCorrection[i];
                }
            }
            return biggestAmpCorrection;
        }

        private static double GetBiggestDeltaTxAmpCorrection(bool[] externalTxOn, double[] externalTxAmpCorrection, double biggestLoss)
        {
            // Largest absolute distance of any on port from biggestLoss, or 0 if none is on.
            // Example: biggest 20 with on ports at 20, 12 and 5 gives 15.
            double biggestAmpCorrectionDelta = 0;
            if (externalTxAmpCorrection != null)
            {
                int numPorts = externalTxAmpCorrection.Length;
                for (int i = 0; i < numPorts; i++)
                {
                    if (GetFromArraySafely(externalTxOn, i, false))
                    {
                        double delta = Math.Abs(biggestLoss - externalTxAmpCorrection[i]);
                        if (delta > biggestAmpCorrectionDelta)
                            biggestAmpCorrectionDelta = delta;
                    }
                }
            }
            return biggestAmpCorrectionDelta;
        }

        private static bool GetFromArraySafely(bool[] valueArray, int index, bool defaultValue)
        {
            // A null array, or an index at or past its end, reads as defaultValue, so a short
            // on-array treats its trailing ports as off.
            bool returnValue = defaultValue;
            if (valueArray != null && index < valueArray.Length)
                returnValue = valueArray[index];
            return returnValue;
        }
        private ushort GetTempTickSnapShot(bool force)
        {
            // Reads the hardware only when forced or when the previous 900 delay has run out, then
            // restarts the delay; otherwise the cached tick is returned.
            if (force || m_DelayTimer.DelayDone())
            {
                m_TempSensorTick = m_RFIO8PwrDetector.GetPort0TempSensorAdcTick();
                m_DelayTimer.SetDelay(900);
            }
            return m_TempSensorTick;
        }

        private void UpdateTempCompArray(CRFSCalibrationResult result, int frequencykHz, double[] tempCompmDb, bool diagTrace)
        {
            // Uses the latched transmit reading, so the correction changes only after
            // UpdateTxTemperature relatches. Off ports, and disabled compensation, get 0 so they
            // add nothing in GetTxComp. result.ExternalTxOutOn must hold at least MAX_PORTS
            // entries.
            if (m_txTempCompOn)
            {
                // move the slope fetching out to move one-off process.
                double slope = m_calData.GetTxTempSlope(frequencykHz);
                for (int i = 0; i < MAX_PORTS; i++)
                {
                    bool portOn = result.ExternalTxOutOn[i];
                    if (portOn)
                    {
                        double tempComp = m_calData.GetTxTempCorrection(slope, i, m_TxCurrentTempSensorTick);
                        tempCompmDb[i] = tempComp;
                        if (diagTrace)
                            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, String.Format(" RFIO8 temp comp path {0}: {1}", i, tempComp));
                    }
                    else
                        tempCompmDb[i] = 0;
                }
            }
            else
            {
                for (int i = 0; i < MAX_PORTS; i++)
                {
                    tempCompmDb[i] = 0;
                }
            }
        }
        /// <summary>
        /// Calculate port compensation
        /// </summary>
        /// <param name="result"></param>
        /// <param name="requestedState"></param>
        /// <param name="biasAttenStep"></param>
        /// <param name="sysLossmDb"></param>
        /// <param name="freqIndex"></param>
        /// <param name="diagTrace"></param>
        /// <param name="foundBiasPort"></param>
        /// <param name="biggestError"></param>
        /// <returns></returns>
        private int GetTxComp(CRFSCalibrationResult result, CWSourceSegmentInfo requestedState, int biasAttenStep, double sysLossmDb, double freqIndex, bool diagTrace, ref int foundBiasPort, ref double biggestError)
        {
            System.Diagnostics.TraceEventType traceLevel = System.Diagnostics.TraceEventType.Warning;
            biggestError = 0;
            // The low-power loss table is used only with PB2 and a flagged low-power path.
            bool isLowPower = m_OptionPB2 ? result.ExternalTxLowPowerPath : false;
            

            // figure out the biggest loss in the bias path and call it the golden path.
            // try to get all ports to show the same system loss by adjusting individual steps.
            double biggestLoss = 0;
            int goldenPath = -1; // no path has externaltxout on
            int port;
            // First pass: every port gets the bias step, and each on port's loss (correction in
            // mdB plus attenuator loss plus temperature term) is stored. The largest becomes the
            // golden port, the lowest-numbered one on a tie.
            for(port = 0; port < MAX_PORTS; port++)
            {
                result.ExternalTxAttenStep[port] = biasAttenStep;

                if(result.ExternalTxOutOn[port])
                {
                    double externalAmpCorrection = requestedState.GetExternalTxAmpCorrection(port) * 1000.0;
                    double attenuatorLossmdB = m_calData.GetTxAttenLossmDb(freqIndex, port, biasAttenStep, requestedState.ExternalInputHint, isLowPower);
                    double portLoss = externalAmpCorrection + attenuatorLossmdB + m_tempCompmDb[port];
                    m_biasLoss[port] = portLoss;
                    
                    if(goldenPath < 0 || portLoss > biggestLoss)
                    {
                        goldenPath = port;
                        biggestLoss = portLoss;
                    }
                }
                else
                    m_biasLoss[port] = 0;
            }
            // With every port off, port 0 is golden with its stored loss of 0, so the return is
            // the system loss alone.
            if(goldenPath < 0)
            {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Warning, "RFIO8 all tx paths are off...");
                goldenPath = 0;
            }

            double goldenPortOffset = requestedState.GetExternalTxAmpCorrection(goldenPath);
            double goldenPortLoss = m_biasLoss[goldenPath];
            // The returned loss is the golden port's total plus cable and delta loss, truncated to
            // int mdB.
            double fakeSystemLoss = goldenPortLoss + sysLossmDb;

            if (diagTrace)
                PhysicsTrace.Trace(traceLevel, String.Format("RFIO8 goldenpath: {0}, PathLossmdB: {1}", goldenPath, fakeSystemLoss));

            // calculate the step for each port that brings its loss
            // closest to the loss of the golden port
            for(port = 0; port < MAX_PORTS; port++)
            {
                double deltafromGolden = 0;
                if (result.ExternalTxOutOn[port])
                {
                    if (port == goldenPath)
                        result.ExternalTxAttenStep[port] = biasAttenStep;
                    else
                    {
                        // do in mDB
                        double externalAmpCorrection = requestedState.GetExternalTxAmpCorrection(port) * 1000.0;
                        // The search starts one below the bias step and moves up, keeping the step
                        // closest to the golden loss. A non-improving step above golden counts as
                        // a glitch, and the second glitch ends the search; non-improving steps
                        // below golden don't stop it. Example: golden 30000 with losses 29000,
                        // 29800, 30300, 30900 keeps 29800 (delta 200), then stops after 30300 and
                        // 30900.
                        int newBestAttenStep = biasAttenStep - 1;
                        deltafromGolden = 999999.0;
                        int glitchCounter = 0;
                        for (int testStep = biasAttenStep - 1; testStep < MAX_ATTEN_STEPS; testStep++)
                        {
                            double attenuatorLossmDB = m_calData.GetTxAttenLossmDb(freqIndex, port, testStep, requestedState.ExternalInputHint, isLowPower);
                            double testLoss = attenuatorLossmDB + externalAmpCorrection + m_tempCompmDb[port];
                            double newDelta = goldenPortLoss - testLoss;
                            double newAbsDelta = Math.Abs(newDelta);
                            if (newAbsDelta >= deltafromGolden)
                            {
                                // we are going in the wrong direction
                                if (newDelta < 0)
                                {
                                    // if this direction loses us twice, stop looking
                                    glitchCounter++;
                                    if (glitchCounter > 1)
                                        break;
                                }
                                // else just keep looking for a better delta
                            }
                            else
                            {
                                newBestAttenStep = testStep;
                                deltafromGolden = newAbsDelta;
                            }
                        }
                        result.ExternalTxAttenStep[port] = newBestAttenStep;
                    }
                    // The golden port contributes 0, so biggestError ends as the worst on-port
                    // distance, which the caller compares to 200 mdB.
                    if (deltafromGolden > biggestError)
                        biggestError = deltafromGolden;

                    if (diagTrace)
                        PhysicsTrace.Trace(traceLevel, String.Format(" RFIO8 path {0}: step = {1}. delta {2}", port, result.ExternalTxAttenStep[port], deltafromGolden));
                }
            }
            foundBiasPort = goldenPath;
            return (int)fakeSystemLoss;
        }

        // Helper function to find a neighbouring port that's on
        // and hope the resulting cal data is roughly the same
        private int GetTxOffStep(int port, CRFSCalibrationResult result)
        {
            // a,b,c port cross reference
            int[] crossReferenceA = { 1, 0, 3, 2, 5, 4, 7, 6 };
            int[] crossReferenceB = { 2, 2, 0, 0, 6, 6, 4, 4 };
            // Fallback order for an off port: its pair partner (0-1, 2-3, 4-5, 6-7), then the
            // other pair in its group of four, then the other group in port order, and finally the
            // low-power bias step. Example for port 5: 4, then 6 and 7, then 0 to 3.
            int port2 = crossReferenceA[port];
            if (result.ExternalTxOutOn[port2])
                return result.ExternalTxAttenStep[port2];
            port2 = crossReferenceB[port];
            if (result.ExternalTxOutOn[port2])
                return result.ExternalTxAttenStep[port2];
            port2++;
            if (result.ExternalTxOutOn[port2])
                return result.ExternalTxAttenStep[port2];

            // hail mary - pick any other port
            port2 = port < MAX_PORTS / 2 ? MAX_PORTS / 2 : 0;
            if (result.ExternalTxOutOn[port2])
                return result.ExternalTxAttenStep[port2];
            port2++;
            if (result.ExternalTxOutOn[port2])
                return result.ExternalTxAttenStep[port2];
            port2++;
            if (result.ExternalTxOutOn[port2])
                return result.ExternalTxAttenStep[port2];
            port2++;
            if (result.ExternalTxOutOn[port2])
                return result.ExternalTxAttenStep[port2];

            return m_calData.GetLowPowerBiasStep();
        }

        #region Test and Report functions
        /// <summary>
        /// Append a frequency vs. bias port, port deltas and steps table to the report.
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="userAmp"></param>
        /// <param name="startFreq"></param>
        /// <param name="stopFreq"></param>
        /// <param name="stepFreq"></param>
        /// <param name="portDeltaType"></param>
        private void TxReport(System.Text.StringBuilder builder, double userAmp, double startFreq, double stopFreq, double stepFreq, int portDeltaType)
        {
            //get switch box info
            CWSourceSegmentInfo info = new CWSourceSegmentInfo();
            CRFSCalibrationResult result = new CRFSCalibrationResult();

            info.UseExternalSwitchBox = true;
            // All eight ports are on, with corrections of 0 or 0.5 dB per port index, so port 7
            // gets 3.5 dB.
            info.ExternalTxOutOn = new bool[8] { true, true, true, true, true, true, true, true };
            info.ExternalTxAmpCorrection = new double[8];
            for (int i = 0; i < 8; i++)
                if (portDeltaType == 1)
                {
                    info.ExternalTxAmpCorrection[i] = .5 * i;
                }
                else
                {
                    info.ExternalTxAmpCorrection[i] = 0;
                }
            result.SetExternalSwitchDefault(info);
            result.Frequency = 1e9;
            result.UserAmplitude = userAmp;
            builder.AppendLine("Frequency,bias port,Delta0,Delta1,Delta2,Delta3,Delta4,Delta5,Delta6,Delta7,step0,step1,step2,step3,step4,step5,step6,step7");
            // The loop includes stopFreq. For each frequency GetTxResultAndLossmdB sets the steps
            // and the bias port, and each port's delta from the bias port is then recomputed from
            // the normal-power table without temperature terms.
            for (double freq = startFreq; freq <= stopFreq; freq += stepFreq)
            {
                result.Frequency = freq;
                int foundPath = 0;
                GetTxResultAndLossmdB(result, info, ref foundPath);
                int freqkHz = (int)(result.Frequency / 1e3);
                double freqIndex = m_calData.GetTxFreqTargetIndex(freqkHz);

                double externalAmpCorrection_mDB = info.GetExternalTxAmpCorrection(foundPath) * 1000.0;
                double attenuatorLossmDB = m_calData.GetTxAttenLossmDb(freqIndex, foundPath, result.ExternalTxAttenStep[foundPath], ExternalSignalInput.INVALID, false);
                // The bias port's own column stays 0, and the other deltas are written truncated
                // to whole mdB.
                double diamond_power = externalAmpCorrection_mDB + attenuatorLossmDB;

                builder.AppendFormat("{0}, {1}, ", freq, foundPath);
                for (int i2 = 0; i2 < RFIO8Compensator.MAX_PORTS ; i2++)
                {
                    double deltadB = 0;
                    if (i2 != foundPath)
                    {
                        externalAmpCorrection_mDB = info.GetExternalTxAmpCorrection(i2) * 1000.0;
                        attenuatorLossmDB = m_calData.GetTxAttenLossmDb(freqIndex, i2, result.ExternalTxAttenStep[i2], ExternalSignalInput.INVALID, false);
                        double diamond_power2 = externalAmpCorrection_mDB + attenuatorLossmDB;
                        deltadB = diamond_power - diamond_power2;
                    }
                    builder.AppendFormat("{0}, ", (int)deltadB);
                }
                for (int a = 0; a < MAX_PORTS; a++)
                {
                    builder.AppendFormat("{0}, ", result.ExternalTxAttenStep[a]);
                }
                builder.AppendLine("");
            }
        }

        /// <summary>
        /// This appends to the report.
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="step"></param>
        /// <param name="startFreq"></param>
        /// <param name="stopFreq"></param>
        /// <param name="stepFreq"></param>
        private void TxReportStep(System.Text.StringBuilder builder, int step, double startFreq, double stopFreq, double stepFreq)
        {
            // One row per frequency, stopFreq included, with each port's raw attenuator loss in
            // mdB at the fixed step from the normal-power table.
            for (double freq = startFreq; freq <= stopFreq; freq += stepFreq)
            {
                // write frequency
                builder.AppendFormat("{0}, ", freq);

                int freqkHz = (int)(freq / 1e3);
                double freqIndex = m_calData.GetTxFreqTargetIndex(freqkHz);

                for (int i2 = 0; i2 < RFIO8Compensator.MAX_PORTS; i2++)
                {
                    double attenuatorLossmDB = m_calData.GetTxAttenLossmDb(freqIndex, i2, step, ExternalSignalInput.INVALID, false);
                    builder.AppendFormat("{0}, ", attenuatorLossmDB);
                }
                // open line
                builder.AppendLine("");
            }
        }
        
        #endregion 
    }
}
