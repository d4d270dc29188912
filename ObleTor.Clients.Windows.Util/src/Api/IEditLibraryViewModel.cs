using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ObleTor.Clients.Windows.Util.Api
{
    /// <summary>
    /// View Model for EditLibrary view
    /// </summary>
    public interface IEditLibraryViewModel: INotifyPropertyChanged, IDisposable
    {
        ILibrary Library { get; }
        INodeList LibraryContents { get; }

        string SaveButtonContent { get; }

        bool HasPendingChanges { get; }
        bool IsSaveButtonEnabled { get; }


        event EventHandler NodeSizeChanged;

        event EventHandler AddNodeToLibrarySuccess;
        event EventHandler<AddNodeToLibraryFailureEventArgs> AddNodeToLibraryFailure;
          
        event EventHandler<SaveLibrarySuccessEventArgs> SaveLibrarySuccess;
        event EventHandler<SaveLibraryFailureEventArgs> SaveLibraryFailure;
          
        event EventHandler DeleteLibrarySuccess;
        event EventHandler<DeleteLibraryFailureEventArgs> DeleteLibraryFailure;

        
        /// <summary>
        /// Copy user action node
        /// </summary>
        INode LibraryActionNode { get; }

        /// <summary>
        /// True by default, set to false when user has no right to change library like when he is not in the allowed group for modification
        /// </summary>
        bool IsEditable { get; }

        /// <summary>
        /// Outcome comes through SaveLibrarySuccess or SaveLibraryFailure, not a return value.
        /// </summary>
        void SaveLibrary();

        /// <summary>
        /// Redeclared with new, so this event hides the one from INotifyPropertyChanged and
        /// subscribers must go through this interface.
        /// </summary>
        new event PropertyChangedEventHandler PropertyChanged;

        void AddLibraryChannelNode(INode node);

        /// <summary>
        /// Takes a position in LibraryContents, unlike AddLibraryChannelNode, which takes the node.
        /// </summary>
        void RemoveLibraryChannelNode(int index);

        /// <summary>
        /// Outcome comes through DeleteLibrarySuccess or DeleteLibraryFailure.
        /// </summary>
        void DeleteLibrary();

        /// <summary>
        /// Returns users and groups that match the filter, for building Shares.
        /// </summary>
        IList<IUserOrGroup> GetFilteredUserList(string filter);

        /// <summary>
        /// Redeclared with new, hiding IDisposable.Dispose in the same way.
        /// </summary>
        new void Dispose();
    }
}
