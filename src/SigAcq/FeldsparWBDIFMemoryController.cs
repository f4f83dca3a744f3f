/*
 * Configures a DIMM memory controller on a 0.2 GHz clock, mixing fixed latch values with values
 * derived from the DIMM's Serial Presence Data. The SPD bytes and the tool version come from a
 * readDimm program run through the shell utility. Initialisation, setup and SPD reads proceed only
 * when that tool reports version 1.1.1 or later; otherwise they do nothing. The version is queried
 * once and then cached. The Set_* overrides turn SPD bytes into latch settings, and several of
 * them ignore the SPD and write fixed values.
 */
using System;
using Agilent.Physics;
using Agilent.PhysicsServices;
using System.Text;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace HADS.SigAcq
{
    public class FeldsparWBDIFMemoryController : MemoryController
    {
        private FeldsparWBDIFUtil m_FeldsparWBDIFUtil = null;
        /// <summary>
        /// These public latches are bound in Bind, so they must be assigned before it runs.
        /// </summary>
        public ManagedLatch ml_MemCtrl_OdtRdCs0;
        public ManagedLatch ml_MemCtrl_OdtRdCs1;
        public ManagedLatch ml_MemCtrl_OdtWrCs0;
        public ManagedLatch ml_MemCtrl_OdtWrCs1;
        public ManagedLatch ml_MemCtrl_Startup;
        public ManagedLatch ml_MemCtrl_TwoT;
        public ManagedLatch ml_MemCtrl_TwoTSelCycle;
        private static string m_ReadDimmCommand = "/flash/opt/feldspar/bin/readDimm -a 82";
        private uint m_readDimmMajorVersion = 0;
        private uint m_readDimmMinorVersion = 0;
        private uint m_readDimmReleaseNumber = 0;

        //conversion factors
        private const double clocksPerNs = 5.0;

        // The following values were determined by manual debug of tuneing the memory
        // controller and dimm interface so that the board exhibited extremely good performance
        private const uint StartupSpec = 60000;
        private const uint TwoTSpec = 1;   // Determined empirically
        private const uint TwoTSelCycleSpec = 1;
        private const uint WBDIFCASLatSpec = 5;
        private const uint OdtRdCs0Spec = 1;
        private const uint OdtRdCs1Spec = 2;
        private const uint OdtWrCs0Spec = 1;
        private const uint OdtWrCs1Spec = 2;
        private const int xsnr_min = 6;
        private const int xsnr_max = 63;
        
        protected override double ClockFreqInGHz
        {
        	get { return 0.2; }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // base.Bind runs first, then the utility lookup, then binding of the seven extra
            // latches.
            base.Bind(hwMgr);
            m_FeldsparWBDIFUtil = hwMgr.GetHardware("FeldsparWBDIFUtil") as FeldsparWBDIFUtil;
            ml_MemCtrl_OdtRdCs0.Bind(hwMgr);
            ml_MemCtrl_OdtRdCs1.Bind(hwMgr);
            ml_MemCtrl_OdtWrCs0.Bind(hwMgr);
            ml_MemCtrl_OdtWrCs1.Bind(hwMgr);
            ml_MemCtrl_Startup.Bind(hwMgr);
            ml_MemCtrl_TwoT.Bind(hwMgr);
            ml_MemCtrl_TwoTSelCycle.Bind(hwMgr);
        }

        public override void InitMemCtrl()
        {
            // A missing utility or an older readDimm tool skips initialisation entirely.
            if (ReadDimmVersion(1, 1, 1))
            {
                base.InitMemCtrl();
            }
        }

        public override bool ReBind(HardwareManager hwMgr)
        {
            m_FeldsparWBDIFUtil = hwMgr.GetHardware("FeldsparWBDIFUtil") as FeldsparWBDIFUtil;
            return false;
        }

        public override void SetupMemoryController()
        {
            if (ReadDimmVersion(1, 1, 1))
            {
                base.SetupMemoryController();
                // These are written after base.SetupMemoryController, so these constants are the
                // last values this call sets on these latches.
                this.ml_MemCtrl_OdtRdCs0.Set(OdtRdCs0Spec);
                this.ml_MemCtrl_OdtRdCs1.Set(OdtRdCs1Spec);
                this.ml_MemCtrl_OdtWrCs0.Set(OdtWrCs0Spec);
                this.ml_MemCtrl_OdtWrCs1.Set(OdtWrCs1Spec);
                this.ml_MemCtrl_Startup.Set(StartupSpec);
                this.ml_MemCtrl_TwoT.Set(TwoTSpec);
                this.ml_MemCtrl_TwoTSelCycle.Set(TwoTSelCycleSpec);
            }
        }
        /// <summary>
        /// Read the Serial Presence Data from the DIMM.
        /// </summary>
        /// <param name="len">Number of bytes to retrieve - based upon device.</param>
        /// <param name="bytes">Byte Array to receive the SPD </param>
        protected override void ReadSpdData(uint len, byte[] bytes)
        {
            StringBuilder argBuffer = new StringBuilder();
            StringBuilder result = new StringBuilder();

            if (m_FeldsparWBDIFUtil != null)
            {
                if (ReadDimmVersion(1, 1, 1))
                {
                    argBuffer.Append(m_ReadDimmCommand);
                    argBuffer.Append(" -r");
                    // Only a return of 0 from SendCommand counts as success; anything else leaves
                    // bytes untouched.
                    if (m_FeldsparWBDIFUtil.SendCommand(argBuffer.ToString(), result, 500) == 0)
                    {
                        string[] lines = result.ToString().Split("\n".ToCharArray());
                        byte tempByte;
                        for (uint j = 0; j < len; j++)
                        {
                            if (j < lines.Length)
                            {
                                // Output line j supplies byte j from its second space-separated
                                // token, read as hex; for example, line "0 80" gives 0x80. Missing
                                // lines or lines with a single token leave that byte unchanged,
                                // and a non-hex token throws.
                                string[] lineParts = lines[j].Split(" ".ToCharArray());
                                if (lineParts.Length > 1)
                                {
                                    tempByte = Convert.ToByte(lineParts[1], 16);
                                    bytes[j] = tempByte;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Setup the CAS Latency from the DIMM.
        /// </summary>
        /// <param name="spdData">Serial Presence Data</param>
        protected override void Set_CASlat(byte[] spdData)
        {
            // The SPD is ignored, and CAS latency is always 5.
            ml_MemCtrl_CASlat.Set(WBDIFCASLatSpec);
        }

        /// <summary>
        /// Setup the Refrest Period from the DIMM's Serial Presence Data.
        /// </summary>
        /// <param name="val">Value retrieved from DIMM's Serial Presence Data</param>
        protected override void Set_RefPeriod(System.Byte val)
        {
            double divider;
            // Only the low three bits pick the multiplier, and 5 through 7 all give 8. Example:
            // val 0x82 gives 2, so 0.5 * 3125 = 1562.5, truncated to 1562.
            switch (val & 0x07)
            {
                case 0: divider = 1.0; break;
                case 1: divider = 0.25; break;
                case 2: divider = 0.5; break;
                case 3: divider = 2.0; break;
                case 4: divider = 4.0; break;
                case 5: 
                default: divider = 8.0; break;
            }
            divider *= 3125;  //convert from ns to HADS DIMM's time scale
            ml_MemCtrl_RefPeriod.Set((int)divider);
        }

        /// <summary>
        /// Setup the reset delay for the DIMM
        /// </summary>
        /// <param name="arg"></param>
        protected override void Set_ResetDelay(byte[] arg)
        {
            ml_MemCtrl_ResetDelay.Set(0);
        }

        /// <summary>
        /// Setup the Round Trip Timing from the DIMM's Serial Presence Data.
        /// </summary>
        /// <param name="spdData"></param>
        protected override void Set_RTT(byte[] spdData)
        {
            int RTT;
            // Bit 1 of SPD byte 22 selects RTT 3; otherwise RTT is 1.
            if ((spdData[22] & 2) != 0)
                RTT = 3;
            else
                RTT = 1;
            ml_MemCtrl_RTT.Set(RTT);
        }

        /// <summary>
        /// Setup the Four Activate Window DIMM period.
        /// </summary>
        /// <param name="spdData"></param>
        protected override void Set_tFAW(byte[] spdData)
        {
            int tFaw;
            // A 1024-byte page gives ceil(37/5) = 8, and any other page size gives ceil(50/5) =
            // 10.
            if (PageSize(spdData) == 1024)
                tFaw = ((int)Math.Ceiling((double)37/(double)5)); //tFaw_2K
            else
                tFaw = ((int)Math.Ceiling((double)50/(double)5)); //tFaw_1K
            ml_MemCtrl_tFAW.Set(tFaw);
        }


        /// <summary>
        /// Setup the exit self refresh to non-read command DIMM period.
        /// </summary>
        /// <param name="spdData"></param>
        protected override void Set_tXSNR(byte[] spdData)
        {
            // Example: an SPD byte 42 of 127 gives ceil(137/5.0) = 28, which is then passed
            // through LimitValue with xsnr_min and xsnr_max.
            int tXSNR = (int)Math.Ceiling((10 + spdData[42]) / 5.0);
            tXSNR = (int)LimitValue((uint)tXSNR, xsnr_min, xsnr_max);
            ml_MemCtrl_tXSNR.Set(tXSNR);
        }

        /// <summary>
        /// Setup the VTT on DIMM.
        /// </summary>
        /// <param name="arg"></param>
        protected override void Set_VTTEnable(byte[] arg)
        {
        }

        private void GetReadDimmVersion()
        {
            // Major version 0 means not yet read, so the query repeats on each call until a
            // version with a nonzero major is parsed.
            if (m_readDimmMajorVersion == 0)
            {
                StringBuilder argBuffer = new StringBuilder();
                StringBuilder result = new StringBuilder();

                if (m_FeldsparWBDIFUtil != null)
                {
                    argBuffer.Append(m_ReadDimmCommand);
                    argBuffer.Append(" -v");
                    if (m_FeldsparWBDIFUtil.SendCommand(argBuffer.ToString(), result, 500) == 0)
                    {
                        try
                        {
                            // The output must end in A.<major>.<minor>.<number> after at least one
                            // other character; for example, "readDimm A.1.2.3" yields 1, 2 and 3.
                            Regex r = new Regex("^.+A\\.(?<Major>\\d+)\\.(?<Minor>\\d+)\\.(?<Number>\\d+)$");

                            Match m = r.Match(result.ToString());

                            if (m.Success)
                            {
                                m_readDimmMajorVersion = uint.Parse(m.Result("${Major}"));
                                m_readDimmMinorVersion = uint.Parse(m.Result("${Minor}"));
                                m_readDimmReleaseNumber = uint.Parse(m.Result("${Number}"));
                            }
                        }
                        catch
                        {
                            // A number too large for uint lands here and leaves the version
                            // unread.
                            m_readDimmMajorVersion = 0;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Calculates the page size in bytes from Serial Presence Data retrieved from DIMM.
        /// </summary>
        /// <param name="spdData"></param>
        /// <returns></returns>
        private uint PageSize(byte[] spdData)
        {
            // (2 << n) / 2 equals 2^n, so this computes spd[13] * 2^spd[4] / 8; for example, 8 and
            // 10 give 8 * 1024 / 8 = 1024.
            uint PageSize = ((uint)spdData[13] * (uint)(((2 << spdData[4]) / 2))) / 8;
            return PageSize;
        }

        private bool ReadDimmVersion(uint major, uint minor, uint release)
        {
            bool retval = false;
            GetReadDimmVersion();

            // Compares major, then minor, then release, and returns true when the tool is at or
            // above the requested version. Against 1.1.1, version 1.1.0 fails while 1.2.0 and
            // 2.0.0 pass, and an unread version 0 fails any request with major 1 or more.
            if (m_readDimmMajorVersion > major)
            {
                retval = true;
            }
            else if (m_readDimmMajorVersion == major)
            {
                if (m_readDimmMinorVersion > minor)
                {
                    retval = true;
                }
                else if ((m_readDimmMinorVersion == minor) && (m_readDimmReleaseNumber >= release))
                {
                    retval = true;
                }
            }

            return retval;
        }
    }
}
