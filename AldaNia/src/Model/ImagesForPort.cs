/*
 * Groups a device parameter, a serial port and its embedded images with a download-done flag. Its
 * methods work on the Images list in place: ordering it for upload, checking each image, dropping
 * image types for certain device kinds, and copying target versions from a display model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DistributorWave.Model;

namespace AldaNia.Model
{
    public class ImagesForPort
    {
        public DordefenDeviceParam HardwareParam { get; set; }
        public SerialEnginePort ThePort { get; set; }
        public List<DordefenEmbeddedImage> Images { get; set; }
        public bool DownloadCompleted { get; set; }

        /// <summary>
        /// OrderBy is stable, so images with equal UploadSequence keep their relative order; the
        /// result replaces the list object.
        /// </summary>
        public void SortUploadSequence()
        {
            Images = Images.OrderBy(x => x.UploadSequence).ToList();
        }
        /// <summary>
        /// Because &amp;&amp; short-circuits, Compare is no longer called once one image fails; an
        /// empty list returns true.
        /// </summary>
        public bool CompareImages()
        {
            bool imageAllMatched = true;
            foreach (var image in Images)
            {
                imageAllMatched = imageAllMatched && image.Compare();
            }
            return imageAllMatched;
        }
        /// <summary>
        /// Matches are gathered first and removed afterwards, since removing from Images inside its
        /// own foreach would throw on the next step.
        /// </summary>
        public void RemoveUnusedImagesForQ1000()
        {
            var imagesToBeRemoved = new List<DordefenEmbeddedImage>();
            foreach (var image in Enumerable.Reverse(Images))
            {
                if (image.ImageType == IMAGETYPES.BluetoothSoftwareImage || image.ImageType == IMAGETYPES.Siren || image.ImageType == IMAGETYPES.NCU
                    || image.ImageType == IMAGETYPES.NCUS || image.ImageType == IMAGETYPES.DevConfigThaiLand || image.ImageType == IMAGETYPES.ProvisionSettingDownload)
                {
                    imagesToBeRemoved.Add(image);
                }
            }
            foreach (var image in imagesToBeRemoved)
            {
                Images.Remove(image);
            }
        }
        /// <summary>
        /// Only the first Bluetooth image is removed; the break is required because continuing the
        /// foreach after Remove would throw.
        /// </summary>
        public void RemoveBluetoothImageForLittleFoot()
        {
            foreach (var image in Images)
            {
                if (image.ImageType == IMAGETYPES.BluetoothSoftwareImage)
                {
                    Images.Remove(image);
                    break;
                }
            }
        }
        public void ChangeConfigSequence()
        { 
            foreach (var image in Images)
            {
            }
        }
        public void ChangeNCUSSkuConfig(List<DeviceSettingModel> cachedCountryAndOperators)
        {
            foreach (var image in Images)
            {
            }
        }
        /// <summary>
        /// Only NCUS and provisioning images are touched. If several display entries share the
        /// name, the last one's TargetVersion wins; with no match FileVersion stays as it was.
        /// </summary>
        public void UpdateNCUSRelated(DisplayModel model)
        {
            foreach (var image in Images)
            {
                if (image.ImageType == IMAGETYPES.NCUS || image.ImageType == IMAGETYPES.ProvisionSettingDownload)
                {
                    foreach (var display in model.ImagesForDisplay)
                    {
                        if (display.DisplayName == image.DisplayName)
                        {
                            image.FileVersion = display.TargetVersion;
                        }
                    }
                }
            }
        }
    }
}
