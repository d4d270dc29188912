/*
 * Tests the client's session life cycle: login and logout, failure statuses, offline login from
 * cached credentials, settings that survive a new client, wiping local data, logging thresholds
 * and HTTPS certificate checks. SetUp gives each test a fresh application name, so the client's
 * local data folder is unique to that test. NewClient builds and starts a client and records each
 * session event as a string in events. Tests create their own server, some with options, and
 * TearDown tolerates a missing client or server, wiping and disposing the client before the
 * server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using NLog;
using NLog.Config;
using NLog.Targets;
using NSubstitute;
using NUnit.Framework;
using ObleTor.Clients.Windows.Api;
using ObleTor.Clients.Windows.Util.Api;

namespace ObleTor.Tests.Core
{
    [TestFixture]
    public class SessionTests
    {
        private TestServer server;
        private SimpleClient client;
        /// <summary>
        /// Unique per test, so settings and cached credentials persist between clients within one
        /// test but not across tests.
        /// </summary>
        private string applicationName;
        /// <summary>
        /// Session events as text, such as LoginFailed followed by the status; replaced on each
        /// NewClient call.
        /// </summary>
        private List<string> events;

        [SetUp]
        public void SetUp()
        {
            // The N format gives 32 hex digits with no hyphens, keeping the name usable as a
            // folder name.
            applicationName = "ObleTorTest-" + Guid.NewGuid().ToString("N");
        }

        [TearDown]
        public void TearDown()
        {
            if (client != null)
            {
                client.WipeAllFiles();
                client.Dispose();
            }
            // Clearing both fields lets the null checks cover tests that disposed and nulled the
            // server themselves.
            client = null;
            if (server != null)
                server.Dispose();
            server = null;
        }

        private SimpleClient NewClient()
        {
            // The previous client is disposed but not wiped, so its settings and session stay on
            // disk for the new client with the same application name.
            if (client != null)
                client.Dispose();
            client = new SimpleClient(applicationName);
            events = new List<string>();
            client.AttemptLogin += () => events.Add("AttemptLogin");
            client.LoginSucceeded += () => events.Add("LoginSucceeded");
            client.LoginFailed += (status, message) => events.Add("LoginFailed " + status);
            // Handlers record IsDataStoreAvailable at the moment each event fires, which tests
            // compare as True after login and False after logout.
            client.DataStoreAvailable += () => events.Add("DataStoreAvailable " + client.IsDataStoreAvailable);
            client.LoggedOut += () => events.Add("LoggedOut " + client.IsDataStoreAvailable);
            // Start is where a previous session is resumed, which the resumption test sees as
            // AttemptLogin in events.
            client.Init();
            client.Start();
            return client;
        }

        [Test]
        public void LoginAndLogout()
        {
            server = new TestServer();
            NewClient();

            // Login reports success as its return value; an explicit login raises no AttemptLogin,
            // as the event list below shows.
            Assert.IsTrue(client.Login("demo", "demo", server.Address));

            Assert.IsTrue(client.IsLoggedIn);
            Assert.IsTrue(client.IsOnline);
            Assert.IsNotNull(client.DataStore);
            Assert.AreEqual("demo", client.Server.UserName);
            Assert.AreEqual("Example", client.Server.TenantName);
            Assert.AreEqual("ObleTor Stand-in", client.Name);
            Assert.IsTrue(client.IsConfigured);
            Assert.IsTrue(client.SecurityPolicy.IsAllowCopyAction);
            CollectionAssert.AreEqual(new[] { "LoginSucceeded", "DataStoreAvailable True" }, events);

            client.Logout();

            Assert.IsFalse(client.IsLoggedIn);
            Assert.IsNull(client.DataStore);
            // Logout drops the data store but keeps the remembered user name.
            Assert.AreEqual("demo", client.Server.RememberedUsername);
            CollectionAssert.AreEqual(new[] { "LoginSucceeded", "DataStoreAvailable True", "LoggedOut False" }, events);
        }

        [Test]
        public void LoginFailuresReportTheirStatus()
        {
            server = new TestServer();
            NewClient();

            // Three failures in order: wrong password, empty user name and, after the server
            // stops, no server to reach; each raises LoginFailed with its own status.
            Assert.IsFalse(client.Login("demo", "wrong", server.Address));
            Assert.IsFalse(client.Login("", "demo", server.Address));
            server.Stop();
            Assert.IsFalse(client.Login("demo", "demo", server.Address));

            Assert.IsFalse(client.IsLoggedIn);
            CollectionAssert.AreEqual(new[] { "LoginFailed AUTHENTICATION_FAILED", "LoginFailed USERNAME_NOT_PROVIDED", "LoginFailed SERVER_UNAVAILABLE" }, events);
        }

        [Test]
        public void OfflineLoginWithCachedCredentials()
        {
            server = new TestServer();
            NewClient();
            Assert.IsTrue(client.Login("demo", "demo", server.Address));
            // The first online login caches the credentials that the offline logins below are
            // checked against.
            client.Logout();
            server.Stop();

            // With the server stopped, cached credentials allow a login that is not online, while
            // a wrong password fails as OFFLINE_BAD_CREDENTIALS.
            Assert.IsTrue(client.Login("demo", "demo", server.Address));
            Assert.IsTrue(client.IsLoggedIn);
            Assert.IsFalse(client.IsOnline);
            client.Logout();
            Assert.IsFalse(client.Login("demo", "wrong", server.Address));

            server.Start();
            // The policy now disallows offline login and is taken up by the next online login,
            // after which an offline attempt fails as OFFLINE_DISALLOWED.
            server.EditState(state => state["policy"]["IsAllowOfflineLogin"] = false);
            Assert.IsTrue(client.Login("demo", "demo", server.Address));
            client.Logout();
            server.Stop();
            Assert.IsFalse(client.Login("demo", "demo", server.Address));

            // Only LoginFailed entries are compared, since successes and logouts are interleaved
            // with them.
            CollectionAssert.AreEqual(new[] { "LoginFailed OFFLINE_BAD_CREDENTIALS", "LoginFailed OFFLINE_DISALLOWED" }, events.FindAll(e => e.StartsWith("LoginFailed")));
        }

        [Test]
        public void SettingsSurviveANewClientAndStartResumesTheSession()
        {
            server = new TestServer();
            NewClient();
            // A substituted node titled Documents with no parent keys the stored preferred width.
            var node = Substitute.For<INode>();
            node.Title.Returns("Documents");
            node.Parent.Returns((INode)null);
            client.DefaultServer = server.Address;
            client.DefaultServerName = "Test server";
            client.SetPreferredWidthForParentNode(node, 240);
            Assert.IsTrue(client.Login("demo", "demo", server.Address));

            // A second client with the same application name must read back the settings and
            // resume the session on Start, raising AttemptLogin before success.
            NewClient();

            Assert.AreEqual(server.Address, client.DefaultServer);
            Assert.AreEqual("Test server", client.DefaultServerName);
            Assert.AreEqual(240, client.GetPreferredWidthForParentNode(node));
            Assert.IsTrue(client.IsLoggedIn);
            CollectionAssert.AreEqual(new[] { "AttemptLogin", "LoginSucceeded", "DataStoreAvailable True" }, events);
        }

        [Test]
        public void WipeAllFilesRemovesTheLocalData()
        {
            server = new TestServer();
            NewClient();
            client.DefaultServer = server.Address;
            Assert.IsTrue(client.Login("demo", "demo", server.Address));
            // The client keeps its local data in a folder named after the application under
            // LocalApplicationData.
            var dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), applicationName);
            Assert.IsTrue(Directory.Exists(dataFolder));

            // Wiping logs out, deletes that folder and clears the default server, so the client is
            // no longer configured.
            client.WipeAllFiles();

            Assert.IsFalse(client.IsLoggedIn);
            Assert.IsFalse(Directory.Exists(dataFolder));
            Assert.IsNull(client.DefaultServer);
            Assert.IsFalse(client.IsConfigured);
        }

        [Test]
        public void LoggingThresholdLetsTraceMessagesThrough()
        {
            server = new TestServer();
            NewClient();
            // Captures every level from the logger named http into memory, laid out as logger name
            // then message.
            var target = new MemoryTarget { Layout = "${logger} ${message}" };
            var configuration = new LoggingConfiguration();
            configuration.AddRule(LogLevel.Trace, LogLevel.Fatal, target, "http");
            LogManager.Configuration = configuration;
            try
            {
                client.Login("demo", "demo", server.Address);
                client.Logout();
                // At the client's default threshold nothing from http reaches the target, even
                // though the rule accepts Trace.
                Assert.IsEmpty(target.Logs);

                client.SetLoggingThreshold("http", MessageLevel.Trace);
                client.Login("demo", "demo", server.Address);

                // After the threshold drops to Trace, the first entry is the login POST; Address
                // ends with a slash, so api/login appends directly.
                StringAssert.Contains("http POST " + server.Address + "api/login", target.Logs[0]);
            }
            finally
            {
                // Restored in finally so later tests keep the default threshold and NLog drops
                // this configuration.
                client.SetLoggingThreshold("http", MessageLevel.Message);
                LogManager.Configuration = null;
            }
        }

        [Test]
        public void HttpsCertificateOfTheCompanyCAPassesAndAnotherIsRefused()
        {
            // The client accepts the certificate of a server started with --https alone, so this
            // login succeeds.
            server = new TestServer("--https");
            NewClient();
            Assert.IsTrue(client.Login("demo", "demo", server.Address));
            client.Logout();
            server.Dispose();
            server = null;

            // Builds a different self-signed CA, valid from two days ago to 100 days ahead, and
            // writes its certificate and PKCS#8 key as PEM files.
            var otherCa = Path.Combine(Path.GetTempPath(), "other-ca-" + Guid.NewGuid().ToString("N"));
            using (var key = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=Other CA", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                // Marks the certificate as a CA with no path length limit, as a critical
                // extension.
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                using (var ca = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-2), DateTimeOffset.UtcNow.AddDays(100)))
                {
                    File.WriteAllText(otherCa + ".cert.pem", ca.ExportCertificatePem());
                    File.WriteAllText(otherCa + ".key.pem", key.ExportPkcs8PrivateKeyPem());
                }
            }
            // The new server is started with the other CA's files; the client refuses it and
            // reports SERVER_UNAVAILABLE.
            server = new TestServer("--https", "--ca-cert", otherCa + ".cert.pem", "--ca-key", otherCa + ".key.pem");

            Assert.IsFalse(client.Login("demo", "demo", server.Address));
            Assert.AreEqual("LoginFailed SERVER_UNAVAILABLE", events[events.Count - 1]);
        }
    }
}
