namespace AldaNia.Model
{
    /// <summary>
    /// Register ids (addresses handed to SerialEngine.ReadPort, WritePort and WriteReadPort) and the
    /// values written to them, for the registers the serial engine ports read and write.
    /// </summary>
    public class DordefenDevicePredefined
    {
        // System information block, read only.
        public const uint SysInfo_UniqueIdLow                   = 0x00000000;   // low 32 bits of the 64-bit unique id
        public const uint SysInfo_UniqueIdHigh                  = 0x00000004;   // high 32 bits of the unique id
        public const uint SysInfo_RegSupport                    = 0x00000040;   // one bit per optional feature
        public const uint RegSupport_UnsecuredSetup             = 0x00000001;   // the unsecured setup slots exist

        // PC control block.
        public const uint PcCtrl_Reset                          = 0x00000100;   // writing PcCtrl_Reset_Command reboots the unit
        public const uint PcCtrl_Reset_Command                  = 0x00000001;
        public const uint PcCtrl_Mode                           = 0x00000104;   // operating mode of the unit
        public const uint PcCtrl_Mode_Normal                    = 0x00000000;
        public const uint PcCtrl_Mode_Update                    = 0x00000001;   // the unit accepts configuration uploads
        public const uint PcCtrl_WaveId                         = 0x00000110;   // selects the slot PcCtrl_WaveData shows
        public const uint PcCtrl_WaveData                       = 0x00000114;   // value of the selected slot

        // Slots selected through PcCtrl_WaveId: the five words of the secured and the unsecured
        // setup part number.
        public const uint PcCtrl_WaveId_Secured_Setup_PN_0      = 0x00000010;
        public const uint PcCtrl_WaveId_Secured_Setup_PN_1      = 0x00000011;
        public const uint PcCtrl_WaveId_Secured_Setup_PN_2      = 0x00000012;
        public const uint PcCtrl_WaveId_Secured_Setup_PN_3      = 0x00000013;
        public const uint PcCtrl_WaveId_Secured_Setup_PN_4      = 0x00000014;
        public const uint PcCtrl_WaveId_UnSecured_Setup_PN_0    = 0x00000018;
        public const uint PcCtrl_WaveId_UnSecured_Setup_PN_1    = 0x00000019;
        public const uint PcCtrl_WaveId_UnSecured_Setup_PN_2    = 0x0000001A;
        public const uint PcCtrl_WaveId_UnSecured_Setup_PN_3    = 0x0000001B;
        public const uint PcCtrl_WaveId_UnSecured_Setup_PN_4    = 0x0000001C;

        /// <summary>
        /// Upload retry count handed to SerialEngine.UploadMemory.
        /// </summary>
        public const int UploadAttempts                         = 3;

        /// <summary>
        /// Pause between two tries of a safe-mode read, in milliseconds.
        /// </summary>
        public const int SafeModeRetryPauseInMilliSeconds       = 10;
    }
}
