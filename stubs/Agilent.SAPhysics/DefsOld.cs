// Stand-in for the older sweep-physics definitions (outside framework, not part of HADS): the codes
// the YIG-tuned filter registers take.
namespace Agilent.SAPhysics
{
    public static class DefsOld
    {
        public enum YtfFilterSelect
        {
            Narrow100HzLPF = 0,
            Wide10kHzLPF = 1
        }

        public enum YtfDriveEnable
        {
            Disabled = 0,
            Enabled = 1
        }

        public enum YtfSweepEnable
        {
            Disabled = 0,
            Enabled = 1
        }

        public enum YtfDehysteresisEnable
        {
            Disabled = 0,
            Enabled = 1
        }

        public enum YtfPostDehysteresisSettlingEnable
        {
            Disabled = 0,
            Enabled = 1
        }

        public enum YtfTempCompEnable
        {
            Disabled = 0,
            Enabled = 1
        }

        public enum YtfDelayCompEnable
        {
            Disabled = 0,
            Enabled = 1
        }

        public enum YtfHysteresisCompEnable
        {
            Disabled = 0,
            Enabled = 1
        }

        public enum YtfAccuracyMode
        {
            NormalMode = 0,
            AccuracyMode = 1,
            AlignmentMode = 2
        }

        /// <summary>Writing Reset to the strobe restarts the sweep state machine.</summary>
        public enum YtfResetStrobe
        {
            Reset = 1
        }
    }
}
