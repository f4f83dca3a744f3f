/*
 * Models a low-cost second LO board on top of the performance second LO. Hardware this board lacks
 * is replaced by fixed results: testpoints and DAC-level properties report -1, the DRO tune source
 * is always the internal PLL, those setters ignore input, and Bind drops the matching latch
 * references. Two ALC digital pot settings, for the 1200 MHz reference and the 4800 MHz LO, live
 * in a 16-byte EEPROM block behind REFDB_PotsAdjustLatch. Init copies both raw bytes into the pot
 * properties. Cal file 623 moves them, with a timestamp and a checksum, between that block and a
 * seven-row cal table through PotsData, and cal file 614 goes to the fault detective helpers.
 */
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics;
using System;
using System.Diagnostics;
using System.Net;

namespace HADS
{
	/// <summary>
	/// This class represents the logical hardware for the second LO P3 with Low Cost Features.
	/// </summary>
    public class SecondLOLowCost : SecondLOPerfP2
	{
		#region EepromCalDataEnum Class - for determining what the enums are for the secondLO eeproms
		/// <summary>
		/// Row numbers of the pots cal table, also used as pot selectors by ReadDigitalPotEEPROM,
		/// plus the cal file numbers accepted by WriteCalFile and ReadCalFile.
		/// </summary>
		private class EepromCalDataEnum
		{
			/// <summary>
			/// Only REF1200MHzALCPotIndex (2) and LO4800MHzALCPotIndex (5) are stored by this
			/// variant; the other pot rows (1, 3, 4, 6) are accepted in the table and skipped by
			/// WritePotsAdjust and ReadPotsAdjust.
			/// </summary>
			public const int NLTL300MHzALCPotIndex = 1;
			public const int REF1200MHzALCPotIndex = 2;
			public const int NLTL2400MHzALCPot1Index = 3;
			public const int NLTL2400MHzALCPot2Index = 4;
			public const int LO4800MHzALCPotIndex = 5;
			public const int LO2400MHzALCPotIndex = 6;
			public const int LoPhaseDetSenseIndex = 1;
			public const int FaultDetectiveFileNum = 614;
			public const int PotsAdjustFileNum = 623;
		}
		#endregion

		/// <summary>
		/// Selector values written to the diagnostic mux before the ADC is sampled, used by the two
		/// 1200 MHz reference testpoints.
		/// </summary>
		public const int DiagMuxRef1200AlcLatchValue = 2, DiagMuxRef1200RfLatchValue = 3;		// value for DiagMuxLatch

		public const int REF1200MHZALCPOTVALUE = 2;
		/// <summary>
		/// Byte size of the pots EEPROM block; DateTime occupies bytes 2 to 9, and the two pot
		/// bytes sit at the offsets below, so both offsets must stay below 16 and clear of the
		/// timestamp.
		/// </summary>
		private const int SECONDLOPOTSEEPROMBYTELEN = 16;
		private const int REF1200MHZALCINDEX = 11;
		private const int LO4800MHZALCINDEX = 14;

		#region PotsData Class
		/// <summary>
		/// Byte-level view of the pots EEPROM block; the base class owns the buffer m_EepromData,
		/// the checksum and the Read and Write transfers, while Synchronize maps the three fields
		/// to fixed offsets.
		/// </summary>
		private class PotsData : EepromCalData
		{
			// EEPROM Data.
			public ulong DateTime;
			public byte Ref1200MHzAlcPot;
			public byte Lo4800MHzAlcPot;

			public PotsData(ManagedEepromLatch eepromLatch)
				: base(eepromLatch, SECONDLOPOTSEEPROMBYTELEN)
			{
			}

