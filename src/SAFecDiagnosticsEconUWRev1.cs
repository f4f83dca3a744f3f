using System;

namespace HADS
{
    /// <summary>
    /// Front-end diagnostics board of the economy microwave analyzer. Besides the lite board's
    /// diagnostic ADC ports it holds the power-supply control DAC, which sets the drive of the
    /// 22.5 MHz comb calibrator.
    /// </summary>
    public class SAFecDiagnosticsEconUWRev1 : SAFecDiagnosticsLite
    {
        public ManagedLatch PSControlLatch;

        /// <summary>
        /// The power-supply control DAC code, read back from its latch.
        /// </summary>
        public short PSControl
        {
            get
            {
                UInt16 value = 0;
                PSControlLatch.Get(ref value);
                return (short)value;
            }
            set
            {
                PSControlLatch.Set((UInt16)value);
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            PSControlLatch.Bind(hwMgr);
        }
    }
}
