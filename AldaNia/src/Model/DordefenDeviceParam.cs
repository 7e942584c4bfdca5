/*
 * Holds raw identity, version and address words read from a device and turns them into display
 * strings. The version getters call FixDefaultsAndEndianes once per instance, guarded by
 * _fixDefaultAndEndian. That call blanks some placeholder values and byte-swaps the configuration
 * word arrays. The getters then slice bit fields out of the words through GetHexVersonString and
 * join the pieces with "-". Configuration versions are decoded separately by
 * GetConfigurationVersion, which reads characters from the byte-swapped arrays. UpdateFlashAddress
 * writes this device's configuration addresses into the shared
 * HardwareImagePredefined.ImageFileAddresses table, so other code reading that table sees the
 * values of the last instance that ran it.
 */
using DistributorWave.Model;
using System;
using System.Text;

namespace AldaNia.Model
{
    /// <summary>
    /// Fields are public and filled from outside; the version getters assume they are fully
    /// populated before their first call, because the one-time fix-up reads them at that moment.
    /// </summary>
    public class DordefenDeviceParam
    {
        public bool ReadingAllPortStatus;

        public int PortsRead;

        /// <summary>
        /// Per-port identifiers: _UniqueID serves port 1 and any port number that GetPortUniqueID
        /// does not match.
        /// </summary>
        public ulong _UniqueID = 0;
        public ulong _SystemSN = 0;         //hold as uint64;
        public UInt32 _SwVersion = 0;
        public UInt32 _BuildId = 0;
        public UInt32 _PicVer = 0;
        public UInt32 _BtVer = 0;
        public UInt32 _CloudBufAdr = 0;
        public UInt32 _CloudInfo = 0;
        public UInt32 _GlobalFlags = 0;
        public UInt32 _AntStat = 0;
        public UInt32 _ChanListAdr = 0;
        public UInt32 _XferBufAdr = 0;
        public UInt32 _RegSupport = 0;
        public UInt32 _BoardConfig = 0;
        public UInt32 _FpgaSw = 0;
        public UInt32 _FpgaHw = 0;
        public UInt32 _FpgaHwAlt = 0;
        public UInt32 _FpgaHwRunning = 0;
        /// <summary>
        /// UnSecuredFeatureSupported must be set before the first version call, because the fix-up
        /// only byte-swaps the _UnSecVerSet arrays when it is true at that moment.
        /// </summary>
        public UInt32 _Qre = 0;
        public bool UnSecuredFeatureSupported;
        public bool _bIsNu;

        /// <summary>
        /// Set only at the end of FixDefaultsAndEndianes; the getters test it so the array byte
        /// swap is applied once, and Log prints it so the reader knows which byte order the logged
        /// arrays were in.
        /// </summary>
        private bool _fixDefaultAndEndian = false;

        /* Security Module Variables */
        public UInt32[] _SecVerSet = new UInt32[5];
        /// <summary>
        /// Each word packs up to four characters, lowest byte first after the swap, and
        /// GetConfigurationVersion reads five words, so these five-element arrays hold at most 20
        /// characters. The number suffix matches the port number used by ConfigVersion and the
        /// display-name suffix used by SoftwareVersion.
        /// </summary>
        public UInt32[] _UnSecVerSet = new UInt32[5];
        public UInt32[] _ArtVerSet = new UInt32[4];
        public UInt32[] _EvmVerSet = new UInt32[4];
        public UInt32[] _SecVerSet2 = new UInt32[5];
        public UInt32[] _SecVerSet3 = new UInt32[5];
        public UInt32[] _SecVerSet4 = new UInt32[5];
        public UInt32[] _UnSecVerSet2 = new UInt32[5];
        public UInt32[] _UnSecVerSet3 = new UInt32[5];
        public UInt32[] _UnSecVerSet4 = new UInt32[5];

        /// <summary>
        /// isSolo and _bIsNu choose which format the PIC image version string takes; _bIsNu also
        /// picks the leading digit of the FPGA hardware version.
        /// </summary>
        public bool isSolo;
        public bool supportingDeviceSetting;
        public bool addingSlavePortsAutomatically;
        public bool needFilterLockedSku;
        public bool quatraCu;

