/*
 * Base class holding two bindable SKU strings. SetProperty stores a new value and raises
 * PropertyChanged only when it differs from the current one.
 */
using Prism.Mvvm;

namespace DistributorWave.Model
{
    public class Skus : BindableBase
    {
        private string _baseSku;
        public string BaseSku
        {
            get => _baseSku;
            set => SetProperty(ref _baseSku, value);
        }

        private string _currentSku;
        public string CurrentSku
        {
            get => _currentSku;
            set => SetProperty(ref _currentSku, value);
        }
    }
}
