using AppKit;
using Autofac;
using Foundation;

namespace ManicTime.Mac;

/// <summary>
/// Creates a window controller from the container and brings its window to the front.
/// </summary>
public class WindowManager
{
    private readonly ILifetimeScope _scope;

    public WindowManager(ILifetimeScope scope)
    {
        _scope = scope;
    }

    public void Show<T>(NSObject sender) where T : NSWindowController
    {
        WindowHelper.OpenTopWindow(_scope.Resolve<T>(), sender);
    }
}
