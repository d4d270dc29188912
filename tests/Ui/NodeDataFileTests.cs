/*
 * Checks that a NodeDataFile built from a loaded document node writes a temporary copy with the
 * served contents under a path ending in Reports\q1.txt, and that disposing it removes the folder
 * holding that copy. The test creates the file on the server, logs a client in, walks the node
 * tree down to the document and waits for it to load before making the copy.
 */
using System.IO;
using NUnit.Framework;
using ObleTor.Clients.Windows.Ui.Services;
using static ObleTor.Tests.Core.BrowsingTests;

namespace ObleTor.Tests.Ui
{
    [TestFixture]
    public class NodeDataFileTests
    {
        [Test]
        public void ATemporaryCopyOfTheDocumentIsMadeAndDeletedWithItsFolder()
        {
            using (var server = new TestServer())
            {
                Directory.CreateDirectory(Path.Combine(server.Documents, "Reports"));
                File.WriteAllText(Path.Combine(server.Documents, "Reports", "q1.txt"), "hello");
                var client = LoggedInClient(server);
                try
                {
                    var node = Child(Child(Child(client.DataStore.RootNode, "Documents"), "Reports"), "q1.txt");
                    WaitFor(() => node.NodeData.LoadingInfo.IsLoaded);

                    var file = new NodeDataFile(node);
                    var path = file.Path;
                    // Two steps up from the copy: the path ends in Reports\q1.txt, so this is the
                    // folder that holds Reports, which must vanish after Dispose.
                    var guidFolder = Path.GetDirectoryName(Path.GetDirectoryName(path));

                    Assert.AreEqual("hello", File.ReadAllText(path));
                    StringAssert.EndsWith(Path.Combine("Reports", "q1.txt"), path);

                    file.Dispose();

                    // The removal is polled for rather than asserted at once.
                    WaitFor(() => !Directory.Exists(guidFolder));
                }
                finally
                {
                    client.WipeAllFiles();
                    client.Dispose();
                }
            }
        }
    }
}
