/*
 * Drives the instrument's two rear-panel trigger outputs through FPGA latches: each output has a
 * mux-select, a polarity and an enable latch, and there is one pulse-stretch latch shared by both
 * plus a CPU-driven level latch per output. Every setter keeps the last value in a private field
 * and writes its latch only when the value changes or while m_NeedsInit is still set. Bind must
 * therefore run before Init or any setter, and Init forces every output latch to a known state
 * once. Trigger1Out and Trigger2Out turn a TriggerOutType into a mux select and an enable flag
 * through the two private maps at the bottom of the class.
 */
namespace HADS
{
    //This class manages the trigger outputs that are seen by the customer on the rear panel of the instrument.
    public class ToronadoTriggerOutRouter : TriggerOutRouter
    {
        #region Toronado FPGA Latch and Mux Controls
        /// <summary>
        /// These latch fields are assigned from outside the class. Bind calls Bind on all nine, and
        /// the setters write through them, so each one must be assigned before Bind runs.
        /// </summary>
        public ManagedLatch TriggerOneOutMux;
        public ManagedLatch TriggerTwoOutMux;
        public ManagedLatch TriggerOneOutPolarity;
        public ManagedLatch TriggerTwoOutPolarity;
        public ManagedLatch TriggerOneOutEnable;
        public ManagedLatch TriggerTwoOutEnable;
        public ManagedLatch TriggerOutPulseStretch;
        public ManagedLatch TriggerOneCpuOut;
        public ManagedLatch TriggerTwoCpuOut;
        #endregion

        /// <summary>
        /// Shadow copies of the last values written to hardware. The setters compare against them
        /// so that repeated assignments cause no latch traffic once Init has run.
        /// </summary>
        private Agilent.Physics.TriggerOutPolarity m_T1OutPolarity;
        private Agilent.Physics.TriggerOutPolarity m_T2OutPolarity;
        private TrigOutputMux m_T1OutMux;
        private TrigOutputMux m_T2OutMux;
        /// <summary>
        /// Both enables start false, so the first Trigger1Out or Trigger2Out call takes the
        /// mux-first branch.
        /// </summary>
        private bool m_T1Enable = false;
        private bool m_T2Enable = false;
        private int m_TOutStretch = 0;
        //Need to make sure that Init() gets set.
        private bool m_NeedsInit = true;

        /// <summary>
        /// Construction touches no hardware; the latches are written only once Bind has connected
        /// them and Init or a setter runs.
        /// </summary>
        public ToronadoTriggerOutRouter()
        {
            m_NeedsInit = true;
        }
        #region Trigger Out Accessors
        /// <summary>
        /// Write order depends on the current enable. For example, going from Disabled to CpuOut
        /// with the output off writes mux CpuOut first and then enable 1. Going from CpuOut to
        /// Disabled with the output on writes enable 0 first and then mux SweepTrigInput. Either
        /// way, the output is switched off before its mux moves or is given its new mux before it
        /// is switched on.
        /// </summary>
        public override Agilent.Physics.TriggerOutType Trigger1Out
        {
            set
            {
                TrigOutputMux mux = MapTriggerOutTypeToTriggerOutMux(value);
                bool enable = MapTriggerOutTypeToTriggerOutEnable(value);
                // Reads the cached enable, not the new one, to choose the order of the two writes.
                if (m_T1Enable == true)
                {
                    EnableTrigger1Out = enable;
                    Trig1OutputMux = mux;
                }
                else
                {
                    Trig1OutputMux = mux;
                    EnableTrigger1Out = enable;
                }
            }
        }//Trigger1Out

        /// <summary>
        /// Same ordering rule as Trigger1Out, applied to output 2's mux and enable latches.
        /// </summary>
        public override Agilent.Physics.TriggerOutType Trigger2Out
        {
            set
            {
                TrigOutputMux mux = MapTriggerOutTypeToTriggerOutMux(value);
                bool enable = MapTriggerOutTypeToTriggerOutEnable(value);
                if (m_T2Enable == true)
                {
                    EnableTrigger2Out = enable;
                    Trig2OutputMux = mux;
                }
                else
                {
                    Trig2OutputMux = mux;
                    EnableTrigger2Out = enable;
                }
            }
        }//Trigger2Out

