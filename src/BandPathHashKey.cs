/*
 * Builds the keys for a path-model hash table, as strings made of a band name followed by a path
 * digit, or as integers equal to band times ten plus path. The forward methods encode switch
 * states (preamp, attenuator, preselector, low-band switch) into a path number. The index
 * overloads decode a flat 1-based index into the same band and path. For some methods, the product
 * family read from PathModelOptions.Instance picks a different encoding, so the forward and index
 * forms agree only when both see the same family.
 */
using System;
using System.Text;
using Agilent.Physics;

namespace HADS
{
    public class BandPathHashKey
    {
        /// <summary>
        /// Index ranges used by the decoders: 1 to 99 give four paths per band, 100 to 149 give
        /// path 4 with band index-100, and 150 to 199 give path 5 with band index-150.
        /// </summary>
        public const int LNPIDXOFFSET = 100;
        public const int DBIDXOFFSET = 150;
 
        #region public construction and methods
        /// <summary>
        /// Gets a BandSwitchPath specific key for accessing the PathModel data hash table.  
        /// The key is constructed from the band name and the path index.
        /// </summary>
        /// <param name="freqBand">frequency band route</param>
        /// <param name="preselector">true, otherwise false when passing by the preselector</param>
        /// <param name="preamp">true, otherwise false when passing by the preamplifier</param>
        /// <param name="eAtten">true, otherwise false when passing by the waveguide attenuator</param>
        /// <param name="lowBandSwitchOff">true, otherwise false when passing by the lowband switch</param>
        /// <returns>hash key string</returns>
        public static string BuildBandPathHashKey(MixFreqBandRouteSelectEnum freqBand, bool preselector, 
            bool preamp, bool eAtten, bool lowBandSwitchOff)
        {
            int pathIndex = 0;
            StringBuilder key = new StringBuilder();
            string productFamily = PathModelOptions.Instance.ProductFamily;

            // The band enum name comes first. For families other than the two named in the check,
            // switch states add to pathIndex. For a non-RFBand0 band the path ranges 0 to 5: for
            // example, no preamp, low-band switch off and preselector bypassed gives 4+1=5, so
            // UWBand3 becomes UWBand35.
            key.Append(freqBand.ToString());
            //if product is X-series don't use PreselPath calc for pathIndex - Bug 10895
            if (productFamily.CompareTo("CXA") != 0 && productFamily.CompareTo("CXI") != 0)
            {
                // For RFBand0, preamp wins over eAtten, so the path is 2, 1 or 0. The preselector
                // and low-band switch flags are ignored here.
                if (freqBand == MixFreqBandRouteSelectEnum.RFBand0)
                {
                    if (preamp)                     pathIndex += 2;
                    else if (eAtten)                pathIndex += 1;
                }
                else
                {
                    // Preamp excludes the low-band switch term, but the preselector bypass term
                    // still adds: preamp with no preselector gives 3.
                    if (preamp)                     pathIndex += 2;
                    else if (lowBandSwitchOff)      pathIndex += 4;
                    if (!preselector)               pathIndex += 1;
    
                }
                key.Append(pathIndex.ToString());
            }
            else //this is going to be an X-Series
            {
                // For the two named families only preamp matters. (0+1)%4 gives digit 1 and
                // (2+1)%4 gives digit 3.
                if (preamp) pathIndex += 2;
                key.Append(((pathIndex + 1) % 4).ToString());
            }
            return key.ToString();
        }
        
        
        /// <summary>
        /// Decodes a flat index into the string key. For example, 14 gives band 3 and path 1, so
        /// UWBand31, or path 14%4=2 (UWBand32) for the two named families. 105 gives UWBand54.
        /// </summary>
        public static string BuildBandPathHashKey(int index)
        {
            int band = 0;
            int path = 0;
            StringBuilder key = new StringBuilder();
            string productFamily;

            // Indexes 0 and below skip this branch and fall into the next one, giving a negative
            // band: for 0, band is -100 and the key is just "4". Indexes of 200 and above match no
            // branch and give band 0, path 0, so RFBand00.
            if ((index >= 1) && (index < LNPIDXOFFSET))
            {
                productFamily = PathModelOptions.Instance.ProductFamily;
                //if product is X-series don't use PreselPath calc for index - Bug 10895
                if (productFamily.CompareTo("CXA") != 0 && productFamily.CompareTo("CXI") != 0)
                {
                    band = (index - 1) / 4;
                    path = (index - 1) % 4;
                }
                else //this is going to be an X-Series
                {
                    band = (index - 1) / 4;
                    // For the two named families the path is index%4, so indexes 1 to 4 give paths
                    // 1, 2, 3 and 0. This matches the (pathIndex+1)%4 digits produced by the
                    // forward method.
                    path = index  % 4;
                }
            }
            else if (index < DBIDXOFFSET)
            {
                band = index - 100;
                path = 4;
            }
            else if (index < 200)
            {
                band = index - 150;
                path = 5;
            }

            // Bands outside 0 to 10 append no name, so the key is the path digit alone.
            switch (band)
            {
                case 0: key.Append(MixFreqBandRouteSelectEnum.RFBand0.ToString()); break;
                case 1: key.Append(MixFreqBandRouteSelectEnum.UWBand1.ToString()); break;
                case 2: key.Append(MixFreqBandRouteSelectEnum.UWBand2.ToString()); break;
                case 3: key.Append(MixFreqBandRouteSelectEnum.UWBand3.ToString()); break;
                case 4: key.Append(MixFreqBandRouteSelectEnum.UWBand4.ToString()); break;
                case 5: key.Append(MixFreqBandRouteSelectEnum.UWBand5.ToString()); break;
                case 6: key.Append(MixFreqBandRouteSelectEnum.UWBand6.ToString()); break;
                case 7: key.Append(MixFreqBandRouteSelectEnum.UWBand7.ToString()); break;
                case 8: key.Append(MixFreqBandRouteSelectEnum.UWBand8.ToString()); break;
                case 9: key.Append(MixFreqBandRouteSelectEnum.UWBand9.ToString()); break;
                case 10: key.Append(MixFreqBandRouteSelectEnum.UWBand10.ToString()); break;
            }

            key.Append(path.ToString());
            
            return key.ToString();
        }
        /// <summary>
        /// Same decoding as the string overload, returned as band*10+path. For example, index 14
        /// gives 31 outside the two named families, and index 0 gives -100*10+4 = -996.
        /// </summary>
        public static int BuildBandPathHashKeyInt(int index)
        {
            int band = 0;
            int path = 0;
            string productFamily;

            if ((index >= 1) && (index < LNPIDXOFFSET))
            {
                productFamily = PathModelOptions.Instance.ProductFamily;
                //if product is X-series don't use PreselPath calc for index - Bug 10895
                if (productFamily.CompareTo("CXA") != 0 && productFamily.CompareTo("CXI") != 0)
                {
                    band = (index - 1) / 4;
                    path = (index - 1) % 4;
                }
                else //this is going to be an X-Series
                {
                    band = (index - 1) / 4;
                    path = index % 4;
                }
            }
            else if (index < DBIDXOFFSET)
            {
                band = index - 100;
                path = 4;
            }
            else if (index < 200)
            {
                band = index - 150;
                path = 5;
            }

            return ((band * 10) + path);
        }
        /// <summary>
        /// Unlike the string form, this does not read the product family, and it uses the enum's
        /// underlying value as the band. A band whose value is 3, with preamp and no preselector,
        /// gives 3*10+3 = 33.
        /// </summary>
        public static int BuildBandPathHashKeyInt(MixFreqBandRouteSelectEnum freqBand, bool preselector,
            bool preamp, bool eAtten, bool lowBandSwitchOff)
        {
            int pathIndex = 0;
            int band = 0;

            band = (int)freqBand;

            if (freqBand == MixFreqBandRouteSelectEnum.RFBand0)
            {
                if (preamp) pathIndex += 2;
                else if (eAtten) pathIndex += 1;
            }
            else
            {
                if (preamp) pathIndex += 2;
                else if (lowBandSwitchOff) pathIndex += 4;
                if (!preselector) pathIndex += 1;
            }

            return ((band * 10) + pathIndex);
        }
        
