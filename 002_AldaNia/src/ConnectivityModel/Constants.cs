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
    }
}
