/*
 * Presents nodes of the server and of the client's own tree (root, libraries, searches) as INode
 * objects. A NodeWrapper pairs a NodeIdentity, which gives its kind and its key on the event bus,
 * with a NodeResource holding the server's last JSON for it. Refresh compares a fresh fetch with
 * that JSON and raises nodeDeleted or nodePropertiesUpdated on the bus, so every wrapper of the
 * same identity updates itself. Children come from a NodeListWrapper that loads on a worker task,
 * applies the differences through the application's Post, and raises nodeDeleted for children that
 * vanished. Each wrapper adds handlers to two static events for store availability and logout, and
 * the bus subscriptions behind them are made once per bus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text.Json.Nodes;
using ObleTor.Clients.Windows.Time;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Delegates;

namespace ObleTor.Clients.Windows.Wrappers
{
    /// <summary>
    /// The kinds of node the data store holds: the root, the document tree's root and its content,
    /// the libraries' root and the libraries, the source locations' root, and search results.
    /// </summary>
    internal enum NodeKind
    {
        Root,
        Documents,
        Content,
        LibrariesRoot,
        Library,
        SourcesRoot,
        Search
    }

    partial class NodeWrapper
    {
        /// <summary>
        /// Remembers which bus the static subscriptions were made on, so they are made once per bus
        /// and not once per node.
        /// </summary>
        private static EventBusWrapper staticSubscriptionsBus;
        /// <summary>
        /// Holds the search hits strongly, because children keeps only a weak reference, which
        /// alone would let the list be collected.
        /// </summary>
        private NodeListWrapper searchResults;

        /// <summary>
        /// A node of the data store; nodes of the same identity share the events raised for it.
        /// </summary>
        internal NodeWrapper(DataStoreWrapper dataStore, NodeIdentity nodeId, NodeResource node, INode parent)
        {
            this.dataStore = dataStore;
            this.eventBus = dataStore.Application.EventBus;
            this.nodeId = nodeId;
            this.node = node;
            this.parent = parent;
            this.nodeAvailablility = NodeAvailablility.Available;
            this.LoadingInfo = LoadingState.Loaded;
            this.children = new WeakReference<NodeListWrapper>(null);

            // The lock keeps two wrappers built at the same time from both replacing the static
            // subscriptions. When the application's bus changes, the old subscriptions are dropped
            // and new ones are made on the new bus.
            lock (typeof(NodeWrapper))
            {
                if (staticSubscriptionsBus != eventBus)
                {
                    EventSubscription.Unsubscribe(ref dataStoreAvailableSubscription);
                    EventSubscription.Unsubscribe(ref logoutSubscription);
                    dataStoreAvailableSubscription = eventBus.Subscribe("dataStoreAvailable", new Action(OnDataStoreAvailableStatic));
                    logoutSubscription = eventBus.Subscribe("logout", new Action(OnLogoutStatic));
                    staticSubscriptionsBus = eventBus;
                }
            }
            // These per-node delegates are kept in fields so ReleaseUnmanagedResources can remove
            // the same instances from the static events.
            dataStoreAvailableDelegate = WeakDelegate.Create(new Action(() => SetAvailability(NodeAvailablility.Available)));
            loggedOutDelegate = WeakDelegate.Create(new Action(() => SetAvailability(NodeAvailablility.LoggedOut)));
            NodeWrapper.dataStoreAvailable += dataStoreAvailableDelegate;
            NodeWrapper.loggedOut += loggedOutDelegate;

            // Keyed by the identity, so a nodeDeleted or nodePropertiesUpdated raised for it by
            // any wrapper or list reaches this one too.
            nodeDeletedSubscription = eventBus.Subscribe(nodeId, "nodeDeleted", WeakDelegate.Create(new Action(() => SetAvailability(NodeAvailablility.Deleted))));
            nodePropertiesUpdatedSubscription = eventBus.Subscribe(nodeId, "nodePropertiesUpdated", WeakDelegate.Create(new Action<NodeResource>(OnPropertiesUpdated)));
            nodeCheckedoutSubscription = eventBus.Subscribe(nodeId, "nodeCheckedout", WeakDelegate.Create(new Action<IEditableDocument>(OnCheckedout)));
        }

        internal NodeIdentity Identity
        {
            get { return nodeId; }
        }

        internal NodeResource Resource
        {
            get { return node; }
        }

        internal DataStoreWrapper Store
        {
            get { return (DataStoreWrapper)dataStore; }
        }

        private NodeKind Kind
        {
            get { return nodeId.Kind; }
        }

        private void SetAvailability(NodeAvailablility availability)
        {
            // Deleted is final: once it is set, neither dataStoreAvailable nor logout changes it,
            // and IsDeleted is announced only for a real change.
            if (nodeAvailablility == availability || nodeAvailablility == NodeAvailablility.Deleted)
                return;
            nodeAvailablility = availability;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsDeleted"));
        }

        private void OnPropertiesUpdated(NodeResource resource)
        {
            // The new values go in before anything reads them. CheckStale then compares the cached
            // hash with the updated resource, and the null-named event makes bindings read every
            // property again.
            node.Update(resource);
            if (nodeData != null)
                nodeData.CheckStale();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
            RefreshChildrenIfPresent();
        }

        private void OnCheckedout(IEditableDocument document)
        {
            Checkedout?.Invoke(document);
        }

        public virtual string Title
        {
            get
            {
                // The client's own nodes get fixed titles; a search node shows its search text,
                // and content and libraries show the server's name.
                switch (Kind)
                {
                    case NodeKind.Root: return Store.Application.Settings.ServerName;
                    case NodeKind.Documents: return "Documents";
                    case NodeKind.LibrariesRoot: return "Libraries";
                    case NodeKind.SourcesRoot: return "Source Locations";
                    case NodeKind.Search: return nodeId.SearchText;
                    default: return node.Name;
                }
            }
        }

        public virtual bool IsFile
        {
            get { return Kind == NodeKind.Content && !node.IsFolder; }
        }

        public virtual bool IsFolder
        {
            // Folders include the documents root and the source-locations root, but not the
            // libraries root or a library.
            get { return (Kind == NodeKind.Content && node.IsFolder) || Kind == NodeKind.Documents || Kind == NodeKind.SourcesRoot; }
        }

        public virtual bool IsContent
        {
            get { return IsFile; }
        }

        public virtual bool IsLibrary
        {
            get { return Kind == NodeKind.Library; }
        }

        public virtual bool IsBrowseLibrary
        {
            get { return Kind == NodeKind.Library; }
        }

        public virtual bool IsLibraryRoot
        {
            get { return Kind == NodeKind.LibrariesRoot; }
        }

        public virtual bool IsBrowseLibrariesRoot
        {
            get { return Kind == NodeKind.LibrariesRoot; }
        }

        public virtual bool IsBrowseLibrariesGroup
        {
            get { return Kind == NodeKind.LibrariesRoot; }
        }

        public virtual bool IsBrowseRoot
        {
            get { return Kind == NodeKind.Documents; }
        }

        public virtual bool IsBrowseSourceLocationsRoot
        {
            get { return Kind == NodeKind.SourcesRoot; }
        }

        public virtual bool IsRecents
        {
            get { return false; }
        }

        public virtual bool IsSearchNode
        {
            get { return Kind == NodeKind.Search; }
        }

        public virtual SearchType SearchType
        {
            get { return nodeId.SearchType; }
        }

        public virtual bool ShowsChildrenInMenu
        {
            get { return Kind == NodeKind.LibrariesRoot; }
        }

        public virtual bool IsWritable
        {
            // Only files and folders read the writable flag; every other kind is read-only.
            get { return IsFolder || IsFile ? node.Writable : false; }
        }

        public virtual bool IsOpenInAllowed
        {
            get { return IsFile && Store.Application.Policy.GetBool("IsAllowOpenIn"); }
        }

        public virtual bool IsLinksAllowed
        {
            get { return IsFile && Store.Application.Policy.GetBool("IsAllowLinks"); }
        }

        public virtual bool IsEmailAllowed
        {
            get { return IsFile && Store.Application.Policy.GetBool("IsAllowEmail"); }
        }

        public virtual long Size
        {
            get { return node.Size; }
        }

        public virtual DateTime? LastModifiedTime
        {
            get { return TimeWindows.ToNullableDateTime(node.Modified, DateTimeKind.Utc); }
        }

        public virtual string ContentType
        {
            get { return node.ContentType; }
        }

        public virtual string FileExtension
        {
            get
            {
                if (!IsFile)
                    return null;
                // For "report.pdf" GetExtension gives ".pdf" and this returns "pdf"; for "README"
                // it gives an empty string and this returns null.
                var extension = System.IO.Path.GetExtension(node.Name);
                return string.IsNullOrEmpty(extension) ? null : extension.Substring(1);
            }
        }

        public virtual string TypeDisplay
        {
            get
            {
                // Folder is tested first, so a folder named "notes.txt" shows "Folder". A file
                // "report.pdf" shows "PDF File", a file without extension shows "File", and other
                // kinds get null.
                if (IsFolder)
                    return "Folder";
                if (IsLibrary)
                    return "Library";
                var extension = FileExtension;
                return IsFile ? (extension == null ? "File" : extension.ToUpperInvariant() + " File") : null;
            }
        }

        public virtual string TypeDescription
        {
            get { return TypeDisplay; }
        }

        public virtual string IconResourceName
        {
            get
            {
                switch (Kind)
                {
                    case NodeKind.Documents: return "Documents";
                    case NodeKind.SourcesRoot: return "SourceLocations";
                    default: return null;
                }
            }
        }

        public virtual string SupplementaryText
        {
            get { return IsFile || IsFolder ? node.Path : null; }
        }

        public virtual IList<IMetadataProperty> MetaData
        {
            get
            {
                // Built on the first read for a file and kept after that; for any other kind it
                // stays null.
                if (metaData == null && IsFile)
                {
                    metaData = new List<IMetadataProperty>
                    {
                        new MetadataProperty("Content Type", node.ContentType),
                        new MetadataProperty("Location", node.Path)
                    };
                }
                return metaData;
            }
        }

        public virtual INode Parent
        {
            get { return parent; }
        }

        public virtual INode Library
        {
            get
            {
                // The walk starts at this node, so a library returns itself; with no library
                // above, it ends at a null parent and returns null.
                INode current = this;
                while (current != null && !current.IsLibrary)
                    current = current.Parent;
                return current;
            }
        }

        public virtual long? LibraryId
        {
            get { return nodeId.LibraryId; }
        }

        /// <summary>
        /// The titles from the root down to this node, libraries included.
        /// </summary>
        public virtual string ChannelPath
        {
            // Skip(1) leaves the first node of ChannelNodePath out, and the result always begins
            // with "/".
            get { return "/" + string.Join("/", ChannelNodePath.Skip(1).Select(n => n.Title)); }
        }

        public virtual NodePath ChannelNodePath
        {
            get { return new NodePath(this, null, false); }
        }

        public virtual INodeList Children
        {
            get
            {
                if (IsFile)
                    return null;
                NodeListWrapper list;
                // children is a weak reference, so a list nobody holds any more can be collected;
                // the next read then builds a new list and loads it again.
                if (!children.TryGetTarget(out list))
                {
                    list = new NodeListWrapper(this);
                    children.SetTarget(list);
                    list.Refresh();
                }
                return list;
            }
        }

        /// <summary>
        /// Reads the node again from the server: a node gone there reports IsDeleted, changed
        /// values raise PropertyChanged, and loaded children are read again.
        /// </summary>
        public virtual void Refresh()
        {
            // Only content nodes have a server resource to fetch; other kinds only reload their
            // loaded children.
            if (Kind == NodeKind.Content)
            {
                var resource = Store.FetchResource(nodeId);
                if (resource == null)
                {
                    // Raising the event, rather than calling SetAvailability, marks every wrapper
                    // of this identity deleted; children are not reloaded.
                    eventBus.RaiseFor(nodeId, "nodeDeleted");
                    return;
                }
                if (!node.SameAs(resource))
                {
                    // No reload here: the nodePropertiesUpdated handler reloads the children
                    // itself, so reloading here as well would load them twice.
                    eventBus.RaiseFor(nodeId, "nodePropertiesUpdated", resource);
                    return;
                }
            }
            RefreshChildrenIfPresent();
        }

        public virtual INode Search(string text)
        {
            // Nodes with a server path search the server below that path; libraries, the other
            // roots and searches search the nodes already loaded below them.
            if (Kind == NodeKind.Content || Kind == NodeKind.Documents || Kind == NodeKind.SourcesRoot)
                return Store.SearchServer(nodeId.Tree, nodeId.Path, text, SearchType.Node);
            return Store.SearchLoaded(this, text, SearchType.Node);
        }

        public virtual INode SearchLocal(string text)
        {
            // A null start searches every loaded node.
            return Store.SearchLoaded(null, text, SearchType.Local);
        }

        public virtual INode SearchServer(string text)
        {
            // Always searches the whole "documents" tree from "/", whatever this node is.
            return Store.SearchServer("documents", "/", text, SearchType.Server);
        }

        /// <summary>
        /// A search node holds its hits itself: nothing could fetch them again.
        /// </summary>
        internal void SetSearchResults(IList<INode> results)
        {
            // The list is built fixed, so its Refresh does nothing and it reports itself loaded at
            // once.
            searchResults = new NodeListWrapper(this, results);
            children.SetTarget(searchResults);
        }

        private void ReleaseUnmanagedResources()
        {
            // Removes the same delegate instances the constructor added and ends the three
            // subscriptions keyed by the identity.
            NodeWrapper.dataStoreAvailable -= dataStoreAvailableDelegate;
            NodeWrapper.loggedOut -= loggedOutDelegate;
            EventSubscription.Unsubscribe(ref nodeDeletedSubscription);
            EventSubscription.Unsubscribe(ref nodePropertiesUpdatedSubscription);
            EventSubscription.Unsubscribe(ref nodeCheckedoutSubscription);
        }

        public virtual DateTime? DownloadedTime
        {
            // A fresh handle reads the hash file's write time on every call; nodes that are not
            // files give null.
            get { return IsFile ? new NodeDataHandle(Store, nodeId).DownloadedTime : null; }
        }

        /// <summary>
        /// The document's content; reading it first starts the download of a missing copy.
        /// </summary>
        public virtual INodeData NodeData
        {
            get
            {
                if (!IsFile)
                    return null;
                // Created once per wrapper; building it starts the download when the cached copy
                // is missing or stale.
                return nodeData ?? (nodeData = new NodeDataWrapper(this));
            }
        }
        /// <summary>
        /// Uploads a local file into this folder; with Move, the local file goes once it is up.
        /// </summary>
        public virtual void AddFile(string path, CopyMode mode)
        {
            // The whole file is read into memory before sending, so a missing or unreadable file
            // fails here, before anything is sent.
            var content = System.IO.File.ReadAllBytes(path);
            // Each part of the query string is escaped: a file named "a b.txt" goes out as
            // "a%20b.txt".
            Store.Application.Connection.Send(() => new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post,
                "api/upload?tree=" + Uri.EscapeDataString(nodeId.Tree) + "&path=" + Uri.EscapeDataString(nodeId.Path) + "&name=" + Uri.EscapeDataString(System.IO.Path.GetFileName(path)))
            {
                Content = new System.Net.Http.ByteArrayContent(content)
            }).Dispose();
            // The local file is deleted only after Send returned without throwing.
            if (mode == CopyMode.Move)
                System.IO.File.Delete(path);
            // Reads this folder again so the upload can show up among its children.
            Refresh();
        }
        /// <summary>
        /// Makes an editable copy of the document and hands it out through Checkedout (null while
        /// the content is not local yet).
        /// </summary>
        public virtual void CheckoutDocument()
        {
            // Raised on the bus, so every wrapper of this identity fires Checkedout; for anything
            // other than a file the document is null.
            eventBus.RaiseFor(nodeId, "nodeCheckedout", IsFile ? Store.Checkout(this) : null);
        }

        public virtual string GetFileName()
        {
            // Each invalid file-name character becomes "_": on Windows, "a:b?c" becomes "a_b_c".
            return string.Join("_", Title.Split(System.IO.Path.GetInvalidFileNameChars()));
        }

        public virtual string GetFileName(string baseDir, bool includeParent)
        {
            // With includeParent, the parent's title, cleaned the same way, becomes a folder under
            // baseDir: "out", parent "Reports" and "a.pdf" give "out\Reports\a.pdf".
            if (includeParent && parent != null)
                return System.IO.Path.Combine(baseDir, string.Join("_", parent.Title.Split(System.IO.Path.GetInvalidFileNameChars())), GetFileName());
            return System.IO.Path.Combine(baseDir, GetFileName());
        }

        /// <summary>
        /// Records the view on the server when the policy asks for audit logging.
        /// </summary>
        public virtual void WasViewed(ViewedAction viewAct, string message)
        {
            if (!Store.Application.Policy.GetBool("IsAllowAuditLogging"))
                return;
            // Only HttpRequestException is swallowed, so a network failure of the audit call does
            // not reach the caller; other exceptions pass on.
            try
            {
                Store.Application.Connection.Call(System.Net.Http.HttpMethod.Post, "api/viewed", new JsonObject
                {
                    ["tree"] = nodeId.Tree,
                    ["path"] = nodeId.Path,
                    ["action"] = viewAct.ToString(),
                    ["message"] = message
                });
            }
            catch (System.Net.Http.HttpRequestException)
            {
            }
        }

        ~NodeWrapper()
        {
            Dispose(false);
        }

        public override string ToString()
        {
            // A content node gives, say, "Content /docs/a.pdf"; a kind without a path falls back
            // to its title, as in "Documents Documents".
            return Kind + " " + (nodeId.Path ?? Title);
        }
    }

    /// <summary>
    /// Who a node is: its kind, tree and server path, library, or search.
    /// </summary>
    internal class NodeIdentity : IDisposable, IEquatable<NodeIdentity>
    {
        public NodeIdentity(NodeKind kind, string tree = null, string path = null, long? libraryId = null)
        {
            Kind = kind;
            Tree = tree;
            Path = path;
            LibraryId = libraryId;
        }

        public NodeKind Kind { get; private set; }
        public string Tree { get; private set; }
        public string Path { get; private set; }
        public long? LibraryId { get; private set; }
        public string SearchText { get; set; }
        public SearchType SearchType { get; set; }

        /// <summary>
        /// A child is always content and keeps the tree and the library; the search text and type
        /// are not carried over.
        /// </summary>
        public NodeIdentity Child(string path)
        {
            return new NodeIdentity(NodeKind.Content, Tree, path, LibraryId);
        }

        public bool Equals(NodeIdentity other)
        {
            // All six values take part, so two search nodes with the same place differ when their
            // text or type differs.
            return other != null && Kind == other.Kind && Tree == other.Tree && Path == other.Path && LibraryId == other.LibraryId
                && SearchText == other.SearchText && SearchType == other.SearchType;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as NodeIdentity);
        }

        public override int GetHashCode()
        {
            // SearchType is left out of the hash; identities that are equal under Equals still
            // hash alike, because they agree on every hashed value.
            return HashCode.Combine(Kind, Tree, Path, LibraryId, SearchText);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// What the server last said of a node.
    /// </summary>
    internal class NodeResource : IDisposable
    {
        private JsonObject values;

        public NodeResource(JsonObject values)
        {
            // A null object becomes an empty one, so every getter then gives null, false or 0
            // instead of throwing.
            this.values = values ?? new JsonObject();
        }

        public string Name { get { return (string)values["name"]; } }
        public string Path { get { return (string)values["path"]; } }
        /// <summary>
        /// The null check comes first because casting a missing JsonNode to bool or long throws.
        /// </summary>
        public bool IsFolder { get { return values["isFolder"] != null && (bool)values["isFolder"]; } }
        public bool Writable { get { return values["writable"] != null && (bool)values["writable"]; } }
        public long Size { get { return values["size"] == null ? 0 : (long)values["size"]; } }
        public long Modified { get { return values["modified"] == null ? 0 : (long)values["modified"]; } }
        public string ContentType { get { return (string)values["contentType"]; } }
        public string Hash { get { return (string)values["hash"]; } }

        public bool SameAs(NodeResource other)
        {
            // Compares the two JSON trees deeply: any changed, added or removed value makes them
            // differ.
            return JsonNode.DeepEquals(values, other.values);
        }

        public void Update(NodeResource other)
        {
            // Takes over the other resource's object rather than copying it.
            values = other.values;
        }

        public void Dispose()
        {
        }
    }

    internal enum NodeAvailablility
    {
        Available,
        Deleted,
        LoggedOut,
        NotAvailable
    }

    internal class MetadataProperty : IMetadataProperty
    {
        public MetadataProperty(string displayName, object displayValue)
        {
            DisplayName = displayName;
            DisplayValue = displayValue;
        }

        public string DisplayName { get; private set; }
        public object DisplayValue { get; private set; }
    }

    /// <summary>
    /// The loading state of a node or a list.
    /// </summary>
    internal class LoadingState : ILoadingInfo, INotifyPropertyChanged
    {
        /// <summary>
        /// One instance shared by every NodeWrapper, each of which starts out marked loaded.
        /// </summary>
        public static readonly LoadingState Loaded = new LoadingState { IsLoaded = true };

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsLoading { get; private set; }
        public bool IsLoaded { get; private set; }
        public bool HasError { get { return ErrorMessage != null; } }
        public string ErrorMessage { get; private set; }

        public void Set(bool isLoading, bool isLoaded, string errorMessage)
        {
            IsLoading = isLoading;
            IsLoaded = isLoaded;
            ErrorMessage = errorMessage;
            // A null property name asks bindings to read all four properties again.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }
    }

    /// <summary>
    /// The children of a node as the server lists them. Refresh reads them again in the
    /// background; the changes are applied on the UI thread, and children that are gone report
    /// IsDeleted.
    /// </summary>
    internal class NodeListWrapper : INodeList
    {
        private readonly NodeWrapper owner;
        private readonly List<INode> items = new List<INode>();
        private readonly LoadingState loadingInfo = new LoadingState();
        private readonly bool isFixed;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// A live list starts neither loading nor loaded; Refresh fills it.
        /// </summary>
        public NodeListWrapper(NodeWrapper owner)
        {
            this.owner = owner;
        }

        public NodeListWrapper(NodeWrapper owner, IList<INode> fixedItems)
        {
            this.owner = owner;
            items.AddRange(fixedItems);
            isFixed = true;
            loadingInfo.Set(false, true, null);
        }

        public ILoadingInfo LoadingInfo
        {
            get { return loadingInfo; }
        }

        public void Refresh()
        {
            if (isFixed)
                return;
            // IsLoaded keeps its value, so a list already shown stays loaded while it reloads; any
            // earlier error is cleared.
            loadingInfo.Set(true, loadingInfo.IsLoaded, null);
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    // FetchChildren runs on the worker; both outcomes go back through Post, so the
                    // items and the loading state change only there.
                    var children = owner.Store.FetchChildren(owner);
                    owner.Store.Application.Post(() => Apply(children));
                }
                catch (Exception e)
                {
                    // A failure leaves the items as they were and marks the list not loaded, with
                    // the exception's message as the error.
                    owner.Store.Application.Post(() => loadingInfo.Set(false, false, e.Message));
                }
            });
        }

        private void Apply(IList<INode> children)
        {
            List<INode> gone;
            lock (items)
            {
                // The vanished children are found before the items change; Contains uses the
                // children's own equality.
                gone = items.Where(i => !children.Contains(i)).ToList();
                // The calculator works on a copy, and each change is applied to items just before
                // its event, so listeners always see items that match the event they get.
                var changes = new Util.CollectionChangedEvents.CollectionChangedEventCalculator<INode>().TransformTo(new List<INode>(items), children);
                foreach (var change in changes)
                {
                    change.Apply(items);
                    CollectionChanged?.Invoke(this, change.ToEventArgs());
                }
            }
            // The deletions are raised after the lock is released, so their handlers do not run
            // while the list is locked.
            foreach (NodeWrapper node in gone)
                owner.Store.Application.EventBus.RaiseFor(node.Identity, "nodeDeleted");
            loadingInfo.Set(false, true, null);
        }

        public object this[int index]
        {
            get { lock (items) return items[index]; }
            set { throw new NotSupportedException(); }
        }

        public int Count
        {
            get { lock (items) return items.Count; }
        }

        public bool Contains(object value)
        {
            lock (items) return items.Contains(value);
        }

        public int IndexOf(object value)
        {
            lock (items) return items.IndexOf(value as INode);
        }

        public IEnumerator GetEnumerator()
        {
            // Enumerates a copy, so changes applied later do not break a loop already running.
            lock (items) return items.ToList().GetEnumerator();
        }

        public void CopyTo(Array array, int index)
        {
            lock (items) ((ICollection)items).CopyTo(array, index);
        }

        /// <summary>
        /// Read-only to callers: the setter and all mutators throw, and only Apply changes the
        /// items.
        /// </summary>
        public bool IsReadOnly { get { return true; } }
        public bool IsFixedSize { get { return false; } }
        public bool IsSynchronized { get { return true; } }
        /// <summary>
        /// SyncRoot is the object every member locks, so a caller can hold it across several reads.
        /// </summary>
        public object SyncRoot { get { return items; } }
        public int Add(object value) { throw new NotSupportedException(); }
        public void Clear() { throw new NotSupportedException(); }
        public void Insert(int index, object value) { throw new NotSupportedException(); }
        public void Remove(object value) { throw new NotSupportedException(); }
        public void RemoveAt(int index) { throw new NotSupportedException(); }
    }
}