        public override Agilent.Physics.TriggerOutPolarity Trigger1OutPolarity
        {
            get { return m_T1OutPolarity; }
            set
            {
                // The m_NeedsInit test lets Init push Normal to hardware even when the cached
                // field already holds that value.
                if ((m_T1OutPolarity != value) || (m_NeedsInit == true))
                {
                    m_T1OutPolarity = value;
                    // Only Inverted writes 1; every other polarity value writes 0.
                    if (m_T1OutPolarity == Agilent.Physics.TriggerOutPolarity.Inverted)
                    {
                        TriggerOneOutPolarity.Set(1);
                    }//if()
                    else //Default to Non-Inverted
                    {
                        TriggerOneOutPolarity.Set(0);
                    }//else()
                }//if()
            }//set()
        }//Trigger1OutPolarity

        public override Agilent.Physics.TriggerOutPolarity Trigger2OutPolarity
        {
            get { return m_T2OutPolarity; }
            set
            {
                if ((m_T2OutPolarity != value) || (m_NeedsInit == true))
                {
                    m_T2OutPolarity = value;
                    if (m_T2OutPolarity == Agilent.Physics.TriggerOutPolarity.Inverted)
                    {
                        TriggerTwoOutPolarity.Set(1);
                    }//if()
                    else //Default to Non-Inverted
                    {
                        TriggerTwoOutPolarity.Set(0);
                    }//else()
                }//if()
            }//set()
        }//Trigger2OutPolarity

        /// <summary>
        /// Public so that other routers can drive this enable directly. WBDIFTriggerOutRouter does
        /// this through its m_ToronadoTriggerOutRouter.
        /// </summary>
        public bool EnableTrigger1Out
        {
            get { return m_T1Enable; }
            set
            {
                // The cached flag is updated before the latch write, so Trigger1Out sees the new
                // state on its next call.
                if ((m_T1Enable != value) || (m_NeedsInit == true))
                {
                    m_T1Enable = value;
                    if (m_T1Enable == true)
                    {
                        TriggerOneOutEnable.Set(1);
                    }//if()
                    else
                    {
                        TriggerOneOutEnable.Set(0);
                    }//else()
                }//if()
            }//set()
        }//EnableTrigger1Out

        public bool EnableTrigger2Out
        {
            get { return m_T2Enable; }
            set
            {
                if ((m_T2Enable != value) || (m_NeedsInit == true))
                {
                    m_T2Enable = value;
                    if (m_T2Enable == true)
                    {
                        TriggerTwoOutEnable.Set(1);
                    }//if()
                    else
                    {
                        TriggerTwoOutEnable.Set(0);
                    }//else()
                }//if()
            }//set()
        }//EnableTrigger2Out

        /// <summary>
        /// The enum's numeric value is written unchanged as the mux select code.
        /// </summary>
        public TrigOutputMux Trig1OutputMux
        {
            get { return m_T1OutMux; }
            set
            {
                if ((m_T1OutMux != value) || (m_NeedsInit == true))
                {
                    m_T1OutMux = value;
                    TriggerOneOutMux.Set((int)value);
                }//if()
            }//set()
        }//Trig1OutMux

        public TrigOutputMux Trig2OutputMux
        {
            get { return m_T2OutMux; }
            set
            {
                if ((m_T2OutMux != value) || (m_NeedsInit == true))
                {
                    m_T2OutMux = value;
                    TriggerTwoOutMux.Set((int)value);
                }//if()
            }//set()
        }

        /// <summary>
        /// A single latch serves both outputs. The value is passed through without any range check.
        /// </summary>
        public int TriggerOutPeriodStretch
        {
            get { return m_TOutStretch; }
            set
            {
                if ((m_TOutStretch != value) || (m_NeedsInit == true))
                {
                    m_TOutStretch = value;
                    TriggerOutPulseStretch.Set(value);
                }//if()
            }//set()
        }//TriggerOutPeriodStretch
        #endregion
        /// <summary>
        /// Must run before Init and before any setter, since those write through these latches.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            TriggerOneOutMux.Bind(hwMgr);
            TriggerTwoOutMux.Bind(hwMgr);
            TriggerOneOutPolarity.Bind(hwMgr);
            TriggerTwoOutPolarity.Bind(hwMgr);
            TriggerOneOutEnable.Bind(hwMgr);
            TriggerTwoOutEnable.Bind(hwMgr);
            TriggerOutPulseStretch.Bind(hwMgr);
            TriggerOneCpuOut.Bind(hwMgr);
            TriggerTwoCpuOut.Bind(hwMgr);
        }//Bind()

