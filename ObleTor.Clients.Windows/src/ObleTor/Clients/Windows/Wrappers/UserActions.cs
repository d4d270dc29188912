/*
 * Commands for the user's actions on nodes: cut, copy, paste, delete, rename, new folder, node
 * events, e-mail, drag and drop. They share the flow of UserActionBase.Execute: a first call may
 * only ask for confirmation, and the next call hands Run to a background task, then records the
 * outcome in HasSucceeded or ErrorMessage. Most server work goes through Channel as a POST to
 * "api/actions/<operation>", and result codes become resource texts through Text. Actions also
 * share state on the store: CutCopyAction sets store.Clipboard, PasteAction reads it and clears it
 * after a move, and DragAction sets store.Dragged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Api.UserActions;
using ObleTor.Clients.Windows.Util.Properties;

namespace ObleTor.Clients.Windows.Wrappers
{
    /// <summary>
    /// An action of the user, run as an ICommand. Execute first raises the interaction event when
    /// the action needs a name or a confirmation (the UI answers and executes again), then runs
    /// the work in the background between the started and finished events.
    /// </summary>
    internal abstract class UserActionBase : IUserAction
    {
        protected readonly DataStoreWrapper store;
        /// <summary>
        /// Set by the Execute call that raises the confirmation, so the following Execute call runs
        /// the work instead of asking again; that call resets it.
        /// </summary>
        private bool interactionRaised;

        protected UserActionBase(DataStoreWrapper store)
        {
            this.store = store;
        }

        public event EventHandler CanExecuteChanged;

        public string ErrorMessage { get; protected set; }
        public bool HasSucceeded { get; protected set; }
        public string ProgressMessage { get; protected set; }
        public virtual IActionRequiringMultiFileConfirmation MultiFileConfimation { get { return null; } }
        public virtual IActionRequiringName NewNameInfo { get { return null; } }
        public virtual IActionWithSettableClipboardActionStyle SettableClipboardActionStyle { get { return null; } }

        public IActionRequiringDialog Dialog
        {
            // NewNameInfo wins over MultiFileConfimation; when both are null, Execute runs the
            // work straight away without a confirmation.
            get { return (IActionRequiringDialog)NewNameInfo ?? MultiFileConfimation; }
        }

        protected ISecurityPolicy Policy
        {
            // A new wrapper over the application's current policy on each read.
            get { return new SecurityPolicyWrapper(store.Application.Policy); }
        }

        public abstract bool CanExecute(object parameter);

        public void Execute(object parameter)
        {
            // First call for an action that needs a dialog: only the confirmation event goes out,
            // and the UI is expected to call Execute again once the user has answered.
            if (Dialog != null && !interactionRaised)
            {
                interactionRaised = true;
                store.Application.EventBus.Raise("userActionConfirmation", this);
                return;
            }
            // Reset so that a later Execute of the same action asks again.
            interactionRaised = false;
            store.Application.EventBus.Raise("userActionStarted", this);
            // Execute returns as soon as the task is queued, so callers learn the outcome only
            // from HasSucceeded and ErrorMessage after the finished event.
            Task.Run(() =>
            {
                try
                {
                    Run();
                    // Reached only when Run returns without throwing.
                    HasSucceeded = true;
                }
                catch (ServerException e)
                {
                    // The server's result code goes through the action's Failure, which can turn
                    // it into a localized text.
                    ErrorMessage = Failure(e.Status);
                }
                catch (HttpRequestException)
                {
                    // Network failures are reported as the result code "UnknownError", through the
                    // same Failure.
                    ErrorMessage = Failure("UnknownError");
                }
                catch (IOException)
                {
                    ErrorMessage = Failure("UnknownError");
                }
                catch (Exception e)
                {
                    // Any other exception shows its own message unchanged.
                    ErrorMessage = e.Message;
                }
                // Raised after success and after every caught failure, on the background task's
                // thread.
                store.Application.EventBus.Raise("userActionFinished", this);
            });
        }

        /// <summary>
        /// The work itself; a refusal of the server comes out as a ServerException.
        /// </summary>
        protected abstract void Run();

        /// <summary>
        /// The text of a failure for the result code the server gave.
        /// </summary>
        protected virtual string Failure(string status)
        {
            // The base version returns the result code unchanged.
            return status;
        }

        protected static string Text(string operation, string result, params object[] names)
        {
            // The key is built as "channelAction_<operation>_<result>"; for example, operation
            // "move" with result "Progress" looks up "channelAction_move_Progress". A missing key
            // falls back to "channelAction_<operation>_UnknownError". The names fill the {0}, {1}
            // placeholders of the format.
            var format = PortableCore.ResourceManager.GetString("channelAction_" + operation + "_" + result, PortableCore.Culture)
                ?? PortableCore.ResourceManager.GetString("channelAction_" + operation + "_UnknownError", PortableCore.Culture);
            return string.Format(format, names);
        }

        protected void Channel(string operation, NodeWrapper node, string destination = null, string name = null)
        {
            // The body carries the node's tree and path, plus destination and name, which stay
            // null when the caller omits them. The reply is not used.
            store.Application.Connection.Call(HttpMethod.Post, "api/actions/" + operation, new JsonObject
            {
                ["tree"] = node.Identity.Tree,
                ["path"] = node.Identity.Path,
                ["destination"] = destination,
                ["name"] = name
            });
        }

        protected static bool IsContent(INode node)
        {
            // Admits files, and folders whose kind is Content, and only when they are NodeWrapper
            // instances; the casts to NodeWrapper in Run rely on this for actions that check it.
            return node is NodeWrapper && (node.IsFile || (node.IsFolder && ((NodeWrapper)node).Identity.Kind == NodeKind.Content));
        }

        protected static void RefreshParentsOf(IEnumerable<INode> nodes)
        {
            // Null parents are dropped and duplicates removed, so three nodes from one folder
            // cause a single refresh of that folder.
            foreach (var parent in nodes.Select(n => n.Parent).Where(p => p != null).Distinct())
                parent.Refresh();
        }
    }

    /// <summary>
    /// Puts the nodes on the client's clipboard, and on the system clipboard when there is a UI,
    /// to be moved (Cut) or copied (Copy) by a paste.
    /// </summary>
    internal class CutCopyAction : UserActionBase
    {
        private readonly List<INode> nodes;
        private readonly ClipboardActionStyle style;

        public CutCopyAction(DataStoreWrapper store, IEnumerable<INode> nodes, ClipboardActionStyle style) : base(store)
        {
            // ToList takes a snapshot, so later changes to the caller's sequence do not affect the
            // action.
            this.nodes = nodes.ToList();
            this.style = style;
        }

        public override bool CanExecute(object parameter)
        {
            // Copy needs only the copy permission. Cut needs the move permission, and every node
            // must also be writable.
            return nodes.Count > 0 && nodes.All(IsContent)
                && (style == ClipboardActionStyle.Copy ? Policy.IsAllowCopyAction : Policy.IsAllowMoveAction && nodes.All(n => n.IsWritable));
        }

        protected override void Run()
        {
            // Replaces any earlier clipboard content.
            store.Clipboard = new NodeClipboard(nodes, style);
            // The system clipboard is filled only when there is a dispatcher, and the work goes
            // through Application.Post because Run is on a background thread.
            if (store.Application.Dispatcher != null)
                store.Application.Post(() => NodeDragData.CopyToClipboard(nodes));
        }
    }

    /// <summary>
    /// A snapshot of the nodes and their style. PasteAction clears store.Clipboard after moving
    /// exactly these nodes.
    /// </summary>
    internal class NodeClipboard
    {
        public NodeClipboard(IEnumerable<INode> nodes, ClipboardActionStyle style)
        {
            Nodes = nodes.ToList();
            Style = style;
        }

        public List<INode> Nodes { get; private set; }
        public ClipboardActionStyle Style { get; private set; }
    }

    /// <summary>
    /// Moves (after Cut) or copies (after Copy) nodes into a folder; the same work serves a drop
    /// of dragged nodes.
    /// </summary>
    internal class PasteAction : UserActionBase, IActionWithSettableClipboardActionStyle
    {
        private readonly INode destination;
        private readonly List<INode> nodes;

        public PasteAction(DataStoreWrapper store, INode destination, IEnumerable<INode> nodes, ClipboardActionStyle style) : base(store)
        {
            this.destination = destination;
            // A null sequence becomes an empty list, and CanExecute then returns false.
            this.nodes = nodes == null ? new List<INode>() : nodes.ToList();
            ClipboardActionStyle = style;
        }

        /// <summary>
        /// Public and settable, so the UI can switch a drop between move and copy before it runs.
        /// </summary>
        public ClipboardActionStyle ClipboardActionStyle { get; set; }

        private string Operation
        {
            // Cut maps to "move" and every other style maps to "copy"; the result names both the
            // server endpoint and the resource keys.
            get { return ClipboardActionStyle == ClipboardActionStyle.Cut ? "move" : "copy"; }
        }

        public override bool CanExecute(object parameter)
        {
            return nodes.Count > 0 && destination != null && destination.IsFolder && destination.IsWritable && destination is NodeWrapper
                && (ClipboardActionStyle == ClipboardActionStyle.Copy ? Policy.IsAllowCopyAction : Policy.IsAllowMoveAction);
        }

        protected override void Run()
        {
            // The same destination path is sent with every node.
            var target = ((NodeWrapper)destination).Identity.Path;
            foreach (NodeWrapper node in nodes)
            {
                ProgressMessage = Text(Operation, "Progress", node.Title, destination.Title);
                // Nodes are sent one at a time. An exception stops the loop, so earlier nodes stay
                // moved or copied, and the refresh below is skipped.
                Channel(Operation, node, target);
            }
            // Cleared only after a Cut whose nodes equal the clipboard's, element by element and
            // in order. After a Copy, the clipboard stays and can be pasted again.
            if (ClipboardActionStyle == ClipboardActionStyle.Cut && store.Clipboard != null && store.Clipboard.Nodes.SequenceEqual(nodes))
                store.Clipboard = null;
            // The destination is always refreshed; after a move, the folders the nodes came from
            // are refreshed too.
            destination.Refresh();
            if (ClipboardActionStyle == ClipboardActionStyle.Cut)
                RefreshParentsOf(nodes);
        }

        protected override string Failure(string status)
        {
            // Uses the first node's title, or "" when there are no nodes.
            return Text(Operation, status, nodes.Count > 0 ? nodes[0].Title : "", destination.Title);
        }
    }

    internal class DeleteAction : UserActionBase, IActionRequiringMultiFileConfirmation
    {
        private readonly List<INode> nodes;

        public DeleteAction(DataStoreWrapper store, IEnumerable<INode> nodes) : base(store)
        {
            this.nodes = nodes.ToList();
        }

        public override IActionRequiringMultiFileConfirmation MultiFileConfimation
        {
            // Only two or more nodes ask for confirmation; deleting a single node runs at once.
            get { return nodes.Count > 1 ? this : null; }
        }

        public string Title { get { return "Delete"; } }
        /// <summary>
        /// With three nodes, for example, this reads "Delete 3 items", and InfoText lists their
        /// titles one per line.
        /// </summary>
        public string InfoTitle { get { return string.Format("Delete {0} items", nodes.Count); } }
        public string InfoText { get { return string.Join(Environment.NewLine, nodes.Select(n => n.Title)); } }
        public string Description { get { return string.Format("Are you sure you want to delete these {0} items?", nodes.Count); } }

        public override bool CanExecute(object parameter)
        {
            return nodes.Count > 0 && nodes.All(IsContent) && nodes.All(n => n.IsWritable) && Policy.IsAllowDeleteAction;
        }

        protected override void Run()
        {
            foreach (NodeWrapper node in nodes)
            {
                ProgressMessage = Text("delete", "Progress", node.Title);
                // Like the paste, a failure stops the loop after earlier deletions have been done,
                // and no parent is refreshed.
                Channel("delete", node);
            }
            RefreshParentsOf(nodes);
        }

        protected override string Failure(string status)
        {
            // CanExecute requires at least one node, so nodes[0] exists whenever the action ran.
            return Text("delete", status, nodes[0].Title);
        }
    }

    /// <summary>
    /// Renames a node, or creates a folder, with the name the user gives.
    /// </summary>
    internal class NameAction : UserActionBase, IActionRequiringName
    {
        /// <summary>
        /// The node to rename, or the folder that receives the new folder.
        /// </summary>
        private readonly INode node;
        private readonly bool createFolder;

        public NameAction(DataStoreWrapper store, INode node, bool createFolder) : base(store)
        {
            this.node = node;
            this.createFolder = createFolder;
            // Preset with the resource's default folder name, or with the node's current title,
            // for the user to edit.
            NewName = createFolder ? PortableCore.channelAction_createFolder_new_folder : node.Title;
        }

        public override IActionRequiringName NewNameInfo
        {
            // Never null, so Execute always raises the confirmation first, and the UI fills
            // NewName before the second call.
            get { return this; }
        }

        public string NewName { get; set; }

        public string NewNamePrompt
        {
            get
            {
                if (createFolder)
                    return PortableCore.channelAction_createFolder_prompt;
                return node.IsFolder ? PortableCore.channelAction_rename_SelectNewFolderName : PortableCore.channelAction_rename_SelectNewFileName;
            }
        }

        public string AffectsPath
        {
            // Null for nodes that are not NodeWrapper instances.
            get { return node is NodeWrapper ? ((NodeWrapper)node).Identity.Path : null; }
        }

        public string Title { get { return createFolder ? "New Folder" : "Rename"; } }
        public string InfoTitle { get { return createFolder || node.IsFolder ? PortableCore.channelAction_general_NewNameFolder : PortableCore.channelAction_general_NewNameFile; } }
        public string InfoText { get { return node.Title; } }

        public override bool CanExecute(object parameter)
        {
            // A new folder needs a writable NodeWrapper folder as its parent. IsContent is not
            // required here, so a folder of any kind qualifies.
            if (createFolder)
                return node is NodeWrapper && node.IsFolder && node.IsWritable && Policy.IsAllowCreateFolderAction;
            return IsContent(node) && node.IsWritable && Policy.IsAllowRenameAction;
        }

        protected override void Run()
        {
            if (createFolder)
            {
                ProgressMessage = Text("createFolder", "Progress", NewName);
                // The parent's tree and path are sent with the new name; refreshing the parent
                // afterwards shows the new child.
                Channel("createFolder", (NodeWrapper)node, null, NewName);
                node.Refresh();
            }
            else
            {
                // The progress text uses the old title, because the rename has not happened yet.
                ProgressMessage = Text("rename", "Progress", node.Title);
                Channel("rename", (NodeWrapper)node, null, NewName);
                // Refreshes the parent so that it shows the new name.
                RefreshParentsOf(new[] { node });
            }
        }

        protected override string Failure(string status)
        {
            return createFolder ? Text("createFolder", status, NewName) : Text("rename", status, node.Title);
        }
    }

    /// <summary>
    /// Asks the UI to do something with a node: raises one of the client's node events.
    /// </summary>
    internal class NodeEventAction : UserActionBase
    {
        private readonly INode node;
        private readonly string eventName;

        public NodeEventAction(DataStoreWrapper store, INode node, string eventName) : base(store)
        {
            this.node = node;
            this.eventName = eventName;
        }

        public override bool CanExecute(object parameter)
        {
            // Every event needs a file; "openExternally" also needs IsOpenInAllowed.
            return node != null && node.IsFile && (eventName != "openExternally" || node.IsOpenInAllowed);
        }

        protected override void Run()
        {
            // The event bus passes the node as the argument; this runs on the background task.
            store.Application.EventBus.Raise(eventName, node);
        }
    }

    /// <summary>
    /// E-mailing a document: allowed by the policy for files; records the view.
    /// </summary>
    internal class EmailAction : UserActionBase
    {
        private readonly INode node;

        public EmailAction(DataStoreWrapper store, INode node) : base(store)
        {
            this.node = node;
        }

        public override bool CanExecute(object parameter)
        {
            return node != null && node.IsFile && node.IsEmailAllowed;
        }

        protected override void Run()
        {
            // Only records the view, together with the policy's e-mail message; nothing is posted
            // to the server here.
            node.WasViewed(ViewedAction.NODE_VIEWED_WITH_EMAIL, Policy.EmailMessage);
        }
    }

    /// <summary>
    /// Drags nodes out: the nodes go on the drag data, with their titles as text for other programs.
    /// </summary>
    internal class DragAction : UserActionBase
    {
        private readonly List<INode> nodes;

        public DragAction(DataStoreWrapper store, IEnumerable<INode> nodes) : base(store)
        {
            this.nodes = nodes.ToList();
        }

        public override bool CanExecute(object parameter)
        {
            // Either permission is enough, because the choice between move and copy is made at the
            // drop.
            return nodes.Count > 0 && nodes.All(IsContent) && (Policy.IsAllowCopyAction || Policy.IsAllowMoveAction);
        }

        protected override void Run()
        {
            // The nodes are kept on the store before the drag itself is posted to the UI.
            store.Dragged = nodes;
            store.Application.Post(() => NodeDragData.StartDrag(nodes));
        }
    }

    /// <summary>
    /// A drop onto a folder: files from outside are added to it; dragged nodes are moved or
    /// copied into it.
    /// </summary>
    internal class DropAction : PasteAction
    {
        /// <summary>
        /// A separate copy of the destination, because the one in PasteAction is private.
        /// </summary>
        private readonly INode destination;
        private readonly List<string> files;

        public DropAction(DataStoreWrapper store, INode destination, List<INode> dragged, List<string> files, ClipboardActionStyle style)
            : base(store, destination, dragged, style)
        {
            this.destination = destination;
            this.files = files ?? new List<string>();
        }

        /// <summary>
        /// Only drops expose this, so the UI can set ClipboardActionStyle; PasteAction itself
        /// returns null.
        /// </summary>
        public override IActionWithSettableClipboardActionStyle SettableClipboardActionStyle
        {
            get { return this; }
        }

        public override bool CanExecute(object parameter)
        {
            // Files from outside need only a writable NodeWrapper folder; no policy permission is
            // checked for them.
            if (files.Count > 0)
                return destination != null && destination.IsFolder && destination.IsWritable && destination is NodeWrapper;
            return base.CanExecute(parameter);
        }

        protected override void Run()
        {
            // Without files, the dragged nodes go through PasteAction's move or copy.
            if (files.Count == 0)
            {
                base.Run();
                return;
            }
            // When files are present, only the files are added: dragged nodes in the same drop are
            // not sent, and the destination is not refreshed.
            foreach (var file in files)
            {
                ProgressMessage = Text("copy", "Progress", Path.GetFileName(file), destination.Title);
                // Cut moves each file into the folder, and any other style copies it.
                destination.AddFile(file, ClipboardActionStyle == ClipboardActionStyle.Cut ? CopyMode.Move : CopyMode.Copy);
            }
        }
    }
}
