// Stand-in for Apple's AppKit responders, views, windows and their controllers: state only, no drawing.
// Views tell their controllers when they appear in or leave a shown window; windows report to the text Screen.
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit;

public class NSEvent : NSObject
{
}

public class NSResponder : NSObject
{
    public NSResponder()
    {
    }

    protected NSResponder(NativeHandle handle) : base(handle)
    {
    }

    protected NSResponder(NSCoder coder) : base(coder)
    {
    }

    public NSMenu? Menu { get; set; }

    internal virtual NSResponder? NextResponder => null;

    public virtual bool BecomeFirstResponder() => true;

    public virtual void MouseDown(NSEvent theEvent) => NextResponder?.MouseDown(theEvent);
}

public class NSView : NSResponder
{
    private readonly List<NSView> _subviews = [];
    internal NSWindow? ContentOf;
    internal NSViewController? Controller;

    public NSView()
    {
    }

    public NSView(CGRect frameRect) => Frame = frameRect;

    protected NSView(NativeHandle handle) : base(handle)
    {
    }

    protected NSView(NSCoder coder) : base(coder)
    {
    }

    public CGRect Frame { get; set; }

    public CGRect Bounds => new(0, 0, Frame.Width, Frame.Height);

    public NSView[] Subviews => _subviews.ToArray();

    public NSView? Superview { get; private set; }

    public NSWindow? Window => Superview != null ? Superview.Window : ContentOf;

    public bool Hidden { get; set; }

    public bool AutoresizesSubviews { get; set; } = true;

    public bool WantsLayer { get; set; }

    public NSViewResizingMask AutoresizingMask { get; set; }

    public nfloat AlphaValue { get; set; } = 1;

    public string? Identifier { get; set; }

    public NSView? NextKeyView { get; set; }

    public NSLayoutXAxisAnchor LeadingAnchor { get; } = new();

    internal override NSResponder? NextResponder => Superview;

    public virtual bool AcceptsFirstMouse(NSEvent theEvent) => false;

    public void AddSubview(NSView aView)
    {
        aView.RemoveFromSuperview();
        _subviews.Add(aView);
        aView.Superview = this;
        if (Window is { IsVisible: true } window && Appear(aView) && !window.Showing)
            Screen.Refresh(window);
    }

    public void RemoveFromSuperview()
    {
        if (Superview == null)
            return;
        if (Window?.IsVisible == true)
            Disappear(this);
        Superview._subviews.Remove(this);
        Superview = null;
    }

    internal IEnumerable<NSView> Descendants() => _subviews.SelectMany(v => v.Descendants().Prepend(v));

    // Calls ViewWillAppear/ViewDidAppear on the controllers of the views of this tree; true when any appeared.
    internal static bool Appear(NSView view)
    {
        var controller = view.Controller is { Appeared: false } c ? c : null;
        var subviews = view.Subviews;
        if (controller != null)
        {
            controller.Appeared = true;
            controller.ViewWillAppear();
        }
        var any = controller != null;
        foreach (var subview in subviews)
            any |= Appear(subview);
        controller?.ViewDidAppear();
        return any;
    }

    internal static void Disappear(NSView view)
    {
        if (view.Controller is { Appeared: true } controller)
        {
            controller.Appeared = false;
            controller.ViewWillDisappear();
        }
        foreach (var subview in view.Subviews)
            Disappear(subview);
    }
}

public class NSWindow : NSResponder
{
    private NSView? _contentView;
    private bool _closing;
    internal NSPopover? Popover;
    internal bool Showing;

    public NSWindow()
    {
    }

    protected NSWindow(NativeHandle handle) : base(handle)
    {
    }

    protected NSWindow(NSCoder coder) : base(coder)
    {
    }

    public event EventHandler? WillClose;

    public string Title { get; set; } = "";

    public bool IsVisible { get; private set; }

    public NSWindowController? WindowController { get; internal set; }

