/*
 * Holds frequency-response compensator settings as independent auto-properties that start at their
 * type defaults, with no checks between them.
 */
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.Physics;
using System.Collections;

namespace HADS
{
    public class FreqRespCompensatorParameters
    {
        #region Constructors

        public FreqRespCompensatorParameters()
        {
        }

        #endregion

        #region FreqRespCompensatorParameters

        public bool Presel{get; set;}

        public int EAttenSetting{get; set;}

        public int MAttenSetting{get; set;}

        public bool EAtten{get; set;}

        public bool Coupling{get; set;}

        public bool LowBandSwitchOff{get; set;}

        /// <summary>
        /// Bands is the only virtual property, so a subclass can change how the band list is stored
        /// or returned.
        /// </summary>
        public virtual System.Collections.ArrayList Bands{get; set;}

        public bool [] Preamps{get; set;}

        public SignalInput Port{get; set;}

        public bool MechAttenBypass{get; set;}

        public bool AutoFeGainMode{get; set;}
        
        public int AutoFeGain{get; set;}

        #endregion

    }
}
