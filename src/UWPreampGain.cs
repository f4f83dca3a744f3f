/*
 * Drives a microwave preamp gain stage with two settings, 0 and 35 dB, and moves its calibration
 * records between cal files and EEPROM latches. Bind binds the base latches and four EEPROM
 * latches, captures the capability callback, and subscribes to MicrowavePreampParameters changes,
 * which then set the settling time. Init writes 0 dB and reports the range. ReadCalFile and
 * WriteCalFile dispatch on the file number to routines that check the row count, convert each row
 * to or from a big-endian field, and guard each record with a checksum. The nested EepromCalData
 * subclasses place those fields at fixed byte offsets.
 */
using System;
using System.Diagnostics;
using System.Net;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
namespace HADS
{
	public class UWPreampGain : Gain
	{
		/// <summary>
		/// Latch 0 is 0 dB and latch 1 is 35 dB; a step equal to the full range leaves only those
		/// two settings.
		/// </summary>
		public UWPreampGain() : 
			base()
		{
			InitValueMap(0.0, 0);
			InitValueMap(35.0, 1);
			MinValueInDB = 0.0;
			MaxValueInDB = 35.0;
			StepValueInDB = 35.0;
		}
		
		/// <summary>
		/// The four EEPROM latches bound here are the ones the cal-file routines build their
		/// records on.
		/// </summary>
		public override void Bind(HardwareManager hardwareManager)
		{
			BindBaseLatches(hardwareManager);
			InputSwitchFaultDetLatch.Bind(hardwareManager);
			InputSwitchDetectorOffsetAdjustLatch.Bind(hardwareManager);
			InputSwitchPretestDataLatch.Bind(hardwareManager);
			InputSwitchGenericDataLatch.Bind(hardwareManager);
			m_FECapabilitiesContainer = (FECapabilitiesContainer)hardwareManager.GetHardware("FECapabilitiesContainer");
			if (m_FECapabilitiesContainer != null)
			{
				m_FrontEndCapabilityDelegate = m_FECapabilitiesContainer.AddFrontEndCapability;
			}
			// If the cal file is missing or not a BasicCalFile, the as-cast gives null, no handler
			// is attached, and this file never changes the settling time.
			var mwPreampParam = AlignDataFactory.Instance.GetCalFile("MicrowavePreampParameters") as BasicCalFile;
			if (mwPreampParam != null)
			{
				mwPreampParam.ItemChanged += MicrowavePreampParametersRowChanged;
			}
		}
		
