using System;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
	/// <summary>
	/// Front-end diagnostics of the Rev3 board: a diagnostic mux routes one test point at a time
	/// to the diagnostic ADC, and an EEPROM block keeps the fault detective data (cal file 229).
	/// </summary>
	public class SAFecDiagnosticsRev3 : SAFecDiagnostics
	{
		private const int FAULT_DETECTIVE_FILE_NUM = 229;
		private const UInt32 LOG_VIDEO_DIAG_MUX_SELECTION = 39;

		public ManagedLatch DiagEnableLatch;
		public ManagedLatch DiagMuxLatch;
		public ManagedLatch DiagADCChan4Latch;
		public ManagedLatch DiagADCChan7Latch;
		public ManagedEepromLatch FecFaultDetLatch;

		/// <summary>
		/// Volts per count of the 12-bit, 0-5 V diagnostic ADC.
		/// </summary>
		protected double m_diagADCCountToVoltScaling;

		public SAFecDiagnosticsRev3()
		{
			m_diagADCCountToVoltScaling = 0.00122073;
		}

		public override void Bind(HardwareManager hwMgr)
		{
			DiagEnableLatch.Bind(hwMgr);
			DiagMuxLatch.Bind(hwMgr);
			DiagADCChan4Latch.Bind(hwMgr);
			DiagADCChan7Latch.Bind(hwMgr);
			FecFaultDetLatch.Bind(hwMgr);
		}

		/// <summary>
		/// Log video detector voltage (V) of the aux IF output, read through the diagnostic ADC.
		/// </summary>
		public override double FecLogVideoVolts
		{
			get { return ReadDiagADC(LOG_VIDEO_DIAG_MUX_SELECTION, 1.0); }
		}

		/// <summary>
		/// Turns the diagnostics on; the 100 MHz reference sweep reads through them.
		/// </summary>
		public void Initialize()
		{
			if (DiagEnableLatch != null && DiagEnableLatch.Bound)
			{
				DiagEnableLatch.Set(1);
			}
		}

		/// <summary>
		/// Selects the test point, waits for the mux to settle and converts the ADC count to volts
		/// times the test point's scaling. Every test point of this board is read on ADC channel 7.
		/// </summary>
		protected virtual double ReadDiagADC(UInt32 diagMuxSelection, double scalingValue)
		{
			double retValue = 0;
			UInt32 adcCountValue = 0;
			if (DiagMuxLatch != null && DiagMuxLatch.Bound && DiagADCChan7Latch != null && DiagADCChan7Latch.Bound)
			{
				DiagMuxLatch.Set(diagMuxSelection);
				SystemTimer.Tarry(.01);
				DiagADCChan7Latch.Get(ref adcCountValue);
				retValue = adcCountValue * m_diagADCCountToVoltScaling * scalingValue;
			}
			return retValue;
		}

		/// <summary>
		/// Counts one switching of the aux IF output relay; this board keeps no relay statistics.
		/// </summary>
		public override int IncrementAuxIFOutRelayIF()
		{
			return 0;
		}

		/// <summary>
		/// Counts one switching of the log video relay; this board keeps no relay statistics.
		/// </summary>
		public override int IncrementAuxIFOutRelayLogVideo()
		{
			return 0;
		}

		/// <summary>
		/// Writes the board statistics back to the EEPROM; this board keeps none.
		/// </summary>
		public virtual int WriteBdStats()
		{
			return 0;
		}

		public override void WriteCalFile(Int32 fileN, BasicCalFile file)
		{
			if (fileN == FAULT_DETECTIVE_FILE_NUM)
				WriteFaultDetectiveData(file, FecFaultDetLatch);
			else
				PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Error, string.Format("SAFecDiagnosticsRev3::WriteCalFile: File number {0} not supported", fileN));
		}

		public override void ReadCalFile(Int32 fileN, BasicCalFile file)
		{
			if (fileN == FAULT_DETECTIVE_FILE_NUM)
				ReadFaultDetectiveData(file, FecFaultDetLatch);
			else
				PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Error, string.Format("SAFecDiagnosticsRev3::ReadCalFile: File number {0} not supported", fileN));
		}
	}
}
