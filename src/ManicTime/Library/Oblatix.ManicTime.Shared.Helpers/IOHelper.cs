namespace Oblatix.ManicTime.Shared.Helpers;

public static class IOHelper
{
    private const int Attempts = 3;

    /// <summary>Runs the action, trying again after a short wait when it throws an IOException (a file held by another writer).</summary>
    public static void PerformIOActionWithRetry(Action action)
    {
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                action();
                return;
            }
            catch (IOException) when (attempt < Attempts)
            {
                Thread.Sleep(100 * attempt);
            }
        }
    }
}
