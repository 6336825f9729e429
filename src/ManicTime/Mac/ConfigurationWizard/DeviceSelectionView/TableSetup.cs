/*
 * Builds a two-column device table inside a scroll view and raises ItemSelected with the row's
 * item when the table is activated. The items go to a TableDelegate, which both draws the cells
 * and feeds the row count through TableDataSource. SetupTableView must run before SetEnabled or
 * Dispose, since they use the table it creates.
 */
using AppKit;
using CoreGraphics;

namespace ManicTime.Mac.ConfigurationWizard.DeviceSelectionView
{
    internal class TableSetup : IDisposable
    {
        NSTableView? _tableView;

        /// <summary>
        /// The empty delegate lets the event be raised with no subscribers.
        /// </summary>
        public event EventHandler<TableViewItem> ItemSelected = delegate { };

        internal NSView SetupTableView(CGRect frame, TableViewItem[] items)
        {
            _tableView = new NSTableView
            {
                Frame = frame
            };

            var deviceColumn = new NSTableColumn("device");
            deviceColumn.HeaderCell.StringValue = "Device";
            deviceColumn.Width = 140;
            var lastUpdatedColumn = new NSTableColumn("lastUpdated");
            lastUpdatedColumn.HeaderCell.StringValue = "Last updated";
            lastUpdatedColumn.Width = 220;

            _tableView.AddColumn(deviceColumn);
            _tableView.AddColumn(lastUpdatedColumn);

            var tableDelegate = new TableDelegate(items);
            // The data source shares this delegate, so both see the same items.
            _tableView.Delegate = tableDelegate;
            _tableView.DataSource = new TableDataSource(tableDelegate);
            _tableView.Activated += TableViewOnActivated;
            _tableView.AllowsEmptySelection = false;
            _tableView.AllowsMultipleSelection = false;

            // Selecting the first row, with empty selection disallowed, means one row is selected
            // from the start whenever items has any rows.
            _tableView.SelectRow(0, false);

            // The handler is called directly, so the first item is reported at once; subscribers
            // attached after SetupTableView miss it.
            TableViewOnActivated(_tableView, EventArgs.Empty);

            return new NSScrollView(frame)
            {
                AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable,
                DocumentView = _tableView
            };
        }

        public void SetEnabled(bool enabled)
        {
            _tableView!.Enabled = enabled;
            // A disabled table is shown at 30% opacity.
            _tableView.AlphaValue = enabled ? 1f : 0.3f;
        }

        void TableViewOnActivated(object? sender, EventArgs e)
        {
            var tableView = (NSTableView)sender!;
            // The selected row index is turned into an item through the delegate's indexer.
            ItemSelected(sender, ((TableDelegate)tableView.Delegate!)[tableView.SelectedRow]!);
        }

        public void Dispose()
        {
            _tableView!.Activated -= TableViewOnActivated;
            _tableView.Dispose();
            _tableView = null;
        }
    }
}
