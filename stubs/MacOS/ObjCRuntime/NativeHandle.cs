// Stand-in for Apple's ObjCRuntime bindings: only the members this program uses.
namespace ObjCRuntime;

public readonly struct NativeHandle : IEquatable<NativeHandle>
{
    public static readonly NativeHandle Zero = default;

    private readonly nint _handle;

    public NativeHandle(nint handle) => _handle = handle;

    public nint Handle => _handle;

    public static implicit operator nint(NativeHandle value) => value._handle;

    public static implicit operator NativeHandle(nint value) => new(value);

    public bool Equals(NativeHandle other) => _handle == other._handle;

    public override bool Equals(object? obj) => obj is NativeHandle other && Equals(other);

    public override int GetHashCode() => _handle.GetHashCode();

    public override string ToString() => "0x" + _handle.ToString("x");
}

public class Selector
{
    public Selector(string name) => Name = name;

    public string Name { get; }

    public override string ToString() => Name;
}
