/*
 * Defines the device kinds, the one-byte message type codes for each direction between a
 * distributor or home unit and a central controller, and the notification channels. Codes sent to
 * the controller lie from 0x01 to 0x5a and replies from 0x6e to 0x8e, so the two ranges never
 * overlap.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace AldaNia.ConnectivityModel
{
    public enum DeviceType
    {
        Unknown = 0,
        Pro = 1,
        Quatra = 2,
        GoX = 3,
        GoRed = 4,
        GoM = 5,
        DuoPlus = 6,
        Prime = 7
    };
            
    /// <summary>
    /// Byte-backed, so each value casts directly to or from one byte; with no zero member,
    /// default(D2CMSGTYPE) names no message.
    /// </summary>
    public enum D2CMSGTYPE : Byte
    {
        // UK/DH message definition (sent from Distributor/Home to Central Controller)
        D2CMSG_BRAVOTIA = 0X01,
        D2CMSG_REGISTER_NEWSITE = 0X0a,
        D2CMSG_REGISTER_ASSOC_SYSTEM = 0X0b,
        D2CMSG_REGISTER_DISASSOC_SYSTEM = 0X0c,
        D2CMSG_REGISTER_ASSOC_BOARD = 0X0d,
        D2CMSG_REGISTER_DISASSOC_BOARD = 0X0e,
        D2CMSG_REGISTER_OPERATOR = 0X0f,
        D2CMSG_REGISTER_ASSOC_NOTIFICATION = 0X10,
        D2CMSG_REGISTER_EDITSITE = 0X11,
        D2CMSG_REGISTER_ASSOC_BOARD_MULTICU = 0X12,
        D2CMSG_REGISTER_WINDJAMMER = 0X13,
        D2CMSG_PARAM_GET = 0X14,
        D2CMSG_PARAM_SET = 0X15,
        D2CMSG_DEVICE_CONFIG_RSP = 0X1e,
        D2CMSG_SWVER = 0X28,
        D2CMSG_SWVER_MULTICU = 0X29,
        D2CMSG_SWLIST = 0X2a,
        D2CMSG_SWVER_DISTI = 0X2B,
        D2CMSG_SWLIST_MULTICU = 0X2c,
        // additional message definition (sent from Distributor/Home to Central Controller)SKAL management
        D2CMSG_REGISTER_ASSOC_SKAL = 0X32,
        // debug messages
        D2CMSG_DEBUG_ADDFAKEFACTORYINFO = 0x5a,
    };

    /// <summary>
    /// Most replies sit 0x64 above their request, e.g. 0x0a to 0x6e, but the WINDJAMMER pair (0x13,
    /// 0x74) doesn't, so reply codes can't be computed.
    /// </summary>
    public enum C2DMSGTYPE : Byte
    {
        //UK/DH message defintation (send from Central Controller to Distributor/Home)
        UNKNOWN = 0,
        C2DMSG_REGISTER_NEWSITE_RSP = 0x6e,
        C2DMSG_REGISTER_ASSOC_SYSTEM_RSP = 0x6f,
        C2DMSG_REGISTER_DISASSOC_SYSTEM_RSP = 0x70,
        C2DMSG_REGISTER_ASSOC_BOARD_RSP = 0x71,
        C2DMSG_REGISTER_DISASSOC_BOARD_RSP = 0x72,
        C2DMSG_REGISTER_OPERATOR_RSP = 0x73,
        C2DMSG_REGISTER_WINDJAMMER_RSP = 0x74,
        C2DMSG_PARAM_GET_RSP = 0x78,
        C2DMSG_PARAM_SET_RSP = 0x79,
        C2DMSG_DEVICE_CONFIG = 0x82,
        C2DMSG_IP_CONFIG = 0x83,
        C2DMSG_SWUPDATE = 0x8c,
        C2DMSG_SWUPDATE_MULTICU = 0x8d,
        C2DMSG_SWLIST = 0x8e
    };

    /// <summary>
    /// Email and Text become 2 and 3 by implicit increment, so 0 names no member; each Description
    /// holds a character reference string.
    /// </summary>
    public enum EnumNotificationType
    {
        [Description("&#XE1B2;")] Console = 1,
        [Description("&#XE0BE;")] Email,
        [Description("&#XE0D8;")] Text
    };
}
