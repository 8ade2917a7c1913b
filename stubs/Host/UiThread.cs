// Part of the stand-in host that plays Android (stubs/Host): the phone's UI thread. One thread runs everything posted
// to its SynchronizationContext in order: the app's main-thread calls, timers and await continuations (Forms.Init of
// the Android stand-in captures this context), and the host's own commands.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Elronia.Host
{
    public sealed class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread _thread;
        int _running;
        long _lastWorkTicks = DateTime.UtcNow.Ticks;

        public UiThread()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "UI thread" };
            _thread.Start();
        }

        /// <summary>Runs after each piece of work on the UI thread (the host keeps the shown pages in step there).</summary>
        public Action AfterEach { get; set; }

        public bool IsCurrent => Thread.CurrentThread == _thread;

        public override void Post(SendOrPostCallback d, object state) => _queue.Add((d, state));

        /// <summary>Runs d on the UI thread and waits for it; its exception is rethrown here.</summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }
            ExceptionDispatchInfo error = null;
            using var done = new ManualResetEventSlim();
            Post(_ =>
            {
                try { d(state); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                finally { done.Set(); }
            }, null);
            done.Wait();
            error?.Throw();
        }

        public T Invoke<T>(Func<T> func)
        {
            T result = default;
            Send(_ => result = func(), null);
            return result;
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Waits until the UI thread has had nothing to do for `quiet`, or until `max` has passed.</summary>
        public void WaitIdle(TimeSpan quiet, TimeSpan max)
        {
            var end = DateTime.UtcNow + max;
            while (DateTime.UtcNow < end)
            {
                if (_queue.Count == 0 && Volatile.Read(ref _running) == 0 &&
                    DateTime.UtcNow - new DateTime(Interlocked.Read(ref _lastWorkTicks), DateTimeKind.Utc) >= quiet)
                    return;
                Thread.Sleep(20);
            }
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in _queue.GetConsumingEnumerable())
            {
                Volatile.Write(ref _running, 1);
                try
                {
                    callback(state);
                    AfterEach?.Invoke();
                }
                catch (Exception e)
                {
                    // On a phone an exception that reaches the UI thread ends the app; here it is shown and the phone goes on.
                    Console.Error.WriteLine("! unhandled on the UI thread: " + e);
                }
                finally
                {
                    Interlocked.Exchange(ref _lastWorkTicks, DateTime.UtcNow.Ticks);
                    Volatile.Write(ref _running, 0);
                }
            }
        }
    }
}
