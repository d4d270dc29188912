using System;
using System.Collections.Generic;
using ObleTor.Clients.Windows.Util.Api;

namespace ObleTor.Clients.Windows.Wrappers
{
    partial class NodeWrapper
    {
        public virtual string ChannelPath { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual NodePath ChannelNodePath { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual string ContentType { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual string TypeDisplay { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual INodeList Children { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual string FileExtension { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual string IconResourceName { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual bool IsBrowseLibrariesGroup { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual bool IsBrowseLibrariesRoot { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual bool IsBrowseLibrary { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual bool IsBrowseRoot { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual bool IsContent { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual bool IsRecents { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual bool IsBrowseSourceLocationsRoot { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual bool IsFile { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual bool IsFolder { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual bool IsLibrary { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual bool IsLibraryRoot { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual bool IsOpenInAllowed { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual bool IsLinksAllowed { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual bool IsEmailAllowed { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual bool IsSearchNode { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual bool IsWritable { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual DateTime? LastModifiedTime { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual DateTime? DownloadedTime { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual IList<IMetadataProperty> MetaData { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual INodeData NodeData { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual INode Parent { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual SearchType SearchType { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual bool ShowsChildrenInMenu { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual long Size { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual string SupplementaryText { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual string Title { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual string TypeDescription { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual INode Library { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual long? LibraryId { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual void AddFile(string path, CopyMode mode) { throw new NotImplementedException("Core: user actions"); }
        public virtual void CheckoutDocument() { throw new NotImplementedException("Core: documents"); }
        public virtual string GetFileName() { throw new NotImplementedException("Core: documents"); }
        public virtual string GetFileName(string baseDir, bool includeParent) { throw new NotImplementedException("Core: documents"); }
        public virtual INode Search(string text) { throw new NotImplementedException("Core: browsing the node tree"); }
        public virtual INode SearchLocal(string text) { throw new NotImplementedException("Core: browsing the node tree"); }
        public virtual INode SearchServer(string text) { throw new NotImplementedException("Core: browsing the node tree"); }
        public virtual void WasViewed(ViewedAction viewAct, string message) { throw new NotImplementedException("Core: documents"); }
        public virtual void Refresh() { throw new NotImplementedException("Core: browsing the node tree"); }
        private void ReleaseUnmanagedResources() { }
    }

    internal class NodeResource : IDisposable
    {
        public void Dispose() { }
    }

    internal class NodeIdentity : IDisposable
    {
        public void Dispose() { }
    }

    internal enum NodeAvailablility
    {
        Available,
        Deleted,
        LoggedOut,
        NotAvailable
    }

    internal class NodeListWrapper
    {
        public void Refresh() { throw new NotImplementedException("Core: browsing the node tree"); }
    }
}
