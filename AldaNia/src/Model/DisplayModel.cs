/*
 * View model for one device: its label, serial number, id, three SKU values with labels, and an
 * observable list of firmware images with hardware and target versions. Images are added without
 * duplicates and can be filtered by device type. ChangeNCUSSkuConfig picks a target version for
 * configuration images from cached country and operator configs, using FindTheLatest and
 * FindTheHighest. Those two rank configs by the two-digit number at positions 16 to 17.
 * FindLatestAgain and GetOpCountryAndVersions instead compare a four-character code plus major and
 * minor numbers.
 */
using DistributorWave.Model;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AldaNia.Model
{
    public class DisplayModel : BindableBase
    {
        private string _label;
        private string _systemSerialNumber;
        private string _uniqueId;

        private string _baseSKU;
        private string _currentSKU;
        private string _newSKU;

        private string _baseSkuLable;
        private string _currentSkuLable;
        private string _newSkuLable;

        private ObservableCollection<ImageDisplayModel> _imagesForDisplay;

        public string Label { get => _label; set => SetProperty(ref _label, value); }
        public string SystemSerialNumber { get => _systemSerialNumber; set => SetProperty(ref _systemSerialNumber, value); }
        public string UniqueId { get => _uniqueId; set => SetProperty(ref _uniqueId, value); }

        /// <summary>
        /// The strings start empty rather than null, and the image list exists before any
        /// AddImageDisplayModel call.
        /// </summary>
        public DisplayModel()
        {
            Label = string.Empty;
            SystemSerialNumber = string.Empty;
            UniqueId = string.Empty;
            ImagesForDisplay = new ObservableCollection<ImageDisplayModel>();
        }

        public string BaseSKU { get => _baseSKU; set => SetProperty(ref _baseSKU, value); }
        public string CurrentSKU { get => _currentSKU; set => SetProperty(ref _currentSKU, value); }
        public string NewSKU { get => _newSKU; set => SetProperty(ref _newSKU, value); }
        public string BaseSkuLabel { get => _baseSkuLable; set => SetProperty(ref _baseSkuLable, value); }
        public string CurrentSkuLabel { get => _currentSkuLable; set => SetProperty(ref _currentSkuLable, value); }
        public string NewSkuLabel { get => _newSkuLable; set => SetProperty(ref _newSkuLable, value); }

        public ObservableCollection<ImageDisplayModel> ImagesForDisplay { get => _imagesForDisplay; set => SetProperty(ref _imagesForDisplay, value); }

        public void AddImageDisplayModel(ImageDisplayModel model)
        {
            if (!AlreadyExist(model))
            {
                ImagesForDisplay.Add(model);
            }
        }
        /// <summary>
        /// Two images count as the same when display name, hardware version and target version all
        /// match exactly; other properties are ignored.
        /// </summary>
        public bool AlreadyExist(ImageDisplayModel model)
        {
            foreach (var img in ImagesForDisplay)
            {
                if (img.DisplayName == model.DisplayName && img.HardwareVersion == model.HardwareVersion && img.TargetVersion == model.TargetVersion)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets only the base and current SKU; the new SKU and all labels are left as they were.
        /// </summary>
        public void SetSkus(string baseSku, string currentSku)
        {
            BaseSKU = baseSku;
            CurrentSKU = currentSku;
        }

        /// <summary>
        /// Returns new ImageDisplayModel objects made by Copy, so edits to the result do not touch
        /// the displayed list.
        /// </summary>
        public List<ImageDisplayModel> CopyImages()
        {
            List<ImageDisplayModel> result = new List<ImageDisplayModel>();
            foreach (var i in ImagesForDisplay)
            {
                result.Add(i.Copy());
            }
            return result;
        }

        public void RemoveUnwantedImagesForQ1000NU()
        {
            // Reverse buffers the items first, so removing from the collection inside the loop
            // does not break the enumeration.
            foreach (var img in ImagesForDisplay.Reverse())
            {
                if(img.DisplayName == "Configuration" || img.DisplayName == "Bluetooth")
                {
                    ImagesForDisplay.Remove(img);
                }
            }
        }

        public void RemoveBluetoothImageForLittleFoot()
        {
            // The break right after Remove stops enumerating the changed collection, so only the
            // first Bluetooth image is removed.
            foreach (var img in ImagesForDisplay)
            {
                if (img.DisplayName == "Bluetooth")
                {
                    ImagesForDisplay.Remove(img);
                    break;
                }
            }
        }

        /// <summary>
        /// Only configuration and port config images whose hardware version has at least 18
        /// characters are considered. For each, configs that start with the first 16 characters of
        /// its hardware version are the candidates. The target becomes the latest candidate, or the
        /// hardware version itself when no candidate wins. Images with no candidates keep their
        /// target.
        /// </summary>
        public void ChangeNCUSSkuConfig(List<DeviceSettingModel> cachedCountryAndOperators)
        {
            foreach (var img in ImagesForDisplay)
            {
                if (img.DisplayName == "Configuration" || img.DisplayName == "PortConfig2" || img.DisplayName == "PortConfig3" || img.DisplayName == "PortConfig4")
                {
                    if (!string.IsNullOrEmpty(img.HardwareVersion) && img.HardwareVersion.Length >= 18)
                    {
                        var hardwareFirst16 = img.HardwareVersion.Substring(0, 16);
                        List<DeviceSettingModel> opConfigs = cachedCountryAndOperators.Where(d => d.Config.StartsWith(hardwareFirst16, StringComparison.Ordinal)).ToList();
                        if(opConfigs!=null && opConfigs.Count > 0)
                        {
                            var targetVersion = FindTheLatest(opConfigs);
                            if (string.IsNullOrEmpty(targetVersion))
                            {
                                // This happens when several candidates exist but none has a
                                // positive number at positions 16 to 17.
                                img.TargetVersion = img.HardwareVersion;
                            }
                            else
                            {
                                img.TargetVersion = targetVersion;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A single config is returned as is, without the length and number checks that
        /// FindTheHighest applies.
        /// </summary>
        public static string FindTheLatest(List<DeviceSettingModel> opConfigs)
        {
            if (opConfigs.Count == 0)
                return string.Empty;
            else if (opConfigs.Count == 1)
                return opConfigs[0].Config;
            else if (opConfigs.Count > 1)
            {
                return FindTheHighest(opConfigs);
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the config with the largest two-digit number at positions 16 to 17, e.g. endings
        /// 01 and 03 pick the one ending in 03. Ties keep the earlier config. Configs shorter than
        /// 18 characters, or with a zero or non-numeric number, are never picked, so a list of only
        /// such configs gives empty.
        /// </summary>
        public static string FindTheHighest(List<DeviceSettingModel> opConfigs)
        {
            int maxNumber = 0;
            string returnString = string.Empty;

            foreach (var op in opConfigs)
            {
                if (op.Config.Length >=18)
                {
                    int.TryParse(op.Config.Substring(16, 2), out int lastPart);
                    if(lastPart > maxNumber)
                    {
                        maxNumber = lastPart;
                        returnString = op.Config;
                    }
                }
            }
            return returnString;
        }
        /// <summary>
        /// Returns the highest-versioned config among those whose code matches the hardware
        /// version. Returns empty when no code matches.
        /// </summary>
        public static string FindLatestAgain(List<DeviceSettingModel> opConfigs, string hardwareVersion)
        {
            int firstNumber = 0;
            int secondNumber = 0;
            string firstCountryAndOp = GetOpCountryAndVersions(hardwareVersion, out firstNumber, out secondNumber);

            DeviceSettingModel max = null;

            // Among configs whose code matches, the major number decides first and the minor
            // number breaks ties; equal versions keep the earlier config.
            foreach (var op in opConfigs)
            {
                int firstNumberLoop = 0;
                int secondNumberLoop = 0;

                string secondCountryAndOp = GetOpCountryAndVersions(op.Config, out firstNumberLoop, out secondNumberLoop);

                if(max == null || max != null)
                {
                    if (max == null)
                    {
                        // The code comparison ignores case. Later configs with the same code are
                        // ranked by version numbers.
                        if (firstCountryAndOp.ToUpper() == secondCountryAndOp.ToUpper())
                            max = op;
                    }
                    else if (firstCountryAndOp.ToUpper() == secondCountryAndOp.ToUpper())
                    {
                        int firstNumberMax = 0;
                        int secondNumberMax = 0;
                        // The current maximum's numbers are parsed again on each comparison.
                        GetOpCountryAndVersions(max.Config, out firstNumberMax, out secondNumberMax);

                        if (firstNumberLoop>firstNumberMax)
                        {
                            max = op;
                        }
                        else if(firstNumberMax == firstNumberLoop)
                        {
                            if(secondNumberLoop > secondNumberMax)
                            {
                                max = op;
                            }
                        }
                    }
                }
            }

            if (max != null)
                return max.Config;

            return string.Empty;
        }

        /// <summary>
        /// Splits a version string by position: four characters from index 8 are the returned code,
        /// two from index 13 are the major number, and two from index 16 are the minor number. For
        /// an 18-character sample such as HHHHHHHHCCOO-05-03 this gives CCOO, 5 and 3. Parts beyond
        /// the string's length stay empty and parse to 0, and the characters at 12 and 15 are not
        /// checked.
        /// </summary>
        public static string GetOpCountryAndVersions(string version, out int topVersion, out int minorVersion)
        {
            string opCountry = string.Empty;
            string majorVersion = string.Empty;
            string minorVer = string.Empty;

            if (version.Length > 12)
            {
               opCountry = version.Substring(8, 4);
            }

            if (version.Length > 15)
            {
                majorVersion = version.Substring(13, 2);
            }
            if (version.Length >= 18)
            {
                minorVer = version.Substring(16, 2);
            }

            int.TryParse(majorVersion, out topVersion);
            int.TryParse(minorVer, out minorVersion);

            return opCountry;
        }
    }
}
