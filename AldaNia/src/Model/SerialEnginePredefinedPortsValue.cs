/*
 * Builds the lookup table for Ares units, keyed AresCU and AresNU, each listing two logical names
 * in order: Unrecognized with the plain unit name, then Cu1Master or NuMaster with the Solo
 * variant.
 */
using System.Collections.Generic;

namespace AldaNia.Model
{
    public class SerialEnginePredefinedPortsValue
    {
        public Dictionary<string, SupportedLogicalNames> PredefinedPortsLogicalNames;

        public SerialEnginePredefinedPortsValue()
        {
            PredefinedPortsLogicalNames = new Dictionary<string, SupportedLogicalNames>();


            var coverageUnitSupported = new SupportedLogicalNames();
            coverageUnitSupported.AddLogicalName(new SerialEnginePortLogicalName("Unrecognized", "Coverage Unit"));
            coverageUnitSupported.AddLogicalName(new SerialEnginePortLogicalName("Cu1Master", "Coverage Unit-Solo"));

            // Dictionary.Add throws on a repeated key, so each key may be added only once here.
            PredefinedPortsLogicalNames.Add("AresCU", coverageUnitSupported);




            var networkUnitSupported = new SupportedLogicalNames();
            networkUnitSupported.AddLogicalName(new SerialEnginePortLogicalName("Unrecognized", "Network Unit"));
            networkUnitSupported.AddLogicalName(new SerialEnginePortLogicalName("NuMaster", "Network Unit-Solo"));

            PredefinedPortsLogicalNames.Add("AresNU", networkUnitSupported);
        }
    }
}
