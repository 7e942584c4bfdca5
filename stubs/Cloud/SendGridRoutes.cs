// Stand-in for SendGrid's v3 mail-send API: accepts the mail-send request and keeps each accepted
// message in memory, so a test can read back what was received.
using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Cloud
{
    /// <summary>
    /// The SendGrid routes: POST /v3/mail/send as SendGrid takes it, GET /v3/mail/received for what was kept.
    /// </summary>
    public static class SendGridRoutes
    {
        /// <summary>
        /// The mail-send request bodies accepted for delivery, in the order received.
        /// </summary>
        static readonly ConcurrentQueue<JsonNode> _received = new ConcurrentQueue<JsonNode>();

        public static IEndpointRouteBuilder MapSendGrid(this IEndpointRouteBuilder app)
        {
            // Any non-empty bearer token is accepted here, whereas SendGrid itself answers 401
            // when the API key is not a valid one.
            app.MapPost("/v3/mail/send", async (HttpRequest request) =>
            {
                var authorization = request.Headers.Authorization.ToString();
                if (!authorization.StartsWith("Bearer ") || authorization.Length == "Bearer ".Length)
                {
                    return Error(401, "authorization required", null);
                }
                JsonNode mail;
                try
                {
                    mail = await JsonNode.ParseAsync(request.Body);
                }
                catch (System.Text.Json.JsonException)
                {
                    return Error(400, "Bad Request", null);
                }
                var personalizations = mail?["personalizations"] as JsonArray;
                if (personalizations == null || personalizations.Count == 0)
                {
                    return Error(400, "The personalizations field is required and must have at least one personalization.", "personalizations");
                }
                var to = personalizations.SelectMany(p => p?["to"] as JsonArray ?? new JsonArray()).ToList();
                if (to.Count == 0 || to.Any(t => !IsAddress((string)t?["email"])))
                {
                    return Error(400, "Each personalization needs a 'to' of valid email addresses.", "personalizations.to");
                }
                if (!IsAddress((string)mail["from"]?["email"]))
                {
                    return Error(400, "The from object must be provided for every email send. It is an object that requires the email parameter, but may also contain a name parameter.", "from");
                }
                var content = mail["content"] as JsonArray;
                if (content == null || content.Count == 0 || content.Any(c => string.IsNullOrEmpty((string)c?["value"])))
                {
                    return Error(400, "Unless a valid template_id is provided, the content parameter is required.", "content");
                }
                if ((bool?)mail["mail_settings"]?["sandbox_mode"]?["enable"] == true)
                {
                    // Sandbox mode: the request is checked, nothing is delivered.
                    return Results.Ok();
                }
                _received.Enqueue(mail);
                return Results.StatusCode(202);
            });

            // SendGrid has no such route; it lists the accepted bodies as a JSON array, oldest
            // first, and sandbox-mode requests never appear in it.
            app.MapGet("/v3/mail/received", () => Results.Json(_received.ToArray()));

            return app;
        }

        static bool IsAddress(string email)
        {
            var at = email?.IndexOf('@') ?? -1;
            return at > 0 && at < email.Length - 1 && !email.Contains(' ');
        }

        static IResult Error(int status, string message, string field)
        {
            return Results.Json(new { errors = new[] { new { message, field } } }, statusCode: status);
        }
    }
}
