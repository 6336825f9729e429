using AppKit;
using Foundation;

namespace ManicTime.Mac;

/// <summary>
/// The export data window; no exporter is part of this client.
/// </summary>
[Register("ExportDataViewController")]
public class ExportDataViewController : NSWindowController
{
    public ExportDataViewController() : base("ExportDataView")
    {
    }
}