			public override void Synchronize(EepromCalDataSyncOptions direction)
			{
				// Sync a byte array with it's data field(s).
				if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
				{
					DateTime = BitConverter.ToUInt64(m_EepromData, 2);
					Ref1200MHzAlcPot = m_EepromData[REF1200MHZALCINDEX];
					Lo4800MHzAlcPot = m_EepromData[LO4800MHZALCINDEX];
				}
				else // Sync the fields to the byte array.
				{
					System.Buffer.BlockCopy(BitConverter.GetBytes(DateTime), 0, m_EepromData, 2, sizeof(ulong));
					// The pot is widened to a two-byte array and only its first byte is copied, so
					// on a little-endian host the pot's own byte lands at offset 11; the LO pot at
					// offset 14 below works the same way.
					System.Buffer.BlockCopy(BitConverter.GetBytes((short)Ref1200MHzAlcPot), 0, m_EepromData, REF1200MHZALCINDEX, sizeof(byte));
                    System.Buffer.BlockCopy(BitConverter.GetBytes((short)Lo4800MHzAlcPot), 0, m_EepromData, LO4800MHZALCINDEX, sizeof(byte));
				}
			}
		}
		#endregion
		#region Properties

		#region AnalogDebugTestpoints
        /// <summary>
        /// Multiplies the ADC reading by a fixed factor, unlike the RF detector testpoint below,
        /// which uses DiagMuxMultDetVoltageScaling.
        /// </summary>
        [AnalogDebugTestpoint("2ndLoRef1200AlcDriveVoltage")]
        public double Ref1200AlcDriveVoltage
        {
            get
            {
				double retVal = ReadDiagADC(DiagMuxRef1200AlcLatchValue, 
					3.15);
                return retVal; 
            }
        }

        [AnalogDebugTestpoint("2ndLoRef1200RfDetectorVoltage")]
        public double Ref1200RfDetectorVoltage
        {
            get
            {
				double retVal = ReadDiagADC(DiagMuxRef1200RfLatchValue, 
					DiagMuxMultDetVoltageScaling);
                return retVal;
            }
        }

        /// <summary>
        /// This and the following testpoints read no hardware on this board and return -1 as a
        /// fixed value.
        /// </summary>
        [AnalogDebugTestpointAttribute("2ndLo300NltlALCDriveVolts")]
		public override double NLTL300ALCDriveVoltage
        {
            get
            {
				return -1d;
            }
        }

        [AnalogDebugTestpointAttribute("2ndLo300NltlRFDetectorVolts")]
		public override double NLTL300RFDetectorVoltage
		{
			get
			{
				return -1d;
            }
        }

        [AnalogDebugTestpointAttribute("2ndLo2400RefALCDriveVolts")]
		public override double Ref2400ALCDriveVoltage
        {
            get
            {
				return -1d;
            }
        }

        [AnalogDebugTestpointAttribute("2ndLo2400RefRFDetectorVolts")]
		public override double Ref2400RFDetectorVoltage
		{
			get
			{
				return -1d;
			}
		}

        [AnalogDebugTestpointAttribute("2ndLo2400LOALCDriveVolts")]
		public override double Lo2400ALCDriveVoltage
        {
            get
            {
				return -1d;
			}
		}

        [AnalogDebugTestpointAttribute("2ndLo2400LORFDetectorVolts")]
		public override double Lo2400RFDetectorVoltage
		{
			get
			{
				return -1d;
			}
		}

        [AnalogDebugTestpoint("2ndLoDRO4800TuneVolt")]
		public override double DRO4800TuneVoltage
		{
			get
			{
				return -1d;
            }
        }

		#endregion   

		#region Hardware Interface latches

        /// <summary>
        /// The low-cost board always reports the internal PLL as tune source and discards any
        /// requested value, so this override never writes DROTuneSelectLatch.
        /// </summary>
        public override SecondLO.DROTuneSource DROTuneSelection
        {
            get
            {
                return DROTuneSource.InternalPLL;
            }

            set
            {
                // no-op for Lowcost
            }
        }

        /// <summary>
        /// This and the following DAC and gain-level properties read back -1 and ignore writes.
        /// </summary>
        public override int PLLGainDriveLevel
        {
            get
            {
				return -1;
            }
            set
            {
                // no-op for Lowcost
            }
        }

