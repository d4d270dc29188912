// Stand-in for the document server: libraries (named sets of nodes of the document tree, shared
// with users and groups), users and groups, links to documents, and the changes since a marker
// (for sync), kept in the state file and read from the folders.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ObleTor.StubServer
{
    public static partial class ServerHost
    {
        private static void MapLibraries(WebApplication app, Store store)
        {
            app.MapGet("/api/libraries", (HttpContext context) =>
            {
                var user = UserOf(store, context);
                if (user == null)
                    return Unauthorized();
                return Results.Json(store.Read(s => new JsonArray(s["libraries"].AsArray()
                    .Where(l => CanSee(s, l, user)).Select(l => WithSize(store, l)).ToArray())));
            });
            app.MapGet("/api/libraries/{id:long}/contents", (HttpContext context, long id) =>
            {
                var user = UserOf(store, context);
                if (user == null)
                    return Unauthorized();
                var library = store.Read(s => s["libraries"].AsArray().FirstOrDefault(l => (long)l["id"] == id && CanSee(s, l, user))?.DeepClone());
                if (library == null)
                    return Error(404, "NotFound", "No such library");
                return Results.Json(new JsonArray(library["nodes"].AsArray().Select(p => store.Resolve("documents", (string)p))
                    .Where(f => f != null && Exists(f)).Select(f => (JsonNode)Describe(store, "documents", f)).ToArray()));
            });
            app.MapPost("/api/libraries", async (HttpContext context) =>
            {
                var user = UserOf(store, context);
                if (user == null)
                    return Unauthorized();
                var body = await ReadJson(context);
                if (string.IsNullOrWhiteSpace((string)body["name"]))
                    return Error(400, "InvalidInput", "A library needs a name");
                return store.Write(s =>
                {
                    var libraries = s["libraries"].AsArray();
                    var id = (long?)body["id"] ?? 0;
                    var library = libraries.FirstOrDefault(l => (long)l["id"] == id);
                    if (library == null)
                    {
                        id = libraries.Select(l => (long)l["id"]).DefaultIfEmpty(0).Max() + 1;
                        library = new JsonObject { ["id"] = id, ["owner"] = user, ["nodes"] = new JsonArray(), ["shares"] = new JsonArray() };
                        libraries.Add(library);
                    }
                    else if (!CanEdit(library, user))
                        return Error(403, "Unauthorised", "You may not change this library");
                    foreach (var key in new[] { "name", "description", "allowNonOwnerToManage", "isForcedSync", "shares", "nodes" })
                        if (body[key] != null)
                            library[key] = body[key].DeepClone();
                    return Results.Json(new JsonObject { ["id"] = id });
                });
            });
            app.MapDelete("/api/libraries/{id:long}", (HttpContext context, long id) =>
            {
                var user = UserOf(store, context);
                if (user == null)
                    return Unauthorized();
                return store.Write(s =>
                {
                    var libraries = s["libraries"].AsArray();
                    var library = libraries.FirstOrDefault(l => (long)l["id"] == id);
                    if (library == null)
                        return Error(404, "NotFound", "No such library");
                    if ((string)library["owner"] != user)
                        return Error(403, "Unauthorised", "Only the owner may delete a library");
                    libraries.Remove(library);
                    return Results.Ok();
                });
            });
            app.MapPost("/api/libraries/{id:long}/nodes", async (HttpContext context, long id) => await ChangeLibraryNodes(store, context, id, true));
            app.MapPost("/api/libraries/{id:long}/nodes/remove", async (HttpContext context, long id) => await ChangeLibraryNodes(store, context, id, false));
            app.MapGet("/api/users", (HttpContext context, string filter) =>
            {
                if (UserOf(store, context) == null)
                    return Unauthorized();
                return Results.Json(store.Read(s =>
                {
                    var users = s["users"].AsArray().Select((u, i) => new JsonObject { ["id"] = i + 1, ["name"] = (string)u["name"], ["email"] = (string)u["name"] + "@example.com", ["isGroup"] = false });
                    var groups = s["groups"].AsArray().Select((g, i) => new JsonObject { ["id"] = 1000 + i, ["name"] = (string)g, ["email"] = null, ["isGroup"] = true });
                    return new JsonArray(users.Concat(groups).Where(e => ((string)e["name"]).Contains(filter ?? "", StringComparison.OrdinalIgnoreCase)).Select(e => (JsonNode)e).ToArray());
                }));
            });
            app.MapPost("/api/links", async (HttpContext context) =>
            {
                var user = UserOf(store, context);
                if (user == null)
                    return Unauthorized();
                var body = await ReadJson(context);
                var full = store.Resolve((string)body["tree"] ?? "documents", (string)body["path"]);
                if (full == null || !File.Exists(full))
                    return Error(404, "NotFound", "No such document");
                var policy = store.Read(s => s["policy"].DeepClone());
                var authLevel = (string)body["authLevel"] ?? "PRIVATE";
                var expires = (long?)body["expiresInSecondsFromNow"] ?? 0;
                var limit = (long?)body["protectedLoginLimit"] ?? 0;
                if (!(bool)policy["IsAllowLinks"])
                    return Error(403, "Unauthorised", "Links are not allowed");
                if (expires == 0 && !(bool)policy["IsAllowLinksWithoutTimeout"])
                    return Error(400, "InvalidInput", "A link must expire");
                if (authLevel == "PUBLIC" && !(bool)policy["IsAllowLinksWithoutLogin"])
                    return Error(400, "InvalidInput", "A link must ask for a login");
                if (authLevel == "PROTECTED" && limit == 0 && !(bool)policy["IsAllowLinksWithoutLimit"])
                    return Error(400, "InvalidInput", "A protected link must limit its logins");
                var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(12)).ToLowerInvariant();
                var password = authLevel == "PROTECTED" ? Convert.ToHexString(RandomNumberGenerator.GetBytes(4)).ToLowerInvariant() : null;
                var link = new JsonObject
                {
                    ["token"] = token, ["path"] = store.ServerPath("documents", full), ["authLevel"] = authLevel, ["password"] = password,
                    ["loginsLeft"] = limit == 0 ? -1 : limit, ["creator"] = user, ["notify"] = (bool?)body["notifyLinkCreatorOnDownload"] ?? false,
                    ["expires"] = expires == 0 ? 0 : DateTimeOffset.UtcNow.AddSeconds(expires).ToUnixTimeMilliseconds()
                };
                store.Write(s => { s["links"].AsArray().Add(link); return 0; });
                var url = context.Request.Scheme + "://" + context.Request.Host + "/links/" + token;
                return Results.Json(new JsonObject
                {
                    ["name"] = Path.GetFileName(full), ["token"] = token, ["fullUrl"] = url,
                    ["emailText"] = "A document is shared with you: " + url + (password == null ? "" : " (password " + password + ")")
                });
            });
            app.MapGet("/links/{token}", (HttpContext context, string token, string password) =>
            {
                var link = store.Read(s => s["links"].AsArray().FirstOrDefault(l => (string)l["token"] == token)?.DeepClone());
                if (link == null || ((long)link["expires"] != 0 && (long)link["expires"] < DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()))
                    return Error(404, "NotFound", "No such link");
                var authLevel = (string)link["authLevel"];
                if (authLevel == "PRIVATE" && UserOf(store, context) == null)
                    return Unauthorized();
                if (authLevel == "PROTECTED")
                {
                    if (password != (string)link["password"] || (long)link["loginsLeft"] == 0)
                        return Unauthorized();
                    store.Write(s =>
                    {
                        var stored = s["links"].AsArray().First(l => (string)l["token"] == token);
                        if ((long)stored["loginsLeft"] > 0)
                            stored["loginsLeft"] = (long)stored["loginsLeft"] - 1;
                        return 0;
                    });
                }
                var full = store.Resolve("documents", (string)link["path"]);
                return full == null || !File.Exists(full) ? Error(404, "NotFound", "The document is gone") : Results.File(File.ReadAllBytes(full), "application/octet-stream", Path.GetFileName(full));
            });
            app.MapGet("/api/changes", (HttpContext context, long? since) =>
            {
                if (UserOf(store, context) == null)
                    return Unauthorized();
                var marker = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                var changes = new JsonArray();
                foreach (var tree in new[] { "documents", "sources" })
                {
                    var root = store.Resolve(tree, "/");
                    foreach (var entry in Directory.EnumerateFileSystemEntries(root, "*", SearchOption.AllDirectories).Append(root))
                    {
                        var modified = new DateTimeOffset(Directory.Exists(entry) ? Directory.GetLastWriteTimeUtc(entry) : File.GetLastWriteTimeUtc(entry)).ToUnixTimeMilliseconds();
                        if (since == null || modified >= since)
                            changes.Add(new JsonObject { ["tree"] = tree, ["path"] = store.ServerPath(tree, entry) });
                    }
                }
                return Results.Json(new JsonObject { ["marker"] = marker, ["changes"] = changes, ["syncInterval"] = store.Read(s => (long?)s["syncIntervalSeconds"] ?? 0) });
            });
        }

        private static async System.Threading.Tasks.Task<IResult> ChangeLibraryNodes(Store store, HttpContext context, long id, bool add)
        {
            var user = UserOf(store, context);
            if (user == null)
                return Unauthorized();
            var path = (string)(await ReadJson(context))["path"];
            return store.Write(s =>
            {
                var library = s["libraries"].AsArray().FirstOrDefault(l => (long)l["id"] == id);
                if (library == null)
                    return Error(404, "NotFound", "No such library");
                if (!CanEdit(library, user))
                    return Error(403, "Unauthorised", "You may not change this library");
                var nodes = library["nodes"].AsArray();
                var present = nodes.FirstOrDefault(n => (string)n == path);
                if (add && present == null)
                    nodes.Add(path);
                else if (!add && present != null)
                    nodes.Remove(present);
                else
                    return Error(409, add ? "AlreadyExists" : "NotFound", add ? "Already in the library" : "Not in the library");
                return Results.Ok();
            });
        }

        private static JsonNode WithSize(Store store, JsonNode library)
        {
            var copy = library.DeepClone();
            copy["size"] = library["nodes"].AsArray().Select(p => store.Resolve("documents", (string)p))
                .Where(f => f != null && File.Exists(f)).Sum(f => new FileInfo(f).Length);
            return copy;
        }

        private static bool CanEdit(JsonNode library, string user)
        {
            return (string)library["owner"] == user || (library["allowNonOwnerToManage"] != null && (bool)library["allowNonOwnerToManage"]);
        }

        /// <summary>
        /// The owner sees a library, and so does every user or group it is shared with.
        /// </summary>
        internal static bool CanSee(JsonNode state, JsonNode library, string user)
        {
            if ((string)library["owner"] == user)
                return true;
            var groups = state["users"].AsArray().Where(u => (string)u["name"] == user).SelectMany(u => u["groups"].AsArray().Select(g => (string)g)).ToList();
            return library["shares"].AsArray().Any(s => (string)s == user || groups.Contains((string)s));
        }
    }
}
