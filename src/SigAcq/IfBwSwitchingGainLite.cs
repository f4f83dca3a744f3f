/*
 * Measures and caches a gain-error correction for IQ acquisitions, keyed by the resolution
 * bandwidth, AIF route, dither mode and variable-attenuator setting in effect. Bind pulls the
 * hardware objects from the hardware manager. getGainError looks up the key in m_SavedGains; when
 * the record has expired, it routes the 22.5 MHz comb calibrator through the RF front end, runs
 * the inherited measurement, and stores the resulting delta. Every front-end, attenuator,
 * calibrator, synthesizer, second-LO, digital-IF and tracking-generator setting that could change
 * is captured first and written back in a finally block, so the user's configuration survives both
 * success and exceptions.
 */
using System;
using System.Collections;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.Parameter;
using HADS;
using HadsCore;

namespace HADS.SigAcq
{
    /// <summary>
    /// Keeps its own cache of deltas, separate from the base class's, and wraps the inherited IQ
    /// gain measurement with RF-path setup and restore.
    /// </summary>
    public class IfBwSwitchingGainLite : IfBwSwitchingGain
    {
        private SacqIQGenerator m_IQGenerator;
        private SAAifSignalRoute m_AifSignalRoute;
        private AlignmentSequenceGenerator m_SequenceGenerator;
        private GainCompensator m_GainCompensator;
        private IFFreqRespCompensator m_IFFreqRespCompensator;
        private RFCalInputSwitch m_RFCalInputSwitch;
        private SAFrontEndLite m_FrontEnd;
        private CalSignalsLite m_CalSignal;
        private SynergyVCOSynthesizer m_synthSynergyVCO;
        private DoubleVCOLiteSynthesizer m_synthDoubleVCO;
        private Gain m_MechAtt;
        private Gain m_ElecAtt;
        private ToronadoDigitalIf m_Dif;
        private SecondLO m_SecondLO;
        private Hashtable m_SavedGains;
        private TrackingGeneratorLite m_TrackingGeneratorLite;
        /// <summary>
        /// Interval handed to each new BandwidthInfo record, which decides that record's Expired
        /// state; here it is ten minutes.
        /// </summary>
        private readonly TimeSpan sm_AlignInterval = new TimeSpan(0, 10, 0);

        public IfBwSwitchingGainLite()
        {
            m_SavedGains = new Hashtable();
            m_AmplitudeDelta = 0.1;
        }



        /// <summary>
        /// Each lookup uses an "as" cast, so a missing or differently typed device leaves the field
        /// null; only m_SecondLO and m_TrackingGeneratorLite are null-checked before use. The
        /// "Synthesizer" entry is cast to both synthesizer types, and getGainError falls back to
        /// the DoubleVCO field whenever the SynergyVCO cast fails.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_AifSignalRoute = hwMgr.GetHardware("AifSignalRoute") as SAAifSignalRoute;
            m_IQGenerator = hwMgr.GetHardware("SacqIQGenerator") as SacqIQGenerator;
            m_SequenceGenerator = hwMgr.GetHardware("SequenceGenerator") as AlignmentSequenceGenerator;
            m_GainCompensator = hwMgr.GetHardware("GainCompensator") as GainCompensator;
            m_IFFreqRespCompensator = hwMgr.GetHardware("IFFreqRespCompensator") as IFFreqRespCompensator;
            
            m_RFCalInputSwitch = hwMgr.GetHardware("RFCalInputSwitch") as RFCalInputSwitch;
            m_FrontEnd = hwMgr.GetHardware("FrontEnd") as SAFrontEndLite;
            m_CalSignal = hwMgr.GetHardware("CalSignals") as CalSignalsLite;
            m_synthSynergyVCO = hwMgr.GetHardware("Synthesizer") as SynergyVCOSynthesizer;
            m_synthDoubleVCO = hwMgr.GetHardware("Synthesizer") as DoubleVCOLiteSynthesizer;
            m_MechAtt = hwMgr.GetHardware("MechAttenuator") as Gain;
            m_ElecAtt = hwMgr.GetHardware("ElecAttenuator") as Gain;
            m_Dif = hwMgr.GetHardware("ToronadoDigitalIf") as ToronadoDigitalIf;
			m_SecondLO = hwMgr.GetHardware("SecondLO") as SecondLO;
            m_TrackingGeneratorLite = hwMgr.GetHardware("TrackingGenerator") as TrackingGeneratorLite;

            base.Bind(hwMgr);
        }

        /// <summary>
        /// Empties this class's cache before the base class's, so every key here starts again from
        /// a new BandwidthInfo record.
        /// </summary>
        public override void Clear()
        {
            m_SavedGains.Clear();
            base.Clear();
        }


