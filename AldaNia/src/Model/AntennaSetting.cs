/*
 * Bindable pair of a numeric antenna value and its display name, with a static array of the
 * predefined choices that a view can bind to.
 */
using Prism.Mvvm;

namespace AldaNia.Model
{
    public class AntennaSetting : BindableBase
    {
        private int _anttenaValue;
        private string _anttenaDisplayName;

        public int AntennaValue
        {
            get => _anttenaValue;
            set => SetProperty(ref _anttenaValue, value);
        }

        public string AnttenaDisplayName
        {
            get => _anttenaDisplayName;
            set => SetProperty(ref _anttenaDisplayName, value);
        }

        /// <summary>
        /// The entries are shared instances: External maps to 1 and Small Cell maps to 0.
        /// </summary>
        public static AntennaSetting[] PredefinedAntennaSettings = new[]
        {
            new AntennaSetting { AntennaValue = 1, AnttenaDisplayName = "External" },
            new AntennaSetting { AntennaValue = 0, AnttenaDisplayName = "Small Cell" }
        };

    }
}
