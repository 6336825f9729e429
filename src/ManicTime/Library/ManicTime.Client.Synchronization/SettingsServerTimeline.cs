namespace ManicTime.Client.Synchronization;

// A timeline the data server accepts.
public class SettingsServerTimeline
{
    public string SchemaName { get; init; } = string.Empty;
}
