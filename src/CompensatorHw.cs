/*
 * Reads RF flatness calibration values from the "RFFlatness" calibration file supplied by the
 * AlignData factory singleton. The FlatnessData property runs one query with fixed parameters and
 * places each value by its own Index. The static GetFlatnessData overloads take the caller's
 * parameters instead; the one with loose arguments packs them into FlatnessParameters, and both
 * return the values in query order as an ArrayList. On that ArrayList path, trailing -9999 entries
 * are trimmed and any result left with an odd length is discarded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
	public class CompensatorHw : Compensator
	{
		#region Properties

		public Double[] FlatnessData
		{
            get
            {

                // The query is fixed: mechanical attenuator, preselector on, attenuation 0 and
                // every other switch off. The band comes from includeInFlatness, which is 0.
                int includeInFlatness = 0;
                string attenType = "mech";
                bool preselector = true;
                bool pa = false;
                bool ac = false;
                bool LowBandSwitchOff = false;
                bool preselectorAbsent = false;
                int band = includeInFlatness;
                int atten = 0;
                bool MechAttenBypass = false;
                bool FpSecondaryRf = false;

                FlatnessParameters flatnessParams = FlatnessCalFile.GetEntityParameters(attenType, preselector, pa, ac, LowBandSwitchOff,
                        preselectorAbsent, band, atten, MechAttenBypass, FpSecondaryRf);
                Object calFile = AlignDataFactory.Instance.GetCalFile("RFFlatness");
                FlatnessCalFile flatnessCalFile = calFile as FlatnessCalFile;

                List<RFFlatnessValue> rfFlatnessRetlist = flatnessCalFile.FlatnessEntityQuery(flatnessParams);

                // The array is sized by the result count, and each value is written at its own
                // Index rather than its list position, so the order of the query result does not
                // matter.
                double[] returnValue = new double[rfFlatnessRetlist.Count];

                for (int idx = 0; idx < rfFlatnessRetlist.Count; idx++)
                {
                    RFFlatnessValue valobj = rfFlatnessRetlist[idx];
                    returnValue[valobj.Index] = valobj.Value;
                }
                return returnValue;
            }
		}
		#endregion

		#region Public Methods

		private Agilent.SAPhysics.AlignData.AlignDataFactory m_AlignDataFactory;

		/// <summary>
		/// Binding ignores hwMgr and only caches the factory singleton.
		/// </summary>
		public override void Bind(HardwareManager hwMgr)
		{
            m_AlignDataFactory = Agilent.SAPhysics.AlignData.AlignDataFactory.Instance;
        }

		public static ArrayList GetFlatnessData(string attenType, bool preselector, bool pa, bool ac, bool LowBandSwitchOff,
			bool preselectorAbsent, int band, int atten, bool MechAttenBypass, bool FpSecondaryRf)
		{
			FlatnessParameters flatnessParams = FlatnessCalFile.GetEntityParameters(attenType, preselector, pa, ac, LowBandSwitchOff,
				preselectorAbsent, band, atten, MechAttenBypass, FpSecondaryRf);

			return GetFlatnessData(flatnessParams);
		}

		public static ArrayList GetFlatnessData(FlatnessParameters parameters)
		{
			Object calFile = AlignDataFactory.Instance.GetCalFile("RFFlatness");
			FlatnessCalFile flatnessCalFile = calFile as FlatnessCalFile;

			List<RFFlatnessValue> rfFlatnessRetlist = flatnessCalFile.FlatnessEntityQuery(parameters);

			ArrayList flatnessData = new ArrayList();
			if (rfFlatnessRetlist.Count > 0)
			{

				int cnt;
				for (cnt = 0; cnt < rfFlatnessRetlist.Count; cnt++)
				{
					flatnessData.Add(rfFlatnessRetlist[cnt].Value);
				}

				//get rid of any remaning -9999 at the end of the flatnessdata matrix
				Boolean findFlag = true;
				// For example, values 1, 2, 3, 4, -9999, -9999 shrink to 1, 2, 3, 4. The Count
				// check stops the loop once every entry has been removed, for instance when all
				// values are -9999.
				int endOfFlatnessArray = flatnessData.Count - 1;
				while (findFlag && flatnessData.Count > 0)
				{
					if (Convert.ToDouble(flatnessData[endOfFlatnessArray]) == -9999)
					{
						flatnessData.RemoveAt(endOfFlatnessArray);
						endOfFlatnessArray = endOfFlatnessArray - 1;
					}
					else
					{
						findFlag = false;
					}
				}

				// After trimming, an odd count empties the list, so 1, 2, 3 comes back empty while
				// 1, 2 is kept.
				if ((flatnessData.Count > 0) && ((flatnessData.Count % 2) != 0))
				{
					flatnessData.Clear();
				}
			}

			return flatnessData;
		}

		#endregion
	}
}