        /// <summary>
        /// Identifiers for ports 2 to 4, returned by GetPortUniqueID.
        /// </summary>
        public ulong _UniqueID2 = 0;
        public ulong _UniqueID3 = 0;
        public ulong _UniqueID4 = 0;

        /// <summary>
        /// Maps 2, 3 and 4 to their own identifiers; every other value, including 1, 0 and
        /// negatives, falls back to _UniqueID, so an out-of-range port never throws.
        /// </summary>
        public ulong GetPortUniqueID(int portID)
        {
            switch (portID)
            {
                case 2: return _UniqueID2;
                case 3: return _UniqueID3;
                case 4: return _UniqueID4;
                default: return _UniqueID;
            }
        }

        /// <summary>
        /// Writes one line per field between banner lines. The unsecured arrays, _FpgaHwAlt,
        /// _FpgaHwRunning, the port flags and the read-status fields are not logged. Array elements
        /// are indexed directly, so the arrays must keep at least their declared lengths.
        /// </summary>
        public void Log(SeriLog.IDWLogger logger)
        {
            logger.LogInfo("===================================================================================");
            logger.LogInfo("-------------- Start of Hardware Info (read from the hardware)--------------");
            // Logged first because it tells whether the array values below are still raw or
            // already byte-swapped.
            logger.LogInfo(string.Format("Hardware info: DordefenDeviceParam: _fixDefaultAndEndian={0}", _fixDefaultAndEndian));
            logger.LogInfo(string.Format("_UniqueID={0}", _UniqueID));
            logger.LogInfo(string.Format("_UniqueID2={0}", _UniqueID2));
            logger.LogInfo(string.Format("_UniqueID3={0}", _UniqueID3));
            logger.LogInfo(string.Format("_UniqueID4={0}", _UniqueID4));
            logger.LogInfo(string.Format("_SystemSN={0}", _SystemSN));
            logger.LogInfo(string.Format("_SwVersion={0}", _SwVersion));
            logger.LogInfo(string.Format("_BuildId={0}", _BuildId));
            logger.LogInfo(string.Format("_PicVer={0}", _PicVer));
            logger.LogInfo(string.Format("_BtVer={0}", _BtVer));
            logger.LogInfo(string.Format("_CloudBufAdr={0}", _CloudBufAdr));
            logger.LogInfo(string.Format("_CloudInfo={0}", _CloudInfo));
            logger.LogInfo(string.Format("_GlobalFlags={0}", _GlobalFlags));
            logger.LogInfo(string.Format("_AntStat={0}", _AntStat));
            logger.LogInfo(string.Format("_ChanListAdr={0}", _ChanListAdr));
            logger.LogInfo(string.Format("_XferBufAdr={0}", _XferBufAdr));
            logger.LogInfo(string.Format("_RegSupport={0}", _RegSupport));
            logger.LogInfo(string.Format("_BoardConfig={0}", _BoardConfig));
            logger.LogInfo(string.Format("_FpgaSw={0}", _FpgaSw));
            logger.LogInfo(string.Format("_FpgaHw={0}", _FpgaHw));
            logger.LogInfo(string.Format("_Qre={0}", _Qre));
            logger.LogInfo(string.Format("_SecVerSet[0]={0}", _SecVerSet[0]));
            logger.LogInfo(string.Format("_SecVerSet[1]={0}", _SecVerSet[1]));
            logger.LogInfo(string.Format("_SecVerSet[2]={0}", _SecVerSet[2]));
            logger.LogInfo(string.Format("_SecVerSet[3]={0}", _SecVerSet[3]));
            logger.LogInfo(string.Format("_SecVerSet[4]={0}", _SecVerSet[4]));
            logger.LogInfo(string.Format("_SecVerSet2[0]={0}", _SecVerSet2[0]));
            logger.LogInfo(string.Format("_SecVerSet2[1]={0}", _SecVerSet2[1]));
            logger.LogInfo(string.Format("_SecVerSet2[2]={0}", _SecVerSet2[2]));
            logger.LogInfo(string.Format("_SecVerSet2[3]={0}", _SecVerSet2[3]));
            logger.LogInfo(string.Format("_SecVerSet2[4]={0}", _SecVerSet2[4]));
            logger.LogInfo(string.Format("_SecVerSet3[0]={0}", _SecVerSet3[0]));
            logger.LogInfo(string.Format("_SecVerSet3[1]={0}", _SecVerSet3[1]));
            logger.LogInfo(string.Format("_SecVerSet3[2]={0}", _SecVerSet3[2]));
            logger.LogInfo(string.Format("_SecVerSet3[3]={0}", _SecVerSet3[3]));
            logger.LogInfo(string.Format("_SecVerSet3[4]={0}", _SecVerSet3[4]));
            logger.LogInfo(string.Format("_SecVerSet4[0]={0}", _SecVerSet4[0]));
            logger.LogInfo(string.Format("_SecVerSet4[1]={0}", _SecVerSet4[1]));
            logger.LogInfo(string.Format("_SecVerSet4[2]={0}", _SecVerSet4[2]));
            logger.LogInfo(string.Format("_SecVerSet4[3]={0}", _SecVerSet4[3]));
            logger.LogInfo(string.Format("_SecVerSet4[4]={0}", _SecVerSet4[4]));
            logger.LogInfo(string.Format("_EvmVerSet[0]={0}", _EvmVerSet[0]));
            logger.LogInfo(string.Format("_EvmVerSet[1]={0}", _EvmVerSet[1]));
            logger.LogInfo(string.Format("_EvmVerSet[2]={0}", _EvmVerSet[2]));
            logger.LogInfo(string.Format("_EvmVerSet[3]={0}", _EvmVerSet[3]));
            logger.LogInfo(string.Format("_ArtVerSet[0]={0}", _ArtVerSet[0]));
            logger.LogInfo(string.Format("_ArtVerSet[1]={0}", _ArtVerSet[1]));
            logger.LogInfo(string.Format("_ArtVerSet[2]={0}", _ArtVerSet[2]));
            logger.LogInfo(string.Format("_ArtVerSet[3]={0}", _ArtVerSet[3]));
            logger.LogInfo(string.Format("_bIsNu={0}", _bIsNu));
            logger.LogInfo(string.Format("isSolo={0}", isSolo));
            logger.LogInfo("---------------------- End of Hardware Info (read from the hardware)--------------");
            logger.LogInfo("===================================================================================");
        }

