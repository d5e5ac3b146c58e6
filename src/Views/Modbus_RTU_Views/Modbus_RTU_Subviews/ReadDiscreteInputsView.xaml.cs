/*
 * Composes Modbus RTU read-discrete-inputs requests (function code 2) from the window's fields and
 * sends them one of two ways. They go either onto the shared ModbusRTUMaster message queue under
 * its mutex, or into AutoSendManager's collection as a labelled entry. The bound
 * ReadDiscreteInputsViewModel supplies the start address and the input count, which is held in its
 * CoilCount property. The slave address is a combo box choice from 001 to 247. Preview handlers
 * limit address input to digits or hex within 0 to 65535, and closing only hides the window.
 */
using Serial_Wizard.Managers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using Serial_Wizard.Views.Modbus_RTU_Views;

namespace Serial_Wizard.Views.Modbus_RTU_Views.Modbus_RTU_Subviews
{
    /// <summary>
    /// Interaction logic for ReadDiscreteInputsView.xaml
    /// </summary>
    public partial class ReadDiscreteInputsView : Window
    {
        /// <summary>
        /// Its CoilCount property holds the number of discrete inputs to read.
        /// </summary>
        private ReadDiscreteInputsViewModel readDiscreteInputsViewModel = new ReadDiscreteInputsViewModel();
        private ModbusRTUMaster modbusRTUMasterInsatnce = ModbusRTUMaster.GetInstance();
        public ReadDiscreteInputsView()
        {
            InitializeComponent();
            // Keep this in step with the 2000 passed to ConfigurationRange.Request below; 2000 is
            // the Modbus limit on inputs per function 02 read.
            RequestFields.Configure(this, 2000);
            this.DataContext = readDiscreteInputsViewModel;
            PopulateSlaveAddressComboBox();
            if (ModbusRTUMasterView.modbusRTUMasterViewInstance is not null)
            {
                // This is skipped when the master view has not been created yet, so the send
                // button then does not follow the connection state.
                ModbusRTUMasterView.modbusRTUMasterViewInstance.SerialConnectionStatusChanged += ModbusRTUMasterViewInstance_SerialConnectionStatusChanged;
            }
        }

        private void ModbusRTUMasterViewInstance_SerialConnectionStatusChanged(bool isConnected)
        {
            this.sendButton.IsEnabled = isConnected;
        }

        private void PopulateSlaveAddressComboBox()
        {
            for (int i = 1; i <= 247; i++)
            {
                // PadLeft gives fixed-width text, e.g. 42 becomes "042", which Convert.ToByte
                // later reads back as 42.
                slaveAddressComboBox.Items.Add(i.ToString().PadLeft(3, '0'));
            }
            slaveAddressComboBox.SelectedIndex = 0;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Hiding keeps the view model, the combo box selection and the event subscription for
            // the next time the window is shown.
            e.Cancel = true;
            Hide();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void startAddressDecTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is not TextBox) { return; }
            // WPF does not route the space bar through PreviewTextInput, so space is blocked here
            // instead.
            if (e.Key == Key.Space) { e.Handled = true; }
        }

