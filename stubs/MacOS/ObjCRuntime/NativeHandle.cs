// Stand-in for Apple's ObjCRuntime bindings: only the members this program uses.
namespace ObjCRuntime;

public readonly struct NativeHandle
{
    public static readonly NativeHandle Zero = default;

    private readonly nint _handle;

    public NativeHandle(nint handle) => _handle = handle;

    public static implicit operator nint(NativeHandle value) => value._handle;

    public static implicit operator NativeHandle(nint value) => new(value);
}

public class Selector
{
    public Selector(string name) => Name = name;

    public string Name { get; }

    public override string ToString() => Name;
}
