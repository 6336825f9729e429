using System.Reactive.Concurrency;

using Oblatix.ManicTime.Shared.Logging;

namespace Oblatix.ManicTime.Shared;

/// <summary>Runs its action on the first Dispose only.</summary>
public class Disposable(Action onDispose) : IDisposable
{
    private Action? _onDispose = onDispose;

    public void Dispose() => Interlocked.Exchange(ref _onDispose, null)?.Invoke();
}

public static class TaskExtensions
{
    /// <summary>Lets the task run on unobserved; a fault is logged.</summary>
    public static void Forget(this Task task) =>
        task.ContinueWith(t => ApplicationLog.WriteError(t.Exception!), CancellationToken.None,
            TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
}

public static class ObjectExtensions
{
    public static T MustNotBeNull<T>(this T? value) where T : class =>
        value ?? throw new InvalidOperationException($"A value of {typeof(T).Name} must not be null.");
}

public static class SafeSubscribeExtensions
{
    /// <summary>Subscribes so that a throwing handler or a failing source is logged and does not end the process.</summary>
    public static IDisposable SafeSubscribe<T>(this IObservable<T> source, Action<T> onNext) =>
        source.Subscribe(new SafeObserver<T>(onNext));

    private sealed class SafeObserver<T>(Action<T> onNext) : IObserver<T>
    {
        public void OnNext(T value)
        {
            try
            {
                onNext(value);
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
        }

        public void OnError(Exception error) => ApplicationLog.WriteError(error);

        public void OnCompleted()
        {
        }
    }
}

public static class Schedulers
{
    public static IScheduler TaskPool => TaskPoolScheduler.Default;
}
