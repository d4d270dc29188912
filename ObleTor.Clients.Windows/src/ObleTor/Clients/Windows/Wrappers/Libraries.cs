/*
 * Presents the user's libraries to the UI and edits them on the server. DeviceLibrariesWrapper
 * loads raw JSON values from the data store on a worker task and wraps each one as a
 * LibraryWrapper, which holds both the server's fields and this device's on-device choice from the
 * settings. EditLibraryViewModel edits one LibraryWrapper and a LibraryNodeList of its nodes,
 * tracks unsaved changes through their change events, and saves or deletes through the connection.
 * LibraryNodeAction adds or removes a single node directly. Server calls run inside Task.Run,
 * while results, collection updates and events are handed back through Application.Post.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using ObleTor.Clients.Windows.Util.Api;

namespace ObleTor.Clients.Windows.Wrappers
{
    /// <summary>
    /// The libraries the user can see. Which of them are kept on this device is this device's
    /// choice (kept in the settings); forced sync is the library's own setting on the server.
    /// </summary>
    internal class DeviceLibrariesWrapper : IDeviceLibraries
    {
        private readonly DataStoreWrapper store;
        /// <summary>
        /// Exposed to the UI through LoadingInfo; Refresh sets the loading flag on the caller's
        /// thread, and all later updates happen inside posted callbacks.
        /// </summary>
        private readonly LoadingState loadingInfo = new LoadingState();

        public DeviceLibrariesWrapper(DataStoreWrapper store)
        {
            this.store = store;
            Libraries = new BindingList<IDeviceLibrary>();
        }

        public event Action SaveSucceeded;
        public event Action LibrariesRefreshed;

        public BindingList<IDeviceLibrary> Libraries { get; private set; }

        public ILoadingInfo LoadingInfo
        {
            get { return loadingInfo; }
        }

        public long? OnDeviceSize
        {
            // Libraries with no known size count as zero, so two on-device libraries of sizes 100
            // and null give 100; with nothing on the device the result is 0, not null.
            get { return Libraries.Where(l => l.IsOnDevice).Sum(l => l.Size ?? 0); }
        }

        public void Refresh()
        {
            // Marks loading while keeping the previous IsLoaded value, so a list shown earlier
            // stays marked as loaded during a reload.
            loadingInfo.Set(true, loadingInfo.IsLoaded, null);
            Task.Run(() =>
            {
                try
                {
                    // Fetching and wrapping run off the calling thread; each LibraryWrapper
                    // constructor also fetches the user list to resolve its shares.
                    var libraries = store.FetchLibraryValues().Select(values => new LibraryWrapper(store, values)).ToList();
                    // The bound list is cleared and refilled inside a single posted callback
                    // rather than from the worker task.
                    store.Application.Post(() =>
                    {
                        Libraries.Clear();
                        foreach (var library in libraries)
                            Libraries.Add(library);
                        loadingInfo.Set(false, true, null);
                        LibrariesRefreshed?.Invoke();
                    });
                }
                catch (Exception e)
                {
                    // On failure the current list is left untouched, IsLoaded becomes false and
                    // the exception message is the error.
                    store.Application.Post(() => loadingInfo.Set(false, false, e.Message));
                }
            });
        }

        public void Save()
        {
            // The list is copied before the task starts, so later edits to Libraries do not change
            // what is saved; the cast expects the LibraryWrapper entries that Refresh adds.
            var libraries = Libraries.Cast<LibraryWrapper>().ToList();
            Task.Run(() =>
            {
                try
                {
                    // Libraries are saved one after another; an exception ends the loop, so
                    // libraries after the failing one are not saved and SaveSucceeded is not
                    // raised.
                    foreach (var library in libraries)
                        library.SaveDeviceChoices();
                    store.Application.Post(() => SaveSucceeded?.Invoke());
                }
                catch (Exception e)
                {
                    // A failed save reports its message but keeps IsLoaded true, since the loaded
                    // list itself is unchanged.
                    store.Application.Post(() => loadingInfo.Set(false, true, e.Message));
                }
            });
        }
    }

    /// <summary>
    /// A library as the server holds it, with this user's rights on it and this device's choice.
    /// </summary>
    internal class LibraryWrapper : ILibrary
    {
        private readonly DataStoreWrapper store;
        private string name;
        private string description;
        private bool isOnDevice;
        private bool isForcedSync;
        private bool allowNonOwnerToManage;
        private IList<IUserOrGroup> shares;

        public LibraryWrapper(DataStoreWrapper store, JsonObject values)
        {
            this.store = store;
            Values = values;
            // A missing id gives 0, which Save and EditLibraryViewModel treat as a library not yet
            // created on the server.
            Id = values["id"] == null ? 0 : (long)values["id"];
            name = (string)values["name"];
            description = (string)values["description"];
            isForcedSync = values["isForcedSync"] != null && (bool)values["isForcedSync"];
            allowNonOwnerToManage = values["allowNonOwnerToManage"] != null && (bool)values["allowNonOwnerToManage"];
            // Without an owner value the current user is taken as owner, so IsThisUserIsOwner is
            // then true.
            Owner = (string)values["owner"] ?? store.Application.Settings.UserName;
            Size = values["size"] == null ? null : (long)values["size"];
            bool onDevice;
            // A library absent from the settings is not on the device; only a stored true counts.
            isOnDevice = store.Application.Settings.OnDeviceLibraries.TryGetValue(Id, out onDevice) && onDevice;
            // Share names are matched by exact name against the full user list; a name with no
            // matching user or group is dropped, so Shares can be shorter than the server's array.
            var users = store.FetchUsers("");
            shares = values["shares"] == null ? new List<IUserOrGroup>()
                : values["shares"].AsArray().Select(s => users.FirstOrDefault(u => u.Name == (string)s)).Where(u => u != null).ToList();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal JsonObject Values { get; private set; }

        public long Id { get; internal set; }
        public long? Size { get; private set; }
        public string Owner { get; private set; }
        public string Name { get { return name; } set { name = value; Changed("Name"); } }
        public string Description { get { return description; } set { description = value; Changed("Description"); } }
        public bool IsOnDevice { get { return isOnDevice; } set { isOnDevice = value; Changed("IsOnDevice"); } }
        public bool IsForcedSync { get { return isForcedSync; } set { isForcedSync = value; Changed("IsForcedSync"); } }
        public bool AllowNonOwnerToManage { get { return allowNonOwnerToManage; } set { allowNonOwnerToManage = value; Changed("AllowNonOwnerToManage"); } }
        public IList<IUserOrGroup> Shares { get { return shares; } set { shares = value; Changed("Shares"); } }

        public bool IsThisUserIsOwner
        {
            get { return Owner == store.Application.Settings.UserName; }
        }

        public bool IsThisUserCanEdit
        {
            get { return IsThisUserIsOwner || AllowNonOwnerToManage; }
        }

        public bool IsThisUserCanSetForcedSync
        {
            get { return IsThisUserIsOwner; }
        }

        public bool IsEditable
        {
            get { return IsThisUserCanEdit; }
        }

        public SharedState Shared
        {
            get
            {
                // An owned library's state depends on whether it has shares, another user's
                // library on forced sync. Example: the owner with two shares gives SharedBy; a
                // non-owner viewing a library with IsForcedSync true gets SharedWithForced.
                if (!IsThisUserIsOwner)
                    return IsForcedSync ? SharedState.SharedWithForced : SharedState.SharedWith;
                return Shares.Count > 0 ? SharedState.SharedBy : SharedState.SharedNone;
            }
        }

        internal void SaveDeviceChoices()
        {
            // The on-device choice lives only in the local settings and is saved at once.
            store.Application.Settings.OnDeviceLibraries[Id] = IsOnDevice;
            store.Application.SaveSettings();
            // Values holds the forced-sync state last known from the server; the library is posted
            // again only when the owner changed it, e.g. saved true and now false, and Save(null)
            // sends no nodes field.
            var saved = Values["isForcedSync"] != null && (bool)Values["isForcedSync"];
            if (IsThisUserCanSetForcedSync && saved != IsForcedSync)
                Save(null);
        }

        /// <summary>
        /// Stores the library on the server (a new one when Id is 0) and returns its id.
        /// </summary>
        internal long Save(IEnumerable<string> nodes)
        {
            // Id 0 goes into the body as is; the id in the server's answer then replaces it, so
            // later calls send the server's id.
            var body = new JsonObject
            {
                ["id"] = Id,
                ["name"] = Name,
                ["description"] = Description,
                ["allowNonOwnerToManage"] = AllowNonOwnerToManage,
                ["isForcedSync"] = IsForcedSync,
                ["shares"] = new JsonArray(Shares.Select(s => (JsonNode)s.Name).ToArray())
            };
            // Nodes are sent only when given: SaveLibrary passes node paths, while
            // SaveDeviceChoices passes null.
            if (nodes != null)
                body["nodes"] = new JsonArray(nodes.Select(n => (JsonNode)n).ToArray());
            var answer = store.Application.Connection.Call(HttpMethod.Post, "api/libraries", body);
            Id = (long)answer["id"];
            // Recording the value just sent keeps SaveDeviceChoices from posting the same
            // forced-sync change again.
            Values["isForcedSync"] = IsForcedSync;
            return Id;
        }

        private void Changed(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }

    internal class UserOrGroup : IUserOrGroup
    {
        public UserOrGroup(JsonNode values)
        {
            // Values are read without the null checks LibraryWrapper applies to its id and flags.
            Id = (long)values["id"];
            Name = (string)values["name"];
            Email = (string)values["email"];
            IsGroup = (bool)values["isGroup"];
        }

        public long Id { get; private set; }
        public string Email { get; private set; }
        public bool IsGroup { get; private set; }
        public string Name { get; private set; }
    }

    /// <summary>
    /// The nodes of a library while it is edited.
    /// </summary>
    internal class LibraryNodeList : ObservableCollection<INode>, INodeList
    {
        public ILoadingInfo LoadingInfo
        {
            // Nodes are added in memory by the view model, so the list always reports itself as
            // loaded.
            get { return LoadingState.Loaded; }
        }
    }

    /// <summary>
    /// Editing one library (or making a new one): its values, shares and nodes, saved or deleted
    /// on the server; the outcome comes through the events.
    /// </summary>
    internal class EditLibraryViewModel : IEditLibraryViewModel
    {
        private readonly DataStoreWrapper store;
        private readonly LibraryWrapper library;
        private readonly LibraryNodeList contents = new LibraryNodeList();
        private bool hasPendingChanges;

        public EditLibraryViewModel(DataStoreWrapper store, LibraryWrapper library)
        {
            this.store = store;
            this.library = library;
            // A new library (Id 0) has no nodes to fetch; an existing one loads its nodes before
            // the change handlers are attached, so this initial fill does not count as a pending
            // change.
            if (library.Id != 0)
            {
                foreach (var node in store.FetchLibraryNodes(library.Id, null))
                    contents.Add(node);
            }
            library.PropertyChanged += OnLibraryChanged;
            // Any add or removal marks the edit unsaved and tells the UI the total node size may
            // have changed.
            contents.CollectionChanged += (sender, e) =>
            {
                SetPendingChanges();
                NodeSizeChanged?.Invoke(this, EventArgs.Empty);
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler NodeSizeChanged;
        public event EventHandler AddNodeToLibrarySuccess;
        public event EventHandler<AddNodeToLibraryFailureEventArgs> AddNodeToLibraryFailure;
        public event EventHandler<SaveLibrarySuccessEventArgs> SaveLibrarySuccess;
        public event EventHandler<SaveLibraryFailureEventArgs> SaveLibraryFailure;
        public event EventHandler DeleteLibrarySuccess;
        public event EventHandler<DeleteLibraryFailureEventArgs> DeleteLibraryFailure;

        public ILibrary Library { get { return library; } }
        public INodeList LibraryContents { get { return contents; } }
        public INode LibraryActionNode { get; private set; }
        public bool IsEditable { get { return library.IsEditable; } }
        public bool HasPendingChanges { get { return hasPendingChanges; } }
        /// <summary>
        /// Example: an editable library with changes but a name of only spaces keeps Save disabled.
        /// </summary>
        public bool IsSaveButtonEnabled { get { return IsEditable && hasPendingChanges && !string.IsNullOrWhiteSpace(library.Name); } }
        public string SaveButtonContent { get { return library.Id == 0 ? "Create" : "Save"; } }

        public void AddLibraryChannelNode(INode node)
        {
            // Set before the checks, so it holds the last node tried even when that node is
            // rejected.
            LibraryActionNode = node;
            var wrapper = node as NodeWrapper;
            // Only content nodes of the documents tree can join a library, and a node whose path
            // is already listed is rejected as a duplicate; the comparison casts every listed node
            // to NodeWrapper.
            if (wrapper == null || wrapper.Identity.Kind != NodeKind.Content || wrapper.Identity.Tree != "documents" || contents.Any(n => ((NodeWrapper)n).Identity.Path == wrapper.Identity.Path))
            {
                AddNodeToLibraryFailure?.Invoke(this, new AddNodeToLibraryFailureEventArgs(string.Format("'{0}' cannot be added to the library", node.Title)));
                return;
            }
            contents.Add(node);
            AddNodeToLibrarySuccess?.Invoke(this, EventArgs.Empty);
        }

        public void RemoveLibraryChannelNode(int index)
        {
            contents.RemoveAt(index);
        }

        public IList<IUserOrGroup> GetFilteredUserList(string filter)
        {
            return store.FetchUsers(filter);
        }

        public void SaveLibrary()
        {
            // Paths are read on the calling thread before the task starts.
            var nodes = contents.Select(n => ((NodeWrapper)n).Identity.Path).ToList();
            Task.Run(() =>
            {
                try
                {
                    var id = library.Save(nodes);
                    // Success clears the pending flag and raises a change with a null name so that
                    // all properties are re-read, including IsSaveButtonEnabled and
                    // SaveButtonContent, which turns from Create to Save once a new library has
                    // its id.
                    store.Application.Post(() =>
                    {
                        hasPendingChanges = false;
                        Changed(null);
                        SaveLibrarySuccess?.Invoke(this, new SaveLibrarySuccessEventArgs(id));
                    });
                    // The library list is refreshed from the worker task after the success
                    // callback has been posted.
                    store.RefreshLibraries();
                }
                catch (Exception e)
                {
                    store.Application.Post(() => SaveLibraryFailure?.Invoke(this, new SaveLibraryFailureEventArgs(e.Message)));
                }
            });
        }

        public void DeleteLibrary()
        {
            Task.Run(() =>
            {
                try
                {
                    // The library's id is appended to the path, e.g. api/libraries/7 for id 7.
                    store.Application.Connection.Call(HttpMethod.Delete, "api/libraries/" + library.Id);
                    store.Application.Post(() => DeleteLibrarySuccess?.Invoke(this, EventArgs.Empty));
                    store.RefreshLibraries();
                }
                catch (Exception e)
                {
                    store.Application.Post(() => DeleteLibraryFailure?.Invoke(this, new DeleteLibraryFailureEventArgs(e.Message)));
                }
            });
        }

        private void OnLibraryChanged(object sender, PropertyChangedEventArgs e)
        {
            SetPendingChanges();
        }

        private void SetPendingChanges()
        {
            hasPendingChanges = true;
            Changed(null);
        }

        private void Changed(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        public void Dispose()
        {
            // Only the handler on the library is removed, since the library object can outlive
            // this view model; the contents handler belongs to the view model's own list.
            library.PropertyChanged -= OnLibraryChanged;
        }
    }

    /// <summary>
    /// Adds a node to a library (with id 0, asks the UI for a new library with the node).
    /// </summary>
    internal class LibraryNodeAction : UserActionBase
    {
        private readonly INode node;
        private readonly long libraryId;
        private readonly string libraryName;
        private readonly bool add;

        public LibraryNodeAction(DataStoreWrapper store, INode node, long libraryId, string libraryName, bool add) : base(store)
        {
            this.node = node;
            this.libraryId = libraryId;
            this.libraryName = libraryName;
            this.add = add;
        }

        public override bool CanExecute(object parameter)
        {
            // Removing, or adding to an existing library, needs only a content node from the
            // documents tree; adding with library id 0 also requires the advanced library
            // management policy.
            var wrapper = node as NodeWrapper;
            return wrapper != null && wrapper.Identity.Kind == NodeKind.Content && wrapper.Identity.Tree == "documents"
                && (!add || libraryId != 0 || Policy.IsAllowAdvancedLibManagement);
        }

        protected override void Run()
        {
            // Id 0 means a new library: the server is not called, the node is raised as
            // createNewLibrary to the application-level handlers of the event bus, and nothing is
            // refreshed.
            if (add && libraryId == 0)
            {
                store.Application.EventBus.Raise("createNewLibrary", node);
                return;
            }
            ProgressMessage = string.Format(add ? "Adding '{0}' to '{1}'..." : "Removing '{0}' from '{1}'...", node.Title, libraryName);
            // Add and remove use different endpoints with the same body, e.g. removing from
            // library 7 posts the node path to api/libraries/7/nodes/remove.
            store.Application.Connection.Call(HttpMethod.Post, "api/libraries/" + libraryId + (add ? "/nodes" : "/nodes/remove"),
                new JsonObject { ["path"] = ((NodeWrapper)node).Identity.Path });
            store.RefreshLibraries();
        }

        protected override string Failure(string status)
        {
            // The status goes in parentheses after the node title and library name.
            return string.Format(add ? "Cannot add '{0}' to '{1}' ({2})" : "Cannot remove '{0}' from '{1}' ({2})", node.Title, libraryName, status);
        }
    }
}
