/*
 * Lets any IDisposable be released through a using block and disposes it at most once, because the
 * reference is cleared after the first release.
 */
using System;

namespace ObleTor.Clients.Windows.Cli
{
    internal class Disposer : IDisposable
    {
        private IDisposable disposable;

        public Disposer(IDisposable disposable)
        {
            this.disposable = disposable;
        }

        private void ReleaseDisposable()
        {
            if (disposable != null)
            {
                disposable.Dispose();
                // Clearing the field makes every later Dispose call do nothing.
                disposable = null;
            }
        }

        protected virtual void Dispose(bool explicitCall)
        {
            if (explicitCall)
                ReleaseDisposable();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
