/*
 * Drives the swept LO output for an external mixer. It turns LO frequencies and sweep rates into
 * latch values, loads RAM addresses 0 to 511 with power DAC values from calibration tables, and
 * runs detector-voltage searches that set the LO power DAC or an attenuator on the USB mixer.
 * Calibration tables, calibration temperatures and temperature coefficients are not read on
 * demand: Bind subscribes row-changed handlers that copy each cal-file row into arrays and fields
 * as it changes. SetupSweep records the band route and then chooses off, calibration or on from
 * the LO state; the on path picks an X2 table, scales and loads the RAM, writes the sweep latches
 * and strobes reset last. USB connect and disconnect events switch between the standard and USB
 * table sets, and LO-loss events are passed on only while the LO is on.
 */
using System;
using System.Collections;
using Agilent.Physics;
using Agilent.Physics.Configuration;
using Agilent.Physics.Exceptions;
using Agilent.Physics.HWInterfaces;
using Agilent.Physics.Logging;
using Agilent.Physics.Paths;
using Agilent.Physics.Timing;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.Configuration;
using Agilent.SAPhysics.Exceptions;
using Agilent.SAPhysics.SAPath;
using Agilent.SAPhysics.SAServer;
using System.Diagnostics;

namespace HADS
{
    public class ExternalMixLo : LogicalMeasHW
    {
        #region inner_enums

        /// <summary>
        /// Values match the integers in row 1 of the ExtMixMode cal file, which
        /// ExtMixModeRowChanged casts straight to this enum. For an external-mixer route,
        /// SetupSweep treats ExtMixLoCal on its own and every other value, ExtMixLoOff included, as
        /// LO on.
        /// </summary>
        public enum ExtMixLoStateEnum
        {
            ExtMixLoOff = 0,
            ExtMixLoOnX1 = 1,
            ExtMixLoOnX2 = 2,
            ExtMixLoCal = 3
        }

        /// <summary>
        /// Values written to the sweep-enable latch. 0 is written before every routine that forces
        /// the power DAC directly, and 1 is written only in SetHwForExtMixLoOn, after the RAM has
        /// been loaded.
        /// </summary>
        enum m_SweepEnableEnum
        {
            USEDAC = 0,
            USERAM = 1
        }
        #endregion

        /// <summary>
        /// Start and mid-band LO frequencies in Hz. Cal table entry x (1 to 256) sits at start + 25
        /// MHz × (x − 1), so X1 covers 3.5 GHz to 9.875 GHz and X2 covers 7.75 GHz to 14.125 GHz.
        /// The mid-band values are where the frequency term of the temperature correction in
        /// loadExtLORam becomes zero.
        /// </summary>
        private const double sm_StartLoFreqX1Path = 3.5e+9;
        private const double sm_StartLoFreqX2Path = 7.75e+9;
        private const double sm_MidBandLoFreqX1Path = 5.5e+9;
        private const double sm_MidBandLoFreqX2Path = 11.0e+9;
        /// <summary>
        /// One cal-table step, which is also 4096 counts of the frequency latch, so one latch count
        /// is 25e6 / 4096 = 6103.515625 Hz.
        /// </summary>
        private const double sm_FreqIncrement = 25.0e6;

        /// <summary>
        /// 257 slots. No row-changed handler stores a DAC value in slot 0: the path handlers send
        /// row 0 to a calibration temperature and the USB handlers reject it. Slots 1 to 256 hold
        /// the values loaded into RAM.
        /// </summary>
        private readonly int SIZEOFCALTABLE;  // =257
        /// <summary>
        /// Only index 1 is ever written, because ExtMixModeRowChanged rejects index 0; a row index
        /// of 2 or more would fall outside this array.
        /// </summary>
        private readonly int SIZEOFMODETABLE; // =2
        private readonly double FREQSTEPSIZE;

        /// <summary>
        /// Key under which the connected USB mixer is registered. AddUSBInfo replaces it on each
        /// connect, and RemoveUSBInfo deletes the entry stored under the same key.
        /// </summary>
        private Guid m_ExtMixGUID = new Guid();

        // Hardware
        public Dac12Bit m_LO2SweptPowerControlDac;
        /// <summary>
        /// The latches are only used after Bind has bound them to the hardware manager. The
        /// frequency latches hold values encoded by FreqToLatchVal and decoded by
        /// adjustFreqForPath.
        /// </summary>
        public ManagedLatch m_ExtLOSweepEnableLatch;
        public ManagedLatch m_ExtLORamAddressLatch;
        public ManagedLatch m_ExtLORamWriteLatch;
        public ManagedLatch m_ExtLORamReadLatch;
        public ManagedLatch m_ExtLO2DacReadBackLatch;
        public ManagedLatch m_ExtLOResetSweepStrobeLatch;
        public ManagedLatch m_ExtLOStartFreqLatch;
        public ManagedLatch m_ExtLOStopFreqLatch;
        public ManagedLatch m_ExtLONextStartFreqLatch;
        public ManagedLatch m_ExtLOSweepRateLatch;
        public ManagedLatch m_ExtLOCurrentFreqLatch;
        public ManagedLatch m_UWMixer2IFLOLatch;
        public ManagedLatch m_LOFreqDoubler;
        public ManagedLatch m_UWMixer2In;
        public ManagedLatch m_SwitchControlAllLatch;

        /// <summary>
        /// The HardwareStatistics subsystem reference used to track hardware statistics (including temperature.)
        /// </summary>
        protected HardwareStatistics m_hardwareStatistics;

        /// <summary>
        /// The ExternalMixerUSB subsystem reference that provides information related to the 
        /// Agilent LE0005B External Mixer LO module and the Agilent M9211A Biscayne PXIE 6U Chassis
        /// </summary>
        protected ExternalMixerUSB m_ExternalMixerUSB;

