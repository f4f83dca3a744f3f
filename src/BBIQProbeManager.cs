using System;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Agilent.SAPhysics.BBIQ;
using Agilent.SA.BackusDsp;
using Agilent.SAPhysics.FIRFilter;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.ProbeSetup;
using Agilent.Physics.Timing;
using Agilent.PhysicsServices;
using Agilent.SAPhysics.AlignCalManager;
using Agilent.SAPhysics.Configuration;
using Agilent.CommonBaseband.HWControl;

namespace HADS
{
	public class BBIQProbeManager : ProbeManager
	{
		public ManagedLatch InterruptsStatusLatch;

		public ManagedLatch SRQ_StatusLatch;

		public ManagedLatch InterruptsEnableLatch;

		public ManagedLatch SRQ_EnableLatch;

		public ManagedLatch InterruptsClearLatch;

		// System Control Latches managed by the BBIQProbeManager
		public ManagedLatch RealTimeStatusLatch;

		public ManagedLatch IProbeResistorIdLatch;

		public ManagedLatch IBarProbeResistorIdLatch;

		public ManagedLatch QProbeResistorIdLatch;

		public ManagedLatch QBarProbeResistorIdLatch;

		public ManagedLatch ProbeEepromAddressLatch;

		public ManagedLatch IProbeEepromDataLatch;

		public ManagedLatch QProbeEepromDataLatch;

		public ManagedLatch IProbeClockLatch;

		public ManagedLatch IProbeDataLatch;

		public ManagedLatch QProbeClockLatch;

		public ManagedLatch QProbeDataLatch;

		protected enum StatusBits
		{
			IProbeConnectionChange = 2,
			IBarProbeConnectionChange = 4,
			QProbeConnectionChange = 8,
			QBarProbeConnectionChange = 16,
			ProbeConnectionChange = IProbeConnectionChange + IBarProbeConnectionChange + QProbeConnectionChange + QBarProbeConnectionChange
		}

		protected enum StatusBitsEnable
		{
			SRQEnable = 1
		}

		protected ILBControl m_BusCtrl;

		protected uint m_SRQnMask;

		protected IBBIQSignalRoute m_BBIQSignalRoute;

		protected Dac16Bit m_BBIQIProbeOffsetDac;

		protected Dac16Bit m_BBIQQProbeOffsetDac;

		protected Dac16Bit m_BBIQIVoltOffsetDac;

		protected Dac16Bit m_BBIQQVoltOffsetDac;

		protected ReceiverApiWrapper m_ReceiverApi;

		private const int m_probeDisconnectedID = 255;

		private const int m_probeEepromID = 24;

		private const int m_probeEepromSmartCheckStart = 243;

		private const int m_probeEepromSelectedRangeStart = 1;

		private const int m_probeEepromRange1 = 155;

		private const int m_probeEepromRange1ModelStart = 121;

		private const int m_probeEepromRange1SerialNumberStart = 138;

		private const int m_probeEepromRange2 = 220;

		private const int m_probeEepromRange2ModelStart = 149;

		private const int m_probeEepromRange2SerialNumberStart = 201;

		private const int m_extraValuesInFilterCoeffCalFiles = 3;

		private const int sm_ProbeID_1153A = 25;

		private const double sm_1153A_OffsetFactor = 0.0013;

		private System.EventHandler m_EventHandler = null;

		private AlignDataFactory m_alignDataFactory;

		private Probe[] m_ConnectedProbesPerInputPort;
		private int m_NumberOfInputPorts;

		public override Probe[] ConnectedProbesPerInputPort
		{
			get { return m_ConnectedProbesPerInputPort; }
		}

		public override int NumberOfInputPorts
		{
			get { return m_NumberOfInputPorts; }
		}

		public override int ProbeID_1153A
		{
			get { return sm_ProbeID_1153A; }
		}

		private bool[] m_probeConnectedPerInput;
		private bool[] m_probeConnectionStateChangePerInput;
		private InputImpedanceEnum[] m_probeImpedance;
		private BBIQSignalRouteEnums.BBIQInputEnum[] m_inputPorts;

		private ProbeCalFile m_ProbeCalFile;
		private Hashtable m_stepMagnitudePerPathHT;

		// hard code the default index of the 1153A measured offset in the calibration file array
		// to avoid breaking the coefficient file format
		private int m_probe_1153AMeasuredOffsetCalFileIndex;

		// hard code the default index of the filter coefficient delay in the calibration file array to 
		// avoid breaking the coefficient file format
		private int m_filterCoefficientDelayCalFileIndex;

		// hard code the default index of the step magnitude gain in the calibration file array to 
		// avoid breaking the coefficient file format
		private int m_stepMagnitudeGainCalFileIndex;

		public BBIQProbeManager()
		{
			m_SRQnMask = 0;
			m_EventHandler = null;
			m_probe_1153AMeasuredOffsetCalFileIndex = 514;
			m_filterCoefficientDelayCalFileIndex = 513;
			m_stepMagnitudeGainCalFileIndex = 512;
		}

		// Interrupt Enable Register
		protected uint InterruptEnableMask
		{
			// Writing the mask first drops SRQ_EnableLatch to 0, so no SRQ is delivered while the
			// clear and enable registers are being rewritten.
			get { return m_SRQnMask; }
			set
			{
				// always disable interrupt enable
				if (this.SRQ_EnableLatch != null && SRQ_EnableLatch.Bound)
				{
					SRQ_EnableLatch.Set(0);
				}
				// ignore INT_NREADY
				m_SRQnMask = value & 0xFFFFFFFE;
				// set InterruptClear to 0 so that is will clearall interrupts
				InterruptClear = 0;
				// enable SRQ only if there are interrupts to enable
				if (m_SRQnMask != 0 && InterruptsEnableLatch != null && InterruptsEnableLatch.Bound)
				{
					// Bit 0 (SRQEnable) is added to the written enable value only when at least
					// one other interrupt is enabled; an empty mask leaves the enable latch
					// untouched.
					InterruptsEnableLatch.Set(m_SRQnMask | 0x1);
				}
			}
		}

		// Interrupt Status Register
		// read only
		protected uint InterruptRegister
		{
			get
			{
				uint interruptReg = 0;
				if (InterruptsStatusLatch != null && InterruptsStatusLatch.Bound)
				{
					InterruptsStatusLatch.Get(ref interruptReg);
				}
				return interruptReg;
			}
		}

		// Interrupt Clear Register
		// write only
		protected uint InterruptClear
		{
			set
			{
				// ignore INT_NREADY
				value = value & 0xFFFFFFFE;
				// if no flags are set then clear all of them
				if (value == 0)
				{
					// Need to add the bit that is being ignored, so it can be cleared
					value = InterruptRegister & 0xFFFFFFFE;
					// Reading the status register and writing back its set bits clears exactly
					// those flags; when no flag is set, nothing is written.
					if (value != 0 && InterruptsClearLatch != null && InterruptsClearLatch.Bound)
					{
						InterruptsClearLatch.Set(value);
					}
				}
				// clear request flags
				else if (InterruptsClearLatch != null && InterruptsClearLatch.Bound)
				{
					InterruptsClearLatch.Set(value);
				}
			}
		}