		public override int NLTL300MALCRefVoltValue
		{
			get
			{
                return -1;
            }
            set
            {
                // no-op for Lowcost
            }
        }

        public override int NLTL2400MBiasVolt1Value
        {
            get
            {
				return -1;
            }
            set
            {
                // no-op for Lowcost
            }
        }

        public override int NLTL2400MBiasVolt2Value
        {
            get
            {
				return -1;
            }
            set
            {
                // no-op for Lowcost
            }
        }

        public override int Vco2400MAlcRefVoltValue
        {
            get
            {
				return -1;
            }
            set
            {
                // no-op for Lowcost
            }
        }
        #endregion
        #endregion

		/// <summary>
		/// base.Bind must run first; clearing the fields afterwards leaves these latch and DAC
		/// references null on this variant, whatever the base bound into them.
		/// </summary>
		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);

            DiagADCChan3Latch = null;
            REFDB_2400MPLLSteeringDisableLatch = null;
            PLLGainLevelLatch = null;

			// not needed in POLA B NB files.
            REFDB_300MNltlAlcLevelDac = null;
            REFDB_2400MNltlLevelDac1 = null;
            REFDB_2400MNltlLevelDac2 = null;
            REFDB_2400MVcoLevelDac = null;
		}

		/// <summary>
		/// Runs the base initialisation, then loads the two ALC pot properties straight from the
		/// EEPROM bytes; unlike ReadPotsAdjust, this path does not check the block checksum.
		/// </summary>
		public override void Init()
		{
			base.Init();
			DROALCPotValue = ReadDigitalPotEEPROM(EepromCalDataEnum.LO4800MHzALCPotIndex);
			MultALCPotValue = ReadDigitalPotEEPROM(EepromCalDataEnum.REF1200MHzALCPotIndex);
		}

		/// <summary>
		/// Reads one pot byte at the offset PotsData uses for that pot; a selector other than 2 or
		/// 5 falls through the switch and returns 0, the default value of the fresh array.
		/// </summary>
		int ReadDigitalPotEEPROM(int digPotSelection)
		{
			byte[] potValue = new byte[1];

			switch (digPotSelection)
			{
				case EepromCalDataEnum.REF1200MHzALCPotIndex:
					REFDB_PotsAdjustLatch.Get(1, potValue, REF1200MHZALCINDEX);
			        break;

				case EepromCalDataEnum.LO4800MHzALCPotIndex:
					REFDB_PotsAdjustLatch.Get(1, potValue, LO4800MHZALCINDEX);
			        break;
			}
			return potValue[0];
		}

		#region Calibration routine
		/// <summary>
		/// Dispatches by cal file number; unknown numbers are only traced at Information level and
		/// neither throw nor write anything. ReadCalFile below handles them the same way.
		/// </summary>
		public override void WriteCalFile(int fileN, BasicCalFile file)
		{
			switch (fileN)
			{
				case EepromCalDataEnum.PotsAdjustFileNum:
					WritePotsAdjust(file);
					break;
				case EepromCalDataEnum.FaultDetectiveFileNum:
					WriteFaultDetectiveData(file, REFDB_FaultDetLatch);
					break;
				default:
                    PhysicsTrace.Trace(TraceEventType.Information, string.Format("GenovaFrequencyReference::WriteCalFile: File number {0} not supported", fileN));
                    break;
			}
		}

		public override void ReadCalFile(int fileN, BasicCalFile file)
		{
			switch (fileN)
			{
				case EepromCalDataEnum.PotsAdjustFileNum:
					ReadPotsAdjust(file);
					break;
				case EepromCalDataEnum.FaultDetectiveFileNum:
					ReadFaultDetectiveData(file, REFDB_FaultDetLatch);
					break;
				default:
                    PhysicsTrace.Trace(TraceEventType.Information, string.Format("GenovaFrequencyReference::ReadCalFile: File number {0} not supported", fileN));
                    break;
			}
		}

		/// <summary>
		/// The table must have exactly seven rows, or this throws before PotsData is created. Rows
		/// 0, 2 and 5 fill the fields, pot rows 1, 3, 4 and 6 are skipped, and any other row number
		/// throws with nothing written. After the loop, the checksum is computed and stored in
		/// network byte order, and then the block is written to hardware.
		/// </summary>
		private void WritePotsAdjust(BasicCalFile file)
		{
			if (file.Indices == null || file.Indices.Count != 7)
			{
                string msg = string.Format("GenovaFrequencyReference::WritePotsAdjust: {0}; DataTable count error", file.FileName);
				throw new System.Exception(msg);
			}

			PotsData potsData = new PotsData(REFDB_PotsAdjustLatch);

			foreach (int index in file.Indices)
			{
				double value = file[index];

				switch (index)
				{
					case 0:
						potsData.DateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64);
						break;
					case EepromCalDataEnum.REF1200MHzALCPotIndex:
						// The double is truncated toward zero to a byte; for example, 37.9 becomes
						// 37.
						potsData.Ref1200MHzAlcPot = (byte)value;
						break;
					case EepromCalDataEnum.LO4800MHzALCPotIndex:
						potsData.Lo4800MHzAlcPot = (byte)value;
						break;
					case 1:
					case 3:
					case 4:
					case 6:
						// These are SecondLOP2 values. Skip.
						break;
					default:
                        string msg = string.Format("GenovaFrequencyReference::WritePotsAdjust: {0}; DataTable overflow", file.FileName);
						throw new System.Exception(msg);
				}
			}

			// Compute Checksum.
			potsData.CheckSum = IPAddress.HostToNetworkOrder(potsData.ComputeCheckSum());
			// We are good, Write to hardware.
			potsData.Write();
		}

		/// <summary>
		/// Checks the seven-row count, reads the block, and throws on a checksum mismatch before
		/// any table row is written, so a block that fails the check leaves the table unchanged.
		/// </summary>
		private void ReadPotsAdjust(BasicCalFile file)
		{
			if (file.Indices == null || file.Indices.Count != 7)
			{
                string msg = string.Format("GenovaFrequencyReference::ReadPotsAdjust: {0}; DataTable count error", file.FileName);
				throw new System.Exception(msg);
			}

			PotsData potsData = new PotsData(REFDB_PotsAdjustLatch);
			potsData.Read();  // Read from hardware.

			// The stored checksum is in network byte order, matching what WritePotsAdjust writes,
			// so it is converted back before the comparison.
			if (IPAddress.NetworkToHostOrder(potsData.CheckSum) != potsData.ComputeCheckSum())
			{
                string msg = string.Format("GenovaFrequencyReference::ReadPotsAdjust: {0} Checksum failure", REFDB_PotsAdjustLatch.Name);
				throw new System.Exception(msg);
			}

			foreach (int index in file.Indices)
			{
				switch (index)
				{
					case 0:
						file[index] = EepromConverter.ConvertEepromDataToCalData(potsData.DateTime);
						break;
					case EepromCalDataEnum.REF1200MHzALCPotIndex:
						file[index] = potsData.Ref1200MHzAlcPot;
						break;
					case EepromCalDataEnum.LO4800MHzALCPotIndex:
						file[index] = potsData.Lo4800MHzAlcPot;
						break;
					case 1:
					case 3:
					case 4:
					case 6:
						// These are SecondLOP2 values. Skip.
						break;
					// A row number outside 0 to 6 throws, but rows already filled by earlier
					// iterations keep their new values.
					default:
                        string msg = string.Format("GenovaFrequencyReference::ReadPotsAdjust: {0}; DataTable overflow", file.FileName);
						throw new System.Exception(msg);
				}
			}
		}
		#endregion
	}
}
