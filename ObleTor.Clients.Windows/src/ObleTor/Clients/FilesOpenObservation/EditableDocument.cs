using System;
using System.IO;
using System.Net.Http;
using System.Text.Json.Nodes;
using NLog;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Wrappers;
using VALDENIX.filesystem;

namespace ObleTor.Clients.FilesOpenObservation
{
    /// <summary>
    /// The hold of a watcher on the document it watches.
    /// </summary>
    internal interface IDocumentLease
    {
        void Release();
    }

    /// <summary>
    /// A checked-out document: an editable local copy, watched while it is attached. Once an edit
    /// is reported the copy is checked in to the server; a check-in the server refuses becomes
    /// UploadFailed, whose choice comes back through Resolve.
    /// </summary>
    internal class EditableDocument : IEditableDocument, IDocumentLease, IDisposable
    {
        private readonly DataStoreWrapper store;
        private FileSystemWatcherAdaptor watcher;
        private TimerHandle retry;

        public EditableDocument(DataStoreWrapper store, NodeWrapper node, string path, string baseHash)
        {
            this.store = store;
            Node = node;
            Path = path;
            BaseHash = baseHash;
        }

        public INode Node { get; private set; }
        public string Path { get; private set; }
        public string BaseHash { get; private set; }

        internal bool IsAttached
        {
            get { return watcher != null; }
        }

        private NodeWrapper NodeWrapper
        {
            get { return (NodeWrapper)Node; }
        }

        /// <summary>
        /// Watches the copy again (a copy left from an earlier run, say).
        /// </summary>
        public void Reattach()
        {
            if (watcher != null)
                return;
            watcher = new FileSystemWatcherAdaptor(this);
            watcher.Start();
            store.DocumentsChanged();
        }

        /// <summary>
        /// Stops watching and removes the local copy.
        /// </summary>
        public bool Cleanup()
        {
            var current = watcher;
            if (current != null)
                current.Dispose();
            if (retry != null)
                retry.Dispose();
            try
            {
                Directory.Delete(System.IO.Path.GetDirectoryName(Path), true);
            }
            catch (IOException)
            {
                return false;
            }
            store.Forget(this);
            return true;
        }

        /// <summary>
        /// Checks the copy in when it differs from the version checked out. Checks of the copy run
        /// one at a time; one that finds the copy busy is tried again shortly.
        /// </summary>
        public void CallOnlyControl()
        {
            lock (this)
            {
                try
                {
                    if (File.Exists(Path) && HashOf(Path) != BaseHash)
                        CheckIn(false, null);
                }
                catch (IOException)
                {
                    retry = store.Application.Timers.Schedule(TimeSpan.FromSeconds(1), () => OpenToReadCallbacks.CatchIgnore(CallOnlyControl));
                }
            }
        }

        internal bool CheckIn(bool force, string logMessage)
        {
            var identity = NodeWrapper.Identity;
            var content = File.ReadAllBytes(Path);
            try
            {
                store.Application.Connection.Send(() => new HttpRequestMessage(HttpMethod.Post,
                    "api/checkin?tree=" + Uri.EscapeDataString(identity.Tree) + "&path=" + Uri.EscapeDataString(identity.Path)
                    + "&baseHash=" + BaseHash + "&force=" + (force ? "true" : "false")
                    + (logMessage == null ? "" : "&logMessage=" + Uri.EscapeDataString(logMessage)))
                {
                    Content = new ByteArrayContent(content)
                }).Dispose();
            }
            catch (ServerException e)
            {
                store.Application.Post(() => store.Application.EventBus.Raise("uploadFailed", new UploadFailureWrapper(store, this, e.Status)));
                return false;
            }
            BaseHash = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(content));
            new NodeDataHandle(store, identity).Write(content);
            Node.Refresh();
            return true;
        }

        /// <summary>
        /// Carries out the user's choice for a refused check-in.
        /// </summary>
        internal void Resolve(FailureChoice choice, INode folder, string name, bool leaveAsCheckedOut, string logMessage)
        {
            switch (choice)
            {
                case FailureChoice.UseServer:
                    Cleanup();
                    Node.Refresh();
                    break;
                case FailureChoice.UseLocal:
                    CheckIn(true, logMessage);
                    break;
                case FailureChoice.MoveTo:
                    var target = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"), name ?? Node.Title);
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
                    File.Copy(Path, target);
                    folder.AddFile(target, CopyMode.Move);
                    Directory.Delete(System.IO.Path.GetDirectoryName(target));
                    Cleanup();
                    break;
                case FailureChoice.Delete:
                    Cleanup();
                    break;
                case FailureChoice.SaveInfo:
                    if (CheckIn(false, logMessage) && !leaveAsCheckedOut)
                        Cleanup();
                    break;
                default:
                    retry = store.Application.Timers.Schedule(TimeSpan.FromMinutes(1), () => OpenToReadCallbacks.CatchIgnore(CallOnlyControl));
                    break;
            }
        }

        void IDocumentLease.Release()
        {
            watcher = null;
            store.DocumentsChanged();
        }

        public void Dispose()
        {
        }

        internal static string HashOf(string file)
        {
            using (var stream = File.OpenRead(file))
                return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(stream));
        }
    }

    internal enum FailureChoice
    {
        UseServer,
        UseLocal,
        MoveTo,
        Delete,
        SaveInfo,
        TryLater
    }

    /// <summary>
    /// Runs callbacks of the file watching, whose exceptions are logged and go no further.
    /// </summary>
    internal static class OpenToReadCallbacks
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public static void CatchIgnore(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                logger.ErrorException("Ignoring exception in a file watching callback", e);
            }
        }
    }
}
