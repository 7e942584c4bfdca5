/*
 * Two bindable flags, one for whether a device is connected and one for whether device settings
 * are supported; SetProperty raises a change only when the value differs.
 */
using Prism.Mvvm;

namespace AldaNia.Model
{
    public class DeviceSettingConnectingStatus : BindableBase
    {
        private bool _thorDeviceConnected;
        private bool _deviceSettingSupported;

        public bool ThorDeviceConnected { get => _thorDeviceConnected; set => SetProperty(ref _thorDeviceConnected, value); }

        public bool DeviceSettingSupported { get => _deviceSettingSupported; set => SetProperty(ref _deviceSettingSupported, value); }
    }
}
