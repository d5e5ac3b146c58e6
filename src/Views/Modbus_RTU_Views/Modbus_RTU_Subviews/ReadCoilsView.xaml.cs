/*
 * Composes Modbus RTU read-coils requests (function code 1). Each request is either enqueued on
 * the shared ModbusRTUMaster queue for sending or added to AutoSendManager's collection. The start
 * address and coil count come from the nested ReadCoilsViewModel bound as DataContext, and the
 * slave address from a combo box listing 001 to 247. Keystroke filters keep the decimal and hex
 * address text numeric and no greater than 65535. The window hides instead of closing, so one
 * instance and its inputs are reused.
 */
using Serial_Wizard.Managers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Serial_Wizard.Views.Modbus_RTU_Views;
using System.Text.RegularExpressions;

namespace Serial_Wizard.Views.Modbus_RTU_Views.Modbus_RTU_Subviews
{
    /// <summary>
    /// Interaction logic for ReadCoilsView.xaml
    /// </summary>
    public partial class ReadCoilsView : Window
    {
        /// <summary>
        /// Assigned in the constructor and used only by sendButton_Click.
        /// </summary>
        private ModbusRTUMaster modbusRTUMasterInsatnce;
        /// <summary>
        /// Resolves to the ReadCoilsViewModel nested in this partial class.
        /// </summary>
        private ReadCoilsViewModel readCoilsViewModel = new ReadCoilsViewModel();
        public ReadCoilsView()
        {
            InitializeComponent();
            // This 2000 must match the limit passed to ConfigurationRange.Request in both click
            // handlers; 2000 is the Modbus maximum for coils in one function 01 read.
            RequestFields.Configure(this, 2000);
            modbusRTUMasterInsatnce = ModbusRTUMaster.GetInstance();
            this.DataContext = readCoilsViewModel;
            PopulateSlaveAddressComboBox();
            if (ModbusRTUMasterView.modbusRTUMasterViewInstance is not null)
            {
                ModbusRTUMasterView.modbusRTUMasterViewInstance.SerialConnectionStatusChanged += ModbusRTUMasterViewInstance_SerialConnectionStatusChanged;
            }
        }

        private void ModbusRTUMasterViewInstance_SerialConnectionStatusChanged(bool isConnected)
        {
            // Sending directly is possible only while connected; the add-to-queue path is not
            // affected.
            this.sendButton.IsEnabled = isConnected;
        }

        private void PopulateSlaveAddressComboBox()
        {
            for (int i = 1; i <= 247; i++)
            {
                slaveAddressComboBox.Items.Add(i.ToString().PadLeft(3, '0'));
            }
            // Starts at 001 so the click handlers have an address to parse before the user picks
            // one.
            slaveAddressComboBox.SelectedIndex = 0;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Hiding keeps the window object alive so it reopens with its previous inputs.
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
            if (e.Key == Key.Space) { e.Handled = true; }
        }

        private void startAddressDecTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender is not TextBox target) { return; }
            // Builds the would-be text with the selection replaced; typing "1" over the selected
            // "9" in "9000" gives "1000".
            string newText = target.Text.Remove(target.SelectionStart, target.SelectionLength).Insert(target.SelectionStart, e.Text);

            // Verify value is within the range  
            int value;
            if (!int.TryParse(newText, out value))
            { e.Handled = true; return; }
            // No lower bound is checked here; a minus sign is stopped by the digit test that
            // follows.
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
                // Parses as hex, then round-trips through decimal text into the_number. "FFFF"
                // yields 65535 and is accepted; "1FFFF" yields 131071 and fails the range check.
                // Eight-digit values above 7FFFFFFF come back negative and are also rejected, and
                // longer or non-hex text throws and is caught.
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
            // If either check fails, the handler ends with nothing built or queued.
            if (!ConfigurationRange.Commit(this))
                return;
            if (!ConfigurationRange.Request(this, readCoilsViewModel.StartAddress, readCoilsViewModel.CoilCount, 2000))
                return;
            List<byte> message = new List<byte>();
            // Slave Address
            byte slaveAddress = Convert.ToByte(slaveAddressComboBox.Text);
            ushort startAddress = Convert.ToUInt16(readCoilsViewModel.StartAddress);
            ushort coilCount = Convert.ToUInt16(readCoilsViewModel.CoilCount);
            message.Add(slaveAddress);

            message.Add(Convert.ToByte(1));
            // Reversing puts the high byte first on a little-endian host; slave 17, start 19 and
            // count 37 give a frame that begins 11 01 00 13 00 25.
            message.AddRange(BitConverter.GetBytes(startAddress).Reverse());
            message.AddRange(BitConverter.GetBytes(coilCount).Reverse());
            ushort CRC = Utils.CalculateModbusRTUCRC(message.ToArray());
            // The CRC covers the six bytes before it and is appended in host order, low byte first
            // on a little-endian host.
            message.AddRange(BitConverter.GetBytes(CRC));
            // If the mutex is not obtained within 1000 ms the frame is not queued; the release
            // sits inside the if, so it runs only while the mutex is held.
            if (ModbusRTUMaster.mut.WaitOne(1000))
            {
                modbusRTUMasterInsatnce.messageQueue.Enqueue(message.ToArray());
                ModbusRTUMaster.mut.ReleaseMutex();
            }
        }

        /// <summary>
        /// Builds the same frame as sendButton_Click but stores it as a labelled auto-send entry
        /// with its slave address; it is not sent now and no mutex is used.
        /// </summary>
        private void addToQueueButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ConfigurationRange.Commit(this))
                return;
            if (!ConfigurationRange.Request(this, readCoilsViewModel.StartAddress, readCoilsViewModel.CoilCount, 2000))
                return;
            AutoSendManager autoSendManager = AutoSendManager.GetInstance();
            List<byte> message = new List<byte>();
            // Slave Address
            byte slaveAddress = Convert.ToByte(slaveAddressComboBox.Text);
            ushort startAddress = Convert.ToUInt16(readCoilsViewModel.StartAddress);
            ushort coilCount = Convert.ToUInt16(readCoilsViewModel.CoilCount);
            message.Add(slaveAddress);

            message.Add(Convert.ToByte(1));
            message.AddRange(BitConverter.GetBytes(startAddress).Reverse());
            message.AddRange(BitConverter.GetBytes(coilCount).Reverse());
            ushort CRC = Utils.CalculateModbusRTUCRC(message.ToArray());
            message.AddRange(BitConverter.GetBytes(CRC));
            AutosendItemData autosendItemData = new AutosendItemData(message.ToArray(),
                "Read Coils (01)", slaveAddress);
            autoSendManager.AutosendItemsCollection.Add(autosendItemData);
        }
    }
}
