// Stand-in for the document server: the channel actions (copy, move, rename, delete, create
// folder) and uploads, on the folders themselves; refusals name one of the result codes
// AlreadyExists, InvalidInput, NotFound, NotSupported, Unauthorised, UnknownError.
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ObleTor.StubServer
{
    public static partial class ServerHost
    {
        private static void MapActions(WebApplication app, Store store)
        {
            app.MapPost("/api/actions/{action}", async (HttpContext context, string action) =>
            {
                if (UserOf(store, context) == null)
                    return Unauthorized();
                var body = await ReadJson(context);
                var tree = (string)body["tree"] ?? "documents";
                var source = store.Resolve(tree, (string)body["path"]);
                var name = (string)body["name"];
                if (source == null || (name != null && (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name == "." || name == "..")))
                    return Error(400, "InvalidInput", "Invalid path or name");
                if (!Exists(source))
                    return Error(404, "NotFound", "Not found: " + (string)body["path"]);
                switch (action)
                {
                    case "delete":
                        if (Directory.Exists(source))
                            Directory.Delete(source, true);
                        else
                            File.Delete(source);
                        return Results.Ok();
                    case "createFolder":
                        if (!Directory.Exists(source))
                            return Error(404, "NotFound", "Not a folder");
                        return Place(Path.Combine(source, name), target => Directory.CreateDirectory(target));
                    case "rename":
                        return Place(Path.Combine(Path.GetDirectoryName(source), name), target => MoveEntry(source, target));
                    case "copy":
                    case "move":
                        var folder = store.Resolve(tree, (string)body["destination"]);
                        if (folder == null || !Directory.Exists(folder))
                            return Error(404, "NotFound", "No such folder");
                        var destination = Path.Combine(folder, name ?? Path.GetFileName(source));
                        if ((destination + "/").StartsWith(source + "/"))
                            return Error(400, "InvalidInput", "Cannot put a folder into itself");
                        return Place(destination, target =>
                        {
                            if (action == "move")
                                MoveEntry(source, target);
                            else
                                CopyEntry(source, target);
                        });
                    default:
                        return Error(400, "NotSupported", "No such action: " + action);
                }
            });
            app.MapPost("/api/upload", async (HttpContext context, string tree, string path, string name) =>
            {
                if (UserOf(store, context) == null)
                    return Unauthorized();
                var folder = store.Resolve(tree, path);
                if (folder == null || !Directory.Exists(folder) || string.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                    return Error(400, "InvalidInput", "Invalid folder or name");
                var target = Path.Combine(folder, name);
                if (Exists(target))
                    return Error(409, "AlreadyExists", "Exists: " + name);
                using (var file = File.Create(target))
                    await context.Request.Body.CopyToAsync(file);
                return Results.Json(Describe(store, tree, target));
            });
        }

        private static IResult Place(string target, System.Action<string> place)
        {
            if (Exists(target))
                return Error(409, "AlreadyExists", "Exists: " + Path.GetFileName(target));
            place(target);
            return Results.Ok();
        }

        private static void MoveEntry(string source, string target)
        {
            if (Directory.Exists(source))
                Directory.Move(source, target);
            else
                File.Move(source, target);
        }

        private static void CopyEntry(string source, string target)
        {
            if (File.Exists(source))
            {
                File.Copy(source, target);
                return;
            }
            Directory.CreateDirectory(target);
            foreach (var entry in Directory.EnumerateFileSystemEntries(source))
                CopyEntry(entry, Path.Combine(target, Path.GetFileName(entry)));
        }
    }
}
