/*
 * Bindable operator entry for a country, holding a config and band plus a combined text for lists.
 */
using Prism.Mvvm;

namespace AldaNia.Model
{
    public class OperatorBand : BindableBase
    {
        private string _countryCode;
        private string _operatorCode;
        private string _operatorName;
        private string _config;
        private string _band;

        public string CountryCode { get => _countryCode; set => SetProperty(ref _countryCode, value); }
        public string OperatorCode { get => _operatorCode; set => SetProperty(ref _operatorCode, value); }
        public string OperatorName { get => _operatorName; set => SetProperty(ref _operatorName, value); }
        public string Config { get => _config; set => SetProperty(ref _config, value); }
        public string Band { get => _band; set => SetProperty(ref _band, value); }
        /// <summary>
        /// Commas in Band become slashes, e.g. name Op, config C1 and band 1,3 give Op-C1 (1/3).
        /// Without a band the text is name-config, and with neither it is only the name, or empty.
        /// Being computed, it raises no change notification of its own.
        /// </summary>
        public string DisplayString
        {
            get
            {
                if (!string.IsNullOrEmpty(Band))
                {
                    var band = Band.Replace(',', '/');
                    return OperatorName + "-" + Config + " (" + band + ")";
                }
                else if (!string.IsNullOrEmpty(Config))
                    return OperatorName + "-" + Config;
                else
                    return OperatorName ?? "";
            }
        }

    }
}
