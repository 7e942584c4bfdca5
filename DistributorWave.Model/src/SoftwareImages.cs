/*
 * Data shapes for image updates. ImageFile holds one file's bytes, identifiers, flash address and
 * progress flags. SoftwareUpdateFileType groups the files of one IMAGETYPES entry with its
 * versions, and DordefenImageFiles names each file.
 */
using System.Collections.Generic;

namespace DistributorWave.Model
{
    public class ImageFile
    {
        public string FileName { get; set; }
        public byte[] BinaryImage { get; set; }
        public uint FileSize { get; set; }
        /// <summary>
        /// GetConfigFilePartNumberWithRevision returns this value, together with UniqueID, from the
        /// first file of the JobTypeConfig group.
        /// </summary>
        public string PartNumberWithRevision { get; set; }
        public ulong MasterUniqueID { get; set; }
        public ulong UniqueID { get; set; }
        public uint FlashAddress { get; set; }
        public bool Downloaded { get; set; }
        public bool UploadedToDevice { get; set; }
        public int TriedUploadedCount { get; set; }
        public bool HardwareVersionUptodate { get; set; }
        public bool ReallyUploaded { get; set; }
        public string FileVersion { get; set; }
        public string DisplayName { get; set; }
        public int PortID { get; set; }
        public string PortLogicalName { get; set; }
    }

    public class SoftwareUpdateFileType
    {
        public IMAGETYPES ImageType { get; set; }
        public string FileVersion { get; set; }
        public string HardwareVersion { get; set; }
        public string SAS { get; set; }
        public bool NeedDownload { get; set; }
        public string DisplayName { get; set; }
        public int PortID { get; set; }
        public List<ImageFile> Files { get; set; }
    }

    public class DordefenImageFiles
    {
        /// <summary>
        /// These names are the keys of HardwareImagePredefined.ImageFileAddresses and the entries
        /// of its upload orders, matched exactly and case-sensitively. The fields are not readonly,
        /// but those tables copy the strings when first built, so reassigning a field later leaves
        /// them unchanged.
        /// </summary>
        public static string WUEXECUTABLE       = "WuExecutable.sec";
        public static string CUEXECUTABLE       = "CuExecutable.sec";
        public static string WJ_SW              = "wj_sw.tar";
        public static string PICFLASHIMG        = "PICFlashImg.bin";
        public static string PIC32FLASHIMG      = "PIC32FlashImg.bin";
        public static string BTFLASHIMG         = "BTFlashImg.bin";
        public static string EVMDEF             = "EvmDef.bin";
        public static string BMPFLASH           = "BmpFlash.bin";
        public static string NUSCFG             = "NuSCfg.bin";
        public static string NUUCFG             = "NuUCfg.bin";
        public static string NU_FPGAIMG         = "NU_FpgaImg.bin";
        public static string CU_FPGAIMG         = "CU_FpgaImg.bin";
        public static string NU_FPGASWIMG       = "NU_FpgaSWImg.bin";
        public static string CU_FPGASWIMG       = "CU_FpgaSWImg.bin";
        public static string QREFLASHIMG        = "QreFlashImg.bin";
    }
}