        /// <summary>
        /// Appends the enum name and the number as given, with no range check, so a pathIndex of 12
        /// yields two digits.
        /// </summary>
        public static string BuildBandPathHashKey(MixFreqBandRouteSelectEnum freqBand, int pathIndex)
        {
            StringBuilder key = new StringBuilder();
            key.Append(freqBand);
            key.Append(pathIndex);
            return key.ToString();
        }

        /// <summary>
        /// Same path encoding as the non-family branch of BuildBandPathHashKey, with no family
        /// check. RFBand0 is prefixed LowBand and every other band HighBand, so for example preamp
        /// on a high band gives HighBand2.
        /// </summary>
        public static string BuildLowHighBandPathHashKey(MixFreqBandRouteSelectEnum freqBand, bool preselector, 
            bool preamp, bool eAtten, bool lowBandSwitchOff)
        {
            int pathIndex = 0;
            StringBuilder key = new StringBuilder();
            if (freqBand == MixFreqBandRouteSelectEnum.RFBand0)
            {
                key.Append("LowBand");
                if (preamp)                     pathIndex += 2;
                else if (eAtten)                pathIndex += 1;
            }
            else
            {
                key.Append("HighBand");
                if (preamp)                     pathIndex += 2;
                else if (lowBandSwitchOff)      pathIndex += 4;
                if (!preselector)               pathIndex += 1;
            }
            key.Append(pathIndex.ToString());
            return key.ToString();
        }

