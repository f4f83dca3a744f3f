/*
 * Abstract front-end hardware base that keeps the current signal-route choices (electronic
 * attenuator route and value, preamp route, ECal route and mixer frequency band) in protected
 * fields behind virtual properties, so derived classes can override how each is read or applied. A
 * static list of preamp-enabled bands is shared by every instance and handed out by
 * GetPreampEnabledBandList. The base versions of SetPreampEnabledBandList and ResetSweep do
 * nothing, and GetSystemDelay returns zero; derived classes supply real behaviour.
 */
using System.Collections;

namespace HADS
{
    public abstract class FrontEnd : LogicalMeasHW
    {
        public bool PreAmpLowFlag;

        protected FESignalRoute.ElecAttenRouteSelectEnum m_ElecAttenRoute;
        protected double                                 m_ElecAttenValueInDB;
        protected FESignalRoute.PreampRouteSelectEnum    m_PreampRoute;
        protected FESignalRoute.ECalRouteSelectEnum      m_ECalRoute;
        protected MixFreqBandRouteSelectEnum             m_MixFreqBandRoute;

        // used to communicate with the software measurement classes
        protected static ArrayList                       m_PreampEnabledBandList = null;


        #region public properties
        public virtual FESignalRoute.ElecAttenRouteSelectEnum ElecAttenRoute
        {
            get { return m_ElecAttenRoute; }
            set { m_ElecAttenRoute = value; }
        }

        public virtual double ElecAttenValueInDB
        {
            get { return m_ElecAttenValueInDB; }
            set { m_ElecAttenValueInDB = value; }
        }

        public virtual FESignalRoute.PreampRouteSelectEnum PreampRoute
        {
            get { return m_PreampRoute; }
            set { m_PreampRoute = value; }
        }

        public virtual FESignalRoute.ECalRouteSelectEnum ECalRoute
        {
            get { return m_ECalRoute; }
            set { m_ECalRoute = value; }
        }

        public virtual MixFreqBandRouteSelectEnum MixFreqBandRoute
        {
            get { return m_MixFreqBandRoute; }
            set { m_MixFreqBandRoute = value; }
        }

        #endregion
        #region  public interfaces

        /// <summary>
        /// The base returns 0.0 for every band, attenuator and preamp combination; a derived class
        /// must override this to get a path-dependent delay.
        /// </summary>
        virtual public double GetSystemDelay(MixFreqBandRouteSelectEnum band, FESignalRoute.ElecAttenRouteSelectEnum eAtten, FESignalRoute.PreampRouteSelectEnum preamp)
        {
            return 0.0;
        }

        virtual public void ResetSweep()
        {
        }

        virtual public ArrayList GetPreampEnabledBandList()
        {
            // Because the list is static, any instance's override of SetPreampEnabledBandList
            // fills it for all instances; until then callers get null and must handle it.
            if (m_PreampEnabledBandList == null)
            {
                return null;
            }
            else
            {
                return m_PreampEnabledBandList;
            }
        }
        virtual public void SetPreampEnabledBandList()
        {
        }

        #endregion
    }

}
