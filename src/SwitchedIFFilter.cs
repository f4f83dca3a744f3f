using System;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.AlignData;
using CalFiles = Agilent.SAPhysics.AlignData.CalFiles;
using System.Diagnostics;

#pragma warning disable 612

namespace HADS
{
    /// <summary>
    /// Drives the switched IF filter by writing FPGA latches. The I/Q DAC values come either
    /// straight from the DAC latches or from a 512-entry sweep RAM, which the sweep generator steps
    /// through. The RAM is filled from calibration tables that the Bind callbacks keep current.
    /// </summary>
    public class SwitchedIFFilter : LogicalMeasHW
    {
        public ManagedLatch m_FilterSelectLatch;
        public ManagedLatch m_IMLOSelectLatch;
        public ManagedLatch m_IDacLatch;
        public ManagedLatch m_QDacLatch;
        public ManagedLatch m_CompADacLatch;
        public ManagedLatch m_CompBDacLatch;
        public ManagedLatch m_SweepEnableLatch;
        public ManagedLatch m_RamAddressLatch;
        public ManagedLatch m_RamIDacWriteLatch;
        public ManagedLatch m_RamIDacReadLatch;
        public ManagedLatch m_RamQDacWriteLatch;
        public ManagedLatch m_RamQDacReadLatch;
        public ManagedLatch m_ResetSweepStrobeLatch;
        public ManagedLatch m_StartFreqLatch;
        public ManagedLatch m_SweepRateLatch;
        public ManagedLatch m_CurrentFreqLatch;
        public ManagedLatch m_IDacReadBackLatch;
        public ManagedLatch m_QDacReadBackLatch;
        public ManagedLatch m_NonLinearSelectLatch;
        protected HardwareStatistics m_hardwareStatistics;

        protected bool m_IMNullingOn = true;
        protected bool m_LONullingOn = true;
        protected bool m_DoIMNullingAlign = false;
        protected bool m_DoLONullingAlign = false;

        // Cals
        private int[] m_LONullingValues;     // LONullingCF
        private int[] m_IDacPreAmpOffValues; // IMNullingIDacPreAmpOff
        private int[] m_IDacPreAmpOnValues;  // IMNullingIDacPreAmpOn
        private int[] m_QDacPreAmpOffValues; // IMNullingQDacPreAmpOff
        private int[] m_QDacPreAmpOnValues;  // IMNullingQDacPreAmpOn
        private int[] m_TDacPreAmpOffValues; // IMNullingTDacPreAmpOff
        private int[] m_TDacPreAmpOnValues;  // IMNullingTDacPreAmpOn
        private int[] m_CalWindowValues;     // IMNullingCalWindow
                    
        // Firmware constants
        private readonly int SIZEOFIQTABLE      = 513;
        private readonly int SIZEOFCOMPTABLE    = 13;
        private readonly double MAX_START_FREQ  = 4096e6;
        private readonly double START_FREQ_REGSIZE = 2097152e0;
        private readonly double COUNTER_CLK     = 10e6;
        private readonly double STEPSIZE_RAMADDR = 8e6;
        private readonly double SWP_RATE_REGSIZE = 4294967296e0;
        private readonly double SCALING_FACTOR  = 16e0;
        private readonly uint LONULLING_CF_SIZE = 19;

        private enum m_IMLOModeEnum { IMNULLMODE, LONULLMODE };

        private enum m_SweepEnableEnum { USEDAC, USERAM };

        private enum m_WhatsInRamEnum { NONE, PAON, PAOFF, LOALIGN, IMALIGN };
        private SwitchedIFFilter.m_WhatsInRamEnum whatsLoaded = 
                                                    SwitchedIFFilter.m_WhatsInRamEnum.NONE;
        private bool imNeedsUpdate = true;      // IMNulling only
        private bool imAlignNeedsUpdate = false;// IMNulling Align only
        private bool m_SweepQDac = true;        // Flag set by set_LONullingAlign.
        private bool m_EAtten = false;
        protected bool m_PreAmp = false;
        private int m_IDacStartPoint;   // For Align calibration
        private int m_QDacStartPoint;   // For Align calibration
        private int m_IDacStopPoint;    // For Align calibration
        private int m_QDacStopPoint;    // For Align calibration
        private double m_sweepTimeSeg;  // For Align calibration
        private const double WIDEBAND_IF_FREQUENCY_255 = 750.0e6;
        private const double WIDEBAND_IF_FREQUENCY_500 = 877.1484375e6;
        private IFTypes m_IFType = 0;

