/*
 * Controls a simple arbitrary waveform source through five managed latches. Bind attaches them,
 * Init sets ValidHardware when all are bound, and the properties map enums and flags onto latch
 * integers. Every latch access goes through ReadLatch or WriteLatch, which turn a failed get or
 * set into an Aif255SimpleArbException. SetupSimpleArbRom writes the waveform, the source enables
 * and the mux selection, then pulses reset; Disable turns both sources off.
 */
using System;

namespace HADS
{
    /// <summary>
    /// Thrown by ReadLatch and WriteLatch when a latch access reports failure; the message names
    /// the latch.
    /// </summary>
    public class Aif255SimpleArbException : Exception
    {
        public Aif255SimpleArbException(string message) : base(message) 
        {
        
        }
    }
    // **************Class Aif255SimpleArb****************
    public class Aif255SimpleArb : LogicalMeasHW
    {
        public ManagedLatch ml_SimpleArbRomControl;
        public ManagedLatch ml_SimpleArbMuxControl;
        public ManagedLatch ml_SimpleArbRomEnable;
        public ManagedLatch ml_SimpleArbPrbsEnable;
        public ManagedLatch ml_SimpleArbReset;

        public override void Bind(HardwareManager hardwareManager)
        {
            ml_SimpleArbMuxControl.Bind(hardwareManager);
            ml_SimpleArbRomControl.Bind(hardwareManager);
            ml_SimpleArbRomEnable.Bind(hardwareManager);
            ml_SimpleArbPrbsEnable.Bind(hardwareManager);
            ml_SimpleArbReset.Bind(hardwareManager);
        }

        public override void Init()
        {
            if (ml_SimpleArbMuxControl != null && ml_SimpleArbMuxControl.Bound &&
                ml_SimpleArbRomControl != null && ml_SimpleArbRomControl.Bound &&
                ml_SimpleArbRomEnable != null && ml_SimpleArbRomEnable.Bound &&
                ml_SimpleArbPrbsEnable != null && ml_SimpleArbPrbsEnable.Bound &&
                ml_SimpleArbReset != null && ml_SimpleArbReset.Bound)
            {
                // Only ever set to true here; a failed check leaves the earlier value in place.
                ValidHardware = true;
            }
        }

        public bool ValidHardware
        {
            get;
            set;
        }

        public SimpleArbRomType RomControl
        {
            get
            {
                return (SimpleArbRomType)ReadLatch(ml_SimpleArbRomControl);
            }

            set
            {
                WriteLatch(ml_SimpleArbRomControl, (int)value);
            }
        }

        public SimpleArbType ArbType
        {
            get
            {
                return (SimpleArbType)ReadLatch(ml_SimpleArbMuxControl);
            }

            set
            {
                WriteLatch(ml_SimpleArbMuxControl, (int)value);
            }
        }

        public bool RomEnable
        {
            get
            {
                // Only a latch value of exactly 1 reads as enabled; 0 or any other value reads as
                // false.
                return (ReadLatch(ml_SimpleArbRomEnable) == 1);
            }

            set
            {
                int intVal = value ? 1 : 0;
                WriteLatch(ml_SimpleArbRomEnable, intVal);
            }
        }

        public bool PrbsEnable
        {
            get
            {
                return (ReadLatch(ml_SimpleArbPrbsEnable) == 1);
            }

            set
            {
                int intVal = value ? 1 : 0;
                WriteLatch(ml_SimpleArbPrbsEnable, intVal);
            }
        }

        /// <summary>
        /// Pulses the reset latch high and then low; if the first write throws, the second is never
        /// made.
        /// </summary>
        public void Reset()
        {
            WriteLatch(ml_SimpleArbReset, 1);
            WriteLatch(ml_SimpleArbReset, 0);
        }

        /// <summary>
        /// Order: select the ROM waveform, turn PRBS off and ROM on, point the mux at the ROM, and
        /// pulse reset last, after every setting is written. Any failing write throws and stops the
        /// sequence at that step.
        /// </summary>
        public void SetupSimpleArbRom(SimpleArbRomType waveform)
        {            
            RomControl = waveform;
            PrbsEnable = false;
            RomEnable = true;
            ArbType = SimpleArbType.Rom;
            Reset();
        }

        /// <summary>
        /// Clears both source enables and leaves the mux, ROM selection and reset latch unchanged.
        /// </summary>
        public void Disable()
        {
            PrbsEnable = false;
            RomEnable = false;
        }

        /// <summary>
        /// Turns the boolean result of Get into an exception, so callers never receive the initial
        /// 0 from a failed read.
        /// </summary>
        private int ReadLatch(ManagedLatch latch)
        {
            int value = 0;
            if (!latch.Get(ref value))
            {
                throw new Aif255SimpleArbException(String.Format("Error reading latch {0}.", latch.Name));
            }
            return value;
        }

        private void WriteLatch(ManagedLatch latch, int value)
        {
            if (!latch.Set(value))
            {
                throw new Aif255SimpleArbException(String.Format("Error write latch {0}.", latch.Name));
            }
        }

    }
}
