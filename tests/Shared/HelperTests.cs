/*
 * Tests AsyncLock's try-lock with and without a timeout. Also tests that ErrorReportService writes
 * an ExceptionInfo into a report file, together with the version, email, license, user text,
 * messages and the inner exception's error code.
 */
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AsyncHelpers;
using Oblatix.ManicTime.Shared.ErrorReports;

namespace Tests.Shared;

public class HelperTests
{
    [Fact]
    public async Task A_held_lock_is_not_taken_within_a_timeout_and_is_taken_after_release()
    {
        var asyncLock = new AsyncLock();
        // Without a timeout, TryLockAsync waits until it gets the lock and returns a handle whose
        // Dispose releases it.
        var held = await asyncLock.TryLockAsync();

        // With a 50 ms timeout on a held lock, the result is null, and a try with no timeout stays
        // pending.
        Assert.Null(await asyncLock.TryLockAsync(TimeSpan.FromMilliseconds(50)));
        var waiting = asyncLock.TryLockAsync();
        Assert.False(waiting.IsCompleted);

        held.Dispose();
        using (await waiting)
        {
        }
        // Once the waiter's handle is disposed, a zero timeout gets the free lock at once.
        using var again = await asyncLock.TryLockAsync(TimeSpan.Zero);
        Assert.NotNull(again);
    }

    [Fact]
    public async Task The_error_report_file_holds_the_report_and_the_inner_exceptions_error_code()
    {
        var folder = Path.Combine(Path.GetTempPath(), "reports-" + Guid.NewGuid().ToString("N"));
        var inner = new InvalidOperationException("no answer");
        // The code is set on the inner exception only; ExceptionInfo.Create on the outer exception
        // still finds it.
        inner.Data["ErrorCode"] = "Server.Unreachable";
        var info = ExceptionInfo.Create(new Exception("sync failed", inner));
        try
        {
            // The folder name is unique and does not exist yet. The service creates it and writes
            // the report directly inside it.
            var path = await new ErrorReportService(folder).SaveAsync(info, "M1.2.3", "me@example.com", "it broke", "Trial",
                CancellationToken.None);

            Assert.Equal("Server.Unreachable", info.ErrorCodeInfo?.Code);
            Assert.Equal(folder, Path.GetDirectoryName(path));
            var text = await File.ReadAllTextAsync(path);
            foreach (var expected in new[] { "Version: M1.2.3", "Email: me@example.com", "License: Trial", "it broke",
                         "Error code: Server.Unreachable", "sync failed", "no answer" })
                Assert.Contains(expected, text);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
