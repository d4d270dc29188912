/*
 * Tests the client's user actions, namely rename, new folder, delete, cut, copy and paste, upload,
 * open, preview and a policy ban, against a server seeded with Reports/q1.txt, Reports/q2.txt and
 * an empty Archive folder. The static Run helper, also used by the library tests, hooks the
 * client's action events, executes the action, executes it again if an interaction was requested,
 * and waits for the finished event. Tests then check the recorded event order and the server's
 * files directly on disk. LogIn caches the Documents and Reports nodes; TearDown wipes and
 * disposes the client before the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NUnit.Framework;
using ObleTor.Clients.Windows.Api;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Api.UserActions;
using static ObleTor.Tests.Core.BrowsingTests;

namespace ObleTor.Tests.Core
{
    [TestFixture]
    public class UserActionTests
    {
        private TestServer server;
        private SimpleClient client;
        private INode documents;
        private INode reports;

        [SetUp]
        public void SetUp()
        {
            server = new TestServer();
            Directory.CreateDirectory(Path.Combine(server.Documents, "Reports"));
            Directory.CreateDirectory(Path.Combine(server.Documents, "Archive"));
            File.WriteAllText(Path.Combine(server.Documents, "Reports", "q1.txt"), "one");
            File.WriteAllText(Path.Combine(server.Documents, "Reports", "q2.txt"), "two");
        }

        [TearDown]
        public void TearDown()
        {
            client.WipeAllFiles();
            client.Dispose();
            server.Dispose();
        }

        private void LogIn()
        {
            client = LoggedInClient(server);
            documents = Child(client.DataStore.RootNode, "Documents");
            reports = Child(documents, "Reports");
        }

        /// <summary>
        /// Runs an action as the UI does: the interaction is answered and the action executed
        /// again; returns the events seen.
        /// </summary>
        private List<string> Run(IUserAction action, Action<IUserAction> answer = null)
        {
            return Run(client, action, answer);
        }

        /// <summary>
        /// The answer callback runs inside the interaction handler, so values it sets, such as a
        /// new name, are in place before the second Execute; with no answer the action is executed
        /// again as it stands.
        /// </summary>
        internal static List<string> Run(SimpleClient client, IUserAction action, Action<IUserAction> answer = null)
        {
            var events = new List<string>();
            var finished = new ManualResetEventSlim();
            UserActionDelegate interaction = a => { events.Add("interaction"); if (answer != null) answer(a); };
            UserActionDelegate started = a => events.Add("started");
            UserActionDelegate done = a => { events.Add("finished"); finished.Set(); };
            client.UserActionInteractionRequired += interaction;
            client.UserActionStarted += started;
            client.UserActionFinished += done;
            try
            {
                // An action that cannot execute fails the test here rather than timing out below.
                Assert.IsTrue(action.CanExecute(null));
                action.Execute(null);
                // A second Execute follows only an interaction, giving the interaction, started,
                // finished order the tests expect.
                if (events.Contains("interaction"))
                    action.Execute(null);
                Assert.IsTrue(finished.Wait(TimeSpan.FromSeconds(10)));
                return events;
            }
            finally
            {
                // Removed even when an assertion throws, since the client outlives this call and a
                // stale handler would add to a later test's list.
                client.UserActionInteractionRequired -= interaction;
                client.UserActionStarted -= started;
                client.UserActionFinished -= done;
            }
        }

        [Test]
        public void RenameWithTheNameGivenAfterTheInteraction()
        {
            LogIn();
            var action = client.DataStore.CreateRenameAction(Child(reports, "q1.txt"));
            // The rename proposes the current name first.
            Assert.AreEqual("q1.txt", action.NewNameInfo.NewName);

            var events = Run(action, a => a.NewNameInfo.NewName = "renamed.txt");

            CollectionAssert.AreEqual(new[] { "interaction", "started", "finished" }, events);
            Assert.IsTrue(action.HasSucceeded, action.ErrorMessage);
            Assert.IsTrue(File.Exists(Path.Combine(server.Documents, "Reports", "renamed.txt")));
            // The server file is checked first; the client's tree is then polled until it lists
            // the new name.
            WaitFor(() => reports.Children.Cast<INode>().Any(n => n.Title == "renamed.txt"));
        }

        [Test]
        public void NewFolder()
        {
            LogIn();
            // The folder name is supplied in the interaction.
            Assert.IsTrue(Run(client.DataStore.CreateNewFolderAction(reports), a => a.NewNameInfo.NewName = "Drafts").Contains("interaction"));

            Assert.IsTrue(Directory.Exists(Path.Combine(server.Documents, "Reports", "Drafts")));
        }

        [Test]
        public void DeleteOfTwoDocumentsAfterConfirmation()
        {
            LogIn();
            var action = client.DataStore.CreateDeleteAction(ChildrenOf(reports));
            // Deleting more than one node sets up a confirmation, which the second Execute after
            // the interaction goes through with no answer.
            Assert.IsNotNull(action.MultiFileConfimation);

            CollectionAssert.AreEqual(new[] { "interaction", "started", "finished" }, Run(action));

            Assert.IsTrue(action.HasSucceeded, action.ErrorMessage);
            CollectionAssert.IsEmpty(Directory.GetFiles(Path.Combine(server.Documents, "Reports")));
        }

        [Test]
        public void CutThenPasteMovesAndCopyThenPasteCopies()
        {
            LogIn();
            var archive = Child(documents, "Archive");
            // Cutting q1.txt and pasting moves it into Archive; copying q2.txt and pasting leaves
            // it in both folders.
            Run(client.DataStore.CreateCutCopyAction(new[] { Child(reports, "q1.txt") }, ClipboardActionStyle.Cut));
            Assert.IsTrue(Run(client.DataStore.CreatePasteAction(archive)).Contains("finished"));
            Run(client.DataStore.CreateCutCopyAction(new[] { Child(reports, "q2.txt") }, ClipboardActionStyle.Copy));
            var paste = client.DataStore.CreatePasteAction(archive);
            Run(paste);

            Assert.IsTrue(paste.HasSucceeded, paste.ErrorMessage);
            CollectionAssert.AreEquivalent(new[] { "q1.txt", "q2.txt" }, Directory.GetFiles(Path.Combine(server.Documents, "Archive")).Select(Path.GetFileName));
            CollectionAssert.AreEquivalent(new[] { "q2.txt" }, Directory.GetFiles(Path.Combine(server.Documents, "Reports")).Select(Path.GetFileName));
        }

        [Test]
        public void AddFileUploadsALocalFile()
        {
            LogIn();
            var local = Path.Combine(Path.GetTempPath(), "upload-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(local, "uploaded");

            // Uploads into Reports and, with CopyMode.Move, removes the local file.
            reports.AddFile(local, CopyMode.Move);

            Assert.AreEqual("uploaded", File.ReadAllText(Path.Combine(server.Documents, "Reports", Path.GetFileName(local))));
            Assert.IsFalse(File.Exists(local));
        }

        [Test]
        public void OpenAndPreviewRaiseTheirEvents()
        {
            LogIn();
            var document = Child(reports, "q1.txt");
            INode opened = null, previewed = null;
            // Open and preview are signalled through client events carrying the node, and the same
            // node instance must arrive.
            client.OpenExternally += n => opened = n;
            client.ShowPreview += n => previewed = n;

            Run(client.DataStore.CreateOpenExternallyAction(document));
            Run(client.DataStore.CreatePreviewAction(document));

            Assert.AreSame(document, opened);
            Assert.AreSame(document, previewed);
        }

        [Test]
        public void AnActionThePolicyForbidsCannotExecute()
        {
            // With delete forbidden by policy before login, a delete action cannot execute while
            // rename still can.
            server.EditState(state => state["policy"]["IsAllowDeleteAction"] = false);
            LogIn();

            Assert.IsFalse(client.DataStore.CreateDeleteAction(new[] { Child(reports, "q1.txt") }).CanExecute(null));
            Assert.IsTrue(client.DataStore.CreateRenameAction(Child(reports, "q1.txt")).CanExecute(null));
        }

        [Test]
        public void ANameThatExistsFailsWithTheAlreadyExistsText()
        {
            LogIn();
            var action = client.DataStore.CreateRenameAction(Child(reports, "q1.txt"));

            // Renaming onto an existing sibling's name fails, and the action's error message gives
            // the exact text.
            Run(action, a => a.NewNameInfo.NewName = "q2.txt");

            Assert.IsFalse(action.HasSucceeded);
            Assert.AreEqual("Cannot rename 'q1.txt' because another file or folder with the same name already exists", action.ErrorMessage);
        }
    }
}
