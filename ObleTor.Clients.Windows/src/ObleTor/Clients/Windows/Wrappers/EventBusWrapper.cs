using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace ObleTor.Clients.Windows.Wrappers
{
    /// <summary>
    /// The core's in-process event bus. Each application (and each node) raises its own named
    /// events; the handler registry is process-wide and keyed by handler id, so a subscription
    /// needs only its id to be released. Handlers run on the UI thread when a Dispatcher is set.
    /// </summary>
    internal class EventBusWrapper
    {
        private class Handler
        {
            public EventBusWrapper Bus;
            public object Source;
            public string EventName;
            public GCHandle Delegate;
        }

        private static readonly Dictionary<int, Handler> handlers = new Dictionary<int, Handler>();
        private static int nextHandlerId;

        private readonly ApplicationWindows application;

        public EventBusWrapper(ApplicationWindows application)
        {
            this.application = application;
        }

        public EventSubscription Subscribe(string eventName, Delegate handler)
        {
            return Subscribe(null, eventName, handler);
        }

        /// <summary>
        /// Subscribes to the event of one source (a node, a request); a null source is the
        /// application itself.
        /// </summary>
        public EventSubscription Subscribe(object source, string eventName, Delegate handler)
        {
            var handle = GCHandle.Alloc(handler);
            lock (handlers)
            {
                int id = ++nextHandlerId;
                handlers.Add(id, new Handler { Bus = this, Source = source, EventName = eventName, Delegate = handle });
                return new EventSubscription(id, handle);
            }
        }

        internal static void Unregister(int handlerId)
        {
            lock (handlers)
            {
                handlers.Remove(handlerId);
            }
        }

        public void Raise(string eventName, params object[] args)
        {
            RaiseFor(null, eventName, args);
        }

        public void RaiseFor(object source, string eventName, params object[] args)
        {
            List<Delegate> targets;
            lock (handlers)
            {
                targets = handlers.Values
                    .Where(h => h.Bus == this && Equals(h.Source, source) && h.EventName == eventName)
                    .Select(h => (Delegate)h.Delegate.Target)
                    .ToList();
            }
            foreach (var target in targets)
            {
                if (application != null && application.Dispatcher != null)
                    InvokeOnDispatcher(target, args);
                else
                    Invoke(target, args);
            }
        }

        private static void Invoke(Delegate target, object[] args)
        {
            try
            {
                target.DynamicInvoke(args);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private void InvokeOnDispatcher(Delegate target, object[] args)
        {
            ((System.Windows.Threading.Dispatcher)application.Dispatcher).Invoke(new Action(() => Invoke(target, args)));
        }
    }

    partial class EventSubscription
    {
        /// <summary>
        /// Removes the handler from the bus and lets its delegate go.
        /// </summary>
        public void Unsubscribe()
        {
            if (handlerId == 0)
                return;
            EventBusWrapper.Unregister(handlerId);
            handlerId = 0;
            if (eventDelegateHandle.IsAllocated)
                eventDelegateHandle.Free();
        }
    }

    /// <summary>
    /// The subscription of a dialog request to the answer the user gives.
    /// </summary>
    internal class DialogEventSubscription : IDisposable
    {
        private Action<int> answer;

        public DialogEventSubscription(Action<int> answer)
        {
            this.answer = answer;
        }

        public void SetResult(int result)
        {
            var target = answer;
            answer = null;
            if (target != null)
                target(result);
        }

        public void Dispose()
        {
            // An unanswered dialog counts as cancelled.
            SetResult(2);
        }
    }
}