        public override double getGainError(AbortHandler abortHandler)
        {
            // The current IQ configuration and AIF path settings form the cache key; the int cast
            // truncates the attenuator value to whole dB, so 6.9 dB and 6.0 dB share a key.
            SacqIQConfig IQConfig = m_IQGenerator.CurrentConfig as SacqIQConfig;
            SacqIQResult IQResult = (SacqIQResult)m_IQGenerator.CurrentResult;
            ADCDitherMode Dither = m_AifSignalRoute.AifDitherMode;
            AifSignalRouteEnums.AifSignalRouteSelectEnum Route = m_AifSignalRoute.AifSignalRoute;
            int aifVarAttenInDB = (int)m_AifSignalRoute.AifVarAttenInDB;

            // The key's bandwidth is what PreviewIfBandwidth returns for the current
            // configuration's bandwidth, type, sample time and rate settings, not the raw IfBw
            // value.
            double rbw = m_IQGenerator.PreviewIfBandwidth(IQConfig.IfBw, IQConfig.SampleTime, IQConfig.IfBwType, IQConfig.IfWideMax, IQConfig.IFType, IQConfig.ArbitrarySampleRate);
            IfBwSwitchingGain.HashtableKey hashKey = new IfBwSwitchingGain.HashtableKey(rbw, Route, Dither, aifVarAttenInDB);
            SnapshotAlignment.BandwidthInfo info = (SnapshotAlignment. BandwidthInfo)
                m_SavedGains[hashKey];
            // A key with no entry gets a new record, which is written into m_SavedGains only after
            // a measurement attempt, whether that attempt succeeds or throws.
            if (info == null)
            {
                info = new SnapshotAlignment.BandwidthInfo(sm_AlignInterval);
            }

            // Only an expired record leads to hardware changes; otherwise the cached Delta is
            // returned untouched.
            if (info.Expired)
            {
                // Captures every setting that this block or base.getGainError may change; the
                // sequence generator and InvQ are restored even though this method never sets
                // them.
                AlignmentSequenceGenerator.AlignmentSequenceTypes currentSequence = m_SequenceGenerator.AlignmentSequence;
                bool currentEnable = m_SequenceGenerator.EnableAlignmentSequence;
                BasicSwitch.PositionEnum currentCalInput = m_RFCalInputSwitch.SwitchPosition;
                SAFrontEndLite.FETGCalSelectEnum currentCalInp = m_FrontEnd.CalInputRoute;
                MixFreqBandRouteSelectEnum currentBand = m_FrontEnd.MixFreqBandRoute;
                FESignalRoute.PreampRouteSelectEnum currentPre = m_FrontEnd.PreampRoute;
                FESignalRoute.ElecAttenRouteSelectEnum currentElecAttenInput = m_FrontEnd.ElecAttenRoute;
				double currentElecAtten = m_ElecAtt.CurrentValueInDB;
                CalSignals.CalSignalTypes calType = m_CalSignal.CalSignalSelection;
				uint invQ = m_Dif.InvQ;
                // save synthesizer state
                if (m_synthSynergyVCO != null)
                {
                    m_synthSynergyVCO.SaveSynthesizerState();
                }
                else
                {
                    // With no SynergyVCO synthesizer bound, this line dereferences
                    // m_synthDoubleVCO directly, so one of the two casts in Bind must have
                    // succeeded.
                    m_synthDoubleVCO.SaveSynthesizerState();
                }
                bool calSignalState = m_CalSignal.CalSignalState;

                double currentMechAtten = m_MechAtt.CurrentValueInDB;
                // Band and attenuation are saved only while the internal generator is on with RF
                // enabled; otherwise these placeholders stand, and the finally block writes values
                // back only if that condition holds again.
                uint tgAtten = 0;
                TrackingGeneratorEnums.FrequencyBandEnum tgBand = TrackingGeneratorEnums.FrequencyBandEnum.RFBand0;
                if (m_TrackingGeneratorLite != null && m_TrackingGeneratorLite.InternalTGState && m_TrackingGeneratorLite.InternalTGRFOn)
                {
                    tgBand = m_TrackingGeneratorLite.FrequencyBand;
                    tgAtten = (uint)m_TrackingGeneratorLite.AttenuatorValue;
                }
                try
                {
                    // setup align state
                    m_RFCalInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;//RF cal input
                    m_FrontEnd.CalInputRoute =
                        SAFrontEndLite.FETGCalSelectEnum.CalInput; //RF cal input
                    // Bypassing the preamp and the electronic attenuator, forcing band 0 and
                    // setting 10 dB of mechanical attenuation gives the calibrator a fixed path to
                    // the IF.
                    m_FrontEnd.PreampRoute = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
                    m_FrontEnd.MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;
                    m_MechAtt.CurrentValueInDB = 10;
                    m_FrontEnd.ElecAttenRoute = FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenBypass ;
                    m_ElecAtt.CurrentValueInDB = 0;

                    m_CalSignal.CalSignalSelection = CalSignals.CalSignalTypes.Cal22pt5MHzComb;
                    m_CalSignal.CalSignalState = true;
                    if (m_synthSynergyVCO != null)
                    {
                        // BandLock and LOBandLock are set to -1 and TGState is cleared before
                        // tuning to 22.5 MHz, the comb calibrator's frequency. The same steps are
                        // repeated for whichever synthesizer type is bound.
                        m_synthSynergyVCO.BandLock = -1;
                        m_synthSynergyVCO.LOBandLock = -1;
                        m_synthSynergyVCO.TGState = false;
                        m_synthSynergyVCO.Tune(22.5e+6);
                    }
                    else
                    {
                        m_synthDoubleVCO.BandLock = -1;
                        m_synthDoubleVCO.LOBandLock = -1;
                        m_synthDoubleVCO.TGState = false;
                        m_synthDoubleVCO.Tune(22.5e+6);
                    }
                    
                    // Program the Second LO to 3.625 GHz
                    if (m_SecondLO != null)
                    {
                        const double secondLo = 3.625e+9;
                        m_SecondLO.SetupSecondLOFreq(secondLo);
                    }

                    if (m_TrackingGeneratorLite != null && m_TrackingGeneratorLite.InternalTGState && m_TrackingGeneratorLite.InternalTGRFOn)
                    {
					    // An active internal tracking generator is moved to band 0 with its
					    // attenuator at 50 while the measurement runs.
					    m_TrackingGeneratorLite.FrequencyBand = TrackingGeneratorEnums.FrequencyBandEnum.RFBand0;
                        m_TrackingGeneratorLite.AttenuatorValue = 50;
                    }
                    
                    // do main calibration
                    info.Delta = base.getGainError(abortHandler);

                    // save stats & timestamp
                    m_SavedGains[hashKey] = info;
                    info.StampTime();
                } 

                catch (Exception)
                {
					// On failure, a zero delta is cached with its time reset instead of stamped.
					// The rethrown exception propagates only after the finally block has restored
					// the hardware.
					info.Delta = 0.0;
					m_SavedGains[hashKey] = info;
					info.ResetTime();
                    
                    throw;
                }                
                finally
                {
                    // restore align state
                    m_SequenceGenerator.AlignmentSequence = currentSequence;
                    m_SequenceGenerator.EnableAlignmentSequence = currentEnable;
                    m_RFCalInputSwitch.SwitchPosition = currentCalInput;
                    m_FrontEnd.CalInputRoute = currentCalInp;
                    m_FrontEnd.PreampRoute = currentPre;
                    m_FrontEnd.MixFreqBandRoute = currentBand;
                    m_MechAtt.CurrentValueInDB = currentMechAtten;
                    m_FrontEnd.ElecAttenRoute = currentElecAttenInput;
                    m_ElecAtt.CurrentValueInDB = currentElecAtten;
                    m_CalSignal.CalSignalState = calSignalState;
                    m_CalSignal.CalSignalSelection = calType;
                    // re-select synthesizer mode
                    if (m_synthSynergyVCO != null)
                    {
                        // Recalling the saved synthesizer state undoes the band locks, TGState and
                        // the 22.5 MHz tune.
                        m_synthSynergyVCO.RecallSynthesizerState();
                    }
                    else
                    {
                        m_synthDoubleVCO.RecallSynthesizerState();
                    }

                    // Restore the Second LO to its original frequency
                    if (m_SecondLO != null)
                    {
                        // The second LO goes back to the variable frequency held in the
                        // synthesizer's first segment entry, which is read after the recall above.
                        double fc;
                        if (m_synthSynergyVCO != null)
                        {
                            fc = m_synthSynergyVCO.m_SegmentsInfo[0].VariableSecondLOFreq;
                        }
                        else
                        {
                            fc = m_synthDoubleVCO.m_SegmentsInfo[0].VariableSecondLOFreq;
                        }
                        m_SecondLO.SetupSecondLOFreq(fc);
                    }

					m_Dif.InvQ = invQ;

                    // The condition is checked again at restore time; if the generator was turned
                    // off during the measurement, the saved band and attenuation are not written
                    // back.
                    if (m_TrackingGeneratorLite != null && m_TrackingGeneratorLite.InternalTGState && m_TrackingGeneratorLite.InternalTGRFOn)
                    {
                        m_TrackingGeneratorLite.FrequencyBand = tgBand;
                        m_TrackingGeneratorLite.AttenuatorValue = (int)tgAtten;
                    }
                }
            }

            return info.Delta;
        }

        /// <summary>
        /// Clears UseSettled on the trigger configuration of the IQ alignment acquisition it is
        /// given.
        /// </summary>
        public override void AdjustSettingInAcq(SacqIQConfig alignConfig)
        {
          alignConfig.TriggerConfig.UseSettled = false;
        }
    }
}
