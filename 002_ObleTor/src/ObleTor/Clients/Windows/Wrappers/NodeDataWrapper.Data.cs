using System;
using System.IO;
using ObleTor.Clients.Windows.Util.Api;

namespace ObleTor.Clients.Windows.Wrappers
{
    internal partial class NodeDataWrapper
    {
        public virtual string DataHash { get { throw new NotImplementedException("Core: documents"); } }
        public virtual bool HasStream { get { throw new NotImplementedException("Core: documents"); } }
        public virtual Stream Stream { get { throw new NotImplementedException("Core: documents"); } set { throw new NotImplementedException("Core: documents"); } }
    }

    internal class NodeDataHandle : IDisposable
    {
        public void Dispose() { }
    }

    internal partial class LoadingInfoRequest
    {
        public virtual bool HasError { get { throw new NotImplementedException("Core: documents"); } }
        public virtual string ErrorMessage { get { throw new NotImplementedException("Core: documents"); } }
        public virtual float Progress { get { throw new NotImplementedException("Core: documents"); } }
    }

    internal class RequestNative
    {
        public RequestNative op_MemberSelection() { return this; }
        public Request.Status Status() { throw new NotImplementedException("Core: documents"); }
    }
}

/// <summary>
/// A request of the core for the server; Status tells how far it has come.
/// </summary>
internal struct Request
{
    internal enum Status
    {
        REQUEST_NEW,
        REQUEST_STARTED,
        REQUEST_CHUNK,
        REQUEST_COMPLETE,
        REQUEST_FAILED
    }
}
