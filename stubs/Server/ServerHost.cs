// Stand-in for the document server: users, sessions and the security policy, over one JSON
// state file; the document tree is the folder documents/ and the source locations the folder
// sources/ beside it, under --root.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ObleTor.StubServer
{
    public static partial class ServerHost
    {
        /// <summary>
        /// Options: --urls, --root (the folder; default ./server-data), --https (a certificate
        /// issued at start by the CA of --ca-cert/--ca-key, default the project's test CA).
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var https = args.Contains("--https");
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args.Where(a => a != "--https").ToArray(), ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var config = builder.Configuration;
            var store = new Store(Path.GetFullPath(config["root"] ?? "server-data"));
            if (https)
            {
                var certificate = IssueCertificate(
                    config["ca-cert"] ?? Path.Combine(AppContext.BaseDirectory, "ca.cert.pem"),
                    config["ca-key"] ?? Path.Combine(AppContext.BaseDirectory, "ca.key.pem"));
                builder.WebHost.ConfigureKestrel(k => k.ConfigureHttpsDefaults(h => h.ServerCertificate = certificate));
            }
            var app = builder.Build();
            app.Use(async (context, next) =>
            {
                context.Response.Headers["X-Policy-Version"] = (string)store.Read(s => s["policy"]["version"]);
                await next();
            });
            MapSession(app, store);
            MapTree(app, store);
            MapLibraries(app, store);
            MapActions(app, store);
            MapDocuments(app, store);
            return app;
        }

        private static void MapSession(WebApplication app, Store store)
        {
            app.MapPost("/api/login", async (HttpContext context) =>
            {
                var body = await ReadJson(context);
                var name = (string)body["user"];
                var user = store.Read(s => s["users"].AsArray().FirstOrDefault(u => (string)u["name"] == name)?.DeepClone());
                if (user == null || (string)user["password"] != (string)body["password"])
                    return Error(401, "AUTHENTICATION_FAILED", "The username or password was incorrect.");
                if (user["disabled"] != null && (bool)user["disabled"])
                    return Error(403, "ACCESS_DENIED", "The user is disabled.");
                var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                store.Sessions[token] = name;
                return Results.Json(new JsonObject
                {
                    ["token"] = token,
                    ["userName"] = name,
                    ["tenantName"] = store.Read(s => (string)s["tenantName"]),
                    ["serverName"] = store.Read(s => (string)s["serverName"])
                });
            });
            app.MapPost("/api/logout", (HttpContext context) =>
            {
                string user;
                store.Sessions.TryRemove(Token(context) ?? "", out user);
                return Results.Ok();
            });
            app.MapGet("/api/session", (HttpContext context) =>
                UserOf(store, context) == null ? Unauthorized() : Results.Json(new JsonObject { ["userName"] = UserOf(store, context) }));
            app.MapGet("/api/policy", (HttpContext context) =>
                UserOf(store, context) == null ? Unauthorized() : Results.Json(store.Read(s => s["policy"].DeepClone())));
        }

        internal static string Token(HttpContext context)
        {
            var header = context.Request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ") ? header.Substring(7) : null;
        }

        internal static string UserOf(Store store, HttpContext context)
        {
            string user;
            return store.Sessions.TryGetValue(Token(context) ?? "", out user) ? user : null;
        }

        internal static IResult Unauthorized()
        {
            return Error(401, "AUTHENTICATION_FAILED", "Not logged in.");
        }

        internal static IResult Error(int httpStatus, string status, string message)
        {
            return Results.Json(new JsonObject { ["status"] = status, ["message"] = message }, statusCode: httpStatus);
        }

        internal static async System.Threading.Tasks.Task<JsonNode> ReadJson(HttpContext context)
        {
            return await JsonNode.ParseAsync(context.Request.Body) ?? new JsonObject();
        }

        /// <summary>
        /// A certificate for localhost and 127.0.0.1, issued now by the given CA.
        /// </summary>
        private static X509Certificate2 IssueCertificate(string caCertificateFile, string caKeyFile)
        {
            using var ca = X509Certificate2.CreateFromPemFile(caCertificateFile, caKeyFile);
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            names.AddIpAddress(System.Net.IPAddress.Loopback);
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            var notBefore = new DateTimeOffset(ca.NotBefore.ToUniversalTime()) > DateTimeOffset.UtcNow.AddDays(-1) ? new DateTimeOffset(ca.NotBefore.ToUniversalTime()) : DateTimeOffset.UtcNow.AddDays(-1);
            using var issued = request.Create(ca, notBefore, DateTimeOffset.UtcNow.AddDays(30), RandomNumberGenerator.GetBytes(8));
            using var withKey = issued.CopyWithPrivateKey(key);
            return X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pfx), null);
        }
    }

    /// <summary>
    /// The server's folders and its state file (users, policy, libraries, links), read and
    /// written under one lock; the file may be edited while the server runs.
    /// </summary>
    public partial class Store
    {
        private readonly object stateLock = new object();

        public Store(string root)
        {
            Root = root;
            Documents = Path.Combine(root, "documents");
            Sources = Path.Combine(root, "sources");
            StateFile = Path.Combine(root, "state.json");
            Directory.CreateDirectory(Documents);
            Directory.CreateDirectory(Sources);
            if (!File.Exists(StateFile))
                File.WriteAllText(StateFile, NewState().ToJsonString(new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
        }

        public string Root { get; }
        public string Documents { get; }
        public string Sources { get; }
        public string StateFile { get; }
        public ConcurrentDictionary<string, string> Sessions { get; } = new ConcurrentDictionary<string, string>();

        public T Read<T>(Func<JsonNode, T> read)
        {
            lock (stateLock)
                return read(JsonNode.Parse(File.ReadAllText(StateFile)));
        }

        public T Write<T>(Func<JsonNode, T> write)
        {
            lock (stateLock)
            {
                var state = JsonNode.Parse(File.ReadAllText(StateFile));
                var result = write(state);
                File.WriteAllText(StateFile, state.ToJsonString(new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
                return result;
            }
        }

        /// <summary>
        /// The state a new server starts with: one example user, who may do everything.
        /// </summary>
        private static JsonObject NewState()
        {
            var policy = new JsonObject { ["version"] = "1" };
            foreach (var name in new[] { "IsAllowAdvancedLibManagement", "IsAllowAuditLogging", "IsAllowAutomaticLogin", "IsAllowCachedCredentials",
                "IsAllowCopyAction", "IsAllowCreateFolderAction", "IsAllowDeleteAction", "IsAllowEmail", "IsAllowFileDownloads", "IsAllowLinks",
                "IsAllowLinksWithoutLimit", "IsAllowLinksWithoutLogin", "IsAllowLinksWithoutTimeout", "IsAllowMoveAction", "IsAllowOfflineLogin",
                "IsAllowOpenIn", "IsAllowPrint", "IsAllowRememberUsername", "IsAllowRenameAction", "IsAllowServerBrowse", "IsAllowTwoWaySync",
                "IsAllowURLDocumentExchange" })
                policy[name] = true;
            policy["IsBackgroundLogoutTime"] = 0;
            policy["RequiredCheckinTime"] = 0;
            policy["EmailMessage"] = "";
            policy["OpenInMsg"] = "";
            policy["PrintMsg"] = "";
            return new JsonObject
            {
                ["serverName"] = "ObleTor Stand-in",
                ["tenantName"] = "Example",
                ["users"] = new JsonArray(new JsonObject { ["name"] = "demo", ["password"] = "demo", ["disabled"] = false, ["groups"] = new JsonArray("staff") }),
                ["groups"] = new JsonArray("staff"),
                ["policy"] = policy,
                ["libraries"] = new JsonArray(),
                ["links"] = new JsonArray(),
                ["viewed"] = new JsonArray(),
                ["changes"] = new JsonArray()
            };
        }
    }
}
