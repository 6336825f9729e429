namespace ManicTime.Client.Web.Localization;

/// <summary>
/// The client's English texts.
/// </summary>
public class HardcodedWebClientTranslation
{
    public static HardcodedWebClientTranslation Instance { get; } = new();

    /// <summary>
    /// "Sent 5 minutes ago" from the time of the last successful send; "Never sent" without one.
    /// </summary>
    internal string GetSentAgoText(DateTimeOffset? sentTime, DateTimeOffset now)
    {
        if (sentTime == null)
        {
            return "Never sent";
        }
        var ago = now - sentTime.Value;
        if (ago < TimeSpan.FromMinutes(1))
        {
            return "Sent just now";
        }
        var (count, unit) = ago.TotalHours < 1 ? ((int)ago.TotalMinutes, "minute")
            : ago.TotalDays < 1 ? ((int)ago.TotalHours, "hour")
            : ((int)ago.TotalDays, "day");
        return $"Sent {count} {unit}{(count == 1 ? "" : "s")} ago";
    }
}
