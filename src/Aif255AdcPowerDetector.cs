/*
 * Drives a hardware RMS/mean detector through four latches: sample size exponent, control mode,
 * slice select and result. Changing the mode or slice starts a delay timer scaled by a power of
 * two of the sample size exponent. Result waits for that timer before reading and scaling a signed
 * fixed-point value. The read helpers set the slice, then the mode, then read Result, and the AC
 * variant combines an RMS and a mean reading. Bind must precede Init, which writes the minimum
 * exponent.
 */
using System;
using System.Linq;
using Agilent.Physics;
using Agilent.Physics.Timing;


namespace HADS
{
    /// <summary>
    /// Thrown when a latch read or write fails, or when an exponent is outside the configured
    /// range.
    /// </summary>
    public class Aif255AdcPowerDetectorException : Exception
    {
        public Aif255AdcPowerDetectorException(string message) : base(message) { }
    }

    public class Aif255AdcPowerDetector : LogicalMeasHW
    {
        /// <summary>
        /// Shared by the Mode and SliceSelect setters, which restart it, and by Result, which waits
        /// for it.
        /// </summary>
        private DelayTimer timer = new DelayTimer();

        /// <summary>
        /// The size latch holds the exponent minus this offset.
        /// </summary>
        private const byte SizeOffset = 3;
        
        public ManagedLatch ml_RmsMeanSize;
        public ManagedLatch ml_RmsMeanResult;
        public ManagedLatch ml_RmsMeanControlMode;
        public ManagedLatch ml_RmsMeanControlSelectSlice;

        /// <summary>
        /// The last exponent written through the setter. The delay formulas use this field and do
        /// not read the latch back.
        /// </summary>
        byte m_sampleSizeExponent;


        /// <summary>
        /// Inclusive bounds checked by the SampleSizeExponent setter. Init writes the minimum.
        /// </summary>
        public byte SampleSizeExponentMinimum { get; set; }
        public byte SampleSizeExponentMaximum { get; set; }
        /// <summary>
        /// Subtracted from the sample size exponent in the delay that the Mode setter starts.
        /// </summary>
        public double DelayExponent { get; set; }

        /// <summary>
        /// Setting 10 writes 7 to the latch, and reading a latch value of 7 returns 10. The range
        /// check runs on the exponent before the offset is removed.
        /// </summary>
        public byte SampleSizeExponent
        {
            get
            {
                byte sampleSizeExponent = 0;
                if (!ml_RmsMeanSize.Get(ref sampleSizeExponent))
                {
                    throw new Aif255AdcPowerDetectorException(String.Format("Error reading latch {0}.", ml_RmsMeanSize.Name));
                }
                sampleSizeExponent += SizeOffset;
                return sampleSizeExponent;
            }
            set
            {
                if (value >= SampleSizeExponentMinimum && value <= SampleSizeExponentMaximum)
                {
                    m_sampleSizeExponent = value;
                    value = (byte)(value - SizeOffset);
                    if (!ml_RmsMeanSize.Set(value))
                    {
                        throw new Aif255AdcPowerDetectorException(String.Format("Error writing latch {0}.", ml_RmsMeanSize.Name));
                    }
                }
                else
                {
                    throw new Aif255AdcPowerDetectorException(String.Format("Value of {0} is out of range for latch {1}.  Valid range is from {2} to {3}.", value, ml_RmsMeanSize.Name, SampleSizeExponentMinimum, SampleSizeExponentMaximum));
                }
            }
        }

        /// <summary>
        /// Waits until the delay started by the last Mode or SliceSelect change has run out, then
        /// reads the latch.
        /// </summary>
        public double Result
        {
            get
            {
                int result = 0;
                while (!timer.DelayDone())
                {
                    Agilent.Physics.Timing.SystemTimer.Tarry(timer.TimeLeft());
                }
                if (!ml_RmsMeanResult.Get(ref result))
                {
                    throw new Aif255AdcPowerDetectorException(String.Format("Error reading latch {0}.", ml_RmsMeanResult.Name));
                }
                // Sign-extends an 18-bit two's-complement field: raw 0x3FFFF becomes -1, and raw
                // 16 stays 16. Dividing by 16 treats the low 4 bits as a fraction, so 16 gives
                // 1.0.
                result = (result ^ (0x20000)) - 0x20000;
                double voltage = (float)result/16.0;
                return voltage;
            }
        }

