// Stand-in for Apple's AppKit controls: they keep their state; a click raises Activated or sends the action.
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit;

public class NSControl : NSView
{
    private NSCell? _cell;

    public NSControl()
    {
    }

    public NSControl(CGRect frameRect) : base(frameRect)
    {
    }

    // As in the bindings: a handler on Activated takes the place of the control's target and action.
    public event EventHandler? Activated;

    public bool Enabled { get; set; } = true;

    public string StringValue { get; set; } = "";

    public Selector? Action { get; set; }

    public NSObject? Target { get; set; }

    public NSTextAlignment Alignment { get; set; }

    public NSFont? Font { get; set; }

    public NSCell Cell => _cell ??= new NSCell();

    // Radio buttons with the same key and superview form a group.
    internal string? ActionKey => Activated != null ? "Activated" : Action?.Name;

    public virtual void PerformClick(NSObject? sender)
    {
        if (Enabled)
            SendAction();
    }

    public override void MouseDown(NSEvent theEvent) => PerformClick(this);

    internal void SendAction() => NibLoader.Activate(this, Activated, Action, Target);
}

public class NSButton : NSControl
{
    private NSAttributedString? _attributedTitle;
    internal NSButtonType Type = NSButtonType.MomentaryPushIn;

    public NSButton()
    {
    }

    public NSButton(CGRect frameRect) : base(frameRect)
    {
    }

    public string Title { get; set; } = "";

    public NSCellStateValue State { get; set; }

    public NSAttributedString AttributedTitle
    {
        get => _attributedTitle ?? new NSAttributedString(Title);
        set
        {
            _attributedTitle = value;
            Title = value.Value;
        }
    }

    public void SetButtonType(NSButtonType aType) => Type = aType;

    public override void PerformClick(NSObject? sender)
    {
        if (!Enabled)
            return;
        if (Type == NSButtonType.Switch)
            State = State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
        else if (Type == NSButtonType.Radio)
        {
            State = NSCellStateValue.On;
            foreach (var other in Superview?.Subviews.OfType<NSButton>() ?? [])
            {
                if (other != this && other.Type == NSButtonType.Radio && other.ActionKey != null && other.ActionKey == ActionKey)
                    other.State = NSCellStateValue.Off;
            }
        }
        SendAction();
    }
}

public class NSStatusBarButton : NSButton
{
}

public class NSPopUpButton : NSButton
{
    public override void PerformClick(NSObject? sender)
    {
        if (Enabled)
            Menu?.PopUpMenu(null, new CGPoint(0, Bounds.Height), this);
    }
}

public class NSTextField : NSControl
{
    public NSColor? TextColor { get; set; }

    public NSColor? BackgroundColor { get; set; }

    public bool DrawsBackground { get; set; }

    public bool Bordered { get; set; } = true;

    public bool Selectable { get; set; } = true;

    public bool Editable { get; set; } = true;
}

public class NSSecureTextField : NSTextField
{
}

public class NSTextView : NSView
{
    public bool RichText { get; set; } = true;

    public bool Editable { get; set; } = true;

    public NSTextStorage TextStorage { get; } = new();

    public string Value
    {
        get => TextStorage.Value;
        set => TextStorage.SetString(value);
    }
}

public class NSTextStorage : NSMutableAttributedString
{
    public NSTextStorage() : base("")
    {
    }
}

public class NSScrollView : NSView
{
    private NSView? _documentView;

    public NSScrollView()
    {
    }

    public NSScrollView(CGRect frameRect) : base(frameRect)
    {
    }

    public NSView? DocumentView
    {
        get => _documentView;
        set
        {
            _documentView?.RemoveFromSuperview();
            _documentView = value;
            if (value != null)
                AddSubview(value);
        }
    }
}

public class NSProgressIndicator : NSView
{
}

public class NSBox : NSView
{
}

public class NSMatrix : NSControl
{
}

public class NSStackView : NSView
{
    public NSStackView()
    {
    }

    public NSStackView(CGRect frameRect) : base(frameRect)
    {
    }

    public NSUserInterfaceLayoutOrientation Orientation { get; set; }

    // Each view goes after the previous one, along the orientation (no constraints here).
    public void AddView(NSView view, NSStackViewGravity gravity)
    {
        // gravity is ignored, so all views form one run, whereas AppKit places them in separate
        // gravity areas.
        var (last, f) = (Subviews.LastOrDefault()?.Frame ?? default, view.Frame);
        view.Frame = Orientation == NSUserInterfaceLayoutOrientation.Horizontal
            ? new CGRect(last.X + last.Width, 0, f.Width, f.Height)
            : new CGRect(0, last.Y + last.Height, f.Width, f.Height);
        AddSubview(view);
    }
}

