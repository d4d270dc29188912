/*
 * A hand-built INode tree. AddChild links a child to its parent and to its parent's list, and
 * Delete flags the node and notifies bindings. Every other member returns a fixed, folder-like
 * value or does nothing. Title stands in for the channel path, the file name and the display text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ObleTor.Clients.Windows.Util.Api;

namespace ObleTor.Clients.Windows.Ui.Stubs
{
	/// <summary>
	/// A node for design data and tests: a titled folder whose children are added by hand and
	/// which can be deleted.
	/// </summary>
	public class NodeStub : INode
	{
		/// <summary>
		/// Backs Children; nodes enter it only through AddChild.
		/// </summary>
		private readonly NodeStubList children = new NodeStubList();

		public event NodeCheckedoutDelegate Checkedout;
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Setting Title raises no PropertyChanged, so bound views don't refresh on a rename.
		/// </summary>
		public string Title { get; set; }
		public INode Parent { get; private set; }
		public bool IsDeleted { get; private set; }
		public INodeList Children { get { return children; } }

		public void AddChild(NodeStub child)
		{
			// Parent is set before the child joins the list. A child added twice stays in both
			// lists, with the last parent.
			child.Parent = this;
			children.Add(child);
		}

		public void Delete()
		{
			IsDeleted = true;
			// The only change notification the stub raises.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsDeleted"));
		}

		public ILoadingInfo LoadingInfo { get { return null; } }
		public string ChannelPath { get { return Title; } }
		/// <summary>
		/// Builds a new NodePath on this node on each call.
		/// </summary>
		public NodePath ChannelNodePath { get { return new NodePath(this, null, false); } }
		public string ContentType { get { return null; } }
		public string TypeDisplay { get { return "Folder"; } }
		public string FileExtension { get { return null; } }
		public string IconResourceName { get { return null; } }
		public bool IsBrowseLibrariesGroup { get { return false; } }
		public bool IsBrowseLibrariesRoot { get { return false; } }
		public bool IsBrowseLibrary { get { return false; } }
		public bool IsBrowseRoot { get { return false; } }
		public bool IsContent { get { return false; } }
		public bool IsRecents { get { return false; } }
		public bool IsBrowseSourceLocationsRoot { get { return false; } }
		public bool IsFile { get { return false; } }
		public bool IsFolder { get { return true; } }
		public bool IsLibrary { get { return false; } }
		public bool IsLibraryRoot { get { return false; } }
		public bool IsOpenInAllowed { get { return false; } }
		public bool IsLinksAllowed { get { return false; } }
		public bool IsEmailAllowed { get { return false; } }
		public bool IsSearchNode { get { return false; } }
		public bool IsWritable { get { return false; } }
		public DateTime? LastModifiedTime { get { return null; } }
		public DateTime? DownloadedTime { get { return null; } }
		public IList<IMetadataProperty> MetaData { get { return null; } }
		public INodeData NodeData { get { return null; } }
		public SearchType SearchType { get { return SearchType.NotSpecified; } }
		public INode Self { get { return this; } }
		/// <summary>
		/// False, so MenuChildrenConverter gives no menu children for a stub.
		/// </summary>
		public bool ShowsChildrenInMenu { get { return false; } }
		public long Size { get { return 0; } }
		public string SupplementaryText { get { return null; } }
		public string TypeDescription { get { return "Folder"; } }
		public INode Library { get { return null; } }
		public long? LibraryId { get { return null; } }

		/// <summary>
		/// Does nothing; the stub takes no files.
		/// </summary>
		public void AddFile(string path, CopyMode mode) { }
		/// <summary>
		/// Raises Checkedout with null rather than a node.
		/// </summary>
		public void CheckoutDocument() { Checkedout?.Invoke(null); }
		public string GetFileName() { return Title; }
		/// <summary>
		/// includeParent is ignored: a base of "out" with the Title "Docs" gives "out\Docs".
		/// </summary>
		public string GetFileName(string baseDir, bool includeParent) { return System.IO.Path.Combine(baseDir, Title); }
		public INode Search(string text) { return null; }
		public INode SearchLocal(string text) { return null; }
		public INode SearchServer(string text) { return null; }
		public void WasViewed(ViewedAction viewAct, string message) { }
		public void Refresh() { }

		/// <summary>
		/// Lets lists and design data show the Title.
		/// </summary>
		public override string ToString()
		{
			return Title;
		}
	}
}
