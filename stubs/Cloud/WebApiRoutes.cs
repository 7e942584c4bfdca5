// Stand-in for the back end's web API: the Tools routes WebApiService posts to, answered from
// DistributorWave.Model's DatabaseService on the SQL Server stand-in (connection string from
// DestiDBConnectionString in Cloud.dll.config), and the User route UserService posts to, answered
// from the users this stand-in keeps (added with POST /stub/users).
using System;
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using DistributorWave.Model;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Cloud
{
    /// <summary>
    /// The web API routes: api/Tools/ReturnSoftwareImages, api/Tools/GetPortConfigs and
    /// api/User/checkIfUserAlreadyExistsInDb, each taking the JSON body the program posts and a
    /// DistiGuid header; POST /stub/users keeps a user (JSON with Emailid) for the User route.
    /// </summary>
    public static class WebApiRoutes
    {
        /// <summary>
        /// The users of the back end's user table, by e-mail (case-insensitive).
        /// </summary>
        static readonly ConcurrentDictionary<string, JsonObject> _users = new ConcurrentDictionary<string, JsonObject>(StringComparer.OrdinalIgnoreCase);

        public static IEndpointRouteBuilder MapWebApi(this IEndpointRouteBuilder app)
        {
            var database = new DatabaseService(ConnectionStringManager.GetConnectionString());

            app.MapPost("/api/Tools/ReturnSoftwareImages", async (HttpRequest request, BuildUpgradeFilelistFromSKURequestModel model) =>
            {
                if (!HasDistiGuid(request))
                {
                    return Results.Unauthorized();
                }
                SoftwareImagesWithAprrovedJobID images = await database.GetSoftwareImagesAsync(model.UniqueID, model.Sku, model.IsMultiCu);
                return Results.Json(images);
            });

            app.MapPost("/api/Tools/GetPortConfigs", async (HttpRequest request, GetPortConfigRequestModel model) =>
            {
                if (!HasDistiGuid(request))
                {
                    return Results.Unauthorized();
                }
                return Results.Json(await database.GetPortConfigsAsync(model.JobID));
            });

            app.MapPost("/api/User/checkIfUserAlreadyExistsInDb", async (HttpRequest request) =>
            {
                if (!HasDistiGuid(request))
                {
                    return Results.Unauthorized();
                }
                var email = (string)(await JsonNode.ParseAsync(request.Body))?["email"];
                if (string.IsNullOrEmpty(email))
                {
                    return Results.BadRequest();
                }
                if (!_users.TryGetValue(email, out JsonObject kept))
                {
                    return Results.Json(new JsonObject { ["Emailid"] = email, ["isUserExists"] = false });
                }
                var user = (JsonObject)kept.DeepClone();
                user["isUserExists"] = true;
                return Results.Json(user);
            });

            app.MapPost("/stub/users", async (HttpRequest request) =>
            {
                var user = await JsonNode.ParseAsync(request.Body) as JsonObject;
                var email = (string)user?["Emailid"];
                if (string.IsNullOrEmpty(email))
                {
                    return Results.BadRequest();
                }
                _users[email] = user;
                return Results.Created();
            });

            return app;
        }

        static bool HasDistiGuid(HttpRequest request)
        {
            return !string.IsNullOrEmpty(request.Headers["DistiGuid"].ToString());
        }
    }
}
