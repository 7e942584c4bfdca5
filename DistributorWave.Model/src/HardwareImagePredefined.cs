/*
 * Static tables used when flashing image files: wait times in milliseconds, a flash address per
 * file name, two upload orders, port names and a display name for each IMAGETYPES value. File
 * names are read from DordefenImageFiles when the class is first used. GetFlashAddress is the
 * lookup over ImageFileAddresses.
 */
using System.Collections.Generic;

namespace DistributorWave.Model
{
    public class HardwareImagePredefined
    {
        public static int SOLOBLUETOOTHWAITTIME     = 150000;    //ms
        public static int GIVENRESTARTTIME          = 3000;      //ms
        public static int EXTRATIMEFORBUD           = 1000;      //ms
        public static int CONFIGUWAITTIME           = 5000;      //ms

        /// <summary>
        /// Several files share an address: CU_FPGAIMG, BMPFLASH and NU_FPGAIMG all map to
        /// 0xF8800000, and both executables map to 0xF8100000. NUUCFG, NUSCFG and WJ_SW map to 0.
        /// </summary>
        public static Dictionary<string, uint> ImageFileAddresses = new Dictionary<string, uint>()
        {
            {DordefenImageFiles.CU_FPGAIMG,        0xF8800000},
            {DordefenImageFiles.CU_FPGASWIMG,      0xF8FB0000},
            {DordefenImageFiles.CUEXECUTABLE,      0xF8100000},
            {DordefenImageFiles.BTFLASHIMG,        0xF8FC0000},
            {DordefenImageFiles.BMPFLASH,          0xF8800000},
            {DordefenImageFiles.EVMDEF,            0xF8000000},
            {DordefenImageFiles.NU_FPGAIMG,        0xF8800000},
            {DordefenImageFiles.NU_FPGASWIMG,      0xF8FB0000},
            {DordefenImageFiles.PICFLASHIMG,       0xF8FE0000},
            {DordefenImageFiles.PIC32FLASHIMG,     0xF9000000},
            {DordefenImageFiles.QREFLASHIMG,       0xF9190000},
            {DordefenImageFiles.NUUCFG,            0x00000000},
            {DordefenImageFiles.NUSCFG,            0x00000000},
            {DordefenImageFiles.WUEXECUTABLE,      0xF8100000},
            {DordefenImageFiles.WJ_SW,             0x00000000}
        };

        /// <summary>
        /// Returns 0 both for a name missing from the table and for a name mapped to 0, so callers
        /// cannot tell the two apart. Matching is exact and case-sensitive: "picflashimg.bin" gives
        /// 0, while "PICFlashImg.bin" gives 0xF8FE0000.
        /// </summary>
        public static uint GetFlashAddress(string fileName)
        {
            if (ImageFileAddresses.ContainsKey(fileName))
            {
                if (ImageFileAddresses[fileName] != 0)
                    return ImageFileAddresses[fileName];
                else return 0;
            }
            else return 0;
        }

        /// <summary>
        /// Eleven names in array order, leaving out BMPFLASH, EVMDEF, QREFLASHIMG and WJ_SW.
        /// </summary>
        public static string[] CuFirstUploadingSequence =
        {
            DordefenImageFiles.PICFLASHIMG,
            DordefenImageFiles.PIC32FLASHIMG,
            DordefenImageFiles.NUUCFG,
            DordefenImageFiles.NUSCFG,
            DordefenImageFiles.CU_FPGAIMG,
            DordefenImageFiles.CU_FPGASWIMG,
            DordefenImageFiles.NU_FPGAIMG,
            DordefenImageFiles.NU_FPGASWIMG,
            DordefenImageFiles.BTFLASHIMG,
            DordefenImageFiles.WUEXECUTABLE,
            DordefenImageFiles.CUEXECUTABLE
        };

        /// <summary>
        /// Thirteen names: the CU order's files plus BMPFLASH and EVMDEF, with NUUCFG first and
        /// those two right after it. QREFLASHIMG and WJ_SW appear in neither order.
        /// </summary>
        public static string[] NuFirstUploadingSequence =
        {
            DordefenImageFiles.NUUCFG,
            DordefenImageFiles.BMPFLASH,
            DordefenImageFiles.EVMDEF,
            DordefenImageFiles.PICFLASHIMG,
            DordefenImageFiles.PIC32FLASHIMG,
            DordefenImageFiles.NUSCFG,
            DordefenImageFiles.CU_FPGAIMG,
            DordefenImageFiles.CU_FPGASWIMG,
            DordefenImageFiles.NU_FPGAIMG,
            DordefenImageFiles.NU_FPGASWIMG,
            DordefenImageFiles.BTFLASHIMG,
            DordefenImageFiles.WUEXECUTABLE,
            DordefenImageFiles.CUEXECUTABLE
        };

        /// <summary>
        /// Five entries, so valid indexes run from 0 to 4. Indexes 0 and 1 hold empty strings and
        /// only 2 to 4 have names, while any index above 4 throws IndexOutOfRangeException.
        /// </summary>
        public static string[] PortConfigLogicalNames =
        {
            "",
            "",
            "NuSlave1",
            "NuSlave2",
            "NuSlave3"
        };

        /// <summary>
        /// Has an entry for all 15 IMAGETYPES values, so a lookup by any defined member succeeds. A
        /// value cast from an integer outside 0 to 14 throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<IMAGETYPES, string> PredefinedDisplayNames = new Dictionary<IMAGETYPES, string>()
        {
            {IMAGETYPES.MainSoftwareImage,        "Main Image"},
            {IMAGETYPES.PicSoftwareImage,        "PIC Image"},
            {IMAGETYPES.BluetoothSoftwareImage,        "Bluetooth"},
            {IMAGETYPES.EVMFile,        "EMV File"},
            {IMAGETYPES.DisplayFile,        "Art File"},
            {IMAGETYPES.JobTypeConfig,        "Configuration"},
            {IMAGETYPES.FPGAHardwareImage,        "FPGA Hardware Image"},
            {IMAGETYPES.FPGASoftwareImage,        "FPGA Software Image"},
            {IMAGETYPES.MultiCUQREImage,        "Multiple CU"},
            {IMAGETYPES.PortConfig,        "PortConfig"},
            {IMAGETYPES.Siren,        "Siren"},
            {IMAGETYPES.NCU,        "NCU"},
            {IMAGETYPES.NCUS,        "NCUS"},
            {IMAGETYPES.DevConfigThaiLand,        "Device Config Thailand"},
            {IMAGETYPES.ProvisionSettingDownload,        "Provision Setting"}
        };

    }
}
