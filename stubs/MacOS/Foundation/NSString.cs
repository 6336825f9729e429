// Stand-in for Apple's Foundation value types: NSString, NSNumber, NSDictionary.
namespace Foundation;

public class NSString : NSObject
{
    public NSString(string value)
    {
        Value = value;
        BridgeTo(CoreFoundationObjects.CreateString(value));
    }

    ~NSString() => Dispose(false);

    public string Value { get; }

    public static explicit operator NSString(string value) => new(value);

    public static implicit operator string(NSString value) => value.Value;

    public override string ToString() => Value;

    public override bool Equals(object? obj) => obj is NSString other && other.Value == Value;

    public override int GetHashCode() => Value.GetHashCode();

    protected override void Dispose(bool disposing)
    {
        var cf = (nint)Handle;
        base.Dispose(disposing);
        if (cf != 0)
            CoreFoundationObjects.CFRelease(cf);
    }
}

public class NSNumber : NSObject
{
    private readonly long _value;

    public NSNumber(long value) => _value = value;

    public static NSNumber FromInt32(int value) => new(value);

    public int Int32Value => (int)_value;

    public override string ToString() => _value.ToString();
}

public class NSDictionary : NSObject
{
    private readonly Dictionary<NSObject, NSObject> _items;

    public NSDictionary() : this(new Dictionary<NSObject, NSObject>())
    {
    }

    public NSDictionary(Dictionary<NSObject, NSObject> items) => _items = items;

    public nuint Count => (nuint)_items.Count;

    /// <summary>
    /// NSNumber has no value equality here, so a number key matches only the same instance. In
    /// Apple's, equal numbers are equal keys.
    /// </summary>
    public bool TryGetValue(NSObject key, out NSObject value) => _items.TryGetValue(key, out value!);
}
