/*
 * Shows one slave's ReadOnlyDataViewer in its own window, finding the tracker entry by SlaveID. If
 * no entry matches, it shows a message and closes from the constructor. On closing it clears
 * Spawned and refreshes the tracker, so the slave can be chosen again in the spawn dialog.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Serial_Wizard.Managers;
using Serial_Wizard.UserControls;

namespace Serial_Wizard.Views.Modbus_RTU_Views.Modbus_RTU_Subviews
{
    /// <summary>
    /// Interaction logic for WatchWindows.xaml
    /// </summary>
    public partial class WatchWindows : Window
    {
        SpawnedWatchWindowsTracker spawnedSlaveTracker = SpawnedWatchWindowsTracker.Instance;
        SpawnedSlaveTrackerInfo spawnedSlaveTrackerInfo;
        int slaveAddress;

        public WatchWindows(int slaveAddress)
        {
            InitializeComponent();
            this.slaveAddress = slaveAddress;
            // Appends the plain address without zero padding, unlike the "Slave 005" header used
            // for attached tabs.
            this.Title += slaveAddress.ToString();

            // Matches on SlaveID rather than list position, unlike the index lookup in
            // SpawnWatchWindowDialog.
            spawnedSlaveTrackerInfo = spawnedSlaveTracker.AllSlaves.FirstOrDefault(x => x.SlaveID == slaveAddress);

            if (spawnedSlaveTrackerInfo == null)
            {
                WorkspaceMessageBox.Show(this, "Slave not found", "", MessageBoxButton.OK, MessageBoxImage.None);
                Close();
                return;
            }

            ReadOnlyDataViewer newUserControl = new ReadOnlyDataViewer(ref spawnedSlaveTrackerInfo);
            mainGrid.Children.Add(newUserControl);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            spawnedSlaveTrackerInfo.Spawned = false;
            spawnedSlaveTracker.RefreshSpawnableSlaves();
        }
    }
}
