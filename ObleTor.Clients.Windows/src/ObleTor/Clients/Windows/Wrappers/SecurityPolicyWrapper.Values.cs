/*
 * Exposes each value of a security policy handle as a typed property. Every getter asks the handle
 * again on each access and caches nothing, so a policy that changes shows at the next read. Each
 * getter passes a key string equal to its own property name. The boolean flags go through GetBool,
 * the two time values through GetLong and the three message texts through GetString.
 */
using ObleTor.Clients.Windows.Util.Api;

namespace ObleTor.Clients.Windows.Wrappers {
    internal partial class SecurityPolicyWrapper {
        /// <summary>
        /// Keeps the handle that every getter below reads from. No policy value is read here, so
        /// building the wrapper does not touch the policy.
        /// </summary>
        public SecurityPolicyWrapper(global::SecurityPolicyHandle policy) {
            this.policy = policy;
        }

        /// <summary>
        /// The string key, not the property name, decides what is read, so renaming a property
        /// leaves it reading the same value until its key is edited too. Each getter is virtual, so
        /// a subclass can override it and return a value without asking the handle.
        /// </summary>
        public virtual bool IsAllowAdvancedLibManagement { get { return policy.GetBool("IsAllowAdvancedLibManagement"); } }
        public virtual bool IsAllowAuditLogging { get { return policy.GetBool("IsAllowAuditLogging"); } }
        public virtual bool IsAllowAutomaticDeviceEnrolment { get { return policy.GetBool("IsAllowAutomaticDeviceEnrolment"); } }
        public virtual bool IsAllowAutomaticLogin { get { return policy.GetBool("IsAllowAutomaticLogin"); } }
        public virtual bool IsAllowCachedCredentials { get { return policy.GetBool("IsAllowCachedCredentials"); } }
        public virtual bool IsAllowCopyAction { get { return policy.GetBool("IsAllowCopyAction"); } }
        public virtual bool IsAllowCreateFolderAction { get { return policy.GetBool("IsAllowCreateFolderAction"); } }
        public virtual bool IsAllowDeleteAction { get { return policy.GetBool("IsAllowDeleteAction"); } }
        public virtual bool IsAllowDeviceEncryption { get { return policy.GetBool("IsAllowDeviceEncryption"); } }
        public virtual bool IsAllowEmail { get { return policy.GetBool("IsAllowEmail"); } }
        public virtual bool IsAllowFileDownloads { get { return policy.GetBool("IsAllowFileDownloads"); } }
        public virtual bool IsAllowLinks { get { return policy.GetBool("IsAllowLinks"); } }
        public virtual bool IsAllowLinksWithoutLimit { get { return policy.GetBool("IsAllowLinksWithoutLimit"); } }
        public virtual bool IsAllowLinksWithoutLogin { get { return policy.GetBool("IsAllowLinksWithoutLogin"); } }
        public virtual bool IsAllowLinksWithoutTimeout { get { return policy.GetBool("IsAllowLinksWithoutTimeout"); } }
        public virtual bool IsAllowLocationDataCollection { get { return policy.GetBool("IsAllowLocationDataCollection"); } }
        public virtual bool IsAllowLocationServicesDisabling { get { return policy.GetBool("IsAllowLocationServicesDisabling"); } }
        public virtual bool IsAllowMoveAction { get { return policy.GetBool("IsAllowMoveAction"); } }
        public virtual bool IsAllowOfflineLogin { get { return policy.GetBool("IsAllowOfflineLogin"); } }
        public virtual bool IsAllowOpenIn { get { return policy.GetBool("IsAllowOpenIn"); } }
        public virtual bool IsAllowPrint { get { return policy.GetBool("IsAllowPrint"); } }
        public virtual bool IsAllowRememberUsername { get { return policy.GetBool("IsAllowRememberUsername"); } }
        public virtual bool IsAllowRenameAction { get { return policy.GetBool("IsAllowRenameAction"); } }
        public virtual bool IsAllowServerBrowse { get { return policy.GetBool("IsAllowServerBrowse"); } }
        public virtual bool IsAllowTwoWaySync { get { return policy.GetBool("IsAllowTwoWaySync"); } }
        public virtual bool IsAllowURLDocumentExchange { get { return policy.GetBool("IsAllowURLDocumentExchange"); } }
        public virtual bool IsAllowWebsockets { get { return policy.GetBool("IsAllowWebsockets"); } }
        public virtual bool IsRestrictedSSLSecurityPolicy { get { return policy.GetBool("IsRestrictedSSLSecurityPolicy"); } }
        /// <summary>
        /// The two time values come back as long exactly as GetLong gives them; nothing here
        /// converts their unit.
        /// </summary>
        public virtual long IsBackgroundLogoutTime { get { return policy.GetLong("IsBackgroundLogoutTime"); } }
        public virtual long RequiredCheckinTime { get { return policy.GetLong("RequiredCheckinTime"); } }
        /// <summary>
        /// The three message texts are returned as GetString gives them, with no fallback here for
        /// a missing or empty text.
        /// </summary>
        public virtual string EmailMessage { get { return policy.GetString("EmailMessage"); } }
        public virtual string OpenInMsg { get { return policy.GetString("OpenInMsg"); } }
        public virtual string PrintMsg { get { return policy.GetString("PrintMsg"); } }
    }
}
