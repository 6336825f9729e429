/*
 * A view placed over another view's area that offers each mouse-down to a handler. When the
 * handler returns true the event is consumed; otherwise normal NSView handling continues.
 */
using System;
using AppKit;

namespace ManicTime.Mac;

internal class MouseHandlerNSViewOverlay : NSView
{
    private readonly Func<NSEvent, bool> _clickHandler;

    public MouseHandlerNSViewOverlay(NSView contentView, Func<NSEvent, bool> clickHandler)
    {
        _clickHandler = clickHandler;
        // The frame is copied once here, so later resizes of contentView are not followed.
        Frame = contentView.Frame;
    }

    public override bool AcceptsFirstMouse(NSEvent nsEvent)
    {
        // Lets the click that activates an inactive window also reach MouseDown.
        return true;
    }

    public override void MouseDown(NSEvent theEvent)
    {
        if (_clickHandler(theEvent)) return;
        base.MouseDown(theEvent);
    }
}
