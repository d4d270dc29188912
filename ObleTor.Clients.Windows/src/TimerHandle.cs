/*
 * Runs one-shot callbacks at their due times on a single Timer. Schedule adds a handle to a list
 * kept sorted by Due and re-arms the timer for the earliest handle. OnTimer removes every due
 * handle under the lock and re-arms, then runs the callbacks outside the lock, logging their
 * exceptions. Once a handle has fired or been cancelled, its Manager is null, so a later Dispose
 * does nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// A call that the TimerManager makes once at its due time; disposing it cancels the call.
/// </summary>
class TimerHandle : IDisposable
{
    internal readonly Action Callback;
    internal readonly DateTime Due;
    /// <summary>
    /// Becomes null once the handle has fired or been cancelled.
    /// </summary>
    internal TimerManager Manager;

    internal TimerHandle(TimerManager manager, DateTime due, Action callback)
    {
        Manager = manager;
        Due = due;
        Callback = callback;
    }

    public void Dispose()
    {
        var manager = Manager;
        if (manager != null)
            manager.Cancel(this);
    }
}

/// <summary>
/// The core's scheduling: one timer that wakes for the earliest pending call.
/// </summary>
partial class TimerManager
{
    private readonly List<TimerHandle> pending = new List<TimerHandle>();

    public TimerManager()
    {
        thisLock = new Object();
        timer = new Timer(OnTimer);
    }

    public TimerHandle Schedule(TimeSpan delay, Action callback)
    {
        var handle = new TimerHandle(this, DateTime.UtcNow + delay, callback);
        lock (thisLock)
        {
            pending.Add(handle);
            // List.Sort is not stable, so handles with equal Due may fire in either order.
            pending.Sort((a, b) => a.Due.CompareTo(b.Due));
            Rearm();
        }
        return handle;
    }

    internal void Cancel(TimerHandle handle)
    {
        lock (thisLock)
        {
            handle.Manager = null;
            pending.Remove(handle);
            Rearm();
        }
    }

    private void Rearm()
    {
        next_timer = pending.Count > 0 ? pending[0] : null;
        var delay = next_timer == null ? Timeout.InfiniteTimeSpan : next_timer.Due - DateTime.UtcNow;
        // A time already past is clamped to zero, so the timer fires at once. The infinite period
        // makes each arming one-shot, and every change of the list re-arms it.
        timer.Change(delay < TimeSpan.Zero ? TimeSpan.Zero : delay, Timeout.InfiniteTimeSpan);
    }

    private void OnTimer(object state)
    {
        var due = new List<TimerHandle>();
        lock (thisLock)
        {
            while (pending.Count > 0 && pending[0].Due <= DateTime.UtcNow)
            {
                pending[0].Manager = null;
                due.Add(pending[0]);
                pending.RemoveAt(0);
            }
            Rearm();
        }
        // Callbacks run outside the lock, so a slow callback does not hold up Schedule or Cancel
        // on other threads.
        foreach (var handle in due)
        {
            try
            {
                handle.Callback();
            }
            catch (Exception e)
            {
                LogContent.Log("timer", VALDENIX.Channel.EMessageLevel.Error, "Scheduled call failed: {0}", e);
            }
        }
    }
}
