using System;
using AldaNia.Model;
using SendGrid;
using SendGrid.Helpers.Mail;

namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// Sends e-mail through the SendGrid API, logging the outcome of each message.
    /// </summary>
    public class Emailer
    {
        /// <summary>
        /// The log to which the result of each send is written
        /// </summary>
        readonly ILog log;
        /// <summary>
        /// The SendGrid API key
        /// </summary>
        readonly string apiKey;
        /// <summary>
        /// True to send in SendGrid's sandbox mode (the request is checked but no mail is delivered)
        /// </summary>
        readonly bool sandboxMode;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="log">The log to which the result of each send is written</param>
        /// <param name="apiKey">The SendGrid API key</param>
        /// <param name="sandboxMode">True to send in SendGrid's sandbox mode</param>
        public Emailer(ILog log, string apiKey, bool sandboxMode)
        {
            this.log = log;
            this.apiKey = apiKey;
            this.sandboxMode = sandboxMode;
        }

        /// <summary>
        /// Send one message to each address in <paramref name="to"/>.
        /// </summary>
        /// <param name="to">The recipient address, or several separated by semicolons</param>
        /// <param name="from">The sender</param>
        /// <param name="subject">The subject</param>
        /// <param name="body">The body</param>
        /// <param name="html">True when the body is HTML, false for plain text</param>
        public void Send(string to, EmailAddress from, string subject, string body, bool html)
        {
            var client = new SendGridClient(apiKey, AppConfig.ReadSendGridHost());
            foreach (var address in (to ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                try
                {
                    var message = MailHelper.CreateSingleEmail(from, new EmailAddress(address), subject, html ? null : body, html ? body : null);
                    if (sandboxMode)
                    {
                        message.SetSandBoxMode(true);
                    }
                    var response = client.SendEmailAsync(message).GetAwaiter().GetResult();
                    if (response.IsSuccessStatusCode)
                    {
                        log.Info($"Emailer.Send: '{subject}' sent to {address} ({(int)response.StatusCode})");
                    }
                    else
                    {
                        log.Error($"Emailer.Send: '{subject}' to {address} failed ({(int)response.StatusCode}): {response.Body.ReadAsStringAsync().GetAwaiter().GetResult()}");
                    }
                }
                catch (Exception ex)
                {
                    log.Exception(ex, $"Emailer.Send: '{subject}' to {address} failed");
                }
            }
        }
    }
}
