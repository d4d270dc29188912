using System;
using System.Collections.Concurrent;
using System.Threading;

/// <summary>
/// The work queue thread of the core's test harness: work items run one after another on it.
/// </summary>
public partial class TestRig
{
    private readonly BlockingCollection<Action> workQueue = new BlockingCollection<Action>();
    private Thread workQueueThread;

    public void StartWorkQueueThread()
    {
        if (workQueueStarted)
            return;
        workQueueThread = new Thread(() =>
        {
            foreach (var work in workQueue.GetConsumingEnumerable())
                work();
        }) { IsBackground = true, Name = "TestRig work queue" };
        workQueueThread.Start();
        workQueueStarted = true;
    }

    /// <summary>
    /// Asks the thread to finish its queue and waits for it, a few times before giving up.
    /// </summary>
    private void StopWorkQueueThreadWithRetries()
    {
        if (!workQueueStarted)
            return;
        if (!workQueue.IsAddingCompleted)
            workQueue.CompleteAdding();
        for (int attempt = 0; attempt < 3 && !workQueueThread.Join(TimeSpan.FromSeconds(1)); attempt++)
        {
        }
        workQueueStarted = false;
    }
}
