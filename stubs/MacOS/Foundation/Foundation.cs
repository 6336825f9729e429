// Stand-in for Apple's Foundation classes this program uses besides NSObject and the value types.
namespace Foundation;

public class NSUrl : NSObject
{
    public NSUrl(string urlString) => AbsoluteString = urlString;

    public string AbsoluteString { get; }

    /// <summary>
    /// Any string is kept as given. Apple's FromString gives null for a string that is not a valid
    /// URL.
    /// </summary>
    public static NSUrl FromString(string s) => new(s);

    public static NSUrl CreateFileUrl(string path, bool isDir, NSUrl? relativeToUrl)
    {
        var basePath = relativeToUrl != null ? new Uri(relativeToUrl.AbsoluteString).LocalPath : Environment.CurrentDirectory;
        var full = Path.GetFullPath(path, basePath).TrimEnd('/');
        return new(new Uri(full + (isDir ? "/" : "")).AbsoluteUri);
    }

    public override string ToString() => AbsoluteString;
}

public class NSUrlRequest : NSObject
{
    public NSUrlRequest(NSUrl url) => Url = url;

    public NSUrl Url { get; }
}

// Nibs and Info.plist come from the application's base directory.
public class NSBundle : NSObject
{
    public static NSBundle MainBundle { get; } = new();
}

public class NSAutoreleasePool : NSObject
{
}

public class NSNotification : NSObject
{
}

public class NSAppleEventDescriptor : NSObject
{
}

// There is no AppleScript here: every script fails with an error dictionary, as a failed script does on macOS.
public class NSAppleScript : NSObject
{
    public NSAppleScript(string source)
    {
    }

    public NSAppleEventDescriptor? ExecuteAndReturnError(out NSDictionary errorInfo)
    {
        errorInfo = new NSDictionary(new Dictionary<NSObject, NSObject>
        {
            [new NSString("NSAppleScriptErrorNumber")] = new NSNumber(-1750),
            [new NSString("NSAppleScriptErrorMessage")] = new NSString("AppleScript is not available on this system.")
        });
        return null;
    }
}

public struct NSRange
{
    public nint Location;
    public nint Length;

    public NSRange(nint start, nint len)
    {
        Location = start;
        Length = len;
    }
}

public class NSAttributedString : NSObject
{
    internal readonly List<(NSString Name, NSObject Value, NSRange Range)> Attributes = [];

    public NSAttributedString(string str) => Value = str;

    public string Value { get; private protected set; }

    public nint Length => Value.Length;
}

public class NSMutableAttributedString : NSAttributedString
{
    public NSMutableAttributedString(string str) : base(str)
    {
    }

    /// <summary>
    /// The range is not checked, unlike Apple's, which throws when it runs past the end.
    /// Overlapping calls are all kept rather than replacing earlier values.
    /// </summary>
    public void AddAttribute(NSString attributeName, NSObject value, NSRange range) => Attributes.Add((attributeName, value, range));

    public void Append(NSAttributedString attrString)
    {
        var offset = Length;
        Value += attrString.Value;
        Attributes.AddRange(attrString.Attributes.Select(a => (a.Name, a.Value, new NSRange(a.Range.Location + offset, a.Range.Length))));
    }

    internal void SetString(string value)
    {
        Value = value;
        Attributes.Clear();
    }
}
