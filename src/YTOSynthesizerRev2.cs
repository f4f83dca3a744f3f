/*
 * Extends the Rev1 YTO synthesizer with a 100 MHz level-control DAC, a phase noise enable latch
 * and an EEPROM record for the 100 MHz DAC calibration. Bind binds the added latches, puts both at
 * their power-up values and subscribes to two cal files, whose row changes update the cached DAC
 * value and the phase noise level. Init picks the licensed phase noise level from the installed
 * options and writes the matching value into the FM coil cal file. FMcoilNoiseRowChanged, limited
 * by that licensed level, turns FM coil values into the latch setting and a capability name.
 * Set100MHzLevelControl and SetFMCoilNoiseLevel write the cached values to hardware only when they
 * differ, and cal file 761 is read from or written to EEPROM with a checksum, while other file
 * numbers go to the base class.
 */
using System;
using System.Text;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using System.Net;

namespace HADS
{
    public class YTOSynthesizerRev2 : YTOSynthesizerRev1
    {
        #region P2Consts

        /// <summary>
        /// Mixes cal file indices, a mask and DAC values; FMcoilDataIndex and DacDataIndex share
        /// the value 1 and are told apart only by which cal file raised the event.
        /// </summary>
        private enum P2Consts
        {
            FMcoilNoiseDefault = 0,
            // Index into calfile
            FMcoilDataIndex = 1,
            /// <summary>
            /// Keeps the two low bits of the rounded FM coil value, so 5 becomes 1 and 2 stays 2.
            /// </summary>
            FMcoilNoiseMask = 3,
            // Index into calfile
            DacDataIndex = 1,
            PowerUp100MHzDAC = 150,
            /// <summary>
            /// Cal file number that WriteCalFile and ReadCalFile route to the EEPROM record instead
            /// of the base class.
            /// </summary>
            CalFile100MHzDAC = 761,
        }

        #endregion

        #region Constants

        /// <summary>
        /// PowerDacData layout: 12 bytes, with the 64-bit date at offset 2 and the 16-bit DAC value
        /// at offset 10; bytes 0 and 1 are not touched by Synchronize.
        /// </summary>
        private const int POWERDACBYTELEN = 12;
        private const int POWERDACINDEX = 10;

        #endregion

        #region PowerDacData

        /// <summary>
        /// In-memory image of the 100 MHz DAC EEPROM record; Synchronize copies between
        /// m_EepromData and the two fields in the requested direction, in machine byte order
        /// through BitConverter.
        /// </summary>
        private class PowerDacData : EepromCalData
        {
            public UInt64 DateTime;
            public UInt16 DacVal;


            public PowerDacData(ManagedEepromLatch eepromLatch)
                : base(eepromLatch, POWERDACBYTELEN)
            {
            }


            public override void Synchronize(EepromCalDataSyncOptions syncDirection)
            {
                if (EepromCalDataSyncOptions.FromByteArrayToFields == syncDirection)
                {
                    DateTime = BitConverter.ToUInt64(m_EepromData, 2);
                    DacVal = BitConverter.ToUInt16(m_EepromData, POWERDACINDEX);
                }
                else
                {
                    // DacVal is copied as is, so callers must already have put it in network
                    // order; DateTime is not swapped.
                    Buffer.BlockCopy(BitConverter.GetBytes(DateTime), 0, m_EepromData, 2, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(DacVal), 0, m_EepromData, POWERDACINDEX, 2);
                }
            }
        }

        #endregion


        #region Fields


        /// <summary>
        /// EEPROM latch that holds the PowerDacData record for cal file 761.
        /// </summary>
        public ManagedEepromLatch Level100MHzDacData;

        public ManagedLatch LevelCtrl100MHz;
        public ManagedLatch ControlNoiseEnableLatch;


        private BasicCalFile.ItemChangedEventHandler m_FMcoilNoiseHandler;
        private BasicCalFile.ItemChangedEventHandler m_100MHzDacHandler;
        /// <summary>
        /// Cached 100 MHz DAC value: 150 after Bind, then replaced by row 1 of the
        /// YTOLO100MHzLevelDAC cal file; only Bind and Set100MHzLevelControl write it to
        /// LevelCtrl100MHz.
        /// </summary>
        private byte m_100MHzLevelControlValue;


        // The enhanced phase noise level in use by this instrument.
        private int m_SystemPhaseNoiseLevel;

