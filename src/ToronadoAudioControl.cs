namespace HADS
{
    /// <summary>
    /// Audio output of the digital IF board: the audio amplifier enable, the reconstructed-IF
    /// enable that feeds the demodulated signal to the audio DAC, and the 8-bit reconstruction
    /// gain register. Each setting is a latch; the getters read the latch back.
    /// </summary>
    public class ToronadoAudioControl : LogicalMeasHW
    {
        public ManagedLatch ml_AudioEnable = new ManagedLatch("A_AudioEnable");
        public ManagedLatch ml_ReconIfEnable = new ManagedLatch("A_ReconIfEnable");
        public ManagedLatch ml_ReconGain = new ManagedLatch("A_ReconGain");

        public override void Bind(HardwareManager hwMgr)
        {
            ml_AudioEnable.Bind(hwMgr);
            ml_ReconIfEnable.Bind(hwMgr);
            ml_ReconGain.Bind(hwMgr);
        }

        public bool AudioEnable
        {
            get
            {
                uint value = 0;
                ml_AudioEnable.Get(ref value);
                return value != 0;
            }
            set { ml_AudioEnable.Set((uint)(value ? 1 : 0)); }
        }

        public bool ReconstructedIfEnabled
        {
            get
            {
                uint value = 0;
                ml_ReconIfEnable.Get(ref value);
                return value != 0;
            }
            set { ml_ReconIfEnable.Set((uint)(value ? 1 : 0)); }
        }

        public uint ReconGain
        {
            get
            {
                uint value = 0;
                ml_ReconGain.Get(ref value);
                return value;
            }
            set { ml_ReconGain.Set(value); }
        }
    }
}