		public override void Bind(HardwareManager hwMgr)
		{
			this.InterruptsStatusLatch.Bind(hwMgr);
			this.SRQ_StatusLatch.Bind(hwMgr);
			this.InterruptsEnableLatch.Bind(hwMgr);
			this.SRQ_EnableLatch.Bind(hwMgr);
			this.InterruptsClearLatch.Bind(hwMgr);
			// system control latches
			this.RealTimeStatusLatch.Bind(hwMgr);
			this.IProbeResistorIdLatch.Bind(hwMgr);
			this.IBarProbeResistorIdLatch.Bind(hwMgr);
			this.QProbeResistorIdLatch.Bind(hwMgr);
			this.QBarProbeResistorIdLatch.Bind(hwMgr);
			this.ProbeEepromAddressLatch.Bind(hwMgr);
			this.IProbeEepromDataLatch.Bind(hwMgr);
			this.QProbeEepromDataLatch.Bind(hwMgr);
			this.IProbeClockLatch.Bind(hwMgr);
			this.IProbeDataLatch.Bind(hwMgr);
			this.QProbeClockLatch.Bind(hwMgr);
			this.QProbeDataLatch.Bind(hwMgr);

			this.m_BBIQSignalRoute = hwMgr.GetHardware("BBIQSignalRoute") as IBBIQSignalRoute;
			this.m_BBIQIProbeOffsetDac = hwMgr.GetHardware("BBIQIProbeOffsetDac") as Dac16Bit;
			this.m_BBIQQProbeOffsetDac = hwMgr.GetHardware("BBIQQProbeOffsetDac") as Dac16Bit;
			this.m_BBIQIVoltOffsetDac = hwMgr.GetHardware("BBIQVoltageOffsetIDac") as Dac16Bit;
			this.m_BBIQQVoltOffsetDac = hwMgr.GetHardware("BBIQVoltageOffsetQDac") as Dac16Bit;
			this.m_ReceiverApi = hwMgr.GetHardware("BBIQReceiverApiWrapper") as ReceiverApiWrapper;
			// get an instance of StatusReporter for updating the app
			bh = global::StatusReporter.Instance;
			// get an instance of the AlignDataFactory for acquiring the ProbeCalFile
			m_alignDataFactory = AlignDataFactory.Instance;

			// init number of input ports
			m_NumberOfInputPorts = m_BBIQSignalRoute.NumberOfInputPorts;
			// init the arrays for the SR routing
			this.m_ConnectedProbesPerInputPort = new Probe[m_NumberOfInputPorts];
			this.m_probeConnectedPerInput = new bool[m_NumberOfInputPorts];
			this.m_probeConnectionStateChangePerInput = new bool[m_NumberOfInputPorts];
			this.m_probeImpedance = new InputImpedanceEnum[m_BBIQSignalRoute.NumberOfInputs];
			this.m_inputPorts = (BBIQSignalRouteEnums.BBIQInputEnum[])Enum.GetValues(typeof(BBIQSignalRouteEnums.BBIQInputEnum));
			// setup the Hashtable
			this.m_stepMagnitudePerPathHT = new Hashtable();

			// create a new ILBControl
			m_BusCtrl = hwMgr.GetIlbController(Suffix) as ILBControl;

			// hook the interrupt
			if (m_BusCtrl != null)
			{
				// The handler is kept so that Shutdown can detach the same delegate.
				m_BusCtrl.SRQnInterrupt += m_EventHandler = new System.EventHandler(StatusInterrupt);
			}

			// Get an instance of the ProbeCalFile for the calibration of probes
			// this file is used to store all probe information
			m_ProbeCalFile = m_alignDataFactory.GetCalFile("Probes") as ProbeCalFile;
		}

		public override void Shutdown()
		{
			// disable interrupts
			if (SRQ_EnableLatch != null)
			{
				SRQ_EnableLatch.Set(0);
			}
			// unhook the interrupt
			if (m_BusCtrl != null && m_EventHandler != null)
			{
				// Detaching here and clearing the field keeps a second Shutdown from unhooking the
				// handler twice.
				m_BusCtrl.SRQnInterrupt -= m_EventHandler;
			}
			m_EventHandler = null;
		}

		public override void Init()
		{
			// m_sync is true only while the initial scan runs.
			m_sync = true;
			SetupInterruptRegister();

			// the latches for the Probe Manager are bound and owned by the BBIQSignalRouter
			// so don't initialize them here.	
			// init any hardware that is setup to handle probe offsets
			if (m_BBIQIProbeOffsetDac != null)
			{
				// 0x8000 is mid-scale for the 16-bit offset DACs.
				m_BBIQIProbeOffsetDac.CurrentDacValue = 0x8000;
			}

			if (m_BBIQQProbeOffsetDac != null)
			{
				m_BBIQQProbeOffsetDac.CurrentDacValue = 0x8000;
			}
			InitializeConnectionStatus();
			m_sync = false;

		}