        /// <summary>
        /// The constructor is necessarily more complex than in the usual case due to the
        /// large number of calibration tables that can be referenced.
        /// </summary>
        public SwitchedIFFilter()
        {
            // Needs to be constructed before Bind is called to be ready for
            // call backs.
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing SwitchedIFFilter object");

            // Every table is indexed by calibration row number, and row 0 is never used. The LO
            // table holds rows 1..18 in 19 slots, and the cal window holds rows 1..7 in 8 slots.
            m_LONullingValues   = new int[LONULLING_CF_SIZE];
            m_CalWindowValues   = new int[8];
            // 513 entries give rows 1..512, one for each sweep-RAM address 0..511. Until a
            // calibration callback fills them, every entry is zero.
            m_IDacPreAmpOffValues = new int[SIZEOFIQTABLE];
            m_IDacPreAmpOnValues  = new int[SIZEOFIQTABLE];
            m_QDacPreAmpOffValues = new int[SIZEOFIQTABLE];
            m_QDacPreAmpOnValues  = new int[SIZEOFIQTABLE];
            m_TDacPreAmpOffValues = new int[SIZEOFCOMPTABLE];
            m_TDacPreAmpOnValues  = new int[SIZEOFCOMPTABLE];
        }

        public FESignalRouteConfig Config 
        { 
            set 
            {
                m_IFType = value.IFType;
                m_EAtten = value.EAtten;
            }
        }

        public int FilterSelect
        {
            get { return (int)m_FilterSelectLatch.Value; }
        }
        public int IM_LO_Select
        {
            set { m_IMLOSelectLatch.Set(value); }
            get { return (int)m_IMLOSelectLatch.Value; }
        }
        public uint IDac
        {
            set { m_IDacLatch.Set(value); }
            get { return (uint)m_IDacLatch.Value; }
        }
        public uint QDac
        {
            set { m_QDacLatch.Set(value); }
            get { return (uint)m_QDacLatch.Value; }
        }
        public uint CompADac
        {
            set { m_CompADacLatch.Set(value); }
            get { return (uint)m_CompADacLatch.Value; }
        }
        public uint CompBDac
        {
            set { m_CompBDacLatch.Set(value); }
            get { return (uint)m_CompBDacLatch.Value; }
        }
        public uint SweepEnable
        {
            set { m_SweepEnableLatch.Set(value); }
            get { return (uint)m_SweepEnableLatch.Value; }
        }
        public uint RamAddress
        {
            set { m_RamAddressLatch.Set(value); }
            get { return (uint)m_RamAddressLatch.Value; }
        }
        public uint RamIDac
        {
            set { m_RamIDacWriteLatch.Set(value); }
            get { return (uint)m_RamIDacReadLatch.Value; }
        }
        public uint RamQDac
        {
            set { m_RamQDacWriteLatch.Set(value); }
            get { return (uint)m_RamQDacReadLatch.Value; }
        }
        public uint ResetSweepStrobe
        {
            set { m_ResetSweepStrobeLatch.Set(value); }
            get { return (uint)m_ResetSweepStrobeLatch.Value; }
        }
        public uint StartFreq
        {
            set { m_StartFreqLatch.Set(value); }
            get { return (uint)m_StartFreqLatch.Value; }
        }
        public uint SweepRate
        {
            set { m_SweepRateLatch.Set(value); }
            get { return (uint)m_SweepRateLatch.Value; }
        }
        public double CurrentFreq
        {
            get
            {
                // One count is 4096e6 / 2097152 = 1953.125 Hz. A readback of 512000 therefore
                // gives 1 GHz.
                double f = (double)m_CurrentFreqLatch.Value * MAX_START_FREQ / START_FREQ_REGSIZE;
                return f;
            }
        }
        public uint IDacReadBack
        {
            get { return (uint)m_IDacReadBackLatch.Value; }
        }
        public uint QDacReadBack
        {
            get { return (uint)m_QDacReadBackLatch.Value; }
        }
        public uint NonLinear
        {
            set { m_NonLinearSelectLatch.Set(value); }
            get { return (uint)m_NonLinearSelectLatch.Value; }
        }

        // I/M-Nulling functions
        public bool IMNullingMode
        {
            set { m_IMNullingOn = value;  }
            get { return m_IMNullingOn; }
        }

        // LO-Nulling functions
        public bool LONullingMode
        {
            set { m_LONullingOn = value; }
            get { return m_LONullingOn; }
        }
        public uint SizeLONullingCF
        { 
            get { return LONULLING_CF_SIZE; } 
        }    

        /// <summary>
        /// Binds latches and callback definitions.
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            m_FilterSelectLatch.Bind(hwMgr);
            m_IMLOSelectLatch.Bind(hwMgr);
            m_IDacLatch.Bind(hwMgr);
            m_QDacLatch.Bind(hwMgr);
            m_CompADacLatch.Bind(hwMgr);
            m_CompBDacLatch.Bind(hwMgr);
            m_SweepEnableLatch.Bind(hwMgr);
            m_RamAddressLatch.Bind(hwMgr);
            m_RamIDacWriteLatch.Bind(hwMgr);
            m_RamIDacReadLatch.Bind(hwMgr);
            m_RamQDacWriteLatch.Bind(hwMgr);
            m_RamQDacReadLatch.Bind(hwMgr);
            m_ResetSweepStrobeLatch.Bind(hwMgr);
            m_StartFreqLatch.Bind(hwMgr);
            m_SweepRateLatch.Bind(hwMgr);
            m_CurrentFreqLatch.Bind(hwMgr);
            m_IDacReadBackLatch.Bind(hwMgr);
            m_QDacReadBackLatch.Bind(hwMgr);
            m_NonLinearSelectLatch.Bind(hwMgr);