        private void hexTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is not TextBox) { return; }

            // Deny space  
            if (e.Key == Key.Space) { e.Handled = true; }
        }

        private void hexTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender is not TextBox target) { return; }
            // Combines the current text, the selection and the typed text into the would-be
            // result; backspace and delete do not pass through this handler, so the box can still
            // be emptied.
            string newText = target.Text.Remove(target.SelectionStart, target.SelectionLength).Insert(target.SelectionStart, e.Text);

            if (newText.Length == 0) { e.Handled = true; return; }
            int the_number = 0;
            bool is_hex;
            try
            {
                // In hex mode "FFFFFFFF" parses to -1 and is refused by the range check, while too
                // many digits or a non-hex character throw into the catch; "0100" gives 256, which
                // is accepted.
                is_hex = int.TryParse((int.Parse(newText, System.Globalization.NumberStyles.HexNumber)).ToString(), out the_number);
            }
            catch (Exception ex)
            {
                is_hex = false;
            }

            if (!is_hex)
            { e.Handled = true; return; }
            if (the_number is < 0 or > 65535)
            { e.Handled = true; return; }

            e.Handled = !IsMatchHex(e.Text);
        }


        private bool IsMatch(string input)
        {
            return Regex.IsMatch(input, "^[0-9]*$");
        }

        private bool IsMatchHex(string input)
        {
            return Regex.IsMatch(input, "^[0-9A-Fa-f]*$");
        }

        private void startAddressDecTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender is not TextBox target) { return; }
            string newText = target.Text.Remove(target.SelectionStart, target.SelectionLength).Insert(target.SelectionStart, e.Text);

            // Verify value is within the range  
            int value;
            // Typing "0" after "6553" gives "65530" and is accepted; after "65535" it gives
            // "655350" and is rejected.
            if (!int.TryParse(newText, out value))
            { e.Handled = true; return; }
            if (value > 65535)
            { e.Handled = true; return; }

            // Deny entry if not numeric digit  
            e.Handled = !IsMatch(e.Text);
        }

        private void sendButton_Click(object sender, RoutedEventArgs e)
        {
            // Both ConfigurationRange checks must pass before a frame is built.
            if (!ConfigurationRange.Commit(this))
                return;
            if (!ConfigurationRange.Request(this, readDiscreteInputsViewModel.StartAddress, readDiscreteInputsViewModel.CoilCount, 2000))
                return;
            List<byte> message = new List<byte>();
            // Slave Address
            byte slaveAddress = Convert.ToByte(slaveAddressComboBox.Text);
            ushort startAddress = Convert.ToUInt16(readDiscreteInputsViewModel.StartAddress);
            // Convert.ToUInt16 throws if the count lies outside 0 to 65535.
            ushort inputCount = Convert.ToUInt16(readDiscreteInputsViewModel.CoilCount);
            message.Add(slaveAddress);

            message.Add(Convert.ToByte(2));
            message.AddRange(BitConverter.GetBytes(startAddress).Reverse());
            // On a little-endian host the address and count go high byte first; slave 1, start 0
            // and count 8 give 01 02 00 00 00 08 ahead of the CRC.
            message.AddRange(BitConverter.GetBytes(inputCount).Reverse());
            ushort CRC = Utils.CalculateModbusRTUCRC(message.ToArray());
            message.AddRange(BitConverter.GetBytes(CRC));
            // Waits up to a second for the mutex shared with the master; on timeout the frame is
            // not queued.
            if (ModbusRTUMaster.mut.WaitOne(1000))
            {
                modbusRTUMasterInsatnce.messageQueue.Enqueue(message.ToArray());
                ModbusRTUMaster.mut.ReleaseMutex();
            }
        }

        /// <summary>
        /// Builds the identical frame but hands it to AutoSendManager with a label and the slave
        /// address instead of enqueuing it; the mutex is not involved.
        /// </summary>
        private void addToQueueButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ConfigurationRange.Commit(this))
                return;
            if (!ConfigurationRange.Request(this, readDiscreteInputsViewModel.StartAddress, readDiscreteInputsViewModel.CoilCount, 2000))
                return;
            List<byte> message = new List<byte>();
            // Slave Address
            byte slaveAddress = Convert.ToByte(slaveAddressComboBox.Text);
            ushort startAddress = Convert.ToUInt16(readDiscreteInputsViewModel.StartAddress);
            ushort inputCount = Convert.ToUInt16(readDiscreteInputsViewModel.CoilCount);
            message.Add(slaveAddress);

            message.Add(Convert.ToByte(2));
            message.AddRange(BitConverter.GetBytes(startAddress).Reverse());
            message.AddRange(BitConverter.GetBytes(inputCount).Reverse());
            ushort CRC = Utils.CalculateModbusRTUCRC(message.ToArray());
            message.AddRange(BitConverter.GetBytes(CRC));
            AutoSendManager autoSendManager = AutoSendManager.GetInstance();
            AutosendItemData autosendItemData = new AutosendItemData(message.ToArray(),
                "Read Discrete Inputs (02)", slaveAddress);
            autoSendManager.AutosendItemsCollection.Add(autosendItemData);
        }
    }
}
