// Stand-in for AppKit's nib loading: reads <name>.xib from the application's base directory.
// The XIB dialect, a strict subset of Interface Builder's XIB XML:
// - <document><objects>. customObject id="-2" is File's Owner (the loading controller), id="-1" First Responder
//   (as action target: the responder chain), id="-3" the application; other customObjects are created.
// - Elements making objects: window, view, customView, button, textField, secureTextField, textView, scrollView,
//   progressIndicator, popUpButton, menu, menuItem, stackView, tableView, box, matrix, wkWebView, customObject;
//   customClass="X": the class with [Register("X")] (else named X). Other elements are looked through, and a
//   key="cell" child lends its attributes to its control.
// - Nesting: <view key="contentView"> in a window; views inside a view (<subviews>) are subviews, inside a
//   scrollView its document view; a menu inside a popUpButton is its menu; menuItems inside a menu its items.
// - Attributes: id, customClass, title, stringValue, identifier, hidden="YES", enabled="NO", editable="YES" (text
//   fields without it are labels), state="on", type="radio|check"; <rect key="frame" x y width height/>
//   (a click hits the topmost view at the control's centre; without a frame, the control itself).
// - <connections> in an element: <outlet property="p" destination="id"/> sets its property p ([Outlet], or
//   window, view, delegate); <action selector="s:" target="id"/> sets its action.
// - The owner's window/view: its window/view outlet, else the first top-level one. Then AwakeFromNib on all.
//   Windows show only from code (write visibleAtLaunch="NO").
// Window (owner NSWindowController("AboutView")):
// <document type="com.apple.InterfaceBuilder3.Cocoa.XIB" version="3.0"><objects>
//   <customObject id="-2" customClass="AboutViewController"><connections><outlet property="window" destination="w"/>
//     <outlet property="VersionInfo" destination="v"/></connections></customObject>
//   <window id="w" customClass="AboutView" title="About" visibleAtLaunch="NO"><view key="contentView" id="c">
//     <rect key="frame" x="0" y="0" width="400" height="200"/><subviews><textField id="v" stringValue="Version"/>
//     <button id="b" title="Change license"><rect key="frame" x="20" y="20" width="150" height="24"/>
//       <connections><action selector="OnChangeLicense:" target="-2"/></connections></button>
//   </subviews></view></window></objects></document>
// View: the owner's <outlet property="view" destination="r"/> and
//   <customView id="r" customClass="SendNowView"><rect key="frame" …/><subviews>…</subviews></customView>
using System.Reflection;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using WebKit;

namespace AppKit;

internal static class NibLoader
{
    private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    private static Dictionary<string, Type>? _classes;

    private sealed class Nib(NSObject owner)
    {
        public readonly Dictionary<string, NSObject?> Ids = new() { ["-1"] = null, ["-2"] = owner, ["-3"] = NSApplication.SharedApplication };
        public readonly List<NSObject> Created = [];
        public readonly List<NSObject> TopLevel = [];
        public readonly List<(NSObject Source, XElement Connection)> Connections = [];
        public NSObject Owner => Ids["-2"]!;
    }

    internal static void Load(string nibName, NSObject owner)
    {
        var path = Path.Combine(AppContext.BaseDirectory, nibName + ".xib");
        var objects = XDocument.Load(path).Root?.Element("objects") ?? throw new InvalidDataException(path + ": no <objects>");
        var nib = new Nib(owner);
        foreach (var element in objects.Elements())
            Build(element, null, nib);
        foreach (var (source, connection) in nib.Connections)
        {
            var id = (string?)connection.Attribute("destination") ?? (string?)connection.Attribute("target") ?? "-1";
            if (!nib.Ids.TryGetValue(id, out var destination))
                throw new InvalidDataException($"{path}: no object with id {id}");
            if (connection.Name.LocalName == "outlet")
                SetOutlet(source, (string)connection.Attribute("property")!, destination);
            else if (connection.Name.LocalName == "action")
                SetAction(source, new Selector((string)connection.Attribute("selector")!), destination);
        }
        if (owner is NSWindowController { HasWindow: false } windowController)
            windowController.Window = nib.TopLevel.OfType<NSWindow>().FirstOrDefault()!;
        if (owner is NSViewController { HasView: false } viewController)
            viewController.View = nib.TopLevel.OfType<NSView>().FirstOrDefault()!;
        if (owner is NSApplication { Delegate: null } app)
            app.Delegate = nib.TopLevel.OfType<NSApplicationDelegate>().FirstOrDefault();
        foreach (var created in nib.Created)
            created.AwakeFromNib();
        owner.AwakeFromNib();
    }

