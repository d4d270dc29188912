/*
 * Keeps an ordered chain of nodes, running from Top at index 0 down to Bottom at the end, and
 * reports each change through INotifyCollectionChanged and INotifyPropertyChanged. Constructors
 * fill the chain by copying another path, adding one child, or walking Parent links up from a
 * bottom node. When deletion tracking is enabled, each node gets a PropertyObserver on IsDeleted.
 * If a node turns deleted, the path is cut back by popping from the bottom. Push and Pop keep the
 * observer dictionary in step with the list, and Clear, Top and Update rebuild it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using NLog;
using ObleTor.Clients.Windows.Util.CollectionChangedEvents;
using System.Linq.Expressions;
using ObleTor.Clients.Windows.Util.Helpers;
using ObleTor.Clients.Windows.Util.Extensions;
using System.Collections.Specialized;
using System.ComponentModel;

namespace ObleTor.Clients.Windows.Util.Api {
	public class NodePath : INotifyPropertyChanged, INotifyCollectionChanged, IEnumerable<INode> {
		private List<INode> list;
		/// <summary>
		/// Stays null when the path is built with updateIfNodesDeleted false; every observer helper
		/// then returns at once, so deletions are ignored.
		/// </summary>
		private Dictionary<INode, PropertyObserver<INode>> nodeDeletionObservers;
		private static Logger logger = LogManager.GetCurrentClassLogger();

		public event NotifyCollectionChangedEventHandler CollectionChanged;
		public event PropertyChangedEventHandler PropertyChanged;

		public NodePath(bool updateIfNodesDeleted = true) {
			list = new List<INode>();

			if (updateIfNodesDeleted)
				ConfigureNodeIsDeletedObservers();
		}
		public NodePath(INode node, bool updateIfNodesDeleted = true) {
			list = new List<INode>();

			list.Add(node);

			if (updateIfNodesDeleted)
				ConfigureNodeIsDeletedObservers();
		}
		/// <summary>
		/// Walks Parent links from bottom upward, inserting each node at the front; e.g. C→B→A with
		/// top A gives [A, B, C]. If top is null or not an ancestor, the walk runs to the root.
		/// This fills the list directly, so no events are raised.
		/// </summary>
		public NodePath(INode bottom, INode top, bool updateIfNodesDeleted = true) {
			list = new List<INode>();

			var node = bottom;

			while (node != null && node != top) {
				list.Insert(0, node);
				node = node.Parent;
			}
			if (node != null) {
				list.Insert(0, node);
			}

			if (updateIfNodesDeleted)
				ConfigureNodeIsDeletedObservers();
		}
		public NodePath(NodePath nodePath, bool updateIfNodesDeleted = true) {
			list = nodePath != null ? new List<INode>(nodePath.list) : new List<INode>();

			if (updateIfNodesDeleted)
				ConfigureNodeIsDeletedObservers();
		}
		/// <summary>
		/// Push runs while nodeDeletionObservers is still null, so it adds no observer;
		/// ConfigureNodeIsDeletedObservers then registers one for every node, including the child.
		/// </summary>
		public NodePath(NodePath nodePath, INode child, bool updateIfNodesDeleted = true) {
			list = nodePath != null ? new List<INode>(nodePath.list) : new List<INode>();

			Push(child);

			if (updateIfNodesDeleted)
				ConfigureNodeIsDeletedObservers();
		}

		private void ConfigureNodeIsDeletedObservers() {
			nodeDeletionObservers = new Dictionary<INode, PropertyObserver<INode>>();

			UpdateNodeIsDeleteObservers();
		}
		/// <summary>
		/// Unregisters and drops all existing observers, then registers one per current list entry,
		/// so the dictionary matches the list after any bulk change.
		/// </summary>
		private void UpdateNodeIsDeleteObservers() {
			if (nodeDeletionObservers == null)
				return;

			foreach (var observer in nodeDeletionObservers.Values) {
				observer.UnregisterHandler(n => n.IsDeleted);
			}
			nodeDeletionObservers.Clear();

			foreach (var node in list) {
				AddNodeIsDeletedObserver(node);
			}
		}
		private void AddNodeIsDeletedObserver(INode node) {
			if (nodeDeletionObservers == null)
				return;

			var observer = new PropertyObserver<INode>(node);
			observer.RegisterHandler(n => n.IsDeleted, OnNodeIsDeletedChanged);
			// Keyed by node, so each node has at most one observer; Dictionary.Add throws if the
			// same node is already a key.
			nodeDeletionObservers.Add(node, observer);

			logger.Trace("Now listening for IsDeleted on {0}", node);
		}
		private void RemoveNodeIsDeletedObserver(INode node) {
			if (nodeDeletionObservers == null)
				return;

			if (nodeDeletionObservers.ContainsKey(node)) {
				nodeDeletionObservers[node].UnregisterHandler(n => n.IsDeleted);
				nodeDeletionObservers.Remove(node);

				logger.Trace("Nolonger listening for IsDeleted on {0}", node);
			}
		}
		/// <summary>
		/// Cuts the path at the first occurrence of the deleted node; e.g. [A, B, C, D] with B
		/// deleted gives index 1, so D, C and B are popped, leaving [A]. Each pop raises its own
		/// events.
		/// </summary>
		private void OnNodeIsDeletedChanged(INode node) {
			if (node.IsDeleted) {
				int index = list.IndexOf(node);
				if (index >= 0) {
					logger.Trace("Node {0} at position {1} in path {2} has been deleted, truncating path", node, index, list);

					while (Count > index) {
						logger.Trace("Popping {0}", Bottom);
						Pop();
					}
				}
			}
		}

		/// <summary>
		/// Sends one Reset instead of per-item Removes, then raises all four derived properties,
		/// since any of them may have changed.
		/// </summary>
		public void Clear() {
			list.Clear();
			UpdateNodeIsDeleteObservers();

			if (CollectionChanged != null)
				CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

			PropertyChanged.Raise(this, x => x.Count);
			PropertyChanged.Raise(this, x => x.Top);
			PropertyChanged.Raise(this, x => x.Bottom);
			PropertyChanged.Raise(this, x => x.IsEmpty);
		}
		
		public int Count { get { return list.Count; } }

		public int IndexOf(INode node) {
			return list.IndexOf(node);
		}

		public INode Top
		{
			get
			{
				return this.FirstOrDefault();
			}
			set
			{
				// Clear already rebuilds observers for an empty list and Push adds one for value;
				// the extra rebuild below re-registers from the final list.
				Clear();
				Push(value);
				UpdateNodeIsDeleteObservers();
			}
		}
		public INode Bottom
		{
			get
			{
				return list.LastOrDefault();
			}
		}

		/// <summary>
		/// Removes the last entry, the bottom. Top and IsEmpty change only when the list becomes
		/// empty, so they are raised only then; the Remove event carries the old index.
		/// </summary>
		public INode Pop() {
			int index = list.Count - 1;

			var result = list[index];
			list.RemoveAt(index);
			RemoveNodeIsDeletedObserver(result);

			PropertyChanged.Raise(this, x => x.Count);
			if (list.Count == 0) {
				PropertyChanged.Raise(this, x => x.Top);
				PropertyChanged.Raise(this, x => x.IsEmpty);
			}
			PropertyChanged.Raise(this, x => x.Bottom);

			if (CollectionChanged != null)
				CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, result, index));

			return result;
		}
		public void Push(INode node) {
			list.Add(node);
			AddNodeIsDeletedObserver(node);

			PropertyChanged.Raise(this, x => x.Count);
			// A count of 1 means the list was empty, so Top and IsEmpty have just changed; the Add
			// event carries no index.
			if (list.Count == 1) {
				PropertyChanged.Raise(this, x => x.Top);
				PropertyChanged.Raise(this, x => x.IsEmpty);
			}
			PropertyChanged.Raise(this, x => x.Bottom);

			if (CollectionChanged != null)
				CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, node));
		}
		private void Insert(int index, INode node) {
			list.Insert(index, node);
			AddNodeIsDeletedObserver(node);

			PropertyChanged.Raise(this, x => x.Count);
			if (Count == 1)
				PropertyChanged.Raise(this, x => x.IsEmpty);
			if (index == 0)
				PropertyChanged.Raise(this, x => x.Top);
			if (index == list.Count - 1)
				PropertyChanged.Raise(this, x => x.Bottom);

			if (CollectionChanged != null)
				CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, node));
		}
		public bool IsEmpty {
			get {
				return !list.Any();
			}
		}

		public virtual INode this[int i] {
			get { return list[i]; }
		}

		/// <summary>
		/// Raises one CollectionChanged per change that the calculator reports between this list
		/// and path's list. The summary properties and observers are refreshed only if at least one
		/// change was reported.
		/// </summary>
		public void Update(NodePath path) {
			var changes = new CollectionChangedEventCalculator<INode>().TransformTo(this.list, path.list);

			bool changed = false;
			foreach (var change in changes) {
				changed = true;
				var args = change.ToEventArgs();
				if (CollectionChanged != null)
					CollectionChanged(this, args);
			}

			if (changed) {
				PropertyChanged.Raise(this, x => x.Count);
				PropertyChanged.Raise(this, x => x.Top);
				PropertyChanged.Raise(this, x => x.Bottom);
				PropertyChanged.Raise(this, x => x.IsEmpty);
				UpdateNodeIsDeleteObservers();
			}
		}

		/// <summary>
		/// Public non-generic enumerator reading by index; the generic IEnumerable&lt;INode&gt;
		/// version below is the one LINQ calls such as FirstOrDefault in Top use.
		/// </summary>
		public IEnumerator GetEnumerator() {
			for (int i = 0; i < list.Count; i++) {
				yield return list[i];
			}
		}
		IEnumerator<INode> IEnumerable<INode>.GetEnumerator() {
			return new ListBaseCollectionEnumerator(list.GetEnumerator());
		}

		public override string ToString() {
			// Joins each node's ToString with " / " from Top to Bottom, e.g. "A / B / C".
			return string.Join(" / ", this);
		}

		#region ListBaseCollectionEnumerator

		/// <summary>
		/// Wraps a non-generic enumerator as IEnumerator&lt;INode&gt; by casting Current; Dispose
		/// has nothing to release.
		/// </summary>
		class ListBaseCollectionEnumerator : IEnumerator<INode> {
			private IEnumerator _Enumerator;

			public ListBaseCollectionEnumerator(IEnumerator enumerator) {
				_Enumerator = enumerator;
			}
			public INode Current {
				get { return (INode)_Enumerator.Current; }
			}
			object IEnumerator.Current {
				get { return _Enumerator.Current; }
			}
			public bool MoveNext() {
				return _Enumerator.MoveNext();
			}
			public void Reset() {
				_Enumerator.Reset();
			}
			public void Dispose() {
			}
		}

		#endregion
	}
}
