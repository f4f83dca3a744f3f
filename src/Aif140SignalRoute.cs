/*
 * Controls a wideband IF input path through five latches and a set of named switches, muxes, gain
 * and clock items. Bind must run first: it binds the latches, looks up the other hardware by name
 * and subscribes to the cal file that supplies the gain DAC value. Init then sets the default
 * routes and clocks, and SetupIFSignalPath applies the cal-file DAC value. Most setters compare
 * against a cached field or the live hardware value and write only on change. While the gain lock
 * is set, the attenuator and DAC setters ignore writes.
 */
using System;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics.Timing;

namespace HADS
{
    public class Aif140SignalRoute : AifSignalRoute
    {
        //Bound to HardwareItems
        public ManagedLatch Aif140ClampLatch;
        /// <summary>
        /// Bind calls Bind on these latches and on the clamp latch above, so all five must be
        /// assigned before Bind runs. Each is written with only 0 or 1 here.
        /// </summary>
        public ManagedLatch Aif140InputLatch;
        public ManagedLatch Aif140CalAttenLatch;
        public ManagedLatch Aif140CalSourceLatch;
        public ManagedLatch Aif140Cal300MHzEnableLatch;

        //Bound to LogicalHardwareItems
        private BasicSwitch m_Aif140ECal50MHzSwitch;
        /// <summary>
        /// Filled in Bind with an "as" cast, so a missing or differently typed item leaves the
        /// field null. Only the two IF path items are null-checked, in SetupIFSignalPath.
        /// </summary>
        private BasicSwitch m_Aif140ECalIFCombSwitch;
        private BasicSwitch m_Aif140IfPathSwitch;
        private BasicMux m_Aif140DitherMux;
        private BasicMux m_Dif40IfPathMux;
        private Gain m_Aif140VarAtten;
        private Dac8Bit m_Aif140VarGain;
        private CalSignalGenerator m_CalSignalGenerator;
        private Aif140ClockDistribution m_ClockDistribution;
        private GenovaFrequencyReferencePerf m_FrequencyReference;

        /// <summary>
        /// These cached states are what the route setters compare against. They start at each
        /// enum's default value.
        /// </summary>
        private WBAIFInputEnum m_Aif140InputRoute;
        private WBAIFECalOutputEnum m_Aif140ECalOutputRoute;
        private ADCDitherMode m_Aif140DitherMode;

        /// <summary>
        /// Copied from the config's IFGain on every SetupIFSignalPath call and exposed read-only
        /// through IFGainAdjust.
        /// </summary>
        private double m_IFGainAdjust;
        private double m_Aif140RouteSettlingTimeInMilliSecs;
        /// <summary>
        /// Set by the cal-file change handler and pushed to the gain DAC only when
        /// SetupIFSignalPath runs.
        /// </summary>
        private int m_AifVarGainDacValue;
        private bool m_Aif140CalAttenState;
        private bool m_AifGainLock;

        /// <summary>
        /// The routes and the DAC value are left at their type defaults until Init and
        /// SetupIFSignalPath run.
        /// </summary>
        public Aif140SignalRoute()
        {
            m_Aif140RouteSettlingTimeInMilliSecs = 3.0;
            m_Aif140CalAttenState = false;
            m_AifGainLock = false;
            m_IFGainAdjust = 0.0;
            m_Aif140DitherMode = ADCDitherMode.noDither;
        }

        /// <summary>
        /// The value is read live from the attenuator, so the setter's equality check uses the
        /// hardware's current dB rather than a cached copy.
        /// </summary>
        public override double AifVarAttenInDB
        {
            get
            {
                return m_Aif140VarAtten.CurrentValueInDB;
            }
            set
            {
                if (!m_AifGainLock && value != m_Aif140VarAtten.CurrentValueInDB)
                {
                    m_Aif140VarAtten.CurrentValueInDB = value;
                }
            }
        }

        public override double IFGainAdjust
        {
            get
            {
                return m_IFGainAdjust;
            }
        }

