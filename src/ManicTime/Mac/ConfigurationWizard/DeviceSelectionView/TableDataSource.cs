/*
 * Reports the table's row count by reading it from the TableDelegate, so the row count and the
 * displayed items come from one array.
 */
using AppKit;

namespace ManicTime.Mac.ConfigurationWizard.DeviceSelectionView
{
    internal class TableDataSource : NSTableViewDataSource
    {
        readonly TableDelegate _tableDelegate;

        public TableDataSource(TableDelegate tableDelegate)
        {
            _tableDelegate = tableDelegate;
        }

        public override nint GetRowCount(NSTableView tableView)
        {
            return _tableDelegate.Count;
        }
    }
}
