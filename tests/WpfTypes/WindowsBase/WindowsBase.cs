// Test stand-in for WPF's WindowsBase: the type that ISimpleClient names, with the two calls the core
// makes on it. It runs its work on one thread of its own, as the program's UI thread does.
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;

        public Dispatcher()
        {
            thread = new Thread(() => { foreach (var work in queue.GetConsumingEnumerable()) work(); }) { IsBackground = true };
            thread.Start();
        }

        public void Invoke(Action callback)
        {
            if (Thread.CurrentThread == thread)
            {
                callback();
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() => { try { callback(); } finally { done.Set(); } });
                done.Wait();
            }
        }

        public DispatcherOperation BeginInvoke(Delegate method, params object[] args)
        {
            queue.Add(() => method.DynamicInvoke(args));
            return new DispatcherOperation();
        }
    }

    public class DispatcherOperation
    {
    }
}