        // The licensed phase noise level:
        //    0 - Default settings,
        //    1 - EP1 license,
        //    2 - EP2 license,
        //    3 - EP3 (no EP1/EP2 license);
        private int m_LicensedPhaseNoiseLevel;

        // The noise level value applied to the noise enable latch
        private UInt32 m_CalFilePhaseNoiseLevel;


        #endregion


        #region Properties

        /// <summary>
        /// Phase noise level in effect (1 to 3 after Bind); Rev3 uses it to pick a main loop gain
        /// row.
        /// </summary>
        protected int EnhancedPhaseNoiseLevel
        {
            get { return m_SystemPhaseNoiseLevel; }
        }

        #endregion


        #region Interface Implementation

        /// <summary>
        /// Latches are bound before they are set, and the licensed level is reset to 0 before the
        /// handlers are subscribed, so FMcoilNoiseRowChanged ignores FM coil changes until Init
        /// sets a licence.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            Level100MHzDacData.Bind(hwMgr);

            LevelCtrl100MHz.Bind(hwMgr);
            ControlNoiseEnableLatch.Bind(hwMgr);

            m_100MHzLevelControlValue = (byte)P2Consts.PowerUp100MHzDAC;
            LevelCtrl100MHz.Set(m_100MHzLevelControlValue);

            // All phase noise reduction circuits are disabled when the
            // synthesizer is powered up. Always set both noise reduction
            // bits to 0 on initialization
            ControlNoiseEnableLatch.Set(0);

            m_LicensedPhaseNoiseLevel = 0;

            // The cached latch value is 3 while the latch itself was just set to 0, so the next
            // SetFMCoilNoiseLevel writes 3.
            m_SystemPhaseNoiseLevel = 3;
            m_CalFilePhaseNoiseLevel = 3u;


            BasicCalFile fmcoilFile;
            // The handler is kept in a field so Shutdown can remove the same delegate; a missing
            // cal file leaves the field null and skips subscription.
            fmcoilFile = AlignDataFactory.Instance.GetCalFile("YTOLOFMCoilAdjust") as BasicCalFile;
            if (null != fmcoilFile)
                fmcoilFile.ItemChanged += m_FMcoilNoiseHandler = FMcoilNoiseRowChanged;

            fmcoilFile = AlignDataFactory.Instance.GetCalFile("YTOLO100MHzLevelDAC") as BasicCalFile;
            if (null != fmcoilFile)
                fmcoilFile.ItemChanged += m_100MHzDacHandler = HundredMHzDacRowChanged;
        }


        /// <summary>
        /// Runs after Bind; each branch sets the licensed level before calling UpdateFMcoilNoise,
        /// because FMcoilNoiseRowChanged does nothing while the licensed level is 0.
        /// </summary>
        public override void Init()
        {
            base.Init();

            PathModelOptions pathOpts = PathModelOptions.Instance;

            // Evaluate options against Phase Noise level.
            // i.e. YTOLOFMcoilAdjust[EP1,EP2,EP3] <=> Option[EP1,EP2,EP3]
            if (pathOpts.IsOption("EP1"))
            {
                // EP1 writes FM coil value 0, EP2 writes 1, and anything else writes 3;
                // FMcoilNoiseRowChanged maps 0, 1, and 2 or 3 to system levels 1, 2 and 3.
                m_LicensedPhaseNoiseLevel = 1;
                UpdateFMcoilNoise(0);
            }
            else if (pathOpts.IsOption("EP2"))
            {
                m_LicensedPhaseNoiseLevel = 2;
                UpdateFMcoilNoise(1);
            }
            else     // default to EP3
            {
                m_LicensedPhaseNoiseLevel = 3;
                UpdateFMcoilNoise(3);
            }


            // Older YTO LO FPGA loads are not supported.
            if (301 > FPGAVersion && false == SimulatedHardware)
            {
                // Checked after the noise setup, so the cal file is already updated when an FPGA
                // version below 301 on real hardware makes Init throw.
                throw new Exception("YTO LO FPGA should be updated to 00.01.02.13 or later");
            }

        }

        /// <summary>
        /// Unsubscribes only handlers that Bind attached (non-null fields), clears them so a
        /// repeated Shutdown skips this step, and calls the base last.
        /// </summary>
        public override void Shutdown()
        {
            if (null != m_FMcoilNoiseHandler)
            {
                BasicCalFile fmcoilFile;
                fmcoilFile = AlignDataFactory.Instance.GetCalFile("YTOLOFMCoilAdjust") as BasicCalFile;
                fmcoilFile.ItemChanged -= m_FMcoilNoiseHandler;

                m_FMcoilNoiseHandler = null;
            }

            if (null != m_100MHzDacHandler)
            {
                BasicCalFile fmcoilFile;
                fmcoilFile = AlignDataFactory.Instance.GetCalFile("YTOLO100MHzLevelDAC") as BasicCalFile;
                fmcoilFile.ItemChanged -= m_100MHzDacHandler;

                m_100MHzDacHandler = null;
            }

            base.Shutdown();
        }