        // Data
        private int[] m_ExtMixLoX1CalValues;
        /// <summary>
        /// Each table is filled row by row by its cal-file handler and stays all zero if its cal
        /// file did not exist when Bind ran.
        /// </summary>
        private int[] m_ExtMixLoX2CalValues;
        private int[] m_ExtMixLoX2ACalValues;
        private int[] m_ExtMixLoX2BCalValues;
        private int[] m_ExtMixLoX1USBCalValues;
        private int[] m_ExtMixLoX2USBCalValues;
        private int[] m_ExtMixLoX2AUSBCalValues;
        private int[] m_ExtMixLoX2BUSBCalValues;
        private int[] m_ExtMixLoX1USBBand2CalValues;
        private int[] m_ExtMixLoX2USBBand2CalValues;
        /// <summary>
        /// Holds a reference to one of the X2 tables (not a copy), chosen by
        /// SelectExtMix2XPathValues, so later row changes to that table reach the next RAM load.
        /// Init points it at the standard X2 table.
        /// </summary>
        private int[] m_pX2LOPath_CalValues;
        private int[] m_ExtMixLoMode;

        /// <summary>
        /// Set by SetupSweep and read by SweepRate, FreqToLatchVal and SelectExtMix2XPathValues, so
        /// it must be stored before any of those run.
        /// </summary>
        private MixFreqBandRouteSelectEnum m_MixFreqBandRoute;
        private ExtMixLoStateEnum m_ExtMixLoState;
        /// <summary>
        /// True between USB connect and disconnect events. It selects the unscaled USB tables in
        /// loadExtLORam and the USB branch of SelectExtMix2XPathValues.
        /// </summary>
        private bool m_ExtMixUsbConnected;
        /// <summary>
        /// SetupSweep sets this true only when it turns the LO on. ExtMixLostLOPower passes on LO
        /// power status only while it is true, but m_UsbLoPwrDetected is updated either way.
        /// </summary>
        private bool m_ReportUsbLoPwrStatus;
        private bool m_UsbLoPwrDetected;

        /// <summary>
        /// Calibration temperature of the X2 table currently selected for the standard output.
        /// SelectExtMix2XPathValues copies it from one of the three X2 temperatures, and the X2
        /// term of loadExtLORam uses it.
        /// </summary>
        private double m_CurrentTempAtTimeOfCal2XPath;
        private double m_TempAtTimeOfCalX1Path;
        private double m_TempAtTimeOfCalX2Path;
        private double m_TempAtTimeOfCalX2APath;
        private double m_TempAtTimeOfCalX2BPath;
        private double m_CurrentSystemTemp;
        /// <summary>
        /// Temperature correction coefficients from the ExtMixTempOffsetSlope cal file: rows 1 to 4
        /// are for X1 and rows 5 to 8 are for X2.
        /// </summary>
        private double m_ACoefficientX1Path;
        private double m_ACoefficientX2Path;
        private double m_BCoefficientX1Path;
        private double m_BCoefficientX2Path;
        private double m_CCoefficientX1Path;
        private double m_CCoefficientX2Path;
        private double m_DCoefficientX1Path;
        private double m_DCoefficientX2Path;
        /// <summary>
        /// Wait after each DAC or attenuator write before the detector is read; 5 ms by default.
        /// </summary>
        private double m_LODacReadSettlingTimeSec;
        /// <summary>
        /// Detector-voltage tolerance at which the align searches stop early; 0.0016 by default.
        /// </summary>
        private double m_CloseEnoughThreshold;

        /// <summary>
        /// Times the two reading bursts in settleTestLODetVoltageVsLOPwr.
        /// </summary>
        private CodeTimer m_timer;

        public ExternalMixLo() : base()
        {
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing ExternalMixLo object");
            SIZEOFCALTABLE = 257;
            SIZEOFMODETABLE = 2;
            FREQSTEPSIZE = sm_FreqIncrement;
            m_LODacReadSettlingTimeSec = 5e-3;
            m_CloseEnoughThreshold = 0.0016;
            m_ReportUsbLoPwrStatus = false;
            m_UsbLoPwrDetected = false;
            m_ExtMixLoState = ExtMixLoStateEnum.ExtMixLoOff;

            m_ExtMixLoX1CalValues = new int[SIZEOFCALTABLE];
            m_ExtMixLoX2CalValues = new int[SIZEOFCALTABLE];
            m_ExtMixLoX2ACalValues = new int[SIZEOFCALTABLE];
            m_ExtMixLoX2BCalValues = new int[SIZEOFCALTABLE];
            m_ExtMixLoX1USBCalValues = new int[SIZEOFCALTABLE];
            m_ExtMixLoX2USBCalValues = new int[SIZEOFCALTABLE];
            m_ExtMixLoX2AUSBCalValues = new int[SIZEOFCALTABLE];
            m_ExtMixLoX2BUSBCalValues = new int[SIZEOFCALTABLE];
            m_ExtMixLoX1USBBand2CalValues = new int[SIZEOFCALTABLE];
            m_ExtMixLoX2USBBand2CalValues = new int[SIZEOFCALTABLE];
            m_ExtMixLoMode = new int[SIZEOFMODETABLE];

            // Shared instance; the USB state and LO-loss events subscribed in Bind come from this
            // same object.
            m_ExternalMixerUSB = ExternalMixerUSB.Instance;
            m_timer = new CodeTimer();
            m_ExtMixUsbConnected = false;
        }

        #region logical hardware properties

        public ExtMixLoStateEnum ExtMixLoState
        {
            get
            {
                return m_ExtMixLoState;
            }
            set
            {
                if (value != m_ExtMixLoState)
                {
                    m_ExtMixLoState = value;
                }

            }
        }

        /// <summary>
        /// The values correspond to m_SweepEnableEnum: 0 for direct DAC, 1 for RAM.
        /// </summary>
        public uint SweepEnable
        {
            get { return (uint)m_ExtLOSweepEnableLatch.Value; }
            set
            {
                m_ExtLOSweepEnableLatch.Set(value);
            }
        }

        public uint RamAddress
        {
            get { return (uint)m_ExtLORamAddressLatch.Value; }
            set
            {
                m_ExtLORamAddressLatch.Set(value);
            }
        }

        public double SweepRate
        {
            // Reading divides the latch value by the same scale the setter multiplies by. The
            // getter does not undo the X2 doubling, so on X2 routes it returns twice the rate that
            // was set.
            get { return ((double)m_ExtLOSweepRateLatch.Value) / 0.000549755813888; }
            set
            {
                if ((m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX2) ||
                    (m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX2A) ||
                    (m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX2B))
                {
                    value *= 2.0;
                }
                // Scales the rate and rounds half up. For example, 1e9 × 0.000549755813888 =
                // 549755.81, plus 0.5 and truncated gives 549756.
                int ival = (int)((value * 0.000549755813888) + .5);
                m_ExtLOSweepRateLatch.Set(ival);
            }
        }

