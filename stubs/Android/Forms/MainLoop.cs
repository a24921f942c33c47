// Stand-in for the Android main (UI) thread's Looper as Xamarin.Forms.Platform.Android uses it: one queue of work,
// run in order on the thread that pumps it, and the SynchronizationContext that brings awaits back to it.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    sealed class MainLoop : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
        bool closed, quitting;

        public int ThreadId { get; set; } = Environment.CurrentManagedThreadId;
        public bool IsClosed { get { lock (queue) return closed; } }
        public bool OnMainThread => Environment.CurrentManagedThreadId == ThreadId;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue) { if (closed) return; queue.Enqueue((d, state)); Monitor.PulseAll(queue); }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (OnMainThread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                Post(_ => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } }, null);
                done.Wait();
                if (error != null) throw new AggregateException(error);
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        public void Quit() { lock (queue) { quitting = true; Monitor.PulseAll(queue); } }

        // Ends this loop for good: a new Forms.Init starts a new one, and work posted here later is dropped.
        public void Close() { lock (queue) { closed = quitting = true; queue.Clear(); Monitor.PulseAll(queue); } }

        // Runs queued work on the calling thread (the main thread from now on) until done() holds, the timeout passes,
        // the token is cancelled or the app quits. Exceptions from the work end the run, as they end an Android app.
        public bool Run(Func<bool> done, TimeSpan timeout, CancellationToken token)
        {
            var previous = Current;
            ThreadId = Environment.CurrentManagedThreadId;
            SetSynchronizationContext(this);
            var deadline = timeout == Timeout.InfiniteTimeSpan ? DateTime.MaxValue : DateTime.UtcNow + timeout;
            using (token.Register(() => { lock (queue) Monitor.PulseAll(queue); }))
                try
                {
                    while (true)
                    {
                        if (done()) return true;
                        (SendOrPostCallback d, object state) item;
                        lock (queue)
                        {
                            while (queue.Count == 0)
                            {
                                if (quitting || token.IsCancellationRequested) return false;
                                var left = deadline - DateTime.UtcNow;
                                if (left <= TimeSpan.Zero) return false;
                                Monitor.Wait(queue, left > TimeSpan.FromMilliseconds(int.MaxValue) ? Timeout.InfiniteTimeSpan : left);
                            }
                            if (quitting || token.IsCancellationRequested) return false;
                            item = queue.Dequeue();
                        }
                        item.d(item.state);
                    }
                }
                finally { SetSynchronizationContext(previous); }
        }
    }
}