    public NSView? ContentView
    {
        get => _contentView;
        set
        {
            if (_contentView != null)
                _contentView.ContentOf = null;
            value?.RemoveFromSuperview();
            _contentView = value;
            if (value != null)
                value.ContentOf = this;
        }
    }

    /// <summary>
    /// Only the content view is resized. The window has no frame here, unlike AppKit, which resizes
    /// the window around it.
    /// </summary>
    public void SetContentSize(CGSize size)
    {
        if (_contentView != null)
            _contentView.Frame = new CGRect(0, 0, size.Width, size.Height);
    }

    public virtual void MakeKeyAndOrderFront(NSObject? sender)
    {
        if (!IsVisible)
        {
            IsVisible = Showing = true;
            try
            {
                if (_contentView != null)
                    NSView.Appear(_contentView);
            }
            finally
            {
                Showing = false;
            }
        }
        Screen.Show(this);
    }

    public virtual void OrderOut(NSObject? sender) => Hide("closed");

    public void Miniaturize(NSObject? sender) => Hide("miniaturized");

    private void Hide(string how)
    {
        if (!IsVisible)
            return;
        if (_contentView != null)
            NSView.Disappear(_contentView);
        IsVisible = false;
        Screen.Hide(this, how);
    }

    public virtual void Close()
    {
        if (_closing)
            return;
        _closing = true;
        try
        {
            WillClose?.Invoke(this, EventArgs.Empty);
            OrderOut(this);
        }
        finally
        {
            _closing = false;
        }
    }

    [Export("performClose:")]
    public virtual void PerformClose(NSObject? sender) { if (WindowShouldClose?.Invoke(sender!) != false) Close(); }
    public Func<NSObject, bool>? WindowShouldClose { get; set; }
}

public class NSWindowController : NSResponder
{
    private readonly string? _windowNibName;
    private NSWindow? _window;
    private bool _loaded;

    public NSWindowController(string windowNibName) => _windowNibName = windowNibName;

    protected NSWindowController(NativeHandle handle) : base(handle)
    {
    }

    protected NSWindowController(NSCoder coder) : base(coder)
    {
    }

    // Loads the window nib on first use, as AppKit does.
    public NSWindow Window
    {
        get
        {
            if (_window == null && _windowNibName != null && !_loaded)
            {
                _loaded = true;
                NibLoader.Load(_windowNibName, this);
                WindowDidLoad();
            }
            return _window!;
        }
        set
        {
            _window = value;
            if (value != null)
                value.WindowController = this;
        }
    }

    internal bool HasWindow => _window != null;

    public virtual void WindowDidLoad()
    {
    }

    public virtual void ShowWindow(NSObject? sender) => Window.MakeKeyAndOrderFront(sender);

    public virtual void Close() => _window?.Close();
}

public class NSViewController : NSResponder
{
    private readonly string? _nibName;
    private NSView? _view;
    private bool _loaded;
    internal bool Appeared;

    public NSViewController()
    {
    }

    /// <summary>
    /// The bundle is ignored and the nib is found by name alone, unlike AppKit, which looks in the
    /// given bundle (the main bundle for null).
    /// </summary>
    public NSViewController(string? nibNameOrNull, NSBundle? nibBundleOrNull) => _nibName = nibNameOrNull;

    protected NSViewController(NativeHandle handle) : base(handle)
    {
    }

    protected NSViewController(NSCoder coder) : base(coder)
    {
    }

    // Loads the view nib on first use, as AppKit does.
    public NSView View
    {
        get
        {
            if (_view == null && _nibName != null && !_loaded)
            {
                _loaded = true;
                NibLoader.Load(_nibName, this);
            }
            return _view!;
        }
        set
        {
            _view = value;
            if (value != null)
                value.Controller = this;
        }
    }

    internal bool HasView => _view != null;

    public virtual void ViewWillAppear()
    {
    }

    public virtual void ViewDidAppear()
    {
    }

    public virtual void ViewWillDisappear()
    {
    }
}
