/*
 * Bindable firmware image entry whose header colour shows whether its hardware version agrees with
 * its target version. Setting either version raises a change for HeaderColor, so the bound colour
 * is recomputed through Compare.
 */
using Prism.Mvvm;
using System.Windows.Media;

namespace AldaNia.Model
{
    public class ImageDisplayModel : BindableBase
    {
        private string _displayName;
        private string _hardwareVersion;
        private string _targetVersion;

        private SolidColorBrush _headerColor;

        public string DisplayName
        {
            get => _displayName;
            set => SetProperty(ref _displayName, value);
        }
        public string HardwareVersion
        {
            get => _hardwareVersion;
            set
            {
                SetProperty(ref _hardwareVersion, value);
                RaisePropertyChanged(nameof(HeaderColor));
            }
        }
        public string TargetVersion
        {
            get => _targetVersion;
            set
            {
                SetProperty(ref _targetVersion, value);
                RaisePropertyChanged(nameof(HeaderColor));
            }
        }
        
        /// <summary>
        /// The getter rebuilds the brush from Compare on every read, so a value assigned through
        /// the setter is replaced on the next read.
        /// </summary>
        public SolidColorBrush HeaderColor
        {
            get
            {
                if (Compare())
                {
                    _headerColor = new SolidColorBrush(Colors.Green);
                }
                else
                {
                    _headerColor = new SolidColorBrush(Colors.Red);
                }
                return _headerColor;
            }

            set => SetProperty(ref _headerColor, value);
        }

        /// <summary>
        /// Equal lengths need an exact match; otherwise the longer version must contain the shorter
        /// one, e.g. hardware ABC and target ABCD match. An empty target with a non-empty hardware
        /// version matches, but a non-empty target with an empty hardware version does not.
        /// </summary>
        private bool Compare()
        {
            if (TargetVersion.Length != 0 && HardwareVersion.Length==0)
            {
                return false;
            }
            if (TargetVersion.Length == HardwareVersion.Length)
            {
                if (TargetVersion == HardwareVersion)
                    return true;
                return false;
            }
            else if (TargetVersion.Length > HardwareVersion.Length)
            {
                if (TargetVersion.Contains(HardwareVersion))
                    return true;
                return false;
            }
            else if (HardwareVersion.Length > TargetVersion.Length)
            {
                if (HardwareVersion.Contains(TargetVersion))
                    return true;
                return false;
            }

            return false;
        }

        /// <summary>
        /// Copies the three strings; the colour is derived from them, so it follows.
        /// </summary>
        public ImageDisplayModel Copy()
        {
            return new ImageDisplayModel
            {
                DisplayName = DisplayName,
                HardwareVersion = HardwareVersion,
                TargetVersion = TargetVersion
            };
        }
    }
}
