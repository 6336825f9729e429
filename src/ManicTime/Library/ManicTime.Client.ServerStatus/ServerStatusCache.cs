using ManicTime.Client.Web.Localization;
using Oblatix.ManicTime.Shared.ObservableClocks;

namespace ManicTime.Client.ServerStatus;

/// <summary>
/// The outcome of the last send to the data server. Tags travel with the same send, so the tag
/// row shows the same recorded send as the data row.
/// </summary>
public class ServerStatusCache
{
    private readonly object _lock = new();
    private bool _inProgress;
    private DateTimeOffset? _sentTime;
    private Exception? _error;

    public ServerStatusViewItem GetServerStatusViewItem(HardcodedWebClientTranslation translation)
    {
        lock (_lock)
        {
            var item = new SyncStatusViewItem(_inProgress, translation.GetSentAgoText(_sentTime, ObservableClock.Now), _error);
            return new ServerStatusViewItem(item, item);
        }
    }

    internal void RecordStart()
    {
        lock (_lock)
        {
            _inProgress = true;
        }
    }

    /// <summary>
    /// Ends the send: a success sets the sent time and clears the error; a failure keeps the
    /// last sent time.
    /// </summary>
    internal void RecordEnd(DateTimeOffset? sentTime, Exception? error)
    {
        lock (_lock)
        {
            _inProgress = false;
            _sentTime = sentTime ?? _sentTime;
            _error = error;
        }
    }
}

public class ServerStatusViewItem(SyncStatusViewItem dataSync, SyncStatusViewItem tagSync)
{
    public SyncStatusViewItem DataSync { get; } = dataSync;
    public SyncStatusViewItem TagSync { get; } = tagSync;

    public bool IsSynchronizing() => DataSync.InProgress || TagSync.InProgress;
}

public class SyncStatusViewItem(bool inProgress, string sentAgoText, Exception? error)
{
    public bool InProgress { get; } = inProgress;
    public string SentAgoText { get; } = sentAgoText;
    public Exception? Error { get; } = error;
}
