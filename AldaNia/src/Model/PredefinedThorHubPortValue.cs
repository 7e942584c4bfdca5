/*
 * Builds a one-entry table, filled in the constructor, that maps the key ThorHUB to its supported
 * logical names, holding the single pair Hub1 with port name Hub Unit.
 */
using System.Collections.Generic;

namespace AldaNia.Model
{
    public class PredefinedThorHubPortValue
    {
        public Dictionary<string, SupportedLogicalNames> PredefinedThorHubPortLogicalNames;

        public PredefinedThorHubPortValue()
        {
            PredefinedThorHubPortLogicalNames = new Dictionary<string, SupportedLogicalNames>();


            var hubUnitSupported = new SupportedLogicalNames();
            hubUnitSupported.AddLogicalName(new SerialEnginePortLogicalName("Hub1", "Hub Unit"));

            PredefinedThorHubPortLogicalNames.Add("ThorHUB", hubUnitSupported);
        }
    }
}
