// Stand-in for the display, as text. A window, popover or alert shown or closed: one line names it; a shown one then
// lists its controllers' outlets (`  name: Type "text" [hidden, disabled, on]`), controls made in code (`  -: …`)
// and table rows. Commands (standard input, or Execute): `SELECTOR:`, `click OUTLET` (or a code-made button's whole title),
// `type OUTLET TEXT`, `answer N`, `show`. From standard input a command waits for the main loop to be idle and, up
// to 10 seconds, for its target to be there and usable.
using System.Reflection;
using System.Text;
using CoreGraphics;
using Foundation;
using WebKit;

namespace AppKit;

public static class Screen
{
    private static readonly List<NSObject> Open = [];
    private static readonly object Gate = new();

    internal static NSWindow[] Windows => Open.OfType<NSWindow>().ToArray();

    public static TextWriter Output { get; set; } = Console.Out;

    // The last block printed (a screen, or a one-line notice such as `open URL`).
    public static string Last { get; private set; } = "";

    // Runs one command on the main thread; returns when it is done or has opened a modal alert. False (with a
    // `! reason` line) when it could not be done.
    public static bool Execute(string command)
    {
        var error = Send(command, out _);
        if (error != null)
            Print("! " + error);
        return error == null;
    }

    // The error, if any; retry tells whether the target may yet come (not there, hidden, disabled).
    private static string? Send(string command, out bool retry)
    {
        string? error = null;
        bool again = false, finished = false;
        var done = new ManualResetEventSlim();
        MainLoop.Post(() =>
        {
            try
            {
                error = Run(command);
                again = error != null;
            }
            catch (Exception e)
            {
                error = e is FormatException ? e.Message : e.ToString();
            }
            finally
            {
                finished = true;
                done.Set();
            }
        });
        while (!done.Wait(20) && !MainLoop.Idle)
        {
        }
        retry = again && finished;
        return finished ? error : null;
    }

    internal static void Print(string block)
    {
        lock (Gate)
        {
            Last = block;
            Output.WriteLine(block);
            Output.Flush();
        }
    }

    internal static void Show(NSObject shown)
    {
        Open.Remove(shown);
        Open.Add(shown);
        Print(Describe(shown));
    }

    internal static void Hide(NSObject hidden, string how)
    {
        Open.Remove(hidden);
        Print($"== {how} {Name(hidden)}");
    }

    internal static void Refresh(NSWindow window)
    {
        if (Open.Contains(window))
            Print(Describe(window));
    }

    internal static void ShowMenu(NSMenu menu)
    {
        var names = Controllers(Open.LastOrDefault() as NSWindow).SelectMany(OutletsOf).Where(o => o.Value != null).GroupBy(o => o.Value!).ToDictionary(g => g.Key, g => g.First().Name);
        Print(string.Join("\n  ", menu.Items.Select(i => Line(names.GetValueOrDefault(i, "-"), i)).Prepend("== menu")));
    }

    // Front controllers, the front window and its controller, the application and its delegate.
    internal static IEnumerable<NSObject?> ResponderChain()
    {
        var front = Open.LastOrDefault() as NSWindow;
        return Controllers(front).Concat([front, front?.WindowController, NSApplication.SharedApplication, NSApplication.SharedApplication.Delegate]);
    }

    private static string? Run(string line)
    {
        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        var front = Open.LastOrDefault();
        switch (words)
        {
            case ["show"]:
                Print(front == null ? "== nothing shown" : Describe(front));
                return null;
            case ["answer", var n]:
                if (front is not NSAlert alert)
                    return "no alert is open";
                alert.Answer(int.Parse(n));
                return null;
            case ["click", _, ..] when string.Join(' ', words[1..]) is var name:
                return Find(front, name) switch
                {
                    null => $"no outlet {name} on the screen",
                    NSMenuItem { Hidden: true } or NSView { Hidden: true } => $"{name} is hidden",
                    NSMenuItem { Enabled: false } or NSControl { Enabled: false } => $"{name} is disabled",
                    NSMenuItem item => Do(item.Click),
                    NSControl control when !HiddenAbove(control) => Do(() => Click(control)),
                    NSControl => $"{name} is hidden",
                    _ => throw new FormatException($"{name} cannot be clicked")
                };
            case ["type", var name, ..]:
                var text = words.Length > 2 ? words[2] : "";
                return Find(front, name) switch
                {
                    null => $"no outlet {name} on the screen",
                    NSView view when view.Hidden || HiddenAbove(view) => $"{name} is hidden",
                    NSTextField { Enabled: false } or NSTextField { Editable: false } => $"{name} is not editable",
                    NSTextField field => Do(() => field.StringValue = text),
                    NSScrollView { DocumentView: NSTextView { Editable: true } textView } => Do(() => textView.Value = text),
                    NSTextView { Editable: true } textView => Do(() => textView.Value = text),
                    _ => throw new FormatException($"{name} does not take text")
                };
            case [var selector] when selector.EndsWith(':'):
                var sender = (NSObject?)(front as NSWindow) ?? NSApplication.SharedApplication;
                return ResponderChain().OfType<NSObject>().Distinct().Any(r => NibLoader.TryInvoke(r, selector, sender)) ? null : $"nothing responds to {selector}";
            default:
                throw new FormatException("unknown command: " + line);
        }
    }

