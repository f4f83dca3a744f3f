using System;
using System.Net;
using System.Linq;
using System.Text;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
	/// <summary>
	/// Adds 100MHz Level DAC and Phase Detector Gain DAC control to rev5
	/// </summary>
	public class YTOSynthesizerRev6 : YTOSynthesizerRev5
	{
		#region Definitions
		/// <summary>
		/// local class to encapsulate YTOSynthesizerRev6-specific consts
		/// derived from YTOSynthesizerRev5 consts
		/// </summary>
		private class P6Consts
		{
			public const int ArrayColumns = 2;
			public const int ArrayRows = 3;
			public const int Defaulted100MHzDacValue = 30;
			public const int DefaultedPhaseDetGainDacValue = 30;
			public const int DataFile100MHzDac = 773;
			public const int DataFilePhaseDetGainDac = 774;
		}
		
		// 100MHz DAC EEPROM specifics
		// EEPROM stores DateTime as uint64 (bytes 2-9)
		private const int LEVELDACDATABYTELEN = 14;
		private const int LEVELDACARRAYSIZE = 3;
		private const int LEVELDACDATAINDEX = 10; // EEPROM stores LevelDac values as 3 bytes (bytes 10-12)

		// Phase Detector Gain DAC EEPROM specifics
		// EEPROM stores DateTime as uint64 (bytes 2-9)
		private const int PHASEDETDACDATABYTELEN = 16;
		private const int PHASEDETDACARRAYSIZE = 6;
		private const int PHASEDETDACDATAINDEX = 10; // EEPROM stores PhaseDetGainDac values as 6 bytes (bytes 10-15)
		#endregion

		#region Variables
		// We need LOWord access to read/write from/to the LOWord EEPROM on an as-needed basis
		// This comes from ManagedEepromLatch wrapper of the latch module
		public ManagedEepromLatch Epn100MHzDacData;
		public ManagedEepromLatch EpnPhaseDetectorGainDacData;

		// handler references so we can unhook at shutdown
		private BasicCalFile.ItemChangedEventHandler m_100MHzDacHandler;
		private BasicCalFile.ItemChangedEventHandler m_PhaseDetGainDacHandler;

		// these go into the corresponding LOWord EEPROM modules
		private byte[] m_100MHzDacValues;
		private byte[,] m_PhaseDetGainDacValues;
		#endregion

		/// <summary>
		/// Rows are Enhanced Phase Noise levels 1-3 (index 0-2); the two Phase Detector Gain
		/// columns are the Dual and Single Loop values. Every slot starts at 30 so hardware gets a
		/// usable setting before any cal file has raised an ItemChanged event.
		/// </summary>
		public YTOSynthesizerRev6()
		{
			// allocate storage space
			m_100MHzDacValues = new byte[P6Consts.ArrayRows];
			m_PhaseDetGainDacValues = new byte[P6Consts.ArrayRows, P6Consts.ArrayColumns];
			
			// initialize all values to defaulted values, per description above
			for(int i=0; i<P6Consts.ArrayRows; i++) // Enhanced Phase Noise Levels 0-2
			{
				for(int j=0; j<P6Consts.ArrayColumns; j++) // Dual/Single Loop values 0-1
				{
					m_PhaseDetGainDacValues[i,j] = (byte)HADS.YTOSynthesizerRev6.P6Consts.DefaultedPhaseDetGainDacValue;
				}
				m_100MHzDacValues[i] = (byte)HADS.YTOSynthesizerRev6.P6Consts.Defaulted100MHzDacValue;
			}
		}
		
		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);
			Epn100MHzDacData.Bind(hwMgr);
			EpnPhaseDetectorGainDacData.Bind(hwMgr);

			// handle 100 Mhz Dac Value changes
			BasicCalFile file  = AlignDataFactory.Instance.GetCalFile("YTOLO100MHzLevelDAC_PhaseNoise") as BasicCalFile;
			if (file != null)
			{
				// The handler is kept in a field so Shutdown can unhook the same delegate; if the
				// cal file is missing the field stays null and Shutdown skips it.
				file.ItemChanged += m_100MHzDacHandler = new BasicCalFile.ItemChangedEventHandler(HundredMHzDacRowChanged);
			}

			// handle Phase Detector Gain Dac Value changes
			file = AlignDataFactory.Instance.GetCalFile("YTOLOPhaseDetGainDAC_PhaseNoise") as BasicCalFile;
			if (file != null)
			{
				file.ItemChanged += m_PhaseDetGainDacHandler = new BasicCalFile.ItemChangedEventHandler(PhaseDetGainDacRowChanged);
			}
		}

		/// <summary>
		/// Handlers are detached before base.Shutdown so no cal file event reaches this object
		/// after the base class has shut down.
		/// </summary>
		public override void Shutdown()
		{
			// detach from CalFiles
			if (m_100MHzDacHandler != null)
			{
				(AlignDataFactory.Instance.GetCalFile("YTOLO100MHzLevelDAC_PhaseNoise") as BasicCalFile).ItemChanged -= m_100MHzDacHandler;
				m_100MHzDacHandler = null;
			}
			if (m_PhaseDetGainDacHandler != null)
			{
				(AlignDataFactory.Instance.GetCalFile("YTOLOPhaseDetGainDAC_PhaseNoise") as BasicCalFile).ItemChanged -= m_PhaseDetGainDacHandler;
				m_PhaseDetGainDacHandler = null;
			}
			base.Shutdown();
		}

		#region Methods: Getters/Setters...
		/// <summary>
		/// factory-aligned values are stored as a member array, we can immediately use them to set
		/// 100MHz level DAC
		/// </summary>
		protected override void Set100MHzLevelControl()
		{
			byte val;
			// Any level outside 1-3 (including 0, meaning Enhanced Phase Noise is off) falls back
			// to the default of 30 rather than indexing the array.
			if (null == m_100MHzDacValues || 1 > EnhancedPhaseNoiseLevel || 3 < EnhancedPhaseNoiseLevel)
			{
				val = (byte)HADS.YTOSynthesizerRev6.P6Consts.Defaulted100MHzDacValue;
			}
			else
			{
				val = m_100MHzDacValues[EnhancedPhaseNoiseLevel - 1]; // reduce by 1; EnhancedPhaseNoiseLevel is (1,2,3) and matrix is (0,1,2)
			}

			// The latch is only written when the value differs, so repeated calls with the same
			// level cost no hardware access.
			if(LevelCtrl100MHz.Value != val)
			{
				LevelCtrl100MHz.Set(val);
			}
		}

		/// <summary>
		/// factory-aligned values are stored as a member matrix, we can immediately use them to set Main
		/// Loop Phase detector gain
		/// </summary>
		/// <param name="loMode"></param>
		/// <returns></returns>
		protected override byte getMainLoopPhaseDetGain(LOMode loMode)
		{
			// Single-loop modes, or a level outside 1-3, always get the default gain of 30; only
			// dual-loop modes use the aligned matrix.
			byte mainPhaseDetGain = (byte)HADS.YTOSynthesizerRev6.P6Consts.DefaultedPhaseDetGainDacValue;

			if(Synthesizer.DualLoop(loMode) && (null != m_PhaseDetGainDacValues)
				&& (0 < EnhancedPhaseNoiseLevel && 3 >= EnhancedPhaseNoiseLevel))
			{
				int rowNum = EnhancedPhaseNoiseLevel - 1; // reduce by 1; EnhancedPhaseNoiseLevel is (1,2,3) and matrix is (0,1,2)
				// LOMode.Main selects the Dual Loop column and every other dual-loop mode selects
				// the Single Loop column.
				int colNum = (LOMode.Main == loMode) ? (int)HADS.YTOSynthesizerRev5.LO_INDEX.LO_DUAL : (int)HADS.YTOSynthesizerRev5.LO_INDEX.LO_SINGLE;
				
				mainPhaseDetGain = m_PhaseDetGainDacValues[rowNum, colNum];
			}
			return mainPhaseDetGain;
		}
		#endregion

		#region Methods: Cal File I/O...
		/// <summary>
		/// File numbers 773 and 774 are handled here; any other number goes to the base class.
		/// </summary>
		public override void WriteCalFile(int fileN, BasicCalFile file)
		{
			if (P6Consts.DataFile100MHzDac == fileN)
			{
				Write100MHzDacData(file);
				return;
			}
			if (P6Consts.DataFilePhaseDetGainDac == fileN)
			{
				WritePhaseDetGainDacData(file);
				return;
			}
			base.WriteCalFile(fileN, file);
		}

		public override void ReadCalFile(int fileN, BasicCalFile file)
		{
			if (P6Consts.DataFile100MHzDac == fileN)
			{
				Read100MHzDacData(file);
				return;
			}
			if (P6Consts.DataFilePhaseDetGainDac == fileN)
			{
				ReadPhaseDetGainDacData(file);
				return;
			}
			base.ReadCalFile(fileN, file);
		}

		/// <summary>
		/// copies the 100MHz Level DAC cal file (DateTime plus one value per Enhanced Phase Noise level) to EEPROM
		/// </summary>
		/// <param name="file"></param>
		private void Write100MHzDacData(BasicCalFile file)
		{
			// The cal file must hold exactly 4 items: index 0 is the DateTime and indices 1-3 are
			// the level values. Any other count throws before the EEPROM is touched.
			if (null == file.Indices || (LEVELDACARRAYSIZE + 1) != file.Indices.Count)
			{
				string msg = string.Format("YTOSynthesizerRev6::Write100MHzDacData: {0}; CalFile count error", ((BaseCalFile)file).FileName);
				throw new Exception(msg);
			}

			LevelDacData data = new LevelDacData(Epn100MHzDacData);
			foreach (int index in file.Indices)
			{
				double val = file[index];
				if (0 == index)
				{
					data.DateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(val, EepromConverter.EepromDataType.UInt64);
				}
				else if (LEVELDACARRAYSIZE >= index)
				{
					// Rounds half up to the nearest byte, e.g. 29.5 becomes 30. A value above 255
					// or below 0 does not fit in a byte and is not range-checked here.
					data.DacVal[index - 1] = (byte)(val + 0.5);
				}
				else
				{
					string msg = string.Format("YTOSynthesizerRev6::Write100MHzDacData: {0}; CalFile overflow", ((BaseCalFile)file).FileName);
					throw new Exception(msg);
				}
			}

			// The checksum is stored in network (big-endian) byte order; the read path reverses
			// this with NetworkToHostOrder before comparing, so both sides must stay in step.
			data.CheckSum = IPAddress.HostToNetworkOrder(data.ComputeCheckSum());
			data.Write();
		}

		/// <summary>
		/// copies the 100MHz Level DAC EEPROM data to the cal file
		/// </summary>
		/// <param name="file"></param>
		private void Read100MHzDacData(BasicCalFile file)
		{
			if (null == file.Indices || (LEVELDACARRAYSIZE + 1) != file.Indices.Count)
			{
				string msg = string.Format("YTOSynthesizerRev6::Read100MHzDacData: {0}; CalFile count error", ((BaseCalFile)file).FileName);
				throw new Exception(msg);
			}

			LevelDacData data = new LevelDacData(Epn100MHzDacData);
			data.Read();

			// A checksum mismatch throws before any cal file item is overwritten, so the file
			// keeps its previous values.
			if (IPAddress.NetworkToHostOrder(data.CheckSum) != data.ComputeCheckSum())
			{
				string msg = string.Format("YTOSynthesizerRev6::Read100MHzDacData: {0} Checksum failure", Epn100MHzDacData.Name);
				throw new Exception(msg);
			}

			foreach (int index in file.Indices)
			{
				if (0 == index)
				{
					file[index] = EepromConverter.ConvertEepromDataToCalData(data.DateTime);
				}
				else if (LEVELDACARRAYSIZE >= index)
				{
					file[index] = (double)data.DacVal[index - 1];
				}
				else
				{
					string msg = string.Format("YTOSynthesizerRev6::Read100MHzDacData: {0}; CalFile overflow", ((BaseCalFile)file).FileName);
					throw new Exception(msg);
				}
			}
		}

		/// <summary>
		/// copies the Phase Detector Gain DAC cal file (DateTime plus Dual/Single Loop values per level) to EEPROM
		/// </summary>
		/// <param name="file"></param>
		private void WritePhaseDetGainDacData(BasicCalFile file)
		{
			// The cal file must hold exactly 7 items: index 0 is the DateTime and indices 1-6 are
			// three levels times Dual/Single Loop.
			if (null == file.Indices || (PHASEDETDACARRAYSIZE + 1) != file.Indices.Count)
			{
				string msg = string.Format("YTOSynthesizerRev6::WritePhaseDetGainDacData: {0}; CalFile count error", ((BaseCalFile)file).FileName);
				throw new Exception(msg);
			}

			PhaseDetGainDacData data = new PhaseDetGainDacData(EpnPhaseDetectorGainDacData);
			foreach (int index in file.Indices)
			{
				double val = file[index];
				if (0 == index)
				{
					data.DateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(val, EepromConverter.EepromDataType.UInt64);
				}
				else if (PHASEDETDACARRAYSIZE >= index)
				{
					// Rounds half up, as for the 100MHz data, e.g. 29.5 becomes 30.
					data.DacVal[index - 1] = (byte)(val + 0.5);
				}
				else
				{
					string msg = string.Format("YTOSynthesizerRev6::WritePhaseDetGainDacData: {0}; CalFile overflow", ((BaseCalFile)file).FileName);
					throw new Exception(msg);
				}
			}

			data.CheckSum = IPAddress.HostToNetworkOrder(data.ComputeCheckSum());
			data.Write();
		}

		/// <summary>
		/// copies the Phase Detector Gain DAC EEPROM data to the cal file
		/// </summary>
		/// <param name="file"></param>
		private void ReadPhaseDetGainDacData(BasicCalFile file)
		{
			if (null == file.Indices || (PHASEDETDACARRAYSIZE + 1) != file.Indices.Count)
			{
				string msg = string.Format("YTOSynthesizerRev6::ReadPhaseDetGainDacData: {0}; CalFile count error", ((BaseCalFile)file).FileName);
				throw new Exception(msg);
			}

			PhaseDetGainDacData data = new PhaseDetGainDacData(EpnPhaseDetectorGainDacData);
			data.Read();

			if (IPAddress.NetworkToHostOrder(data.CheckSum) != data.ComputeCheckSum())
			{
				string msg = string.Format("YTOSynthesizerRev6::ReadPhaseDetGainDacData: {0} Checksum failure", EpnPhaseDetectorGainDacData.Name);
				throw new Exception(msg);
			}

			foreach (int index in file.Indices)
			{
				if (0 == index)
				{
					file[index] = EepromConverter.ConvertEepromDataToCalData(data.DateTime);
				}
				else if (PHASEDETDACARRAYSIZE >= index)
				{
					file[index] = (double)data.DacVal[index - 1];
				}
				else
				{
					string msg = string.Format("YTOSynthesizerRev6::ReadPhaseDetGainDacData: {0}; CalFile overflow", ((BaseCalFile)file).FileName);
					throw new Exception(msg);
				}
			}
		}
		#endregion

		#region Event Handlers...
		/// <summary>
		/// handles changes to 100MHz Dac Values
		/// factory-aligned results are in the basic cal file; we save them to the member array
		/// so we can immediately recall them when setting Level Control
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HundredMHzDacRowChanged(Object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			if (null != m_100MHzDacValues && 0 < index && 3 >= index)
			{
				double val = Convert.ToDouble(e.Value);
				// The value is truncated, not rounded, unlike the EEPROM write path; 29.7 is
				// cached as 29 but written to EEPROM as 30.
				m_100MHzDacValues[index - 1] = (byte)val;  // reduce by 1; EnhancedPhaseNoiseLevel is (1-3) and array is (0-2)
			}
		}

		/// <summary>
		/// handles changes to PhaseDetGain Dac Values
		/// factory-aligned results are in the basic cal file; we save them to the member array
		/// so we can immediately recall them when setting Main phase detector gain
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void PhaseDetGainDacRowChanged(Object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			// Indices 1-6 are laid out row-major as level then loop. For example, index 4 gives
			// row (3)/2 = 1 and column 3%2 = 1, which is level 2, Single Loop.
			if (null != m_PhaseDetGainDacValues && 0 < index && 6 >= index)
			{
				int rowNum = (index-1) / 2;
				int colNum = (index-1) % 2;
				double val = Convert.ToDouble(e.Value);
				m_PhaseDetGainDacValues[rowNum, colNum] = (byte)val;
			}
		}
		#endregion

		#region Nested Classes
		/// <summary>
		/// Manages the EEpromData for 100MHz Level DACs
		/// </summary>
		private class LevelDacData : EepromCalData
		{
			// ColDateTime
			public ulong DateTime;

			// band dependent EEPROM Data fields
			public byte[] DacVal;

			/// <summary>
			/// The 14-byte image holds a DateTime in bytes 2-9 and three DAC values in bytes 10-12.
			/// Bytes 0-1 are left to the base class, which handles the checksum.
			/// </summary>
			public LevelDacData(ManagedEepromLatch eepromLatch) : base(eepromLatch, LEVELDACDATABYTELEN)
			{
				DacVal = new byte[LEVELDACARRAYSIZE];
			}
			public override void Synchronize(EepromCalDataSyncOptions syncDirection)
			{
				// Sync from BYTE-ARRAY to FIELDS
				if (EepromCalDataSyncOptions.FromByteArrayToFields == syncDirection)
				{
					// BitConverter uses host byte order, so the DateTime is stored little-endian
					// on a little-endian host, unlike the checksum.
					DateTime = BitConverter.ToUInt64(m_EepromData, 2);
					Buffer.BlockCopy(m_EepromData, LEVELDACDATAINDEX, DacVal, 0, LEVELDACARRAYSIZE);
					return;
				}

				// else, sync from FIELDS to BYTE-ARRAY
				// Save DateTime
				Buffer.BlockCopy(BitConverter.GetBytes(DateTime), 0, m_EepromData, 2, sizeof(ulong));
				Buffer.BlockCopy(DacVal, 0, m_EepromData, LEVELDACDATAINDEX, LEVELDACARRAYSIZE);
			}
		} // end of nested class LevelDacData

		/// <summary>
		/// Manages the EEpromData for Phase detector gain DACs
		/// </summary>
		private class PhaseDetGainDacData : EepromCalData
		{ 
			// ColDateTime
			public ulong DateTime;

			// band dependent EEPROM Data fields
			public byte[] DacVal;

			/// <summary>
			/// The 16-byte image holds a DateTime in bytes 2-9 and six DAC values in bytes 10-15,
			/// ordered as the cal file indices 1-6.
			/// </summary>
			public PhaseDetGainDacData(ManagedEepromLatch eepromLatch) 
			: base(eepromLatch, PHASEDETDACDATABYTELEN)
			{
				DacVal = new byte[PHASEDETDACARRAYSIZE];
			}

			public override void Synchronize(EepromCalDataSyncOptions syncDirection)
			{
				// Sync from BYTE-ARRAY to FIELDS
				if (EepromCalDataSyncOptions.FromByteArrayToFields == syncDirection)
				{
					DateTime = BitConverter.ToUInt64(m_EepromData, 2);
					Buffer.BlockCopy(m_EepromData, PHASEDETDACDATAINDEX, DacVal, 0, PHASEDETDACARRAYSIZE);
					return;
				}

				// else, sync from FIELDS to BYTE-ARRAY
				// Save DateTime
				Buffer.BlockCopy(BitConverter.GetBytes(DateTime), 0, m_EepromData, 2, sizeof(ulong));
				Buffer.BlockCopy(DacVal, 0, m_EepromData, PHASEDETDACDATAINDEX, PHASEDETDACARRAYSIZE);
			}
		} // end of nested class PhaseDetGainDacData
		#endregion Nested Classes
	}
}