		public override bool UpdateStateAndSetupHW(int portIndex)
		{
			bool probesUpdated = false;

			// portIndex selects an entry of BBIQInputEnum by its declaration order. The Probe
			// array is then indexed by that enum's integer value, so the two orderings must stay
			// aligned.
			BBIQSignalRouteEnums.BBIQInputEnum inputPort = m_inputPorts[portIndex];

			// check for an existing probe on the current bbiq input port
			// this should only be done once, the first time the routing is setup
			if (m_ConnectedProbesPerInputPort[(int)inputPort] != null)
			{
				return true;
			}

			// get the probe channel for further validation
			// tie the different latches to the probe 
			int channel = 0;
			ManagedLatch probeResistorIdLatch = null;
			ManagedLatch eepromDataLatch = null;
			switch (inputPort)
			{
				case BBIQSignalRouteEnums.BBIQInputEnum.I_Input:
					channel = 0;
					probeResistorIdLatch = IProbeResistorIdLatch;
					eepromDataLatch = IProbeEepromDataLatch;
					break;
				case BBIQSignalRouteEnums.BBIQInputEnum.IBar_Input:
					channel = 0;
					probeResistorIdLatch = IBarProbeResistorIdLatch;
					eepromDataLatch = IProbeEepromDataLatch;
					break;
				case BBIQSignalRouteEnums.BBIQInputEnum.Q_Input:
					channel = 1;
					probeResistorIdLatch = QProbeResistorIdLatch;
					eepromDataLatch = QProbeEepromDataLatch;
					break;
				case BBIQSignalRouteEnums.BBIQInputEnum.QBar_Input:
					channel = 1;
					probeResistorIdLatch = QBarProbeResistorIdLatch;
					eepromDataLatch = QProbeEepromDataLatch;
					break;
			}

			// check for any connected probe on this input port
			if (CheckForProbeConnection(probeResistorIdLatch))
			{
				// defaults for the case of a connected but unknown probe
				string probeModel = "None";
				String probeSerialNumber = "0";

				// is this a smart probe
				int probeId = CheckProbeId(probeResistorIdLatch);
				// Only resistor id 24 has an EEPROM to read. Any other connected id keeps model
				// "None" and serial "0" as the cal-file lookup key.
				if (probeId == m_probeEepromID)
				{
					// get the model number, serial number
					GetProbeModelAndSerialNumberFromEeprom(eepromDataLatch, ref probeModel, ref probeSerialNumber);
				}

				// try to retrieve the probe from the probe cal file
				ProbeParameters probeParameters = m_ProbeCalFile.GetUserProbeInfo(
					probeId, probeModel, probeSerialNumber, (int)inputPort);

				// if a probe was found in the cal file
				if (probeParameters != null)
				{
					// get the hardware state of the impedance
					for (int i = 0; i < this.m_probeImpedance.Length; i++)
					{
						// The current impedance is copied for every input, so rerouting changes
						// only this probe's channel.
						this.m_probeImpedance[i] = m_BBIQSignalRoute.InputImpedance[i];
					}

					// get the input impedance. currently a selectable impedance is only valid
					// for the I/.I or Q/.Q ports therfore we need to ignore the requested impedance
					// from the porbe and take first match
					this.m_probeImpedance[channel] = MapDoubleToImpedance(m_ProbeCalFile.GetUserProbeImpedance(probeParameters));

					// reset the input routing
					m_BBIQSignalRoute.SetupInputSignalRoute(m_BBIQSignalRoute.InputMode, m_BBIQSignalRoute.InputConfiguration, this.m_probeImpedance);

					// use the probe info from the cal file to fill the Probe structure
					this.m_ConnectedProbesPerInputPort[(int)inputPort] = new Probe(
						probeParameters, // key
						probeId, // ProbeId
						probeModel,			// ProbeModel
						probeSerialNumber,	// ProbeSerialNumber
						m_ProbeCalFile.GetNominalProbeAttenuation(probeId, probeModel),
						m_ProbeCalFile.GetUserProbeAttenuation(probeParameters),			// Attenuation
						m_ProbeCalFile.GetUserProbeCoupling(probeParameters),			// Coupling
						m_ProbeCalFile.GetUserProbeDifferential(probeParameters),		// Differential
						m_ProbeCalFile.GetUserProbeImpedance(probeParameters),			// ImpedancePerInput
						(m_ProbeCalFile.GetMeasuredProbeOffsetDac(probeParameters) == -99999999) ? false : true,		// OffsetEnabled
						0, // OffsetSlows, ignored at the time being
						m_ProbeCalFile.GetUserProbeCalibrated(probeParameters),		// Calibrated
						m_ProbeCalFile.GetUserProbeDescription(probeParameters)		// ProbeDescription
						);
				}
				// mark values as probe connected
				probesUpdated = true;
			}
			return probesUpdated;
		}

		public override void AttenuationSetup(int index,
			double attenuation)
		{
			// check if the attenuation values change and are changed in the file
			if (m_ConnectedProbesPerInputPort[index] != null
				&& m_ConnectedProbesPerInputPort[index].Attenuation != attenuation)
			{
				// update the values in both the main structures
				m_ConnectedProbesPerInputPort[index].Attenuation = attenuation;
				m_ProbeCalFile.SetUserProbeAttenuation
					(m_ConnectedProbesPerInputPort[index].Key, attenuation);
			}
		}

		public override void CouplingSetup(int index,
			ProbeCouplingEnum coupling)
		{
			// if there is not probe and the coupling is not default, fail silently
			if (m_ConnectedProbesPerInputPort[index] != null
				&& !m_ConnectedProbesPerInputPort[index].Coupling.Equals(ProbeCouplingEnum.Default_Coupling.ToString()))
			{
				// check if the coupling values change and are changed in the file
				if (coupling.ToString() != m_ConnectedProbesPerInputPort[index].Coupling)
				{
					// the string is updated regardless if the control values are
					// valid
					string couplingCurrent = coupling.ToString();
					m_ConnectedProbesPerInputPort[index].Coupling = couplingCurrent;
					m_ProbeCalFile.SetUserProbeCoupling
						(m_ConnectedProbesPerInputPort[index].Key, couplingCurrent);

					// values as per the bitfile update notes
					int clockTrue = 1;
					int clockFalse = 1;
					// this doesn't adhere to the UI function handler in any way
					switch (coupling)
					{
						case ProbeCouplingEnum.AC_Coupling:
							clockTrue = 0;
							clockFalse = 1;
							break;

						case ProbeCouplingEnum.DC_Coupling:
							clockTrue = 0;
							clockFalse = 0;
							break;
					}

					switch (index)
					{
						case 0:
						case 1:
							if (IProbeClockLatch != null && IProbeClockLatch.Bound &&
								IProbeDataLatch != null && IProbeDataLatch.Bound)
							{
								// The clock is driven low, data is presented, then the clock is
								// set to its final level. The value is latched on that edge, so
								// the order must stay.
								IProbeClockLatch.Set(0);
								IProbeDataLatch.Set(clockTrue);
								IProbeClockLatch.Set(clockFalse);
							}
							break;

						case 2:
						case 3:
							if (QProbeClockLatch != null && QProbeClockLatch.Bound &&
								QProbeDataLatch != null && QProbeDataLatch.Bound)
							{
								QProbeClockLatch.Set(0);
								QProbeDataLatch.Set(clockTrue);
								QProbeClockLatch.Set(clockFalse);
							}
							break;
					}
				}
			}
		}

		public override void OffsetSetup(int index, double offset)
		{
			// check if the Offset has changed
			if (m_ConnectedProbesPerInputPort[index] != null
				&& m_ConnectedProbesPerInputPort[index].OffsetEnabled)
			{
				m_ConnectedProbesPerInputPort[index].Offset = offset;
				// no need to save the offset since it is a precal value
			}
		}

		public override void OffsetSetup(int index, double gain, double impedance)
		{
			// check if the Offset has changed
			if (m_ConnectedProbesPerInputPort[index] != null
				&& m_ConnectedProbesPerInputPort[index].OffsetEnabled)
			{
				ProbeParameters probeParameters = ProbeCalFile.BuildCalProbeKeyParameters(
					m_ConnectedProbesPerInputPort[index].Id,
					m_ConnectedProbesPerInputPort[index].Model,
					m_ConnectedProbesPerInputPort[index].SerialNumber,
					index,
					impedance,
					gain);

				SetupProbeOffsetHW(index, m_ConnectedProbesPerInputPort[index].Offset,
					m_ProbeCalFile.GetMeasuredProbeOffsetDac(probeParameters));

				if (m_ConnectedProbesPerInputPort[index].Id == sm_ProbeID_1153A)
				{ 
					double offset_1153A = GetProbeMeasuredOffset_1153A(index, impedance, gain);
					switch (index)
					{
						case 0:
						case 1:
							if (this.m_BBIQIVoltOffsetDac != null && this.m_ReceiverApi != null && this.m_ReceiverApi.ReceiverApi != null)
							{
								// For the 1153A probe the voltage offset DAC is zeroed, and the
								// offset is applied in the receiver calibration instead: the
								// negated measured offset plus 0.0013.
								m_BBIQIVoltOffsetDac.CurrentDacValue = 0;
								(this.m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).DCOffsetI = (-1) * offset_1153A + sm_1153A_OffsetFactor;
							}
							break;

						case 2:
						case 3:
							if (this.m_BBIQQVoltOffsetDac != null && this.m_ReceiverApi != null && this.m_ReceiverApi.ReceiverApi != null)
							{
								m_BBIQQVoltOffsetDac.CurrentDacValue = 0;
								(this.m_ReceiverApi.ReceiverApi.Calibration as BbiqCalibration).DCOffsetQ = (-1) * offset_1153A + sm_1153A_OffsetFactor;
							}
							break;
					}
				}
			}
		}