            // LO Nulling Cals
            var cal = AlignDataFactory.Instance.GetCalFile("LONulling") as CalFiles.BasicCalFile;
            // A cal file that is not found gets no handler, so its table keeps its zero entries.
            if (cal != null) cal.ItemChanged += LONullingRowChanged;
            // I/M Nulling Cals.
            cal = AlignDataFactory.Instance.GetCalFile("IMNullingIDacPreAmpOff") as CalFiles.BasicCalFile;
            if (cal != null) cal.ItemChanged += IMNullingIDacPreAmpOffRowChanged;

            cal = AlignDataFactory.Instance.GetCalFile("IMNullingQDacPreAmpOff") as CalFiles.BasicCalFile;
            if (cal != null) cal.ItemChanged += IMNullingQDacPreAmpOffRowChanged;

            cal = AlignDataFactory.Instance.GetCalFile("IMNullingTDacPreAmpOff") as CalFiles.BasicCalFile;
            if (cal != null) cal.ItemChanged += IMNullingTDacPreAmpOffRowChanged;

            cal = AlignDataFactory.Instance.GetCalFile("IMNullingIDacPreAmpOn") as CalFiles.BasicCalFile;
            if (cal != null) cal.ItemChanged += IMNullingIDacPreAmpOnRowChanged;

            cal = AlignDataFactory.Instance.GetCalFile("IMNullingQDacPreAmpOn") as CalFiles.BasicCalFile;
            if (cal != null) cal.ItemChanged += IMNullingQDacPreAmpOnRowChanged;

            cal = AlignDataFactory.Instance.GetCalFile("IMNullingTDacPreAmpOn") as CalFiles.BasicCalFile;
            if (cal != null) cal.ItemChanged += IMNullingTDacPreAmpOnRowChanged;

            cal = AlignDataFactory.Instance.GetCalFile("IMNullingCalWindow") as CalFiles.BasicCalFile;
            if (cal != null) cal.ItemChanged += IMNullingCalWindowRowChanged;
        }

        /// <summary>
        /// According to the architecture expectations, Init() does not loadFpga at this point 
        /// (loadFpgaConfig will be called later), so we cannot write to the FPGA here.
        /// </summary>
        public override void Init()
        {
        }

        public virtual void SetupSweep(SweepSegmentInfo segmentInfo)
        {
            m_PreAmp = segmentInfo.PreAmpModeSetting != PreAmpMode.Off;
            // Band break 0 takes the LO-nulling path, and every other band takes the IM-nulling
            // path. On each path, a pending alignment comes before normal nulling, and nulling
            // comes before off.
            if (segmentInfo.BandBreakIndex == 0)
            {
                // This flag is set by set_LONullingAlign and cleared at the end of
                // doLONullingAlign, so each request runs one alignment sweep.
                if (m_DoLONullingAlign)
                {
                    doLONullingAlign();
                } 
                else if (m_LONullingOn)
                { 
                    set_LONulling(); 
                }
                else
                {
                    set_IMLONullingOff();
                }
            }
            else
            {
                // m_DoIMNullingAlign follows row 6 of the cal window table. It stays set for every
                // later segment until that row changes.
                if (m_DoIMNullingAlign)
                {
                    doIMNullingAlign(segmentInfo);
                }
                else if (m_IMNullingOn)
                {
                    set_IMNulling(segmentInfo);
                }
                else
                {
                    set_IMLONullingOff();
                }
            }
        }

        /// <summary>
        /// Set IM/LO Nulling off and disable filter nonlinear cal.
        /// </summary>
        public void set_IMLONullingOff()
        {
            // With RAM sweeping disabled, the hardware uses the DAC latch values, so the fixed
            // 2048 written to both DACs takes effect.
            m_SweepEnableLatch.Set((byte)m_SweepEnableEnum.USEDAC); // Not using RAM
            m_IDacLatch.Set(2048);
            m_QDacLatch.Set(2048);
        }
        
