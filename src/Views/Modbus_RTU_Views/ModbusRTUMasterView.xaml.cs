/*
 * Runs the master side of a Modbus RTU session: it builds, opens and disposes the master serial
 * port from the settings combo boxes, opens reusable request dialogs, hosts attached watch-window
 * tabs, shows monitor messages and drives a cyclic auto-send list. A 100 ms DispatcherTimer polls
 * the port and the shared managers and reapplies all UI state on every tick, instead of reacting
 * to change events. On each tick it also raises SerialConnectionStatusChanged with the current
 * connection state. A second timer takes one auto-send item per tick and enqueues its bytes into
 * ModbusRTUMaster.messageQueue while holding ModbusRTUMaster.mut, then advances the selection and
 * wraps at the end. State is shared through singletons (SerialManager, AutoSendManager,
 * MonitorMessagesManagerMasterPage, SpawnedWatchWindowsTracker) and the static
 * modbusRTUMasterViewInstance. Closing stops auto-send, disposes the port and closes the request
 * dialogs, and Closed then stops the timers and detaches handlers.
 */
using Serial_Wizard.Managers;
using Serial_Wizard.UserControls;
using Serial_Wizard.Views.Modbus_RTU_Views.Modbus_RTU_Subviews;
using Serial_Wizard.Views.Modbus_RTU_Views.Modbus_RTU_Subviews.WriteMultipleCoilsFiles;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Serial_Wizard.Views.Modbus_RTU_Views
{
    /// <summary>
    /// Interaction logic for ModbusRTUMasterView.xaml
    /// </summary>
    public partial class ModbusRTUMasterView : Window
    {

        // Declare a delegate type
        public delegate void SerialConnectionStatusChangedEventHandler(bool isConnected);

        // Declare an event using the delegate type
        public event SerialConnectionStatusChangedEventHandler SerialConnectionStatusChanged;


        /// <summary>
        /// The master port is stored on this shared instance rather than on the window, so when
        /// this window replaces or nulls MasterSerialPort, every holder of
        /// SerialManager.GetInstance() sees the change.
        /// </summary>
        private SerialManager serialManager = SerialManager.GetInstance();
        /// <summary>
        /// Polling timer for Timer_Tick. Its interval is set to 100 ms and it is started at the end
        /// of the constructor, and the Closed handler stops it.
        /// </summary>
        private readonly DispatcherTimer timer = new DispatcherTimer( );

        // Modbus command data views
        // Static members
        public static ModbusRTUMasterView modbusRTUMasterViewInstance;

        /// <summary>
        /// Wraps SerialPortsComboBox and the hide-Bluetooth checkbox. It is created in the
        /// constructor and disposed in Closed, and UpdatePortPicker does nothing while it is null.
        /// </summary>
        private SerialPortPicker portPicker;
        /// <summary>
        /// Created on first use by addDiscreteOutputCoilsButton_Click and then reused for later
        /// clicks.
        /// </summary>
        ConfigureDiscreteInputs configureDiscreteOutputCoils;
        /// <summary>
        /// These request dialogs start as null and are created on first click through ??= in the
        /// ShowMonitorRequests handlers, then reused. Window_Closing closes only the ones that were
        /// created.
        /// </summary>
        ReadCoilsView readCoilsView;
        ReadDiscreteInputsView readDiscreteInputsView;
        ReadHoldingRegistersView readHoldingRegistersView;
        ReadAnalogInputRegisters readAnalogInputRegistersView;
        WriteSingleDiscreteOutputCoil writeSingleDiscreteOutputCoil;
        WriteSingleAnalogOutputHoldingRegister writeSingleAnalogOutputHoldingRegister;
        WriteMultipleHoldingRegisters writeMultipleHoldingRegisters;
        WriteDisceteOutputCoils writeDisceteOutputCoils;

        /// <summary>
        /// Assigned in the constructor. Its messageQueue is shared with the auto-send code and is
        /// only touched while holding the static ModbusRTUMaster.mut.
        /// </summary>
        ModbusRTUMaster modbusRTUMaster;
        // Declare your grouped fields as instance members
        private readonly SlaveRTUWindowTracker SlaveRTUWindowTracker = SlaveRTUWindowTracker.Instance;


        // Window to track attached windows
        SpawnedWatchWindowsTracker spawnedWatchWindowsTracker = SpawnedWatchWindowsTracker.Instance;

        /// <summary>
        /// Messages feeds monitorListview, and its scrollNow flag is a one-shot scroll request that
        /// Timer_Tick consumes.
        /// </summary>
        MonitorMessagesManagerMasterPage monitorMessagesManager = MonitorMessagesManagerMasterPage.Instance;
        /// <summary>
        /// Holds the auto-send list plus the flags this window polls: IsRunning, AutoScroll,
        /// AutoScrollAllowed, and the stopwatch with stopWatcCounting.
        /// </summary>
        AutoSendManager autoSendManager = AutoSendManager.GetInstance();

        /// <summary>
        /// Each tick sends one auto-send item. The interval is set in startAutoSendButton_Click
        /// from the validated 100 to 20000 ms value.
        /// </summary>
        DispatcherTimer autosendTimer = new DispatcherTimer();
        /// <summary>
        /// Wires bindings and event handlers, loads serial defaults and starts port discovery.
        /// Starting the polling timer is the last step, so the first tick finds every field and
        /// binding in place.
        /// </summary>
        public ModbusRTUMasterView()
        {
            InitializeComponent();
            // Both handlers push the current pixels-per-DIP into the shared MonitorTextScale
            // resource, once at load and again whenever the window moves to a monitor with another
            // DPI.
            Loaded += (_, _) => ((MonitorTextScale)FindResource("MonitorTextScale")).UpdateDpi(System.Windows.Media.VisualTreeHelper.GetDpi(this).PixelsPerDip);
            DpiChanged += (_, e) => ((MonitorTextScale)FindResource("MonitorTextScale")).UpdateDpi(e.NewDpi.PixelsPerDip);
            // Must be set before any timer tick, because StopAutoSend, which Timer_Tick can call,
            // uses modbusRTUMaster.ClearQueue.
            modbusRTUMaster = ModbusRTUMaster.GetInstance();
            // Set The Auto Send Items
            autoSendListview.ItemsSource = autoSendManager.AutosendItemsCollection;
            // The DataContext is the manager itself, so bindings inside the list can reach its
            // properties and not only the item collection.
            autoSendListview.DataContext = autoSendManager;
            // Set the static instance
            modbusRTUMasterViewInstance = this;
            // Not awaited. Discovery runs on while construction continues, and UpdatePortPicker
            // shows the IsDiscoveringPorts state on each 100 ms tick until it completes.
            serialManager.EnsureSerialPortsAsync();
            portPicker = new SerialPortPicker(SerialPortsComboBox, hideBluetoothPortsCheckBox);
            // Runs after Window_Closing. Detaching from the singleton tracker keeps it from
            // calling into this closed window the next time its list changes.
            Closed += (_, _) =>
            {
                portPicker.Dispose();
                timer.Stop();
                autosendTimer.Stop();
                spawnedWatchWindowsTracker.SpawnableItemsListChanged -= SpawnedWatchWindowsTracker_SpawnableItemsListChanged;
                attachedWatchWindowsTabControl.ItemsSource = null;
                // Clears the static instance only while it still points at this window, so closing
                // an older window does not wipe out a newer window's registration.
                if (ReferenceEquals(modbusRTUMasterViewInstance, this))
                {
                    modbusRTUMasterViewInstance = null;
                }
            };

            // Applies the picker state at once, which is typically the "Finding serial ports…"
            // state while discovery runs, instead of waiting for the first tick.
            UpdatePortPicker();
            PopulateSpeedItems();

            DataBitsComboBox.ItemsSource = serialManager.dataBitItems;
            // The selected indexes are enum values cast to int, which assumes the items lists
            // follow the enum order. The defaults give 8 data bits, even parity and one stop bit.
            DataBitsComboBox.SelectedIndex = (int)SerialManager.AvailableDataBitValues.dataBits_8;

            ParityComboBox.ItemsSource = serialManager.paritySelections;
            ParityComboBox.SelectedIndex = (int)SerialManager.RTUParity.parity_even;

            StopBitsComboBox.ItemsSource = serialManager.stopBitsSelections;
            StopBitsComboBox.SelectedIndex = (int)SerialManager.RTUStopBits.stopBits_one;

            // Pack URIs load the button icons from the application's own resources.
            refreshButtonImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/refresh.png"));
            upArrowButtonImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/up_arrow.png"));
            downArrowButtonImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/down_arrow.png"));

            // The tab control shows the tracker's shared AttachedWindows collection directly. The
            // change event below keeps the newest tab selected.
            attachedWatchWindowsTabControl.ItemsSource = spawnedWatchWindowsTracker.AttachedWindows;
            spawnedWatchWindowsTracker.SpawnableItemsListChanged += SpawnedWatchWindowsTracker_SpawnableItemsListChanged;

            // Monitor page
            // Set data context of compent
            autoScrollCheckBox.DataContext = monitorMessagesManager;
            // set item sources for watch windows
            monitorListview.ItemsSource = monitorMessagesManager.Messages;

            // Auto send

            startAutoSendButton.DataContext = autoSendManager;
            // Attached once here. Starting and stopping auto-send later only starts or stops the
            // timer and never re-subscribes.
            autosendTimer.Tick += AutosendTimer_Tick; // Attach the event handler

            // At 100 ms, a change in port state or in a manager flag shows up in the UI within
            // about a tenth of a second.
            timer.Tick += Timer_Tick;
            timer.Interval = TimeSpan.FromMilliseconds(100);
            timer.Start();
        }

        /// <summary>
        /// Selects the last tab whenever the tracker reports a change, so a newly attached window
        /// comes into view. With no tabs, Count - 1 is -1, which clears the selection.
        /// </summary>
        private void SpawnedWatchWindowsTracker_SpawnableItemsListChanged(object sender, EventArgs e)
        {
            attachedWatchWindowsTabControl.SelectedIndex = attachedWatchWindowsTabControl.Items.Count - 1;
        }

        private void ConfigureDiscreteOutputCoils_ConfigureDiscreteOutputCoilsEvent(object sender, ConfigureDiscreteOutputCoilsEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the whole UI state from the port and the managers on every tick.
        /// SerialConnectionStatusChanged is raised on every tick, about ten times per second, not
        /// only when the state changes.
        /// </summary>
        private void Timer_Tick(object? sender, EventArgs? e)
        {

            #region Buttons Control


            // Check if Master Port is Open and needs to stop auto send
            if (autoSendManager.IsRunning)
            {
                // Covers a port that closes or disappears while auto-send runs, for example when
                // it is disconnected elsewhere. Auto-send then stops on the next tick.
                if (!(serialManager.MasterSerialPort?.IsOpen ?? false))
                {
                    StopAutoSend();
                }
            }


            // There are three cases: an open port, a port object that exists but is closed, and no
            // port object at all, for example after a disconnect or a failed open.
            if (serialManager.MasterSerialPort != null)
            {
                if (serialManager.MasterSerialPort.IsOpen)
                {
                    connectButton.Content = "Disconnect";

                    // Serial settings are locked while connected, because they were applied to the
                    // port when it was opened and changing them now would have no effect.
                    DisableSerialView();

                    #region Enable Send Auto Send
                    // Start auto send button
                    if (autoSendListview.Items.Count > 0)
                    {
                        // Start is allowed only when connected and the list is non-empty, the same
                        // two conditions that startAutoSendButton_Click checks.
                        startAutoSendButton.IsEnabled = true;
                    }
                    else
                    {
                        startAutoSendButton.IsEnabled = false;
                    }

                    #endregion

                    ///Setup Indicators
                    connectionIndicatorStackPanel.Visibility = Visibility.Visible;
                    connectedTextBlock.Text = "Connected";
                    connectedTextBlock.Foreground = (System.Windows.Media.Brush)FindResource("WorkspaceSuccess");

                    connectButton.BorderBrush = (System.Windows.Media.Brush)FindResource("WorkspaceAccent");
                    connectButton.BorderThickness = new Thickness(1);
                    // Make this group active
                    requestsGroupBox.IsEnabled = true;
                    // All three branches set the same WorkspaceSoft background, so this colour
                    // does not signal connection state.
                    var activeBgColor = (System.Windows.Media.SolidColorBrush)FindResource("WorkspaceSoft");
                    serialGroupBox.Background = activeBgColor;

                    
                    // invoke event to notify slaves windows about the connection
                    SerialConnectionStatusChanged?.Invoke(true);

                    /// End Setup Indicators
                }
                else
                {
                    // A port object that exists but is closed stops auto-send on every tick and
                    // re-enables the settings. StopAutoSend also clears the master queue each
                    // time.
                    StopAutoSend();
                    EnableSerialView();
                    #region Disable Send Auto Send
                    startAutoSendButton.IsEnabled = false;

                    #endregion

                    connectButton.Content = "Connect";

                    ///Setup Indicators
                    connectionIndicatorStackPanel.Visibility = Visibility.Visible;
                    connectedTextBlock.Text = "Disconnected";
                    connectedTextBlock.Foreground = (System.Windows.Media.Brush)FindResource("WorkspaceMuted");


                    connectButton.BorderBrush = (System.Windows.Media.Brush)FindResource("WorkspaceLine");
                    connectButton.BorderThickness = new Thickness(1);

                    var activeBgColor = (System.Windows.Media.SolidColorBrush)FindResource("WorkspaceSoft");
                    serialGroupBox.Background = activeBgColor;

                    // invoke event to notify slaves windows about the connection
                    SerialConnectionStatusChanged?.Invoke(false);
                    /// End Setup Indicators
                }
            }
            else
            {
                // No port object exists, so the same disconnected state is applied as for a closed
                // port, except that auto-send is not stopped here.
                EnableSerialView();
                #region Disable Send Auto Send
                startAutoSendButton.IsEnabled = false;


                #endregion

                connectButton.Content = "Connect";

                ///Setup Indicators
                connectionIndicatorStackPanel.Visibility = Visibility.Visible;
                connectedTextBlock.Text = "Disconnected";
                connectedTextBlock.Foreground = (System.Windows.Media.Brush)FindResource("WorkspaceMuted");


                connectButton.BorderBrush = (System.Windows.Media.Brush)FindResource("WorkspaceLine");
                connectButton.BorderThickness = new Thickness(1);

                var activeBgColor = (System.Windows.Media.SolidColorBrush)FindResource("WorkspaceSoft");
                serialGroupBox.Background = activeBgColor;


                // invoke event to notify slaves windows about the connection
                SerialConnectionStatusChanged?.Invoke(false);
                /// End Setup Indicators
            }

            #endregion

            // Runs after the branches above and sets SerialPortsComboBox and
            // RefreshSerialPortsButton enablement again. Its rules, based on discovery and visible
            // ports, win over EnableSerialView for those two controls.
            UpdatePortPicker();

            #region Monitor
            // Monitor auto scroll
            if (monitorMessagesManager.scrollNow)
            {
                // The flag is cleared before scrolling, so each request gives exactly one scroll
                // to the last message.
                monitorMessagesManager.scrollNow = false;
                if (monitorListview.Items.Count > 0)
                    monitorListview.ScrollIntoView(monitorListview.Items[monitorListview.Items.Count - 1]);
            }
            #endregion


            /// Used to wait for items to be moved, to not be in the style applied state
            /// means IsSelected = false, while IsMouseOver = true, to avoid issue or not setting style.
            if (autoSendManager.stopWatcCounting == true)
            {
                // Check if 2 seconds passed
                if (autoSendManager.stopwatch.ElapsedMilliseconds > 2000)
                {
                    // The 2000 ms window after a move has ended. Until then the else branch is
                    // skipped, so a pending AutoScroll request stays set and is handled on the
                    // first tick after this.
                    autoSendManager.stopwatch.Stop();
                    autoSendManager.stopWatcCounting = false;
                }
            }
            /// End
            else // Allows auto scroll as needed
            {
                /// Used for showing progress of auto send and allow scroll to 
                /// currently sent item in auto send group
                /// 
                // Scroll auto send window
                if (autoSendManager.AutoScroll)
                {
                    // The request is consumed even when AutoScrollAllowed is false, so requests
                    // made while scrolling is disallowed are dropped and not replayed later.
                    autoSendManager.AutoScroll = false;
                    if (autoSendListview.Items.Count > 0 && autoSendManager.AutoScrollAllowed)
                        autoSendListview.ScrollIntoView(autoSendListview.Items[autoSendListview.Items.Count - 1]);
                }
                ///End
            }

            #region Auto sned ui


            // While running, the list and its editing buttons are disabled, because the auto-send
            // tick walks the list by SelectedIndex and depends on its order and selection.
            if (autoSendManager.IsRunning)
            {
                clearSelectedItemsButton.IsEnabled = false;
                clearAllButton.IsEnabled = false;
                moveItemsUpButton.IsEnabled = false;
                moveItemsDownButton.IsEnabled = false;
                clearSelectionsButton.IsEnabled = false;
                intervalTextBlock.AllowAdjustment = false;
                autoSendListview.IsEnabled = false;
                // The progress bar is shown only while auto-send runs and is hidden, not
                // collapsed, otherwise, so the layout keeps its space.
                autoSendProgressBar.Visibility = Visibility.Visible;
            }
            else
            {
                clearAllButton.IsEnabled = true;
                clearSelectedItemsButton.IsEnabled = true;
                moveItemsUpButton.IsEnabled = true;
                moveItemsDownButton.IsEnabled = true;
                clearSelectionsButton.IsEnabled = true;
                intervalTextBlock.AllowAdjustment = true;
                autoSendListview.IsEnabled = true;
                autoSendProgressBar.Visibility = Visibility.Hidden;
            }


            #endregion
        }

        /// <summary>
        /// Unlike the tick code, this pair also toggles allowAutoScrollCheckbox, and it does not
        /// touch intervalTextBlock or the list itself.
        /// </summary>
        private void DisableAutoSendGroup()
        {
            clearAllButton.IsEnabled = false;
            clearSelectedItemsButton.IsEnabled = false;
            moveItemsUpButton.IsEnabled = false;
            moveItemsDownButton.IsEnabled = false;
            clearSelectionsButton.IsEnabled = false;
            allowAutoScrollCheckbox.IsEnabled = false;
        }

        private void EnableAutoSendGroup()
        {
            clearAllButton.IsEnabled = true;
            clearSelectedItemsButton.IsEnabled = true;
            moveItemsUpButton.IsEnabled = true;
            moveItemsDownButton.IsEnabled = true;
            clearSelectionsButton.IsEnabled = true;
            allowAutoScrollCheckbox.IsEnabled = true;
        }

 


        // Enable Disable Serial Scanning View
        private void DisableSerialView()
        {
            // Locks every serial setting control. UpdatePortPicker may set the ports combo box and
            // the refresh button again on the same tick.
            SerialPortsComboBox.IsEnabled = false;
            SerialPortSpeedComboBox.IsEnabled = false;
            DataBitsComboBox.IsEnabled = false;
            ParityComboBox.IsEnabled = false;
            StopBitsComboBox.IsEnabled = false;
            RefreshSerialPortsButton.IsEnabled = false;
        }
        private void EnableSerialView()
        {
            SerialPortsComboBox.IsEnabled = true;
            SerialPortSpeedComboBox.IsEnabled = true;
            DataBitsComboBox.IsEnabled = true;
            ParityComboBox.IsEnabled = true;
            StopBitsComboBox.IsEnabled = true;
            RefreshSerialPortsButton.IsEnabled = true;
        }

        // Refresh button click
        private void RefreshSerialPortsButton_Click(object sender, RoutedEventArgs e)
        {
            // Not awaited. UpdatePortPicker at once shows the discovering state, and the refreshed
            // list appears on later timer ticks.
            serialManager.RefreshSerialPortsAsync();
            UpdatePortPicker();
        }

        private void UpdatePortPicker()
        {
            // Guards calls made before the picker exists.
            if (portPicker == null)
            {
                return;
            }
            // A name is set only while the port is open. It tells the picker which port is in use
            // and locks the port controls.
            var connectedName = serialManager.MasterSerialPort?.IsOpen == true ? serialManager.MasterSerialPort.PortName : null;
            // An empty list stands in when SerialPortItems is null, so Update always receives a
            // collection.
            portPicker.Update(serialManager.SerialPortItems ?? new(), serialManager.SerialPortsRevision, connectedName);
            // Connect stays enabled while connected so that disconnecting is possible. Otherwise
            // it needs discovery to be finished and the picker to allow connecting, so a connect
            // during a scan is blocked.
            connectButton.IsEnabled = connectedName != null || (!serialManager.IsDiscoveringPorts && portPicker.CanConnectOrDisconnect);
            RefreshSerialPortsButton.IsEnabled = connectedName == null && !serialManager.IsDiscoveringPorts;
            SerialPortsComboBox.IsEnabled = connectedName == null && !serialManager.IsDiscoveringPorts && portPicker.HasVisiblePorts;
            noSerialPortsLabel.Foreground = (System.Windows.Media.Brush)FindResource(serialManager.IsDiscoveringPorts ? "WorkspaceMuted" : "WorkspaceDanger");
            // The text follows a fixed precedence: discovery in progress comes first, then
            // SerialManager's DiscoveryError, then the picker's own empty message.
            noSerialPortsLabel.Content = serialManager.IsDiscoveringPorts ? "Finding serial ports…" : serialManager.DiscoveryError ?? portPicker.EmptyMessage;
            // The label is shown while discovering, on a discovery error, or when the picker has
            // no visible ports. It is collapsed otherwise.
            noSerialPortsLabel.Visibility = serialManager.IsDiscoveringPorts || serialManager.DiscoveryError != null || !portPicker.HasVisiblePorts ? Visibility.Visible : Visibility.Collapsed;
        }
        // End Serial Scanning View

        // Populate the speed selections
        private void PopulateSpeedItems()
        {
            // Items display their SpeedString property, and the first speed in
            // serialManager.speedItems is the default.
            SerialPortSpeedComboBox.ItemsSource = serialManager.speedItems;
            SerialPortSpeedComboBox.DisplayMemberPath = "SpeedString";
            SerialPortSpeedComboBox.SelectedIndex = 0;
        }

        // Connect / Disconnect button click

        private void connectButton_Click(object sender, RoutedEventArgs e)
        {
            // Auto-send is stopped before the port changes. The queue is cleared only if the mutex
            // is acquired within 1000 ms, and after a timeout it is left as it is.
            if (autoSendManager.IsRunning)
            {
                autosendTimer.Stop();
                autoSendManager.IsRunning = false;
                if (ModbusRTUMaster.mut.WaitOne(1000))
                {
                    modbusRTUMaster.messageQueue.Clear();
                    ModbusRTUMaster.mut.ReleaseMutex();
                }
            }
            // Disconnect path. The shared reference is cleared before Dispose, so later readers
            // find no port instead of a disposed one.
            if (serialManager.MasterSerialPort != null && serialManager.MasterSerialPort.IsOpen)
            {
                var disposedPort = serialManager.MasterSerialPort;
                serialManager.MasterSerialPort = null;
                disposedPort.Dispose();
            }
            else
            {
                if (SerialPortsComboBox.SelectedItem == null)
                {
                    WorkspaceMessageBox.Show(this, "Select an available serial port, or clear Hide Bluetooth to show Bluetooth ports.", "Select a serial port");
                    return;
                }
                // Modbus RTU needs 8 data bits and one or two stop bits. For example, 7 data bits
                // or 1.5 stop bits show this message and no port is created.
                if (DataBitsComboBox.SelectedIndex != (int)SerialManager.AvailableDataBitValues.dataBits_8 || StopBitsComboBox.SelectedIndex == (int)SerialManager.RTUStopBits.stopBits_one_and_half)
                {
                    WorkspaceMessageBox.Show(this, "Modbus RTU requires 8 data bits and one or two stop bits. Correct these settings before connecting.", "Serial settings");
                    return;
                }
                try
                {
                    if (SerialPortsComboBox.SelectedItem != null)
                    {
                        SerialManager.SerialPortItem? currentPortItemSelected = SerialPortsComboBox.SelectedItem as SerialManager.SerialPortItem;
                        if (currentPortItemSelected != null)
                        {
                            // A new SerialPort starts with its default settings. The baud rate is
                            // overridden only when the speed combo box holds a SpeedItem.
                            serialManager.MasterSerialPort = new SerialPort(currentPortItemSelected.PortName);

                            SerialManager.SpeedItem? currentSelectedSpeed = SerialPortSpeedComboBox.SelectedItem as SerialManager.SpeedItem;
                            if (currentSelectedSpeed != null)
                            {
                                serialManager.MasterSerialPort.BaudRate = currentSelectedSpeed.Speed;
                            }

                            // Maps the combo box index to the bit count, and any index not listed
                            // falls back to 8.
                            serialManager.MasterSerialPort.DataBits = DataBitsComboBox.SelectedIndex switch
                            {
                                (int)SerialManager.AvailableDataBitValues.dataBits_7 => 7,
                                (int)SerialManager.AvailableDataBitValues.dataBits_8 => 8,
                                _ => 8
                            };

                            // Maps the index to System.IO.Ports.Parity, and an unknown index falls
                            // back to Parity.None.
                            serialManager.MasterSerialPort.Parity = ParityComboBox.SelectedIndex switch
                            {
                                (int)SerialManager.RTUParity.parity_none => Parity.None,
                                (int)SerialManager.RTUParity.parity_odd => Parity.Odd,
                                (int)SerialManager.RTUParity.parity_even => Parity.Even,
                                _ => Parity.None
                            };

                            serialManager.MasterSerialPort.StopBits = StopBitsComboBox.SelectedIndex switch
                            {
                                (int)SerialManager.RTUStopBits.stopBits_one => StopBits.One,
                                (int)SerialManager.RTUStopBits.stopBits_two => StopBits.Two,
                                (int)SerialManager.RTUStopBits.stopBits_one_and_half => StopBits.OnePointFive,
                                _ => StopBits.One
                            };
                        }

                        // Reads and writes on this port throw TimeoutException after one second
                        // without completing.
                        serialManager.MasterSerialPort.ReadTimeout = 1000;
                        serialManager.MasterSerialPort.WriteTimeout = 1000;

                        // Open can throw, for example when another program holds the port or it
                        // has vanished. The catch below handles that.
                        serialManager.MasterSerialPort?.Open();
                        if (serialManager.MasterSerialPort != null)
                        {
                            // The error handler is attached only after Open has succeeded.
                            serialManager.MasterSerialPort.ErrorReceived += MasterSerialPort_ErrorReceived;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure discards the half-built port. The reference is cleared first and
                    // then disposed, so the next tick shows the disconnected state.
                    var failedPort = serialManager.MasterSerialPort;
                    serialManager.MasterSerialPort = null;
                    failedPort?.Dispose();
                    WorkspaceMessageBox.Show(this, "Could not open the selected serial port. Check its availability and settings, then try again.", "Serial connection");
                }
            }
            // Refreshes the picker and buttons at once instead of waiting up to 100 ms for the
            // next tick.
            UpdatePortPicker(); // Refresh connection indicator / lock combos
        }


        private void MasterSerialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {

        }


        #region Monitor Popups
        #region Discrete output coil configure

        private void addDiscreteOutputCoilsButton_Click(object sender, RoutedEventArgs e)
        {
            // The window is created once and reused, and its owner and centring are set again
            // before each show.
            configureDiscreteOutputCoils ??= new();
            configureDiscreteOutputCoils.Owner = this;
            configureDiscreteOutputCoils.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            EntryWindowPolicy.ShowOnCaller(configureDiscreteOutputCoils, this);
        }

        private void resetAllDiscreteOutputCoilValuesButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void clearAllDiscreteOutputCoilsButton_Click(object sender, RoutedEventArgs e)
        {
            WorkspaceMessageBox.Show(this, "Are you sure you want to clear all discrete output coils ?", "Clear All Discrete Output Coils", MessageBoxButton.YesNo, MessageBoxImage.Question);
        }
        private void clearSelectedDiscreteOutputCoilsButton_Click(object sender, RoutedEventArgs e)
        {
            if (WorkspaceMessageBox.Show(this, "Are you sure you want to clear selected discrete output coils ?",
                "Clear Selected Discrete Output Coils",
                MessageBoxButton.YesNo, MessageBoxImage.Question)
                == MessageBoxResult.Yes)
            {
                List<BitDataView> selectedData = new();
            }
        }
        #endregion

        #region Master Macros
        private void ToggleSelectedDiscreteOutputCoilsButton_Click(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region Windows Closed
        /// <summary>
        /// Runs before the Closed handler from the constructor. It stops auto-send and clears the
        /// queue, then releases the port, clearing the shared reference before Dispose.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Close the port if open
            StopAutoSend();
            if (serialManager.MasterSerialPort != null)
            {
                var disposedPort = serialManager.MasterSerialPort;
                serialManager.MasterSerialPort = null;
                disposedPort.Dispose();

            }
            // The ?. calls skip dialogs that were never opened, because those fields are still
            // null.
            readDiscreteInputsView?.Close();
            readCoilsView?.Close();
            readHoldingRegistersView?.Close();
            readAnalogInputRegistersView?.Close();
            writeSingleDiscreteOutputCoil?.Close();
            writeSingleAnalogOutputHoldingRegister?.Close();
            writeMultipleHoldingRegisters?.Close();
            writeDisceteOutputCoils?.Close();
            
            // Clearing the event inside the class drops every subscriber. Ticks that run before
            // Closed stops the timer then raise it with no listeners.
            SerialConnectionStatusChanged = null; // remove all subscribers
        }


        #endregion
        #endregion
        #region ShowMonitorRequests
        /// <summary>
        /// Raises the current connection state before showing, so subscribers get it at once
        /// instead of on the next 100 ms tick.
        /// </summary>
        private void ShowRequest(Window dialog)
        {
            dialog.Owner = this;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            SerialConnectionStatusChanged?.Invoke(serialManager.MasterSerialPort?.IsOpen ?? false);
            EntryWindowPolicy.ShowOnCaller(dialog, this);
        }
        /// <summary>
        /// Each handler creates its dialog once through ??= and passes the same instance to
        /// ShowRequest on later clicks.
        /// </summary>
        private void readCoilsButton_Click(object sender, RoutedEventArgs e) => ShowRequest(readCoilsView ??= new());
        private void readDiscreInputsButton_Click(object sender, RoutedEventArgs e) => ShowRequest(readDiscreteInputsView ??= new());
        private void readHoldingRegistersButton_Click(object sender, RoutedEventArgs e) => ShowRequest(readHoldingRegistersView ??= new());
        private void readInputRegistersButton_Click(object sender, RoutedEventArgs e) => ShowRequest(readAnalogInputRegistersView ??= new());
        private void writeSingleCoilButton_Click(object sender, RoutedEventArgs e) => ShowRequest(writeSingleDiscreteOutputCoil ??= new());
        private void writeSingleRegisterButton_Click(object sender, RoutedEventArgs e) => ShowRequest(writeSingleAnalogOutputHoldingRegister ??= new());
        private void writeMultipleRegistersButton_Click(object sender, RoutedEventArgs e) => ShowRequest(writeMultipleHoldingRegisters ??= new());
        private void writeDiscreteOutputCoilsButton_Click(object sender, RoutedEventArgs e) => ShowRequest(writeDisceteOutputCoils ??= new());
        private void addDiscreteOutputCoilsSlaveButton_Click(object sender, RoutedEventArgs e)
        {

        }
        #endregion
        #region WatchWindowRegion


        private void spawnWatchWindowButton_Click(object sender, RoutedEventArgs e)
        {
            // A new spawn dialog is created on every click and is not kept in a field.
            EntryWindowPolicy.ShowOnCaller(new SpawnWatchWindowDialog { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner }, this);
        }
        #endregion


        #region Show Button
        private void showButton_Click(object sender, RoutedEventArgs e)
        {
            // Restores the collapsible column to a star width and shows both group boxes again.
            showButton.Visibility = Visibility.Hidden;
            hideableColumn.Width = new GridLength(1, GridUnitType.Star);
            serialGroupBox.Visibility = Visibility.Visible;
            requestsGroupBox.Visibility = Visibility.Visible;
        }
        #endregion
        private void deleteSelectedTabButton_Click(object sender, RoutedEventArgs e)
        {
            if (attachedWatchWindowsTabControl.SelectedItem is TabItem selectedTab)
            {
                // Each tab's Tag must be a SpawnedSlaveTrackerInfo, otherwise the cast below
                // throws. After the tab is removed, its slave is marked not spawned and the
                // tracker rebuilds its spawnable list.
                if (WorkspaceMessageBox.Show(this, $"Are you sure you want to delete the tab \"{selectedTab.Header}\" ?", "Delete Tab", 
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    spawnedWatchWindowsTracker.AttachedWindows.Remove(selectedTab);
                    ((SpawnedSlaveTrackerInfo)selectedTab.Tag).Spawned = false;
                    spawnedWatchWindowsTracker.RefreshSpawnableSlaves();
                }
            }
        }

        #region Monitor Commands
        private void ClearMonitorButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears the shared message collection, which also empties monitorListview through its
            // ItemsSource.
            monitorMessagesManager.Messages.Clear();
        }
        #endregion


        #region Auto Send

        // Clear selected items

        private void clearSelectedItemsButton_Click(object sender, RoutedEventArgs e)
        {

            // With nothing selected, the method returns without asking.
            if (autoSendListview.SelectedItems.Count == 0)
                return;
            if (WorkspaceMessageBox.Show(this, "Are you sure you want to clear selected item ?", "Clear Selected Items", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // The selection is copied first, because removing items from the collection
                // changes SelectedItems, and enumerating it while it changes would fail.
                List<AutosendItemData> itemsToDelete = new List<AutosendItemData>();
                foreach (var item in autoSendListview.SelectedItems)
                {
                    itemsToDelete.Add((AutosendItemData) item);
                }

                foreach (var itemToDelete in itemsToDelete)
                {
                    autoSendManager.AutosendItemsCollection.Remove(itemToDelete);
                }
            }
        }

        // Clear all items
        private void clearAllButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty list returns before the confirmation prompt.
            if (autoSendListview.Items.Count == 0)
                return;
            if (WorkspaceMessageBox.Show(this, "Are you sure you want to clear all items ?", "Clear All Items", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                autoSendManager.AutosendItemsCollection.Clear();
            }

        }

        // Move items up
        private void moveItemsUpButton_Click(object sender, RoutedEventArgs e)
        {
            /// Wait 2 seconds to avoid triggring IsMouseOver = true and
            /// triggering on MouseStyle trigger
            /// and so IsSelected will lose highlight
            /// 
            if (autoSendListview.SelectedItems.Count == 0)
                return;
            // The selection moves as a whole: items are taken in list order, top first, and
            // nothing moves when a selected item is already first.
            var selectedItems = autoSendListview.SelectedItems.Cast<AutosendItemData>().OrderBy(item => autoSendManager.AutosendItemsCollection.IndexOf(item)).ToList();
            // Example: in [A,B,C,D] with B and C selected, B moves 1→0 to give [B,A,C,D], then C
            // moves 2→1 to give [B,C,A,D], so the block stays together. If A were selected,
            // nothing would move.
            if (autoSendManager.AutosendItemsCollection.IndexOf(selectedItems[0]) == 0)
                return;
            // Starts the 2-second window in which Timer_Tick holds back auto-send scrolling.
            autoSendManager.stopwatch.Restart();
            autoSendManager.stopWatcCounting = true;
            ///

            foreach (AutosendItemData item in selectedItems)
            {
                int currentIndex = autoSendManager.AutosendItemsCollection.IndexOf(item);
                autoSendManager.AutosendItemsCollection.Move(currentIndex, currentIndex - 1);
                // Keeps the first selected item in view after each single-step move.
                autoSendListview.ScrollIntoView(autoSendListview.SelectedItems[0]);
            }
        }


        private void allowAutoScrollCheckbox_Click(object sender, RoutedEventArgs e)
        {
            // Copies the checkbox state into the manager, and the auto-send scroll in Timer_Tick
            // reads that flag.
            if (allowAutoScrollCheckbox.IsChecked == true)
            {
                autoSendManager.AutoScrollAllowed = true;

            }
            else
            {
                autoSendManager.AutoScrollAllowed = false;
            }
        }

        private void autoSendListview_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // Every item is reset to the paper brush before the selected ones are painted, so
            // items that were deselected lose their highlight. This walks the whole list on each
            // selection change.
            foreach (var item in autoSendListview.Items)
            {
                ((AutosendItemData)item).BgColor = (System.Windows.Media.SolidColorBrush)FindResource("WorkspacePaper");
            }

            foreach (var item in autoSendListview.SelectedItems)
            {
                ((AutosendItemData)item).BgColor = (System.Windows.Media.SolidColorBrush)FindResource("WorkspaceSelection");

            }
        }

        private void clearSelectionsButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting SelectedItem to null clears the whole multi-selection.
            autoSendListview.SelectedItem = null;
        }

        // Move items down
        private void moveItemsDownButton_Click(object sender, RoutedEventArgs e)
        {

            if (autoSendListview.SelectedItems.Count == 0)
                return;
            // The selection moves as a whole: items are taken in list order, bottom first, and
            // nothing moves when a selected item already sits at the bottom of the list.
            var selectedItems = autoSendListview.SelectedItems.Cast<AutosendItemData>().OrderByDescending(item => autoSendManager.AutosendItemsCollection.IndexOf(item)).ToList();
            // Example: in [A,B,C,D] with A and C selected, C moves 2→3 to give [A,B,D,C], then A
            // moves 0→1 to give [B,A,D,C]. If D were selected, nothing would move.
            if (autoSendManager.AutosendItemsCollection.IndexOf(selectedItems[0]) == autoSendManager.AutosendItemsCollection.Count - 1)
            {
                return;
            }
            // The same 2-second scroll hold-off as moving up.
            autoSendManager.stopwatch.Restart();
            autoSendManager.stopWatcCounting = true;
            foreach (AutosendItemData item in selectedItems)
            {
                int currentIndex = autoSendManager.AutosendItemsCollection.IndexOf(item);
                autoSendManager.AutosendItemsCollection.Move(currentIndex, currentIndex + 1);
                autoSendListview.ScrollIntoView(autoSendListview.SelectedItems[0]);
            }
        }

        /// <summary>
        /// Called from several paths, including every tick while the port exists but is closed, so
        /// it also runs when auto-send is already stopped.
        /// </summary>
        private void StopAutoSend()
        {
            autosendTimer.Stop();
            autoSendManager.IsRunning = false;
            modbusRTUMaster.ClearQueue();
        }

        private void startAutoSendButton_Click(object sender, RoutedEventArgs e)
        {
            // The button toggles: a click while running only stops auto-send.
            if (autoSendManager.IsRunning)
            {
                StopAutoSend();
                return;
            }
            // Needs an open port and at least one item, otherwise the click does nothing.
            if (serialManager.MasterSerialPort?.IsOpen != true || autoSendListview.Items.Count == 0)
                return;

            // Interval validaion
            bool intervalParseError = !int.TryParse(intervalTextBlock.msTextInput.Text, out int interval);

            // The range is 100 to 20000 inclusive. For example "250" starts, while "50", "25000"
            // and "abc" show the message.
            if (intervalParseError || interval < 100 || interval > 20000)
            {
                WorkspaceMessageBox.Show(this, "Use a queue interval from 100 to 20000 milliseconds.", "Queue interval");
                return;
            }

            autoSendManager.IsRunning = true;
            autosendTimer.Interval = TimeSpan.FromMilliseconds(interval);
            // Starts from the user's selected item, or from the first item when nothing is
            // selected.
            if (autoSendListview.SelectedIndex < 0)
            {
                autoSendListview.SelectedIndex = 0;
            }
            autoSendListview.ScrollIntoView(autoSendListview.SelectedItem);
            autosendTimer.Start();
        }

        private void AutosendTimer_Tick(object sender, EventArgs e)
        {
            // Re-checks the start conditions on each tick, so auto-send stops if the list empties
            // or the port closes between ticks.
            if (!autoSendManager.IsRunning || autoSendListview.Items.Count == 0 || serialManager.MasterSerialPort?.IsOpen != true)
            {
                StopAutoSend();
                return;
            }
            if (autoSendListview.SelectedItem == null)
            {
                autoSendListview.SelectedIndex = 0;
            }
            autoSendListview.ScrollIntoView(autoSendListview.SelectedItem);
            AutosendItemData selectedItem = (AutosendItemData)autoSendListview.SelectedItem;
            // WaitOne(0) does not block the UI thread. If another thread holds the mutex, this
            // tick is skipped without advancing, so the same item is tried again on the next tick.
            if (!ModbusRTUMaster.mut.WaitOne(0))
            {
                return;
            }
            try
            {
                // ToArray gives the queue its own array holding this item's current bytes.
                modbusRTUMaster.messageQueue.Enqueue(selectedItem.DataToSend.ToArray());
            }
            finally
            {
                // Released in finally, so an exception during Enqueue cannot leave the mutex held.
                ModbusRTUMaster.mut.ReleaseMutex();
            }
            // The selection wraps around: with 3 items, index 2 goes back to 0, and otherwise it
            // moves to the next item, which the next tick sends.
            if (autoSendListview.SelectedIndex == autoSendListview.Items.Count - 1)
            {
                // If the last item is selected, loop back to the first item
                autoSendListview.SelectedIndex = 0;
            }
            else
            {
                // Move to the next item in the ListView
                autoSendListview.SelectedIndex++;
            }
        }

        #endregion

        #region Increase decrease DGUI monitor text window
        /// <summary>
        /// Both buttons change the shared MonitorTextScale resource, the same one whose DPI is
        /// updated in the constructor.
        /// </summary>
        private void IncreaseMonitorText_Click(object sender, RoutedEventArgs e)
        {
            ((MonitorTextScale)FindResource("MonitorTextScale")).Increase();
        }

        private void DecreaseMonitorText_Click(object sender, RoutedEventArgs e)
        {
            ((MonitorTextScale)FindResource("MonitorTextScale")).Decrease();
        }
        #endregion
    }
}