        /// <summary>
        /// The latches are set as clamp/input/cal source/300 MHz enable: UserInput writes 0/0/0/0
        /// with the step generator off, IF300MHzCW writes 1/1/0/1 with it off, and IFCalComb writes
        /// 1/1/1/0 with it on.
        /// </summary>
        public WBAIFInputEnum AifInputRoute
        {
            get
            {
                return m_Aif140InputRoute;
            }
            set
            {
                if (value != m_Aif140InputRoute)
                {
                    switch (value)
                    {
                        case WBAIFInputEnum.UserInput:
                            Aif140ClampLatch.Set(0);
                            Aif140InputLatch.Set(0);
                            Aif140CalSourceLatch.Set(0);
                            Aif140Cal300MHzEnableLatch.Set(0);
                            m_CalSignalGenerator.EnableStepGeneratorOutput(false);
                            value = WBAIFInputEnum.UserInput;
                            break;
                        case WBAIFInputEnum.IF300MHzCW:
                            Aif140ClampLatch.Set(1);
                            Aif140InputLatch.Set(1);
                            Aif140CalSourceLatch.Set(0);
                            Aif140Cal300MHzEnableLatch.Set(1);
                            m_CalSignalGenerator.EnableStepGeneratorOutput(false);
                            break;
                        case WBAIFInputEnum.IFCalComb:
                            Aif140ClampLatch.Set(1);
                            Aif140InputLatch.Set(1);
                            Aif140CalSourceLatch.Set(1);
                            Aif140Cal300MHzEnableLatch.Set(0);
                            m_CalSignalGenerator.EnableStepGeneratorOutput(true);
                            break;
                    }
                    m_Aif140InputRoute = value;
                }
            }
        }

        /// <summary>
        /// Pass-through closes only the 50 MHz switch, step cal closes only the IF comb switch, and
        /// off opens both. No case here closes both switches.
        /// </summary>
        public WBAIFECalOutputEnum AifECalOutputRoute
        {
            get
            {
                return m_Aif140ECalOutputRoute;
            }
            set
            {
                if (value != m_Aif140ECalOutputRoute)
                {
                    switch (value)
                    {
                        case WBAIFECalOutputEnum.ECalOff:
                            m_Aif140ECal50MHzSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                            m_Aif140ECalIFCombSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                            value = WBAIFECalOutputEnum.ECalOff;
                            break;
                        case WBAIFECalOutputEnum.ECalPassThrough:
                            m_Aif140ECal50MHzSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                            m_Aif140ECalIFCombSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                            break;
                        case WBAIFECalOutputEnum.ECalIFStepCal:
                            m_Aif140ECal50MHzSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                            m_Aif140ECalIFCombSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                            break;
                    }
                    m_Aif140ECalOutputRoute = value;
                }
            }
        }

        /// <summary>
        /// Reads and writes go straight to the 8-bit DAC item. A write equal to the DAC's current
        /// value, or made while the gain lock is set, changes nothing.
        /// </summary>
        public int AifVarGainDacValue
        {
            get
            {
                return m_Aif140VarGain.CurrentDacValue;
            }
            set
            {
                if (!m_AifGainLock && value != m_Aif140VarGain.CurrentDacValue)
                {
                    m_Aif140VarGain.CurrentDacValue = value;
                }
            }
        }

        /// <summary>
        /// true writes 1 to the cal attenuator latch and false writes 0. The cached field, not the
        /// latch, is returned and compared.
        /// </summary>
        public bool AifCalAttenState
        {
            get
            {
                return m_Aif140CalAttenState;
            }
            set
            {
                if (value != m_Aif140CalAttenState)
                {
                    if (value)
                    {
                        Aif140CalAttenLatch.Set(1);
                    }
                    else
                    {
                        Aif140CalAttenLatch.Set(0);
                    }
                    m_Aif140CalAttenState = value;
                }
            }
        }

        public double AifRouteSettlingTimeInMilliSecs
        {
            get
            {
                return m_Aif140RouteSettlingTimeInMilliSecs;
            }
            set
            {
                if (m_Aif140RouteSettlingTimeInMilliSecs != value)
                {
                    m_Aif140RouteSettlingTimeInMilliSecs = value;
                }
            }
        }

        /// <summary>
        /// While true, AifVarAttenInDB and AifVarGainDacValue drop writes, including the cal-file
        /// value that SetupIFSignalPath applies.
        /// </summary>
        public bool AifGainLock
        {
            get
            {
                return m_AifGainLock;
            }
            set
            {
                if (value != m_AifGainLock)
                {
                    m_AifGainLock = value;
                }
            }
        }

