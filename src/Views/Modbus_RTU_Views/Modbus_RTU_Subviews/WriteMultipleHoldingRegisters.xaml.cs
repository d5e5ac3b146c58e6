/*
 * Builds Modbus RTU function 16 (write multiple registers) frames from a user-edited list of
 * holding registers, some of which may be reserved in pairs as 32-bit floats. The add and delete
 * handlers keep the register list sorted, without gaps and at most 123 entries long. The float
 * handlers keep a separate sorted list of reserved pairs, which the frame builder consults. The
 * send and queue handlers encode the same frame: slave address, function code, start address,
 * count, byte count, register words or float bytes, then the CRC. A 100 ms timer and the master
 * view's connection event enable sending only while connected with at least one register, and
 * closing only hides the window so its lists persist.
 */
using Serial_Wizard.DataClasses;
using Serial_Wizard.HelpDocuments;
using Serial_Wizard.Managers;
using Serial_Wizard.UserControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Serial_Wizard.Views.Modbus_RTU_Views.Modbus_RTU_Subviews
{
    /// <summary>
    /// Interaction logic for WriteMultipleHoldingRegisters.xaml
    /// </summary>
    public partial class WriteMultipleHoldingRegisters : Window
    {
        #region PrivateData
        /// <summary>
        /// Recomputed on every timer tick as "at least one register is listed"; only read together
        /// with serialConnected to enable the send button.
        /// </summary>
        private bool readyToSend = false;
        /// <summary>
        /// Stays false until the master view raises its connection event, so a window opened while
        /// already connected keeps sending disabled until the next status change.
        /// </summary>
        private bool serialConnected = false;
        /// <summary>
        /// Bound to registersListView; the add handler replaces this instance with a sorted copy
        /// and rebinds it, so code must read the field rather than hold on to an earlier reference.
        /// </summary>
        private ObservableCollection<HoldingRegisterItemView> registers = new ObservableCollection<HoldingRegisterItemView>();
        private List<FloatDataView> floatsList = new List<FloatDataView>();
        /// <summary>
        /// Reserved float pairs bound to floatRegistersListView; the frame builders look up a pair
        /// by the address of its first register.
        /// </summary>
        private SortableObservableCollection<FloatDataView> floats;
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Singleton master whose message queue receives frames from the send button.
        /// </summary>
        private ModbusRTUMaster modbusRTUMasterInstancence = ModbusRTUMaster.GetInstance();
        /// <summary>
        /// Byte order used when float values are turned into frame bytes; its value follows the
        /// endianness combo box's selected index.
        /// </summary>
        private EndiannnessDataHolder endiannnessDataHolder = new EndiannnessDataHolder();

        #endregion
        #region PublicMethods
        public WriteMultipleHoldingRegisters()
        {
            InitializeComponent();
            floats = new SortableObservableCollection<FloatDataView>(floatsList);
            // Polling every 100 ms keeps the send button in step with changes to the register
            // list, which raise no event here.
            timer.Interval = TimeSpan.FromMilliseconds(100);
            timer.Tick += Timer_Tick;
            timer.Start();
            // Window_Closing normally cancels closing and hides the window, so the timer keeps
            // ticking while hidden; it stops only if the window is really closed.
            this.Closed += (_, _) => timer.Stop();
            // Fills the combo with slave addresses 1 through 248; i = 0 becomes address 1.
            for (int i = 0; i < 248; i++)
            {
                slaveAddressComboBox.Items.Add(i + 1);
            }
            slaveAddressComboBox.SelectedIndex = 0;
            registersListView.ItemsSource = registers;
            floatRegistersListView.ItemsSource = floats;
            // The subscription is made only if the master view already exists when this window is
            // constructed.
            if (ModbusRTUMasterView.modbusRTUMasterViewInstance != null)
            {
                ModbusRTUMasterView.modbusRTUMasterViewInstance.SerialConnectionStatusChanged += ModbusRTUMasterViewInstance_SerialConnectionStatusChanged;
            }
            // The item order must match the ByteOrder enum, because the selection handler casts
            // the selected index straight to that enum.
            endiannessComboBox.Items.Add("Big Endian");
            endiannessComboBox.Items.Add("Little Endian");
            endiannessComboBox.Items.Add("Mixed Endian");
            // Setting the index raises endiannessComboBox_SelectionChanged, which writes BigEndian
            // (index 0) into the window's holder before the switch below reads it.
            endiannessComboBox.SelectedIndex = 0;
            
            foreach (FloatDataView item in floats)
            {
                item.data.endiannessDataHolder.ByteOrderEnum = endiannnessDataHolder.ByteOrderEnum;
            }
            // Mirrors the holder's byte order back onto the combo box, mapping BigEndian,
            // LittleEndian and MixedEndian to indexes 0, 1 and 2.
            switch (endiannnessDataHolder.ByteOrderEnum)
            {
                case EndiannnessDataHolder.ByteOrder.BigEndian:
                    endiannessComboBox.SelectedIndex = 0;
                    break;
                case EndiannnessDataHolder.ByteOrder.LittleEndian:
                    endiannessComboBox.SelectedIndex = 1;
                    break;
                case EndiannnessDataHolder.ByteOrder.MixedEndian:
                    endiannessComboBox.SelectedIndex = 2;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Stores the new status and runs the tick logic at once, so the button reacts without
        /// waiting up to 100 ms.
        /// </summary>
        private void ModbusRTUMasterViewInstance_SerialConnectionStatusChanged(bool isConnected)
        {
            serialConnected = isConnected;
            Timer_Tick(this, EventArgs.Empty);
        }
        /// <summary>
        /// The send button is enabled only when the serial link is up and at least one register is
        /// listed.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            readyToSend = registers.Count > 0;

            if (serialConnected && readyToSend)
            {
                sendButton.IsEnabled = true;
            }
            else
            {
                sendButton.IsEnabled = false;
            }
        }
        /// <summary>
        /// Because closing is cancelled, the same window instance, with its registers and float
        /// pairs, is shown again later.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancel the closing event
            e.Cancel = true;
            // Hide the window instead
            this.Hide();
        }
        /// <summary>
        /// Lets the user drag the window by pressing the left mouse button anywhere on it.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        #endregion
        #region TextBoxInputDeclarations
        /// <summary>
        /// Accepts only decimal digits; an empty string also matches.
        /// </summary>
        private bool IsMatch(string input)
        {
            return Regex.IsMatch(input, "^[0-9]*$");
        }
        /// <summary>
        /// Accepts only hexadecimal digits in either case; an empty string also matches.
        /// </summary>
        private bool IsMatchHex(string input)
        {
            return Regex.IsMatch(input, "^[0-9A-Fa-f]*$");
        }

        /// <summary>
        /// Decimal filter: builds the text as it would look after the typed text replaces the
        /// selection, and rejects the input if that text is not an integer or exceeds 65535.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!(sender is TextBox textBox))
                return;

            // Check if the new text, replacing the selection at the caret, would make the value exceed 65535
            if (!int.TryParse(textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, e.Text), out int newValue))
            {
                e.Handled = true;
                return;
            }
            if (newValue > 65535)
            {
                e.Handled = true;
                return;
            }

            // int.TryParse also accepts forms such as a leading '+', so the typed characters
            // themselves must still be plain digits.
            e.Handled = !IsMatch(e.Text);
        }
        /// <summary>
        /// Hex filter: checks the would-be text as a hex number in the range 0 to 65535, then
        /// requires the typed characters to be hex digits.
        /// </summary>
        private void hexTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!(sender is TextBox textBox))
                return;

            string inputValue = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, e.Text);
            // An empty candidate text cannot be parsed, so it is rejected before parsing.
            if (inputValue.Length == 0)
            {
                e.Handled = true;
                return;
            }

            int newValue = 0;
            bool newValueParse = true;
            try
            {
                // int.Parse with HexNumber throws on non-hex text, which the catch turns into a
                // rejection; the value is then round-tripped through its decimal string into
                // newValue.
                newValueParse = int.TryParse(int.Parse(inputValue, NumberStyles.HexNumber).ToString(), out newValue);
            }
            catch (Exception)
            { 
                newValueParse = false;
            }
            
                

            if (!newValueParse)
            {
                e.Handled = true;
                return;
            }

            // Example: "FFFF" gives 65535 and is accepted, while "10000" gives 65536 and is
            // rejected; eight digits such as "FFFFFFFF" parse to -1 and are caught by the negative
            // check.
            if (newValue is < 0 or > 65535)
            {
                e.Handled = true;
                return;
            }

            e.Handled = !IsMatchHex(e.Text);
        }
        /// <summary>
        /// Blocks the space key at key level so no blank character reaches the decimal text boxes.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!(sender is TextBox))
                return;

            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same space blocking for the hex text boxes.
        /// </summary>
        private void hexTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!(sender is TextBox))
                return;

            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }
        #endregion

        private void slaveAddressComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Opens the range dialog and adds the chosen range only when its event fires with a start
        /// address and count.
        /// </summary>
        private void addRegistersButton_Click(object sender, RoutedEventArgs e)
        {
            ConfigureHoldingRegistersView configureHoldingRegistersView = new ConfigureHoldingRegistersView();
            configureHoldingRegistersView.configureHoldingRegistersEvent += ConfigureHoldingRegistersView_configureHoldingRegistersEvent;
            configureHoldingRegistersView.ShowOnCaller(this);
        }

        /// <summary>
        /// Merges a requested range into the list only if the result stays contiguous and within
        /// 123 registers; every failed check returns before the list is changed.
        /// </summary>
        private void ConfigureHoldingRegistersView_configureHoldingRegistersEvent(object sender, ConfigureHoldingRegistersEventArgs e)
        {
            // Union of current and requested addresses, with duplicates removed and sorted
            // ascending, checked against the 123 limit before anything else.
            var requestedAddresses = registers
                .Select(item => item.data.DataAddress)
                .Concat(Enumerable.Range(e.RegisterStartAddress, e.RegisterCount))
                .Distinct()
                .OrderBy(address => address)
                .ToArray();
            if (!ConfigurationRange.Sequence(this, requestedAddresses, 123))
                return;

            // With existing registers, the merge is first simulated on a copy so it can be
            // rejected without touching the bound list.
            if (registers.Count > 0)
            {
                List<HoldingRegisterItemView> mergedRegisters = registers.ToList();

                // Only addresses not already present get new entries; existing entries and their
                // values are kept.
                for (int i = e.RegisterStartAddress; i < e.RegisterStartAddress + e.RegisterCount; i++)
                {
                    if (registers.FirstOrDefault(x => x.data.DataAddress == i) == null)
                    {
                        HoldingRegisterItemView newHoldingRegisterView = new HoldingRegisterItemView(new UshortRegisterDataHolder() { RegisterValue = 0, RegisterNumber = i + 1, DataAddress = i }, false, HoldingRegisterItemView.RegisterType.HoldingRegister)
                        {
                            Cursor = Cursors.Hand,
                        };
                        mergedRegisters.Add(newHoldingRegisterView);
                    }
                }
                mergedRegisters.Sort((x, y) =>
                {
                    int valA = x.data.DataAddress;
                    int valB = y.data.DataAddress;
                    return valA.CompareTo(valB);
                });

                // Example: 100 listed registers plus a 30-register request at new addresses gives
                // 130, which is refused.
                if (mergedRegisters.Count > 123)
                {
                    WorkspaceMessageBox.Show(this, "Use at most 123 registers. Reduce the range and try again.", "Request range", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // Example: existing 10–19 plus request 20–24 merges into 10–24 and passes, while
                // request 30–31 leaves a gap after 19 and is refused.
                if(!AreRegistersSequential(mergedRegisters))
                {
                    WorkspaceMessageBox.Show(this, "Keep consecutive addresses in this write request. Adjust the selection or range, then try again.", "Request range", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }



            }
            // This check also covers the case of an empty list, where the simulated merge above
            // was skipped.
            if (e.RegisterCount > 123)
            {
                WorkspaceMessageBox.Show(this, "Use at most 123 registers. Reduce the range and try again.", "Request range", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            for (int i = e.RegisterStartAddress; i < e.RegisterStartAddress + e.RegisterCount; i++)
            {
                if (registers.FirstOrDefault(x => x.data.DataAddress == i) == null)
                {
                    // New registers start at value 0 with RegisterNumber one higher than
                    // DataAddress, so address 0 is shown as register 1.
                    HoldingRegisterItemView newHoldingRegisterView = new HoldingRegisterItemView(new UshortRegisterDataHolder() { RegisterValue = 0, RegisterNumber = i + 1, DataAddress = i }, false, HoldingRegisterItemView.RegisterType.HoldingRegister)
                    {
                        Cursor = Cursors.Hand,
                    };
                    registers.Add(newHoldingRegisterView);
                }
            }
            // ObservableCollection does not sort itself, so a sorted copy replaces the field and
            // is rebound; send then relies on index 0 being the lowest address.
            registers = new ObservableCollection<HoldingRegisterItemView>(registers.OrderBy(x => x.data.DataAddress));
            registersListView.ItemsSource = registers;




        }

        /// <summary>
        /// Deletes selected registers only if none is float-reserved and the remaining list stays
        /// contiguous.
        /// </summary>
        private void deleteSelectedRegistersButton_Click(object sender, RoutedEventArgs e)
        {
            if (registers.Count == 0)
            {
                return;
            }
            List<HoldingRegisterItemView> itemsToDelete = registersListView.SelectedItems.Cast<HoldingRegisterItemView>().ToList();
            if (itemsToDelete.Count == 0)
            {
                return;
            }
            bool show = false;
            foreach (HoldingRegisterItemView item in itemsToDelete)
            {
                // Reserved registers must be released through the float list first, so any float
                // in the selection cancels the whole delete.
                if (item.data.IsFloat)
                {
                    show = true;
                    break;
                }
            }
            if (show)
            {
                WorkspaceMessageBox.Show(this, "One or more selected registers are marked as float! Remove the float attribute first! Aborting...", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // Switches registersTabControl to its second tab after refusing the delete.
                registersTabControl.SelectedIndex = 1;
                return;
            }
            // AreRegistersSequential expects ascending order, and the end checks below need the
            // lowest and highest selected addresses.
            itemsToDelete.Sort((x, y) => x.data.DataAddress.CompareTo(y.data.DataAddress));
            // The selection must touch the first or the last listed register; example: with 10–19
            // listed, deleting 10–12 or 17–19 passes, while 14–15 would split the list and is
            // refused.
            if (itemsToDelete.First().data.DataAddress != registers.First().data.DataAddress &&
                itemsToDelete.Last().data.DataAddress != registers.Last().data.DataAddress)
            {
                WorkspaceMessageBox.Show(this, "Keep consecutive addresses in this write request. Adjust the selection or range, then try again.", "Request range", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Rejects selections with gaps, such as 10, 11 and 13, which would also leave holes in
            // the remaining list.
            if (!AreRegistersSequential(itemsToDelete))
            {
                WorkspaceMessageBox.Show(this, "Keep consecutive addresses in this write request. Adjust the selection or range, then try again.", "Request range", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (WorkspaceMessageBox.Show(this, $"Are you sure you want to delete the selected registers? {registersListView.SelectedItems.Count} item  will be deleted !", "Delete Registers", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.No)
            {
                return;
            }
            foreach (HoldingRegisterItemView item in itemsToDelete)
            {
                registers.Remove(item);
            }
        }

        /// <summary>
        /// Needs the list sorted by address and returns true only if each address is exactly one
        /// more than the previous; a duplicate address therefore fails.
        /// </summary>
        private bool AreRegistersSequential(List<HoldingRegisterItemView> selectedItems)
        {
            if (selectedItems.Count <= 1)
                return true; // Any register is sequential itself

            for (int i = 1; i < selectedItems.Count; i++)
            {
                if (selectedItems[i].data.DataAddress != selectedItems[i - 1].data.DataAddress + 1)
                {
                    return false; // Found a non-sequential register
                }
            }

            return true; // All registers are sequential
        }
        /// <summary>
        /// Clears the whole list after confirmation, but not while any register is still reserved
        /// as a float.
        /// </summary>
        private void deleteAllRegistersButton_Click(object sender, RoutedEventArgs e)
        {
            if (registers.Count == 0)
            {
                return;
            }
            bool show = false;
            foreach (HoldingRegisterItemView item in registers)
            {
                if (item.data.IsFloat)
                {
                    show = true;
                    break;
                }
            }
            if (show)
            {
                WorkspaceMessageBox.Show(this, "One or more registers are marked as float! Remove the float attribute first! Aborting...", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                registersTabControl.SelectedIndex = 1;
                return;
            }
            if (WorkspaceMessageBox.Show(this, "Are you sure you want to delete all registers?", "Delete Registers", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                registers.Clear();
            }
        }

        /// <summary>
        /// Builds a function 16 frame from the current list and, if the master's mutex is obtained
        /// within one second, queues it on the master; any failed ConfigurationRange check returns
        /// before anything is built.
        /// </summary>
        private void sendButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ConfigurationRange.Commit(this) ||
                !ConfigurationRange.Sequence(this, registers.Select(item => item.data.DataAddress), 123) ||
                !ConfigurationRange.Words(this, registers))
                return;

            List<byte> command = new();
            // Appends the four bytes of the float pair whose first register has this address; when
            // no pair starts here, such as at a pair's second register, it appends nothing.
            void handleFloat(HoldingRegisterItemView item)
            {
                FloatDataView? pair = floats.FirstOrDefault(x => x.data.Register1.DataAddress == item.data.DataAddress);
                if (pair != null) // FLOAT PAIR FOUND
                {
                    // BitConverter yields the float's bytes in host order, which is least
                    // significant byte first on little-endian machines.
                    byte[] floatBytes = BitConverter.GetBytes(pair.data.FloatValue);
                    byte[] swappedBytes = new byte[4];
                    switch (endiannnessDataHolder.ByteOrderEnum)
                    {
                        case EndiannnessDataHolder.ByteOrder.BigEndian:
                            // Reversing gives the most significant byte first; example: 1.0f goes
                            // out as 3F 80 00 00.
                            swappedBytes[0] = floatBytes[3];
                            swappedBytes[1] = floatBytes[2];
                            swappedBytes[2] = floatBytes[1];
                            swappedBytes[3] = floatBytes[0];
                            break;
                        case EndiannnessDataHolder.ByteOrder.LittleEndian:
                            // Little endian keeps host order; example: 1.0f goes out as 00 00 80
                            // 3F.
                            swappedBytes[0] = floatBytes[0];
                            swappedBytes[1] = floatBytes[1];
                            swappedBytes[2] = floatBytes[2];
                            swappedBytes[3] = floatBytes[3];
                            break;
                        // Mixed order (BADC) swaps the bytes inside each register and keeps the
                        // register order, as FloatWireCodec does for the slave and the watch
                        // windows. Example: 1.0f (3F800000) goes out as 80 3F 00 00.
                        case EndiannnessDataHolder.ByteOrder.MixedEndian:
                            swappedBytes[0] = floatBytes[2];
                            swappedBytes[1] = floatBytes[3];
                            swappedBytes[2] = floatBytes[0];
                            swappedBytes[3] = floatBytes[1];
                            break;
                    }
                    command.AddRange(swappedBytes);
                }
            }
            // The combo holds values 1 to 248, so the parsed text fits in a byte.
            byte SLADDR = Convert.ToByte(slaveAddressComboBox.Text);
            // Modbus sends the start address and register count high byte first, so each ushort's
            // host-order bytes are reversed.
            ushort startingAddress = Convert.ToUInt16(registers[0].data.DataAddress);
            ushort registerQuantity = (ushort)registers.Count;
            command.Add(SLADDR);
            command.Add(16);
            command.AddRange(BitConverter.GetBytes(startingAddress).Reverse());
            command.AddRange(BitConverter.GetBytes(registerQuantity).Reverse());
            // Byte count is two per register; with at most 123 registers it stays at or below 246,
            // which fits in one byte. Example: 10 registers give 20.
            command.Add((byte)((byte)registers.Count * 2));

            // Without reserved pairs every register goes out as one word, high byte first;
            // example: value 300 gives 01 2C.
            if (floats.Count > 0)
            {
                foreach (var item in registers)
                {
                    // A reserved register contributes only through handleFloat, so each pair's two
                    // registers together emit its four float bytes.
                    if (item.data.IsFloat)
                    {
                        handleFloat(item);
                    }
                    else
                    {
                        ushort value = (ushort)item.data.RegisterValue;
                        command.AddRange(BitConverter.GetBytes(value).Reverse());
                    }
                }
            }
            else
            {
                foreach (var item in registers)
                {
                    ushort value = (ushort)item.data.RegisterValue;
                    command.AddRange(BitConverter.GetBytes(value).Reverse());
                }
            }
            // The CRC covers every byte from the slave address up to the last data byte.
            ushort calculatedCRC = Utils.CalculateModbusRTUCRC(command.ToArray());
            // Appended in host byte order, which on little-endian machines gives the low byte
            // first, as Modbus RTU expects.
            command.AddRange(BitConverter.GetBytes(calculatedCRC));
            // The queue is shared with the master, so the frame is added only while its mutex is
            // held; if the wait times out after one second the frame is dropped without a message.
            if (ModbusRTUMaster.mut.WaitOne(1000))
            {
                modbusRTUMasterInstancence.messageQueue.Enqueue(command.ToArray());
                ModbusRTUMaster.mut.ReleaseMutex();
            }
        }

        /// <summary>
        /// Opens help on float values in the float list.
        /// </summary>
        private void viewFloatHelpButton_Click(object sender, RoutedEventArgs e)
        {
            FloatHelpView floatHelpView = new FloatHelpView(FloatHelpView.FloatHelpViewType.ContinuousFloatRegisters);
            floatHelpView.ShowOnCaller(this);
        }

        /// <summary>
        /// Reserves the selected registers as float pairs under the current byte order and adds the
        /// pairs to the float list in address order.
        /// </summary>
        private void markAsFloatButton_Click(object sender, RoutedEventArgs e)
        {
            if (registersListView.SelectedItems.Count == 0 || !ConfigurationRange.Commit(this))
                return;

            var reservedPairs = RegisterProjection.Reserve(
                registersListView.SelectedItems.Cast<HoldingRegisterItemView>(),
                endiannnessDataHolder.ByteOrderEnum);
            // Reserve returns null when the selection cannot be split into pairs; the message
            // tells the user which selections are accepted, and nothing is changed.
            if (reservedPairs == null)
            {
                WorkspaceMessageBox.Show(this, "Select an even number of unreserved registers, with consecutive addresses in each pair.", "Float reservation", MessageBoxButton.OK, MessageBoxImage.None);
                return;
            }

            foreach (var pair in reservedPairs)
            {
                floats.Add(pair);
            }

            // Keeps the float list ordered by each pair's first register address.
            floats.Sort(pair => pair.data.Register1.DataAddress, ListSortDirection.Ascending);
        }

        /// <summary>
        /// Opens help on marking registers as float.
        /// </summary>
        private void viewFloatMarkHelpButton_Click(object sender, RoutedEventArgs e)
        {
            FloatHelpView floatHelpView = new FloatHelpView(FloatHelpView.FloatHelpViewType.ContinuousFloatRegistersHelp);
            floatHelpView.ShowOnCaller(this);
        }
        /// <summary>
        /// The selected index is cast straight to the ByteOrder enum, then copied into every
        /// reserved pair's own holder so they all use the window's byte order.
        /// </summary>
        private void endiannessComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            endiannnessDataHolder.ByteOrderEnum = (EndiannnessDataHolder.ByteOrder)endiannessComboBox.SelectedIndex;
            if (floats.Count > 0)
            {
                foreach (FloatDataView item in floats)
                {
                    item.data.endiannessDataHolder.ByteOrderEnum = endiannnessDataHolder.ByteOrderEnum;
                }
            }
        }
        #region RevokeFloatButton

        /// <summary>
        /// Removes the selected float pairs after confirmation and turns their two registers back
        /// into plain registers with value 0.
        /// </summary>
        private void revokeFloatButton_Click(object sender, RoutedEventArgs e)
        {
            if (floatRegistersListView.SelectedItems.Count == 0)
            {
                return;
            }
            if (WorkspaceMessageBox.Show(this, "Are you sure you want to revoke floating point reservation of the selected register pair?", "Revoke Floating Point Reservation", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.No)
            {
                return;
            }
            // The selection is copied first, because removing pairs from the bound list changes
            // SelectedItems while it would be enumerated.
            foreach (FloatDataView item in floatRegistersListView.SelectedItems.Cast<FloatDataView>().ToList())
            {
                // Looks the pair up again by its first register address, so only pairs still in
                // the list are removed.
                FloatDataView? pair = floats.FirstOrDefault(x => x.data.Register1.DataAddress == item.data.Register1.DataAddress);
                if (pair != null)
                {
                    floats.Remove(pair);
                    pair.data.Register1.IsFloat = false;
                    pair.data.Register2.IsFloat = false;
                    pair.data.Register1.RegisterValue = 0;
                    pair.data.Register2.RegisterValue = 0;

                }
            }
        }
        #endregion
        #region AddToQueueButton
        /// <summary>
        /// Builds the same frame as sendButton_Click but hands it, labelled with the function name
        /// and slave address, to the auto-send manager instead of the master's queue; any change to
        /// the frame format must be made in both handlers.
        /// </summary>
        private void addToQueueButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ConfigurationRange.Commit(this) ||
                !ConfigurationRange.Sequence(this, registers.Select(item => item.data.DataAddress), 123) ||
                !ConfigurationRange.Words(this, registers))
                return;

            List<byte> command = new();
            void handleFloat(HoldingRegisterItemView item)
            {
                FloatDataView? pair = floats.FirstOrDefault(x => x.data.Register1.DataAddress == item.data.DataAddress);
                if (pair != null) // FLOAT PAIR FOUND
                {
                    byte[] floatBytes = BitConverter.GetBytes(pair.data.FloatValue);
                    byte[] swappedBytes = new byte[4];
                    switch (endiannnessDataHolder.ByteOrderEnum)
                    {
                        case EndiannnessDataHolder.ByteOrder.BigEndian:
                            swappedBytes[0] = floatBytes[3];
                            swappedBytes[1] = floatBytes[2];
                            swappedBytes[2] = floatBytes[1];
                            swappedBytes[3] = floatBytes[0];
                            break;
                        case EndiannnessDataHolder.ByteOrder.LittleEndian:
                            swappedBytes[0] = floatBytes[0];
                            swappedBytes[1] = floatBytes[1];
                            swappedBytes[2] = floatBytes[2];
                            swappedBytes[3] = floatBytes[3];
                            break;
                        // Mixed order swaps the bytes inside each register and keeps register
                        // order; example: 1.0f goes out as 80 3F 00 00, as in the send handler.
                        case EndiannnessDataHolder.ByteOrder.MixedEndian:
                            swappedBytes[0] = floatBytes[2];
                            swappedBytes[1] = floatBytes[3];
                            swappedBytes[2] = floatBytes[0];
                            swappedBytes[3] = floatBytes[1];
                            break;
                    }
                    command.AddRange(swappedBytes);
                }
            }
            byte SLADDR = Convert.ToByte(slaveAddressComboBox.Text);
            ushort startingAddress = Convert.ToUInt16(registers[0].data.DataAddress);
            ushort registerQuantity = (ushort)registers.Count;
            command.Add(SLADDR);
            command.Add(16);
            command.AddRange(BitConverter.GetBytes(startingAddress).Reverse());
            command.AddRange(BitConverter.GetBytes(registerQuantity).Reverse());
            // Two bytes per register, at most 246 for 123 registers.
            command.Add((byte)((byte)registers.Count * 2));

            // Reserved registers go through handleFloat; all other registers are written as one
            // word each, high byte first.
            if (floats.Count > 0)
            {
                foreach (var item in registers)
                {
                    if (item.data.IsFloat)
                    {
                        handleFloat(item);
                    }
                    else
                    {
                        ushort value = (ushort)item.data.RegisterValue;
                        command.AddRange(BitConverter.GetBytes(value).Reverse());
                    }
                }
            }
            else
            {
                foreach (var item in registers)
                {
                    ushort value = (ushort)item.data.RegisterValue;
                    command.AddRange(BitConverter.GetBytes(value).Reverse());
                }
            }
            // CRC over address, function, header and data, appended in host byte order, which is
            // low byte first on little-endian machines.
            ushort calculatedCRC = Utils.CalculateModbusRTUCRC(command.ToArray());
            command.AddRange(BitConverter.GetBytes(calculatedCRC));
            // Unlike send, this needs neither the mutex nor an active connection; the frame is
            // only stored for the auto-send list.
            AutoSendManager.GetInstance().AutosendItemsCollection.Add(new AutosendItemData(command.ToArray(), "Write Multiple Registers (16)", SLADDR));
        }
        #endregion
    }
}
