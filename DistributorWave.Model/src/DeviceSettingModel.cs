/*
 * Holds one device setting: country and operator codes with their names, config and band strings,
 * an integer visibility value, and a LastCreated time that is null when unset.
 */
using System;

namespace DistributorWave.Model
{
    public class DeviceSettingModel
    {
        public string CountryCode { get; set; }
        public string CountryName { get; set; }
        public string OperatorCode { get; set; }
        public string OperatorName { get; set; }
        public string Config { get; set; }
        public string Band { get; set; }
        public int Visibility { get; set; }
        public DateTime? LastCreated { get; set; }
    }
}