        /// <summary>
        /// Gets the ECalPath specific key for accessing the PathModel data hash table. 
        /// </summary>
        /// <returns>hash key string</returns>
        public static string BuildECalPathHashKey()
        {
            // A fixed key; it takes no inputs.
            return "ECal";
        }

        
        
        /// <summary>
        /// This works for all non-swept-fixed (i.e. continuous) preselector sweeps only (like CXA, CXI).
        /// </summary>
        public static string BuildRFPreselFilterPathHashKey(RFPresel_BandLockEnum band, 
                                            bool preamp, bool eAtten)
        {
            // Path is 2 with preamp, otherwise 1 with eAtten, otherwise 0, appended after the band
            // name.
            int pathIndex = 0;
            StringBuilder key = new StringBuilder();
            key.Append(band.ToString());

            if (preamp) pathIndex += 2;
            else if (eAtten) pathIndex += 1;

            key.Append(pathIndex.ToString());
           
            return key.ToString();
        }


        /// <summary>
        /// This works for all non-swept-fixed (i.e. continuous) preselector sweeps only (like CXA, CXI).
        /// </summary>
        /// <param name="index">Rf Preselector filter path Index.</param>
        public static string BuildRFPreselFilterPathHashKey(int index)
        {
            // Three paths per band. Index 1 gives A_TO_BBand20, and index 8 gives band 2, path 1,
            // so A_TO_BBand41. C# integer division truncates toward zero, so index 0 gives band 0
            // and path -1, so A_TO_BBand2-1. Bands above 24 append only the digit.
            StringBuilder key = new StringBuilder();
            int band = 0;
            int path = 0;

            band = (index - 1) / 3;
            path = (index - 1) % 3;

            switch (band)
            {
                case 0: key.Append(RFPresel_BandLockEnum.A_TO_BBand2.ToString()); break;
                case 1: key.Append(RFPresel_BandLockEnum.A_TO_BBand3.ToString()); break;
                case 2: key.Append(RFPresel_BandLockEnum.A_TO_BBand4.ToString()); break;
                case 3: key.Append(RFPresel_BandLockEnum.A_TO_BBand5.ToString()); break;
                case 4: key.Append(RFPresel_BandLockEnum.A_TO_BBand6.ToString()); break;
                case 5: key.Append(RFPresel_BandLockEnum.A_TO_BBand7.ToString()); break;
                case 6: key.Append(RFPresel_BandLockEnum.A_TO_BBand8.ToString()); break;
                case 7: key.Append(RFPresel_BandLockEnum.A_TO_BBand9.ToString()); break;
                case 8: key.Append(RFPresel_BandLockEnum.A_TO_BBand10.ToString()); break;
                case 9: key.Append(RFPresel_BandLockEnum.A_TO_BBand11.ToString()); break;
                case 10: key.Append(RFPresel_BandLockEnum.CHighBand1.ToString()); break;
                case 11: key.Append(RFPresel_BandLockEnum.CHighBand2.ToString()); break;
                case 12: key.Append(RFPresel_BandLockEnum.CHighBand3.ToString()); break;
                case 13: key.Append(RFPresel_BandLockEnum.CHighBand4.ToString()); break;
                case 14: key.Append(RFPresel_BandLockEnum.CHighBand5.ToString()); break;
                case 15: key.Append(RFPresel_BandLockEnum.CHighBand6.ToString()); break;
                case 16: key.Append(RFPresel_BandLockEnum.CHighBand7.ToString()); break;
                case 17: key.Append(RFPresel_BandLockEnum.CHighBand8.ToString()); break;
                case 18: key.Append(RFPresel_BandLockEnum.CHighBand9.ToString()); break;
                case 19: key.Append(RFPresel_BandLockEnum.DHighBand1.ToString()); break;
                case 20: key.Append(RFPresel_BandLockEnum.DHighBand2.ToString()); break;
                case 21: key.Append(RFPresel_BandLockEnum.DHighBand3.ToString()); break;
                case 22: key.Append(RFPresel_BandLockEnum.DHighBand4.ToString()); break;
                case 23: key.Append(RFPresel_BandLockEnum.Three_TO_Four.ToString()); break;
                case 24: key.Append(RFPresel_BandLockEnum.Four_TO_A.ToString()); break;
            }
            key.Append(path.ToString());
            return key.ToString();
        }

        
        /// <summary>
        /// Gives Input1 or Input2 followed by 1 when eAtten is set, otherwise 0.
        /// </summary>
        public static string BuildRFPreselInputPathHashKey(bool eAtten, bool rfpSecondInput)
        {
            int pathIndex = 0;
            StringBuilder key = new StringBuilder();

            if (rfpSecondInput == false)
                key.Append("Input1");
            else
                key.Append("Input2");

            if (eAtten) 
                pathIndex += 1;

            key.Append(pathIndex.ToString());
          
            return key.ToString();
        }