        /// <summary>
        /// This routine loads the RAM with either downward (for IM Nulling Align) or upward 
        /// (for LO Nulling Align) sweeping DACs.  The range of the DACs is from start DAC 
        /// value to stop DAC value.  It is the responsibility of the calling function to 
        /// ensure that these DAC values are within a valid range.  The filter is also disabled 
        /// for the duration of the alignment.
        /// </summary>
        /// <param name="IDacStart">Integer starting DAC value</param>
        /// <param name="IDacStop">Integer stop DAC value</param>
        /// <param name="QDacStart">Integer starting DAC value</param>
        /// <param name="QDacStop">Integer stop DAC value</param>
        /// <param name="sweepQDac">Sweep flag, true == sweep starting with QDac</param>
        /// <param name="swpTime">Alignment sweep time</param>
        public void set_LONullingAlign(int IDacStart, int IDacStop, int QDacStart,
            int QDacStop, bool sweepQDac, double swpTime)
        {
            m_IDacStartPoint = IDacStart;
            m_QDacStartPoint = QDacStart;
            m_IDacStopPoint = IDacStop;
            m_QDacStopPoint = QDacStop;
            // This only records the request. The RAM is loaded and the sweep started by the next
            // SetupSweep on band break 0.
            m_DoLONullingAlign = true;
            m_SweepQDac = sweepQDac;
            m_sweepTimeSeg = swpTime;
        }

        public void SetFilterSelect(IFPathSelection ifPathSelection)
        {
            if (ifPathSelection == null)
            {
                // LowPass
                m_FilterSelectLatch.Set(0);
            }
            else
            {
                // This is an exact floating-point comparison. Only a first IF of exactly 750e6
                // selects path 1, and every other value, or no selection, selects path 0.
                if (ifPathSelection.FirstIFFrequency == WIDEBAND_IF_FREQUENCY_255)
                {
                    // IF2
                    m_FilterSelectLatch.Set(1);
                }
                else // All others, including WIDEBAND_IF_FREQUENCY_500
                {
                    // Lowpass
                    m_FilterSelectLatch.Set(0);
                }
            }
        }

        /// <summary>
        /// This function loads the RAM with the DACs values for I/M Nulling and calls the
        /// functions for setting the sweep parameters for the Sweep Generator.
        /// </summary>
        /// <param name="segmentInfo">Struct SweepSegmentInfo of type SweepSegmentInfo</param>
        protected void set_IMNulling(SweepSegmentInfo segmentInfo)
        {
            // If neither ON nor OFF are in ram, ie m_WhatsInRam == NONE, or new values
            // are read at switch points load values from preset.
            if (segmentInfo.PreAmpModeSetting == PreAmpMode.Off && (whatsLoaded != 
                SwitchedIFFilter.m_WhatsInRamEnum.PAOFF || imNeedsUpdate))
            {
                loadIDacRam(m_IDacPreAmpOffValues);
                loadQDacRam(m_QDacPreAmpOffValues);
                // Only row 1 of the compensation table is used here, and it sets CompADac.
                CompADac = (uint)m_TDacPreAmpOffValues[1];
                whatsLoaded = SwitchedIFFilter.m_WhatsInRamEnum.PAOFF;
                imNeedsUpdate = false;
            }
            else if ((segmentInfo.PreAmpModeSetting != PreAmpMode.Off) 
                && (whatsLoaded != SwitchedIFFilter.m_WhatsInRamEnum.PAON) 
                || (imNeedsUpdate && whatsLoaded == SwitchedIFFilter.m_WhatsInRamEnum.PAON))
            {
                loadIDacRam(m_IDacPreAmpOnValues);
                loadQDacRam(m_QDacPreAmpOnValues);
                CompADac = (uint)m_TDacPreAmpOnValues[1];
                whatsLoaded = SwitchedIFFilter.m_WhatsInRamEnum.PAON;
                imNeedsUpdate = false;
            }

            double startFreq = segmentInfo.StartFreq; // Tells location of Ram table
            double stopFreq = segmentInfo.StopFreq;
            double dwell = segmentInfo.SweepTime;
            double scaledStartFreq;
            double swpPerTime;

            // A zero-span, zero-time segment gets a rate of 0 rather than evaluating 0/0.
            if ((startFreq == stopFreq) && (dwell == 0.0))
                swpPerTime = 0.0;
            else
                swpPerTime = ((stopFreq - startFreq) / dwell) * SWP_RATE_REGSIZE * SCALING_FACTOR / (COUNTER_CLK * STEPSIZE_RAMADDR);
            // Start frequency is in counts of 1953.125 Hz, so 1 GHz becomes 512000. Adding 0.5
            // before the int cast rounds to the nearest count for non-negative values. Negative
            // values are clamped to 0 on the next lines.
            scaledStartFreq = startFreq * START_FREQ_REGSIZE / MAX_START_FREQ;
            int setSweepRate = (int)(swpPerTime + 0.5);
            int setStartFreq = (int)(scaledStartFreq + 0.5);
            if (setStartFreq < 0) { setStartFreq = 0; }
            // 2093056 counts is 2093056 * 1953.125 = 4.088 GHz. Segments that start at or above
            // that frequency get nulling turned off instead of a RAM sweep.
            if (setStartFreq < 2093056)
            {
                m_NonLinearSelectLatch.Set (0);
                // Rate and start frequency are written before the reset strobe, and RAM sweeping
                // is enabled last.
                m_SweepRateLatch.Set(setSweepRate);
                m_StartFreqLatch.Set(setStartFreq);
                m_ResetSweepStrobeLatch.Set(1);
                m_IMLOSelectLatch.Set((byte)m_IMLOModeEnum.IMNULLMODE);     // IMNulling
                m_SweepEnableLatch.Set ((byte)m_SweepEnableEnum.USERAM);    // Sweep
            }
            else
            {
                set_IMLONullingOff();   // Disable filter nonlinear cal
            }
        }

