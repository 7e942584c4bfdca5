/*
 * Defines the shared enumerations and one string callback delegate used by the connectivity model
 * for payment, validation, monitoring, status and product categories. Members without an explicit
 * number take the previous value plus one, so stored numbers depend on member order. Several enums
 * carry a Description attribute holding an image path or display label, which can be read back by
 * reflection on the enum field.
 */
using System.ComponentModel;


namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// Callback that takes one message string and returns nothing, so a handler cannot pass a
    /// result back through it.
    /// </summary>
    public delegate void OnWebSocketMessage(string message);

    public enum PaymentType : byte
    {
        Unknown = 0,
        Free = 1,
        PayPal = 2
    }

    public enum PayPalTransactionType : byte
    {
        Unknown = 0,
        CreatePayment = 1,
        ExecutePayment = 2
    }

    /// <summary>
    /// Only the first member is numbered and the rest count up by one, so IoTConnection is 5,
    /// BlobCreateClient is 10, SqlOpenConnection is 15 and WebJobException is 29; inserting a
    /// member anywhere shifts every later value.
    /// </summary>
    public enum ValidationType : short
    {
        Unknown = 0,

        WebSocketConnection = 1,
        WebSocketReceive,
        WebSocketSend,
        WebSocketHandshake,

        IoTConnection,
        IoTSend,
        IoTReceive,
        IoTRegisterDevice,
        IoTGetDeviceKey,

        BlobCreateClient,
        BlobOpenContainer,
        BlobExistenceCheck,
        BlobRead,
        BlobWrite,

        SqlOpenConnection,
        SqlExecuteReader,
        SqlExecuteNonQuery,
        SqlExecuteScalar,
        SendD2CMessage,
        ReceiveC2DMessage,

        SWUpdateSendSWVersion,
        SWUpdatePokeCheck,
        SWUpdateReceive,
        SWUpdateContent,
        SWUpdateBlobCheck,
        SWUpdateHttpAccessCheck,

        AssocSystem,
        ValidateBravoTia,
        WebJobException

    }

    /// <summary>
    /// Pass is 0 and the later members follow in order from 1 up to SQLCheckPassed at 10.
    /// </summary>
    public enum ValidationResult : short
    {
        Pass = 0,
        PassWithWarning,
        Fail,
        ExpectedException,
        UnexpectedException,
        UnexpectedResponse,
        ItemNotFound,
        ItemExistUnexpectedly,
        InvalidInputData,
        SQLCheckFailed,
        SQLCheckPassed
    }

    public enum ValidationMonitorAction : int
    {
        DoNothing = 0,
        SendEmail = 1,
        SendSMS,
        ShutdownProcess,
        RestartProcess
    }

    public enum MeasureRangeType : int
    {
        MinMax = 0,
        ValueCollection,
        PresetValue
    }

    /// <summary>
    /// Numbering starts at 1, so default(Severity) is 0 and matches no named member.
    /// </summary>
    public enum Severity : int
    {
        Low = 1,
        Medium = 2,
        High = 3
    }

    /// <summary>
    /// Uses the same numbers, 0 to 4, as MapStatus, so a cast by value between the two keeps the
    /// colour while the Description path differs.
    /// </summary>
    public enum Status : int
    {
        [Description("assets/img/1StatusGreen.png")]
        Green = 0,
        [Description("assets/img/2StatusYellow.png")]
        Yellow = 1,
        [Description("assets/img/3StatusOrange.png")]
        Orange = 2,
        [Description("assets/img/4StatusRed.png")]
        Red = 3,
        [Description("assets/img/5StatusGray.png")]
        Gray = 4
    }

    public enum MapStatus : int
    {
        [Description("Images/green.png")]
        Green = 0,

        [Description("Images/yellow.png")]
        Yellow = 1,

        [Description("Images/orange.png")]
        Orange = 2,

        [Description("Images/red.png")]
        Red = 3,

        [Description("Images/gray.png")]
        Gray = 4
    }

    public enum SurveyType : int
    {
        Unknown = 0,
        SpeedTest = 1,
        CoverageTest = 2
    }

    public enum ReviewStatus : int
    {
        NotReviewed = 0,
        Pending = 1,
        Approved = 2
    }

    /// <summary>
    /// Numbers are explicit and not in declaration order (9 comes before 8, and 5 comes after 8),
    /// so values must be matched by number, not position; two description texts each appear on two
    /// members, so a label alone does not identify one member.
    /// </summary>
    public enum ProductType : int
    {
        [Description("PRO")]
        P = 0,
        [Description("DUO")]
        D = 1,
        [Description("GO")]
        G = 2,
        [Description("PRIME")]
        R = 3,
        [Description("SOLO")]
        H = 9,
        [Description("Go Smart Antenna")]
        A = 8,
        [Description("QUATRA")]
        Q = 5,
        [Description("QUATRA 4000")] 
        Q44 = 10,
        [Description("QUATRA")]
        Q34 = 11,
        [Description("QUATRA 4000i")]
        I44 = 12,
        [Description("RMOE")]
        K13 = 6,
        [Description("RMT")]
        K14 = 7,
        [Description("PRIME")]
        S = 4
    }

}
