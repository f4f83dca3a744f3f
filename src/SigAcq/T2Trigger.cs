/*
 * Extends the Toronado trigger path with wideband burst and frequency-mask triggers, each of which
 * borrows a shared card cage trigger line, and sends other trigger types through the DIF trigger,
 * the receiver trigger mux or the base class according to the configured control route. Bind must
 * run before SetupTrigger: it fetches the hardware objects, binds the receiver latches and
 * subscribes to the swept trigger latency calibration file. SetupTrigger first clears leftover
 * burst or mask state, then temporarily rewrites the trigger type to the borrowed card cage line
 * and restores it afterwards. ShutdownTrigger releases borrowed lines, and GetSweptTriggerLatency
 * reads offsets from a table that calibration change events keep current.
 */
using System;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.Physics.Timing;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS.SigAcq
{
    /// <summary>
    /// Introduces WBBurst trigger configuration.
    /// </summary>
    public class T2Trigger : ToronadoTrigger
    {

        public T2Trigger()
            : base()
        {
            m_IsWBBurstTrig = false;
            m_IsFMTTrig = false;
            // Entries stay 0 until the calibration file reports a change for that row, because the
            // change handler is the only writer.
            m_TriggerLatencies = new double[SweptTriggerLatencyTableLen];
        }

        /// <summary>
        /// Determines if WBBurstTrigger is used
        /// </summary>
        public bool IsWBBurstTrig
        {
            get { return m_IsWBBurstTrig; }
        }

        /// <summary>
        /// Card cage trigger line used by the WBBurst trigger
        /// </summary>
        public SharedCardCageTrigger WBBurstTrigLine
        {
            // Holds the line from the most recent burst setup request, and ClearWBBurstTrigger
            // does not reset it.
            get { return m_WBBurstTrigLine; }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            // Each lookup uses as, so a missing or differently typed object leaves the field null.
            // SetupWBBurstTrigger does nothing unless both the burst trigger and the IF mux route
            // are present.
            m_WBBurstTrigger = hwMgr.GetHardware("RFBurstTrigger")
                as RFBurstTrigger;
            m_IFMuxSignalRoute = hwMgr.GetHardware("IFMuxSignalRoute")
                as IFMuxSignalRoute;
            m_ReceiverApi = hwMgr.GetHardware("T2ReceiverApiWrapper")
                as ReceiverApiWrapper;
            m_B2TriggerOutRouter = hwMgr.GetHardware("B2TriggerOutRouter")
                as B2TriggerOutRouter;
            m_SharedTrigMgr = SharedTriggerManager.Instance;
            // ml_RxTrig1Sel is bound unconditionally. The integration sweep latch is optional and
            // is bound only when it exists.
            ml_RxTrig1Sel.Bind(hwMgr);
            if (ml_RxIntSwpSel != null)
            {
                ml_RxIntSwpSel.Bind(hwMgr);
            }

            // keep m_TriggerLatencies up to date with the latency cal file
            BasicCalFile f = AlignDataFactory.Instance.GetCalFile("SweptTriggerLatency") as BasicCalFile;
            // Without the calibration file no handler is attached, and every latency stays 0.
            if (f != null)
            {
                f.ItemChanged += new BasicCalFile.ItemChangedEventHandler(SweptTriggerLatencyRowChanged);
            }
        }

        /// <summary>
        /// overrides base class trigger setup
        /// </summary>
        public override bool SetupTrigger(SacqTriggerConfig trigger, AbortHandler abortHandler)
        {
            // Starts false, so a control route that no inner switch matches returns false. Video
            // triggers off card cage trigger 1 and the FeldsparReceiver route in the default
            // branch return true without touching any hardware.
            bool retVal = false;

            // Do special setup for WBBurst triggers
            if (trigger.TriggerType != TriggerSource.WbBurst &&
                (trigger.TriggerType != TriggerSource.PeriodTrigger ||
                trigger.FrameSyncMode != PeriodTrigSyncSource.RfBurst))
            {
                // Burst state is kept for a WbBurst trigger and for a period trigger synced to RF
                // burst. Any other type tears down a burst trigger left active by an earlier call.
                ClearWBBurstTrigger(trigger);
            }

            // Do special setup for FrequencyMaskBased triggers
            if (trigger.TriggerType != TriggerSource.FrequencyMaskBasedTrigger)
            {
                ClearFMTTrigger(trigger);
            }

            // Do special setup for ZeroSpan with receiver driving integration trigger
            if ((ml_RxIntSwpSel != null) && (ml_RxIntSwpSel.Bound))
            {
                // True writes latch value 1 directly. False goes through the bool overload, which
                // writes 0, so value 2 is never chosen from here.
                if (trigger.RxDrivesIntSwp)
                {
                    // intSwp driven by the receiver
                    RouteIntSwpFromReceiver(1);
                }
                else
                {
                    RouteIntSwpFromReceiver(trigger.RxDrivesIntSwp);
                }
            }

            switch (trigger.TriggerType)
            {
                case TriggerSource.WbBurst:
                    SetupWBBurstTrigger(trigger);

                    // The type is swapped to the matching card cage trigger so the route setup
                    // below programs that line, and it is set back to WbBurst afterwards. If no
                    // line was obtained, the type stays WbBurst and m_IsWBBurstTrig is not set.
                    switch (m_WBBurstTrigLine)
                    {
                        case SharedCardCageTrigger.TRIG_1:
                        case SharedCardCageTrigger.CardCageTrigger1:
                            trigger.TriggerType = TriggerSource.CardCageTrigger1;
                            m_IsWBBurstTrig = true;
                            break;

                        case SharedCardCageTrigger.TRIG_2:
                        case SharedCardCageTrigger.CardCageTrigger2:
                            trigger.TriggerType = TriggerSource.CardCageTrigger2;
                            m_IsWBBurstTrig = true;
                            break;
                    }

                    // Only the two Toronado routes are handled here; any other route leaves retVal
                    // false.
                    switch (trigger.TriggerControlRoute)
                    {
                        case SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync:
                            retVal = SetupTriggerToronadoNoSync(trigger, abortHandler);
                            break;
                        case SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger:
                            retVal = base.SetupTrigger(trigger, abortHandler);
                            break;
                    }

                    // Restore type to original settings
                    trigger.TriggerType = TriggerSource.WbBurst;
                    break;
                case TriggerSource.AnalogIfTrig:
                    // AnalogIfTrig bypasses the Toronado whatever its control route is.
                    retVal = SetupTriggerBypassToronado(trigger, abortHandler);
                    break;
                case TriggerSource.VideoTrigger:
                    // Video triggers are set up only when routed to card cage trigger 1.
                    if (trigger.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.ToCardCageTrigger1)
                    {
                        retVal = base.SetupTrigger(trigger, abortHandler);
                    }
                    else
                    {
                        retVal = true;
                    }
                    break;
                case TriggerSource.FrequencyMaskBasedTrigger:
                    if (m_B2TriggerOutRouter != null)
                    {
                        // Mux routing on the B2 trigger out router is disabled before the mask
                        // trigger takes a line, and only when the router was found at Bind.
                        m_B2TriggerOutRouter.DisableMuxRouting(true);
                    }
                    // Unlike the burst path, this requests a line with no hardware prerequisites,
                    // and the FeldsparReceiver route is also accepted below.
                    SetupFMTTrigger(trigger);

                    switch (m_FMTTrigLine)
                    {
                        case SharedCardCageTrigger.TRIG_1:
                        case SharedCardCageTrigger.CardCageTrigger1:
                            trigger.TriggerType = TriggerSource.CardCageTrigger1;
                            m_IsFMTTrig = true;
                            break;

                        case SharedCardCageTrigger.TRIG_2:
                        case SharedCardCageTrigger.CardCageTrigger2:
                            trigger.TriggerType = TriggerSource.CardCageTrigger2;
                            m_IsFMTTrig = true;
                            break;
                    }

                    switch (trigger.TriggerControlRoute)
                    {
                        case SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync:
                            retVal = SetupTriggerToronadoNoSync(trigger, abortHandler);
                            break;
                        case SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger:
                            retVal = base.SetupTrigger(trigger, abortHandler);
                            break;
                        case SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver:
                            retVal = SetupTriggerBypassToronado(trigger, abortHandler);
                            break;
                    }

                    // Restore type to original settings
                    trigger.TriggerType = TriggerSource.FrequencyMaskBasedTrigger;
                    break;
                default:
                    switch (trigger.TriggerControlRoute)
                    {
                        case SacqTriggerConfig.TriggerControlRouteType.ToCardCageTrigger1:
                            retVal = SetupTriggerThroughCardCageTriggerLine(trigger, abortHandler);
                            break;
                        case SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger:
                            retVal = base.SetupTrigger(trigger, abortHandler);
                            break;
                        case SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync:
                            retVal = SetupTriggerToronadoNoSync(trigger, abortHandler);
                            break;
                        case SacqTriggerConfig.TriggerControlRouteType.ToFeldsparRxTrig:
                            retVal = SetupTriggerBypassToronado(trigger, abortHandler);
                            break;
                        case SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver:
                            retVal = true;
                            break;
                    }
                    // After a successful setup, AuxIfTrigger additionally forces the sweep trigger
                    // mux to 3, overwriting whatever the chosen route selected.
                    if (retVal && trigger.TriggerType == TriggerSource.AuxIfTrigger)
                    {
                        ml_SweepTrigMux.Set(3);
                    }
                    break;
            }
            return retVal;
        }

        public override bool ShutdownTrigger(SacqTriggerConfig trigger)
        {
            // The base result is ignored and true is returned. Each line is released only while
            // its flag is set, and the flags themselves are cleared later by the Clear methods,
            // not here.
            base.ShutdownTrigger(trigger);

            if (m_IsWBBurstTrig)
            {
                m_SharedTrigMgr.ReleaseSharedCardCageTriggerLine(Name, m_WBBurstTrigLine);
            }

            if (m_IsFMTTrig)
            {
                m_SharedTrigMgr.ReleaseSharedCardCageTriggerLine(Name, m_FMTTrigLine);
            }

            return true;
        }

        public override double GetSweptTriggerLatency(TriggerSource trig, PeriodTrigSyncSource syncSrc)
        {
            // Types without a slot, such as video and line triggers, return 0. For example,
            // ExternalTrigger2 reads slot 1 and a period trigger synced to RfBurst reads slot 6;
            // slot 0 is never read.
            double latencyOffset = 0;
            switch (trig)
            {
                case TriggerSource.ExternalTrigger1:
                case TriggerSource.ExternalTrigger2:
                    // latency offset measured at external trigger
                    latencyOffset = m_TriggerLatencies[1];
                    break;
                case TriggerSource.RfBurst:
                    // latency offset measured at RF burst trigger
                    latencyOffset = m_TriggerLatencies[2];
                    break;
                case TriggerSource.WbBurst:
                    // latency offset measured at WbBurst CardCageTrigger
                    latencyOffset = m_TriggerLatencies[3];
                    break;
                case TriggerSource.TvTrigger:
                    latencyOffset = m_TriggerLatencies[7];
                    break;
                case TriggerSource.PeriodTrigger:
                case TriggerSource.GatedPeriodTrigger:
                    // Any sync source other than the three listed leaves the offset at 0.
                    switch (syncSrc)
                    {
                        case PeriodTrigSyncSource.ExternalTrig1:
                        case PeriodTrigSyncSource.ExternalTrig2:
                            // latency offset measured at PeriodTrigger External
                            latencyOffset = m_TriggerLatencies[4];
                            break;
                        case PeriodTrigSyncSource.FullAnalogIfTrig:
                            // latency offset measured at PeriodTrigger FullAnalogIfTrigger
                            latencyOffset = m_TriggerLatencies[5];
                            break;
                        case PeriodTrigSyncSource.RfBurst:
                            //  latency offset measured at PeriodTrigger Wbburst
                            latencyOffset = m_TriggerLatencies[6];
                            break;
                    }
                    break;
                case TriggerSource.VideoTrigger:
                    break;
                case TriggerSource.LineTrigger:
                    break;
                default:
                    break;
            }
            return latencyOffset;
        }

        /// <summary>
        /// Select between individual Rx triggers drivers and drives from another Receiver.
        /// So as to support ZeroSpan-GltSnap, SingleRange-GltSnap and SingleRange-MaxSnap( with Gate ), 
        /// route the trigger from MTBRx to Feldspar.
        /// Default is intSwp individually driven. Else, when routed from the receiver, 
        /// intSweeps are routed together for snap operations.
        /// </summary>
        public void RouteIntSwpFromReceiver(bool routeFromReceiver)
        {
            // True maps to latch value 2 and false to 0.
            if (routeFromReceiver)
            {
                RouteIntSwpFromReceiver(2);
            }
            else
            {
                // intSwp individually driven
                RouteIntSwpFromReceiver(0);
            }
        }
        /// <summary>
        /// Writes the value to the latch with no range check. SetupTrigger calls this only after
        /// confirming the latch exists and is bound.
        /// </summary>
        public void RouteIntSwpFromReceiver(int routeFromReceiver)
        {
            // Select to be driven together or individually
            ml_RxIntSwpSel.Set(routeFromReceiver);
        }
        protected override bool SetupTriggerToronadoNoSync(SacqTriggerConfig trigger, AbortHandler abortHandler)
        {
            bool retval = false;
            // The DIF result alone is returned; the LO wait and the IntSwp routing below do not
            // affect it.
            retval = m_DifTrigger.SetupTrigger(trigger);

            // When the receiver FPGA can report LO settling and the config asks for it, the status
            // register is polled until Settled is nonzero or one second passes. A timeout is not
            // reported, and setup continues.
            if (m_ReceiverApi.ReceiverApi.RxFpga.HaveCapability(RxFpga.Capability.LoSettledSignal)
                    && trigger.WaitForLOSettled)
            {
                bool bTimeout = false;
                DelayTimer loTimer = new DelayTimer();
                loTimer.SetDelay(1.0);
                RxFpga.StatusRegister regStatus = m_ReceiverApi.ReceiverApi.RxFpga.Status;
                do
                {
                    regStatus.Read();
                    bTimeout = loTimer.DelayDone();
                } while (regStatus.Settled == 0 && !bTimeout);
            }

            // route the sweep trigger to IntSwp for PerFetchArm modes, this will be undone
            // when getting out of zero span
            ml_SweepTrigToIntSwp.Set(1);
            return retval;
        }

        /// <summary>
        /// Bypasses the toronado for Receiver trigger types
        /// </summary>
        protected virtual bool SetupTriggerBypassToronado(SacqTriggerConfig trigger, AbortHandler abortHandler)
        {
            // The receiver trigger 1 select is written even when the DIF setup fails, and the DIF
            // result is returned.
            bool retval = m_DifTrigger.SetupTrigger(trigger);

            ml_RxTrig1Sel.Set((ushort)RxTriggerMuxValues.SweepTriggerExternalInput);

            return retval;
        }

        protected virtual bool SetupTriggerThroughCardCageTriggerLine(SacqTriggerConfig trigger, AbortHandler abortHandler)
        {
            bool retval = m_DifTrigger.SetupTrigger(trigger);
            return retval;
        }

        protected override void SetupWBBurstSyncSource(SacqTriggerConfig trigger)
        {
            // Period triggers synced to RF burst reuse the full burst setup, including a request
            // for a shared card cage line.
            SetupWBBurstTrigger(trigger);
        }

        private void SweptTriggerLatencyRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // The row index is cast to int, and rows past the eight-entry table are ignored.
            int i = (int)e.Index;
            if (i < m_TriggerLatencies.Length)
            {
                m_TriggerLatencies[i] = e.Value;
            }
        }

        private void SetupWBBurstTrigger(SacqTriggerConfig trigConfig)
        {
            if (m_WBBurstTrigger != null && m_IFMuxSignalRoute != null)
            {
                // Relative mode programs the level and peak hold time and enables the relative
                // trigger. Absolute mode disables it and sets the burst level directly.
                if (trigConfig.RelativeWBBurstTrigger)
                {
                    m_WBBurstTrigger.RelBctTriggerLevel = trigConfig.TriggerLevel;
                    m_WBBurstTrigger.RelBctTriggerPeakHoldTime = trigConfig.RelativeWBBurstTriggerPeakHoldTime;
                    m_WBBurstTrigger.RelBctTriggerEnable = true;
                }
                else
                {
                    m_WBBurstTrigger.RelBctTriggerEnable = false;
                    m_WBBurstTrigger.SetRFBurstTriggerLevel(trigConfig.TriggerLevel);
                }
                // A line is requested on every setup. If the manager returns neither trigger line,
                // the IF mux output is turned off and the burst DAC is reset.
                m_WBBurstTrigLine = m_SharedTrigMgr.RequestSharedCardCageTriggerLine(Name);
                trigConfig.CurrentCardCageTrigger = m_WBBurstTrigLine;
                switch (m_WBBurstTrigLine)
                {
                    case SharedCardCageTrigger.TRIG_1:
                    case SharedCardCageTrigger.CardCageTrigger1:
                        m_IFMuxSignalRoute.IFMuxRFBurstTrigOut = IFMuxRFBurstTrigOut.MuxOutTrigger1;
                        break;
                    case SharedCardCageTrigger.TRIG_2:
                    case SharedCardCageTrigger.CardCageTrigger2:
                        m_IFMuxSignalRoute.IFMuxRFBurstTrigOut = IFMuxRFBurstTrigOut.MuxOutTrigger2;
                        break;
                    default:
                        m_IFMuxSignalRoute.IFMuxRFBurstTrigOut = IFMuxRFBurstTrigOut.Off;
                        m_WBBurstTrigger.ResetRFBurstTriggerDac();
                        break;
                }
            }
        }

        private void ClearWBBurstTrigger(SacqTriggerConfig trigConfig)
        {
            // Acts only after a setup obtained a line. The line itself is not released here;
            // ShutdownTrigger does that.
            if (m_WBBurstTrigger != null && m_IsWBBurstTrig)
            {
                m_WBBurstTrigger.ResetRFBurstTriggerDac();
                m_WBBurstTrigger.RelBctTriggerEnable = false;
                m_IFMuxSignalRoute.IFMuxRFBurstTrigOut = IFMuxRFBurstTrigOut.Off;
                m_IsWBBurstTrig = false;
                trigConfig.CurrentCardCageTrigger = SharedCardCageTrigger.NoLine;
            }
        }

        private void SetupFMTTrigger(SacqTriggerConfig trigConfig)
        {
            // Copies the requested line into the config; no hardware is programmed here.
            m_FMTTrigLine = m_SharedTrigMgr.RequestSharedCardCageTriggerLine(Name);
            trigConfig.CurrentCardCageTrigger = m_FMTTrigLine;
        }

        private void ClearFMTTrigger(SacqTriggerConfig trigConfig)
        {
            // Clears only the flag and the config's current line. The line is not released and no
            // hardware is touched.
            if (m_IsFMTTrig)
            {
                m_IsFMTTrig = false;
                trigConfig.CurrentCardCageTrigger = SharedCardCageTrigger.NoLine;
            }
        }

        #region Private Data Members

        /// <summary>
        /// Sizes the latency table in the constructor; GetSweptTriggerLatency reads indexes 1
        /// through 7.
        /// </summary>
        private static int SweptTriggerLatencyTableLen = 8;

        /// <summary>
        /// Values for ml_RxTrig1Sel; only SweepTriggerExternalInput is written in this class.
        /// </summary>
        protected enum RxTriggerMuxValues
        {
            SweepTriggerExternalInput = 0,
            SweepArmExternalInput = 1,
            GateTriggerExternalInput = 2,
            GateArmExternalInput = 3,
        }

        /// <summary>
        /// ml_RxTrig1Sel must be assigned before Bind, which binds it without a null check.
        /// ml_RxIntSwpSel may stay null, which turns off integration sweep routing.
        /// </summary>
        public ManagedLatch ml_RxTrig1Sel = null;
        public ManagedLatch ml_RxIntSwpSel = null;
        private RFBurstTrigger m_WBBurstTrigger;
        private IFMuxSignalRoute m_IFMuxSignalRoute;
        private ReceiverApiWrapper m_ReceiverApi;
        private B2TriggerOutRouter m_B2TriggerOutRouter;
        private SharedTriggerManager m_SharedTrigMgr;
        /// <summary>
        /// Set only when a burst setup obtained card cage trigger 1 or 2. It gates both the clear
        /// path and the line release on shutdown.
        /// </summary>
        private bool m_IsWBBurstTrig;
        private SharedCardCageTrigger m_WBBurstTrigLine;
        /// <summary>
        /// Set only when a mask trigger obtained card cage trigger 1 or 2, and used the same way as
        /// the burst flag.
        /// </summary>
        private bool m_IsFMTTrig;
        private SharedCardCageTrigger m_FMTTrigLine;
        private double[] m_TriggerLatencies;
        #endregion
    }
}