        /// <summary>
        /// This function loads the bands values for LO Nulling in the correct DAC
        /// and calls the sweep rate.  It also enables the IM/LO Select to make it 
        /// static in nature.
        /// </summary>
        protected void set_LONulling()
        {
            // LO nulling uses fixed DAC values, so the RAM is bypassed.
            m_IMLOSelectLatch.Set((byte)SwitchedIFFilter.m_IMLOModeEnum.LONULLMODE);    // LONulling
            m_SweepEnableLatch.Set((byte)SwitchedIFFilter.m_SweepEnableEnum.USEDAC);    // Not using RAM

            // LO table rows come in I/Q pairs. IF40 uses 1/2, IF70 3/4 and IF322 5/6. With
            // E-atten, those become 7..12, and with the preamp, 13..18. The preamp takes priority
            // over E-atten, and unknown IF types use the IF40 base pair.
            switch (m_IFType)
            {
            case IFTypes.IF40:
                if (m_PreAmp) // PreAmp mode, on, is possible even if E-atten is not expected.
                {
                    m_IDacLatch.Set(m_LONullingValues[13]); // preAmpIDacIF40Index
                    m_QDacLatch.Set(m_LONullingValues[14]); // preAmpQDacIF40Index
                }
                else if (m_EAtten)
                {
                    m_IDacLatch.Set(m_LONullingValues[7]);  // ieAttIDacIF40Index
                    m_QDacLatch.Set(m_LONullingValues[8]);  // ieAttQDacIF40Index
                }
                else
                {
                    m_IDacLatch.Set(m_LONullingValues[1]);
                    m_QDacLatch.Set(m_LONullingValues[2]);
                }
                break;
            case IFTypes.IF70:  // IF_1
                if (m_PreAmp)   
                {
                    m_IDacLatch.Set(m_LONullingValues[15]); // preAmpIDacIF1Index
                    m_QDacLatch.Set(m_LONullingValues[16]); // preAmpQDacIF1Index
                }
                else if (m_EAtten)
                {
                    m_IDacLatch.Set(m_LONullingValues[9]); // ieAttIDacIF1Index
                    m_QDacLatch.Set(m_LONullingValues[10]); // ieAttQDacIF1Index
                }
                else
                {
                    m_IDacLatch.Set(m_LONullingValues[3]);
                    m_QDacLatch.Set(m_LONullingValues[4]);
                }
                break;
            case IFTypes.IF322:     // IF_2
                if (m_PreAmp)       
                {
                    m_IDacLatch.Set(m_LONullingValues[17]); // preAmpIDacIF2Index
                    m_QDacLatch.Set(m_LONullingValues[18]); // preAmpQDacIF2Index
                }
                else if (m_EAtten)
                {
                    m_IDacLatch.Set(m_LONullingValues[11]); // ieAttIDacIF2Index
                    m_QDacLatch.Set(m_LONullingValues[12]); // ieAttQDacIF2Index
                }
                else
                {
                    m_IDacLatch.Set(m_LONullingValues[5]);
                    m_QDacLatch.Set(m_LONullingValues[6]);
                }
                break;
            default:
                m_IDacLatch.Set(m_LONullingValues[1]);
                m_QDacLatch.Set(m_LONullingValues[2]);
                break;
            }
        }
        
        // I/M-Nulling functions
        /// <summary>
        /// This function loads the values for IM Nulling DAC sweep align in the Sweep RAM.  
        /// It also sets the NonLinearSelectLatch to 0, the StartFreqLatch to 0 and 
        /// ResetSweepStrobeLatch to 1.
        /// </summary>
        protected void doIMNullingAlign(SweepSegmentInfo segmentInfo)
        {
            // The alignment pattern is rewritten only when the RAM holds something else or the cal
            // window has changed since the last load.
            if (whatsLoaded != SwitchedIFFilter.m_WhatsInRamEnum.IMALIGN || imAlignNeedsUpdate)
            {
                loadIQDacRamIMAlign();   // Load Ram for IM Align
                whatsLoaded = SwitchedIFFilter.m_WhatsInRamEnum.IMALIGN;
                imAlignNeedsUpdate = false;
            }

            // Used by IF filter overload align to find center of the passband shape.
            m_NonLinearSelectLatch.Set(0);
            // Start frequency 0 makes the sweep begin at RAM address 0, where the alignment
            // pattern starts.
            m_StartFreqLatch.Set(0);
            m_ResetSweepStrobeLatch.Set(1); // Used only for Align sweeps.
        }

