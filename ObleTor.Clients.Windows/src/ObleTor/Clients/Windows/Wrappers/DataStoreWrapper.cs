/*
 * Presents the logged-in server's document tree, libraries and searches as node wrappers built
 * from JSON answers of the application's connection. GetNode keeps one live wrapper per identity
 * in a map of weak references, and also keeps every content node in a strong index that local
 * search scans. Downloads run on background tasks, one per node at a time. They write to a cache
 * below the data folder and report progress and results as bus events. Checkouts copy cached
 * content into an edit folder with a document.json record, which a later wrapper reads back once
 * to find documents left from earlier runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Windows;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Api.UserActions;
using ObleTor.Clients.FilesOpenObservation;

namespace ObleTor.Clients.Windows.Wrappers
{
    /// <summary>
    /// What every wrapper of the logged-in server shares: the application and its connection.
    /// </summary>
    internal class ServerWrapperBase
    {
        protected ServerWrapperBase(ApplicationWindows application)
        {
            // Subclasses reach the connection, settings, policy and event bus through this
            // application.
            Application = application;
        }

        public ApplicationWindows Application { get; private set; }
    }

    internal partial class DataStoreWrapper
    {
        /// <summary>
        /// Weak references let wrappers that nothing else holds be collected; a dead entry is
        /// replaced on the next GetNode for that identity.
        /// </summary>
        private readonly Dictionary<NodeIdentity, WeakReference<NodeWrapper>> nodes = new Dictionary<NodeIdentity, WeakReference<NodeWrapper>>();
        // The local index: the content nodes seen in this session, the latest of each identity, kept through collections.
        private readonly Dictionary<NodeIdentity, NodeWrapper> seen = new Dictionary<NodeIdentity, NodeWrapper>();
        private INode documentsNode;

        public DataStoreWrapper(ApplicationWindows application) : base(application)
        {
        }

        /// <summary>
        /// The root holds the document tree ("Documents") and the libraries ("Libraries").
        /// </summary>
        public virtual INode RootNode
        {
            // The root is made on first use and kept. GetNode gives it an empty resource since
            // none is passed.
            get { return rootNode ?? (rootNode = GetNode(new NodeIdentity(NodeKind.Root), null, null)); }
        }

        public virtual INode BrowseSourceLocationsRoot
        {
            // The source-locations root has no parent and sits in its own tree, apart from
            // Documents and Libraries.
            get { return browseSourceLocationsRoot ?? (browseSourceLocationsRoot = GetNode(new NodeIdentity(NodeKind.SourcesRoot, "sources", "/"), new NodeResource(null), null)); }
        }

        private INode DocumentsNode
        {
            get { return documentsNode ?? (documentsNode = GetNode(new NodeIdentity(NodeKind.Documents, "documents", "/"), new NodeResource(null), RootNode)); }
        }

        /// <summary>
        /// The one node of that identity under that parent: a node already made is handed out
        /// again while it lives.
        /// </summary>
        internal NodeWrapper GetNode(NodeIdentity identity, NodeResource resource, INode parent)
        {
            NodeWrapper node;
            lock (nodes)
            {
                WeakReference<NodeWrapper> reference;
                // A live node is reused only under the same parent object. Asked for under another
                // parent, a new wrapper replaces the map entry, while the old one lives on for
                // whoever holds it.
                if (!nodes.TryGetValue(identity, out reference) || !reference.TryGetTarget(out node) || node.Parent != parent)
                {
                    node = new NodeWrapper(this, identity, resource ?? new NodeResource(null), parent);
                    nodes[identity] = new WeakReference<NodeWrapper>(node);
                    // Content nodes also go into the strong index, replacing the earlier wrapper
                    // of that identity there.
                    if (identity.Kind == NodeKind.Content)
                        seen[identity] = node;
                    return node;
                }
            }
            // Raised outside the lock: the event bus waits for the UI thread, which may wait for the lock.
            if (resource != null && !node.Resource.SameAs(resource))
                Application.EventBus.RaiseFor(identity, "nodePropertiesUpdated", resource);
            return node;
        }

        /// <summary>
        /// The nodes alive here for a server path of a tree.
        /// </summary>
        internal List<NodeWrapper> LoadedNodes(string tree, string path)
        {
            lock (nodes)
            {
                // Every entry is scanned and dead references are skipped, so the result holds only
                // nodes still alive.
                return nodes.Where(e => e.Key.Tree == tree && e.Key.Path == path)
                    .Select(e => { NodeWrapper n; return e.Value.TryGetTarget(out n) ? n : null; })
                    .Where(n => n != null).ToList();
            }
        }

        /// <summary>
        /// What the server says of a content node now, or null when it is gone.
        /// </summary>
        internal NodeResource FetchResource(NodeIdentity identity)
        {
            try
            {
                return new NodeResource((JsonObject)Application.Connection.Call(HttpMethod.Get, Query("api/node", identity.Tree, identity.Path)));
            }
            catch (ServerException e)
            {
                // A missing node gives null; every other server error and any network error
                // reaches the caller.
                if (e.HttpStatus == 404)
                    return null;
                throw;
            }
        }

        internal IList<INode> FetchChildren(NodeWrapper parent)
        {
            var identity = parent.Identity;
            switch (identity.Kind)
            {
                case NodeKind.Root:
                    // The root's two children are fixed and need no server call.
                    return new List<INode> { DocumentsNode, GetNode(new NodeIdentity(NodeKind.LibrariesRoot), null, RootNode) };
                case NodeKind.LibrariesRoot:
                    return FetchLibraries(parent);
                case NodeKind.Library:
                    return FetchLibraryContents(parent);
                case NodeKind.Search:
                    // Search nodes fetch nothing from the server; their hits are set by Found.
                    return new List<INode>();
                default:
                    var answer = (JsonArray)Application.Connection.Call(HttpMethod.Get, Query("api/children", identity.Tree, identity.Path));
                    // Each child's identity is derived from the parent's by its path, and the
                    // child goes through GetNode, so a second listing returns the same live
                    // wrappers.
                    return answer.Select(child => (INode)GetNode(identity.Child((string)child["path"]), new NodeResource((JsonObject)child), parent)).ToList();
            }
        }

        /// <summary>
        /// The server's search below a path; the hits are the children of a new search node, or
        /// null when there are none.
        /// </summary>
        internal INode SearchServer(string tree, string path, string text, SearchType type)
        {
            // text must not be null, since Uri.EscapeDataString rejects null.
            var answer = (JsonArray)Application.Connection.Call(HttpMethod.Get, Query("api/search", tree, path) + "&text=" + Uri.EscapeDataString(text));
            var search = NewSearchNode(text, type);
            // Hits are new wrappers parented by the search node and are not registered in the node
            // map.
            var hits = answer.Select(hit => (INode)new NodeWrapper(this, new NodeIdentity(NodeKind.Content, tree, (string)hit["path"]), new NodeResource((JsonObject)hit), search)).ToList();
            return Found(search, hits);
        }

        /// <summary>
        /// A search among the nodes already known here, below a node (or all of them).
        /// </summary>
        internal INode SearchLoaded(INode below, string text, SearchType type)
        {
            List<NodeWrapper> known;
            lock (nodes)
            {
                // The strong index is copied under the nodes lock, which also guards it in
                // GetNode, and deleted nodes are dropped.
                known = seen.Values.Where(n => !n.IsDeleted).ToList();
            }
            var search = NewSearchNode(text, type);
            // Matching is a case-insensitive substring test: "rep" matches "Quarterly Report", and
            // an empty text matches every titled node.
            var hits = known
                .Where(n => n.Title != null && n.Title.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                .Where(n => below == null || new NodePath(n, null, false).Contains(below))
                .Select(n => (INode)new NodeWrapper(this, n.Identity, n.Resource, search)).ToList();
            return Found(search, hits);
        }

        private NodeWrapper NewSearchNode(string text, SearchType type)
        {
            return new NodeWrapper(this, new NodeIdentity(NodeKind.Search) { SearchText = text, SearchType = type }, new NodeResource(null), null);
        }

        private static INode Found(NodeWrapper search, List<INode> hits)
        {
            // With no hits the search node is dropped, and callers get null instead of an empty
            // result.
            if (hits.Count == 0)
                return null;
            search.SetSearchResults(hits);
            return search;
        }

        /// <summary>
        /// The nodes of a server path of the document tree, from Documents down.
        /// </summary>
        internal NodePath ResolvePath(string path)
        {
            // Example: "/a/b" fetches "/a" and then "/a/b", one request per segment, each identity
            // built from the Documents identity with the path so far. "/" or "" gives the path of
            // Documents alone.
            INode current = DocumentsNode;
            var identity = ((NodeWrapper)current).Identity;
            var prefix = "";
            foreach (var name in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                prefix += "/" + name;
                var resource = FetchResource(identity.Child(prefix));
                // One missing segment makes the whole path unresolved.
                if (resource == null)
                    return null;
                current = GetNode(identity.Child(prefix), resource, current);
            }
            return new NodePath(current, DocumentsNode, true);
        }

        private static string Query(string endpoint, string tree, string path)
        {
            // Both values are escaped, slashes included: tree "documents" and path "/a b" give
            // "?tree=documents&path=%2Fa%20b".
            return endpoint + "?tree=" + Uri.EscapeDataString(tree) + "&path=" + Uri.EscapeDataString(path);
        }

        internal IList<INode> FetchLibraries(NodeWrapper librariesRoot)
        {
            var answer = (JsonArray)Application.Connection.Call(HttpMethod.Get, "api/libraries");
            // Libraries are known by their id alone, without tree or path, and their resource
            // keeps only the name.
            return answer.Select(library => (INode)GetNode(new NodeIdentity(NodeKind.Library, null, null, (long)library["id"]),
                new NodeResource(new JsonObject { ["name"] = (string)library["name"] }), librariesRoot)).ToList();
        }

        private DeviceLibrariesWrapper deviceLibraries;

        public virtual ISyncStatus SyncStatus
        {
            get { return syncController ?? (syncController = new SyncControllerWrapper(new NativeResource(this))); }
        }

        public virtual IDeviceLibraries DeviceLibraries
        {
            get { return deviceLibraries ?? (deviceLibraries = new DeviceLibrariesWrapper(this)); }
        }

        public virtual IEditLibraryViewModel CreateEditLibraryViewModel(IDeviceLibrary library)
        {
            // The library must be a LibraryWrapper. Its values are deep-cloned, so editing the
            // view model leaves the listed library's JsonObject untouched.
            return new EditLibraryViewModel(this, new LibraryWrapper(this, (JsonObject)((LibraryWrapper)library).Values.DeepClone()));
        }

        public virtual IEditLibraryViewModel CreateEditLibraryViewModel()
        {
            return new EditLibraryViewModel(this, new LibraryWrapper(this, new JsonObject()));
        }

        public virtual IUserAction CreateLinkUserAction(INode node) { return new CreateLinkUserAction(this, node); }
        public virtual ICreateLinkAction CreateLinkAction(INode node) { return new CreateLinkAction(this, node); }
        /// <summary>
        /// LibraryNodeAction serves both directions: true here adds the node, false below removes
        /// it.
        /// </summary>
        public virtual IUserAction CreateAddToLibraryAction(INode node, long libraryID, string libraryName) { return new LibraryNodeAction(this, node, libraryID, libraryName, true); }
        public virtual IUserAction CreateRemoveFromLibraryAction(INode node, long libraryID, string libraryName) { return new LibraryNodeAction(this, node, libraryID, libraryName, false); }

        internal List<JsonObject> FetchLibraryValues()
        {
            return ((JsonArray)Application.Connection.Call(HttpMethod.Get, "api/libraries")).Select(l => (JsonObject)l).ToList();
        }

        internal IList<IUserOrGroup> FetchUsers(string filter)
        {
            // A null filter is sent as an empty one.
            return ((JsonArray)Application.Connection.Call(HttpMethod.Get, "api/users?filter=" + Uri.EscapeDataString(filter ?? "")))
                .Select(u => (IUserOrGroup)new UserOrGroup(u)).ToList();
        }

        /// <summary>
        /// The nodes of a library, as children of its library node (when given).
        /// </summary>
        internal IList<INode> FetchLibraryNodes(long libraryId, NodeWrapper library)
        {
            // Library contents are content nodes of the documents tree tagged with the library id.
            // library may be null, which gives parentless nodes.
            return ((JsonArray)Application.Connection.Call(HttpMethod.Get, "api/libraries/" + libraryId + "/contents"))
                .Select(n => (INode)GetNode(new NodeIdentity(NodeKind.Content, "documents", (string)n["path"], libraryId), new NodeResource((JsonObject)n), library))
                .ToList();
        }

        internal IList<INode> FetchLibraryContents(NodeWrapper library)
        {
            // The node must carry a library id, or Value throws.
            return FetchLibraryNodes(library.Identity.LibraryId.Value, library);
        }

        /// <summary>
        /// Libraries changed: the libraries in the tree are read again.
        /// </summary>
        internal void RefreshLibraries()
        {
            // There is nothing to refresh before the root has been built.
            if (rootNode != null)
            {
                foreach (var node in rootNode.Children.Cast<INode>().Where(n => n.IsLibraryRoot))
                    node.Refresh();
            }
        }

        /// <summary>
        /// One running request per node identity; entries leave when their task ends.
        /// </summary>
        private readonly Dictionary<NodeIdentity, RequestNative> downloads = new Dictionary<NodeIdentity, RequestNative>();
        private readonly List<EditableDocument> documents = new List<EditableDocument>();
        private bool documentsScanned;

        internal string CachePath(NodeIdentity identity)
        {
            // The leading slash is trimmed because Path.Combine would treat "/a/b.txt" as rooted
            // and drop the folders before it. Tree "documents" and that path give
            // cache\documents\a\b.txt under the data folder.
            return System.IO.Path.Combine(Application.DataFolder, "cache", identity.Tree, identity.Path.TrimStart('/'));
        }

        /// <summary>
        /// Downloads a document's content into the cache in the background (once at a time for
        /// a node) and returns its loading info; the policy may forbid downloads.
        /// </summary>
        internal LoadingInfoRequest Download(NodeWrapper node)
        {
            var identity = node.Identity;
            RequestNative request;
            lock (downloads)
            {
                // A second call during a download shares the running request and raises no second
                // downloadStarted.
                if (downloads.TryGetValue(identity, out request))
                    return new LoadingInfoRequest(request, Application.EventBus);
                request = new RequestNative();
                request.SetStatus(Request.Status.REQUEST_STARTED);
                downloads[identity] = request;
            }
            var info = new LoadingInfoRequest(request, Application.EventBus);
            Application.EventBus.RaiseFor(identity, "downloadStarted", info);
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    // The policy is checked inside the task, so a forbidden download still returns
                    // info at once and then ends as a failed request.
                    if (!Application.Policy.GetBool("IsAllowFileDownloads"))
                        throw new ServerException("Unauthorised", "Downloading documents is not allowed", 403);
                    Progress(request, Request.Status.REQUEST_STARTED, 0);
                    using (var response = Application.Connection.Send(() => new HttpRequestMessage(HttpMethod.Get, Query("api/download", identity.Tree, identity.Path))))
                    using (var stream = response.Content.ReadAsStream())
                    using (var content = new System.IO.MemoryStream())
                    {
                        // Without a content length every chunk reports 0 percent. With 200000
                        // bytes, a first full 81920-byte read reports 40.96.
                        var length = response.Content.Headers.ContentLength ?? 0;
                        var buffer = new byte[81920];
                        int read;
                        while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            content.Write(buffer, 0, read);
                            Progress(request, Request.Status.REQUEST_CHUNK, length > 0 ? 100f * content.Length / length : 0);
                        }
                        // The whole content is held in memory and written to the cache only after
                        // the last chunk.
                        new NodeDataHandle(this, identity).Write(content.ToArray());
                    }
                    Progress(request, Request.Status.REQUEST_COMPLETE, 100);
                    Application.EventBus.RaiseFor(identity, "nodeDataFileBecamePresent");
                }
                catch (Exception e)
                {
                    // Any error, including the policy refusal, ends as REQUEST_FAILED with its
                    // message on the request.
                    request.Error = e.Message;
                    request.SetStatus(Request.Status.REQUEST_FAILED);
                    Application.EventBus.RaiseFor(request, "failed");
                }
                finally
                {
                    // The entry is removed before downloadStopped is raised, so a listener that
                    // starts the download again gets a new request.
                    lock (downloads)
                        downloads.Remove(identity);
                    Application.EventBus.RaiseFor(identity, "downloadStopped");
                }
            });
            return info;
        }

        private void Progress(RequestNative request, Request.Status status, float progress)
        {
            // Both fields are set before the event, so listeners read progress and status
            // together.
            request.Progress = progress;
            request.SetStatus(status);
            Application.EventBus.RaiseFor(request, "progressStageChanged");
        }

        /// <summary>
        /// Makes an editable copy of the document's local content and watches it; null while the
        /// content is not local.
        /// </summary>
        internal EditableDocument Checkout(NodeWrapper node)
        {
            var handle = new NodeDataHandle(this, node.Identity);
            if (!handle.IsPresent)
                return null;
            // Earlier checkouts are scanned before this one writes its document.json; scanning
            // afterwards would load this checkout a second time.
            ScanDocuments();
            // Each checkout gets its own folder, named by a 32-digit GUID, so copies of the same
            // document don't collide.
            var folder = System.IO.Path.Combine(Application.DataFolder, "edit", Guid.NewGuid().ToString("N"));
            var path = node.GetFileName(folder, false);
            System.IO.Directory.CreateDirectory(folder);
            System.IO.File.Copy(handle.Path, path);
            // The record keeps what a later run needs to rebuild the document: its node, the hash
            // of the content it started from and the copy's location.
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "document.json"), new JsonObject
            {
                ["tree"] = node.Identity.Tree,
                ["path"] = node.Identity.Path,
                ["baseHash"] = handle.Hash,
                ["file"] = path
            }.ToJsonString());
            var document = new EditableDocument(this, node, path, handle.Hash);
            lock (documents)
                documents.Add(document);
            document.Reattach();
            return document;
        }

        internal void Forget(EditableDocument document)
        {
            lock (documents)
                documents.Remove(document);
            DocumentsChanged();
        }

        internal void DocumentsChanged()
        {
            // Both properties depend on the document list, so both are announced on every change.
            raise_PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("DocumentEditCount"));
            raise_PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("UnattachedDocuments"));
        }

        /// <summary>
        /// Documents still checked out from an earlier run, kept in the edit folder, that nobody
        /// watches now.
        /// </summary>
        public virtual IEnumerable<IEditableDocument> UnattachedDocuments
        {
            get
            {
                // The edit folder is read before the first answer, so documents left from earlier
                // runs are included.
                ScanDocuments();
                lock (documents)
                    return documents.Where(d => !d.IsAttached).ToList();
            }
        }

        /// <summary>
        /// The number of documents being edited now.
        /// </summary>
        public virtual long DocumentEditCount
        {
            get
            {
                lock (documents)
                    return documents.Count(d => d.IsAttached);
            }
        }

        public virtual void CleanupAllDocuments()
        {
            ScanDocuments();
            List<EditableDocument> all;
            lock (documents)
                all = documents.ToList();
            // A copy is iterated, so the list may change while documents clean up.
            foreach (var document in all)
                document.Cleanup();
        }

        private void ScanDocuments()
        {
            lock (documents)
            {
                // The flag is set before reading, so the folder is scanned at most once per
                // wrapper, even when it does not exist.
                if (documentsScanned)
                    return;
                documentsScanned = true;
                var edit = System.IO.Path.Combine(Application.DataFolder, "edit");
                if (!System.IO.Directory.Exists(edit))
                    return;
                foreach (var file in System.IO.Directory.GetFiles(edit, "document.json", System.IO.SearchOption.AllDirectories))
                {
                    var values = JsonNode.Parse(System.IO.File.ReadAllText(file));
                    var identity = new NodeIdentity(NodeKind.Content, (string)values["tree"], (string)values["path"]);
                    // GetNode takes the nodes lock while the documents lock is held, so no code
                    // may take these two locks in the other order. Nodes found here have no parent
                    // and no resource.
                    var node = GetNode(identity, null, null);
                    documents.Add(new EditableDocument(this, node, (string)values["file"], (string)values["baseHash"]));
                }
            }
        }

        /// <summary>
        /// The nodes last cut or copied.
        /// </summary>
        internal NodeClipboard Clipboard { get; set; }

        /// <summary>
        /// The nodes of the drag under way.
        /// </summary>
        internal List<INode> Dragged { get; set; }

        public virtual IUserAction CreateCutCopyAction(IEnumerable<INode> nodes, ClipboardActionStyle style) { return new CutCopyAction(this, nodes, style); }
        public virtual IUserAction CreateDeleteAction(IEnumerable<INode> nodes) { return new DeleteAction(this, nodes); }
        public virtual IUserAction CreateDragAction(IEnumerable<INode> nodes) { return new DragAction(this, nodes); }
        public virtual IUserAction CreateDropAction(INode node, IDataObject dropData, ClipboardActionStyle selectedClipboardActionStyle) { return NodeDragData.CreateDrop(this, node, dropData, selectedClipboardActionStyle); }
        /// <summary>
        /// NameAction serves both new folders (true) and renames (false, in CreateRenameAction).
        /// </summary>
        public virtual IUserAction CreateNewFolderAction(INode parent) { return new NameAction(this, parent, true); }
        /// <summary>
        /// The event names passed here, and "showQuicklookWindow" below, are the bus events
        /// SimpleClient forwards to OpenExternally and ShowPreview.
        /// </summary>
        public virtual IUserAction CreateOpenExternallyAction(INode node) { return new NodeEventAction(this, node, "openExternally"); }
        public virtual IUserAction CreateEmailAction(INode node) { return new EmailAction(this, node); }
        public virtual IUserAction CreatePasteAction(INode destination)
        {
            var clipboard = Clipboard;
            // Files on the system clipboard win over nodes cut or copied here. The system
            // clipboard is only read when a dispatcher is set.
            var files = Application.Dispatcher == null ? null : NodeDragData.ClipboardFiles();
            if (files != null)
                return new DropAction(this, destination, null, files, ClipboardActionStyle.Copy);
            // With nothing cut or copied, the action gets null nodes and the Copy style.
            return new PasteAction(this, destination, clipboard == null ? null : clipboard.Nodes, clipboard == null ? ClipboardActionStyle.Copy : clipboard.Style);
        }
        public virtual IUserAction CreatePreviewAction(INode node) { return new NodeEventAction(this, node, "showQuicklookWindow"); }
        public virtual IUserAction CreateRenameAction(INode node) { return new NameAction(this, node, false); }
    }
}
