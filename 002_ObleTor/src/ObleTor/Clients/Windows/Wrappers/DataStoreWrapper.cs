using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Windows;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Api.UserActions;

namespace ObleTor.Clients.Windows.Wrappers
{
    /// <summary>
    /// What every wrapper of the logged-in server shares: the application and its connection.
    /// </summary>
    internal class ServerWrapperBase
    {
        protected ServerWrapperBase(ApplicationWindows application)
        {
            Application = application;
        }

        public ApplicationWindows Application { get; private set; }
    }

    internal partial class DataStoreWrapper
    {
        private readonly Dictionary<NodeIdentity, WeakReference<NodeWrapper>> nodes = new Dictionary<NodeIdentity, WeakReference<NodeWrapper>>();
        private INode documentsNode;

        public DataStoreWrapper(ApplicationWindows application) : base(application)
        {
        }

        /// <summary>
        /// The root holds the document tree ("Documents") and the libraries ("Libraries").
        /// </summary>
        public virtual INode RootNode
        {
            get { return rootNode ?? (rootNode = GetNode(new NodeIdentity(NodeKind.Root), null, null)); }
        }

        public virtual INode BrowseSourceLocationsRoot
        {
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
            lock (nodes)
            {
                WeakReference<NodeWrapper> reference;
                NodeWrapper node;
                if (nodes.TryGetValue(identity, out reference) && reference.TryGetTarget(out node) && node.Parent == parent)
                {
                    if (resource != null && !node.Resource.SameAs(resource))
                        Application.EventBus.RaiseFor(identity, "nodePropertiesUpdated", resource);
                    return node;
                }
                node = new NodeWrapper(this, identity, resource ?? new NodeResource(null), parent);
                nodes[identity] = new WeakReference<NodeWrapper>(node);
                return node;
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
                    return new List<INode> { DocumentsNode, GetNode(new NodeIdentity(NodeKind.LibrariesRoot), null, RootNode) };
                case NodeKind.LibrariesRoot:
                    return FetchLibraries(parent);
                case NodeKind.Library:
                    return FetchLibraryContents(parent);
                case NodeKind.Search:
                    return new List<INode>();
                default:
                    var answer = (JsonArray)Application.Connection.Call(HttpMethod.Get, Query("api/children", identity.Tree, identity.Path));
                    return answer.Select(child => (INode)GetNode(identity.Child((string)child["path"]), new NodeResource((JsonObject)child), parent)).ToList();
            }
        }

        /// <summary>
        /// The server's search below a path; the hits are the children of a new search node, or
        /// null when there are none.
        /// </summary>
        internal INode SearchServer(string tree, string path, string text, SearchType type)
        {
            var answer = (JsonArray)Application.Connection.Call(HttpMethod.Get, Query("api/search", tree, path) + "&text=" + Uri.EscapeDataString(text));
            var search = NewSearchNode(text, type);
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
                known = nodes.Values.Select(r => { NodeWrapper n; return r.TryGetTarget(out n) ? n : null; })
                    .Where(n => n != null && n.Identity.Kind == NodeKind.Content && !n.IsDeleted).ToList();
            }
            var search = NewSearchNode(text, type);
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
            INode current = DocumentsNode;
            var identity = ((NodeWrapper)current).Identity;
            var prefix = "";
            foreach (var name in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                prefix += "/" + name;
                var resource = FetchResource(identity.Child(prefix));
                if (resource == null)
                    return null;
                current = GetNode(identity.Child(prefix), resource, current);
            }
            return new NodePath(current, DocumentsNode, true);
        }

        private static string Query(string endpoint, string tree, string path)
        {
            return endpoint + "?tree=" + Uri.EscapeDataString(tree) + "&path=" + Uri.EscapeDataString(path);
        }

        internal IList<INode> FetchLibraries(NodeWrapper librariesRoot)
        {
            var answer = (JsonArray)Application.Connection.Call(HttpMethod.Get, "api/libraries");
            return answer.Select(library => (INode)GetNode(new NodeIdentity(NodeKind.Library, null, null, (long)library["id"]),
                new NodeResource(new JsonObject { ["name"] = (string)library["name"] }), librariesRoot)).ToList();
        }

        internal IList<INode> FetchLibraryContents(NodeWrapper library) { throw new NotImplementedException("Core: libraries, links and sync"); }
        public virtual ISyncStatus SyncStatus { get { throw new NotImplementedException("Core: libraries, links and sync"); } }
        public virtual IDeviceLibraries DeviceLibraries { get { throw new NotImplementedException("Core: libraries, links and sync"); } }
        public virtual IEnumerable<IEditableDocument> UnattachedDocuments { get { throw new NotImplementedException("Core: documents"); } }
        public virtual long DocumentEditCount { get { throw new NotImplementedException("Core: documents"); } }
        public virtual void CleanupAllDocuments() { throw new NotImplementedException("Core: documents"); }
        public virtual IEditLibraryViewModel CreateEditLibraryViewModel(IDeviceLibrary library) { throw new NotImplementedException("Core: libraries, links and sync"); }
        public virtual IEditLibraryViewModel CreateEditLibraryViewModel() { throw new NotImplementedException("Core: libraries, links and sync"); }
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
        public virtual IUserAction CreateNewFolderAction(INode parent) { return new NameAction(this, parent, true); }
        public virtual IUserAction CreateOpenExternallyAction(INode node) { return new NodeEventAction(this, node, "openExternally"); }
        public virtual IUserAction CreateEmailAction(INode node) { return new EmailAction(this, node); }
        public virtual IUserAction CreatePasteAction(INode destination)
        {
            var clipboard = Clipboard;
            return new PasteAction(this, destination, clipboard == null ? null : clipboard.Nodes, clipboard == null ? ClipboardActionStyle.Copy : clipboard.Style);
        }
        public virtual IUserAction CreatePreviewAction(INode node) { return new NodeEventAction(this, node, "showQuicklookWindow"); }
        public virtual IUserAction CreateRenameAction(INode node) { return new NameAction(this, node, false); }
        public virtual IUserAction CreateLinkUserAction(INode node) { throw new NotImplementedException("Core: libraries, links and sync"); }
        public virtual ICreateLinkAction CreateLinkAction(INode node) { throw new NotImplementedException("Core: libraries, links and sync"); }
        public virtual IUserAction CreateAddToLibraryAction(INode node, long libraryID, string libraryName) { throw new NotImplementedException("Core: libraries, links and sync"); }
        public virtual IUserAction CreateRemoveFromLibraryAction(INode node, long libraryID, string libraryName) { throw new NotImplementedException("Core: libraries, links and sync"); }
    }

    internal partial class SyncControllerWrapper
    {
        public virtual bool IsSyncing { get { throw new NotImplementedException("Core: libraries, links and sync"); } }
        public virtual float OverallProgress { get { throw new NotImplementedException("Core: libraries, links and sync"); } }
        public virtual string StageName { get { throw new NotImplementedException("Core: libraries, links and sync"); } }
        public virtual void RequestSync() { throw new NotImplementedException("Core: libraries, links and sync"); }
        public void RequestRebuild() { throw new NotImplementedException("Core: libraries, links and sync"); }
    }

    internal class NativeResource : IDisposable
    {
        public void Dispose() { }
    }
}
