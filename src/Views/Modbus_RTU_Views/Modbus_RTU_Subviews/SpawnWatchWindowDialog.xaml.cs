/*
 * Lets the user choose a slave from the tracker's SpawnableSlaves list and open its data viewer.
 * The viewer opens either in a separate WatchWindows window or as a tab inserted into the
 * tracker's AttachedWindows. Both paths mark the slave's tracker entry as Spawned and then call
 * RefreshSpawnableSlaves. Because the tracker is a shared instance that outlives this dialog, the
 * list-changed handler is removed when the dialog closes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Serial_Wizard.Managers;
using Serial_Wizard.UserControls;

namespace Serial_Wizard.Views.Modbus_RTU_Views.Modbus_RTU_Subviews
{
    public partial class SpawnWatchWindowDialog : Window
    {
        SpawnedWatchWindowsTracker spawnedWatchWindowsTracker = SpawnedWatchWindowsTracker.Instance;

        public SpawnWatchWindowDialog()
        {
            InitializeComponent();
            DataContext = spawnedWatchWindowsTracker;

            slaveAddressComboBox.ItemsSource = spawnedWatchWindowsTracker.SpawnableSlaves;
            slaveAddressComboBox.SelectedIndex = 0;

            // Resets the selection when the spawnable list changes, so the combo box does not keep
            // a stale choice.
            spawnedWatchWindowsTracker.SpawnableItemsListChanged += SpawnedWatchWindowsTracker_SpawnableItemsListChanged;

            this.Closed += (_, _) => {
                spawnedWatchWindowsTracker.SpawnableItemsListChanged -= SpawnedWatchWindowsTracker_SpawnableItemsListChanged;
            };
        }

        private void SpawnedWatchWindowsTracker_SpawnableItemsListChanged(object sender, EventArgs e)
        {
            if (slaveAddressComboBox.Items.Count > 0)
            {
                slaveAddressComboBox.SelectedIndex = 0;
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void launchDetachedButton_Click(object sender, RoutedEventArgs e)
        {
            if (slaveAddressComboBox.SelectedItem != null)
            {
                // Looks the slave up in AllSlaves by position slaveAddress - 1, which relies on
                // slave N being stored at index N-1.
                int slaveAddress = int.Parse(slaveAddressComboBox.SelectedItem.ToString());
                WatchWindows watchWindows = new WatchWindows(slaveAddress);

                spawnedWatchWindowsTracker.AllSlaves[slaveAddress - 1].Spawned = true;
                spawnedWatchWindowsTracker.RefreshSpawnableSlaves();

                EntryWindowPolicy.ShowOnCaller(watchWindows, this);
                slaveAddressComboBox.SelectedIndex = 0;
            }
            else
            {
                WorkspaceMessageBox.Show(this, "Please select a slave address to spawn a watch window for.", "", MessageBoxButton.OK, MessageBoxImage.None);
            }
        }

        private void launchAttachedButton_Click(object sender, RoutedEventArgs e)
        {
            if (slaveAddressComboBox.SelectedItem != null)
            {
                int slaveAddress = int.Parse(slaveAddressComboBox.SelectedItem.ToString());

                SpawnedSlaveTrackerInfo selectedSlave = spawnedWatchWindowsTracker.AllSlaves[slaveAddress - 1];
                selectedSlave.Spawned = true;

                TabItem newTab = new TabItem()
                {
                    Header = "Slave " + slaveAddress.ToString().PadLeft(3, '0'),
                    Tag = selectedSlave,
                    Content = new ReadOnlyDataViewer(ref selectedSlave)
                };

                // Counts the existing tabs whose SlaveID is below the new one, which keeps the
                // tabs in ascending slave order. Example: with tabs for slaves 2, 5 and 9, adding
                // 6 gives index 2, so the new tab goes between 5 and 9.
                int insertionIndex = spawnedWatchWindowsTracker.AttachedWindows
                                                .Count(existing => ((SpawnedSlaveTrackerInfo)(existing.Tag)).SlaveID < slaveAddress);

                spawnedWatchWindowsTracker.AttachedWindows.Insert(insertionIndex, newTab);

                spawnedWatchWindowsTracker.RefreshSpawnableSlaves();

                newTab.IsSelected = true;
                slaveAddressComboBox.SelectedIndex = 0;
            }
            else
            {
                WorkspaceMessageBox.Show(this, "Please select a slave address to spawn a watch window for.", "", MessageBoxButton.OK, MessageBoxImage.None);
            }
        }
    }
}
