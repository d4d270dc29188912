namespace ObleTor.Clients.Windows.Util.Api
{
    using System;

    public class SaveLibrarySuccessEventArgs : EventArgs
    {
        public SaveLibrarySuccessEventArgs(long savedLibraryID)
        {
            SavedLibraryID = savedLibraryID;
        }

        public long SavedLibraryID { get; private set; }
    }

    public class SaveLibraryFailureEventArgs : EventArgs
    {
        public SaveLibraryFailureEventArgs(string cause)
        {
            Cause = cause;
        }

        public string Cause { get; private set; }
    }

    /// <summary>
    /// Deriving from SaveLibraryFailureEventArgs lets code that accepts SaveLibraryFailureEventArgs
    /// also take delete and add-node failures, and read Cause the same way.
    /// </summary>
    public class DeleteLibraryFailureEventArgs : SaveLibraryFailureEventArgs
    {
        public DeleteLibraryFailureEventArgs(string cause) : base(cause)
        {
        }
    }

    public class AddNodeToLibraryFailureEventArgs : SaveLibraryFailureEventArgs
    {
        public AddNodeToLibraryFailureEventArgs(string cause) : base(cause)
        {
        }
    }
}
