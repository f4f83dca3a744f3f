/*
 * Checks that a hardware object this board depends on exists; if it does not, Init records
 * construction report HADS_10043 naming the board. Bind looks the object up by name, and ReInit
 * repeats the same check.
 */
using System;

using Agilent.Physics;
using Agilent.Physics.AreaManager;

using Agilent.Common.CrossCutting;
using Agilent.Common.CrossCutting.Infrastructure;
using Agilent.Common.CrossCutting.Services;
using Agilent.Common.CrossCutting.Services.LogFileService;

using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.TaskMapping;
using Agilent.SAPhysics.AlignData.SpecMapping;
using Agilent.SAPhysics.InstSetup;
using Agilent.SAPhysics.InstSetup.Attributes;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.HAL.SystemStateRelays;
using Agilent.SAPhysics.HAL.HardwareConfig;


namespace HADS
{
    public class LicenseReporter : LogicalMeasHW
    {
        #region Lifecycle
        public LicenseReporter()
            : base()
        {
            m_LicenseDependentLHWOName = null;
            m_BoardName = null;
        }
        #endregion

        #region Public Methods
        public override void Bind(HardwareManager hwMgr)
        {
            // The lookup name is LicenseDependentLHWO and Suffix joined by an underscore; "X" with
            // suffix "2" looks up "X_2". A null name formats as empty, giving "_2".
            m_LicenseDependentLHWO = hwMgr.GetHardware(
                String.Format("{0}_{1}", LicenseDependentLHWO, Suffix));
        }

        public override bool ReBind(HardwareManager hwMgr)
        {
            Bind(hwMgr);
            // Always reports success; a failed lookup shows up only through Init's report.
            return true;
        }

        public override void Init()
        {
            // if the license dependent LHWO is null, generate a construction report
            if (m_LicenseDependentLHWO == null)
            {
                HadsErrorBuilder.Instance.insertConstructionReport(ReportEnumType.HADS_10043, m_BoardName);
            }
        }

        public override void ReInit()
        {
            this.Init();
        }
        #endregion

        #region Setters and Getters
        public string LicenseDependentLHWO
        {
            get { return m_LicenseDependentLHWOName; }
            set { m_LicenseDependentLHWOName = value; }
        }
        public string BoardName
        {
            get { return m_BoardName; }
            set { m_BoardName = value; }
        }

        #endregion

        #region Private Data
        private string m_LicenseDependentLHWOName;
        /// <summary>
        /// Kept only so Init can test it for null.
        /// </summary>
        private object m_LicenseDependentLHWO;
        private string m_BoardName;
        #endregion
 
    }
}
