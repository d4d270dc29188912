namespace ObleTor.Clients.Windows.Util.Api
{
    /// <summary>
    /// This interface expose various levels of connection to server.
    /// </summary>
    public interface IClientStatus
    {
        /// <summary>
        /// Separate flags, so the client can be online but logged out, or logged in with the store
        /// unavailable.
        /// </summary>
        bool IsLoggedIn { get; }
        bool IsDataStoreAvailable { get; }
        bool IsOnline { get; }
    }
}
