// Stand-in for the main run loop: a queue of blocks run on the thread that called NSApplication.Main.
// With no loop running (tests), blocks run inline on the calling thread.
using System.Runtime.ExceptionServices;
using AppKit;

namespace Foundation;

internal static class MainLoop
{
    private static readonly Queue<Action> Pending = new();
    private static Thread? _thread;
    private static bool _waiting;
    private static long _lastActivity;

    // The loop (or a nested modal loop) waits for work with nothing queued.
    internal static bool Idle
    {
        get
        {
            lock (Pending)
                return _waiting && Pending.Count == 0;
        }
    }

    internal static void Invoke(Action action)
    {
        if (_thread == null || _thread == Thread.CurrentThread)
        {
            action();
            return;
        }
        ExceptionDispatchInfo? error = null;
        using var done = new ManualResetEventSlim();
        Add(() =>
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                error = ExceptionDispatchInfo.Capture(e);
            }
            finally
            {
                done.Set();
            }
        });
        done.Wait();
        error?.Throw();
    }

    internal static void Post(Action action)
    {
        if (_thread == null)
            action();
        else
            Add(action);
    }

    private static void Add(Action action)
    {
        lock (Pending)
        {
            Pending.Enqueue(action);
            Monitor.Pulse(Pending);
        }
    }

    // Runs queued blocks on this thread until done() holds (checked after each block); nests for modal loops.
    internal static void Run(Func<bool> done, Action? first = null)
    {
        var outerThread = _thread;
        var outerContext = SynchronizationContext.Current;
        _thread = Thread.CurrentThread;
        SynchronizationContext.SetSynchronizationContext(new AppKitSynchronizationContext());
        if (first != null)
            Add(first);
        try
        {
            while (!done())
            {
                Action action;
                lock (Pending)
                {
                    _waiting = true;
                    while (Pending.Count == 0)
                        Monitor.Wait(Pending);
                    _waiting = false;
                    action = Pending.Dequeue();
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("! unhandled exception on the main thread: " + e);
                }
                _lastActivity = Environment.TickCount64;
            }
        }
        finally
        {
            _thread = outerThread;
            SynchronizationContext.SetSynchronizationContext(outerContext);
        }
    }

    // Blocks until the loop has been idle for a short quiet time.
    internal static void WaitIdle()
    {
        while (!Idle || Environment.TickCount64 - _lastActivity < 200)
            Thread.Sleep(20);
    }
}