		public override void MeasuredOffsetSetup(int index, double gain, double impedance, int measuredOffsetDac)
		{
			// check if the Offset has changed
			if (m_ConnectedProbesPerInputPort[index] != null
				&& m_ConnectedProbesPerInputPort[index].OffsetEnabled) 
			{
                ProbeParameters probeParameters = ProbeCalFile.BuildCalProbeKeyParameters(
					m_ConnectedProbesPerInputPort[index].Id,
					m_ConnectedProbesPerInputPort[index].Model,
					m_ConnectedProbesPerInputPort[index].SerialNumber,
					index,
					impedance,
					gain);
				
				// only save the default when not using 1153A, 
				// because 1153A uses a different offset mechanism using the voltage offset DACs
				if (m_ConnectedProbesPerInputPort[index].Id != sm_ProbeID_1153A)
                {
    				m_ProbeCalFile.SetMeasuredProbeOffsetDac(probeParameters, measuredOffsetDac);
                }
			}
		}

		public override double GetOffsetSlope(int index)
		{
			double slope = 0;

			// check if the Offset has changed
			if (m_ConnectedProbesPerInputPort[index] != null
				&& m_ConnectedProbesPerInputPort[index].OffsetEnabled)
			{
				ProbeParameters probeParameters = ProbeCalFile.BuildProbeKeyParameters(
					m_ConnectedProbesPerInputPort[index].Id,
					m_ConnectedProbesPerInputPort[index].Model,
					m_ConnectedProbesPerInputPort[index].SerialNumber,
					index);
				slope = m_ProbeCalFile.GetUserProbeOffsetSlope(probeParameters);
			}
			return slope;
		}

		private void InitializeConnectionStatus()
		{
			// variable used to determine if anything changed
			bool probeChange = false;
			// clear m_probeConnectionStateChange
			System.Array.Clear(m_probeConnectionStateChangePerInput, 0, m_probeConnectionStateChangePerInput.Length);

			for (int index = 0; index < m_probeConnectedPerInput.Length; index++)
			{
				switch (index)
				{
					case 0:
						// check for a probe connected to I port
						m_probeConnectedPerInput[index] = CheckForProbeConnection(IProbeResistorIdLatch);
						break;
					case 1:
						// check for a probe connected to IBar port
						m_probeConnectedPerInput[index] = CheckForProbeConnection(IBarProbeResistorIdLatch);
						break;
					case 2:
						// check for a probe connected to Q port
						m_probeConnectedPerInput[index] = CheckForProbeConnection(QProbeResistorIdLatch);
						break;
					case 3:
						// check for a probe connected to QBar port
						m_probeConnectedPerInput[index] = CheckForProbeConnection(QBarProbeResistorIdLatch);
						break;
				}
				// setup the array of bool that hold the states of the probe connections
				probeChange |= m_probeConnectedPerInput[index];

				// This builds the Probe for each connected port at startup; empty ports are left
				// null.
				UpdateStateAndSetupHW(index);
			}

			// only update if a probe is connected
			if (probeChange && bh != null)
			{
				bh.SetProbeConnectionsChange(m_probeConnectedPerInput, m_probeConnectionStateChangePerInput);
			}
		}

		public virtual void StatusInterrupt(Object obj, EventArgs ev)
		{
			// mask the disable bits
			if (m_SRQnMask != 0)
			{
				uint InterruptsAndFlags = InterruptRegister;
				HandleSRQ(InterruptsAndFlags);
			}
		}

		public void EnableInterrupts()
		{
			if (SRQ_EnableLatch != null && SRQ_EnableLatch.Bound)
			{
				SRQ_EnableLatch.Set(1);
			}
		}

		public void DisableInterrupts()
		{
			if (SRQ_EnableLatch != null && SRQ_EnableLatch.Bound)
			{
				SRQ_EnableLatch.Set(0);
			}
		}

		public virtual void SetupInterruptRegister()
		{
			// clear all interrupts
			InterruptClear = 0;
			// enable only the interrupts the processor should recieve
			InterruptEnableMask |= (uint)(StatusBits.ProbeConnectionChange);
		}

		// NOTES:
		// Interrupt status and correspondant flags status must be hadled with respect to their require sequence
		// if A,B & are bitmasked for interrupt status or status it is important to clear FLAG B
		// before clearing FLAG A. This avoids the possibility that Interrupt Status A will not clear because 
		// while clearing it FLAG B changes.

		// SRQ values are ANDed with the mask to detect only those signals
		// that are make that condition.
		private void HandleSRQ(uint SRQstatus)
		{
			// only handle a status with the SRQ flag set
			if ((SRQstatus & (uint)StatusBitsEnable.SRQEnable) != 0)
			{
				// disable interrupts while handling the request
				if (SRQ_EnableLatch != null && SRQ_EnableLatch.Bound)
				{
					SRQ_EnableLatch.Set(0);
				}
				// keep only the enabled interrupts
				SRQstatus &= m_SRQnMask;

				// did a Probe connection change during the last timed status
				if ((SRQstatus & (uint)StatusBits.ProbeConnectionChange) != 0)
				{
					bool probeChange = false;

					// setup the routing map
					System.Array.Clear(m_probeConnectionStateChangePerInput, 0, m_probeConnectionStateChangePerInput.Length);

					// check for a probe connected to I port
					probeChange |= SetupProbeConnectionState(SRQstatus, IProbeResistorIdLatch, StatusBits.IProbeConnectionChange, 0);
					// check for a probe connected to IBar port
					probeChange |= SetupProbeConnectionState(SRQstatus, IBarProbeResistorIdLatch, StatusBits.IBarProbeConnectionChange, 1);
					// check for a probe connected to Q port
					probeChange |= SetupProbeConnectionState(SRQstatus, QProbeResistorIdLatch, StatusBits.QProbeConnectionChange, 2);
					// check for a probe connected to QBar port
					probeChange |= SetupProbeConnectionState(SRQstatus, QBarProbeResistorIdLatch, StatusBits.QBarProbeConnectionChange, 3);

					if (probeChange && bh != null)
					{
						// setup the connection message for the UI
						this.bh.SetProbeConnectionsChange(this.m_probeConnectedPerInput, this.m_probeConnectionStateChangePerInput);
					}

					// Enable Interrupts
					InterruptEnableMask = InterruptEnableMask;
				}
			}
		}