		public override void Init()
		{
			// Sync is true only while 0 dB is written and the capabilities are reported.
			Sync = true;
			CurrentValueInDB = 0.0;
			if (m_FrontEndCapabilityDelegate != null)
			{
				m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.UWavePreampMaxGain, MaxValueInDB);
				m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.UWavePreampMinGain, MinValueInDB);
				m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.UWavePreampStepInDB, StepValueInDB);
			}
			Sync = false;
		}
		
		public override void WriteCalFile(int calFileNumber, BasicCalFile calFile)
		{
			var calFileIndex = calFileNumber;
			// Cases 206, 231, 233 and 234 equal the file-number members of EepromCalDataIndices.
			// Case 231 goes to WriteFaultDetectiveData with the fault-detection latch.
			switch (calFileIndex)
			{
				case 206:
					WriteDetectorOffsetData(calFile);
					break;
				
				case 231:
					WriteFaultDetectiveData(calFile, InputSwitchFaultDetLatch);
					break;
				
				case 233:
					WritePretestData(calFile);
					break;
				
				case 234:
					WriteGenericData(calFile);
					break;
				
				// An unsupported number is only traced as critical; nothing is written and no
				// exception is thrown.
				default:
					string message = string.Format("UWPreampGain.WriteCalFile() - CalFile number {0} not supported", calFileNumber);
					PhysicsTrace.Trace(TraceEventType.Critical, message);
					break;
			}
		}
		
		/// <summary>
		/// Uses the same file-number dispatch as WriteCalFile, with the same trace-only handling of
		/// unknown numbers.
		/// </summary>
		public override void ReadCalFile(int calFileNumber, BasicCalFile calFile)
		{
			var calFileIndex = calFileNumber;
			switch (calFileIndex)
			{
				case 206:
					ReadDetectorOffsetData(calFile);
					break;
				
				case 231:
					ReadFaultDetectiveData(calFile, InputSwitchFaultDetLatch);
					break;
				
				case 233:
					ReadPretestData(calFile);
					break;
				
				case 234:
					ReadGenericData(calFile);
					break;
				
				default:
					string message = string.Format("UWPreampGain.ReadCalFile() - CalFile number {0} not supported", calFileNumber);
					PhysicsTrace.Trace(TraceEventType.Critical, message);
					break;
			}
		}
		
		/// <summary>
		/// Needs exactly two rows: row 0 is skipped and row 1 holds the offset. Any other index
		/// throws before Write is called.
		/// </summary>
		private void WriteDetectorOffsetData(BasicCalFile file)
		{
			if (file.Indices == null || file.Indices.Count != 2)
			{
				var message = string.Format("UWPreampGain.WriteDetectorOffsetData() - {0}; Database table count error", file.FileName);
				throw new Exception(message);
			}
			
			// DET_OFST_BYTE_LENGTH is 4 bytes, and Synchronize places Offset in bytes 2 and 3.
			var eepromCalData = new DetectorOffsetData(InputSwitchDetectorOffsetAdjustLatch, DET_OFST_BYTE_LENGTH);
			foreach (var index in file.Indices)
			{
				var value = file.GetValue(index);
				switch (index)
				{
					case 0:
						break;
					
					case (int)EepromCalDataIndices.DetOfstIndex:
						// Stored as hundredths, rounded by adding 0.5 and truncating, then swapped
						// to network (big-endian) order: 1.234 gives 123.9 and then 123. To fit a
						// short the value must stay within about ±327.67.
						eepromCalData.Offset = IPAddress.HostToNetworkOrder((short)(value * 100.0 + 0.5));
						break;
					
					default:
						var message = string.Format("UWPreampGain.WriteDetectorOffsetData() - {0}; Database table overflow", file.FileName);
						throw new Exception(message);
				}
			}
			
			// The checksum is computed only after every row is copied in. It is stored big-endian
			// like the data, and then the record is written.
			eepromCalData.CheckSum = IPAddress.HostToNetworkOrder(eepromCalData.ComputeCheckSum());
			eepromCalData.Write();
		}
		
		/// <summary>
		/// Reads the record and rejects it on a checksum mismatch before any row is set, so a bad
		/// record leaves the cal file's rows unchanged.
		/// </summary>
		private void ReadDetectorOffsetData(BasicCalFile file)
		{
			if (file.Indices == null || file.Indices.Count != 2)
			{
				var message = string.Format("UWPreampGain.ReadDetectorOffsetData() - {0}; Database table count error", file.FileName);
				throw new Exception(message);
			}
			
			var eepromCalData = new DetectorOffsetData(InputSwitchDetectorOffsetAdjustLatch, DET_OFST_BYTE_LENGTH);
			eepromCalData.Read();
			
			// The stored checksum is big-endian, so it is swapped back before it is compared with
			// a fresh ComputeCheckSum over the record just read.
			var dataFileChecksum = IPAddress.NetworkToHostOrder(eepromCalData.CheckSum);
			var calculatedChecksum = eepromCalData.ComputeCheckSum();
			if (dataFileChecksum != calculatedChecksum)
			{
				var message = string.Format("UWPreampGain.ReadDetectorOffsetData() - {0}; Checksum failure", InputSwitchDetectorOffsetAdjustLatch.Name);
				throw new Exception(message);
			}
			
			foreach (var index in file.Indices)
			{
				var calFileIndex = index;
				switch (calFileIndex)
				{
					case 0:
						// Row 0 has no EEPROM field and is always filled with 0.0.
						file.SetValue(index, 0.0, false);
						break;
					
					case (int)EepromCalDataIndices.DetOfstIndex:
						// Undoes the write scaling: a stored 123 comes back as 1.23.
						var value = IPAddress.NetworkToHostOrder(eepromCalData.Offset) / 100.0;
						file.SetValue(index, value, false);
						break;
					
					default:
						string message = string.Format("UWPreampGain.ReadDetectorOffsetData() - {0}; Database table overflow ", file.FileName);
						throw new Exception(message);
				}
			}
		}
		
		private void WritePretestData(BasicCalFile file)
		{
			// Needs 2 + PRETEST_VOLTAGE_LENGTH = 4 rows: row 0 is skipped, row 1 is the
			// temperature, and rows 2 and 3 are the two voltages.
			if (file.Indices == null || file.Indices.Count != 2 + PRETEST_VOLTAGE_LENGTH)
			{
				var message = string.Format("UWPreampGain.WritePretestData() - {0}; Database count error ", file.FileName);
				throw new Exception(message);
			}
			
			var eepromCalData = new PretestData(InputSwitchPretestDataLatch, PRETEST_BYTE_LENGTH);
			foreach (var index in file.Indices)
			{
				var value = file.GetValue(index);
				switch (index)
				{
					case 0:
						break;
					
					case (int)EepromCalDataIndices.PretestTempIndex:
						// The temperature uses the same hundredths scaling and +0.5 rounding as
						// the detector offset.
						eepromCalData.PtTemp = IPAddress.HostToNetworkOrder((short)(value * 100.0 + 0.5));
						break;
					
					default:
						if (index >= (int)EepromCalDataIndices.FirstPretestVoltageIndex
						    && index <= (int)EepromCalDataIndices.LastPretestVoltageIndex)
						{
							// Voltages round away from zero on both signs because the cast
							// truncates toward zero: -1.236 gives -124.1 and then -124, while
							// 1.236 gives 124.
							if (0.0 > value)
							{
								// Row 2 maps to PtVoltage[0] and row 3 to PtVoltage[1].
								eepromCalData.PtVoltage[index - (int)EepromCalDataIndices.FirstPretestVoltageIndex] = IPAddress.HostToNetworkOrder((short)(value * 100.0 - 0.5));
							}
							else
							{
								eepromCalData.PtVoltage[index - (int)EepromCalDataIndices.FirstPretestVoltageIndex] = IPAddress.HostToNetworkOrder((short)(value * 100.0 + 0.5));
							}
						}
						else
						{
							var message = string.Format("UWPreampGain.WritePretestData() - {0}; Database table overflow", file.FileName);
							throw new Exception(message);
						}
						
						break;
				}
			}
			
			eepromCalData.CheckSum = IPAddress.HostToNetworkOrder(eepromCalData.ComputeCheckSum());
			eepromCalData.Write();
		}
		
		/// <summary>
		/// Checks the checksum before filling any row, like ReadDetectorOffsetData, then fills rows
		/// 1 to 3 from PtTemp and PtVoltage.
		/// </summary>
		private void ReadPretestData(BasicCalFile file)
		{
			if (file.Indices == null || file.Indices.Count != 2 + PRETEST_VOLTAGE_LENGTH)
			{
				var message = string.Format("UWPreampGain.ReadPretestData() - {0}; Database table count error", file.FileName);
				throw new Exception(message);
			}
			
			var eepromCalData = new PretestData(InputSwitchPretestDataLatch, PRETEST_BYTE_LENGTH);
			eepromCalData.Read();
			
			var dataFileChecksum = IPAddress.NetworkToHostOrder(eepromCalData.CheckSum);
			var calculatedChecksum = eepromCalData.ComputeCheckSum();
			if (dataFileChecksum != calculatedChecksum)
			{
				var message = string.Format("UWPreampGain.ReadPretestData() - {0}; Checksum failure", InputSwitchPretestDataLatch.Name);
				throw new Exception(message);
			}
			
			foreach (var index in file.Indices)
			{
				var calFileIndex = index;
				switch (calFileIndex)
				{
					case 0:
						file.SetValue(index, 0.0, false);
						break;
					
					case (int)EepromCalDataIndices.PretestTempIndex:
						var value1 = IPAddress.NetworkToHostOrder(eepromCalData.PtTemp) / 100.0;
						file.SetValue(index, value1, false);
						break;
					
					default:
						if (index >= (int)EepromCalDataIndices.FirstPretestVoltageIndex
						    && index <= (int)EepromCalDataIndices.LastPretestVoltageIndex)
						{
							// Each voltage is swapped back to host order and then divided by 100.
							var value2 = IPAddress.NetworkToHostOrder(eepromCalData.PtVoltage[index - (int)EepromCalDataIndices.FirstPretestVoltageIndex]) / 100.0;
							file.SetValue(index, value2, false);
						}
						else
						{
							var message = string.Format("UWPreampGain.ReadPretestData() - {0}; Database table overflow", file.FileName);
							throw new Exception(message);
						}
						break;
				}
			}
		}
		
		private void WriteGenericData(BasicCalFile file)
		{
			// Needs 1 + GENERIC_LENGTH = 121 rows: row 0 is skipped and rows 1 to 120 each hold
			// one value.
			if (file.Indices == null || file.Indices.Count != 1 + GENERIC_LENGTH)
			{
				var message = string.Format("UWPreampGain.WriteGenericData() - {0}; Database table count error", file.FileName);
				throw new Exception(message);
			}
			
			// GENERIC_BYTE_LENGTH of 482 is 2 leading bytes plus 120 four-byte values, which
			// matches the offset Synchronize uses.
			var eepromCalData = new GenericData(InputSwitchGenericDataLatch, GENERIC_BYTE_LENGTH);
			foreach (var index in file.Indices)
			{
				var value = file.GetValue(index);
				switch (index)
				{
					case 0:
						break;
					
					default:
						if (index >= (int)EepromCalDataIndices.FirstGenericIndex
						    && index <= (int)EepromCalDataIndices.LastGenericIndex)
						{
							var floatToInt32 = new LogicalMeasHW.FloatToInt32();
							var int32ToUInt32 = new LogicalMeasHW.Int32ToUInt32();
							floatToInt32.FloatField = (float)value;
							// The double is narrowed to float and passed through FloatToInt32 and
							// Int32ToUInt32, and only the Int32Field is swapped to network order.
							// Unlike the short fields there is no ×100 scaling.
							int32ToUInt32.Int32Field = IPAddress.HostToNetworkOrder(floatToInt32.Int32Field);
							// Row n lands in FloatVal[n - 1].
							eepromCalData.FloatVal[index - (int)EepromCalDataIndices.FirstGenericIndex] = int32ToUInt32.UInt32Field;
						}
						else
						{
							var message = string.Format("UWPreampGain.WriteGenericData() - {0}; Database table overflow", file.FileName);
							throw new Exception(message);
						}
						
						break;
				}
			}
			
			eepromCalData.CheckSum = IPAddress.HostToNetworkOrder(eepromCalData.ComputeCheckSum());
			eepromCalData.Write();
		}
		
		/// <summary>
		/// Checks the row count and checksum like the other readers, then converts each stored uint
		/// back by reversing WriteGenericData's steps.
		/// </summary>
		private void ReadGenericData(BasicCalFile file)
		{
			if (file.Indices == null || file.Indices.Count != 1 + GENERIC_LENGTH)
			{
				var message = string.Format("UWPreampGain.ReadGenericData() - {0}; Database table count error", file.FileName);
				throw new Exception(message);
			}
			
			var eepromCalData = new GenericData(InputSwitchGenericDataLatch, GENERIC_BYTE_LENGTH);
			eepromCalData.Read();
			
			var dataFileChecksum = IPAddress.NetworkToHostOrder(eepromCalData.CheckSum);
			var calculatedChecksum = eepromCalData.ComputeCheckSum();
			if (dataFileChecksum != calculatedChecksum)
			{
				var message = string.Format("UWPreampGain.ReadGenericData() - {0}; Checksum failure", InputSwitchGenericDataLatch.Name);
				throw new Exception(message);
			}
			
			foreach (var index in file.Indices)
			{
				var calFileIndex = index;
				switch (calFileIndex)
				{
					case 0:
						file.SetValue(index, 0.0, false);
						break;
					
					default:
						if (index >= (int)EepromCalDataIndices.FirstGenericIndex
						    && index <= (int)EepromCalDataIndices.LastGenericIndex)
						{
							var floatToInt32 = new LogicalMeasHW.FloatToInt32();
							var int32ToUInt32 = new LogicalMeasHW.Int32ToUInt32();
							int32ToUInt32.UInt32Field = eepromCalData.FloatVal[index - (int)EepromCalDataIndices.FirstGenericIndex];
							// The swap back to host order is done on the Int32 view before the
							// float view is read.
							floatToInt32.Int32Field = IPAddress.NetworkToHostOrder(int32ToUInt32.Int32Field);
							file.SetValue(index, floatToInt32.FloatField, false);
						}
						else
						{
							string message = string.Format("UWPreampGain.ReadGenericData() - {0}; Database table overflow", file.FileName);
							throw new Exception(message);
						}
						
						break;
				}
			}
		}
		
		/// <summary>
		/// Only row 1 of MicrowavePreampParameters is used, and its value becomes
		/// SettlingInMilliSecs. Changes to other rows are ignored.
		/// </summary>
		private void MicrowavePreampParametersRowChanged(object sender, CalFileChangedEventArgs e)
		{
			var index = e.Index;
			switch (index)
			{
				case 1:
					var sIMilli = e.Value;
					SettlingInMilliSecs = sIMilli;
					break;
			}
		}
		
		/// <summary>
		/// Each of these latches is bound in Bind, and each cal-file routine creates its EEPROM
		/// record over one of them.
		/// </summary>
		public ManagedEepromLatch InputSwitchFaultDetLatch;
		public ManagedEepromLatch InputSwitchDetectorOffsetAdjustLatch;
		public ManagedEepromLatch InputSwitchPretestDataLatch;
		public ManagedEepromLatch InputSwitchGenericDataLatch;
		private FECapabilitiesContainer m_FECapabilitiesContainer;
		private FrontEndCapabilityHandler m_FrontEndCapabilityDelegate;
		/// <summary>
		/// The byte lengths size each EEPROM record, and the *_LENGTH counts size the field arrays
		/// and the row-count checks.
		/// </summary>
		private const int DET_OFST_BYTE_LENGTH = 4;
		private const int DET_OFST_INDEX = 2;
		private const int PRETEST_BYTE_LENGTH = 8;
		private const int PRETEST_TEMP_INDEX = 2;
		private const int PRETEST_VOLTAGE_INDEX = 4;
		private const int PRETEST_VOLTAGE_LENGTH = 2;
		private const int GENERIC_BYTE_LENGTH = 482;
		private const int GENERIC_INDEX = 2;
		private const int GENERIC_LENGTH = 120;
		/// <summary>
		/// Record with one short at bytes 2 and 3 of its 4-byte buffer.
		/// </summary>
		private class DetectorOffsetData : EepromCalData
		{
			public DetectorOffsetData(ManagedEepromLatch eepromLatch, int byteCount) : 
				base(eepromLatch, byteCount)
			{
			}
			
			public override void Synchronize(EepromCalDataSyncOptions direction)
			{
				if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
				{
					// BitConverter and BlockCopy use host byte order, so Offset still holds the
					// big-endian value written by the caller, and the caller swaps it back.
					Offset = BitConverter.ToInt16(m_EepromData, 2);
				}
				else
				{
					Buffer.BlockCopy(BitConverter.GetBytes(Offset), 0, m_EepromData, 2, 2);
				}
			}
			
			public short Offset;
		}
		
		/// <summary>
		/// Record with PtTemp at bytes 2-3 and the two PtVoltage shorts at bytes 4-7 of its 8-byte
		/// buffer.
		/// </summary>
		private class PretestData : EepromCalData
		{
			public PretestData(ManagedEepromLatch eepromLatch, int byteCount) : 
				base(eepromLatch, byteCount)
			{
				PtVoltage = new short[PRETEST_VOLTAGE_LENGTH];
			}
			
			public override void Synchronize(EepromCalDataSyncOptions direction)
			{
				if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
				{
					PtTemp = BitConverter.ToInt16(m_EepromData, 2);
					// BlockCopy counts bytes, so two shorts need PtVoltage.Length * 2 = 4 bytes.
					Buffer.BlockCopy(m_EepromData, 4, PtVoltage, 0, PtVoltage.Length * 2);
				}
				else
				{
					Buffer.BlockCopy(BitConverter.GetBytes(PtTemp), 0, m_EepromData, 2, 2);
					var tempBuffer = new byte[PtVoltage.Length * 2];
					// The shorts' raw bytes go through a scratch buffer before they land at offset
					// 4.
					Buffer.BlockCopy(PtVoltage, 0, tempBuffer, 0, tempBuffer.Length);
					Buffer.BlockCopy(tempBuffer, 0, m_EepromData, 4, tempBuffer.Length);
				}
			}
			
			public short PtTemp;
			public short[] PtVoltage;
		}
		
		/// <summary>
		/// Record whose 120 uints fill bytes 2 to 481 of its 482-byte buffer.
		/// </summary>
		private class GenericData : EepromCalData
		{
			public GenericData(ManagedEepromLatch eepromLatch, int byteCount) : 
				base(eepromLatch, byteCount)
			{
				FloatVal = new uint[GENERIC_LENGTH];
			}
			
			public override void Synchronize(EepromCalDataSyncOptions direction)
			{
				if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
				{
					// 120 × 4 = 480 bytes are copied starting at offset 2.
					Buffer.BlockCopy(m_EepromData, 2, FloatVal, 0, FloatVal.Length * 4);
				}
				else
				{
					var tempBuffer = new byte[FloatVal.Length * 4];
					Buffer.BlockCopy(FloatVal, 0, tempBuffer, 0, tempBuffer.Length);
					Buffer.BlockCopy(tempBuffer, 0, m_EepromData, 2, tempBuffer.Length);
				}
			}
			
			public uint[] FloatVal;
		}
		
		/// <summary>
		/// Row numbering restarts for each file, so DetOfstIndex, PretestTempIndex and
		/// FirstGenericIndex all share the value 1. The file-number members equal the literals used
		/// in the switch statements.
		/// </summary>
		private enum EepromCalDataIndices
		{
			DetOfstIndex = 1,
			PretestTempIndex = 1,
			FirstPretestVoltageIndex = 2,
			LastPretestVoltageIndex = 3,
			FirstGenericIndex = 1,
			LastGenericIndex = 120,
			DetectorOffsetFileNum = 206,
			FaultDetectiveFileNum = 231,
			PretestFileNum = 233,
			GenericPretestFileNum = 234
		}
	}
}
