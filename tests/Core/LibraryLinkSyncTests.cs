/*
 * Tests the client's library, link and sync features against a locally hosted test server whose
 * documents folder SetUp seeds with Reports/q1.txt and Reports/q2.txt. Each test first calls
 * LogIn, which uses the LoggedInClient and Child helpers statically imported from BrowsingTests
 * and caches the Reports node. TearDown assumes LogIn has run: it wipes and disposes that client,
 * then disposes the server. Asynchronous results are awaited either with ManualResetEventSlim
 * signals bounded to ten seconds or with WaitFor polling. RefreshedLibrary forces a fresh library
 * list before each check of what the server holds.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading;
using NUnit.Framework;
using ObleTor.Clients.Windows.Api;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Api.UserActions;
using static ObleTor.Tests.Core.BrowsingTests;

namespace ObleTor.Tests.Core
{
    [TestFixture]
    public class LibraryLinkSyncTests
    {
        private TestServer server;
        private SimpleClient client;
        /// <summary>
        /// Documents/Reports node of the logged-in client, set by LogIn; tests look documents up
        /// under it by title.
        /// </summary>
        private INode reports;

        [SetUp]
        public void SetUp()
        {
            server = new TestServer();
            // CreateDirectory also creates any missing parent folders, so the files below can be
            // written before a client connects.
            Directory.CreateDirectory(Path.Combine(server.Documents, "Reports"));
            File.WriteAllText(Path.Combine(server.Documents, "Reports", "q1.txt"), "one");
            File.WriteAllText(Path.Combine(server.Documents, "Reports", "q2.txt"), "two");
        }

        [TearDown]
        public void TearDown()
        {
            // The client is wiped and disposed before the server it talked to is stopped and its
            // folder deleted.
            client.WipeAllFiles();
            client.Dispose();
            server.Dispose();
        }

        private void LogIn()
        {
            client = LoggedInClient(server);
            // Child comes from BrowsingTests through the static import and resolves a child node
            // by title.
            reports = Child(Child(client.DataStore.RootNode, "Documents"), "Reports");
        }

        /// <summary>
        /// UserActionTests.Run executes the action with no answer to any interaction and waits for
        /// it to finish; the assertion then turns an action failure into a test failure carrying
        /// the action's own error message.
        /// </summary>
        private static void RunAction(SimpleClient client, IUserAction action)
        {
            UserActionTests.Run(client, action);
            Assert.IsTrue(action.HasSucceeded, action.ErrorMessage);
        }

        /// <summary>
        /// Returns the named library after a completed refresh, or null when none has that name;
        /// SingleOrDefault throws if two libraries share it.
        /// </summary>
        private IDeviceLibrary RefreshedLibrary(string name)
        {
            // Waiting out any load in progress first means the signal awaited below belongs to
            // this Refresh call rather than to a load already under way.
            WaitFor(() => !client.DataStore.DeviceLibraries.LoadingInfo.IsLoading);
            var refreshed = new ManualResetEventSlim();
            Action onRefreshed = () => refreshed.Set();
            // Subscribing before Refresh means a refresh that completes synchronously still sets
            // the event.
            client.DataStore.DeviceLibraries.LibrariesRefreshed += onRefreshed;
            client.DataStore.DeviceLibraries.Refresh();
            Assert.IsTrue(refreshed.Wait(TimeSpan.FromSeconds(10)));
            // Removed after the wait so repeated calls in one test do not stack handlers on the
            // same library list.
            client.DataStore.DeviceLibraries.LibrariesRefreshed -= onRefreshed;
            return client.DataStore.DeviceLibraries.Libraries.SingleOrDefault(l => l.Name == name);
        }

        [Test]
        public void CreateShareFillAndDeleteALibrary()
        {
            LogIn();
            // Builds a new library holding only q1.txt, captures the ID reported on save and waits
            // up to ten seconds for the save to finish.
            var model = client.DataStore.CreateEditLibraryViewModel();
            model.Library.Name = "Quarterly";
            model.AddLibraryChannelNode(Child(reports, "q1.txt"));
            long savedId = 0;
            var saved = new ManualResetEventSlim();
            model.SaveLibrarySuccess += (s, e) => { savedId = e.SavedLibraryID; saved.Set(); };
            // With a name and one node set, saving must already be allowed.
            Assert.IsTrue(model.IsSaveButtonEnabled);
            model.SaveLibrary();
            Assert.IsTrue(saved.Wait(TimeSpan.FromSeconds(10)));

            var library = RefreshedLibrary("Quarterly");
            // The listed library must carry the same ID that the save event reported.
            Assert.AreEqual(savedId, library.Id);
            Assert.AreEqual(3, library.Size);
            Assert.IsTrue(library.IsEditable);

            // Reopening the saved library in an edit model loads its contents; this model is kept
            // for the delete at the end.
            var edit = client.DataStore.CreateEditLibraryViewModel(library);
            CollectionAssert.AreEqual(new[] { "q1.txt" }, edit.LibraryContents.Cast<INode>().Select(n => n.Title));
            // Filtering users by sta is expected to yield exactly staff, which becomes the
            // library's only share.
            edit.Library.Shares = edit.GetFilteredUserList("sta").ToList();
            Assert.AreEqual("staff", edit.Library.Shares.Single().Name);
            // The event from the first save is reused, so it is reset before the second save is
            // awaited.
            saved.Reset();
            edit.SaveLibrarySuccess += (s, e) => saved.Set();
            edit.SaveLibrary();
            Assert.IsTrue(saved.Wait(TimeSpan.FromSeconds(10)));
            Assert.AreEqual(SharedState.SharedBy, RefreshedLibrary("Quarterly").Shared);

            // Adds q2.txt through a user action, then browses Libraries/Quarterly to find both
            // documents listed.
            RunAction(client, client.DataStore.CreateAddToLibraryAction(Child(reports, "q2.txt"), savedId, "Quarterly"));
            var libraryNode = Child(Child(client.DataStore.RootNode, "Libraries"), "Quarterly");
            CollectionAssert.AreEquivalent(new[] { "q1.txt", "q2.txt" }, ChildrenOf(libraryNode).Select(n => n.Title));
            var q1 = Child(libraryNode, "q1.txt");
            // A document under a library node knows the library's ID and returns that very node as
            // its library.
            Assert.AreEqual(savedId, q1.LibraryId);
            Assert.AreSame(libraryNode, q1.Library);
            RunAction(client, client.DataStore.CreateRemoveFromLibraryAction(q1, savedId, "Quarterly"));
            // The node is refreshed and then polled until its two children drop to one.
            libraryNode.Refresh();
            WaitFor(() => libraryNode.Children.Count == 1);

            var deleted = new ManualResetEventSlim();
            edit.DeleteLibrarySuccess += (s, e) => deleted.Set();
            // Deleting through the earlier edit model; a refreshed list then lacks the name, so
            // RefreshedLibrary returns null.
            edit.DeleteLibrary();
            Assert.IsTrue(deleted.Wait(TimeSpan.FromSeconds(10)));
            Assert.IsNull(RefreshedLibrary("Quarterly"));
        }

        [Test]
        public void TheDeviceLibrariesAreListedOnceLoggedIn()
        {
            // Writes a library into the server's state file before login, so it must appear in the
            // first list the client loads.
            server.EditState(state => state["libraries"].AsArray().Add(new JsonObject
            {
                ["id"] = 1, ["name"] = "Quarterly", ["owner"] = "demo", ["nodes"] = new JsonArray("/Reports/q1.txt"), ["shares"] = new JsonArray()
            }));
            LogIn();
            // Polled because the list loads asynchronously after login.
            WaitFor(() => client.DataStore.DeviceLibraries.Libraries.Count == 1);
            Assert.AreEqual("Quarterly", client.DataStore.DeviceLibraries.Libraries[0].Name);
        }

        [Test]
        public void ALinkServesTheDocument()
        {
            LogIn();
            var action = client.DataStore.CreateLinkAction(Child(reports, "q1.txt"));
            // A public link expiring in 3600 seconds, which is one hour.
            action.CreateLinkOptions.AuthLevel = "PUBLIC";
            action.CreateLinkOptions.ExpiresInSecondsFromNow = 3600;

            action.Execute();
            // The result arrives after Execute returns, so the test polls until either a result or
            // an error is set.
            WaitFor(() => action.Result != null || action.ErrorMessage != null);

            Assert.IsNull(action.ErrorMessage);
            // Fetching the link's full URL with a plain HttpClient must return q1.txt's content.
            using (var http = new HttpClient())
                Assert.AreEqual("one", http.GetStringAsync(action.Result.FullUrl).GetAwaiter().GetResult());
        }

        [Test]
        public void ResetKeepsTheExpiryAndUsageLimitTheCreateLinkWindowBinds()
        {
            LogIn();
            // Only the options object is kept; the action itself is never executed.
            var options = client.DataStore.CreateLinkAction(Child(reports, "q1.txt")).CreateLinkOptions;
            options.LinkExpiryDays = 2;
            options.PasswordUsageLimit = 3;
            options.AuthLevel = "PROTECTED";

            // Reset is expected to leave the expiry days and usage limit as set and put the auth
            // level back to PRIVATE.
            options.Reset();

            Assert.AreEqual(2, options.LinkExpiryDays);
            Assert.AreEqual(3, options.PasswordUsageLimit);
            Assert.AreEqual("PRIVATE", options.AuthLevel);
        }

        [Test]
        public void ALinkThePolicyForbidsFailsWithErrorMessage()
        {
            // Forbids links without a timeout before login; the action then reports this, and
            // executing it with no expiry set fails with the given text.
            server.EditState(state => state["policy"]["IsAllowLinksWithoutTimeout"] = false);
            LogIn();
            var action = client.DataStore.CreateLinkAction(Child(reports, "q1.txt"));
            Assert.IsFalse(action.AllowLinkWithoutTimeout);

            action.Execute();
            WaitFor(() => action.Result != null || action.ErrorMessage != null);

            Assert.IsNull(action.Result);
            Assert.AreEqual("A link must expire", action.ErrorMessage);
        }

        [Test]
        public void RequestSyncRefreshesAChangedNode()
        {
            LogIn();
            var document = Child(reports, "q1.txt");
            var sync = client.DataStore.SyncStatus;
            var rebuildChanges = 0;
            // Counts CanExecuteChanged raises on the Rebuild command across both syncs; at least
            // two are expected.
            sync.Rebuild.CanExecuteChanged += (s, e) => rebuildChanges++;
            sync.RequestSync();
            // The first sync brings the client up to date, so the second has only the changed file
            // to pick up.
            WaitFor(() => !sync.IsSyncing && sync.StageName == "Up to date");

            // The new text is 21 characters, one byte each in the default UTF-8 encoding, which is
            // the size the poll below waits for.
            File.WriteAllText(Path.Combine(server.Documents, "Reports", "q1.txt"), "changed on the server");
            sync.RequestSync();
            WaitFor(() => !sync.IsSyncing && document.Size == 21);

            // Once syncing stops, progress must read 1 and Rebuild must be executable.
            Assert.AreEqual(1, sync.OverallProgress);
            Assert.IsTrue(sync.Rebuild.CanExecute(null));
            Assert.GreaterOrEqual(rebuildChanges, 2);
        }
    }
}
