namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// Shared constant names and keys.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The configuration key of the sender address of validation notification e-mails.
        /// </summary>
        public const string SendGridValidationNotificationFromEmail = "sendgridValidationNotificationFromEmail";

        /// <summary>
        /// The configuration key of the sender display name of validation notification e-mails.
        /// </summary>
        public const string SendGridValidationNotificationFromEmailName = "sendgridValidationNotificationFromEmailName";

        /// <summary>
        /// The message id prefix of the AssocSystem (register and associate system) message.
        /// </summary>
        public const string AssocSystemPrefix = "AssocSystem-";

        /// <summary>
        /// The message id prefix of the AssocBoardMulti (associate boards) message.
        /// </summary>
        public const string AssocBoardMultiPrefix = "AssocBoardMulti-";

        /// <summary>
        /// The message id prefix of the software version message.
        /// </summary>
        public const string SendSWVersionPrefix = "SendSWVersion-";

        /// <summary>
        /// The IoT hub's shared access policy that reads the device registry; the web-socket
        /// handshake hands its key.
        /// </summary>
        public const string ReadRegistryKeyName = "registryRead";
    }
}
