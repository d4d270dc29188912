/*
 * Reports when an editable copy of a document has stopped being written or has been closed, by
 * calling CallOnlyControl on the document. A FileSystemWatcher sets a shared modified flag on
 * change, create or rename events. A one-second timer compares that flag with its value at the
 * previous tick, and a FileUseMonitor reports closes. Start enables both sources, while the timer
 * runs from construction onward. Disposal stops everything, waits for the timer, then releases and
 * disposes the document.
 */
using System;
using System.IO;
using System.Threading;
using ObleTor.Clients.FilesOpenObservation;
using ObleTor.Clients.Windows.Util.Services;
using ObleTor.Clients.Windows.Wrappers;

namespace VALDENIX.filesystem
{
    internal class FileSystemWatcherAdaptor : IDisposable
    {
        FileSystemWatcher fileSystemWatcher;
        FileUseMonitor fileUseMonitor;
        readonly EditableDocument editableDocument;
        System.Threading.Timer modificationTimer;
        /// <summary>
        /// Set by watcher event threads and cleared on each timer tick.
        /// </summary>
        bool modified;
        /// <summary>
        /// Holds the value of modified from the previous tick.
        /// </summary>
        bool modifiedLastCheck;

        static readonly TimeSpan ModificationInterval = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Watches the editable copy: writes to it mark it modified, and closing it in its
        /// application counts as the end of an edit.
        /// </summary>
        public FileSystemWatcherAdaptor(EditableDocument editableDocument)
        {
            this.editableDocument = editableDocument;
            fileSystemWatcher = new FileSystemWatcher(Path.GetDirectoryName(editableDocument.Path), Path.GetFileName(editableDocument.Path));
            fileSystemWatcher.Changed += (sender, e) => modified = true;
            fileSystemWatcher.Created += (sender, e) => modified = true;
            fileSystemWatcher.Renamed += (sender, e) => modified = true;
            fileUseMonitor = new FileUseMonitor(editableDocument.Path);
            fileUseMonitor.FileClosed = () => OpenToReadCallbacks.CatchIgnore(() => editableDocument.CallOnlyControl());
            modificationTimer = new System.Threading.Timer(OnModificationTick, null, ModificationInterval, ModificationInterval);
        }

        void ReleaseResources()
        {
            // Stopping first means no new watcher or monitor events arrive while the parts are
            // torn down.
            Stop();
            // The timer goes before the monitor because a tick calls fileUseMonitor.
            DisposeTimer();
            if (fileSystemWatcher != null)
                fileSystemWatcher.Dispose();
            fileSystemWatcher = null;

            if (fileUseMonitor != null)
                fileUseMonitor.Dispose();
            fileUseMonitor = null;

            ((IDocumentLease)editableDocument).Release();
        }

        /// <summary>
        /// Must not be called after disposal, because the watcher and monitor fields are nulled
        /// then.
        /// </summary>
        public void Start()
        {
            fileSystemWatcher.EnableRaisingEvents = true;
            fileUseMonitor.Start(TimeSpan.FromSeconds(1));
        }

        public void Stop()
        {
            if (fileSystemWatcher != null)
                fileSystemWatcher.EnableRaisingEvents = false;
            if (fileUseMonitor != null)
                fileUseMonitor.Stop();
        }

        void OnModificationTick(object stateInfo)
        {
            // A tick that arrives while an earlier one is still running is skipped.
            if (!Monitor.TryEnter(this))
                return;
            try
            {
                // The edit counts as ended only after writes followed by a quiet interval. With
                // writes before tick N, that tick sees modified true and stores it. With no writes
                // before tick N+1, that tick sees true and false and fires, one to two seconds
                // after the last write.
                if (modifiedLastCheck && !modified)
                {
                    fileUseMonitor.ResetCloseTimer();
                    OpenToReadCallbacks.CatchIgnore(() => editableDocument.CallOnlyControl());
                }

                modifiedLastCheck = modified;
                modified = false;
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        void DisposeTimer()
        {
            if (modificationTimer == null)
                return;
            var mutex = new ManualResetEvent(false);
            // Dispose(WaitHandle) signals the handle once any running callbacks finish. Waiting
            // here keeps a tick from using the monitor after it is disposed.
            var disposed = modificationTimer.Dispose(mutex);
            if (disposed)
                mutex.WaitOne();
            mutex.Dispose();

            modificationTimer = null;
        }

        protected virtual void Dispose(bool explicitCall)
        {
            if (explicitCall)
            {
                try
                {
                    ReleaseResources();
                }
                finally
                {
                    ((IDisposable)editableDocument).Dispose();
                }
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
