/*
 * Wraps a node resource and its identity as an observable node, and manages the event
 * subscriptions behind it. Two static handlers re-raise process-wide data-store and logout
 * notifications through static events, so every instance that attaches a delegate is reached.
 * Child lists are held only weakly and are refreshed only while they are still alive. Both classes
 * use the dispose pattern, and EventSubscription.Unsubscribe disposes a subscription and clears
 * the caller's field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ObleTor.Clients.Windows.Util.Api;

namespace ObleTor.Clients.Windows.Wrappers
{
    [Serializable]
    partial class NodeWrapper : INode, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// These events are static, so they are shared by all instances and raised only by
        /// OnDataStoreAvailableStatic and OnLogoutStatic.
        /// </summary>
        private static event Action dataStoreAvailable;
        private static event Action loggedOut;

        private static EventSubscription dataStoreAvailableSubscription = null;
        private static EventSubscription logoutSubscription = null;

        public virtual event NodeCheckedoutDelegate Checkedout;
        public virtual event PropertyChangedEventHandler PropertyChanged;

        private readonly NodeIdentity nodeId;
        private readonly NodeResource node;

        private Action dataStoreAvailableDelegate;
        private Action loggedOutDelegate;

        private NodeAvailablility nodeAvailablility;

        private IDataStore dataStore;
        private EventBusWrapper eventBus;

        /// <summary>
        /// A weak reference lets the child list be collected while this node stays alive.
        /// </summary>
        private WeakReference<NodeListWrapper> children;
        private List<IMetadataProperty> metaData;

        private NodeDataWrapper nodeData;

        private EventSubscription nodeCheckedoutSubscription;
        private EventSubscription nodeDeletedSubscription;
        private EventSubscription nodePropertiesUpdatedSubscription;

        private INode parent;

        public virtual bool IsDeleted => this.nodeAvailablility == NodeAvailablility.Deleted;

        public virtual ILoadingInfo LoadingInfo { get; set; }

        public virtual INode Self => this;

        private static void OnDataStoreAvailableStatic()
        {
            // If no delegate is attached, the invoke is skipped and nothing happens.
            dataStoreAvailable?.Invoke();
        }

        private static void OnLogoutStatic()
        {
            loggedOut?.Invoke();
        }

        private void RefreshChildrenIfPresent()
        {
            NodeListWrapper childrenObject;
            // TryGetTarget returns false once the list has been collected, and then no refresh
            // happens.
            if (this.children.TryGetTarget(out childrenObject))
            {
                childrenObject.Refresh();
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The finalizer is suppressed after an explicit call, so the subscriptions go here too.
                ReleaseUnmanagedResources();
                // The finally block disposes nodeId even if disposing node throws.
                try
                {
                    // Going through the IDisposable interface reaches Dispose even when it is
                    // implemented explicitly.
                    IDisposable asIDisposable = node;
                    asIDisposable.Dispose();
                }
                finally
                {
                    IDisposable asIDisposable = nodeId;
                    asIDisposable.Dispose();
                }
            }
            else
            {
                // On the finalizer path, node and nodeId are not touched; only
                // ReleaseUnmanagedResources runs.
                ReleaseUnmanagedResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // This stops the garbage collector from calling the finalizer after an explicit
            // dispose.
            GC.SuppressFinalize(this);
        }
    }

    partial class EventSubscription : IDisposable
    {
        private int handlerId;
        private System.Runtime.InteropServices.GCHandle eventDelegateHandle;

        internal EventSubscription(int handlerId, System.Runtime.InteropServices.GCHandle eventDelegateHandle)
        {
            this.handlerId = handlerId;
            this.eventDelegateHandle = eventDelegateHandle;
        }

        public static void Unsubscribe(ref EventSubscription subscription)
        {
            // The local copy makes the null check and Dispose act on the same object, and clearing
            // the field makes a second call do nothing.
            EventSubscription tmpSubscription = subscription;
            if (tmpSubscription != null)
            {
                tmpSubscription.Dispose();
                subscription = null;
            }
        }

        protected virtual void Dispose(bool dispose)
        {
            // Both branches call Unsubscribe, so explicit disposal and finalization end the same
            // way.
            if (dispose)
            {
                Unsubscribe();
            }
            else
            {
                Unsubscribe();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
