// Stand-in for the document server: libraries (named sets of nodes of the document tree,
// shared with users and groups), kept in the state file.
using System.Linq;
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
                    .Where(l => CanSee(s, l, user)).Select(l => l.DeepClone()).ToArray())));
            });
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
