using System;
using Agilent.Physics;

namespace HADS.Manzanita
{
    /// <summary>
    /// The AIF255 dual voltmeter: two converters that read the positive and the negative side of
    /// the signal picked by the voltmeter mux (Aif255DualVoltmeterMux). The board averages the
    /// number of conversions written to the averages latch; a write to the convert latch starts a
    /// reading, and each result latch then holds a two's complement count of ResultBits bits.
    /// Align measures both channels with nothing connected and takes that reading off every later one.
    /// </summary>
    public class Aif255DualVoltmeter : LogicalMeasHW
    {
        public ManagedLatch ml_Mux;
        public ManagedLatch ml_Averages;
        public ManagedLatch ml_Convert;
        public ManagedLatch ml_PositiveResult;
        public ManagedLatch ml_NegativeResult;

        /// <summary>Width of the result counts; the top bit is the sign.</summary>
        public int ResultBits { get; set; }
        /// <summary>Volts of one count.</summary>
        public double VoltsPerCount { get; set; }

        private double m_PositiveOffset;
        private double m_NegativeOffset;

        public Aif255DualVoltmeter()
        {
            // 16-bit converters over +/-2.5 V, unless the hardware description says otherwise.
            ResultBits = 16;
            VoltsPerCount = 2.5 / 32768.0;
        }

        public Aif255DualVoltmeterMux Mux
        {
            get
            {
                byte mux = 0;
                if (!ml_Mux.Get(ref mux))
                {
                    throw new Exception(String.Format("Error reading latch {0}.", ml_Mux.Name));
                }
                return (Aif255DualVoltmeterMux)mux;
            }
            set
            {
                if (!ml_Mux.Set((byte)value))
                {
                    throw new Exception(String.Format("Error writing latch {0}.", ml_Mux.Name));
                }
            }
        }

        /// <summary>Number of conversions the board averages into one reading.</summary>
        public byte Averages
        {
            set
            {
                if (!ml_Averages.Set(value))
                {
                    throw new Exception(String.Format("Error writing latch {0}.", ml_Averages.Name));
                }
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            ml_Mux.Bind(hwMgr);
            ml_Averages.Bind(hwMgr);
            ml_Convert.Bind(hwMgr);
            ml_PositiveResult.Bind(hwMgr);
            ml_NegativeResult.Bind(hwMgr);
        }

        /// <summary>
        /// Takes one averaged reading of both channels, less the offsets found by Align.
        /// </summary>
        public void Read(out double positiveVoltmeter, out double negativeVoltmeter)
        {
            ReadRaw(out positiveVoltmeter, out negativeVoltmeter);
            positiveVoltmeter -= m_PositiveOffset;
            negativeVoltmeter -= m_NegativeOffset;
        }

        /// <summary>
        /// Reads both channels with the inputs left open (the caller deselects every test point)
        /// and keeps that reading as the zero of each channel.
        /// </summary>
        public void Align(byte averages)
        {
            Averages = averages;
            ReadRaw(out m_PositiveOffset, out m_NegativeOffset);
        }

        private void ReadRaw(out double positiveVoltmeter, out double negativeVoltmeter)
        {
            if (!ml_Convert.Set((byte)1))
            {
                throw new Exception(String.Format("Error writing latch {0}.", ml_Convert.Name));
            }
            positiveVoltmeter = ToVolts(ml_PositiveResult);
            negativeVoltmeter = ToVolts(ml_NegativeResult);
        }

        private double ToVolts(ManagedLatch result)
        {
            int counts = 0;
            if (!result.Get(ref counts))
            {
                throw new Exception(String.Format("Error reading latch {0}.", result.Name));
            }
            // Sign-extends the top bit: with 16 bits 0xFFFF gives -1 and 0x7FFF gives 32767.
            int signBit = 1 << (ResultBits - 1);
            counts &= (signBit << 1) - 1;
            counts = (counts ^ signBit) - signBit;
            return counts * VoltsPerCount;
        }
    }
}
