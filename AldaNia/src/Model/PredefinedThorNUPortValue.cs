/*
 * Builds a one-entry table, filled in the constructor, that maps the key ThorNU to its supported
 * logical names, holding the single pair NuMaster with port name Network Unit.
 */
using System.Collections.Generic;

namespace AldaNia.Model
{
    public class PredefinedThorNUPortValue
    {
        public Dictionary<string, SupportedLogicalNames> PredefinedThorNUPortLogicalNames;

        public PredefinedThorNUPortValue()
        {
            PredefinedThorNUPortLogicalNames = new Dictionary<string, SupportedLogicalNames>();


            var unitSupported = new SupportedLogicalNames();
            unitSupported.AddLogicalName(new SerialEnginePortLogicalName("NuMaster", "Network Unit"));

            PredefinedThorNUPortLogicalNames.Add("ThorNU", unitSupported);
        }
    }
}
