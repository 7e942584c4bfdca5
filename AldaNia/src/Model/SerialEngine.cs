/*
 * Declares the managed entry points into a native serial-engine library, one static extern method
 * per exported function, with no managed fields, so any state kept between calls lives on the
 * native side. Nearly every call names its target port by three strings (physical, logical and
 * port name), which are converted to ANSI byte strings for the call. InitializeSerialEngine or
 * InitializeLogSerialEngine receives all port names as arrays, and CloseSerialEngine takes no
 * arguments. Text results come back as BSTRs that the marshaller turns into managed strings and
 * frees; byte buffers go out as raw pointers, so their size travels in a separate argument or not
 * at all.
 */
using System.Runtime.InteropServices;

namespace AldaNia.Model
{
    /// <summary>
    /// The runtime loads the library lazily on the first call to any of these methods; if the file
    /// cannot be loaded, that call throws DllNotFoundException, and a name the library does not
    /// export throws EntryPointNotFoundException on its own first call.
    /// </summary>
    public static class SerialEngine
    {
        /// <summary>
        /// Returns a raw int, so unlike the string-returning calls there is no BSTR to convert or
        /// free, which keeps repeated polling of this value cheap on the managed side.
        /// </summary>
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetProgress(string physicalPort, string logicalPort, string port);

        /// <summary>
        /// A bool return without MarshalAs is marshalled as a 4-byte Win32 BOOL, so any nonzero
        /// value from the native side reads as true; the same applies to WritePortRegister and
        /// WritePortBitFieldEnum.
        /// </summary>
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CompareFPGAHardwareVersion(string physicalName, string logicalName, string portName, string fpgaImageFile);

        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool WritePortRegister(string physicalName, string logicalName, string portName, string subSystem, string regName, uint value);

        /// <summary>
        /// The [return: MarshalAs(UnmanagedType.BStr)] attribute makes the marshaller build the
        /// managed string from the returned BSTR and then free it, so the native side must allocate
        /// it as a BSTR; a null BSTR arrives as a null string, which callers must allow for.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string ReadPortRegister(string physicalName, string logicalName, string portName, string subSystem, string regName);

        /// <summary>
        /// numPorts is the only count the native side receives, because each string[] is passed as
        /// a pointer to an array of ANSI string pointers with no length; each of the three arrays
        /// must therefore hold at least numPorts entries.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string InitializeSerialEngine
        (
            int numPorts,
            string logFilePath, 
            string errorLogFile, 
            string regXML, 
            string debugXML,
            string[] physicalPorts, 
            string[] logicalPorts, 
            string[] ports
        );

        /// <summary>
        /// Takes exactly the same argument list as InitializeSerialEngine, so the same numPorts
        /// rule holds for its three arrays.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string InitializeLogSerialEngine
        (
            int numPorts,
            string logFilePath,
            string errorLogFile,
            string regXML,
            string debugXML,
            string[] physicalPorts,
            string[] logicalPorts,
            string[] ports
        );


        /// <summary>
        /// The address is passed as an unsigned 32-bit value, and the result arrives as text like
        /// the other BStr calls, so any numeric value has to be parsed from it by the caller;
        /// ReadPortWithOneRetry below has the identical signature.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string ReadPort(string physicalPort, string logicalPort, string port, uint address);

        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string ReadPortWithOneRetry(string physicalPort, string logicalPort, string port, uint address);

        /// <summary>
        /// Address and value are both uint, so only 32-bit values can be written through this call.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string WritePort(string physicalPort, string logicalPort, string port, uint address, uint value);

        /// <summary>
        /// Takes a write address, a write value and a read address together, so both halves happen
        /// in a single native call instead of WritePort followed by ReadPort.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string WriteReadPort(string physicalPort, string logicalPort, string port, uint addressToWrite, uint valueToWrite, uint addressToRead);

        /// <summary>
        /// Upload and Download pass the file by name only, converted to ANSI like the port names,
        /// so a path containing characters outside the ANSI code page may not survive the
        /// conversion; fileSize and address are uint and attempts is a signed int.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string Upload(string physicalPort, string logicalPort, string port, string fileName, uint fileSize, uint address, int attempts);

        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string Download(string physicalPort, string logicalPort, string port, string fileName, uint fileSize, uint address, int attempts);

        /// <summary>
        /// Both connection checks here return their answer as a string rather than a bool, so
        /// callers decide by comparing text.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string IsPhysicalPortConnected(string physicalName, string logicalName, string portName);

        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string IsPortConnected(string physicalName, string logicalName, string portName);        

        /// <summary>
        /// Returns void and takes no port names, so nothing about success or failure comes back
        /// through this call.
        /// </summary>
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CloseSerialEngine();

