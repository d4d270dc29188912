/*
 * NUnit tests of browsing with a logged-in client. Each test gets a fresh TestServer whose
 * Documents folder holds Reports/q1.txt, and a client under a unique name logged in as demo;
 * TearDown wipes the client's files and disposes the client and the server. The helpers
 * LoggedInClient, WaitFor, ChildrenOf and Child are internal static so that DocumentTests can
 * import them. ChildrenOf polls because children finish loading after the call returns. The tests
 * walk the tree from the root, delete server files to see nodes marked deleted, search on the
 * server and locally, change the policy through EditState, and navigate by obletor URIs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NUnit.Framework;
using ObleTor.Clients.Windows.Api;
using ObleTor.Clients.Windows.Util.Api;

namespace ObleTor.Tests.Core
{
    [TestFixture]
    public class BrowsingTests
    {
        private TestServer server;
        private SimpleClient client;

        [SetUp]
        public void SetUp()
        {
            server = new TestServer();
            Directory.CreateDirectory(Path.Combine(server.Documents, "Reports"));
            // The five bytes of "hello" are the Size that WalkFromTheRootToADocument expects for
            // q1.txt.
            File.WriteAllText(Path.Combine(server.Documents, "Reports", "q1.txt"), "hello");
            client = LoggedInClient(server);
        }

        [TearDown]
        public void TearDown()
        {
            client.WipeAllFiles();
            client.Dispose();
            server.Dispose();
        }

        internal static SimpleClient LoggedInClient(TestServer server)
        {
            // The GUID in N format (32 hex digits, no dashes) gives every client a distinct name.
            var client = new SimpleClient("ObleTorTest-" + Guid.NewGuid().ToString("N"));
            // The client is set up in this order: Init, then Start, then a Login against the
            // server's address that must succeed.
            client.Init();
            client.Start();
            Assert.IsTrue(client.Login("demo", "demo", server.Address));
            return client;
        }

        internal static void WaitFor(Func<bool> condition)
        {
            // Polls every 20 ms for at most 10 seconds. Assert.Less fails the test with "Timed
            // out" once the clock passes the deadline, so a condition that never holds ends the
            // test instead of hanging it. The condition is checked before the first sleep, so one
            // that is already true returns at once.
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                Assert.Less(DateTime.UtcNow, deadline, "Timed out");
                Thread.Sleep(20);
            }
        }

        internal static List<INode> ChildrenOf(INode node)
        {
            var children = node.Children;
            // Takes the Children collection once and waits until it is loaded or has failed. A
            // failure fails the test with the collection's error message before the items are cast
            // to INode.
            WaitFor(() => children.LoadingInfo.IsLoaded || children.LoadingInfo.HasError);
            Assert.IsFalse(children.LoadingInfo.HasError, children.LoadingInfo.ErrorMessage);
            return children.Cast<INode>().ToList();
        }

        internal static INode Child(INode node, string title)
        {
            // Single throws unless exactly one child has the title, so a missing title or a
            // repeated one fails the test.
            return ChildrenOf(node).Single(n => n.Title == title);
        }

        [Test]
        public void WalkFromTheRootToADocument()
        {
            var root = client.DataStore.RootNode;
            // The root lists exactly Documents and then Libraries, in that order.
            CollectionAssert.AreEqual(new[] { "Documents", "Libraries" }, ChildrenOf(root).Select(n => n.Title));
            var libraries = Child(root, "Libraries");
            Assert.IsTrue(libraries.IsLibraryRoot && libraries.ShowsChildrenInMenu);

            var documents = Child(root, "Documents");
            var reports = Child(documents, "Reports");
            var document = Child(reports, "q1.txt");

            Assert.IsTrue(documents.IsBrowseRoot && documents.IsFolder);
            Assert.IsTrue(reports.IsFolder && !reports.IsFile);
            Assert.IsTrue(document.IsFile && document.IsContent && !document.IsFolder);
            Assert.IsNull(document.Children);
            Assert.AreEqual(5, document.Size);
            Assert.AreEqual("txt", document.FileExtension);
            Assert.AreEqual("text/plain", document.ContentType);
            Assert.AreSame(reports, document.Parent);
            Assert.IsTrue(document.IsOpenInAllowed && document.IsWritable);
            // Times are compared to the millisecond. A tick is 100 ns, so dividing by 10000 drops
            // the part below a millisecond, which the stub server's modified field, given in
            // milliseconds since 1970, does not carry.
            Assert.AreEqual(File.GetLastWriteTimeUtc(Path.Combine(server.Documents, "Reports", "q1.txt")).Ticks / 10000, document.LastModifiedTime.Value.Ticks / 10000);
            // The channel path starts at the root's Documents child, although the server path of
            // the same file is /Reports/q1.txt.
            Assert.AreEqual("/Documents/Reports/q1.txt", document.ChannelPath);
        }

        [Test]
        public void ANodeDeletedOnTheServerReportsIsDeletedAndTrimsItsPath()
        {
            var documents = Child(client.DataStore.RootNode, "Documents");
            var reports = Child(documents, "Reports");
            var document = Child(reports, "q1.txt");
            // The path runs from documents down to the document. The assertions below show it
            // shrinking to the ancestors that remain as nodes are deleted.
            var path = new NodePath(document, documents, true);
            var changed = new List<string>();
            document.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            File.Delete(Path.Combine(server.Documents, "Reports", "q1.txt"));
            // After the file is deleted, Refresh must set IsDeleted, raise PropertyChanged for it
            // and cut the deleted bottom off the path, leaving documents and reports.
            document.Refresh();

            Assert.IsTrue(document.IsDeleted);
            CollectionAssert.Contains(changed, "IsDeleted");
            CollectionAssert.AreEqual(new[] { documents, reports }, path);

            Directory.Delete(Path.Combine(server.Documents, "Reports"));
            // A deleted folder is noticed by refreshing its parent, and only after a delay, hence
            // WaitFor. Then the path is cut back to documents, and documents has no children left.
            documents.Refresh();
            WaitFor(() => reports.IsDeleted);

            CollectionAssert.AreEqual(new[] { documents }, path);
            Assert.AreEqual(0, documents.Children.Count);
        }

        [Test]
        public void SearchFindsADocumentByNameAndNothingForNoMatch()
        {
            // The match ignores case: "Q1" finds q1.txt, just as the stub server compares names
            // with OrdinalIgnoreCase.
            var found = client.DataStore.RootNode.SearchServer("Q1");
            Assert.IsTrue(found.IsSearchNode);
            Assert.AreEqual(SearchType.Server, found.SearchType);
            CollectionAssert.AreEqual(new[] { "q1.txt" }, ChildrenOf(found).Select(n => n.Title));
            // A search with no hit gives null, not an empty search node.
            Assert.IsNull(client.DataStore.RootNode.SearchServer("nothing like it"));

            // SearchLocal finds only nodes the client has already met. The browsed nodes are not
            // kept in variables, so the forced collection checks that q1.txt is still found after
            // garbage collection and finalizers have run.
            Assert.IsNull(client.DataStore.RootNode.SearchLocal("q1"), "nothing is known locally before browsing");
            Child(Child(Child(client.DataStore.RootNode, "Documents"), "Reports"), "q1.txt");
            GC.Collect();
            GC.WaitForPendingFinalizers();
            var local = client.DataStore.RootNode.SearchLocal("q1");
            Assert.AreEqual(SearchType.Local, local.SearchType);
            // The parent of the local hit is the search node itself, not the Reports folder.
            Assert.AreSame(local, ChildrenOf(local).Single().Parent);
        }

        [Test]
        public void ASearchNodeIsTitledByItsTextForTheScopeButtonsToSearchAgain()
        {
            Assert.AreEqual("Q1", client.DataStore.RootNode.SearchServer("Q1").Title);
        }

        [Test]
        public void ASearchNodeKeepsItsHitsAfterACollection()
        {
            var found = client.DataStore.RootNode.SearchServer("q1");
            // The collection falls between the search and the reading of its children, and the hit
            // list must still be q1.txt.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            CollectionAssert.AreEqual(new[] { "q1.txt" }, ChildrenOf(found).Select(n => n.Title));
        }

        [Test]
        public void APolicyChangeOnTheServerReachesGlobalSecurityPolicyChanged()
        {
            // The device libraries finish loading before the handler is attached, and after the
            // edit the event must have fired exactly once.
            WaitFor(() => client.DataStore.DeviceLibraries.LoadingInfo.IsLoaded);
            var changes = 0;
            client.SecurityPolicy.GlobalSecurityPolicyChanged += policy => changes++;
            // The stub server sends the policy version in the X-Policy-Version header of every
            // response. Here the version is raised to 2 and copying is turned off.
            server.EditState(state =>
            {
                state["policy"]["version"] = "2";
                state["policy"]["IsAllowCopyAction"] = false;
            });

            // Loading a server search's hits makes a request whose response carries the new
            // version. After it, the event must have fired once and IsAllowCopyAction must be
            // false.
            ChildrenOf(client.DataStore.RootNode.SearchServer("q1"));

            Assert.AreEqual(1, changes);
            Assert.IsFalse(client.SecurityPolicy.IsAllowCopyAction);
        }

        [Test]
        public void HandleUriNavigatesToTheServerPath()
        {
            NodePath navigated = null;
            client.NavigatePath += path => navigated = path;

            // The URI path is a server path in the documents tree, so /Reports/q1.txt navigates
            // through Documents, Reports and q1.txt.
            Assert.IsTrue(client.HandleUri(new Uri("obletor://open?path=/Reports/q1.txt")));

            CollectionAssert.AreEqual(new[] { "Documents", "Reports", "q1.txt" }, navigated.Select(n => n.Title));

            client.Logout();
            navigated = null;
            // After logout, HandleUri still returns true but raises no navigation. The later login
            // delivers it, here to the Reports folder.
            Assert.IsTrue(client.HandleUri(new Uri("obletor://open?path=/Reports")));
            Assert.IsNull(navigated, "not before the login");
            Assert.IsTrue(client.Login("demo", "demo", server.Address));
            CollectionAssert.AreEqual(new[] { "Documents", "Reports" }, navigated.Select(n => n.Title));
        }
    }
}