        /// <summary>
        /// Each call below bypasses the change check because m_NeedsInit is still true. For
        /// example, Trigger1Out = Disabled writes mux SweepTrigInput and then enable 0, whatever
        /// the cache holds. Clearing the flag only at the end is what forces all of these writes.
        /// The CPU-out latches are not touched here.
        /// </summary>
        public override void Init()
        {
            Trigger1Out = Agilent.Physics.TriggerOutType.Disabled;
            Trigger2Out = Agilent.Physics.TriggerOutType.Disabled;
            Trigger1OutPolarity = Agilent.Physics.TriggerOutPolarity.Normal;
            Trigger2OutPolarity = Agilent.Physics.TriggerOutPolarity.Normal;
            TriggerOutPeriodStretch = 0;
            //No longer need to init.
            m_NeedsInit = false;
        }//Init()

        /// <summary>
        /// No caching here, so every call writes. The null checks let these latches be left
        /// unassigned without this method failing.
        /// </summary>
        public override void MeasuringStarted()
        {
            if (TriggerOneCpuOut != null)
            {
                TriggerOneCpuOut.Set(1);
            }//if()
            if (TriggerTwoCpuOut != null)
            {
                TriggerTwoCpuOut.Set(1);
            }//if()
        }//MeasuringStarted()

        /// <summary>
        /// Mirrors MeasuringStarted and drives both CPU-out latches back to 0.
        /// </summary>
        public override void MeasuringStopped()
        {
            if (TriggerOneCpuOut != null)
            {

                TriggerOneCpuOut.Set(0);
            }//if()
            if (TriggerTwoCpuOut != null)
            {
                TriggerTwoCpuOut.Set(0);
            }//if()
        }//MeasuringStopped()

        /// <summary>
        /// FalseSweptBucket and FalseSweptBucket1 share the IntSwp select; every other named type
        /// has its own select.
        /// </summary>
        private TrigOutputMux MapTriggerOutTypeToTriggerOutMux(Agilent.Physics.TriggerOutType arg)
        {
            // This starting value never survives, because every case, default included, assigns
            // mux.
            TrigOutputMux mux = TrigOutputMux.SweepArm;
            switch (arg)
            {
                case Agilent.Physics.TriggerOutType.FalseSweptBucket:
                case Agilent.Physics.TriggerOutType.FalseSweptBucket1:
                    mux = TrigOutputMux.IntSwp;
                    break;
                case Agilent.Physics.TriggerOutType.CpuOut:
                    mux = TrigOutputMux.CpuOut;
                    break;
                case Agilent.Physics.TriggerOutType.SweepTrigIn:
                    mux = TrigOutputMux.GateTrigInput;
                    break;
                case Agilent.Physics.TriggerOutType.SoftWare:
                    mux = TrigOutputMux.Gate;
                    break;
                case Agilent.Physics.TriggerOutType.FalseSweptBucketLSB1:
                    mux = TrigOutputMux.BucketLSB;
                    break;
                case Agilent.Physics.TriggerOutType.VideoTrigOut:
                    mux = TrigOutputMux.MagnitudeTrig;
                    break;
                case Agilent.Physics.TriggerOutType.S2wIntervalTrig:
                    mux = TrigOutputMux.CountSweep;
                    break;
                case Agilent.Physics.TriggerOutType.Arm:
                    mux = TrigOutputMux.SweepArm;
                    break;
                // Disabled and any unlisted type fall through to SweepTrigInput; the enable
                // map decides whether that output is actually driven.
                default:
                    mux = TrigOutputMux.SweepTrigInput;
                    break;
            }//switch()
            return mux;
        }//MapTriggerOutTypeToTriggerOutMux()

        /// <summary>
        /// The nine types enabled here are exactly the nine the mux map names explicitly. So an
        /// enabled output never sits on the default SweepTrigInput select, and Disabled or any
        /// other type yields false.
        /// </summary>
        private bool MapTriggerOutTypeToTriggerOutEnable(Agilent.Physics.TriggerOutType arg)
        {
            // Overwritten by every case, including default.
            bool enable = true;
            switch (arg)
            {
                case Agilent.Physics.TriggerOutType.FalseSweptBucket:
                case Agilent.Physics.TriggerOutType.CpuOut:
                case Agilent.Physics.TriggerOutType.Arm:
                case Agilent.Physics.TriggerOutType.SweepTrigIn:
                case Agilent.Physics.TriggerOutType.SoftWare:
                case Agilent.Physics.TriggerOutType.FalseSweptBucket1:
                case Agilent.Physics.TriggerOutType.FalseSweptBucketLSB1:
                case Agilent.Physics.TriggerOutType.VideoTrigOut:
                case Agilent.Physics.TriggerOutType.S2wIntervalTrig:
                    enable = true;
                    break;
                default:
                    enable = false;
                    break;
            }//switch()
            return enable;
        }//MapTriggerOutTypeToTriggerOutEnable()
    }//ToronadoTriggerOutRouter()
}//HADS namespace
