// Stand-in for Apple's AppKit application objects: the application and its run loop, the status item, popover,
// alert and workspace. What they show goes to the text Screen.
using System.Xml.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit;

public class NSApplication : NSResponder
{
    private bool _running;
    private bool _terminating;

    public static NSApplication SharedApplication { get; } = new();

    public NSApplicationDelegate? Delegate { get; set; }

    public static void Init() => _ = SharedApplication;
    public void ActivateIgnoringOtherApps(bool flag) { }

    // Loads Info.plist's NSMainNibFile (it holds the delegate), calls DidFinishLaunching and runs the main loop on this
    // thread, while standard input drives the Screen, until Terminate.
    public static void Main(string[] args)
    {
        var app = SharedApplication;
        var plist = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Info.plist"));
        var nib = plist.Descendants("key").FirstOrDefault(k => k.Value == "NSMainNibFile")?.ElementsAfterSelf().FirstOrDefault()?.Value;
        app._running = true;
        new Thread(Screen.ReadInput) { IsBackground = true, Name = "stdin" }.Start();
        MainLoop.Run(() => !app._running, () =>
        {
            if (nib != null)
                NibLoader.Load(nib, app);
            app.Delegate?.DidFinishLaunching(new NSNotification());
        });
        // As on macOS, termination ends the process.
        Environment.Exit(0);
    }

    [Export("terminate:")]
    public void Terminate(NSObject? sender) => MainLoop.Post(() =>
    {
        if (_terminating)
            return;
        _terminating = true;
        Screen.Print("== terminated");
        _running = false;
    });

    // The windows on the screen.
    public NSWindow[] Windows => Screen.Windows;
}

public class NSApplicationDelegate : NSObject
{
    public virtual void DidFinishLaunching(NSNotification notification)
    {
    }
}

// Posts to the main loop; installed as current on it. Without a loop (tests) it runs blocks inline.
public class AppKitSynchronizationContext : SynchronizationContext
{
    public override void Post(SendOrPostCallback d, object? state) => MainLoop.Post(() => d(state));

    public override void Send(SendOrPostCallback d, object? state) => MainLoop.Invoke(() => d(state));

    public override SynchronizationContext CreateCopy() => this;
}

public class NSWorkspace : NSObject
{
    public static NSWorkspace SharedWorkspace { get; } = new();

    // Opens nothing: the screen says what would be opened.
    public bool OpenUrl(NSUrl url)
    {
        Screen.Print("open " + url);
        return true;
    }
}

public class NSStatusBar : NSObject
{
    public static NSStatusBar SystemStatusBar { get; } = new();

    public NSStatusItem CreateStatusItem(nfloat length) => new();
}

public class NSStatusItem : NSObject
{
    public NSStatusBarButton Button { get; } = new();
}

public class NSPopover : NSResponder
{
    private readonly NSWindow _window;

    public NSPopover() => _window = new NSWindow { Popover = this };

    public NSViewController? ContentViewController { get; set; }

    public bool Shown => _window.IsVisible;

    public void Show(CGRect relativeToRect, NSView positioningView, NSRectEdge preferredEdge)
    {
        if (Shown)
            return;
        _window.ContentView = ContentViewController?.View;
        _window.MakeKeyAndOrderFront(this);
    }

    public void Close() => _window.Close();
}

// RunModal runs a nested main loop until a button is answered (the `answer N` command).
public class NSAlert : NSObject
{
    private readonly List<string> _buttons = [];
    private Action<nint>? _onEnded;
    private nint? _answer;

    public string MessageText { get; set; } = "";

    public string InformativeText { get; set; } = "";

    internal IReadOnlyList<string> ButtonTitles => _buttons;

    public NSButton AddButton(string title)
    {
        _buttons.Add(title);
        return new NSButton { Title = title };
    }

    public nint RunModal()
    {
        nint result = 0;
        MainLoop.Invoke(() =>
        {
            Open(null);
            MainLoop.Run(() => _answer != null);
            result = _answer!.Value;
        });
        return result;
    }

    public void BeginSheetModalForWindow(NSWindow sheetWindow, Action<nint> handler) => MainLoop.Invoke(() => Open(handler));

    private void Open(Action<nint>? onEnded)
    {
        if (_buttons.Count == 0)
            _buttons.Add("OK");
        _answer = null;
        _onEnded = onEnded;
        Screen.Show(this);
    }

    internal void Answer(int button)
    {
        if (button < 1 || button > _buttons.Count)
            throw new FormatException($"the alert has no button {button}");
        Screen.Hide(this, "closed");
        _answer = (nint)NSAlertButtonReturn.First + button - 1;
        _onEnded?.Invoke(_answer.Value);
    }
}

public enum NSAlertButtonReturn
{
    First = 1000
}

public enum NSRectEdge
{
    MinYEdge = 1
}