        /// <summary>
        /// The getter casts the raw latch value to the enum. The setter reads the latch first and
        /// does nothing, including restarting the timer, when the mode already matches.
        /// </summary>
        public Aif255AdcPowerDetectorMode Mode
        {
            get
            {
                int mode = 0;
                if (!ml_RmsMeanControlMode.Get(ref mode))
                {
                    throw new Aif255AdcPowerDetectorException(String.Format("Error reading latch {0}.", ml_RmsMeanControlMode.Name));
                }
                Aif255AdcPowerDetectorMode adcpMode = (Aif255AdcPowerDetectorMode)mode;
                return adcpMode;
            }
            set
            {
                if (Mode != value)
                {
                    byte mode = (byte)value;
                    if (!ml_RmsMeanControlMode.Set(mode))
                    {
                        throw new Aif255AdcPowerDetectorException(String.Format("Error writing latch {0}.", ml_RmsMeanControlMode.Name));
                    }
                    // With exponent 20 and DelayExponent 10, the delay is 2^10 = 1024.
                    timer.SetDelay(Math.Pow(2.0, m_sampleSizeExponent - DelayExponent));
                }
            }
        }

        /// <summary>
        /// Like Mode, this writes and restarts the timer only on change. Its delay exponent is the
        /// sample size exponent minus 31.16.
        /// </summary>
        public Aif255AdcPowerDetectorSliceSelect SliceSelect
        {
            get
            {
                int slice = 0;
                if (!ml_RmsMeanControlSelectSlice.Get(ref slice))
                {
                    throw new Aif255AdcPowerDetectorException(String.Format("Error reading latch {0}.", ml_RmsMeanControlMode.Name));
                }
                Aif255AdcPowerDetectorSliceSelect adcpSliceSelect = (Aif255AdcPowerDetectorSliceSelect)slice;
                return adcpSliceSelect;
            }
            set
            {
                if (SliceSelect != value)
                {
                    byte slice = (byte)value;
                    if (!ml_RmsMeanControlSelectSlice.Set(slice))
                    {
                        throw new Aif255AdcPowerDetectorException(String.Format("Error writing latch {0}.", ml_RmsMeanControlMode.Name));
                    }
                    timer.SetDelay(Math.Pow(2.0, m_sampleSizeExponent - 31.16));
                }
            }
        }

        public override void Bind(HardwareManager hardwareManager)
        {
            ml_RmsMeanSize.Bind(hardwareManager);
            ml_RmsMeanResult.Bind(hardwareManager);
            ml_RmsMeanControlMode.Bind(hardwareManager);
            ml_RmsMeanControlSelectSlice.Bind(hardwareManager);
        }

        public override void Init()
        {
            SampleSizeExponent = SampleSizeExponentMinimum;
        }

        public double ReadRmsVoltage()
        {
            return ReadRmsVoltage(Aif255AdcPowerDetectorSliceSelect.AllSlices);
        }

        /// <summary>
        /// The slice is set before the mode. Either change restarts the timer, so Result waits on
        /// the later restart.
        /// </summary>
        public double ReadRmsVoltage(Aif255AdcPowerDetectorSliceSelect slice)
        {
            SliceSelect = slice;
            Mode = Aif255AdcPowerDetectorMode.Rms;
            return Result;
        }

        public double ReadMeanVoltage()
        {
            return ReadMeanVoltage(Aif255AdcPowerDetectorSliceSelect.AllSlices);
        }

        public double ReadMeanVoltage(Aif255AdcPowerDetectorSliceSelect slice)
        {
            SliceSelect = slice;
            Mode = Aif255AdcPowerDetectorMode.Mean;
            return Result;
        }

        public double ReadAcRmsVoltage(byte sizeExponent)
        {
            return ReadAcRmsVoltage(Aif255AdcPowerDetectorSliceSelect.AllSlices, sizeExponent);
        }

        /// <summary>
        /// Writes the exponent, then takes an RMS and a mean reading. The mean is removed from the
        /// RMS in quadrature: with rms 5 and mean 3, the ratio is 0.6 and the result is 5 × √0.64 =
        /// 4.
        /// </summary>
        public double ReadAcRmsVoltage(Aif255AdcPowerDetectorSliceSelect slice, byte sizeExponent)
        {
            SampleSizeExponent = sizeExponent;
            double rms = ReadRmsVoltage(slice);
            double mean = ReadMeanVoltage(slice);
            // This guard keeps the square-root argument non-negative. When |rms| < |mean|, the RMS
            // reading is returned unchanged.
            if (Math.Abs(rms) >= Math.Abs(mean))
            {
                double ratio = mean / rms;
                rms *= Math.Sqrt(1.0 - ratio * ratio);
            }
            return rms;
        }
    }
}