    private static string? Do(Action action)
    {
        action();
        return null;
    }

    // A mouse-down at the control's centre goes to the topmost view there, as AppKit's hit test does.
    private static void Click(NSControl control)
    {
        var frame = control.Frame;
        if (frame.Width <= 0 || frame.Height <= 0 || control.Superview == null)
        {
            control.PerformClick(control);
            return;
        }
        nfloat x = frame.X + frame.Width / 2, y = frame.Y + frame.Height / 2;
        var root = control.Superview;
        for (; root.Superview != null; root = root.Superview)
        {
            x += root.Frame.X;
            y += root.Frame.Y;
        }
        var hit = HitTest(root, x, y) ?? control;
        for (var v = hit; v != null; v = v.Superview)
        {
            if (v == control)
            {
                control.PerformClick(control);
                return;
            }
        }
        hit.MouseDown(new NSEvent());
    }

    private static NSView? HitTest(NSView view, nfloat x, nfloat y)
    {
        foreach (var subview in view.Subviews.Reverse())
        {
            if (!subview.Hidden && subview.Frame.Contains(x, y))
                return HitTest(subview, x - subview.Frame.X, y - subview.Frame.Y) ?? subview;
        }
        return null;
    }

    private static bool HiddenAbove(NSView view) => view.Superview is { } s && (s.Hidden || HiddenAbove(s));

    private static NSObject? Find(NSObject? front, string name) =>
        Controllers(front as NSWindow).SelectMany(OutletsOf).FirstOrDefault(o => o.Name == name).Value
        ?? Controllers(front as NSWindow).SelectMany(Unnamed).FirstOrDefault(c => (c as NSButton)?.Title == name);

    // Controls made in code (no outlet), outside hidden views and other controllers' views: listed as `-`, clicked by title.
    private static IEnumerable<NSControl> Unnamed(NSObject controller)
    {
        var outlets = OutletsOf(controller).Select(o => o.Value).ToHashSet();
        return Walk(RootOf(controller)).Where(c => !outlets.Contains(c));

        IEnumerable<NSControl> Walk(NSView? view) => view?.Subviews.Where(v => v.Controller == null || v.Controller == controller)
            .SelectMany(v => (v is NSControl c and not NSTableView ? [c] : Array.Empty<NSControl>()).Concat(v.Hidden ? [] : Walk(v))) ?? [];
    }

    private static NSView? RootOf(NSObject controller) =>
        (controller as NSViewController)?.View ?? (controller as NSWindowController)?.Window.ContentView;

    private static IEnumerable<NSObject> Controllers(NSWindow? window)
    {
        if (window == null)
            return [];
        var main = (NSObject?)window.WindowController ?? window.Popover?.ContentViewController ?? window.ContentView?.Controller;
        var nested = window.ContentView?.Descendants().Select(v => v.Controller).OfType<NSObject>() ?? [];
        return nested.Prepend(main).OfType<NSObject>().Distinct();
    }

