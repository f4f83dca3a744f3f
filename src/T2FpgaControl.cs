/*
 * Keeps a directory of up to six FPGA images on disk and streams a chosen image into the hardware
 * reconfiguration latches. The directory is an array of StoredFpgaInfo records, serialized as
 * FpgaInfo.xml under PathModelOptions.Path/FPGA/Reconfig/T2, next to the image files it names.
 * Each public method calls LoadDirectoryInfo first. That method reads or creates the file once,
 * then caches it in m_FpgaInfo. StoreImage copies a file into a slot and rewrites the directory.
 * loadFpgaImage sends that slot's file word by word, with reconfiguration enabled around the
 * transfer.
 */
namespace HADS
{
    using T2 = HADS;
    using System;
    using System.IO;
    using System.Collections;
    using System.Xml.Serialization;
    using System.Net;
    using Agilent.Physics;
    using Agilent.Physics.Tools;
    using Agilent.Physics.SignalAcquisitionHardware;
    
    /// <summary>
    /// One slot's record in the directory. Its public get/set properties and default constructor
    /// let XmlSerializer round-trip it. A new record has SlotUsed false and null strings.
    /// </summary>
    public class StoredFpgaInfo
    {
        private bool   m_SlotUsed;
        private string m_ImageName;
        private string m_InternalFileName;
        private string m_InstallDate;

        public StoredFpgaInfo()
        {
            m_SlotUsed = false;
        }

        public bool SlotUsed
        {
            set { m_SlotUsed = value; }
            get { return m_SlotUsed; }
        }

        public String ImageName
        {
            set { m_ImageName = value; }
            get { return m_ImageName; }
        }

        public String InternalFileName
        {
            set { m_InternalFileName = value; }
            get { return m_InternalFileName; }
        }

        public String InstallDate
        {
            set { m_InstallDate = value; }
            get { return m_InstallDate; }
        }
    }

    public class T2FpgaControl : LogicalMeasHW
    {
        public ManagedLatch m_ReconfigEnable;
        public ManagedLatch m_ReconfigData;

        /// <summary>
        /// Set only after a directory load attempt gets past the directory creation step, so later
        /// calls reuse m_FpgaInfo instead of reading the file again.
        /// </summary>
        private bool            m_DirLoaded;
        private StoredFpgaInfo[] m_FpgaInfo;

        public T2FpgaControl() : base()
        {
            m_DirLoaded = false;
        }

        public override void Bind(HardwareManager hwMgr)
        {
            m_ReconfigEnable.Bind(hwMgr);
            m_ReconfigData.Bind(hwMgr);
        }

        /// <summary>
        /// Builds one Hashtable per used slot. ImageNumber is the slot index as a string.
        /// DesignName, PartName and BuildDate are always empty strings. Returns an empty list if
        /// the directory could not be loaded.
        /// </summary>
        public ArrayList getInstalledFpgaImages()
        {
            ArrayList resultSet = new ArrayList();

            LoadDirectoryInfo();
            if (m_FpgaInfo != null)
            {
                for (int i = 0; i < m_FpgaInfo.Length; i++)
                {
                    if (m_FpgaInfo[i].SlotUsed)
                    {
                        Hashtable imageData = new Hashtable();

                        imageData.Add("ImageNumber", i.ToString());
                        imageData.Add("DesignName", "");
                        imageData.Add("PartName", "");
                        imageData.Add("BuildDate", "");
                        imageData.Add("ImageName", m_FpgaInfo[i].ImageName);
                        imageData.Add("InstallDate", m_FpgaInfo[i].InstallDate);

                        resultSet.Add(imageData);
                    }
                }
            }
            return(resultSet);
        }

        public uint getCurrentFpgaImage()
        {
            return(0);
        }