        /// <summary>
        /// Normalises raw device words in place and marks the instance as fixed. Nothing here
        /// checks _fixDefaultAndEndian, so a direct second call would run every array word through
        /// SwapEndian4 again; callers should go through the version getters, which guard with the
        /// flag.
        /// </summary>
        public void FixDefaultsAndEndianes()
        {
            // Only the low 24 bits are compared, so any top byte with this 24-bit pattern clears
            // the whole value, and GetMainImageVersion then prints "000-000".
            if ((_SwVersion & 0xFFFFFF) == 0xEE0C0D)    // 15592941
            {
                _SwVersion = 0;
            }

            // A value of 65535 is treated as "no version" and cleared, so the version strings
            // print zeros instead of digits built from it.
            if (_PicVer == 65535)
            {
                _PicVer = 0;
            }

            if (_BtVer == 65535)
            {
                _BtVer = 0;
            }

            // This check runs after the 65535 check, and the two conditions cannot both match.
            // Traced through the non-solo PIC format: 258 would print "001-002", while 769 prints
            // "003-001".
            if (_BtVer == 258)
            {
                _BtVer = 769;
            }

            // Every word of each array goes through DeviceHelper.SwapEndian4 so that
            // GetConfigurationVersion can read its characters starting from the low byte.
            _SecVerSet[0] = DeviceHelper.SwapEndian4(_SecVerSet[0]);
            _SecVerSet[1] = DeviceHelper.SwapEndian4(_SecVerSet[1]);
            _SecVerSet[2] = DeviceHelper.SwapEndian4(_SecVerSet[2]);
            _SecVerSet[3] = DeviceHelper.SwapEndian4(_SecVerSet[3]);
            _SecVerSet[4] = DeviceHelper.SwapEndian4(_SecVerSet[4]);

            _SecVerSet2[0] = DeviceHelper.SwapEndian4(_SecVerSet2[0]);
            _SecVerSet2[1] = DeviceHelper.SwapEndian4(_SecVerSet2[1]);
            _SecVerSet2[2] = DeviceHelper.SwapEndian4(_SecVerSet2[2]);
            _SecVerSet2[3] = DeviceHelper.SwapEndian4(_SecVerSet2[3]);
            _SecVerSet2[4] = DeviceHelper.SwapEndian4(_SecVerSet2[4]);

            _SecVerSet3[0] = DeviceHelper.SwapEndian4(_SecVerSet3[0]);
            _SecVerSet3[1] = DeviceHelper.SwapEndian4(_SecVerSet3[1]);
            _SecVerSet3[2] = DeviceHelper.SwapEndian4(_SecVerSet3[2]);
            _SecVerSet3[3] = DeviceHelper.SwapEndian4(_SecVerSet3[3]);
            _SecVerSet3[4] = DeviceHelper.SwapEndian4(_SecVerSet3[4]);

            _SecVerSet4[0] = DeviceHelper.SwapEndian4(_SecVerSet4[0]);
            _SecVerSet4[1] = DeviceHelper.SwapEndian4(_SecVerSet4[1]);
            _SecVerSet4[2] = DeviceHelper.SwapEndian4(_SecVerSet4[2]);
            _SecVerSet4[3] = DeviceHelper.SwapEndian4(_SecVerSet4[3]);
            _SecVerSet4[4] = DeviceHelper.SwapEndian4(_SecVerSet4[4]);

            // The unsecured arrays are converted only when the feature flag is set, so the flag
            // must not change after this runs or those arrays stay in their unconverted byte
            // order.
            if (UnSecuredFeatureSupported)
            {
                _UnSecVerSet[0] = DeviceHelper.SwapEndian4(_UnSecVerSet[0]);
                _UnSecVerSet[1] = DeviceHelper.SwapEndian4(_UnSecVerSet[1]);
                _UnSecVerSet[2] = DeviceHelper.SwapEndian4(_UnSecVerSet[2]);
                _UnSecVerSet[3] = DeviceHelper.SwapEndian4(_UnSecVerSet[3]);
                _UnSecVerSet[4] = DeviceHelper.SwapEndian4(_UnSecVerSet[4]);

                _UnSecVerSet2[0] = DeviceHelper.SwapEndian4(_UnSecVerSet2[0]);
                _UnSecVerSet2[1] = DeviceHelper.SwapEndian4(_UnSecVerSet2[1]);
                _UnSecVerSet2[2] = DeviceHelper.SwapEndian4(_UnSecVerSet2[2]);
                _UnSecVerSet2[3] = DeviceHelper.SwapEndian4(_UnSecVerSet2[3]);
                _UnSecVerSet2[4] = DeviceHelper.SwapEndian4(_UnSecVerSet2[4]);

                _UnSecVerSet3[0] = DeviceHelper.SwapEndian4(_UnSecVerSet3[0]);
                _UnSecVerSet3[1] = DeviceHelper.SwapEndian4(_UnSecVerSet3[1]);
                _UnSecVerSet3[2] = DeviceHelper.SwapEndian4(_UnSecVerSet3[2]);
                _UnSecVerSet3[3] = DeviceHelper.SwapEndian4(_UnSecVerSet3[3]);
                _UnSecVerSet3[4] = DeviceHelper.SwapEndian4(_UnSecVerSet3[4]);

                _UnSecVerSet4[0] = DeviceHelper.SwapEndian4(_UnSecVerSet4[0]);
                _UnSecVerSet4[1] = DeviceHelper.SwapEndian4(_UnSecVerSet4[1]);
                _UnSecVerSet4[2] = DeviceHelper.SwapEndian4(_UnSecVerSet4[2]);
                _UnSecVerSet4[3] = DeviceHelper.SwapEndian4(_UnSecVerSet4[3]);
                _UnSecVerSet4[4] = DeviceHelper.SwapEndian4(_UnSecVerSet4[4]);
            }

            // _ArtVerSet and _EvmVerSet are converted here but are only read by Log; they have
            // four elements and must not be passed to GetConfigurationVersion, which reads five.
            _ArtVerSet[0] = DeviceHelper.SwapEndian4(_ArtVerSet[0]);
            _ArtVerSet[1] = DeviceHelper.SwapEndian4(_ArtVerSet[1]);
            _ArtVerSet[2] = DeviceHelper.SwapEndian4(_ArtVerSet[2]);
            _ArtVerSet[3] = DeviceHelper.SwapEndian4(_ArtVerSet[3]);

            _EvmVerSet[0] = DeviceHelper.SwapEndian4(_EvmVerSet[0]);
            _EvmVerSet[1] = DeviceHelper.SwapEndian4(_EvmVerSet[1]);
            _EvmVerSet[2] = DeviceHelper.SwapEndian4(_EvmVerSet[2]);
            _EvmVerSet[3] = DeviceHelper.SwapEndian4(_EvmVerSet[3]);

            _fixDefaultAndEndian = true;
        }

