/*
 * Looks up lists of AnyWaveScript by pin index in a per-instance dictionary; on a miss it reads
 * that pattern table row's PG_PIN and Name cells and returns null.
 */
using System.Collections.Generic;

namespace CommonLib.PatternFile
{
    public class AnyWaveScript
    {
        public List<AnyWaveScript> GetWaveScript(int PinIndex, PatternAnyWaveFile pattFile)
        {
            List<AnyWaveScript> waveScripts = null;

            if (dicWaveScriptList.ContainsKey(PinIndex))
            {
                waveScripts = dicWaveScriptList[PinIndex];
            }
            else
            {
                string strPinNumber = pattFile.PatternTable.Rows[PinIndex]["PG_PIN"].ToString();
                string strPinName = pattFile.PatternTable.Rows[PinIndex]["Name"].ToString();
            }


            // Null for any pin index that has no dictionary entry.
            return waveScripts;
        }


        private Dictionary<int, List<AnyWaveScript>> dicWaveScriptList = new Dictionary<int, List<AnyWaveScript>>();
    }
}
