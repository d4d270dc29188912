namespace ObleTor.Clients.Windows.Util.Api
{
    public interface IEditableDocument
    {
        INode Node { get; }
        /// <summary>
        /// Deletes the document on the device.
        /// </summary>
        /// <returns>true if document was cleaned up successfully.</returns>
        bool Cleanup();
        string Path { get; } 
        /// <summary>
        /// Clears links on the document object and attaches to the document again.
        /// </summary>
        /// <remarks>
        /// This is a way to reconnect an IEditableDocument to it's document after a Cleanup has been called.
        /// Which is sometimes necessary in order to delete the document without Windows complaining about
        /// a file being locked.
        /// </remarks>
        void Reattach();
    }
}