    private static IEnumerable<(string Name, NSObject? Value)> OutletsOf(NSObject controller) =>
        Hierarchy(controller.GetType())
            .SelectMany(t => t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Where(p => p.IsDefined(typeof(OutletAttribute)))
            .Select(p => (p.Name, p.GetValue(controller) as NSObject));

    private static IEnumerable<Type> Hierarchy(Type? type)
    {
        for (; type != null && type != typeof(NSObject); type = type.BaseType)
            yield return type;
    }

    private static string Name(NSObject shown) => shown switch
    {
        NSAlert alert => $"alert \"{alert.MessageText}\"",
        NSWindow { Popover: not null } popover => "popover " + popover.ContentView?.GetType().Name,
        NSWindow window => $"window {window.GetType().Name} \"{window.Title}\"",
        _ => shown.GetType().Name
    };

    private static string Describe(NSObject shown)
    {
        var text = new StringBuilder("== " + Name(shown));
        if (shown is NSAlert alert)
        {
            if (alert.InformativeText.Length > 0)
                text.Append($"\n  {Quote(alert.InformativeText)}");
            for (var i = 0; i < alert.ButtonTitles.Count; i++)
                text.Append($"\n  {i + 1}: {Quote(alert.ButtonTitles[i])}");
            return text.ToString();
        }
        foreach (var controller in Controllers(shown as NSWindow))
        {
            text.Append($"\n  [{controller.GetType().Name}]");
            foreach (var outlet in OutletsOf(controller))
                text.Append("\n  " + Line(outlet.Name, outlet.Value));
            foreach (var control in Unnamed(controller))
                text.Append("\n  " + Line("-", control));
            foreach (var table in RootOf(controller)?.Descendants().OfType<NSTableView>() ?? [])
                text.Append(Rows(table));
        }
        return text.ToString();
    }

    private static string Line(string name, NSObject? value)
    {
        if (value == null)
            return name + ": -";
        var text = value switch
        {
            NSSecureTextField field => new string('*', field.StringValue.Length),
            NSTextField field => field.StringValue,
            NSButton button => button.Title,
            NSMenuItem item => item.Title,
            NSTextView textView => textView.Value,
            NSScrollView { DocumentView: NSTextView textView } => textView.Value,
            WKWebView webView => webView.Url?.AbsoluteString,
            _ => null
        };
        var flags = new List<string>();
        if (value is NSView { Hidden: true } or NSMenuItem { Hidden: true })
            flags.Add("hidden");
        if (value is NSControl { Enabled: false } or NSMenuItem { Enabled: false })
            flags.Add("disabled");
        if (value is NSButton { State: NSCellStateValue.On } or NSMenuItem { State: NSCellStateValue.On })
            flags.Add("on");
        if (value is NSButton { AttributedTitle: var title })
        {
            foreach (var (key, attribute, _) in title.Attributes)
            {
                if (key == NSStringAttributeKey.UnderlineStyle && attribute is NSNumber { Int32Value: not 0 })
                    flags.Add("underlined");
                else if (key == NSStringAttributeKey.ForegroundColor && attribute is NSColor color)
                    flags.Add(color.Name);
            }
        }
        return $"{name}: {value.GetType().Name}" + (text != null ? " " + Quote(text) : "") + (flags.Count > 0 ? $" [{string.Join(", ", flags)}]" : "");
    }

    private static string Rows(NSTableView table)
    {
        var text = new StringBuilder($"\n  table: {string.Join(" | ", table.Columns.Select(c => c.HeaderCell.StringValue))}");
        for (nint row = 0; row < table.RowCount; row++)
        {
            var cells = table.Columns.Select(c => (table.Delegate?.GetViewForItem(table, c, row) as NSTextField)?.StringValue ?? "");
            text.Append($"\n  {(row == table.SelectedRow ? "*" : " ")}{row}: {string.Join(" | ", cells)}");
        }
        return text.ToString();
    }

    private static string Quote(string text) =>
        "\"" + (text.Length > 200 ? text[..200] + "…" : text).Replace("\r", "").Replace("\n", "\\n") + "\"";

    // Standard input: one command a line; the end of input terminates the application.
    internal static void ReadInput()
    {
        while (Console.In.ReadLine() is { } line)
        {
            if (line.Trim() is not { Length: > 0 } command || command[0] == '#')
                continue;
            MainLoop.WaitIdle();
            lock (Gate)
                Output.WriteLine("> " + command);
            var deadline = Environment.TickCount64 + 10000;
            string? error;
            while ((error = Send(command, out var retry)) != null && retry && Environment.TickCount64 < deadline)
                Thread.Sleep(100);
            if (error != null)
                Print("! " + error);
        }
        MainLoop.WaitIdle();
        NSApplication.SharedApplication.Terminate(null);
    }
}
