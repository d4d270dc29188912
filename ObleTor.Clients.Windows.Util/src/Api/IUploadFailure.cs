namespace ObleTor.Clients.Windows.Util.Api
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// An upload failure that needs resolving.
    /// </summary>
    public interface IUploadFailure : IDisposable
    {
        NodePath ParentPath { get; }

        NodePath ClientSidePath { get; }

        NodePath ServerSidePath { get; }

        string Message { get; }

        /// <summary>
        /// Check CanUseServer, CanUseLocal and CanDelete before offering UseServer, UseLocal or
        /// Delete.
        /// </summary>
        bool CanUseServer { get; }

        bool CanUseLocal { get; }

        bool CanDelete { get; }

        bool IsInfoRequest { get; }

        /// <summary>
        /// Downloads the server side content, overwriting the current local content.
        /// </summary>
        void UseServer();

        /// <summary>
        /// Forces an overwrite of the host
        /// </summary>
        void UseLocal();

        /// <summary>
        /// Moves the file from the local host path to a new destination.
        /// </summary>
        /// <param name="destinationFolder">Destination node to move to.</param>
        /// <param name="renameTo">Title of file. Can be omitted or null.</param>
        void MoveTo(INode destinationFolder, string renameTo = null);

        /// <summary>
        /// Deletes the local copy.
        /// </summary>
        void Delete();

        /// <summary>
        /// Saves or commits will tell the server where to find it.
        /// </summary>
        void SaveInfo();

        /// <summary>
        /// Try to save this file up again later.
        /// </summary>
        void TryLater();

        /// <summary>
        /// Options shown to the user for this failure. Each field's FieldType says what it asks
        /// for.
        /// </summary>
        IList<IUploadFailureField> Fields { get; }
    }
}
