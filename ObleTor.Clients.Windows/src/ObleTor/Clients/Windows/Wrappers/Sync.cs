/*
 * Keeps local nodes in step with the server and reports progress while it does so. RequestSync and
 * RequestRebuild each start a background Sync only when none is running. Sync fetches the changes
 * since the stored marker, refreshes the loaded nodes they name, saves the new marker, and may
 * schedule the next sync on a timer. Each Stage call raises two events, and SyncControllerWrapper
 * turns them into PropertyChanged notifications for its properties.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace ObleTor.Clients.Windows.Wrappers
{
    /// <summary>
    /// The sync engine: fetches the server's changes since the last marker and refreshes the
    /// nodes they touch; with scheduled sync on, it syncs again on a timer when the server asks
    /// for it or the last sync failed.
    /// </summary>
    internal class NativeResource : IDisposable
    {
        /// <summary>
        /// Delay before the next attempt after a failed sync; a successful sync uses the server's
        /// syncInterval instead.
        /// </summary>
        private static readonly TimeSpan RetryInterval = TimeSpan.FromMinutes(1);

        private readonly DataStoreWrapper store;
        /// <summary>
        /// The timer set by the last Sync that scheduled one; Dispose releases it.
        /// </summary>
        private TimerHandle scheduled;

        public NativeResource(DataStoreWrapper store)
        {
            this.store = store;
        }

        public DataStoreWrapper Store
        {
            get { return store; }
        }

        public bool IsSyncing { get; private set; }
        public float Progress { get; private set; }
        public string StageName { get; private set; }

        public void RequestSync()
        {
            // IsSyncing is checked and set under one lock, so two callers at once start only one
            // sync. A request made while a sync runs is dropped, not queued.
            lock (this)
            {
                if (IsSyncing)
                    return;
                IsSyncing = true;
            }
            // Sync runs on the thread pool and clears IsSyncing itself when it ends, after success
            // or failure.
            Task.Run(Sync);
        }

        /// <summary>
        /// Drops the local cache and syncs afresh.
        /// </summary>
        public void RequestRebuild()
        {
            lock (this)
            {
                if (IsSyncing)
                    return;
                IsSyncing = true;
            }
            Task.Run(() =>
            {
                Stage("Rebuilding", 0);
                var cache = Path.Combine(store.Application.DataFolder, "cache");
                if (Directory.Exists(cache))
                    Directory.Delete(cache, true);
                // With the marker cleared, the Sync below asks for plain api/changes with no since
                // parameter.
                store.Application.Settings.SyncMarker = null;
                Sync();
            });
        }

        private void Sync()
        {
            var settings = store.Application.Settings;
            bool failed = false;
            long interval = 0;
            try
            {
                Stage("Checking for changes", 0.1f);
                // Example: with marker 42 the path is api/changes?since=42; with no marker it is
                // api/changes.
                var answer = store.Application.Connection.Call(HttpMethod.Get, "api/changes" + (settings.SyncMarker == null ? "" : "?since=" + settings.SyncMarker));
                var changes = answer["changes"].AsArray();
                interval = (long)answer["syncInterval"];
                int done = 0;
                foreach (var change in changes)
                {
                    // Example: with 4 changes the stages read 0.1, 0.325, 0.55 and 0.775, so
                    // Progress stays below 1 until the final stage.
                    Stage("Updating", 0.1f + 0.9f * done++ / Math.Max(1, changes.Count));
                    // Only nodes the store already has loaded for that tree and path are
                    // refreshed.
                    foreach (var node in store.LoadedNodes((string)change["tree"], (string)change["path"]))
                        node.Refresh();
                }
                // Any exception in this block goes to the catch before this line, so a failure
                // part way keeps the old marker and the next sync asks for the same changes again.
                settings.SyncMarker = (long)answer["marker"];
                store.Application.SaveSettings();
            }
            catch (Exception e)
            {
                failed = true;
                global::LogContent.Log("sync", VALDENIX.Channel.EMessageLevel.Warning, "Sync failed: {0}", e.Message);
            }
            // IsSyncing is cleared before the final stage, so listeners see it false when that
            // stage's events arrive.
            lock (this)
                IsSyncing = false;
            Stage(failed ? "Sync failed" : "Up to date", failed ? 0 : 1);
            // Example: success with syncInterval 300 schedules a sync in 300 seconds; success with
            // 0 schedules none; a failure retries after one minute. Each case applies only while
            // scheduled sync is on and the user is logged in.
            if (settings.IsScheduledSyncEnabled && (failed || interval > 0) && store.Application.IsLoggedIn)
                scheduled = store.Application.Timers.Schedule(failed ? RetryInterval : TimeSpan.FromSeconds(interval), RequestSync);
        }

        /// <summary>
        /// Called from the syncing thread, so both events are raised on that thread.
        /// </summary>
        private void Stage(string name, float progress)
        {
            StageName = name;
            Progress = progress;
            store.Application.EventBus.Raise("syncStatusChanged");
            store.Application.EventBus.Raise("progressTrackerChanged");
        }

        public void Dispose()
        {
            if (scheduled != null)
                scheduled.Dispose();
        }
    }

    internal partial class SyncControllerWrapper
    {
        /// <summary>
        /// The handlers raise PropertyChanged only. Each property below then reads NativeResource's
        /// current value when it is asked.
        /// </summary>
        public SyncControllerWrapper(NativeResource native) : base(native)
        {
            eventBus = native.Store.Application.EventBus;
            syncStatusChangedSubscription = eventBus.Subscribe("syncStatusChanged", new Action(() =>
            {
                raise_PropertyChanged(this, new PropertyChangedEventArgs("IsSyncing"));
                raise_PropertyChanged(this, new PropertyChangedEventArgs("StageName"));
            }));
            progressTrackerChangedSubscription = eventBus.Subscribe("progressTrackerChanged", new Action(() =>
                raise_PropertyChanged(this, new PropertyChangedEventArgs("OverallProgress"))));
        }

        public virtual bool IsSyncing { get { return native.IsSyncing; } }
        public virtual float OverallProgress { get { return native.Progress; } }
        public virtual string StageName { get { return native.StageName; } }

        public virtual void RequestSync()
        {
            native.RequestSync();
        }

        public void RequestRebuild()
        {
            native.RequestRebuild();
        }
    }
}
