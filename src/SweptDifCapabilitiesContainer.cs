namespace HADS
{
	/// <summary>
	/// Capabilities of the swept digital IF: besides those of every digital IF path, whether high
	/// ADC dither is available and which digital IF and trigger hardware runs the sweep.
	/// </summary>
	public class SweptDifCapabilitiesContainer : DifCapabilitiesContainer
	{
		public SweptDifCapabilitiesContainer(HWCapabilitiesContainer hwCapabilitiesContainer)
			: base(hwCapabilitiesContainer)
		{
		}

		public bool ADCDitherHighAvailable { get { return GetValue<bool>("ADCDitherHighAvailable"); } set { SetValue("ADCDitherHighAvailable", value); } }
		public LogicalMeasHW ToronadoDif { get { return GetValue<LogicalMeasHW>("ToronadoDif"); } set { SetValue("ToronadoDif", value); } }
		public LogicalMeasHW ToronadoTrigger { get { return GetValue<LogicalMeasHW>("ToronadoTrigger"); } set { SetValue("ToronadoTrigger", value); } }
	}
}
