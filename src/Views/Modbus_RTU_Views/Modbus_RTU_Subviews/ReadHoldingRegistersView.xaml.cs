/*
 * Builds Modbus RTU "Read Holding Registers" (function 0x03) request frames from the slave address
 * combo box and the start address and register count in the bound view model. Two text-input
 * filters keep the decimal and hex address boxes within 0 to 65535 while the user types. Both
 * buttons first pass ConfigurationRange.Commit and then ConfigurationRange.Request before any
 * frame is built. The frame then goes either to the shared master's message queue under its mutex,
 * or into the auto-send collection. Closing only hides the window, so one instance and its event
 * subscription are kept and reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Windows.Controls;

namespace Serial_Wizard.Views.Modbus_RTU_Views.Modbus_RTU_Subviews
{
    public partial class ReadHoldingRegistersView : Window
    {
        /// <summary>
        /// Bound as DataContext in the constructor, so the send handlers read the values the text
        /// boxes last pushed into it.
        /// </summary>
        ReadHoldingRegistersViewModel readHoldingRegistersViewModel = new ReadHoldingRegistersViewModel();
        ModbusRTUMaster modbusRTUMasterInsatnce = ModbusRTUMaster.GetInstance();

        public ReadHoldingRegistersView()
        {
            InitializeComponent();
            // The same 125 is also passed to ConfigurationRange.Request in both button handlers;
            // keep the values in step if one changes.
            RequestFields.Configure(this, 125);
            DataContext = readHoldingRegistersViewModel;
            PopulateSlaveAddressComboBox();
            
            // The connection-status subscription is made only if the master view exists when this
            // window is built; otherwise sendButton never follows the connection state.
            if (ModbusRTUMasterView.modbusRTUMasterViewInstance != null)
            {
                ModbusRTUMasterView.modbusRTUMasterViewInstance.SerialConnectionStatusChanged += ModbusRTUMasterViewInstance_SerialConnectionStatusChanged;
            }
        }

        private void ModbusRTUMasterViewInstance_SerialConnectionStatusChanged(bool isConnected)
        {
            sendButton.IsEnabled = isConnected;
        }

        /// <summary>
        /// Fills entries "001" to "247" and selects "001"; Convert.ToByte later reads "005" back as
        /// 5.
        /// </summary>
        void PopulateSlaveAddressComboBox()
        {
            for (int i = 1; i <= 247; i++)
            {
                this.slaveAddressComboBox.Items.Add(i.ToString().PadLeft(3, '0'));
            }
            this.slaveAddressComboBox.SelectedIndex = 0;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close and hiding keeps this instance alive, so the constructor's
            // event subscription and the current field values survive reopening.
            e.Cancel = true;
            this.Hide();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Space is handled here because it does not raise PreviewTextInput in a WPF TextBox, so
        /// the input filter below would never see it.
        /// </summary>
        private void startAddressDecTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!(sender is TextBox textBox))
                return;

            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private bool IsMatch(string input)
        {
            return Regex.IsMatch(input, @"^[0-9]*$");
        }

        bool IsMatchHex(string input)
        {
            return Regex.IsMatch(input, @"^[0-9A-Fa-f]*$");
        }

        /// <summary>
        /// Checks the text as it would be after the typed text replaces the current selection. Text
        /// that int.TryParse rejects, such as a lone "-", is blocked. Example: with "6553" in the
        /// box, typing "6" gives 65536, which is over ushort.MaxValue and is blocked. A sign that
        /// parses, as in "+5", is still blocked by IsMatch on the typed text.
        /// </summary>
        private void startAddressDecTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!(sender is TextBox textBox))
                return;

            // Create a string representing the new text
            string newText = textBox.Text
                .Remove(textBox.SelectionStart, textBox.SelectionLength)
                .Insert(textBox.SelectionStart, e.Text);

            // Ensure that the new text is a valid number
            if (!int.TryParse(newText, out int newValue))
            {
                e.Handled = true;
                return;
            }

            // Validate the new value
            if (newValue > ushort.MaxValue)
            {
                e.Handled = true; // Prevent input if it exceeds the valid range
            }
            else
            {
                // Allow only numeric input
                e.Handled = !IsMatch(e.Text);
            }
        }

        private void hexTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!(sender is TextBox textBox))
                return;

            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Like the decimal filter, but parses the would-be text as hex. Example: "FFFF" is 65535
        /// and is allowed, while "10000" is 65536 and is refused.
        /// </summary>
        private void hexTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!(sender is TextBox textBox))
                return;

            // Create a string representing the new text
            string newText = textBox.Text
                .Remove(textBox.SelectionStart, textBox.SelectionLength)
                .Insert(textBox.SelectionStart, e.Text);

            // Ensure the new text is not empty before parsing
            if (newText.Length == 0)
            {
                e.Handled = true;
                return;
            }

            // Ensure that the new text is a valid number
            int newValue = 0;
            bool convertedSuccessfully = false;

            try
            {
                // int.Parse with HexNumber throws on characters outside 0-9/A-F and on more than
                // eight hex digits, hence the catch. Eight digits with the top bit set, as in
                // "FFFFFFFF", parse to a negative int, which the range check below rejects.
                convertedSuccessfully = int.TryParse(int.Parse(newText, NumberStyles.HexNumber).ToString(), out newValue);
            }
            catch (Exception)
            {
                convertedSuccessfully = false;
            }

            if (!convertedSuccessfully)
            {
                e.Handled = true;
                return;
            
            }

            // Validate the new value
            if (newValue is < 0 or > ushort.MaxValue)
            {
                e.Handled = true; // Prevent input if it exceeds the valid range
            }
            else
            {
                // Allow only hexadecimal input
                e.Handled = !IsMatchHex(e.Text);
            }
        }

        /// <summary>
        /// Returns without sending if either ConfigurationRange check fails.
        /// </summary>
        private void sendButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ConfigurationRange.Commit(this))
                return;

            if (!ConfigurationRange.Request(this, readHoldingRegistersViewModel.StartAddress, readHoldingRegistersViewModel.RegisterCount, 125))
                return;

            List<byte> messageByteList = new List<byte>();

            byte slaveAddressByte = Convert.ToByte(this.slaveAddressComboBox.Text);
            // The view model holds ints; the earlier checks are what keep these conversions within
            // ushort.
            ushort startAddressWord = Convert.ToUInt16(readHoldingRegistersViewModel.StartAddress);
            ushort registerCountWord = Convert.ToUInt16(readHoldingRegistersViewModel.RegisterCount);

            messageByteList.Add(slaveAddressByte);
            messageByteList.Add(0x03);
            // BitConverter uses machine byte order, so on a little-endian machine Reverse puts the
            // high byte first. Example: slave 1, start 16, count 2 gives 01 03 00 10 00 02 before
            // the CRC.
            messageByteList.AddRange(BitConverter.GetBytes(startAddressWord).Reverse());
            messageByteList.AddRange(BitConverter.GetBytes(registerCountWord).Reverse());
            ushort crcOfFrame = Utils.CalculateModbusRTUCRC(messageByteList.ToArray());
            // The CRC is appended in BitConverter order without reversing, which puts the low byte
            // first on a little-endian machine.
            messageByteList.AddRange(BitConverter.GetBytes(crcOfFrame));

            // If the shared mutex is not obtained within 1000 ms, the frame is not queued and
            // nothing is reported.
            if (ModbusRTUMaster.mut.WaitOne(1000))
            {
                modbusRTUMasterInsatnce.messageQueue.Enqueue(messageByteList.ToArray());
                ModbusRTUMaster.mut.ReleaseMutex();
            }
        }

        /// <summary>
        /// Builds the same frame as sendButton_Click, but stores it in the auto-send collection
        /// with a label and the slave address instead of queuing it on the master.
        /// </summary>
        private void addToQueueButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ConfigurationRange.Commit(this))
                return;

            if (!ConfigurationRange.Request(this, readHoldingRegistersViewModel.StartAddress, readHoldingRegistersViewModel.RegisterCount, 125))
                return;

            List<byte> messageByteList = new List<byte>();

            byte slaveAddressByte = Convert.ToByte(this.slaveAddressComboBox.Text);
            ushort startAddressWord = Convert.ToUInt16(readHoldingRegistersViewModel.StartAddress);
            ushort registerCountWord = Convert.ToUInt16(readHoldingRegistersViewModel.RegisterCount);

            messageByteList.Add(slaveAddressByte);
            messageByteList.Add(0x03);
            messageByteList.AddRange(BitConverter.GetBytes(startAddressWord).Reverse());
            messageByteList.AddRange(BitConverter.GetBytes(registerCountWord).Reverse());
            ushort crcOfFrame = Utils.CalculateModbusRTUCRC(messageByteList.ToArray());
            messageByteList.AddRange(BitConverter.GetBytes(crcOfFrame));

            Serial_Wizard.Managers.AutoSendManager.GetInstance().AutosendItemsCollection.Add(new Serial_Wizard.Managers.AutosendItemData(messageByteList.ToArray(), "Read Holding Registers (03)", slaveAddressByte));
        }

        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }
    }
}