        #endregion


        #region Protected Methods

        /// <summary>
        /// Compares the latch with the cached value and writes only on a difference, so repeated
        /// calls cost no hardware write.
        /// </summary>
        protected override void Set100MHzLevelControl()
        {
            if (LevelCtrl100MHz.Value != m_100MHzLevelControlValue)
            {
                LevelCtrl100MHz.Set(m_100MHzLevelControlValue);
            }
        }

        /// <summary>
        /// Same compare-then-write as Set100MHzLevelControl, applied to the phase noise latch.
        /// </summary>
        protected override void SetFMCoilNoiseLevel()
        {
            if (ControlNoiseEnableLatch.Value != m_CalFilePhaseNoiseLevel)
            {
                ControlNoiseEnableLatch.Set(m_CalFilePhaseNoiseLevel);
            }
        }



        #endregion


        #region Private Methods

        /// <summary>
        /// Handles only FM coil row 1: the value is rounded by magnitude, masked to 0..3, and
        /// accepted only within the licence; 0 needs licensed level 1, 1 needs level 1 or 2, and 2
        /// or 3 always gives level 3. A request the licence does not allow leaves state unchanged.
        /// Example: licensed level 2 and value 0.8 rounds to 1, giving system level 2 and latch
        /// value 1, while value 0 under that licence changes nothing.
        /// </summary>
        void FMcoilNoiseRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double val = e.Value;

