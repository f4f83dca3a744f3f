/*
 * Applies a TriggerOutConfig to one of up to four trigger-out routers found by name in the
 * HardwareManager, then records that config as current. The router is chosen by the config's data
 * type and by which routers were found. A router that was not found stays null and is skipped
 * without error, while the config is still recorded. Output 1 and output 2 are handled by parallel
 * methods that share the routers but keep separate current configs.
 */
namespace HADS
{
    public class TriggerOutManager : LogicalMeasHW
    {
        /// <summary>
        /// Created once and never replaced; copyFrom refreshes them in place after each setup.
        /// </summary>
        private TriggerOutConfig m_CurrentTrigger1OutConfig;
        private TriggerOutConfig m_CurrentTrigger2OutConfig;

        // Different TriggerOutRouters for DCP and non-DCP hardware:
        private TriggerOutRouter ToronadoTriggerOutRouter; // DCP
        private TriggerOutRouter B2TriggerOutRouter; // DCP
        private TriggerOutRouter WBDIFTriggerOutRouter; // non-DCP
        private TriggerOutRouter T2TriggerOutRouter; // non-DCP

        public TriggerOutManager()
        {
            m_CurrentTrigger1OutConfig = new TriggerOutConfig();
            m_CurrentTrigger2OutConfig = new TriggerOutConfig();
        }//TriggerOutManager()

        /// <summary>
        /// Returns the live instance rather than a copy, so it reflects later setups and changes
        /// made through it reach this manager's record.
        /// </summary>
        public TriggerOutConfig CurrentTrigger1OutConfig
        {
            get { return m_CurrentTrigger1OutConfig; }
        }//CurrentTrigger1OutConfig

        public TriggerOutConfig CurrentTrigger2OutConfig
        {
            get { return m_CurrentTrigger2OutConfig; }
        }//CurrentTrigger2OutConfig

        /// <summary>
        /// Each lookup is cast with as, so an object of another type leaves the field null. Every
        /// use in the setup methods checks for null first.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            // DCP hardware:
            ToronadoTriggerOutRouter = hwMgr.GetHardware("ToronadoTriggerOutRouter") as TriggerOutRouter; //DCP
            B2TriggerOutRouter = hwMgr.GetHardware("B2TriggerOutRouter") as TriggerOutRouter;//DCP

            // non-DCP hardware:
            WBDIFTriggerOutRouter = hwMgr.GetHardware("FeldsparWBDIFTriggerOutRouter") as TriggerOutRouter;//non-DCP
            T2TriggerOutRouter = hwMgr.GetHardware("FeldsparT2TriggerOutRouter") as TriggerOutRouter; //non-DCP
        }//Bind()

        /// <summary>
        /// Only the WBDIF and T2 routers are looked up again here; the other two keep the references
        /// they got in Bind.
        /// </summary>
        public override bool ReBind(HardwareManager hardwareManager)
        {
            //WBDIF and T2 are FeldsparTriggerOutRouter hardware
            WBDIFTriggerOutRouter = hardwareManager.GetHardware("FeldsparWBDIFTriggerOutRouter") as TriggerOutRouter;
            // The result of these lookups does not affect the value returned, which comes from the
            // base class.
            T2TriggerOutRouter = hardwareManager.GetHardware("FeldsparT2TriggerOutRouter") as TriggerOutRouter;
            return base.ReBind(hardwareManager);
        }//ReBind()
        
        /// <summary>
        /// Does nothing; the routers are initialised elsewhere, and the current configs keep their
        /// constructor defaults.
        /// </summary>
        public override void Init()
        {
        }//Init()

