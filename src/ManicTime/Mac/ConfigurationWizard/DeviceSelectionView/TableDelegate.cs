/*
 * Holds the device rows and builds a text-field view for each cell, choosing the text by column
 * identifier. TableDataSource and TableSetup read the rows through the indexer.
 */
using AppKit;
using Foundation;

namespace ManicTime.Mac.ConfigurationWizard.DeviceSelectionView
{
    internal class TableDelegate : NSTableViewDelegate
    {
        readonly TableViewItem[] _values;

        /// <summary>
        /// The views are reused under this identifier, so AppKit can hand back an earlier text
        /// field instead of a new one.
        /// </summary>
        const string identifier = "myCellIdentifier";

        public TableViewItem? this[nint index]
        {
            get
            {
                // A SelectedRow of -1 means no row is selected, and then this returns null.
                if (index < 0) return null;
                return _values[index];
            }
        }

        public int Count => _values.Length;

        public TableDelegate(TableViewItem[] values)
        {
            _values = values;
        }

        public override NSView? GetViewForItem(NSTableView tableView, NSTableColumn? tableColumn, nint row)
        {
            // MakeView returns a recycled view with a matching identifier, or null; only a new
            // field gets the read-only, borderless setup.
            NSTextField? cell = (NSTextField?)tableView.MakeView(identifier, this);
            if (cell == null)
            {
                cell = new NSTextField();
                cell.Identifier = identifier;
                cell.Bordered = false;
                cell.Selectable = true;
                cell.DrawsBackground = false;
                cell.Editable = false;
            }

            // These identifiers must match the column names set in TableSetup; for any other
            // column a reused field keeps its earlier text.
            if (tableColumn!.Identifier == "device")
            {
                cell.StringValue = this[row]!.DeviceDisplay;
            }
            else if (tableColumn!.Identifier == "lastUpdated")
            {
                cell.StringValue = this[row]!.LastUpdateDisplay;
            }

            cell.Cell!.Wraps = false;


            return cell;
        }
    }
}
