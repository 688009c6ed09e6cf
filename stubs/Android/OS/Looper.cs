// A plain stand-in of the Android platform for running the app on .NET: the one main thread.
// Its Looper keeps a queue of posted work, run in order (by due time, then by posting order);
// a SynchronizationContext on the main thread sends async continuations through the same queue.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper
    {
        private static Looper _main;
        private readonly object _gate = new object();
        private readonly SortedDictionary<(long Due, long Seq), Action> _queue = new SortedDictionary<(long, long), Action>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private long _seq;
        private volatile bool _quit;

        private Looper(Thread thread) { Thread = thread; }

        internal Thread Thread { get; private set; }

        /// <summary>
        /// The main looper. The host's thread becomes the main thread when it starts the app
        /// (Adopt); before that, the thread that first asks for the looper stands as main.
        /// </summary>
        public static Looper MainLooper
        {
            get
            {
                if (_main == null)
                {
                    lock (typeof(Looper))
                    {
                        if (_main == null) _main = new Looper(System.Threading.Thread.CurrentThread);
                    }
                }
                return _main;
            }
        }

        /// <summary>Makes the calling thread the main thread, with async continuations sent through this looper.</summary>
        internal void Adopt()
        {
            Thread = System.Threading.Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext(this));
        }

        internal long Now => _clock.ElapsedMilliseconds;

        internal void Post(Action action, long delayMillis = 0)
        {
            lock (_gate)
            {
                _queue.Add((Now + System.Math.Max(0, delayMillis), _seq++), action);
                Monitor.PulseAll(_gate);
            }
        }

        /// <summary>Runs on the main thread now when called there, else posts.</summary>
        internal void RunOrPost(Action action)
        {
            if (System.Threading.Thread.CurrentThread == Thread) action();
            else Post(action);
        }

        private Action TakeDue(int waitMillis)
        {
            lock (_gate)
            {
                if (_queue.Count > 0)
                {
                    using var e = _queue.GetEnumerator();
                    e.MoveNext();
                    var first = e.Current;
                    var wait = first.Key.Due - Now;
                    if (wait <= 0)
                    {
                        _queue.Remove(first.Key);
                        return first.Value;
                    }
                    waitMillis = (int)System.Math.Min(waitMillis, wait);
                }
                if (waitMillis > 0) Monitor.Wait(_gate, waitMillis);
                return null;
            }
        }

        private static void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (System.Exception ex)
            {
                Android.App.StandInHost.ReportError(ex);
            }
        }

        /// <summary>
        /// Runs posted work until nothing has been due for quietMillis (work posted later, such as
        /// a 3 s PostDelayed, stays queued), or until maxMillis have passed. Returns the count run.
        /// </summary>
        internal int RunUntilIdle(int quietMillis, int maxMillis)
        {
            var ran = 0;
            var start = Now;
            var lastWork = Now;
            while (Now - start < maxMillis)
            {
                var left = (int)System.Math.Min(quietMillis - (Now - lastWork), maxMillis - (Now - start));
                if (left <= 0) break;
                var action = TakeDue(left);
                if (action == null) continue;
                Execute(action);
                ran++;
                lastWork = Now;
            }
            return ran;
        }

        /// <summary>Runs posted work until Quit is called or the token is cancelled.</summary>
        internal void Loop(CancellationToken token)
        {
            _quit = false;
            using var reg = token.Register(Quit);
            while (!_quit && !token.IsCancellationRequested)
            {
                var action = TakeDue(100);
                if (action != null) Execute(action);
            }
        }

        internal void Quit()
        {
            _quit = true;
            lock (_gate) Monitor.PulseAll(_gate);
        }
    }

    /// <summary>Sends async continuations of the main thread back through its looper.</summary>
    internal sealed class MainThreadContext : SynchronizationContext
    {
        private readonly Looper _looper;

        public MainThreadContext(Looper looper) { _looper = looper; }

        public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == _looper.Thread)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            System.Exception error = null;
            _looper.Post(() =>
            {
                try { d(state); }
                catch (System.Exception ex) { error = ex; }
                finally { done.Set(); }
            });
            done.Wait();
            if (error != null) throw error;
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    public class Handler : Java.Lang.Object
    {
        private readonly Looper _looper = Looper.MainLooper;

        public Handler() { }

        public Handler(Looper looper) { _looper = looper; }

        public bool PostDelayed(Action action, long delayMillis)
        {
            _looper.Post(action, delayMillis);
            return true;
        }
    }
}
