namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// Byte-backed with explicit values starting at 1, so the numbers are fixed; add new kinds at
    /// the end instead of renumbering.
    /// </summary>
    public enum IMAGETYPES : byte
    {
        WAVE2_IMAGETYPE_NU = 1,     // For NU app
        WAVE2_IMAGETYPE_CU = 2,     // For CU app
        WAVE2_IMAGETYPE_NU_PIC = 3, // For NU PIC app
        WAVE2_IMAGETYPE_CU_PIC = 4, // For CU PIC app
        WAVE2_IMAGETYPE_NU_BT = 5,  // For NU Bootloader
        WAVE2_IMAGETYPE_CU_BT = 6,  // For CU Bootloader
        WAVE2_IMAGETYPE_NU_ART = 7,
        WAVE2_IMAGETYPE_CU_ART = 8,
        WAVE2_IMAGETYPE_NU_EVM = 9,
        WAVE2_IMAGETYPE_CU_EVM = 10,
        /// <summary>
        /// Numbering continues past the app and bootloader kinds; config files and FPGA images each
        /// take one value per unit side.
        /// </summary>
        WAVE2_IMAGETYPE_NU_SCFG = 11, // For NU STATIC CONFIG file.
        WAVE2_IMAGETYPE_NU_UCFG = 12, // For NU UNIT CONFIG file.
        WAVE2_IMAGETYPE_NU_FPGA_HW = 13, // For NU FPGA HW
        WAVE2_IMAGETYPE_CU_FPGA_HW = 14, // For CU FPGA HW
        WAVE2_IMAGETYPE_NU_FPGA_SW = 15, // For NU FPGA SW
        WAVE2_IMAGETYPE_CU_FPGA_SW = 16, // For CU FPGA SW
        WAVE2_IMAGETYPE_QRE_SW = 17,
        WAVE2_IMAGETYPE_NU_PIC32 = 18,
        WAVE2_IMAGETYPE_WJ_SW = 19,
    }
}