            if ((int)P2Consts.FMcoilDataIndex == index)
            {
                int noiseLevel = (int)(Math.Abs(val) + .5) & (int)P2Consts.FMcoilNoiseMask;

                // The licensed level is 0 between Bind and Init, so FM coil changes in that window
                // are ignored.
                if (0 < m_LicensedPhaseNoiseLevel && 4 > m_LicensedPhaseNoiseLevel)
                {
                    switch (noiseLevel)
                    {
                        case 0:
                            if (m_LicensedPhaseNoiseLevel < 2)
                            {
                                m_SystemPhaseNoiseLevel = 1;
                                m_CalFilePhaseNoiseLevel = (UInt32)noiseLevel;

                                // Replaces the first capability entry with the name of the active
                                // level.
                                m_Capabilities[0] = "YTO_EP1";
                            }
                            break;
                        case 1:
                            if (m_LicensedPhaseNoiseLevel < 3)
                            {
                                m_SystemPhaseNoiseLevel = 2;
                                m_CalFilePhaseNoiseLevel = (UInt32)noiseLevel;

                                m_Capabilities[0] = "YTO_EP2";
                            }
                            break;
                        default:
                            m_SystemPhaseNoiseLevel = 3;
                            m_CalFilePhaseNoiseLevel = 3u;

                            m_Capabilities[0] = "YTO_EP3";
                            break;
                    }

                    // The latch is written here at once rather than waiting for
                    // SetFMCoilNoiseLevel.
                    if (ControlNoiseEnableLatch.Value != m_CalFilePhaseNoiseLevel)
                    {
                        ControlNoiseEnableLatch.Set(m_CalFilePhaseNoiseLevel);
                    }
                }

            }
        }

        /// <summary>
        /// Caches row 1 of the 100 MHz DAC cal file, truncated to a byte; it reaches the hardware
        /// only at the next Set100MHzLevelControl.
        /// </summary>
        void HundredMHzDacRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double val = e.Value;

            if ((int)P2Consts.DacDataIndex == index)
            {
                m_100MHzLevelControlValue = (byte)val;
            }
        }


        /// <summary>
        /// Writes noiseLevel into row 1 of the FM coil cal file and does nothing when that file is
        /// absent.
        /// </summary>
        private void UpdateFMcoilNoise(int noiseLevel)
        {
            BasicCalFile fmcoilFile;
            fmcoilFile = AlignDataFactory.Instance.GetCalFile("YTOLOFMCoilAdjust") as BasicCalFile;
            if (null != fmcoilFile)
                fmcoilFile.SetValue((int)P2Consts.FMcoilDataIndex, noiseLevel, true);
        }

        #endregion


        #region ICalFileIO Implementation

        /// <summary>
        /// Cal file 761 maps to the EEPROM record; every other file number is passed to the base
        /// class.
        /// </summary>
        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
            if ((int)P2Consts.CalFile100MHzDAC == fileN)
            {
                Write100MHzDacData(file);
            }
            else
            {
                base.WriteCalFile(fileN, file);
            }
        }

        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
            if ((int)P2Consts.CalFile100MHzDAC == fileN)
            {
                Read100MHzDacData(file);
            }
            else
            {
                base.ReadCalFile(fileN, file);
            }
        }

        /// <summary>
        /// Builds a fresh PowerDacData from the cal file and writes it with a checksum; the file
        /// must have exactly two indices, 0 for the date and 1 for the DAC value, and any other
        /// index throws.
        /// </summary>
        private void Write100MHzDacData(BasicCalFile file)
        {
            if (null == file.Indices || 2 != file.Indices.Count)
            {
                string err = string.Format("YTOSynthesizerRev2::Write100MHzDacData: {0}; CalFile count error", file.FileName);
                throw new Exception(err);
            }

            PowerDacData pwrDacData = new PowerDacData(Level100MHzDacData);

            // Collect the calfile values.
            foreach (int index in file.Indices)
            {
                double val = file[index];  // shortcut

                switch (index)
                {
                    case 0:
                        pwrDacData.DateTime = (UInt64)EepromConverter.ConvertCalDataToEepromData(val, EepromConverter.EepromDataType.UInt64);
                        break;
                    case 1:
                        LogicalMeasHW.Int16ToUInt16 conv = new LogicalMeasHW.Int16ToUInt16();
                        // Rounds non-negative values to nearest (760.6 becomes 761), then swaps
                        // through the Int16 overload of HostToNetworkOrder, which has no unsigned
                        // form; on a little-endian host 761 (0x02F9) becomes 0xF902, so the EEPROM
                        // bytes read big-endian.
                        conv.UInt16Field = (UInt16)(val + .5);
                        conv.Int16Field = IPAddress.HostToNetworkOrder(conv.Int16Field);
                        pwrDacData.DacVal = conv.UInt16Field;
                        break;
                    default:
                        string msg = string.Format("YTOSynthesizerRev2::Write100MHzDacData: {0}; CalFile overflow", file.FileName);
                        throw new Exception(msg);
                }
            }

            // The checksum is computed after all fields are set and stored in network order;
            // Read100MHzDacData converts it back before comparing.
            pwrDacData.CheckSum = IPAddress.HostToNetworkOrder(pwrDacData.ComputeCheckSum());
            pwrDacData.Write();
        }


        /// <summary>
        /// Reads the EEPROM record and throws on a checksum mismatch before touching the cal file,
        /// then fills indices 0 and 1 under the same two-index rule as the write path.
        /// </summary>
        private void Read100MHzDacData(BasicCalFile file)
        {
            if (null == file.Indices || 2 != file.Indices.Count)
            {
                string err = string.Format("YTOSynthesizerRev2::Read100MHzDacData: {0}; CalFile count error", file.FileName);
                throw new Exception(err);
            }

            PowerDacData pwrDacData = new PowerDacData(Level100MHzDacData);
            pwrDacData.Read();

            if (IPAddress.NetworkToHostOrder(pwrDacData.CheckSum) != pwrDacData.ComputeCheckSum())
            {
                string err = string.Format("YTOSynthesizerRev2::Read100MHzDacData: {0} Checksum failure", Level100MHzDacData.Name);
                throw new Exception(err);
            }

            foreach (int index in file.Indices)
            {
                switch (index)
                {
                    case 0:
                        // DateTime Index
                        file[index] = EepromConverter.ConvertEepromDataToCalData(pwrDacData.DateTime);
                        break;
                    case 1:
                        // Undoes the byte swap made in Write100MHzDacData, returning the DAC value
                        // in host order.
                        LogicalMeasHW.Int16ToUInt16 conv = new LogicalMeasHW.Int16ToUInt16();
                        conv.UInt16Field = pwrDacData.DacVal;
                        conv.Int16Field = IPAddress.NetworkToHostOrder(conv.Int16Field);
                        file[index] = conv.UInt16Field;
                        break;
                    default:
                        string msg = string.Format("YTOSynthesizerRev2::Read100MHzDacData: {0}; CalFile overflow", file.FileName);
                        throw new Exception(msg);
                }
            }
        }


        #endregion
    }
}
