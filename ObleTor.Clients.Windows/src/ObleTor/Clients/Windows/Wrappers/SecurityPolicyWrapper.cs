using System;
using System.ComponentModel;
using ObleTor.Clients.Windows.Wrappers;
using ObleTor.Clients.Windows.Util.Api;

namespace ObleTor.Clients.Windows.Wrappers {
    internal partial class SecurityPolicyWrapper : ISecurityPolicy, INotifyPropertyChanged, IDisposable {
        /// <summary>
        /// Handle the wrapper reads the policy through; Dispose(true) disposes it along with the
        /// wrapper.
        /// </summary>
        readonly global::SecurityPolicyHandle policy;

        public virtual event PropertyChangedEventHandler PropertyChanged;
        protected virtual void raise_PropertyChanged(object value0, PropertyChangedEventArgs value1) {
            // Copying the event to a local before the null check keeps a handler removed on
            // another thread from causing a null call.
            PropertyChangedEventHandler d = PropertyChanged;
            if (d != null) {
                d((value0), (value1));
            }
            }
        public virtual event SecurityPolicyChangedDelegate GlobalSecurityPolicyChanged;
        protected virtual void raise_GlobalSecurityPolicyChanged(ISecurityPolicy value0) {
            SecurityPolicyChangedDelegate d = GlobalSecurityPolicyChanged;
            if (d != null) {
                d((value0));
            }
            }

        /// <summary>
        /// Reads the policy again and tells every reader that it changed.
        /// </summary>
        public void Refresh() {
            // Reloads first, so handlers notified below read the fresh values.
            policy.Reload();
            // A null property name tells bindings that every property may have changed.
            raise_PropertyChanged(this, new PropertyChangedEventArgs(null));
            // Passes this wrapper itself as the changed policy.
            raise_GlobalSecurityPolicyChanged(this);
        }
        protected virtual void Dispose(bool disposing) {
            // When disposing is false, the handle is left untouched.
            if (disposing) {
                ((IDisposable)this.policy).Dispose();
            }
        }
        public void Dispose() {
            Dispose(true);
            // Tells the runtime not to run a finalizer for this object.
            GC.SuppressFinalize(this);
        }
    }
}
