// Stand-in for the document server: document content (download with length and hash), check-in
// of an edited document (refused when the server copy changed since the version checked out, or
// is gone, or a comment is required and missing), and the audit log of views.
using System;
using System.IO;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ObleTor.StubServer
{
    public static partial class ServerHost
    {
        private static void MapDocuments(WebApplication app, Store store)
        {
            app.MapGet("/api/download", (HttpContext context, string tree, string path) =>
            {
                if (UserOf(store, context) == null)
                    return Unauthorized();
                if (!store.Read(s => (bool)s["policy"]["IsAllowFileDownloads"]))
                    return Error(403, "Unauthorised", "Downloads are not allowed");
                var full = store.Resolve(tree, path);
                if (full == null || !File.Exists(full))
                    return Error(404, "NotFound", "No such document: " + path);
                context.Response.Headers["X-Hash"] = Hash(full);
                return Results.File(File.ReadAllBytes(full), "application/octet-stream");
            });
            app.MapPost("/api/checkin", async (HttpContext context, string tree, string path, string baseHash, bool? force, string logMessage) =>
            {
                if (UserOf(store, context) == null)
                    return Unauthorized();
                var full = store.Resolve(tree, path);
                if (full == null || !File.Exists(full))
                    return Error(409, "deleted", "The document is gone from the server");
                if (force != true && Hash(full) != baseHash)
                    return Error(409, "changed", "The document changed on the server since it was checked out");
                if (store.Read(s => s["requireCheckinComment"] != null && (bool)s["requireCheckinComment"]) && string.IsNullOrEmpty(logMessage))
                    return Error(409, "info", "A log message is required");
                var temporary = full + ".upload";
                using (var file = File.Create(temporary))
                    await context.Request.Body.CopyToAsync(file);
                File.Move(temporary, full, true);
                return Results.Json(Describe(store, tree, full));
            });
            app.MapPost("/api/viewed", async (HttpContext context) =>
            {
                var user = UserOf(store, context);
                if (user == null)
                    return Unauthorized();
                var body = (JsonObject)await ReadJson(context);
                body["user"] = user;
                body["time"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                store.Write(s => { s["viewed"].AsArray().Add(body); return 0; });
                return Results.Ok();
            });
        }
    }
}
