/*
 * Owns a threading timer and a possibly absent pending timer handle, and releases both on dispose.
 */
using System;

using ObleTor.Clients.Windows.Util.Api;

partial class TimerManager : IDisposable {
    private System.Threading.Timer timer;
    private TimerHandle next_timer;
    private Object thisLock;

    protected virtual void Dispose(bool disposing) {
        if (disposing) {
            // A null handle is skipped, but the timer is always disposed.
            if (next_timer != null)
                ((IDisposable)next_timer).Dispose();
            timer.Dispose();
        }
    }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
