/*
 * Exposes a native request's progress to WPF bindings by reading its status on each property read,
 * and raises PropertyChanged through a guarded helper so bindings can refresh. IsLoading and
 * IsLoaded are derived from the same status value and are not stored.
 */
using System.ComponentModel;
using System.Windows;

using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Assertions;

namespace ObleTor.Clients.Windows.Wrappers
{
    // Represents progress of loading a request.

    internal partial class LoadingInfoRequest : ILoadingInfoWithProgress, INotifyPropertyChanged
    {
        private RequestNative request;
        private EventSubscription progressStageChangedSubscription;
        private EventSubscription failedSubscription;

        #region ILoadingInfo implementation

        public virtual bool IsLoading
        {
            get
            {
                // Only the started and chunk statuses count as loading; any other status,
                // including complete, gives false, so a request can be neither loading nor loaded.
                switch (request.op_MemberSelection().Status())
                {
                    case Request.Status.REQUEST_STARTED:
                    case Request.Status.REQUEST_CHUNK:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public virtual bool IsLoaded
        {
            get
            {
                // A request is loaded once it has completed.
                return request.op_MemberSelection().Status() == Request.Status.REQUEST_COMPLETE;
            }
        }

        #endregion

        public virtual event PropertyChangedEventHandler PropertyChanged;

        protected virtual void raise_PropertyChanged(object value0, PropertyChangedEventArgs value1)
        {
            // The handler is read once into a local so that a handler removed between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler val = this.PropertyChanged;
            if (val != null)
            {
                val(value0, value1);
            }
        }
    }
}
