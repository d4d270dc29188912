/*
 * Declares the data store contract that UI code binds to, and it raises property change
 * notifications. It exposes the node trees, device libraries, sync status and document edit state.
 * Its factory methods turn nodes and UI inputs into user action objects.
 */
using ObleTor.Clients.Windows.Util.Api.UserActions;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace ObleTor.Clients.Windows.Util.Api
{
    public interface IDataStore : INotifyPropertyChanged
    {
        IDeviceLibraries DeviceLibraries { get; }

        IEditLibraryViewModel CreateEditLibraryViewModel(IDeviceLibrary library);
        /// <summary>
        /// The parameterless overload takes no existing library to edit.
        /// </summary>
        IEditLibraryViewModel CreateEditLibraryViewModel();

        INode RootNode { get; }
        INode BrowseSourceLocationsRoot { get; }

        ISyncStatus SyncStatus { get; }

        IEnumerable<IEditableDocument> UnattachedDocuments { get; }
        long DocumentEditCount { get; }
        void CleanupAllDocuments();

        IUserAction CreateCutCopyAction(IEnumerable<INode> nodes, ClipboardActionStyle style);
        IUserAction CreateDeleteAction(IEnumerable<INode> nodes);
        IUserAction CreateDragAction(IEnumerable<INode> nodes);
        /// <summary>
        /// Receives the raw WPF data object from the drop event, plus the clipboard style selected
        /// for it.
        /// </summary>
        IUserAction CreateDropAction(INode node, IDataObject dropData, ClipboardActionStyle selectedClipboardActionStyle);
        IUserAction CreateNewFolderAction(INode parent);
        IUserAction CreateOpenExternallyAction(INode node);
        IUserAction CreateEmailAction(INode node);
        IUserAction CreatePasteAction(INode destination);
        IUserAction CreatePreviewAction(INode node);
        IUserAction CreateRenameAction(INode node);

        IUserAction CreateLinkUserAction(INode node);
        /// <summary>
        /// Unlike CreateLinkUserAction, this returns an ICreateLinkAction, which also exposes link
        /// options, the resulting link and an error message.
        /// </summary>
        ICreateLinkAction CreateLinkAction(INode node);
        /// <summary>
        /// The library is passed as both its numeric ID and its name.
        /// </summary>
        IUserAction CreateAddToLibraryAction(INode node, long libraryID, string libraryName);
        IUserAction CreateRemoveFromLibraryAction(INode node, long libraryID, string libraryName);
    }
}
