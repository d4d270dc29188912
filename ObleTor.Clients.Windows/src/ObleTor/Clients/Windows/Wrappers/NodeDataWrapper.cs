/*
 * Exposes a node data handle as a disposable INodeData, holding a settable loading-info object, a
 * property-changed event and references to a node, an event bus and four event subscriptions.
 * Public Dispose() goes through the protected Dispose(bool) overload, which releases the handle.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace ObleTor.Clients.Windows.Wrappers
{
    internal partial class NodeDataWrapper : ObleTor.Clients.Windows.Util.Api.INodeData, IDisposable
    {
        private ObleTor.Clients.Windows.Util.Api.ILoadingInfoWithProgress loadingInfo;
        private PropertyChangedEventHandler propertyChanged;
        private NodeWrapper node;
        /// <summary>
        /// Readonly, so it is set once at construction; Dispose(true) releases it through its
        /// IDisposable interface.
        /// </summary>
        private readonly NodeDataHandle nodeDataHandle;
        private EventBusWrapper eventBus;
        private EventSubscription downloadStartedSubscription;
        private EventSubscription downloadStoppedSubscription;
        private EventSubscription nodeDataFileBecamePresentSubscription;
        private EventSubscription nodeDataFileBecameStaleSubscription;

        public virtual ObleTor.Clients.Windows.Util.Api.ILoadingInfoWithProgress LoadingInfo
        {
            get { return loadingInfo; }
            set { loadingInfo = value; }
        }

        public virtual event PropertyChangedEventHandler PropertyChanged
        {
            // Synchronized locks on this instance, so concurrent add and remove calls cannot lose
            // a handler while the delegate list is combined.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { propertyChanged = (PropertyChangedEventHandler)Delegate.Combine(propertyChanged, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { propertyChanged = (PropertyChangedEventHandler)Delegate.Remove(propertyChanged, value); }
        }

        protected virtual void raise_PropertyChanged(object value0, PropertyChangedEventArgs value1)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null reference.
            PropertyChangedEventHandler handler = propertyChanged;
            if (handler != null)
            {
                handler(value0, value1);
            }
        }

        public void NoOp()
        {
        }

        [HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose(bool disposing)
        {
            // The handle is released only when disposing is true; a call with false releases nothing.
            if (disposing)
            {
                ((IDisposable)nodeDataHandle).Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Called after the handle is released so the runtime skips finalizing this object.
            GC.SuppressFinalize(this);
        }
    }
}
