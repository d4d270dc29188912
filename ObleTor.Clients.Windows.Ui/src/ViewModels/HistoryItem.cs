using System.Linq;
using System.Linq.Expressions;
using ObleTor.Clients.Windows.Util;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Helpers;

namespace ObleTor.Clients.Windows.Ui.ViewModels {
	/// <summary>
	/// Represents items in the history of selected nodes. This is information which is required to restore a certain 
	/// selecteion in a node tree.
	/// It contains a list of nodes which contains all ancestors to a selected node, starting from a root node, the selected
	/// node as the last item.
	/// In order to detect deletions of nodes, the property SelectedNode is observed for a deleted node.
	/// </summary>
	class HistoryItem {

		private PropertyObserver<INode> selectedNodeObserver;

		public NodePath NodePath {
			get;
			private set;
		}

		public INode SelectedNode {
			get;
			set;
		}

		/// <summary>
		/// The root of the node search whose results the path shows.
		/// </summary>
		public INode SearchRoot {
			get;
			set;
		}

		public HistoryItem(NodePath nodePath, INode selectedNode) {
			// create a copy of the given node path, so that the creator is able to use the node path
			// without any restrictions
			NodePath = new NodePath(nodePath, true);
			SelectedNode = selectedNode;
			UpdateSelectedItemObserver();
		}

		public HistoryItem(HistoryItem item) {
			// create a copy of the given node path, so that the creator is able to use the node path
			// without any restrictions
			NodePath = new NodePath(item.NodePath, true);
			// The copy refers to the same node but gets its own observer, so each item drops it
			// independently.
			SelectedNode = item.SelectedNode;
			SearchRoot = item.SearchRoot;
			UpdateSelectedItemObserver();
		}

		/// <summary>
		/// Unregisters from the previous node first so its deletion no longer clears this item.
		/// </summary>
		private void UpdateSelectedItemObserver() {
			if (selectedNodeObserver != null) {
				selectedNodeObserver.UnregisterHandler(x => x.IsDeleted);
			}
			if (SelectedNode != null) {
				selectedNodeObserver = new PropertyObserver<INode>(SelectedNode)
					.RegisterHandler(x => x.IsDeleted, OnSelectedNodeIsDeletedChanged);
			}
		}

		private void OnSelectedNodeIsDeletedChanged(INode obj) {
			// Runs on any IsDeleted change, so the selection is dropped only once the node is
			// deleted; an already cleared selection is left alone.
			if (SelectedNode != null && SelectedNode.IsDeleted) {
				SelectedNode = null;
			}
		}

		public void Clear() {
			NodePath.Clear();
			SelectedNode = null;
		}

		public override string ToString() {
			return string.Format("Path {0} Selected {1}", NodePath, SelectedNode);
		}

	}
}
