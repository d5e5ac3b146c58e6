/*
 * Runs the window for one Modbus RTU slave. The user picks and opens a serial port, keeps
 * address-sorted tables of coils, discrete inputs, input registers and holding registers, and
 * reserves pairs of consecutive registers as floats. The constructor binds every list to the
 * collections of one ModbusRTUSlave and starts a 100 ms DispatcherTimer. Each tick reads the port
 * state, updates the connect controls, refreshes the port picker, scrolls the monitor and updates
 * the counts. Slave addresses are shared through SlaveRTUWindowTracker, whose entries carry an
 * Owner Guid; the window claims an entry when an address is selected and releases it on close.
 * Closing takes two passes: the first is cancelled while a confirmation is queued, and the second,
 * after Yes, runs CloseSlaveResources.
 */
using Serial_Wizard.DataClasses;
using Serial_Wizard.Managers;
using Serial_Wizard.UserControls;
using Serial_Wizard.Views.Modbus_RTU_Views.Modbus_RTU_Subviews;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Serial_Wizard.Views.Modbus_RTU_Views
{
    /// <summary>
    /// Interaction logic for ModbusRTUSlaveView.xaml
    /// </summary>
    public partial class ModbusRTUSlaveView : Window
    {
        /// <summary>
        /// Fills SerialPortsComboBox and applies the Hide Bluetooth checkbox. UpdatePortPicker
        /// returns early while it is still null, and the Closed handler disposes it.
        /// </summary>
        private SerialPortPicker portPicker;
        /// <summary>
        /// True while a close confirmation is queued or on screen, so further close requests do not
        /// stack more prompts.
        /// </summary>
        private bool closeConfirmationPending;
        /// <summary>
        /// Set after the user answers Yes, so the Close() that follows passes straight through
        /// Window_Closing.
        /// </summary>
        private bool closeConfirmed;
        /// <summary>
        /// Set by the Closed handler; a prompt that was queued earlier checks it and does nothing
        /// for a window that has already closed.
        /// </summary>
        private bool isClosed;
        /// <summary>
        /// Makes CloseSlaveResources do its work only once, even if Window_Closing reaches it more
        /// than once.
        /// </summary>
        private bool resourcesClosed;

        /// <summary>
        /// Scales monitor text through the MonitorTextScale resource found by key; FindResource
        /// throws if the key cannot be resolved.
        /// </summary>
        private void IncreaseMonitorText_Click(object sender, RoutedEventArgs e)
        {
            ((MonitorTextScale)FindResource("MonitorTextScale")).Increase();
        }

        private void DecreaseMonitorText_Click(object sender, RoutedEventArgs e)
        {
            ((MonitorTextScale)FindResource("MonitorTextScale")).Decrease();
        }

        /// <summary>
        /// Shared port list, discovery state and serial option lists that fill the combo boxes.
        /// </summary>
        private SerialManager serialManager = SerialManager.GetInstance();
        /// <summary>
        /// Polls the connection state on the UI thread; it is stopped and unhooked in
        /// CloseSlaveResources.
        /// </summary>
        private readonly DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Holds the slave address entries whose Owner field decides which window uses each
        /// address.
        /// </summary>
        private readonly SlaveRTUWindowTracker SlaveRTUWindowTracker = SlaveRTUWindowTracker.Instance;
        /// <summary>
        /// This window's slave: the serial port, all data collections, both byte order holders and
        /// the SlaveGuid used as address owner.
        /// </summary>
        private ModbusRTUSlave modbusRTUSlave = new ModbusRTUSlave();
        /// <summary>
        /// Source of the monitor message list and of the scrollNow flag that Timer_Tick checks; it
        /// comes from Instance, not from modbusRTUSlave.
        /// </summary>
        private MonitorMessagesManagerSlavePage monitorMessagesManager = MonitorMessagesManagerSlavePage.Instance;

        public ModbusRTUSlaveView()
        {
            // Named controls exist only after InitializeComponent, so every statement that touches
            // them comes after it.
            InitializeComponent();
            // Passes the window's pixels-per-dip to the text scale once the window is in the
            // visual tree. DpiChanged does the same later with the new DPI.
            Loaded += (_, _) => ((MonitorTextScale)FindResource("MonitorTextScale"))
                .UpdateDpi(VisualTreeHelper.GetDpi(this).PixelsPerDip);
            DpiChanged += (_, e) => ((MonitorTextScale)FindResource("MonitorTextScale"))
                .UpdateDpi(e.NewDpi.PixelsPerDip);
            // Not awaited, so the port list may still be loading. Until it finishes,
            // UpdatePortPicker shows "Finding serial ports…", and each timer tick repeats that
            // check.
            serialManager.EnsureSerialPortsAsync();
            portPicker = new SerialPortPicker(SerialPortsComboBox, hideBluetoothPortsCheckBox);
            // Marks the window closed for any prompt still queued, and releases the port picker.
            Closed += (_, _) =>
            {
                isClosed = true;
                portPicker.Dispose();
            };
            // The port picker must exist before this call, or UpdatePortPicker returns without
            // doing anything.
            UpdatePortPicker();
            PopulateSpeedItems();

            DataBitsComboBox.ItemsSource = serialManager.dataBitItems;
            // The enum value is used as a list index, so the order of dataBitItems must match
            // AvailableDataBitValues. The same holds for parity and stop bits below.
            DataBitsComboBox.SelectedIndex = (int)SerialManager.AvailableDataBitValues.dataBits_8;

            ParityComboBox.ItemsSource = serialManager.paritySelections;
            ParityComboBox.SelectedIndex = (int)SerialManager.RTUParity.parity_even;

            StopBitsComboBox.ItemsSource = serialManager.stopBitsSelections;
            StopBitsComboBox.SelectedIndex = (int)SerialManager.RTUStopBits.stopBits_one;

            const string RefreshImageUri = "pack://application:,,,/Images/refresh.png";
            refreshButtonImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(RefreshImageUri));

            floatInputRegistersRegistersListView.ItemsSource = modbusRTUSlave.floatInputRegisters;
            floatHoldingRegistersListView.ItemsSource = modbusRTUSlave.floatHoldingRegisters;

            // The order Big, Little, Mixed must match EndiannnessDataHolder.ByteOrder, because the
            // selection handler casts SelectedIndex straight to that enum.
            endiannessInputRegistersComboBox.Items.Add("Big Endian");
            endiannessInputRegistersComboBox.Items.Add("Little Endian");
            endiannessInputRegistersComboBox.Items.Add("Mixed Endian");
            endiannessInputRegistersComboBox.SelectedIndex = 0;

            endiannessHoldingRegistersComboBox.Items.Add("Big Endian");
            endiannessHoldingRegistersComboBox.Items.Add("Little Endian");
            endiannessHoldingRegistersComboBox.Items.Add("Mixed Endian");
            endiannessHoldingRegistersComboBox.SelectedIndex = 0;

            // Setup the timer
            timer.Tick += Timer_Tick;
            // The window polls: connection state, port picker, scrolling and counts refresh at
            // most every 100 ms, not when the port changes state.
            timer.Interval = TimeSpan.FromMilliseconds(100); // Check every 100 milliseconds
            timer.Start();

            // Bindings in the XAML that have no explicit source resolve against the slave object.
            DataContext = modbusRTUSlave;

            discreteOutputCoilsListview.ItemsSource = modbusRTUSlave.coils;
            discreteInputsListview.ItemsSource = modbusRTUSlave.discreteInputs;
            InputRegistersListview.ItemsSource = modbusRTUSlave.inputRegisters;
            HoldingRegistersListview.ItemsSource = modbusRTUSlave.holdingRegisters;

            slaveAddressComboBox.ItemsSource = SlaveRTUWindowTracker.slaveAdressCollection;
            slaveAddressComboBox.DisplayMemberPath = "AddressString";
            // Starts on the first address entry with no owner. First throws if every entry is
            // owned. This line only selects the entry; ownership is claimed in
            // slaveAddressComboBox_SelectionChanged.
            slaveAddressComboBox.SelectedIndex = SlaveRTUWindowTracker.slaveAdressCollection.IndexOf(SlaveRTUWindowTracker.slaveAdressCollection.First(x => x.Owner == null));

            // The auto-scroll checkbox binds to the message manager, not to the slave.
            autoScrollCheckBox.DataContext = monitorMessagesManager;
            messagesListview.ItemsSource = monitorMessagesManager.Messages;
        }

        /// <summary>
        /// Runs every 100 ms on the UI thread. A null port and a closed port get the same
        /// "Disconnected" look; only an open port locks the serial settings and shows "Disconnect".
        /// </summary>
        private void Timer_Tick(object? sender, EventArgs e)
        {
            if (modbusRTUSlave.serialPort != null)
            {
                if (modbusRTUSlave.serialPort.IsOpen)
                {
                    connectButton.Content = "Disconnect";
                    DisableSerialView();
                    connectionIndicatorStackPanel.Visibility = Visibility.Visible;
                    connectedTextBlock.Text = "Connected";
                    connectedTextBlock.Foreground = (Brush)FindResource("WorkspaceSuccess");
                    connectButton.BorderBrush = (Brush)FindResource("WorkspaceAccent");
                    connectButton.BorderThickness = new Thickness(1);
                }
                else
                {
                    EnableSerialView();
                    connectButton.Content = "Connect";
                    connectionIndicatorStackPanel.Visibility = Visibility.Visible;
                    connectedTextBlock.Text = "Disconnected";
                    connectedTextBlock.Foreground = (Brush)FindResource("WorkspaceMuted");
                    connectButton.BorderBrush = (Brush)FindResource("WorkspaceLine");
                    connectButton.BorderThickness = new Thickness(1);
                }
            }
            else
            {
                EnableSerialView();
                connectButton.Content = "Connect";
                connectionIndicatorStackPanel.Visibility = Visibility.Visible;
                connectedTextBlock.Text = "Disconnected";
                connectedTextBlock.Foreground = (Brush)FindResource("WorkspaceMuted");
                connectButton.BorderBrush = (Brush)FindResource("WorkspaceLine");
                connectButton.BorderThickness = new Thickness(1);
            }
            // Runs after Enable/DisableSerialView, so on every tick its own rules for the port
            // combo and the refresh button override what those methods set.
            UpdatePortPicker();

            // scrollNow is a one-shot request. It is cleared before scrolling, so each request
            // scrolls to the last message once.
            if (monitorMessagesManager.scrollNow)
            {
                monitorMessagesManager.scrollNow = false;
                if(messagesListview.Items.Count > 0)
                {
                    messagesListview.ScrollIntoView(messagesListview.Items[messagesListview.Items.Count - 1]);
                }
            }

            // The counts are recomputed from the collections on every tick, not updated by
            // collection events.
            coilCountTextBlock.Text = modbusRTUSlave.coils.Count.ToString();
            discreteInputCountTextBlock.Text = modbusRTUSlave.discreteInputs.Count.ToString();
            InputRegisterCountTextBlock.Text = modbusRTUSlave.inputRegisters.Count.ToString();
            HoldingRegisterCountTextBlock.Text = modbusRTUSlave.holdingRegisters.Count.ToString();
        }

        /// <summary>
        /// Locks the port and framing choices while a port is open, because changing them then
        /// would not touch the SerialPort already in use.
        /// </summary>
        private void DisableSerialView()
        {
            SerialPortsComboBox.IsEnabled = false;
            SerialPortSpeedComboBox.IsEnabled = false;
            DataBitsComboBox.IsEnabled = false;
            ParityComboBox.IsEnabled = false;
            StopBitsComboBox.IsEnabled = false;
            RefreshSerialPortsButton.IsEnabled = false;
        }

        /// <summary>
        /// Unlocks the serial settings; UpdatePortPicker then decides again about the port combo
        /// and the refresh button.
        /// </summary>
        private void EnableSerialView()
        {
            SerialPortsComboBox.IsEnabled = true;
            SerialPortSpeedComboBox.IsEnabled = true;
            DataBitsComboBox.IsEnabled = true;
            ParityComboBox.IsEnabled = true;
            StopBitsComboBox.IsEnabled = true;
            RefreshSerialPortsButton.IsEnabled = true;
        }

        private void RefreshSerialPortsButton_Click(object sender, RoutedEventArgs e)
        {
            // Starts a new port discovery without awaiting it. The UpdatePortPicker call that
            // follows shows the discovery state at once, and later ticks pick up the finished
            // list.
            serialManager.RefreshSerialPortsAsync();
            UpdatePortPicker();
        }
        /// <summary>
        /// Syncs the port picker and the connect controls with the port state and the discovery
        /// state. selectedPortName is set only while the port is open, which keeps that port
        /// selected and keeps Connect usable as Disconnect. Example: port closed and discovery
        /// running gives Connect, Refresh and the combo all disabled, plus a muted "Finding serial
        /// ports…". After discovery, a DiscoveryError is shown in the danger colour. With no error
        /// and no visible port, the picker's EmptyMessage is shown.
        /// </summary>
        private void UpdatePortPicker()
        {
            if (portPicker == null)
            {
                return;
            }
            var selectedPortName = modbusRTUSlave.serialPort?.IsOpen == true
                ? modbusRTUSlave.serialPort.PortName
                : null;
            // SerialPortItems may be null before the first discovery, so an empty collection is
            // passed instead.
            portPicker.Update(
                serialManager.SerialPortItems ?? new System.Collections.ObjectModel.ObservableCollection<SerialManager.SerialPortItem>(),
                serialManager.SerialPortsRevision,
                selectedPortName);
            // Disconnect is always allowed while open. Connect needs discovery finished and the
            // picker's approval.
            connectButton.IsEnabled = selectedPortName != null ||
                (!serialManager.IsDiscoveringPorts && portPicker.CanConnectOrDisconnect);
            RefreshSerialPortsButton.IsEnabled = selectedPortName == null &&
                !serialManager.IsDiscoveringPorts;
            SerialPortsComboBox.IsEnabled = selectedPortName == null &&
                !serialManager.IsDiscoveringPorts &&
                portPicker.HasVisiblePorts;
            noSerialPortsLabel.Foreground = (Brush)FindResource(
                serialManager.IsDiscoveringPorts ? "WorkspaceMuted" : "WorkspaceDanger");
            noSerialPortsLabel.Content = serialManager.IsDiscoveringPorts
                ? "Finding serial ports…"
                : serialManager.DiscoveryError ?? portPicker.EmptyMessage;
            // The label stays hidden only when discovery has finished without an error and at
            // least one port is visible.
            noSerialPortsLabel.Visibility = serialManager.IsDiscoveringPorts ||
                serialManager.DiscoveryError != null ||
                !portPicker.HasVisiblePorts
                    ? Visibility.Visible
                    : Visibility.Collapsed;
        }

        /// <summary>
        /// Binds the shared speed list and selects its first entry as the default baud rate.
        /// </summary>
        private void PopulateSpeedItems()
        {
            SerialPortSpeedComboBox.ItemsSource = serialManager.speedItems;
            SerialPortSpeedComboBox.DisplayMemberPath = "SpeedString";
            SerialPortSpeedComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Toggles the connection. An open port is disconnected. Otherwise the settings are
        /// checked, a new SerialPort is built from the combo boxes and opened; any exception
        /// disconnects the slave and shows a warning. UpdatePortPicker runs at the end so the
        /// controls change at once rather than on the next tick.
        /// </summary>
        private void connectButton_Click(object sender, RoutedEventArgs e)
        {
            if (modbusRTUSlave.serialPort != null && modbusRTUSlave.serialPort.IsOpen)
            {
                modbusRTUSlave.Disconnect();
            }
            else
            {
                // Nothing is selected when no port is listed or every listed port is hidden by the
                // Bluetooth filter.
                if (SerialPortsComboBox.SelectedItem == null)
                {
                    WorkspaceMessageBox.Show(
                        this,
                        "Select an available serial port, or clear Hide Bluetooth to show Bluetooth ports.",
                        "Select a serial port");
                    return;
                }
                // Only 8 data bits with one or two stop bits may connect.
                if (DataBitsComboBox.SelectedIndex != (int)SerialManager.AvailableDataBitValues.dataBits_8 || StopBitsComboBox.SelectedIndex == (int)SerialManager.RTUStopBits.stopBits_one_and_half)
                {
                    WorkspaceMessageBox.Show(
                        this,
                        "Modbus RTU requires 8 data bits and one or two stop bits. Correct these settings before connecting.",
                        "Serial settings");
                    return;
                }
                try
                {
                    // Check if SerialPortsComboBox.SelectedItem is not null
                    if (SerialPortsComboBox.SelectedItem != null)
                    {
                        // You can also use "as" to ensure it has the expected type
                        if (SerialPortsComboBox.SelectedItem is SerialManager.SerialPortItem selectedItem)
                        {
                            // Each connect creates a new SerialPort object for the chosen name;
                            // the previous object is replaced in the slave.
                            modbusRTUSlave.serialPort = new SerialPort(selectedItem.PortName);
                            // If no speed item is selected, the port keeps the default BaudRate of
                            // SerialPort.
                            if (SerialPortSpeedComboBox.SelectedItem is SerialManager.SpeedItem speedItem)
                            {
                                modbusRTUSlave.serialPort.BaudRate = speedItem.Speed;
                            }
                            // Maps combo indexes to framing values; an index not listed falls back
                            // to 8 data bits, no parity or one stop bit.
                            modbusRTUSlave.serialPort.DataBits = DataBitsComboBox.SelectedIndex switch
                            {
                                (int)SerialManager.AvailableDataBitValues.dataBits_7 => 7,
                                (int)SerialManager.AvailableDataBitValues.dataBits_8 => 8,
                                _ => 8
                            };
                            modbusRTUSlave.serialPort.Parity = ParityComboBox.SelectedIndex switch
                            {
                                (int)SerialManager.RTUParity.parity_none => Parity.None,
                                (int)SerialManager.RTUParity.parity_odd => Parity.Odd,
                                (int)SerialManager.RTUParity.parity_even => Parity.Even,
                                _ => Parity.None
                            };
                            modbusRTUSlave.serialPort.StopBits = StopBitsComboBox.SelectedIndex switch
                            {
                                (int)SerialManager.RTUStopBits.stopBits_one => StopBits.One,
                                (int)SerialManager.RTUStopBits.stopBits_two => StopBits.Two,
                                (int)SerialManager.RTUStopBits.stopBits_one_and_half => StopBits.OnePointFive,
                                _ => StopBits.One
                            };
                        }
                        // Timeouts are in milliseconds, so a blocking read or write on this port
                        // throws TimeoutException after one second instead of waiting forever.
                        modbusRTUSlave.serialPort.ReadTimeout = 1000;
                        modbusRTUSlave.serialPort.WriteTimeout = 1000;
                        // Open throws when the port is busy, missing or rejects the settings; the
                        // catch below handles all of these.
                        modbusRTUSlave.serialPort.Open();
                        //this is to check if the port was successfully opened.
                        if (modbusRTUSlave.serialPort == null || !modbusRTUSlave.serialPort.IsOpen)
                        {
                            WorkspaceMessageBox.Show(this,"COULD NOT OPEN THE PROT !", "PROBLEM !", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                }
                catch (Exception)
                {
                    // If opening the port fails, cleanup the objects to free the port.
                    modbusRTUSlave.Disconnect();
                    WorkspaceMessageBox.Show(
                        this,
                        "Could not open the selected serial port. Check its availability and settings, then try again.",
                        "Serial connection",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }
            }
            UpdatePortPicker();
        }

        /// <summary>
        /// Opens the range dialog; the chosen start address and count come back through
        /// ConfigureCoilsEvent.
        /// </summary>
        private void AddDiscreteOutputCoilsButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ConfigureCoilsView addCoilsView = new();
            addCoilsView.ConfigureCoilsEvent += ConfigureCoilsView_ConfigureCoilsEvent;
            EntryWindowPolicy.ShowOnCaller(addCoilsView, this);
        }

        /// <summary>
        /// Adds one coil for each address in [CoilStartAddress, CoilStartAddress + CoilCount) that
        /// is not already present, so repeated ranges add nothing twice. CoilNumber is one more
        /// than the address, so address 0 is shown as coil 1. DataAddress is i cast to ushort, so
        /// only addresses from 0 to 65535 keep their value.
        /// </summary>
        private void ConfigureCoilsView_ConfigureCoilsEvent(object? sender, ConfigureCoilsEventArgs e)
        {
            if (e.CoilCount > 0)
            {
                for (int i = e.CoilStartAddress; i < e.CoilStartAddress + e.CoilCount; i++)
                {
                    if (modbusRTUSlave.coils.FirstOrDefault(x => x.data.DataAddress == i) == null)
                    {
                        // The list stays in address order: a coil goes in before the first coil with
                        // a higher address, or at the end. For example, with coils 10 and 11
                        // present, adding start 1 count 2 puts 1 and 2 before 10.
                        int index = modbusRTUSlave.coils.TakeWhile(x => x.data.DataAddress < i).Count();
                        // An index equal to Count means every existing coil has a lower address,
                        // so the new coil goes at the end.
                        if (index >= modbusRTUSlave.coils.Count)
                        {
                            modbusRTUSlave.coils.Add(new BitDataView(new BitRegisterDataHolder() { CoilNumber = i + 1, DataAddress = (ushort)(i) }, true, BitDataView.BitType.Coil));
                        }
                        else
                        {
                            modbusRTUSlave.coils.Insert(index, new BitDataView(new BitRegisterDataHolder() { CoilNumber = i + 1, DataAddress = (ushort)(i) }, true, BitDataView.BitType.Coil));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets every coil to 0 without asking; the coils themselves stay in the table.
        /// </summary>
        private void resetAllDiscreteOutputCoilValuesButton_Click(object sender, RoutedEventArgs e)
        {
            for(int i=0;  i < modbusRTUSlave.coils.Count; i++)
            {
                modbusRTUSlave.coils[i].data.CoilValue = 0;
            }
        }

        private void ClearAllDiscreteOutputCoilsButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing to clear, so no prompt is shown.
            if (discreteOutputCoilsListview.Items.Count == 0) { return; }
            if (WorkspaceMessageBox.Show(this,"Are you sure you want to clear all discrete output coils ?","Clear All Discrete Output Coils",MessageBoxButton.YesNo,MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                modbusRTUSlave.coils.Clear();
            }
        }

        /// <summary>
        /// Deletes only after confirmation. The selection is copied to a list first, because
        /// removing bound items changes SelectedItems while it is being enumerated.
        /// </summary>
        private void ClearSelectedDiscreteOutputCoilsButton_Click(object sender, RoutedEventArgs e)
        {
            if (discreteOutputCoilsListview.SelectedItems.Count == 0) { return; }
            if (WorkspaceMessageBox.Show(this, $"Are you sure you want to delete selected coils ? {discreteOutputCoilsListview.SelectedItems.Count} coils will be deleted.", "Delete Selected Discrete Output Coils", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                List<BitDataView> SelectedRegisters = new ();
                foreach (var register in discreteOutputCoilsListview.SelectedItems)
                {
                    SelectedRegisters.Add((BitDataView)register);
                }
                foreach(var register in SelectedRegisters)
                {
                    modbusRTUSlave.coils.Remove(register);
                }
            }
        }

        /// <summary>
        /// Flips each selected coil: 0 becomes 1, and any other value becomes 0.
        /// </summary>
        private void ToggleSelectedDiscreteOutputCoilsButton_Click(object sender, RoutedEventArgs e)
        {
            foreach(var register in discreteOutputCoilsListview.SelectedItems)
            {
                var coil = (BitDataView)register;
                coil.data.CoilValue = coil.data.CoilValue == 0 ? 1 : 0;
            }
        }

        /// <summary>
        /// When CancelSerialThreadRequest or closeConfirmed is set, resources are released and the
        /// close goes ahead. Otherwise the close is cancelled and a prompt is queued on the
        /// dispatcher, so it runs after this handler returns. Example: first Close → cancelled,
        /// prompt queued; user picks Yes → closeConfirmed set, Close() calls this handler again,
        /// which now takes the first branch.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (ModbusRTUSlave.CancelSerialThreadRequest || closeConfirmed)
            {
                CloseSlaveResources();
                return;
            }

            // Cancelled before any prompt, so the window stays open whether or not a prompt is
            // already pending.
            e.Cancel = true;
            if (closeConfirmationPending)
            {
                return;
            }
            closeConfirmationPending = true;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // Checked again when the queued action runs, because the window may have
                    // closed or the dispatcher may be shutting down since the prompt was queued.
                    if (isClosed || ModbusRTUSlave.CancelSerialThreadRequest || Dispatcher.HasShutdownStarted)
                    {
                        return;
                    }
                    if (WorkspaceMessageBox.Show(
                        this,
                        "Are you sure you want to close this slave window?",
                        "Close",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                    // The dialog is modal and may stay open a long time, so the same conditions
                    // are checked again after it returns.
                    if (isClosed || ModbusRTUSlave.CancelSerialThreadRequest || Dispatcher.HasShutdownStarted)
                    {
                        return;
                    }
                    closeConfirmed = true;
                    Close();
                }
                finally
                {
                    // Cleared whatever the outcome, so after a No or an early return a later close
                    // request can prompt again.
                    closeConfirmationPending = false;
                }
            }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Releases what this window holds, in order: disconnect the port, give the slave address
        /// back so another window can claim it, stop the timer so no tick touches the closing
        /// window, then dispose the slave.
        /// </summary>
        private void CloseSlaveResources()
        {
            if (resourcesClosed)
            {
                return;
            }
            resourcesClosed = true;
            modbusRTUSlave.Disconnect();
            // Looks up the entry owned by this slave's Guid; no entry is found if no address was
            // ever claimed, and then nothing is released.
            var addressinfo = SlaveRTUWindowTracker.slaveAdressCollection.FirstOrDefault(x => x.Owner == modbusRTUSlave.SlaveGuid, null);
            if (addressinfo != null)
            {
                addressinfo.Owner = null;
            }
            timer.Stop();
            timer.Tick -= Timer_Tick;
            modbusRTUSlave.Dispose();
        }

        /// <summary>
        /// Three cases follow. An address owned by another slave is refused and the combo goes back
        /// to this slave's own entry. An unowned address releases this slave's old entry, is
        /// claimed and becomes SlaveAddress. An address this slave already owns changes nothing.
        /// Example: owning 1, choosing free 7 clears 1's Owner, sets 7's Owner to SlaveGuid, and
        /// SlaveAddress takes entry 7's value.
        /// </summary>
        private void slaveAddressComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox != null && comboBox.SelectedItem != null)
            {
                var item = comboBox.SelectedItem as SlaveRTUWindowTracker.SlaveAddressInfo;
                if (item != null)
                {
                    if (item.Owner != null && item.Owner != modbusRTUSlave.SlaveGuid)
                    {
                        WorkspaceMessageBox.Show(this,"The address " + item.AddressString + " is already in use by another slave","Address in use",MessageBoxButton.OK,MessageBoxImage.Warning);
                        // First requires that this slave already owns an entry. Setting
                        // SelectedIndex calls this handler again with this slave's own entry,
                        // which falls into the case that changes nothing.
                        comboBox.SelectedIndex = SlaveRTUWindowTracker.slaveAdressCollection.IndexOf(SlaveRTUWindowTracker.slaveAdressCollection.First(x => x.Owner == modbusRTUSlave.SlaveGuid));
                        return;
                    }
                    else if (item.Owner == null)
                    {
                        var addressinfo = SlaveRTUWindowTracker.slaveAdressCollection.FirstOrDefault(x => x.Owner == modbusRTUSlave.SlaveGuid, null);
                        if (addressinfo != null)
                        {
                            addressinfo.Owner = null;
                        }
                        item.Owner = modbusRTUSlave.SlaveGuid;
                        modbusRTUSlave.SlaveAddress = item.SlaveAddress;
                    }
                }
            }
        }

        /// <summary>
        /// Reuses the coil range dialog with a new title and label; results go to the discrete
        /// input handler.
        /// </summary>
        private void addDiscreteInputButton_Click(object sender, RoutedEventArgs e)
        {
            ConfigureCoilsView addDiscreteInputsView = new() { Title = "Add Discrete Inputs" };
            addDiscreteInputsView.rangeCountLabel.Content = "Input count:";
            addDiscreteInputsView.ConfigureCoilsEvent += ConfigureCoilsView_ConfigurDiscreteInputEvent;
            EntryWindowPolicy.ShowOnCaller(addDiscreteInputsView, this);
        }

        /// <summary>
        /// Works like the coil handler: each missing address in the range is added, in address
        /// order, with number address + 1, but typed as a discrete input.
        /// </summary>
        private void ConfigureCoilsView_ConfigurDiscreteInputEvent(object? sender, ConfigureCoilsEventArgs e)
        {
            if (e.CoilCount > 0)
            {
                for (int i = e.CoilStartAddress; i < e.CoilStartAddress + e.CoilCount; i++)
                {
                    if (modbusRTUSlave.discreteInputs.FirstOrDefault(x => x.data.DataAddress == i) == null)
                    {
                        // Counts the inputs with a lower address, which is the position that keeps
                        // the list sorted.
                        int index = modbusRTUSlave.discreteInputs.TakeWhile(x => x.data.DataAddress < i).Count();
                        if (index >= modbusRTUSlave.discreteInputs.Count)
                        {
                            modbusRTUSlave.discreteInputs.Add(new BitDataView(new BitRegisterDataHolder() { CoilNumber = i + 1, DataAddress = (ushort)(i) }, true, BitDataView.BitType.DiscreteInput));
                        }
                        else
                        {
                            modbusRTUSlave.discreteInputs.Insert(index, new BitDataView(new BitRegisterDataHolder() { CoilNumber = i + 1, DataAddress = (ushort)(i) }, true, BitDataView.BitType.DiscreteInput));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Flips each selected input: 0 becomes 1, and any other value becomes 0. The two guards
        /// only skip the loop when there is nothing to flip.
        /// </summary>
        private void toggleSelectedDiscreteInputsButton_Click(object sender, RoutedEventArgs e)
        {
            if(modbusRTUSlave.discreteInputs.Count == 0) { return; }
            if (discreteInputsListview.SelectedItems.Count == 0) { return; }
            foreach (var register in discreteInputsListview.SelectedItems)
            {
                var coil = (BitDataView)register;
                coil.data.CoilValue = coil.data.CoilValue == 0 ? 1 : 0;
            }
        }

        /// <summary>
        /// Iterates the list view's items, which are the objects of discreteInputs because that
        /// collection is its ItemsSource. Values go to 0 without asking.
        /// </summary>
        private void resetAllDiscreteInputValuesButton_Click(object sender, RoutedEventArgs e)
        {
            if (discreteInputsListview.Items.Count == 0) { return; }
            foreach (var register in discreteInputsListview.Items)
            {
                var coil = (BitDataView)register;
                coil.data.CoilValue = 0;
            }
        }

        /// <summary>
        /// The selection is copied before removal for the same reason as with coils: removing items
        /// changes SelectedItems.
        /// </summary>
        private void clearSelectedDiscreteInputsButton_Click(object sender, RoutedEventArgs e)
        {
            if (discreteInputsListview.SelectedItems.Count == 0) { return; }
            if (WorkspaceMessageBox.Show(this, $"Are you sure you want to delete selected discrete inputs ? {discreteInputsListview.SelectedItems.Count} inputs will be deleted.", "Delete Selected Discrete Inputs", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                List<BitDataView> SelectedRegisters = new();
                foreach (var register in discreteInputsListview.SelectedItems)
                {
                    SelectedRegisters.Add((BitDataView)register);
                }
                foreach (var register in SelectedRegisters)
                {
                    modbusRTUSlave.discreteInputs.Remove(register);
                }
            }
        }

        /// <summary>
        /// Asks before clearing; nothing is asked when the table is already empty.
        /// </summary>
        private void clearAllDiscreteInputsButton_Click(object sender, RoutedEventArgs e)
        {
            if(modbusRTUSlave.discreteInputs.Count == 0) { return; }
            if (WorkspaceMessageBox.Show(this, "Are you sure you want to clear all discrete inputs ?", "Clear All Discrete Inputs", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                modbusRTUSlave.discreteInputs.Clear();
            }
        }

        /// <summary>
        /// Results of the register range dialog come back through
        /// configureInputRegistersEventHandler.
        /// </summary>
        private void addInputRegisterButton_Click(object sender, RoutedEventArgs e)
        {
            ConfigureInputRegistersView addInputRegistersView = new();
            addInputRegistersView.configureInputRegistersEventHandler += ConfigureInputRegistersView_configureInputRegistersEventHandler;
            EntryWindowPolicy.ShowOnCaller(addInputRegistersView, this);
        }

        /// <summary>
        /// Adds input registers for each missing address in the range. New registers start with
        /// IsFloat false. They are inserted in address order, as coils are.
        /// </summary>
        private void ConfigureInputRegistersView_configureInputRegistersEventHandler(object? sender, ConfigureInputRegistersEventArgs e)
        {
            if (e.RegisterCount > 0)
            {
                // Register numbers are one-based like coils (address 4 is shown as register 5);
                // addresses already present are skipped.
                for (int i = e.RegisterStartAddress; i < e.RegisterStartAddress + e.RegisterCount; i++)
                {
                    if (modbusRTUSlave.inputRegisters.FirstOrDefault(x => x.data.DataAddress == i) == null)
                    {
                        int index = modbusRTUSlave.inputRegisters.TakeWhile(x => x.data.DataAddress < i).Count();
                        if (index >= modbusRTUSlave.inputRegisters.Count)
                        {
                            modbusRTUSlave.inputRegisters.Add(new HoldingRegisterItemView(new UshortRegisterDataHolder() { RegisterNumber = i + 1, DataAddress = (ushort)(i) }, false, HoldingRegisterItemView.RegisterType.InputRegister));
                        }
                        else
                        {
                            modbusRTUSlave.inputRegisters.Insert(index, new HoldingRegisterItemView(new UshortRegisterDataHolder() { RegisterNumber = i + 1, DataAddress = (ushort)(i) }, false, HoldingRegisterItemView.RegisterType.InputRegister));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Zeroes the raw registers and then the float values of the pairs, so both tables show 0
        /// after a confirmed reset.
        /// </summary>
        private void resetAllInputRegisterValuesButton_Click(object sender, RoutedEventArgs e)
        {
            if (modbusRTUSlave.inputRegisters.Count == 0) { return; }
            if (WorkspaceMessageBox.Show(this, "Are you sure you want to reset all input registers ?", "Reset All Input Registers", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                foreach(var register in modbusRTUSlave.inputRegisters)
                {
                    register.data.RegisterValue = 0;
                }
                foreach (var pair in modbusRTUSlave.floatInputRegisters)
                {
                    pair.data.FloatValue = 0;
                }
            }
        }

        /// <summary>
        /// Deletes the selected registers after confirmation; a register that was half of a pair
        /// leaves its partner in the table with IsFloat cleared.
        /// </summary>
        private void clearSelectedInputRegistersButton_Click(object sender, RoutedEventArgs e)
        {
            if (InputRegistersListview.SelectedItems.Count == 0) { return; }
            if (WorkspaceMessageBox.Show(this, $"Are you sure you want to delete selected input registers ? {InputRegistersListview.SelectedItems.Count} registers will be deleted.", "Delete Selected Input Registers", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                List<HoldingRegisterItemView> SelectedRegisters = new();
                foreach (var register in InputRegistersListview.SelectedItems)
                {
                    SelectedRegisters.Add((HoldingRegisterItemView)register);
                }
                foreach (var register in SelectedRegisters)
                {
                    modbusRTUSlave.inputRegisters.Remove(register);
                    // A float pair that loses a register goes too, and its other register is
                    // released, so no pair is left pointing at a deleted register.
                    foreach (var pair in modbusRTUSlave.floatInputRegisters.Where(x => x.data.Register1 == register.data || x.data.Register2 == register.data).ToList())
                    {
                        modbusRTUSlave.floatInputRegisters.Remove(pair);
                        pair.data.Register1.IsFloat = false;
                        pair.data.Register2.IsFloat = false;
                    }
                }
            }
        }

        /// <summary>
        /// Both lists are cleared together, so no float pair stays behind without its registers.
        /// </summary>
        private void clearAllInputRegisterButton_Click(object sender, RoutedEventArgs e)
        {
            if (modbusRTUSlave.inputRegisters.Count == 0) { return; }
            if (WorkspaceMessageBox.Show(this, "Are you sure you want to delete all input registers ?", "Delete All Input Registers", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                modbusRTUSlave.inputRegisters.Clear();
                modbusRTUSlave.floatInputRegisters.Clear();
            }
        }

        private void addHoldingRegisterButton_Click(object sender, RoutedEventArgs e)
        {
            ConfigureHoldingRegistersView addHoldingRegistersView = new();
            addHoldingRegistersView.configureHoldingRegistersEvent += ConfigureHoldingRegistersView_configureHoldingRegistersEvent;
            EntryWindowPolicy.ShowOnCaller(addHoldingRegistersView, this);
        }

        /// <summary>
        /// Same as the input register handler, but the new registers are typed HoldingRegister and
        /// go into holdingRegisters.
        /// </summary>
        private void ConfigureHoldingRegistersView_configureHoldingRegistersEvent(object? sender, ConfigureHoldingRegistersEventArgs e)
        {
            if (e.RegisterCount > 0)
            {
                for (int i = e.RegisterStartAddress; i < e.RegisterStartAddress + e.RegisterCount; i++)
                {
                    if (modbusRTUSlave.holdingRegisters.FirstOrDefault(x => x.data.DataAddress == i) == null)
                    {
                        // Counts the registers with a lower address, which is the insert position
                        // that keeps the list sorted.
                        int index = modbusRTUSlave.holdingRegisters.TakeWhile(x => x.data.DataAddress < i).Count();
                        if (index >= modbusRTUSlave.holdingRegisters.Count)
                        {
                            modbusRTUSlave.holdingRegisters.Add(new HoldingRegisterItemView( new UshortRegisterDataHolder() { RegisterNumber = i + 1, DataAddress = (ushort)(i) }, false, HoldingRegisterItemView.RegisterType.HoldingRegister));
                        }
                        else
                        {
                            modbusRTUSlave.holdingRegisters.Insert(index, new HoldingRegisterItemView(new UshortRegisterDataHolder() { RegisterNumber = i + 1, DataAddress = (ushort)(i) }, false, HoldingRegisterItemView.RegisterType.HoldingRegister));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Zeroes every holding register and the float value of every holding pair, only after
        /// confirmation.
        /// </summary>
        private void resetAllHoldingRegisterValuesButton_Click(object sender, RoutedEventArgs e)
        {
            if (modbusRTUSlave.holdingRegisters.Count == 0) { return; }
            if (WorkspaceMessageBox.Show(this, "Are you sure you want to reset all holding registers ?", "Reset All Holding Registers", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                foreach (var register in modbusRTUSlave.holdingRegisters)
                {
                    register.data.RegisterValue = 0;
                }
                foreach (var pair in modbusRTUSlave.floatHoldingRegisters)
                {
                    pair.data.FloatValue = 0;
                }
            }
        }

        /// <summary>
        /// Same deletion rule as for input registers: a pair that loses a register is removed and
        /// its partner is released.
        /// </summary>
        private void clearSelectedHoldingRegistersButton_Click(object sender, RoutedEventArgs e)
        {
            if (HoldingRegistersListview.SelectedItems.Count == 0) { return; }
            if (WorkspaceMessageBox.Show(this, $"Are you sure you want to delete selected holding registers ? {HoldingRegistersListview.SelectedItems.Count} registers will be deleted.", "Delete Selected Holding Registers", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                List<HoldingRegisterItemView> SelectedRegisters = new();
                foreach (var register in HoldingRegistersListview.SelectedItems)
                {
                    SelectedRegisters.Add((HoldingRegisterItemView)register);
                }
                foreach (var register in SelectedRegisters)
                {
                    modbusRTUSlave.holdingRegisters.Remove(register);
                    // A float pair that loses a register goes too, and its other register is
                    // released, so no pair is left pointing at a deleted register.
                    foreach (var pair in modbusRTUSlave.floatHoldingRegisters.Where(x => x.data.Register1 == register.data || x.data.Register2 == register.data).ToList())
                    {
                        modbusRTUSlave.floatHoldingRegisters.Remove(pair);
                        pair.data.Register1.IsFloat = false;
                        pair.data.Register2.IsFloat = false;
                    }
                }
            }
        }

        /// <summary>
        /// Clears registers and float pairs together, so no float pair points at a register that is
        /// gone.
        /// </summary>
        private void clearAllHoldingRegisterButton_Click(object sender, RoutedEventArgs e)
        {
            if (modbusRTUSlave.holdingRegisters.Count == 0) { return; }
            if (WorkspaceMessageBox.Show(this, "Are you sure you want to delete all holding registers ?", "Delete All Holding Registers", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                modbusRTUSlave.holdingRegisters.Clear();
                modbusRTUSlave.floatHoldingRegisters.Clear();
            }
        }

        /// <summary>
        /// Turns the selected input registers into float pairs. If ConfigurationRange.Commit
        /// returns false, nothing is reserved. RegisterProjection.Reserve gets the current byte
        /// order; a null result reserves nothing and shows the selection rule. New pairs are added
        /// and the whole float table is sorted by the first register's address.
        /// </summary>
        private void markSelectedInputRegistersAsFloatButton_Click(object sender, RoutedEventArgs e)
        {
            if (InputRegistersListview.SelectedItems.Count == 0) return;
            if (!ConfigurationRange.Commit(this)) return;

            var pairs = RegisterProjection.Reserve(
                InputRegistersListview.SelectedItems.Cast<HoldingRegisterItemView>(),
                modbusRTUSlave.endiannnessDataHolderInputRegisters.ByteOrderEnum);
            if (pairs == null)
            {
                WorkspaceMessageBox.Show(this,
                    "Select an even number of unreserved registers, with consecutive addresses in each pair.",
                    "Float reservation");
                return;
            }
            foreach (var pair in pairs)
            {
                modbusRTUSlave.floatInputRegisters.Add(pair);
            }
            // Keeps the float table in address order whatever order the registers were selected
            // in.
            modbusRTUSlave.floatInputRegisters.Sort(pair => pair.data.Register1.DataAddress, System.ComponentModel.ListSortDirection.Ascending);
        }

        /// <summary>
        /// Stores the chosen byte order and applies it to every existing input pair, so all pairs
        /// of this table share one order. Pairs made later take it through Reserve.
        /// </summary>
        private void endiannessInputRegistersComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            modbusRTUSlave.endiannnessDataHolderInputRegisters.ByteOrderEnum = (EndiannnessDataHolder.ByteOrder)endiannessInputRegistersComboBox.SelectedIndex;

            if (modbusRTUSlave.floatInputRegisters.Count > 0)
            {
                foreach (var item in modbusRTUSlave.floatInputRegisters)
                {
                    item.data.endiannessDataHolder.ByteOrderEnum = modbusRTUSlave.endiannnessDataHolderInputRegisters.ByteOrderEnum;
                }
            }
        }

        /// <summary>
        /// The same help view is opened from both float tabs.
        /// </summary>
        private void viewFloatHelpButton_Click(object sender, RoutedEventArgs e)
        {
            // One help view serves both float tabs.
            EntryWindowPolicy.ShowOnCaller(new HelpDocuments.FloatHelpView(HelpDocuments.FloatHelpView.FloatHelpViewType.ContinuousFloatRegisters), this);
        }

        /// <summary>
        /// Removes the selected input float pairs. Pairs are matched by the address of their first
        /// register. Unlike deletion, both registers are also reset to 0 after IsFloat is cleared.
        /// </summary>
        private void revokeInputRegisterFloatButton_Click(object sender, RoutedEventArgs e)
        {
            if (floatInputRegistersRegistersListView.SelectedItems.Count == 0) { return; }
            if (WorkspaceMessageBox.Show(this, $"Are you sure you want to revoke floating point reservation of the selected register pair?", "Revoke Floating Point Reservation", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) { return; }

            // Copied to a list, because removing pairs from the bound collection changes
            // SelectedItems.
            var registerview = floatInputRegistersRegistersListView.SelectedItems.Cast<FloatDataView>().ToList();
            foreach (var item in registerview)
            {
                var listItem = modbusRTUSlave.floatInputRegisters.FirstOrDefault(x => x.data.Register1.DataAddress == item.data.Register1.DataAddress);
                if (listItem != null)
                {
                    modbusRTUSlave.floatInputRegisters.Remove(listItem);

                    listItem.data.Register1.IsFloat = false;
                    listItem.data.Register2.IsFloat = false;
                    listItem.data.Register1.RegisterValue = 0;
                    listItem.data.Register2.RegisterValue = 0;
                }
            }
        }

        /// <summary>
        /// Stores the byte order for holding registers and applies it to every existing holding
        /// pair; the combo index order must match ByteOrder.
        /// </summary>
        private void endiannessHoldingRegistersComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            modbusRTUSlave.endiannnessDataHolderHoldingRegisters.ByteOrderEnum = (EndiannnessDataHolder.ByteOrder)endiannessHoldingRegistersComboBox.SelectedIndex;

            if (modbusRTUSlave.floatHoldingRegisters.Count > 0)
            {
                foreach (var item in modbusRTUSlave.floatHoldingRegisters)
                {
                    item.data.endiannessDataHolder.ByteOrderEnum = modbusRTUSlave.endiannnessDataHolderHoldingRegisters.ByteOrderEnum;
                }
            }
        }

        /// <summary>
        /// Same as the input register revoke: pairs are matched by first register address, removed,
        /// and both registers released and reset to 0.
        /// </summary>
        private void revokeHoldingRegistersFloatButton_Click(object sender, RoutedEventArgs e)
        {
            if (floatHoldingRegistersListView.SelectedItems.Count == 0) { return; }
            if (WorkspaceMessageBox.Show(this,$"Are you sure you want to revoke floating point reservation of the selected register pair?","Revoke Floating Point Reservation",MessageBoxButton.YesNo,MessageBoxImage.Question) == MessageBoxResult.No) { return; }

            var registerview = floatHoldingRegistersListView.SelectedItems.Cast<FloatDataView>().ToList();
            foreach (var item in registerview)
            {
                var listItem = modbusRTUSlave.floatHoldingRegisters.FirstOrDefault(x => x.data.Register1.DataAddress == item.data.Register1.DataAddress);
                if (listItem != null)
                {
                    modbusRTUSlave.floatHoldingRegisters.Remove(listItem);

                    listItem.data.Register1.IsFloat = false;
                    listItem.data.Register2.IsFloat = false;
                    listItem.data.Register1.RegisterValue = 0;
                    listItem.data.Register2.RegisterValue = 0;
                }
            }
        }

        /// <summary>
        /// Same flow as for input registers, using the holding register selection and the holding
        /// byte order; a null result reserves nothing.
        /// </summary>
        private void markSelectedHoldingRegistersAsFloatButton_Click(object sender, RoutedEventArgs e)
        {
            if (HoldingRegistersListview.SelectedItems.Count == 0) return;
            if (!ConfigurationRange.Commit(this)) return;

            var pairs = RegisterProjection.Reserve(
                HoldingRegistersListview.SelectedItems.Cast<HoldingRegisterItemView>(),
                modbusRTUSlave.endiannnessDataHolderHoldingRegisters.ByteOrderEnum);
            if (pairs == null)
            {
                WorkspaceMessageBox.Show(this,
                    "Select an even number of unreserved registers, with consecutive addresses in each pair.",
                    "Float reservation");
                return;
            }
            foreach (var pair in pairs)
            {
                modbusRTUSlave.floatHoldingRegisters.Add(pair);
            }
            // Sorted by first register address so the holding float table stays in address order.
            modbusRTUSlave.floatHoldingRegisters.Sort(pair => pair.data.Register1.DataAddress, System.ComponentModel.ListSortDirection.Ascending);
        }

        /// <summary>
        /// Empties the Messages collection of the message manager, which is the list shown in
        /// messagesListview.
        /// </summary>
        private void ClearMonitorButton_Click(object sender, RoutedEventArgs e)
        {
            monitorMessagesManager.Messages.Clear();
        }
    }
}
