// Stand-in for Azure blob storage: blobs (image files under version folders) at
// /blob/{container}/{path}, read with GET and kept with PUT (Put Blob), each with a SAS query
// (a "sig" parameter) as the program appends it; kept in memory.
using System.Collections.Concurrent;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Cloud
{
    /// <summary>
    /// GET /blob/{container}/{**path} gives the blob's bytes (404 BlobNotFound when none); PUT keeps
    /// the body as the blob (201). A request without a SAS signature answers 403.
    /// </summary>
    public static class BlobStorageRoutes
    {
        /// <summary>
        /// Blob bytes by container and path.
        /// </summary>
        static readonly ConcurrentDictionary<string, byte[]> _blobs = new ConcurrentDictionary<string, byte[]>();

        public static IEndpointRouteBuilder MapBlobStorage(this IEndpointRouteBuilder app)
        {
            app.MapGet("/blob/{container}/{**path}", (HttpRequest request, string container, string path) =>
            {
                if (!HasSas(request))
                {
                    return Error(403, "AuthenticationFailed");
                }
                return _blobs.TryGetValue(container + "/" + path, out byte[] blob) ? Results.Bytes(blob, "application/octet-stream") : Error(404, "BlobNotFound");
            });

            app.MapPut("/blob/{container}/{**path}", async (HttpRequest request, string container, string path) =>
            {
                if (!HasSas(request))
                {
                    return Error(403, "AuthenticationFailed");
                }
                using (var body = new MemoryStream())
                {
                    await request.Body.CopyToAsync(body);
                    _blobs[container + "/" + path] = body.ToArray();
                }
                return Results.StatusCode(201);
            });

            return app;
        }

        static bool HasSas(HttpRequest request)
        {
            return !string.IsNullOrEmpty(request.Query["sig"].ToString());
        }

        static IResult Error(int status, string code)
        {
            return Results.Content($"<?xml version=\"1.0\" encoding=\"utf-8\"?><Error><Code>{code}</Code></Error>", "application/xml", null, status);
        }
    }
}