		// checkForProbeConnection
		// this method checks the latch that indicates which channel(s) has (have) 
		// a probe connected to it
		private bool CheckForProbeConnection(ManagedLatch probeResistorIdLatch)
		{
			// connection status
			bool probeConnected = false;

			// this function assumes that the id will be within the 8 upper bits of
			// the 32 bit latch as indicated by the id_ProbeResistorLatch register in the FPGA
			int probeId = CheckProbeId(probeResistorIdLatch);

			// ignore ground assume no probe is connected
			if (probeId != m_probeDisconnectedID)
			{
				probeConnected = true;
			}

			return probeConnected;
		}

		// checkProbeConnection
		// reads the ProbeIdLatch bound to the latch in HW that reads the 
		// resistor on the voltage divider
		private int CheckProbeId(ManagedLatch probeResistorIdLatch)
		{
			// default is no probe
			int probeID = m_probeDisconnectedID;

			if (probeResistorIdLatch != null && probeResistorIdLatch.Bound)
			{
				// read the probe connection status bits
				probeResistorIdLatch.Get(ref probeID);
				// read again after a short delay
				SystemTimer.Tarry(0.1);
				probeResistorIdLatch.Get(ref probeID);
			}

			return probeID;
		}

		private bool SetupProbeConnectionState(uint SRQstatus, ManagedLatch probeResistorIdLatch, StatusBits bitMask, int index)
		{
			// There was an interrupt for this channel
			bool probeChange = false;

			// is bit mask set
			if ((SRQstatus & (uint)bitMask) != 0)
			{
				// Check I probe is still connected
				bool previousConnection = this.m_probeConnectedPerInput[index];
				this.m_probeConnectedPerInput[index] = CheckForProbeConnection(probeResistorIdLatch);
				// if the probe was disconnected clear the state variable
				if (!this.m_probeConnectedPerInput[index])
				{
					// A disconnected port drops its Probe, so the next UpdateStateAndSetupHW for
					// that port rebuilds it from the cal file.
					this.m_ConnectedProbesPerInputPort[index] = null;
				}
				// Setup the connection message for the UI
				this.m_probeConnectionStateChangePerInput[index] = (previousConnection) == m_probeConnectedPerInput[index] ? false : true;
				// indicate a change occurred
				probeChange = true;
			}

			return probeChange;
		}

		// This routine attempts to get the model and serial number from the EEPROM
		// of the smart oscilloscope probe.
		private bool GetProbeModelAndSerialNumberFromEeprom(ManagedLatch probeDataLatch, ref String model, ref String serial)
		{
			int probeModelStartIndex = 0;
			int probeSerialNumberStartIndex = 0;
			bool smartProbe = false;
			// do we have a smart probe and which range setting.
			String eepromProbeString = GetProbeEepromString(probeDataLatch, m_probeEepromSmartCheckStart);

			// Only an EEPROM that reads "Smart Probe" at the check address is parsed further.
			// Otherwise model and serial keep the caller's defaults.
			if (eepromProbeString.Equals("Smart Probe"))
			{
				int rangeSetting = 0;
				ProbeEepromAddressLatch.Set(m_probeEepromSelectedRangeStart);
				probeDataLatch.Get(ref rangeSetting);
				// get the module number and serial number of the smart oscilloscope probe
				switch (rangeSetting)
				{
					case m_probeEepromRange1:
						probeModelStartIndex = m_probeEepromRange1ModelStart;
						probeSerialNumberStartIndex = m_probeEepromRange1SerialNumberStart;
						break;
					case m_probeEepromRange2:
						probeModelStartIndex = m_probeEepromRange2ModelStart;
						probeSerialNumberStartIndex = m_probeEepromRange2SerialNumberStart;
						break;
				}
				// don't return if this fails to get the model or serial number
				if (rangeSetting == m_probeEepromRange1
					||
					rangeSetting == m_probeEepromRange2)
				{
					// get the probe model number and serial number from the EEPROM locations pointed to
					// scan for null termination of these strings and return them in string format
					model = GetProbeEepromString(probeDataLatch, probeModelStartIndex);
					serial = GetProbeEepromString(probeDataLatch, probeSerialNumberStartIndex);
					smartProbe = true;
				}
			}
			return smartProbe;
		}

		private string GetProbeEepromString(ManagedLatch probeDataLatch, Int32 startIndex)
		{
			int maxEeepromIndex = 0x800;
			byte data = 0;
			int currentIndex = startIndex;
			StringBuilder probeString = new StringBuilder();
			// get the eeprom string
			do
			{
				ProbeEepromAddressLatch.Set(currentIndex);
				probeDataLatch.Get(ref data);
				// check for end of 0 filled string
				if (data == 0)
				{
					break;
				}
				else
				{
					probeString.Append((char)data);
					currentIndex++;
				}
			}
			while (currentIndex <= maxEeepromIndex);

			return probeString.ToString();
		}

		private InputImpedanceEnum MapDoubleToImpedance(double arg)
		{
			InputImpedanceEnum imp = default(InputImpedanceEnum);
			// Only exactly 1e6 maps to Imp_1M2; every other value maps to the enum default.
			if (arg == 1E6)
			{
				imp = InputImpedanceEnum.Imp_1M2;
			}
			return imp;
		}

		private void SetupProbeOffsetHW(int index, double offset, int measuredOffsetDac)
		{
			// check if the Offset has changed
			if (m_ConnectedProbesPerInputPort[index] != null
				&& m_ConnectedProbesPerInputPort[index].OffsetEnabled)
			{
				double slope = m_ProbeCalFile.GetUserProbeOffsetSlope(
					m_ConnectedProbesPerInputPort[index].Key);

				// The DAC value is the calibrated zero minus offset times the user slope. For
				// example, measured 32768, offset 2.0 and slope 100 give 32568. The cast truncates
				// toward zero.
				int offsetDac = measuredOffsetDac - (int)(offset * slope);
				switch (index)
				{
					case 0:	// I
					case 1:	// I-Bar
						if (m_BBIQIProbeOffsetDac != null)
						{
							m_BBIQIProbeOffsetDac.CurrentDacValue = offsetDac;
						}
						break;
					case 2: // Q
					case 3:	// Q-Bar
						if (m_BBIQQProbeOffsetDac != null)
						{
							m_BBIQQProbeOffsetDac.CurrentDacValue = offsetDac;
						}
						break;
				}
			}
		}

