// Stand-in for the config server: the secure (per unit) and unsecure config addresses the program's
// download service builds, answered with the config bytes this stand-in keeps. A PUT of the bytes to
// the same address keeps them; an address with nothing kept answers 404.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Cloud
{
    /// <summary>
    /// The config server's routes under /config: SpecificBinaryReq/{uniqueId}/{partNumber} (secure
    /// main config), SpecificBinaryReq/{masterUniqueId}/{partNumber}/{jobType}/{portUniqueId} (secure
    /// port config), GenericBinaryReq/OpenConfig/{partNumber} (unsecure main config) and
    /// GenericBinaryReq/PortConfig/{partNumber}/{jobType} (unsecure port config); unit ids are hex.
    /// </summary>
    public static class ConfigServerRoutes
    {
        /// <summary>
        /// Config bytes by route and its values (unit ids as 16 upper-case hex digits).
        /// </summary>
        static readonly ConcurrentDictionary<string, byte[]> _configs = new ConcurrentDictionary<string, byte[]>();

        public static IEndpointRouteBuilder MapConfigServer(this IEndpointRouteBuilder app)
        {
            MapConfig(app, "/config/SpecificBinaryReq/{uniqueId}/{partNumber}");
            MapConfig(app, "/config/SpecificBinaryReq/{masterUniqueId}/{partNumber}/{jobType}/{portUniqueId}");
            MapConfig(app, "/config/GenericBinaryReq/OpenConfig/{partNumber}");
            MapConfig(app, "/config/GenericBinaryReq/PortConfig/{partNumber}/{jobType}");
            return app;
        }

        static void MapConfig(IEndpointRouteBuilder app, string pattern)
        {
            app.MapGet(pattern, (HttpRequest request) =>
            {
                string key = Key(pattern, request);
                if (key == null)
                {
                    return Results.BadRequest();
                }
                return _configs.TryGetValue(key, out byte[] config) ? Results.Bytes(config, "application/octet-stream") : Results.NotFound();
            });

            app.MapPut(pattern, async (HttpRequest request) =>
            {
                string key = Key(pattern, request);
                if (key == null)
                {
                    return Results.BadRequest();
                }
                using (var body = new MemoryStream())
                {
                    await request.Body.CopyToAsync(body);
                    _configs[key] = body.ToArray();
                }
                return Results.Created();
            });
        }

        /// <summary>
        /// The pattern with its values filled in, unit ids written as X16; null when an id is not hex.
        /// </summary>
        static string Key(string pattern, HttpRequest request)
        {
            string key = pattern;
            foreach (var value in request.RouteValues)
            {
                string text = (string)value.Value;
                if (value.Key.EndsWith("UniqueId", StringComparison.OrdinalIgnoreCase))
                {
                    if (!ulong.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ulong id))
                    {
                        return null;
                    }
                    text = id.ToString("X16");
                }
                key = key.Replace("{" + value.Key + "}", text);
            }
            return key;
        }
    }
}