        public int loadFpgaImage(uint imageNumber)
        {
            byte[]       dataArray = null;
            FileStream   fpgaImage = null;
            BinaryReader br        = null;
            int          result    = 0;

            // This method accepts slots 0 to 5, while StoreImage only writes slots 1 to 5.
            if ((imageNumber < 0) || (imageNumber > 5))
            {
                return -1;
            }
            // The directory is loaded here if no list or store call has loaded it yet.
            LoadDirectoryInfo();
            if ((m_FpgaInfo == null) || !m_FpgaInfo[imageNumber].SlotUsed)
            {
                return -1;					// empty slot
            }

            try
            {
                // open the T2 path model to get the hardware information...
                PathModelOptions pathOptions = PathModelOptions.Instance;
                string modelPath = System.IO.Path.Combine(pathOptions.Path, "FPGA", "Reconfig", "T2");
                string reconfigFileName = System.IO.Path.Combine(modelPath, m_FpgaInfo[imageNumber].InternalFileName);
                UInt32 bufferLength   = 4096;
                uint insert = 0;

                fpgaImage    = File.Open(reconfigFileName, FileMode.Open);
                br           = new BinaryReader(fpgaImage);
                // The buffer holds 4096 32-bit words (16384 bytes) per latch write.
                dataArray    = new byte[bufferLength * 4];

                m_ReconfigEnable.Set(1);

                do
                {
                    // Each word is read as a 32-bit integer and its byte order is converted from
                    // host to network (big-endian) order before it is placed in the buffer.
                    for (insert = 0; insert < bufferLength; insert++)
                    {
                        try
                        {
                            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(br.ReadInt32())), 0, dataArray, ((int)insert * 4), 4);
                        }
                        catch
                        {
                            // ReadInt32 throws at end of file, including on a trailing part-word
                            // of fewer than 4 bytes, which is dropped. The break leaves insert
                            // equal to the number of whole words read in this chunk.
                            break;
                        }
                    }
                    // Only the first insert words are sent, so a short final chunk does not resend
                    // stale data from the previous pass.
                    m_ReconfigData.Set((int)insert, dataArray, 0);

                } while (insert == bufferLength);
            }
            catch
            {
                insertError(ReportEnumType.Failure, "Failed to load FPGA image");
                result = -1;
            }
            finally
            {
                if (dataArray != null)
                {
                    dataArray = null;
                }
                if (fpgaImage != null)
                {
                    // The stream is closed here on both success and failure paths.
                    fpgaImage.Close();
                }
            }
            // Reconfiguration is disabled on every path once the slot is valid, even after a read
            // or write failure. Failures are reported, and -1 is returned.
            m_ReconfigEnable.Set(0);

