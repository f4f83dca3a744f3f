using System;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using System.Data;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// This class handles the reading and writing of EEPROM cal fils.  
    /// </summary>
    public class EEPROMCalFileReaderWriter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public EEPROMCalFileReaderWriter()
        {
            // Captures the factory once, when the static constructor builds the singleton.
            m_AlignDataFactory = AlignDataFactory.Instance;
        }

        /// <summary>
        /// Singleton instance of this class
        /// </summary>
        static private EEPROMCalFileReaderWriter m_instance;
        /// <summary>
        /// The static constructor creates the single instance before Instance is first read, so the
        /// getter never returns null.
        /// </summary>
        static EEPROMCalFileReaderWriter()
        {
            m_instance = new EEPROMCalFileReaderWriter();
        }

        /// <summary>
        /// Gets the Singleton instance of this class
        /// </summary>
        static public EEPROMCalFileReaderWriter Instance
        {
            get
            {
                return m_instance;
            }
        }

        /// <summary>
        /// Instance of the AlignDataFactory
        /// </summary>
        private AlignDataFactory m_AlignDataFactory;
        
        /// <summary>
        /// Writes the given file number using the given data table for self calibration data.
        /// </summary>
        /// <param name="assy">The assembly object</param>
        /// <param name="calFileNum">The corresponding file number as defined in AlignData table.</param>
        /// <param name="daT">The data table</param>
        public void WriteFileForAssy(LogicalMeasHW assy, int calFileNum, DataTable daT)
        {
            // A null assembly is silently ignored and nothing is reported for it.
            if (assy != null)
            {
                try
                {
                    // Any exception is caught and only its message is reported, so callers cannot
                    // tell whether the write succeeded.
                    assy.WriteCalFile(calFileNum, daT);
                }
                catch (Exception exp)
                {
                    HadsErrorBuilder.Instance.insertReport(Agilent.Physics.ReportEnumType.HAD_COM_REPORT, exp.Message);
                }
            }
        }

        /// <summary>
        /// Writes the given file number using the given BasicCalFile for self calibration data.
        /// </summary>
        /// <param name="assy">The assembly object</param>
        /// <param name="calFileNum">The corresponding file number as defined in AlignData table.</param>
        /// <param name="file">The BasicCalFile</param>
        public void WriteFileForAssy(LogicalMeasHW assy, int calFileNum, BasicCalFile file)
        {
            if (assy != null)
            {
                try
                {
                    // Same pattern as the DataTable overload: errors are swallowed and reported,
                    // never rethrown.
                    assy.WriteCalFile(calFileNum, file);
                }
                catch (Exception exp)
                {
                    HadsErrorBuilder.Instance.insertReport(Agilent.Physics.ReportEnumType.HAD_COM_REPORT, exp.Message);
                }
            }
        }

        /// <summary>
        /// Writes the given file number using the given IntegerCalFile for self calibration data.
        /// </summary>
        /// <param name="assy">The assembly object</param>
        /// <param name="calFileNum">The corresponding file number as defined in AlignData table.</param>
        /// <param name="file">The IntegerCaleFile</param>
        public void WriteFileForAssy(LogicalMeasHW assy, int calFileNum, IntegerCalFile file)
        {
            if (assy != null)
            {
                try
                {
                    assy.WriteCalFile(calFileNum, file);
                }
                catch (Exception exp)
                {
                    HadsErrorBuilder.Instance.insertReport(Agilent.Physics.ReportEnumType.HAD_COM_REPORT, exp.Message);
                }
            }
        }

        /// <summary>
        /// Writes the given file number using the given FlatnessCalFile for self calibration data.
        /// </summary>
        /// <param name="assy">The assembly object</param>
        /// <param name="calFileNum">The corresponding file number as defined in AlignData table.</param>
        /// <param name="file">The FlatnessCalFile</param>
        public void WriteFileForAssy(LogicalMeasHW assy, int calFileNum, FlatnessCalFile file)
        {
            if (assy != null)
            {
                try
                {
                    assy.WriteCalFile(calFileNum, file);
                }
                catch (Exception exp)
                {
                    HadsErrorBuilder.Instance.insertReport(Agilent.Physics.ReportEnumType.HAD_COM_REPORT, exp.Message);
                }
            }
        }

        /// <summary>
        /// Reads the given file number into the given data table for self calibration data.
        /// </summary>
        /// <param name="assy">The assembly object</param>
        /// <param name="calFileNum">The corresponding file number as defined in AlignData table.</param>
        /// <param name="daT">The data table</param>
        public void ReadFileForAssy(LogicalMeasHW assy, int calFileNum, DataTable daT)
        {
            if (assy != null)
            {
                try
                {
                    // When the read fails, daT may be left partly filled or unchanged, and only
                    // the error report shows it.
                    assy.ReadCalFile(calFileNum, daT);
                }
                catch (Exception exp)
                {
                    HadsErrorBuilder.Instance.insertReport(Agilent.Physics.ReportEnumType.HAD_COM_REPORT, exp.Message);
                }
            }
        }

        /// <summary>
        /// Reads the given file number into the given BasicCalFile for self calibration data.
        /// </summary>
        /// <param name="assy">The assembly object</param>
        /// <param name="calFileNum">The corresponding file number as defined in AlignData table.</param>
        /// <param name="file">The BasicCalFile</param>
        public void ReadFileForAssy(LogicalMeasHW assy, int calFileNum, BasicCalFile file)
        {
            if (assy != null)
            {
                try
                {
                    assy.ReadCalFile(calFileNum, file);
                }
                catch (Exception exp)
                {
                    HadsErrorBuilder.Instance.insertReport(Agilent.Physics.ReportEnumType.HAD_COM_REPORT, exp.Message);
                }
            }
        }

        /// <summary>
        /// Reads the given file number into the given IntegerCalFile for self calibration data.
        /// </summary>
        /// <param name="assy">The assembly object</param>
        /// <param name="calFileNum">The corresponding file number as defined in AlignData table.</param>
        /// <param name="file">The IntegerCalFile</param>
        public void ReadFileForAssy(LogicalMeasHW assy, int calFileNum, IntegerCalFile file)
        {
            if (assy != null)
            {
                try
                {
                    assy.ReadCalFile(calFileNum, file);
                }
                catch (Exception exp)
                {
                    HadsErrorBuilder.Instance.insertReport(Agilent.Physics.ReportEnumType.HAD_COM_REPORT, exp.Message);
                }
            }
        }

        /// <summary>
        /// Reads the given file number into the given FlatnessCalFile for self calibration data.
        /// </summary>
        /// <param name="assy">The assembly object</param>
        /// <param name="calFileNum">The corresponding file number as defined in AlignData table.</param>
        /// <param name="file">The FlatnessCalFile</param>
        public void ReadFileForAssy(LogicalMeasHW assy, int calFileNum, FlatnessCalFile file)
        {
            if (assy != null)
            {
                try
                {
                    assy.ReadCalFile(calFileNum, file);
                }
                catch (Exception exp)
                {
                    HadsErrorBuilder.Instance.insertReport(Agilent.Physics.ReportEnumType.HAD_COM_REPORT, exp.Message);
                }
            }
        }
    }
}