        /// <summary>
        /// Version string for an update-file type. Most image types return at once; a PIC image on
        /// a solo device without _bIsNu, or a configuration type with no matching display name,
        /// falls through to an empty string.
        /// </summary>
        public string SoftwareVersion(SoftwareUpdateFileType type)
        {
            if (!this._fixDefaultAndEndian)
            {
                this.FixDefaultsAndEndianes();
            }

            string version = string.Empty;
            // header version info
            if (type.ImageType == IMAGETYPES.MainSoftwareImage)
            {
                return GetMainImageVersion();
            }
            else
            {
                if (type.ImageType == IMAGETYPES.PicSoftwareImage)
                {
                    if (this.isSolo)
                    {
                        if (this._bIsNu)
                        {
                            // The value is shifted right 16 bits before the 0xFFF mask, so bits 16
                            // to 27 print as three hex digits after the fixed "300-" prefix.
                            return "300-" + GetHexVersonString(this._BtVer, 0xFFF, 3, 16, true, false);
                        }
                    }
                    else
                    {
                        // The value is printed in decimal as upper and lower parts. For example,
                        // _BtVer 769 gives 769>>8=3 → "003" and 769&0xFF=1 → "001", so the result
                        // is "003-001".
                        return GetHexVersonString(this._BtVer, UInt32.MaxValue, 3, 8, false, false) + "-" + GetHexVersonString(this._BtVer, 0x000000FF, 3, 0, false, false);
                    }
                }
                else if (type.ImageType == IMAGETYPES.BluetoothSoftwareImage)
                {
                    // Same decimal upper-lower layout as the non-solo PIC branch but read from
                    // _PicVer; masking before or after a zero shift gives the same low byte.
                    return GetHexVersonString(this._PicVer, UInt32.MaxValue, 3, 8, false, false) + "-" + GetHexVersonString(this._PicVer, 0x000000FF, 3, 0, false, true);
                }
                else if (type.ImageType == IMAGETYPES.FPGAHardwareImage)
                {
                    return GetFPGAHardwareImageVersion();
                }
                else if (type.ImageType == IMAGETYPES.FPGASoftwareImage)
                {
                    return GetFPGASoftwareImageVersion();
                }
                else if (type.ImageType == IMAGETYPES.JobTypeConfig || type.ImageType == IMAGETYPES.PortConfig)
                {

                    // This runs before the version lookup, so requesting a configuration version
                    // also refreshes the shared address table for this type's files.
                    this.UpdateFlashAddress(type); //must update the flash address for image updates.

                    if (type.ImageType == IMAGETYPES.JobTypeConfig)
                    { 
                        // JobTypeConfig maps to the first array, the same one ConfigVersion uses
                        // for port 1.
                        return GetConfigurationVersion(_SecVerSet);
                    }
                    else if (type.DisplayName == HardwareImagePredefined.PredefinedDisplayNames[IMAGETYPES.PortConfig] + "2")
                    {
                        return GetConfigurationVersion(_SecVerSet2);
                    }
                    else if (type.DisplayName == HardwareImagePredefined.PredefinedDisplayNames[IMAGETYPES.PortConfig] + "3")
                    {
                        return GetConfigurationVersion(_SecVerSet3);
                    }
                    else if (type.DisplayName == HardwareImagePredefined.PredefinedDisplayNames[IMAGETYPES.PortConfig] + "4")
                    {
                        return GetConfigurationVersion(_SecVerSet4);
                    }

                }

                return version;
            }
        }

