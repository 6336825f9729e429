// Stand-in for Apple's Foundation.NSObject: a handle that Runtime.GetNSObject maps back.
using ObjCRuntime;

namespace Foundation;

public partial class NSObject : IDisposable
{
    public NSObject()
    {
        Handle = Runtime.Register(this);
    }

    /// <summary>
    /// The given handle is ignored and a new one is issued. Apple's constructor wraps that native
    /// handle instead.
    /// </summary>
    protected NSObject(NativeHandle handle) : this()
    {
    }

    protected NSObject(NSCoder coder) : this()
    {
    }

    public NativeHandle Handle { get; private set; }

    public virtual void AwakeFromNib()
    {
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (Handle != NativeHandle.Zero)
        {
            Runtime.Unregister(Handle);
            Handle = NativeHandle.Zero;
        }
    }
}

public class NSCoder : NSObject
{
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterAttribute : Attribute
{
    public RegisterAttribute()
    {
    }

    public RegisterAttribute(string name) => Name = name;

    public string? Name { get; }
}

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
public sealed class ExportAttribute : Attribute
{
    public ExportAttribute(string selector) => Selector = selector;

    public string Selector { get; }
}

[AttributeUsage(AttributeTargets.Property)]
public sealed class OutletAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Method)]
public sealed class ActionAttribute : Attribute
{
    public ActionAttribute(string selector) => Selector = selector;

    public string Selector { get; }
}