        /// <summary>
        /// The setter encodes for the current route with FreqToLatchVal. The getter decodes with
        /// adjustFreqForPath, which takes the path from bit 20 of the latch value and not from the
        /// route.
        /// </summary>
        public double StartFreq
        {
            get
            {
                ulong tempValue = m_ExtLOStartFreqLatch.Value;
                double m_returnDbl = adjustFreqForPath(tempValue);
                return m_returnDbl;
            }
            set
            {
                uint tempValue = FreqToLatchVal(value);
                if (tempValue < 0) tempValue = 0;
                m_ExtLOStartFreqLatch.Set(tempValue);
            }
        }


        /// <summary>
        /// Encoded and decoded exactly as StartFreq.
        /// </summary>
        public double StopFreq
        {
            get
            {
                ulong tempValue = m_ExtLOStopFreqLatch.Value;
                double m_returnDbl = adjustFreqForPath(tempValue);
                return m_returnDbl;
            }
            set
            {
                uint tempValue = FreqToLatchVal(value);
                if (tempValue < 0) tempValue = 0;
                m_ExtLOStopFreqLatch.Set(tempValue);
            }
        }


        public double NextStartFreq
        {
            get
            {
                ulong tempValue = m_ExtLONextStartFreqLatch.Value;
                double m_returnDbl = adjustFreqForPath(tempValue);
                return m_returnDbl;
            }
            set
            {
                uint tempValue = FreqToLatchVal(value);
                if (tempValue < 0) tempValue = 0;
                m_ExtLONextStartFreqLatch.Set(tempValue);
            }
        }

        public uint ResetSweepStrobe
        {
            get { return (uint)m_ExtLOResetSweepStrobeLatch.Value; }
            set { m_ExtLOResetSweepStrobeLatch.Set(value); }
        }


        public uint LO2DacReadBack
        {
            get { return (uint)m_ExtLO2DacReadBackLatch.Value; }
        }

        /// <summary>
        /// Read-only; decoded from its latch in the same way as StartFreq.
        /// </summary>
        public double CurrentFreq
        {
            get
            {
                ulong tempValue = m_ExtLOCurrentFreqLatch.Value;
                double m_returnDbl = adjustFreqForPath(tempValue);
                return m_returnDbl;
            }
        }


        public double LODacReadSettlingTimeSec
        {
            get { return m_LODacReadSettlingTimeSec; }
            set
            {
                if (m_LODacReadSettlingTimeSec != value)
                {
                    m_LODacReadSettlingTimeSec = value;
                }
            }
        }

        public double CloseEnoughThreshold
        {
            get { return m_CloseEnoughThreshold; }
            set
            {
                if (m_CloseEnoughThreshold != value)
                {
                    m_CloseEnoughThreshold = value;
                }
            }
        }

        #endregion

