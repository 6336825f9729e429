namespace ManicTime.Client.Synchronization;

/// <summary>A timeline the data server accepts, by its schema name.</summary>
public class SettingsServerTimeline
{
    public string SchemaName { get; init; } = string.Empty;
}