        /// <summary>
        /// Variant keyed by image type and display name that also reports the unsecured
        /// configuration version through the ref parameter. Unlike the overload above, it does not
        /// touch the flash address table.
        /// </summary>
        public string SoftwareVersion(IMAGETYPES type, string displayName, ref string unSecuredVersion, bool thorPort = false)
        {
            if (!this._fixDefaultAndEndian)
            {
                this.FixDefaultsAndEndianes();
            }

            // Cleared after the fix-up and before any branch, so every path that does not set it,
            // including the non-configuration types, leaves it empty rather than holding the
            // caller's old value.
            unSecuredVersion = string.Empty;

            string version = string.Empty;
            // header version info
            if (type == IMAGETYPES.MainSoftwareImage)
            {
                return GetMainImageVersion();
            }
            else
            {
                if (type == IMAGETYPES.PicSoftwareImage)
                {
                    if (this.isSolo)
                    {
                        if (this._bIsNu)
                        {
                            return "300-" + GetHexVersonString(this._BtVer, 0xFFF, 3, 16, true, false);
                        }
                    }
                    else
                    {
                        return GetHexVersonString(this._BtVer, UInt32.MaxValue, 3, 8, false, false) + "-" + GetHexVersonString(this._BtVer, 0x000000FF, 3, 0, false, false);
                    }
                }
                else if (type == IMAGETYPES.BluetoothSoftwareImage)
                {
                    return GetHexVersonString(this._PicVer, UInt32.MaxValue, 3, 8, false, false) + "-" + GetHexVersonString(this._PicVer, 0x000000FF, 3, 0, false, true);
                }
                else if (type == IMAGETYPES.FPGAHardwareImage)
                {
                    return GetFPGAHardwareImageVersion();
                }
                else if (type == IMAGETYPES.FPGASoftwareImage)
                {
                    return GetFPGASoftwareImageVersion();
                }
                else if (type == IMAGETYPES.JobTypeConfig || type == IMAGETYPES.PortConfig)
                {
                    if (type == IMAGETYPES.JobTypeConfig)
                    {
                        // The non-short-circuit & evaluates both flags, which gives the same
                        // result as && here; an unsecured version is produced only for a port
                        // flagged by thorPort on a device with the feature.
                        if (this.UnSecuredFeatureSupported & thorPort)
                        {
                            unSecuredVersion = GetConfigurationVersion(_UnSecVerSet);
                        }

                        return GetConfigurationVersion(_SecVerSet);
                    }
                    else if (displayName == HardwareImagePredefined.PredefinedDisplayNames[IMAGETYPES.PortConfig] + "2")
                    {
                        if (this.UnSecuredFeatureSupported & thorPort)
                        {
                            unSecuredVersion = GetConfigurationVersion(_UnSecVerSet2);
                        }

                        return GetConfigurationVersion(_SecVerSet2);
                    }
                    else if (displayName == HardwareImagePredefined.PredefinedDisplayNames[IMAGETYPES.PortConfig] + "3")
                    {
                        if (this.UnSecuredFeatureSupported & thorPort)
                        {
                            unSecuredVersion = GetConfigurationVersion(_UnSecVerSet3);
                        }

                        return GetConfigurationVersion(_SecVerSet3);
                    }
                    else if (displayName == HardwareImagePredefined.PredefinedDisplayNames[IMAGETYPES.PortConfig] + "4")
                    {
                        if (this.UnSecuredFeatureSupported & thorPort)
                        {
                            unSecuredVersion = GetConfigurationVersion(_UnSecVerSet4);
                        }

                        return GetConfigurationVersion(_SecVerSet4);
                    }
                }

                return version;
            }
        }

