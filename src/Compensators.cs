/*
 * Connects ADC compensation switches to hardware. Most classes here are thin adapters: Bind looks
 * up a shared coefficients compensator by name, and CompensationState reads and writes one flag on
 * it. The powerup compensator works differently. It binds to the ADC, the background calibration
 * compensator and a powerup cal file, and subscribes to the file's ItemChanged in Init. It then
 * sends each changed entry to a register, using the calibrated value when compensation is on and
 * the default value when it is off. Bind must run before Init and before any property is used,
 * since they all dereference the bound fields; Shutdown detaches the handler again.
 */
using System;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
	/// <summary>
	/// Dynamic LC compensator.  
	/// </summary>
	[CompensatorType(CompensatorAttributeType.CompensatorType.AdcCompensator, 
		CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
	public class ManzanitaDynamicLCCompensator : Compensator
	{
		// Coefficients compensator manages our registers
		ManzanitaCoefficientsCompensator m_coeffCompensator = null;

		/// <summary>
		/// Valid only after Bind sets m_coeffCompensator; the flag itself lives on that shared
		/// object, so this class keeps no state of its own.
		/// </summary>
		public override bool CompensationState
		{
			get
			{
				return m_coeffCompensator.DynamicLCCompensationState;
			}
			set
			{
				m_coeffCompensator.DynamicLCCompensationState = value;
			}
		}

		public override void Bind(HardwareManager hwMgr)
		{
			// The as cast leaves the field null when the object found under this name is not a
			// ManzanitaCoefficientsCompensator, and CompensationState then has nothing to forward
			// to.
			m_coeffCompensator = hwMgr.GetHardware("ManzanitaCoefficientsCompensator") as ManzanitaCoefficientsCompensator;
		}
	}

	/// <summary>
	/// The powerup compensator writes the cal file values for flash dither, 
	/// charge compensation adjustment, N-bias bus control and gear.
	/// </summary>
	[CompensatorType(CompensatorAttributeType.CompensatorType.AdcCompensator, 
		CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
	public class ManzanitaPowerupCompensator : Compensator
	{
		/// <summary>
		/// This compensator is bound to these hardware devices.
        /// </summary>
        private ManzanitaAdc m_manzanita = null;
		/// <summary>
		/// Target of the gear setting, which goes to this compensator rather than straight to an
		/// ADC register.
		/// </summary>
		private ManzanitaBackgroundCalibrationCompensator m_bgCompensator = null;

		/// <summary>
		/// Cal file whose entries, addressed by CalFileIndex, supply both the calibrated and the
		/// default register values.
		/// </summary>
		private BasicCalFile m_calFile = null;
		/// <summary>
		/// Values are positions in the cal file: LatOffsetFine is 0, GearDefault is 9, and
		/// CalFileEnd (10) is only the bound of the Synchronize loop, not an entry. After the two
		/// LatOffset entries, each setting has a calibrated entry followed by its default, so
		/// reordering or inserting members moves every later index.
		/// </summary>
		private enum CalFileIndex {
			LatOffsetFine = 0,
			LatOffsetCoarse,
			FlDither,
			FlDitherDefault,
			ChargeCompAdjust,
			ChargeCompAdjustDefault,
			NBiasBusControl,
			NBiasBusControlDefault,
			Gear,
			GearDefault,
			CalFileEnd
			
		}
      
		/// <summary>
		/// The flag decides which half of each calibrated/default pair reaches the hardware.
		/// Setting a new value rewrites all registers through Synchronize; setting the current
		/// value again does nothing.
		/// </summary>
		public override bool CompensationState
		{
			get
			{
				return m_CompensationState;
			}

			set 
			{
				if (m_CompensationState != value)
				{
					m_CompensationState = value;
					Synchronize();
				}
			}
		}

		/// <summary>
		/// Reads and writes go straight to the cal file entry; the getter uses Convert.ToUInt32, so
		/// a stored negative value throws OverflowException when read.
		/// </summary>
		public uint FlDither 
		{
			set 
			{
				m_calFile[(int)CalFileIndex.FlDither] = value;
			}
			get
			{
				return Convert.ToUInt32(m_calFile[(int)CalFileIndex.FlDither]);
			}
		}
		/// <summary>
		/// Default counterpart, applied to the hardware only while compensation is off.
		/// </summary>
		public uint FlDitherDefault 
		{
			set 
			{
				m_calFile[(int)CalFileIndex.FlDitherDefault] = value;
			}
			get
			{
				return Convert.ToUInt32(m_calFile[(int)CalFileIndex.FlDitherDefault]);
			}
		}

		/// <summary>
		/// Same calibrated/default pattern as FlDither, targeting the front end register's
		/// ChargeCompAdj field.
		/// </summary>
		public uint ChargeCompAdjust
		{
			set 
			{
				m_calFile[(int)CalFileIndex.ChargeCompAdjust] = value;
			}
			get
			{
				return Convert.ToUInt32(m_calFile[(int)CalFileIndex.ChargeCompAdjust]);
			}
		}
		public uint ChargeCompAdjustDefault
		{
			set 
			{
				m_calFile[(int)CalFileIndex.ChargeCompAdjustDefault] = value;
			}
			get
			{
				return Convert.ToUInt32(m_calFile[(int)CalFileIndex.ChargeCompAdjustDefault]);
			}
		}

		/// <summary>
		/// Same pattern, targeting NBiasBusControl in AnalogSpare2Register.
		/// </summary>
		public uint NBiasBusControl
		{
			set 
			{
				m_calFile[(int)CalFileIndex.NBiasBusControl] = value;
			}
			get
			{
				return Convert.ToUInt32(m_calFile[(int)CalFileIndex.NBiasBusControl]);
			}
		}
		public uint NBiasBusControlDefault
		{
			set 
			{
				m_calFile[(int)CalFileIndex.NBiasBusControlDefault] = value;
			}
			get
			{
				return Convert.ToUInt32(m_calFile[(int)CalFileIndex.NBiasBusControlDefault]);
			}
		}
		/// <summary>
		/// Stored in the cal file as an int, so the getter converts it back with Convert.ToInt32
		/// and casts it to the enum.
		/// </summary>
		public ManzanitaGear Gear
		{
			set 
			{
				m_calFile[(int)CalFileIndex.Gear] = (int)value;
			}
			get
			{
				return (ManzanitaGear)Convert.ToInt32(m_calFile[(int)CalFileIndex.Gear]);
			}
		}
		public ManzanitaGear GearDefault
		{
			set 
			{
				m_calFile[(int)CalFileIndex.GearDefault] = (int)value;
			}
			get
			{
				return (ManzanitaGear)Convert.ToInt32(m_calFile[(int)CalFileIndex.GearDefault]);
			}
		}

		/// <summary>
		/// Unlike the two as casts, the cast to BasicCalFile throws InvalidCastException when the
		/// factory returns another type, instead of leaving the field null.
		/// </summary>
		public override void Bind(HardwareManager hwMgr)
		{
            m_manzanita = hwMgr.GetHardware("ManzanitaAdc") as ManzanitaAdc;
			m_bgCompensator = hwMgr.GetHardware("ManzanitaBackgroundCalibrationCompensator") as ManzanitaBackgroundCalibrationCompensator;
			m_calFile = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("Aif255AdcPowerup");
		}

		/// <summary>
		/// Needs m_calFile from Bind. Each call adds one more subscription, so a second call would
		/// apply every change twice.
		/// </summary>
		public override void Init()
		{
			// subscribe to changes to our cal files
			m_calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ManzanitaPowerupItemChanged);
		}

		/// <summary>
		/// The cal file outlives this object, so the handler is taken off it again.
		/// </summary>
		public override void Shutdown()
		{
			// Covers Shutdown without a prior Bind. A fresh delegate instance still removes the
			// earlier subscription, because delegates compare equal by target and method.
			if (m_calFile != null)
			{
				m_calFile.ItemChanged -= new BasicCalFile.ItemChangedEventHandler(ManzanitaPowerupItemChanged);
			}
		}

		/// <summary>
		/// Synchronize writes all cal values.  Typically used on powerup, since
		/// the coefficient generation routine will only change those registers in 
		/// PDS mode.
		/// </summary>
		public void Synchronize()
		{
			CalFileIndex ii;

			// Feeds indices 0 through 9 to the same handler the ItemChanged event uses, so powerup
			// and later edits follow the same rules. With compensation on, FlDither,
			// ChargeCompAdjust, NBiasBusControl and Gear reach the hardware and their defaults are
			// ignored; with it off, the reverse.
			for (ii = CalFileIndex.LatOffsetFine; ii < CalFileIndex.CalFileEnd; ii++)
			{
				ManzanitaPowerupItemChanged(this, new CalFileChangedEventArgs((int)ii, m_calFile[(int)ii]));
			}
		}

		private void ManzanitaPowerupItemChanged(object sender, CalFileChangedEventArgs e)
		{
			// The cast does not check the range, so an index outside the enum falls through to the
			// default branch.
			CalFileIndex index = (CalFileIndex)e.Index;
			// The LatOffset entries have no hardware target here and may be negative, so they are
			// skipped before conversion.
			if (index == CalFileIndex.LatOffsetFine || index == CalFileIndex.LatOffsetCoarse)
			{
				return;
			}
			// Every other cal value is converted to uint, including the gear. The gear is cast back
			// to the enum below.
			uint val = Convert.ToUInt32(e.Value);
			int i;

			// Each setting has two cases writing the same target, and the state flag lets only one
			// of them through. Editing a default while compensation is on therefore leaves the
			// hardware alone until the state changes.
			switch (index)
			{
				//
				// Flash dithering
				//
				case CalFileIndex.FlDither:
					if (m_CompensationState)
					{
						// The single dither value goes to every FlIDither item, however many there
						// are.
						for (i = 0; i < m_manzanita.AnalogDACControlRegister.FlIDither.Items.Length; i++)
						{
							m_manzanita.AnalogDACControlRegister.FlIDither.Items[i].Value = val;
						}
                    }
					break;
				case CalFileIndex.FlDitherDefault:
					if (!m_CompensationState)
					{
						for (i = 0; i < m_manzanita.AnalogDACControlRegister.FlIDither.Items.Length; i++)
						{
							m_manzanita.AnalogDACControlRegister.FlIDither.Items[i].Value = val;
						}
                    }
					break;
				
				//
				// ChargeCompAdj (Charge Compensation Adjustment) 
				//
				case CalFileIndex.ChargeCompAdjust:
					if (m_CompensationState)
					{
						m_manzanita.FrontEndRegister.ChargeCompAdj.Value = val;
                    }
					break;
				case CalFileIndex.ChargeCompAdjustDefault:
					if (!m_CompensationState)
					{
						m_manzanita.FrontEndRegister.ChargeCompAdj.Value = val;
					}
					break;
				
				//
				// NBiasBusControl 
				//
				case CalFileIndex.NBiasBusControl:
					if (m_CompensationState)
					{
						m_manzanita.AnalogSpare2Register.NBiasBusControl.Value = val;
                    }
					break;
				case CalFileIndex.NBiasBusControlDefault:
					if (!m_CompensationState)
					{
						m_manzanita.AnalogSpare2Register.NBiasBusControl.Value = val;
					}
					break;
				
					//
					// Gear 
					//
				case CalFileIndex.Gear:
					if (m_CompensationState)
					{
						// The uint is narrowed to int and cast to the enum; a value the enum does
						// not name is still passed on, since C# enum casts do no checking.
						m_bgCompensator.Gear = (ManzanitaGear)(int)val;         
					}
					break;
				case CalFileIndex.GearDefault:
					if (!m_CompensationState)
					{
						m_bgCompensator.Gear = (ManzanitaGear)(int)val;         
					}
					break;
				
				default:
					// Indices that match no case leave the hardware untouched.
					return;
			}
			return;
		}
	}

	/// <summary>
	/// Dynamic RC compensator.  
	/// </summary>
	[CompensatorType(CompensatorAttributeType.CompensatorType.AdcCompensator, 
		CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
	public class ManzanitaRCCoefficientsCompensator : Compensator
	{ 
		// Coefficients compensator manages our registers
		ManzanitaCoefficientsCompensator m_coeffCompensator = null;

		/// <summary>
		/// Forwards to the RC flag of the bound coefficients compensator, as the dynamic LC class
		/// does.
		/// </summary>
		public override bool CompensationState
		{
			get
			{
				return m_coeffCompensator.RCCompensationState;
			}
			set
			{
				m_coeffCompensator.RCCompensationState = value;
			}
		}

		public override void Bind(HardwareManager hwMgr)
		{
			m_coeffCompensator = hwMgr.GetHardware("ManzanitaCoefficientsCompensator") as ManzanitaCoefficientsCompensator;
		}
	}

	/// <summary>
	/// SHF dither compensator.  
	/// </summary>
	[CompensatorType(CompensatorAttributeType.CompensatorType.AdcCompensator, 
		CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
	public class ManzanitaShfDitherCompensator : Compensator
	{
		// Coefficients compensator manages our registers
		ManzanitaCoefficientsCompensator m_coeffCompensator = null;

		/// <summary>
		/// Forwards to the SHF dither flag; like the other adapters it holds no state and needs
		/// Bind first.
		/// </summary>
		public override bool CompensationState
		{
			get
			{
				return m_coeffCompensator.ShfDitherCompensationState;
			}
			set
			{
				m_coeffCompensator.ShfDitherCompensationState = value;
			}
		}

		public override void Bind(HardwareManager hwMgr)
		{
			m_coeffCompensator = hwMgr.GetHardware("ManzanitaCoefficientsCompensator") as ManzanitaCoefficientsCompensator;
		}
	}

	/// <summary>
	/// SHF gain compensator.  
	/// </summary>
	[CompensatorType(CompensatorAttributeType.CompensatorType.AdcCompensator, 
		CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
	public class ManzanitaShfGainCompensator : Compensator
	{
		// Coefficients compensator manages our registers
		ManzanitaCoefficientsCompensator m_coeffCompensator = null;

		/// <summary>
		/// Forwards to the SHF gain flag.
		/// </summary>
		public override bool CompensationState
		{
			get
			{
				return m_coeffCompensator.ShfGainCompensationState;
			}
			set
			{
				m_coeffCompensator.ShfGainCompensationState = value;
			}
		}

		public override void Bind(HardwareManager hwMgr)
		{
			m_coeffCompensator = hwMgr.GetHardware("ManzanitaCoefficientsCompensator") as ManzanitaCoefficientsCompensator;
		}
	}

	/// <summary>
	/// SHF offset compensator.  
	/// </summary>
	[CompensatorType(CompensatorAttributeType.CompensatorType.AdcCompensator, 
		CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
	public class ManzanitaShfOffsetCompensator : Compensator
	{
		// Coefficients compensator manages our registers
		ManzanitaCoefficientsCompensator m_coeffCompensator = null;

		/// <summary>
		/// Forwards to the SHF offset flag.
		/// </summary>
		public override bool CompensationState
		{
			get
			{
				return m_coeffCompensator.ShfOffsetCompensationState;
			}
			set
			{
				m_coeffCompensator.ShfOffsetCompensationState = value;
			}
		}

		public override void Bind(HardwareManager hwMgr)
		{
			m_coeffCompensator = hwMgr.GetHardware("ManzanitaCoefficientsCompensator") as ManzanitaCoefficientsCompensator;
		}
	}
	/// <summary>
	/// SHF timing compensator.  
	/// </summary>
	[CompensatorType(CompensatorAttributeType.CompensatorType.AdcCompensator, 
		CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
	public class ManzanitaShfTimingCompensator : Compensator
	{
		// Coefficients compensator manages our registers
		ManzanitaCoefficientsCompensator m_coeffCompensator = null;

		/// <summary>
		/// Forwards to the SHF timing flag.
		/// </summary>
		public override bool CompensationState
		{
			get
			{
				return m_coeffCompensator.ShfTimingCompensationState;
			}
			set
			{
				m_coeffCompensator.ShfTimingCompensationState = value;
			}
		}

		public override void Bind(HardwareManager hwMgr)
		{
			m_coeffCompensator = hwMgr.GetHardware("ManzanitaCoefficientsCompensator") as ManzanitaCoefficientsCompensator;
		}
	}
	/// <summary>
	/// Static LC compensator.  
	/// </summary>
	[CompensatorType(CompensatorAttributeType.CompensatorType.AdcCompensator, 
		CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
	public class ManzanitaStaticLCCompensator : Compensator
	{
		// Coefficients compensator manages our registers
		ManzanitaCoefficientsCompensator m_coeffCompensator = null;

		/// <summary>
		/// Forwards to the static LC flag.
		/// </summary>
		public override bool CompensationState
		{
			get
			{
				return m_coeffCompensator.StaticLCCompensationState;
			}
			set
			{
				m_coeffCompensator.StaticLCCompensationState = value;
			}
		}

		public override void Bind(HardwareManager hwMgr)
		{
			m_coeffCompensator = hwMgr.GetHardware("ManzanitaCoefficientsCompensator") as ManzanitaCoefficientsCompensator;
		}
	}

	/// <summary>
	/// Static RC compensator.  
	/// </summary>
	[CompensatorType(CompensatorAttributeType.CompensatorType.AdcCompensator, 
		CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
	public class ManzanitaStaticRCCompensator : Compensator
	{
		// Coefficients compensator manages our registers
		ManzanitaCoefficientsCompensator m_coeffCompensator = null;

		/// <summary>
		/// Forwards to the static RC flag.
		/// </summary>
		public override bool CompensationState
		{
			get
			{
				return m_coeffCompensator.StaticRCCompensationState;
			}
			set
			{
				m_coeffCompensator.StaticRCCompensationState = value;
			}
		}

		public override void Bind(HardwareManager hwMgr)
		{
			m_coeffCompensator = hwMgr.GetHardware("ManzanitaCoefficientsCompensator") as ManzanitaCoefficientsCompensator;
		}
	}
}