        public override void Bind(HardwareManager hwMgr)
        {
            // Must run before any latch property, align routine or SetupSweep is used, because it
            // binds the latches and looks up the LO power DAC by name; a hardware item of any
            // other type leaves the DAC field null.
            m_ExtLOSweepEnableLatch.Bind(hwMgr);
            m_ExtLORamAddressLatch.Bind(hwMgr);
            m_ExtLORamWriteLatch.Bind(hwMgr);
            m_ExtLORamReadLatch.Bind(hwMgr);
            m_ExtLOResetSweepStrobeLatch.Bind(hwMgr);
            m_ExtLOStartFreqLatch.Bind(hwMgr);
            m_ExtLOStopFreqLatch.Bind(hwMgr);
            m_ExtLONextStartFreqLatch.Bind(hwMgr);
            m_ExtLOSweepRateLatch.Bind(hwMgr);
            m_ExtLOCurrentFreqLatch.Bind(hwMgr);
            m_ExtLO2DacReadBackLatch.Bind(hwMgr);
            m_UWMixer2IFLOLatch.Bind(hwMgr);
            m_LOFreqDoubler.Bind(hwMgr);
            m_UWMixer2In.Bind(hwMgr);
            m_SwitchControlAllLatch.Bind(hwMgr);

            m_LO2SweptPowerControlDac = hwMgr.GetHardware("LO2SweptPowerControlDac") as Dac12Bit;

            // Each cal file that exists gets a handler that copies its rows into the matching
            // table or field. A file that does not exist is skipped, and its table stays zero.
            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("ExtMix1XPath") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.ExtMix1XPathRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("ExtMix2XPath") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.ExtMix2XPathRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("ExtMix2XAPath") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.ExtMix2XAPathRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("ExtMix2XBPath") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.ExtMix2XBPathRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("ExtMixMode") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.ExtMixModeRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("ExtMix1XPathUSB") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.ExtMix1XPathUSBRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("ExtMix2XPathUSB") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.ExtMix2XPathUSBRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("ExtMix2XAPathUSB") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.ExtMix2XAPathUSBRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("ExtMix2XBPathUSB") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.ExtMix2XBPathUSBRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("ExtMix1XPathUSBBand2") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.ExtMix1XPathUSBBand2RowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("ExtMix2XPathUSBBand2") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.ExtMix2XPathUSBBand2RowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("ExtMixTempOffsetSlope") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.ExtMixTempOffsetSlopeRowChanged);
            }
            calFile = AlignDataFactory.Instance.GetCalFile("SystemTemperature") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.SystemTemperatureRowChanged);
            }

            // Connect and disconnect switch between the table sets; LO-loss events feed
            // ExtMixLostLOPower.
            m_ExternalMixerUSB.StateChangedEvent += ExtMixUSBChanged;
            m_ExternalMixerUSB.LOLostEvent += ExtMixLostLOPower;
        }

        public override void Init()
        {
            // Starts the USB monitor and points the X2 table reference at the standard X2 table
            // until SelectExtMix2XPathValues picks another.
            m_ExternalMixerUSB.initUsbMonitor();

            m_pX2LOPath_CalValues = m_ExtMixLoX2CalValues;
        }

        public void SetupSweep(SweepSegmentInfo segmentInfo)
        {
            // The route is stored first because SweepRate, FreqToLatchVal and
            // SelectExtMix2XPathValues all read it during SetHwForExtMixLoOn.
            m_MixFreqBandRoute = segmentInfo.MixFreqBandRoute;
            if ((m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX1) ||
                (m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX2) ||
                (m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX2A) ||
                (m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX2B))
            {
                // Every state other than ExtMixLoCal, ExtMixLoOff included, goes to the on branch.
                if (m_ExtMixLoState == ExtMixLoStateEnum.ExtMixLoCal)
                {
                    SetHwForExtMixLoCal();
                    m_ReportUsbLoPwrStatus = false;
                }
                else // (m_ExtMixLoState == ExtMixLoOnX1 || m_ExtMixLoState == ExtMixLoOnX2)
                {   // routing decision made by caller
                    SetHwForExtMixLoOn(segmentInfo);
                    m_ReportUsbLoPwrStatus = true;
                }
            }
            else
            {   // this switches the LO path off, not the mixer routing
                // Any route that is not an external-mixer band lands here whatever ExtMixLoState
                // is, and LO-loss reporting is turned off.
                SetHwForExtMixLoOff();
                m_ReportUsbLoPwrStatus = false;
            }
        }

        /// <summary>
        /// Implements the Backus ExtMixLoLevelAlign function.
        /// </summary>
        /// <param name="arg">target detector voltage</param>
        public int ExtMixLoLevelAlign(double arg)
        {
            // first, setup all the variables...
            double detectorVoltageResult = 0.0;         // a holding variable for the detector voltage.
            // Binary search over the whole DAC range for a value whose averaged detector voltage
            // is within CloseEnoughThreshold of the target. A reading above the target moves the
            // search to higher DAC values, so the search treats detector voltage as falling while
            // the DAC value rises. Example with a range of 0 to 4095: the first try is (0 + 4095)
            // / 2 = 2047.5, rounded to 2048; a high reading sets low to 2049, and the next try is
            // 3072.
            int retVal = 0;                             // stores the DAC value that is returned.

            int max = m_LO2SweptPowerControlDac.MaxDacValue;
            int min = m_LO2SweptPowerControlDac.MinDacValue;
            int high = max;
            int low = min;

            double targetDetectorVoltage = arg;         // the detector voltage that we are after
            double thisDetectorVoltageMeasurement = 0.0; // detector voltage for one measurement;
            double detectorVoltageSum;                  // A sum of detector voltages over several measurements;
            int detectorAverages = 5;                   // number of times that we average the detector voltage.
            double settleTimeSeconds = m_LODacReadSettlingTimeSec;

            // With the sweep disabled, the DAC value forced in each pass is the one in effect
            // during the search.
            SweepEnable = 0;

            while (high >= low)
            {
                retVal = ((int)(((high + low) / 2.0) + 0.5));
                m_LO2SweptPowerControlDac.ForceCurrentDacValue = retVal;
                SystemTimer.Tarry(settleTimeSeconds);
                // The first reading after settling is thrown away; only the readings that follow
                // are averaged.
                m_ExternalMixerUSB.readDetectorVoltage(ref thisDetectorVoltageMeasurement);
                detectorVoltageSum = 0;

                for (int y = 0; y < detectorAverages; y++)
                {
                    m_ExternalMixerUSB.readDetectorVoltage(ref thisDetectorVoltageMeasurement);
                    detectorVoltageSum += thisDetectorVoltageMeasurement;
                }

                detectorVoltageResult = detectorVoltageSum / detectorAverages;

                if (Math.Abs(detectorVoltageResult - targetDetectorVoltage) < m_CloseEnoughThreshold)
                {
                    break;
                }
                else if (detectorVoltageResult > targetDetectorVoltage)
                {
                    low = (retVal + 1);
                }
                else
                {
                    high = (retVal - 1);
                }

                // Each pass averages one reading fewer, 5, 4, 3, 2 and then 1, while the range
                // narrows.
                if (detectorAverages > 1)
                {
                    detectorAverages--;
                }

            }
            // The DAC is left at the last value tried, which is also returned: either the match,
            // or the last midpoint when the range empties without one. There is no separate
            // failure result.
            if (retVal > max)
                retVal = max;
            else if (retVal < min)
                retVal = min;

            return retVal;
        }

        /// <summary>
        /// Searches for the attenuator value that results in the desired detector voltage
        /// with the LO DAC held at the given value.
        /// </summary>
        /// <param name="arg">target detector voltage</param>
        /// <param name="argLODac">LO DAC value held during the search</param>
        /// <returns>the attenuator value that was set</returns>
        public int ExtMixLoAttenAlign(double arg, int argLODac)
        {
            // Same search as ExtMixLoLevelAlign, but over attenuator settings 0 to LoAttenDacMax
            // with the LO DAC held at argLODac. A reading above the target moves to higher
            // settings, and if no reading comes within the threshold, the last midpoint is
            // returned.
            int max = (int)m_ExternalMixerUSB.LoAttenDacMax;
            int high = max;
            int low = 0;
            int retVal = 0;
            double targetDetectorVoltage = arg;
            int detectorAverages = 5;
            double settleTimeSeconds = m_LODacReadSettlingTimeSec;
            double thisDetectorVoltageMeasurement = 0.0;
            double detectorVoltageSum;
            double detectorVoltageResult = 0.0;

            SweepEnable = 0;
            m_LO2SweptPowerControlDac.ForceCurrentDacValue = argLODac;

            while (high >= low)
            {
                retVal = ((int)(((high + low) / 2.0) + 0.5));
                m_ExternalMixerUSB.setAttenuator(retVal);
                SystemTimer.Tarry(settleTimeSeconds);

                m_ExternalMixerUSB.readDetectorVoltage(ref thisDetectorVoltageMeasurement);
                detectorVoltageSum = 0;

                for (int y = 0; y < detectorAverages; y++)
                {
                    m_ExternalMixerUSB.readDetectorVoltage(ref thisDetectorVoltageMeasurement);
                    detectorVoltageSum += thisDetectorVoltageMeasurement;
                }

                detectorVoltageResult = detectorVoltageSum / detectorAverages;

                if (Math.Abs(detectorVoltageResult - targetDetectorVoltage) < m_CloseEnoughThreshold)
                {
                    break;
                }
                else if (detectorVoltageResult > targetDetectorVoltage)
                {
                    low = (retVal + 1);
                }
                else
                {
                    high = (retVal - 1);
                }

                if (detectorAverages > 1)
                {
                    detectorAverages--;
                }

            }
            if (retVal > max)
                retVal = max;
            else if (retVal < 0)
                retVal = 0;
            // Writes the returned value to the attenuator so the hardware matches it even when the
            // clamp changed it.
            m_ExternalMixerUSB.setAttenuator(retVal);
            return retVal;


        }


        // Utility function for debugging.
        // It returns the detector level for a given index into the X2 cal table
        // and passes back the DAC value that was used.
        public double minLevelAtDetector(int index, ref int dacVal)
        {
            // Forces the DAC to entry index of the standard X2 table (not the selected one), so
            // index must be 0 to 256. The X2 handler never fills entry 0, so index 0 gives a DAC
            // value of 0. One reading is thrown away, five are averaged, and the DAC is left at
            // that value.
            int detectorAverages = 5;
            double detectorVoltageSum = 0.0;
            double thisDetectorVoltageMeasurement = 0.0;
            double detectorVoltageResult = 0.0;

            dacVal = m_ExtMixLoX2CalValues[index];
            m_LO2SweptPowerControlDac.ForceCurrentDacValue = dacVal;
            SystemTimer.Tarry(m_LODacReadSettlingTimeSec);
            m_ExternalMixerUSB.readDetectorVoltage(ref thisDetectorVoltageMeasurement);
            for (int x = 0; x < detectorAverages; x++)
            {
                m_ExternalMixerUSB.readDetectorVoltage(ref thisDetectorVoltageMeasurement);
                detectorVoltageSum += thisDetectorVoltageMeasurement;
            }
            detectorVoltageResult = (detectorVoltageSum / detectorAverages);

            return detectorVoltageResult;
        }

        // just a simple check as to whether or not there is any LO at the external mixer.
        public bool ckLOAtMixer()
        {
            // Compares the detector voltage at a mid DAC value with the voltage at DAC 0. LO is
            // reported present when the two differ by more than |threshold / ConnectorType|.
            // Example: a threshold of 0.4 gives a limit of 0.2 with the divisor 2, or 0.1 when
            // mixer model 0 sets the divisor to 4.
            bool LOAtMixer = false;
            double detectorVoltageZeroDAC = 0.0;
            double detectorVoltageMidDAC = 0.0;
            double diffBtwnMeasCondns = 0.0;
            int ConnectorType = 2; // hard coded to this as on Backus
            int mixerModel = 0; // hard coded to this as on Backus
            // The mid value is entry 128 of the standard X2 table, near the middle of slots 1 to
            // 256, unless mixer model 0 replaces it below.
            int midDacVal = m_ExtMixLoX2CalValues[128];
            BasicCalFile mixerInfo = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("ExtMixIFParameters");
            mixerModel = (int)mixerInfo.GetValue(0);

            // +3dB for M1970A conn and +6dBfor M1972A conn. Medium DAC too high for M1972A so use a different value
            if (mixerModel == 0)
            {
                ConnectorType = 4; // pow meas low nominal = {+10dBm, +13dBm} for M1970A and {+7dBm, +10dBm} for M1972A
                midDacVal = 2051;
            }
            double powMeasLoLimit = m_ExternalMixerUSB.LOConnectedThreshold();

            m_LO2SweptPowerControlDac.ForceCurrentDacValue = midDacVal;
            SystemTimer.Tarry(m_LODacReadSettlingTimeSec);


            // Each level is read once, with no averaging.
            m_ExternalMixerUSB.readDetectorVoltage(ref detectorVoltageMidDAC);

            // The DAC is left at 0 when the method returns.
            m_LO2SweptPowerControlDac.ForceCurrentDacValue = 0;
            SystemTimer.Tarry(m_LODacReadSettlingTimeSec);


            m_ExternalMixerUSB.readDetectorVoltage(ref detectorVoltageZeroDAC);
            diffBtwnMeasCondns = Math.Abs((detectorVoltageMidDAC - detectorVoltageZeroDAC));

            if (diffBtwnMeasCondns > Math.Abs((powMeasLoLimit / ConnectorType)))
            {
                LOAtMixer = true;
            }

            return LOAtMixer;
        }

        public int settleTestLODetVoltageVsLOPwr()
        {
            // Takes 200 back-to-back detector readings after stepping the DAC up from 1100 to
            // 2100, then 200 more after stepping down from 3100 to 2100, and times each burst. The
            // 10 ms waits let the DAC sit at the starting level first. The readings stay in local
            // arrays, and the method returns 0.
            double detectorVoltageResult = 0.0;
            double[] testDetectorVoltage = new double[200];
            double[] dacValues = new double[200];

            m_LO2SweptPowerControlDac.ForceCurrentDacValue = 1100;
            SystemTimer.Tarry(0.010);
            m_LO2SweptPowerControlDac.ForceCurrentDacValue = 2100;// hard coded to this on backus
            m_timer.Start();
            for (int x = 0; x < 200; x++)
            {
                m_ExternalMixerUSB.readDetectorVoltage(ref detectorVoltageResult);
                testDetectorVoltage[x] = detectorVoltageResult;
            }
            m_timer.Stop();

            m_LO2SweptPowerControlDac.ForceCurrentDacValue = 3100;
            SystemTimer.Tarry(0.010);
            m_LO2SweptPowerControlDac.ForceCurrentDacValue = 2100; // hard coded to this on backus
            m_timer.Start();
            for (int x = 0; x < 200; x++)
            {
                m_ExternalMixerUSB.readDetectorVoltage(ref detectorVoltageResult);
                dacValues[x] = detectorVoltageResult;
            }
            m_timer.Stop();
            return 0;
        }


        // Original Backus signature was loadExtLORam(void)
        private void loadExtLORam(int[] dacValues)
        {
            // load all calibration values except starting value
            for (int x = 1; x < SIZEOFCALTABLE; x++)
            {
                // Entry x goes to RAM address x − 1, so entries 1 to 256 fill addresses 0 to 255.
                // Slot 0 is skipped because no handler stores a DAC value there, and the values
                // are written without scaling.
                writeLO2ValueToRam(dacValues[x], x - 1);
            }
        }

        private void loadExtLORam()
        {
            // X1 values go to RAM addresses 0 to 255 (ramIndex) and the selected X2 table to
            // addresses 256 to 511 (mixIndex), with entry x at offset x − 1 in each half.
            // SelectExtMix2XPathValues must run first, because it picks the X2 table and, for the
            // standard output, that table's calibration temperature.
            int ramIndex = 0;
            int mixIndex = 256;
            double timeDifference = 0.0;
            double A;
            double B;


            // load calibration values for all except starting value
            for (int x = 1; x < SIZEOFCALTABLE; x++)
            {
                if (m_ExtMixUsbConnected == false)
                {
                    // Standard output: each value is scaled by 1 + a·dT² + b·dT + c·dT·f² +
                    // d·dT·f. Here dT is the current system temperature minus the calibration
                    // temperature, and f is the LO frequency minus mid-band. For x = 1 on X1, f =
                    // 3.5e9 − 5.5e9 = −2e9 Hz; at x = 81, f = 0 and only the temperature terms
                    // remain. When dT = 0 the factor is exactly 1.
                    timeDifference = m_CurrentSystemTemp - m_TempAtTimeOfCalX1Path;
                    double LOFreqRel3_5GHz = sm_StartLoFreqX1Path + sm_FreqIncrement * (x - 1) - sm_MidBandLoFreqX1Path;

                    A = m_ACoefficientX1Path * Math.Pow(timeDifference, 2) + m_BCoefficientX1Path * timeDifference + m_CCoefficientX1Path * timeDifference * Math.Pow(LOFreqRel3_5GHz, 2) + m_DCoefficientX1Path * timeDifference * LOFreqRel3_5GHz + 1.0;

                    // The cast truncates toward zero, and writeLO2ValueToRam then clamps the
                    // result to the DAC range.
                    writeLO2ValueToRam((int)(m_ExtMixLoX1CalValues[x] * A), ramIndex);

                    timeDifference = m_CurrentSystemTemp - m_CurrentTempAtTimeOfCal2XPath;
                    // X2 frequencies are measured from 11 GHz: x = 1 gives −3.25e9 Hz and x = 131
                    // gives 0.
                    double LOFreqRel7_75GHz = sm_StartLoFreqX2Path + sm_FreqIncrement * (x - 1) - sm_MidBandLoFreqX2Path;

                    B = m_ACoefficientX2Path * Math.Pow(timeDifference, 2) + m_BCoefficientX2Path * timeDifference + m_CCoefficientX2Path * timeDifference * Math.Pow(LOFreqRel7_75GHz, 2) + m_DCoefficientX2Path * timeDifference * LOFreqRel7_75GHz + 1.0;


                    writeLO2ValueToRam((int)(m_pX2LOPath_CalValues[x] * B), mixIndex);
                }
                else
                {
                    // USB output: values are written exactly as stored, with no temperature
                    // scaling, so the calibration temperatures are not used here.
                    writeLO2ValueToRam(m_ExtMixLoX1USBCalValues[x], ramIndex);

                    writeLO2ValueToRam(m_pX2LOPath_CalValues[x], mixIndex);
                }

                mixIndex++;
                ramIndex++;
            }
        }

        private void SetHwForExtMixLoOff()
        {
            // Disables the sweep and forces the DAC to its present value, so the LO power stays
            // where it was instead of following the RAM.
            SweepEnable = 0;
            m_LO2SweptPowerControlDac.ForceCurrentDacValue = m_LO2SweptPowerControlDac.CurrentDacValue;
        }


        private void SetHwForExtMixLoOn(SweepSegmentInfo segmentInfo)
        {
            // Only swept LO segments program the hardware. Each one reselects the X2 table for its
            // harmonic, reloads the whole RAM and rewrites every sweep latch, so when several
            // segments are swept, the last one's settings remain.
            double LOStartFreq, LOStopFreq, LONextStartFreq, LOSweepRate;
            for (int i = 0; i < segmentInfo.LOSegments.Count; i++)
            {
                LODataAcqSegment LOSegment = (LODataAcqSegment)segmentInfo.LOSegments[i];
                if (LOSegment.SegmentType == LOSegmentType.SweptSegment)
                {
                    LODataAcqSegment nextLOSegment;
                    // After the last segment, the following segment wraps to the first one; its
                    // stop LO frequency is written to the next-start latch.
                    if (i < segmentInfo.LOSegments.Count - 1)
                    {
                        nextLOSegment = (LODataAcqSegment)segmentInfo.LOSegments[i + 1];
                    }
                    else
                    {
                        nextLOSegment = (LODataAcqSegment)segmentInfo.LOSegments[0];
                    }
                    // select correct values and load ram
                    SelectExtMix2XPathValues(LOSegment.LOHarmonic);

                    loadExtLORam();

                    // A zero-span sweep holds all three frequencies at the segment's start LO
                    // frequency, with a rate of 0.
                    if (segmentInfo.StopFreq == segmentInfo.StartFreq)
                    {
                        LOStartFreq = LOSegment.Start.LOFreq;
                        LOStopFreq = LOSegment.Start.LOFreq;
                        LONextStartFreq = LOSegment.Start.LOFreq;
                        LOSweepRate = 0;
                    }                
                    else
                    {
                        LOStartFreq = LOSegment.Start.LOFreq;
                        LOStopFreq = LOSegment.Stop.LOFreq;
                        LONextStartFreq = nextLOSegment.Stop.LOFreq;
                        // The rate is divided by the magnitude of the harmonic. For example, 1e12
                        // Hz/s at harmonic −4 gives 2.5e11, which the SweepRate setter then
                        // doubles on X2 routes.
                        LOSweepRate = +(LOSegment.SweepRate / Math.Abs(LOSegment.LOHarmonic));
                    }

                    // RAM use is enabled and all sweep parameters are written before the reset
                    // strobe, which is set last.
                    SweepEnable = (uint)m_SweepEnableEnum.USERAM; // now using RAM during sweep
                    SweepRate = LOSweepRate;
                    StartFreq = LOStartFreq;
                    StopFreq = LOStopFreq;
                    NextStartFreq = LONextStartFreq;
                    m_ExtLOResetSweepStrobeLatch.Set(1);
                }
            }
        }

        private void SetHwForExtMixLoCal()
        {
            // Leaves the DAC and the RAM untouched and only selects direct DAC control, the same
            // setting the align routines write.
            SweepEnable = 0;
        }

        /// <summary>
        /// Implements the Backus AdjustFreqForPath function using the latchval to return a referene to the path.
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private double adjustFreqForPath(ulong arg)
        {
            // Bit 20 (0x100000) marks an X2 encoding, and the low 20 bits count 1/4096 of a 25 MHz
            // step above that path's start. Example: 81920 has bit 20 clear, so 81920 / 4096 ×
            // 25e6 + 3.5e9 = 4.0e9 Hz. 1089536 has it set, and its low bits 40960 give 40960 /
            // 4096 × 25e6 + 7.75e9 = 8.0e9 Hz.
            double freq = 0;
            if ((arg & 0x100000) != 0)
            {
                freq = (((arg & 0xFFFFF)) / 4096.0 * FREQSTEPSIZE) + sm_StartLoFreqX2Path;
            }
            else
            {
                freq = (((arg & 0xFFFFF)) / 4096.0 * FREQSTEPSIZE) + sm_StartLoFreqX1Path;
            }
            return freq;

        }

        /// <summary>
        /// Emulates the Backus FreqToLatchVal function.
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private uint FreqToLatchVal(double arg)
        {
            // Reverses adjustFreqForPath for the current route, rounding down. X1: 4.0e9 Hz gives
            // (4.0e9 − 3.5e9) / 25e6 × 4096 = 81920. X2 routes double the frequency and add
            // 1048576, which is bit 20: 4.0e9 Hz gives (8.0e9 − 7.75e9) / 25e6 × 4096 + 1048576 =
            // 1089536, which adjustFreqForPath reads back as 8.0e9 Hz.
            double val;
            if (m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX1)
            {
                val = Math.Floor((arg - sm_StartLoFreqX1Path) / FREQSTEPSIZE * 4096.0);
            }
            else if ((m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX2) ||
                     (m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX2A) ||
                     (m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX2B))
            {
                val = Math.Floor(((((arg * 2.0) - sm_StartLoFreqX2Path) / FREQSTEPSIZE) * 4096.0) + 1048576.0);
            }
            else
            {
                // Any route other than the four external-mixer bands throws here, so the frequency
                // setters must not be used while another route is stored.
                throw new Exception("PathRouting: invalid at this time");
            }
            return (uint)val;
        }

        private void writeLO2ValueToRam(int dacValue, int ramIndex)
        {
            // Clamps the value to the DAC's minimum and maximum. For each write, the address latch
            // is set before the data latch.
            int tempDacVal = dacValue;
            int max = m_LO2SweptPowerControlDac.MaxDacValue;
            int min = m_LO2SweptPowerControlDac.MinDacValue;

            if (tempDacVal > max)
            {
                tempDacVal = max;
            }
            if (tempDacVal < min)
            {
                tempDacVal = min;
            }
            m_ExtLORamAddressLatch.Set((ulong)ramIndex);
            m_ExtLORamWriteLatch.Set((ulong)tempDacVal);
        }

        private void AddUSBInfo()
        {
            // Each connect creates a new GUID and registers the mixer's model and serial under it.
            // The GUID is kept so that RemoveUSBInfo can delete the same entry on disconnect.
            Hashtable usbData = new Hashtable();

            m_ExtMixGUID = Guid.NewGuid();
            usbData.Add(@"ID", m_ExtMixGUID);
            usbData.Add(@"Type", USBDeviceType.ExternalMixLo);
            usbData.Add(@"Model", m_ExternalMixerUSB.Model);
            usbData.Add(@"Serial", m_ExternalMixerUSB.Serial);

            UsbDevicesContainer.Instance.AddUsbDevicesInfo(m_ExtMixGUID.ToString(), usbData);
        }

        private void RemoveUSBInfo()
        {
            UsbDevicesContainer.Instance.RemoveUsbDevicesInfo(m_ExtMixGUID.ToString());
        }

        private void SelectExtMix2XPathValues(int harmArg)
        {

            // Standard output: the route picks the X2, X2A or X2B table together with that table's
            // calibration temperature, and X1 or any other route falls to the default X2 case. The
            // X1 table used by loadExtLORam does not change, so this choice only affects the upper
            // RAM half.
            if (m_ExtMixUsbConnected == false)  // connected to standard LO out
            {
                MixFreqBandRouteSelectEnum argRoute = m_MixFreqBandRoute;

                switch (argRoute)
                {
                    default:
                    case MixFreqBandRouteSelectEnum.ExMxBandX2:
                        m_pX2LOPath_CalValues = m_ExtMixLoX2CalValues;
                        m_CurrentTempAtTimeOfCal2XPath = m_TempAtTimeOfCalX2Path;
                        break;
                    case MixFreqBandRouteSelectEnum.ExMxBandX2A:
                        m_pX2LOPath_CalValues = m_ExtMixLoX2ACalValues;
                        m_CurrentTempAtTimeOfCal2XPath = m_TempAtTimeOfCalX2APath;
                        break;
                    case MixFreqBandRouteSelectEnum.ExMxBandX2B:
                        m_pX2LOPath_CalValues = m_ExtMixLoX2BCalValues;
                        m_CurrentTempAtTimeOfCal2XPath = m_TempAtTimeOfCalX2BPath;
                        break;

                }
            }
            else  // connected to USB
            {
                // USB output: on the X2 route, the mixer band index for harmArg / 2 picks the base
                // table for index 0 and the band-2 table for index 1. This is integer division, so
                // harmonic 6 asks for 3 and −5 asks for −2. The calibration temperature is left
                // unchanged, since the USB load does not scale.
                switch (m_MixFreqBandRoute)
                {
                    case MixFreqBandRouteSelectEnum.ExMxBandX2:
                        switch (m_ExternalMixerUSB.MixerBandIndex(harmArg / 2))
                        {
                            default:
                            case 0:
                                m_pX2LOPath_CalValues = m_ExtMixLoX2USBCalValues;
                                break;
                            case 1:
                                m_pX2LOPath_CalValues = m_ExtMixLoX2USBBand2CalValues;
                                break;
                        }
                        break;

                    case MixFreqBandRouteSelectEnum.ExMxBandX2A:
                        m_pX2LOPath_CalValues = m_ExtMixLoX2AUSBCalValues;
                        break;
                    case MixFreqBandRouteSelectEnum.ExMxBandX2B:
                        m_pX2LOPath_CalValues = m_ExtMixLoX2BUSBCalValues;
                        break;
                    default:
                        m_pX2LOPath_CalValues = m_ExtMixLoX2USBCalValues;
                        break;
                }
            }
        }

        private void ExtMix1XPathRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Row 0 holds the calibration temperature and rows 1 to 256 the DAC values. Negative
            // rows are ignored, values are truncated to int, and a row above 256 would fall
            // outside the table.
            int index = e.Index;
            if (index < 0)
            {
                return;
            }
            double value = e.Value;
            if (index == 0)
            {
                m_TempAtTimeOfCalX1Path = value;
            }
            else
            {
                m_ExtMixLoX1CalValues[index] = (int)value;
            }
        }

        private void ExtMix2XPathRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Same row layout as the X1 handler, for the standard X2 table and its temperature.
            int index = e.Index;
            if (index < 0)
            {
                return;
            }
            double value = e.Value;
            if (index == 0)
            {
                m_TempAtTimeOfCalX2Path = value;
            }
            else
            {
                m_ExtMixLoX2CalValues[index] = (int)value;
            }
        }

        private void ExtMixModeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Row 0 is ignored. Row 1 replaces ExtMixLoState whenever its value differs, and the
            // new state is acted on at the next SetupSweep.
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }
            double value = e.Value;
            m_ExtMixLoMode[index] = (int)value;
            if (index == 1 && m_ExtMixLoMode[1] != (int)m_ExtMixLoState)
            {
                m_ExtMixLoState = (ExtMixLoStateEnum)m_ExtMixLoMode[1];
            }
        }

        private void ExtMix1XPathUSBRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // USB tables have no temperature row: row 0 and negative rows are ignored, and rows 1
            // to 256 are stored truncated to int.
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }
            double value = e.Value;
            m_ExtMixLoX1USBCalValues[index] = (int)value;
        }

        private void ExtMix2XPathUSBRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }
            double value = e.Value;
            m_ExtMixLoX2USBCalValues[index] = (int)value;
        }

        private void ExtMix1XPathUSBBand2RowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }
            double value = e.Value;
            m_ExtMixLoX1USBBand2CalValues[index] = (int)value;
        }

        private void ExtMix2XPathUSBBand2RowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }
            double value = e.Value;
            m_ExtMixLoX2USBBand2CalValues[index] = (int)value;
        }


        private void ExtMixTempOffsetSlopeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Rows 1 to 4 set the X1 a, b, c and d coefficients of the loadExtLORam correction,
            // and rows 5 to 8 set the X2 ones; any other row is ignored.
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }
            double value = e.Value;
            switch (index)
            {
                case 1:
                    m_ACoefficientX1Path = value;
                    break;
                case 2:
                    m_BCoefficientX1Path = value;
                    break;
                case 3:
                    m_CCoefficientX1Path = value;
                    break;
                case 4:
                    m_DCoefficientX1Path = value;
                    break;
                case 5:
                    m_ACoefficientX2Path = value;
                    break;
                case 6:
                    m_BCoefficientX2Path = value;
                    break;
                case 7:
                    m_CCoefficientX2Path = value;
                    break;
                case 8:
                    m_DCoefficientX2Path = value;
                    break;
            }
        }

        private void SystemTemperatureRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Only row 1 is used: it is the current temperature compared with each calibration
            // temperature when the RAM is loaded. Every other row, negative ones included, is
            // ignored.
            int index = e.Index;
            double value = e.Value;
            if (index == 1)
            {
                m_CurrentSystemTemp = value;
            }
        }

        private void ExtMix2XAPathRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Same row layout as the X1 handler, for the X2A table and its temperature.
            int index = e.Index;
            if (index < 0)
            {
                return;
            }
            double value = e.Value;
            if (index == 0)
            {
                m_TempAtTimeOfCalX2APath = value;
            }
            else
            {
                m_ExtMixLoX2ACalValues[index] = (int)value;
            }
        }

        private void ExtMix2XBPathRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Same row layout as the X1 handler, for the X2B table and its temperature.
            int index = e.Index;
            if (index < 0)
            {
                return;
            }
            double value = e.Value;
            if (index == 0)
            {
                m_TempAtTimeOfCalX2BPath = value;
            }
            else
            {
                m_ExtMixLoX2BCalValues[index] = (int)value;
            }
        }

        private void ExtMix2XAPathUSBRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }
            double value = e.Value;
            m_ExtMixLoX2AUSBCalValues[index] = (int)value;
        }

        private void ExtMix2XBPathUSBRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }
            double value = e.Value;
            m_ExtMixLoX2BUSBCalValues[index] = (int)value;
        }

        private void ExtMixUSBChanged(object sender, ExternalMixerUSB.ExternalMixerState arg)
        {
            // Connect registers the device and switches table selection and RAM loads to the USB
            // tables; disconnect removes it and switches back. Any other state changes nothing.
            // The switch takes effect at the next RAM load, not in the RAM already loaded.
            switch (arg)
            {
                case ExternalMixerUSB.ExternalMixerState.EXT_MXR_USB_DIS_CONNECTED:
                    RemoveUSBInfo();
                    bh.ClearUSBDeviceConnected();
                    m_ExtMixUsbConnected = false;
                    break;
                case ExternalMixerUSB.ExternalMixerState.EXT_MXR_USB_CONNECTED:
                    AddUSBInfo();
                    bh.SetUSBDeviceConnected();
                    m_ExtMixUsbConnected = true;
                    break;
            }
        }


        private void ExtMixLostLOPower(object sender, uint arg)
        {
            // arg 1 records LO power as present and 0 as absent; any other value keeps the
            // previous state but still repeats the report. Reporting happens only while SetupSweep
            // has the LO on, so a change seen during calibration or with the LO off is recorded
            // but not reported.
            if (arg == 1)
            {
                m_UsbLoPwrDetected = true;
            }
            else if (arg == 0)
            {
                m_UsbLoPwrDetected = false;
            }

            if (m_ReportUsbLoPwrStatus == true)
            {
                if (m_UsbLoPwrDetected == false)
                {
                    bh.SetExtMixLostLOPower();
                }
                else
                {
                    bh.ClearExtMixLostLOPower();
                }

            }
        }

    }
}
