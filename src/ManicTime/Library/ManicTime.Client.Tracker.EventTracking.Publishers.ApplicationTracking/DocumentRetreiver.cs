namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

/// <summary>
/// Marks a plug-in class that the tracker asks for the current document of an application.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class DocumentRetreiverAttribute : Attribute
{
    public DocumentCacheOption DocumentCacheOption { get; set; }

    /// <summary>
    /// Retrievers are asked in ascending order; the first document wins.
    /// </summary>
    public int CallOrder { get; set; }
}

public enum DocumentCacheOption
{
    None,
    Folder
}

public interface IDocumentRetreiver
{
    DocumentInfo GetDocument(ApplicationInfo application);
}

public class DocumentInfo
{
    public DocumentInfo(string name, string? pathOrUrl)
    {
        Name = name;
        PathOrUrl = pathOrUrl;
    }

    public string Name { get; }

    public string? PathOrUrl { get; }
}

public class ApplicationInfo
{
    public ApplicationInfo(string processName)
    {
        ProcessName = processName;
    }

    public string ProcessName { get; }
}
