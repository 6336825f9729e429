// Stand-in for the main run loop: a queue of blocks run on the thread that called NSApplication.Main.
// With no loop running (tests), blocks run inline on the calling thread.
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using AppKit;

namespace Foundation;

internal static class MainLoop
{
    private static readonly BlockingCollection<Action> Queue = new();
    private static Thread? _thread;
    private static volatile bool _waiting;
    private static long _lastActivity;

    private static bool Inline => _thread == null || _thread == Thread.CurrentThread;

    internal static void Invoke(Action action)
    {
        if (Inline)
        {
            action();
            return;
        }
        ExceptionDispatchInfo? error = null;
        using var done = new ManualResetEventSlim();
        Queue.Add(() =>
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
            Queue.Add(action);
    }

    // Runs queued blocks on this thread until done() holds (checked after each block); nests for modal loops.
    internal static void Run(Func<bool> done, Action? first = null)
    {
        var outerThread = _thread;
        var outerContext = SynchronizationContext.Current;
        _thread = Thread.CurrentThread;
        SynchronizationContext.SetSynchronizationContext(new AppKitSynchronizationContext());
        if (first != null)
            Queue.Add(first);
        try
        {
            while (!done())
            {
                _waiting = true;
                var action = Queue.Take();
                _waiting = false;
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

    // Blocks until the loop has waited for work, with an empty queue, for a short quiet time.
    internal static void WaitIdle()
    {
        while (!(_waiting && Queue.Count == 0 && Environment.TickCount64 - _lastActivity >= 200))
            Thread.Sleep(20);
    }
}
