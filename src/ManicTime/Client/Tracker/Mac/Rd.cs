/*
 * Returns a fixed JSON literal from G; every call returns the same text.
 */
namespace ManicTime.Client.Tracker.Mac;

public class Rd
{
    public string G()
    {
        return "{\"application\":{\"_releaseDateAllowOverride\":\"forbid\",\"releaseDate\":\"2026-06-01\"}}";
    }
}
