namespace Oblatix.ManicTime.Shared.PublicServer;

/// <summary>A release the version service offers.</summary>
public class VersionDetails
{
    public string? Version { get; init; }

    public string DownloadUrl { get; init; } = string.Empty;
}
