/*
 * Checks that a named calibration table can be loaded through the alignment data factory and holds
 * every requested index, and passes the loaded table back to the caller whenever it loads.
 */
using System;
using System.Collections.Generic;
using Agilent.SAPhysics.AlignData;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class AlignDataUtility
    {
        /// <summary>
        /// Returns true only when the table comes back as a BasicCalFile and every entry of indices
        /// is a key. fileValues stays null if the lookup fails or the file is not a BasicCalFile.
        /// </summary>
        public static bool CheckCalFilePresentAndHasData(string tableName, int[] indices, out Dictionary<int, double> fileValues)
        {      
            bool retVal = true;

            BasicCalFile bcf = AlignDataFactory.Instance.GetCalFile(tableName) as BasicCalFile;
            fileValues = null;

            if (bcf != null)
            {
                fileValues = bcf.GetTable();

                // More indices than table entries fails without any key check, so 5 indices
                // against a 4-entry table return false, even if the 5 are duplicates of present
                // keys.
                if (indices.Length <= fileValues.Count)
                {
                    for (int i = 0; i < indices.Length; ++i)
                    {
                        if(!fileValues.ContainsKey(indices[i]))
                        {
                            retVal = false;
                            break;
                        }
                    }
                }
                else
                {
                    retVal = false;
                }
            }
            else
            {
                retVal = false;
            }

            return retVal;
        }
    }
}
