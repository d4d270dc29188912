/*
 * Keeps the state of one application: settings loaded from settings.json in a folder under the
 * user's local application data, the event bus, the security policy, and the current connection
 * and login flags. Login, Start and LoginOffline all end in CompleteLogin. That raises
 * loginSuccess and dataStoreAvailable, then replays a URI that arrived before login. When a
 * request finds the server unreachable, the session stays logged in but goes offline. A timer then
 * retries the login with the password held in memory until it succeeds, the server refuses it, or
 * Logout disposes the timer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using ObleTor.Clients.Windows.Cli;
using ObleTor.Clients.Windows.Util.Api;

namespace ObleTor.Clients.Windows.Wrappers
{
    /// <summary>
    /// The core application of one application name: its data folder, persisted settings, event
    /// bus, server connection and session. It raises the session events (cameOnline, wentOffline,
    /// attemptLogin, loginSuccess, loginFailure, logout, dataStoreAvailable, showDialog,
    /// securityPolicyChanged, navigatePath) on its bus.
    /// </summary>
    internal class ApplicationWindows : IDisposable
    {
        /// <summary>
        /// Delay before each reconnect attempt while offline.
        /// </summary>
        private static readonly TimeSpan ReconnectInterval = TimeSpan.FromSeconds(30);

        private readonly TimerManager timers = new TimerManager();
        /// <summary>
        /// Kept only in memory so TryReconnect can log in again; Logout clears it.
        /// </summary>
        private string password;
        private TimerHandle reconnect;
        /// <summary>
        /// Holds a single URI; a second one handed over before login replaces the first.
        /// </summary>
        private Uri pendingUri;

        public ApplicationWindows(string applicationName)
        {
            ApplicationName = applicationName;
            // DataFolder is set before the settings load because SettingsFile is built from it. A
            // missing file gives default settings, and the folder is not created here.
            DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), applicationName);
            EventBus = new EventBusWrapper(this);
            Settings = ApplicationSettings.Load(SettingsFile);
            Policy = new SecurityPolicyHandle(this);
        }

        public string ApplicationName { get; private set; }
        public string DataFolder { get; private set; }
        public EventBusWrapper EventBus { get; private set; }
        public ApplicationSettings Settings { get; private set; }
        public SecurityPolicyHandle Policy { get; private set; }
        public TimerManager Timers { get { return timers; } }
        public ServerConnection Connection { get; private set; }
        public object Dispatcher { get; set; }
        public bool IsLoggedIn { get; private set; }
        public bool IsOnline { get; private set; }

        private string SettingsFile { get { return Path.Combine(DataFolder, "settings.json"); } }

        public Server Server
        {
            get
            {
                // A new Server is built on each read. UserName is filled only while logged in, and
                // the result is null until a server address is stored.
                if (Settings.ServerAddress == null)
                    return null;
                return new Server(new Uri(Settings.ServerAddress))
                {
                    Name = Settings.ServerName,
                    UserName = IsLoggedIn ? Settings.UserName : null,
                    TenantName = Settings.TenantName,
                    RememberedUsername = Settings.RememberedUsername
                };
            }
        }

        /// <summary>
        /// Runs the work on the UI thread when there is one, else here and now.
        /// </summary>
        public void Post(Action work)
        {
            // Without a dispatcher the work runs synchronously on the caller's thread; with one it
            // is queued and this returns at once.
            if (Dispatcher == null)
                work();
            else
                PostToDispatcher(work);
        }

        private void PostToDispatcher(Action work)
        {
            ((System.Windows.Threading.Dispatcher)Dispatcher).BeginInvoke(work);
        }

        public void SaveSettings()
        {
            // The folder is created first because WipeAllFiles may have deleted it;
            // CreateDirectory does nothing when it already exists.
            Directory.CreateDirectory(DataFolder);
            Settings.Save(SettingsFile);
        }

        public void Init()
        {
            Directory.CreateDirectory(DataFolder);
        }

        /// <summary>
        /// With a session kept from the last run (automatic login allowed), the session is taken
        /// up again: attemptLogin, then loginSuccess, or loginFailure when the server refuses it.
        /// </summary>
        public void Start()
        {
            // Nothing happens, and no event is raised, without a stored token and address or when
            // the policy forbids automatic login.
            if (Settings.SessionToken == null || Settings.ServerAddress == null || !Policy.GetBool("IsAllowAutomaticLogin"))
                return;
            EventBus.Raise("attemptLogin");
            var connection = new ServerConnection(this, new Uri(Settings.ServerAddress)) { Token = Settings.SessionToken };
            try
            {
                // The call only checks that the stored token still opens a session; its result is
                // not used.
                connection.Call(HttpMethod.Get, "api/session");
                Connection = connection;
                IsOnline = true;
                CompleteLogin();
            }
            catch (ServerException e)
            {
                connection.Dispose();
                // The server refused the token, so it is forgotten and the next start will not try
                // it again.
                Settings.SessionToken = null;
                SaveSettings();
                EventBus.Raise("loginFailure", e.Status, e.Message);
            }
            catch (HttpRequestException e)
            {
                connection.Dispose();
                // Unlike Login, an unreachable server here does not lead to offline work. The
                // token stays stored for the next start.
                EventBus.Raise("loginFailure", "SERVER_UNAVAILABLE", e.Message);
            }
        }

        /// <summary>
        /// Logs in to the server (the configured one when null). Returns false after raising
        /// loginFailure with one of the login statuses.
        /// </summary>
        public bool Login(string userName, string password, Uri server)
        {
            if (string.IsNullOrEmpty(userName))
                return Fail("USERNAME_NOT_PROVIDED", "No username was provided.");
            if (server == null && Settings.ServerAddress == null)
                return Fail("SERVER_UNAVAILABLE", "No server is configured.");
            var address = server ?? new Uri(Settings.ServerAddress);
            // An existing session is always ended first, even when logging in again to the same
            // server.
            if (IsLoggedIn)
                Logout();

            var connection = new ServerConnection(this, address);
            try
            {
                var session = connection.Call(HttpMethod.Post, "api/login", new JsonObject { ["user"] = userName, ["password"] = password });
                connection.Token = (string)session["token"];
                // The old address is compared before it is overwritten. Moving to another server
                // clears the cache, column widths, library flags, sync marker, cached credentials
                // and stored policy.
                if (Settings.ServerAddress != null && Settings.ServerAddress != address.ToString())
                    ClearServerData();
                Settings.ServerAddress = address.ToString();
                Settings.ServerName = (string)session["serverName"];
                Settings.UserName = (string)session["userName"];
                Settings.TenantName = (string)session["tenantName"];
                Connection = connection;
                IsOnline = true;
                this.password = password;
                // The policy is reloaded after the new connection is set and before the flags
                // below are read, so those flags follow the new server's policy.
                Policy.Reload();
                Settings.RememberedUsername = Policy.GetBool("IsAllowRememberUsername") ? userName : null;
                Settings.SessionToken = Policy.GetBool("IsAllowAutomaticLogin") ? connection.Token : null;
                // Each flag decides whether a value is kept on disk or cleared. For example, with
                // automatic login forbidden the token is stored as null and Start will not resume
                // this session.
                Settings.CachedCredentials = Policy.GetBool("IsAllowCachedCredentials") ? CachedCredentials.Create(address, userName, password) : null;
                SaveSettings();
                CompleteLogin();
                return true;
            }
            catch (ServerException e)
            {
                connection.Dispose();
                // A refusal by the server never falls back to offline login; only a network
                // failure does.
                return Fail(e.Status, e.Message);
            }
            catch (HttpRequestException e)
            {
                connection.Dispose();
                return LoginOffline(address, userName, password, e.Message);
            }
        }

        /// <summary>
        /// The server can't be reached: a user who logged in here before may work offline when
        /// the last policy allowed it.
        /// </summary>
        private bool LoginOffline(Uri address, string userName, string password, string reason)
        {
            var cached = Settings.CachedCredentials;
            // Offline login needs cached credentials for this exact server string and user name.
            // Without them the failure is reported as plain server unavailability.
            if (cached == null || cached.Server != address.ToString() || cached.UserName != userName)
                return Fail("SERVER_UNAVAILABLE", reason);
            if (!Policy.GetBool("IsAllowOfflineLogin"))
                return Fail("OFFLINE_DISALLOWED", reason);
            if (!cached.Matches(password))
                return Fail("OFFLINE_BAD_CREDENTIALS", reason);
            Settings.UserName = userName;
            // This connection carries no token; TryReconnect obtains one when the server can be
            // reached again.
            Connection = new ServerConnection(this, address);
            IsOnline = false;
            this.password = password;
            CompleteLogin();
            ScheduleReconnect();
            return true;
        }

        private void CompleteLogin()
        {
            // IsLoggedIn is set before the events, so handlers see the logged-in state and
            // HandleUri below navigates instead of queueing the URI again.
            IsLoggedIn = true;
            EventBus.Raise("loginSuccess");
            EventBus.Raise("dataStoreAvailable");
            var uri = pendingUri;
            pendingUri = null;
            if (uri != null)
                HandleUri(uri);
        }

        private bool Fail(string status, string message)
        {
            EventBus.Raise("loginFailure", status, message);
            return false;
        }

        public void Logout()
        {
            if (!IsLoggedIn)
                return;
            // Any pending reconnect timer is disposed first and its handle dropped.
            if (reconnect != null)
                reconnect.Dispose();
            reconnect = null;
            try
            {
                // The server is told only while online. Network and server errors are ignored so
                // the local logout always completes.
                if (IsOnline)
                    Connection.Call(HttpMethod.Post, "api/logout");
            }
            catch (HttpRequestException)
            {
            }
            catch (ServerException)
            {
            }
            Connection.Dispose();
            Connection = null;
            password = null;
            IsLoggedIn = false;
            // Only the session token is cleared; cached credentials and the remembered user name
            // stay, so offline login remains possible.
            Settings.SessionToken = null;
            SaveSettings();
            EventBus.Raise("logout");
        }

        /// <summary>
        /// A request found the server unreachable: the session goes on offline and the server is
        /// tried again on a timer.
        /// </summary>
        public void OnServerUnreachable()
        {
            // Only the first report while online changes state, so repeated reports while offline
            // start no further timers.
            if (!IsOnline)
                return;
            IsOnline = false;
            EventBus.Raise("wentOffline");
            ScheduleReconnect();
        }

        private void ScheduleReconnect()
        {
            // Each call replaces the stored handle; TryReconnect calls this again after every
            // network failure.
            reconnect = timers.Schedule(ReconnectInterval, TryReconnect);
        }

        internal void TryReconnect()
        {
            // A timer that fires after logout, or after the session is back online, does nothing.
            if (!IsLoggedIn || IsOnline)
                return;
            try
            {
                var session = Connection.Call(HttpMethod.Post, "api/login", new JsonObject { ["user"] = Settings.UserName, ["password"] = password });
                Connection.Token = (string)session["token"];
                IsOnline = true;
                EventBus.Raise("cameOnline");
                Policy.Reload();
            }
            catch (HttpRequestException)
            {
                ScheduleReconnect();
            }
            catch (ServerException e)
            {
                // The server rejected the kept credentials, for example after a password change,
                // so the session ends through Logout.
                EventBus.Raise("loginFailure", e.Status, e.Message);
                Logout();
            }
        }

        /// <summary>
        /// A URI that names a path on the server (?path=/a/b or the URI's own path) asks the UI to
        /// navigate there once logged in; before that it waits for the login.
        /// </summary>
        public bool HandleUri(Uri uri)
        {
            if (uri == null)
                return false;
            if (!IsLoggedIn)
            {
                pendingUri = uri;
                return true;
            }
            // Example: "?path=/a/b" gives "/a/b". With no path parameter, an AbsolutePath of
            // "/Reports%20Q1" gives "/Reports Q1". "?path=" gives an empty value, which is
            // refused.
            var query = System.Web.HttpUtility.ParseQueryString(uri.Query);
            var path = query["path"] ?? Uri.UnescapeDataString(uri.AbsolutePath);
            if (string.IsNullOrEmpty(path))
                return false;
            EventBus.Raise("navigatePath", path);
            return true;
        }

        /// <summary>
        /// Removes everything the application keeps locally, settings included.
        /// </summary>
        public void WipeAllFiles()
        {
            // Logout runs first, while the folder still exists, since it saves the settings there.
            // The fresh settings afterwards live only in memory until the next save, and the
            // accepted certificates are lost with the old ones.
            if (IsLoggedIn)
                Logout();
            if (Directory.Exists(DataFolder))
                Directory.Delete(DataFolder, true);
            Settings = new ApplicationSettings();
        }

        private void ClearServerData()
        {
            // Accepted certificates, the remembered user name and the session token are left as
            // they are here.
            var cache = Path.Combine(DataFolder, "cache");
            if (Directory.Exists(cache))
                Directory.Delete(cache, true);
            Settings.ColumnWidths.Clear();
            Settings.OnDeviceLibraries.Clear();
            Settings.SyncMarker = null;
            Settings.CachedCredentials = null;
            Settings.Policy = null;
        }

        public void Dispose()
        {
            // Disposing neither logs out nor saves settings.
            timers.Dispose();
            if (Connection != null)
                Connection.Dispose();
        }
    }

    /// <summary>
    /// What the application keeps between runs, as one JSON file in its data folder.
    /// </summary>
    internal class ApplicationSettings
    {
        public string DefaultServer { get; set; }
        public string DefaultServerName { get; set; }
        public string ServerAddress { get; set; }
        public string ServerName { get; set; }
        public string UserName { get; set; }
        public string TenantName { get; set; }
        public string RememberedUsername { get; set; }
        public string SessionToken { get; set; }
        /// <summary>
        /// Properties absent from the JSON file keep these initial values after loading.
        /// </summary>
        public bool IsScheduledSyncEnabled { get; set; } = true;
        public JsonObject Policy { get; set; }
        public CachedCredentials CachedCredentials { get; set; }
        public Dictionary<string, double> ColumnWidths { get; set; } = new Dictionary<string, double>();
        public Dictionary<string, string> AcceptedCertificates { get; set; } = new Dictionary<string, string>();
        public Dictionary<long, bool> OnDeviceLibraries { get; set; } = new Dictionary<long, bool>();
        public long? SyncMarker { get; set; }

        public static ApplicationSettings Load(string file)
        {
            return File.Exists(file) ? JsonSerializer.Deserialize<ApplicationSettings>(File.ReadAllText(file)) : new ApplicationSettings();
        }

        public void Save(string file)
        {
            // The whole file is rewritten with every property on each save.
            File.WriteAllText(file, JsonSerializer.Serialize(this));
        }
    }

    /// <summary>
    /// A salted hash of the password of the last user, for logging in while offline.
    /// </summary>
    internal class CachedCredentials
    {
        public string Server { get; set; }
        public string UserName { get; set; }
        public string Salt { get; set; }
        public string Hash { get; set; }

        public static CachedCredentials Create(Uri server, string userName, string password)
        {
            // Each call draws a new 16-byte salt. The password is derived with PBKDF2-SHA256 over
            // 10000 iterations into 32 bytes, and both salt and hash are kept as base64.
            var salt = RandomNumberGenerator.GetBytes(16);
            return new CachedCredentials { Server = server.ToString(), UserName = userName, Salt = Convert.ToBase64String(salt), Hash = HashOf(password, salt) };
        }

        public bool Matches(string password)
        {
            // The stored salt is used again, so the same password gives the same hash; a null
            // password counts as empty.
            return Hash == HashOf(password, Convert.FromBase64String(Salt));
        }

        private static string HashOf(string password, byte[] salt)
        {
            return Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password ?? "", salt, 10000, HashAlgorithmName.SHA256, 32));
        }
    }

    /// <summary>
    /// Process-wide settings of the core.
    /// </summary>
    internal static class NativeModule
    {
        /// <summary>
        /// Starts at 16; the setter stores whatever value it is given.
        /// </summary>
        private static int maximumHttpConnections = 16;

        public static int GetMaximumHttpConnections()
        {
            return maximumHttpConnections;
        }

        public static void SetMaximumHttpConnections(int value)
        {
            maximumHttpConnections = value;
        }
    }
}
