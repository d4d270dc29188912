using System;
using System.Collections.Generic;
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
        public DataStoreWrapper(ApplicationWindows application) : base(application)
        {
        }

        internal NodePath ResolvePath(string path) { throw new NotImplementedException("Core: browsing the node tree"); }
        public virtual INode RootNode { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual INode BrowseSourceLocationsRoot { get { throw new NotImplementedException("Core: browsing the node tree"); } }
        public virtual ISyncStatus SyncStatus { get { throw new NotImplementedException("Core: libraries, links and sync"); } }
        public virtual IDeviceLibraries DeviceLibraries { get { throw new NotImplementedException("Core: libraries, links and sync"); } }
        public virtual IEnumerable<IEditableDocument> UnattachedDocuments { get { throw new NotImplementedException("Core: documents"); } }
        public virtual long DocumentEditCount { get { throw new NotImplementedException("Core: documents"); } }
        public virtual void CleanupAllDocuments() { throw new NotImplementedException("Core: documents"); }
        public virtual IEditLibraryViewModel CreateEditLibraryViewModel(IDeviceLibrary library) { throw new NotImplementedException("Core: libraries, links and sync"); }
        public virtual IEditLibraryViewModel CreateEditLibraryViewModel() { throw new NotImplementedException("Core: libraries, links and sync"); }
        public virtual IUserAction CreateCutCopyAction(IEnumerable<INode> nodes, ClipboardActionStyle style) { throw new NotImplementedException("Core: user actions"); }
        public virtual IUserAction CreateDeleteAction(IEnumerable<INode> nodes) { throw new NotImplementedException("Core: user actions"); }
        public virtual IUserAction CreateDragAction(IEnumerable<INode> nodes) { throw new NotImplementedException("Core: user actions"); }
        public virtual IUserAction CreateDropAction(INode node, IDataObject dropData, ClipboardActionStyle selectedClipboardActionStyle) { throw new NotImplementedException("Core: user actions"); }
        public virtual IUserAction CreateNewFolderAction(INode parent) { throw new NotImplementedException("Core: user actions"); }
        public virtual IUserAction CreateOpenExternallyAction(INode node) { throw new NotImplementedException("Core: user actions"); }
        public virtual IUserAction CreateEmailAction(INode node) { throw new NotImplementedException("Core: user actions"); }
        public virtual IUserAction CreatePasteAction(INode destination) { throw new NotImplementedException("Core: user actions"); }
        public virtual IUserAction CreatePreviewAction(INode node) { throw new NotImplementedException("Core: user actions"); }
        public virtual IUserAction CreateRenameAction(INode node) { throw new NotImplementedException("Core: user actions"); }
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