        public override void AddUnidentifiedProbe(int index)
        {
            // An unidentified probe is keyed with id 255, model "None" and serial "0". Nothing is
            // created unless the cal file has a record for that key.
            ProbeParameters probeParameters = m_ProbeCalFile.GetUserProbeInfo(
					m_probeDisconnectedID, "None", "0", (int)index);
            
				// if a probe was found in the cal file
				if (probeParameters != null)
				{
					// use the probe info from the cal file to fill the Probe structure
                    this.m_ConnectedProbesPerInputPort[index] = new Probe(
                        probeParameters, // key
                        m_probeDisconnectedID, // ProbeId
                        m_ProbeCalFile.GetUserProbeModel(probeParameters), // ProbeModel
                        m_ProbeCalFile.GetUserProbeSerialNumber(probeParameters), // ProbeSerialNumber
                        m_ProbeCalFile.GetNominalProbeAttenuation(m_probeDisconnectedID, "None"),
                        m_ProbeCalFile.GetUserProbeAttenuation(probeParameters),			// Attenuation
                        m_ProbeCalFile.GetUserProbeCoupling(probeParameters),			// Coupling
						m_ProbeCalFile.GetUserProbeDifferential(probeParameters),		// Differential
						m_ProbeCalFile.GetUserProbeImpedance(probeParameters),			// ImpedancePerInput
						false,		// OffsetEnabled
						0, // OffsetSlows, ignored at the time being
						m_ProbeCalFile.GetUserProbeCalibrated(probeParameters),		// Calibrated
						m_ProbeCalFile.GetUserProbeDescription(probeParameters)		// ProbeDescription
						);
                    
                    // Update the UI
                    bool probeChange = this.m_probeConnectedPerInput[index];
                    // The port is forced to connected even if its resistor reads 255, and the UI
                    // hears of it only when the state changed.
                    this.m_probeConnectedPerInput[index] = true;
                    this.m_probeConnectionStateChangePerInput[index] = (probeChange) == m_probeConnectedPerInput[index] ? false : true;
                    
                    if (this.m_probeConnectionStateChangePerInput[index] && bh != null)
                    {
                        // setup the connection message for the UI
                        this.bh.SetProbeConnectionsChange(this.m_probeConnectedPerInput, this.m_probeConnectionStateChangePerInput);
                    }
                }
        }

		public override void StoreBasicProbeData(int index)	
		{              
			// check if the attenuation values change and are changed in the file
			if (m_ConnectedProbesPerInputPort[index] != null)
			{
                try
                {
                    ProbeParameters probeKey = ProbeCalFile.BuildProbeKeyParameters(
                        m_ConnectedProbesPerInputPort[index].Id,    // probeId 
                        m_ConnectedProbesPerInputPort[index].Model, // probeModel  
                        m_ConnectedProbesPerInputPort[index].SerialNumber, // probeSerialNumber
                        index                                               // inputPort
                        );
                       
                    ProbeRow[] pr = m_ProbeCalFile.GetProbeRows(probeKey);

                    // The same placeholder rule as calibration storage applies here: a lone -1 row
                    // is filled in. In every other case each matching row is rewritten as is.
                    if ((pr.Length == 1) && (pr[0].ProbeID == -1))
                    {
                        // a disconnected probe without any of its information
                        ProbeRow p = pr[0];
                        p.Attenuation = m_ConnectedProbesPerInputPort[index].Attenuation;
                        p.Calibrated = m_ConnectedProbesPerInputPort[index].Calibrated; // caliobration date     
                        p.Coupling = m_ConnectedProbesPerInputPort[index].Coupling;	    // coupling
                        p.Description = m_ConnectedProbesPerInputPort[index].Description;	// description
                        p.Differential = m_ConnectedProbesPerInputPort[index].Differential;    // differential?

                        // The gain is fixed at 1 for the basic record; calibration rows carry the
                        // real gain.
                        p.Gain = 1; // non-diferential probes only              
                        p.Impedance = m_ConnectedProbesPerInputPort[index].Impedance; // impedance
                        p.InputPort = index;
                        p.ProbeID = m_ConnectedProbesPerInputPort[index].Id;
                        p.ProbeModel = m_ConnectedProbesPerInputPort[index].Model;
                        p.ProbeSerialNumber = m_ConnectedProbesPerInputPort[index].SerialNumber;
                        if (m_ConnectedProbesPerInputPort[index].OffsetEnabled)
                        {
                            // 32768 is the mid-scale DAC value, the same one Init writes (0x8000).
                            p.MeasuredOffsetDac = 32768; // offset value
                        }
                        else
                        {
                            p.MeasuredOffsetDac = -99999999;
                        }

                        m_ProbeCalFile.writeBasicProbesDataToDisk(p);
                    }
                    else
                    {
                        for (int i = 0; i < pr.Length; i++)
                        {
                            m_ProbeCalFile.writeBasicProbesDataToDisk(pr[i]);
                        }
                    }
                }
                catch
                {
                    // raise only to calling user.
                    throw;
                }
			}
		}

