using System;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.SA.BackusDsp;

namespace HADS
{
	/// <summary>
	/// Base class for Feldspar RF Freqeuqnce Compensators. Provides common members and methods
	/// that are utilized by all Feldspar-based RF Freqeuqnce Compensators. Note that concrete 
	/// implementations will need to override the abstract member(s) and provide values/functions
	/// that are meaningful for the specific Compensator implementation (eg. Protium). 
	/// The InstrumentApp will make calls to the concrete implementations (via base-class object
	/// that is associated with an application-defined profile) in the same manner regardless of
	/// the specific Feldspar platform being utilized.
	/// </summary>
	[CompensatorType(CompensatorAttributeType.CompensatorType.RFCompensator, CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
	public abstract class FeldsparRfFreqRespCompensator : Compensator
	{
		// definition of the named attribute that defines which instance of the ReceiverApi in question (eg. SourceReceiver or SCOReceiver)
		public string ReceiverApiName;

		protected ReceiverApiWrapper m_ReceiverApi;

		/// <summary>
		/// provides a copy of this data member for efficiency reasons
		/// </summary>
		protected Double[] m_RfFlatness;


		protected bool m_ValidCorrectionData;


		private IFTypes m_IFType;

		/// <summary>
		/// Constructor for THis Object
		/// </summary>
		public FeldsparRfFreqRespCompensator()
		{
			m_ValidCorrectionData = false;
		}

		#region Compensator Interface methods

		/// <summary>
		/// Each concrete compensator supplies its own bandwidth.
		/// </summary>
		public abstract double GetBw();

		public override bool CompensationState
		{
			get
			{
				return m_CompensationState;
			}
			set
			{
				m_CompensationState = value;
				if (m_CompensationState)
				{
					// Nothing is sent to the hardware until a receiver is bound and a non-empty
					// correction has been stored.
					if ((m_ReceiverApi != null) && (m_ValidCorrectionData))
					{
						// Removing before adding keeps the correction from being applied twice
						// when compensation is switched on while it is already on.
						m_ReceiverApi.RemoveFlatnessCorrection(0, m_RfFlatness);
						m_ReceiverApi.AddFlatnessCorrection(0, m_RfFlatness);
					}
				}
				else
				{
					// remove compensation
					if ((m_ReceiverApi != null) && (m_ValidCorrectionData))
					{
						m_ReceiverApi.RemoveFlatnessCorrection(0, m_RfFlatness);
					}
				}
			}
		}

		public virtual System.ArraySegment<Double> RfFlatness
		{
			get
			{
				// Throws if no correction has ever been set, since the array is still null.
				return new ArraySegment<double>(m_RfFlatness, 0, m_RfFlatness.Length);
			}
			set
			{
				// clear the old RF Frequency Response Compensation
				m_ReceiverApi.RemoveFlatnessCorrection(0, m_RfFlatness);
				// An empty segment only clears the stored data; the old array is kept but flagged
				// invalid.
				if (value.Count == 0)
				{
					// no new compensation to set
					m_ValidCorrectionData = false;
					return;
				}

				// copy in the new data; do not have app retain memory that app gives us
				if ((m_RfFlatness == null) || (m_RfFlatness.Length != value.Count))
				{
					m_RfFlatness = new Double[value.Count];
				}

				Array.Copy(value.Array, value.Offset, m_RfFlatness, 0, value.Count);

				m_ValidCorrectionData = true;
				// apply the new compensation if appropriate
				if (m_CompensationState)
				{
					// apply to hw
					m_ReceiverApi.AddFlatnessCorrection(0, m_RfFlatness);
				}
			}
		}

		public virtual IFTypes IFType
		{
			get { return m_IFType; }
			set { m_IFType = value; }
		}

		public virtual double FrequencyOffset
		{
			get
			{
				return 0;
			}
		}


		/// <summary>
		/// Bind to all external hardware required by this HAL driver 
		/// </summary>
		/// <param name="hwMgr">Reference to the HardwareManager object for this instrument</param>
		public override void Bind(HardwareManager hwMgr)
		{
			ReBind(hwMgr);
		}

		/// <summary>
		/// Binds/Rebinds all external hardware required by this HAL driver
		/// </summary>
		/// <param name="hardwareManager">Reference to HardwareManager object for this instrument</param>
		/// <returns>true if successfully, false otherwise</returns>
		public override bool ReBind(HardwareManager hardwareManager)
		{
			// If the named hardware is missing or of another type, the receiver stays null, and
			// the setters and Invalidate would then throw.
			m_ReceiverApi = hardwareManager.GetHardware(ReceiverApiName) as ReceiverApiWrapper;

			// for now short-hand is to always return false
			return false;
		}

		/// <summary>
		/// Initializes the hardware
		/// </summary>
		public override void Init()
		{
		}

		/// <summary>
		/// Get the last retrieved filter size
		/// </summary>
		/// <returns>stored filter size</returns>
		public virtual uint GetFilterSize()
		{
			// Reads the current size from the receiver on each call rather than a cached value.
			return (uint)m_ReceiverApi.CorrectionFilterSize;
		}

		/// <summary>
		/// THIS METHOD SHOULD NOT BE NOT OVERRIDDEN BY INHERITING CLASSES
		/// </summary>
		public void DoFreqRespCompensation()
		{

		}

		public virtual void Invalidate()
		{
             // Removes the applied correction before marking the data invalid, so later state
             // changes stop touching the hardware.
             m_ReceiverApi.RemoveFlatnessCorrection(0, m_RfFlatness);
			m_ValidCorrectionData = false;
		}

        #endregion
	}
}
