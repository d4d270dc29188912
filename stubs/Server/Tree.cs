// Stand-in for the document server: the node tree (details, children, search) over the folders
// documents/ and sources/.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;

namespace ObleTor.StubServer
{
    public static partial class ServerHost
    {
        private static readonly FileExtensionContentTypeProvider contentTypes = new FileExtensionContentTypeProvider();

        private static void MapTree(WebApplication app, Store store)
        {
            app.MapGet("/api/node", (HttpContext context, string tree, string path) =>
            {
                if (UserOf(store, context) == null)
                    return Unauthorized();
                var full = store.Resolve(tree, path);
                return full == null || !Exists(full) ? Error(404, "NotFound", "No such node: " + path) : Results.Json(Describe(store, tree, full));
            });
            app.MapGet("/api/children", (HttpContext context, string tree, string path) =>
            {
                if (UserOf(store, context) == null)
                    return Unauthorized();
                var full = store.Resolve(tree, path);
                if (full == null || !Directory.Exists(full))
                    return Error(404, "NotFound", "No such folder: " + path);
                var children = Directory.EnumerateFileSystemEntries(full).OrderBy(p => p, StringComparer.OrdinalIgnoreCase)
                    .Select(p => (JsonNode)Describe(store, tree, p));
                return Results.Json(new JsonArray(children.ToArray()));
            });
            app.MapGet("/api/search", (HttpContext context, string tree, string path, string text) =>
            {
                if (UserOf(store, context) == null)
                    return Unauthorized();
                var full = store.Resolve(tree, path);
                if (full == null || !Directory.Exists(full))
                    return Error(404, "NotFound", "No such folder: " + path);
                var hits = Directory.EnumerateFileSystemEntries(full, "*", SearchOption.AllDirectories)
                    .Where(p => Path.GetFileName(p).Contains(text ?? "", StringComparison.OrdinalIgnoreCase))
                    .OrderBy(p => p, StringComparer.OrdinalIgnoreCase)
                    .Select(p => (JsonNode)Describe(store, tree, p));
                return Results.Json(new JsonArray(hits.ToArray()));
            });
        }

        internal static bool Exists(string full)
        {
            return File.Exists(full) || Directory.Exists(full);
        }

        /// <summary>
        /// What the client knows of a node: name, server path, kind, size, modification time
        /// (milliseconds since 1970), content type and content hash.
        /// </summary>
        internal static JsonObject Describe(Store store, string tree, string full)
        {
            var isFolder = Directory.Exists(full);
            string contentType = null;
            if (!isFolder && !contentTypes.TryGetContentType(full, out contentType))
                contentType = "application/octet-stream";
            return new JsonObject
            {
                ["name"] = Path.GetFileName(full),
                ["path"] = store.ServerPath(tree, full),
                ["isFolder"] = isFolder,
                ["size"] = isFolder ? 0 : new FileInfo(full).Length,
                ["modified"] = new DateTimeOffset(isFolder ? Directory.GetLastWriteTimeUtc(full) : File.GetLastWriteTimeUtc(full)).ToUnixTimeMilliseconds(),
                ["writable"] = true,
                ["contentType"] = contentType,
                ["hash"] = isFolder ? null : Hash(full)
            };
        }

        internal static string Hash(string file)
        {
            using (var stream = File.OpenRead(file))
                return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(stream));
        }
    }

    public partial class Store
    {
        /// <summary>
        /// The folder or file of a server path ("/" is the tree's root) in a tree ("documents" or
        /// "sources"); null for a path outside the tree.
        /// </summary>
        public string Resolve(string tree, string path)
        {
            var root = tree == "sources" ? Sources : Documents;
            var full = Path.GetFullPath(Path.Combine(root, (path ?? "/").TrimStart('/')));
            return full == root || full.StartsWith(root + Path.DirectorySeparatorChar) ? full : null;
        }

        public string ServerPath(string tree, string full)
        {
            var root = tree == "sources" ? Sources : Documents;
            var relative = Path.GetRelativePath(root, full).Replace(Path.DirectorySeparatorChar, '/');
            return relative == "." ? "/" : "/" + relative;
        }
    }
}
