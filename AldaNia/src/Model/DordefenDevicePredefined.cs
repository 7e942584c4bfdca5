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
        public const uint RegSupport_BravoTia                   = 0x00000002;   // the unit keeps tech data (BravoTia)
        public const uint SysInfo_SwVersion                     = 0x00000010;   // main image version
        public const uint SysInfo_BuildId                       = 0x00000014;
        public const uint SysInfo_PicVer                        = 0x00000018;
        public const uint SysInfo_BtVer                         = 0x0000001C;
        public const uint SysInfo_BoardConfig                   = 0x00000020;
        public const uint SysInfo_FpgaSw                        = 0x00000024;
        public const uint SysInfo_FpgaHw                        = 0x00000028;
        public const uint SysInfo_XferBufAdr                    = 0x0000002C;   // where the secured configuration goes
        public const uint SysInfo_ChanListAdr                   = 0x00000030;   // where the unsecured configuration (channel list) goes

        // PC control block.
        public const uint PcCtrl_Reset                          = 0x00000100;   // writing PcCtrl_Reset_Command reboots the unit
        public const uint PcCtrl_Reset_Command                  = 0x00000001;
        public const uint PcCtrl_Mode                           = 0x00000104;   // operating mode of the unit
        public const uint PcCtrl_Mode_Normal                    = 0x00000000;
        public const uint PcCtrl_Mode_Update                    = 0x00000001;   // the unit accepts configuration uploads
        public const uint PcCtrl_WaveId                         = 0x00000110;   // selects the slot PcCtrl_WaveData shows
        public const uint PcCtrl_WaveData                       = 0x00000114;   // value of the selected slot
        public const uint PcCtrl_SystemSnLow                    = 0x00000118;   // low 32 bits of the system serial number
        public const uint PcCtrl_SystemSnHigh                   = 0x0000011C;
        public const uint PcCtrl_Antenna                        = 0x00000120;   // antenna setting (AntennaSetting.AntennaValue)
        public const uint PcCtrl_UnsecuredCfgAddress            = 0x00000130;   // after an unsecured configuration upload: its address,
        public const uint PcCtrl_UnsecuredCfgLength             = 0x00000134;   // its length,
        public const uint PcCtrl_Command                        = 0x00000138;   // then the command that applies it
        public const uint PcCtrl_Command_ApplyUnsecuredCfg      = 0x00000001;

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

        // Modem login values, kept in flash: each has a length word, then up to ModemValueMaxLength
        // ASCII characters.
        public const uint Modem_ApnLength                       = 0xF9F00000;
        public const uint Modem_Apn                             = 0xF9F00004;
        public const uint Modem_UserLength                      = 0xF9F00100;
        public const uint Modem_User                            = 0xF9F00104;
        public const uint Modem_PasswordLength                  = 0xF9F00200;
        public const uint Modem_Password                        = 0xF9F00204;
        public const uint ModemValueMaxLength                   = 0x000000FC;

        /// <summary>
        /// Size of the buffer handed to SerialEngine.ReadChannelLst, which takes no length.
        /// </summary>
        public const int ChannelListMaxSize                     = 0x10000;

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
