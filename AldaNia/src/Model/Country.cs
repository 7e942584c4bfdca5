/*
 * Bindable country code and name; the static entry with code NCS stands for all countries rather
 * than a specific one.
 */
using Prism.Mvvm;

namespace AldaNia.Model
{
    public class Country : BindableBase
    {
        private string _code;
        private string _countryName;

        public string Code { get => _code; set => SetProperty(ref _code, value); }
        public string CountryName { get => _countryName; set => SetProperty(ref _countryName, value); }

        public static Country NotCountrySpecifi = new Country { Code = "NCS", CountryName = "All (Not Country Specific)" };
    }
}