		public override void StoreCalibrationData(int index, double impedance, double gain, StepCalResult calResults, int measuredOffsetDac, double calibrationDate, double probeMeasOffset_1153A)
		{
			// check if the attenuation values change and are changed in the file
			if (m_ConnectedProbesPerInputPort[index] != null)
			{
                ProbeRow probeRow = null;
                
                // Check that a vaild signal route has been acquired from the BBIQRouteSetting
                // should silently fail if cal data is attempted to be stored with no probe present

                try
                {
                    ProbeParameters probeKey = ProbeCalFile.BuildCalProbeKeyParameters(
                        m_ConnectedProbesPerInputPort[index].Id,    // probeId 
                        m_ConnectedProbesPerInputPort[index].Model, // probeModel  
                        m_ConnectedProbesPerInputPort[index].SerialNumber, // probeSerialNumber
                        index, // inputPort
                        impedance,	// impedance
                        gain);	// gain

                    ProbeRow[] pr = m_ProbeCalFile.GetProbeRows(probeKey);

                    // there is no match of this key in the ProbeCal file.
                    // probeId, model, serialnumber and inputport
                    // (inputPort only check if marked as Default (-1) as setup in the
                    //  basic probe setup)
                    if ((pr.Length == 1) && (pr[0].ProbeID == -1))
                    {
                        // a disconnected probe without any of its information
                        probeRow = pr[0];
                        pr[0].Attenuation = this.m_ConnectedProbesPerInputPort[index].Attenuation;
                        pr[0].Calibrated = calibrationDate;
                        pr[0].Coupling = this.m_ConnectedProbesPerInputPort[index].Coupling;	    // coupling
                        pr[0].Description = this.m_ConnectedProbesPerInputPort[index].Description;	// description
                        pr[0].Differential = this.m_ConnectedProbesPerInputPort[index].Differential;    // differential?
                        pr[0].Gain = gain; // non-diferential probes only              
                        pr[0].Impedance = impedance; // impedance
                        pr[0].InputPort = index;
                        pr[0].ProbeID = m_ConnectedProbesPerInputPort[index].Id;
                        pr[0].ProbeModel = m_ConnectedProbesPerInputPort[index].Model;
                        pr[0].ProbeSerialNumber = m_ConnectedProbesPerInputPort[index].SerialNumber;
                        pr[0].OffsetSlope = m_ProbeCalFile.GetUserProbeOffsetSlope(ProbeCalFile.BuildProbeKeyParameters(
                            m_ConnectedProbesPerInputPort[index].Id,
                            m_ConnectedProbesPerInputPort[index].Model,
                            m_ConnectedProbesPerInputPort[index].SerialNumber,
                            index));
                        if (m_ConnectedProbesPerInputPort[index].OffsetEnabled)
                        {
                            pr[0].MeasuredOffsetDac = measuredOffsetDac; // offset value
                        }
                        else
                        {
                            pr[0].MeasuredOffsetDac = -99999999; 
                        }
                    }
                    // there is a probe to be updated
                    else if (pr.Length == 1)
                    {
                        probeRow = pr[0];
                        m_ProbeCalFile.SetUserProbeCalibrated(probeKey, calibrationDate);
                        if (m_ConnectedProbesPerInputPort[index].OffsetEnabled)
                        {
                            m_ProbeCalFile.SetMeasuredProbeOffsetDac(probeKey, measuredOffsetDac);
                        }
                        else
                        {
                            m_ProbeCalFile.SetMeasuredProbeOffsetDac(probeKey, -99999999);
                        }
                    }

                    // store the cal values for a new or existing probe
                    if (probeRow != null)
                    {
                        // update the main structure
                        this.m_ConnectedProbesPerInputPort[index].Calibrated = calibrationDate;

                        // write the values from the lib calls.
                        for (int i = 0; i < (calResults.Coefficients.Length + m_extraValuesInFilterCoeffCalFiles); i++)
                        {
                            double coefficient = 0;
                            if (i == calResults.Coefficients.Length)
                            {
                                coefficient = calResults.StepMagnitude;
                                m_stepMagnitudeGainCalFileIndex = i;
                            }
                            else if (i == calResults.Coefficients.Length + 1)
                            {
                                coefficient = calResults.Delay;
                                m_filterCoefficientDelayCalFileIndex = i;
                            }
                            else if (i == calResults.Coefficients.Length + 2)
                            {
                                coefficient = probeMeasOffset_1153A;
                                m_probe_1153AMeasuredOffsetCalFileIndex = i;
                            }
                            else
                            {
                                coefficient = calResults.Coefficients[i];
                            }
                            m_ProbeCalFile[probeKey, i] = coefficient;
                        }
                        // store the data on file
                        if (this.m_ConnectedProbesPerInputPort[index].Id != m_probeDisconnectedID)
                        {
                            m_ProbeCalFile.writeProbesDataToDisk(probeRow);
                        }
                    }
                }
                catch
                {
                    // raise only to calling user
                    throw;
                }
			}
		}

		public override void ClearCalibrationData(int index)
		{
			ProbeParameters key = null;
			ProbeRow[] probeRows = null;
			// get the probe key
			if (m_ConnectedProbesPerInputPort[index] != null)
			{
				// clear the calibration date
				m_ProbeCalFile.SetUserProbeCalibrated(m_ConnectedProbesPerInputPort[index].Key, 0);
				m_ConnectedProbesPerInputPort[index].Calibrated = 0;

				key = ProbeCalFile.BuildProbeKeyParameters(
					m_ConnectedProbesPerInputPort[index].Id,
					m_ConnectedProbesPerInputPort[index].Model,
					m_ConnectedProbesPerInputPort[index].SerialNumber,
					index);
				// get the matching probe records
				probeRows = m_ProbeCalFile.GetProbeRows(key);
			}
			// if the key is unassigned use the input port to get the matching probe records
			else
			{
				// With no Probe on the port, every record stored for the port is cleared.
				probeRows = m_ProbeCalFile.GetProbeRowsForPort(index);
			}
			// any probe records?
			if (probeRows.Length > 0)
			{
				// remove all the filter correction filter coefficient rows
				for (int row = 0; row < probeRows.Length; row++)
				{
					ProbeRow pr = probeRows[row];
					if (pr != null)
					{
						// ensure the filter is valid
						System.Data.Objects.DataClasses.EntityCollection<ProbeCorrectionFilterCoeffsValue> filterEntities =
							pr.ProbeCorrectionFilterCoeffsValues;
						if (filterEntities != null)
						{
							// only applied to retrieved results
							ProbeCorrectionFilterCoeffsValue[] filterEntitiesArray = filterEntities.ToArray();
							// remove each entity
							for (int i = 0; i < filterEntitiesArray.Length; i++)
							{
								filterEntities.Remove(filterEntitiesArray[i]);
							}
						}
					}
					// do not write to data file if "disconnected" probe
					if (m_ConnectedProbesPerInputPort[index] == null
						||
						(m_ConnectedProbesPerInputPort[index] != null && m_ConnectedProbesPerInputPort[index].Id != m_probeDisconnectedID))
					{
						// update the probe data
						m_ProbeCalFile.writeProbesDataToDisk(pr);
					}
				}
				// An unidentified probe exists only through its calibration. Clearing it removes
				// the Probe, marks the port disconnected and tells the UI if that changed.
				if (m_ConnectedProbesPerInputPort[index] != null
					&& m_ConnectedProbesPerInputPort[index].Id == m_probeDisconnectedID)
				{
					m_ConnectedProbesPerInputPort[index] = null;
					bool probeChange = this.m_probeConnectedPerInput[index];
					this.m_probeConnectedPerInput[index] = false;
					this.m_probeConnectionStateChangePerInput[index] = 
						probeChange == m_probeConnectedPerInput[index] ? false : true;
					
					if (this.m_probeConnectionStateChangePerInput[index] && bh != null)
					{
						// setup the connection message for the UI
						this.bh.SetProbeConnectionsChange(this.m_probeConnectedPerInput, this.m_probeConnectionStateChangePerInput);
					}
				}
			}
		}

		public override double[] GetCalibrationData(int index, double impedance, double gain)
		{
			// this function should never be called if a cal was never done.
			double[] coefficientValues = null;
			// get coefficient values
			if (m_ConnectedProbesPerInputPort[index] != null && m_ConnectedProbesPerInputPort[index].Calibrated != 0)
			{
				ProbeParameters probeParameters = ProbeCalFile.BuildCalProbeKeyParameters(
					m_ConnectedProbesPerInputPort[index].Id, // probeId
					m_ConnectedProbesPerInputPort[index].Model, // probeModel
					m_ConnectedProbesPerInputPort[index].SerialNumber, // probeSerialNumber
					index, // inputPort
					impedance, // impedance
					gain // gain
					);

				//get the coefficient indices if the input port is active
				List<int> indices = m_ProbeCalFile.GetCoefficientIndices(probeParameters);
				// if the indices exist use them to query the coefficient array
				if (indices != null)
				{
					// only return the filter values, not the ProbeCorrectionFilterCoeffsValue
					coefficientValues = new double[indices.Count - m_extraValuesInFilterCoeffCalFiles];

					for (int i = 0; i < indices.Count; i++)
					{
						int index_1 = indices[i];
						// make sure that there are no indexing errors
						if (index_1 >= 0 && index_1 < coefficientValues.Length)
						{
							coefficientValues[index_1] = m_ProbeCalFile[probeParameters, index_1];
						}
					}
				}
			}
			return coefficientValues;
		}

