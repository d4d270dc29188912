/*
 * NUnit tests of downloading and editing documents through the client, using BrowsingTests'
 * helpers by a static using. SetUp prepares only the server: Reports/q1.txt holds "server
 * version", and Archive is empty. A test can therefore change the server's state before LogIn
 * creates the client and finds Reports. The edit tests check a node out, write the local copy
 * through Save, and then wait for either the server file or the UploadFailed event. They cover
 * check-in, the choices for a conflict, a choice made in the event with a Dispatcher set, and the
 * check-in information the server asks for.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using NUnit.Framework;
using ObleTor.Clients.Windows.Api;
using ObleTor.Clients.Windows.Util.Api;
using static ObleTor.Tests.Core.BrowsingTests;

namespace ObleTor.Tests.Core
{
    [TestFixture]
    public class DocumentTests
    {
        private TestServer server;
        private SimpleClient client;
        private INode reports;
        /// <summary>
        /// The server-side path of q1.txt. Tests read it to see what was checked in.
        /// </summary>
        private string serverFile;

        [SetUp]
        public void SetUp()
        {
            server = new TestServer();
            Directory.CreateDirectory(Path.Combine(server.Documents, "Reports"));
            Directory.CreateDirectory(Path.Combine(server.Documents, "Archive"));
            serverFile = Path.Combine(server.Documents, "Reports", "q1.txt");
            File.WriteAllText(serverFile, "server version");
        }

        [TearDown]
        public void TearDown()
        {
            client.DataStore?.CleanupAllDocuments();
            client.WipeAllFiles();
            client.Dispose();
            server.Dispose();
        }

        private void LogIn()
        {
            client = LoggedInClient(server);
            reports = Child(Child(client.DataStore.RootNode, "Documents"), "Reports");
        }

        /// <summary>
        /// Waits until the node's data is loaded or has failed and returns it without asserting, so
        /// a caller such as ADownloadThePolicyForbidsFails can check the error itself.
        /// </summary>
        private static INodeData Loaded(INode node)
        {
            var data = node.NodeData;
            WaitFor(() => data.LoadingInfo.IsLoaded || data.LoadingInfo.HasError);
            return data;
        }

        private IEditableDocument CheckOut(INode node)
        {
            Loaded(node);
            IEditableDocument document = null;
            // The handler is attached before CheckoutDocument, and the result is asserted as soon
            // as the call returns, so Checkedout must be raised during the call.
            node.Checkedout += d => document = d;
            node.CheckoutDocument();
            Assert.IsNotNull(document);
            return document;
        }

        /// <summary>
        /// Saves the copy as an editor does: a write that meets the copy busy is tried again.
        /// </summary>
        private static void Save(string path, string text)
        {
            // Retries without limit: each IOException waits 50 ms and the write is tried again,
            // while any other exception propagates.
            while (true)
            {
                try
                {
                    File.WriteAllText(path, text);
                    return;
                }
                catch (IOException)
                {
                    System.Threading.Thread.Sleep(50);
                }
            }
        }

        [Test]
        public void DownloadADocumentWithProgressAndReadItsStreamAndHash()
        {
            // 2 × 1024 × 1024 = 2,097,152 bytes from a Random seeded with 1, so every run sends
            // the same content.
            var content = new byte[2 * 1024 * 1024];
            new Random(1).NextBytes(content);
            File.WriteAllBytes(serverFile, content);
            LogIn();
            var document = Child(reports, "q1.txt");

            var data = document.NodeData;
            var info = data.LoadingInfo;
            var seen = new List<bool>();
            ((System.ComponentModel.INotifyPropertyChanged)info).PropertyChanged += (s, e) => seen.Add(info.IsLoading);
            WaitFor(() => info.IsLoaded);

            Assert.IsTrue(seen.Contains(true), "was loading");
            Assert.AreEqual(100, info.Progress);
            Assert.IsTrue(data.HasStream);
            // DataHash is the upper-case hex SHA-256 of the content, the form that
            // Convert.ToHexString gives and the stub server's Hash returns.
            Assert.AreEqual(Convert.ToHexString(SHA256.HashData(content)), data.DataHash);
            using (var stream = data.Stream)
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                CollectionAssert.AreEqual(content, memory.ToArray());
            }
            Assert.IsNotNull(document.DownloadedTime);
        }

        [Test]
        public void ADownloadThePolicyForbidsFails()
        {
            // The policy is edited before LogIn, so the client starts with downloads disallowed.
            // The download must then end in an error, with no data loaded and no stream.
            server.EditState(state => state["policy"]["IsAllowFileDownloads"] = false);
            LogIn();

            var data = Loaded(Child(reports, "q1.txt"));

            Assert.IsTrue(data.LoadingInfo.HasError);
            Assert.IsFalse(data.LoadingInfo.IsLoaded);
            Assert.IsFalse(data.HasStream);
        }

        [Test]
        public void AnEditToTheCheckedOutCopyIsCheckedIn()
        {
            LogIn();
            IUploadFailure failure = null;
            client.UploadFailed += f => failure = f;
            var document = CheckOut(Child(reports, "q1.txt"));
            // Checkout counts one open edit, and no document is left unattached.
            Assert.AreEqual(1, client.DataStore.DocumentEditCount);
            CollectionAssert.IsEmpty(client.DataStore.UnattachedDocuments);

            Save(document.Path, "edited here");
            WaitFor(() => File.ReadAllText(serverFile) == "edited here");
            // The second save follows only once the first has reached the server, so each edit is
            // checked in on its own.
            Save(document.Path, "edited again");

            WaitFor(() => File.ReadAllText(serverFile) == "edited again");
            Assert.IsNull(failure);
            // Cleanup succeeds once the edits are in, and the edit count falls to zero.
            Assert.IsTrue(document.Cleanup());
            Assert.AreEqual(0, client.DataStore.DocumentEditCount);
        }

        /// <summary>
        /// Checks out, changes the server copy, then edits the local one: the check-in is refused.
        /// </summary>
        private IUploadFailure Conflict(INode node, string localText)
        {
            IUploadFailure failure = null;
            // A handler is added on every call and never removed, so earlier handlers also run.
            // Each of them sets only its own variable, and only this call's variable is read.
            client.UploadFailed += f => failure = f;
            var document = CheckOut(node);
            // The server file changes after the checkout and before the local save, so the server
            // copy is newer than the one checked out, and the check-in must be refused with both
            // choices offered.
            File.WriteAllText(serverFile, "server: " + localText);
            Save(document.Path, localText);
            WaitFor(() => failure != null);
            Assert.IsTrue(failure.CanUseServer && failure.CanUseLocal);
            StringAssert.StartsWith("The document has been updated elsewhere", failure.Message);
            Assert.AreEqual("q1.txt", failure.ClientSidePath.Bottom.Title);
            return failure;
        }

        [Test]
        public void ACheckInAfterTheServerCopyChangedRaisesUploadFailedAndEachChoiceEndsAsItShould()
        {
            LogIn();
            var node = Child(reports, "q1.txt");

            // UseLocal writes the local text over the server file. CleanupAllDocuments then ends
            // that edit before the next checkout.
            Conflict(node, "edited here").UseLocal();
            Assert.AreEqual("edited here", File.ReadAllText(serverFile));
            client.DataStore.CleanupAllDocuments();

            // UseServer keeps the server's text and ends the edit. The node's data then reloads
            // until its hash matches the server file.
            Conflict(node, "edited again").UseServer();
            Assert.AreEqual("server: edited again", File.ReadAllText(serverFile));
            Assert.AreEqual(0, client.DataStore.DocumentEditCount);
            WaitFor(() => node.NodeData.LoadingInfo.IsLoaded && node.NodeData.DataHash == Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(serverFile))));

            // MoveTo uploads the local text as Archive/mine.txt and leaves the server's q1.txt
            // unchanged.
            Conflict(node, "edited once more").MoveTo(Child(Child(client.DataStore.RootNode, "Documents"), "Archive"), "mine.txt");
            Assert.AreEqual("edited once more", File.ReadAllText(Path.Combine(server.Documents, "Archive", "mine.txt")));
            Assert.AreEqual("server: edited once more", File.ReadAllText(serverFile));
        }

        [Test]
        public void AChoiceMadeOnTheUiThreadWhileTheCopyIsWatchedEndsTheEdit()
        {
            LogIn();
            // A Dispatcher is given to the client, and the handler resolves the conflict with
            // UseServer inside the event itself. The edit must still end.
            client.Dispatcher = new System.Windows.Threading.Dispatcher();
            var resolved = false;
            client.UploadFailed += f => { f.UseServer(); resolved = true; };
            var document = CheckOut(Child(reports, "q1.txt"));
            File.WriteAllText(serverFile, "server: edited here");
            Save(document.Path, "edited here");
            WaitFor(() => resolved);
            Assert.AreEqual(0, client.DataStore.DocumentEditCount);
        }

        [Test]
        public void SaveInfoTheServerRefusesKeepsTheCopyUntilACheckInIsTaken()
        {
            // With requireCheckinComment set in the server's state, the test expects the check-in
            // to come back as an info request.
            server.EditState(state => state["requireCheckinComment"] = true);
            LogIn();
            IUploadFailure failure = null;
            client.UploadFailed += f => failure = f;
            var document = CheckOut(Child(reports, "q1.txt"));
            Save(document.Path, "edited here");
            WaitFor(() => failure != null);
            Assert.IsTrue(failure.IsInfoRequest);

            var first = failure;
            // Saving the info without a message is refused again: a new failure replaces the first
            // and is still an info request, while the local copy and its edit are kept.
            first.SaveInfo();
            Assert.AreNotSame(first, failure);
            Assert.IsTrue(failure.IsInfoRequest);
            Assert.IsTrue(File.Exists(document.Path));
            Assert.AreEqual(1, client.DataStore.DocumentEditCount);

            // Once the LogMessage field is filled in, saving checks the text in and ends the edit.
            failure.Fields.First(f => f.FieldType == UploadFailureFieldType.LogMessage).Value = "why";
            failure.SaveInfo();
            Assert.AreEqual("edited here", File.ReadAllText(serverFile));
            Assert.AreEqual(0, client.DataStore.DocumentEditCount);
        }
    }
}
