/*
 * Reads temperature from a device whose settings and data live in latches. A conversion-mode bit
 * and a resolution code share one config word. Init writes the default limits, resolution and
 * mode. TemperatureReading and CheckTemperatureLimits first try a triggered one-shot conversion,
 * which only runs in OneShot mode, and otherwise read the data latch directly. Resolution also
 * selects how long a one-shot read busy-waits. m_OperationMode and m_Resolution cache the config
 * word, because each setter rebuilds the whole word from the new value plus the other cached
 * field.
 */
using System.Linq;
using Agilent.Physics.Timing;

namespace HADS
{
    public class DigitalThermometer : Thermometer
    {
        /// <summary>
        /// StatusLatch is only bound here. TempDataLatch gives a 16-bit word with the integer part
        /// in the high byte and sixteenths of a degree in the upper nibble of the low byte.
        /// </summary>
        public ManagedLatch StatusLatch;
        public ManagedLatch TempDataLatch;
        public ManagedLatch ConfigLatch;

        /// <summary>
        /// The numeric values are written straight into the config word: the mode goes in bit 0 and
        /// the resolution code, doubled, in bits 1-3.
        /// </summary>
        public enum OperationModes
        {
            Continuous = 0,
            OneShot = 1
        }
        public enum ResolutionSettings
        {
            OneDegC = 0,
            OneHalfDegC = 1,
            OneQuarterDegC = 2,
            OneEighthDegC = 3,
            OneSixteenthDegC = 4
        }
        private OperationModes m_OperationMode;
        private ResolutionSettings m_Resolution;
        private double m_TemperatureReading;
        double m_MaxTemperatureLimit;
        double m_MinTemperatureLimit;
        /// <summary>
        /// Set only by SetMaxConvTimeInMilliSecs, so it follows the last resolution that was
        /// written or read back; after Init it is 300.
        /// </summary>
        private double m_MaxConvTimeInMilliSecs;
        public DigitalThermometer() : base()
        {
            m_TemperatureReading = INVALID_TEMPERATURE_READING;
        }
        public override double TemperatureReading
        {
            get
            {
                // This yields INVALID_TEMPERATURE_READING when the device is not in OneShot mode,
                // which falls through to a direct latch read.
                m_TemperatureReading = GetOneShotTemperatureReadingInDegC();
                if (m_TemperatureReading == INVALID_TEMPERATURE_READING)
                {
                    m_TemperatureReading = GetTemperatureReadingInDegC();
                }
                return m_TemperatureReading;
            }
        }

        /// Reads the operation mode of the thermometer from the HW and returns it
        /// as an OperationModes however,it only stores the new operation mode if its
        /// different from the internal operation mode to minimize hardware interaction.
        public OperationModes OperationMode
        {
            get
            {
                if (ReadLatchValue)
                {
                    ushort myConfigRegValue = 0;
                    ConfigLatch.Get(ref myConfigRegValue);
                    m_OperationMode = (OperationModes)(myConfigRegValue & 0x1);
                }
                return m_OperationMode;
            }
            set
            {
                // Sync forces the write even when the cached value already matches, so Init can
                // push every setting to hardware.
                if ((m_OperationMode != value) || Sync)
                {
                    ushort myConfigRes = (ushort)(2 * (ushort)m_Resolution);//need a  factor of 2 because the codes are manipulated as 2x !!!
                    // With OneQuarterDegC (code 2 → 4) and Continuous (0), the word is 0xE0|4|0 =
                    // 0xE4.
                    ushort myConfigRegValue = (ushort)(0xE0 | myConfigRes | (ushort)value);
                    ConfigLatch.Set(myConfigRegValue);
                    m_OperationMode = value;
                }
            }
        }
        public ResolutionSettings Resolution
        {
            get
            {
                if (ReadLatchValue)
                {
                    ushort myConfigRegValue = 0;
                    ConfigLatch.Get(ref myConfigRegValue);
                    // Bits 1-3 hold the doubled code, so a word of 0xE4 gives (0x04)/2 = 2,
                    // OneQuarterDegC.
                    myConfigRegValue = (ushort)((myConfigRegValue & 0x0E) / 2);
                    // Three bits can give 5-7, which fall outside the enum; they are clamped to
                    // the finest setting.
                    if (myConfigRegValue >= 4) myConfigRegValue = (ushort)ResolutionSettings.OneSixteenthDegC;
                    m_Resolution = (ResolutionSettings)myConfigRegValue;
                    SetMaxConvTimeInMilliSecs(m_Resolution);
                }
                return m_Resolution;
            }
            set
            {
                if ((m_Resolution != value) || Sync)
                {
                    ushort myConfigRes = (ushort)(2 * (ushort)value);//need a  factor of 2 because the codes are manipulated as 2x !!!
                    ushort myConfigRegValue = (ushort)(0xE0 | myConfigRes | (ushort)m_OperationMode);
                    ConfigLatch.Set(myConfigRegValue);
                    m_Resolution = value;
                    SetMaxConvTimeInMilliSecs(m_Resolution);
                }
            }
        }
        public double MinTemperatureLimit
        {
            get
            {
                return m_MinTemperatureLimit;
            }
            set
            {
                // The limit is floored at -55 and never written to hardware; it is only used for
                // comparisons.
                if (value < -55) value = -55;
                if ((m_MinTemperatureLimit != value) || m_sync)
                {
                    m_MinTemperatureLimit = value;
                }
            }
        }
        public double MaxTemperatureLimit
        {
            get
            {
                return m_MaxTemperatureLimit;
            }
            set
            {
                // Values above 120 are capped at 120.
                if (value > 120) value = 120;
                if ((m_MaxTemperatureLimit != value) || m_sync)
                {
                    m_MaxTemperatureLimit = value;
                }
            }
        }
        public override void Bind(HardwareManager hardwareManager)
        {
            StatusLatch.Bind(hardwareManager);
            TempDataLatch.Bind(hardwareManager);
            ConfigLatch.Bind(hardwareManager);
        }
        public override void Init()
        {
            // Resolution is set before OperationMode. The resolution write uses the default
            // Continuous mode, and the mode write then includes the resolution just stored.
            Sync = true;
            MinTemperatureLimit = -55;
            MaxTemperatureLimit = 120;
            Resolution = ResolutionSettings.OneQuarterDegC;
            OperationMode = OperationModes.Continuous;
            Sync = false;
        }
        //this function returns true if an alarm situation occurred.
        public bool CheckTemperatureLimits(bool tryOneShot, ref double temperatureReading)
        {
            bool alarm = false;
            if (tryOneShot)
            {
                m_TemperatureReading = GetOneShotTemperatureReadingInDegC();
            }
            // When tryOneShot is false and a valid reading is already cached, that cached value is
            // compared without a new hardware read.
            if (m_TemperatureReading == INVALID_TEMPERATURE_READING)
            {
                m_TemperatureReading = GetTemperatureReadingInDegC();
            }
            temperatureReading = m_TemperatureReading;
            // Both bounds are inclusive: with the default limits, a reading of exactly 120 or -55
            // raises the alarm.
            if (m_TemperatureReading >= MaxTemperatureLimit ||
                m_TemperatureReading <= MinTemperatureLimit)
            {
                alarm = true;
            }
            return alarm;
        }

