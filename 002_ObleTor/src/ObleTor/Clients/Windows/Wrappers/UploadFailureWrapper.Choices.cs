using System;
using System.Collections.Generic;
using ObleTor.Clients.Windows.Util.Api;

namespace ObleTor.Clients.Windows.Wrappers
{
    partial class UploadFailureWrapper
    {
        public virtual string Message { get { throw new NotImplementedException("Core: documents"); } }
        public virtual bool CanUseServer { get { throw new NotImplementedException("Core: documents"); } }
        public virtual bool CanUseLocal { get { throw new NotImplementedException("Core: documents"); } }
        public virtual bool CanDelete { get { throw new NotImplementedException("Core: documents"); } }
        public virtual bool IsInfoRequest { get { throw new NotImplementedException("Core: documents"); } }
        public virtual IList<IUploadFailureField> Fields { get { throw new NotImplementedException("Core: documents"); } }
        public virtual void UseServer() { throw new NotImplementedException("Core: documents"); }
        public virtual void UseLocal() { throw new NotImplementedException("Core: documents"); }
        public virtual void MoveTo(INode destinationFolder, string renameTo = null) { throw new NotImplementedException("Core: documents"); }
        public virtual void Delete() { throw new NotImplementedException("Core: documents"); }
        public virtual void SaveInfo() { throw new NotImplementedException("Core: documents"); }
        public virtual void TryLater() { throw new NotImplementedException("Core: documents"); }
        private void Cleanup() { }
    }

    internal class FailureSignal : IDisposable
    {
        public void Dispose() { }
    }
}