        /// <summary>
        /// This function loads the values for LO Nulling DAC sweep align in the Sweep RAM. 
        /// </summary>
        protected void doLONullingAlign()
        {
            // Load RAM according to flag that LO/IQ are to be interchanged.
            // minFastDac etc. minimum DAC to sweep over.
            
            int numOfPoints = 512 - 1;  // last point
            int minFastDac;
            int maxFastDac;
            int minSlowDac;
            int maxSlowDac;

            double secPerPoint;
            uint sweepRate;

            if (m_SweepQDac)
            {
                minFastDac = m_IDacStartPoint;
                maxFastDac = m_IDacStopPoint;
                minSlowDac = m_QDacStartPoint;
                maxSlowDac = m_QDacStopPoint;
            }
            else
            {
                minFastDac = m_QDacStartPoint;
                maxFastDac = m_QDacStopPoint;
                minSlowDac = m_IDacStartPoint;
                maxSlowDac = m_IDacStopPoint;
            }
                    
            // The stored sweep time is used as is, so the rate below is inversely proportional to
            // it.
            secPerPoint = m_sweepTimeSeg;
                    
            // Load sweep rate control
            sweepRate = (uint)System.Math.Round(
                (numOfPoints / secPerPoint) * SWP_RATE_REGSIZE * 
                                   SCALING_FACTOR / COUNTER_CLK);
                    
            // Load RAM for LO Align
            loadIQDacRamLOAlign(minFastDac, maxFastDac, minSlowDac, maxSlowDac);

            // Load sweep information
            m_NonLinearSelectLatch.Set(0);
            m_StartFreqLatch.Set(0);
            m_ResetSweepStrobeLatch.Set(1);
            m_SweepRateLatch.Set(sweepRate);
            m_SweepEnableLatch.Set((byte)m_SweepEnableEnum.USERAM);       // Sweep
            m_IMLOSelectLatch.Set((byte)(m_IMLOModeEnum.LONULLMODE)); // LONulling
            // The LO alignment pattern overwrote the sweep RAM, so the next IM-nulling or IM-align
            // setup must reload its table or pattern.
            whatsLoaded = SwitchedIFFilter.m_WhatsInRamEnum.LOALIGN;
            imNeedsUpdate = true;   // After align need to reload IM Nulling filter in Ram
            m_DoLONullingAlign = false;
        }

        /// <summary>
        /// This function loads the IDac with values based on the pre-amp state
        /// which has been determined by the above function set_IMNulling.
        /// </summary>
        /// <param name="dacValues"></param>
        private void loadIDacRam(int[] dacValues)
        {
            // Load IDac
            for (int count = 1; count < SIZEOFIQTABLE; count++)
            {
                // Table row count is written to RAM address count - 1. Rows 1..512 fill addresses
                // 0..511, and row 0 is never written.
                m_RamAddressLatch.Set(count - 1);
                m_RamIDacWriteLatch.Set(dacValues[count]);
            }
        }

        /// <summary>
        /// This function loads the QDac with values based on the pre-amp state
        /// which has been determined by the above function set_IMNulling.
        /// </summary>
        /// <param name="dacValues"></param>
        private void loadQDacRam(int[] dacValues)
        {
            // Load QDac
            for (int count = 1; count < SIZEOFIQTABLE; count++)
            {
                m_RamAddressLatch.Set(count - 1);
                m_RamQDacWriteLatch.Set(dacValues[count]);
            }
        }
        