        /// <summary>
        /// The open, close, reopen and OpenTcpPort calls all take the same three-name triple and
        /// return text, so a TCP port is addressed the same way as a serial one.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string OpenSerialEnginePort(string physicalName, string logicalName, string portName);

        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string GetPortLogFile(string physicalName, string logicalName, string portName);

        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string GetRawPortLogFile(string physicalName, string logicalName, string portName);

        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string CloseSerialEnginePort(string physicalName, string logicalName, string portName);

        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string ReOpenPhysicalPort(string physicalName, string logicalName, string portName);

        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string ReOpenLogicalPort(string physicalName, string logicalName, string portName);

        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string OpenTcpPort(string physicalName, string logicalName, string portName);

        /// <summary>
        /// Returns an unmanaged 64-bit unsigned integer directly, with no string conversion.
        /// </summary>
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern ulong GetTotalByteCount(string physicalName, string logicalName, string portName);

        /// <summary>
        /// p is passed as a pointer to its first byte with no length of its own, so length is the
        /// only bound the native side sees and must not exceed p.Length; a null array is passed as
        /// a null pointer.
        /// </summary>
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Add(string physicalName, int length, byte[] p);

        /// <summary>
        /// Same rule as Add: bytes goes out as a bare pointer, so fileSize must not be larger than
        /// bytes.Length.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string UploadMemory(string physicalName, string logicalName, string portName, byte[] bytes, uint fileSize, uint address, int attempts);

        /// <summary>
        /// Unlike UploadMemory, the payload is a string, converted to a null-terminated ANSI buffer
        /// before the call, with size passed alongside it.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string UploadModemValue(string physicalName, string logicalName, string portName, string value, uint size, uint address, int attempts);

        /// <summary>
        /// fileSize bounds what the native side reads from bytes, as in UploadMemory; uploadToRAM,
        /// a bool parameter without MarshalAs, is also sent as a 4-byte BOOL.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string ProgramImage(string physicalName, string logicalName, string portName, byte[] bytes, uint fileSize, bool uploadToRAM, int attempts);

        /// <summary>
        /// The result is marshalled from a SAFEARRAY, which carries its own bounds, so unlike the
        /// arrays passed to InitializeSerialEngine no separate count is needed.
        /// </summary>
        [return: MarshalAs(UnmanagedType.SafeArray)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string[] ListAttachedPhysicalPorts();

        /// <summary>
        /// Counterpart of ProgramImage that passes only an image file name, so no size argument
        /// crosses the boundary.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string ProgramImageFromDiskFile(string physicalName, string logicalName, string portName, string imageFileName, bool uploadToRAM, int attempts);

        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string ReadPortViaXfer(string physicalPort, string logicalPort, string port, string paramName);

        /// <summary>
        /// ReadPortBitField and WritePortBitField address a field by subsystem, register and field
        /// name strings rather than by a numeric address as ReadPort and WritePort do.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string ReadPortBitField(string physicalPort, string logicalPort, string port, string subSystem, string regName, string bitFieldName);

        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string WritePortBitField(string physicalPort, string logicalPort, string port, string subSystem, string regName, string bitFieldName, uint value);

        /// <summary>
        /// Returns a BOOL, while GetPortBitFieldEnum below takes the same seven strings and returns
        /// text.
        /// </summary>
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool WritePortBitFieldEnum(string physicalName, string logicalName, string portName, string subSystem, string regName, string bfName, string enumName);

        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string GetPortBitFieldEnum(string physicalName, string logicalName, string portName, string subSystem, string regName, string bfName, string enumName);

        /// <summary>
        /// Takes no file name, unlike Download, and returns its result as a BSTR string; size and
        /// address are uint.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string DownloadToString(string physicalName, string logicalName, string portName, uint size, uint address, int attempts);

        /// <summary>
        /// Returns an int status, while ReadSku below returns the value as text.
        /// </summary>
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int WriteSku(string physicalPortName, string logicalPortName, string portName, string sku);

        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string ReadModelNumber(string physicalName, string logicalName, string portName);

        [return: MarshalAs(UnmanagedType.BStr)]
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern string ReadSku(string physicalName, string logicalName, string portName);

        /// <summary>
        /// byteArray is passed as a bare pointer, so it must hold at least maxDataLength bytes; the
        /// uint result is returned directly.
        /// </summary>
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ReadBravoTia(string physicalName, string logicalName, string portName, byte[] byteArray, uint maxDataLength, uint intervalInSeconds);

        /// <summary>
        /// PortEnableStatus, EnablePort and DisablePort return raw ints rather than a BOOL or text,
        /// so the caller interprets the number.
        /// </summary>
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortEnableStatus(string physicalName, string logicalName, string portName);

        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EnablePort(string physicalName, string logicalName, string portName);

        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int DisablePort(string physicalName, string logicalName, string portName);

        /// <summary>
        /// No length accompanies byteArray, so the native side cannot know its size and the caller
        /// must supply an array large enough for whatever is written into it.
        /// </summary>
        [DllImport(@"SerialEngine\NewSerialEngine.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ReadChannelLst(string physicalName, string logicalName, string portName, byte[] byteArray);
    }
}
