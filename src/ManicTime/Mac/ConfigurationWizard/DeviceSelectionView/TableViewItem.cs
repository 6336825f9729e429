/*
 * An immutable row for the device table: two display strings for its columns, plus an environment
 * id passed on to selection handlers.
 */
namespace ManicTime.Mac.ConfigurationWizard.DeviceSelectionView
{
    internal class TableViewItem
    {
        public string EnvironmentId { get; }

        public string DeviceDisplay { get; }

        public string LastUpdateDisplay { get; }

        public TableViewItem(string environmentId, string deviceDisplay, string lastUpdateDisplay)
        {
            EnvironmentId = environmentId;
            DeviceDisplay = deviceDisplay;
            LastUpdateDisplay = lastUpdateDisplay;
        }
    }
}