        /// <summary>
        /// Configuration versions by port number 1 to 4; any other index returns empty with
        /// unSecuredVersion empty. Unlike SoftwareVersion, the unsecured version here depends only
        /// on UnSecuredFeatureSupported.
        /// </summary>
        public string ConfigVersion(int portIndex, ref string unSecuredVersion)
        {
            unSecuredVersion = string.Empty;

            if (!this._fixDefaultAndEndian)
            {
                this.FixDefaultsAndEndianes();
            }


            if (portIndex == 1)
            {
                if (this.UnSecuredFeatureSupported)
                {
                    unSecuredVersion = GetConfigurationVersion(_UnSecVerSet);
                }

                return GetConfigurationVersion(_SecVerSet);
            }
            else if (portIndex == 2)
            {
                if (this.UnSecuredFeatureSupported)
                {
                    unSecuredVersion = GetConfigurationVersion(_UnSecVerSet2);
                }

                return GetConfigurationVersion(_SecVerSet2);
            }
            else if (portIndex == 3)
            {
                if (this.UnSecuredFeatureSupported)
                {
                    unSecuredVersion = GetConfigurationVersion(_UnSecVerSet3);
                }

                return GetConfigurationVersion(_SecVerSet3);
            }
            else if (portIndex == 4)
            {
                if (this.UnSecuredFeatureSupported)
                {
                    unSecuredVersion = GetConfigurationVersion(_UnSecVerSet4);
                }

                return GetConfigurationVersion(_SecVerSet4);
            }

            return string.Empty;
        }

