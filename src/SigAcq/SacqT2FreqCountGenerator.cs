/*
 * Adapts the Toronado frequency counter to the T2 receiver with an optional chirp filter. Bind
 * fetches the Toronado parts together with the T2 receiver, bucket generator and chirp config.
 * LateConfigure configures the chirp filter, picks the detector source, prepares the receiver
 * through the bucket generator, then runs the base configuration and pauses. AutoRetrieval flips
 * the sign of the counted frequency when the chirp filter is in use.
 */
using Agilent.Physics;
using Agilent.PhysicsServices;
using Agilent.CommonBaseband.HWControl;

namespace HADS.SigAcq
{
    public class SacqT2FreqCountGenerator : SacqToronadoFreqCountGenerator
    {
        protected T2Receiver m_T2Receiver;
        protected SacqT2BucketGenerator m_SacqT2BucketGenerator;
        protected FeldsparIfFreqRespCompensator m_DIF25FreqRespCompensator;
        protected FeldsparInputFilterTaps m_FeldsparInputFilterTaps;
        protected ChirpSweepConfig m_chirpConfig;
        protected bool m_currentChirpState;

        /// <summary>
        /// Assigns the base Toronado fields itself instead of calling base.Bind; the direct casts
        /// throw on a wrong hardware type, while the as-casts leave a field null.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_ToronadoDigitalIf = (ToronadoDigitalIf)hwMgr.GetHardware("ToronadoDigitalIf");
            m_ToronadoAdcSystem = (ToronadoAdcSystem)hwMgr.GetHardware("ToronadoAdcSystem");
            m_ToronadoTrigger = (ToronadoTrigger)hwMgr.GetHardware("ToronadoTrigger");
            m_ToronadoGate = (ToronadoGate)hwMgr.GetHardware("ToronadoGate");
            m_AifSignalRoute = (SAAifSignalRoute)hwMgr.GetHardware("AifSignalRoute");
            m_OverloadDetector = (OverloadDetector)hwMgr.GetHardware("OverloadDetector");
            m_BusCtrl = (ILBControl)hwMgr.GetHardware("ILBControl");

            m_T2Receiver = (T2Receiver)hwMgr.GetHardware("T2Receiver");
            m_FeldsparInputFilterTaps = hwMgr.GetHardware("FeldsparInputFilterTaps") as FeldsparInputFilterTaps;
            m_DIF25FreqRespCompensator = hwMgr.GetHardware("FeldsparT2DIF25FreqRespCompensator") as FeldsparIfFreqRespCompensator;

            m_SacqT2BucketGenerator = hwMgr.GetHardware("SacqBucketGenerator") as SacqT2BucketGenerator;
            m_chirpConfig = hwMgr.GetHardware("ChirpSweepConfig") as ChirpSweepConfig;

        }

        public override bool LateConfigure(AbortHandler abortHandler)
        {
            // Configure Chirp Filter if needed (must be done before DIF Detector Source selection below
            m_chirpConfig.Configure(m_Config, m_AifSignalRoute);

            if (m_chirpConfig.UseChirpFilter)
            {
                m_ToronadoDigitalIf.DetSource = 1;
            }
            else
            {
                m_ToronadoDigitalIf.DetSource = 0;
            }

            // A failed receiver setup returns false before the base configuration runs.
            if (!m_SacqT2BucketGenerator.SetupReceiver(0))
            {
                return false;
            }
            bool returnValue = base.LateConfigure(abortHandler);

            // Slow Down a little
            int pauseTime = (int)(1000.0 * m_Config.GateConfig.GateDuration / 2.0);
            // Sleeps for half the gate duration in milliseconds, read after base.LateConfigure has
            // limited it; a 0.559 s gate gives 279 ms, because the int cast truncates 279.5.
            System.Threading.Thread.Sleep(pauseTime);

            return returnValue;
        }

        public override bool AutoRetrieval(AbortHandler abortHandler)
        {
            bool returnValue = false;
            
            returnValue = base.AutoRetrieval(abortHandler);

            // For opposite side band mode and chirp filter, simply return the negative of the 
            // calculated frequency count.
            if (m_chirpConfig.UseChirpFilter)
            {
                m_Result.IFFreqCount = -m_Result.IFFreqCount;
            }

            return returnValue;
        }
    }
}
