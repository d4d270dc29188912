using System;
using ObleTor.Clients.Windows.Util.Api;

namespace ObleTor.Clients.FilesOpenObservation
{
    internal interface IDocumentLease
    {
        void Release();
    }

    internal class EditableDocument : IEditableDocument, IDocumentLease, IDisposable
    {
        public INode Node { get { throw new NotImplementedException("Core: documents"); } }
        public string Path { get { throw new NotImplementedException("Core: documents"); } }
        public bool Cleanup() { throw new NotImplementedException("Core: documents"); }
        public void Reattach() { throw new NotImplementedException("Core: documents"); }
        public void CallOnlyControl() { throw new NotImplementedException("Core: documents"); }
        void IDocumentLease.Release() { throw new NotImplementedException("Core: documents"); }
        public void Dispose() { }
    }

    internal static class OpenToReadCallbacks
    {
        public static void CatchIgnore(Action action) { throw new NotImplementedException("Core: documents"); }
    }
}
