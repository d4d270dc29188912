namespace ObleTor.Clients.Windows.Util.Api
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Delegate for handling the <see cref="INode.Checkedout"/> event.
    /// </summary>
    /// <param name="editableDocument">The result of the check-out operation.</param>
    public delegate void NodeCheckedoutDelegate(IEditableDocument editableDocument);

    /// <summary>
    /// Extends IHasLoadingInfo and INotifyPropertyChanged, so a node's values may be read before
    /// loading finishes and can change afterwards; bind to them or listen for PropertyChanged
    /// rather than reading once.
    /// </summary>
    public interface INode : IHasLoadingInfo, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when <see cref="CheckoutDocument"/> completes.
        /// </summary>
        event NodeCheckedoutDelegate Checkedout;

        /// <summary>
        /// Adds a file to the node. The path should be on the local file system.
        /// The file will be copied or moved according to <paramref name="mode"/>.
        /// </summary>
        /// <param name="path">Local path to the file to add.</param>
        /// <param name="mode">Indicates whether the file should be copied or moved.</param>
        void AddFile(string path, CopyMode mode);

        /// <summary>
        /// Computes the full 'channel' path to the node. Includes all the parent library names.
        /// </summary>
        string ChannelPath { get; }

        /// <summary>
        /// Similar to <see cref="ChannelPath"/>, but returns the same thing currently as a node path.
        /// </summary>
        NodePath ChannelNodePath { get; }

        /// <summary>
        /// Some sort of code as to the content type or format.
        /// </summary>
        string ContentType { get; }

        /// <summary>
        /// Initiates checking out of the document for editing.
        /// This is an can be asynchronous operation. Use <see cref="Checkedout"/> to register for completion.
        /// </summary>
        void CheckoutDocument();

        /// <summary>
        /// Some partly-human-readable indication of the content type.
        /// </summary>
        string TypeDisplay { get; }

        /// <summary>
        /// If this is an expandable node, returns an INodeList of the children of this node.  Otherwise, returns null.
        /// </summary>
        INodeList Children { get; }

        /// <summary>
        /// Returns the file extension of the file portion, if there is one.  Mainly used to figure out
        /// which icon set to use for files with weird, non-standard extensions.
        /// </summary>
        string FileExtension { get; }

        /// <summary>
        /// Computes the simple file name of this node.
        /// </summary>
        string GetFileName();

        /// <summary>
        /// Computes the file name this node should be saved under if it is to be saved under a directory <paramref name="baseDir"/>.
        /// </summary>
        /// <param name="baseDir">The name of the directory in which to save the node.</param>
        string GetFileName(string baseDir, bool includeParent);

        /// <summary>
        /// Resource name used for the node's icon; FileExtension exists to help choose icons for
        /// unusual extensions.
        /// </summary>
        string IconResourceName { get; }

        /// <summary>True if this is the Browse Libraries node</summary>
        bool IsBrowseLibrariesGroup { get; }

        /// <summary>True if this is the root of the Browse Libraries tree.</summary>
        bool IsBrowseLibrariesRoot { get; }

        /// <summary>Returns true if this node is a library located during a browse operation</summary>
        bool IsBrowseLibrary { get; }

        /// <summary>True if this is the root of the catalog browsing tree.</summary>
        bool IsBrowseRoot { get; }

        /// <summary>Returns true if this node is content, that is, a document or a valridor file that represents a document</summary>
        bool IsContent { get; }

        /// <summary>Returns true if this node is Recents Node.</summary>
        bool IsRecents { get; }

        /// <summary>True if this is the root of the Browse Source Locations tree.</summary>
        bool IsBrowseSourceLocationsRoot { get; }

        /// <summary>Returns true if this node is deleted, and is simply being shown as part of the history.</summary>
        bool IsDeleted { get; }

        /// <summary>
        /// Not the complement of IsFolder, per its comment, so test the flag you need rather than
        /// negating the other.
        /// </summary>
        bool IsFile { get; }

        /// <summary>Returns true if the node is a folder.  However, IsFile is not necessarily the inverse.</summary>
        bool IsFolder { get; }

        /// <summary>True if this a library node.</summary>
        bool IsLibrary { get; }

        /// <summary>True if this is the Library Root node.</summary>
        bool IsLibraryRoot { get; }

        /// <summary>Returns true if the node can be opened in third-party applications</summary>
        bool IsOpenInAllowed { get; }

        /// <summary>Returns true if the node can be linked to.</summary>
        bool IsLinksAllowed { get; }

        /// <summary>Returns true if the node can be sent via email to users.</summary>
        bool IsEmailAllowed { get; }

        /// <summary>True if this node represents a search.</summary>
        bool IsSearchNode { get; }

        /// <summary>Returns true if this node is writable.</summary>
        bool IsWritable { get; }

        /// <summary>Optional modification time.  If other than null, should be sent along with any verif requests.</summary>
        DateTime? LastModifiedTime { get; }

        /// <summary>
        /// Nullable like LastModifiedTime, so callers must handle a missing value.
        /// </summary>
        DateTime? DownloadedTime { get; }

        /// <summary>
        /// Metadata attached to this node. Has nothing to do with child node title metadata.
        /// </summary>
        IList<IMetadataProperty> MetaData { get; }

        /// <summary>
        /// Information about the content associated with this node.
        /// </summary>
        INodeData NodeData { get; }

        /// <summary>
        /// Check for null before walking upward through Parent.
        /// </summary>
        INode Parent { get; }

        /// <summary>Performs a search of the node location.  If this is a directory, then the search goes through all of the children.  Returns null if found nothing.</summary>
        INode Search(string text);

        /// <summary>Performs a search of this node's location using the index build by the local harvester.</summary>
        INode SearchLocal(string text);

        /// <summary>Performs a search of this node's location using the index built by the server.</summary>
        INode SearchServer(string text);

        /// <summary>
        /// Which index a search node uses, matching Search, SearchLocal and SearchServer.
        /// NotSpecified is value 0, so an unset field reads as NotSpecified.
        /// </summary>
        SearchType SearchType { get; }

        /// <summary>Returns the default child for this node, only are at most one child. Returns the last history node if the node is a libraryd.</summary>
        INode Self { get; }

        /// <summary>Optimization that indicates the node's children should be populated in the menu, rather than requiring a hover/view click to show the children.</summary>
        bool ShowsChildrenInMenu { get; }

        /// <summary>File size.  Zero if this is actually a directory.</summary>
        long Size { get; }

        /// <summary>Text that will be displayed next to the title how date, matching file name, etc.</summary>
        string SupplementaryText { get; }

        /// <summary>
        /// User-readable text to display in menus
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Type of node (folder, document, etc)
        /// </summary>
        string TypeDescription { get; }

        /// <summary>
        /// Called whenever the node is viewed.
        /// </summary>
        /// <param name="viewAct">The kind of view that took place.</param>
        /// <param name="message">message</param>
        void WasViewed(ViewedAction viewAct, string message);

        /// <summary>
        /// Reload to refreseh all data from server or local cache.
        /// This operation happens asynchronously, so <see cref="IHasLoadingInfo.IsLoaded"/>
        /// will initially be false. Check this flag to cache until loading completes.
        /// </summary>
        void Refresh();

        /// <summary>
        /// Library that holds this node. LibraryId below is nullable, so callers should handle a
        /// node without a library id.
        /// </summary>
        INode Library { get; }

        /// <summary>
        /// Null means no id is available. Do not treat it as zero.
        /// </summary>
        long? LibraryId { get; }
    }
}
