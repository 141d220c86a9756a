// Stand-in for Mono.Android (Android.OS.Looper): the app's main loop, run by the host on its main thread.
// Besides Post it keeps what the host needs to tell when the app is idle: whether messages wait, the time
// of the last message run and the async void operations still open (counted by the loop's
// SynchronizationContext).
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper
    {
        readonly BlockingCollection<(Action Action, bool Tick)> _queue = new BlockingCollection<(Action, bool)>();
        int _busy;
        int _openOperations;
        long _lastWork = System.Environment.TickCount64;

        Looper()
        {
            Thread = Thread.CurrentThread;
        }

        public static Looper MainLooper { get; private set; }

        public Thread Thread { get; }

        /// <summary>Raised on the loop for an exception that no caller caught (on Android the app would stop).</summary>
        public event Action<Exception> UncaughtException;

        /// <summary>Makes the calling thread the main loop's thread.</summary>
        public static void PrepareMainLooper()
        {
            MainLooper = new Looper();
            SynchronizationContext.SetSynchronizationContext(new LooperContext(MainLooper));
        }

        public bool IsCurrentThread
        {
            get { return Thread.CurrentThread == Thread; }
        }

        /// <summary>Queues the action; once the loop has quit it is dropped, as on Android.</summary>
        public void Post(Action action)
        {
            Interlocked.Increment(ref _busy);
            if (!Add(action, false))
            {
                Interlocked.Decrement(ref _busy);
            }
        }

        bool Add(Action action, bool tick)
        {
            try
            {
                return _queue.TryAdd((action, tick));
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>Posts an animation frame: it does not count as work when telling whether the app is idle.</summary>
        public void PostTick(Action action)
        {
            Add(action, true);
        }

        /// <summary>True when no message waits or runs.</summary>
        public bool IsEmpty
        {
            get { return Volatile.Read(ref _busy) == 0; }
        }

        /// <summary>The async void operations started on the loop and not yet finished.</summary>
        public int OpenOperations
        {
            get { return Volatile.Read(ref _openOperations); }
        }

        /// <summary>When the last message (other than an animation frame) ended, in Environment.TickCount64.</summary>
        public long LastWork
        {
            get { return Interlocked.Read(ref _lastWork); }
        }

        /// <summary>Runs the messages until Quit.</summary>
        public static void Loop()
        {
            Looper looper = MainLooper;
            foreach (var message in looper._queue.GetConsumingEnumerable())
            {
                try
                {
                    message.Action();
                }
                catch (Exception e)
                {
                    if (looper.UncaughtException == null)
                    {
                        throw;
                    }
                    looper.UncaughtException(e);
                }
                finally
                {
                    if (!message.Tick)
                    {
                        Interlocked.Exchange(ref looper._lastWork, System.Environment.TickCount64);
                        Interlocked.Decrement(ref looper._busy);
                    }
                }
            }
        }

        public void Quit()
        {
            _queue.CompleteAdding();
        }

        sealed class LooperContext : SynchronizationContext
        {
            readonly Looper _looper;

            public LooperContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                _looper.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    _looper.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }

            public override void OperationStarted()
            {
                Interlocked.Increment(ref _looper._openOperations);
            }

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref _looper._openOperations);
                Interlocked.Exchange(ref _looper._lastWork, System.Environment.TickCount64);
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
