/*
 * Indexes eight kinds of flatness correction data, numbered 0 to 7.
 */
namespace HADS
{
	public enum FlatnessCorrFactors
	{
		ReferenceData = 0,
		RelativeData = 1,
		PortData = 2,
		CouplingData = 3,
		RFPreselThruPathData = 4,
		RFPreselRefEAttenData = 5,
		RFPreselRelEAttenData = 6,
		RFPreselRBandCompensationData = 7
	};
}
