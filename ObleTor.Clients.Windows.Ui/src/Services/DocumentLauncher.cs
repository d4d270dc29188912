/*
 * Launches documents held in nodes, either opening them in the shell's default application after
 * checkout or attaching them to an Outlook mail. DocumentLauncher keeps one PendingLaunch per node
 * in a dictionary. Each PendingLaunch polls on a dispatcher timer until the node's data has
 * loaded, then checks the document out or emails it, and finally calls back so its entry is
 * removed and the QueueLength change is raised. Emailing writes the node content to a temporary
 * NodeDataFile, which is disposed once the mail is displayed and so deletes its folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using ObleTor.Clients.Windows.Util;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Extensions;
using ObleTor.Clients.Windows.Util.Security;
using ComponentModel = System.ComponentModel;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ObleTor.Clients.Windows.Ui.Services
{
    public class DocumentLauncher : ComponentModel.INotifyPropertyChanged
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Creation time of the last mail displayed here, shared by all launches so that a later
        /// email can add its attachment to that same mail while it is still open and unsent.
        /// </summary>
        private static DateTime? lastEmailMailItemTime;

        /// <summary>
        /// Carries one launch through loading, then checkout or email, then cleanup. Its finished
        /// callback runs from CleanUp, which every terminal path calls.
        /// </summary>
        private class PendingLaunch
        {
            private INode node;
            private DispatcherTimer timer;
            private readonly Action finished;
            private LaunchType launchType;

            internal PendingLaunch(INode node, LaunchType launchType, Dispatcher dispatcher, Action finished)
            {
                this.node = node;
                this.finished = finished;
                this.launchType = launchType;

                timer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher);
                // A zero interval makes the first check run on a later dispatcher pass rather than
                // synchronously inside the constructor.
                timer.Interval = 0.Seconds();
                timer.Tick += (s, e) => LaunchIfLoaded();
                timer.Start();
                logger.Debug("Timer started for {0}", node);
            }

            private void CleanUp()
            {
                timer.Stop();
                finished();
                // Unsubscribing stops the node from holding on to this launch and from relaunching
                // the document on a later checkout.
                node.Checkedout -= LaunchCheckedoutDocument;
            }

            private void LaunchIfLoaded()
            {
                try
                {
                    logger.Debug("Checking if {0} is loaded", node);

                    // A missing NodeData ends the launch for good; it is not retried.
                    if (node.NodeData == null)
                    {
                        logger.Debug("Unable to launch document for {0} as there was an error obtaining the node data.", node);
                        CleanUp();
                        return;
                    }

                    var loadingInfo = node.NodeData.LoadingInfo;
                    if (loadingInfo.HasError)
                    {
                        logger.Debug("Unable to launch document for {0} as there was an error loading document {1}", node, loadingInfo.ErrorMessage);
                        CleanUp();
                        return;
                    }

                    // The timer keeps running, and from now on checks come at one-second intervals
                    // instead of zero.
                    if (!loadingInfo.IsLoaded)
                    {
                        logger.Debug("Defering launch of document for {0} as it is not yet loaded", node);
                        timer.Interval = 1.Seconds();
                        return;
                    }

                    // The timer is stopped before checkout so no further tick can start a second
                    // checkout while the Checkedout event is awaited. LaunchCheckedoutDocument
                    // restarts it if checkout fails.
                    timer.Stop();

                    if (launchType == LaunchType.Open)
                    {
                        logger.Debug("Checking out for {0} now as it is loaded", node);
                        // A retry after a failed checkout subscribes again, so the first is removed.
                        node.Checkedout -= LaunchCheckedoutDocument;
                        node.Checkedout += LaunchCheckedoutDocument;
                        node.CheckoutDocument();
                    }

                    else if (launchType == LaunchType.Email)
                    {
                        logger.Debug("Emailing {0} now as it is loaded", node);
                        EmailDocument();
                    }
                }
                catch (Exception e)
                {
                    logger.ErrorException("Unexpected exception in LaunchIfLoaded", e);
                    CleanUp();
                }
            }

            /// <summary>
            /// Attaches the written file to a mail and calls CleanUp afterwards even when Outlook
            /// fails, because the catch shows the error itself. The using block disposes the
            /// NodeDataFile as soon as Display returns, and the attachment is added by value.
            /// </summary>
            private void EmailDocument()
            {
                using (var dataFile = new NodeDataFile(node))
                {
                    try
                    {
                        // A COM object is created from the class ID and cast to the Outlook
                        // application interface.
                        var outlook = (Outlook.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
                        Outlook.Inspector inspector = outlook.ActiveInspector();
                        Outlook._MailItem mail = null;

                        if (inspector != null)
                        {
                            dynamic currentItem = inspector.CurrentItem;
                            // The open inspector's item is reused only when it is a mail whose
                            // creation time equals the one stored by the last email and it has not
                            // been sent, so repeated emails collect as attachments in one draft.
                            // dynamic lets CreationTime and Sent be read without casting first.
                            if (currentItem is Outlook._MailItem && currentItem.CreationTime == lastEmailMailItemTime)
                            {
                                if (!currentItem.Sent)
                                    mail = currentItem;
                            }
                        }

                        // No reusable draft: a new mail is created, titled after the node.
                        if (mail == null)
                        {
                            mail = (Outlook._MailItem)outlook.CreateItem(Outlook.OlItemType.olMailItem);
                            mail.Subject = node.Title;
                        }

                        // Added by value at position 1, with the node title as its display name.
                        mail.Attachments.Add(dataFile.Path, Outlook.OlAttachmentType.olByValue, 1, node.Title);
                        mail.Display(false);
                        // Stored so that the next email can find this draft again.
                        lastEmailMailItemTime = mail.CreationTime;
                        node.WasViewed(ViewedAction.NODE_VIEWED_WITH_EMAIL, "");
                    }
                    catch (Exception e)
                    {
                        logger.Warn("Unexpected error sending email: " + e.Message);
                        MessageBox.Show(e.Message, "Error sending email", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.No);
                    }
                }

                CleanUp();
            }

            /// <summary>
            /// Handler for the node's Checkedout event. A null document means checkout failed: the
            /// timer restarts at one second, so LaunchIfLoaded checks loading again and retries the
            /// checkout while the launch stays pending.
            /// </summary>
            private void LaunchCheckedoutDocument(IEditableDocument editableDocument)
            {
                try
                {
                    logger.Debug("Checkout for for {0} has completed", node);

                    if (editableDocument == null)
                    {
                        logger.Debug("Defering launch of document for {0} as unable to check it out", node);
                        timer.Interval = 1.Seconds();
                        timer.Start();
                        return;
                    }

                    if (editableDocument.Path == null)
                    {
                        logger.Debug("Unable to launch document for {0} as the node returned an unexpected null file path.", node);
                        CleanUp();
                        return;
                    }

                    var processStartInfo = new ProcessStartInfo(editableDocument.Path);
                    logger.Debug("Launching {0} with {1}", node, editableDocument.Path);
                    logger.Debug("Verbs are {0}", processStartInfo.Verbs);
                    // Shell failures raise no dialog; they come back as exceptions, which the
                    // catch below logs before cleaning up.
                    processStartInfo.ErrorDialog = false;
                    // The shell picks the document's application.
                    processStartInfo.UseShellExecute = true;
                    Process.Start(processStartInfo);
                    logger.Debug("Launched {0}", node);
                    node.WasViewed(ViewedAction.NODE_VIEWED_WITH_OPEN_IN, "The file was opened in an external application.");
                    CleanUp();
                }
                catch (Exception e)
                {
                    logger.ErrorException(string.Format("Unable to launch {0}", node), e);
                    CleanUp();
                }
            }
            
        }

        public enum LaunchType
        {
            Open,
            Email,
        }

        private readonly Dispatcher dispatcher;
        private readonly System.Collections.Generic.Dictionary<INode, PendingLaunch> pendingLaunches = new System.Collections.Generic.Dictionary<INode, PendingLaunch>();

        public DocumentLauncher(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// Starts a launch unless Open is refused for the node or a launch for the same node is
        /// already pending. A second request for a pending node is dropped, not queued, whatever
        /// its launch type.
        /// </summary>
        public void Launch(INode node, LaunchType launchType)
        {
            if (launchType == LaunchType.Open && !node.IsOpenInAllowed)
            {
                logger.Debug("OpenIn not allowed on {0}", node);
                return;
            }

            if (pendingLaunches.ContainsKey(node))
            {
                logger.Debug("Already launching {0}", node);
                return;
            }

            logger.Debug("Launching {0}", node);

            // The callback removes this node's entry when the launch ends, which lets the same
            // node be launched again.
            pendingLaunches.Add(
                node,
                new PendingLaunch(
                    node,
                    launchType,
                    dispatcher,
                    () => { RemoveLaunch(node); }));
            RaiseQueueLengthChanged();
            logger.Debug("Launch now pending for {0}", node);
        }
        
        private void RemoveLaunch(INode node)
        {
            pendingLaunches.Remove(node);
            RaiseQueueLengthChanged();
        }

        private void RaiseQueueLengthChanged()
        {
            PropertyChanged.Raise(this, x => x.QueueLength);
        }
        
        public event ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Number of launches still pending; each add and remove raises a change for this property.
        /// </summary>
        public int QueueLength { get { return pendingLaunches.Count; } }
    }

    /// <summary>
    /// Writes the node content into a new GUID-named folder under
    /// LocalApplicationData\ObleTor\NonSecure. Dispose removes that whole folder.
    /// </summary>
    public class NodeDataFile : IDisposable
    {
        public string Path { get; private set; }
        public INode Node { get; private set; }
        private string rootPath;

        public NodeDataFile(INode node)
        {
            // Only file nodes can be written out.
            Util.Assertions.Assert.IsTrue(node.IsFile, "Node {0} is not a file", node);
            this.Node = node;
            this.Path = CreateFile(node);
            // A node that is not writable yields a read-only copy on disk.
            if (!node.IsWritable)
            {
                logger.Debug("Making {0} read-only for node {1}", Path, node);
                File.SetAttributes(Path, File.GetAttributes(Path) | FileAttributes.ReadOnly);
            }
        }

        /// <summary>
        /// Builds a name in the same folder from the file's base name, a new GUID and the
        /// extension, with no separator added. For report.docx and ".pdf" the result is report
        /// followed by the GUID and .pdf, so the extension must carry its own dot. No file is
        /// created.
        /// </summary>
        public string GetAdditionalPath(string extension)
        {
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Path),
                System.IO.Path.GetFileNameWithoutExtension(Path) + Guid.NewGuid() + extension);
        }

        private string CreateFile(INode node)
        {
            using (var nodeStream = node.NodeData.Stream)
            {
                Util.Assertions.Assert.IsNotNull(nodeStream, "NodeData Stream must not be null when creating file for {0}", node);

                var rootDocumentPath = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "ObleTor",
                    "NonSecure",
                    Guid.NewGuid().ToString());

                // Kept so that Dispose removes the whole GUID folder, not just the folder holding
                // the file.
                rootPath = rootDocumentPath;
                var filePath = node.GetFileName(rootDocumentPath, true);

                // This also creates the GUID root and any missing parents.
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filePath));

                logger.Trace("Creating {0}", filePath);

                // The node stream is copied from its current position, and both streams are closed
                // by their using blocks.
                using (var localStream = File.Create(filePath))
                    nodeStream.CopyTo(localStream);

                logger.Trace("Created {0}", filePath);
                return filePath;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // Path is set to null only after the delete call returns, so after a failure a later
            // Dispose or the finalizer tries again.
            if (Path != null)
            {
                try
                {
                    logger.Trace("Deleting {0}", Path);
                    // The read-only flag set in the constructor is cleared first so the file does
                    // not block the deletion.
                    File.SetAttributes(Path, File.GetAttributes(Path) & ~FileAttributes.ReadOnly);
                    // The whole GUID folder goes, with the parent folder the file may lie in.
                    BackgroundDeleter.DeleteDirectory(rootPath, true, 1.Seconds());
                    Path = null;
                }
                catch (Exception e)
                {
                    logger.WarnException(string.Format("Unable to delete non-secure file {0}", Path), e);
                }
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Attempts the same cleanup if Dispose was never called.
        /// </summary>
        ~NodeDataFile()
        {
            Dispose(false);
        }

        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