        private double GetOneShotTemperatureReadingInDegC()
        {
            double TempInDegC = INVALID_TEMPERATURE_READING;
            // The OperationMode getter may read ConfigLatch back when ReadLatchValue is set.
            if (OperationMode == OperationModes.OneShot)
            {
                ushort myConfigRes = (ushort)(2 * (ushort)m_Resolution);//need a  factor of 2 because the codes are manipulated as 2x !!!
                // This is the same word the setters build, with bit 0x10 added.
                ushort myConfigRegValue = (ushort)(0xF0 | myConfigRes | (ushort)m_OperationMode);
                ConfigLatch.Set(myConfigRegValue);
                //Now check after the conversion time to retrieve the data
                DelayTimer temperatureOneShotDelayTimer = new DelayTimer(m_MaxConvTimeInMilliSecs/1000);
                // The loop busy-waits, blocking the caller for the whole conversion time. That
                // time is given to DelayTimer as the millisecond figure divided by 1000, so 300
                // becomes 0.3.
                do
                {
                } while (!temperatureOneShotDelayTimer.DelayDone());
                TempInDegC = GetTemperatureReadingInDegC();
            }
            return TempInDegC;
        }

        private double GetTemperatureReadingInDegC()
        {
            double TempInDegC = INVALID_TEMPERATURE_READING;

            ushort myTempDataReg = 0;
            ushort myTempReg = 0;
            TempDataLatch.Get(ref myTempDataReg);
            // This splits the word into the integer byte (myTempReg) and the fractional byte
            // (myTempDataReg).
            myTempReg = (ushort)(myTempDataReg >> 8);
            myTempDataReg = (ushort)(myTempDataReg & 0xFF);
            if ((myTempReg & 0x80) == 0x80)
            {
                // if MSB of temperature data register is 1, negative temperature reading
                //perform 2's complement on the integer value of temperature register.
                myTempReg = (ushort)((~myTempReg)&0xFF);
                // Example: a high byte of 0xE7 inverts to 0x18 = 24, and -24-1 gives -25.
                TempInDegC = (-1 * myTempReg)-1;
            }
            else
            {
                // Positive temperature reading
                TempInDegC = myTempReg;
            }

            if (myTempDataReg != 0)
            {
                // Only the upper nibble counts, in 1/16 steps. A low byte of 0x80 adds 0.5, so
                // 0xE780 reads -24.5.
                double frac = (ushort)(myTempDataReg >> 4) * 0.0625;
                TempInDegC += frac;
            }

            // Readings below MinTemperatureLimit are reported as INVALID_TEMPERATURE_READING
            // instead of a number.
            if (TempInDegC < MinTemperatureLimit)
            {
                TempInDegC = INVALID_TEMPERATURE_READING;
            }
            return TempInDegC;
        }
        private void SetMaxConvTimeInMilliSecs(ResolutionSettings setting)
        {
            ResolutionSettings mySetting = setting;
            switch (mySetting)
            {
                case ResolutionSettings.OneDegC:
                    m_MaxConvTimeInMilliSecs = 75;
                    break;
                case ResolutionSettings.OneQuarterDegC:
                    m_MaxConvTimeInMilliSecs = 300;
                    break;
                case ResolutionSettings.OneEighthDegC:
                    m_MaxConvTimeInMilliSecs = 600;
                    break;
                case ResolutionSettings.OneSixteenthDegC:
                    m_MaxConvTimeInMilliSecs = 1200;
                    break;
                default:
                    // OneHalfDegC has no case of its own and lands here.
                    m_MaxConvTimeInMilliSecs = 150;//0.5 deg C
                    break;
            }
        }
    }
}
