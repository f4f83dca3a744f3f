/*
 * Exposes the path-selection flags and filter path of one FlatnessParameters object as properties,
 * each getter and setter reading or writing that object directly. The object is created once in
 * the constructor and this class never replaces it. FlatnessParams therefore hands out the same
 * instance the properties edit, so a change made through either is visible through the other.
 */
using Agilent.SAPhysics.AlignData;


namespace HADS
{
    public class FlatnessMajorPath
    {
        /// <summary>
        /// Created in the constructor and never reassigned by this class, so it is not null once
        /// the constructor has run.
        /// </summary>
        protected FlatnessParameters m_CompParams;

        public FlatnessMajorPath()
        {
            m_CompParams = new FlatnessParameters();
        }

        #region Properties

        public bool EAtten
        {
            get { return m_CompParams.EAtten; }
            set { m_CompParams.EAtten = value; }
        }

        public bool Preselector
        {
            get { return m_CompParams.Preselector; }
            set { m_CompParams.Preselector = value; }
        }

        public bool Preamp
        {
            get { return m_CompParams.Preamp; }
            set { m_CompParams.Preamp = value; }
        }

        public bool LowBandSwitchOff
        {
            get { return m_CompParams.LowBandSwitchOff; }
            set { m_CompParams.LowBandSwitchOff = value; }
        }

        public bool PreselectorAbsent
        {
            get { return m_CompParams.PreselectorAbsent; }
            set { m_CompParams.PreselectorAbsent = value; }
        }
        public bool MechAttenBypass
        {
            get { return m_CompParams.MechAttenBypass; }
            set { m_CompParams.MechAttenBypass = value; }
        }
        public bool FpSecondaryRf
        {
            get { return m_CompParams.FpSecondaryRf; }
            set { m_CompParams.FpSecondaryRf = value; }
        }
        public bool SecondRFInput
        {
            get { return m_CompParams.SecondRFInput; }
            set { m_CompParams.SecondRFInput = value; }
        }
        public bool RFPreselected
        {
            get { return m_CompParams.RFPreselected; }
            set { m_CompParams.RFPreselected = value; }
        }
        public int FilterPath
        {
            get { return m_CompParams.FilterPath; }
            set { m_CompParams.FilterPath = value; }
        }

        public bool AutoFeGainMode
        {
            get { return m_CompParams.AutoFeGainMode; }
            set { m_CompParams.AutoFeGainMode = value; }
        }

        /// <summary>
        /// Returns the live instance rather than a copy, so a caller holding it sees later property
        /// changes.
        /// </summary>
        public FlatnessParameters FlatnessParams
        {
            get { return m_CompParams; }
        }
        #endregion

    }
}