        /// <summary>
        /// This function loads the Ram tables for IM Nulling Alignment.
        /// </summary>
        private void loadIQDacRamIMAlign()
        {
            // Load RAM according to flag that LO/IQ are to be interchanged.
            double startSwVal1 = m_CalWindowValues[1];
            double stopSwVal1 = m_CalWindowValues[2];
            double startSwVal2 = m_CalWindowValues[3];
            double stopSwVal2 = m_CalWindowValues[4];
            int iijLimit = m_CalWindowValues[5];
            int switchType = m_CalWindowValues[7];
            
            // Initialize the variables
            int iiSw1, iiSw2;
            
            int iiDivIndej 	= (int) ((stopSwVal1 - startSwVal1) / iijLimit + 0.5);
            int iiqDivIndej = (int) ((stopSwVal2 - startSwVal2) / iijLimit + 0.5);
            
            if (switchType != 0)
            {
                // The step is rounded to an integer. For example, a range of 1000..3000 over 100
                // points gives a step of 20, so address k gets 1000 + 20 * k.
                iiSw2 = (int)((stopSwVal2 - startSwVal2) / iijLimit + 0.5);
                // Switching of the indent and quad indent every iijLimit
                for (int counter = 0; counter < iijLimit; counter++)
                {
                    iiSw1 = (int)(startSwVal2 + iiSw2 * counter + 0.5);
                    m_RamAddressLatch.Set(counter);
                    m_RamIDacWriteLatch.Set((int)((counter % 2) == 0 ? stopSwVal1 : startSwVal1));
                    m_RamQDacWriteLatch.Set(iiSw1);
                }
            }
            else
            {
                iiSw1 = (int)((stopSwVal1 - startSwVal1) / iijLimit + 0.5);
                // Switching of the indent and quad indent every iijLimit
                for (int counter = 0; counter < iijLimit; counter++)
                {
                    iiSw2 = (int)(startSwVal1 + iiSw1 * counter + 0.5);
                    m_RamAddressLatch.Set(counter);
                    m_RamIDacWriteLatch.Set(iiSw2);
                    m_RamQDacWriteLatch.Set((int)((counter % 2) == 0 ? stopSwVal2 : startSwVal2));
                }
            }
        }

        /// <summary>
        /// This function loads the upward sweeping DACs used in the LO Nulling alignment.
        /// Given a minimum and maximum value, the hardware will sweep in a single fashion, 
        /// arbitrary always climbing from the min to the max.
        /// </summary>
        /// <param name="minFastDac">Minimum value fast DAC</param>
        /// <param name="maxFastDac">Maximum value fast DAC</param>
        /// <param name="minSlowDac">Minimum value slow DAC</param>
        /// <param name="maxSlowDac">Maximum value slow DAC</param>
        private void loadIQDacRamLOAlign(int minFastDac, int maxFastDac, 
            int minSlowDac, int maxSlowDac)
        {
            // set number of sweep points
            double numOfPoints = 512 - 1; // stop point should == ramAddress -1: ramAddr = 511, stop = 511.
            uint setDacValue;
            // This is a floating-point step across 511 intervals, so the last address reaches the
            // maximum. For example, a range of 1000..3044 gives a step of 4.0, and address 511
            // gets 1000 + 2044 = 3044. Each value is truncated toward zero before the minimum is
            // added.
            double vDacValue = (maxSlowDac - minSlowDac) / numOfPoints;
            if (m_SweepQDac)
            {
                // The bound uses <=, so all 512 addresses 0..511 are written.
                for (int counter = 0; counter <= numOfPoints; counter++)
                {
                    m_RamAddressLatch.Set(counter);
                    setDacValue = (uint)(counter * vDacValue);
                    m_RamQDacWriteLatch.Set(setDacValue + (uint)minSlowDac);
                    // The fast DAC holds its maximum on even addresses and its minimum on odd
                    // ones.
                    m_RamIDacWriteLatch.Set((counter % 2) == 0 ? maxFastDac : minFastDac);
                }
                // Makes sure that it sweeps both ways in next align iteration
                m_SweepQDac = false;
            }
            else
            {
                for (int counter = 0; counter <= numOfPoints; counter++)
                {
                    m_RamAddressLatch.Set(counter);
                    m_RamQDacWriteLatch.Set((counter % 2) == 0 ? maxFastDac : minFastDac);
                    setDacValue = (uint)(counter * vDacValue);
                    m_RamIDacWriteLatch.Set(setDacValue + (uint)minSlowDac);
                }
                // Makes sure that it sweeps both ways in next align iteration
                m_SweepQDac = true;
            }
        }

        /// <summary>
        /// This function tests the ability to set up a step pattern in the DACs.
        /// </summary>
        private void test_StepPattern()
        {
            const int idx1 = 0;
            const int idx3 = 5;
            const int idx4 = 505;
            // This fills the first half of the RAM (0..255) with the start points plus 255, and
            // the second half (256..511) with 2048. It then swaps one address in each half, 5 and
            // 505.
            int idx2 = 512 / 2;
            int qVal = 2048;
            int iVal = m_IDacStartPoint + 255;
            int jVal = m_QDacStartPoint + 255;
            for (int Idx = idx1; Idx < idx2; Idx++)
            {
                m_RamAddressLatch.Set(Idx);
                m_RamQDacWriteLatch.Set(jVal);
                m_RamIDacWriteLatch.Set(iVal);

                m_RamAddressLatch.Set(Idx + idx2);
                m_RamQDacWriteLatch.Set(qVal);
                m_RamIDacWriteLatch.Set(qVal);
            }
            m_RamAddressLatch.Set(idx3);
            m_RamQDacWriteLatch.Set(qVal);
            m_RamIDacWriteLatch.Set(qVal);
            m_RamAddressLatch.Set(idx4);
            m_RamQDacWriteLatch.Set(jVal);
            m_RamIDacWriteLatch.Set(iVal);

        }

