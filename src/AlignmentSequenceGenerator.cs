namespace HADS
{
	/// <summary>
	/// The alignment sequence generator ("SequenceGenerator") plays one of its alignment
	/// sequences while enabled; the calibrator's 22.5 MHz comb comes from it. The selection and
	/// the enable are each one latch. A write is skipped when the value is unchanged, unless
	/// m_sync is set.
	/// </summary>
	public class AlignmentSequenceGenerator : LogicalMeasHW
	{
		public enum AlignmentSequenceTypes
		{
			DefaultAlignmentSeq = 0,
			CW22pt5MHzSignal = 1
		}

		public ManagedLatch AlignmentSequenceLatch;
		public ManagedLatch AlignmentSequenceEnableLatch;

		private AlignmentSequenceTypes m_AlignmentSequence = AlignmentSequenceTypes.DefaultAlignmentSeq;
		private bool m_EnableAlignmentSequence = false;

		public AlignmentSequenceTypes AlignmentSequence
		{
			get { return m_AlignmentSequence; }
			set
			{
				if (m_AlignmentSequence != value || m_sync)
				{
					m_AlignmentSequence = value;
					AlignmentSequenceLatch.Set((int)value);
				}
			}
		}

		public bool EnableAlignmentSequence
		{
			get { return m_EnableAlignmentSequence; }
			set
			{
				if (m_EnableAlignmentSequence != value || m_sync)
				{
					m_EnableAlignmentSequence = value;
					AlignmentSequenceEnableLatch.Set(value ? 1 : 0);
				}
			}
		}

		public override void Bind(HardwareManager hardwareManager)
		{
			AlignmentSequenceLatch.Bind(hardwareManager);
			AlignmentSequenceEnableLatch.Bind(hardwareManager);
		}

		/// <summary>
		/// Starts with the default sequence selected and the generator stopped.
		/// </summary>
		public override void Init()
		{
			m_sync = true;
			AlignmentSequence = AlignmentSequenceTypes.DefaultAlignmentSeq;
			EnableAlignmentSequence = false;
			m_sync = false;
		}
	}
}
