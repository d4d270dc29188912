/*
 * Read-only view of the security policy for the server the client is logged in to, reached through
 * ISimpleClient.SecurityPolicy. Most members are boolean permissions. A few are numeric limits or
 * message strings. GlobalSecurityPolicyChanged hands the changed policy to each handler.
 */
namespace ObleTor.Clients.Windows.Util.Api
{
    using System.Windows;

    /// <summary>
    /// Delegate for handling the <see cref="ISecurityPolicy.GlobalSecurityPolicyChanged"/> event.
    /// </summary>
    /// <param name="policy">The policy that has recently changed.</param>
    public delegate void SecurityPolicyChangedDelegate(ISecurityPolicy policy);

    public interface ISecurityPolicy
    {
        /// <summary>
        /// Raised when the server's security policy changes. 
        /// </summary>
        event SecurityPolicyChangedDelegate GlobalSecurityPolicyChanged;

        bool IsAllowAdvancedLibManagement { get; }

        bool IsAllowAuditLogging { get; }

        bool IsAllowAutomaticDeviceEnrolment { get; }

        bool IsAllowAutomaticLogin { get; }

        bool IsAllowCachedCredentials { get; }

        bool IsAllowCopyAction { get; }

        bool IsAllowCreateFolderAction { get; }

        bool IsAllowDeleteAction { get; }

        bool IsAllowDeviceEncryption { get; }

        bool IsAllowEmail { get; }

        bool IsAllowFileDownloads { get; }

        bool IsAllowLinks { get; }

        /// <summary>
        /// These link flags stand apart from IsAllowLinks, and nothing here makes them depend on
        /// it.
        /// </summary>
        bool IsAllowLinksWithoutLimit { get; }

        bool IsAllowLinksWithoutLogin { get; }

        bool IsAllowLinksWithoutTimeout { get; }

        bool IsAllowLocationDataCollection { get; }

        bool IsAllowLocationServicesDisabling { get; }

        bool IsAllowMoveAction { get; }

        bool IsAllowOfflineLogin { get; }

        bool IsAllowOpenIn { get; }

        bool IsAllowPrint { get; }

        bool IsAllowRememberUsername { get; }

        bool IsAllowRenameAction { get; }

        bool IsAllowServerBrowse { get; }

        bool IsAllowTwoWaySync { get; }

        bool IsAllowURLDocumentExchange { get; }

        bool IsAllowWebsockets { get; }

        /// <summary>
        /// Holds a number, not a flag, in spite of its Is prefix.
        /// </summary>
        long IsBackgroundLogoutTime { get; }

        string EmailMessage { get; }

        string OpenInMsg { get; }

        string PrintMsg { get; }

        /// <summary>
        /// A numeric limit like IsBackgroundLogoutTime, and the type gives it no unit.
        /// </summary>
        long RequiredCheckinTime { get; }

        bool IsRestrictedSSLSecurityPolicy { get; }
    }
}
