using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using NLog;

namespace ObleTor.Clients.Windows.Util.Services
{
    /// <summary>
    /// Monitors a file and retrieves various status info about it.
    /// </summary>
    public class FileUseMonitor : IDisposable
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        
        private FileUseDetector detector;
        private Timer pollingTimer;
        private bool hasBeenOpened;
        private int closedCount;
        private const int MaxClosedCount = 3;

        private int openChecks;
        private const int MaxOpenChecks = 30;

        public Action FileOpened;
        public Action FileClosed;

        /// <summary>
        /// Creates a monitor for the specified file.
        /// </summary>
        /// <param name="path">The file to monitor usage for.</param>
        public FileUseMonitor(string path)
        {
            detector = new FileUseDetector(path);
        }

        public void Start(TimeSpan pollingInterval)
        {
            if (pollingTimer == null)
            {
                logger.Debug("Creating new timer for {0}", this);
                // A new timer waits the full time for the file to be opened again.
                openChecks = 0;
                // A due time of zero polls at once.
                pollingTimer = new Timer(OnTimer, null, new TimeSpan(0), pollingInterval);
            }
            else
            {
                logger.Debug("Creating updating timer for {0}", this);
                // The counters and hasBeenOpened keep their values across a restart.
                pollingTimer.Change(new TimeSpan(0), pollingInterval);
            }
        }

        public void Stop()
        {
            DisposeTimer();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            DisposeTimer();
            if (detector != null)
            {
                detector = null;
            }

            GC.SuppressFinalize(this);
        }

        private void DisposeTimer()
        {
            // Read once, as the callback may clear the field when it stops waiting.
            var timer = pollingTimer;
            if (timer != null)
            {
                var e = new ManualResetEvent(false);
                // Waiting on the handle ensures no callback is still running when this returns.
                if (timer.Dispose(e))
                {
                    e.WaitOne();
                }
                e.Dispose();
                pollingTimer = null;
            }
        }

        ~FileUseMonitor()
        {
            Dispose(false);
        }

        /// <summary>
        /// Callback for when the polling timer ticks, this is used to determine if a file is
        /// opened or closed, based on whether the file can be opened for writing.
        /// 
        /// Once a file has been opened it considers it "closed" if it is found unused
        /// over several consecutive polling intervals.
        /// </summary>
        /// <param name="state"></param>
        [ExcludeFromCodeCoverage]
        private void OnTimer(object state)
        {
            // Ticks that arrive while an earlier one still holds the lock are skipped, not queued,
            // and do not count toward either limit.
            if (Monitor.TryEnter(this))
            {
                try
                {
                    logger.Trace("Polling {0}", detector.Path);
                    var inUse = detector.IsInUse;
                    if (!hasBeenOpened & inUse)
                    {
                        logger.Debug("File {0} was opened.", detector.Path);
                        hasBeenOpened = true;
                        if (FileOpened != null)
                            FileOpened();
                    }
                    if (!hasBeenOpened)
                        openChecks++;
                    // With a 2-second interval, the 30 checks run at 0, 2, ... 58 seconds, so
                    // waiting ends about a minute after Start.
                    if (openChecks == MaxOpenChecks)
                    {
                        logger.Debug("Stopped waiting for file {0} to be opened.", detector.Path);
                        // The field is cleared before disposing so that a later Stop or Dispose
                        // finds null and does not dispose this timer again.
                        var timer = pollingTimer;
                        pollingTimer = null;
                        if (timer != null)
                            timer.Dispose();
                    }
                    if (hasBeenOpened && !inUse)
                        closedCount++;
                    else
                        closedCount = 0;
                    // Fires only on the tick that reaches exactly 3 consecutive free polls, so
                    // FileClosed is raised once until an in-use poll or ResetCloseTimer sets the
                    // count back to zero.
                    if (closedCount == MaxClosedCount)
                    {
                        logger.Debug("File {0} was closed.", detector.Path);
                        if (FileClosed != null)
                            FileClosed();
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are logged, not rethrown, because an exception escaping a
                    // thread-pool timer callback ends the process.
                    logger.ErrorException("Unexpected exception in OnTimer", e);
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Resets the "CloseCount" so that after a successful "Close" then a "Reset"
        /// we won't pickup another close event.
        /// </summary>
        public void ResetCloseTimer()
        {
            closedCount = 0;
        }

        public override string ToString()
        {
            return string.Format("FileUsageMonitor for {0}", detector.Path);
        }
    }
}