        /// <summary>
        /// Decodes up to five words into characters, lowest byte first, and stops at the first zero
        /// byte. For example, {0x00302E31, ...} yields '1', '.', '0' and then stops at the zero top
        /// byte, returning "1.0". The array must have at least five elements unless a zero byte
        /// appears earlier; an all-zero first word gives an empty string.
        /// </summary>
        public static string GetConfigurationVersion(uint[] hardwareVerSet)
        {
            var version = new StringBuilder();

            for (int i = 0; i < 5; i++)
            {
                // The double cast keeps only the low 8 bits and widens them to a char, so each
                // byte maps to the character with the same code.
                char letter = (char)(byte)((hardwareVerSet[i] & 0x000000FF) >> 0);

                if (letter == '\0')
                {
                    break;
                }

                version.Append(letter);

                letter = (char)(byte)((hardwareVerSet[i] & 0x0000FF00) >> 8);

                if (letter == '\0')
                {
                    break;
                }

                version.Append(letter);

                letter = (char)(byte)((hardwareVerSet[i] & 0x00FF0000) >> 16);

                if (letter == '\0')
                {
                    break;
                }

                version.Append(letter);

                letter = (char)(byte)((hardwareVerSet[i] & 0xFF000000) >> 24);

                if (letter == '\0')
                {
                    break;
                }

                version.Append(letter);
            }

            return version.ToString();
        }