        //Not sure I should use this or overload Trigger1Out, Trigger2Out and Trigger1OutPolarity/Trigger2OutPolarity
        public void SetupTrigger1Out(TriggerOutConfig arg)
        {
            // Throws NullReferenceException if arg is null. Source must be set before Out, and Out
            // before Polarity. For example, WBIQ with ExternalAnalog and Arm sends
            // WBDIFTriggerOutRouter down its shared-line Arm path only because Trigger1Source is
            // already ExternalAnalog, and its polarity setter then flips Normal to Inverted
            // because that path set its state-machine flag.
            switch (arg.TriggerOutDataSetting)
            {
                case TriggerOutConfig.TriggerOutDataType.BBIQ:
                    if (B2TriggerOutRouter != null) // DCP found
                    {
                        B2TriggerOutRouter.Trigger1Source = arg.TriggerSourceSetting;
                        B2TriggerOutRouter.Trigger1Out = arg.TriggerOutSetting;
                        B2TriggerOutRouter.Trigger1OutPolarity = arg.TriggerOutPolaritySetting;
                    }
                    break;
                case TriggerOutConfig.TriggerOutDataType.WBIQ:
                    if (WBDIFTriggerOutRouter != null) // non-DCP found
                    {
                        WBDIFTriggerOutRouter.Trigger1Source = arg.TriggerSourceSetting;
                        WBDIFTriggerOutRouter.Trigger1Out = arg.TriggerOutSetting;
                        WBDIFTriggerOutRouter.Trigger1OutPolarity = arg.TriggerOutPolaritySetting;
                    }
                    break;
                // Prefers the T2 router and falls back to the Toronado router only when no T2
                // router was found.
                case TriggerOutConfig.TriggerOutDataType.IQPairs:
                    if (T2TriggerOutRouter != null) // non-DCP found
                    {
                        T2TriggerOutRouter.Trigger1Source = arg.TriggerSourceSetting;
                        T2TriggerOutRouter.Trigger1Out = arg.TriggerOutSetting;
                        T2TriggerOutRouter.Trigger1OutPolarity = arg.TriggerOutPolaritySetting;
                    }
                    else if (ToronadoTriggerOutRouter != null) // DCP found
                    {
                        ToronadoTriggerOutRouter.Trigger1Source = arg.TriggerSourceSetting;
                        ToronadoTriggerOutRouter.Trigger1Out = arg.TriggerOutSetting;
                        ToronadoTriggerOutRouter.Trigger1OutPolarity = arg.TriggerOutPolaritySetting;
                    }
                    break;
                // FreqCount, ListSequence and any unlisted value also land here.
                case TriggerOutConfig.TriggerOutDataType.SweptBuckets:
                default:
                    if (ToronadoTriggerOutRouter != null) // DCP found
                    {
                        ToronadoTriggerOutRouter.Trigger1Source = arg.TriggerSourceSetting;
                        ToronadoTriggerOutRouter.Trigger1Out = arg.TriggerOutSetting;
                        ToronadoTriggerOutRouter.Trigger1OutPolarity = arg.TriggerOutPolaritySetting;
                    }
                    break;

            }//switch()
            // Runs even when no router was available, so the recorded config reflects the request,
            // not what reached hardware.
            m_CurrentTrigger1OutConfig.copyFrom(arg);
        }//SetupTrigger1Out()
        //Not sure I should use this or overload Trigger1Out, Trigger2Out and Trigger1OutPolarity/Trigger2OutPolarity
        public void SetupTrigger2Out(TriggerOutConfig arg)
        {
            // Same routing as SetupTrigger1Out, but through the Trigger2 members and the second
            // current config.
            switch (arg.TriggerOutDataSetting)
            {
                case TriggerOutConfig.TriggerOutDataType.BBIQ:
                    if (B2TriggerOutRouter != null) // DCP found
                    {
                        B2TriggerOutRouter.Trigger2Source = arg.TriggerSourceSetting;
                        B2TriggerOutRouter.Trigger2Out = arg.TriggerOutSetting;
                        B2TriggerOutRouter.Trigger2OutPolarity = arg.TriggerOutPolaritySetting;
                    }
                    break;
                case TriggerOutConfig.TriggerOutDataType.WBIQ:
                    if (WBDIFTriggerOutRouter != null)
                    {
                        WBDIFTriggerOutRouter.Trigger2Source = arg.TriggerSourceSetting;
                        WBDIFTriggerOutRouter.Trigger2Out = arg.TriggerOutSetting;
                        WBDIFTriggerOutRouter.Trigger2OutPolarity = arg.TriggerOutPolaritySetting;
                    }
                    break;
                case TriggerOutConfig.TriggerOutDataType.IQPairs:
                    if (T2TriggerOutRouter != null)
                    {
                        T2TriggerOutRouter.Trigger2Source = arg.TriggerSourceSetting;
                        T2TriggerOutRouter.Trigger2Out = arg.TriggerOutSetting;
                        T2TriggerOutRouter.Trigger2OutPolarity = arg.TriggerOutPolaritySetting;
                    }
                    else if (ToronadoTriggerOutRouter != null) // DCP found
                    {
                        ToronadoTriggerOutRouter.Trigger2Source = arg.TriggerSourceSetting;
                        ToronadoTriggerOutRouter.Trigger2Out = arg.TriggerOutSetting;
                        ToronadoTriggerOutRouter.Trigger2OutPolarity = arg.TriggerOutPolaritySetting;
                    }
                    break;
                case TriggerOutConfig.TriggerOutDataType.SweptBuckets:
                default:
                    if (ToronadoTriggerOutRouter != null) // DCP found
                    {
                        ToronadoTriggerOutRouter.Trigger2Source = arg.TriggerSourceSetting;
                        ToronadoTriggerOutRouter.Trigger2Out = arg.TriggerOutSetting;
                        ToronadoTriggerOutRouter.Trigger2OutPolarity = arg.TriggerOutPolaritySetting;
                    }
                    break;

            }//switch()
            // As for output 1, the request is recorded whether or not a router took it.
            m_CurrentTrigger2OutConfig.copyFrom(arg);
        }//SetupTrigger2Out()
    }//TriggerOutManager()
}//HADS namespace