		public override void StoreCableCalStepMagnitude(int hashKey, double stepMagnitude)
		{
			// Each path key keeps only its most recent step magnitude.
			if (m_stepMagnitudePerPathHT.Contains(hashKey))
			{
				// get the data
				// add the new data replacing the last test
				m_stepMagnitudePerPathHT[hashKey] = stepMagnitude;
			}
			else
			{
				m_stepMagnitudePerPathHT.Add(hashKey, stepMagnitude);
			}
		}

		public override double GetProbeGainCompensation(int index, double impedance, double gain, int hashKey)
		{
			// Default value
			double gainCompensation = 1.0;

			// the structures are initialized to NULL on startup so no issues
			// if there is not probe
			double bbAttenLinear = gain;
			int bbAttenHashKey = hashKey;

			if (m_ConnectedProbesPerInputPort[index] != null)
			{
				// save the attenuation value
				gainCompensation = m_ConnectedProbesPerInputPort[index].Attenuation;
				// with 1 MOhm impedance assume that a probe exists and that therefore the gain must be 4.
				if (impedance == 1E6)
				{
					bbAttenLinear = 4.0;
					// get the input mode
					if (m_BBIQSignalRoute != null)
					{
						bbAttenHashKey = m_BBIQSignalRoute.GenerateHashKey((BBIQSignalRouteEnums.BBIQInputEnum)index,
							InputImpedanceEnum.Imp_1M2,
                            bbAttenLinear);
					}
				}

				ProbeParameters probeParameters = ProbeCalFile.BuildCalProbeKeyParameters(
					 m_ConnectedProbesPerInputPort[index].Id, // probeId
					 m_ConnectedProbesPerInputPort[index].Model, // probeModel
					 m_ConnectedProbesPerInputPort[index].SerialNumber, // probeSerialnumber
					 (int)index, // inputPort
					 impedance, // impedance 
					 bbAttenLinear // gain
					 );

				//get the coefficient indices if the input port is active
				List<int> indices = m_ProbeCalFile.GetCoefficientIndices(probeParameters);
				// if the indices exist and contains the step magnitude then use index to query the coefficient array
				if (indices != null && indices.Contains(m_stepMagnitudeGainCalFileIndex))
				{
					// pull the new cal file value
					double stepFileValue = m_ProbeCalFile[probeParameters, m_stepMagnitudeGainCalFileIndex];
					// retrieve the cable cal value
					if (m_stepMagnitudePerPathHT.Contains(bbAttenHashKey))
					{
						double stepCableValue = (double)m_stepMagnitudePerPathHT[bbAttenHashKey];
						// update hten Probe Attenuation -> add the new step, remove old one
						// and remove the nominal attenuation added by the hardware
						gainCompensation *= (stepCableValue / stepFileValue) / m_ConnectedProbesPerInputPort[index].NominalAttenuation;
					}
				}
			}
			return gainCompensation;
		}

		public override double GetProbeCorrectionFilterDelay(int index, double impedance, double gain)
		{
			// Default value
			double delayValue = 128.0;

			// the structures are initialized to NULL on startup so no issues
			// if there is not probe
			if (m_ConnectedProbesPerInputPort[index] != null
				&& m_ConnectedProbesPerInputPort[index].Calibrated != 0)
			{
				ProbeParameters probeParameters = ProbeCalFile.BuildCalProbeKeyParameters(
					 m_ConnectedProbesPerInputPort[index].Id, // probeId
					 m_ConnectedProbesPerInputPort[index].Model, // probeModel
					 m_ConnectedProbesPerInputPort[index].SerialNumber, // probeSerialnumber
					 (int)index, // inputPort
					 impedance, // impedance 
					 gain // gain
					 );

				//get the coefficient indices if the input port is active
				List<int> indices = m_ProbeCalFile.GetCoefficientIndices(probeParameters);
				// if the indices exist and contains the delay then use index to query the coefficient array
				if (indices != null && indices.Contains(m_filterCoefficientDelayCalFileIndex))
				{
					delayValue = m_ProbeCalFile[probeParameters, m_filterCoefficientDelayCalFileIndex];
				}
			}
			return delayValue;
		}

		public override void ResetProbeMeasuredOffset_1153A(int index, double impedance, double gain)
		{
			// if any of this conditions are not met, this function is irrelevant.
			if (m_ConnectedProbesPerInputPort[index] != null &&
				m_ConnectedProbesPerInputPort[index].Calibrated != 0 &&
				m_ConnectedProbesPerInputPort[index].Id == sm_ProbeID_1153A)
			{
				ProbeParameters probeParameters = ProbeCalFile.BuildCalProbeKeyParameters(
					m_ConnectedProbesPerInputPort[index].Id, // probeId
					m_ConnectedProbesPerInputPort[index].Model, // probeModel
					m_ConnectedProbesPerInputPort[index].SerialNumber, // probeSerialnumber
					(int)index, // inputPort
					impedance, // impedance 
					gain // gain
					);

				// get the coefficient indices if the input port is active
				List<int> indices = m_ProbeCalFile.GetCoefficientIndices(probeParameters);
				// if the indices exist and the measuredOffset_1153A is among them then use index to query the coefficient array
				if (indices != null && indices.Contains(m_probe_1153AMeasuredOffsetCalFileIndex))
				{
					// The stored 1153A offset is zeroed only in memory; this does not write it to
					// disk.
					m_ProbeCalFile[probeParameters, m_probe_1153AMeasuredOffsetCalFileIndex] = 0;
				}
			}
		}

		public override double GetProbeMeasuredOffset_1153A(int index, double impedance, double gain)
		{
			// Default value
			double offsetValue = 0.0;

			// the structures are initialized to NULL on startup so no issues
			// if there is not probe
			if (m_ConnectedProbesPerInputPort[index] != null
				&& m_ConnectedProbesPerInputPort[index].Calibrated != 0
				&& m_ConnectedProbesPerInputPort[index].Id == sm_ProbeID_1153A)
			{
				ProbeParameters probeParameters = ProbeCalFile.BuildCalProbeKeyParameters(
					 m_ConnectedProbesPerInputPort[index].Id, // probeId
					 m_ConnectedProbesPerInputPort[index].Model, // probeModel
					 m_ConnectedProbesPerInputPort[index].SerialNumber, // probeSerialnumber
					 (int)index, // inputPort
					 impedance, // impedance 
					 gain // gain
					 );

				//get the coefficient indices if the input port is active
				List<int> indices = m_ProbeCalFile.GetCoefficientIndices(probeParameters);
				// if the indices exist and contains the measured offset then use index to query the coefficient array
				if (indices != null && indices.Contains(m_probe_1153AMeasuredOffsetCalFileIndex))
				{
					// Only a calibrated 1153A probe with a stored offset entry returns a value
					// other than 0.
					offsetValue = m_ProbeCalFile[probeParameters, m_probe_1153AMeasuredOffsetCalFileIndex];
				}
			}
			return offsetValue;
		}
	}
}
