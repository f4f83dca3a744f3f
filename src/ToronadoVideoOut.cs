namespace HADS
{
	/// <summary>
	/// The analog video output of the digital IF board. isT2Hardware tells the T2 board, which also
	/// has the composite video output, from the board with S-Video only.
	/// </summary>
	public class ToronadoVideoOut : LogicalMeasHW
	{
		public bool isT2Hardware;

		/// <summary>What the output shows (the AnalogOutType value; None when cleaned).</summary>
		public ManagedLatch ml_VideoOutSelect;
		/// <summary>1 for a linear display scale, 0 for a log one.</summary>
		public ManagedLatch ml_VideoOutLinear;
		/// <summary>Top of the output (the reference level) above the data offset, in 0.01 dB.</summary>
		public ManagedLatch ml_VideoOutOffset;
		/// <summary>Span of the output from bottom to top (ten divisions), in 0.01 dB; 0 for linear.</summary>
		public ManagedLatch ml_VideoOutSpan;
		/// <summary>1 while the output shows the zero-span trace.</summary>
		public ManagedLatch ml_VideoOutZeroSpan;

		public override void Bind(HardwareManager hardwareManager)
		{
			foreach (ManagedLatch latch in new ManagedLatch[] { ml_VideoOutSelect, ml_VideoOutLinear,
				ml_VideoOutOffset, ml_VideoOutSpan, ml_VideoOutZeroSpan })
			{
				if (latch != null)
				{
					latch.Bind(hardwareManager);
				}
			}
		}

		/// <summary>
		/// Points the output at a display: the reference level is the top, ten divisions of
		/// scalePerDiv below it the bottom (log scale), both taken relative to videoOffset, the
		/// dBm of data code 0.
		/// </summary>
		public void SetVideoOut(AnalogOutType type, AmplitudeScaleType scaleType, double scalePerDiv,
			double refLevel, double videoOffset, double attenuation, bool zeroSpanDisplay)
		{
			bool linear = (scaleType == AmplitudeScaleType.Linear);
			Write(ml_VideoOutSelect, (int)type);
			Write(ml_VideoOutLinear, linear ? 1 : 0);
			Write(ml_VideoOutOffset, (int)System.Math.Round((refLevel - videoOffset) * 100.0));
			Write(ml_VideoOutSpan, linear ? 0 : (int)System.Math.Round(10.0 * scalePerDiv * 100.0));
			Write(ml_VideoOutZeroSpan, zeroSpanDisplay ? 1 : 0);
		}

		/// <summary>Takes every setting off the output, so it shows nothing.</summary>
		public void CleanVideoOut()
		{
			Write(ml_VideoOutSelect, (int)AnalogOutType.None);
			Write(ml_VideoOutLinear, 0);
			Write(ml_VideoOutOffset, 0);
			Write(ml_VideoOutSpan, 0);
			Write(ml_VideoOutZeroSpan, 0);
		}

		private static void Write(ManagedLatch latch, int value)
		{
			if (latch != null && latch.Bound)
			{
				latch.Set(value);
			}
		}
	}
}