    private static void Build(XElement element, NSObject? parent, Nib nib)
    {
        var name = element.Name.LocalName;
        var id = (string?)element.Attribute("id");
        NSObject? obj = null;
        if (name == "connections")
        {
            if (parent != null)
                nib.Connections.AddRange(element.Elements().Select(c => (parent, c)));
            return;
        }
        if (name == "customObject" && id is "-1" or "-2" or "-3")
            obj = nib.Ids[id];
        else if (ElementType(name) is { } type && (string?)element.Attribute("key") != "cell")
        {
            obj = Create(Resolve((string?)element.Attribute("customClass"), type));
            obj.NibOwner = nib.Owner;
            nib.Created.Add(obj);
            if (id != null)
                nib.Ids[id] = obj;
            Apply(obj, element);
            Attach(parent, obj, nib);
        }
        foreach (var child in element.Elements())
        {
            if (child.Name.LocalName != "rect")
                Build(child, obj ?? parent, nib);
        }
    }

    private static Type? ElementType(string name) => name switch
    {
        "customView" => typeof(NSView),
        "customObject" => typeof(NSObject),
        "wkWebView" => typeof(WKWebView),
        _ => typeof(NSView).Assembly.GetType("AppKit.NS" + char.ToUpperInvariant(name[0]) + name[1..]) is { } t
            && (t.IsAssignableTo(typeof(NSView)) || t == typeof(NSWindow) || t == typeof(NSMenu) || t == typeof(NSMenuItem)) ? t : null
    };

    private static void Apply(NSObject obj, XElement element)
    {
        var cell = element.Elements().FirstOrDefault(c => (string?)c.Attribute("key") == "cell");
        string? A(string name) => (string?)element.Attribute(name) ?? (string?)cell?.Attribute(name);
        var title = A("title") ?? "";
        var on = A("state") == "on" ? NSCellStateValue.On : NSCellStateValue.Off;
        switch (obj)
        {
            case NSWindow window:
                window.Title = title;
                break;
            case NSButton button:
                button.Title = title;
                button.State = on;
                button.Type = A("type") switch { "radio" => NSButtonType.Radio, "check" => NSButtonType.Switch, _ => button.Type };
                break;
            case NSTextField textField:
                textField.StringValue = A("stringValue") ?? title;
                textField.Editable = A("editable") == "YES";
                break;
            case NSMenuItem item:
                item.Title = title;
                item.State = on;
                item.Hidden = A("hidden") == "YES";
                item.Enabled = A("enabled") != "NO";
                break;
        }
        if (obj is NSControl control)
            control.Enabled = A("enabled") != "NO";
        if (obj is NSView view)
        {
            view.Hidden = A("hidden") == "YES";
            view.Identifier = A("identifier");
            if (element.Elements("rect").FirstOrDefault(r => (string?)r.Attribute("key") == "frame") is { } rect)
                view.Frame = new CGRect(F(rect, "x"), F(rect, "y"), F(rect, "width"), F(rect, "height"));
        }
    }

    private static nfloat F(XElement rect, string name) => (nfloat)double.Parse((string?)rect.Attribute(name) ?? "0", System.Globalization.CultureInfo.InvariantCulture);

