namespace ObleTor.Clients.Windows.Util.Api
{
    using System.ComponentModel;
    using System.Windows.Input;

    /// <summary>
    /// Raises PropertyChanged, so UI can bind to IsSyncing, OverallProgress and StageName instead
    /// of polling.
    /// </summary>
    public interface ISyncStatus : INotifyPropertyChanged
    {
        bool IsSyncing { get; }

        /// <summary>
        /// Ranges from 0 to 1, typically not reaching 1 until sync is complete.
        /// </summary>
        float OverallProgress { get; }

        /// <summary>
        /// Causes the SyncManager to begin a new synchronization operation.
        /// If a sync request is ongoing, will be ignored. The request will
        /// not be carried out to completion before the sync operation
        /// previously in progress completes, however..
        /// </summary>
        void RequestSync();

        /// <summary>
        /// An ICommand, so it can be bound directly to a button, and its CanExecute decides whether
        /// the button is enabled.
        /// </summary>
        ICommand Rebuild { get; }

        string StageName { get; }
    }
}
