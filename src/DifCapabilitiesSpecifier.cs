using Agilent.Physics;

namespace HADS
{
	/// <summary>
	/// Picks a digital IF path by its IF type and by whether it has the extended IF flatness. Auto
	/// is looked for as Analysis, since no path is registered as Auto.
	/// </summary>
	public class DifCapabilitiesSpecifier
	{
		private string m_IFType;
		private bool m_ExtendIfFlatness;

		public DifCapabilitiesSpecifier(IFTypes ifType)
			: this(ifType, false)
		{
		}

		public DifCapabilitiesSpecifier(IFTypes ifType, bool extendIfFlatness)
		{
			m_IFType = (ifType == IFTypes.Auto ? IFTypes.Analysis : ifType).ToString();
			m_ExtendIfFlatness = extendIfFlatness;
		}

		public bool Matches(DifCapabilitiesContainer container)
		{
			return string.Equals(container.IFType, m_IFType) && container.ExtendIfFlatness == m_ExtendIfFlatness;
		}
	}
}
