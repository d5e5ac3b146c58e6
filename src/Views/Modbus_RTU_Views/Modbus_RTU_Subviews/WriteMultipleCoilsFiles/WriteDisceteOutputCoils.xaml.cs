/*
 * Builds and sends Modbus function 15 (Write Multiple Coils) requests from a user-edited list of
 * coil views. Coils are added through ConfigureCoilsView and can be toggled, reset or deleted.
 * Every change keeps the list sorted by address and contiguous, because one request covers a
 * single start address and count. A 100 ms timer, plus the master view's connection event, enables
 * the send button only when a serial link is up and coils exist. The finished frame goes either to
 * the master's message queue under its mutex, or to AutoSendManager as a repeating item.
 */
using Serial_Wizard;
using Serial_Wizard.DataClasses;
using Serial_Wizard.Managers;
using Serial_Wizard.UserControls;
using Serial_Wizard.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Serial_Wizard.Views.Modbus_RTU_Views.Modbus_RTU_Subviews.WriteMultipleCoilsFiles
{
    public partial class WriteDisceteOutputCoils : Window
    {
        DispatcherTimer timer = new DispatcherTimer();
        ObservableCollection<BitDataView> coils = new ObservableCollection<BitDataView>();
        /// <summary>
        /// Shared master instance whose messageQueue receives frames sent with the send button.
        /// </summary>
        private ModbusRTUMaster modbusRTUMasterInstancence = ModbusRTUMaster.GetInstance();
        /// <summary>
        /// Recomputed on each timer tick as "the coil list is non-empty".
        /// </summary>
        bool readyToSend = false;
        /// <summary>
        /// Starts false and changes only through the master view's connection event.
        /// </summary>
        bool serialConnected = false;

        public WriteDisceteOutputCoils()
        {
            InitializeComponent();
            PopulateSlaveAddressComboBox();
            timer.Interval = TimeSpan.FromMilliseconds(100);
            timer.Tick += Timer_Tick;
            timer.Start();
            Closed += (_, _) =>
            {
                timer.Stop();
            };
            coilsListView.ItemsSource = coils;

            // If no master view exists yet, no connection events arrive, so serialConnected stays
            // false.
            if (ModbusRTUMasterView.modbusRTUMasterViewInstance is not null)
            {
                ModbusRTUMasterView.modbusRTUMasterViewInstance.SerialConnectionStatusChanged += ModbusRTUMasterViewInstance_SerialConnectionStatusChanged;
            }
        }

        private void ModbusRTUMasterViewInstance_SerialConnectionStatusChanged(bool isConnected)
        {
            serialConnected = isConnected;
            // Refreshes the send button at once, instead of waiting for the next tick.
            Timer_Tick(this, EventArgs.Empty);
        }

        private void Timer_Tick(object? sender, EventArgs e)
        {
            readyToSend = coils.Count > 0;
            if (serialConnected && readyToSend)
            {
                sendButton.IsEnabled = true;
            }
            else
            {
                sendButton.IsEnabled = false;
            }
        }

        private void PopulateSlaveAddressComboBox()
        {
            // Offers slave addresses 1 to 247, padded to three digits ("001" to "247"), which
            // byte.Parse later turns back into the address byte.
            for (int i = 1; i <= 247; i++)
            {
                slaveAddressComboBox.Items.Add(i.ToString().PadLeft(3, '0'));
            }
            slaveAddressComboBox.SelectedIndex = 0;
        }

        private void Window_Closing(object? sender, CancelEventArgs e)
        {
            // Cancelling the close and hiding keeps this window and its coil list alive for reuse.
            e.Cancel = true;
            Hide();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        private void sendButton_Click(object sender, RoutedEventArgs e)
        {
            // Either helper returning false stops the send. The same 0x07B0 (1968) figure serves
            // as the coil limit elsewhere in this class.
            if (!ConfigurationRange.Commit(this)) return;
            if (!ConfigurationRange.Sequence(this, coils.Select(item => item.data.DataAddress), 0x07B0)) return;

            int BitCount = coils.Count;
            // Rounds up to whole bytes: for example, 10 coils need (10+7)/8 = 2 bytes.
            int ByteCount = (BitCount + 7) / 8;

            byte[] dataArray = new byte[ByteCount];
            int bitIndex = 0;
            foreach (var item in coils)
            {
                if (item.data.CoilValue == 1)
                {
                    // Packs least significant bit first. List position k goes to byte k/8, bit
                    // k%8, so the 10th coil (index 9) sets bit 1 of byte 1, which is 0x02.
                    dataArray[bitIndex / 8] |= (byte)(1 << (bitIndex % 8));
                }
                bitIndex++;
            }

            List<byte> writeMultipleCoilSend = new List<byte>();
            byte slaveAddress = byte.Parse(slaveAddressComboBox.Text);
            writeMultipleCoilSend.Add(slaveAddress);
            writeMultipleCoilSend.Add(0x0F);
            // The list is kept sorted and contiguous, so the first coil's address is the request's
            // start address. Timer_Tick enables the send button only while the list is non-empty.
            ushort dataAddress = (ushort)coils.First().data.DataAddress;
            // BitConverter uses the host byte order. On a little-endian host, Reverse puts the
            // high byte first, as Modbus needs for the start address and quantity. For example,
            // start 19 and 10 coils give 00 13 00 0A.
            writeMultipleCoilSend.AddRange(BitConverter.GetBytes(dataAddress).Reverse());
            ushort bitCount = (ushort)BitCount;
            writeMultipleCoilSend.AddRange(BitConverter.GetBytes(bitCount).Reverse());
            writeMultipleCoilSend.Add((byte)ByteCount);
            writeMultipleCoilSend.AddRange(dataArray);
            ushort crc16 = Utils.CalculateModbusRTUCRC(writeMultipleCoilSend.ToArray());
            // The CRC is appended without reversing, so on a little-endian host its low byte goes
            // first, which is the Modbus RTU order.
            writeMultipleCoilSend.AddRange(BitConverter.GetBytes(crc16));

            // The queue is shared with the master, so it is changed only while holding its mutex.
            // If the lock is not obtained within one second, this frame is not queued.
            if (ModbusRTUMaster.mut.WaitOne(1000))
            {
                modbusRTUMasterInstancence.messageQueue.Enqueue(writeMultipleCoilSend.ToArray());
                ModbusRTUMaster.mut.ReleaseMutex();
            }
        }

        private void addCoilsButton_Click(object sender, RoutedEventArgs e)
        {
            var configureCoilsView = new ConfigureCoilsView();
            configureCoilsView.ConfigureCoilsEvent += ConfigureCoilsView_ConfigureCoilsEvent;
            EntryWindowPolicy.ShowOnCaller(configureCoilsView, this);
        }

        private void ConfigureCoilsView_ConfigureCoilsEvent(object? sender, ConfigureCoilsEventArgs e)
        {
            // Merges existing and requested addresses, without duplicates and in order, so the
            // range can be checked before any coil is created.
            int[] blockAddresses = coils.Select(item => item.data.DataAddress)
                .Concat(Enumerable.Range(e.CoilStartAddress, e.CoilCount))
                .Distinct()
                .OrderBy(address => address)
                .ToArray();
            if (!ConfigurationRange.Sequence(this, blockAddresses, 0x07B0)) return;

            // Works on a copy, so a rejected request leaves the shown list unchanged. For example,
            // existing 10–14 plus start 15, count 3 gives 10–17 and passes. Start 20, count 2
            // leaves a gap at 15–19 and is rejected.
            if (coils.Count > 0)
            {
                List<BitDataView> allcoils = coils.ToList();
                // Only addresses not already present get a new view, so overlapping ranges do not
                // duplicate coils.
                for (int i = e.CoilStartAddress; i < e.CoilStartAddress + e.CoilCount; i++)
                {
                    if (coils.FirstOrDefault(x => x.data.DataAddress == i) == null)
                    {
                        var newCoil = new BitDataView(new BitRegisterDataHolder()
                        {
                            CoilValue = 0,
                            CoilNumber = i + 1,
                            DataAddress = i
                        }, true, BitDataView.BitType.Coil);

                        newCoil.Cursor = Cursors.Hand;
                        allcoils.Add(newCoil);
                    }
                }
                allcoils.Sort((x, y) => x.data.DataAddress.CompareTo(y.data.DataAddress));
                // 0x07B0 is 1968, the most coils one function 15 request can carry.
                if (allcoils.Count > 0x07B0)
                {
                    WorkspaceMessageBox.Show(this, "Use at most 1968 coils. Reduce the range and try again.", "Request range", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                if (!AreRegistersSequential(allcoils))
                {
                    WorkspaceMessageBox.Show(this, "Keep consecutive addresses in this write request. Adjust the selection or range, then try again.", "Request range", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            // This limit also covers the case of an empty list, where the block above is skipped.
            if (e.CoilCount > 0x07B0)
            {
                WorkspaceMessageBox.Show(this, "Use at most 1968 coils. Reduce the range and try again.", "Request range", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            for (int i = e.CoilStartAddress; i < e.CoilStartAddress + e.CoilCount; i++)
            {
                if (coils.FirstOrDefault(x => x.data.DataAddress == i) == null)
                {
                    var newCoil = new BitDataView(new BitRegisterDataHolder()
                    {
                        CoilValue = 0,
                        CoilNumber = i + 1,
                        DataAddress = i,
                    }, true, BitDataView.BitType.Coil);
                    newCoil.Cursor = Cursors.Hand;
                    coils.Add(newCoil);
                }
            }
            // Rebuilds the collection in address order. Because the field now points to a new
            // instance, ItemsSource must be set again for the list view to show it.
            coils = new ObservableCollection<BitDataView>(coils.OrderBy(x => x.data.DataAddress));
            coilsListView.ItemsSource = coils;
        }

        /// <summary>
        /// Expects input sorted by address. It is true when each address is exactly one more than
        /// the previous one; duplicates and gaps return false, and zero or one item returns true.
        /// </summary>
        private bool AreRegistersSequential(List<BitDataView> selectedItems)
        {
            if (selectedItems.Count <= 1) return true;

            for (int i = 1; i < selectedItems.Count; i++)
            {
                if (selectedItems[i].data.DataAddress != selectedItems[i - 1].data.DataAddress + 1)
                {
                    return false;
                }
            }
            return true;
        }

        private void toggleSelectedCoilsButton_Click(object sender, RoutedEventArgs e)
        {
            if (coilsListView.SelectedItems.Count == 0) return;

            // Uses the same flip rule as a double-click: 1 becomes 0 and anything else becomes 1.
            foreach (BitDataView item in coilsListView.SelectedItems)
            {
                item.data.CoilValue = item.data.CoilValue == 1 ? 0 : 1;
            }
        }

        private void resetAllCoils_Click(object sender, RoutedEventArgs e)
        {
            if (coils.Count == 0) return;

            foreach (BitDataView item in coils)
            {
                item.data.CoilValue = 0;
            }
        }

        private void deleteSelectedCoilsButton_Click(object sender, RoutedEventArgs e)
        {
            if (coils.Count == 0) return;

            List<BitDataView> selectedItems = coilsListView.SelectedItems.Cast<BitDataView>().ToList();
            if (selectedItems.Count == 0) return;

            // Sorting lets the first and last selected items be compared with the list's ends.
            selectedItems.Sort((x, y) => x.data.DataAddress.CompareTo(y.data.DataAddress));

            // Deletion must include the list's first or last coil, so the remaining coils stay one
            // block. For example, with coils 0–9, deleting 7–9 is allowed but deleting 3–5 is
            // refused.
            if (selectedItems.First().data.DataAddress != coils.First().data.DataAddress && selectedItems.Last().data.DataAddress != coils.Last().data.DataAddress)
            {
                WorkspaceMessageBox.Show(this, "Keep consecutive addresses in this write request. Adjust the selection or range, then try again.", "Request range", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The selection itself must have no gaps. Otherwise the coils left behind could split
            // into separate blocks.
            if (!AreRegistersSequential(selectedItems))
            {
                WorkspaceMessageBox.Show(this, "Keep consecutive addresses in this write request. Adjust the selection or range, then try again.", "Request range", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (WorkspaceMessageBox.Show(this, $"Are you sure you want to delete the selected coils? {coilsListView.SelectedItems.Count} item  will be deleted !", "Delete Registers",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return;


            // Removes items from the bound collection, so the list view updates.
            foreach (BitDataView item in selectedItems)
            {
                coils.Remove(item);
            }
        }

        private void deleteAllCoilsButton_Click(object sender, RoutedEventArgs e)
        {
            if (coils.Count == 0) return;

            if (WorkspaceMessageBox.Show(this, "Are you sure you want to delete all coils?", "Delete Coils",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return;

            // Clearing empties the list, and the next timer tick disables the send button.
            coils.Clear();
        }

        /// <summary>
        /// Builds the same function 15 frame as the send button. Here it becomes an
        /// AutosendItemData labelled "Write Coils (15)" with the slave address, and is added to
        /// AutoSendManager's collection instead of the message queue.
        /// </summary>
        private void addToQueueButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ConfigurationRange.Commit(this)) return;
            if (!ConfigurationRange.Sequence(this, coils.Select(item => item.data.DataAddress), 0x07B0)) return;

            // This path has no send-button guard, so an empty list is refused here before
            // coils.First() is used.
            if (coils.Count == 0)
            {
                WorkspaceMessageBox.Show(this, "No coils to add to queue !", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            int BitCount = coils.Count;
            int ByteCount = (BitCount + 7) / 8;

            byte[] dataArray = new byte[ByteCount];
            int bitIndex = 0;
            foreach (var item in coils)
            {
                if (item.data.CoilValue == 1)
                {
                    dataArray[bitIndex / 8] |= (byte)(1 << (bitIndex % 8));
                }
                bitIndex++;
            }

            List<byte> writeMultipleCoilSend = new List<byte>();
            var slaveAddress = byte.Parse(slaveAddressComboBox.Text);
            writeMultipleCoilSend.Add(slaveAddress);
            writeMultipleCoilSend.Add(0x0F);
            ushort dataAddress = (ushort)coils.First().data.DataAddress;
            writeMultipleCoilSend.AddRange(BitConverter.GetBytes(dataAddress).Reverse());
            ushort bitCount = (ushort)BitCount;
            writeMultipleCoilSend.AddRange(BitConverter.GetBytes(bitCount).Reverse());
            writeMultipleCoilSend.Add((byte)ByteCount);
            writeMultipleCoilSend.AddRange(dataArray);
            ushort crc16 = Utils.CalculateModbusRTUCRC(writeMultipleCoilSend.ToArray());
            writeMultipleCoilSend.AddRange(BitConverter.GetBytes(crc16));

            // The slave address is stored next to the frame so the auto-send entry records which
            // device it targets.
            AutosendItemData itemData = new AutosendItemData(writeMultipleCoilSend.ToArray(), "Write Coils (15)", slaveAddress);
            AutoSendManager.GetInstance().AutosendItemsCollection.Add(itemData);
        }
    }
}
