/*
 * Builds Modbus RTU read-input-registers requests (function code 4) from the window's fields. Each
 * request goes one of two ways: straight onto the shared ModbusRTUMaster message queue, or into
 * AutoSendManager's collection for later sending. The start address and register count come from
 * the view model bound as DataContext, and the slave address comes from a combo box listing 1 to
 * 247. Preview handlers reject keystrokes that would make the decimal or hex address text
 * non-numeric or greater than 65535. Closing only hides the window, so the entered values are kept
 * between openings.
 */
using Serial_Wizard.Managers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Serial_Wizard.Views.Modbus_RTU_Views.Modbus_RTU_Subviews
{
    public partial class ReadAnalogInputRegisters : Window
    {
        /// <summary>
        /// Both click handlers read StartAddress and RegisterCount from this instance once it is
        /// set as DataContext.
        /// </summary>
        private ReadAnalogInputRegistersViewModel readAnalogInputRegistersViewModel = new ReadAnalogInputRegistersViewModel();
        private ModbusRTUMaster modbusRTUMasterInstancence = ModbusRTUMaster.GetInstance();

        public ReadAnalogInputRegisters()
        {
            InitializeComponent();
            // The same 125 is passed to ConfigurationRange.Request in both click handlers, so the
            // values must change together; 125 is the Modbus limit on registers in one function 04
            // read.
            RequestFields.Configure(this, 125);
            this.DataContext = readAnalogInputRegistersViewModel;
            PopulateSlaveAddressComboBox();
            // The subscription happens only if the master view already exists when this window is
            // built; otherwise the send button does not follow the connection state.
            if (ModbusRTUMasterView.modbusRTUMasterViewInstance is not null)
            {
                ModbusRTUMasterView.modbusRTUMasterViewInstance.SerialConnectionStatusChanged += ModbusRTUMasterViewInstance_SerialConnectionStatusChanged;
            }
        }

        private void ModbusRTUMasterViewInstance_SerialConnectionStatusChanged(bool isConnected)
        {
            // Only direct sending depends on the link; adding to the auto-send list stays
            // available while disconnected.
            this.sendButton.IsEnabled = isConnected;
        }

        private void PopulateSlaveAddressComboBox()
        {
            for (int i = 1; i <= 247; i++)
            {
                // Zero-padded to three digits, e.g. 7 becomes "007", which Convert.ToByte in the
                // click handlers reads back as 7; 247 is the largest entry, so it fits a byte.
                slaveAddressComboBox.Items.Add(i.ToString().PadLeft(3,'0'));
            }
            slaveAddressComboBox.SelectedIndex = 0;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close keeps this instance, its view model and its event subscription
            // alive so the window can be shown again.
            e.Cancel = true;
            Hide();
        }


        private void startAddressDecTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is not TextBox) { return; }
            // A WPF TextBox does not raise PreviewTextInput for the space bar, so space has to be
            // stopped at key-down.
            if (e.Key == Key.Space) { e.Handled = true; }
        }

        private void startAddressDecTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender is not TextBox target) { return; }
            // Checks the text as it would be after the input, with any selection replaced; "6553"
            // plus a typed "6" gives "65536", which the range check rejects.
            string newText = target.Text.Remove(target.SelectionStart, target.SelectionLength).Insert(target.SelectionStart, e.Text);

            // Verify value is within the range  
            int value;
            if (!int.TryParse(newText, out value))
            { e.Handled = true; return; }
            if (value > 65535)
            { e.Handled = true; return; }

            // Deny entry if not numeric digit  
            e.Handled = !IsMatch(e.Text);
        }

        private bool IsMatch(string input)
        {
            return Regex.IsMatch(input, "^[0-9]*$");
        }

        private bool IsMatchHex(string input)
        {
            return Regex.IsMatch(input, "^[0-9A-Fa-f]*$");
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
            string newText = target.Text.Remove(target.SelectionStart, target.SelectionLength).Insert(target.SelectionStart, e.Text);

            if (newText.Length == 0) { e.Handled = true; return; }
            int the_number = 0;
            bool is_hex;
            try
            {
                // In hex mode int.Parse turns eight-digit values above 7FFFFFFF negative, e.g.
                // "FFFFFFFF" gives -1, and the range check below rejects these; longer or non-hex
                // text throws into the catch. "FFFF" gives 65535 and passes, while "10000" gives
                // 65536 and is refused.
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

        private void sendButton_Click(object sender, RoutedEventArgs e)
        {
            // If either ConfigurationRange call returns false, the handler stops before any frame
            // is built.
            if (!ConfigurationRange.Commit(this))
                return;
            if (!ConfigurationRange.Request(this, readAnalogInputRegistersViewModel.StartAddress, readAnalogInputRegistersViewModel.RegisterCount, 125))
                return;
            List<byte> message = new List<byte>();
            // Slave Address
            byte slaveAddress = Convert.ToByte(slaveAddressComboBox.Text);
            ushort startAddress = Convert.ToUInt16(readAnalogInputRegistersViewModel.StartAddress);
            ushort registerCount = Convert.ToUInt16(readAnalogInputRegistersViewModel.RegisterCount);
            message.Add(slaveAddress);

            message.Add(Convert.ToByte(4));
            // BitConverter uses host byte order, so reversing puts the high byte first on a
            // little-endian host, as Modbus requires; slave 1, start 100 and count 2 give 01 04 00
            // 64 00 02 before the CRC.
            message.AddRange(BitConverter.GetBytes(startAddress).Reverse());
            message.AddRange(BitConverter.GetBytes(registerCount).Reverse());
            ushort CRC = Utils.CalculateModbusRTUCRC(message.ToArray());
            // The CRC over the first six bytes is not reversed, so its low byte goes first on a
            // little-endian host.
            message.AddRange(BitConverter.GetBytes(CRC));
            // Waits up to one second for the shared mutex; on timeout the frame is not queued and
            // nothing is reported.
            if (ModbusRTUMaster.mut.WaitOne(1000))
            {
                modbusRTUMasterInstancence.messageQueue.Enqueue(message.ToArray());
                ModbusRTUMaster.mut.ReleaseMutex();
            }
        }
        /// <summary>
        /// Builds the same frame as sendButton_Click but stores it, labelled and with its slave
        /// address, as an auto-send entry instead of sending it now; no mutex is taken.
        /// </summary>
        private void addToQueueButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ConfigurationRange.Commit(this))
                return;
            if (!ConfigurationRange.Request(this, readAnalogInputRegistersViewModel.StartAddress, readAnalogInputRegistersViewModel.RegisterCount, 125))
                return;
            AutoSendManager autoSendManager = AutoSendManager.GetInstance();
            List<byte> message = new List<byte>();
            // Slave Address
            byte slaveAddress = Convert.ToByte(slaveAddressComboBox.Text);
            ushort startAddress = Convert.ToUInt16(readAnalogInputRegistersViewModel.StartAddress);
            ushort registerCount = Convert.ToUInt16(readAnalogInputRegistersViewModel.RegisterCount);
            message.Add(slaveAddress);

            message.Add(Convert.ToByte(4));
            message.AddRange(BitConverter.GetBytes(startAddress).Reverse());
            message.AddRange(BitConverter.GetBytes(registerCount).Reverse());
            ushort CRC = Utils.CalculateModbusRTUCRC(message.ToArray());
            message.AddRange(BitConverter.GetBytes(CRC));
            AutosendItemData autosendItemData = new AutosendItemData(message.ToArray(), 
                "Read Input Registers (04)", slaveAddress);
            autoSendManager.AutosendItemsCollection.Add(autosendItemData);
        }
    }
}