        // Cal call backs
        private void LONullingRowChanged(object sender, CalFiles.CalFileChangedEventArgs e)
        {
            var itmIdx = e.Index;
            var itmVal = e.Value;
            // The LO table accepts row 0 and ignores rows beyond its 19 slots. Unlike the IM
            // tables, a change here sets no update flag, because set_LONulling reads the table
            // directly on every call.
            if (itmIdx < m_LONullingValues.Length)
            {
                m_LONullingValues[itmIdx] = (int)itmVal;
            }
        }
        private void IMNullingIDacPreAmpOffRowChanged(object sender, CalFiles.CalFileChangedEventArgs e)
        {
            var itmIdx = e.Index;
            // Row 0 is skipped to match the RAM mapping, where table row n goes to RAM address n -
            // 1.
            if (itmIdx <= 0)
                return;
            var itmVal = e.Value;
            m_IDacPreAmpOffValues[itmIdx] = (int)itmVal;
            // This marks the IM tables stale, so set_IMNulling reloads the table that is currently
            // in RAM on its next call.
            imNeedsUpdate = true;
        }

        private void IMNullingQDacPreAmpOffRowChanged(object sender, CalFiles.CalFileChangedEventArgs e)
        {
            var itmIdx = e.Index;
            if (itmIdx <= 0)
                return;

            var itmVal = e.Value;
            m_QDacPreAmpOffValues[itmIdx] = (int)itmVal;
            imNeedsUpdate = true;
        }

        private void IMNullingTDacPreAmpOffRowChanged(object sender, CalFiles.CalFileChangedEventArgs e)
        {
            var itmIdx = e.Index;
            if (itmIdx <= 0)
                return;

            var itmVal = e.Value;
            m_TDacPreAmpOffValues[itmIdx] = (int)itmVal;
            imNeedsUpdate = true;
        }

        private void IMNullingIDacPreAmpOnRowChanged(object sender, CalFiles.CalFileChangedEventArgs e)
        {
            var itmIdx = e.Index;
            if (itmIdx <= 0)
                return;

            var itmVal = e.Value;
            m_IDacPreAmpOnValues[itmIdx] = (int)itmVal;
            imNeedsUpdate = true;
        }

        private void IMNullingQDacPreAmpOnRowChanged(object sender, CalFiles.CalFileChangedEventArgs e)
        {
            var itmIdx = e.Index;

            if (itmIdx <= 0)
                return;
            var itmVal = e.Value;
            m_QDacPreAmpOnValues[itmIdx] = (int)itmVal;
            imNeedsUpdate = true;
        }

        private void IMNullingTDacPreAmpOnRowChanged(object sender, CalFiles.CalFileChangedEventArgs e)
        {
            var itmIdx = e.Index;
            if (itmIdx <= 0)
                return;

            var itmVal = e.Value;
            m_TDacPreAmpOnValues[itmIdx] = (int)itmVal;
            imNeedsUpdate = true;
        }

        private void IMNullingCalWindowRowChanged(object sender, CalFiles.CalFileChangedEventArgs e)
        {
            var itmIdx = e.Index;
            if (itmIdx <= 0)
                return;

            var itmVal = e.Value;
            m_CalWindowValues[itmIdx] = (int)itmVal;
            // Any cal window change forces the alignment pattern to be rebuilt. Row 6 equal to 1
            // turns IM alignment on for later sweeps, and any other value turns it off.
            imAlignNeedsUpdate = true;
            if (m_CalWindowValues[6] == 1)
                m_DoIMNullingAlign = true;
            else
                m_DoIMNullingAlign = false;
        }

    }   // End class SwitchedIFFilter

    /// <summary>
    /// This variant is for RF-preselected sweeps. It can enable only LO nulling or turn nulling
    /// off, never IM nulling.
    /// </summary>
    public class RFPreselSwitchedIFFilter : SwitchedIFFilter
    {
        public RFPreselSwitchedIFFilter()
        {

        }

        public void SetupSweepRFPreselected(SweepSegmentInfo segmentInfo)
        {
            m_PreAmp = segmentInfo.PreAmpModeSetting != PreAmpMode.Off;
            // Band break indices up to 9 take the LO-nulling path, with the same alignment and
            // on/off priority as SetupSweep. Higher bands always have nulling off.
            if (segmentInfo.BandBreakIndex <= 9)
            {
                if (m_DoLONullingAlign)
                {
                    doLONullingAlign();
                }
                else if (m_LONullingOn)
                {
                    set_LONulling();
                }
                else
                {
                    set_IMLONullingOff();
                }
            }
            else
            {
                set_IMLONullingOff();
            }
        }

    }   // End class RFPreselSwitchedIFFilter
}   // End namespace HADS
