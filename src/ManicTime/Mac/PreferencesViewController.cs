using AppKit;
using Foundation;

namespace ManicTime.Mac;

/// <summary>
/// The preferences window; the window holds no settings yet.
/// </summary>
[Register("PreferencesViewController")]
public class PreferencesViewController : NSWindowController
{
    public PreferencesViewController() : base("PreferencesView")
    {
    }
}
