// The phone's main thread: one loop that runs posted work, timers and await continuations in order.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace ElraLor.Host
{
    public sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        long lastWork = Environment.TickCount64;
        volatile bool running;

        /// <summary>Gets every exception that escapes work on the loop; the loop goes on.</summary>
        public Action<Exception> Unhandled = e => Console.Error.WriteLine(e);

        public MainLoop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;

        public void Post(Action work)
        {
            Interlocked.Exchange(ref lastWork, Environment.TickCount64);
            queue.Add(work);
        }

        public void Invoke(Action work) => Invoke(() =>
        {
            work();
            return 0;
        });

        /// <summary>Runs the function on the loop and waits for its result (exceptions come back to the caller).</summary>
        public T Invoke<T>(Func<T> work)
        {
            if (IsMainThread)
            {
                return work();
            }
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try
                {
                    done.SetResult(work());
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        /// <summary>Calls the callback on the loop after each interval for as long as it returns true, as Device.StartTimer does.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Task.Delay(interval).ContinueWith(_ => Post(() =>
            {
                if (callback())
                {
                    StartTimer(interval, callback);
                }
            }));
        }

        /// <summary>Blocks until the loop has had nothing to do for the quiet time (or the limit passes).</summary>
        public void WaitIdle(int quietMs = 150, int limitMs = 5000)
        {
            var start = Environment.TickCount64;
            while (Environment.TickCount64 - start < limitMs)
            {
                Thread.Sleep(20);
                bool quiet = queue.Count == 0 && !running && ThreadPool.PendingWorkItemCount == 0
                    && Environment.TickCount64 - Interlocked.Read(ref lastWork) >= quietMs;
                if (quiet)
                {
                    return;
                }
            }
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var work in queue.GetConsumingEnumerable())
            {
                running = true;
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    Unhandled(ex);
                }
                running = false;
                Interlocked.Exchange(ref lastWork, Environment.TickCount64);
            }
        }
    }
}
