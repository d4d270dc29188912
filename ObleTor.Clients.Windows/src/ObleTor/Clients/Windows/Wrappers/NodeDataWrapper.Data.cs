/*
 * Keeps a document's content as a file in the local cache next to a hash file, and follows its
 * download. NodeDataWrapper compares the cached hash with the hash the server reported for the
 * node and starts a download through the store when they differ. It listens on the event bus,
 * keyed by the node's identity, so every wrapper of the same node learns when a download starts or
 * stops, or when the file becomes present or stale. NodeDataHandle does the file work, and
 * LoadingInfoRequest turns changes of a RequestNative into PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.IO;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Delegates;

namespace ObleTor.Clients.Windows.Wrappers
{
    /// <summary>
    /// The content of a document: a copy in the local cache, downloaded when missing or stale.
    /// </summary>
    internal partial class NodeDataWrapper
    {
        public NodeDataWrapper(NodeWrapper node)
        {
            this.node = node;
            this.eventBus = node.Store.Application.EventBus;
            this.nodeDataHandle = new NodeDataHandle(node.Store, node.Identity);
            // The four subscriptions are keyed by the node's identity, so events raised by any
            // wrapper of the same node reach this one. That includes this wrapper's own events
            // from the Stream setter or CheckStale.
            downloadStartedSubscription = eventBus.Subscribe(node.Identity, "downloadStarted", WeakDelegate.Create(new Action<LoadingInfoRequest>(OnDownloadStarted)));
            downloadStoppedSubscription = eventBus.Subscribe(node.Identity, "downloadStopped", WeakDelegate.Create(new Action(OnDownloadStopped)));
            nodeDataFileBecamePresentSubscription = eventBus.Subscribe(node.Identity, "nodeDataFileBecamePresent", WeakDelegate.Create(new Action(OnFileChanged)));
            nodeDataFileBecameStaleSubscription = eventBus.Subscribe(node.Identity, "nodeDataFileBecameStale", WeakDelegate.Create(new Action(OnFileStale)));
            // A copy counts only when both files exist and the stored hash matches the server's; a
            // missing hash file, or the hash of an older version, starts a new download.
            if (nodeDataHandle.IsPresent && nodeDataHandle.Hash == node.Resource.Hash)
                loadingInfo = new LoadingInfoRequest(RequestNative.Completed, eventBus);
            else
                loadingInfo = node.Store.Download(node);
        }

        public virtual string DataHash
        {
            get { return nodeDataHandle.Hash; }
        }

        public virtual bool HasStream
        {
            get { return nodeDataHandle.IsPresent; }
        }

        /// <summary>
        /// A new stream over the local copy (the reader disposes it), or null while there is none.
        /// Setting it replaces the local copy with the stream's content.
        /// </summary>
        public virtual Stream Stream
        {
            // The share flags let Write replace or delete the cache file while a reader still
            // holds it open.
            get { return nodeDataHandle.IsPresent ? new FileStream(nodeDataHandle.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete) : null; }
            set
            {
                using (var memory = new MemoryStream())
                {
                    // The whole stream is buffered first so that Write gets the full content,
                    // which it also hashes, in one call.
                    value.CopyTo(memory);
                    nodeDataHandle.Write(memory.ToArray());
                }
                // The event goes through the bus rather than straight to this wrapper, so every
                // wrapper of the node announces HasStream, Stream and DataHash again.
                eventBus.RaiseFor(node.Identity, "nodeDataFileBecamePresent");
            }
        }

        /// <summary>
        /// Called when the node's values changed: content of another version is stale.
        /// </summary>
        internal void CheckStale()
        {
            // Only a present copy can go stale; the event makes each wrapper of the node announce
            // its file again and start a new download in OnFileStale.
            if (nodeDataHandle.IsPresent && nodeDataHandle.Hash != node.Resource.Hash)
                eventBus.RaiseFor(node.Identity, "nodeDataFileBecameStale");
        }

        private void OnDownloadStarted(LoadingInfoRequest request)
        {
            // The new request replaces the one held, so LoadingInfo follows a download that
            // another wrapper of the node may have started.
            loadingInfo = request;
            raise_PropertyChanged(this, new PropertyChangedEventArgs("LoadingInfo"));
        }

        private void OnDownloadStopped()
        {
            // The request is kept; it already carries its final status, so listeners only need to
            // read it again.
            raise_PropertyChanged(this, new PropertyChangedEventArgs("LoadingInfo"));
        }

        private void OnFileChanged()
        {
            raise_PropertyChanged(this, new PropertyChangedEventArgs("HasStream"));
            raise_PropertyChanged(this, new PropertyChangedEventArgs("Stream"));
            raise_PropertyChanged(this, new PropertyChangedEventArgs("DataHash"));
        }

        private void OnFileStale()
        {
            OnFileChanged();
            loadingInfo = node.Store.Download(node);
            raise_PropertyChanged(this, new PropertyChangedEventArgs("LoadingInfo"));
        }
    }

    /// <summary>
    /// The local copy of a document's content in the cache, with the hash of that content beside
    /// it.
    /// </summary>
    internal class NodeDataHandle : IDisposable
    {
        public NodeDataHandle(DataStoreWrapper store, NodeIdentity identity)
        {
            Path = store.CachePath(identity);
        }

        public string Path { get; private set; }

        private string HashPath
        {
            get { return Path + ".hash"; }
        }

        public bool IsPresent
        {
            // Write deletes the hash file first and writes it last, so a copy still being written,
            // or one whose write failed, counts as absent.
            get { return File.Exists(Path) && File.Exists(HashPath); }
        }

        public string Hash
        {
            get { return File.Exists(HashPath) ? File.ReadAllText(HashPath) : null; }
        }

        public DateTime? DownloadedTime
        {
            // The hash file's write time stands for the download time because it is written last.
            get { return File.Exists(HashPath) ? File.GetLastWriteTimeUtc(HashPath) : null; }
        }

        public void Write(byte[] content)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
            File.Delete(HashPath);
            File.WriteAllBytes(Path, content);
            // The stored hash is the SHA-256 of the content in upper-case hex, 64 characters long.
            File.WriteAllText(HashPath, Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(content)));
        }

        public void Dispose()
        {
        }
    }

    internal partial class LoadingInfoRequest
    {
        public LoadingInfoRequest(RequestNative request, EventBusWrapper eventBus)
        {
            this.request = request;
            // Both events call OnChanged, which raises PropertyChanged with a null name so that
            // bindings read every property again.
            progressStageChangedSubscription = eventBus.Subscribe(request, "progressStageChanged", WeakDelegate.Create(new Action(OnChanged)));
            failedSubscription = eventBus.Subscribe(request, "failed", WeakDelegate.Create(new Action(OnChanged)));
        }

        public virtual bool HasError
        {
            get { return request.op_MemberSelection().Status() == Request.Status.REQUEST_FAILED; }
        }

        public virtual string ErrorMessage
        {
            get { return request.Error; }
        }

        public virtual float Progress
        {
            get { return request.Progress; }
        }

        private void OnChanged()
        {
            raise_PropertyChanged(this, new PropertyChangedEventArgs(null));
        }
    }

    /// <summary>
    /// A request of the core: how far it has come, its progress (0 to 100) and its error.
    /// </summary>
    internal class RequestNative
    {
        /// <summary>
        /// Shared by every node whose copy was current when its wrapper was built: complete, at 100
        /// percent.
        /// </summary>
        public static readonly RequestNative Completed = new RequestNative { status = Request.Status.REQUEST_COMPLETE, Progress = 100 };

        private Request.Status status = Request.Status.REQUEST_NEW;

        public float Progress { get; set; }
        public string Error { get; set; }

        public RequestNative op_MemberSelection()
        {
            return this;
        }

        public Request.Status Status()
        {
            return status;
        }

        public void SetStatus(Request.Status value)
        {
            status = value;
        }
    }
}

/// <summary>
/// A request of the core for the server; Status tells how far it has come.
/// </summary>
internal struct Request
{
    internal enum Status
    {
        REQUEST_NEW,
        REQUEST_STARTED,
        REQUEST_CHUNK,
        REQUEST_COMPLETE,
        REQUEST_FAILED
    }
}
