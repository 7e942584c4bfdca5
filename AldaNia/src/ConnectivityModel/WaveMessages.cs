/*
 * Declares the numeric codes and one fixed binary layout for WAVE2 messages: parameter type codes,
 * port codes, and the reply that carries a status and a site number after a new site is
 * registered.
 */
using System.Runtime.InteropServices;

namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// Codes run from 1 to 17 by implicit numbering, then jump to 100 and 101, which leaves the
    /// range below 100 for regular codes.
    /// </summary>
    public enum PARAMTYPES : uint
    {
        WAVE2_PARAMTYPE_FIRSTNAME = 1,
        WAVE2_PARAMTYPE_OPERATORLIST,
        WAVE2_PARAMTYPE_SKU,
        WAVE2_PARAMTYPE_DEVICETYPE,
        WAVE2_PARAMTYPE_REGISTRATION_STATUS,
        WAVE2_PARAMTYPE_PARTNUMBER,
        WAVE2_PARAMTYPE_OPERATORLISTALL,
        WAVE2_PARAMTYPE_OPERATORNAME,
        WAVE2_PARAMTYPE_INTERNET_CNX_STATUS,
        WAVE2_PARAMTYPE_DEVICE_CNX_STATUS,
        WAVE2_PARAMTYPE_OPERATOR_REGISTRATION,
        WAVE2_PARAMTYPE_SWUPGRADE_ACK,
        WAVE2_PARAMTYPE_AUTHORIZATION,
        WAVE2_PARAMTYPE_DEVICEFEATURES,
        WAVE2_PARAMTYPE_BASESKU,
        WAVE2_PARAMTYPE_DEVICENAME,
        WAVE2_PARAMTYPE_WAVEFLOW,

        WAVE2_PARAMTYPE_DEBUG_LOGLEVEL = 100,
        WAVE2_PARAMTYPE_DEBUG = 101
    }

    public enum PORTTYPES : byte
    {
        WAVE2_PORTTYPES_NU = 0,
        WAVE2_PORTTYPES_CU1 = 1,
        WAVE2_PORTTYPES_CU2 = 2,
        WAVE2_PORTTYPES_CU3 = 3,
        WAVE2_PORTTYPES_CU4 = 4
    }

    //Create New Site Response
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct c2dMsg_Register_NewSite_Rsp
    {
        /// <summary>
        /// Sequential layout with Pack = 1 makes the struct exactly 8 bytes, with status at offset
        /// 0 and siteID at offset 4; reordering these fields changes the byte layout.
        /// </summary>
        public uint status;
        public uint siteID;
    }


}