        public ADCDitherMode AifDitherMode
        {
            get
            {
                return m_Aif140DitherMode;
            }
            set
            {
            }
        }

        /// <summary>
        /// The cal file subscription lets later row changes update the stored DAC value. If the cal
        /// file is absent, the handler is never attached and the value stays 0.
        /// </summary>
        public override void Bind(HardwareManager hardwareManager)
        {
            Aif140ClampLatch.Bind(hardwareManager);
            Aif140InputLatch.Bind(hardwareManager);
            Aif140CalAttenLatch.Bind(hardwareManager);
            Aif140CalSourceLatch.Bind(hardwareManager);
            Aif140Cal300MHzEnableLatch.Bind(hardwareManager);

            m_Aif140ECal50MHzSwitch = hardwareManager.GetHardware("Aif140ECal50MHzSwitch") as BasicSwitch;
            m_Aif140ECalIFCombSwitch = hardwareManager.GetHardware("Aif140ECalIFCombSwitch") as BasicSwitch;
            m_Aif140IfPathSwitch = hardwareManager.GetHardware("Aif140IFPathSwitch") as BasicSwitch;
            m_Aif140DitherMux = hardwareManager.GetHardware("Aif140DitherMux") as BasicMux;
            m_Dif40IfPathMux = hardwareManager.GetHardware("Dif40IfPathMux") as BasicMux;
            m_ClockDistribution = hardwareManager.GetHardware("Aif140ClockDistribution") as Aif140ClockDistribution;
            m_CalSignalGenerator = hardwareManager.GetHardware("Aif140CalSignalGenerator") as CalSignalGenerator;
            m_Aif140VarAtten = hardwareManager.GetHardware("WideBandAifVarAttenuator") as Gain;
            m_Aif140VarGain = hardwareManager.GetHardware("Aif140VarGain") as Dac8Bit;
            m_FrequencyReference = hardwareManager.GetHardware("FrequencyReference") as GenovaFrequencyReferencePerf;

            BasicCalFile cal = m_AlignDataFactory.GetCalFile("WBAIFVarGainAdjustDAC") as BasicCalFile;
            if (cal != null)
            {
                cal.ItemChanged += new BasicCalFile.ItemChangedEventHandler(WBAIFVarGainAdjustDACRowChanged);
            }
        }

        /// <summary>
        /// The input and ECal routes are set before the reference output and the clock distribution
        /// are started. The dither mux is put on input 0 last.
        /// </summary>
        public override void Init()
        {
            AifInputRoute = WBAIFInputEnum.UserInput;
            AifECalOutputRoute = WBAIFECalOutputEnum.ECalOff;
            // Put the 300MHz clock on 2400\12 because that's the source for the step IF and we need that signal now.
            m_FrequencyReference.Ref2400MHzOutput = true;
            m_ClockDistribution.Initialize();
            m_Aif140DitherMux.CurrentMuxValue = 0;
        }

        /// <summary>
        /// The DIF40 mux is moved to input 1 only if it exists. A missing AIF140 path switch is
        /// reported as an error, and the gain and DAC steps still run.
        /// </summary>
        public override void SetupIFSignalPath(IFPathSelection ifPath, AIFSignalRouteConfig aifConfig)
        {
            if (m_Dif40IfPathMux != null)
            {
                m_Dif40IfPathMux.CurrentMuxValue = 1;
            }  
            if (m_Aif140IfPathSwitch != null)
            {
                m_Aif140IfPathSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
            }
            else
            {
                insertError(ReportEnumType.APPLICATION, "Aif140SignalRoute.SetupIFSignalPath() - AIF140 IF switch hardware is unavailable");
            }

            m_IFGainAdjust = aifConfig.IFGain;

            // Going through the property rather than the DAC field means the gain lock and the
            // equality check still apply.
            AifVarGainDacValue = m_AifVarGainDacValue;
        }

        /// <summary>
        /// Only row index 1 is used, and other rows are ignored. The value is truncated toward
        /// zero, so 37.9 becomes 37. Nothing is written to hardware here.
        /// </summary>
        private void WBAIFVarGainAdjustDACRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index == 1)
            {
                double value = (double)e.Value;
                m_AifVarGainDacValue = (int)value;
            }
        }


    }

}
