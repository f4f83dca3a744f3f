using System;
using System.IO;
using System.Diagnostics;
using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// A physics class to receive fpga images and put the data back into hardware
    /// </summary>
    public class RFIO8FpgaUpdate : FPGAUpdate
    {
        private RFIO8EepromAccess m_rfio8EEAccess;
        private UInt16 m_version;

        /// <summary>
        /// Version number of the fpga driver
        /// </summary>
        public override UInt16 ControlCodeVersion
        {
            get { return m_version; }
        }

        /// <summary>
        /// Set up the class.
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            m_version = 0;
            m_IsProgramable = false;
            m_rfio8EEAccess = (RFIO8EepromAccess)hwMgr.GetHardware("RFIO8EepromAccess");
        }

        /// <summary>
        /// Requery the fpga for a new version number
        /// </summary>
        public override void Init()
        {
            UInt32 fpgaVer = 0;
            bool readOk = m_rfio8EEAccess.GetFpgaVersion(ref fpgaVer);
            // A failed read still reports whatever version came back, but programming is always
            // blocked.
            if (!readOk)
            {
                m_version = (ushort)fpgaVer;
                m_IsProgramable = false;
            }
            else
            {
                m_version = (ushort)fpgaVer;
                // Programming is allowed only from the minimum programmable FPGA version onward.
                m_IsProgramable = (fpgaVer >= m_rfio8EEAccess.MinProgrammableFPGAVersion);
            }
        }

        /// <summary>
        /// Take a bit file, transform it, and send it ot the eeprom
        /// </summary>
        /// <param name="srcFile"></param>
        public override void UpdateAssembly(string srcFile)
        {
            RFIO8Logger logger = new RFIO8Logger();
            logger.CreateLog(@"E:\RFIO8FpgaUpdateLog.txt", false);
            if (srcFile == null || srcFile.Length == 0)
            {
                logger.Write("FileName Invalid", TraceEventType.Critical);
                throw new System.ArgumentNullException("FileName Invalid");
            }
            logger.Write("Starting update from file: " + srcFile, TraceEventType.Information);
            try
            {
                byte[] fileBuffer = File.ReadAllBytes(srcFile);
                int fileLength = fileBuffer.Length;
                // The image is padded up to a whole number of 32-bit words. Array.Resize fills the
                // new bytes with zero, so 10 bytes become 12.
                if ((fileLength % sizeof(UInt32)) != 0)
                {
                    // Pad to the next uint boundary.
                    fileLength += sizeof(UInt32) - (fileLength % sizeof(UInt32));
                    // Resize the array
                    // Set the new bytes 0
                    Array.Resize(ref fileBuffer, fileLength);
                }
                m_rfio8EEAccess.UpdateFpga(new ArraySegment<byte>(fileBuffer), logger);
            }
            catch (Exception theException)
            {
                logger.Write("Rfio8 FpgaUpdate did not succeed: " + theException.Message, TraceEventType.Critical);
				// This rethrows the same exception object. The failure is logged first, so the log
				// records it even though the caller also gets it.
				throw theException;
            }
        }

        /// <summary>
        /// Hint as to the file name terminator ".bit"
        /// </summary>
        /// <returns></returns>
        public override string UpdateFormat()
        {
            return "bit";
        }
    }
}