        /// <summary>
        /// Indexes 1 to 4 give Input10, Input11, Input20 and Input21. Other indexes match no input
        /// and yield only the path digit.
        /// </summary>
        public static string BuildRFPreselInputPathHashKey(int index)
        {
            StringBuilder key = new StringBuilder();
            int input = 0;
            int path = 0;

            input = (index - 1) / 2;
            path = (index - 1) % 2;

            switch (input)
            {
                case 0: key.Append("Input1"); break;
                case 1: key.Append("Input2"); break;
            }
            key.Append(path.ToString());
            return key.ToString();
        }

      
        /// <summary>
        /// Maps a position to a band name with no path digit. Position 2 is LBand_to_End, which
        /// sits between A_TO_BBand3 and A_TO_BBand4. Index 14 and indexes outside 0 to 16 have no
        /// case and append nothing.
        /// </summary>
        public static string GetConductedBandPathKey(int index)
        {
            StringBuilder key = new StringBuilder();

            switch (index)
            {
                case 0: key.Append(RFPresel_BandLockEnum.A_TO_BBand2.ToString()); break;
                case 1: key.Append(RFPresel_BandLockEnum.A_TO_BBand3.ToString()); break;
                case 2: key.Append(RFPresel_BandLockEnum.LBand_to_End.ToString()); break;
                case 3: key.Append(RFPresel_BandLockEnum.A_TO_BBand4.ToString()); break;
                case 4: key.Append(RFPresel_BandLockEnum.A_TO_BBand5.ToString()); break;
                case 5: key.Append(RFPresel_BandLockEnum.A_TO_BBand6.ToString()); break;
                case 6: key.Append(RFPresel_BandLockEnum.A_TO_BBand7.ToString()); break;
                case 7: key.Append(RFPresel_BandLockEnum.A_TO_BBand8.ToString()); break;
                case 8: key.Append(RFPresel_BandLockEnum.A_TO_BBand9.ToString()); break;
                case 9: key.Append(RFPresel_BandLockEnum.A_TO_BBand10.ToString()); break;
                case 10: key.Append(RFPresel_BandLockEnum.A_TO_BBand11.ToString()); break;
                case 11: key.Append(RFPresel_BandLockEnum.CHighBand1.ToString()); break;
                case 12: key.Append(RFPresel_BandLockEnum.CHighBand2.ToString()); break;
                case 13: key.Append(RFPresel_BandLockEnum.CHighBand3.ToString()); break;
                case 15: key.Append(RFPresel_BandLockEnum.Three_TO_Four.ToString()); break;
                case 16: key.Append(RFPresel_BandLockEnum.Four_TO_A.ToString()); break;
            }
            return key.ToString();
        }

      
        /// <summary>
        /// The order here is not the enum order: position 0 is DHighBand3 and position 8 is
        /// CHighBand4. Indexes outside 0 to 8 append nothing.
        /// </summary>
        public static string GetRadiatedBandPathKey(int index)
        {
            StringBuilder key = new StringBuilder();

            switch (index)
            {
                case 0: key.Append(RFPresel_BandLockEnum.DHighBand3.ToString()); break;
                case 1: key.Append(RFPresel_BandLockEnum.CHighBand5.ToString()); break;
                case 2: key.Append(RFPresel_BandLockEnum.CHighBand6.ToString()); break;
                case 3: key.Append(RFPresel_BandLockEnum.CHighBand7.ToString()); break;
                case 4: key.Append(RFPresel_BandLockEnum.CHighBand8.ToString()); break;
                case 5: key.Append(RFPresel_BandLockEnum.CHighBand9.ToString()); break;
                case 6: key.Append(RFPresel_BandLockEnum.DHighBand1.ToString()); break;
                case 7: key.Append(RFPresel_BandLockEnum.DHighBand2.ToString()); break;
                case 8: key.Append(RFPresel_BandLockEnum.CHighBand4.ToString()); break;
            }
            return key.ToString();
        }

       
        #endregion
    }
}