            return(result);
        }

        public void StoreImage(string fileName, int slotNumber, string imageName)
        {
            // Only slots 1 to 5 can be written here. An out-of-range slot is reported and nothing
            // is saved.
            if ((slotNumber <= 0) || (slotNumber >= 6))
            {
                insertError(ReportEnumType.Failure, "slot number is out of range");
                return;
            }

            LoadDirectoryInfo();

            if (m_FpgaInfo != null)
            {
                // A random internal name is assigned on the slot's first store and reused
                // afterwards, so a later store to the same slot overwrites the same file.
                if (m_FpgaInfo[slotNumber].InternalFileName == null)
                {
                    m_FpgaInfo[slotNumber].InternalFileName = System.IO.Path.GetRandomFileName();
                }

                // open the T2 path model to get the hardware information...
                PathModelOptions pathOptions = PathModelOptions.Instance;
                string modelPath        = System.IO.Path.Combine(pathOptions.Path, "FPGA", "Reconfig", "T2");
                string reconfigFileName = System.IO.Path.Combine(modelPath, m_FpgaInfo[slotNumber].InternalFileName);

                try
                {
                    // The third argument, true, lets the copy replace an existing image file. The
                    // slot's name, used flag and install date change only after the copy succeeds.
                    System.IO.File.Copy(fileName, reconfigFileName, true);
                    m_FpgaInfo[slotNumber].ImageName = imageName;
                    m_FpgaInfo[slotNumber].SlotUsed  = true;
                    // The "f" format gives the long date with short time in the current culture.
                    m_FpgaInfo[slotNumber].InstallDate = System.DateTime.Now.ToString("f");
                }
                catch
                {
                    insertError(ReportEnumType.Failure, "Failed to copy file to internal storage");
                }
            }
            // The directory is saved even when the copy fails. In that case the slot keeps its
            // old name, used flag and install date.
            StoreDirectoryInfo();
        }


        private void LoadDirectoryInfo()
        {
            // After a successful first load, later calls return at once and keep the cached array,
            // including any changes StoreImage has made to it.
            if (!m_DirLoaded)
            {
                PathModelOptions pathOptions = PathModelOptions.Instance;
                string modelPath = System.IO.Path.Combine(pathOptions.Path, "FPGA", "Reconfig", "T2");

				// get directory or create it if it doesn't exist
                try
                {
                    if (!System.IO.Directory.Exists(modelPath))
                    {
                        System.IO.Directory.CreateDirectory(modelPath);
                    }
                }
                catch
                {
                    // Returning before m_DirLoaded is set leaves m_FpgaInfo unchanged, possibly
                    // null, and lets the next call retry. Callers check for null.
                    insertError(ReportEnumType.Failure, "Failed to create FGPA reconfiguration directory");
                    return;
                }

                // read the directory file if it exits
                string infoFile         = System.IO.Path.Combine(modelPath, "FpgaInfo.xml");

                if (System.IO.File.Exists(infoFile))
                {
                    FileStream fs = new FileStream(infoFile, FileMode.Open);

                    try
                    {
                        XmlSerializer serializer = XmlSerializerCache.Current.GetSerializer(typeof(StoredFpgaInfo[]));

                        m_FpgaInfo = serializer.Deserialize(fs) as StoredFpgaInfo[];
                    }
                    catch
                    {
                        // An unreadable file is replaced in memory by six empty slots. The flag is
                        // still set, so the file is not read again, and the next
                        // StoreDirectoryInfo overwrites it.
                        m_FpgaInfo = new StoredFpgaInfo[6];
                        for (int i = 0; i < m_FpgaInfo.Length; i++)
                        {
                            m_FpgaInfo[i] = new StoredFpgaInfo();
                        }
                        insertError(ReportEnumType.Failure, "Failed to read FGPA reconfiguration XML directory");
                    }
                    fs.Close();
                }
                else
                {
                    // With no file present, six empty slots are created and written out at once,
                    // so the directory file exists from now on.
                    m_FpgaInfo = new StoredFpgaInfo[6];
                    for (int i = 0; i < m_FpgaInfo.Length; i++)
                    {
                        m_FpgaInfo[i] = new StoredFpgaInfo();
                    }
                    try
                    {
                        FileStream fs = new FileStream(infoFile, FileMode.Create);

                        XmlSerializer serializer = XmlSerializerCache.Current.GetSerializer(m_FpgaInfo.GetType());
                        serializer.Serialize(fs, m_FpgaInfo);
                        fs.Close();
                    }
                    catch
                    {
                        insertError(ReportEnumType.Failure, "Failed to create FGPA reconfiguration information file");
                    }
                }
                m_DirLoaded = true;
            }
        }

        /// <summary>
        /// Rewrites the whole FpgaInfo.xml from the cached array. FileMode.Create truncates any
        /// existing file first. Write errors are reported, not thrown.
        /// </summary>
        private void StoreDirectoryInfo()
        {
            PathModelOptions pathOptions = PathModelOptions.Instance;
            string modelPath = System.IO.Path.Combine(pathOptions.Path, "FPGA", "Reconfig", "T2");
            string infoFile  = System.IO.Path.Combine(modelPath, "FpgaInfo.xml");

            try
            {
                FileStream fs = new FileStream(infoFile, FileMode.Create);

                XmlSerializer serializer = XmlSerializerCache.Current.GetSerializer(typeof(StoredFpgaInfo[]));

                serializer.Serialize(fs, m_FpgaInfo);
                fs.Close();
            }
            catch
            {
                insertError(ReportEnumType.Failure, "Failed to create FGPA reconfiguration information file");
            }
        }
    }
}
