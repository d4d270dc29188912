/*
 * Presents a fixed folder node that marks the browse root, whose only live data is the child list
 * handed to the constructor. Children returns that list as given. The other members return
 * constants: empty strings, false flags, zero, null, or fresh empty objects. Nothing in the class
 * changes after construction, so every read gives the same answer.
 */
using System;
using System.Collections.Generic;
using ObleTor.Clients.Windows.Util.Api;

namespace ObleTor.Clients.Windows.Util.Api {
	public class NodeFacade : INode, IHasLoadingInfo, System.ComponentModel.INotifyPropertyChanged {
		/// <summary>
		/// Holds the exact list passed to the constructor; Children returns this same reference, so
		/// changes made through either are shared.
		/// </summary>
		public INodeList NodeList;

		public NodeFacade(INodeList nodeList) {
			NodeList = nodeList;
		}

		/// <summary>
		/// Nothing in this class raises Checkedout or PropertyChanged, so handlers attached here
		/// are never called by it.
		/// </summary>
		public event NodeCheckedoutDelegate Checkedout;

		public void AddFile(string path, CopyMode mode) {
			throw new NotImplementedException();
		}

		public string ChannelPath
		{
			get { return ""; }
		}
		public NodePath ChannelNodePath
		{
			// Builds a new empty NodePath on every read, with deletion observers enabled, so two
			// reads never return the same instance.
			get { return new NodePath(true); }
		}
		public string ContentType
		{
			get { return ""; }
		}

		public void CheckoutDocument() {
		}

		public string TypeDisplay
		{
			get { return ""; }
		}

		public INodeList Children
		{
			get { return NodeList; }
		}

		public string FileExtension
		{
			get { return ""; }
		}

		public string GetFileName() {
			return "";
		}

		public string GetFileName(string baseDir, bool includeParent) {
			throw new NotImplementedException();
		}

		public string IconResourceName
		{
			get { return ""; }
		}
		public bool IsBrowseLibrariesGroup
		{
			get { return false; }
		}
		public bool IsBrowseLibrariesRoot
		{
			get { return false; }
		}
		public bool IsBrowseLibrary
		{
			get { return false; }
		}
		/// <summary>
		/// IsBrowseRoot and IsFolder are the only flags here that return true; all the other Is…
		/// flags are false.
		/// </summary>
		public bool IsBrowseRoot
		{
			get { return true; }
		}
		public bool IsContent
		{
			get { return false; }
		}
		public bool IsRecents
		{
			get { return false; }
		}
		public bool IsBrowseSourceLocationsRoot
		{
			get { return false; }
		}
		public bool IsDeleted
		{
			get { return false; }
		}
		public bool IsFile
		{
			get { return false; }
		}
		public bool IsFolder
		{
			get { return true; }
		}
		public bool IsLibrary
		{
			get { return false; }
		}
		public bool IsLibraryRoot
		{
			get { return false; }
		}
		public bool IsOpenInAllowed
		{
			get { return false; }
		}
		public bool IsLinksAllowed
		{
			get { return false; }
		}
		public bool IsEmailAllowed
		{
			get { return false; }
		}
		public bool IsSearchNode
		{
			get { return false; }
		}
		public bool IsWritable
		{
			get { return false; }
		}
		public DateTime? LastModifiedTime
		{
			get { return default(DateTime?); }
		}
		public DateTime? DownloadedTime
		{
			get { return default(DateTime?); }
		}
		public IList<IMetadataProperty> MetaData
		{
			// A fresh empty list is made on each read, so items added to the returned list are
			// lost on the next read.
			get { return new List<IMetadataProperty>(); }
		}
		public INodeData NodeData
		{
			get { return null; }
		}

		/// <summary>
		/// With no parent, a NodePath built upward from this node, with this node as the bottom,
		/// stops here and holds only this node.
		/// </summary>
		public INode Parent
		{
			get { return null; }
		}

		public INode Search(string text) {
			throw new NotImplementedException();
		}

		public INode SearchLocal(string text) {
			throw new NotImplementedException();
		}

		public INode SearchServer(string text) {
			throw new NotImplementedException();
		}

		public SearchType SearchType
		{
			get { throw new NotImplementedException(); }
		}

		public INode Self
		{
			get { throw new NotImplementedException(); }
		}

		public bool ShowsChildrenInMenu
		{
			get { throw new NotImplementedException(); }
		}

		public long Size
		{
			get { return 0; }
		}

		public string SupplementaryText
		{
			get { return ""; }
		}
		public string Title
		{
			get { return ""; }
		}
		public string TypeDescription
		{
			get { return ""; }
		}
		public void WasViewed(ViewedAction viewAct, string message) {
			throw new NotImplementedException();
		}
		public void Refresh() {
		}
		public ILoadingInfo LoadingInfo
		{
			get { return null; }
		}
		public INode Library
		{
			get { return null; }
		}

		public long? LibraryId
		{
			get { return null; }
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
	}
}