    private static void Attach(NSObject? parent, NSObject obj, Nib nib)
    {
        switch (parent, obj)
        {
            case (null, _):
                nib.TopLevel.Add(obj);
                break;
            case (NSWindow window, NSView view):
                window.ContentView = view;
                break;
            case (NSScrollView scrollView, NSView view):
                scrollView.DocumentView = view;
                break;
            case (NSView superview, NSView view):
                superview.AddSubview(view);
                break;
            case (NSResponder responder, NSMenu menu):
                responder.Menu = menu;
                break;
            case (NSMenu menu, NSMenuItem item):
                menu.Items.Add(item);
                break;
        }
    }

    private static Type Resolve(string? customClass, Type elementType)
    {
        if (customClass == null)
            return elementType;
        if (_classes == null || !_classes.ContainsKey(customClass))
        {
            _classes = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a == typeof(NSObject).Assembly || a.GetReferencedAssemblies().Any(r => r.Name == typeof(NSObject).Assembly.GetName().Name))
                .SelectMany(a => a.GetTypes())
                .Where(typeof(NSObject).IsAssignableFrom)
                .GroupBy(t => t.GetCustomAttribute<RegisterAttribute>(false)?.Name ?? t.Name)
                .ToDictionary(g => g.Key, g => g.OrderBy(t => !t.IsDefined(typeof(RegisterAttribute), false)).ThenBy(t => t.Assembly == typeof(NSObject).Assembly).First());
        }
        if (_classes.TryGetValue(customClass, out var type) && elementType.IsAssignableFrom(type))
            return type;
        Console.Error.WriteLine($"Unknown class {customClass} in Interface Builder file; using {elementType.Name}.");
        return elementType;
    }

    // As on macOS: the initWithCoder: constructor for objects from a nib, else the handle one, else the plain one.
    private static NSObject Create(Type type)
    {
        foreach (var argument in new object[] { new NSCoder(), NativeHandle.Zero, (nint)0 })
        {
            if (type.GetConstructor(Members & ~BindingFlags.DeclaredOnly, [argument.GetType()]) is { } constructor)
                return (NSObject)constructor.Invoke([argument]);
        }
        return (NSObject)Activator.CreateInstance(type, nonPublic: true)!;
    }

    private static void SetOutlet(NSObject source, string property, NSObject? value)
    {
        var pascalName = char.ToUpperInvariant(property[0]) + property[1..];
        for (var type = source.GetType(); type != null; type = type.BaseType)
        {
            if ((type.GetProperty(property, Members) ?? type.GetProperty(pascalName, Members)) is { CanWrite: true } p)
            {
                p.SetValue(source, value);
                return;
            }
        }
        throw new InvalidDataException($"{source.GetType().Name} has no outlet '{property}'");
    }

    private static void SetAction(NSObject source, Selector selector, NSObject? target)
    {
        switch (source)
        {
            case NSControl control:
                control.Action = selector;
                control.Target = target;
                break;
            case NSMenuItem item:
                item.Action = selector;
                item.Target = target;
                break;
        }
    }

    // A control or menu item's click: its Activated handler, else its action.
    internal static void Activate(NSObject sender, EventHandler? activated, Selector? action, NSObject? target)
    {
        if (activated != null)
            activated(sender, EventArgs.Empty);
        else if (action != null)
            SendAction(action.Name, target, sender);
    }

    // Sends an action: to its target, or without one to the sender's nib owner, then along the responder chain.
    private static bool SendAction(string selector, NSObject? target, NSObject sender)
    {
        var receivers = target != null ? [target] : Screen.ResponderChain().Prepend(sender.NibOwner);
        return receivers.OfType<NSObject>().Any(r => TryInvoke(r, selector, sender));
    }

    internal static bool TryInvoke(NSObject receiver, string selector, NSObject? sender)
    {
        for (var type = receiver.GetType(); type != null; type = type.BaseType)
        {
            foreach (var method in type.GetMethods(Members))
            {
                if (method.GetCustomAttribute<ActionAttribute>()?.Selector != selector && method.GetCustomAttribute<ExportAttribute>()?.Selector != selector)
                    continue;
                method.Invoke(receiver, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? [] : [sender], null);
                return true;
            }
        }
        return false;
    }
}
