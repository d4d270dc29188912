/*
 * Disposing the test rig stops its work queue thread through StopWorkQueueThreadWithRetries,
 * following the standard Dispose pattern.
 */
using System;
using System.Runtime.ExceptionServices;

    public partial class TestRig : IDisposable
    {
        private bool workQueueStarted;

        public TestRig()
        {
            workQueueStarted = false;
        }

        private void StopWorkQueueThread()
        {
            StopWorkQueueThreadWithRetries();
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool Disposing)
        {
            // Both branches make the same call, so the thread is stopped whatever the value of
            // Disposing.
            if (Disposing)
            {
                StopWorkQueueThreadWithRetries();
            }
            else
            {
                StopWorkQueueThreadWithRetries();
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // Cleanup has already run, so the garbage collector is told not to finalize this
            // object.
            GC.SuppressFinalize(this);
        }

        #endregion

    }