public class NSLayoutXAxisAnchor : NSObject
{
    /// <summary>
    /// Ignores the anchor and returns a constraint that does nothing when activated, unlike AppKit,
    /// where the constraint ties the two anchors together for layout.
    /// </summary>
    public NSLayoutConstraint ConstraintEqualTo(NSLayoutXAxisAnchor anchor) => new();
}

public class NSLayoutConstraint : NSObject
{
    public bool Active { get; set; }
}

public class NSMenu : NSObject
{
    internal readonly List<NSMenuItem> Items = [];

    // Shows the menu on the text screen; its items are then clicked by their outlet names.
    public bool PopUpMenu(NSMenuItem? item, CGPoint location, NSView? view)
    {
        // Returns true at once whatever happens next, whereas AppKit's call tracks the menu and
        // returns whether an item was chosen.
        Screen.ShowMenu(this);
        return true;
    }
}

public class NSMenuItem : NSObject
{
    public event EventHandler? Activated;

    public string Title { get; set; } = "";

    public NSCellStateValue State { get; set; }

    public bool Hidden { get; set; }

    public bool Enabled { get; set; } = true;

    public NSImage? Image { get; set; }

    public NSImage? OnStateImage { get; set; } = new();

    public NSImage? OffStateImage { get; set; }

    public Selector? Action { get; set; }

    public NSObject? Target { get; set; }

    internal void Click() => NibLoader.Activate(this, Activated, Action, Target);
}

public class NSTableView : NSControl
{
    internal readonly List<NSTableColumn> Columns = [];

    public NSTableViewDelegate? Delegate { get; set; }

    public NSTableViewDataSource? DataSource { get; set; }

    public bool AllowsEmptySelection { get; set; } = true;

    public bool AllowsMultipleSelection { get; set; }

    public nint SelectedRow { get; private set; } = -1;

    internal nint RowCount => DataSource?.GetRowCount(this) ?? 0;

    public void AddColumn(NSTableColumn tableColumn) => Columns.Add(tableColumn);

    public void SelectRow(nint row, bool byExtendingSelection)
    {
        // byExtendingSelection is ignored and only one row is ever selected, unlike AppKit, which
        // adds the row to the selection when that flag is true.
        if (row >= 0 && row < RowCount)
            SelectedRow = row;
    }

    // No reuse queue here: the delegate always makes a new view.
    public NSView? MakeView(string identifier, NSObject? owner) => null;
}

public class NSTableColumn : NSObject
{
    public NSTableColumn(string identifier) => Identifier = identifier;

    public string Identifier { get; }

    public NSTableHeaderCell HeaderCell { get; } = new();

    public nfloat Width { get; set; }
}

public class NSTableViewDelegate : NSObject
{
    public virtual NSView? GetViewForItem(NSTableView tableView, NSTableColumn? tableColumn, nint row) => null;
}

public class NSTableViewDataSource : NSObject
{
    public virtual nint GetRowCount(NSTableView tableView) => 0;
}

public class NSCell : NSObject
{
    public string StringValue { get; set; } = "";

    public bool Wraps { get; set; }
}

public class NSTableHeaderCell : NSCell
{
}

public class NSImage : NSObject
{
}

public class NSColor : NSObject
{
    private NSColor(string name) => Name = name;

    internal string Name { get; }

    public static NSColor Orange { get; } = new("orange");

    public static NSColor Green { get; } = new("green");

    public static NSColor Red { get; } = new("red");

    public static NSColor ControlText { get; } = new("controlText");

    public static NSColor White { get; } = new("white");

    public static NSColor Gray { get; } = new("gray");
}

public class NSFont : NSObject
{
    /// <summary>
    /// The size is ignored and an empty font is returned, while AppKit returns the label font at
    /// that size.
    /// </summary>
    public static NSFont LabelFontOfSize(nfloat fontSize) => new();
}

public static class NSStringAttributeKey
{
    public static NSString ForegroundColor { get; } = new("NSColor");

    public static NSString ParagraphStyle { get; } = new("NSParagraphStyle");

    public static NSString UnderlineStyle { get; } = new("NSUnderline");
}

public class NSMutableParagraphStyle : NSObject
{
    public NSTextAlignment Alignment { get; set; }
}

public enum NSTextAlignment
{
    Center = 2
}

public enum NSCellStateValue
{
    Off = 0,
    On = 1
}

public enum NSButtonType
{
    Switch = 3,
    Radio = 4,
    MomentaryPushIn = 7
}

public enum NSUserInterfaceLayoutOrientation
{
    Horizontal = 0,
    Vertical = 1
}

public enum NSStackViewGravity
{
    Top = 1,
    Leading = 1
}

[Flags]
public enum NSViewResizingMask
{
    WidthSizable = 2,
    HeightSizable = 16
}