        /// <summary>
        /// Returns empty when _FpgaSw equals _XferBufAdr. Otherwise a 12-bit middle field of 0x500
        /// or more selects the long format. For example, 0x02501234 gives the top byte "02" with a
        /// "0" prefix, so the result is "700N002-501-234"; below 0x500 the result is only
        /// middle-low in hex.
        /// </summary>
        string GetFPGASoftwareImageVersion()
        {
            if (this._XferBufAdr != _FpgaSw)
            {
                if ((_FpgaSw & 0x00FFF000) >= 0x500000)
                {
                    return "700N" + GetHexVersonString(_FpgaSw, 0xFF000000, 2, 24, true, true, "0") + "-" + GetHexVersonString(_FpgaSw, 0x00FFF000, 3, 12) + "-" + GetHexVersonString(_FpgaSw, 0x00000FFF, 3, 0);
                }
                else
                {
                    return GetHexVersonString(_FpgaSw, 0x00FFF000, 3, 12) + "-" +
                            GetHexVersonString(_FpgaSw, 0x00000FFF, 3, 0, false, true);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Same equality test and long format as the FPGA software version, read from _FpgaHw. In
        /// the short format only bits 12 to 19 are printed, as two hex digits with a leading "0" if
        /// _bIsNu and "1" otherwise. For example, 0x00023045 gives "123-045" when _bIsNu is false.
        /// </summary>
        string GetFPGAHardwareImageVersion()
        {
            if (this._XferBufAdr != _FpgaHw)
            {
                if ((_FpgaHw & 0x00FFF000) >= 0x500000)
                {
                    return "700N" + GetHexVersonString(_FpgaHw, 0xFF000000, 2, 24, true, true, "0") + "-" + GetHexVersonString(_FpgaHw, 0x00FFF000, 3, 12) + "-" + GetHexVersonString(_FpgaHw, 0x00000FFF, 3, 0);
                }
                else
                {
                    if (this._bIsNu)
                    {
                        return GetHexVersonString(_FpgaHw, 0x000FF000, 2, 12, false, true, "0") + "-" + GetHexVersonString(_FpgaHw, 0x00000FFF, 3, 0, false, true);
                    }

                    return GetHexVersonString(_FpgaHw, 0x000FF000, 2, 12, false, true, "1") + "-" + GetHexVersonString(_FpgaHw, 0x00000FFF, 3, 0, false, true);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// The top byte is appended as a third field only when it is non-zero. For example,
        /// 0x41102003 gives "102-003-41", while 0x00102003 gives "102-003".
        /// </summary>
        string GetMainImageVersion()
        {
            UInt32 letters = (_SwVersion & 0xFF000000) >> 24;

            if (letters == 0)
            {
                return GetHexVersonString(_SwVersion, 0x00FFF000, 3, 12) + "-" +
                        GetHexVersonString(_SwVersion, 0x00000FFF, 3, 0);
            }

            return GetHexVersonString(_SwVersion, 0x00FFF000, 3, 12) + "-" +
                    GetHexVersonString(_SwVersion, 0x00000FFF, 3, 0) + "-" +
                    GetHexVersonString(letters, 0xFFFFFFFF, 2, 0);
        }

        /// <summary>
        /// Only files named NUSCFG or NUUCFG are updated, and their addresses are written into the
        /// shared static table; other files in the type keep whatever address the table already
        /// holds.
        /// </summary>
        public void UpdateFlashAddress(SoftwareUpdateFileType type)
        {
            foreach (ImageFile thefile in type.Files)
            {
                if (thefile.FileName == DordefenImageFiles.NUSCFG)
                {
                    HardwareImagePredefined.ImageFileAddresses[thefile.FileName] = this.SecuredConfigurationImageAddress();
                }
                else if (thefile.FileName == DordefenImageFiles.NUUCFG)
                {
                    HardwareImagePredefined.ImageFileAddresses[thefile.FileName] = this.UnsecuredConfigurationImageAddress();
                }
            }
        }

        /// <summary>
        /// The unsecured configuration image address is taken from _ChanListAdr.
        /// </summary>
        public UInt32 UnsecuredConfigurationImageAddress()
        {
            return this._ChanListAdr;
        }

        /// <summary>
        /// The secured configuration image address is taken from _XferBufAdr, the same field the
        /// FPGA getters compare against.
        /// </summary>
        public UInt32 SecuredConfigurationImageAddress()
        {
            return this._XferBufAdr;
        }

        /// <summary>
        /// Extracts a field and formats it to exactly length characters before any prefix.
        /// maskFirst applies the mask and then the shift, which suits masks written in place;
        /// otherwise it shifts first and then masks, which suits masks written from bit 0.
        /// </summary>
        public static string GetHexVersonString(uint version, uint mask, int length, int shiftRight, bool hexFormat = true, bool maskFirst = true, string fillTheLeft = null)
        {
            string ret = string.Empty;

            uint tempver;

            if (maskFirst)
            {
                tempver = version & mask;
                tempver = tempver >> shiftRight;
            }
            else
            {
                tempver = version >> shiftRight;
                tempver = tempver & mask;
            }

            string str = string.Empty;

            if (hexFormat)
            {
                str = string.Format("{0:X}", tempver);
            }
            else
            {
                str = string.Format("{0}", tempver);
            }

            // Short results are left-padded with zeros. For example, 0x3 with length 3 becomes
            // "003".
            if (str.Length < length)
            {
                var theVer = new StringBuilder();
                for (int i = 0; i < (length - str.Length); i++)
                {
                    theVer.Append('0');
                }

                theVer.Append(str);
                ret = theVer.ToString();
            }
            else if (str.Length > length)
            {
                // Long results keep their leftmost characters, so the low-order digits are
                // dropped. For example, decimal 1234 with length 3 becomes "123".
                ret = str.Substring(0, length);
            }
            else
            {
                ret = str;
            }

            // The prefix is added after the padding, so the returned string is length plus the
            // prefix length long.
            if (fillTheLeft != null)
            {
                ret = fillTheLeft + ret;
            }

            return ret;
        }
    }
}
