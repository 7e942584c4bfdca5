/*
 * Builds a one-entry table, filled in the constructor, that maps the key ThorCU to its supported
 * logical names, holding the single pair Cu1Master with port name Coverage Unit.
 */
using System.Collections.Generic;

namespace AldaNia.Model
{
    public class PredefinedThorCUPortValue
    {
        public Dictionary<string, SupportedLogicalNames> PredefinedThorCUPortLogicalNames;

        public PredefinedThorCUPortValue()
        {
            PredefinedThorCUPortLogicalNames = new Dictionary<string, SupportedLogicalNames>();


            var coverageUnitSupported = new SupportedLogicalNames();
            coverageUnitSupported.AddLogicalName(new SerialEnginePortLogicalName("Cu1Master", "Coverage Unit"));

            PredefinedThorCUPortLogicalNames.Add("ThorCU", coverageUnitSupported);
        }
    }
}
